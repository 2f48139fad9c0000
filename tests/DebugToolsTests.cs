using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DebugToolsTests : GameTest
{
	private static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

	// Runs the story scene to its end: skips it, or answers the message that says it is missing.
	private static void EndStoryScene() => Assert.True(EnginePlayer.RunUntil(() =>
	{
		Object.FindObjectOfType<StorySceneObjectPlayer>()?.Skip();
		Object.FindObjectOfType<FullScreenMessageWindow>()?.SelectOption(0);
		return !StorySceneObjectPlayer.IsVisible && !ScreenFade.FullscreenMessageVisible;
	}, 300));

	[Fact]
	public void TheOverlayOpensAtTheRightEdgeAndItsCommandsChangeTheRunningGame()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		DebugOverlay overlay = DebugOverlay.Instance;

		Input.mousePosition = new Vector3(Screen.width - 1, 500, 0);
		EnginePlayer.Step();
		Input.mousePosition = new Vector3(Screen.width / 2, 500, 0);
		EnginePlayer.Step();
		Assert.True(DebugOverlay.IsVisible);
		Assert.True(overlay.HasFocus);
		Assert.Equal(GameUtilities.FormatMoney(0), overlay.GetComponentInChildren<DebugMoneyChanger>().GetComponentInChildren<TextMeshProUGUI>().text);

		overlay.GetComponentInChildren<DebugMoneyChanger>().Add();
		overlay.GiveAllItems();
		overlay.GiveAllLoot();
		overlay.ToggleEasyEnemies();
		overlay.ToggleGameSpeed();
		Assert.Equal(100, GameManager.State.Money);
		Assert.Equal(GameUtilities.FormatMoney(100), overlay.GetComponentInChildren<DebugMoneyChanger>().GetComponentInChildren<TextMeshProUGUI>().text);
		Assert.Contains(TacticsItems.Baton, GameManager.State.Inventory.Items);
		Assert.Equal(LootDatabase.Instance.Items.Length, GameManager.State.Loot.Count);
		Assert.True(Enemy.ForceEasyEnemies);
		Assert.Equal(30f, Time.timeScale);
		overlay.ToggleGameSpeed();
		Assert.Equal(0.1f, Time.timeScale);
		overlay.ToggleGameSpeed();
		overlay.ToggleEasyEnemies();
		Assert.Equal(1f, Time.timeScale);

		Input.mousePosition = new Vector3(10, 500, 0);
		EnginePlayer.Step();
		Assert.False(DebugOverlay.IsVisible);
		Assert.False(overlay.HasFocus);
	}

	[Fact]
	public void TheOverlaysAchievementAndScoreCommandsReachThePlatform()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		DebugOverlay overlay = DebugOverlay.Instance;
		overlay.UnlockAchievement();
		overlay.UnlockAchievement();
		overlay.SendTestScore();
		overlay.SendTestScore();
		Assert.True(AchievementsManager.HasUnlockedAchievement(Achievements.PublicServant));
		Assert.True(AchievementsManager.HasUnlockedAchievement(Achievements.RainingMoney));
		LeaderboardItem[] scores = null;
		LeaderboardsManager.GetScores(Leaderboards.RebelYellTurnsSurvived, 10, items => scores = items);
		Assert.Equal(new[] { 13, 12 }, System.Array.ConvertAll(scores, item => item.Score));
		Assert.Equal(new[] { 1, 2 }, System.Array.ConvertAll(scores, item => item.Rank));
		Assert.Equal(new[] { 3, 4, 5 }, scores[0].Details);

		overlay.ResetAchievements();
		overlay.ResetLeaderboards();
		LeaderboardsManager.GetScores(Leaderboards.RebelYellTurnsSurvived, 10, items => scores = items);
		Assert.Empty(scores);
		Assert.False(AchievementsManager.HasUnlockedAchievement(Achievements.PublicServant));
	}

	[Fact]
	public void TheOverlayPlaysTheChosenStorySceneAndLoadsTheChosenLevel()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		DebugOverlay overlay = DebugOverlay.Instance;
		overlay.OpenStoryScene();
		Assert.True(EnginePlayer.RunUntil(() => StorySceneObjectPlayer.IsVisible, 120));
		EndStoryScene();

		overlay.OpenTacticsLevel();
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "Bank", 120));
	}

	[Fact]
	public void LoadLevelButtonLoadsItsLevel()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameObject go = new GameObject("LoadCredits");
		go.SetActive(false);
		Button button = go.AddComponent<Button>();
		Set(go.AddComponent<LoadLevelButton>(), "LevelName", "Credits");
		go.SetActive(true);
		Click(button);
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "Credits", 120));
	}

	// The button under the overlay, with its dropdown of story scenes (the list is the dropdown's last child).
	[Fact]
	public void PlayStorySceneButtonPlaysTheChosenSceneAndThePresenceFollows()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameObject go = new GameObject("PlayStoryScene"), list = new GameObject("List");
		go.SetActive(false);
		Dropdown dropdown = new GameObject("Dropdown").AddComponent<Dropdown>();
		list.AddComponent<Canvas>().transform.SetParent(dropdown.transform);
		Button button = go.AddComponent<Button>();
		Set(go.AddComponent<PlayStorySceneButton>(), "DropDown", dropdown);
		go.SetActive(true);
		EnginePlayer.Step();
		Assert.Equal("S01", dropdown.options[0].text);

		Click(button);
		Assert.True(EnginePlayer.RunUntil(() => StorySceneObjectPlayer.IsVisible, 120));
		Assert.Equal("MainMenu", Program.Platform.Presence);
		EndStoryScene();
	}

	[Fact]
	public void HudFpsShowsTheFrameRate()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameObject go = new GameObject("FPS");
		go.SetActive(false);
		TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
		Set(go.AddComponent<HUDFPS>(), "Text", text);
		go.SetActive(true);
		EnginePlayer.Step(20);
		Assert.Equal("30.00 FPS", text.text);
	}
}
