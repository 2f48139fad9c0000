/*
 * Runs one tactics battle as a Unity component. Start waits for the game manager and sets up the
 * roster; when none exists it builds a test or horde roster. It then runs InitializeTactics, which
 * loads asset-bundle prefabs and builds doors, windows, the phase controller, the battleground,
 * UI, input, units and objects in a fixed order. After that it either plays an intro and starts a
 * fresh game, or applies the saved tactics state through LoadFromSavedState. Update advances time,
 * phases and weather once GameStarted is set. SaveState and LoadFromSavedState pass one
 * TacticsSaveState through every subsystem, and ApplyChangesToMainGame writes the results back
 * into GameManager.State.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Battle : MonoBehaviour
{
	/// <summary>
	/// String ids kept without duplicates by AddNote; SaveState and LoadFromSavedState copy the
	/// whole list.
	/// </summary>
	public List<string> Notes { get; private set; } = new List<string>();

	public TacticsScreenUI TacticsUI { get; private set; }

	public TacticsInputManager InputManager { get; private set; }

	public PhaseController PhaseController { get; private set; }

	public Battleground Battleground { get; private set; }

	/// <summary>
	/// Set at the end of InitializeTactics, or directly by LoadFromSavedState.
	/// </summary>
	public bool Initialized { get; private set; }

	/// <summary>
	/// Gates Update; only StartTheGame or LoadFromSavedState set it.
	/// </summary>
	public bool GameStarted { get; private set; }

	/// <summary>
	/// Turns true once, in UpdateWeather, after the turn threshold passes; otherwise only a loaded
	/// save changes it.
	/// </summary>
	public bool BadWeather { get; private set; }

	/// <summary>
	/// True when the scene has a mission location but no roster existed, so Start built one;
	/// StartTheGame then grants 1000 rebel points and OnDestroy clears the tactics state.
	/// </summary>
	public bool IsTestMode { get; private set; }

	/// <summary>
	/// Static flag shared across the game: true from Start until this component is destroyed.
	/// </summary>
	public static bool IsInTacticsMode { get; private set; }

	/// <summary>
	/// Static and publicly settable; set by StartTheGame and LoadFromSavedState, cleared by
	/// OnDestroy.
	/// </summary>
	public static bool Playing { get; set; }

	public int RebelPoints { get; set; }

	/// <summary>
	/// Contains is a linear scan, so adding an id that is already present changes nothing.
	/// </summary>
	public void AddNote(string id)
	{
		if (!this.Notes.Contains(id))
		{
			this.Notes.Add(id);
		}
	}

	/// <summary>
	/// Roof ids are 1-based and the Roofs array grows to fit them. For example, with Roofs of
	/// length 2, SetRoof(5, r) copies the two entries, pads with three nulls to length 5 and stores
	/// r at index 4. An id of zero or below only logs an error.
	/// </summary>
	public void SetRoof(int roofId, TacticsRoof roof)
	{
		if (roofId <= 0)
		{
			Debug.LogError("Trying to set a roof to invalid ID: " + roofId);
			return;
		}
		// Growth happens only when roofId exceeds the length; roofId equal to the length already
		// fits in the last slot.
		if (this.Roofs == null || roofId > this.Roofs.Length)
		{
			List<TacticsRoof> list = new List<TacticsRoof>();
			if (this.Roofs != null)
			{
				list.AddRange(this.Roofs);
			}
			while (roofId > list.Count)
			{
				list.Add(null);
			}
			this.Roofs = list.ToArray();
		}
		this.Roofs[roofId - 1] = roof;
	}

	/// <summary>
	/// Writes this battle's state into the given save object, delegating to each subsystem in turn.
	/// CameraController, InputManager, PhaseController and Battleground must already exist, so this
	/// is only meaningful after InitializeTactics has finished.
	/// </summary>
	public void SaveState(TacticsSaveState state)
	{
		state.RebelPoints = this.RebelPoints;
		state.Notes.ReplaceItems(this.Notes);
		this.CameraController.SaveState(state);
		this.InputManager.SaveState(state);
		state.BadWeather = this.BadWeather;
		// One visibility flag is appended per roof index, so the saved count equals Roofs.Length;
		// LoadFromSavedState reads the flags back by the same index and expects an array of the
		// same length.
		for (int i = 0; i < this.Roofs.Length; i++)
		{
			TacticsRoof roof = this.Battleground.GetRoof(i + 1);
			state.Roofs.Add(roof.IsVisible);
		}
		this.PhaseController.SaveState(state.Phase);
		this.Battleground.SaveState(state);
		this.Mission.SaveState(state);
		this.MusicPlayer.SaveState(state);
		// Lighting may not be assigned in the inspector, so it is looked up on this GameObject on
		// first use; lighting state is skipped when the component is absent.
		if (this.Lighting == null)
		{
			this.Lighting = base.GetComponent<TacticsLighting>();
		}
		if (this.Lighting != null)
		{
			this.Lighting.SaveState(state);
		}
		BattleFieldEffectsManager.SaveState(state);
	}

	/// <summary>
	/// Running mission coroutines, overwatches and the enemy phase are stopped first, so the
	/// restored state replaces a quiet battle rather than one still mid-action. The flags set next
	/// let Update run immediately, without StartTheGame.
	/// </summary>
	public void LoadFromSavedState(TacticsSaveState state)
	{
		this.Mission.StopCoroutines();
		this.PhaseController.CancelAllOverwatches();
		this.PhaseController.EnemyPhase.ForceFinishPhase();
		this.RebelPoints = state.RebelPoints;
		this.Notes.ReplaceItems(state.Notes);
		this.Initialized = true;
		this.GameStarted = true;
		Battle.Playing = true;
		this.BadWeather = state.BadWeather;
		// The mission is restored before roofs and phases, and the battleground, camera and input
		// only after the phase controller has its state back.
		this.Mission.LoadFromState(state);
		for (int i = 0; i < this.Roofs.Length; i++)
		{
			this.Battleground.GetRoof(i + 1).SetVisibility(state.Roofs[i]);
		}
		this.PhaseController.LoadFromSavedState(state.Phase);
		// The pinpoint markers follow the restored PinpointingEnemies flag: they are rebuilt when
		// it is set and cleared otherwise.
		if (this.PhaseController.PinpointingEnemies)
		{
			this.PhaseController.PinPointEnemies();
		}
		else
		{
			this.PhaseController.ClearPinPoint();
		}
		this.Battleground.LoadFromSavedState(state);
		this.CameraController.LoadFromSavedState(state);
		this.InputManager.LoadFromSavedState(state);
		this.TacticsUI.UpdateAfterLoad();
		// Any tutorial that was running is stopped whenever a save is loaded.
		if (this.TacticsTutorial != null)
		{
			this.TacticsTutorial.StopTutorial();
		}
		this.MusicPlayer.LoadFromSavedState(state);
		if (this.Lighting == null)
		{
			this.Lighting = base.GetComponent<TacticsLighting>();
		}
		if (this.Lighting != null)
		{
			this.Lighting.LoadFromSavedState(state);
		}
		BattleFieldEffectsManager.LoadFromSavedState(state);
		OutlineEffectManager.OnGameLoaded();
	}

	/// <summary>
	/// Copies the battle's outcome into the main game state: it marks the mission finished and
	/// copies civilians killed and rebel points. The money reward is paid only when it is above
	/// zero. Mission and player phase then apply their own results.
	/// </summary>
	public void ApplyChangesToMainGame()
	{
		GameManager.State.Tactics.IsFinished = true;
		GameManager.State.Tactics.CiviliansKilled = this.PhaseController.EnemyPhase.CiviliansKilled;
		GameManager.State.RebelPoints = this.RebelPoints;
		if (GameManager.State.Tactics.MoneyReward > 0)
		{
			GameManager.State.EarnMoney(GameManager.State.Tactics.MoneyReward);
		}
		this.Mission.ApplyChangesToMainGame();
		this.PhaseController.PlayerPhase.ApplyChangesToMainGame();
	}

	/// <summary>
	/// Puts visual overrides back to defaults before a load: it hides the top panel, removes the
	/// forced blur, restores the highlight colour, resets zoom and resets outline alpha.
	/// </summary>
	public void RestoreGameForLoading()
	{
		this.TacticsUI.TopPanel.IsVisible = false;
		this.CameraController.CameraBlur.OverrideBlurred = false;
		this.CameraController.HighlightEffect.HighlightColor = this.CameraController.HighlightEffect.DefaultColor;
		this.CameraController.ResetZoom();
		OutlineEffectManager.ResetOutlineAlpha();
	}

	/// <summary>
	/// Deactivates the camera, every battleground object and every scene root object. The
	/// exceptions are roots carrying a TacticsUIHandler or StorySceneObjectPlayer, which stay
	/// active.
	/// </summary>
	public void DisableAllObjects()
	{
		this.CameraController.gameObject.SetActive(false);
		foreach (TacticsObject tacticsObject in this.Battleground.Objects)
		{
			tacticsObject.gameObject.SetActive(false);
		}
		foreach (GameObject gameObject in SceneManager.GetActiveScene().GetRootGameObjects())
		{
			if (gameObject.GetComponent<TacticsUIHandler>() == null && gameObject.GetComponent<StorySceneObjectPlayer>() == null)
			{
				gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Tears down the active battle before a reload. It finds the Battle instance, disables its
	/// objects and destroys the camera, UI and input objects. Each is deactivated first because
	/// Unity's Destroy only takes effect at the end of the frame. Asset unloading and garbage
	/// collection run even when no Battle is found.
	/// </summary>
	public static void GetReadyForLevelReload()
	{
		Battle battle = UnityEngine.Object.FindObjectOfType<Battle>();
		if (battle != null)
		{
			battle.DisableAllObjects();
			if (battle.CameraController != null)
			{
				battle.CameraController.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(battle.CameraController.gameObject);
			}
			if (battle.TacticsUI != null)
			{
				battle.TacticsUI.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(battle.TacticsUI.gameObject);
			}
			if (battle.InputManager != null)
			{
				battle.InputManager.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(battle.InputManager.gameObject);
			}
		}
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// Unity runs this as a coroutine. It applies platform settings, prepares the game state and
	/// roster, builds the battle, then either starts a new game or loads the pending saved state.
	/// The stopwatch only times setup for the log message.
	/// </summary>
	private IEnumerator Start()
	{
		if (Application.platform == RuntimePlatform.PS4 || Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.Switch)
		{
			GameSettings.Current.ApplyGraphicsOptions();
		}
		this.CameraController.SetLeaves(this.HasLeaves1, this.HasLeaves2, this.HasLeaves3);
		TacticsCallOuts.ResetSoundTimings();
		System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
		stopWatch.Start();
		// On Switch only, particle systems named with FogCloud are disabled unless they sit under
		// the TacticsCamera.
		if (Application.platform == RuntimePlatform.Switch)
		{
			foreach (ParticleSystem particleSystem in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
			{
				if (!particleSystem.gameObject.GetComponentInParent<TacticsCamera>() && particleSystem.gameObject.name.Contains("FogCloud"))
				{
					particleSystem.gameObject.SetActive(false);
				}
			}
		}
		Battle.IsInTacticsMode = true;
		this.CameraController.Snow.Rate = this.SnowRate;
		this.CameraController.Snow.SpeedMultiplier = this.SnowSpeed;
		// A SnowRate of 0 clears existing snow and also stops UpdateWeather from ever changing the
		// weather.
		if (this.SnowRate == 0f)
		{
			this.CameraController.Snow.ClearSnow();
		}
		TacticsDatabase.Preload();
		// Everything after this depends on GameManager having finished initializing.
		yield return new WaitWhile(() => GameManager.Initializing);
		// When the stored tactics location differs from this scene's mission location,
		// GameManager.GameOver is called before setup continues.
		if (GameManager.State != null && GameManager.State.Tactics.Location != this.Mission.Location)
		{
			GameManager.GameOver();
		}
		// A mission without a location starts a fresh game on the Bank mission with three default
		// cops. This only happens when no game exists or the roster is empty, and it is not test
		// mode.
		if (this.Mission.Location == RiptonMapLocations.None)
		{
			if (!GameManager.GameInitialized || GameManager.State.Tactics.Cops.Count == 0)
			{
				GameSettings.Current.Tutorial.ResetTutorials();
				this.IsTestMode = false;
				// The difficulty is captured before GameOver and NewGame run; it is 0 when no game
				// was initialized.
				int difficulty = GameManager.GameInitialized ? ((int)GameManager.State.Difficulty) : 0;
				GameManager.GameOver();
				GameManager.NewGame((GameDifficulties)difficulty);
				GameManager.State.Tactics.InitializeMission(RiptonMapLocations.Bank);
				GameManager.State.Tactics.AddCop(GameManager.State.Employees[InfluencerDatabase.Instance.GetReplacementId("COP0001")], Contracts.Default);
				GameManager.State.Tactics.AddCop(GameManager.State.Employees[InfluencerDatabase.Instance.GetReplacementId("COP0002")], Contracts.Default);
				GameManager.State.Tactics.AddCop(GameManager.State.Employees[InfluencerDatabase.Instance.GetReplacementId("COP0003")], Contracts.Default);
				GameManager.State.Tactics.StartMission();
			}
		}
		else if (!GameManager.GameInitialized || GameManager.State.Tactics.Cops.Count == 0)
		{
			// A located mission with no roster becomes a test battle. Horde missions get a Hard
			// game and a random roster; other missions reuse any existing game, creating an Easy
			// one only if needed.
			this.IsTestMode = true;
			if (this.Mission.IsHordeMode)
			{
				GameManager.NewGame(GameDifficulties.Hard);
				GameManager.State.Tactics.Location = this.Mission.Location;
				GameManager.State.Tactics.IsHordeMode = true;
				this.InitializeHordeCops();
			}
			else
			{
				if (!GameManager.GameInitialized)
				{
					GameManager.NewGame(GameDifficulties.Easy);
				}
				this.InitializeTestCops();
			}
		}
		foreach (Employee employee in GameManager.State.Tactics.Cops)
		{
			// Null entries and None items are stripped from every cop before units are built from
			// their inventories.
			employee.Items.RemoveAll((TacticsItem i) => i == null || i.Item == TacticsItems.None);
		}
		yield return this.InitializeTactics();
		stopWatch.Stop();
		Debug.Log("======================= initialized tactics in: " + stopWatch.Elapsed.TotalSeconds + " seconds");
		// A null LoadedTacticsState means a fresh start with an intro. Otherwise cutscenes must
		// finish loading before the saved state is applied.
		if (GameSaveManager.GameSave.LoadedTacticsState == null)
		{
			yield return StartNewGameCoroutine();
		}
		else
		{
			yield return this.Mission.WaitTillAllCutsceneLoaded();
			this.LoadFromSavedState(GameSaveManager.GameSave.LoadedTacticsState);
			ScreenFade.FadeIn(null);
		}
		yield break;
	}

	/// <summary>
	/// Accepts all contracts for the location and adds the six demo employees. Every cop in the
	/// roster then gets a knife, taser and two medkits. Grenade, armour and helmet each have an
	/// independent 50% chance. A coin flip chooses between a revolver and a silenced Glock, each
	/// with two clips, and another between a scoped rifle and a shotgun, each with three rounds.
	/// </summary>
	private void InitializeTestCops()
	{
		GameManager.State.Tactics.InitializeWithAllContracts(this.Mission.Location);
		for (int i = 0; i < this.DemoIds.Length; i++)
		{
			Employee employee = new Employee(this.DemoIds[i]);
			GameManager.State.Tactics.AddCop(employee, Contracts.Default);
		}
		foreach (Employee employee2 in GameManager.State.Tactics.Cops)
		{
			employee2.Items.Add(TacticsItems.Knife);
			employee2.Items.Add(TacticsItems.Taser);
			if (UnityEngine.Random.value < 0.5f)
			{
				employee2.Items.Add(TacticsItems.StunGrenade);
			}
			if (UnityEngine.Random.value < 0.5f)
			{
				employee2.Items.Add(TacticsItems.BodyArmor);
			}
			if (UnityEngine.Random.value < 0.5f)
			{
				employee2.Items.Add(TacticsItems.Helmet);
			}
			employee2.Items.Add(TacticsItems.MedKitSmall);
			employee2.Items.Add(TacticsItems.MedKitBig);
			if (UnityEngine.Random.value < 0.5f)
			{
				employee2.Items.Add(TacticsItems.Revolver);
				employee2.Items.Add(TacticsItems.RevolverClip);
				employee2.Items.Add(TacticsItems.RevolverClip);
			}
			else
			{
				employee2.Items.Add(TacticsItems.Glock);
				employee2.Items.Add(TacticsItems.GlockClip);
				employee2.Items.Add(TacticsItems.GlockClip);
				// The attachment is set through GetItem after the Glock has been added to the
				// inventory.
				employee2.Items.GetItem(TacticsItems.Glock).Attachment = TacticsItems.Silencer;
			}
			if (UnityEngine.Random.value < 0.5f)
			{
				employee2.Items.Add(TacticsItems.Rifle);
				employee2.Items.Add(TacticsItems.RifleBullet);
				employee2.Items.Add(TacticsItems.RifleBullet);
				employee2.Items.Add(TacticsItems.RifleBullet);
				employee2.Items.GetItem(TacticsItems.Rifle).Attachment = TacticsItems.RifleScope;
			}
			else
			{
				employee2.Items.Add(TacticsItems.Shotgun);
				employee2.Items.Add(TacticsItems.ShotgunBullet);
				employee2.Items.Add(TacticsItems.ShotgunBullet);
				employee2.Items.Add(TacticsItems.ShotgunBullet);
			}
		}
		GameManager.State.Tactics.StartMission();
	}

	/// <summary>
	/// Builds a horde roster from the first 26 employee database entries, which must exist. Up to
	/// HordeCops distinct cops are drawn, one per age and gender combination.
	/// </summary>
	private void InitializeHordeCops()
	{
		List<string> list = new List<string>();
		for (int i = 0; i < 26; i++)
		{
			list.Add(EmployeeDatabase.Instance.Items[i].Id);
		}
		// PopRandomItem removes each candidate, so a rejected draw undoes the j++ and is retried.
		// At most 26 draws happen, and the loop ends early if candidates run out.
		for (int j = 0; j < GameParametersDatabase.Instance.HordeCops && list.Count > 0; j++)
		{
			Employee employee = new Employee(list.PopRandomItem(0, 0));
			if (this.AlreadyHaveThisTypeOfCop(employee))
			{
				j--;
			}
			else
			{
				List<TacticsSkills> availableSkills = TacticsSkillsExtensions.SkillsList();
				employee.Stats.Skills.Clear();
				// Five rounds each add one point to shooting, speed or strength, roughly a third
				// each, and one distinct skill popped from the skill list. The skill list
				// therefore needs at least five entries.
				for (int k = 0; k < 5; k++)
				{
					float value = UnityEngine.Random.value;
					if (value < 0.3333f)
					{
						employee.Stats.Shooting++;
					}
					else if (value < 0.66666f)
					{
						employee.Stats.Speed++;
					}
					else
					{
						employee.Stats.Strength++;
					}
					employee.Stats.Skills.Add(availableSkills.PopRandomItem(0, 0));
				}
				// Horde cops start at level 6 experience, carrying only a knife.
				employee.Stats.XP = UnitStats.GetXPForLevel(6);
				employee.Items.Clear();
				employee.Items.Add(TacticsItems.Knife);
				GameManager.State.Tactics.AddCop(employee, Contracts.Default);
			}
		}
	}

	/// <summary>
	/// Two cops count as the same type when both Age and Gender match; any match in the current
	/// roster returns true.
	/// </summary>
	private bool AlreadyHaveThisTypeOfCop(Employee employee)
	{
		foreach (Employee employee2 in GameManager.State.Tactics.Cops)
		{
			if (employee2.Age == employee.Age && employee2.Gender == employee.Gender)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds a fully equipped level-10 backup cop (COP0027, all skills, every stat 3) to the roster.
	/// It then tries to place the cop on a random start cell that is free. When every start cell is
	/// occupied, only the callback runs and no unit is spawned. Otherwise the callback is handed to
	/// the new cop's OnTurnStarted.
	/// </summary>
	public IEnumerator SpawnHordeModeBackup(Action callback)
	{
		Employee contractor = new Employee("COP0027");
		contractor.Stats.Skills.ReplaceItems(TacticsSkillsExtensions.SkillsList());
		contractor.Stats.XP = UnitStats.GetXPForLevel(10);
		contractor.Stats.Strength = 3;
		contractor.Stats.Shooting = 3;
		contractor.Stats.Speed = 3;
		contractor.Items.Clear();
		contractor.Items.Add(TacticsItems.Rifle);
		contractor.Items.Add(TacticsItems.RifleBullet);
		contractor.Items.Add(TacticsItems.RifleBullet);
		contractor.Items.Add(TacticsItems.RifleBullet);
		contractor.Items.Add(TacticsItems.RifleBullet);
		contractor.Items.Add(TacticsItems.RifleBullet);
		contractor.Items.Add(TacticsItems.Glock);
		contractor.Items.Add(TacticsItems.GlockClip);
		contractor.Items.Add(TacticsItems.GlockClip);
		contractor.Items.Add(TacticsItems.Helmet);
		contractor.Items.Add(TacticsItems.BodyArmor);
		contractor.Items.Add(TacticsItems.Taser);
		contractor.Items.Add(TacticsItems.Baton);
		contractor.Items.Add(TacticsItems.StunGrenade);
		contractor.Items.Add(TacticsItems.MedKitBig);
		GameManager.State.Tactics.AddCop(contractor, Contracts.Default);
		// A copy of the start cells is used, so popping candidates leaves StartData untouched.
		List<CopData> copDataList = new List<CopData>(this.StartData.CopDataList);
		CopData copData = null;
		while (copDataList.Count > 0)
		{
			CopData candidate = copDataList.PopRandomItem(0, 0);
			if (this.Battleground.GetObjectInCell(candidate.X, candidate.Y) == null)
			{
				copData = candidate;
				break;
			}
		}
		if (copData == null)
		{
			if (callback != null)
			{
				callback();
			}
			yield break;
		}
		string prefabName = "FemaleCopWithAllWeapons";
		TacticsUnit tacticsUnit;
		// The female cop prefab is loaded once and then served from the copPrefabs cache that
		// CreateUnits also fills.
		if (!this.copPrefabs.TryGetValue(prefabName, out tacticsUnit))
		{
			yield return GameAssetBundleManager.WaitWhileLoading();
			AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName);
			yield return prefabRequest;
			tacticsUnit = ((GameObject)prefabRequest.asset).GetComponent<TacticsUnit>();
			this.copPrefabs[prefabName] = tacticsUnit;
		}
		// The cop is registered with the player phase, the battleground and the top panel as an
		// extra card.
		Cop cop = this.CreateUnit(copData.X, copData.Y, contractor, tacticsUnit, prefabName) as Cop;
		this.PhaseController.PlayerPhase.AddUnit(cop);
		this.Battleground.AddObject(cop);
		this.TacticsUI.TopPanel.AddAdditionalCopCard(cop);
		TacticsCallOuts.Confirmation(cop);
		cop.InitializeSkills();
		cop.OnTurnStarted(callback);
		yield break;
	}

	/// <summary>
	/// Setup order matters here. Doors and windows must exist before the Battleground constructor,
	/// which receives those dictionaries. UI and input are loaded before units, and
	/// TopPanel.InitializeCards runs only after CreateUnits. Camera and mission are initialized
	/// after all objects, and one frame passes before the battleground is refreshed and the state
	/// manager is created.
	/// </summary>
	private IEnumerator InitializeTactics()
	{
		BattleFieldEffectsManager.Initialize(this);
		yield return this.CreateDoorAndWindows();
		this.PhaseController = new PhaseController(TeamSide.Player, this.MaxTurns, this);
		// Every entry in Roofs must be non-null here, because each one is activated before the
		// battleground is built.
		foreach (TacticsRoof tacticsRoof in this.Roofs)
		{
			tacticsRoof.gameObject.SetActive(true);
		}
		this.Battleground = new Battleground(this, this.grid, this.Roofs, this.doors, this.windows, this.FogOfWar, this.RoomLighting);
		yield return InitializeTacticsUI();
		yield return InitializeInputManager();
		yield return CreateUnits();
		yield return CharacterEffectManager.CreateEffects();
		yield return TacticsDoorWindow.CreateWindowBreakAnimation();
		this.TacticsUI.TopPanel.InitializeCards();
		yield return CreateObjects();
		this.CameraController.gameObject.SetActive(true);
		this.CameraController.Initialize(this);
		this.Mission.Initialize(this);
		yield return null;
		this.Battleground.UpdateAll();
		this.stateManager = new TacticsStateManager();
		this.stateManager.Initialize(this);
		this.Initialized = true;
		PresenceManager.UpdatePresence();
		yield break;
	}

	/// <summary>
	/// Fades in, then plays the mission's intro cutscene if it has one, or otherwise a camera
	/// fly-in. Play starts only after either has finished.
	/// </summary>
	private IEnumerator StartNewGameCoroutine()
	{
		ScreenFade.FadeIn(null);
		if (this.Mission.HasIntroCutscene)
		{
			yield return this.Mission.PlayIntroCutscene();
		}
		else
		{
			this.CameraController.InitializeIntro(this.IntroStart.position, this.SnowRate, 1f);
			yield return this.DoIntro();
		}
		this.StartTheGame();
		yield break;
	}

	/// <summary>
	/// The camera flies from IntroStart towards IntroEnd. When IntroEnd is unset, it flies towards
	/// the player's first unit to move.
	/// </summary>
	public IEnumerator DoIntro()
	{
		Vector3 lookAtPos = (this.IntroEnd != null) ? this.IntroEnd.position : this.PhaseController.PlayerPhase.FirstUnitToMove.transform.position;
		yield return this.CameraController.IntroCoroutine(this.IntroStart.position, lookAtPos, this.SnowRate, 1f, 5f);
		yield break;
	}

	/// <summary>
	/// Instantiates the shared TacticsUI prefab and keeps the TacticsScreenUI it holds. The
	/// tutorial is initialized only after the UI exists.
	/// </summary>
	private IEnumerator InitializeTacticsUI()
	{
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation tacticsUIPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "TacticsUI");
		yield return tacticsUIPrefabRequest;
		TacticsUIHandler tacticsUI = UnityEngine.Object.Instantiate<TacticsUIHandler>(((GameObject)tacticsUIPrefabRequest.asset).GetComponent<TacticsUIHandler>());
		this.TacticsUI = tacticsUI.TacticsUI;
		this.TacticsUI.Initialize(this);
		if (this.TacticsTutorial != null)
		{
			this.TacticsTutorial.Initialize(this);
		}
		yield break;
	}

	/// <summary>
	/// Instantiates the shared input prefab, then initializes it against this battle.
	/// </summary>
	private IEnumerator InitializeInputManager()
	{
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation inputmanagerRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "TacticsInput");
		yield return inputmanagerRequest;
		TacticsInputManager inputAsset = ((GameObject)inputmanagerRequest.asset).GetComponent<TacticsInputManager>();
		this.InputManager = UnityEngine.Object.Instantiate<TacticsInputManager>(inputAsset);
		this.InputManager.Initailize(this);
		yield break;
	}

	/// <summary>
	/// Rebel points come from the main game state. Test mode overrides them with 1000, and horde
	/// mode, checked last, overrides both with its configured starting amount.
	/// </summary>
	private void StartTheGame()
	{
		this.RebelPoints = GameManager.State.RebelPoints;
		if (this.IsTestMode)
		{
			this.RebelPoints = 1000;
		}
		if (this.Mission.IsHordeMode)
		{
			this.RebelPoints = GameParametersDatabase.Instance.InitialRebelPointsHordeMode;
		}
		this.Battleground.UpdateAllRoofs();
		this.PhaseController.StartGame();
		this.GameStarted = true;
		Battle.Playing = true;
	}

	/// <summary>
	/// Does nothing until the game has started, while a level is loading, or while no game is
	/// initialized. An open pause menu stops the mission clock, but phases and weather still
	/// update.
	/// </summary>
	private void Update()
	{
		if (!this.GameStarted || GameLevelManager.IsLoading || !GameManager.GameInitialized)
		{
			return;
		}
		if (!BaseWindowSingleton<PauseMenu>.AnyIsOpen)
		{
			GameManager.State.Tactics.Time += Time.deltaTime;
		}
		this.PhaseController.Update(Time.deltaTime);
		this.UpdateWeather();
		this.stateManager.Update();
	}

	/// <summary>
	/// A test battle clears the tactics state it created, the state manager's assets are released,
	/// and both static flags are reset.
	/// </summary>
	private void OnDestroy()
	{
		if (this.IsTestMode && GameManager.GameInitialized)
		{
			GameManager.State.Tactics.Clear();
		}
		if (this.stateManager != null)
		{
			this.stateManager.DestroyAssets();
		}
		Battle.IsInTacticsMode = false;
		Battle.Playing = false;
	}

	/// <summary>
	/// Instantiates the generated doors and windows from StartData, placing each at its edge index.
	/// Each distinct prefab name is loaded from the asset bundle once per call. An empty prefab
	/// name array logs an error and stops processing all remaining entries of that kind. MeshIndex
	/// indexes the name array from zero.
	/// </summary>
	private IEnumerator CreateDoorAndWindows()
	{
		Dictionary<string, TacticsDoor> doorPrefabs = new Dictionary<string, TacticsDoor>();
		foreach (DoorData doorData in this.StartData.DoorData)
		{
			if (doorData.IsGenerated)
			{
				if (this.DoorPrefabNames.Length == 0)
				{
					Debug.LogError("No prefabs are set for doors.");
					break;
				}
				string prefabName = this.DoorPrefabNames[doorData.MeshIndex];
				TacticsDoor prefab;
				if (!doorPrefabs.TryGetValue(prefabName, out prefab))
				{
					yield return GameAssetBundleManager.WaitWhileLoading();
					AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName);
					yield return prefabRequest;
					prefab = ((GameObject)prefabRequest.asset).GetComponent<TacticsDoor>();
					doorPrefabs[prefabName] = prefab;
				}
				TacticsDoor door = UnityEngine.Object.Instantiate<TacticsDoor>(prefab);
				door.Initialize(this, doorData.EdgeIndex, doorData.OpensFromBehind, doorData.Direction, this.grid.IsDoorRising(doorData));
				// Entries sharing an edge index overwrite each other, so the last one wins.
				this.doors[doorData.EdgeIndex] = door;
			}
		}
		Dictionary<string, TacticsDoorWindow> windowPrefabs = new Dictionary<string, TacticsDoorWindow>();
		foreach (WindowData windowData in this.StartData.WindowData)
		{
			if (windowData.IsGenerated)
			{
				if (this.WindowPrefabNames.Length == 0)
				{
					Debug.LogError("No prefabs are set for windows.");
					break;
				}
				string prefabName2 = this.WindowPrefabNames[windowData.MeshIndex];
				TacticsDoorWindow prefab2;
				if (!windowPrefabs.TryGetValue(prefabName2, out prefab2))
				{
					yield return GameAssetBundleManager.WaitWhileLoading();
					AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName2);
					yield return prefabRequest;
					prefab2 = ((GameObject)prefabRequest.asset).GetComponent<TacticsDoorWindow>();
					windowPrefabs[prefabName2] = prefab2;
				}
				TacticsDoorWindow window = UnityEngine.Object.Instantiate<TacticsDoorWindow>(prefab2);
				window.Initialize(this.grid, windowData.EdgeIndex, this.grid.IsWindowRising(windowData));
				this.windows[windowData.EdgeIndex] = window;
			}
		}
		yield break;
	}

	/// <summary>
	/// Creates cop units from the roster, then enemy units. Cops, CopGroups and CopSlots are
	/// parallel lists indexed together.
	/// </summary>
	private IEnumerator CreateUnits()
	{
		CharacterCustomizer.ResetRandomization();
		List<CopData> copSlots = null;
		if (this.Mission.IsHordeMode)
		{
			copSlots = new List<CopData>(this.StartData.CopDataList);
		}
		for (int i = 0; i < GameManager.State.Tactics.Cops.Count; i++)
		{
			Contracts group = GameManager.State.Tactics.CopGroups[i];
			int slotIndex = GameManager.State.Tactics.CopSlots[i];
			CopData copData = this.StartData.GetCopDataForSlotIndex(group, slotIndex);
			if (this.Mission.IsHordeMode)
			{
				// In horde mode the start cell is drawn at random from a copy of all cop start
				// cells instead of the contract slot.
				copData = copSlots.PopRandomItem(0, 0);
			}
			// A cop with no start cell is logged and left off the field.
			if (copData == null)
			{
				Debug.LogWarning("No slot found for cop with index: " + i);
			}
			else
			{
				Employee contractor = GameManager.State.Tactics.Cops[i];
				string prefabName = (contractor.Gender == GenderTypes.Male) ? "MaleCopWithAllWeapons" : "FemaleCopWithAllWeapons";
				TacticsUnit tacticsUnit;
				if (!this.copPrefabs.TryGetValue(prefabName, out tacticsUnit))
				{
					yield return GameAssetBundleManager.WaitWhileLoading();
					AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName);
					yield return prefabRequest;
					tacticsUnit = ((GameObject)prefabRequest.asset).GetComponent<TacticsUnit>();
					this.copPrefabs[prefabName] = tacticsUnit;
				}
				TacticsUnit tacticsUnit2 = this.CreateUnit(copData.X, copData.Y, contractor, tacticsUnit, prefabName);
				this.PhaseController.PlayerPhase.AddUnit(tacticsUnit2);
				this.Battleground.AddObject(tacticsUnit2);
			}
		}
		// Horde mode only preloads every enemy prefab into EnemyPrefabs; no enemy units are
		// created here.
		if (this.Mission.IsHordeMode)
		{
			string[] randomizedPrefabNames = this.RandomizedPrefabNames;
			int j = 0;
			while (j < randomizedPrefabNames.Length)
			{
				string prefabName2 = randomizedPrefabNames[j];
				yield return this.LoadEnemyPrefab(prefabName2);
				j++;
			}
			randomizedPrefabNames = this.EnemyPrefabNames;
			j = 0;
			while (j < randomizedPrefabNames.Length)
			{
				string prefabName3 = randomizedPrefabNames[j];
				yield return this.LoadEnemyPrefab(prefabName3);
				j++;
			}
		}
		else
		{
			// When loading a save, enemies reuse their saved prefab names so randomized looks
			// match the save. enemyIndex advances only for enemies actually created, so it follows
			// the saved enemy order.
			List<EnemyTacticsState> enemyLoadStates = GameSaveManager.GameSave.LoadedTacticsState?.Phase?.Enemies;
			int enemyIndex = 0;
			for (int k = 0; k < this.StartData.EnemyDataList.Count; k++)
			{
				EnemyData enemyData = this.StartData.EnemyDataList[k];
				Contracts group2 = this.StartData.GetCellContract(enemyData.EnemySource.PositionX, enemyData.EnemySource.PositionY);
				if (GameManager.State.Tactics.HasAcceptedContract(group2))
				{
					// An enemy marked only for normal difficulty is skipped on Easy. For example,
					// Easy with OnlyNormalDifficulty true fails both tests.
					if (GameManager.State.Difficulty != GameDifficulties.Easy || !enemyData.OnlyNormalDifficulty)
					{
						string prefabName4 = "";
						if (enemyLoadStates != null && enemyIndex < enemyLoadStates.Count)
						{
							prefabName4 = enemyLoadStates[enemyIndex].PrefabName;
						}
						// A missing or empty saved name falls back to GetPrefabName, which may
						// pick a random prefab.
						if (string.IsNullOrEmpty(prefabName4))
						{
							prefabName4 = this.GetPrefabName(enemyData.MeshIndex);
						}
						TacticsUnit prefab;
						if (!this.EnemyPrefabs.TryGetValue(prefabName4, out prefab))
						{
							yield return this.LoadEnemyPrefab(prefabName4);
						}
						TacticsUnit tacticsUnit3 = this.CreateUnit(enemyData.EnemySource.PositionX, enemyData.EnemySource.PositionY, null, this.EnemyPrefabs[prefabName4], prefabName4);
						this.PhaseController.EnemyPhase.AddUnit(tacticsUnit3);
						this.Battleground.AddObject(tacticsUnit3);
						enemyIndex++;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Loads one enemy prefab by name and stores it in EnemyPrefabs, replacing any earlier entry.
	/// </summary>
	private IEnumerator LoadEnemyPrefab(string prefabName)
	{
		yield return GameAssetBundleManager.WaitWhileLoading();
		AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName);
		yield return prefabRequest;
		TacticsUnit prefab = ((GameObject)prefabRequest.asset).GetComponent<TacticsUnit>();
		this.EnemyPrefabs[prefabName] = prefab;
		yield break;
	}

	/// <summary>
	/// A meshIndex of 0 picks a random name from RandomizedPrefabNames; any other value is a
	/// 1-based index into EnemyPrefabNames. For example, meshIndex 2 returns EnemyPrefabNames[1].
	/// </summary>
	public string GetPrefabName(int meshIndex)
	{
		if (meshIndex == 0)
		{
			return this.RandomizedPrefabNames[UnityEngine.Random.Range(0, this.RandomizedPrefabNames.Length)];
		}
		return this.EnemyPrefabNames[meshIndex - 1];
	}

	/// <summary>
	/// Instantiates the template on the grid cell at (x, y), using the cell's world position and
	/// rotation, and records the grid coordinates. Cops are then initialized with their employee,
	/// and enemies with the enemy data for that cell. Other unit types are only placed.
	/// </summary>
	private TacticsUnit CreateUnit(int x, int y, Employee employee, TacticsUnit template, string prefabName)
	{
		TacticsUnit tacticsUnit = UnityEngine.Object.Instantiate<TacticsUnit>(template);
		CellData cellBy2DCoords = this.grid.GetCellBy2DCoords(x, y);
		tacticsUnit.transform.position = cellBy2DCoords.PositionWorldSpace3D;
		tacticsUnit.transform.rotation = cellBy2DCoords.ContentRotation;
		tacticsUnit.GridX = x;
		tacticsUnit.GridY = y;
		Cop cop = tacticsUnit as Cop;
		if (cop != null)
		{
			(tacticsUnit as Cop).Initialize(this, employee);
		}
		else
		{
			Enemy enemy = tacticsUnit as Enemy;
			if (enemy != null)
			{
				(tacticsUnit as Enemy).Initialize(this, this.StartData.GetEnemyDataForCell(cellBy2DCoords), prefabName);
			}
		}
		return tacticsUnit;
	}

	/// <summary>
	/// Builds the non-unit objects from StartData in order: loot boxes, lootables, horde loot,
	/// switches, hostages, civilians, bombs and traps. Every category except horde loot is placed
	/// only when the contract of its cell has been accepted.
	/// </summary>
	private IEnumerator CreateObjects()
	{
		Dictionary<string, TacticsLootBox> lootBoxPrefabs = new Dictionary<string, TacticsLootBox>();
		foreach (TacticsLootData lootData in this.StartData.LootDataList)
		{
			Contracts group = this.StartData.GetCellContract(lootData.X, lootData.Y);
			if (GameManager.State.Tactics.HasAcceptedContract(group))
			{
				// The loot box prefab name is built from the visual id, and each distinct name is
				// loaded once.
				string prefabName = "LootBox" + lootData.Visual;
				TacticsLootBox prefab;
				if (!lootBoxPrefabs.TryGetValue(prefabName, out prefab))
				{
					yield return GameAssetBundleManager.WaitWhileLoading();
					AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, prefabName);
					yield return prefabRequest;
					prefab = ((GameObject)prefabRequest.asset).GetComponent<TacticsLootBox>();
					lootBoxPrefabs[prefabName] = prefab;
				}
				TacticsLootBox lootBox = UnityEngine.Object.Instantiate<TacticsLootBox>(prefab);
				lootBox.Initialize(lootData, this);
				this.Battleground.AddObject(lootBox);
			}
		}
		for (int i = 0; i < this.StartData.LootableObjectDataList.Count; i++)
		{
			TacticsLootableObjectData data = this.StartData.LootableObjectDataList[i];
			if (!(data.LootableObject == null))
			{
				Contracts group2 = this.StartData.GetCellContract(data.X, data.Y);
				if (GameManager.State.Tactics.HasAcceptedContract(group2))
				{
					TacticsLootable tacticsLootable = new TacticsLootable(this, data);
					this.Battleground.Lootables.Add(tacticsLootable);
				}
			}
		}
		if (this.Mission.IsHordeMode)
		{
			// Horde loot reuses components already on the scene meshes rather than instantiating
			// prefabs.
			for (int j = 0; j < this.StartData.HordeLootDataList.Count; j++)
			{
				TacticsHordeLootData data2 = this.StartData.HordeLootDataList[j];
				if (!(data2.Mesh == null))
				{
					TacticsHordeLoot lootBox2 = data2.Mesh.gameObject.GetComponent<TacticsHordeLoot>();
					lootBox2.Initialize(data2, this);
					this.Battleground.AddObject(lootBox2);
				}
			}
		}
		foreach (SwitchData switchData in this.StartData.SwitchList)
		{
			Contracts group3 = this.StartData.GetCellContract(switchData.X, switchData.Y);
			if (GameManager.State.Tactics.HasAcceptedContract(group3))
			{
				TacticsSwitch tacticsSwitch = new TacticsSwitch(this, switchData);
				this.Battleground.Switches.Add(tacticsSwitch);
			}
		}
		for (int k = 0; k < this.StartData.HostageList.Count; k++)
		{
			TacticsHostageData data3 = this.StartData.HostageList[k];
			Contracts group4 = this.StartData.GetCellContract(data3.X, data3.Y);
			if (GameManager.State.Tactics.HasAcceptedContract(group4))
			{
				// Hostage and civilian prefabs are loaded once per entry, with no cache.
				yield return GameAssetBundleManager.WaitWhileLoading();
				AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, data3.PrefabName);
				yield return prefabRequest;
				Hostage hostage = UnityEngine.Object.Instantiate<Hostage>(((GameObject)prefabRequest.asset).GetComponent<Hostage>());
				hostage.Initialize(this, data3);
				// Hostage rotation is set from the cell after Initialize has run.
				hostage.transform.rotation = this.grid.GetCellBy2DCoords(data3.X, data3.Y).ContentRotation;
				this.Battleground.AddObject(hostage);
			}
		}
		for (int l = 0; l < this.StartData.CivilianList.Count; l++)
		{
			CivilianData data4 = this.StartData.CivilianList[l];
			Contracts group5 = this.StartData.GetCellContract(data4.X, data4.Y);
			if (GameManager.State.Tactics.HasAcceptedContract(group5))
			{
				yield return GameAssetBundleManager.WaitWhileLoading();
				AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, data4.PrefabName);
				yield return prefabRequest;
				Civilian civilian = UnityEngine.Object.Instantiate<Civilian>(((GameObject)prefabRequest.asset).GetComponent<Civilian>());
				civilian.Initialize(this, data4);
				this.Battleground.AddObject(civilian);
			}
		}
		for (int y = 0; y < this.StartData.BombList.Count; y++)
		{
			TacticsBombData bombData = this.StartData.BombList[y];
			Contracts group6 = this.StartData.GetCellContract(bombData.X, bombData.Y);
			if (GameManager.State.Tactics.HasAcceptedContract(group6))
			{
				TacticsBomb bomb = UnityEngine.Object.Instantiate<TacticsBomb>(this.BombPrefab);
				bomb.Initialize(this, this.grid.GetCellBy2DCoords(bombData.X, bombData.Y));
				this.Battleground.AddObject(bomb);
			}
		}
		// The trap prefab loads only the first time an accepted trap cell is found; battles
		// without traps never load it.
		TacticsTrap trapPrefab = null;
		CellData[] cells = this.grid.cells;
		for (int i = 0; i < cells.Length; i++)
		{
			if (cells[i].Content == CellContent.Trap)
			{
				Contracts group7 = this.StartData.GetCellContract(cells[i].PositionX, cells[i].PositionY);
				if (GameManager.State.Tactics.HasAcceptedContract(group7))
				{
					if (trapPrefab == null)
					{
						yield return GameAssetBundleManager.WaitWhileLoading();
						AssetBundleLoadAssetOperation prefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, "Trap");
						yield return prefabRequest;
						trapPrefab = ((GameObject)prefabRequest.asset).GetComponent<TacticsTrap>();
					}
					TacticsTrap trap = UnityEngine.Object.Instantiate<TacticsTrap>(trapPrefab);
					trap.Initialize(this, cells[i]);
					this.Battleground.AddObject(trap);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Triggers the weather change once per battle, in the first frame where TurnNumber exceeds
	/// TurnsTillBadWeather. For example, with a threshold of 3 the change starts on turn 4. A
	/// threshold of -1 or a SnowRate of 0 disables it.
	/// </summary>
	private void UpdateWeather()
	{
		if (this.changingWeather || !this.GameStarted || this.SnowRate == 0f)
		{
			return;
		}
		if (this.TurnsTillBadWeather == -1 || this.changedWeather)
		{
			return;
		}
		if (this.PhaseController.TurnNumber <= this.TurnsTillBadWeather)
		{
			return;
		}
		// BadWeather is set before the battleground is refreshed, so the refresh already sees the
		// new weather.
		this.changedWeather = true;
		this.BadWeather = true;
		this.Battleground.UpdateAll();
		base.StartCoroutine(this.ChangeWeatherCoroutine());
	}

	/// <summary>
	/// Ramps a multiplier from 1 to about 2 over roughly one second of frame time. Fog amount,
	/// height and both speeds scale from their starting values, while snow rises to three times
	/// regularSnowRate. For example, 0.15 becomes 1 + (2 - 1) * 2 = 3 times, giving 0.45.
	/// </summary>
	private IEnumerator ChangeWeatherCoroutine()
	{
		this.changingWeather = true;
		float fogAmount = this.Fog.FogAmount;
		float fogHeight = this.Fog.FogHeight;
		Vector2 fogSpeed = this.Fog.FogSpeed;
		Vector2 fogSpeed2 = this.Fog.FogSpeed2;
		float snow = this.regularSnowRate;
		float multiplier = 1f;
		while (multiplier < 2f)
		{
			multiplier += Time.deltaTime;
			this.Fog.FogAmount = fogAmount * multiplier;
			this.Fog.FogHeight = fogHeight * multiplier;
			this.Fog.FogSpeed = fogSpeed * multiplier;
			this.Fog.FogSpeed2 = fogSpeed2 * multiplier;
			this.CameraController.Snow.Rate = snow * (1f + (multiplier - 1f) * 2f);
			yield return null;
		}
		// The final rate becomes the new base; the last frame can push the multiplier slightly
		// past 2.
		this.regularSnowRate = this.CameraController.Snow.Rate;
		this.changingWeather = false;
		yield break;
	}

	/// <summary>
	/// Appears in the inspector's context menu to deactivate every roof object in the editor.
	/// </summary>
	[ContextMenu("Disable All Roofs")]
	private void DisableAllRoofs()
	{
		foreach (TacticsRoof tacticsRoof in this.Roofs)
		{
			tacticsRoof.gameObject.SetActive(false);
		}
	}

	public BattleGrid grid;

	[SerializeField]
	[Tooltip("Max turns of this battle. 0 means no limit.")]
	public int MaxTurns;

	public BattleStartData StartData;

	public TacticsCamera CameraController;

	[SerializeField]
	private string[] WindowPrefabNames;

	[SerializeField]
	private string[] DoorPrefabNames;

	[SerializeField]
	private TacticsBomb BombPrefab;

	/// <summary>
	/// The number of turns before the weather worsens; -1 disables the change.
	/// </summary>
	[SerializeField]
	private int TurnsTillBadWeather = -1;

	/// <summary>
	/// Start copies this into the camera's snow and the intro uses it; 0 clears snow and disables
	/// the weather change.
	/// </summary>
	public float SnowRate = 1f;

	public float SnowSpeed = 1f;

	public bool HasLeaves1 = true;

	public bool HasLeaves2 = true;

	public bool HasLeaves3 = true;

	[NonSerialized]
	public int MaxOffensiveEnemies = 6;

	[NonSerialized]
	public int MaxCarefulEnemies = 6;

	[SerializeField]
	public string[] EnemyPrefabNames;

	[SerializeField]
	public string[] RandomizedPrefabNames;

	[SerializeField]
	public TacticsMusicManager MusicPlayer;

	[Space]
	[SerializeField]
	public TacticsRoof[] Roofs;

	[Space]
	[SerializeField]
	public TacticsFogOfWar FogOfWar;

	[SerializeField]
	private TacticsRoomLighting RoomLighting;

	[SerializeField]
	private TacticsFog Fog;

	[SerializeField]
	public Transform IntroStart;

	[SerializeField]
	public Transform IntroEnd;

	[SerializeField]
	private TacticsTutorial TacticsTutorial;

	[SerializeField]
	public BaseTacticsMission Mission;

	[SerializeField]
	private TacticsLighting Lighting;

	/// <summary>
	/// Employee ids used to fill the roster in a test battle.
	/// </summary>
	private readonly string[] DemoIds = new string[]
	{
		"COP0021",
		"COP0022",
		"COP0023",
		"COP0017",
		"COP0018",
		"COP0019"
	};

	/// <summary>
	/// Keyed by grid edge index, filled by CreateDoorAndWindows and passed to the Battleground.
	/// </summary>
	public Dictionary<int, TacticsDoorWindow> windows = new Dictionary<int, TacticsDoorWindow>();

	public Dictionary<int, TacticsDoor> doors = new Dictionary<int, TacticsDoor>();

	/// <summary>
	/// Enemy prefab cache keyed by prefab name; CreateUnit reads it, so a name must be loaded
	/// before any unit uses it.
	/// </summary>
	public Dictionary<string, TacticsUnit> EnemyPrefabs = new Dictionary<string, TacticsUnit>();

	/// <summary>
	/// Cop prefab cache shared by CreateUnits and SpawnHordeModeBackup.
	/// </summary>
	private Dictionary<string, TacticsUnit> copPrefabs = new Dictionary<string, TacticsUnit>();

	private TacticsStateManager stateManager;

	/// <summary>
	/// Keeps UpdateWeather from starting the change a second time.
	/// </summary>
	private bool changedWeather;

	/// <summary>
	/// True while ChangeWeatherCoroutine is ramping the fog and snow.
	/// </summary>
	private bool changingWeather;

	/// <summary>
	/// The base snow rate for the weather ramp; it starts at 0.15 independently of SnowRate.
	/// </summary>
	private float regularSnowRate = 0.15f;
}
