/*
 * Drives the debug overlay and the small debug components through stepped engine frames and checks
 * their effects on the running game: money, inventory, enemies, time scale, achievements,
 * leaderboards, scene loading, the UI, lighting and post effects. Components built by hand are
 * added to an inactive GameObject, their serialized fields are filled with Set, and only then is
 * the object activated, so that their start-up code finds the fields already assigned. Waits go
 * through EnginePlayer.RunUntil with a frame cap, and each wait is asserted true so that a timeout
 * fails the test.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DebugToolsTests : GameTest
{
	/// <summary>
	/// Calls the button's click handler directly with an event tied to the current EventSystem, so
	/// no pointer raycast or real input is needed.
	/// </summary>
	private static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

	// Runs the story scene to its end: skips it, or answers the message that says it is missing.
	private static void EndStoryScene() => Assert.True(EnginePlayer.RunUntil(() =>
	{
		// Both lookups are null-conditional because, in any given frame, either the story player
		// or the message window may be absent. Both are poked on every frame until neither one
		// shows, for at most 300 frames.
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

		// Holding the mouse on the last pixel column for one frame opens the overlay, and moving
		// it to mid-screen on the next frame must keep it open and focused.
		Input.mousePosition = new Vector3(Screen.width - 1, 500, 0);
		EnginePlayer.Step();
		Input.mousePosition = new Vector3(Screen.width / 2, 500, 0);
		EnginePlayer.Step();
		Assert.True(DebugOverlay.IsVisible);
		Assert.True(overlay.HasFocus);
		// A new game starts with no money, so the money tool shows the formatted zero.
		Assert.Equal(GameUtilities.FormatMoney(0), overlay.GetComponentInChildren<DebugMoneyChanger>().GetComponentInChildren<TextMeshProUGUI>().text);

		overlay.GetComponentInChildren<DebugMoneyChanger>().Add();
		overlay.GiveAllItems();
		overlay.GiveAllLoot();
		overlay.ToggleEasyEnemies();
		// As the asserts show, the speed toggle cycles 30 → 0.1 → 1, so the third call below
		// restores normal time. The second easy-enemies toggle likewise undoes the first.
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

		// A mouse near the left edge closes the overlay and gives up its focus.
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
		// Each command is called twice. The two test scores come back as 13 and 12, ranked 1 and
		// 2, and the best one carries the details 3, 4, 5.
		overlay.UnlockAchievement();
		overlay.UnlockAchievement();
		overlay.SendTestScore();
		overlay.SendTestScore();
		Assert.True(AchievementsManager.HasUnlockedAchievement(Achievements.PublicServant));
		Assert.True(AchievementsManager.HasUnlockedAchievement(Achievements.RainingMoney));
		LeaderboardItem[] scores = null;
		// The assertions that follow read scores straight away, so they rely on the callback
		// having run by the time GetScores returns.
		LeaderboardsManager.GetScores(Leaderboards.RebelYellTurnsSurvived, 10, items => scores = items);
		Assert.Equal(new[] { 13, 12 }, System.Array.ConvertAll(scores, item => item.Score));
		Assert.Equal(new[] { 1, 2 }, System.Array.ConvertAll(scores, item => item.Rank));
		Assert.Equal(new[] { 3, 4, 5 }, scores[0].Details);

		// After both resets the board is empty and the achievement is locked again.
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
		// The object stays inactive until LevelName is set, so the button's start-up code already
		// sees the target level.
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
		// The Canvas child is the dropdown's last child and plays the part of the list.
		list.AddComponent<Canvas>().transform.SetParent(dropdown.transform);
		Button button = go.AddComponent<Button>();
		Set(go.AddComponent<PlayStorySceneButton>(), "DropDown", dropdown);
		go.SetActive(true);
		// One frame lets the button fill the dropdown with the story scene ids, of which S01 is
		// the first.
		EnginePlayer.Step();
		Assert.Equal("S01", dropdown.options[0].text);

		Click(button);
		Assert.True(EnginePlayer.RunUntil(() => StorySceneObjectPlayer.IsVisible, 120));
		// The platform presence still reads MainMenu while the story scene plays.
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
		// Twenty frames give the counter time to report. The text shows the rate with two
		// decimals.
		EnginePlayer.Step(20);
		Assert.Equal("30.00 FPS", text.text);
	}

	// A mission with a contract, on the small level, through to its first player turn.
	private static Battle LaunchConstructionSite()
	{
		// The level is launched with 2, Contract1 is added, and then the test waits up to 900
		// frames until the Battle exists, has started and is in the player phase outside
		// preparation. The lambda assigns battle as a side effect so that the found object can be
		// returned.
		SmallLevel.Launch(RiptonMapLocations.ConstructionSite, 2);
		GameManager.State.Tactics.AddContract(Contracts.Contract1);
		Battle battle = null;
		Assert.True(EnginePlayer.RunUntil(() => (battle = Object.FindObjectOfType<Battle>()) != null && battle.GameStarted && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 900));
		return battle;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheOverlayFinishesAContractAndWinsOrWinsWithAllContracts(bool oneContract)
	{
		Battle battle = LaunchConstructionSite();
		DebugOverlay overlay = DebugOverlay.Instance;
		Cop cop = (Cop)battle.Battleground.Cops[0];
		int xp = cop.XP;
		ObjectiveState contract = battle.Mission.Objectives.GetObjective(ObjectiveTypes.Contract1);
		Assert.False(contract.IsSuccessful);
		// Finishing one contract marks it successful without ending the mission. Winning
		// afterwards must give the same XP as the all-contracts path, because Contract1 is the
		// only contract added.
		if (oneContract)
		{
			overlay.FinishOneContract();
			Assert.True(contract.IsSuccessful);
			Assert.False(battle.Mission.GameEnded);
			overlay.WinTactics();
		}
		else
		{
			overlay.WinTacticsWithAllContracts();
		}
		Assert.True(contract.IsSuccessful);
		Assert.True(battle.Mission.IsSuccessfull);
		// The cop gains exactly the no-harm mission XP plus one contract's XP on top of what he
		// had before.
		Assert.Equal(xp + GameParametersDatabase.Instance.MissionNoHarmXP + GameParametersDatabase.Instance.ContractXP, cop.XP);
	}

	[Fact]
	public void TheOverlayInjuresAndKillsACopShowsTheEnemiesRaisesTheAlarmAndLosesTheMission()
	{
		Battle battle = SmallLevel.LaunchBank(3);
		DebugOverlay overlay = DebugOverlay.Instance;
		System.Collections.Generic.List<TacticsUnit> cops = battle.Battleground.Cops;
		// With three cops, Single proves that each command hits exactly one of them: one with a
		// torso injury and one dead, and the mission still running.
		overlay.InjureRandomCop();
		Assert.Single(cops, cop => cop.Injury == InjuryBodyParts.Torso);
		overlay.KillRandomCop();
		Assert.Single(cops, cop => cop.IsDead);
		Assert.False(battle.Mission.GameEnded);

		// Enemy 1 starts unseen. Each toggle flips its visibility and the button's label text.
		TacticsUnit hidden = battle.Battleground.Enemies[1];
		Assert.False(hidden.IsVisible);
		TextMeshProUGUI toggle = overlay.transform.Find("ToggleEnemyVisibilityText").GetComponent<TextMeshProUGUI>();
		overlay.ToggleEnemiesVisibility();
		Assert.True(hidden.IsVisible);
		Assert.Equal("Make Enemys Normal", toggle.text);
		overlay.ToggleEnemiesVisibility();
		Assert.False(hidden.IsVisible);
		Assert.Equal("Force Enemys Visible", toggle.text);

		Assert.False(battle.PhaseController.AlarmIsRaised);
		overlay.RaiseAlarm();
		Assert.True(battle.PhaseController.AlarmIsRaised);
		overlay.LoseTactics();
		Assert.True(battle.Mission.IsFailed);
	}

	[Fact]
	public void InABattleTheOverlayTurnsTheUIAndThePostEffectsOffAndOn()
	{
		Battle battle = SmallLevel.LaunchBank(1);
		DebugOverlay overlay = DebugOverlay.Instance;
		CanvasGroup top = MapTests.Field<CanvasGroup>(battle.TacticsUI.TopPanel, "CanvasGroup");
		CanvasGroup small = MapTests.Field<CanvasGroup>(battle.TacticsUI.BottomPanel.SmallPanel, "CanvasGroup");
		TextMeshProUGUI text = overlay.transform.Find("ToggleUIText").GetComponent<TextMeshProUGUI>();
		// CanvasGroup alphas fade over frames, so they are polled with a cap of 60 frames, while
		// the label changes at once.
		Assert.True(EnginePlayer.RunUntil(() => top.alpha == 1f && small.alpha == 1f, 60));
		overlay.ToggleUI();
		Assert.Equal("Toggle UI: OFF", text.text);
		Assert.True(EnginePlayer.RunUntil(() => top.alpha == 0f && small.alpha == 0f, 60));
		overlay.ToggleUI();
		Assert.Equal("Toggle UI: ON", text.text);
		Assert.True(EnginePlayer.RunUntil(() => top.alpha == 1f && small.alpha == 1f, 60));

		// The true argument includes inactive children, so the three particle systems are found
		// even while switched off.
		ParticleSystem[] leaves = battle.CameraController.GetComponentsInChildren<ParticleSystem>(true);
		Assert.Equal(3, leaves.Length);
		Assert.All(leaves, leaf => Assert.True(leaf.gameObject.activeSelf));
		overlay.TogglePostEffects();
		Assert.False(GraphicsQualityManager.PostEffectsEnabled);
		Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
		Assert.All(leaves, leaf => Assert.False(leaf.gameObject.activeSelf));
		overlay.TogglePostEffects();
		Assert.True(GraphicsQualityManager.PostEffectsEnabled);
		Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
		Assert.All(leaves, leaf => Assert.True(leaf.gameObject.activeSelf));
	}

	// A tool of the overlay's panel: its object under the panel, each of its sliders and texts on a child of its own.
	private static T Tool<T>(GameObject panel, params string[] fields) where T : Component
	{
		// Names the tool's object after its type and places it under the panel without keeping
		// world position. Each field gets a child of the same name: a name starting with "Slider"
		// gets a Slider, and any other name gets a TextMeshProUGUI. For example, "SliderX" and
		// "ValueX" give a slider and a text.
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(panel.transform, false);
		T tool = go.AddComponent<T>();
		foreach (string field in fields)
		{
			GameObject child = new GameObject(field);
			child.transform.SetParent(go.transform, false);
			Set(tool, field, field.StartsWith("Slider") ? child.AddComponent<Slider>() : child.AddComponent<TextMeshProUGUI>());
		}
		return tool;
	}

	/// <summary>
	/// Reads the tool's private slider field through MapTests.Field.
	/// </summary>
	private static float SliderValue(Component tool, string slider) => MapTests.Field<Slider>(tool, slider).value;

	private static string ValueText(Component tool, string text) => MapTests.Field<TextMeshProUGUI>(tool, text).text;

	// The overlay's tactics panel, hidden outside a battle where another panel shows: in a battle it shows the sun's
	// intensity and direction and the ambient light, and its sliders change them.
	[Fact]
	public void TheOverlaysTacticsPanelShowsOnlyInABattleWhereItsSlidersChangeTheSunAndTheAmbientLight()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameObject tools = new GameObject("Tools"), tactics = new GameObject("Tactics"), other = new GameObject("Other");
		// The tools stay inactive while wiring is done. Activating them outside a battle hides
		// Tactics and shows Other.
		tools.SetActive(false);
		tools.transform.SetParent(DebugOverlay.Instance.transform, false);
		tactics.transform.SetParent(tools.transform, false);
		other.transform.SetParent(tools.transform, false);
		ShowHideForTactics showHide = tools.AddComponent<ShowHideForTactics>();
		Set(showHide, "ShowWhenTactics", new[] { tactics });
		Set(showHide, "HideWhenTactics", new[] { other });
		TacticsLightChanger intensity = Tool<TacticsLightChanger>(tactics, "Slider", "Value");
		TacticsLightChanger ambient = Tool<TacticsLightChanger>(tactics, "Slider", "Value");
		Set(ambient, "IsAmbientColor", true);
		TacticsLightDirectionChanger direction = Tool<TacticsLightDirectionChanger>(tactics, "SliderX", "ValueX", "SliderY", "ValueY");
		tools.SetActive(true);
		Assert.False(tactics.activeSelf);
		Assert.True(other.activeSelf);

		Battle battle = SmallLevel.LaunchBank(1);
		// Turning the tools off and on again makes ShowHideForTactics re-check now that a battle
		// exists, so Tactics shows and Other hides.
		tools.SetActive(false);
		tools.SetActive(true);
		Assert.True(tactics.activeSelf);
		Assert.False(other.activeSelf);
		Light sun = battle.transform.Find("Sun").GetComponent<Light>();
		// On activation the sliders take the scene's current sun intensity, ambient grey level and
		// sun angles.
		Assert.Equal(sun.intensity, SliderValue(intensity, "Slider"));
		Assert.Equal(RenderSettings.ambientLight.grayscale, SliderValue(ambient, "Slider"));
		Assert.Equal(SmallLevel.SunRotation.x, SliderValue(direction, "SliderX"), 3);
		Assert.Equal(SmallLevel.SunRotation.y, SliderValue(direction, "SliderY"), 3);
		Assert.Equal("330", ValueText(direction, "ValueY"));

		// An ambient value of 0.25 becomes the grey colour (0.25, 0.25, 0.25). Intensity is shown
		// with two decimals as "0.50", and angles are shown as whole numbers.
		intensity.OnSliderValueChanged(0.5f);
		ambient.OnSliderValueChanged(0.25f);
		direction.OnSliderXValueChanged(60f);
		direction.OnSliderYValueChanged(90f);
		Assert.Equal(0.5f, sun.intensity);
		Assert.Equal("0.50", ValueText(intensity, "Value"));
		Assert.Equal(new Color(0.25f, 0.25f, 0.25f), RenderSettings.ambientLight);
		// The rotation is compared by distance under 0.01, because euler angles read back from the
		// rotation may differ slightly from 60 and 90.
		Assert.Equal(new Vector3(60f, 90f, 0f), sun.transform.rotation.eulerAngles, new System.Func<Vector3, Vector3, bool>((a, b) => Vector3.Distance(a, b) < 0.01f));
		Assert.Equal("60", ValueText(direction, "ValueX"));
	}
}

