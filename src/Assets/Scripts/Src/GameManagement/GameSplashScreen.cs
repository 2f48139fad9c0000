/*
 * Runs the startup sequence. It waits for asset bundles, applies the system language while
 * SplashVisible is set, waits for storage, sets UserSelected and loads settings, then hides the
 * splash and loads scene index 2 behind a fade. The static flags let other code check how far
 * startup has come. The start-button and autosave coroutines wait on flags set by the public
 * handlers StartTheGame and ContinueFromAutosaveMessage.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSplashScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject SplashScreen;
    [SerializeField]
    private GameObject StartButton;
    [SerializeField]
    private GameObject LoadingMessage;
    [SerializeField]
    private GameObject AutosaveMessage;
    [SerializeField]
    private Transform LoadingIcon;

    private bool startButtonPressed;
    private bool autosaveContinue;

    public static bool SplashVisible { get; private set; }
    public static bool UserSelected { get; private set; }

    private AsyncOperation nextScene;
    private float angle;

    public void SkipIntro()
    {
    }

    public void StartTheGame()
    {
        this.startButtonPressed = true;
    }

    public void ContinueFromAutosaveMessage()
    {
        this.autosaveContinue = true;
    }

    private IEnumerator Start()
    {
        // The cursor is faded out during startup and faded back in by IntroCoroutine once the
        // screen fade-out completes.
        CustomCursor.FadeOut();

        yield return GameAssetBundleManager.WaitWhileLoading();

        GameSplashScreen.SplashVisible = true;
        yield return this.StartCoroutine(this.DoSplashScreen());
        GameSplashScreen.SplashVisible = false;

        yield return new WaitUntil(() => GameStorageManager.IsInitialized == true);
        GameSplashScreen.UserSelected = true;

        // Scene loading starts inside the settings callback, so it waits for settings to finish
        // loading.
        GameSettings.Load(() =>
        {
            this.SplashScreen.SetActive(false);
            this.StartCoroutine(this.IntroCoroutine());
        });
    }

    private IEnumerator DoSplashScreen()
    {
        TextDatabase.Instance.ApplyLanguageChange(TextDatabase.Instance.GetPossibleLanguage(Application.systemLanguage));
        yield break;
    }

    private IEnumerator ShowSplashScreen()
    {
        ScreenFade.FadeIn();

        InputManager.UnlockAllGamepads();
        this.SplashScreen.SetActive(true);
        this.AutosaveMessage.SetActive(false);
        this.LoadingMessage.SetActive(false);
        this.startButtonPressed = false;
        this.StartButton.SetActive(true);
        // Gamepads stay unlocked until the press, after which input is locked to the pad that was
        // used last.
        yield return new WaitUntil(() => this.startButtonPressed == true);
        InputManager.LockGamepadToLastOneUsed();

        this.StartButton.SetActive(false);
        this.LoadingMessage.SetActive(true);
    }

    private IEnumerator ShowAutoSaveMessage()
    {
        // A local flag shared with the fade callbacks. Each wait blocks until a fade reports
        // completion, so the message is swapped while the screen is dark.
        bool waitingFade = true;
        ScreenFade.FadeOut(() =>
        {
            waitingFade = false;
        });
        yield return new WaitWhile(() => waitingFade == true);
        this.AutosaveMessage.SetActive(true);
        ScreenFade.FadeIn();

        // Reset before waiting, so an earlier press does not skip the message.
        this.autosaveContinue = false;
        yield return new WaitUntil(() => this.autosaveContinue == true);

        waitingFade = true;
        ScreenFade.FadeOut(() =>
        {
            waitingFade = false;
        });
        yield return new WaitWhile(() => waitingFade == true);
        this.AutosaveMessage.SetActive(false);
    }

    private void Update()
    {
        // Spins the loading icon clockwise at 180 degrees per second.
        this.angle += Time.deltaTime * 180;
        this.LoadingIcon.localRotation = Quaternion.Euler(0, 0, -this.angle);
    }

    private IEnumerator IntroCoroutine()
    {
        yield return null;

        // Loads scene index 2 from the build list; activation is allowed, so the scene switches as
        // soon as loading finishes.
        this.nextScene = SceneManager.LoadSceneAsync(2);
        this.nextScene.allowSceneActivation = false;
        this.nextScene.priority = 1;

        this.nextScene.allowSceneActivation = true;
        ScreenFade.FadeOut(() =>
        {
            CustomCursor.FadeIn();
        });
    }
}
