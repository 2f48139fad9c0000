/*
 * Plays a video cutscene as a story scene. Show or ShowTestScene stores what to play in static
 * fields; ShowCoroutine loads the scene object, starts the video behind a fade, fades back in and
 * waits for the end or a skip. StopCoroutine fades the audio out, and CleanUp stops the video and
 * releases the loaded scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class StorySceneVideoPlayer : GenericStoryScene<StorySceneVideoPlayer>
{
    private static string sceneId;
    /// <summary>
    /// When set, testScene is used in place of loading sceneId from asset bundles.
    /// </summary>
    private static StorySceneVideoObject testScene;

    [SerializeField]
    private SkipButton SkipButton;

    [SerializeField]
    private Graphic VideoImage;

    [SerializeField]
    private GameObject Background;

    [SerializeField]
    private MyVideoPlayer VideoPlayer;

    private bool shouldStop;
    private bool paused;

    private StorySceneVideoObject current;

    public static void Show(string id, Action callback)
    {
        sceneId = id;
        Show(AssetCategory.StoryPlayers, callback);
    }

    public static void ShowTestScene(StorySceneVideoObject storyScene, Action callback)
    {
        testScene = storyScene;
        Show(AssetCategory.StoryPlayers, callback);
    }

    public void Skip()
    {
        shouldStop = true;
    }

    /// <summary>
    /// Guarded by paused so repeated calls don't toggle the skip button or the player twice; Resume
    /// uses the same guard.
    /// </summary>
    public override void Pause()
    {
        if (paused)
        {
            return;
        }
        paused = true;
        SkipButton.Disable();
        VideoPlayer.Pause();
    }

    public override void Resume()
    {
        if (!paused)
        {
            return;
        }
        paused = false;
        SkipButton.Enable();
        VideoPlayer.Resume();
    }

    /// <summary>
    /// Each enable shows the background and hides the video image until playback is requested.
    /// </summary>
    private void OnEnable()
    {
        Background.SetActive(true);
        VideoImage.gameObject.SetActive(false);
    }

    protected override IEnumerator ShowCoroutine()
    {
        ScreenFade.FadeOut(null);
        PresenceManager.UpdatePresence();
        current = null;
        if (testScene != null)
        {
            current = testScene;
        }
        else
        {
            yield return GameAssetBundleManager.WaitWhileLoading();
            var request = GameAssetBundleManager.LoadStorySceneAsync<GameObject>(sceneId);
            yield return request;
            if (request != null && request.asset != null)
            {
                var prefab = (request.asset as GameObject).GetComponent<StorySceneVideoObject>();
                current = Instantiate(prefab);
                current.transform.SetParent(transform, false);
            }
        }
        VideoImage.material = VideoPlayer.Play(sceneId);
        Background.SetActive(false);
        VideoImage.gameObject.SetActive(true);
        // The screen stays faded out until playback has started, a further 0.25 s of game time has
        // passed and the video clock itself has reached 0.25 s.
        yield return new WaitWhile(() => { return !VideoPlayer.IsPlaying; });

        // Let the video play for 0.25 seconds before showing again.
        yield return new WaitForSeconds(0.25f);
        yield return new WaitWhile(() => { return VideoPlayer.Time < 0.25f; });
        
        ScreenFade.FadeIn(null);
        SkipButton.Enable();
        if (current != null)
        {
            current.Play(VideoPlayer);
        }
        // The scene ends one second before the video's length, or on Skip, but never while paused;
        // a 30 s video finishes at 29 s.
        yield return new WaitUntil(() => {
            return !paused && (VideoPlayer.Time >= VideoPlayer.VideoLength - 1f || shouldStop);
        });
    }

    protected override IEnumerable StopCoroutine()
    {
        // Volume drops by the frame time each frame, so from 1 the fade takes about one second.
        while (VideoPlayer.Volume > 0)
        {
            VideoPlayer.Volume -= Time.deltaTime;
            yield return null;
        }
    }

    protected override void CleanUp()
    {
        // Stops vibration, shows the cursor and releases the player's video before destroying the
        // scene object and unloading its bundle.
        VibrationManager.StopVibration(0f);
        CustomCursor.IsVisible = true;
        VideoPlayer.Stop();
        VideoPlayer.CleanUp();
        if (current != null)
        {
            Destroy(current.gameObject);
            current = null;
            GameAssetBundleManager.UnloadStoryScene(sceneId);
        }
    }
}
