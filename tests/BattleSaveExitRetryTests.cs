/*
 * Drives the pause menu and the victory window through their confirmations. OpenPauseMenu holds
 * Rewired's Menu button for one frame and waits for the singleton pause menu, and
 * ConfirmInPauseMenu answers yes on the confirmation under the menu's parent. The first test
 * changes a cop's cell and the rebel points, saves and exits, then continues from the main menu
 * and finds both kept. The second fails the mission after a secret save and tries again, then
 * retries from the pause menu into a new Battle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Leaving a mission and coming back to it: save and exit, the secret save a failed mission goes back to, retry.
public class BattleSaveExitRetryTests : GameTest
{
	static string Scene => SceneManager.GetActiveScene().name;

	static PauseMenu OpenPauseMenu()
	{
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, true);
		EnginePlayer.Step();
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, false);
		WaitOpen(PauseMenu.Instance);
		return PauseMenu.Instance;
	}

	static void ConfirmInPauseMenu(PauseMenu pause)
	{
		// The true argument includes inactive children, so the confirmation is found before it
		// opens; the first one is taken.
		ConfirmationWindowNonSingleton confirmation = pause.transform.parent.GetComponentsInChildren<ConfirmationWindowNonSingleton>(true)[0];
		WaitOpen(confirmation);
		confirmation.OnYes();
	}

	[Fact]
	public void SaveAndExitGoesToTheMainMenuAndContinueComesBackIntoTheMission()
	{
		Battle battle = BattleSaveTests.LaunchBank(3);
		Cop cop = (Cop)battle.Battleground.Cops[1];
		cop.MoveToPositionInstantly(3, 3);
		// Raising the points by 7 gives a value that only a restored save brings back.
		battle.RebelPoints += 7;
		int rebelPoints = battle.RebelPoints;

		PauseMenu pause = OpenPauseMenu();
		pause.SaveAndExit();
		ConfirmInPauseMenu(pause);
		Assert.True(Wait(() => Scene == "MainMenu" && !GameSaveManager.IsBusy));
		MainMenu menu = WaitMainMenu();
		Assert.True(GameSaveManager.GameSave.CanContinue);
		Assert.NotNull(GameSaveManager.GameSave.SaveAndExitSlot);

		SmallLevel.PutIntoNextMission();
		menu.Continue();
		// The wait stores the Bank scene's new Battle in battle, and ends once its game has
		// started and the fade is over.
		Assert.True(Wait(() => Scene == "Bank" && (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && !ScreenFade.IsFading));
		Assert.Equal(RiptonMapLocations.Bank, GameManager.State.Tactics.Location);
		Assert.Equal(new Vector2Int(3, 3), new Vector2Int(battle.Battleground.Cops[1].GridX, battle.Battleground.Cops[1].GridY));
		Assert.Equal(rebelPoints, battle.RebelPoints);
		Assert.Equal(TeamSide.Player, battle.PhaseController.CurrentSide);
		Assert.True(Battle.Playing);
	}

	[Fact]
	public void AFailedMissionTriesAgainFromTheSecretSaveAndRetryRestartsTheMission()
	{
		Battle battle = BattleSaveTests.LaunchBank(3);
		// The secret save is taken before the cop moves to (2, 3), so trying again puts him back
		// on his first slot.
		TacticsStateManager.MakeASecretSave();
		Assert.NotNull(GameManager.State.Tactics.SecretSave);
		Cop cop = (Cop)battle.Battleground.Cops[0];
		cop.MoveToPositionInstantly(2, 3);

		battle.Mission.EndTheGame(false);
		Assert.True(Wait(() => BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen && BaseWindowSingleton<TacticsVictoryWindow>.Instance.CompletelyOpen));
		BaseWindowSingleton<TacticsVictoryWindow>.Instance.TryAgain();
		Assert.True(Wait(() => BaseWindowSingleton<ConfirmationWindow>.AnyIsOpen && BaseWindowSingleton<ConfirmationWindow>.Instance.CompletelyOpen));
		// Try Again opens a confirmation of its own, which has to be answered yes.
		BaseWindowSingleton<ConfirmationWindow>.Instance.OnYes();
		Assert.True(Wait(() => !BaseWindowSingleton<TacticsVictoryWindow>.Instance.IsOpen && !ScreenFade.IsFading));
		Assert.False(battle.Mission.GameEnded);
		Assert.True(Battle.Playing);
		Assert.Equal(SmallLevel.CopSlots[0], new Vector2Int(cop.GridX, cop.GridY));

		// With no save points left, the later check shows that the retry gives points back.
		GameManager.State.Tactics.SavePoints = 0;
		SmallLevel.PutIntoNextMission();
		PauseMenu pause = OpenPauseMenu();
		pause.RetryTactics();
		ConfirmInPauseMenu(pause);
		Battle restarted = null;
		// The old battle is excluded, so the wait ends only when a fresh Battle has initialized.
		Assert.True(Wait(() => (restarted = Object.FindObjectOfType<Battle>()) != null && restarted != battle && restarted.Initialized));
		Assert.Equal("Bank", Scene);
		Assert.Equal(3, restarted.Battleground.Cops.Count);
		Assert.Equal(SmallLevel.CopSlots[0], new Vector2Int(restarted.Battleground.Cops[0].GridX, restarted.Battleground.Cops[0].GridY));
		Assert.NotEqual(0, GameManager.State.Tactics.SavePoints);
		Assert.False(GameManager.State.Tactics.IsFinished);
	}
}
