/*
 * Plays an MJPEG video through a MoviePlayer component added in PlayVideo, which draws into a new
 * material's "_VideoTex" instead of to the screen. The audio clip loads synchronously to supply
 * Length, while the frame data loads asynchronously. UpdateVideo, called every frame, waits for
 * that load, hands the bytes to the player and starts it, and after that copies the player's video
 * time into Time. Pause, Resume and Stop do nothing until the data is loaded and IsPrepared is
 * set.
 */
using UnityEngine;

public class MjpegVideoPlayer : IVideoPlayer
{
    private MoviePlayer player;

    public bool IsPrepared { get; private set; }
    public bool IsPlaying { get; private set; }

    public float Length { get; private set; }
    public float Time { get; private set; }

    public float Volume
    {
        get { return player.audioSource.volume; }
        set { player.audioSource.volume = value; }
    }

    private AssetBundleLoadAssetOperation loadRequest;

    /// <summary>
    /// The caller renders the video with the returned material; playback only starts later, in
    /// UpdateVideo.
    /// </summary>
    public Material PlayVideo(string id, GameObject gameObject, AudioSource audioSource, Shader videoShader)
    {
        player = gameObject.AddComponent<MoviePlayer>();

        Material material = new Material(videoShader);

        player.texturePropertyName = "_VideoTex";
        player.material = material;
        player.drawToScreen = false;

        player.audioSource = audioSource;
        player.audiobuffer = GameAssetBundleManager.Load<AudioClip>(AssetCategory.VideosMJpeg, id + "_audio");

        Length = player.audiobuffer.length;

        loadRequest = GameAssetBundleManager.LoadAsync<TextAsset>(AssetCategory.VideosMJpeg, id);

        return material;
    }

    public void Pause()
    {
        if (IsPrepared == false)
        {
            return;
        }

        player.play = false;
    }

    public void Resume()
    {
        if (IsPrepared == false)
        {
            return;
        }

        player.play = true;
    }

    public void Stop()
    {
        if (IsPrepared == false)
        {
            return;
        }

        player.play = false;
        player.Unload();
        IsPlaying = false;
    }

    public void UpdateVideo()
    {
        if (loadRequest != null)
        {
            if (loadRequest.IsDone() == true)
            {
                TextAsset textAsset = loadRequest.asset as TextAsset;

                player.Load(textAsset.bytes);

                player.play = true;

                IsPlaying = true;
                IsPrepared = true;
                loadRequest = null;
            }
            else
            {
                // Returns while loading, so Time keeps its previous value.
                return;
            }
        }

        if (IsPrepared == false)
        {
            return;
        }

        Time = player.videoTime;
    }

    /// <summary>
    /// Clears the player reference and IsPrepared, so later Pause, Resume and Stop calls return
    /// early.
    /// </summary>
    public void CleanUp()
    {
        player = null;
        IsPrepared = false;
    }
}
