/*
 * Runs one persistent debug panel that opens when the mouse reaches the right screen edge or a
 * gamepad button pair is held. It closes when the mouse enters the left quarter, the pointer
 * leaves the panel, the pair is pressed again, or a scene loads. Visibility lives in the static
 * IsVisible flag, which is mirrored into the animator and reported to WindowManager. The public
 * methods are UI handlers that flip static debug switches, add items to GameManager.State or act
 * on the scene's Battle. The F6 and F7 time-scale keys are also checked every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugOverlay : PriorityFocusGroup
{
	[SerializeField] private Animator animator;
	[SerializeField] private DebugMoneyChanger MoneyChanger;
	[SerializeField] private TMPro.TextMeshProUGUI ToggleEnemyVisibilityText;
	[SerializeField] private TMPro.TextMeshProUGUI ToggleEasyEnemiesText;
	[SerializeField] private TMPro.TextMeshProUGUI ToggleUIText;
	[SerializeField] private TMPro.TMP_Dropdown StoryScenes;
	[SerializeField] private TMPro.TMP_Dropdown TacticsLevels;

	/// <summary>
	/// Cleared when the panel opens and set once the button pair is released, so the same held
	/// press that opened the panel cannot close it again.
	/// </summary>
	private bool letGoOfActivationKeys;
	/// <summary>
	/// Seconds since the panel was last shown; a button close is ignored until this passes 0.5.
	/// </summary>
	private float visibleTime;

	/// <summary>
	/// Particle objects that TogglePostEffects disabled; a non-empty list means the next toggle
	/// re-enables them instead of disabling more.
	/// </summary>
	private List<GameObject> toggleObjects = new List<GameObject>();
	/// <summary>
	/// Hashed once so every SetBool call avoids a string lookup.
	/// </summary>
	private static int IsVisibleParam = Animator.StringToHash("IsVisible");

	/// <summary>
	/// Set by the first overlay to run Awake; later copies destroy themselves and leave it
	/// unchanged.
	/// </summary>
	public static DebugOverlay Instance
	{
		get;
		private set;
	}

	public static bool IsVisible
	{
		get;
		private set;
	}

	public override UIElementPriority Priority
	{
		get
		{
			return UIElementPriority.DebugOverlay;
		}
	}

	public void ResetTutorials()
	{
		GameSettings.Current.Tutorial.ResetTutorials();
		GameSettings.Current.Save();
	}

	public void ToggleEasyEnemies()
	{
		Enemy.ForceEasyEnemies = !Enemy.ForceEasyEnemies;
		ToggleEasyEnemiesText.text = Enemy.ForceEasyEnemies ? "Easy Enemies: ON" : "Easy Enemies: OFF";
	}

	public void ToggleUI()
	{
		TacticsScreenUI.ForceUIOff = !TacticsScreenUI.ForceUIOff;
		ToggleUIText.text = TacticsScreenUI.ForceUIOff ? "Toggle UI: OFF" : "Toggle UI: ON";
	}

	/// <summary>
	/// Post effects, hard shadows and the foliage shader keyword all follow the one flag. Particles
	/// alternate on the list instead: an empty list disables every ParticleSystem object currently
	/// found and records it, otherwise the recorded objects that still exist are reactivated and
	/// the list is cleared.
	/// </summary>
	public void TogglePostEffects()
	{
		GraphicsQualityManager.PostEffectsEnabled = !GraphicsQualityManager.PostEffectsEnabled;
		QualitySettings.shadows = GraphicsQualityManager.PostEffectsEnabled ? ShadowQuality.HardOnly : ShadowQuality.Disable;

		if (GraphicsQualityManager.PostEffectsEnabled)
		{
			Shader.EnableKeyword("FOLIAGE_ANIMATION");
		}
		else
		{
			Shader.DisableKeyword("FOLIAGE_ANIMATION");
		}

		if (toggleObjects.Count > 0)
		{
			foreach (GameObject go in toggleObjects)
			{
				if (go != null)
				{
					go.SetActive(true);
				}
			}
			toggleObjects.Clear();
		}
		else
		{
			ParticleSystem[] particles = FindObjectsOfType<ParticleSystem>();
			foreach (ParticleSystem p in particles)
			{
				p.gameObject.SetActive(false);
				toggleObjects.Add(p.gameObject);
			}
		}
	}

	/// <summary>
	/// Requires Instance to be set by Awake before it is called.
	/// </summary>
	public static void Hide()
	{
		Instance.HideInternal();
	}

	/// <summary>
	/// Raycasts the UI at the current mouse position and stays open if any hit is this overlay or
	/// one of its children, so moving onto a child element does not count as leaving.
	/// </summary>
	public void OnMouseExit()
	{
		PointerEventData eventData = null;
		if (eventData == null)
		{
			eventData = new PointerEventData(EventSystem.current);
		}

		eventData.position = Input.mousePosition;

		List<RaycastResult> results = new List<RaycastResult>();
		results.Clear();
		EventSystem.current.RaycastAll(eventData, results);

		foreach (var ep in results)
		{
			DebugOverlay dbgOverlay = ep.gameObject.GetComponentInParent<DebugOverlay>();
			if (dbgOverlay != null)
			{
				return;
			}
		}

		HideInternal();
	}

	/// <summary>
	/// Walks the enum values 1 to 22 by cast and skips special items. It adds ten of each stackable
	/// item and one of each other item, so repeated calls keep adding.
	/// </summary>
	public void GiveAllItems()
	{
		for (int i = 1; i <= 22; i++)
		{
			TacticsItems itemType = (TacticsItems)i;
			if (!itemType.IsSpecialItem())
			{
				if (itemType.IsStackable())
				{
					for (int j = 0; j < 10; j++)
					{
						GameManager.State.Inventory.Items.Add(itemType);
					}
				}
				else
				{
					GameManager.State.Inventory.Items.Add(itemType);
				}
			}
		}
	}

	public void GiveAllLoot()
	{
		foreach (LootData lootData in LootDatabase.Instance.Items)
		{
			GameManager.State.Loot.Add(lootData.Id);
		}
	}

	/// <summary>
	/// Needs a Battle in the scene. Picks among living cops only, kills the chosen one, then plays
	/// its death animation with an empty callback.
	/// </summary>
	public void KillRandomCop()
	{
		Battle battle = FindObjectOfType<Battle>();
		TacticsUnit cop = battle.Battleground.Cops.FindAll((e) => { return !e.IsDead; }).GetRandomItem();
		if (cop != null)
		{
			cop.Kill(true);
			cop.AnimationLibrary.Death(false, () => { });
		}
	}

	public void InjureRandomCop()
	{
		Battle battle = FindObjectOfType<Battle>();
		// Only living cops with no injury qualify, so a cop is never injured twice by this button.
		TacticsUnit cop = battle.Battleground.Cops.FindAll((e) => { return !e.IsDead && e.Injury == InjuryBodyParts.None; }).GetRandomItem();
		if (cop != null)
		{
			cop.TakeDamage(InjuryBodyParts.Torso, false, null, () => { });
		}
	}

	public void WinTactics()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			battle.Mission.WinTheGame();
		}
	}

	/// <summary>
	/// Every objective ends up successful before the mission is won. Only objectives that were
	/// still pending and carry a non-Default contract grant ContractXP to each cop. For example,
	/// two such contracts with four cops gives each cop twice ContractXP.
	/// </summary>
	public void WinTacticsWithAllContracts()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			foreach (ObjectiveState state in battle.Mission.Objectives)
			{
				if (state.IsSuccessful || state.Contract == Contracts.Default)
				{
					state.IsSuccessful = true;
				}
				else
				{
					state.IsSuccessful = true;
					foreach (Cop cop in battle.Battleground.Cops)
					{
						cop.GainXP(GameParametersDatabase.Instance.ContractXP, ActionCategory.Neutral);
					}
				}
			}

			battle.Mission.WinTheGame();
		}
	}

	/// <summary>
	/// Marks at most one objective per call: the first with a non-Default contract that is neither
	/// successful nor failed, going through Mission so its normal success handling runs.
	/// </summary>
	public void FinishOneContract()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			foreach (ObjectiveState state in battle.Mission.Objectives)
			{
				if (!state.IsSuccessful && !state.IsFailed && state.Contract != Contracts.Default)
				{
					battle.Mission.MarkObjectiveSuccessful(state.Objective);
					return;
				}
			}
		}
	}

	public void LoseTactics()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			battle.Mission.LoseTheGame();
		}
	}

	public void RaiseAlarm()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			battle.PhaseController.RaiseAlarmForAll();
		}
	}

	/// <summary>
	/// The flag changes only when a Battle exists, so the button text and the flag stay in step.
	/// UpdateAll refreshes enemies under the new setting.
	/// </summary>
	public void ToggleEnemiesVisibility()
	{
		Battle battle = FindObjectOfType<Battle>();
		if (battle != null)
		{
			Enemy.ForceDebugVisible = !Enemy.ForceDebugVisible;
			battle.Battleground.UpdateAll();

			if (Enemy.ForceDebugVisible)
			{
				ToggleEnemyVisibilityText.text = "Make Enemys Normal";
			}
			else
			{
				ToggleEnemyVisibilityText.text = "Force Enemys Visible";
			}
		}
	}

	public void ResetAchievements()
	{
		AchievementsManager.ResetAchievements();
	}

	/// <summary>
	/// Index of the next achievement, starting at 0; each call unlocks the value cast from it and
	/// then advances.
	/// </summary>
	private int achievement;
	public void UnlockAchievement()
	{
		AchievementsManager.UnlockAchievement((Achievements)achievement);
		achievement++;
	}

	public void ResetLeaderboards()
	{
		LeaderboardsManager.ResetScores();
	}

	/// <summary>
	/// Starts at 12 and rises by one after each upload, so successive test scores differ.
	/// </summary>
	private int score = 12;
	public void SendTestScore()
	{
		Debug.LogError("Sending score to leaderboards: " + score);
		LeaderboardsManager.UploadScore(Leaderboards.RebelYellTurnsSurvived, score, new int[] { 3, 4, 5 }, null);
		score += 1;
	}

	public void OpenStoryScene()
	{
		// The selected option's text is used directly as the story scene id. Nothing plays while
		// any story scene is already visible.
		string sceneToLoad = StoryScenes.options[StoryScenes.value].text;
		if (!BaseStoryScene.AnyStoryVisible)
		{
			StorySceneObjectPlayer.Show(sceneToLoad, () => { ScreenFade.FadeIn(); });
		}
	}

	public void OpenTacticsLevel()
	{
		GameLevelManager.LoadLevel(TacticsLevels.options[TacticsLevels.value].text, CheckpointTypes.None);
	}

	/// <summary>
	/// Keeps only the first overlay; it survives scene loads through DontDestroyOnLoad.
	/// </summary>
	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// OnSceneLoaded is subscribed only after the half-second wait, so scene loads before then do
	/// not hide the panel.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		IsVisible = false;
		yield return new WaitForSeconds(0.5f);
		SceneManager.sceneLoaded += OnSceneLoaded;

		InitializeStoryScenesDropDown();
	}

	/// <summary>
	/// Collects each distinct SceneId, sorts them and appends them to any options the dropdown
	/// already has.
	/// </summary>
	private void InitializeStoryScenesDropDown()
	{
		List<string> storySceneIds = new List<string>();
		for (int i = 0; i < StorySceneDatabase.Instance.Items.Length; i++)
		{
			string sceneId = StorySceneDatabase.Instance.Items[i].SceneId;

			if (!storySceneIds.Contains(sceneId))
			{
				storySceneIds.Add(sceneId);
			}
		}

		storySceneIds.Sort();

		StoryScenes.AddOptions(storySceneIds);
	}

	private void Update()
	{
		if (!IsVisible)
		{
			// && binds tighter than ||, so the mouse test and the button test are separate ways to
			// open. The mouse test counts when not on a gamepad or when in the editor. For
			// example, with Screen.width 1920 the panel opens at x of 1915 or more.
			if ((!InputManager.UsingGamepad || Application.isEditor) && Input.mousePosition.x >= Screen.width - 5 || IsPressingTheButton() && !animator.IsInTransition(0))
			{
				letGoOfActivationKeys = false;
				Show();
				visibleTime = 0f;
			}
		}

		if (IsVisible)
		{
			visibleTime += Time.deltaTime;

			// With width 1920, the mouse closes the panel at x of 480 or less. A button close also
			// needs the pair released since opening, no animator transition and more than 0.5
			// seconds visible.
			if ((!InputManager.UsingGamepad || Application.isEditor) && Input.mousePosition.x <= Screen.width * 0.25f || (letGoOfActivationKeys && IsPressingTheButton() && !animator.IsInTransition(0) && visibleTime > 0.5f))
			{
				HideInternal();
			}

			// Runs after the close test, so a release is only counted from the following frame.
			letGoOfActivationKeys |= !IsPressingTheButton();
		}

		UpdateFastForward();
	}

	/// <summary>
	/// True when Next and Previous, or NextCop and PreviousCop, are held together.
	/// </summary>
	private bool IsPressingTheButton()
	{
		return (InputManager.GetButton(InputActions.Next) && InputManager.GetButton(InputActions.Previous)) || (InputManager.GetButton(InputActions.NextCop) && InputManager.GetButton(InputActions.PreviousCop));
	}

	private void UpdateFastForward()
	{
		if (Input.GetKeyDown("f6"))
		{
			ToggleSlowMo();
		}
		if (Input.GetKeyDown("f7"))
		{
			ToggleFastForwrd();
		}
	}

	/// <summary>
	/// Any scale other than 1 goes back to 1, so pressing F6 during fast-forward restores normal
	/// speed rather than slowing down.
	/// </summary>
	private void ToggleSlowMo()
	{
		if (Time.timeScale == 1f)
		{
			Time.timeScale = 0.1f;
		}
		else
		{
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Goes from 1 to 30, and from any other scale back to 1.
	/// </summary>
	private void ToggleFastForwrd()
	{
		if (Time.timeScale == 1f)
		{
			if (StorySceneObjectPlayer.IsVisible)
			{
				Time.timeScale = 30f;
			}
			else
			{
				Time.timeScale = 30f;
			}
		}
		else
		{
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Cycles normal, then 30x, then 0.1x, then normal. From above 1 it sets 1 first so that
	/// ToggleSlowMo sees 1 and picks 0.1; from below 1 it returns to 1.
	/// </summary>
	public void ToggleGameSpeed()
	{
		if (Time.timeScale == 1)
		{
			ToggleFastForwrd();
		}
		else if (Time.timeScale > 1)
		{
			Time.timeScale = 1;
			ToggleSlowMo();
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// Switches input to the Default map and refreshes the money value before the panel appears.
	/// </summary>
	private void Show()
	{
		InputManager.CurrentMapCategory = InputMapCategories.Default;

		UpdateItems();

		IsVisible = true;
		animator.SetBool(IsVisibleParam, true);

		WindowManager.OnFocusGroupOpened(Instance);
	}

	private void HideInternal()
	{
		IsVisible = false;
		animator.SetBool(IsVisibleParam, false);
		WindowManager.OnFocusGroupClosed(Instance);
	}

	private void UpdateItems()
	{
		MoneyChanger.UpdateValue();
	}

	/// <summary>
	/// Any scene load closes an open panel.
	/// </summary>
	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (IsVisible)
		{
			HideInternal();
		}
	}

	/// <summary>
	/// Removes the handler from the static sceneLoaded event so it no longer references this
	/// object.
	/// </summary>
	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
}
