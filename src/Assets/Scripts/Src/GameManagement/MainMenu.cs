/*
 * Controls the main menu; it registers as a focus group while alive and keeps a static instance
 * for the loading-message helpers. Start sets map input, hands pause-menu setup to the scheduler
 * and runs InitializeCoroutine. That coroutine picks the regular or credits background, loads save
 * data, shows Continue and Load when the save allows them, starts the music and intro, and then
 * reveals the buttons. A new game passes through a confirmation and a difficulty choice before it
 * loads.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : PriorityFocusGroup
{
    [SerializeField]
    private Button ContinueButton;
    [SerializeField]
    private Button LoadButton;
    [SerializeField]
    private UIGroupNavigation MainGroup;
    [SerializeField]
    private MainMenuMessageWindow MessageWindow;
    [SerializeField]
    private MainMenuBackground Background;
    [SerializeField]
    private GameObject AlternateBackground;
    [SerializeField]
    private Animator MenuButtons;
    [SerializeField]
    private AudioSource MusicSource;

    public override UIElementPriority Priority => UIElementPriority.None;

    /// <summary>
    /// These flags stop repeated clicks from starting an action twice; only a declined or cancelled
    /// new-game prompt and ShowLoadingMessage clear one.
    /// </summary>
    private bool startingNewGame;
    private bool isContinuing;
    private bool loadingCredits;
    private bool exiting;
    private static MainMenu instance;

    public void NewGame()
    {
        if (this.startingNewGame == true || GameLevelManager.IsLoading == true)
        {
            return;
        }

        this.startingNewGame = true;
        // A confirmation is needed only when the save can be continued or was found corrupted, and
        // the corrupted case uses its own message.
        if (GameSaveManager.GameSave.CanContinue == true || GameSaveManager.SaveFileWasCorrupted == true)
        {
            string confirmationMessage = (GameSaveManager.SaveFileWasCorrupted == true ? "NewGameOverCorruptSaveFile" : "NewGameConfirmation");
            BaseWindowSingleton<ConfirmationWindow>.Instance.Show(TextDatabase.Localize(confirmationMessage), (accepted) =>
            {
                // Rechecked because ShowLoadingMessage can clear the flag while the prompt is
                // open, so a later answer is ignored.
                if (this.startingNewGame == true)
                {
                    if (accepted == true)
                    {
                        this.StartNewGame();
                    }
                    else
                    {
                        this.startingNewGame = false;
                    }
                }
            });
        }
        else
        {
            this.StartNewGame();
        }
    }

    private void StartNewGame()
    {
        // The buttons are hidden during the difficulty choice and shown again only if the choice
        // is cancelled.
        this.MenuButtons.SetBool("IsVisible", false);
        BaseWindowSingleton<DifficultyChoiceWindow>.Instance.Show((choice) =>
        {
            if (choice == null)
            {
                this.MenuButtons.SetBool("IsVisible", true);
                this.startingNewGame = false;
                return;
            }

            // After a choice, startingNewGame stays set, so further New Game clicks are ignored
            // while the game loads.
            GameLevelManager.LoadNewGame(choice.Value);
        });
    }

    public void LoadGame()
    {
        BaseWindowSingleton<GameLoadWindow>.Instance.Show();
    }

    public void Continue()
    {
        if (this.isContinuing == true || GameLevelManager.IsLoading == true)
        {
            return;
        }

        this.isContinuing = true;
        ScreenFade.FadeOut();
        GameManager.ContinueGame();
    }

    public void StartHordeMode()
    {
        if (this.isContinuing == true || GameLevelManager.IsLoading == true)
        {
            return;
        }

        // Horde mode shares the isContinuing flag, so it and Continue block each other.
        this.isContinuing = true;
        BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowSingleWithTitleText(TextDatabase.Localize("HordeModeName"), "HordeModeDescription", "HordeMessage", "StartTheGame", () =>
        {
            ScreenFade.FadeOut();
            GameLevelManager.LoadLevel("HordeMode");
        });
    }

    public void LoadCredits()
    {
        if (this.loadingCredits == true || GameLevelManager.IsLoading == true)
        {
            return;
        }

        this.loadingCredits = true;
        GameLevelManager.LoadLevel("Credits", CheckpointTypes.None);
    }

    public void ShowOptions()
    {
        // Options are blocked once continuing, exiting or loading credits has begun, but not while
        // a new game is starting.
        if (this.isContinuing == true || this.exiting == true || this.loadingCredits == true)
        {
            return;
        }

        BaseWindowSingleton<OptionsMenu>.Instance.Open();
    }

    public void ExitGame()
    {
        if (this.exiting == true)
        {
            return;
        }

        this.exiting = true;
        ScreenFade.FadeOut(() =>
        {
            Application.Quit();
        });
    }

    public static void ShowLoadingMessage()
    {
        if (instance == null)
        {
            return;
        }

        // Closing any confirmation and clearing startingNewGame cancels a pending new-game prompt,
        // because its callback checks that flag.
        BaseWindowSingleton<ConfirmationWindow>.Instance.Close();
        instance.startingNewGame = false;
        if (instance.MessageWindow.IsOpen == false)
        {
            instance.MessageWindow.Open();
        }
    }

    public static void CloseLoadingMessage()
    {
        if (instance == null)
        {
            return;
        }

        Debug.LogError("ShowLoadingMessage");
        if (instance.MessageWindow.IsOpen == true)
        {
            instance.MessageWindow.Close();
        }
    }

    private void Awake()
    {
        // instance is set here and cleared in OnDestroy, so the static helpers do nothing while no
        // menu is loaded.
        instance = this;
        WindowManager.OnFocusGroupOpened(this);
        this.MenuButtons.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        WindowManager.OnFocusGroupClosed(this);
        instance = null;
    }

    private IEnumerator Start()
    {
        InputManager.CurrentMapCategory = InputMapCategories.Map;

        CoroutineScheduler.RunCoroutine(PauseMenuActivator.InitializePauseMenu());

        yield return this.InitializeCoroutine(false);

        yield return null;
    }

    private IEnumerator InitializeCoroutine(bool showLoadingMessage)
    {
        // Without loaded settings the coroutine stops early, and the buttons hidden in Awake stay
        // hidden.
        if (GameSettings.Current == null)
        {
            Debug.LogError("Settings is not initialized yet");
            yield break;
        }

        this.AlternateBackground.SetActive(GameSettings.Current.CreditsEnabled);
        // The credits background replaces the animated one once credits are enabled in settings.
        this.Background.gameObject.SetActive(!GameSettings.Current.CreditsEnabled);

        // On the listed console platforms, graphics options are applied from the stored settings.
        if (Application.platform == RuntimePlatform.PS4 ||
            Application.platform == RuntimePlatform.XboxOne ||
            Application.platform == RuntimePlatform.Switch)
        {
            GameSettings.Current.ApplyGraphicsOptions();
        }

        if (showLoadingMessage == true && this.MessageWindow.IsOpen == false)
        {
            this.MessageWindow.Open();
        }
        
        // Save data must load before the Continue and Load buttons can be decided.
        yield return GameSaveManager.LoadDataCoroutine();

        if (showLoadingMessage == true)
        {
            // Waits for the message window to finish opening, so it is not closed partway through
            // opening.
            yield return new WaitUntil(() => this.MessageWindow.CompletelyOpen == true);
            this.MessageWindow.Close();
        }

        this.ContinueButton.gameObject.SetActive(GameSaveManager.GameSave.CanContinue == true);
        this.LoadButton.gameObject.SetActive(GameSaveManager.GameSave.CanLoadDays == true);

        if (this.MainGroup != null)
        {
            this.MainGroup.SetDirty(1);
        }


        this.MusicSource.outputAudioMixerGroup = MusicManager.Instance.MusicChannel;
        if (this.Background.gameObject.activeSelf == true)
        {
            this.MusicSource.clip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, "MainMenu");
            this.MusicSource.Play();
            // With the animated background, the buttons wait for its intro to finish.
            yield return this.Background.Play();
        }
        else
        {
            this.MusicSource.clip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, "Credits");
            this.MusicSource.Play();
        }

        this.MenuButtons.gameObject.SetActive(true);
        // Achievement fixes run one second after the buttons appear.
        yield return new WaitForSeconds(1f);

        this.FixAchievements();
    }

    /// <summary>
    /// Unlocks achievements implied by ones already held: ARebelsLife grants LifeIsBeautiful,
    /// JusticeMachine grants both of those, and PublicServant grants JackPot.
    /// </summary>
    private void FixAchievements()
    {
        if (AchievementsManager.HasUnlockedAchievement(Achievements.ARebelsLife) == true)
        {
            AchievementsManager.UnlockAchievement(Achievements.LifeIsBeautiful);
        }

        if (AchievementsManager.HasUnlockedAchievement(Achievements.JusticeMachine) == true)
        {
            AchievementsManager.UnlockAchievement(Achievements.LifeIsBeautiful);
            AchievementsManager.UnlockAchievement(Achievements.ARebelsLife);
        }

        if (AchievementsManager.HasUnlockedAchievement(Achievements.PublicServant) == true)
        {
            AchievementsManager.UnlockAchievement(Achievements.JackPot);
        }
    }
}
