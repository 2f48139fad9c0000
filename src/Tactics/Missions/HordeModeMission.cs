/*
 * Runs endless horde mode on the railways map. After the warm-up turns, a wave of enemies spawns
 * every HordeEnemySpawnTurns turns, each wave larger and using more special enemy types, and every
 * wave after the first also drops loot. OnPlayerTurnStarted chains the tutorials, the turn-40
 * backup and DoSpawns with input disabled. DoSpawns decides whether this turn starts a wave and
 * writes the enemy-turn banner. PreEnemyCoroutine then acts on NewWaveTurn by spawning enemies and
 * loot. All counters live in fields, since HordeModeMissionState holds nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HordeModeMission : BaseTacticsMissionWithState<HordeModeMissionState>
{
	private bool doneTutorial;
	private bool doneBackupTutorial;
	/// <summary>
	/// enemySpawnTurns counts turns from the end of warm-up; numEnemiesToSpawn is the wave size,
	/// which grows by one each wave.
	/// </summary>
	private int enemySpawnTurns;
	private int numEnemiesToSpawn;

	public override RiptonMapLocations Location
	{
		get { return RiptonMapLocations.Railways; }
	}

	public override bool IsHordeMode
	{
		get { return true; }
	}

	public int WaveCount { get; private set; }

	public int TurnCount
	{
		// Turns past warm-up, but never less than the wave count. For example, with a warm-up of
		// 3, turn 5 and one wave, the result is 2.
		get { return Mathf.Max(battle.PhaseController.TurnNumber - GameParametersDatabase.Instance.HordeWarmUpTurns, WaveCount); }
	}

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		GameManager.State.Inventory.BoughtExtraInventory = true;

		// With firstTime set, SpawnLoot never yields, so it completes inside this call.
		StartCoroutine(SpawnLoot(true));
	}

	public override void OnPlayerTurnStarted()
	{
		// Each step passes the next one as its callback, so input stays disabled until the
		// tutorial windows and the backup coroutine have finished and DoSpawns has run.
		battle.InputManager.DisableInputAndVisualization();

		DoHordeModeTutorial(() =>
		{
			DoBackupTutorial(() =>
			{
				SpawnBackup(() =>
				{
					DoSpawns();

					battle.InputManager.ResumeInputAndVisualization();
				});
			});
		});
	}

	private void SpawnBackup(System.Action callback)
	{
		if (battle.PhaseController.TurnNumber == 40)
			StartCoroutine(battle.SpawnHordeModeBackup(callback));
		else
			callback();
	}

	private void DoHordeModeTutorial(System.Action callback)
	{
		if (doneTutorial)
		{
			if (callback != null)
				callback();

			return;
		}

		doneTutorial = true;


		BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle(
			"HordeModeTutorial",
			"Tutorial_HordeMode", callback);
	}

	private void DoBackupTutorial(System.Action callback)
	{
		// The backup tutorial appears once, on the turn when TurnCount equals 2.
		if (doneBackupTutorial || TurnCount != 2)
		{
			if (callback != null)
				callback();

			return;
		}

		doneBackupTutorial = true;

		BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle(
			"HordeModeBackupTutorial",
			"Tutorial_HordeModeBackup", callback);
	}

	private void DoSpawns()
	{
		// The counter starts on the first turn at or past the warm-up limit, so that turn has
		// count 1 and starts the first wave.
		if (battle.PhaseController.TurnNumber >= GameParametersDatabase.Instance.HordeWarmUpTurns)
		{
			enemySpawnTurns++;
		}

		// A wave starts when the counter modulo the spawn interval is 1; with an interval of 3,
		// that is counts 1, 4 and 7.
		NewWaveTurn = enemySpawnTurns % GameParametersDatabase.Instance.HordeEnemySpawnTurns == 1;

		if (battle.PhaseController.TurnNumber < GameParametersDatabase.Instance.HordeWarmUpTurns)
		{
			// During warm-up the banner shows how many warm-up turns remain.
			battle.TacticsUI.Banner.EnemyTurnOverrideText = string.Format(TextDatabase.Localize("HordeModeWarmup"), (GameParametersDatabase.Instance.HordeWarmUpTurns - battle.PhaseController.TurnNumber));
			battle.TacticsUI.Banner.BlackEnemyTurnBanner = false;
		}
		else if (NewWaveTurn)
		{
			battle.TacticsUI.Banner.EnemyTurnOverrideText = string.Format(TextDatabase.Localize("HordeModeWave"), WaveCount + 1);
			battle.TacticsUI.Banner.BlackEnemyTurnBanner = true;
		}
		else
		{
			int spawnInDays = GameParametersDatabase.Instance.HordeEnemySpawnTurns;
			// Turns until the next wave. With an interval of 3, count 2 gives 3 − 1 = 2 and count
			// 3 gives 1.
			int spawnInDaysRemaining = spawnInDays - ((enemySpawnTurns - 1) % spawnInDays);

			battle.TacticsUI.Banner.EnemyTurnOverrideText = string.Format(TextDatabase.Localize("HordeModeTurnTicker"), spawnInDaysRemaining);
			battle.TacticsUI.Banner.BlackEnemyTurnBanner = false;
		}
	}

	public bool NewWaveTurn { get; private set; }

	public override IEnumerator PreEnemyCoroutine()
	{
		if (NewWaveTurn)
		{
			WaveCount++;

			yield return SpawnEnemies();

			// The first wave gets no extra loot; the initial loot was spawned in Initialize.
			if (WaveCount > 1)
			{
				yield return SpawnLoot(false);
			}

			NewWaveTurn = false;
		}
	}

	private IEnumerator SpawnEnemies()
	{
		// The first wave uses the configured enemy count, and each later wave adds one.
		if (numEnemiesToSpawn == 0)
		{
			numEnemiesToSpawn = GameParametersDatabase.Instance.HordeEnemyCount;
		}
		else 
		{
			numEnemiesToSpawn++;
		}

		// Wave 1 uses only plain enemies. Wave 2 adds 3 lazors, wave 3 adds 2 shotguns and wave 4
		// adds 4 bazookas. From wave 5, each count is random from 0 up to, but excluding, a third
		// of the wave size.
		int lazors = WaveCount < 2 ? 0 : 3;
		int shotguns = WaveCount < 3 ? 0 : 2;
		int bazookas = WaveCount < 4 ? 0 : 4;
		
		if (WaveCount >= 5)
		{
			lazors = UnityEngine.Random.Range(0, numEnemiesToSpawn / 3);
			shotguns = UnityEngine.Random.Range(0, numEnemiesToSpawn / 3);
			bazookas = UnityEngine.Random.Range(0, numEnemiesToSpawn / 3);
		}

		foreach (Enemy enemy in battle.Battleground.Enemies)
		{
			if (enemy.IsDead)
				enemy.Disappear();
		}

		// The spawn points are copied, so popping them leaves the start data intact; each point is
		// tried at most once per wave.
		List<EnemySpawnPointData> availableSpawns = new List<EnemySpawnPointData>(battle.StartData.EnemySpawnPoints);

		battle.Battleground.UpdateObjectVisibility();

		for (int a = 0; a < numEnemiesToSpawn && availableSpawns.Count > 0; a++)
		{
			EnemySpawnPointData spawn = availableSpawns.PopRandomItem();

			// Try again if this one is too close to a cop
			if (EnemySpawnTooClose(spawn))
			{
				// The point has already been popped, so the retry uses another one. The loop also
				// ends when points run out, so a wave can be smaller than planned.
				a--;
				continue;
			}

			// Special types are handed out first, in the order lazor, shotgun, bazooka (mesh
			// indices 1, 2, 3); every remaining enemy uses mesh 0.
			if (lazors > 0)
			{
				lazors--;
				spawn.MeshIndex = 1;
			}
			else if (shotguns > 0)
			{
				shotguns--;
				spawn.MeshIndex = 2;
			}
			else if (bazookas > 0)
			{
				bazookas--;
				spawn.MeshIndex = 3;
			}
			else
			{
				spawn.MeshIndex = 0;
			}

			// A failed spawn is also retried with another point.
			if (battle.PhaseController.EnemyPhase.SpawnEnemy(spawn) == null)
				a--;
		}

		battle.PhaseController.RaiseAlarmForAll();

		yield break;
	}

	private bool EnemySpawnTooClose(EnemySpawnPointData spawn)
	{
		foreach (TacticsUnit cop in battle.Battleground.Cops)
		{
			// Dead cops are ignored; a point closer than 15 cells to any living cop is rejected.
			if (!cop.IsDead && CellData.DistanceInCells(spawn.X, spawn.Y, cop.GridX, cop.GridY) < 15f)
				return true;
		}

		return false;
	}

	private IEnumerator SpawnLoot(bool firstTime)
	{
		// Points that already hold loot are skipped, and each point is used at most once.
		List<TacticsHordeLoot> availableLootSpawns = new List<TacticsHordeLoot>(battle.Battleground.HordeLoot);
		availableLootSpawns.RemoveAll(l => l.IsSpawned);

		// The four categories are filled in the order weapons, ammo, equipment, rebel points. Each
		// draws on the remaining points, so later categories can get fewer items.
		int weaponCount = firstTime ?
								GameParametersDatabase.Instance.HordeInitialWeaponLoot :
								GameParametersDatabase.Instance.HordeWaveWeaponLoot;

		for (int i = 0; i < weaponCount && availableLootSpawns.Count > 0; i++)
		{
			TacticsHordeLoot loot = availableLootSpawns.PopRandomItem();
			loot.Spawn(HordeLootTypes.Weapon);

			if (!firstTime)
			{
				// Weapon loot pans the camera directly; the other categories go through ShowLoot,
				// which also handles roofs.
				yield return battle.CameraController.SetTargetCoroutine(loot.transform);
				yield return new WaitForSeconds(0.5f);
			}
		}

		int ammoCount = firstTime ?
								GameParametersDatabase.Instance.HordeInitialAmmoLoot :
								GameParametersDatabase.Instance.HordeWaveAmmoLoot;

		for (int i = 0; i < ammoCount && availableLootSpawns.Count > 0; i++)
		{
			TacticsHordeLoot loot = availableLootSpawns.PopRandomItem();
			loot.Spawn(HordeLootTypes.Ammo);

			if (!firstTime)
			{
				yield return ShowLoot(loot);
			}
		}

		int equipementCount = firstTime ?
										GameParametersDatabase.Instance.HordeInitialEquipmentLoot :
										GameParametersDatabase.Instance.HordeWaveEquipmentLoot;

		for (int i = 0; i < equipementCount && availableLootSpawns.Count > 0; i++)
		{
			TacticsHordeLoot loot = availableLootSpawns.PopRandomItem();
			loot.Spawn(HordeLootTypes.Equipment);

			if (!firstTime)
			{
				yield return ShowLoot(loot);
			}
		}

		int rebelPointsCount = firstTime ?
										GameParametersDatabase.Instance.HordeInitialRebelPointLoot :
										GameParametersDatabase.Instance.HordeWaveRebelPointLoot;

		for (int i = 0; i < rebelPointsCount && availableLootSpawns.Count > 0; i++)
		{
			TacticsHordeLoot loot = availableLootSpawns.PopRandomItem();
			loot.Spawn(HordeLootTypes.RebelPoints);

			if (!firstTime)
			{
				yield return ShowLoot(loot);
			}
		}
	}

	private IEnumerator ShowLoot(TacticsHordeLoot loot)
	{
		// Roof area 0 means the cell has no roof, so nothing is hidden.
		int roofAreaIndex = battle.grid.CellRoofAreas[battle.grid.GetCellIndex(loot.GridX, loot.GridY)];
		TacticsRoof roof = null;
		bool roofVisible = true;
		if (roofAreaIndex != 0)
		{
			roof = battle.Battleground.GetRoof(roofAreaIndex);
			roofVisible = roof.IsVisible;
			// A visible roof is hidden while the camera shows the loot and restored afterwards; a
			// roof that was already hidden stays hidden.
			if (roofVisible)
			{
				roof.SetVisibility(false);
			}
		}

		yield return battle.CameraController.SetTargetCoroutine(loot.transform);
		yield return new WaitForSeconds(0.5f);

		if (roof != null && roofVisible)
		{
			roof.SetVisibility(true);
		}
	}
}

public class HordeModeMissionState : BaseTacticsMissionState
{
}
