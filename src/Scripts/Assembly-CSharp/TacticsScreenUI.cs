/*
 * Root controller for the tactics battle HUD. Initialize hands the Battle to every sub-panel and
 * starts the canvas at alpha 0 so it fades in. Each frame, Update first checks whether the mission
 * has ended and, if so, runs the end-of-mission coroutine once. Otherwise it fades the HUD out
 * while the camera is zoomed out and shows a turn banner whenever the active side changes. The
 * static instance lets PauseMenuCanBeShown be asked without a reference. CheckMouseClick must be
 * polled every frame to detect map clicks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using System.Collections;

public class TacticsScreenUI : MonoBehaviour
{
	[SerializeField] private CanvasGroup CanvasGroup;
	[SerializeField] public GraphicRaycaster UIRayCaster;
	[SerializeField] public UnitOverlayInfoManager OverlayInfo;
	[SerializeField] public ObjectsOverlayInfoManager ObjectsOverlayInfo;
    
	#region Sub UI
	public Battle Battle { get; private set; }
	public TacticsTopPanel TopPanel;
	public TacticsBanner Banner;
	public RadialMenu RadialMenu;
	public TacticsBottomPanel BottomPanel;
	[FormerlySerializedAs("CommandCenter")]
	public ObjectivesPanel Objectives;
	public EndTurnButton EndTurn;
	public UnitOverlayInfoManager UnitOverlayInfo => OverlayInfo;
	public SniperCrossHair CrossHair;
	public TacticsObjectPinManager ObjectPinManager;
	public TutorialTooltip TutorialTooltip;
	public GameObject DebriefingBackground;
	public BlurOptimized ScreenBlur;
	#endregion

	private bool cursorOnMap;
	private static TacticsScreenUI instance;

	/// <summary>
	/// The bottom panel is the only difference from ModalUIExceptUnitListVisible.
	/// </summary>
	public bool ModalUIVisible => 
		WindowManager.AnyWindowOpen || 
		Banner.IsVisible || 
		RadialMenu.IsVisible || 
		BottomPanel.IsVisible;

	public bool ModalUIExceptUnitListVisible => 
		WindowManager.AnyWindowOpen ||	
		Banner.IsVisible || 
		RadialMenu.IsVisible;

	public bool InteractingWithTopButtons => EndTurn.IsPressed;
	public bool CursorOnMap => cursorOnMap || ObjectPinManager.MouseOverAnyClosedPin;

	/// <summary>
	/// With no tactics screen alive, pausing is allowed. While a battle is loading it is refused,
	/// and otherwise it is refused whenever a banner, a menu, sniper control or an area action is
	/// active.
	/// </summary>
	public static bool PauseMenuCanBeShown
	{
		get
		{
			if (instance == null)
			{
				return true;
			}
			if (instance.Battle == null || !instance.Battle.Initialized)
			{
				return false;
			}
			return 
				!instance.RadialMenu.IsVisible &&
				!instance.Banner.IsVisible && 
				!instance.Battle.InputManager.SniperControl.IsControlling && 
				!instance.BottomPanel.IsVisible &&
				!instance.Battle.InputManager.IsDoingAreaAction;
		}
	}

	public static bool ForceUIOff { get; set; }

	public void Initialize(Battle battle)
	{
		Battle = battle;
		OverlayInfo.Initialize(battle);
		ObjectsOverlayInfo.Initialize(battle);
		BottomPanel.Initialize(battle);
		TopPanel.Initialize(battle);
		CrossHair.Initialize(battle);
		ObjectPinManager.Initialize(battle);
		Objectives.Initialize(battle);
		RadialMenu.Initialize(battle);
		// Starting at alpha 0 means UpdateVisibility fades the HUD in over about half a second.
		alpha = 0f;
        CanvasGroup.alpha = alpha;
	}

	public void OnCursorEnter()
	{
		cursorOnMap = true;
	}

	public void OnCursorExit()
	{
		cursorOnMap = false;
		// Dropping the pending press keeps a press that started on the map and left it from
		// counting as a click.
		mouseDown = false;
	}

	private bool cursorOn = false;
	private bool mouseDown = false;
	private Vector2 mouseDownPos;

	/// <summary>
	/// Detects a click on release: the press position is recorded on the first frame the button is
	/// down, and true is returned only on the release frame, and only if the mouse moved less than
	/// the event system's drag threshold. Drags return false. While modal UI is visible or the
	/// cursor is off the map, nothing is tracked.
	/// </summary>
	public bool CheckMouseClick()
	{
		if(ModalUIVisible || !CursorOnMap)
		{
			return false;
		}
		if(Input.GetMouseButton(0) && !mouseDown)
		{
			mouseDown = true;
			mouseDownPos = Input.mousePosition;
		}
		if(mouseDown && !Input.GetMouseButton(0))
		{
			mouseDown = false;
			if(Vector2.Distance(Input.mousePosition, mouseDownPos) < EventSystem.current.pixelDragThreshold)
			{
				return true;
			}
		}
		return false;
	}

	public void FadeToWhite(Action callback)
	{
		ScreenFade.SetFadeColor(Color.white);
		ScreenFade.FadeOut(callback);
	}

	public void UpdateAfterLoad()
	{
		gameEnded = false;
		// Pretending the last frame was the player's turn means a save loaded on the player's turn
		// shows no banner, while one loaded on the enemy's turn shows the enemy banner on the next
		// frame.
		wasPlayerTurn = true;
		TopPanel.UpdateAfterLoad();
		BottomPanel.SmallPanel.ForceUpdate();
		if (RadialMenu.BodyPartMenu.IsVisible)
		{
			RadialMenu.BodyPartMenu.Hide();
		}
		Banner.CancelCallbacks();
		Objectives.UpdateItems();
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		// Clears the static reference only if it still points here, so a newer instance is not
		// wiped.
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		if (Battle == null || !Battle.GameStarted || gameEnded)
		{
			return;
		}

		// Mission end is deferred while the player is controlling the sniper. gameEnded keeps the
		// coroutine from starting twice.
		if ((Battle.Mission.IsFailed || Battle.Mission.IsSuccessfull) && !Battle.InputManager.SniperControl.IsControlling)
		{
			gameEnded = true;
			StartCoroutine(ShowEndMessage());
			return;
		}

		UpdateVisibility();
		// Turn banners are not shown while zoomed out; a side change is picked up once the camera
		// zooms back in, because wasPlayerTurn is not updated until then.
		if (Battle.CameraController.IsZoomedOut)
		{
			return;
		}

		ShowBanner();
	}

	private float alpha = 1f;

	private void UpdateVisibility()
	{
		float target = alpha;
		if (Battle.CameraController.IsZoomedOut)
		{
			// At 2 alpha per second a full fade takes 0.5 s. Raycasts are blocked only when fully
			// opaque, so a half-faded HUD lets clicks through.
			target = Mathf.Clamp01(target - Time.deltaTime * 2f);
		}
		else
		{
			target = Mathf.Clamp01(target + Time.deltaTime * 2f);
		}
		if (alpha != target)
		{
			alpha = target;
			CanvasGroup.alpha = alpha;
			CanvasGroup.blocksRaycasts = alpha == 1f;
		}
	}

	/// <summary>
	/// Null until the first banner check, which makes the first frame always show a banner for the
	/// current side.
	/// </summary>
	private bool? wasPlayerTurn;

	private void ShowBanner()
	{
		bool playerTurn = Battle.PhaseController.CurrentSide == TeamSide.Player;
		if (!wasPlayerTurn.HasValue || playerTurn != wasPlayerTurn)
		{
			if (playerTurn)
			{
				StartPlayerPhase();
			}
			else
			{
				// The enemy phase begins only after the banner finishes, through its callback.
				Banner.ShowEnemyTurn(delegate ()
				{
					Battle.PhaseController.StartNextPhase();
				});
			}
		}
		wasPlayerTurn = playerTurn;
	}

	private void StartPlayerPhase()
	{
		Banner.ShowTurns(Battle, delegate ()
		{
			TopPanel.IsVisible = true;
			Battle.PhaseController.StartNextPhase();
		});
	}

	private bool gameEnded;
	
	private IEnumerator ShowEndMessage()
	{
		TopPanel.IsVisible = false;
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		// Waits for open windows, banners and menus to close before tearing down the overlays.
		yield return new WaitWhile(() => ModalUIVisible);
		OutlineEffectManager.FadeOutAllOutlines();
		ObjectPinManager.ClearAllPins();
		Battle.CameraController.HighlightEffect.HighlightColor = Color.clear;
		UnitOverlayInfo.Hide();
		UnitOverlayInfo.HidePermanentMarkers();
		ObjectsOverlayInfo.HideObjectMarkers();

		// A failed Clifton mission with a secret save does not end the game: the screen fades out,
		// the saved state is reloaded and the screen fades back in.
		if (Battle.Mission.IsFailed && Battle.Mission.Location == RiptonMapLocations.Clifton && GameManager.State.Tactics.SecretSave != null)
		{
			yield return ScreenFade.FadeOutCouroutine();
			Battle.RestoreGameForLoading();
			Battle.LoadFromSavedState(GameManager.State.Tactics.SecretSave);
			yield return ScreenFade.FadeInCoroutine();
			yield break;
		}

		if (Battle.Mission.IsSuccessfull && Battle.Mission.Location == RiptonMapLocations.FinalMission)
		{
			// The final mission waits for its 7-second outro to finish. Other missions start a
			// 5-second outro and move on after 3 seconds while it keeps playing.
			yield return Battle.CameraController.OutroCoroutine(7, Battle.SnowRate);
		}
		else
		{
			StartCoroutine(Battle.CameraController.OutroCoroutine(5, Battle.SnowRate));
			yield return new WaitForSeconds(3);
		}

		Battle.CameraController.CameraBlur.OverrideBlurred = true;

		if(GameManager.State.Tactics.Location == RiptonMapLocations.FinalMission && Battle.Mission.IsSuccessfull && !Battle.Mission.IsHordeMode)
		{
			GameManager.State.Stats.OnMissionSuccessful(Battle, true);
			GameManager.State.Stats.OnMissionFinished();
			BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowSingle("", "FinalMissionArrest_Message", "LawyerMessage", delegate ()
			{
				ScreenFade.FadeOut(delegate ()
				{
					Battle.DisableAllObjects();
					global::Battle.GetReadyForLevelReload();
					StorySceneObjectPlayer.Show("S01", delegate ()
					{
						// Achievements are cumulative by difficulty: Easy unlocks one, Normal two
						// and Hard all three.
						switch (GameManager.State.Difficulty)
						{
							case GameDifficulties.Easy:
								AchievementsManager.UnlockAchievement(Achievements.LifeIsBeautiful);
								break;
							case GameDifficulties.Normal:
								AchievementsManager.UnlockAchievement(Achievements.LifeIsBeautiful);
								AchievementsManager.UnlockAchievement(Achievements.ARebelsLife);
								break;
							case GameDifficulties.Hard:
								AchievementsManager.UnlockAchievement(Achievements.LifeIsBeautiful);
								AchievementsManager.UnlockAchievement(Achievements.ARebelsLife);
								AchievementsManager.UnlockAchievement(Achievements.JusticeMachine);
								break;
						}
						GameManager.GameOver();
						GameLevelManager.LoadLevel("Credits");
					});
				});
			});
		}
		else
		{
			BaseWindowSingleton<TacticsVictoryWindow>.Instance.Show(Battle, delegate ()
			{
				// Horde mode returns to the main menu after the victory window; other missions
				// return to the map with the car loading animation.
				if (Battle.Mission.IsHordeMode)
				{
					GameManager.GameOver();
					GameLevelManager.LoadLevel("MainMenu");
					return;
				}
				ScreenFade.ToggleCarAnimation(true);
				GameLevelManager.LoadLevel("RiptonMap");
			});
		}
	}
}
