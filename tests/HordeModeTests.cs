/*
 * Plays one horde-mode game through the engine from the main menu, stepping frames with Wait or
 * RunUntil until each expected state appears. The small level is prepared as the next horde
 * mission, the menu starts horde mode, and the battle's starting cops, rebel points and spawned
 * loot are checked against GameParametersDatabase. The warm-up turns are then ended one by one,
 * with no wave and no alarm until they are over. Backup is spawned through the battle's coroutine,
 * and ending the game puts the survived turns on the leaderboard. Each step waits for the one
 * before it, so the calls must stay in this order.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Horde mode from the main menu on the small level with horde mode's part.
public class HordeModeTests : GameTest
{
	[Fact]
	public void HordeModeSpawnsLootBringsAWaveAfterTheWarmUpAndBackupAndItsScoreReachesTheLeaderboard()
	{
		// Prepared before the menu scene loads, so the horde mission that the menu starts uses the
		// small level.
		SmallLevel.PutIntoNextHordeMission();
		EnginePlayer.LoadScene(0);
		MainMenu menu = WaitMainMenu();
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		menu.StartHordeMode();
		TacticsMessageWithPictureWindow message = BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance;
		WaitOpen(message);
		message.Proceed();
		Battle battle = null;
		// battle is assigned inside the condition, so once Wait returns true it holds the Battle
		// found, and the lines below can use it.
		Assert.True(Wait(() => (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted));
		HordeModeMission mission = (HordeModeMission)battle.Mission;
		Assert.True(GameManager.State.Tactics.IsHordeMode);
		Assert.Equal(GameParametersDatabase.Instance.HordeCops, battle.Battleground.Cops.Count);
		Assert.Equal(GameParametersDatabase.Instance.InitialRebelPointsHordeMode, battle.RebelPoints);
		// Only loot that has spawned and has a non-empty name is counted, and that count must
		// equal the small level's horde loot entries.
		Assert.Equal(SmallLevel.HordeLoot.Length, battle.Battleground.HordeLoot.Count(loot => loot.IsSpawned && loot.Name != ""));
		Assert.True(Wait(() => BaseWindowSingleton<TutorialWithPictureWindow>.AnyIsOpen && BaseWindowSingleton<TutorialWithPictureWindow>.Instance.CompletelyOpen));
		BaseWindowSingleton<TutorialWithPictureWindow>.Instance.Proceed();

		int warmUp = GameParametersDatabase.Instance.HordeWarmUpTurns;
		for (int turn = 1; turn <= warmUp; turn++)
		{
			// The lambda reads turn while Wait runs within the same iteration. Each warm-up turn
			// must reach an active, fully prepared player phase with input enabled before End Turn
			// is pressed.
			Assert.True(Wait(() => battle.PhaseController.TurnNumber == turn && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing && !battle.InputManager.InputDisabled));
			Assert.Equal(0, mission.WaveCount);
			Assert.False(battle.PhaseController.AlarmIsRaised);
			battle.TacticsUI.EndTurn.OnButtonDown();
			// Waiting for the enemy side confirms that End Turn took effect before the next
			// iteration looks for the next player turn.
			Assert.True(Wait(() => battle.PhaseController.CurrentSide == TeamSide.Enemy));
		}
		// After warmUp turns, for example 3, the player's turn 4 brings wave 1 and raises the
		// alarm.
		Assert.True(Wait(() => battle.PhaseController.TurnNumber == warmUp + 1 && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing));
		Assert.Equal(1, mission.WaveCount);
		Assert.True(battle.PhaseController.AlarmIsRaised);
		// The wave count is also shown as text on the top panel.
		Assert.Equal("1", battle.TacticsUI.TopPanel.transform.Find("WaveCount").GetComponent<TMPro.TextMeshProUGUI>().text);

		// The horde's second turn shows how backup comes, its third doesn't.
		TutorialWithPictureWindow picture = BaseWindowSingleton<TutorialWithPictureWindow>.Instance;
		for (int turnCount = 2; turnCount <= 3; turnCount++)
		{
			Assert.True(Wait(() => !battle.InputManager.InputDisabled));
			battle.TacticsUI.EndTurn.OnButtonDown();
			// A tutorial window takes input away, so the wait accepts either the picture window
			// fully open or input enabled again.
			Assert.True(Wait(() => mission.TurnCount == turnCount && battle.PhaseController.PlayerPhase.IsActive && (picture.CompletelyOpen || !battle.InputManager.InputDisabled)));
			// Only the mission's second turn opens the backup tutorial. Its text must match the
			// localized id.
			Assert.Equal(turnCount == 2, picture.IsOpen);
			if (picture.IsOpen)
			{
				Assert.Equal(TextDatabase.Localize("HordeModeBackupTutorial"), MapTests.Text(picture, "Text"));
				picture.Proceed();
			}
		}

		bool backedUp = false;
		// The backup coroutine is started directly, and the callback sets the flag that Wait
		// polls.
		battle.StartCoroutine(battle.SpawnHordeModeBackup(() => backedUp = true));
		Assert.True(Wait(() => backedUp));
		Assert.Equal(GameParametersDatabase.Instance.HordeCops + 1, battle.Battleground.Cops.Count);
		// The backup is appended last to the cops, has this employee id and gets a card on the top
		// panel.
		Cop backup = (Cop)battle.Battleground.Cops.Last();
		Assert.Equal("COP0027", backup.EmployeeData.Id);
		Assert.Contains(battle.TacticsUI.TopPanel.GetComponentsInChildren<TacticsUnitCard>(), card => card.Cop == backup);

		mission.EndTheGame(false);
		Assert.True(Wait(() => BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen && BaseWindowSingleton<TacticsVictoryWindow>.Instance.CompletelyOpen));
		LeaderboardItem[] scores = null;
		LeaderboardsManager.GetScores(Leaderboards.RebelYellTurnsSurvived, 10, items => scores = items);
		// scores is filled by the callback. The assertion expects it to be set by now and to hold
		// exactly one score, the mission's turn count.
		Assert.Equal(new[] { mission.TurnCount }, scores.Select(score => score.Score));
	}
}
