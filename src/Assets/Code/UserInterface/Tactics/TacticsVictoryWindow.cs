/*
 * Shows the end-of-battle results window for both main missions and horde mode. It chooses the
 * title, banner, sound and visible buttons from the mission outcome, then fills either the
 * main-game or the horde statistics panel. On success it starts debriefing music that a coroutine
 * keeps looping until StopMusic. Load and TryAgain set the loading flag before closing, so OnClose
 * only stops the music. Otherwise closing applies the battle results and, for missions with a map
 * location, walks a chain of debriefing windows before the stored callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;

public class TacticsVictoryWindow : BaseWindowSingleton<TacticsVictoryWindow>
{
	[SerializeField] private Image Banner = null;
	[SerializeField] private GameObject VictoryTitle = null;
	[SerializeField] private GameObject DefeatTitle = null;
    [SerializeField] private GameObject HordeTitle = null;
	[Space]
	[SerializeField] private GameObject MainGameRoot = null;
	[SerializeField] private TextMeshProUGUI NumArrested = null;
	[SerializeField] private TextMeshProUGUI NumKilled = null;
	[SerializeField] private TextMeshProUGUI Time = null;
	[SerializeField] private TextMeshProUGUI ContractsCompleted = null;
	[SerializeField] private TextMeshProUGUI ValuablesLooted = null;
    [Space]
    [SerializeField] private GameObject HordeModeRoot = null;
    [SerializeField] private TextMeshProUGUI HordeNumArrested = null;
    [SerializeField] private TextMeshProUGUI HordeNumKilled = null;
    [SerializeField] private TextMeshProUGUI HordeTurns = null;
    [SerializeField] private TextMeshProUGUI HordeWaves = null;
    [SerializeField] private TextMeshProUGUI HordeTime = null;
	[Space]
	[SerializeField] private Button LoadButton = null;
	[SerializeField] private GameObject MapButton = null;
	[SerializeField] private GameObject ContinueButton = null;
	[SerializeField] private GameObject RestartButton = null;
    [SerializeField] private UIGroupNavigation Navigation = null;

    // Public API -----------------------------------------------------------------
    
	public void Show(Battle battle, Action callback)
    {
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		this.battle = battle;
		this.callback = callback;
		this.loading = false;
		// Load is hidden in horde mode and disabled when no tactics save slot exists. Continue
		// shows on success or in horde mode, Map only after a failed non-horde mission with a map
		// location, and Restart after a failure, with a map location, or in horde mode.
		this.LoadButton.gameObject.SetActive(!battle.Mission.IsHordeMode);
		this.LoadButton.interactable = GameSaveManager.GameSave.TacticsSlots.Count > 0;
		this.ContinueButton.SetActive(battle.Mission.IsSuccessfull || battle.Mission.IsHordeMode);
		this.MapButton.SetActive(!battle.Mission.IsSuccessfull && battle.Mission.Location != RiptonMapLocations.None && !battle.Mission.IsHordeMode);
		this.RestartButton.SetActive(battle.Mission.IsFailed || battle.Mission.Location != RiptonMapLocations.None || battle.Mission.IsHordeMode);
        Navigation.SetDirty();
        VictoryTitle.SetActive(battle.Mission.IsSuccessfull);
		DefeatTitle.SetActive(!battle.Mission.IsSuccessfull && !battle.Mission.IsHordeMode);
        HordeTitle.SetActive(battle.Mission.IsHordeMode);
        if (battle.Mission.IsHordeMode)
        {
			SoundEffectManager.PlaySound("TacticsVictory");
			Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "HordeResults");
        }
        else if (battle.Mission.IsSuccessfull)
        {
			if (battle.Mission.Location == RiptonMapLocations.Mall || battle.Mission.Location == RiptonMapLocations.Mines)
            {
				SoundEffectManager.PlaySound("TacticsExplosion");
			}
			else
            {
				SoundEffectManager.PlaySound("TacticsVictory");
			}

			if (battle.Mission.Location == RiptonMapLocations.Mall)
            {
				Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "MallExplosion");
			}
			else if (battle.Mission.Location == RiptonMapLocations.Mines)
            {
				Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "MinesExplosion");
			}
			else
            {
				Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "Victory");
            }

			DoAchievements();
		}
		else if (battle.Battleground.ExplodedBombs > 0)
        {
			SoundEffectManager.PlaySound("TacticsExplosion");
			Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "ConstructionSiteExplosion");
        }
        else
        {
			SoundEffectManager.PlaySound("TacticsDefeat");
			Banner.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, "Defeat");
		}
        Open();
		InputManager.CurrentMapCategory = InputMapCategories.Default;
		if (battle.Mission.IsHordeMode)
        {
			InitializeHordeMode();
		}
		else
        {
			InitializeMainGame();
		}

		if (battle.Mission.IsSuccessfull)
        {
			AudioClip musicClip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, "Debriefing");
			this.music = SoundEffectManager.PlaySound(musicClip);
			this.music.outputAudioMixerGroup = MusicManager.Instance.MusicChannel;
			// The clip is set not to loop because MusicCoroutine handles repetition, restarting
			// from the loop position instead of the beginning.
			this.music.loop = false;
			this.musicCoroutine = CoroutineScheduler.RunCoroutine(MusicCoroutine(this.music));
		}
    }

	private void DoAchievements()
    {
		bool noInjuries = true;
		foreach (Cop cop in battle.Battleground.Cops)
        {
			// Any dead cop, or any cop with an injury other than None, clears the no-injury flag
			// passed to the stats.
			if (cop.IsDead || cop.Injury != InjuryBodyParts.None)
            {
				noInjuries = false;
				break;
            }
        }
		GameManager.State.Stats.OnMissionSuccessful(battle, noInjuries);
    }

	private static IEnumerator MusicCoroutine(AudioSource music)
    {
		// Only the first music track's loop position is used, whatever clip the source is playing.
		LoopMusicData loopData = GameParametersDatabase.Instance.MusicTracks[0];
		float lastPosition = 0.0f;
        // The loop ends once the source is destroyed or its clip is cleared.
        while (music != null && music.clip != null)
        {
			// Playback that stopped within the last second of the clip counts as finished, so it
			// restarts from the loop point; a stop anywhere else just resumes from the current
			// time.
			if (!music.isPlaying && lastPosition > music.clip.length - 1.0f)
			{
				music.time = loopData.LoopPosition;
			}
			if (!music.isPlaying)
			{
				music.Play();
			}
			lastPosition = music.time;
			yield return null;
        }
    }

	private void InitializeMainGame()
    {
		this.MainGameRoot.SetActive(true);
		this.HordeModeRoot.SetActive(false);

		this.NumArrested.text = battle.PhaseController.EnemyPhase.EnemiesArrested.ToString();
		this.NumKilled.text = battle.PhaseController.EnemyPhase.EnemiesKilled.ToString();
		
		float seconds = GameManager.State.Tactics.Time;
		Debug.Log("Finished game in: " + seconds);
		// Formats as hours:minutes, e.g. 3725 seconds gives 01:02; the leftover seconds are
		// dropped.
		this.Time.text = string.Format("{0:00}:{1:00}", Mathf.Floor(seconds / 3600.0f), Mathf.Floor(seconds / 60.0f % 60.0f));
		
		if (battle.Mission.Objectives.NumAcceptedContracts() > 0)
        {
			this.ContractsCompleted.text = string.Format("{0}/{1}", battle.Mission.Objectives.NumCompletedContracts(), battle.Mission.Objectives.NumAcceptedContracts());
		}
		else
        {
			// A dash is shown instead of 0/0 when no contracts were accepted.
			this.ContractsCompleted.text = "-";
		}
		
		int numValuables = 0;
		int numCollected = 0;
        // Every loot box counts as a valuable, while lootables count only when they hold one. For
        // example, two boxes with one collected, plus three lootables of which one has a looted
        // valuable, gives 2/3.
        foreach (TacticsLootBox box in battle.Battleground.LootBoxes)
        {
			++numValuables;
			if (box.IsCollected)
            {
				++numCollected;
			}
        }

        foreach (TacticsLootable looter in battle.Battleground.Lootables)
        {
            if (looter.HasValuable)
            {
				++numValuables;
                if (looter.IsLooted)
                {
					++numCollected;
                }
            }
        }
		this.ValuablesLooted.text = string.Format("{0}/{1}", numCollected, numValuables);
	}

	private void InitializeHordeMode()
    {
		HordeModeMission mission = battle.Mission as HordeModeMission;
		this.MainGameRoot.SetActive(false);
		this.HordeModeRoot.SetActive(true);

		this.HordeNumArrested.text = battle.PhaseController.EnemyPhase.EnemiesArrested.ToString();
		this.HordeNumKilled.text = battle.PhaseController.EnemyPhase.EnemiesKilled.ToString();
		this.HordeTurns.text = string.Format(TextDatabase.Localize("HordeTurnsHeld"), mission.TurnCount);
		this.HordeWaves.text = mission.WaveCount.ToString();

		float seconds = GameManager.State.Tactics.Time;
		this.HordeTime.text = string.Format("{0:00}:{1:00}", Mathf.Floor(seconds / 3600.0f), Mathf.Floor(seconds / 60.0f % 60.0f));

		LeaderboardsManager.UploadScore(Leaderboards.RebelYellTurnsSurvived, mission.TurnCount);
	}

	public void Load()
    {
		BaseWindowSingleton<TacticsSaveWindow>.Instance.Show(battle, null, slot =>
        {
            ScreenFade.FadeOut();
			// Setting loading before Close makes OnClose only stop the music, skipping result
			// application and the debriefing chain, since the saved state is loaded instead.
			loading = true;
			Close(() => GameSaveManager.GameSave.LoadTacticsState(slot, tacticsState =>
			{
				battle.RestoreGameForLoading();
				battle.LoadFromSavedState(tacticsState);
				ScreenFade.FadeIn();
			}));
        });
    }

	public void TryAgain()
    {
		string message = battle.Mission.IsSuccessfull ? TextDatabase.Localize("Retry") + "?" : TextDatabase.Localize("TacticsRetryMessage");
        BaseWindowSingleton<ConfirmationWindow>.Instance.Show(message, retry =>
        {
            if (retry)
            {
                ScreenFade.FadeOut(() =>
                {
					StopMusic();
                    // A stored secret save restarts the battle in the current scene without a
                    // reload; without one, the mission state is reset and the active scene is
                    // reloaded.
                    if (GameManager.State.Tactics.SecretSave != null)
                    {
						loading = true;
						Close(() =>
						{
							battle.RestoreGameForLoading();
							battle.LoadFromSavedState(GameManager.State.Tactics.SecretSave);
							ScreenFade.FadeIn();
						});
                    }
                    else
                    {
						GameManager.State.Tactics.RestartMission();
						Battle.GetReadyForLevelReload();
						GameLevelManager.LoadLevel(SceneManager.GetActiveScene().name);
                    }
                });
            }
        });
    }
    
    public void GoToMap()
    {
        BaseWindowSingleton<ConfirmationWindow>.Instance.Show(TextDatabase.Localize("TacticsGoBackToMapMessage"), accept =>
        {
            if (accept)
            {
				// The tactics state is cleared before the map scene loads, and
				// ApplyChangesToMainGame is not called on this path.
				GameManager.State.Tactics.Clear();
                ScreenFade.ToggleCarAnimation(true);
                GameLevelManager.LoadLevel("RiptonMap");
            }
        });
    }

	protected override void OnClose()
    {
		if (this.loading)
        {
			StopMusic();
			return;
		}

        // Horde mode skips ApplyChangesToMainGame and the debriefing windows entirely.
        if (battle.Mission.IsHordeMode)
        {
			StopMusic();
			callback?.Invoke();
			return;
		}

        battle.ApplyChangesToMainGame();

		// Missions without a map location apply their results but show no debriefing windows.
		if (battle.Mission.Location == RiptonMapLocations.None)
        {
			StopMusic();
			callback?.Invoke();
			return;
		}

        battle.TacticsUI.DebriefingBackground.SetActive(true);
        battle.TacticsUI.ScreenBlur.PauseOnFullBlur = false;
        battle.DisableAllObjects();
		// Each window opens from the previous one's completion callback, so they appear in the
		// order level up, street cred, loot, prison message, rewards. Music stops and the stored
		// callback fires only after the rewards window finishes.
		CoroutineScheduler.Invoke(() =>
        ShowLevelUp(() => ShowStreetCred(() => ShowLootWindow(() => ShowPrisonMessage(() => BaseWindowSingleton<TacticsRewardsWindow>.Instance.Show(() =>
		{
			StopMusic();
			callback?.Invoke();
		}))))), 1.0f);
	}

	private void StopMusic()
    {
		if (this.musicCoroutine != null)
        {
			// The coroutine is stopped before the fade because it calls Play whenever the source
			// is not playing.
			StopCoroutine(this.musicCoroutine);
			this.musicCoroutine = null;
        }
		if (this.music)
        {
			SoundEffectManager.FadeOut(this.music);
			this.music = null;
        }
	}

	private void ShowLevelUp(Action callback)
    {
		List<Cop> units = new List<Cop>();
        foreach (Cop cop in battle.Battleground.Cops)
        {
			units.Add(cop);
		}
		// After the level-up window finishes, platform stats are updated before the chain
		// continues.
		BaseWindowSingleton<TacticsLevelUpWindow>.Instance.Show(units, 0, () =>
        {
			XBoxOneStatsManager.UpdateStats();
			callback.Invoke();
        });
	}

	private void ShowStreetCred(Action callback)
    {
		// The full street cred window appears when any contract was accepted or the
		// KilledTheLookoutGuyWithoutReason flag is set. Otherwise only a nonzero StreetCred change
		// is shown, and with neither the step is skipped.
		if (GameManager.State.Tactics.Objectives.NumAcceptedContracts() > 0 || GameManager.State.Tactics.KilledTheLookoutGuyWithoutReason)
        {
			BaseWindowSingleton<TacticsStreetCredWindow>.Instance.Show(callback);
			return;
		}
		if (GameManager.State.Tactics.StreetCred != 0)
        {
			BaseWindowSingleton<TacticsStreetCredWindow>.Instance.ShowSpecificChange(callback);
			return;
		}
		callback.Invoke();
	}

	private void ShowLootWindow(Action callback)
    {
		BaseWindowSingleton<TacticsCollectedLootWindow>.Instance.Show(() =>
		{
			// A nonzero money-share street cred change adds an extra street cred window after the
			// loot window.
			if (GameManager.State.MoneyShareStreetCredChange != 0)
			{
				BaseWindowSingleton<TacticsStreetCredWindow>.Instance.ShowSpecificChange(callback);
				return;
			}
			callback.Invoke();
		});
	}

	private void ShowPrisonMessage(Action callback)
    {
		// The prison message appears only for the Railways location; elsewhere this step passes
		// straight on.
		if (GameManager.State.Tactics.Location != RiptonMapLocations.Railways)
        {
			callback.Invoke();
			return;
		}

		BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowSingle("TemporaryPrisonTitle", "TemporaryPrisonMessage", "TemporaryPrison", callback);
	}

	private AudioSource music = null;
	private Coroutine musicCoroutine = null;
	/// <summary>
	/// battle, callback and loading are set by Show and read by OnClose and the action methods, so
	/// Show must run before any of them.
	/// </summary>
	private Battle battle = null;
	private Action callback = null;
	private bool loading = false;
}
