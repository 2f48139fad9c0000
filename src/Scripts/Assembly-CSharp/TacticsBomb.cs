/*
 * Places a bomb on a grid cell, where it does not block the cell and a unit may stop on it, and
 * tracks whether the bomb has been defused or has exploded. Initialize must run before the other
 * members, because it sets the cell, the grid position and the mesh center.
 */
using UnityEngine;

public class TacticsBomb : TacticsObject
{
	public override bool BlocksCell
	{
		get
		{
			return false;
		}
	}

	public override bool CanUnitStopOnCell
	{
		get
		{
			return true;
		}
	}

	public bool IsDefused { get; private set; }

	public bool IsExploded { get; private set; }

	public Vector3 MeshCenter { get; private set; }

	public CellData Cell { get; private set; }

	public void Initialize(Battle battle, CellData cell)
	{
		base.Initialize(battle);
		this.Cell = cell;
		base.GridX = cell.PositionX;
		base.GridY = cell.PositionY;
		// In the scene named "Church", the bomb is moved 0.9 units along negative Z from the
		// cell's world position.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Church")
		{
			Vector3 offset = new Vector3(0f, 0f, -0.9f);
			base.transform.position = cell.PositionWorldSpace3D + offset;
		}
		else
		{
			base.transform.position = cell.PositionWorldSpace3D;
		}
		base.transform.rotation = cell.ContentRotation;
		this.IsDefused = false;
		this.IsExploded = false;
		this.MeshCenter = this.Renderers[0].bounds.center;
	}

	public void Defuse()
	{
		this.IsDefused = true;
		base.gameObject.SetActive(false);
	}

	public void LoadFromSavedState(bool isDiffused)
	{
		this.IsDefused = isDiffused;
		base.gameObject.SetActive(!isDiffused);
	}

	public void Exploded()
	{
		this.IsExploded = true;
	}

	public bool UpdateVisibility(Cop cop = null)
	{
		// Once the bomb is visible, it is never checked again. The outline therefore blinks only
		// on the first reveal, and only that call returns true.
		if (this.IsVisible)
		{
			return false;
		}
		bool visible = this.Battle.Battleground.IsObjectVisible(this);
		if (this.IsVisible == visible)
		{
			return false;
		}
		this.IsVisible = visible;
		if (this.IsVisible)
		{
			base.StartCoroutine(base.ShowBlinkingOutline(TacticsBomb.OutlineColor));
		}
		return this.IsVisible;
	}

	public static readonly Color OutlineColor = new Color(0.675f, 0.17f, 0.17f, 1f);
}
