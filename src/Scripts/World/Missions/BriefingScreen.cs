/*
 * Drives the mission briefing window for one map location. Show fills the titles and objectives
 * from mission data and keeps a briefing map instance, which is reused while the location is
 * unchanged so placed cops survive reopening. On open, a callback chain runs the one-time
 * tutorials, then the objectives popup and location-specific messages; each step either continues
 * at once or continues when its window closes. Persistent flags in the tutorial settings and
 * message state keep each step from repeating. Proceed checks platform install state and
 * unequipped cops before starting the mission and loading its scene. Looping briefing music lowers
 * the map ambience and is stopped unless the shop is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BriefingScreen : BaseWindowSingleton<BriefingScreen>
{
	/// <summary>
	/// With MaxCops 4, three placed cops still allow adding and four do not.
	/// </summary>
	public bool CanAddMoreCops => map.Cops < data.MaxCops;
	public bool DoingTutorials { get; private set; }
	public RiptonMapLocations Location { get; private set; }

	[SerializeField] private OverlayCardList CardList = null;
	[SerializeField] private TMPro.TextMeshProUGUI Title = null;
	[SerializeField] private TMPro.TextMeshProUGUI TitleShadow = null;
	[SerializeField] private TMPro.TextMeshProUGUI SlotsAvailable = null;
	[SerializeField] private TMPro.TextMeshProUGUI SlotsAvailableShadow = null;
	[SerializeField] private RectTransform MapRoot = null;
	[SerializeField] private Button ProceedButton = null;
	[SerializeField] private FillButton ProceedButtonFill = null;
	[SerializeField] private TMPro.TextMeshProUGUI Objective1Text = null;
	[SerializeField] private GameObject Objective2Root = null;
	[SerializeField] private TMPro.TextMeshProUGUI Objective2Text = null;
    [SerializeField] private RoundCursor Cursor = null;
	[SerializeField] private Color FullColor = Color.green;
	[SerializeField] private Color EmptyColor = Color.red;

	[NonSerialized]
	private MissionData data;
	private Action closeCallback;
	private BriefingMap map;
	private Animator ProceedButtonAnimator;
	private bool cameFromShop;
	private AudioSource music;
	private bool didMainObjectiveTutorial;
	private bool madePhotoStudioChoice;
	private Transform overlayCardsOriginalParent;

	public void Show(RiptonMapLocations location, Action closeCallback)
	{
		Open();
		this.closeCallback = closeCallback;
		Location = location;
		data = MissionDatabase.Instance[location];
		Title.text = data.Title;
		TitleShadow.text = data.Title;
		Objective1Text.text = data.Objective1;
		// The second objective is hidden when blank, and also always hidden for the BookStore
		// location.
		Objective2Root.SetActive(!string.IsNullOrWhiteSpace(data.Objective2) && location != RiptonMapLocations.BookStore);
		Objective2Text.text = data.Objective2;
		ProceedButtonAnimator = ProceedButton.GetComponent<Animator>();
        // Tactics state and the photo studio choice are reset only when the requested location
        // changes, so reopening the same briefing keeps the prior setup.
        if (map == null || map.Location != location)
		{
            madePhotoStudioChoice = false;
            GameManager.State.Tactics.InitializeMission(location);
		}
		// The map prefab is keyed by the mission data's location. A map for another location is
		// cleared of cops and destroyed before a new one is loaded.
		if (map != null && map.Location != data.Location)
		{
			map.RemoveAllCops();
            Destroy(map.gameObject);
			map = null;
		}
		if (map == null)
		{
			BriefingMap mapPrefab = GameAssetBundleManager.LoadPrefab<BriefingMap>(AssetCategory.Tactics, data.Location + "_Briefing");
			map = Instantiate(mapPrefab, MapRoot);
			map.Initialize(data, OnSlotsChanged);
		}
		SlotsAvailable.color = Color.white;
		OnSlotsChanged();
		CardList.Open();
		InputManager.CurrentMapCategory = InputMapCategories.Map;
		// Read later by ShowMainObjective so returning from the shop does not pop the objectives
		// window again.
		cameFromShop = BaseWindowSingleton<ShopWindow>.AnyIsOpen;
	}

    public void CloseWithHomeButton() 
	{
        madePhotoStudioChoice = false;
		Close();
	}

	protected override void OnOpen()
	{
		// Reset each open; DoBriefingTutorial sets it so the objectives popup is not shown twice
		// in one opening.
		didMainObjectiveTutorial = false;
		// Tutorials run first, then the objectives popup, photo studio choice, sniper message and
		// the two Jack messages, each started by the previous one's callback.
		DoTutorials(() =>
            ShowMainObjective(() => 
			ShowPhotoStudioChoice(() => 
			ShowSniperMessage(() => 
			ShowJacksMessage1(() => 
			ShowJacksMessage2(null))))));

		// Music is created only if none is playing, so reopening while it continues (for example
		// from the shop) does not stack tracks. Ambient map sound is muted while it plays.
		if (music == null)
		{
			AudioClip clip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, "Briefing");
			music = SoundEffectManager.PlaySound(clip);
			music.outputAudioMixerGroup = MusicManager.Instance.MusicChannel;
			music.loop = true;
			RiptonMap.AmbientSoundVolume = 0;
		}
	}

	private void ShowMainObjective(Action callback)
	{
		if (didMainObjectiveTutorial || BaseWindowSingleton<CopDetailedInfoWindow>.AnyIsOpen || cameFromShop)
		{
			callback();
			return;
		}
		BaseWindowSingleton<BriefingObjectivesWindow>.Instance.Show(data);
		BaseWindowSingleton<BriefingObjectivesWindow>.Instance.CallOnClose(callback);
	}

	private void ShowPhotoStudioChoice(Action callback)
	{
		// The gate applies only to the two photo studio locations. The flag is set before showing
		// and cleared on location change or the home button, so the choice is asked once per
		// mission setup.
		if (madePhotoStudioChoice || data.Location != RiptonMapLocations.PhotoStudio && data.Location != RiptonMapLocations.PhotoStudioSnowy)
		{
			callback();
			return;
		}
		madePhotoStudioChoice = true;
        // The selected option is ignored here; the choice window itself writes the reward and
        // street-cred values.
        BaseWindowSingleton<PhotoStudioChoiceWindow>.Instance.Show(data.Location, choice => callback());
	}

	private void ShowSniperMessage(Action callback)
	{
		// && binds tighter than ||, so the message is skipped when the location is neither
		// PhotoStudio nor Estate, or when it was already shown.
		if (data.Location != RiptonMapLocations.PhotoStudio && data.Location != RiptonMapLocations.Estate ||
			GameManager.State.Messasge.NewSniperMessage)
		{
			if (callback != null)
				callback();
			return;
		}
		GameManager.State.Messasge.NewSniperMessage = true;
		BaseWindowSingleton<MessageWithPortraitWindow>.Instance.ShowSniper(TextDatabase.Localize("NewSniperMessage"), callback);
	}
    
	private void ShowJacksMessage1(Action callback)
	{
		if (data.Location != RiptonMapLocations.Mines ||
			GameManager.State.Messasge.JacksMessage1)
		{
            if (callback != null)
				callback();
			return;
		}
		GameManager.State.Messasge.JacksMessage1 = true;
        BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowSingle("", "Mine_MessageFromJack", "MessageFromJack1", callback);
		// Two tasers are granted together with the message. The flag set above keeps the grant to
		// once.
		GameManager.State.Inventory.Items.Add(TacticsItems.Taser);
		GameManager.State.Inventory.Items.Add(TacticsItems.Taser);
	}

	private void ShowJacksMessage2(Action callback)
	{
		if (data.Location != RiptonMapLocations.Mall ||
			GameManager.State.Messasge.JacksMessage2)
		{
			if (callback != null)
				callback();
			return;
		}
		GameManager.State.Messasge.JacksMessage2 = true;
		BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowSingle("", "DDM_MessageFromJack", "MessageFromJack2", callback);
	}

	protected override void Update()
	{
		if (!IsOpen) return;

		// The detailed cop window covers the proceed button, so it is hidden while that window is
		// open.
		ShowHideButtons(ProceedButtonAnimator);

		// Restarts the music if it stopped while the window is open and not closing.
		if (!Closing && music != null && !music.isPlaying)
		{
			music.Play();
		}
	}

	private void ShowHideButtons(Animator buttonAnimator)
	{
		if (BaseWindowSingleton<CopDetailedInfoWindow>.Instance.IsOpen)
		{
			// Triggers fire only from the settled Visible or Hidden state on animator layer 1.
			// Calling every frame therefore does not queue repeated triggers during a transition.
			if (buttonAnimator.GetCurrentAnimatorStateInfo(1).IsName("Visible"))
			{
				buttonAnimator.SetTrigger("Hide");
			}
		}
		else
		{
			if (buttonAnimator.GetCurrentAnimatorStateInfo(1).IsName("Hidden"))
			{
				buttonAnimator.SetTrigger("Show");
			}
		}
	}

	private void DoTutorials(Action callback)
	{
		// Stays true until the last tutorial in the chain calls back, and is then cleared before
		// continuing to the messages.
		DoingTutorials = true;
		DoSniperLeaveMessage(() => 
			DoBriefingTutorial(() =>
			DoEquipementTutorial(() =>
			DoContractTutorial(() =>
			DoTiredCopsTutorial(() =>
			DoInjuredCopTutorial(() =>
			{
				DoingTutorials = false;
				callback();
			}))))));
	}

	private void DoSniperLeaveMessage(Action callback)
	{
		if (map.Location == RiptonMapLocations.Railways && !GameManager.State.Messasge.SniperTheftShown)
		{
			GameManager.State.Messasge.SniperTheftShown = true;
			BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.Show("SniperLeaveMessageTitle", new string[] { "SniperLeaveMessage" }, new string[] { "SniperThiefMessage" }, "Proceed", callback);
			return;
		}
		if (callback != null)
			callback();
	}

	private void DoBriefingTutorial(Action callback)
	{
		if (GameSettings.Current.Tutorial.BriefingTutorial)
		{
			callback?.Invoke();
			return;
		}

		// Marks the objectives as already presented, so ShowMainObjective skips its popup after
		// this tutorial.
		didMainObjectiveTutorial = true;

		// Lifts the cursor above the tutorial overlay so it stays usable while the overlay is up.
		PutCursorOnHighestLayer();

		BaseWindowSingleton<TutorialMessageWindow>.Instance.Show(darkenScreen: false, thinSlides: true,
			() =>
			{
				BaseWindowSingleton<TutorialMessageWindow>.Instance.FocusObject(map.Objectives.gameObject, centered: false, buttonIsActive: true,
					() =>
					{
						GameSettings.Current.Tutorial.BriefingTutorial = true;
						GameSettings.Current.Save(null);
						// The completion flag is saved when the focused objectives are clicked,
						// but the chain continues only once the objectives window closes.
						BaseWindowSingleton<BriefingObjectivesWindow>.Instance.CallOnClose(callback);
						ResetCursorToOriginalLayer();
					});
				// The message sits 120 units right of the objectives with a left-pointing arrow.
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Stealth"), TutorialArrows.Left, map.Objectives.transform.localPosition + new Vector3(120, 0));
			});
	}

	private void DoEquipementTutorial(Action callback)
	{
		if (GameSettings.Current.Tutorial.EquipmentTutorial)
		{
			callback?.Invoke();
			return;
		}

		BaseWindowSingleton<TutorialMessageWindow>.Instance.Show(darkenScreen: false, thinSlides: true,
			() => 
			{ 
				// The cards are raised so they stay clickable above the tutorial. The progress
				// button is hidden, so the tutorial advances only by opening a cop's detail
				// window.
				PutCardsOnHighestLayer();
				BaseWindowSingleton<CopDetailedInfoWindow>.Instance.CallOnOpen(() =>
				{
					BaseWindowSingleton<TutorialMessageWindow>.Instance.Close();
					ResetCardsToOriginalLayer();
					BaseWindowSingleton<CopDetailedInfoWindow>.Instance.CallOnClose(() =>
					{
						// The flag is saved only after the detail window closes, so leaving
						// earlier repeats this tutorial next time.
						GameSettings.Current.Tutorial.EquipmentTutorial = true;
						GameSettings.Current.Save(null);
						callback?.Invoke();
					});
				});
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ToggleProgressButton(false);
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Equipments"), TutorialArrows.None, new Vector2(0, -200));
			});
	}

	private void DoContractTutorial(Action callback)
	{
		// Skipped when the mission has no contracts, since the tutorial points at the first one.
		if (GameSettings.Current.Tutorial.ContractTutorial || data.Contracts.Count == 0)
		{
			callback?.Invoke();
			return;
		}

		PutCursorOnHighestLayer();

		BaseWindowSingleton<TutorialMessageWindow>.Instance.Show(darkenScreen: false, thinSlides: true,
			() =>
			{
				Vector3 pos = map.Contracts[0].transform.localPosition;
				// The message goes 100 units toward the centre of the contract, with a matching
				// arrow: a contract at x 250 gives a right arrow at 150, and one at -250 gives a
				// left arrow at -150.
				TutorialArrows direction = pos.x > 0 ? TutorialArrows.Right : TutorialArrows.Left;

				if (pos.x > 0)
					pos.x -= 100;
				else
					pos.x += 100;

				BaseWindowSingleton<TutorialMessageWindow>.Instance.FocusObject(map.Contracts[0].gameObject, centered: false, buttonIsActive: true,
					() =>
					{
						GameSettings.Current.Tutorial.ContractTutorial = true;
						GameSettings.Current.Save(null);
						map.Contracts[0].ShowContractInfo();
						BaseWindowSingleton<BriefingContractWindow>.Instance.DoOnClose(callback);
						ResetCursorToOriginalLayer();
					});
				// The first two messages advance with the progress button while clicks on the
				// contract are blocked. The third hides the button and re-enables clicks so
				// selecting the contract triggers the focus callback.
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ToggleProgressButton(true);
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ToggleFocusObjectRayCast(false);
				BaseWindowSingleton<TutorialMessageWindow>.Instance.RemoveOtherButtonListeners();
				BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Contracts1"), direction, pos, false,
					() => 
					{
						BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Contracts2"), direction, pos, false,
							() =>
							{
								BaseWindowSingleton<TutorialMessageWindow>.Instance.ToggleProgressButton(false);
								BaseWindowSingleton<TutorialMessageWindow>.Instance.ToggleFocusObjectRayCast(true);
								BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowMessage(TextDatabase.Localize("Tutorial_Contracts3"), direction, pos);
							});
					});
			});
	}

	private void DoTiredCopsTutorial(Action callback)
	{
		// Shown once, from day 2 onward. The flag is saved before the window opens.
		if(GameManager.State.Day >= 2 && !GameSettings.Current.Tutorial.TiredCopTutorial)
		{
			GameSettings.Current.Tutorial.TiredCopTutorial = true;
			GameSettings.Current.Save(null);
			BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_TiredCops", "Tutorial_TiredCops", callback);
			return;
		}
		if (callback != null)
			callback();
	}

	private void DoInjuredCopTutorial(Action callback)
	{
		Employee injuredCop = GameManager.State.Employees.GetFirstInjured();
		// Runs only after the equipment tutorial has been completed, once, and only when some
		// employee is injured.
		if (!GameSettings.Current.Tutorial.EquipmentTutorial || GameSettings.Current.Tutorial.InjuryTutorial || injuredCop == null)
		{
			callback?.Invoke();
			return;
		}

		// Shows the portrait message first, then opens that cop's detail window. The flag is saved
		// when that window closes.
		BaseWindowSingleton<MessageWithPortraitWindow>.Instance.ShowCop(TextDatabase.Localize("Tutorial_Healing1"), injuredCop,
			() =>
				BaseWindowSingleton<CopDetailedInfoWindow>.Instance.Show(injuredCop, () =>
				{
					GameSettings.Current.Tutorial.InjuryTutorial = true;
					GameSettings.Current.Save(null);
					callback?.Invoke();
				}));
	}

	public bool AddResource(ResourceCard resourceCard)
	{
		// Returns false without touching the map when all slots are filled.
		if (!CanAddMoreCops)
			return false;
		map.AddCopsToMainObjective(resourceCard);
		return true;
	}

	public void PutBackToList(ResourceCard card)
	{
		CardList.PutBack(card);
		// The card list is re-sorted after each return so the returned card lands in its sorted
		// place.
		CardList.SortCards();
	}

	public void Proceed()
	{
        if (!CanLoadMission())
        {
            return;
        }
        // Any assigned cop with no items triggers a confirmation. Declining resets the
        // hold-to-fill proceed button so it can be pressed again.
        List<Employee> copsWithoutItems = new List<Employee>();
        foreach (Employee cop in GameManager.State.Tactics.Cops)
        {
            if (cop.Items.Count == 0)
            {
                copsWithoutItems.Add(cop);
            }
        }
        if (copsWithoutItems.Count > 0)
        {
            BaseWindowSingleton<UnequippedCopsWindow>.Instance.Show(copsWithoutItems, (accepted) =>
            {
                if (accepted)
                {
                    LoadMissionLevel();
                }
                else
                {
                    ProceedButtonFill.ResetFill();
                }
            });
        }
        else
        {
            LoadMissionLevel();
        }

    }

    private bool CanLoadMission()
    {
		// Only Xbox One checks streaming install state. Other platforms always allow loading.
		if (Application.platform != RuntimePlatform.XboxOne)
			return true;
		
		bool fullyInstalled = XboxOneStreamingInstall.IsFullyInstalled;
		if (!fullyInstalled)
		{
            ScreenFade.ShowFullScreenMessage(TextDatabase.Localize("StreamingInstallMessage"), TextDatabase.Localize("Ok"), null, choice =>
			{
				ScreenFade.HideFullScreenMessage();
				ScreenFade.FadeIn();
				// Dismissing the message resets the proceed button fill. Proceed itself simply
				// returns on false.
				ProceedButtonFill.ResetFill();
			});
		}
		return fullyInstalled;
    }

    private void LoadMissionLevel()
    {
        // Music stops and tactics state is committed before the mission scene named for the data's
        // location loads.
        StopMusic();
        GameManager.State.Tactics.StartMission();
        GameLevelManager.LoadLevel(data.Location.GetSceneName());
    }

	private void OnSlotsChanged()
	{
		// Refreshes the proceed state and the "placed/max" label, for example "3/4". The map calls
		// this whenever slots change.
		ProceedButton.interactable = map.CanProceed;
		string text = $"{map.Cops}/{data.MaxCops}";
		SlotsAvailable.text = text;
		SlotsAvailableShadow.text = text;
		if (map.Cops == data.MaxCops) {
			SlotsAvailable.color = FullColor;
		}
		else {
			SlotsAvailable.color = Color.white;
		}
	}

	private void PutCardsOnHighestLayer()
	{
		// The original parent is captured once, so repeated raises do not overwrite it with the
		// overlay root.
		if (overlayCardsOriginalParent == null)
		{
			overlayCardsOriginalParent = OverlayCardList.Instance.transform.parent;
		}
		OverlayCardList.Instance.transform.SetParent(MapWindowManager.OverlayCardRoot, false);
		PutCursorOnHighestLayer();
	}

	private void PutCursorOnHighestLayer()
	{
        Cursor.transform.SetParent(MapWindowManager.OverlayCardRoot, false);
        Cursor.ForceVisible = true;
	}

	private void ResetCardsToOriginalLayer()
	{
		OverlayCardList.Instance.transform.SetParent(overlayCardsOriginalParent, false);
		ResetCursorToOriginalLayer();
	}

	private void ResetCursorToOriginalLayer()
	{
		// The cursor returns under this window rather than a remembered parent.
		Cursor.transform.SetParent(transform, false);
		Cursor.ForceVisible = false;
	}

	public override void Close()
	{
		// Closing is ignored while the cursor is dragging a card.
		if (!Cursor.IsDragging)
			base.Close();
	}

	protected override void OnClose()
	{
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		closeCallback?.Invoke();
		// Music keeps playing when closing into the shop, so the briefing can resume without
		// restarting it.
		if (!BaseWindowSingleton<ShopWindow>.AnyIsOpen)
		{
			StopMusic();
		}
	}

	private void OnDestroy()
	{
		StopMusic();
	}
	
	private void StopMusic()
	{
		if (music != null)
		{
			SoundEffectManager.FadeOut(music);
			music = null;
		}
		// Restores the ambient map volume that was muted when the music started.
		RiptonMap.AmbientSoundVolume = 1;
	}
}
