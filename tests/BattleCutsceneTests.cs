using UnityEngine;
using Xunit;

// The camera's intro and outro and a mission's cut-scene, on the small level in the photo studio's mission scene.
public class BattleCutsceneTests : GameTest
{
	[Fact]
	public void TheIntroStartsTheGameTheCutsceneRunsBeforeTheEnemiesAndTheOutroEndsTheMission()
	{
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		SmallLevel.Launch(RiptonMapLocations.PhotoStudio, 3);
		Battle battle = null;
		Assert.True(EnginePlayer.RunUntil(() => (battle = UnityEngine.Object.FindObjectOfType<Battle>()) != null && battle.CameraController.DoingIntro, 300));
		Assert.False(battle.GameStarted);
		Assert.True(EnginePlayer.RunUntil(() => battle.GameStarted, 600));
		Assert.False(battle.CameraController.DoingIntro);
		PhotoStudioMission mission = (PhotoStudioMission)battle.Mission;
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.PlayerPhase.IsActive && !battle.PhaseController.PlayerPhase.IsPrepairing, 300));

		mission.State.ReinforcementTurn = 1;
		battle.TacticsUI.EndTurn.OnButtonDown();
		Assert.True(EnginePlayer.RunUntil(() => BaseTacticsCutscene.Playing, 300));
		Assert.Equal(TeamSide.Enemy, battle.PhaseController.CurrentSide);
		Assert.True(EnginePlayer.RunUntil(() => mission.State.CutscenePlayed, 300));
		Assert.False(BaseTacticsCutscene.Playing);
		Assert.True(EnginePlayer.RunUntil(() => battle.PhaseController.TurnNumber == 2 && battle.PhaseController.PlayerPhase.IsActive, 600));

		mission.EndTheGame(true);
		Assert.True(EnginePlayer.RunUntil(() => battle.CameraController.DoingOutro, 120));
		Assert.True(EnginePlayer.RunUntil(() => !battle.CameraController.DoingOutro, 300));
		Assert.True(EnginePlayer.RunUntil(() => BaseWindowSingleton<TacticsVictoryWindow>.AnyIsOpen, 300));
	}
}
