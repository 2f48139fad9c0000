/*
 * Previews a move for the player's selected cop. When the hovered cell changes, it searches a path
 * limited by the cop's move range and draws it on a LineRenderer with a marker at the end. It also
 * places a fading cop figure at the destination that shows the cover the cop would get there. The
 * path's action point cost goes to the grid cursor and, unless the radial menu or an object pin is
 * open, to the selected cop's card. While a cop walks, Update lowers that cost to 1 after one move
 * range, and UpdatePath trims the drawn path behind the cop. Initialize must run first, because
 * nearly every method reads the battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathVisualizer : MonoBehaviour
{
	[SerializeField]
	private LineRenderer Line;

	[SerializeField]
	private GridCursor SelectedCell;

	[SerializeField]
	private GameObject PathEnd;

	private Battle battle;

	/// <summary>
	/// Cells of the last search, with the destination last; UpdatePath removes nodes from the front
	/// as the cop walks.
	/// </summary>
	private List<CellData> pathNodes = new List<CellData>();

	/// <summary>
	/// The cell and unit of the last preview, so repeated calls for the same hover skip the search.
	/// </summary>
	private CellData previousCell;

	private TacticsUnit previousUnit;

	private SmoothPath path;

	/// <summary>
	/// Cost of the previewed path in action points; it is 0 while the path is hidden.
	/// </summary>
	private int actionPoints;

	/// <summary>
	/// The cop that is walking, set from OnCopStartedMoving until OnCopFinishedMoving; Update only
	/// tracks cost while this is set.
	/// </summary>
	private Cop cop;

	/// <summary>
	/// Reused buffer for the line points; it is reallocated only when a path is longer than the
	/// buffer.
	/// </summary>
	private Vector3[] positions;

	private UnitCover cover;

	[NonSerialized]
	public PathVisualizerHead currentCopVisual;

	/// <summary>
	/// Four destination figures, one for each gender and cover kind, each created on first need by
	/// GetCopObject.
	/// </summary>
	private PathVisualizerHead fullCoverMale;

	private PathVisualizerHead fullCoverFemale;

	private PathVisualizerHead halfCoverMale;

	private PathVisualizerHead halfCoverFemale;

	public TacticsRoof RoofBeingLookedAt { get; private set; }

	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}

	public void ShowPathTo(CellData selectedCell)
	{
		if (selectedCell == null)
		{
			HidePath();
			return;
		}
		Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
		// While the cop cannot act, the current preview is left as it is rather than hidden.
		if (!selectedUnit.HasActionPoints || selectedUnit.IsMoving || selectedUnit.IsExecutingAction)
		{
			return;
		}
		if (selectedCell == previousCell && selectedUnit == previousUnit)
		{
			return;
		}
		UpdateRoof(selectedCell);
		previousCell = selectedCell;
		previousUnit = selectedUnit;
		CellData cellBy2DCoords = battle.Battleground.Grid.GetCellBy2DCoords(selectedUnit.GridX, selectedUnit.GridY);
		// The search range covers at most two moves, e.g. MaxMoveDistance 6 with 3 action points
		// gives 12, and with 1 action point gives 6.
		int maxDistance = selectedUnit.MaxMoveDistance * Mathf.Min(selectedUnit.ActionPoints, 2);
		bool canStop = battle.Battleground.CanUnitStopOnCell(selectedCell.PositionX, selectedCell.PositionY);
		if (!canStop)
		{
			// A cell blocked by an object that is not visible still counts as a valid destination.
			TacticsObject objectInCell = battle.Battleground.GetObjectInCell(selectedCell.PositionX, selectedCell.PositionY);
			if (objectInCell != null && !objectInCell.IsVisible)
			{
				canStop = true;
			}
		}
		if (canStop)
		{
			float pathLength = battle.Battleground.PathFinder.Search(cellBy2DCoords, selectedCell, maxDistance, false, pathNodes);
			// A length of zero or less is treated as no path, and the preview is hidden.
			if (pathLength > 0f)
			{
				actionPoints = PathFinder.GetActionPoints(pathLength, selectedUnit.MaxMoveDistance);
				SelectedCell.SetActionPoints(actionPoints);
				if (!battle.TacticsUI.RadialMenu.IsVisible && !battle.TacticsUI.ObjectPinManager.AnyPinOpen)
				{
					SetCopCardActionPoints(actionPoints);
				}
				// Rebuilds the smoothed path from the new nodes before drawing.
				path.Initialize(pathNodes, 0, 0, 0);
				ShowPath(path);
				ShowCopAtTheEnd();
				return;
			}
			HidePath();
			return;
		}
		HidePath();
	}

	public void OnCopStartedMoving(Cop cop)
	{
		this.cop = cop;
	}

	public void OnCopFinishedMoving()
	{
		cop = null;
	}

	private void Update()
	{
		if (currentCopVisual != null)
		{
			// Keeps the destination figure under the cursor's cell every frame.
			currentCopVisual.transform.position = battle.InputManager.SelectedCellPosition;
		}
		if (cop == null)
		{
			return;
		}
		float maxMoveDistance = cop.MaxMoveDistance;
		// DistanceMoved is in world units, so the range in cells is scaled by CellSize, e.g. range
		// 6 and CellSize 2 drop a two-point cost to 1 after 12 units.
		if (cop.UnitController.DistanceMoved >= maxMoveDistance * CellData.CellSize && actionPoints > 1)
		{
			actionPoints = 1;
			SelectedCell.SetActionPoints(1);
			if (!battle.TacticsUI.RadialMenu.IsVisible && !battle.TacticsUI.ObjectPinManager.AnyPinOpen)
			{
				SetCopCardActionPoints(1);
			}
		}
	}

	private void UpdateRoof(CellData selectedCell)
	{
		BattleGrid grid = battle.Battleground.Grid;
		// Roof area id of the hovered cell, looked up by its grid index.
		int roofIndex = grid.CellRoofAreas[grid.GetCellIndex(selectedCell.PositionX, selectedCell.PositionY)];
		TacticsRoof roof = battle.Battleground.GetRoof(roofIndex);
		if (roof == RoofBeingLookedAt)
		{
			return;
		}
		// The roof hidden for the previous hover is shown again before another is chosen.
		if (RoofBeingLookedAt != null)
		{
			RoofBeingLookedAt.SetVisibility(visible: true);
			RoofBeingLookedAt = null;
		}
		// Only a visible roof is hidden, and it is remembered so the next hover change can restore
		// it.
		if (!(roof == null) && roof.IsVisible)
		{
			RoofBeingLookedAt = roof;
			RoofBeingLookedAt.SetVisibility(visible: false);
		}
	}

	public void HidePath()
	{
		actionPoints = 0;
		SelectedCell.SetActionPoints(0);
		if (!battle.TacticsUI.RadialMenu.IsVisible && !battle.TacticsUI.ObjectPinManager.AnyPinOpen)
		{
			SetCopCardActionPoints(0);
		}
		// Deactivating this object also stops Update, so cost tracking pauses while the path is
		// hidden.
		base.gameObject.SetActive(value: false);
		PathEnd.SetActive(value: false);
		HideCop();
	}

	private void SetCopCardActionPoints(int points)
	{
		if (battle.PhaseController.PlayerPhase.SelectedUnit != null)
		{
			battle.PhaseController.PlayerPhase.SelectedUnit.ActionPointToSpend = points;
		}
	}

	public void DestinationSelected()
	{
		HideCop();
		// Drops the roof reference without showing it again, so the next UpdateRoof will not
		// restore that roof.
		RoofBeingLookedAt = null;
	}

	private void HideCop()
	{
		currentCopVisual = null;
		if (fullCoverMale != null)
		{
			fullCoverMale.Hide();
		}
		if (halfCoverMale != null)
		{
			halfCoverMale.Hide();
		}
		if (fullCoverFemale != null)
		{
			fullCoverFemale.Hide();
		}
		if (halfCoverFemale != null)
		{
			halfCoverFemale.Hide();
		}
	}

	public void UpdatePath(Vector3 position)
	{
		CellData cellByWorldCoords = battle.Battleground.Grid.GetCellByWorldCoords(position);
		// Each node matching the cop's current cell drops everything before it, so the drawn path
		// starts where the cop stands.
		for (int i = 1; i < pathNodes.Count; i++)
		{
			if (pathNodes[i].PositionX == cellByWorldCoords.PositionX && pathNodes[i].PositionY == cellByWorldCoords.PositionY)
			{
				pathNodes.RemoveRange(0, i);
			}
		}
		// Fewer than two nodes leave nothing to draw.
		if (pathNodes.Count < 2)
		{
			HidePath();
			return;
		}
		path.Initialize(pathNodes, 0, 0, 0);
		ShowPath(path);
	}

	public void OnSniperScout(TacticsRoof sniperRoof)
	{
		// Forgets the roof without changing its visibility, so UpdateRoof will not toggle it
		// later.
		if (RoofBeingLookedAt == sniperRoof)
		{
			RoofBeingLookedAt = null;
		}
	}

	private void Start()
	{
		path = new SmoothPath();
	}

	private void ShowPath(SmoothPath path)
	{
		base.gameObject.SetActive(value: true);
		// Entries past path.Count may stay in the buffer from an earlier longer path.
		if (positions == null || positions.Length < path.Count)
		{
			positions = new Vector3[path.Count];
		}
		List<Vector3> nodes = path.GetNodes();
		PathEnd.transform.position = nodes[nodes.Count - 1];
		for (int i = 0; i < path.Count; i++)
		{
			Vector3 node = nodes[i];
			// Points are written as (x, z, -y), which puts world depth on the line's y axis and
			// negated height on z.
			positions[i] = new Vector3(node.x, node.z, 0f - node.y);
		}
		Line.positionCount = path.Count;
		Line.SetPositions(positions);
		PathEnd.SetActive(value: true);
	}

	private void ShowCopAtTheEnd()
	{
		HideCop();
		// Two nodes are needed, because the facing comes from the last step of the path.
		if (pathNodes.Count >= 2)
		{
			if (cover == null)
			{
				cover = new UnitCover(null, battle);
			}
			Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
			CellData cellData = pathNodes[pathNodes.Count - 1];
			CellData cellData2 = pathNodes[pathNodes.Count - 2];
			// The direction is flattened and normalized, e.g. a step from (0,0,0) to (2,1,0) gives
			// (1,0,0).
			Vector3 direction = cellData.PositionWorldSpace3D - cellData2.PositionWorldSpace3D;
			direction.y = 0f;
			direction.Normalize();
			// Cover is evaluated at the destination, facing along the last step, for the selected
			// cop.
			cover.UpdateForPosition(cellData.PositionX, cellData.PositionY, direction, true, selectedUnit);
			PathVisualizerHead copObject = GetCopObject(cover.IsInHalfCover);
			copObject.transform.position = battle.InputManager.SelectedCellPosition;
			copObject.transform.forward = cover.SuggestedDirection;
			copObject.Show(cover, cellData.PositionX, cellData.PositionY);
			currentCopVisual = copObject;
		}
	}

	private PathVisualizerHead GetCopObject(bool isHalfCovre)
	{
		// Picks a figure by gender and cover kind, and hides the other cover figure of the same
		// gender so only one of that pair fades in.
		bool isMale = battle.PhaseController.PlayerPhase.SelectedUnit.EmployeeData.Gender == GenderTypes.Male;
		if (isHalfCovre)
		{
			if (isMale)
			{
				if (halfCoverMale == null)
				{
					halfCoverMale = UnityEngine.Object.Instantiate(GameAssetBundleManager.LoadPrefab<PathVisualizerHead>(AssetCategory.TacticsShared, "CopMale HalfCover"));
				}
				if (fullCoverMale != null)
				{
					fullCoverMale.Hide();
				}
				return halfCoverMale;
			}
			if (halfCoverFemale == null)
			{
				halfCoverFemale = UnityEngine.Object.Instantiate(GameAssetBundleManager.LoadPrefab<PathVisualizerHead>(AssetCategory.TacticsShared, "CopFemale HalfCover"));
			}
			if (fullCoverFemale != null)
			{
				fullCoverFemale.Hide();
			}
			return halfCoverFemale;
		}
		if (isMale)
		{
			if (fullCoverMale == null)
			{
				fullCoverMale = UnityEngine.Object.Instantiate(GameAssetBundleManager.LoadPrefab<PathVisualizerHead>(AssetCategory.TacticsShared, "CopMale FullCover"));
			}
			if (halfCoverMale != null)
			{
				halfCoverMale.Hide();
			}
			return fullCoverMale;
		}
		if (fullCoverFemale == null)
		{
			fullCoverFemale = UnityEngine.Object.Instantiate(GameAssetBundleManager.LoadPrefab<PathVisualizerHead>(AssetCategory.TacticsShared, "CopFemale FullCover"));
		}
		if (halfCoverFemale != null)
		{
			halfCoverFemale.Hide();
		}
		return fullCoverFemale;
	}
}
