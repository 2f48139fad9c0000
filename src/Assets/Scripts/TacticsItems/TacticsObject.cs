/*
 * Base MonoBehaviour for objects that sit on the battle grid. It tracks grid coordinates,
 * visibility and lifecycle flags (disappeared, in a safe zone, carried), and derives from them
 * whether the object blocks its cell or can be stopped on. SaveState and LoadFromSavedState copy
 * these values to and from a TacticsObjectState. Each frame, Update moves alpha toward 1 while the
 * object is visible and toward 0 otherwise. SetColor applies that alpha through per-renderer
 * MaterialPropertyBlocks and turns the renderers off at zero. Renderers must be gathered before
 * Initialize records their shadow modes, because ToggleShadowCasting reads that list in step with
 * Renderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;


public class TacticsObject : MonoBehaviour
{
	[SerializeField]
	protected List<Renderer> Renderers = new List<Renderer>();

	protected Color disabledColor = new Color(0.75f, 0.75f, 0.75f, 1f);

    [SerializeField]
    protected UnitIcon Icon;

	[SerializeField]
	private AnimationCurve BlinkCurve;

    private bool renderersEnabled = true;

	/// <summary>
	/// Shared by all instances and looked up on the first SetColor call. -1 means it has not been
	/// looked up yet.
	/// </summary>
	private static int ColorId = -1;

	/// <summary>
	/// Current fade level from 0 to 1. Starting at 0.01 means a hidden object's first Update clamps
	/// it to 0, and SetColor then turns its renderers off.
	/// </summary>
	protected float alpha = 0.01f;

	/// <summary>
	/// Created on the first visible SetColor, one block per renderer, with the same indices as
	/// initialColors.
	/// </summary>
	private List<MaterialPropertyBlock> propertyBlocks;

	/// <summary>
	/// Shared-material colors captured at that first SetColor. Each requested color is multiplied
	/// by the matching entry.
	/// </summary>
	[NonSerialized]
	private List<Color> initialColors;

    /// <summary>
    /// Filled by Initialize from Renderers, index for index, so ToggleShadowCasting can restore
    /// each renderer's own mode.
    /// </summary>
    private List<ShadowCastingMode> shadowCastModes = new List<ShadowCastingMode>();

	public int Index { get; set; }

	public int GridX { get; set; }

	public int GridY { get; set; }

	public Vector3 GridWorldPosition3D => Battle.grid.GetCellBy2DCoords(GridX, GridY).PositionWorldSpace3D;

	public Vector3 GridWorldPosition2D => CellData.GetCellWorldPos2D(GridX, GridY);

	public bool IsVisible { get; protected set; }

	public bool Disappeared { get; private set; }

	/// <summary>
	/// True only when the object is outside a safe zone, has not disappeared and is not being
	/// carried. BlocksCell below applies the same rule but is a separate virtual, so subclasses can
	/// change one without the other.
	/// </summary>
	public virtual bool IsActiveOnGround
	{
		get
		{
			bool isActiveOnGround = !IsInSafeZone;
			if (Disappeared)
			{
				isActiveOnGround = false;
			}
			else if (IsBeingCarried)
			{
				isActiveOnGround = false;
			}
			return isActiveOnGround;
		}
	}

	public virtual bool BlocksCell
	{
		get
		{
			bool blocksCell = !IsInSafeZone;
			if (Disappeared)
			{
				blocksCell = false;
			}
			else if (IsBeingCarried)
			{
				blocksCell = false;
			}
			return blocksCell;
		}
	}

	/// <summary>
	/// An object that is off the ground never stops a unit. An active one allows stopping only
	/// during the player phase and only while it is not visible.
	/// </summary>
	public virtual bool CanUnitStopOnCell
	{
		get
		{
			bool result;
			if (IsActiveOnGround)
			{
				result = Battle.PhaseController.PlayerPhase.IsActive && !IsVisible;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}

	public virtual bool CanEnterSafeZone
	{
		get
		{
			bool result;
			if (IsInSafeZone)
			{
				result = false;
			}
			else if (Disappeared)
			{
				result = false;
			}
			else if (IsBeingCarried)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}

	public bool IsInSafeZone { get; private set; }

	public virtual bool CanBePickedUp => false;

	public bool IsBeingCarried
	{
		get;
		set;
	}

	public TacticsUnit UnitCarryingThis
	{
		get;
		set;
	}

	public virtual string Name => null;

	public Battle Battle { get; private set; }

	protected virtual bool CanBeDisabledIfDisappeared => true;

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset, so the renderer list
	/// is rebuilt from the object's children.
	/// </summary>
	public virtual void Reset()
	{
		GetRenderers();
	}

	/// <summary>
	/// Shadow modes are read from the current Renderers list, so GetRenderers must already have
	/// filled it.
	/// </summary>
	protected virtual void Initialize(Battle battle)
	{
		Battle = battle;
		if (Icon != null)
		{
			Icon.Initialize(battle);
		}
        GetShadowState();
    }

	/// <summary>
	/// BlocksCell is read before IsInSafeZone is set, because afterwards it would always be false
	/// and the cell would never be released. The true argument matches the call LoadFromSavedState
	/// uses to clear an object's old cell.
	/// </summary>
	public void EnterSafeZone()
	{
		if (BlocksCell)
		{
			Battle.grid.ChangeCellStatus(GridX, GridY, true);
		}
		IsInSafeZone = true;
		Battle.grid.UpdateNeighborsAroundCell(GridX, GridY);
		Disappear();
		OnEnterSafeZone();
	}

	protected virtual void OnEnterSafeZone()
	{
	}

	/// <summary>
	/// BlocksCell is saved as its computed value. The carrier is stored by Index, with 0 when there
	/// is none, and only the yaw angle of the rotation is kept.
	/// </summary>
	public virtual void SaveState(TacticsObjectState state)
	{
		state.BlocksCell = BlocksCell;
		state.GridX = GridX;
		state.GridY = GridY;
		state.Rotation = base.transform.rotation.eulerAngles.y;
		state.IsVisible = IsVisible;
		state.Disappered = Disappeared;
		state.IsInSafeZone = IsInSafeZone;
		state.IsBeingCarried = IsBeingCarried;
		if (UnitCarryingThis != null)
		{
			state.UnitCarryingThisIndex = UnitCarryingThis.Index;
		}
		else
		{
			state.UnitCarryingThisIndex = 0;
		}
		UnitOverlayInfoManager.GetAllPermanentMarkers(base.transform, state.Markers);
	}

	/// <summary>
	/// The old cell is cleared using the current position and BlocksCell before any field is
	/// overwritten. Otherwise the object's previous cell would stay marked.
	/// </summary>
	public virtual void LoadFromSavedState(TacticsObjectState state)
	{
		if (BlocksCell)
		{
			Battle.grid.ChangeCellStatus(GridX, GridY, true);
			Battle.grid.UpdateNeighborsAroundCell(GridX, GridY);
		}
		GridX = state.GridX;
		GridY = state.GridY;
		base.transform.position = GridWorldPosition3D;
		base.transform.rotation = Quaternion.Euler(0f, state.Rotation, 0f);
		IsVisible = state.IsVisible;
		Disappeared = state.Disappered;
		IsBeingCarried = state.IsBeingCarried;
		if (IsBeingCarried)
		{
			// The carrier index points into Battleground.Objects, so that list must already be
			// filled with matching indices. The as-cast yields null if that entry is not a
			// TacticsUnit.
			TacticsObject obj = Battle.Battleground.Objects[state.UnitCarryingThisIndex];
			UnitCarryingThis = (obj as TacticsUnit);
		}
		else
		{
			UnitCarryingThis = null;
		}
		IsInSafeZone = state.IsInSafeZone;
		if (Disappeared)
		{
			alpha = 0f;
			base.gameObject.SetActive(false);
		}
		else
		{
			base.gameObject.SetActive(true);
			// Alpha jumps straight to 0 or 1 with no fade. At 0, SetColor turns the renderers off.
			alpha = ((!IsVisible) ? 0 : 1);
			SetColor(new Color(1f, 1f, 1f, alpha));
		}
		// The new cell is marked from the saved BlocksCell, not the value just recomputed from the
		// restored flags.
		if (state.BlocksCell)
		{
			Battle.grid.ChangeCellStatus(GridX, GridY, false);
			Battle.grid.UpdateNeighborsAroundCell(GridX, GridY);
		}
		UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(base.transform);
		for (int i = 0; i < state.Markers.Count; i++)
		{
			UnitOverlayInfoManager.AddPermanentMarker(base.transform, state.Markers[i], 0f);
		}
	}

	/// <summary>
	/// Zero alpha only turns the renderers off and returns, leaving the property blocks and the
	/// icon color unchanged. Otherwise the final color is the request times the initial color.
	/// Example: (1,1,1,0.5) times (0.8,0.2,0.2,1) gives (0.8,0.2,0.2,0.5). The lists are built
	/// once, sized to Renderers at that time.
	/// </summary>
	public void SetColor(Color color)
	{
		if (color.a == 0f)
		{
			ToggleRenderers(false);
			return;
		}
		ToggleRenderers(true);
		if (propertyBlocks == null)
		{
			if (ColorId == -1)
			{
				ColorId = Shader.PropertyToID("_Color");
			}
			propertyBlocks = new List<MaterialPropertyBlock>();
			initialColors = new List<Color>();
			for (int i = 0; i < Renderers.Count; i++)
			{
				Material sharedMaterial = Renderers[i].sharedMaterial;
				Color color2 = sharedMaterial.color;
				initialColors.Add(color2);
				propertyBlocks.Add(new MaterialPropertyBlock());
			}
		}
		try
		{
			for (int j = 0; j < Renderers.Count; j++)
			{
				propertyBlocks[j].SetColor(ColorId, color * initialColors[j]);
				Renderers[j].SetPropertyBlock(propertyBlocks[j]);
			}
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
		if (Icon != null)
		{
			Icon.SetColor(color);
		}
	}

	public void SetAlphaToZero()
	{
		alpha = 0f;
		SetColor(new Color(1f, 1f, 1f, alpha));
	}

	/// <summary>
	/// The cached flag starts as true, and the early return skips the work when the state is
	/// unchanged.
	/// </summary>
	private void ToggleRenderers(bool value)
	{
		if (renderersEnabled == value)
		{
			return;
		}

        renderersEnabled = value;

		for (int i = 0; i < Renderers.Count; i++)
		{
			Renderers[i].enabled = value;
		}

		if (Icon != null)
		{
			Icon.RendererEnabled = value;
		}
	}

	/// <summary>
	/// Only sets the flag and removes markers. Update then fades the object out and deactivates it.
	/// </summary>
	public void Disappear()
	{
		Disappeared = true;
		UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(base.transform);
		OnDisappear();
	}

	protected virtual void OnDisappear()
	{
	}

	/// <summary>
	/// Straight-line distance in cells. For example, (0,0) to (3,4) is 5, and one diagonal step
	/// counts as about 1.41.
	/// </summary>
	public float GetCellDistanceTo(TacticsObject obj)
	{
		return Vector2.Distance(new Vector2(GridX, GridY), new Vector2(obj.GridX, obj.GridY));
	}

	/// <summary>
	/// Includes inactive children. Renderers whose name contains "glass_piece", or whose
	/// grandparent is named "helmet_animation", are left out, and only mesh and skinned mesh
	/// renderers are kept.
	/// </summary>
	[ContextMenu("GetRenderers")]
	protected void GetRenderers()
	{
		Renderers.Clear();
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in componentsInChildren)
		{
			if (renderer.name.Contains("glass_piece")
				|| (renderer.transform.parent != null && renderer.transform.parent.parent != null && renderer.transform.parent.parent.name == "helmet_animation"))
            {
                continue;
            }
			else if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer)
			{
				Renderers.Add(renderer);
			}
		}
	}

	/// <summary>
	/// A coroutine that lasts about two seconds, since time rises at half of deltaTime until it
	/// reaches 1. Each frame the outline alpha comes from BlinkCurve at that time.
	/// </summary>
	public IEnumerator ShowBlinkingOutline(Color color)
	{
		color.a = 0f;
		OutlineEffect outline = OutlineEffectManager.SetOutline(base.gameObject, null, color, true);
		float time = 0f;
		while (time < 1f)
		{
			yield return null;
			time += Time.deltaTime * 0.5f;
			color.a = BlinkCurve.Evaluate(time);
			outline.Color = color;
		}
		outline.ClearOutline();
		yield return 0;
	}

	/// <summary>
	/// Does nothing before Initialize. Shadows return to their recorded modes only when the cell's
	/// room id is 0 and are turned off otherwise.
	/// </summary>
	public void OnObjectMoved()
	{
		if (Battle == null)
		{
			return;
		}
		int cellIndex = Battle.grid.GetCellIndex(GridX, GridY);
		int roomId = Battle.grid.CellRoomIds[cellIndex];
		ToggleShadowCasting(roomId == 0);
	}

	protected virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Alpha changes by 2 per second, so a full fade takes 0.5 s. Example: 0.5 with deltaTime 0.1
	/// becomes 0.7. SetColor runs only when alpha changes, and the GameObject is deactivated only
	/// after it has fully faded and the subclass allows it.
	/// </summary>
	private void Update()
	{
		OnUpdate();
		float a = alpha;
		if (IsVisible && !Disappeared)
		{
			a = Mathf.Clamp01(alpha + Time.deltaTime * 2f);
		}
		else
		{
			a = Mathf.Clamp01(alpha - Time.deltaTime * 2f);
		}
		if (a != alpha)
		{
			alpha = a;
			SetColor(new Color(1f, 1f, 1f, alpha));
		}
		if (Disappeared && alpha <= 0f && CanBeDisabledIfDisappeared)
		{
			base.gameObject.SetActive(false);
		}
	}

    private void GetShadowState()
    {
        foreach(var renderer in Renderers)
        {
            shadowCastModes.Add(renderer.shadowCastingMode);
        }
    }

    private void ToggleShadowCasting(bool shadow)
    {
        for(int i=0; i < Renderers.Count; i++)
        {
            Renderers[i].shadowCastingMode = shadow ? shadowCastModes[i] : ShadowCastingMode.Off;
        }
    }

	/// <summary>
	/// Editor-only helper. Renderers is replaced by the single combined skinned renderer, so any
	/// non-skinned renderers drop out of the list.
	/// </summary>
	[ContextMenu("Combine Meshes")]
	private void CombineMeshes()
	{
		var renderers = new List<SkinnedMeshRenderer>();
		for (var i = 0; i < Renderers.Count; i++)
		{
			if (Renderers[i] is SkinnedMeshRenderer renderer)
			{
				renderers.Add(renderer);
			}
		}
		var combined = SkinnedMeshCombine.Combine(renderers, transform);
		Renderers = new List<Renderer> { combined };
	}

	/// <summary>
	/// Only marks the object visible. Update then fades it in over the next frames.
	/// </summary>
	[ContextMenu("Fade In")]
	public void FadeIn()
	{
		IsVisible = true;
	}
}
