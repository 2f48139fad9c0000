/*
 * Drives the trailer park truck cutscenes through Animator triggers and waits on the shared
 * Playing flag. OnAnimationEnded clears that flag, which lets each coroutine resume and give the
 * camera back. PlayGettingInsideThePark stores the battle for ZoomIn, so ZoomIn works only after
 * that coroutine has started. LoadState jumps the animator to the pose that matches the saved
 * mission progress.
 */
using System.Collections;
using UnityEngine;

public class TrailerParkCutscene : BaseTacticsCutscene
{
    [SerializeField]
    private Transform Gate;
    [SerializeField]
    private AudioClip GateSound;
    
    private Battle battle;

    public IEnumerator PlayTruckArrival(Battle battle)
    {
        // Camera bounds are lifted so the cutscene can pan freely. They are restored only after
        // Playing clears.
        battle.CameraController.LimitCameraToBounds = false;
        Animator.SetTrigger("TruckStopsAtBlockage");
        SetCameraToCutscene(battle, true, 0.1f);
        Playing = true;
        yield return new WaitWhile(() =>
        {
            return Playing;
        });
        battle.CameraController.LimitCameraToBounds = true;
        battle.CameraController.ResetTarget();
    }

    public IEnumerator PlayGettingInsideThePark(Battle battle)
    {
        this.battle = battle;
        Playing = true;
        Animator.SetTrigger("TruckGoesIntoPark");
        SetCameraToCutscene(battle, false, 1f);
        // Ten seconds in, the camera starts a slow zoom out. ZoomIn reverses it, and both zoom
        // speeds are reset to 5 at the end.
        yield return new WaitForSeconds(10f);
        battle.CameraController.ZoomOutSpeed = 0.1f;
        battle.CameraController.IsZoomedOut = true;
        yield return new WaitWhile(() =>
        {
            return Playing;
        });
        battle.CameraController.ZoomInSpeed = 5;
        battle.CameraController.ZoomOutSpeed = 5;
        battle.CameraController.ResetTarget();
    }

    public override void OnAnimationEnded()
    {
        Playing = false;
    }

    public void ZoomIn()
    {
        battle.CameraController.ZoomInSpeed = 0.5f;
        battle.CameraController.IsZoomedOut = false;
    }

    public void PlayGateSound()
    {
        SoundEffectManager.PlaySound3D(GateSound, Gate.position, 50f, true);
    }

    public void LoadState(TrailerParkMissionState state)
    {
        if (state.GotIntoThePark)
        {
            Animator.SetTrigger("TruckInPark");
        }
        else if (state.StoppedTheTruck)
        {
            Animator.SetTrigger("TruckAtBlockage");
        }
        else
        {
            Animator.SetTrigger("ResetToStart");
        }
    }
}
