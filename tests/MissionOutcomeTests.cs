using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The bank wins when all its robbers are dealt with and is lost when no cop can act; the end window shows either,
// and leaving it marks the mission's objectives in the game's state, then goes on to the debriefing.
public class MissionOutcomeTests : GameTest
{
	private static void LeaveTheEndWindow()
	{
		// Close is only called once the window is fully open, and up to 600 steps are given for
		// the end of the battle to bring it up.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen && BaseWindowSingleton<TacticsVictoryWindow>.Instance.CompletelyOpen, 600));
		BaseWindowSingleton<TacticsVictoryWindow>.Instance.Close();
		Assert.True(EnginePlayer.RunUntil(() => !BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen, 60));
	}

	[Fact]
	public void DealingWithAllTheRobbersWinsAndMarksTheMainObjective()
	{
		Battle battle = SmallLevel.LaunchBank(2);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		battle.Battleground.Enemies[0].Kill(false);
		battle.Battleground.Enemies[1].Kill(false);
		// Two robbers down and a cop move are not enough while the third is still standing.
		SmallLevel.MoveCopTo(battle, cop, 2, 2);
		Assert.False(battle.Mission.GameEnded);

		battle.Battleground.Enemies[2].Kill(false);
		// The end is checked after a cop move, as it was after the first two kills.
		SmallLevel.MoveCopTo(battle, cop, 2, 3);

		Assert.True(battle.Mission.IsSuccessfull);
		// A won battle stops play.
		Assert.False(Battle.Playing);
		LeaveTheEndWindow();
		Assert.True(GameManager.State.Tactics.MissionSuccessful);
		Assert.Equal(ObjectiveStates.Successful, GameManager.State.Tactics.Objectives.GetObjective(ObjectiveTypes.Main1).State);
		// The cop's XP from the mission shows first.
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsLevelUpWindow>.AnyIsOpen, 60));
	}

	[Fact]
	public void NoCopAbleToActLosesTheMission()
	{
		Battle battle = SmallLevel.LaunchBank(2);
		battle.Battleground.Cops[0].Kill(false);
		// One cop down with another left keeps the mission going.
		Assert.False(battle.Mission.GameEnded);

		battle.Battleground.Cops[1].Kill(false);

		Assert.True(battle.Mission.IsFailed);
		LeaveTheEndWindow();
		Assert.False(GameManager.State.Tactics.MissionSuccessful);
		Assert.Equal(ObjectiveStates.Failed, GameManager.State.Tactics.Objectives.GetObjective(ObjectiveTypes.Main1).State);
		// With no cop left the debriefing has nothing to show: the city map follows.
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "RiptonMap", 90));
	}

	// At the Big Rift, arresting the last enemy left, a Ripton (group 1), is the arrest the mission asks for: it is not lost.
	[Fact]
	public void ArrestingTheLastRiptonAtTheBigRiftDoesNotLoseTheMission()
	{
		// Every enemy is put in group 1, so whichever is left last is a Ripton.
		SmallLevel.Launch(RiptonMapLocations.BigRift, 2, b => b.StartData.EnemyDataList.ForEach(enemy => enemy.GroupId = 1));
		Battle battle = null;
		// The wait runs past the preparation so the cop can act, with up to 1200 steps allowed.
		Assert.True(EnginePlayer.RunUntil(() => (battle = UnityEngine.Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 1200));
		Cop cop = (Cop)battle.Battleground.Cops[0];
		Enemy ripton = (Enemy)battle.Battleground.Enemies[0];
		battle.Battleground.Enemies[1].Kill(false);
		battle.Battleground.Enemies[2].Kill(false);
		cop.TeleportToNewCell(2, 5);
		// The stun comes before the actions are listed, so Arrest is among them.
		ripton.GetStunned(2, false, cop);

		ActionTests.Run(ActionTests.Find(cop.GetActions(ripton), TacticsActions.Arrest));

		Assert.True(ripton.IsArrested);
		Assert.False(battle.Mission.IsFailed);
		Assert.True(((BigRiftMission)battle.Mission).State.AnyRiptonArrested);
	}
}
