/*
 * An IVideoPlayer built on Unity's VideoPlayer, rendering through the API into a material.
 * PlayVideo creates the VideoPlayer component on first use, picks a 720p, 4K or default video
 * bundle and starts preparing the clip. UpdateVideo must then be called repeatedly: it starts
 * playback once the clip is prepared and copies each frame's texture into the material.
 */
using UnityEngine;
using UnityEngine.Video;

public class UnityVideoPlayer : IVideoPlayer
{
    private VideoPlayer video;
    private bool needsToBePlayed;
    private AudioSource audioSource;
    private Material material;

    public bool IsPrepared => video.isPrepared;

    public bool IsPlaying => video.isPlaying;

    public float Length => (float)video.clip.length;

    public float Time => (float)video.time;

    public float Volume { get => audioSource.volume; set => audioSource.volume = value; }

    /// <summary>
    /// Bundle availability and the OS check are worked out once per process by CheckVideos and
    /// cached here.
    /// </summary>
    private static bool checkedVideos;
    private static bool has4KVideos;
    private static bool has720pVideos;
    private static bool isWindows7;

    public Material PlayVideo(string id, GameObject gameObject, AudioSource audioSource, Shader videoShader)
    {
        this.audioSource = audioSource;
        material = new Material(videoShader);
        if (video == null)
        {
            video = gameObject.AddComponent<VideoPlayer>();
            video.renderMode = VideoRenderMode.APIOnly;
            video.playOnAwake = false;
            video.audioOutputMode = VideoAudioOutputMode.AudioSource;
            // Audio goes to the given AudioSource, which is what Volume reads and writes.
            video.SetTargetAudioSource(0, audioSource);
            audioSource.volume = 1;
        }
        CheckVideos();
        // 720p wins when that bundle exists and the width is below 1920 or the OS is Windows 7; 4K
        // needs its bundle, a width above 2560 and FXQuality 2. Width 3840 with FXQuality 2 picks
        // 4K, and width 1280 picks 720p.
        var use720p = has720pVideos && (GameSettings.Current.Width < 1920 || isWindows7);
        var use4K = !use720p && has4KVideos && GameSettings.Current.Width > 2560 && GameSettings.Current.FXQuality == 2;
        var category = AssetCategory.Videos;
        if (use4K)
        {
            category = AssetCategory.Videos4K;
        }
        if (use720p)
        {
            category = AssetCategory.Videos720p;
        }
        Debug.Log("Playing videos from: " + category);
        video.clip = GameAssetBundleManager.Load<VideoClip>(category, id);
        video.Prepare();
        needsToBePlayed = true;
        return material;
    }

    public void CleanUp()
    {
        video.clip = null;
    }

    public void Pause()
    {
        video.Pause();
    }

    public void Resume()
    {
        video.Play();
    }

    public void Stop()
    {
        video.Stop();
    }

    public void UpdateVideo()
    {
        if (video == null)
        {
            return;
        }
        // Play waits until preparation finishes, and needsToBePlayed makes it run once per
        // PlayVideo.
        if (video.isPrepared && needsToBePlayed)
        {
            video.Play();
            needsToBePlayed = false;
        }
        // The current frame is copied to _VideoTex on every update, since APIOnly mode draws
        // nowhere by itself.
        material.SetTexture("_VideoTex", video.texture);
    }

    public static void CheckVideos()
    {
        if (!checkedVideos)
        {
            checkedVideos = true;
            has4KVideos = GameAssetBundleManager.AssetBundleExists(AssetCategory.Videos4K.ToString());
            if (has4KVideos)
            {
                Debug.Log("4K video bundle found.");
            }
            has720pVideos = GameAssetBundleManager.AssetBundleExists(AssetCategory.Videos720p.ToString());
            // Windows 7 is detected by a case-insensitive match on the OS description.
            isWindows7 = SystemInfo.operatingSystem.ToLower().Contains("windows 7");
        }
    }
}
