using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

// Does a performance test to select the initial graphic quality.
public class PerformanceTestWindow : BaseWindow
{
    System.Action callback; // The method to invoke once it's done.
    Stopwatch stopWatch = new Stopwatch();
    int numFrames;

    // Show from code.
    public void Show(System.Action callback)
    {
        // Measured at FXQuality 2, which is kept unless the rate is too low.
        GameSettings.Current.FXQuality = 2;
        GameSettings.Current.ApplyGraphicsOptions();
        this.callback = callback;
        Open();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        stopWatch.Start();
        numFrames = 0;
    }

    protected override void Update()
    {
        base.Update();

        // Once the test is done, frames are no longer counted; the window closes in the same frame
        // the flag is set.
        if (GameSettings.Current.DonePerformaceTest)
        {
            return;
        }

        ++numFrames;

        // Get the number of frames per seconds and apply the appropriate setting.
        if (stopWatch.Elapsed.TotalSeconds >= 1.0)
        {
            // E.g. 45 frames over 1.5 s gives 30 fps, which keeps quality. Anything under 30 drops
            // FXQuality to 0.
            double frameratePerSecs = (double)numFrames / (double)stopWatch.Elapsed.TotalSeconds;
            Debug.Log("Framerate: " + frameratePerSecs);
            if (frameratePerSecs < 30.0)
            {
                if (GameSettings.Current.FXQuality > 0)
                {
                    GameSettings.Current.FXQuality = 0;
                }
            }
            GameSettings.Current.DonePerformaceTest = true;
            GameSettings.Current.ApplyGraphicsOptions();
            GameSettings.Current.Save();
            Close();
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        // Show must have been called with a callback before the window closes.
        callback();
    }
}
