/*
 * Scripts the bank mission. Initialize picks out three enemies by their starting grid cells, and
 * an intro sequence plays through windows and camera moves. Once StartEnemyShootOut sets a flag,
 * PreEnemyCoroutine runs a one-time scripted shootout at the start of the next enemy phase. The
 * shootout's played flag lives in the saved BankMissionState. The request flag and the turn-two
 * camera tutorial flag are plain fields that are not saved. The base rule that wins once every
 * enemy is caught is switched on here.
 */
using System.Collections;
using UnityEngine;

public class BankMission : BaseTacticsMissionWithState<BankMissionState>
{
    /// <summary>
    /// These are the three scripted shooters, set in Initialize by matching exact starting cells.
    /// An enemy on any other cell fills no slot.
    /// </summary>
    Enemy enemy1;
    Enemy enemy2;
    Enemy enemy3;

    /// <summary>
    /// Set by StartEnemyShootOut and read in PreEnemyCoroutine. It is kept outside State, so only
    /// PlayedEnemyShootOut passes through SaveState and LoadFromState.
    /// </summary>
    bool shouldStartEnemyShootOut;

    bool cameraControlShown;

    public override RiptonMapLocations Location { get { return RiptonMapLocations.Bank; } }
    public override bool HasIntroCutscene { get { return true; } }

    /// <summary>
    /// Lets the base OnCheckMissionState declare a win once GetNumActiveEnemies returns zero. This
    /// only applies when no leader exists and nothing is left to spawn.
    /// </summary>
    protected override bool WinIfAllEnemiesCaught { get { return true; } }


    public override void Initialize(Battle battle)
    {
        // The base call comes first so battle is stored and objectives are built before the
        // enemies are scanned.
        base.Initialize(battle);

        foreach (Enemy enemy in battle.Battleground.Enemies)
        {
            // The chain is else-if, so each enemy fills at most one slot. If two enemies shared a
            // cell, the later one in the list would overwrite the earlier.
            if (enemy.GridX == 33 && enemy.GridY == 24)
                enemy1 = enemy;
            else if (enemy.GridX == 38 && enemy.GridY == 19)
                enemy2 = enemy;

            else if (enemy.GridX == 36 && enemy.GridY == 16)
                enemy3 = enemy;
        }
    }

    public override IEnumerator PlayIntroCutscene()
    {
        // The first roof is hidden while the opening camera moves and the message window play. It
        // is shown again before the final pan.
        TacticsRoof roof = battle.Roofs[0];
        roof.SetVisibility(false);

        battle.CameraController.InitializeIntro(battle.IntroStart.position, 0, 1f);

        // Each yield waits for its window or camera move to finish, so the steps run strictly one
        // after another.
        yield return BaseWindowSingleton<BankRobberyStartScreen>.Instance.Show();

        yield return battle.CameraController.IntroCoroutine2(battle.IntroStart.position, 0.75f, 2f);

        // Takes a title id, then four message ids paired by index with four picture ids.
        yield return BaseWindowSingleton<TacticsMessageWithPictureWindow>.Instance.ShowCoroutine("BankRobberyTitle",
            new[] {"BankRobberyMessage1" ,"BankRobberyMessage2" ,"BankRobberyMessage3" ,"BankRobberyMessage4"},
            new[] { "BankMessage1", "BankMessage2", "BankMessage3", "BankMessage4" });

        roof.SetVisibility(true);

        // The last pan runs from the intro start to the unit the player phase will move first.
        var destination = battle.PhaseController.PlayerPhase.FirstUnitToMove.transform.position;
        yield return battle.CameraController.IntroCoroutine(battle.IntroStart.position, destination, 0, 0.6666f, 5f);
    }

    /// <summary>
    /// Only raises a flag. The shootout itself waits for the next PreEnemyCoroutine so it runs
    /// inside the enemy phase.
    /// </summary>
    public void StartEnemyShootOut()
    {
        shouldStartEnemyShootOut = true;
    }

    public override IEnumerator PreEnemyCoroutine()
    {
        if (shouldStartEnemyShootOut && !State.PlayedEnemyShootOut)
        {
            // The saved flag is set before the yield, so the shootout is marked as played as soon
            // as it begins.
            State.PlayedEnemyShootOut = true;
            yield return PlayEnemyShootOut();
        }
    }

    IEnumerator PlayEnemyShootOut()
    {
        // Group 1 is alarmed before the first shot, then groups 1 and 2 are alarmed after it.
        battle.PhaseController.RaiseAlarmForGroup(1);

        // Permanent overlay markers are cleared from all three shooters before the scene starts.
        UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(enemy1.transform);
        UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(enemy2.transform);
        UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(enemy3.transform);

        // enemy1 is forced visible and put on alert so its opening attack can be seen.
        enemy1.OverrideVisibility(true);
        enemy1.PutInAlertState(0,0,true);

        battle.CameraController.SetTarget(enemy1.transform, Vector2.zero, false, null);

        // Action chance overrides are 1 for enemy1 and enemy3 and 0 for enemy2. The targets are
        // fixed player units at indexes 0, 1 and 2, so the player phase needs at least three
        // units.
        enemy1.OverrideActionChance = 1f;
        yield return enemy1.AttackOpponent(battle.PhaseController.PlayerPhase[0], InjuryBodyParts.Torso);

        battle.PhaseController.RaiseAlarmForGroup(1);
        battle.PhaseController.RaiseAlarmForGroup(2);

        battle.CameraController.SetTarget(enemy1.transform, Vector2.zero, false, null);

        // enemy1 walks off and is hidden, the door is closed, and with no action points left it
        // disappears.
        yield return enemy1.MoveToPositionSimple(44, 24);
        enemy1.OverrideVisibility(false);

        battle.Battleground.CloseDoor(2967);

        enemy1.ActionPoints = 0;
        enemy1.Disappear();

        // Waits one second of real time, which does not depend on the time scale.
        yield return new WaitForSecondsRealtime(1);

        battle.CameraController.SetTarget(enemy2.transform, Vector2.zero, false, null);

        yield return enemy2.MoveToPositionSimple(37, 19);

        enemy2.OverrideActionChance = 0;

        yield return enemy2.AttackOpponent(battle.PhaseController.PlayerPhase[1], InjuryBodyParts.Head);

        // The override is cleared and action points are zeroed, so enemy2 takes no further action
        // this phase. enemy3 is handled the same way below.
        enemy2.OverrideActionChance = null;
        enemy2.ActionPoints = 0;

        battle.CameraController.SetTarget(enemy3.transform, Vector2.zero, false, null);

        enemy3.OverrideActionChance = 1f;

        yield return enemy3.AttackOpponent(battle.PhaseController.PlayerPhase[2], InjuryBodyParts.Torso);

        enemy3.OverrideActionChance = null;
        enemy3.ActionPoints = 0;

        yield return null;
    }


    public override void OnPlayerTurnStarted()
    {
        // Shown once per mission instance, on the second player turn. The flag is not part of the
        // saved State.
        if (battle.PhaseController.TurnNumber == 2 && !cameraControlShown)
        {
            cameraControlShown = true;

            if (InputManager.CurrentDevice == InputDevices.MouseAndKeyboard)
            {
                // With mouse and keyboard, the PC id is used, and the second argument switches to
                // a French variant when the language is French.
                if (GameSettings.Current.Language == SystemLanguage.French)
                    BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_CameraControlPC",
                        "Tutorial_CameraControlPC_French");
                else
                    BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_CameraControlPC",
                        "Tutorial_CameraControlPC");
            }
            else
            {
                // With a controller, Switch and PS4 get their own first id while other platforms
                // use the generic one. The second argument is the same for both.
                if (Application.platform == RuntimePlatform.Switch || Application.platform == RuntimePlatform.PS4)
                {
                    BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle(
                        "Tutorial_CameraControlControllerSwitch", "Tutorial_CameraControlController");
                }
                else
                {
                    BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle(
                        "Tutorial_CameraControlController", "Tutorial_CameraControlController");
                }
            }
        }
    }
}
