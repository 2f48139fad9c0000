/*
 * Controls a boat that appears only when Contract3 is accepted and serves as a special safe zone.
 * PlayBoatLeave closes that zone, plays its sound and MoveOut animation, and OnAnimationEnded ends
 * the cutscene and calls back.
 */
using UnityEngine;

public class EstateBoatCutscene : MonoBehaviour
{
	[SerializeField]
	private Animator Animator;

	[SerializeField]
	private AudioSource Sound;

	private Battle battle;

	private System.Action callback;

	public bool AcceptedContract
	{
		get;
		private set;
	}

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		AcceptedContract = GameManager.State.Tactics.HasAcceptedContract(Contracts.Contract3);
		base.gameObject.SetActive(AcceptedContract);
		battle.Battleground.CanUseSpecialSafeZone = AcceptedContract;
	}

	public void PlayBoatLeave(System.Action callback)
	{
		BaseTacticsCutscene.Playing = true;
		this.callback = callback;
		battle.Battleground.CanUseSpecialSafeZone = false;
		Sound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		Sound.Play();
		battle.CameraController.SetTarget(base.transform, Vector2.zero, autoReset: false, delegate
		{
			Animator.SetBool("MoveOut", value: true);
			battle.Battleground.CanUseSpecialSafeZone = false;
		});
		this.callback = callback;
	}

	public void LoadState(bool boatLeft)
	{
		callback = null;
		// The boat counts as gone only with the contract accepted; if accepted and not gone it is
		// shown, its animation reset and the zone reopened, otherwise both stay off.
		boatLeft &= AcceptedContract;
		base.gameObject.SetActive(!boatLeft && AcceptedContract);
		if (!boatLeft)
		{
			Animator.SetBool("MoveOut", value: false);
		}
		battle.Battleground.CanUseSpecialSafeZone = !boatLeft && AcceptedContract;
		Sound.Stop();
	}

	public void OnAnimationEnded()
	{
		BaseTacticsCutscene.Playing = false;
		battle.CameraController.ResetTarget();
		// callback can be null here, since LoadState clears it.
		if (callback != null)
		{
			callback();
		}
	}
}
