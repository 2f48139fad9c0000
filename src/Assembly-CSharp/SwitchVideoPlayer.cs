/*
 * An IVideoPlayer that plays nothing: PlayVideo returns null, Pause, Resume, Stop, UpdateVideo and
 * CleanUp do nothing, and only Volume holds a value, starting at 1.
 */
using UnityEngine;

public class SwitchVideoPlayer : IVideoPlayer
{
    public bool IsPrepared { get; private set; }

    public bool IsPlaying { get; set; }

    public float Length { get; private set; }

    public float Time { get; private set; }

    private float volume = 1;

    public float Volume { get => volume; set => volume = value; }

    public Material PlayVideo(string videoPath, Shader videoShader)
    {
        return null;
    }

    public void Pause()
    {
    }

    public void Resume()
    {
    }

    public void Stop()
    {
    }

    public void UpdateVideo()
    {
    }

    public void CleanUp()
    {
    }
}
