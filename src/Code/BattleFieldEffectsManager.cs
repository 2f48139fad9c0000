/*
 * Places blood stains on battle grid cells and footprints on the ground, and saves and restores
 * the stains with a tactics save state. A single scene instance registers itself in Awake and
 * clears itself in OnDestroy; most static entry points do nothing while there is none. Initialize
 * must supply the Battle before grid-based AddBlood calls, because cell lookup goes through
 * battle.grid. Stains are kept in active lists by size, and clearing deactivates them into
 * matching pools that later additions reuse before instantiating new copies.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class BattleFieldEffectsManager : MonoBehaviour {
    [SerializeField]
    private BloodDrop BloodSmallTemplate;
    [SerializeField]
    private BloodDrop BloodLargeTemplate;
    [SerializeField]
    private FootPrint FootStepTemplate;

    private List<BloodDrop> smallBloodDrops = new List<BloodDrop>();
    private List<BloodDrop> bigBloodDrops = new List<BloodDrop>();

    private List<BloodDrop> smallPool = new List<BloodDrop>();
    private List<BloodDrop> bigPool = new List<BloodDrop>();
    private Battle battle;

    private static BattleFieldEffectsManager instance;

    public static void Initialize(Battle battle) {
        if (instance != null) {
            instance.battle = battle;
		}
    }

    public static void AddBlood(int x, int y, bool isLarge, int bloodlossTurnsTillDeath) {
        if (instance != null) {
            instance.AddBloodInternal(x, y, isLarge, bloodlossTurnsTillDeath);
		}
    }

    public static void AddFootPrint(Vector3 position, Quaternion rotation, bool isLeft) {
        FootPrint stain = Instantiate(instance.FootStepTemplate);
        // The fixed height keeps footprints just above the ground and below blood placed 0.005
        // above a cell.
        position.y = 0.004f;
        stain.transform.position = position;
        stain.transform.rotation = rotation;
    }

	public static void SaveState(TacticsSaveState state) {
        if (instance == null) {
            return;
		}

		// Large stains are written first, then small, each tagged with IsLarge so loading rebuilds
		// it from the right template and pool.
		state.BloodStains.Clear();
        foreach (BloodDrop stain in instance.bigBloodDrops) {
            BloodStainState stainState = stain.GetState();
            stainState.IsLarge = true;
            state.BloodStains.Add(stainState);
        }
        foreach (BloodDrop stain in instance.smallBloodDrops) {
            BloodStainState stainState = stain.GetState();
			stainState.IsLarge = false;
			state.BloodStains.Add(stainState);
        }
    }

    public static void LoadFromSavedState(TacticsSaveState state) {
        if (instance == null) {
            return;
		}

        // Existing stains are pooled first, so loading replaces the current stains rather than
        // adding to them.
        instance.ClearAllBloodStains();
        foreach (BloodStainState stainState in state.BloodStains) {
            instance.AddBloodInternal(stainState.Position, stainState.Scale, stainState.IsLarge);
        }
    }

    /// <summary>
    /// Removes the blood stains, and adds them all to pool so that they can be recycled.
    /// </summary>
    private void ClearAllBloodStains() {
        foreach(BloodDrop stain in smallBloodDrops) {
            stain.gameObject.SetActive(false);
        }
        smallPool.AddRange(smallBloodDrops);
        smallBloodDrops.Clear();

        foreach(BloodDrop stain in bigBloodDrops) {
            stain.gameObject.SetActive(false);
        }
        bigPool.AddRange(bigBloodDrops);
        bigBloodDrops.Clear();
    }

    private void AddBloodInternal(int x, int y, bool isLarge, int bloodlossTurnsTillDeath) {
        CellData data = battle.grid.GetCellBy2DCoords(x, y);
        // Coordinates with no cell in the grid are silently ignored.
        if (data == null) {
            return;
        }

        Vector3 position = data.PositionWorldSpace3D + new Vector3(0.0f, 0.005f, 0.0f);
        float scale = GetBloodScale(bloodlossTurnsTillDeath);
        AddBloodInternal(position, scale, isLarge);
    }

    private void AddBloodInternal(Vector3 position, float scale, bool isLarge) {
        // Each stain gets a random yaw so repeated stains do not look identical; the integer Range
        // excludes its upper bound, giving -180 to 179 degrees.
        Quaternion rotation = Quaternion.Euler(0.0f, Random.Range(-180, 180), 0.0f);
        BloodDrop stain = null;
        if (isLarge) {
            if (bigPool.Count > 0) {
                stain = bigPool.PopItem();
			}
        } else {
            if (smallPool.Count > 0) {
                stain = smallPool.PopItem();
			}
        }

        // An empty pool means a new copy of the template, placed directly; a reused stain must be
        // reactivated and moved.
        if (stain == null) {
            stain = Instantiate(isLarge ? instance.BloodLargeTemplate : instance.BloodSmallTemplate,
                position, rotation);
        } else {
            stain.gameObject.SetActive(true);
            stain.transform.position = position;
            stain.transform.rotation = rotation;
        }

        // Runs for both new and reused stains, so a recycled stain takes its new scale.
        stain.Initilize(scale);
        if (isLarge) {
            bigBloodDrops.Add(stain);
        } else {
            smallBloodDrops.Add(stain);
        }
    }

    static float GetBloodScale(int bloodlossTurnsTillDeath) {
        // Fewer turns left until death gives a bigger stain: 5 or more gives 1.0, 2 gives 1.6, and
        // 0 or below is clamped to 2.0.
        return 1.0f + Mathf.Clamp01((5.0f - bloodlossTurnsTillDeath) / 5.0f);
    }

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        instance = null;
    }
}
