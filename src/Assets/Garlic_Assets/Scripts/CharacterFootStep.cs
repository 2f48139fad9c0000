/*
 * Handles left and right step calls by playing a footstep sound and, when the foot is over the
 * snow layer, adding a footprint. Each foot ignores a step that lands within 0.2 units of its
 * previous one on the horizontal plane. Initialize must supply the battle, or no sound plays.
 * Sounds cycle through fixed name lists, and the list is chosen by the room id of the unit's grid
 * cell.
 */
using UnityEngine;

public class CharacterFootStep : MonoBehaviour {
	[SerializeField]
	Transform LeftFoot;

	[SerializeField]
	Transform RightFoot;

	[SerializeField]
	LayerMask SnowLayer;

	/// <summary>
	/// Names passed to SoundEffectManager; the two play methods step through them in order and wrap
	/// around.
	/// </summary>
	string[] snowSounds = { "Snow L1", "Snow L2", "Snow L3", "Snow L4", "Snow R1", "Snow R2", "Snow R3", "Snow R4" };
	string[] interriorSounds = { "Step L1", "Step L2", "Step L3", "Step L4", "Step L5", "Step R1", "Step R2", "Step R3", "Step R4", "Step R5" };

	TacticsUnit tacticsUnit;
	Battle battle;

	Vector2 lastLeftStepPos;
	Vector2 lastRightStepPos;

	int snowStepIndex = 0;
	int interiorStepIndex = 0;

	[ContextMenu("Setup")]
	public void Reset() {
		LeftFoot = transform.FindChildRecursive("LeftFoot");
		RightFoot = transform.FindChildRecursive("RightFoot");
		SnowLayer = LayerMask.GetMask("Snow");
	}

	public void Initialize(TacticsUnit tacticsUnit, Battle battle) {
		this.tacticsUnit = tacticsUnit;
		this.battle = battle;
	}

	void OnLeftStep() {
		var worldPosition = LeftFoot.position;
		var pos = new Vector2(worldPosition.x, worldPosition.z);

		// The distance is measured on XZ only; the stored position starts at the origin, so a
		// first step within 0.2 units of it is also skipped.
		if (Vector2.Distance(pos, lastLeftStepPos) < 0.2f) {
			// Avoid extra footsteps, this is to avoid the jumps in locomotion causing several
			// <OnLeftStep> and <OnRightStep> within a couple frames ms.
			return;
		}

		lastLeftStepPos = pos;

		// Casts from 1 unit above the foot over a distance of 3, against the snow layer only; a
		// hit adds a footprint.
		if (Physics.Raycast(worldPosition + Vector3.up, Vector2.down, 3, SnowLayer)) {
			BattleFieldEffectsManager.AddFootPrint(worldPosition, transform.rotation, isLeft: true);
			PlayStepSound(true);
		} else {
			PlayStepSound(false);
		}
	}

	void OnRightStep() {
		var worldPosition = RightFoot.position;
		var pos = new Vector2(worldPosition.x, worldPosition.z);
		if (Vector2.Distance(pos, lastRightStepPos) < 0.2f) {
			// Avoid extra footsteps, this is to avoid the jumps in locomotion causing several
			// <OnLeftStep> and <OnRightStep> within a couple frames ms.
			return;
		}

		lastRightStepPos = pos;

		if (Physics.Raycast(worldPosition + Vector3.up, Vector2.down, 3, SnowLayer)) {
			BattleFieldEffectsManager.AddFootPrint(worldPosition, transform.rotation, isLeft: false);
			PlayStepSound(true);
		} else {
			PlayStepSound(false);
		}
	}

	void PlayStepSound(bool isSnow) {
		if (battle == null) {
			return;
		}

		// Room id 0 for the unit's current cell selects the snow list; any other id selects the
		// interior list.
		var cellIndex = battle.grid.GetCellIndex(tacticsUnit.GridX, tacticsUnit.GridY);

		// Exterior
		if (battle.grid.CellRoomIds[cellIndex] == 0) {
			PlaySnowStepSound();
		} else {
			PlayInteriorStepSound();
		}
	}

	void PlaySnowStepSound() {
		// The index is incremented before use, so with 8 snow names the order is 1 to 7, then 0,
		// and the first step plays index 1.
		snowStepIndex++;

		if (snowStepIndex >= snowSounds.Length) {
			snowStepIndex = 0;
		}

		SoundEffectManager.PlaySound3D(snowSounds[snowStepIndex], transform.position, 10, loop: true);
	}

	void PlayInteriorStepSound() {
		interiorStepIndex++;

		if (interiorStepIndex >= interriorSounds.Length) {
			interiorStepIndex = 0;
		}

		SoundEffectManager.PlaySound3D(interriorSounds[interiorStepIndex], transform.position, 10, loop: true);
	}

}
