/*
 * Runs the railway mission. The player has 16 turns to use the lever; if they don't, the train is
 * missed and the mission is lost. Using the lever completes Main1. Once TurnsLeft reaches 1,
 * PreEnemyCoroutine either stops the train or plays the miss. After the train stops, a cop
 * reaching the far corner triggers the enemy escape cutscene, and arresting the leader completes
 * Main2 and wins. RailwayMissionState carries these milestones across saves.
 */
using System.Collections;
using UnityEngine;

public class RailwayMission : BaseTacticsMissionWithState<RailwayMissionState>
{
    public override RiptonMapLocations Location
    {
        get
        {
            return RiptonMapLocations.Railways;
        }
    }

    protected override string TurnLimitTextId
    {
        get
        {
            return "RemaingTurns";
        }
    }

    [SerializeField]
    private RailwayCutscene TrainCutscene;

    private SwitchData lever;

    public override void Initialize(Battle battle)
    {
        base.Initialize(battle);
        // Narrowed to 80 by 50 in PreEnemyCoroutine once the lever has been used and the train is
        // stopping.
        battle.CameraController.OverrideLimits(0, 0, 95, 50);
        battle.PhaseController.SetReminingTurns(16);
        lever = battle.StartData.SwitchList[0];
        MarkObjectiveAsTimeLimited(ObjectiveTypes.Main1);
        TrainCutscene.Initialize(battle);
    }

    public override void OnGameStart()
    {
        // The safe-zone tutorial joins the chain only when Contract1 is accepted. Each step starts
        // the next one from its callback, so the windows appear one after another.
        if (GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract1))
        {
            CarryTacticsAction.DoSafeZoneTutorial(battle, () =>
            {
                DoSavePointsTutorial(() =>
                {
                    DoCopOrderTutorial(null);
                });
            });
        }
        else
        {
            DoSavePointsTutorial(() =>
            {
                DoCopOrderTutorial(null);
            });
        }
    }

    public override void OnPlayerTurnStarted()
    {
        // The leader dispatch message shows once, on the first player turn after the train stops.
        // Input stays disabled until the window closes. LeaderMessageShown is saved, so the
        // message does not repeat after a load.
        if (State.TrainStopped && !State.LeaderMessageShown)
        {
            State.LeaderMessageShown = true;
            battle.InputManager.DisableInputAndVisualization();
            CoroutineScheduler.Invoke(() =>
            {
                BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Railways_DispatchMessage2"), () =>
                {
                    battle.InputManager.ResumeInputAndVisualization();
                });
            }, 0.5f);
        }
        // Turns 2 to 5 each schedule one tutorial 0.5 s in. A tutorial that was already seen runs
        // its callback at once, so input resumes immediately.
        if (battle.PhaseController.TurnNumber == 2)
        {
            CoroutineScheduler.Invoke(() =>
            {
                battle.InputManager.DisableInputAndVisualization();
                DoCoverTutorial(() =>
                {
                    battle.InputManager.ResumeInputAndVisualization();
                });
            }, 0.5f);
        }
        if (battle.PhaseController.TurnNumber == 3)
        {
            CoroutineScheduler.Invoke(() =>
            {
                battle.InputManager.DisableInputAndVisualization();
                DoRadialMenuTutorial(() =>
                {
                    battle.InputManager.ResumeInputAndVisualization();
                });
            }, 0.5f);
        }
        if (battle.PhaseController.TurnNumber == 4)
        {
            CoroutineScheduler.Invoke(() =>
            {
                battle.InputManager.DisableInputAndVisualization();
                DoObjectivesTutorial(() =>
                {
                    battle.InputManager.ResumeInputAndVisualization();
                });
            }, 0.5f);
        }
        if (battle.PhaseController.TurnNumber == 5)
        {
            CoroutineScheduler.Invoke(() =>
            {
                battle.InputManager.DisableInputAndVisualization();
                DoSpeedUpTutorial(() =>
                {
                    battle.InputManager.ResumeInputAndVisualization();
                });
            }, 0.5f);
        }
    }

    /// <summary>
    /// Each Do*Tutorial method follows the same pattern. If the settings flag is already set, the
    /// callback runs straight away. Otherwise the flag is set and the settings are saved before the
    /// window opens, and the callback is handed to the window.
    /// </summary>
    private void DoSavePointsTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.SavePointsTutorial)
        {
            callback?.Invoke();
            return;
        }
        GameSettings.Current.Tutorial.SavePointsTutorial = true;
        GameSettings.Current.Save();
        BaseWindowSingleton<TutorialWithIconWindow>.Instance.Show(null, new string[2] { "Tutorial_SavePoints1", "Tutorial_SavePoints2" }, new string[2] { "SaveIcon", "SaveIcon" }, callback);
    }

    private void DoCoverTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.CoverTutorial)
        {
            callback?.Invoke();
            return;
        }
        GameSettings.Current.Tutorial.CoverTutorial = true;
        GameSettings.Current.Save();
        BaseWindowSingleton<TutorialWithPictureWindow>.Instance.Show(new string[3] { "Tutorial_Cover1", "Tutorial_Cover2", "Tutorial_Cover3" }, new string[3] { "Tutorial_Cover1", "Tutorial_Cover2", "Tutorial_Cover3" }, callback);
    }
    private void DoRadialMenuTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.RadialMenuTutorial)
        {
            callback?.Invoke();
            return;
        }
        GameSettings.Current.Tutorial.RadialMenuTutorial = true;
        GameSettings.Current.Save();
        BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_RadialMenuSelectedCop", "Tutorial_RadialMenu", callback);
    }
    private void DoCopOrderTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.CopOrderTutorial)
        {
            callback?.Invoke();
            return;
        }
        GameSettings.Current.Tutorial.CopOrderTutorial = true;
        GameSettings.Current.Save();
        BaseWindowSingleton<TutorialWithPictureWindow>.Instance.ShowSingle("Tutorial_CopOrder", "Tutorial_CopOrder", callback);
    }
    private void DoObjectivesTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.ObjectivesTutorial)
        {
            callback?.Invoke();
            return;
        }
        GameSettings.Current.Tutorial.ObjectivesTutorial = true;
        GameSettings.Current.Save();
        BaseWindowSingleton<ObjectivesTutorialWindow>.Instance.Show(callback);
    }
    private void DoSpeedUpTutorial(System.Action callback)
    {
        if (GameSettings.Current.Tutorial.SpeedUpTutorial)
        {
            callback?.Invoke();
        }
        else
        {
            GameSettings.Current.Tutorial.SpeedUpTutorial = true;
            GameSettings.Current.Save();
            BaseWindowSingleton<SpeedUpTutorialWindow>.Instance.Show(callback);
        }
    }
    /// <summary>
    /// Restores the train visuals. The red lights show only while the lever is used but the train
    /// has not stopped yet. The train is placed at the station if it stopped, and hidden otherwise.
    /// </summary>
    public override void LoadFromState(TacticsSaveState state)
    {
        base.LoadFromState(state);
        if (State.LeverUsed && !State.TrainStopped)
        {
            TrainCutscene.ShowRedLights();
        }
        if (State.TrainStopped)
        {
            TrainCutscene.PutTrainOnStation();
        }
        else
        {
            TrainCutscene.HideTrain();
        }
    }
    /// <summary>
    /// The lever works only once; any later switch use just runs the callback. The first use pans
    /// the camera to a temporary focus object, shows the red lights after 1 s, and pans back to the
    /// selected unit after another 1 s. It then shows the dispatch message. Main1 succeeds and the
    /// callback runs only when that message closes.
    /// </summary>
    public override void OnSwitchUsed(string switchId, System.Action callback)
    {
        if (State.LeverUsed)
        {
            callback();
            return;
        }
        State.LeverUsed = true;
        GameObject tempGamObject = new GameObject();
        tempGamObject.transform.position = new Vector3(40f, 0f, 70f);
        battle.CameraController.SetTarget(tempGamObject.transform, Vector2.zero, false, delegate
        {
            CoroutineScheduler.Invoke(delegate
            {
                TrainCutscene.ShowRedLights();
                CoroutineScheduler.Invoke(delegate
                {
                    battle.CameraController.SetTarget(battle.PhaseController.PlayerPhase.SelectedUnit.transform, Vector2.zero, true, delegate
                    {
                        BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Railways_DispatchMessage4"), delegate
                        {
                            MarkObjectiveSuccessful(ObjectiveTypes.Main1);
                            callback();
                        });
                        Object.Destroy(tempGamObject);
                    });
                }, 1f);
            }, 1f);
        });
    }

    /// <summary>
    /// Does nothing until TurnsLeft is 1 or less, and never again once the train has stopped.
    /// </summary>
    public override IEnumerator PreEnemyCoroutine()
    {
        if (battle.PhaseController.TurnsLeft > 1 || State.TrainStopped)
        {
            yield break;
        }

        if (State.LeverUsed)
        {
            // With the lever used, the turn limit is removed. The coroutine then waits for the
            // stop cutscene's callback to set TrainStopped, and after that for any dispatch window
            // to close.
            battle.PhaseController.RemoveTurnLimits();
            battle.CameraController.OverrideLimits(0, 0, 80, 50);
            TrainCutscene.PlayTrainStop(delegate ()
            {
                State.TrainStopped = true;
            });
            yield return new WaitUntil(() =>
            {
                return State.TrainStopped;
            });
            yield return new WaitWhile(() =>
            {
                return BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen;
            });
        }
        else
        {
            // Without the lever, the miss cutscene plays to its end and the mission is lost.
            bool playing = true;
            TrainCutscene.PlayTrainMiss(delegate ()
            {
                playing = false;
            });
            yield return new WaitWhile(() =>
            {
                return playing;
            });
            EndTheGame(false);
        }
    }
    /// <summary>
    /// The position is checked only between the train stopping and the escape being shown. For
    /// example, a cop at (70, 50) pauses, while cops at (70, 40) or (60, 50) do not. Otherwise the
    /// base rule decides.
    /// </summary>
    public override bool ShouldPauseForMission(Cop cop)
    {
        if (State.EnemyEscapeShown || !State.TrainStopped)
        {
            return base.ShouldPauseForMission(cop);
        }
        return cop.GridX > 65 && cop.GridY > 47;
    }
    /// <summary>
    /// Plays the enemy escape once, then the dispatch message, then the discovered-object view of
    /// the enemy leader. The callback runs only at the end of that chain, or at once if the escape
    /// was already shown.
    /// </summary>
    public override void CopMissionPause(Cop cop, System.Action callback)
    {
        if (State.EnemyEscapeShown)
        {
            callback();
        }
        else
        {
            State.EnemyEscapeShown = true;
            TrainCutscene.PlayEnemyEscape(() =>
            {
                BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Railways_DispatchMessage3"), delegate
                {
                    TacticsCamera.ShowDiscoveredObjectTutorial(battle.PhaseController.EnemyPhase.Leader, callback);
                });
            });
        }
    }
    protected override void OnCheckMissionState()
    {
        // The turn-limit warning shows once, when two turns remain and the lever is still unused.
        if (!State.LeverUsed && !State.WarningMessageShown && battle.PhaseController.TurnsLeft == 2)
        {
            State.WarningMessageShown = true;
            BaseWindowSingleton<DispatchMessageWindow>.Instance.Show(TextDatabase.Localize("Railways_DispatchMessage1"));
        }
        // The optional civilian objective is settled only after the lever is used, and only while
        // it is still NoteCompleted. A dead civilian fails it. A civilian who is still present,
        // not arrested and outside a safe zone leaves it open. If neither case occurs, including
        // when there are no civilians, it succeeds.
        if (State.LeverUsed && GetObjectiveStatus(ObjectiveTypes.Optional) == ObjectiveStates.NoteCompleted)
        {
            bool allCiviliansSafe = true;
            foreach (Enemy civilian2 in battle.Battleground.Enemies)
            {
                if (civilian2.Behavior != EnemyBehaviors.Civilian)
                {
                    continue;
                }

                if (civilian2.IsDead)
                {
                    MarkObjectiveFailed(ObjectiveTypes.Optional);
                    allCiviliansSafe = false;
                    break;
                }
                if (!civilian2.Disappeared && !civilian2.IsArrested && !civilian2.IsInSafeZone)
                {
                    allCiviliansSafe = false;
                    break;
                }
            }
            if (allCiviliansSafe)
            {
                MarkObjectiveSuccessful(ObjectiveTypes.Optional);
            }
        }
        if (battle.PhaseController.EnemyPhase.Leader.IsArrested)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Main2);
            EndTheGame(true);
        }
        else
        {
            base.OnCheckMissionState();
        }
    }
    public override void OnLootBoxCollected(TacticsLootBox lootBox)
    {
        if (lootBox.Data.Visual == TacticsLootBoxVisuals.Arcade)
        {
            MarkObjectiveSuccessful(ObjectiveTypes.Contract1);
        }
    }
}
