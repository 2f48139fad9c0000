/*
 * Launches the bank with three cops and checks the HUD against the battle's state: the top panel's
 * cards and points, the banner's turn, the objectives and the bottom panel's bullets. It then
 * lowers a cop's action points, shows and hides the bottom panel with the mouse, and ends the
 * turn, all inside LogOf, so any logged exception fails the test.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle's HUD, camera and visuals on the small level, through a whole turn.
public class BattleHudTests : GameTest
{
	/// <summary>
	/// Looks up a direct child by name; a missing child makes Find return null and the GetComponent
	/// call throws instead of failing an assert.
	/// </summary>
	static string Text(Component root, string name) => root.transform.Find(name).GetComponent<TextMeshProUGUI>().text;

	[Fact]
	public void TheHudShowsWhatTheTurnHoldsAndEverythingUpdatesThroughAWholeTurnWithoutAnError()
	{
		Assert.DoesNotContain("Exception:", LogOf(() =>
		{
			Battle battle = BattleSaveTests.LaunchBank(3);
			EnginePlayer.Step(30);
			TacticsScreenUI ui = battle.TacticsUI;
			Cop selected = battle.PhaseController.PlayerPhase.SelectedUnit;
			// Cards without a cop are dropped, so the rest line up in order with the
			// battleground's cops.
			TacticsUnitCard[] cards = ui.TopPanel.GetComponentsInChildren<TacticsUnitCard>().Where(card => card.Cop != null).ToArray();
			Assert.Equal(battle.Battleground.Cops, cards.Select(card => (TacticsUnit)card.Cop));
			Assert.Equal(battle.RebelPoints.ToString(), Text(ui.TopPanel, "RebelPoints"));
			Assert.Equal(GameManager.State.Tactics.SavePoints.ToString(), Text(ui.TopPanel, "SavePoints"));
			Assert.Equal($"{TextDatabase.Localize("TacticsTurn")} 1", Text(ui.Banner, "Turns"));
			Assert.Equal(battle.Mission.Objectives.Select(o => o.Text), ui.Objectives.GetComponentsInChildren<ObjectiveItem>().Select(item => Text(item, "Text")));
			Assert.Equal(selected.NumBulletsInSmallWeapon.ToString(), Text(ui.BottomPanel.SmallPanel, "GunBullets"));

			battle.Battleground.Cops[0].ActionPoints = 1;
			EnginePlayer.Step();
			// The card's action point images sit in a private field and are read by reflection;
			// with 1 point and one frame to refresh, only the first of the four is enabled.
			Image[] points = (Image[])typeof(TacticsUnitCard).GetField("ActionPoints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(cards[0]);
			Assert.Equal(new[] { true, false, false, false }, points.Select(point => point.enabled));

			// A mouse at the screen's bottom edge opens the bottom panel, and back at the middle
			// it hides again, each within 30 frames.
			Input.mousePosition = new Vector3(Screen.width / 2, 1, 0);
			Assert.True(EnginePlayer.RunUntil(() => ui.BottomPanel.IsVisible, 30));
			Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
			Assert.True(EnginePlayer.RunUntil(() => !ui.BottomPanel.IsVisible, 30));

			ui.EndTurn.OnButtonDown();
			// Turn 2 counts only once the player phase is active and done preparing, after the
			// robbers' phase.
			Assert.True(Wait(() => battle.PhaseController.TurnNumber == 2 && battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing));
			Assert.Equal($"{TextDatabase.Localize("TacticsTurn")} 2", Text(ui.Banner, "Turns"));
			Assert.False(battle.CameraController.IsDoingZoom);
			EnginePlayer.Step(60);
		}));
	}
}
