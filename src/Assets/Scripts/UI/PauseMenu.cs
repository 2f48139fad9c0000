using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The pause menu.
public class PauseMenu : BaseWindowSingleton<PauseMenu>
{
    // Some useful references.
    [SerializeField]
    ConfirmationWindowNonSingleton ConfirmationWindow;
    [SerializeField]
    OptionsInPauseMenu OptionsWindow;
    [SerializeField]
    Canvas Canvas;
    [SerializeField]
    Camera CanvasCamera;
    [SerializeField]
    Animator BlurAnimator;
    [SerializeField]
    Button RetryTacticsButton;
    [SerializeField]
    Button SaveLoadButton;
    [SerializeField]
    Button SaveAndExitLoadButton;
    [SerializeField]
    Button UnlimitedSavePointsButton;
    [SerializeField]
    TextMeshProUGUI UnlimitedSavePointsText;
    [SerializeField]
    UIGroupNavigation Navigation;

    // True to allow mouse input to be detected.
    bool mouseInputAllowed;

    // The category that needs to be restaured.
    InputMapCategories initialCategory;

    // True if we're displaying the options.
    bool showingOptions;

    // True if we're asking a question.
    bool asking;

    // The priority of this window.
    public override UIElementPriority Priority { get { return UIElementPriority.PauseMenu; } }

    // True if the menu is visible.
    public static bool IsVisible { get; private set; }

    // Opens the window, optionally with a "positive" sound effect.
    public override void Open()
    {
        // Do nothing if we're already open.
        if (IsOpen)
        {
            return;
        }

        // Show retry for tactics
        RetryTacticsButton.gameObject.SetActive(Battle.IsInTacticsMode && Battle.Playing && GameManager.State.Tactics.Location != RiptonMapLocations.None);

        // Show save load for tactics.
        SaveLoadButton.gameObject.SetActive(Battle.IsInTacticsMode && Battle.Playing && !GameManager.State.Tactics.IsHordeMode);
        SaveLoadButton.interactable = TacticsStateManager.CanSaveLoad;

        // Show save and exit
        SaveAndExitLoadButton.gameObject.SetActive(false);
        // The button is hidden, but its interactable state is still kept in step with CanSaveLoad.
        SaveAndExitLoadButton.interactable = TacticsStateManager.CanSaveLoad;

        // Show toggle infinite saves
        UnlimitedSavePointsButton.gameObject.SetActive(GameManager.State.Tactics.Location != RiptonMapLocations.None && GameManager.State.Difficulty != GameDifficulties.Easy && !GameManager.State.Tactics.IsHordeMode);
        UpdateUnlimitedSaveText();

        // Make sure the navigation is up to date.
        Navigation.SetDirty(1);

        // Activate the blur.
        CanvasCamera.gameObject.SetActive(true);
        // Camera, canvas and blur animator are turned off again only after a delay on close.
        Canvas.enabled = true;
        BlurAnimator.gameObject.SetActive(true);
        BlurAnimator.SetBool(IsBlurredHash, true);


        // The menu is visible.
        IsVisible = true;

        // Call the base function (actually opens.)
        base.Open();

        // Stop time.
        Time.timeScale = 0f;

        // Have to initially set a category to default and restore when exiting.
        initialCategory = InputManager.CurrentMapCategory;
        InputManager.CurrentMapCategory = InputMapCategories.Default;

        InputManager.ReleaseExclusiveActionId();

        // We want to be able to use the mouse.
        mouseInputAllowed = InputManager.MouseInputAllowed;
        InputManager.MouseInputAllowed = true;

        // Pause all levels.
        BaseStoryScene.PauseAll();

        VibrationManager.StopVibration(0f);
        CameraBlurController.UpdateBlur();
    }

    // Called when opening the window.
    protected override void OnOpen()
    {
        // Fix some transitions.
        Animator.SetBool("Left", false);
    }

    // Called when closing the window.
    protected override void OnClose()
    {
        // Do nothing if we are showing the options.
        if (showingOptions)
        {
            return;
        }

        // Finish closing.
        OnPauseMenuClose();
    }

    // Closes the pause menu.
    void OnPauseMenuClose()
    {
        // Menu is not visible.
        IsVisible = false;

        // Restore timescale.
        InputManager.CurrentMapCategory = initialCategory;
        // Time scale is forced to 1 rather than restored to an earlier value.
        Time.timeScale = 1f;
        BaseStoryScene.ResumeAll();
        InputManager.MouseInputAllowed = mouseInputAllowed;

        // Finish the blur.
        BlurAnimator.SetBool(IsBlurredHash, false);
        CoroutineScheduler.Invoke(() =>
        {
            // A reopen within the delay sets IsVisible again, and the camera and canvas are then
            // kept on.
            if (!IsVisible)
            {
                CanvasCamera.gameObject.SetActive(false);
                Canvas.enabled = false;
                BlurAnimator.gameObject.SetActive(false);
            }
        }, 1f);

        CameraBlurController.UpdateBlur();
    }

    // Toggles unlimited save points.
    public void ToggleUnlimitedSave()
    {
        // Do nothing if we're already asking something.
        if (asking)
        {
            return;
        }

        // Ask to confirm the toggle.
        asking = true;
        ConfirmationWindow.Show(TextDatabase.Localize("TradeWarning"), accept =>
        {
            // Stop asking.
            asking = false;

            // Toggle if player accepted
            if (accept)
            {
                GameManager.State.UnlimitedSavePointsEnabled = !GameManager.State.UnlimitedSavePointsEnabled;
                UpdateUnlimitedSaveText();
            }
        });
    }

    void UpdateUnlimitedSaveText()
    {
        if (UnlimitedSavePointsButton.gameObject.activeSelf)
        {
            UnlimitedSavePointsText.text = GameManager.State.UnlimitedSavePointsEnabled ? TextDatabase.Localize("InfiniteSavesOff") : TextDatabase.Localize("InfiniteSavesOn");
        }
    }

    // Shows the options.
    public void ShowOptions()
    {
        // Fix some transitions.
        Animator.SetBool("Left", true);

        // Change the state.
        showingOptions = true;

        // Close us.
        Close(() =>
        {
            OptionsWindow.Show(() =>
            {
                // Open us again.
                base.Open();

                // Not in the option state anymore.
                showingOptions = false;
                Animator.SetBool("Left", true);
            });
        });
    }

    // Shows save load
    public void ShowSaveLoad()
    {
        // Close us.
        Close(() =>
        {
            TacticsStateManager.ShowSaveLoad();
        });
    }

    // Shows save and exit
    public void SaveAndExit()
    {
        // Do nothing if we're already asking something.
        if (asking || !CompletelyOpen)
        {
            return;
        }

        // Ask to confirm the save + exit.
        asking = true;
        ConfirmationWindow.Show(TextDatabase.Localize("SaveAndExitWarning"), accepted =>
        {
            // Stop asking.
            asking = false;

            // Start exit if accepted.
            if (accepted)
            {
                // The screen fades out before the save. On failure it fades back in; on success it
                // goes to the main menu.
                ScreenFade.FadeOut();
                TacticsStateManager.DoSaveAndExit(success =>
               {
                   if (success)
                   {
                       DoGoToMainMenu();
                   }
                   else
                   {
                       ScreenFade.FadeIn();
                   }
               });
            }
        });
    }

    // Closes the pause menu and options.
    public void CloseAll()
    {
        // Restore the time scale.
        Time.timeScale = 1f;

        // Close options.
        if (showingOptions || OptionsWindow.IsOpen)
        {
            showingOptions = false;
            OptionsWindow.ForceClose();
        }

        // Close confirmation window.
        if (asking || ConfirmationWindow.IsOpen)
        {
            ConfirmationWindow.Close();
        }

        // Close us.
        if (IsOpen)
        {
            Close();
        }

		CleanUpToGoToMainMenu();

		// Finish closing.
		OnPauseMenuClose();
    }

    // Goes to the main menu, with confirmation.
    public void GoToMainMenu()
    {
        // Do nothing if we're already asking something.
        if (asking || !CompletelyOpen)
        {
            return;
        }

        // Ask to confirm the exit.
        asking = true;
        ConfirmationWindow.Show(TextDatabase.Localize("ExitToMainMenuWarning"), accepted =>
        {
            // Stop asking.
            asking = false;

            // Go to the main menu.
            if (accepted)
            {
                DoGoToMainMenu();
            }
        });
    }

    void DoGoToMainMenu()
    {
        // Resetting the saved category and mouse flag makes the close restore defaults instead of
        // the in-game state.
        initialCategory = InputMapCategories.Default;
        mouseInputAllowed = true;

        // Close pause.
        Close();

        ScreenFade.SetFadeColor(Color.black);
        ScreenFade.FadeOut(() =>
        {
            CleanUpToGoToMainMenu();

            // Go to main menu
            GameLevelManager.LoadLevel("MainMenu");
        });
    }

    void CleanUpToGoToMainMenu()
    {
        // Same reset as DoGoToMainMenu, for the CloseAll path, which does not go through it.
        initialCategory = InputMapCategories.Default;
        mouseInputAllowed = true;

        // Restore the time scale.
        Time.timeScale = 1f;
        CustomCursor.ResetCursorImage();

        // Force save screen for later
        GameManager.GameOver();

        InputManager.ReleaseExclusiveActionId();
        MusicManager.Instance.StopMusic(0f);
        CustomCursor.FadeIn();
    }
    
    // Retries tactics
    public void RetryTactics()
    {
        // Do nothing if we're already asking something.
        if (asking || !CompletelyOpen)
        {
            return;
        }

        // Ask to confirm the retry.
        asking = true;
        ConfirmationWindow.Show(TextDatabase.Localize("TradeWarning"), accepted =>
        {
            // Stop asking.
            asking = false;

            // Reload the level from the last save.
            if (accepted)
            {
                // The mission is restarted before the close and fade; the scene reload runs only
                // once the fade-out finishes.
                GameManager.State.Tactics.RestartMission();

                initialCategory = InputMapCategories.Default;
                mouseInputAllowed = true;

                // Close pause.
                Close();

                ScreenFade.SetFadeColor(Color.black);
                ScreenFade.FadeOut(() =>
                {
                    // Restore the time scale.
                    Time.timeScale = 1f;
                    CustomCursor.ResetCursorImage();
                    CustomCursor.FadeIn();

                    // Clear cache
                    Battle.GetReadyForLevelReload();

                    // Redo battle
                    GameLevelManager.LoadLevel(SceneManager.GetActiveScene().name);
                });
            }
        });
    }

    // Quits the game, with confirmation.
    public void QuitGame()
    {
        // Do nothing if we're already asking something.
        if (asking || !CompletelyOpen)
        {
            return;
        }

        // Ask to confirm the quit.
        asking = true;
        ConfirmationWindow.Show(TextDatabase.Localize("ExitGameWarning"), accepted =>
        {
            // Stop asking.
            asking = false;

            // Quit if requested.
            if (accepted)
            {
                Application.Quit();
            }
        });
    }

    // Sets all animators to be in unscaled.
    [ContextMenu("Set update mode to unscaled.")]
    void SetUpdateModeToUnscaled()
    {
        Animator[] animators = GetComponentsInChildren<Animator>();
        foreach (Animator a in animators)
        {
            a.updateMode = AnimatorUpdateMode.UnscaledTime;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        SceneManager.sceneLoaded += SceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
        // IsVisible is static and would otherwise stay true, keeping blur and pause checks active.
        IsVisible = false;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
    }

    private static int IsBlurredHash = Animator.StringToHash("IsBlurred");
}
