/// <summary>
/// Video player contract that exposes prepared and playing flags, length, time and a settable
/// volume, with pause, resume, stop, update and cleanup methods.
/// </summary>
public interface IVideoPlayer
{
    bool IsPrepared { get; }

    bool IsPlaying { get; }

    float Length { get; }

    float Time { get; }

    float Volume { get; set; }

    void Pause();

    void Resume();

    void Stop();

    void UpdateVideo();

    void CleanUp();
}
