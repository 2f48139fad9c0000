/*
 * Drives the city map screen between missions. Once the game has initialized, it finishes a
 * just-completed final mission and shows or hides location pins and connecting paths from the
 * completed-mission list. It then preloads briefing assets, fades in and plays story messages
 * keyed to the last completed mission. After those windows close and the map regains focus, it
 * runs cop management and, on day 1, the shop tutorial chain. Update keeps the street cred label
 * and the Shop and Home buttons in step with whichever window is open. One-time messages and
 * tutorials are chained through callbacks, each guarded by a flag in the game state or in
 * GameSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RiptonMap : PriorityFocusGroup
{
    public override UIElementPriority Priority
    {
        get { return UIElementPriority.Map; }
    }

    [SerializeField]
    private RiptonMapPin[] Pins;

    [SerializeField]
    private MapPath[] Paths;

    [SerializeField]
    private Button ShopButton;

    [SerializeField]
    private UIButtonActionActivator ShopButtonActivator;

    [SerializeField]
    private Button HomeButton;

    [SerializeField]
    private UIButtonActionActivator HomeButtonActivator;

    [SerializeField]
    private TMPro.TextMeshProUGUI Respect;

    [SerializeField]
    private UnityEngine.UI.Image RespectIcon;

    [SerializeField]
    private AudioSource AmbientSound;

    /// <summary>
    /// Holds the street cred last shown. SetStreetCred skips the refresh while this equals the
    /// current game value, and the starting value makes the first call write the label unless
    /// street cred is exactly -100000.
    /// </summary>
    private int lastStreetCred = -100000;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy so the static AmbientSoundVolume reaches the current
    /// map's AudioSource.
    /// </summary>
    private static RiptonMap instance;

    /// <summary>
    /// Set when the shop button tutorial starts, so ShowShop can open the shop while a tutorial
    /// message window is open.
    /// </summary>
    private bool doingShopTutorials;

    /// <summary>
    /// Cop whose detail window ShowShop closed, kept so it can be reopened after the shop; being
    /// static, it outlives this map instance.
    /// </summary>
    public static Employee LastCopInventory { get; set; }

    /// <summary>
    /// Briefing location ShowShop closed, kept for reopening after the shop; None means there is no
    /// briefing to restore.
    /// </summary>
    public static RiptonMapLocations LastBriefingLocation { get; set; }

    /// <summary>
    /// Reads 0 and ignores writes while no map instance exists.
    /// </summary>
    public static float AmbientSoundVolume
    {
        get
        {
            if (instance == null)
            {
                return 0;
            }
            else
            {
                return instance.AmbientSound.volume;
            }
        }
        set
        {
            if (instance != null)
            {
                instance.AmbientSound.volume = value;
            }
        }
    }

    /// <summary>
    /// Does nothing while dragging or while the shop is already open. It also does nothing while a
    /// tutorial message is up, unless the shop button tutorial is the one running.
    /// </summary>
    public void ShowShop()
    {
        if (DragDropManager.IsDragging)
        {
            return;
        }
        if (ShopWindow.AnyIsOpen)
        {
            return;
        }
        if (TutorialMessageWindow.AnyIsOpen && !doingShopTutorials)
        {
            return;
        }

        // Cleared first so windows remembered on an earlier visit are not reopened after this one.
        LastCopInventory = null;
        LastBriefingLocation = RiptonMapLocations.None;

        // The cop detail and briefing windows are closed before the shop opens, and their contents
        // are remembered here.
        if (CopDetailedInfoWindow.AnyIsOpen)
        {
            LastCopInventory = CopDetailedInfoWindow.Instance.Cop;
            CopDetailedInfoWindow.Instance.Close();
        }
        if (BriefingScreen.AnyIsOpen)
        {
            LastBriefingLocation = BriefingScreen.Instance.Location;
            BriefingScreen.Instance.Close();
        }

        // Of the three callbacks, the first runs the one-time shop messages. The second reopens
        // the remembered briefing and cop windows, but only once the sniper leave message has been
        // shown. The third shows that message.
        ShopWindow.Instance.Show(() =>
        {
            DoShopMessages(null);
        }, () =>
        {
            if (GameManager.State.Messasge.SniperLeaveMessage)
            {
                if (LastBriefingLocation != RiptonMapLocations.None)
                {
                    BriefingScreen.Instance.Show(LastBriefingLocation, null);
                }
                if (LastCopInventory != null)
                {
                    CopDetailedInfoWindow.Instance.Show(LastCopInventory, null);
                }
            }
        }, () =>
        {
            ShowSniperLeaveMessage(() => { });
        });
    }

    /// <summary>
    /// Closes the shop or briefing window only when it holds focus; ignored while dragging.
    /// </summary>
    public void GoBack()
    {
        if (DragDropManager.IsDragging)
        {
            return;
        }
        if (ShopWindow.AnyIsOpen && ShopWindow.Instance.HasFocus)
        {
            ShopWindow.Instance.Close();
        }
        if (BriefingScreen.AnyIsOpen && BriefingScreen.Instance.HasFocus)
        {
            BriefingScreen.Instance.CloseWithHomeButton();
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Unregisters the focus group and restores the screen fade-in that Start switched off.
    /// </summary>
    void OnDestroy()
    {
        WindowManager.OnFocusGroupClosed(this);
        instance = null;
        ScreenFade.FadeInEnabled = true;
    }

    private IEnumerator Start()
    {
        // Kept off until the map is populated and preloaded, then re-enabled below just before
        // FadeIn.
        ScreenFade.FadeInEnabled = false;

        // Waits for any initialization in progress to end, then for the game to be fully
        // initialized.
        yield return new WaitWhile(() => GameManager.Initializing);
        yield return new WaitUntil(() => GameManager.GameInitialized);

        // On Switch, PS4 and Xbox One the graphics options are reapplied each time the map loads.
        if (Application.platform == RuntimePlatform.Switch
            || Application.platform == RuntimePlatform.PS4
            || Application.platform == RuntimePlatform.XboxOne)
        {
            GameSettings.Current.ApplyGraphicsOptions();
        }

        InputManager.CurrentMapCategory = InputMapCategories.Default;

        // should only be true if you just came back from the final mission
        if (GameManager.State.Tactics.IsFinished)
        {
            // After a 2-second pause the final mission is finished and saved. The coroutine waits
            // for the save callback, which clears the flag whether or not the save succeeded.
            yield return new WaitForSeconds(2f);
            GameManager.State.Tactics.FinishTheMission();

            bool saving = true;
            GameSaveManager.SaveGame(null, null, false, false, (success) =>
            {
                saving = false;
            });

            yield return new WaitWhile(() => saving);
        }

        // Missions unlocked by the last completed one; see GetAvailableLocations.
        List<RiptonMapLocations> newLocations = RiptonMapLocationsExtensions.GetAvailableLocations(GameManager.State.CompletedMissions);

        // A pin shows if its mission is completed or newly available, and completed pins stay
        // visible but not clickable. For example, after Bank the Bank pin shows disabled and the
        // Railways pin shows clickable.
        for (int i = 0; i < Pins.Length; i++)
        {

            RiptonMapLocations location = Pins[i].Location;
            bool completed = GameManager.State.CompletedMissions.Contains(location);
            bool available = newLocations.Contains(location);

            // The PhotoStudio pin is hidden whenever PhotoStudioSnowy is unlocked, even if
            // PhotoStudio was completed and would otherwise show disabled.
            if (location == RiptonMapLocations.PhotoStudio && newLocations.Contains(RiptonMapLocations.PhotoStudioSnowy))
            {
                Pins[i].gameObject.SetActive(false);
            }
            else if (completed || available)
            {
                Pins[i].gameObject.SetActive(true);
                Pins[i].Initialize(Pins[i].Location, OnPinClick);
                Pins[i].Button.interactable = !completed;
            }
            else
            {
                Pins[i].gameObject.SetActive(false);
            }
        }

        // A path is drawn only when both of its ends are completed or newly available. With Bank
        // completed and Railways available, a path joining Bank and Railways would show.
        foreach (MapPath path in Paths)
        {
            bool l1completed = GameManager.State.CompletedMissions.Contains(path.Location1);
            bool l2completed = GameManager.State.CompletedMissions.Contains(path.Location2);

            foreach (RiptonMapLocations location in newLocations)
            {
                if (location == path.Location1)
                {
                    l1completed = true;
                }
                if (location == path.Location2)
                {
                    l2completed = true;
                }
            }

            path.Path.SetActive(l1completed && l2completed);
        }

        // Writes the label before fading in; Update keeps it current afterwards.
        SetStreetCred(GameManager.State.StreetCred);
        yield return Preload(newLocations);

        yield return new WaitForSeconds(0.5f);
        ScreenFade.FadeInEnabled = true;
        ScreenFade.FadeIn();

        // Registers the map as a focus group only after fade-in; HasFocus is awaited further down.
        WindowManager.OnFocusGroupOpened(this);

        // The story message depends on the last completed mission: Estate triggers the abduction,
        // Airport or ConstructionSite the rescue and then the other cop's death, Casino the sniper
        // death, and Railways the erase-save tutorial.
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Estate)
        {
            ShowAbductionMessage();
        }
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Airport
            || GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.ConstructionSite)
        {
            ShowSavedCopMessage(() =>
            {
                ShowAbductedCopDeath(null);
            });
        }
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Casino)
        {
            ShowSniperDeathMessage();
        }
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Railways)
        {
            ShowEraseSaveTutorial(() =>
            {
                // don't really need to wait for this one
                DispatchMessageWindow.Instance.Show(TextDatabase.Localize("AfterRailwayStation_DispatchMessageOnMainMap"));
            });
        }

        // Wait until the last window is closed so we can start the Cop
        // Management
        yield return new WaitUntil(() => HasFocus);

        // Cop management runs only after focus returns, so its portrait messages come after the
        // story windows.
        yield return CopManagement();

        if (GameManager.State.Day == 1)
        {
            DoDay1Messages();
        }
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Waits out any asset bundle load in progress, then loads the "&lt;Location&gt;_Briefing"
    /// tactics asset for each unlocked location (for Railways, "Railways_Briefing"). It then queues
    /// the map's windows for preload and waits until the UI load queue is empty.
    /// </summary>
    private IEnumerator Preload(List<RiptonMapLocations> newLocations)
    {
        yield return GameAssetBundleManager.WaitWhileLoading();
        foreach (RiptonMapLocations location in newLocations)
        {
            yield return GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.Tactics, location + "_Briefing");
        }

        BriefingScreen.PreloadWindow();
        CopDetailedInfoWindow.PreloadWindow();
        ShopWindow.PreloadWindow();
        MessageWithPortraitWindow.PreloadWindow();
        DispatchMessageWindow.PreloadWindow();
        MapLocationWindow.PreloadWindow();

        yield return new WaitWhile(() => UIAssetBundleAsyncLoadQueue.IsLoading);
    }

    /// <summary>
    /// DoCopManagement fills the lists of cops joining and leaving. Each message coroutine is
    /// awaited, so the portraits appear one at a time.
    /// </summary>
    private IEnumerator CopManagement()
    {
        List<Employee> copsToLeave = new List<Employee>();
        List<Employee> copsToJoin = new List<Employee>();
        GameManager.State.Employees.DoCopManagement(copsToLeave, copsToJoin);

        // Cops flagged WantsToLeave are announced first, and LetTheCopsLeave is called only after
        // every such message has been shown.
        foreach (Employee cop in GameManager.State.Employees.Employees)
        {
            if (cop.WantsToLeave)
            {
                yield return MessageWithPortraitWindow.Instance.ShowCopCoroutine(TextDatabase.Localize("EaglesKillerIsLeavingMessage"), cop);
            }
        }
        GameManager.State.Employees.LetTheCopsLeave();

        foreach (Employee cop in copsToJoin)
        {
            yield return MessageWithPortraitWindow.Instance.ShowCopCoroutine(TextDatabase.Localize("HighStreetCred_CopComesMessage"), cop);
        }

        foreach (Employee cop in copsToLeave)
        {
            yield return MessageWithPortraitWindow.Instance.ShowCopCoroutine(TextDatabase.Localize("LowStreetCred_CopLeavesMessage"), cop);
        }

        GameManager.State.Employees.CheckForDuplicateCops();
    }

    /// <summary>
    /// Picks two cops to kidnap after the Estate mission. The roster is sorted, then eligible cops
    /// are taken in priority order until there are two. Influencer replacement cops come first,
    /// when an influencer id is set and a replacement id differs from its base id. Next come
    /// non-invincible males, then non-invincible females, each scanned from the end of the list.
    /// Example: with no influencer and one eligible male, that male and the last eligible female
    /// are taken.
    /// </summary>
    private void ShowAbductionMessage()
    {
        GameManager.State.Employees.Employees.Sort();
        List<Employee> copsToAbduct = new List<Employee>();

        if (!string.IsNullOrEmpty(GameManager.State.InfluencerId))
        {
            // Girls get priority inheriting a spot
            string toAbductId = InfluencerDatabase.Instance.GetReplacementId("COP0001");
            Employee lunaProxy;
            if (toAbductId != "COP0001")
            {
                lunaProxy = GameManager.State.Employees[toAbductId];
                if (lunaProxy != null && !lunaProxy.IsDead && !lunaProxy.IsInvincible)
                {
                    copsToAbduct.Add(lunaProxy);
                }
            }

            toAbductId = InfluencerDatabase.Instance.GetReplacementId("COP0003");
            if (toAbductId != "COP0003")
            {
                Employee sandraProxy = GameManager.State.Employees[toAbductId];
                if (sandraProxy != null && !sandraProxy.IsDead && !sandraProxy.IsInvincible)
                {
                    copsToAbduct.Add(sandraProxy);
                }
            }
        }

        for (int i = GameManager.State.Employees.Employees.Count - 1; i >= 0 && copsToAbduct.Count < 2; i--)
        {
            Employee cop = GameManager.State.Employees.Employees[i];
            if (cop.Gender == GenderTypes.Male && !copsToAbduct.Contains(cop) && !cop.IsInvincible)
            {
                copsToAbduct.Add(cop);
            }
        }

        for (int i = GameManager.State.Employees.Employees.Count - 1; i >= 0 && copsToAbduct.Count < 2; i--)
        {
            Employee cop = GameManager.State.Employees.Employees[i];
            if (cop.Gender == GenderTypes.Female && !copsToAbduct.Contains(cop) && !cop.IsInvincible)
            {
                copsToAbduct.Add(cop);
            }
        }

        // Any count other than two only logs an error; whoever was collected is still kidnapped.
        if (copsToAbduct.Count != 2)
        {
            Debug.LogError("Could get 2 cops for kidnapping");
        }

        foreach (Employee abducted in copsToAbduct)
        {
            GameManager.State.Employees.KidnapEmployees(abducted);
        }

        TacticsMessageWithPictureWindow.Instance.ShowSingle("AbductionTitle", "AbductionMessage", "AbductionMessage");
    }

    /// <summary>
    /// Airport rescues KidnappedEmployees[0], and any other last mission (here ConstructionSite)
    /// rescues index 1.
    /// </summary>
    private void ShowSavedCopMessage(Action callback)
    {
        RiptonMapLocations completedMission = GameManager.State.CompletedMissions.LastItem();
        Employee savedCop = null;
        if (completedMission == RiptonMapLocations.Airport)
        {
            savedCop = GameManager.State.Employees.KidnappedEmployees[0];
        }
        else
        {
            savedCop = GameManager.State.Employees.KidnappedEmployees[1];
        }

        MessageWithPortraitWindow.Instance.ShowCop(TextDatabase.Localize("RescuedCopMessage"), savedCop, callback);
    }

    /// <summary>
    /// Shows the death of the cop the finished mission did not rescue, then calls SaveKidnapped
    /// with the rescued cop's index. Airport shows index 1 and saves 0; ConstructionSite shows 0
    /// and saves 1.
    /// </summary>
    private void ShowAbductedCopDeath(Action callback)
    {
        Employee cop;
        // not a bug
        if (GameManager.State.CompletedMissions.LastItem() == RiptonMapLocations.Airport)
        {
            cop = GameManager.State.Employees.KidnappedEmployees[1];
            TacticsMessageWithPictureWindow.Instance.ShowSingleWithTitleText(cop.FullName, "CantSaveEveryoneMessage2", "CantSaveEveryone2", "Proceed", callback);
            GameManager.State.Employees.SaveKidnapped(0); // save killer
        }
        else
        {
            cop = GameManager.State.Employees.KidnappedEmployees[0];
            TacticsMessageWithPictureWindow.Instance.ShowSingleWithTitleText(cop.FullName, "CantSaveEveryoneMessage1", "CantSaveEveryone1", "Proceed", callback);
            GameManager.State.Employees.SaveKidnapped(1); // save prostitute
        }
    }

    private void ShowSniperDeathMessage()
    {
        TacticsMessageWithPictureWindow.Instance.ShowSingle("RidiculousDeathTitle", "RidiculousDeathMessage", "RidiculousDeath");
    }

    /// <summary>
    /// Formats the value and flips the icon for negative street cred: -5 rotates it 180° about Z,
    /// while 0 or more uses no rotation.
    /// </summary>
    private void SetStreetCred(int streetCred)
    {
        if (lastStreetCred == GameManager.State.StreetCred)
        {
            return;
        }

        Respect.text = GameUtilities.FormatStreetCred(streetCred);
        RespectIcon.transform.rotation = streetCred >= 0
            ? Quaternion.identity
            : Quaternion.Euler(0, 0, 180);

        lastStreetCred = GameManager.State.StreetCred;
    }

    /// <summary>
    /// Runs every frame once the game is initialized.
    /// </summary>
    void Update()
    {
        if (!GameManager.GameInitialized)
        {
            return;
        }

        SetStreetCred(GameManager.State.StreetCred);
        // Home is usable only while a briefing has focus. Shop is usable only while no shop is
        // open and the map, a briefing or a cop detail window has focus outside a briefing
        // tutorial.
        HomeButton.interactable = BriefingScreen.AnyIsOpen && BriefingScreen.Instance.HasFocus;
        ShopButton.interactable = !ShopWindow.AnyIsOpen
                                && (HasFocus
                                || (BriefingScreen.AnyIsOpen && BriefingScreen.Instance.HasFocus && !BriefingScreen.Instance.DoingTutorials)
                                || (CopDetailedInfoWindow.AnyIsOpen && CopDetailedInfoWindow.Instance.HasFocus && !BriefingScreen.Instance.DoingTutorials));

        // The button activators follow the open window in this order: cop details, then briefing,
        // then shop (Home only), otherwise none.
        if (CopDetailedInfoWindow.AnyIsOpen)
        {
            HomeButtonActivator.FocusGroup = CopDetailedInfoWindow.Instance;
            ShopButtonActivator.FocusGroup = CopDetailedInfoWindow.Instance;
        }
        else if (BriefingScreen.AnyIsOpen)
        {
            HomeButtonActivator.FocusGroup = BriefingScreen.Instance;
            ShopButtonActivator.FocusGroup = BriefingScreen.Instance;
        }
        else if (ShopWindow.AnyIsOpen)
        {
            HomeButtonActivator.FocusGroup = ShopWindow.Instance;
            ShopButtonActivator.FocusGroup = null;
        }
        else
        {
            HomeButtonActivator.FocusGroup = null;
            ShopButtonActivator.FocusGroup = null;
        }
    }

    /// <summary>
    /// Clearing the flag keeps DoShopButtonTutorial from returning early; that tutorial starts
    /// after the two-page hunt message closes.
    /// </summary>
    private void DoDay1Messages()
    {
        // Switch the shop button tutorial back on for day 1
        GameSettings.Current.Tutorial.Shop1Tutorial = false;
        TacticsMessageWithPictureWindow.Instance.Show("TheHuntForZuevTitle", new[] { "TheHuntForZuevMessage1", "TheHuntForZuevMessage2" }, new[] { "TheHuntForZuev1", "TheHuntForZuev2" }, "Proceed", () =>
        {
            DoShopButtonTutorial(() => { });
        });
    }

    /// <summary>
    /// Shown once per game state. The flag is set before the window opens, and later calls just
    /// invoke the callback.
    /// </summary>
    private void ShowSniperLeaveMessage(Action callback)
    {
        if (GameManager.State.Messasge.SniperLeaveMessage)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        GameManager.State.Messasge.SniperLeaveMessage = true;
        MessageWithPortraitWindow.Instance.ShowSniper(TextDatabase.Localize("SniperIsLeavingMessage"), callback);
    }

    /// <summary>
    /// The tutorial flag lives in GameSettings and is set and saved only in the message's close
    /// callback.
    /// </summary>
    private void ShowEraseSaveTutorial(Action callback)
    {
        if (GameSettings.Current.Tutorial.SaveEraseTutorial)
        {
            callback?.Invoke();
            return;
        }
        TutorialMessageWindow.Instance.ShowSimpleMessage(TextDatabase.Localize("Tutorial_SaveErase"), () =>
        {
            GameSettings.Current.Tutorial.SaveEraseTutorial = true;
            GameSettings.Current.Save(null);
            callback?.Invoke();
        });
    }

    /// <summary>
    /// Runs once per settings. The tutorial window highlights the Shop button, which is made
    /// interactable for it, and the completion flag is saved in the FocusObject callback.
    /// </summary>
    private void DoShopButtonTutorial(Action callback)
    {
        if (GameSettings.Current.Tutorial.Shop1Tutorial)
        {
            callback?.Invoke();
            return;
        }

        doingShopTutorials = true;

        TutorialMessageWindow.Instance.Show(false, true, () =>
        {
            ShopButton.interactable = true;

            TutorialMessageWindow.Instance.FocusObject(ShopButton.gameObject, false, true, () =>
            {
                GameSettings.Current.Tutorial.Shop1Tutorial = true;
                GameSettings.Current.Save(null);
                callback?.Invoke();
            });
            TutorialMessageWindow.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Shop2"), TutorialArrows.TopLeft, new Vector2(-878, 478));
        });
    }

    /// <summary>
    /// On the first shop visit of a game, grants the starting money once, then shows the budget
    /// message followed by the street cred tutorial. Later visits only run the callback.
    /// </summary>
    private void DoShopMessages(Action callback)
    {
        if (GameManager.State.Messasge.ShopMessageShown)
        {
            callback?.Invoke();
            return;
        }
        GameManager.State.Messasge.ShopMessageShown = true;

        GameManager.State.GiveInitialMoeny();

        TacticsMessageWithPictureWindow.Instance.ShowSingle("OperationsBudgetTitle", "OperationsBudgetMessage", "OperationsBudgetMessage", () =>
        {
            ShowStreetCredTutorial(callback);
        });
    }

    /// <summary>
    /// Shown once per settings; the flag is saved after the icon window closes.
    /// </summary>
    private void ShowStreetCredTutorial(Action callback)
    {
        if (GameSettings.Current.Tutorial.StreetCredTutorial)
        {
            callback?.Invoke();
            return;
        }

        TutorialWithIconWindow.Instance.ShowSingle("StreetCredTitle", "StreetCredMessage", "StreetCredIcon", () =>
        {
            GameSettings.Current.Tutorial.StreetCredTutorial = true;
            GameSettings.Current.Save(null);
            callback?.Invoke();
        });
    }

    /// <summary>
    /// A pin click shows the location window and, from its callback, the briefing for that pin's
    /// location.
    /// </summary>
    private void OnPinClick(RiptonMapPin pin)
    {
        MapLocationWindow.Instance.Show(pin, () =>
        {
            BriefingScreen.Instance.Show(pin.Location, () =>
            {
            });
        });
    }
}
