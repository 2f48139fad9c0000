using UnityEngine;
using Xunit;

// The robbers' turn on the small level: group 1 is the robber at (2,6) with its patrol, group 2 the two in the dark room.
public class EnemyTurnTests : GameTest
{
	private static Enemy Robber(Battle battle, int index) => (Enemy)battle.Battleground.Enemies[index];

	// A robber that the cops see, and who doesn't see them, walks its patrol in the robbers' turn.
	[Fact]
	public void AnUnawareRobberInSightWalksItsPatrol()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		SmallLevel.MoveCopTo(battle, battle.PhaseController.PlayerPhase.SelectedUnit, 4, 3);
		Enemy robber = Robber(battle, 0);
		Assert.True(robber.IsVisible);

		SmallLevel.EndPlayerTurn(battle);

		Vector2Int end = SmallLevel.Patrol[SmallLevel.Patrol.Length - 1];
		Assert.Equal(end, new Vector2Int(robber.GridX, robber.GridY));
		Assert.Equal(battle.grid.GetCellBy2DCoords(end.x, end.y).PositionWorldSpace3D, robber.transform.position);
		Assert.False(robber.IsInAlert);
		Assert.False(battle.PhaseController.AlarmIsRaised);
	}

	// A robber who sees a cop walk up is alerted at once, calls the alarm for his group in his turn and shoots the cop
	// (a sure shot, as the bank's scripted robbers fire).
	[Fact]
	public void ARobberWhoSeesACopRaisesTheAlarmForHisGroupAndShootsTheCop()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		SmallLevel.MoveCopTo(battle, cop, 3, 7);

		Assert.True(Robber(battle, 0).IsInAlert);
		Assert.False(battle.PhaseController.IsAlarmRaisedFor(Robber(battle, 1)));
		Assert.Empty(battle.PhaseController.AlarmedGroups);
		Assert.Equal(InjuryBodyParts.None, cop.Injury);

		Robber(battle, 0).OverrideActionChance = 1f;
		SmallLevel.EndPlayerTurn(battle);

		Assert.Contains(1, battle.PhaseController.AlarmedGroups);
		Assert.DoesNotContain(2, battle.PhaseController.AlarmedGroups);
		Assert.True(cop.IsDead || cop.Injury != InjuryBodyParts.None);
	}
}
