using System.Collections;
using UnityEngine;
using Xunit;

// The robbers' turn on the small level: group 1 is the robber at (2,6) with its patrol, group 2 the two in the dark room.
public class EnemyTurnTests : GameTest
{
	/// <summary>
	/// Index 0 is the robber whose start is SmallLevel.Enemies[0].
	/// </summary>
	private static Enemy Robber(Battle battle, int index) => (Enemy)battle.Battleground.Enemies[index];

	// The lit room's door opened and the cop moved in front of it, from where he sees the robber at (2,6).
	private static Cop CopBeforeTheOpenDoor(Battle battle)
	{
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		battle.Battleground.OpenDoorOrWindow(SmallLevel.DoorEdge, 3, 4);
		SmallLevel.MoveCopTo(battle, cop, 4, 3);
		return cop;
	}

	// A robber that the cops see, and who doesn't see them, walks its patrol in the robbers' turn.
	[Fact]
	public void AnUnawareRobberInSightWalksItsPatrol()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		CopBeforeTheOpenDoor(battle);
		Enemy robber = Robber(battle, 0);
		Assert.True(robber.IsVisible);

		SmallLevel.EndPlayerTurn(battle);

		// The robber stands on the patrol's last cell, with his transform on that cell's world
		// position. This shows the walk finished, not only the grid position.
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
		// The cop is moved next to the robber at (2,6), so he is alerted during the cops' turn.
		SmallLevel.MoveCopTo(battle, cop, 3, 7);

		Assert.True(Robber(battle, 0).IsInAlert);
		Assert.False(battle.PhaseController.IsAlarmRaisedFor(Robber(battle, 1)));
		// No group is alarmed yet: the alarm is raised only in the robbers' turn.
		Assert.Empty(battle.PhaseController.AlarmedGroups);
		Assert.Equal(InjuryBodyParts.None, cop.Injury);

		// An action chance of 1 makes the shot sure, so the cop ends either dead or injured.
		Robber(battle, 0).OverrideActionChance = 1f;
		SmallLevel.EndPlayerTurn(battle);

		Assert.Contains(1, battle.PhaseController.AlarmedGroups);
		// Only the robber's own group is alarmed. Group 2 stays unaware.
		Assert.DoesNotContain(2, battle.PhaseController.AlarmedGroups);
		Assert.True(cop.IsDead || cop.Injury != InjuryBodyParts.None);
	}

	// A robber hit in the hand fights passively (AICombatBehaviours.Passive): in the robbers' turn, after his wound's
	// bleeding is shown, he leaves the cell where the cop can shoot him for one with cover that the cop can't shoot.
	[Fact]
	public void ARobberHitInTheHandMovesToCover()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = CopBeforeTheOpenDoor(battle);
		Enemy robber = Robber(battle, 0);
		bool hit = false;
		robber.TakeDamage(InjuryBodyParts.Hand, true, cop, () => hit = true);
		// The callback comes once the wound's bleeding has been shown, within 600 frames.
		Assert.True(EnginePlayer.RunUntil(() => hit, 600));
		Assert.False(robber.Cover.IsInCover);
		// Before his turn, the cop can shoot the robber's cell and he has no cover.
		Assert.NotEmpty(battle.Battleground.GetOpponentsThatCanShootPosition(robber, robber.GridX, robber.GridY, false));

		SmallLevel.EndPlayerTurn(battle);

		Assert.NotEqual(SmallLevel.Enemies[0], new Vector2Int(robber.GridX, robber.GridY));
		Assert.True(robber.Cover.IsInCover);
		Assert.Empty(battle.Battleground.GetOpponentsThatCanShootPosition(robber, robber.GridX, robber.GridY, false));
		Assert.Equal(InjuryBodyParts.None, cop.Injury);
	}

	// An unaware robber who sees a cop far off in his turn (in sight, beyond near) becomes suspicious, not alerted, and
	// walks to check the place; coming near the cop there, he is alerted and raises the alarm.
	[Fact]
	public void AnUnawareRobberWhoSeesACopFarOffGoesToCheckThePlace()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = CopBeforeTheOpenDoor(battle);
		Enemy robber = Robber(battle, 0);
		// Turning the robber toward the cop puts the cop in his Medium vision area: in sight,
		// beyond near.
		robber.LookAtPosition(cop.transform.position, true);
		Assert.Equal(Enemy.EnemyVisionAreas.Medium, robber.GetObjectsDistanceInVision(cop.GridX, cop.GridY, cop.Cover, false, true));
		Assert.False(robber.CheckingSuspicious);
		bool suspiciousUnaware = false;
		// Checked at the moment he starts checking, because by the turn's end he is already
		// alerted.
		IEnumerator WatchRobber()
		{
			yield return new WaitUntil(() => robber.CheckingSuspicious);
			suspiciousUnaware = !robber.IsInAlert && !battle.PhaseController.IsAlarmRaisedFor(robber);
		}
		battle.StartCoroutine(WatchRobber());

		SmallLevel.EndPlayerTurn(battle);

		Assert.True(suspiciousUnaware);
		Vector2Int start = SmallLevel.Enemies[0];
		// He ends closer to the cop than where he started.
		Assert.True(CellData.DistanceInCells(robber.GridX, robber.GridY, cop.GridX, cop.GridY) < CellData.DistanceInCells(start.x, start.y, cop.GridX, cop.GridY));
		Assert.True(robber.IsInAlert);
		Assert.Contains(robber.GroupId, battle.PhaseController.AlarmedGroups);
	}

	// The leader (his tutorial seen before), hit in the hand and so alerted, walks to a cell with cover in the robbers'
	// turn, and the turn comes back to the cops.
	[Fact]
	public void AnAlertedLeaderWalksToACellAndTheTurnComesBack()
	{
		Battle battle = SmallLevel.LaunchBank(1, SmallLevel.WithALeaderInTheLitRoom);
		GameSettings.Current.Tutorial.LeaderEnemyTutorial = true;
		Cop cop = CopBeforeTheOpenDoor(battle);
		Enemy leader = Robber(battle, 0);
		Assert.True(leader.IsLeader);
		bool hit = false;
		leader.TakeDamage(InjuryBodyParts.Hand, true, cop, () => hit = true);
		Assert.True(EnginePlayer.RunUntil(() => hit, 600));
		Assert.True(leader.IsInAlert);

		SmallLevel.EndPlayerTurn(battle);

		Assert.NotEqual(SmallLevel.Enemies[0], new Vector2Int(leader.GridX, leader.GridY));
		Assert.Equal(battle.grid.GetCellBy2DCoords(leader.GridX, leader.GridY).PositionWorldSpace3D, leader.transform.position);
		// Turn 2 shows the robbers' turn ended and play came back to the cops.
		Assert.Equal(2, battle.PhaseController.TurnNumber);
	}

	// A robber out of sight whose wound's bleeding was stopped (as a medkit stops it) lives on through his turn.
	[Fact]
	public void ARobberOutOfSightWhoseBleedingWasStoppedLivesThroughHisTurn()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Cop cop = battle.PhaseController.PlayerPhase.SelectedUnit;
		Enemy robber = Robber(battle, 1);
		bool hit = false;
		robber.TakeDamage(InjuryBodyParts.Leg, true, cop, () => hit = true);
		Assert.True(EnginePlayer.RunUntil(() => hit, 600));
		robber.StopBloodloss();
		// This robber is out of the cops' sight.
		Assert.False(robber.IsVisible);

		SmallLevel.EndPlayerTurn(battle);

		Assert.False(robber.IsDead);
		Assert.Equal(InjuryBodyParts.Leg, robber.Injury);
	}
}
