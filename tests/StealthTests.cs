using Xunit;

public class StealthTests : GameTest
{
	// The lit room's robber, turned towards a cop outside, doesn't see him through the wall and the closed door; once
	// the door is open he does, and so does the cop see him.
	[Fact]
	public void ARobberBehindAWallDoesNotSeeTheCop()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		// (3,3) lies two cells south of the door at (3,5), outside room 1.
		cop.TeleportToNewCell(3, 3);
		Enemy robber = (Enemy)battle.Battleground.Enemies[0];
		robber.LookAtPosition(cop.transform.position, true);

		Assert.False(battle.Battleground.EnemyCanSee(robber, cop));
		Assert.Equal(Enemy.EnemyVisionAreas.None, robber.GetObjectsDistanceInVision(cop.GridX, cop.GridY, cop.Cover, false, true));
		Assert.False(battle.Battleground.CopCanSee(cop, robber.GridX, robber.GridY));

		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);

		Assert.True(battle.Battleground.EnemyCanSee(robber, cop));
		Assert.NotEqual(Enemy.EnemyVisionAreas.None, robber.GetObjectsDistanceInVision(cop.GridX, cop.GridY, cop.Cover, false, true));
		Assert.True(battle.Battleground.CopCanSee(cop, robber.GridX, robber.GridY));
	}

	// A gunshot alerts the robbers within its range, whatever the walls, and no one further; the alerted robber raises
	// the alarm for his group in the robbers' turn.
	[Fact]
	public void AGunshotAlertsTheRobbersInItsRange()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		// The robber at (2,6) is within 4 cells of (3,4). The robbers at (8,6) and (9,8) are at
		// least 5 columns away.
		battle.Battleground.RegisterNoise(3, 4, NoiseTypes.Gunshot, 4);

		Enemy near = (Enemy)battle.Battleground.Enemies[0];
		Assert.True(near.IsInAlert);
		Assert.False(((Enemy)battle.Battleground.Enemies[1]).IsInAlert);
		Assert.False(((Enemy)battle.Battleground.Enemies[2]).IsInAlert);

		SmallLevel.EndPlayerTurn(battle);

		// Only group 1, the near robber's group, may be alarmed.
		Assert.Equal(new[] { near.GroupId }, battle.PhaseController.AlarmedGroups);
		Assert.False(battle.PhaseController.IsAlarmRaisedFor((Enemy)battle.Battleground.Enemies[1]));
	}
}
