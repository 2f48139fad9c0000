/*
 * Chooses a video backend from the game settings and forwards playback calls to it. Play creates a
 * UnityVideoPlayer when the setting is Standard and an MjpegVideoPlayer otherwise, passing both
 * GenericShader, and LateUpdate advances the backend each frame. The properties and the Pause,
 * Resume, Stop and CleanUp methods use the backend directly, so Play must run before any of them.
 */
using UnityEngine;

public class MyVideoPlayer : MonoBehaviour
{
    [SerializeField]
    private Shader GenericShader;

    [SerializeField]
    private Shader SwitchShader;

    [SerializeField]
    private AudioSource AudioSource;

    private IVideoPlayer video;

    public float VideoLength { get { return video.Length; } }

    public float Time { get { return video.Time; } }

    public float Volume { get { return video.Volume; } set { video.Volume = value; } }

    public bool IsPlaying { get { return video.IsPlaying; } }

    public Material Play(string id)
    {
        if (GameSettings.Current.Video == VideoPlayback.Standard)
        {
            video = new UnityVideoPlayer();
            return (video as UnityVideoPlayer).PlayVideo(id, gameObject, AudioSource, GenericShader);
        }
        else 
        {
            video = new MjpegVideoPlayer();
            return (video as MjpegVideoPlayer).PlayVideo(id, gameObject, AudioSource, GenericShader);
        }

    }

    public void Pause()
    {
        video.Pause();
    }

    public void Resume()
    {
        video.Resume();
    }

    public void Stop()
    {
        video.Stop();
    }

    private void LateUpdate()
    {
        if (video == null)
        {
            return;
        }
        // Runs in LateUpdate, so the time read by others in Update reflects the previous frame's
        // video state.
        video.UpdateVideo();
    }

    public void CleanUp()
    {
        video.CleanUp();
    }
}
