using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Shows a grid area at (x, y), optionally lifted 0.7 above its starting height.
/// </summary>
public class TradingAreaVisualizer : MonoBehaviour
{
    [SerializeField]
    private GridVisulizer Visualizer;

    private Vector3 initialVisualizerPosition;

    public void Show(int x, int y, bool raised, bool[,] cells)
    {
        Visualizer.Generate(cells, x, y, 1, AreConnected);

        if (raised)
        {
            // Raising also sets local x and z to zero, while lowering restores the full starting
            // position.
            Visualizer.transform.localPosition = new Vector3(0, initialVisualizerPosition.y + 0.7f, 0);
        }
        else
        {
            Visualizer.transform.localPosition = initialVisualizerPosition;
        }
    }

    public void Hide()
    {
        Visualizer.Hide();
    }

    private void Start()
    {
        // Show relies on this capture, so it must run after Start.
        initialVisualizerPosition = Visualizer.transform.localPosition;
    }

    /// <summary>
    /// Every pair of cells counts as connected.
    /// </summary>
    private bool AreConnected(int x1, int y1, int x2, int y2)
    {
        return true;
    }
}

/// <summary>
/// Steps the scalable-buffer scale between 0.5 and 1.0 by 0.01 per frame to keep GPU frame time
/// near 33.3 ms.
/// </summary>
public class DynamicResolution : MonoBehaviour
{
    uint m_frameCount = 0;

    // how many frame timings to check when determining the resolution
    const uint kNumFrameTimings = 2;

    // not absolute max/min but the limits we are willing to scale to in game
    float maxResolutionWidthScale = 1.0f;
    float maxResolutionHeightScale = 1.0f;
    float minResolutionWidthScale = 0.5f;
    float minResolutionHeightScale = 0.5f;

    // This could be configurable if it seemed helpful. For this sample smaller, more 
    // frequent changes seemed to make more sense.
    float scaleWidthIncrement = 0.01f;
    float scaleHeightIncrement = 0.01f;

    float m_widthScale = 1.0f;
    float m_heightScale = 1.0f;

    /// <summary>
    /// Three slots, of which only kNumFrameTimings are requested.
    /// </summary>
    FrameTiming[] frameTimings = new FrameTiming[3];
    double m_gpuFrameTime = 0;
    double m_cpuFrameTime = 0;

    //targeting 30hz aka 33.33ms
    float targetTiming = 33.333333f;

    void Awake()
    {
        // Starts disabled, so no scaling happens until something enables it.
        enabled = false;
    }

    void Update()
    {
        DetermineResolution();
    }

    void DetermineResolution()
    {
        // Skipped while time is paused or scaled.
        if (Time.timeScale != 1.0f)
        {
            return;
        }

        m_frameCount++;

        // can't get any frame timings until two frames have passed
        if (m_frameCount <= 2)
        {
            return;
        }

        // populate the frame timing struct
        FrameTimingManager.CaptureFrameTimings();

        // do we have enough frames that we can compare?
        uint numFramesObtained = FrameTimingManager.GetLatestTimings(kNumFrameTimings, frameTimings);
        if (numFramesObtained < 2)
        {
            Debug.LogFormat("Skipping frame {0}, didn't get enough frame timings.", m_frameCount);
            return;
        }

        // we got enough, use the latest for comparison
        FrameTiming lastFrameTiming = frameTimings[0];

        m_gpuFrameTime = lastFrameTiming.gpuFrameTime;
        m_cpuFrameTime = lastFrameTiming.cpuFrameTime;

        // if our time is longer than targetTiming (33.3)ms, lower the resolution
        if (m_gpuFrameTime > (targetTiming + 1.0))
        {
            LowerResolution();
        }
        // if not, see if we can go up
        else if (m_gpuFrameTime < (targetTiming - 5.0f))
        {
            RaiseResolution();
        }
    }

    void RaiseResolution()
    {
        float widthScale = Mathf.Min(maxResolutionWidthScale, m_widthScale + scaleWidthIncrement);
        float heightScale = Mathf.Min(maxResolutionHeightScale, m_heightScale + scaleHeightIncrement);

        SetResolutionScaling(widthScale, heightScale);
    }

    void LowerResolution()
    {
        float widthScale = Mathf.Max(minResolutionWidthScale, m_widthScale - scaleWidthIncrement);
        float heightScale = Mathf.Max(minResolutionHeightScale, m_heightScale - scaleHeightIncrement);

        SetResolutionScaling(widthScale, heightScale);
    }

    void SetResolutionScaling(float newWidthScale, float newHeightScale)
    {
        if (newWidthScale == m_widthScale && newHeightScale == m_heightScale)
        {
            return;
        }

        // resize and calculate a new scale factor to be applied on the GPU
        ScalableBufferManager.ResizeBuffers(newWidthScale, newWidthScale);

        // Only for the log line, e.g. factor 0.75 on a 1920-wide screen gives 1440.
        int currWidth = (int)Mathf.Ceil(ScalableBufferManager.widthScaleFactor * Screen.currentResolution.width);
        int currHeight = (int)Mathf.Ceil(ScalableBufferManager.heightScaleFactor * Screen.currentResolution.height);

        m_widthScale = newWidthScale;
        m_heightScale = newHeightScale;

        Debug.Log(string.Format("Scale: {0:F3}x{1:F3}\nResolution: {2}x{3}\nScaleFactor: {4:F3}x{5:F3}\nGPU: {6:F3} CPU: {7:F3}", m_widthScale, m_heightScale,
            currWidth, currHeight, ScalableBufferManager.widthScaleFactor, ScalableBufferManager.heightScaleFactor, m_gpuFrameTime, m_cpuFrameTime));
    }
}
