/*
 * Runs the final mission's escape sequence as a turn-by-turn state machine in PreEnemyCoroutine.
 * Each phase is written both to the boss's EscapePhase and to FinalMissionState. Phase 0 waits for
 * any player unit past column 33. Phase 1 counts turns and activates extra enemies once a unit
 * passes column 46. On the seventh counted turn the helicopter cutscene plays and the phase
 * becomes 2, and every later turn sets phase 3. From the start, Initialize removes turn limits,
 * reveals the leader and raises the alarm for all groups.
 */
using System.Collections;

public class FinalMission : BaseTacticsMissionWithState<FinalMissionState>
{
	private FinalMissionBoss boss;

	private BaseTacticsCutscene cutscene;

	private const int CopGridXLimit1 = 33;
	private const int CopGridXLimit2 = 46;

	public override RiptonMapLocations Location
	{
		get { return RiptonMapLocations.FinalMission; }
	}

	protected override string TurnLimitTextId
	{
		get { return "FinalMission_TurnLimitText"; }
	}

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);

		battle.PhaseController.RemoveTurnLimits();

		battle.PhaseController.EnemyPhase.Leader.OverrideVisibility(true);
		battle.PhaseController.RaiseAlarmForAll();

		boss = battle.PhaseController.EnemyPhase.Leader as FinalMissionBoss;

		LoadCutscene("FinalMissionCutscene", c => cutscene = c);
	}

	public override void LoadFromState(TacticsSaveState state)
	{
		base.LoadFromState(state);

		boss.EscapePhase = State.EscapePhase;

		cutscene.LoadState(battle, 0, State.HelicopterArrived);
	}


	public override IEnumerator PreEnemyCoroutine()
	{
		if (State.EscapePhase == 0)
		{
			// A single unit past the column is enough; the loop stops at the first one it finds.
			bool passedLimit = false;
			for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
			{
				if (battle.PhaseController.PlayerPhase[i].GridX > CopGridXLimit1)
				{
					passedLimit = true;
					break;
				}
			}

			if (passedLimit)
			{
				boss.EscapePhase = State.EscapePhase = 1;
			}
		}
		else
		{
			// Counting starts on the enemy phase after the one that entered phase 1. For example,
			// entering phase 1 on turn 10 gives a count of 7 on turn 17, when the helicopter
			// arrives.
			State.TurnsSinceCopsClose++;

			if (!State.ActivatedNewEnemies)
			{
				bool passedLimit = false;
				for (int i = 0; i < battle.PhaseController.PlayerPhase.UnitsCount; i++)
				{
					if (battle.PhaseController.PlayerPhase[i].GridX > CopGridXLimit2)
					{
						passedLimit = true;
						break;
					}
				}

				if (passedLimit)
				{
					State.ActivatedNewEnemies = true;
					battle.PhaseController.EnemyPhase.ActivateInactiveEnemies(0);
				}
			}

			if (State.TurnsSinceCopsClose == 7 && !State.HelicopterArrived)
			{
				boss.OverrideVisibility(true);
				boss.EscapePhase = State.EscapePhase = 2;
				State.HelicopterArrived = true;
				yield return cutscene.Play(battle, 0);
			}
			else if (State.HelicopterArrived)
			{
				boss.OverrideVisibility(true);
				boss.EscapePhase = State.EscapePhase = 3;
			}
		}
	}
}

/// <summary>
/// Escape progress saved with the game. LoadFromState copies EscapePhase back to the boss and uses
/// HelicopterArrived to restore the cutscene.
/// </summary>
public class FinalMissionState : BaseTacticsMissionState
{
	public int TurnsSinceCopsClose { get; set; }
	public int EscapePhase { get; set; }
	public bool ActivatedNewEnemies { get; set; }
	public bool HelicopterArrived { get; set; }
}
