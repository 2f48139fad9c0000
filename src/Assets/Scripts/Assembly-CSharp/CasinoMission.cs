/*
 * Runs the casino mission, won by using the safe switch while a frozen lookout enemy must keep
 * answering radio roll calls. Before each enemy phase, PreEnemyCoroutine starts a roll call every
 * third turn while the lookout is frozen, unconscious or off the ground; the first two calls get a
 * reply, and on the third the cop watching the lookout shoots him and the alarm is raised. Any
 * alarm, from a cop pausing in watched rooms or from OnAlarm, sets State.IsAlarmRised, opens the
 * four casino doors and ends roll calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CasinoMission : BaseTacticsMissionWithState<CasinoMissionState>
{
	/// <summary>
	/// Indices into battle.grid.Edges; OpenCasinoDoors opens them only when all four are closed
	/// doors.
	/// </summary>
	private static readonly int[] casinoDoorIndices = new int[4]
	{
		4651,
		4763,
		4987,
		5099
	};

	[SerializeField]
	private Transform CasinoDoors;

	private Enemy lookoutEnemy;

	private Enemy casinoEnemy;

	private const string safeId = "CASINO_SAFE";

	private const int InsideEnemyGroupId = 1;

	public override RiptonMapLocations Location
	{
		get
		{
			return RiptonMapLocations.Casino;
		}
	}

	public override void Initialize(Battle battle)
	{
		base.Initialize(battle);
		// Picks the lookout and the casino enemy by their start cells (16, 9) and (46, 14).
		foreach (TacticsUnit enemy in battle.Battleground.Enemies)
		{
			if (enemy.GridX == 16 && enemy.GridY == 9)
			{
				lookoutEnemy = (enemy as Enemy);
			}
			if (enemy.GridX == 46 && enemy.GridY == 14)
			{
				casinoEnemy = (enemy as Enemy);
			}
		}
	}

	public override bool IsMissionObject(GameObject obj)
	{
		return obj.transform == CasinoDoors;
	}

	public override void OnSwitchUsed(string switchId, System.Action callback)
	{
		if (switchId == "CASINO_SAFE")
		{
			State.GetDocuments = true;
			MarkObjectiveSuccessful(ObjectiveTypes.Main1);
			EndTheGame(success: true);
		}
		callback();
	}

	public override IEnumerator PreEnemyCoroutine()
	{
		// Reinforcements are activated once, on the first enemy phase after the alarm.
		if (!State.ReinforcemetArrived && State.IsAlarmRised)
		{
			State.ReinforcemetArrived = true;
			battle.PhaseController.EnemyPhase.ActivateInactiveEnemies();
		}
		if (State.IsAlarmRised || lookoutEnemy.IsDead)
		{
			yield break;
		}
		// A lookout that is unfrozen, conscious and active on the ground gets no roll call.
		if (lookoutEnemy.RemainingFreezeTurns == 0 && lookoutEnemy.IsConscious && lookoutEnemy.IsActiveOnGround)
		{
			yield break;
		}
		// The counter starts at 0, so calls happen on counts 0, 3, 6 and so on of the turns that
		// reach this line.
		if (State.FreezeRollCallsTurns % 3 == 0)
		{
			yield return DoPhoningIn();
		}
		State.FreezeRollCallsTurns++;
	}

	private IEnumerator DoPhoningIn()
	{
		State.FreezeRollCalls++;
		bool playing = true;
		OutlineEffect oultine = OutlineEffectManager.SetOutline(casinoEnemy.gameObject, null, Color.yellow);
		DoRadio(casinoEnemy, 1, delegate
		{
			// When the lookout is unconscious, not active on the ground or leg-injured, the casino
			// enemy raises the alarm at the lookout's cell after one second.
			if (!lookoutEnemy.IsConscious || !lookoutEnemy.IsActiveOnGround || lookoutEnemy.Injury == InjuryBodyParts.Leg)
			{
				CoroutineScheduler.Invoke(delegate
				{
					battle.PhaseController.RaiseAlarm(casinoEnemy, lookoutEnemy.GridX, lookoutEnemy.GridY, delegate
					{
						playing = false;
					});
				}, 1f);
			}
			else
			{
				DoRadio(lookoutEnemy, 2, delegate
				{
					// Calls 1 and 2 get the casino enemy's reply; on the third call the lookout is
					// shot and KillLookoutGuy raises the alarm.
					if (State.FreezeRollCalls < 3)
					{
						DoRadio(casinoEnemy, 3, delegate
						{
							if (oultine != null)
							{
								oultine.ClearOutline();
							}
							playing = false;
						});
					}
					else
					{
						KillLookoutGuy(delegate
						{
							playing = false;
						});
						if (oultine != null)
						{
							oultine.ClearOutline();
						}
					}
				});
			}
		});
		// Each branch ends by clearing playing, which releases this wait.
		yield return new WaitWhile(() => playing);
	}

	private void DoRadio(Enemy enemy, int phase, System.Action callback)
	{
		battle.CameraController.SetTarget(enemy.transform, null, 0f, Vector3.zero, autoReset: true, delegate
		{
			// Callout keys combine call count and phase, for example CasinoCall2-3 for the reply
			// to the second call.
			TacticsCallOuts.CasinoCall("CasinoCall" + State.FreezeRollCalls + "-" + phase);
			enemy.AnimationLibrary.DoRadio(callback);
		}, 0.3f);
	}

	private void KillLookoutGuy(System.Action callback)
	{
		Cop lookOutCop = GetLookOutCop();
		lookOutCop.WantsToLeave = true;
		lookoutEnemy.KilledByCopLookingForHim = true;
		KillEnemy(lookOutCop, lookoutEnemy, delegate
		{
			RaiseTheAlarm(lookOutCop, callback);
		});
	}

	private Cop GetLookOutCop()
	{
		Cop result = null;
		foreach (Cop cop in battle.Battleground.Cops)
		{
			if (cop.IsLookingAfterLookoutGuy)
			{
				result = cop;
				break;
			}
		}
		return result;
	}

	private void KillEnemy(Cop cop, Enemy Enemy, System.Action callback)
	{
		// The hit callback and the completion callback can finish in either order; whichever sets
		// its flag second runs callback, so it runs once.
		bool gunshotDone = false;
		bool injuryDone = false;
		cop.DoAction(TacticsActions.ShootHead, Enemy, delegate(bool success)
		{
			cop.VerticalAim.StopAiming();
			cop.PlayGunshotSound(cop.ActiveWeapon.Sound);
			VibrationManager.PlayVibration((!success) ? VibrationTypes.SmallHit : VibrationTypes.BigHit);
			cop.NumBulletsInGun--;
			Enemy.TakeDamage(InjuryBodyParts.Head, gunshot: true, cop, delegate
			{
				injuryDone = true;
				if (gunshotDone)
				{
					callback();
				}
			});
			return 0f;
		}, delegate
		{
			gunshotDone = true;
			if (injuryDone)
			{
				callback();
			}
		});
	}

	public override bool ShouldPauseForMission(Cop cop)
	{
		if (State.IsAlarmRised)
		{
			return false;
		}
		int cellIndex = battle.grid.GetCellIndex(cop.GridX, cop.GridY);
		int roomId = battle.grid.CellRoomIds[cellIndex];
		if (roomId == 0)
		{
			return false;
		}
		// Room 0 never pauses; with the lookout unfrozen a cop pauses in rooms up to 4, while
		// frozen only in room 15.
		if (lookoutEnemy.RemainingFreezeTurns == 0)
		{
			return roomId <= 4;
		}
		return roomId == 15;
	}

	public override void CopMissionPause(Cop cop, System.Action callback)
	{
		if (lookoutEnemy.RemainingFreezeTurns != 0 && lookoutEnemy.IsConscious)
		{
			// Forcing the count to 3 makes DoRadio use the third-call callout.
			State.FreezeRollCalls = 3;
			DoRadio(lookoutEnemy, 2, delegate
			{
				KillLookoutGuy(callback);
			});
		}
		else
		{
			RaiseTheAlarm(cop, callback);
		}
	}

	private void RaiseTheAlarm(Cop cop, System.Action callback)
	{
		TacticsCallOuts.AlarmState(battle.PhaseController.PlayerPhase.GetCalloutCop());
		battle.PhaseController.RaiseAlarmForGroup(1);
		List<TacticsUnit> enemies = battle.Battleground.Enemies.FindAll((TacticsUnit e) => e is Enemy { GroupId: 1, IsActiveOnGround: true });
		State.IsAlarmRised = true;
		OpenCasinoDoors(delegate
		{
			battle.CameraController.ShowObjects(cop, enemies, delegate
			{
				cop.ShowBlinkingOutline(Color.red);
				battle.CameraController.SetTarget(cop.transform, Vector2.zero, autoReset: false, delegate
				{
					CoroutineScheduler.Invoke(callback, 2f);
				}, 0f);
			});
		});
	}

	protected override void OnAlarm(Enemy enemy, System.Action callback)
	{
		// Setting the flag before the sequence makes later alarms pass straight to callback.
		if (State.IsAlarmRised)
		{
			callback();
			return;
		}
		State.IsAlarmRised = true;
		if (lookoutEnemy.RemainingFreezeTurns != 0 && lookoutEnemy.IsConscious)
		{
			State.FreezeRollCalls = 3;
			DoRadio(lookoutEnemy, 2, delegate
			{
				KillLookoutGuy(delegate
				{
					OpenCasinoDoors(callback);
				});
			});
		}
		else
		{
			OpenCasinoDoors(callback);
		}
	}

	protected override void OnCheckMissionState()
	{
		base.OnCheckMissionState();
		// Documents taken and no active enemies left also end the mission as won.
		if (State.GetDocuments && battle.PhaseController.EnemyPhase.GetNumActiveEnemies(CountInactiveEnemies) == 0)
		{
			EndTheGame(success: true);
		}
		Cop lookOutCop = GetLookOutCop();
		// If the cop watching the lookout is unconscious, the lookout's freeze is cancelled.
		if (lookOutCop != null && !lookOutCop.IsConscious)
		{
			lookoutEnemy.CancelFreeze();
		}
	}

	private void OpenCasinoDoors(System.Action callback)
	{
		bool allDoorsClosed = true;
		foreach (int index in casinoDoorIndices)
		{
			// If any door edge is not a closed door, nothing is opened and callback runs at once.
			if (battle.grid.Edges[index] != EdgeTypes.DoorClosed)
			{
				allDoorsClosed = false;
				break;
			}
		}
		if (allDoorsClosed)
		{
			battle.CameraController.SetTarget(CasinoDoors, Vector2.zero, autoReset: false, delegate
			{
				foreach (int index2 in casinoDoorIndices)
				{
					battle.Battleground.OpenDoorOrWindowAutomatically(index2, new Vector3(44f, 0f, 61f));
				}
				CoroutineScheduler.Invoke(callback, 1f);
			});
		}
		else
		{
			callback();
		}
	}
}
