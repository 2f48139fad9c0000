/*
 * Marks safe-zone cells on the battle grid. Initialize creates one inactive tile for each
 * safe-zone cell whose contract is accepted. Update shows a tile only while ShouldBeVisible holds
 * and the battleground reports that cell as an active safe zone. It re-checks the tiles only when
 * the visibility or either safe-zone flag changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SafeZoneVisulizer : MonoBehaviour
{
	[SerializeField]
	private GameObject SafeZoneCell;

	private Battle battle;

	private List<GameObject> cells = new List<GameObject>();

	/// <summary>
	/// Parallel to cells, so index i gives the grid cell of tile i.
	/// </summary>
	private List<CellData> cellTypes = new List<CellData>();

	private bool visible;

	private bool safeZone;

	private bool safeZoneSpecial;

	public bool ShouldBeVisible { get; set; }

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		for (int i = 0; i < battle.Battleground.Grid.SafeZoneCells.Count; i++)
		{
			CellData cellData = battle.Battleground.Grid.cells[battle.Battleground.Grid.SafeZoneCells[i]];
			Contracts cellContract = battle.StartData.GetCellContract(cellData.PositionX, cellData.PositionY);
			if (GameManager.State.Tactics.HasAcceptedContract(cellContract))
			{
				// The tile is turned 90 degrees about x to lie flat, offset by this object's
				// position, and scaled to one cell.
				GameObject gameObject = Object.Instantiate(SafeZoneCell, cellData.PositionWorldSpace3D + base.transform.position, Quaternion.Euler(90f, 0f, 0f));
				gameObject.transform.localScale = new Vector3(CellData.CellSize, CellData.CellSize, CellData.CellSize);
				gameObject.transform.SetParent(base.transform, worldPositionStays: true);
				gameObject.SetActive(value: false);
				cells.Add(gameObject);
				cellTypes.Add(cellData);
			}
		}
		ShouldBeVisible = true;
	}

	private void Update()
	{
		if (battle == null)
		{
			return;
		}
		bool changed = false;
		// Cached copies of the three inputs, so the tiles are only updated on a change.
		if (ShouldBeVisible != visible || safeZone != battle.Battleground.CanUseSafeZone || safeZoneSpecial != battle.Battleground.CanUseSpecialSafeZone)
		{
			visible = ShouldBeVisible;
			safeZone = battle.Battleground.CanUseSafeZone;
			safeZoneSpecial = battle.Battleground.CanUseSpecialSafeZone;
			changed = true;
		}
		if (changed)
		{
			for (int i = 0; i < cells.Count; i++)
			{
				CellData cellData = cellTypes[i];
				bool active = ShouldBeVisible && battle.Battleground.IsActiveSafeZone(cellData.PositionX, cellData.PositionY);
				cells[i].SetActive(active);
			}
		}
	}
}
