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
		SmallLevel.MoveCopTo(battle, cop, 2, 3);
		Assert.Equal(1, cop.ActionPoints);
		phases.SetReminingTurns(2);
		Assert.Equal(2, phases.TurnsLeft);

		int phasesEnded = 0;
		phases.OnPhaseEnded += () => phasesEnded++;
		SmallLevel.EndPlayerTurn(battle);

		Assert.Equal(2, phasesEnded);
		Assert.Equal(2, phases.TurnNumber);
		Assert.Equal(TeamSide.Player, phases.CurrentSide);
		Assert.All(battle.Battleground.Cops, unit => Assert.Equal(2, unit.ActionPoints));
		Assert.Equal(1, phases.TurnsLeft);
		Assert.False(battle.Mission.GameEnded);

		SmallLevel.EndPlayerTurn(battle);

		Assert.Equal(3, phases.TurnNumber);
		Assert.Equal(0, phases.TurnsLeft);
		Assert.True(battle.Mission.GameEnded);
		Assert.True(battle.Mission.IsFailed);
	}
}
