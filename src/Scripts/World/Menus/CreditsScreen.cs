/*
 * Runs the credits sequence for one scene. On wake it prepares the text and starts the music. Each
 * frame it advances elapsed time and scrolls the credits proportionally, then returns to the main
 * menu once ScrollTime seconds have passed.
 */
using UnityEngine;

public class CreditsScreen : MonoBehaviour
{
    [SerializeField] private Credits Credits = null;
    /// <summary>
    /// Seconds for a full scroll. With 300, the credits are halfway at 150 seconds.
    /// </summary>
    [SerializeField] private float ScrollTime = 300;
    [SerializeField] private AudioSource MusicAudioSource = null;
    private float time;
    private bool ended;

    public void Awake()
    {
        Credits.Initialize();
        Credits.SetPosition(0);
        ScreenFade.FadeIn();
        MusicAudioSource.clip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, "Credits");
        MusicAudioSource.Play();
        // Records that the credits have been reached and persists the settings immediately.
        GameSettings.Current.CreditsEnabled = true;
        GameSettings.Current.Save(null);
    }

    private void Update()
    {
        time += Time.deltaTime;
        // Progress is elapsed time over ScrollTime. SetPosition clamps anything beyond 1.
        Credits.SetPosition(time / ScrollTime);
        if (time >= ScrollTime)
        {
            End();
        }
    }

    public void End()
    {
        // Update keeps calling End every frame after time runs out, so this flag makes the
        // fade-out and level load happen once.
        if (ended) return;

        ended = true;
        SoundEffectManager.FadeOut(MusicAudioSource);
        GameLevelManager.LoadLevel("MainMenu");
    }
}
