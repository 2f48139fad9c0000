/*
 * Checks how the bank's battle is set up. A new game puts each cop on the slot the state picked
 * for him, along with the robbers, the civilian, the door, the window and the first player turn.
 * The briefing's launch puts the first three employees on the first three slots in order.
 */
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
	[Fact]
	public void ANewGameSetsUpTheBankLevelAndBeginsTheFirstPlayerTurn()
	{
		Battle battle = SmallLevel.StartNewGame();

		Assert.Same(Object.FindObjectOfType<BankMission>(), battle.Mission);
		Assert.NotNull(battle.TacticsUI);
		Assert.NotNull(battle.InputManager);
		Assert.Equal(GameManager.State.Tactics.Cops.Count, battle.Battleground.Cops.Count);
		for (int i = 0; i < battle.Battleground.Cops.Count; i++)
		{
			TacticsUnit cop = battle.Battleground.Cops[i];
			// The state's CopSlots holds indices into SmallLevel.CopSlots: if cop 0's entry is 2,
			// he stands on SmallLevel.CopSlots[2].
			Assert.Equal(SmallLevel.CopSlots[GameManager.State.Tactics.CopSlots[i]], new Vector2Int(cop.GridX, cop.GridY));
			// The grid cell and the transform must agree, so the cop is placed in the scene as
			// well as on the grid.
			Assert.Equal(battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY).PositionWorldSpace3D, cop.transform.position);
		}
		// Robbers are compared in order, so their list follows SmallLevel.Enemies.
		Assert.Equal(SmallLevel.Enemies, battle.Battleground.Enemies.ConvertAll(e => new Vector2Int(e.GridX, e.GridY)));
		Assert.Equal(SmallLevel.Civilian, new Vector2Int(battle.Battleground.Civilians[0].GridX, battle.Battleground.Civilians[0].GridY));
		Assert.True(battle.doors.ContainsKey(SmallLevel.DoorEdge));
		Assert.True(battle.windows.ContainsKey(SmallLevel.WindowEdge));

		Assert.Equal(1, battle.PhaseController.TurnNumber);
		Assert.Equal(TeamSide.Player, battle.PhaseController.CurrentSide);
		Assert.True(Battle.Playing);
		Assert.False(battle.PhaseController.PlayerPhase.IsPrepairing);
		Assert.NotNull(battle.PhaseController.PlayerPhase.SelectedUnit);
	}

	[Fact]
	public void TheBriefingsLaunchPutsTheChosenCopsOnTheirSlots()
	{
		Battle battle = SmallLevel.LaunchBank(3);

		Assert.False(battle.IsTestMode);
		Assert.Equal(3, battle.Battleground.Cops.Count);
		for (int i = 0; i < 3; i++)
		{
			// Same checks identity: each cop holds the roster's own employee object, in roster
			// order.
			Assert.Same(GameManager.State.Employees.Employees[i], ((Cop)battle.Battleground.Cops[i]).EmployeeData);
			Assert.Equal(SmallLevel.CopSlots[i], new Vector2Int(battle.Battleground.Cops[i].GridX, battle.Battleground.Cops[i].GridY));
		}
		Assert.Equal(GameManager.State.RebelPoints, battle.RebelPoints);
		Assert.Equal(TeamSide.Player, battle.PhaseController.CurrentSide);
	}
}
