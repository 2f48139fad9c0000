// Stand-in for MoviePlayer, the MJPEG movie player package: it holds what it is given, and the time of a loaded
// movie runs with the unscaled clock while it plays. Nothing is decoded, drawn or heard.
using UnityEngine;

public class MoviePlayer : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip audiobuffer;
    public bool drawToScreen;
    public Material material;
    public string texturePropertyName;
    public bool play;
    public float videoTime;

    private byte[] movie;

    public void Load(byte[] bytes)
    {
        movie = bytes;
        videoTime = 0f;
    }

    public void Unload()
    {
        movie = null;
        videoTime = 0f;
    }

    private void Update()
    {
        if (play && movie != null)
        {
            videoTime += Time.unscaledDeltaTime;
        }
    }
}
