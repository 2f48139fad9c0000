/*
 * Checks the achievements and the platform presence that AchievementsManager and Program.Platform
 * hold. One test unlocks achievements and expects the main menu to unlock the ones they imply. The
 * others drive the game itself, finishing missions, sharing money, playing battle actions and
 * winning the final mission, then check which achievements are unlocked. Each test starts from a
 * fresh game.
 */
using UnityEngine;
using Xunit;

public class PlatformTests : GameTest
{
	private static bool Unlocked(Achievements achievement) => AchievementsManager.HasUnlockedAchievement(achievement);

	[Fact]
	public void MainMenuUnlocksWhatTheAccountsAchievementsImply()
	{
		// From these two achievements alone, the main menu unlocks JackPot, LifeIsBeautiful and
		// ARebelsLife, but not RainingMoney.
		AchievementsManager.UnlockAchievement(Achievements.JusticeMachine);
		AchievementsManager.UnlockAchievement(Achievements.PublicServant);
		EnginePlayer.LoadScene(0);
		WaitMainMenu();

		// Only JackPot is waited for; the other unlocks are checked without waiting, so they must
		// already be in place by then.
		Assert.True(EnginePlayer.RunUntil(() => Unlocked(Achievements.JackPot), 60));
		Assert.True(Unlocked(Achievements.LifeIsBeautiful));
		Assert.True(Unlocked(Achievements.ARebelsLife));
		Assert.False(Unlocked(Achievements.RainingMoney));
	}

	// The final mission finished by one cop, with no contract missed before, and then again after a missed contract.
	[Fact]
	public void TheFinalMissionsEndUnlocksPublicServantOnlyIfNoContractWasMissed()
	{
		GameManager.NewGame(GameDifficulties.Normal);
		TacticsState tactics = GameManager.State.Tactics;
		tactics.InitializeMission(RiptonMapLocations.FinalMission);
		// A single cop under the default contract finishes the mission, which unlocks the final
		// mission's achievements, LastManStanding among them.
		tactics.AddCop(GameManager.State.Employees.Employees[0], Contracts.Default);
		tactics.FinishTheMission();

		Assert.True(Unlocked(Achievements.PublicServant));
		Assert.True(Unlocked(Achievements.JackPot));
		Assert.True(Unlocked(Achievements.ThreeMusketeers));
		Assert.True(Unlocked(Achievements.LastManStanding));

		// The reset clears the first run's unlocks, so PublicServant can only come from the second
		// run. Railways is finished first, and ThreeMusketeers still unlocks after it.
		AchievementsManager.ResetAchievements();
		tactics.InitializeMission(RiptonMapLocations.Railways);
		tactics.FinishTheMission();
		tactics.InitializeMission(RiptonMapLocations.FinalMission);
		tactics.FinishTheMission();
		Assert.False(Unlocked(Achievements.PublicServant));
		Assert.True(Unlocked(Achievements.ThreeMusketeers));
	}

	[Fact]
	public void SharingTheMoneyUnlocksTheAchievementOfTheChoice()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Hard);
		GameManager.State.Money = 1000;
		MoneyShareWindow window = BaseWindowSingleton<MoneyShareWindow>.Instance;
		window.Show(1000, null);
		WaitOpen(window);
		// Choice 2 shares 850 of the 1000: 150 stays, and RobinHood unlocks instead of Scrooge.
		window.OnChoice(2);

		Assert.Equal(150, GameManager.State.Money);
		Assert.True(Unlocked(Achievements.RobinHood));
		Assert.False(Unlocked(Achievements.Scrooge));
	}

	// The battle's set-up shows its scene as the presence; its arrests, leg wounds and shock and awe add to the game's
	// counts, each unlocking its achievement at its threshold.
	[Fact]
	public void TheBattleSetsThePresenceAndItsArrestsLegWoundsAndShockAndAweCountTowardsTheirAchievements()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		Assert.Equal("Bank", Program.Platform.Presence);
		GameplayStats stats = GameManager.State.Stats;
		// Each count starts just below its unlock. One leg shot from 19 unlocks T800, one arrest
		// from 100 unlocks Arrest101, and one Shock and Awe from 2, checked to reach 3, unlocks
		// UltimateArgument.
		stats.WoundedInLeg = 19;
		stats.ArrestedCriminals = 100;
		stats.ShowAndAweCount = 2;
		Cop cop = (Cop)battle.Battleground.Cops[0];
		Enemy enemy = (Enemy)battle.Battleground.Enemies[0];
		// The cop stands in the cell next to the enemy, so the gun, baton and arrest actions are
		// all offered against it.
		cop.TeleportToNewCell(enemy.GridX, enemy.GridY - 1);

		ActionTests.Run(ActionTests.Find(cop.GetActions(enemy), TacticsActions.Gun).SubActions.Find(a => a.ActionType == TacticsActions.ShootLeg));
		Assert.True(Unlocked(Achievements.T800));
		// The action points are refilled so the baton and the arrest can still run after the shot.
		// The baton blow alone does not unlock Arrest101; only the arrest does.
		cop.ActionPoints = 2;
		ActionTests.Run(ActionTests.Find(cop.GetActions(enemy), TacticsActions.Baton));
		Assert.False(Unlocked(Achievements.Arrest101));
		ActionTests.Run(ActionTests.Find(cop.GetActions(enemy), TacticsActions.Arrest));
		Assert.True(Unlocked(Achievements.Arrest101));

		// The rebel points are set high before the spell book is opened, so Shock and Awe can be
		// cast.
		battle.RebelPoints = 1000;
		Assert.False(Unlocked(Achievements.UltimateArgument));
		ActionTests.Use(battle, ActionTests.OpenSpellBook(battle)[(int)SpellBookActions.ShockAndAwe]);
		Assert.Equal(3, stats.ShowAndAweCount);
		Assert.True(Unlocked(Achievements.UltimateArgument));
	}

	// The final mission on the small level, its first robber the boss who leads: won, its end message, the story's
	// last scene and the credits, with the mission's and the difficulty's achievements.
	[Fact]
	public void WinningTheFinalMissionUnlocksItsAchievementsAndThoseOfTheDifficultyBeforeTheCredits()
	{
		SmallLevel.Launch(RiptonMapLocations.FinalMission, 1, level =>
		{
			// The level set-up gives the robbers and the boss as enemy prefabs and changes the
			// first enemy's data. The boss then leads the enemy phase, as the type check confirms.
			level.EnemyPrefabNames = new[] { "Robber", "FinalMissionBoss" };
			level.StartData.EnemyDataList[0].MeshIndex = 2;
		});
		Battle battle = null;
		Assert.True(EnginePlayer.RunUntil(() => (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 900));
		Assert.IsType<FinalMissionBoss>(battle.PhaseController.EnemyPhase.Leader);

		battle.Mission.EndTheGame(true);
		TacticsMessageWithPictureWindow message = MapTests.OpenWindow<TacticsMessageWithPictureWindow>();
		// Winning unlocks the mission's achievements as soon as its end message opens. The
		// difficulty ones, LifeIsBeautiful and ARebelsLife, only come once the story scene is
		// skipped and the credits are reached; JusticeMachine does not unlock.
		Assert.True(Unlocked(Achievements.ACureForMadness) && Unlocked(Achievements.PublicServant));
		Assert.False(Unlocked(Achievements.LifeIsBeautiful));
		message.Proceed();
		Assert.True(EnginePlayer.RunUntil(() => StorySceneObjectPlayer.IsVisible, 300));
		Object.FindObjectOfType<StorySceneObjectPlayer>().Skip();
		Assert.True(EnginePlayer.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Credits", 600));
		Assert.True(Unlocked(Achievements.LifeIsBeautiful) && Unlocked(Achievements.ARebelsLife));
		Assert.False(Unlocked(Achievements.JusticeMachine));
	}
}

