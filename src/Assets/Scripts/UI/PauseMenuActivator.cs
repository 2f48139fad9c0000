using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// This class show the menu when the user is pressing begin.
public class PauseMenuActivator : MonoBehaviour
{
    // True if we are currently initializing.
    static bool initializing;

    // Instance.
    static PauseMenuActivator instance;

    // Current level.
    string sceneName;

    public static IEnumerator InitializePauseMenu()
    {
        // Do nothing if we're already initialized.
        if (PauseMenu.Instance != null || initializing)
        {
            yield break;
        }

        // Load the pause menu asset.
        initializing = true;
        yield return GameAssetBundleManager.WaitWhileLoading();
        AssetBundleLoadAssetOperation request = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.UI, "PauseMenu");
        yield return request;

        // Instantiate it and keep it across scenes.
        GameObject menu = Instantiate(request.asset as GameObject);
        // The menu survives scene loads, so PauseMenu.Instance stays set and later calls return
        // early.
        DontDestroyOnLoad(menu);
        menu.name = "PauseMenu";
        initializing = false;
    }

    // Shows the pause menu if we're able to show it.
    public static void OnGameOverlayActivated()
    {
        // Stop vibration.
        VibrationManager.StopVibration();

        // Make sure instance exists.
        if (instance == null)
        {
            return;
        }

        // Check if we can show the pause menu.
        if (!instance.CanShowPauseMenu)
        {
            return;
        }

        // Open the menu if it's not visible.
        if (!PauseMenu.IsVisible)
        {
            PauseMenu.Instance.Open();
        }
    }

    void Update()
    {
        // Check if we can show the pause menu.
        if (!CanShowPauseMenu)
        {
            return;
        }

        // Do nothing if the menu is already visible.
        if (PauseMenu.IsVisible)
        {
            return;
        }

        // Wait for menu button.
        bool pausePressed = InputManager.GetButtonDown(InputActions.Menu) ||
            XboxOneConnector.IsConstrainedOrMiniGuideUp;

        // Need to make sure another cancel is not being used.
        bool cancelPressed = !InputManager.UsingGamepad && InputManager.GetButtonDown(InputActions.Cancel);
        if (cancelPressed)
        {
            if (WindowManager.LastWindowClosing != null)
            {
                cancelPressed = false;
            }
            if (WindowManager.AnyWindowOpen && WindowManager.TopMostWindow != null && WindowManager.TopMostWindow.StopsTime)
            {
                cancelPressed = false;
            }
        }

        if (pausePressed || cancelPressed)
        {
            PauseMenu.Instance.Open();
        }
    }


    private void Awake()
    {
        // Kept current by SceneLoaded; CanShowPauseMenu checks it against the startup and menu
        // scenes.
        sceneName = SceneManager.GetActiveScene().name;
        SceneManager.sceneLoaded += SceneLoaded;
        instance = this;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
        instance = null;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        VibrationManager.StopVibration();
        sceneName = scene.name;

        // Close if we're in the menu.
        if (PauseMenu.IsVisible)
        {
            PauseMenu.Instance.CloseAll();
        }
    }

    bool hasFocus = true;
    void OnApplicationFocus(bool focus)
    {
        VibrationManager.StopVibration();

        // In the editor, focus and pause changes are ignored.
        if (Application.isEditor)
        {
            return;
        }
        hasFocus = focus;
        PauseTheGameIfNeeded();
    }

    bool appPaused;
    void OnApplicationPause(bool pause)
    {
        VibrationManager.StopVibration();

        if (Application.isEditor)
        {
            return;
        }
        appPaused = pause;
        PauseTheGameIfNeeded();
    }

    // True if it's possible to show the pause menu.
    bool CanShowPauseMenu
    {
        get
        {
            // Return false if there is another menu already superimposed.
            if (ScreenFade.IsFading)
            {
                return false;
            }
            if (PauseMenu.IsVisible)
            {
                return false;
            }
            if (GameSplashScreen.SplashVisible)
            {
                return false;
            }
            if (!TacticsScreenUI.PauseMenuCanBeShown)
            {
                return false;
            }
            // Return false during startup.
            if (sceneName == "Startup" || sceneName == "SplashScreen" || sceneName == "MainMenu")
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Losing focus or being paused opens the menu; regaining focus does not close it.
    /// </summary>
    void PauseTheGameIfNeeded()
    {
        if (!CanShowPauseMenu)
        {
            return;
        }

        // Show the menu if we don't have focus, or the app is somehow paused.
        if (!hasFocus || appPaused)
        {
            PauseMenu.Instance.Open();
        }
    }
}
