using UnityEngine;
using Xunit;

public class BattleTurnTests : GameTest
{
	// End Turn hands over to the robbers and back: the cops' action points refill, the turn count goes on, and the
	// last turn of a turn limit ends the mission as failed.
	[Fact]
	public void EndTurnHandsOverToTheEnemiesAndBackUntilTheTurnLimitEndsTheMission()
	{
		Battle battle = SmallLevel.LaunchBank(2);
		PhaseController phases = battle.PhaseController;
		Cop cop = phases.PlayerPhase.SelectedUnit;
		// The move costs one of the cop's two points.
		SmallLevel.MoveCopTo(battle, cop, 2, 3);
		Assert.Equal(1, cop.ActionPoints);
		// With two turns left, the first End Turn leaves one and the mission goes on. The second
		// leaves none and fails it.
		phases.SetReminingTurns(2);
		Assert.Equal(2, phases.TurnsLeft);

		int phasesEnded = 0;
		phases.OnPhaseEnded += () => phasesEnded++;
		SmallLevel.EndPlayerTurn(battle);

		// A single End Turn ends two phases, the cops' and then the robbers', before the cops play
		// again.
		Assert.Equal(2, phasesEnded);
		Assert.Equal(2, phases.TurnNumber);
		Assert.Equal(TeamSide.Player, phases.CurrentSide);
		// Every cop is back to two points, including the one who moved.
		Assert.All(battle.Battleground.Cops, unit => Assert.Equal(2, unit.ActionPoints));
		Assert.Equal(1, phases.TurnsLeft);
		Assert.False(battle.Mission.GameEnded);

		SmallLevel.EndPlayerTurn(battle);

		Assert.Equal(3, phases.TurnNumber);
		Assert.Equal(0, phases.TurnsLeft);
		Assert.True(battle.Mission.GameEnded);
		Assert.True(battle.Mission.IsFailed);
	}

	// The counters of robbers out of the cops' sight tick at the start of each robbers' turn: a wound's bleeding until
	// the robber dies, a stun and a freeze until they wear off. A stunned cop's counter ticks at the start of the cops'
	// turn, shown by its marker, and the turn begins once the marker's animation has ended.
	[Fact]
	public void BleedingStunAndFreezeCountersTickAtEachOfTheirSidesTurns()
	{
		Battle battle = SmallLevel.LaunchBank(2);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		Cop stunnedCop = (Cop)battle.Battleground.Cops[1];
		Enemy frozen = (Enemy)battle.Battleground.Enemies[0];
		Enemy wounded = (Enemy)battle.Battleground.Enemies[1];
		Enemy stunned = (Enemy)battle.Battleground.Enemies[2];
		Assert.All(battle.Battleground.Enemies, robber => Assert.False(robber.IsVisible));
		bool hit = false;
		wounded.TakeDamage(InjuryBodyParts.Hand, true, null, () => hit = true);
		// Waits until the hit has landed, so the bleeding has begun before its counter is read.
		Assert.True(EnginePlayer.RunUntil(() => hit, 600));
		stunned.GetStunned(2, false, cop);
		frozen.Freeze(cop);
		stunnedCop.GetStunned(1, false, null);
		int turns = wounded.BloodlossTurnsTillDeath;
		// More than two turns, so the two End Turns below can't kill the robber.
		Assert.True(turns > 2);
		Assert.Equal(2, frozen.RemainingFreezeTurns);

		SmallLevel.EndPlayerTurn(battle);
		Assert.Equal(turns - 1, wounded.BloodlossTurnsTillDeath);
		Assert.Equal(1, stunned.RemainingStunnedTurns);
		Assert.Equal(1, frozen.RemainingFreezeTurns);
		// The cop's one stunned turn is used up when the cops' turn starts, and he has his full
		// two points.
		Assert.Equal(0, stunnedCop.RemainingStunnedTurns);
		Assert.Equal(2, stunnedCop.ActionPoints);

		SmallLevel.EndPlayerTurn(battle);
		Assert.Equal(0, stunned.RemainingStunnedTurns);
		Assert.Equal(0, frozen.RemainingFreezeTurns);
		Assert.False(wounded.IsDead);

		// Ends turns - 2 more turns, turns in all since the wound. For example, with 5 turns: 2 +
		// 3 = 5 End Turns take the counter from 5 to 0.
		for (int i = 2; i < turns; i++)
		{
			SmallLevel.EndPlayerTurn(battle);
		}
		Assert.Equal(0, wounded.BloodlossTurnsTillDeath);
		Assert.True(wounded.IsDead);
	}
}
