/*
 * Holds the live state of one tactics map: every placed object, sorted into lists by kind as it is
 * added, plus the grid, doors, windows, roofs, room lights and fog of war passed in by the owning
 * Battle. Placing, moving, pushing and removing objects keeps grid cell passability and neighbour
 * links in step with where blocking objects stand. Vision, hearing, shooting and throwing queries
 * cast grid rays and judge each crossed edge by its edge type and cover type. Many queries write
 * into shared list fields and return them, so a returned list is valid only until the next call
 * that reuses that buffer. Saving and loading walk the same lists in the same order, so list
 * counts and order must match between the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Battleground
{
	/// <summary>
	/// Objects in the order AddObject received them; each object's Index is its position here, and
	/// the cell lookups below scan this list linearly.
	/// </summary>
	public List<TacticsObject> Objects { get; private set; } = new List<TacticsObject>();

	/// <summary>
	/// Every added unit of any kind; Enemies, Cops and Civilians are subsets that AddObject fills
	/// at the same time.
	/// </summary>
	public List<TacticsUnit> Units { get; private set; } = new List<TacticsUnit>();

	public List<TacticsUnit> Enemies { get; private set; } = new List<TacticsUnit>();

	public List<TacticsUnit> Cops { get; private set; } = new List<TacticsUnit>();

	/// <summary>
	/// Filled only with hostages that were not sent straight into an active safe zone on arrival;
	/// Bombs and Traps follow the same rule.
	/// </summary>
	public List<Hostage> Hostages { get; private set; } = new List<Hostage>();

	public List<TacticsBomb> Bombs { get; private set; } = new List<TacticsBomb>();

	public List<TacticsLootBox> LootBoxes { get; private set; } = new List<TacticsLootBox>();

	public List<TacticsTrap> Traps { get; private set; } = new List<TacticsTrap>();

	public List<Civilian> Civilians { get; private set; } = new List<Civilian>();

	public List<TacticsLootable> Lootables { get; private set; } = new List<TacticsLootable>();

	public List<TacticsSwitch> Switches { get; private set; } = new List<TacticsSwitch>();

	/// <summary>
	/// Unlike the other lists this one has a public setter, so callers can replace the list
	/// instance itself.
	/// </summary>
	public List<TacticsHordeLoot> HordeLoot { get; set; } = new List<TacticsHordeLoot>();

	public BattleGrid Grid { get; private set; }

	/// <summary>
	/// The owning battle, used here for the phase controller, alarm state and start data.
	/// </summary>
	private Battle battle;

	/// <summary>
	/// Indexed from zero, while roof ids and the grid's roof-area values count from one, with zero
	/// meaning no roof.
	/// </summary>
	private TacticsRoof[] roofs;

	private TacticsRoomLighting roomLighting;

	private GridRayCaster rayCaster;

	/// <summary>
	/// Keyed by grid edge index; a direct index lookup throws when no door sits on that edge.
	/// </summary>
	private Dictionary<int, TacticsDoor> doors;

	/// <summary>
	/// Keyed by grid edge index, like doors.
	/// </summary>
	private Dictionary<int, TacticsDoorWindow> windows;

	public PathFinder PathFinder { get; private set; }

	public CoverSystem CoverSystem { get; private set; }

	/// <summary>
	/// Scratch buffer that most ray casts in this class fill; each cast overwrites it, so a caller
	/// must finish reading it before casting again.
	/// </summary>
	private List<int> rayCastEdges = new List<int>();

	/// <summary>
	/// Receives the cells the grid turned on, so objects standing there can be pushed aside.
	/// </summary>
	private List<CellData> cellToggleList = new List<CellData>();

	/// <summary>
	/// Scratch list for GetObjectInCell, cleared at the start of each call.
	/// </summary>
	private List<TacticsObject> tempObjects = new List<TacticsObject>();

	/// <summary>
	/// Returned by UpdateObjectVisibility and overwritten on its next call.
	/// </summary>
	private List<TacticsObject> newVisibleObjects = new List<TacticsObject>();

	/// <summary>
	/// Used when no exclusion list is passed, so the Contains checks need no null test.
	/// </summary>
	private List<TacticsObject> emptyExcludingObjectList = new List<TacticsObject>();

	/// <summary>
	/// Result buffers for the door and window queries; each query clears and refills its own buffer
	/// and returns it.
	/// </summary>
	private List<GameObject> interactiveDoorsWindows = new List<GameObject>();

	private List<GameObject> doorsWindows = new List<GameObject>();

	private List<int> doorsWindowsInidices = new List<int>();

	/// <summary>
	/// Ray buffer kept apart from rayCastEdges for CopCanSee.
	/// </summary>
	private List<int> copCanSeeEdges = new List<int>();

	/// <summary>
	/// Path buffer for path finder searches whose path is not kept after the call.
	/// </summary>
	private List<CellData> path = new List<CellData>();

	/// <summary>
	/// Shared by the three GetOpponentsThat... queries, so one call's result is replaced by the
	/// next.
	/// </summary>
	private List<TacticsUnit> tempUnitList = new List<TacticsUnit>();

	/// <summary>
	/// Filled by GetCoversAroundCell with the cover-bearing sides of a target cell.
	/// </summary>
	private List<int> edgesAroundCell = new List<int>();

	/// <summary>
	/// Edges found to stop a shot or throw; DoTargeting and CheckThrowing clear and refill it, and
	/// CanThrowTo reads it right after CheckThrowing.
	/// </summary>
	private List<int> shootingBlockages = new List<int>();

	/// <summary>
	/// Receives the cells a unit can lean out to from behind a cover edge; the shooting code tries
	/// at most the first two.
	/// </summary>
	private List<CoverOpening> shootingOpenings = new List<CoverOpening>();

	/// <summary>
	/// Result buffer of GetOpponents.
	/// </summary>
	private List<TacticsUnit> opponents = new List<TacticsUnit>();

	/// <summary>
	/// Cover scratch object with no owning unit, recomputed for a what-if position through
	/// UpdateForPosition before each use.
	/// </summary>
	private UnitCover unitTempCover;
	/// <summary>
	/// Kind of unit the grid was last prepared for; it starts false, so the first time a cop is
	/// prepared the enemy-zone cells are toggled.
	/// </summary>
	private bool lastUnitWasCop;
	/// <summary>
	/// Largest distance, as DistanceToEdge measures it, from which a viewer can see through an open
	/// window; open doors allow 2.
	/// </summary>
	private const int MinDistanceToSeeThroughOpenWindows = 1;
	private const int MinDistanceToSeeThroughOpenDoors = 2;

	/// <summary>
	/// Counts every bomb whose IsDefused is false; IsExploded plays no part in this count.
	/// </summary>
	public int ActiveBombs
	{
		get
		{
			int count = 0;
			for (int i = 0; i < Bombs.Count; i++)
			{
				if (!Bombs[i].IsDefused)
				{
					count++;
				}
			}
			return count;
		}
	}
	public int ExplodedBombs
	{
		get
		{
			int count = 0;
			for (int i = 0; i < Bombs.Count; i++)
			{
				if (Bombs[i].IsExploded)
				{
					count++;
				}
			}
			return count;
		}
	}

	public TacticsFogOfWar FogOfWar { get; private set; }

	/// <summary>
	/// HostagesKilled plus HostagesAlive equals Hostages.Count, since both test only IsDead.
	/// </summary>
	public int HostagesKilled
	{
		get
		{
			int count = 0;
			for (int i = 0; i < Hostages.Count; i++)
			{
				if (Hostages[i].IsDead)
				{
					count++;
				}
			}
			return count;
		}
	}

	public int HostagesAlive
	{
		get
		{
			int count = 0;
			for (int i = 0; i < Hostages.Count; i++)
			{
				if (!Hostages[i].IsDead)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// False as soon as any hostage is dead; otherwise false while any unit of the enemy phase
	/// marked to kill hostages is still alive, not arrested and not wounded in the hand or torso.
	/// </summary>
	public bool HostagesAreSecure
	{
		get
		{
			if (HostagesKilled > 0)
			{
				return false;
			}
			// Walks the enemy phase's units rather than the Enemies list, casting each to Enemy.
			for (int i = 0; i < battle.PhaseController.EnemyPhase.UnitsCount; i++)
			{
				Enemy enemy = battle.PhaseController.EnemyPhase[i] as Enemy;
				if (enemy.KillsHostage && !enemy.IsDead && !enemy.IsArrested && enemy.Injury != InjuryBodyParts.Hand && enemy.Injury != InjuryBodyParts.Torso)
				{
					return false;
				}
			}
			return true;
		}
	}
	/// <summary>
	/// Both safe-zone flags start true in the constructor and are written and read back by
	/// SaveState and LoadFromSavedState; IsActiveSafeZone checks them per content type.
	/// </summary>
	public bool CanUseSafeZone { get; set; }

	public bool CanUseSpecialSafeZone { get; set; }

	/// <summary>
	/// Only stored here and carried through save and load.
	/// </summary>
	public bool AnyCopCanExitThroughSafeZone { get; set; }

	/// <summary>
	/// Fog of war and room lighting receive this instance while PathFinder, the ray caster and
	/// CoverSystem are still null, since those are created afterwards.
	/// </summary>
	public Battleground(Battle battle, BattleGrid grid, TacticsRoof[] roofs, Dictionary<int, TacticsDoor> doors, Dictionary<int, TacticsDoorWindow> windows, TacticsFogOfWar fogOfWar, TacticsRoomLighting roomLighting)
	{
		this.battle = battle;
		Grid = grid;
		this.roofs = roofs;
		this.doors = doors;
		this.windows = windows;
		FogOfWar = fogOfWar;
		fogOfWar.Initialize(battle, this);
		this.roomLighting = roomLighting;
		roomLighting.Initialize(this);
		CanUseSafeZone = (CanUseSpecialSafeZone = true);
		PathFinder = new PathFinder(grid);
		rayCaster = new GridRayCaster(grid);
		// Scratch cover with no owning unit, reused by the what-if targeting queries.
		unitTempCover = new UnitCover(null, battle);
		CoverSystem = new CoverSystem(this);
	}

	/// <summary>
	/// Registers an object and files it into the list for its kind. Units get cover computed on
	/// arrival and, unless civilian, switch to a half-cover pose facing the suggested direction.
	/// Blocking objects make their cell impassable and rebuild neighbour links, and OnObjectMoved
	/// runs last, once the grid reflects the object.
	/// </summary>
	public void AddObject(TacticsObject obj)
	{
		// The index equals the object's position in Objects, so the first object added gets 0.
		obj.Index = Objects.Count;
		Objects.Add(obj);
		CellData cellBy2DCoords = Grid.GetCellBy2DCoords(obj.GridX, obj.GridY);
		if (obj is TacticsUnit)
		{
			Enemy enemy;
			if ((enemy = (obj as Enemy)) != null)
			{
				Enemies.Add(enemy);
			}
			else if (obj is Cop)
			{
				Cops.Add(obj as Cop);
			}
			else if (obj is Civilian)
			{
				Civilians.Add(obj as Civilian);
			}
			TacticsUnit unit;
			Units.Add(unit = obj as TacticsUnit);
			unit.Cover.Update();
			if (unit.Cover.IsInHalfCover && !(unit is Civilian))
			{
				unit.AnimationLibrary.ChangeCover(true, new Vector3?(unit.Cover.SuggestedDirection), null);
			}
		}
		else if (obj is TacticsLootBox && !(obj as TacticsLootBox).IsDamaged)
		{
			// Damaged loot boxes are not listed at all, and the Contains check keeps a box added
			// twice from appearing twice.
			TacticsLootBox tacticsLootBox = obj as TacticsLootBox;
			if (!LootBoxes.Contains(tacticsLootBox))
			{
				LootBoxes.Add(tacticsLootBox);
			}
		}
		else
		{
			TacticsHordeLoot tacticsHordeLoot;
			if ((tacticsHordeLoot = (obj as TacticsHordeLoot)) != null)
			{
				HordeLoot.Add(tacticsHordeLoot);
			}
		}
		// The safe-zone check comes before the hostage, bomb and trap lists, so an object that
		// enters the zone here never lands in any of those lists.
		if (IsActiveSafeZone(cellBy2DCoords.PositionX, cellBy2DCoords.PositionY) && obj.CanEnterSafeZone)
		{
			obj.EnterSafeZone();
		}
		else if (obj is Hostage)
		{
			Hostages.Add(obj as Hostage);
		}
		else if (obj is TacticsBomb)
		{
			Bombs.Add(obj as TacticsBomb);
		}
		else if (obj is TacticsTrap)
		{
			Traps.Add(obj as TacticsTrap);
		}
		if (obj.BlocksCell)
		{
			Grid.ChangeCellStatus(obj.GridX, obj.GridY, false);
			Grid.UpdateNeighborsAroundCell(obj.GridX, obj.GridY);
		}
		obj.OnObjectMoved();
	}

	/// <summary>
	/// Updates grid coordinates and, for units only, moves cell blocking and recomputes cover; for
	/// non-unit objects grid passability is left as it was. A move to the current cell returns at
	/// once, without calling OnObjectMoved.
	/// </summary>
	public void MoveObjectToNewCell(TacticsObject obj, int newX, int newY)
	{
		if (obj.GridX == newX && obj.GridY == newY)
		{
			return;
		}
		int oldX = obj.GridX;
		int oldY = obj.GridY;
		obj.GridX = newX;
		obj.GridY = newY;
		if (obj is TacticsUnit)
		{
			if (obj.BlocksCell)
			{
				// The old cell is freed before the new one is blocked, and neighbour links are
				// then rebuilt around both cells.
				Grid.ChangeCellStatus(oldX, oldY, true);
				Grid.ChangeCellStatus(newX, newY, false);
				Grid.UpdateNeighborsAroundCell(oldX, oldY);
				Grid.UpdateNeighborsAroundCell(newX, newY);
			}
			(obj as TacticsUnit).Cover.Update();
		}
		obj.OnObjectMoved();
	}

	/// <summary>
	/// Turns on the toggled cells of a group on the grid, then pushes any object standing on one of
	/// those cells to a free neighbour.
	/// </summary>
	public void TurnOnToggledCellsAndEdges(int groupId = 0)
	{
		Grid.TurnOnToggledCellsAndEdges(groupId, true, cellToggleList);
		foreach (CellData cell in cellToggleList)
		{
			PushObjectsOutOfCell(cell.PositionX, cell.PositionY);
		}
	}

	public void TurnOffToggledCellsAndEdges(int groupId = 0)
	{
		Grid.TurnOffToggledCellsAndEdges(groupId, true);
	}

	/// <summary>
	/// Repeats until the cell holds no active object, moving one object per pass. When an object
	/// has nowhere to go the loop stops, since that object would stay in the cell and be picked
	/// again on every later pass.
	/// </summary>
	private void PushObjectsOutOfCell(int x, int y)
	{
		TacticsObject tacticsObject;
		do
		{
			tacticsObject = GetObjectInCell(x, y);
			if (tacticsObject != null && !PusObjectOutOfCell(tacticsObject))
			{
				break;
			}
		}
		while (tacticsObject != null);
	}

	/// <summary>
	/// Tries the neighbours in a fixed order: the cells at x - 1 with y, y - 1 and y + 1, then the
	/// same three at x + 1, then (x, y - 1) and (x, y + 1). For an object at (5,5) with (4,5) taken
	/// and (4,4) free, it moves to (4,4). Logs an error and returns false when all eight fail.
	/// </summary>
	private bool PusObjectOutOfCell(TacticsObject obj)
	{
		if (MoveToCellIfPossible(obj, -1, 0))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, -1, -1))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, -1, 1))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, 1, 0))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, 1, -1))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, 1, 1))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, 0, -1))
		{
			return true;
		}
		if (MoveToCellIfPossible(obj, 0, 1))
		{
			return true;
		}
		Debug.LogError("Couldn't push the obejct to a good location.");
		return false;
	}

	/// <summary>
	/// Yields the objects in the two cells an edge separates; an index of -1 yields nothing. An S
	/// edge at (X,Y) lies between cells (X,Y) and (X,Y-1), any other edge between (X,Y) and
	/// (X-1,Y). At most two objects come out, since GetObjectInCell returns one per cell.
	/// </summary>
	public IEnumerable<TacticsObject> GetObjectsAroundIndex(int edgeIndex)
	{
		if (edgeIndex == -1)
		{
			yield break;
		}
		EdgePosition edge = Grid.GetEdgeByIndex(edgeIndex);
		if (edge.Direction == EdgeDirection.S)
		{
			CellData cellSOuth = Grid.GetCellBy2DCoords(edge.X, edge.Y);
			if (cellSOuth != null)
			{
				TacticsObject objectSOuth = GetObjectInCell(cellSOuth.PositionX, cellSOuth.PositionY);
				if (objectSOuth != null)
				{
					yield return objectSOuth;
				}
			}
			CellData cellNorth = Grid.GetCellBy2DCoords(edge.X, edge.Y - 1);
			if (cellNorth != null)
			{
				TacticsObject objectN = GetObjectInCell(cellNorth.PositionX, cellNorth.PositionY);
				if (objectN != null)
				{
					yield return objectN;
				}
			}
		}
		else
		{
			CellData cellEast = Grid.GetCellBy2DCoords(edge.X, edge.Y);
			if (cellEast != null)
			{
				TacticsObject objectE = GetObjectInCell(cellEast.PositionX, cellEast.PositionY);
				if (objectE != null)
				{
					yield return objectE;
				}
			}
			CellData cellWest = Grid.GetCellBy2DCoords(edge.X - 1, edge.Y);
			// The west cell is yielded only when the fog of war shows it; the other three cells
			// have no such test.
			if (cellWest != null && FogOfWar.IsCellVisible(cellWest.PositionX, cellWest.PositionY))
			{
				TacticsObject objectW = GetObjectInCell(cellWest.PositionX, cellWest.PositionY);
				if (objectW != null)
				{
					yield return objectW;
				}
			}
		}
	}

	/// <summary>
	/// The target cell must hold no active object, exist and be passable. Units move through
	/// TeleportToNewCell so their own move handling runs; other objects go through
	/// MoveObjectToNewCell.
	/// </summary>
	private bool MoveToCellIfPossible(TacticsObject obj, int offsetX, int offsetY)
	{
		int cellX = obj.GridX + offsetX;
		int cellY = obj.GridY + offsetY;
		if (GetObjectInCell(cellX, cellY) != null)
		{
			return false;
		}
		if (Grid.GetCellBy2DCoords(cellX, cellY) == null || !Grid.GetCellBy2DCoords(cellX, cellY).IsPassable)
		{
			return false;
		}
		TacticsUnit tacticsUnit;
		if ((tacticsUnit = (obj as TacticsUnit)) != null)
		{
			tacticsUnit.TeleportToNewCell(cellX, cellY);
		}
		else
		{
			MoveObjectToNewCell(obj, cellX, cellY);
		}
		return true;
	}

	/// <summary>
	/// Frees the cell of a blocking object taken off the ground; OnObjectPutBack does the reverse.
	/// </summary>
	public void OnObjectRemovedFromGround(TacticsObject obj)
	{
		if (obj.BlocksCell)
		{
			Grid.ChangeCellStatus(obj.GridX, obj.GridY, true);
			Grid.UpdateNeighborsAroundCell(obj.GridX, obj.GridY);
		}
	}

	/// <summary>
	/// Blocks the cell again, then either sends the object into an active safe zone or, for units,
	/// recomputes cover; a unit that enters the safe zone here skips the cover update.
	/// </summary>
	public void OnObjectPutBack(TacticsObject obj)
	{
		if (obj.BlocksCell)
		{
			Grid.ChangeCellStatus(obj.GridX, obj.GridY, false);
			Grid.UpdateNeighborsAroundCell(obj.GridX, obj.GridY);
		}
		if (obj.CanEnterSafeZone && IsActiveSafeZone(obj.GridX, obj.GridY))
		{
			obj.EnterSafeZone();
			return;
		}
		TacticsUnit unit;
		if ((unit = (obj as TacticsUnit)) != null)
		{
			unit.Cover.Update();
		}
	}

	/// <summary>
	/// Writes each list into the state in list order, clearing the state's lists first so a
	/// repeated save does not append to old data. Doors and windows are stored in dictionary
	/// enumeration order, and bombs only as their defused flag.
	/// </summary>
	public void SaveState(TacticsSaveState state)
	{
		FogOfWar.SaveState(state);
		state.Civilians.Clear();
		foreach (Civilian civilian in Civilians)
		{
			CivilianState civilianState = new CivilianState();
			civilian.SaveState(civilianState);
			state.Civilians.Add(civilianState);
		}
		state.Hostages.Clear();
		foreach (Hostage hostage in Hostages)
		{
			HostageState hostageState = new HostageState();
			hostage.SaveState(hostageState);
			state.Hostages.Add(hostageState);
		}
		state.LootBoxes.Clear();
		foreach (TacticsLootBox lootBox in LootBoxes)
		{
			LootBoxState lootBoxState = new LootBoxState();
			lootBox.SaveState(lootBoxState);
			state.LootBoxes.Add(lootBoxState);
		}
		state.LootableObjects.Clear();
		foreach (TacticsLootable lootable in Lootables)
		{
			LootableObjectState lootableObjectState = new LootableObjectState();
			lootable.SaveState(lootableObjectState);
			state.LootableObjects.Add(lootableObjectState);
		}
		state.Switches.Clear();
		foreach (TacticsSwitch @switch in Switches)
		{
			SwitchState switchState = new SwitchState();
			@switch.SaveState(switchState);
			state.Switches.Add(switchState);
		}
		state.Doors.Clear();
		foreach (KeyValuePair<int, TacticsDoor> door in doors)
		{
			state.Doors.Add(door.Value.State);
		}
		state.Windows.Clear();
		foreach (KeyValuePair<int, TacticsDoorWindow> window in windows)
		{
			state.Windows.Add(window.Value.State);
		}
		state.BombsDefused.Clear();
		foreach (TacticsBomb bomb in Bombs)
		{
			state.BombsDefused.Add(bomb.IsDefused);
		}
		state.CanUseSafeZone = CanUseSafeZone;
		state.CanUseSpecialSafeZone = CanUseSpecialSafeZone;
		state.AnyCopCanExitThroughSafeZone = AnyCopCanExitThroughSafeZone;
	}

	/// <summary>
	/// Restores entries by position, so each list must be in the order it had when saved.
	/// Civilians, hostages, loot boxes, switches, doors and windows index the saved lists with no
	/// bound, so a saved list shorter than the live one throws; lootables and bombs stop at the
	/// shorter of the two.
	/// </summary>
	public void LoadFromSavedState(TacticsSaveState state)
	{
		FogOfWar.LoadFromSavedState(state);
		for (int i = 0; i < Civilians.Count; i++)
		{
			Civilians[i].LoadFromSavedState(state.Civilians[i]);
		}
		for (int j = 0; j < Hostages.Count; j++)
		{
			Hostages[j].LoadFromSavedState(state.Hostages[j]);
		}
		for (int k = 0; k < LootBoxes.Count; k++)
		{
			LootBoxes[k].LoadFromSavedState(state.LootBoxes[k]);
		}
		for (int l = 0; l < Lootables.Count && l < state.LootableObjects.Count; l++)
		{
			Lootables[l].LoadFromSavedState(state.LootableObjects[l]);
		}
		for (int m = 0; m < Switches.Count; m++)
		{
			Switches[m].LoadFromSaveState(state.Switches[m]);
		}
		int doorIndex = 0;
		foreach (KeyValuePair<int, TacticsDoor> door in doors)
		{
			door.Value.LoadState(state.Doors[doorIndex]);
			doorIndex++;
		}
		int windowIndex = 0;
		foreach (KeyValuePair<int, TacticsDoorWindow> window in windows)
		{
			window.Value.LoadState(Grid, state.Windows[windowIndex]);
			windowIndex++;
		}
		for (int n = 0; n < Bombs.Count && n < state.BombsDefused.Count; n++)
		{
			Bombs[n].LoadFromSavedState(state.BombsDefused[n]);
		}
		CanUseSafeZone = state.CanUseSafeZone;
		CanUseSpecialSafeZone = state.CanUseSpecialSafeZone;
		AnyCopCanExitThroughSafeZone = state.AnyCopCanExitThroughSafeZone;
		// Runs after every restore so fog of war, lights and visibility are rebuilt from the
		// loaded state.
		UpdateAll();
		// Prepares the grid for the player's selected unit, going through battle.Battleground
		// rather than this instance.
		battle.Battleground.UpdateGridForCharacter(battle.PhaseController.PlayerPhase.SelectedUnit);
	}

	/// <summary>
	/// Every passability change in this class is followed by UpdateNeighborsAroundCell on the same
	/// cell.
	/// </summary>
	public void MakeCellPassable(int x, int y)
	{
		Grid.ChangeCellStatus(x, y, true);
		Grid.UpdateNeighborsAroundCell(x, y);
	}

	/// <summary>
	/// Stairs cells never allow stopping. Otherwise the first object in Objects standing on the
	/// cell decides, whether it is active on the ground or not, and an empty cell allows it. The
	/// cell must exist, since its height is read with no null check.
	/// </summary>
	public bool CanUnitStopOnCell(int x, int y)
	{
		if (Grid.GetCellBy2DCoords(x, y).Height == CellHeights.Stairs)
		{
			return false;
		}
		for (int i = 0; i < Objects.Count; i++)
		{
			TacticsObject tacticsObject = Objects[i];
			if (tacticsObject.GridX == x && tacticsObject.GridY == y)
			{
				return tacticsObject.CanUnitStopOnCell;
			}
		}
		return true;
	}

	/// <summary>
	/// Same rule, but the asking unit itself is skipped, so a unit is not barred from the cell it
	/// already stands on.
	/// </summary>
	public bool CanUnitStopOnCell(TacticsUnit unit, int x, int y)
	{
		if (Grid.GetCellBy2DCoords(x, y).Height == CellHeights.Stairs)
		{
			return false;
		}
		for (int i = 0; i < Objects.Count; i++)
		{
			TacticsObject tacticsObject = Objects[i];
			if (tacticsObject != unit && tacticsObject.GridX == x && tacticsObject.GridY == y)
			{
				return tacticsObject.CanUnitStopOnCell;
			}
		}
		return true;
	}

	/// <summary>
	/// Only objects active on the ground count. A single match is returned as is, several are
	/// narrowed by ChooseAppropriateObject, and none gives null.
	/// </summary>
	public TacticsObject GetObjectInCell(int x, int y)
	{
		tempObjects.Clear();
		for (int i = 0; i < Objects.Count; i++)
		{
			TacticsObject tacticsObject = Objects[i];
			if (tacticsObject.IsActiveOnGround && tacticsObject.GridX == x && tacticsObject.GridY == y)
			{
				tempObjects.Add(tacticsObject);
			}
		}
		if (tempObjects.Count > 1)
		{
			return ChooseAppropriateObject(tempObjects);
		}
		if (tempObjects.Count == 1)
		{
			return tempObjects[0];
		}
		return null;
	}

	/// <summary>
	/// Picks one object from a crowded cell. The first pass takes the first living cop or enemy not
	/// wounded in the torso, the second pass the first living cop or enemy at all, and failing both
	/// the first object in list order. For a cell holding a dead enemy, a torso-wounded cop and a
	/// loot box in that order, the cop is chosen in the second pass.
	/// </summary>
	private TacticsObject ChooseAppropriateObject(List<TacticsObject> objectsInCell)
	{
		for (int i = 0; i < objectsInCell.Count; i++)
		{
			TacticsObject tacticsObject = objectsInCell[i];
			Cop cop;
			if ((cop = (tacticsObject as Cop)) != null && !cop.IsDead && cop.Injury != InjuryBodyParts.Torso)
			{
				return tacticsObject;
			}
			Enemy enemy;
			if ((enemy = (tacticsObject as Enemy)) != null && !enemy.IsDead && enemy.Injury != InjuryBodyParts.Torso)
			{
				return tacticsObject;
			}
		}
		for (int j = 0; j < objectsInCell.Count; j++)
		{
			TacticsObject tacticsObject = objectsInCell[j];
			Cop cop;
			if ((cop = (tacticsObject as Cop)) != null && !cop.IsDead)
			{
				return tacticsObject;
			}
			Enemy enemy;
			if ((enemy = (tacticsObject as Enemy)) != null && !enemy.IsDead)
			{
				return tacticsObject;
			}
		}
		return objectsInCell[0];
	}

	/// <summary>
	/// Prepares grid passability for the unit about to act. For a cop, an enemy cell blocks only
	/// when that enemy is visible or outlined, so paths may run through enemies the player cannot
	/// see; for any other unit every active blocking enemy blocks. A carrying unit passes
	/// ignoreContent as false to the grid update.
	/// </summary>
	public void UpdateGridForCharacter(TacticsUnit unit)
	{
		bool ignoreContent = true;
		if (unit.IsCarrying)
		{
			ignoreContent = false;
		}
		bool isCop = unit is Cop;
		if (isCop)
		{
			for (int i = 0; i < Enemies.Count; i++)
			{
				TacticsUnit tacticsUnit = Enemies[i];
				if (tacticsUnit.IsActiveOnGround && tacticsUnit.BlocksCell)
				{
					Grid.ChangeCellStatus(tacticsUnit.GridX, tacticsUnit.GridY, !tacticsUnit.IsVisible && tacticsUnit.OutlineCount == 0);
					Grid.UpdateNeighborsAroundCell(tacticsUnit.GridX, tacticsUnit.GridY);
				}
			}
		}
		else
		{
			for (int j = 0; j < Enemies.Count; j++)
			{
				TacticsUnit tacticsUnit = Enemies[j];
				if (tacticsUnit.IsActiveOnGround && tacticsUnit.BlocksCell)
				{
					Grid.ChangeCellStatus(tacticsUnit.GridX, tacticsUnit.GridY, false);
					Grid.UpdateNeighborsAroundCell(tacticsUnit.GridX, tacticsUnit.GridY);
				}
			}
		}
		// Enemy-zone cells are rewritten only when the unit kind differs from the last call:
		// closed for cops, and for others open unless a blocking object stands there. Selecting a
		// cop after a civilian closes them all; selecting a second cop leaves them as they are.
		if (isCop != lastUnitWasCop)
		{
			for (int k = 0; k < Grid.EnemyZoneCells.Count; k++)
			{
				CellData cellData = Grid.cells[Grid.EnemyZoneCells[k]];
				TacticsObject objectInCell = GetObjectInCell(cellData.PositionX, cellData.PositionY);
				bool isPassable = !isCop && (objectInCell == null || !objectInCell.BlocksCell);
				Grid.ChangeCellStatus(cellData.PositionX, cellData.PositionY, isPassable);
				Grid.UpdateNeighborsAroundCell(cellData.PositionX, cellData.PositionY);
			}
		}
		Grid.UpdateForCharacter(ignoreContent, false);
		lastUnitWasCop = isCop;
	}

	/// <summary>
	/// Called as a cop moves: refreshes roofs and, unless the cop is invisible, raises a quiet
	/// noise of range 1.5 cells and tells each conscious enemy about the cop. Returns the first
	/// active trap on the cop's cell, or null; traps are checked for invisible cops too.
	/// </summary>
	public TacticsTrap RegisterCopMovement(Cop cop)
	{
		UpdateAllRoofs();
		if (!cop.HasInvisibilityBuff)
		{
			RegisterNoise(cop.GridX, cop.GridY, NoiseTypes.Quiet, 1.5f);
			for (int i = 0; i < Enemies.Count; i++)
			{
				Enemy enemy = Enemies[i] as Enemy;
				if (enemy.IsConscious)
				{
					enemy.RegisterCop(cop);
				}
			}
		}
		for (int j = 0; j < Traps.Count; j++)
		{
			TacticsTrap tacticsTrap = Traps[j];
			if (tacticsTrap.IsActive && cop.GridX == tacticsTrap.GridX && cop.GridY == tacticsTrap.GridY)
			{
				return tacticsTrap;
			}
		}
		return null;
	}

	/// <summary>
	/// Full refresh: fog everywhere, every room light on, visibility with no cop and no exclusions,
	/// and then visible lootables and loot boxes are marked as spotted. Visibility is updated first
	/// because the spotted flags read IsVisible.
	/// </summary>
	public void UpdateAll()
	{
		FogOfWar.UpdateFogOfWarEverywhere();
		TurnAllLightsOn();
		UpdateObjectVisibility(null, null);
		foreach (TacticsLootable lootable in Lootables)
		{
			if (lootable.IsVisible)
			{
				lootable.HasBeenSpotted = true;
			}
		}
		foreach (TacticsLootBox lootBox in LootBoxes)
		{
			if (lootBox.IsVisible)
			{
				lootBox.HasBeenSpotted = true;
			}
		}
	}

	public void UpdateAllRoofs()
	{
		for (int i = 0; i < roofs.Length; i++)
		{
			UpdateRoof(i);
		}
	}

	/// <summary>
	/// Room ids run from 1 to MaxRoomId inclusive; 0 marks cells that belong to no room.
	/// </summary>
	public void TurnAllLightsOn()
	{
		for (int i = 1; i <= Grid.MaxRoomId; i++)
		{
			roomLighting.ChangeLight(i, true);
		}
	}

	/// <summary>
	/// Turns the room's light off and lets fog of war override that room; ResetRoomVisuals turns
	/// the light back on and restores the room's fog.
	/// </summary>
	public void OverrideRoomVisuals(int roomId)
	{
		roomLighting.ChangeLight(roomId, false);
		FogOfWar.OverrideRoomVisibility(roomId);
	}

	public void ResetRoomVisuals(int roomId)
	{
		roomLighting.ChangeLight(roomId, true);
		FogOfWar.RestRoomFogOfWar(roomId);
	}

	/// <summary>
	/// Flips the room's light and returns the objects reported by the full fog update that follows.
	/// </summary>
	public List<TacticsObject> ToggleLight(int roomId)
	{
		bool isLightOn = roomLighting.IsLightOn(roomId);
		roomLighting.ChangeLight(roomId, !isLightOn);
		return FogOfWar.UpdateFogOfWarEverywhere();
	}

	/// <summary>
	/// Refreshes visibility for enemies, hostages, bombs, loot boxes, horde loot and civilians, and
	/// returns those whose UpdateVisibility returned true and that still matter: active living
	/// enemies not torso-wounded, living hostages, undefused bombs, and intact loot boxes and
	/// civilians outside a safe zone, minus any excluded. UpdateVisibility is the first operand of
	/// each test, so it runs for every object even when a later test rejects it. Horde loot is
	/// refreshed but never returned.
	/// </summary>
	public List<TacticsObject> UpdateObjectVisibility(Cop cop = null, List<TacticsObject> excludingObjects = null)
	{
		if (excludingObjects == null)
		{
			excludingObjects = emptyExcludingObjectList;
		}
		newVisibleObjects.Clear();
		for (int i = 0; i < Enemies.Count; i++)
		{
			Enemy enemy = Enemies[i] as Enemy;
			if (enemy.UpdateVisibility(cop) && enemy.IsActiveOnGround && !enemy.IsDead && enemy.Injury != InjuryBodyParts.Torso && !excludingObjects.Contains(enemy))
			{
				newVisibleObjects.Add(enemy);
			}
		}
		for (int j = 0; j < Hostages.Count; j++)
		{
			Hostage hostage = Hostages[j];
			if (hostage.UpdateVisibility(cop) && !hostage.IsDead && !excludingObjects.Contains(hostage))
			{
				newVisibleObjects.Add(hostage);
			}
		}
		for (int k = 0; k < Bombs.Count; k++)
		{
			TacticsBomb tacticsBomb = Bombs[k];
			if (tacticsBomb.UpdateVisibility(cop) && !tacticsBomb.IsDefused && !excludingObjects.Contains(tacticsBomb))
			{
				newVisibleObjects.Add(tacticsBomb);
			}
		}
		for (int l = 0; l < LootBoxes.Count; l++)
		{
			TacticsLootBox tacticsLootBox = LootBoxes[l];
			if (tacticsLootBox.UpdateVisibility(cop) && !tacticsLootBox.IsDamaged && !tacticsLootBox.IsInSafeZone && !excludingObjects.Contains(tacticsLootBox))
			{
				newVisibleObjects.Add(tacticsLootBox);
			}
		}
		for (int m = 0; m < HordeLoot.Count; m++)
		{
			HordeLoot[m].UpdateVisibility();
		}
		// Civilians are found by scanning Objects rather than the Civilians list.
		for (int n = 0; n < Objects.Count; n++)
		{
			Civilian civilian;
			if ((civilian = (Objects[n] as Civilian)) != null && civilian.UpdateVisibility() && !civilian.IsInSafeZone && !excludingObjects.Contains(civilian))
			{
				newVisibleObjects.Add(civilian);
			}
		}
		return newVisibleObjects;
	}

	public bool IsLightOn(int roomId)
	{
		return roomLighting.IsLightOn(roomId);
	}

	/// <summary>
	/// A cell with room id 0 lies outside any room and is never dark; a room cell is dark when that
	/// room's light is off.
	/// </summary>
	public bool IsInDarkRoom(int x, int y)
	{
		int cellIndex = Grid.GetCellIndex(x, y);
		int roomId = Grid.CellRoomIds[cellIndex];
		if (roomId == 0)
		{
			return false;
		}
		return !roomLighting.IsLightOn(roomId);
	}

	/// <summary>
	/// Returns the first bomb on the cell whether defused or not, or null.
	/// </summary>
	public TacticsBomb GetBomb(int x, int y)
	{
		for (int i = 0; i < Bombs.Count; i++)
		{
			TacticsBomb tacticsBomb = Bombs[i];
			if (tacticsBomb.GridX == x && tacticsBomb.GridY == y)
			{
				return tacticsBomb;
			}
		}
		return null;
	}

	/// <summary>
	/// Throws when no door is keyed by this edge index.
	/// </summary>
	public GameObject GetDoorOnEdge(int edgeIndex)
	{
		return doors[edgeIndex].gameObject;
	}

	/// <summary>
	/// Looks at the closed door or window edge the grid reports around the unit's cell. A closed
	/// door is returned unless it is a back door; any other edge type is looked up in windows.
	/// </summary>
	public GameObject GetNormalInteractiveDoorOrWindowForUnit(int unitX, int unitY)
	{
		int closedWindowDoorEdgeIndexAroundCell = Grid.GetClosedWindowDoorEdgeIndexAroundCell(unitX, unitY);
		if (closedWindowDoorEdgeIndexAroundCell == -1)
		{
			return null;
		}
		if (Grid.Edges[closedWindowDoorEdgeIndexAroundCell] == EdgeTypes.DoorClosed)
		{
			TacticsDoor tacticsDoor = doors[closedWindowDoorEdgeIndexAroundCell];
			if (tacticsDoor == null || tacticsDoor.IsBackDoor)
			{
				return null;
			}
			return doors[closedWindowDoorEdgeIndexAroundCell].gameObject;
		}
		return windows[closedWindowDoorEdgeIndexAroundCell].gameObject;
	}

	/// <summary>
	/// Same lookup, but a door is returned only when it can be opened from the unit's cell.
	/// </summary>
	public GameObject GetInteractiveDoorOrWindowForUnit(int unitX, int unitY)
	{
		int closedWindowDoorEdgeIndexAroundCell = Grid.GetClosedWindowDoorEdgeIndexAroundCell(unitX, unitY);
		if (closedWindowDoorEdgeIndexAroundCell == -1)
		{
			return null;
		}
		if (Grid.Edges[closedWindowDoorEdgeIndexAroundCell] == EdgeTypes.DoorClosed)
		{
			TacticsDoor tacticsDoor = doors[closedWindowDoorEdgeIndexAroundCell];
			if (tacticsDoor != null && tacticsDoor.CanBeOpened(unitX, unitY))
			{
				return doors[closedWindowDoorEdgeIndexAroundCell].gameObject;
			}
			return null;
		}
		return windows[closedWindowDoorEdgeIndexAroundCell].gameObject;
	}

	/// <summary>
	/// Returns only a closed door that cannot be opened from the unit's cell; windows and openable
	/// doors give null.
	/// </summary>
	public GameObject GetNonInteractiveDoorOrWindowForUnit(int unitX, int unitY)
	{
		int closedWindowDoorEdgeIndexAroundCell = Grid.GetClosedWindowDoorEdgeIndexAroundCell(unitX, unitY);
		if (closedWindowDoorEdgeIndexAroundCell == -1)
		{
			return null;
		}
		if (Grid.Edges[closedWindowDoorEdgeIndexAroundCell] == EdgeTypes.DoorClosed)
		{
			if (!doors[closedWindowDoorEdgeIndexAroundCell].CanBeOpened(unitX, unitY))
			{
				return doors[closedWindowDoorEdgeIndexAroundCell].gameObject;
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Collects every door whose edge is currently DoorClosed and every window whose edge is
	/// WindowClosed into the shared interactiveDoorsWindows list.
	/// </summary>
	public List<GameObject> GetAllClosedDoorsAndWindows()
	{
		interactiveDoorsWindows.Clear();
		foreach (KeyValuePair<int, TacticsDoor> door in doors)
		{
			if (Grid.Edges[door.Key] == EdgeTypes.DoorClosed)
			{
				interactiveDoorsWindows.Add(door.Value.gameObject);
			}
		}
		foreach (KeyValuePair<int, TacticsDoorWindow> window in windows)
		{
			if (Grid.Edges[window.Key] == EdgeTypes.WindowClosed)
			{
				interactiveDoorsWindows.Add(window.Value.gameObject);
			}
		}
		return interactiveDoorsWindows;
	}

	/// <summary>
	/// Turns the edge indices from the method below into game objects, checking doors first, so a
	/// key present in both dictionaries yields the door.
	/// </summary>
	public List<GameObject> GetInteractiveDoorsWindowsForUnitExtendedRange(int unitX, int unitY)
	{
		List<int> interactiveDoorsWindowsIndicesForUnitExtendedRange = GetInteractiveDoorsWindowsIndicesForUnitExtendedRange(unitX, unitY);
		doorsWindows.Clear();
		for (int i = 0; i < interactiveDoorsWindowsIndicesForUnitExtendedRange.Count; i++)
		{
			int key = interactiveDoorsWindowsIndicesForUnitExtendedRange[i];
			TacticsDoor door;
			if (doors.TryGetValue(key, out door))
			{
				doorsWindows.Add(door.gameObject);
				continue;
			}
			TacticsDoorWindow window;
			if (windows.TryGetValue(key, out window))
			{
				doorsWindows.Add(window.gameObject);
			}
		}
		return doorsWindows;
	}

	/// <summary>
	/// Keeps each closed door or window edge in the grid's extended range that the unit can reach
	/// directly; doors must also be openable from extended range, while windows need no further
	/// check. The returned list is shared.
	/// </summary>
	public List<int> GetInteractiveDoorsWindowsIndicesForUnitExtendedRange(int unitX, int unitY)
	{
		List<int> closedWindowDoorEdgeIndexesAroundCellExtendedRange = Grid.GetClosedWindowDoorEdgeIndexesAroundCellExtendedRange(unitX, unitY);
		doorsWindowsInidices.Clear();
		for (int i = 0; i < closedWindowDoorEdgeIndexesAroundCellExtendedRange.Count; i++)
		{
			int edgeIndex = closedWindowDoorEdgeIndexesAroundCellExtendedRange[i];
			if (HasDirectAccessToDoorWindow(unitX, unitY, edgeIndex))
			{
				if (Grid.Edges[edgeIndex] == EdgeTypes.DoorClosed)
				{
					if (doors[edgeIndex].CanBeOpenedExtendedRange(unitX, unitY))
					{
						doorsWindowsInidices.Add(edgeIndex);
					}
				}
				else
				{
					doorsWindowsInidices.Add(edgeIndex);
				}
			}
		}
		return doorsWindowsInidices;
	}

	/// <summary>
	/// The unit's cell height must equal the edge's greatest height. The grid then names a cell
	/// beside the edge for this unit, plus the cell across from it. Access needs that named cell to
	/// be the unit's own, or to be passable with no edge or an open door between it and the unit,
	/// and the cell across must share its height unless the named cell is Raised.
	/// </summary>
	private bool HasDirectAccessToDoorWindow(int unitX, int unitY, int edgeIndex)
	{
		CellHeights height = Grid.GetCellBy2DCoords(unitX, unitY).Height;
		CellHeights edgeGreatestHeight = Grid.GetEdgeGreatestHeight(edgeIndex);
		if (height != edgeGreatestHeight)
		{
			return false;
		}
		CellData openDoorWindowCell = Grid.GetOpenDoorWindowCell(unitX, unitY, edgeIndex);
		CellData anotherCellAdjacentToEdge = Grid.GetAnotherCellAdjacentToEdge(openDoorWindowCell.PositionX, openDoorWindowCell.PositionY, edgeIndex);
		bool unitIsInOpenCell = unitX == openDoorWindowCell.PositionX && unitY == openDoorWindowCell.PositionY;
		bool isPassable = openDoorWindowCell.IsPassable;
		EdgeTypes edgeBetweenCells = Grid.GetEdgeBetweenCells(unitX, unitY, openDoorWindowCell.PositionX, openDoorWindowCell.PositionY);
		bool openCellIsReachable = edgeBetweenCells == EdgeTypes.None || edgeBetweenCells == EdgeTypes.DoorOpen;
		bool heightMatchesAcrossEdge = anotherCellAdjacentToEdge.Height == openDoorWindowCell.Height || openDoorWindowCell.Height == CellHeights.Raised;
		return ((isPassable && openCellIsReachable) | unitIsInOpenCell) && heightMatchesAcrossEdge;
	}

	/// <summary>
	/// Returns the closed door next to the unit only when it is a back door; windows and ordinary
	/// doors give null.
	/// </summary>
	public TacticsDoor GetBackDoorForUnit(int unitX, int unitY)
	{
		int closedWindowDoorEdgeIndexAroundCell = Grid.GetClosedWindowDoorEdgeIndexAroundCell(unitX, unitY);
		if (closedWindowDoorEdgeIndexAroundCell == -1)
		{
			return null;
		}
		if (Grid.Edges[closedWindowDoorEdgeIndexAroundCell] != EdgeTypes.DoorClosed)
		{
			return null;
		}
		TacticsDoor tacticsDoor = doors[closedWindowDoorEdgeIndexAroundCell];
		if (tacticsDoor == null || !tacticsDoor.IsBackDoor)
		{
			return null;
		}
		return tacticsDoor;
	}

	/// <summary>
	/// The edge type is read before Grid.OpenDoorOrWindow changes it, so the branch knows what
	/// stood there. A closed door animates only if it can be opened from the unit's cell at the
	/// requested range; otherwise the grid edge is still switched but no callback runs. Any other
	/// edge is treated as a window, and when updateFogOfWar is false the callback is never called.
	/// </summary>
	public void OpenDoorOrWindow(int edgeIndex, int unitX, int unitY, Action<List<TacticsObject>> callback = null, bool extendedRange = false, bool updateFogOfWar = true)
	{
		EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
		Grid.OpenDoorOrWindow(edgeIndex);
		if (edgeTypes == EdgeTypes.DoorClosed)
		{
			TacticsDoor tacticsDoor = doors[edgeIndex];
			if ((!extendedRange && tacticsDoor.CanBeOpened(unitX, unitY)) || (extendedRange && tacticsDoor.CanBeOpenedExtendedRange(unitX, unitY)))
			{
				tacticsDoor.Open(CellData.GetCellWorldPos3D(unitX, unitY), delegate
				{
					if (updateFogOfWar)
					{
						List<TacticsObject> objs = FogOfWar.UpdateFogOfWarEverywhere();
						if (callback != null)
						{
							callback(objs);
						}
					}
				}, false);
				return;
			}
		}
		else
		{
			windows[edgeIndex].Open(delegate
			{
				if (updateFogOfWar)
				{
					List<TacticsObject> objs = FogOfWar.UpdateFogOfWarEverywhere();
					if (callback != null)
					{
						callback(objs);
					}
				}
			});
		}
	}

	/// <summary>
	/// Opens with no range checks and always refreshes fog before calling back. If the edge was
	/// neither a closed door nor a closed window, the grid call still runs and the callback fires
	/// at once.
	/// </summary>
	public void OpenDoorOrWindowAutomatically(int edgeIndex, Vector3 fromPosition, Action callback = null)
	{
		EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
		Grid.OpenDoorOrWindow(edgeIndex);
		if (edgeTypes == EdgeTypes.DoorClosed)
		{
			doors[edgeIndex].Open(fromPosition, delegate
			{
				FogOfWar.UpdateFogOfWarEverywhere();
				if (callback != null)
				{
					callback();
				}
			}, true);
		}
		else if (edgeTypes == EdgeTypes.WindowClosed)
		{
			windows[edgeIndex].Open(delegate
			{
				FogOfWar.UpdateFogOfWarEverywhere();
				if (callback != null)
				{
					callback();
				}
			});
		}
		else if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Closes the grid edge, then animates and refreshes fog only when the edge had been an open
	/// door; in any other case the callback is not called.
	/// </summary>
	public void CloseDoor(int edgeIndex, Action callback = null)
	{
		EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
		Grid.CloseDoor(edgeIndex);
		if (edgeTypes == EdgeTypes.DoorOpen)
		{
			doors[edgeIndex].Close(delegate
			{
				FogOfWar.UpdateFogOfWarEverywhere();
				if (callback != null)
				{
					callback();
				}
			});
		}
	}

	/// <summary>
	/// Mirrors OpenDoorOrWindow but breaks instead of opening. Doors play a small vibration and
	/// check range from the unit's cell, while the window branch never reads unit.
	/// </summary>
	public void BreakDoorOrWindow(int edgeIndex, TacticsUnit unit, Action<List<TacticsObject>> callback, bool extendedRange = false, bool updateFogOfWar = true)
	{
		EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
		Grid.OpenDoorOrWindow(edgeIndex);
		if (edgeTypes == EdgeTypes.DoorClosed)
		{
			VibrationManager.PlayVibration(VibrationTypes.SmallHit, false);
			TacticsDoor tacticsDoor = doors[edgeIndex];
			if ((!extendedRange && tacticsDoor.CanBeOpened(unit.GridX, unit.GridY)) || (extendedRange && tacticsDoor.CanBeOpenedExtendedRange(unit.GridX, unit.GridY)))
			{
				tacticsDoor.Break(unit.transform.position, delegate
				{
					if (updateFogOfWar)
					{
						List<TacticsObject> objs = FogOfWar.UpdateFogOfWarEverywhere();
						if (callback != null)
						{
							callback(objs);
						}
					}
				}, false);
				return;
			}
		}
		else
		{
			windows[edgeIndex].Break(delegate
			{
				if (updateFogOfWar)
				{
					List<TacticsObject> objs = FogOfWar.UpdateFogOfWarEverywhere();
					if (callback != null)
					{
						callback(objs);
					}
				}
			});
		}
	}

	/// <summary>
	/// Casts the shot's ray and breaks every closed window it crosses, passing no unit, so only the
	/// window branch of BreakDoorOrWindow runs. Each break refreshes fog when its animation ends.
	/// </summary>
	public void BreakClosedWindowsInLineOfShot(int shooterX, int shooterY, int targetX, int targetY)
	{
		rayCaster.RayCast(shooterX, shooterY, targetX, targetY, rayCastEdges, true, false, false, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			if (Grid.Edges[rayCastEdges[i]] == EdgeTypes.WindowClosed)
			{
				BreakDoorOrWindow(rayCastEdges[i], null, delegate
				{
					FogOfWar.UpdateFogOfWarEverywhere();
				}, false, true);
			}
		}
	}

	/// <summary>
	/// Finds the nearest hostage that is neither dead nor saved, then rejects it if it lies beyond
	/// half the enemy's shot range or is neither directly accessible nor seen by the enemy.
	/// CurrentShotRange / 2 is integer division: with a range of 7 the limit is 3 cells, so a
	/// hostage 3.5 cells away gives null.
	/// </summary>
	public Hostage GetClosestAliveHostage(Enemy enemy)
	{
		Hostage hostage = null;
		float closestDistance = 0f;
		for (int i = 0; i < Hostages.Count; i++)
		{
			Hostage candidate = Hostages[i];
			if (!candidate.IsDead && !candidate.IsSaved)
			{
				float distance = CellData.DistanceInCells(enemy.GridX, enemy.GridY, candidate.GridX, candidate.GridY);
				if (hostage == null || distance < closestDistance)
				{
					hostage = candidate;
					closestDistance = distance;
				}
			}
		}
		if (hostage == null || closestDistance > enemy.CurrentShotRange / 2)
		{
			return null;
		}
		if (!HasDirectAccess(enemy.GridX, enemy.GridY, hostage.GridX, hostage.GridY) && !EnemyCanSee(enemy, hostage))
		{
			return null;
		}
		return hostage;
	}

	/// <summary>
	/// First switch whose data id matches, or null; GetSwitchOnCell matches on the switch's cell
	/// instead.
	/// </summary>
	public TacticsSwitch GetSwitchById(string id)
	{
		foreach (TacticsSwitch @switch in Switches)
		{
			if (@switch.Data.Id == id)
			{
				return @switch;
			}
		}
		return null;
	}

	public TacticsSwitch GetSwitchOnCell(int x, int y)
	{
		foreach (TacticsSwitch @switch in Switches)
		{
			if (@switch.Cell.PositionX == x && @switch.Cell.PositionY == y)
			{
				return @switch;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on the lootable's own data coordinates rather than a grid lookup.
	/// </summary>
	public TacticsLootable GetLootableOnCell(int x, int y)
	{
		for (int i = 0; i < Lootables.Count; i++)
		{
			TacticsLootable tacticsLootable = Lootables[i];
			if (tacticsLootable.Data.X == x && tacticsLootable.Data.Y == y)
			{
				return tacticsLootable;
			}
		}
		return null;
	}

	public TacticsLootable GetLootableById(string id)
	{
		for (int i = 0; i < Lootables.Count; i++)
		{
			TacticsLootable tacticsLootable = Lootables[i];
			if (tacticsLootable.Data.Id == id)
			{
				return tacticsLootable;
			}
		}
		return null;
	}

	/// <summary>
	/// The roof at array index i covers the cells whose roof-area value is i + 1. A roof whose
	/// IsVisible is false is left alone; otherwise it is hidden while any cop stands under it and
	/// shown when none does.
	/// </summary>
	private void UpdateRoof(int roofIndex)
	{
		if (roofs.Length < roofIndex - 1 || roofs[roofIndex] == null)
		{
			Debug.LogWarning("There is no roof set up with index: " + roofIndex);
			return;
		}
		if (!roofs[roofIndex].IsVisible)
		{
			return;
		}
		bool copIsUnderRoof = false;
		for (int i = 0; i < Cops.Count; i++)
		{
			TacticsUnit tacticsUnit = Cops[i];
			if (Grid.CellRoofAreas[Grid.GetCellIndex(tacticsUnit.GridX, tacticsUnit.GridY)] == roofIndex + 1)
			{
				copIsUnderRoof = true;
				break;
			}
		}
		roofs[roofIndex].SetVisibility(!copIsUnderRoof);
	}

	/// <summary>
	/// A cell counts only if the game state has accepted the contract the start data assigns to it,
	/// and then only if it is a normal safe zone while CanUseSafeZone holds or a special one while
	/// CanUseSpecialSafeZone holds.
	/// </summary>
	public bool IsActiveSafeZone(int x, int y)
	{
		CellData cellBy2DCoords = Grid.GetCellBy2DCoords(x, y);
		Contracts cellContract = battle.StartData.GetCellContract(x, y);
		if (!GameManager.State.Tactics.HasAcceptedContract(cellContract))
		{
			return false;
		}
		return (cellBy2DCoords.Content == CellContent.SafeZone && CanUseSafeZone) || (cellBy2DCoords.Content == CellContent.SafeZoneSpecial && CanUseSpecialSafeZone);
	}

	/// <summary>
	/// Call for each step from cell1 to cell2. Does nothing once the alarm is up; otherwise
	/// crossing a tripwired edge between the two cells raises the alarm for everyone, and an edge
	/// index of -1 is ignored.
	/// </summary>
	public void CheckForTripWire(CellData cell1, CellData cell2)
	{
		if (battle.PhaseController.AlarmIsRaised)
		{
			return;
		}
		int edgeIndexBetweenCells = Grid.GetEdgeIndexBetweenCells(cell1.PositionX, cell1.PositionY, cell2.PositionX, cell2.PositionY);
		if (edgeIndexBetweenCells != -1 && Grid.EdgesTripwired[edgeIndexBetweenCells])
		{
			battle.PhaseController.RaiseAlarmForAll();
		}
	}

	/// <summary>
	/// Range is given in cells and scaled to world units by CellSize; hearing is a straight-line
	/// distance test, not a path. Conscious, active enemies inside it react by type: generic noise
	/// makes them suspicious and loud noise or gunshots alert them, in both cases unless they are
	/// only alerted by cops. Quiet noise makes them suspicious only when CanHearQuietSound passes,
	/// whatever OnlyAlertedByCops says, and an unknown type throws.
	/// </summary>
	public void RegisterNoise(int x, int y, NoiseTypes noise, float range)
	{
		Vector3 cellWorldPos3D = CellData.GetCellWorldPos3D(x, y);
		float hearingDistance = range * CellData.CellSize;
		foreach (Enemy enemy in Enemies)
		{
			if (!enemy.IsConscious || !enemy.IsActiveOnGround || !(Vector3.Distance(enemy.transform.position, cellWorldPos3D) < hearingDistance))
			{
				continue;
			}
			switch (noise)
			{
			case NoiseTypes.Generic:
				if (!enemy.OnlyAlertedByCops)
				{
					enemy.RegisterSuspiciousActivity(x, y, true);
				}
				break;
			case NoiseTypes.Loud:
				if (!enemy.OnlyAlertedByCops)
				{
					enemy.PutInAlertState(x, y, true);
				}
				break;
			case NoiseTypes.Quiet:
				if (CanHearQuietSound(enemy, x, y))
				{
					enemy.RegisterSuspiciousActivity(x, y, true);
				}
				break;
			case NoiseTypes.Gunshot:
				if (!enemy.OnlyAlertedByCops)
				{
					enemy.PutInAlertState(x, y, true);
				}
				break;
			default:
				throw new Exception("invalid noise type: " + noise);
			}
		}
	}

	/// <summary>
	/// No range limit: every conscious, active enemy registers the cell as suspicious.
	/// </summary>
	public void RegisterSuspiciousActivity(int x, int y)
	{
		foreach (Enemy enemy in Enemies)
		{
			if (enemy.IsConscious && enemy.IsActiveOnGround)
			{
				enemy.RegisterSuspiciousActivity(x, y, true);
			}
		}
	}

	/// <summary>
	/// Only the access test, with no distance, object or safe-zone check.
	/// </summary>
	public bool CanPotentiallyPickup(int unitX, int unitY, int cellX, int cellY)
	{
		if (!HasAccessDiagonal(unitX, unitY, cellX, cellY))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reaches the unit's own cell and all eight neighbours; needs access, an object there that can
	/// be picked up, and no active safe zone on that cell.
	/// </summary>
	public bool CanPickup(int unitX, int unitY, int cellX, int cellY)
	{
		if (Mathf.Abs(unitX - cellX) > 1 || Mathf.Abs(unitY - cellY) > 1)
		{
			return false;
		}
		if (!HasAccessDiagonal(unitX, unitY, cellX, cellY))
		{
			return false;
		}
		TacticsObject objectInCell = GetObjectInCell(cellX, cellY);
		if (objectInCell == null)
		{
			return false;
		}
		if (IsActiveSafeZone(cellX, cellY))
		{
			return false;
		}
		return objectInCell.CanBePickedUp;
	}

	/// <summary>
	/// Same reach as CanPickup, own cell included; the object there must be a unit that is injured
	/// and not dead.
	/// </summary>
	public bool CanHeal(int unitX, int unitY, int cellX, int cellY)
	{
		if (Mathf.Abs(unitX - cellX) > 1 || Mathf.Abs(unitY - cellY) > 1)
		{
			return false;
		}
		if (!HasAccessDiagonal(unitX, unitY, cellX, cellY))
		{
			return false;
		}
		TacticsObject objectInCell = GetObjectInCell(cellX, cellY);
		if (objectInCell == null)
		{
			return false;
		}
		TacticsUnit unit;
		if ((unit = (objectInCell as TacticsUnit)) != null)
		{
			return unit.Injury != InjuryBodyParts.None && !unit.IsDead;
		}
		return false;
	}

	/// <summary>
	/// Reach is the eight neighbours with the unit's own cell excluded, and the object there must
	/// be a Cop.
	/// </summary>
	public bool CanTrade(int unitX, int unitY, int cellX, int cellY)
	{
		if (Mathf.Abs(unitX - cellX) > 1 || Mathf.Abs(unitY - cellY) > 1 || (Mathf.Abs(unitX - cellX) == 0 && Mathf.Abs(unitY - cellY) == 0))
		{
			return false;
		}
		if (!HasAccessDiagonal(unitX, unitY, cellX, cellY))
		{
			return false;
		}
		TacticsObject objectInCell = GetObjectInCell(cellX, cellY);
		if (objectInCell == null)
		{
			return false;
		}
		if (objectInCell is TacticsUnit && objectInCell as Cop != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A cop may throw a clip to a living, active target that is not torso-wounded and is not
	/// itself. A cop target needs a free item slot (3, or 6 once extra inventory is bought) and
	/// must not hold a rifle, shotgun or nothing; a Glock or revolver also needs the matching clip
	/// in the thrower's items. Enemies pass with no weapon checks and other targets are refused,
	/// and a clear line within MaxThrowClipRange, with fences and windows blocking, decides the
	/// rest.
	/// </summary>
	public bool CanThrowClipTo(Cop cop, TacticsUnit target)
	{
		if (target == null || target.IsDead || target.Injury == InjuryBodyParts.Torso || !target.IsActiveOnGround || cop == target)
		{
			return false;
		}
		Cop targetCop;
		if ((targetCop = (target as Cop)) != null)
		{
			int maxItemSlots = (GameManager.State.Inventory.BoughtExtraInventory ? 6 : 3);
			if (targetCop.Items.GetItemSlotCount() >= maxItemSlots)
			{
				return false;
			}
		}
		if (target is Cop)
		{
			if (target.ActiveWeapon == null || target.ActiveWeapon.WeaponType == WeaponTypes.EmptyHanded)
			{
				return false;
			}
			if (target.ActiveWeapon.WeaponType == WeaponTypes.Rifle || target.ActiveWeapon.WeaponType == WeaponTypes.Shotgun)
			{
				return false;
			}
			if (target.ActiveWeapon.WeaponType == WeaponTypes.Glock && !cop.Items.Contains(TacticsItems.GlockClip))
			{
				return false;
			}
			if (target.ActiveWeapon.WeaponType == WeaponTypes.Revolver && !cop.Items.Contains(TacticsItems.RevolverClip))
			{
				return false;
			}
		}
		else if (!(target is Enemy))
		{
			return false;
		}
		return CanShoot(cop, target, TacticsDatabase.Instance.MaxThrowClipRange, true);
	}

	/// <summary>
	/// Uses the access rule that lets low cover be reached over, and needs a Lootable cell; there
	/// is no distance check here.
	/// </summary>
	public bool CanInteractWithLoot(int unitX, int unitY, int cellX, int cellY)
	{
		if (!HasAccessDiagonal(unitX, unitY, cellX, cellY, true))
		{
			return false;
		}
		return Grid.GetCellBy2DCoords(cellX, cellY).Content == CellContent.Lootable;
	}

	/// <summary>
	/// Only the four orthogonal neighbours qualify, since the Manhattan distance must be exactly 1;
	/// the cell must also be passable, empty and directly accessible.
	/// </summary>
	public bool CanPutDown(int unitX, int unitY, int cellX, int cellY)
	{
		if (Mathf.Abs(unitX - cellX) + Mathf.Abs(unitY - cellY) != 1)
		{
			return false;
		}
		if (!Grid.GetCellBy2DCoords(cellX, cellY).IsPassable)
		{
			return false;
		}
		if (GetObjectInCell(cellX, cellY) != null)
		{
			return false;
		}
		return HasDirectAccess(unitX, unitY, cellX, cellY);
	}

	/// <summary>
	/// Roof ids count from 1, so id n reads roofs[n - 1]; id 0 means no roof and gives null without
	/// a warning.
	/// </summary>
	public TacticsRoof GetRoof(int roofId)
	{
		if (roofId == 0)
		{
			return null;
		}
		if (roofs.Length < roofId || roofs[roofId - 1] == null)
		{
			Debug.LogWarning("There is no roof set up with ID: " + roofId);
			return null;
		}
		return roofs[roofId - 1];
	}

	/// <summary>
	/// True when both cells share a height and the edge between them is absent or an open door. A
	/// missing second cell or an edge index outside the Edges array gives false.
	/// </summary>
	private bool HasDirectAccess(int x1, int y1, int x2, int y2)
	{
		CellHeights height = Grid.GetCellBy2DCoords(x1, y1).Height;
		CellData cellBy2DCoords = Grid.GetCellBy2DCoords(x2, y2);
		if (cellBy2DCoords == null)
		{
			return false;
		}
		CellHeights height2 = cellBy2DCoords.Height;
		if (height != height2)
		{
			return false;
		}
		int edgeIndexBetweenCells = Grid.GetEdgeIndexBetweenCells(x1, y1, x2, y2);
		if (edgeIndexBetweenCells < 0 || edgeIndexBetweenCells >= Grid.Edges.Length)
		{
			return false;
		}
		EdgeTypes edgeTypes = Grid.Edges[edgeIndexBetweenCells];
		if (edgeTypes != EdgeTypes.None)
		{
			return edgeTypes == EdgeTypes.DoorOpen;
		}
		return true;
	}

	/// <summary>
	/// For orthogonal neighbours the single edge between them must allow interaction, over low
	/// cover too when canAccessOverLowCover is set. The same cell passes once heights match. A
	/// diagonal needs both edges leaving the start cell to allow it, the one toward (x1, y2) and
	/// the one toward (x2, y1): from (2,2) to (3,3) that checks the edges (2,2)-(2,3) and
	/// (2,2)-(3,2).
	/// </summary>
	public bool HasAccessDiagonal(int x1, int y1, int x2, int y2, bool canAccessOverLowCover = false)
	{
		CellHeights height = Grid.GetCellBy2DCoords(x1, y1).Height;
		CellData cellBy2DCoords = Grid.GetCellBy2DCoords(x2, y2);
		if (cellBy2DCoords == null)
		{
			return false;
		}
		if (cellBy2DCoords.Height != height)
		{
			return false;
		}
		if ((Mathf.Abs(x1 - x2) == 0 || Mathf.Abs(y1 - y2) == 0) && (Mathf.Abs(x1 - x2) != 0 || Mathf.Abs(y1 - y2) != 0))
		{
			int edgeIndexBetweenCells = Grid.GetEdgeIndexBetweenCells(x1, y1, x2, y2);
			if (edgeIndexBetweenCells < 0 || edgeIndexBetweenCells >= Grid.Edges.Length)
			{
				return false;
			}
			return Grid.Edges[edgeIndexBetweenCells].CanInteractOver(canAccessOverLowCover);
		}
		if (Mathf.Abs(x1 - x2) == 0 && Mathf.Abs(y1 - y2) == 0)
		{
			return true;
		}
		int edgeIndexY = Grid.GetEdgeIndexBetweenCells(x1, y1, x1, y2);
		if (edgeIndexY < 0 || edgeIndexY >= Grid.Edges.Length)
		{
			return false;
		}
		bool canInteractOverY = Grid.Edges[edgeIndexY].CanInteractOver(canAccessOverLowCover);
		int edgeIndexX = Grid.GetEdgeIndexBetweenCells(x1, y1, x2, y1);
		if (edgeIndexX < 0 || edgeIndexX >= Grid.Edges.Length)
		{
			return false;
		}
		bool canInteractOverX = Grid.Edges[edgeIndexX].CanInteractOver(canAccessOverLowCover);
		return canInteractOverY && canInteractOverX;
	}

	/// <summary>
	/// Tries the four orthogonal neighbours in the order +x, -x, +y, -y and keeps the valid one
	/// with the smallest angle to the unit's facing, the earlier one winning a tie. Grid y is
	/// compared with world z, so a unit facing world +z puts down at (x, y + 1). With no valid
	/// neighbour the unit's own cell is returned.
	/// </summary>
	public void GetBestCellToPutDown(TacticsUnit unit, out int x, out int y)
	{
		float bestAngle = float.MaxValue;
		int bestX = -1;
		int bestY = -1;
		CheckCellForBestPutDown(unit, ref bestAngle, ref bestX, ref bestY, 1, 0);
		CheckCellForBestPutDown(unit, ref bestAngle, ref bestX, ref bestY, -1, 0);
		CheckCellForBestPutDown(unit, ref bestAngle, ref bestX, ref bestY, 0, 1);
		CheckCellForBestPutDown(unit, ref bestAngle, ref bestX, ref bestY, 0, -1);
		if (bestX != -1)
		{
			x = bestX;
			y = bestY;
		}
		else
		{
			x = unit.GridX;
			y = unit.GridY;
		}
	}

	/// <summary>
	/// Visible when the fog of war shows its cell. Otherwise, only once the alarm is raised for
	/// this enemy, it counts as visible if it could shoot some living, conscious cop within its
	/// shot range.
	/// </summary>
	public bool IsEnemyVisible(Enemy enemy)
	{
		if (FogOfWar.IsCellVisible(enemy.GridX, enemy.GridY))
		{
			return true;
		}
		if (!battle.PhaseController.IsAlarmRaisedFor(enemy))
		{
			return false;
		}
		for (int i = 0; i < Cops.Count; i++)
		{
			TacticsUnit tacticsUnit = Cops[i];
			if (!tacticsUnit.IsDead && tacticsUnit.IsConscious && CanShoot(enemy, tacticsUnit, enemy.CurrentShotRange))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fog first; when that fails and the alarm is raised, any living, conscious cop that can see
	/// the cell makes it visible.
	/// </summary>
	public bool IsObjectVisible(int gridX, int gridY)
	{
		if (FogOfWar.IsCellVisible(gridX, gridY))
		{
			return true;
		}
		if (!battle.PhaseController.AlarmIsRaised)
		{
			return false;
		}
		for (int i = 0; i < Cops.Count; i++)
		{
			Cop cop = Cops[i] as Cop;
			if (!cop.IsDead && cop.IsConscious && CopCanSee(cop, gridX, gridY))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// An edge is visible when either cell it separates is visible, using the same cell pairing as
	/// GetObjectsAroundIndex.
	/// </summary>
	public bool IsEdgeVisible(int edgeIndex)
	{
		EdgePosition edgeByIndex = Grid.GetEdgeByIndex(edgeIndex);
		if (edgeByIndex.Direction == EdgeDirection.S)
		{
			CellData cellBy2DCoords = Grid.GetCellBy2DCoords(edgeByIndex.X, edgeByIndex.Y);
			if (cellBy2DCoords != null && FogOfWar.IsCellVisible(cellBy2DCoords.PositionX, cellBy2DCoords.PositionY))
			{
				return true;
			}
			CellData cellBy2DCoords2 = Grid.GetCellBy2DCoords(edgeByIndex.X, edgeByIndex.Y - 1);
			if (cellBy2DCoords2 != null && FogOfWar.IsCellVisible(cellBy2DCoords2.PositionX, cellBy2DCoords2.PositionY))
			{
				return true;
			}
		}
		else
		{
			CellData cellBy2DCoords3 = Grid.GetCellBy2DCoords(edgeByIndex.X, edgeByIndex.Y);
			if (cellBy2DCoords3 != null && FogOfWar.IsCellVisible(cellBy2DCoords3.PositionX, cellBy2DCoords3.PositionY))
			{
				return true;
			}
			CellData cellBy2DCoords4 = Grid.GetCellBy2DCoords(edgeByIndex.X - 1, edgeByIndex.Y);
			if (cellBy2DCoords4 != null && FogOfWar.IsCellVisible(cellBy2DCoords4.PositionX, cellBy2DCoords4.PositionY))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsObjectVisible(TacticsObject obj)
	{
		return IsObjectVisible(obj.GridX, obj.GridY);
	}

	/// <summary>
	/// Replaces the best candidate only on a strictly smaller angle.
	/// </summary>
	private void CheckCellForBestPutDown(TacticsUnit unit, ref float bestAngle, ref int bestX, ref int bestY, int xOffset, int yOffset)
	{
		int cellX = unit.GridX + xOffset;
		int cellY = unit.GridY + yOffset;
		if (CanPutDown(unit.GridX, unit.GridY, cellX, cellY))
		{
			float angle = GetAngle(unit, cellX, cellY);
			if (angle < bestAngle)
			{
				bestAngle = angle;
				bestX = cellX;
				bestY = cellY;
			}
		}
	}

	/// <summary>
	/// Angle in degrees, from 0 to 180, between the unit's facing and the flat direction to the
	/// cell.
	/// </summary>
	private float GetAngle(TacticsUnit unit, int x, int y)
	{
		Vector3 forward = unit.transform.forward;
		Vector3 normalized = new Vector3(x - unit.GridX, 0f, y - unit.GridY).normalized;
		return Vector3.Angle(forward, normalized);
	}

	/// <summary>
	/// Non-unit targets have no cover and are never lying on the ground.
	/// </summary>
	public bool EnemyCanSee(Enemy unit, TacticsObject target)
	{
		TacticsUnit tacticsUnit;
		UnitCover targetCover = ((!(target is TacticsUnit)) ? null : (tacticsUnit = (target as TacticsUnit)).Cover);
		TacticsUnit tacticsUnit2;
		bool targetIsLyingOnGround = ((!(target is TacticsUnit)) ? false : (tacticsUnit2 = (target as TacticsUnit)).IsLyingOnGround);
		return EnemyCanSee(unit, target.GridX, target.GridY, targetCover, targetIsLyingOnGround);
	}

	/// <summary>
	/// A dark target cell cuts view distance to 1 cell. The target must then be in range, pass
	/// HasLineOfSight and UnitCanSee along the same ray, and not be hidden by its own cover, a test
	/// skipped while the enemy is checking something suspicious. With a view of 8 and a target 5
	/// cells away in a dark room, the result is false before any ray is cast.
	/// </summary>
	public bool EnemyCanSee(Enemy unit, int targetX, int targetY, UnitCover targetCover, bool isLyingOnGround)
	{
		int viewDistance = unit.MaxViewDistance;
		if (IsInDarkRoom(targetX, targetY))
		{
			viewDistance = 1;
		}
		if (CellData.DistanceInCells(unit.GridX, unit.GridY, targetX, targetY) > viewDistance)
		{
			return false;
		}
		// HasLineOfSight and UnitCanSee both read the rayCastEdges filled here, so no other cast
		// may run between them.
		rayCaster.RayCast(unit.GridX, unit.GridY, targetX, targetY, rayCastEdges, true, true, true, false);
		if (!HasLineOfSight(unit, targetCover, isLyingOnGround, rayCastEdges))
		{
			return false;
		}
		if (!UnitCanSee(rayCastEdges, unit.GridX, unit.GridY, targetX, targetY, false, battle.PhaseController.IsAlarmRaisedFor(unit)))
		{
			return false;
		}
		if (targetCover != null && !unit.CheckingSuspicious && targetCover.BlocksVision(unit.GridX, unit.GridY))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the highest cover value found on any edge the ray crosses, stopping as soon as it
	/// reaches Full.
	/// </summary>
	public CoverTypes GetBestCoverBetweenCells(int x1, int y1, int x2, int y2)
	{
		rayCaster.RayCast(x1, y1, x2, y2, rayCastEdges, true, true, true, false);
		CoverTypes coverTypes = CoverTypes.None;
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes cover = Grid.Edges[edgeIndex].GetCover();
			if (cover > coverTypes)
			{
				coverTypes = cover;
			}
			if (coverTypes == CoverTypes.Full)
			{
				return coverTypes;
			}
		}
		return coverTypes;
	}

	/// <summary>
	/// Per crossed edge: full cover blocks, and a window fence blocks unless it borders the
	/// viewer's cell. Half cover blocks when it is one of the target's cover edges; a closed or
	/// blocked window blocks unless it borders the viewer, and other half cover blocks a target
	/// lying on the ground unless it borders the viewer.
	/// </summary>
	private bool HasLineOfSight(TacticsUnit unit, UnitCover targetCover, bool isLyingOnGround, List<int> rayCastEdges)
	{
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
			CoverTypes cover = edgeTypes.GetCover();
			switch (cover)
			{
			case CoverTypes.None:
				if (edgeTypes == EdgeTypes.WindowFence && !Grid.IsEdgeAroundCell(edgeIndex, unit.GridX, unit.GridY))
				{
					return false;
				}
				break;
			case CoverTypes.Half:
				if (targetCover != null && targetCover.GetCoverEdgeIndex(edgeIndex) != -1)
				{
					return false;
				}
				if (edgeTypes == EdgeTypes.WindowClosed || edgeTypes == EdgeTypes.BlockedWindow)
				{
					if (!Grid.IsEdgeAroundCell(edgeIndex, unit.GridX, unit.GridY))
					{
						return false;
					}
				}
				else if (isLyingOnGround && !Grid.IsEdgeAroundCell(edgeIndex, unit.GridX, unit.GridY))
				{
					return false;
				}
				break;
			case CoverTypes.Full:
				return false;
			default:
				throw new Exception("Invalid cover type: " + cover);
			}
		}
		return true;
	}

	/// <summary>
	/// A quiet sound is heard within the unit's view distance in cells when the ray crosses no edge
	/// with any cover at all.
	/// </summary>
	private bool CanHearQuietSound(TacticsUnit unit, int x, int y)
	{
		if (CellData.DistanceInCells(unit.GridX, unit.GridY, x, y) > unit.MaxViewDistance)
		{
			return false;
		}
		rayCaster.RayCast(unit.GridX, unit.GridY, x, y, rayCastEdges, true, true, true, true);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			if (Grid.Edges[rayCastEdges[i]].GetCover() != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unconscious cops see nothing; otherwise the cop's own cell, cover and view distance go to
	/// the check below with its own edge buffer.
	/// </summary>
	public bool CopCanSee(Cop cop, int targetX, int targetY)
	{
		if (!cop.IsConscious)
		{
			return false;
		}
		return CanCopSeeOptimized(cop, cop.Cover, cop.GridX, cop.GridY, targetX, targetY, cop.MaxViewDistance, rayCaster, copCanSeeEdges);
	}

	/// <summary>
	/// A cop always sees its own cell, and a dark target cell limits range to 2. If the direct ray
	/// fails and the cop is in cover, the first crossed edge that is one of its cover edges
	/// supplies up to two openings, and the ray is cast again from the first and, if needed, the
	/// second.
	/// </summary>
	public bool CanCopSeeOptimized(Cop cop, UnitCover copCover, int copX, int copY, int targetX, int targetY, int range, GridRayCaster rayCaster, List<int> hitEdges)
	{
		if (copX == targetX && copY == targetY)
		{
			return true;
		}
		if (IsInDarkRoom(targetX, targetY))
		{
			range = 2;
		}
		if (CellData.DistanceInCells(copX, copY, targetX, targetY) > range)
		{
			return false;
		}
		rayCaster.RayCast(copX, copY, targetX, targetY, hitEdges, true, true, true, false);
		bool canSee = UnitCanSee(hitEdges, copX, copY, targetX, targetY, true, battle.PhaseController.AlarmIsRaised);
		if (!canSee && copCover.IsInCover)
		{
			for (int i = 0; i < hitEdges.Count; i++)
			{
				int edgeIndex = hitEdges[i];
				int coverEdgeIndex = copCover.GetCoverEdgeIndex(edgeIndex);
				if (coverEdgeIndex != -1)
				{
					copCover.GetOpeningShooting(coverEdgeIndex, shootingOpenings, cop);
					if (shootingOpenings.Count > 0)
					{
						// These casts overwrite hitEdges, which the enclosing loop is iterating,
						// so every path after a cast ends in break.
						rayCaster.RayCast(shootingOpenings[0].X, shootingOpenings[0].Y, targetX, targetY, hitEdges, true, true, true, false);
						canSee = UnitCanSee(hitEdges, shootingOpenings[0].X, shootingOpenings[0].Y, targetX, targetY, true, battle.PhaseController.AlarmIsRaised);
						if (canSee || shootingOpenings.Count <= 1)
						{
							break;
						}
						rayCaster.RayCast(shootingOpenings[1].X, shootingOpenings[1].Y, targetX, targetY, hitEdges, true, true, true, false);
						canSee = UnitCanSee(hitEdges, shootingOpenings[1].X, shootingOpenings[1].Y, targetX, targetY, true, battle.PhaseController.AlarmIsRaised);
						break;
					}
				}
			}
		}
		return canSee;
	}

	/// <summary>
	/// Applies viewing rules per crossed edge. With no cover, an open door blocks a target inside a
	/// room when the viewer is more than 2 from the door edge, and a window fence blocks unless it
	/// borders the viewer. With half cover, an enemy before the alarm cannot see a target behind
	/// cover that borders the target, closed or blocked windows block unless bordering the viewer,
	/// and an open window blocks a viewer farther than 1 away. Full cover blocks, except a high
	/// blockage bordering an impassable, empty target cell.
	/// </summary>
	private bool UnitCanSee(List<int> rayCastEdges, int unitX, int unitY, int targetX, int targetY, bool thisIsCop, bool alarmIsRaised)
	{
		bool targetIsInRoom = false;
		// Room id 0 means the target is outside any room, so open doors never limit the view
		// toward it.
		targetIsInRoom = Grid.CellRoomIds[Grid.GetCellIndex(targetX, targetY)] != 0;
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
			CoverTypes cover = edgeTypes.GetCover();
			switch (cover)
			{
			case CoverTypes.None:
				if (targetIsInRoom && edgeTypes == EdgeTypes.DoorOpen)
				{
					if (DistanceToEdge(unitX, unitY, edgeIndex) > MinDistanceToSeeThroughOpenDoors)
					{
						return false;
					}
				}
				else if (edgeTypes == EdgeTypes.WindowFence && !Grid.IsEdgeAroundCell(edgeIndex, unitX, unitY))
				{
					return false;
				}
				break;
			case CoverTypes.Half:
				if (!thisIsCop && !alarmIsRaised && Grid.IsEdgeAroundCell(edgeIndex, targetX, targetY))
				{
					return false;
				}
				if (edgeTypes == EdgeTypes.WindowClosed || edgeTypes == EdgeTypes.BlockedWindow)
				{
					if (!Grid.IsEdgeAroundCell(edgeIndex, unitX, unitY))
					{
						return false;
					}
				}
				else if (edgeTypes == EdgeTypes.WindowOpen && DistanceToEdge(unitX, unitY, edgeIndex) > MinDistanceToSeeThroughOpenWindows)
				{
					return false;
				}
				break;
			case CoverTypes.Full:
				if (edgeTypes != EdgeTypes.HighBlockage || !Grid.IsEdgeAroundCell(edgeIndex, targetX, targetY) || Grid.IsCellPassable(targetX, targetY) || GetObjectInCell(targetX, targetY) != null)
				{
					return false;
				}
				break;
			default:
				throw new Exception("Invalid cover type: " + cover);
			}
		}
		return true;
	}

	/// <summary>
	/// Straight distance between the cell coordinates and the grid's position for the edge; a
	/// distance of 2.5 fails the open-door limit of 2, while 2 passes.
	/// </summary>
	private float DistanceToEdge(int cellX, int cellY, int edgeIndex)
	{
		return Vector2.Distance(new Vector2(cellX, cellY), Grid.GetEdgePosition(edgeIndex));
	}

	/// <summary>
	/// Public cast whose first flag is false, unlike the sight and shot casts in this class, which
	/// pass true.
	/// </summary>
	public void RayCast(int x1, int y1, int x2, int y2, List<int> rayCastEdges)
	{
		rayCaster.RayCast(x1, y1, x2, y2, rayCastEdges, false, true, true, false);
	}

	/// <summary>
	/// Both cells must be on the grid and within effectRange, and the grenade's own cell is always
	/// affected. Elsewhere the target must be passable or hold a unit, and the ray must cross no
	/// full cover and no closed or blocked window; other half cover does not shield.
	/// </summary>
	public bool CanGrenadeAffect(int grenadeX, int grenadeY, int targetX, int targetY, int effectRange)
	{
		if (grenadeX < 0 || grenadeX >= Grid.gridSizeX || grenadeY < 0 || grenadeY >= Grid.gridSizeY)
		{
			return false;
		}
		if (targetX < 0 || targetX >= Grid.gridSizeX || targetY < 0 || targetY >= Grid.gridSizeY)
		{
			return false;
		}
		if (CellData.DistanceInCells(grenadeX, grenadeY, targetX, targetY) > effectRange)
		{
			return false;
		}
		if (grenadeX == targetX && grenadeY == targetY)
		{
			return true;
		}
		if (!Grid.GetCellBy2DCoords(targetX, targetY).IsPassable && GetObjectInCell(targetX, targetY) as TacticsUnit == null)
		{
			return false;
		}
		rayCaster.RayCast(grenadeX, grenadeY, targetX, targetY, rayCastEdges, false, true, true, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes coverOnEdge = Grid.GetCoverOnEdge(edgeIndex);
			if (coverOnEdge == CoverTypes.Full)
			{
				return false;
			}
			if (coverOnEdge == CoverTypes.Half)
			{
				EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
				if (edgeTypes == EdgeTypes.WindowClosed || edgeTypes == EdgeTypes.BlockedWindow)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// The step budget is action points times move distance, for example 2 × 5 = 10 steps. Cops
	/// look for enemies and every other unit for cops; any conscious one that the path finder
	/// reaches with a positive result counts.
	/// </summary>
	public bool HasOpponetsNearby(TacticsUnit unit)
	{
		CellData cellBy2DCoords = Grid.GetCellBy2DCoords(unit.GridX, unit.GridY);
		int maxSteps = unit.ActionPoints * unit.MaxMoveDistance;
		List<TacticsUnit> opponentList = ((!(unit is Cop)) ? Cops : Enemies);
		for (int i = 0; i < opponentList.Count; i++)
		{
			TacticsUnit tacticsUnit = opponentList[i];
			if (tacticsUnit.IsConscious && PathFinder.Search(cellBy2DCoords, Grid.GetCellBy2DCoords(tacticsUnit.GridX, tacticsUnit.GridY), maxSteps, true, path) > 0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Measures from the given cell, not the unit's own. Skips inactive, dead and, when asked,
	/// unconscious opponents, and a cop also skips those neither visible nor outlined; a tie keeps
	/// the first found.
	/// </summary>
	public TacticsUnit GetNearestOpponent(TacticsUnit unit, int x, int y, bool ignoreUnconcious)
	{
		TacticsUnit result = null;
		float nearestDistance = float.MaxValue;
		Vector3 cellPosition = CellData.GetCellWorldPos2D(x, y);
		bool isCop = unit is Cop;
		List<TacticsUnit> opponents = GetOpponents(unit, ignoreUnconcious, TargetingTypes.All);
		for (int i = 0; i < opponents.Count; i++)
		{
			TacticsUnit tacticsUnit = opponents[i];
			if (!tacticsUnit.IsActiveOnGround || tacticsUnit.IsDead || (!tacticsUnit.IsConscious && ignoreUnconcious) || (isCop && !tacticsUnit.IsVisible && tacticsUnit.OutlineCount == 0))
			{
				continue;
			}
			float distance = Vector2.Distance(cellPosition, tacticsUnit.GridWorldPosition2D);
			if (distance < nearestDistance)
			{
				result = tacticsUnit;
				nearestDistance = distance;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds a what-if cover for the shooter standing at (x, y) with its current facing and keeps
	/// the conscious opponents it could shoot from there; the result is the shared tempUnitList.
	/// </summary>
	public List<TacticsUnit> GetOpponentsThatCanBeShotFromPosition(TacticsUnit unit, int x, int y, bool fenceAndWindowsBlockShot = false)
	{
		tempUnitList.Clear();
		List<TacticsUnit> opponentList = ((!(unit is Cop)) ? Cops : Enemies);
		for (int i = 0; i < opponentList.Count; i++)
		{
			TacticsUnit tacticsUnit = opponentList[i];
			if (tacticsUnit.IsConscious && CanShootUnitFromPosition(unit, tacticsUnit, x, y, fenceAndWindowsBlockShot))
			{
				tempUnitList.Add(tacticsUnit);
			}
		}
		return tempUnitList;
	}

	/// <summary>
	/// Keeps opponents able to shoot at all whose shot at (x, y) would be clear and would cross
	/// none of the cover that cell offers.
	/// </summary>
	public List<TacticsUnit> GetOpponentsThatCanShootPosition(TacticsUnit unit, int x, int y, bool unlimitedRange, bool fenceAndWindowsBlockShot = false)
	{
		tempUnitList.Clear();
		List<TacticsUnit> opponentList = ((!(unit is Cop)) ? Cops : Enemies);
		for (int i = 0; i < opponentList.Count; i++)
		{
			TacticsUnit tacticsUnit = opponentList[i];
			if (tacticsUnit.CanShootAtAll && CanShootPositionWithoutCover(tacticsUnit, x, y, unlimitedRange, fenceAndWindowsBlockShot))
			{
				tempUnitList.Add(tacticsUnit);
			}
		}
		return tempUnitList;
	}

	/// <summary>
	/// Keeps opponents able to shoot at all that, from their current cells, see the position with
	/// no cover in the way.
	/// </summary>
	public List<TacticsUnit> GetOpponentsThatSeePositionWithoutCover(TacticsUnit unit, int positionX, int positionY)
	{
		tempUnitList.Clear();
		List<TacticsUnit> opponentList = ((!(unit is Cop)) ? Cops : Enemies);
		for (int i = 0; i < opponentList.Count; i++)
		{
			TacticsUnit tacticsUnit = opponentList[i];
			if (tacticsUnit.CanShootAtAll && CanSeePositionWithoutCover(tacticsUnit.GridX, tacticsUnit.GridY, positionX, positionY))
			{
				tempUnitList.Add(tacticsUnit);
			}
		}
		return tempUnitList;
	}

	/// <summary>
	/// Computes the cover a unit would have at (x, y) into unitTempCover, then targets from the
	/// shooter's real cell with its real cover. True only if the shot is clear and crosses none of
	/// those cover edges; unlimited range uses int.MaxValue so the distance test always passes.
	/// </summary>
	public bool CanShootPositionWithoutCover(TacticsUnit shooter, int x, int y, bool unlimitedOpponentRange, bool fenceAndWindowsBlockShot)
	{
		unitTempCover.UpdateForPosition(x, y, shooter.transform.forward, false, shooter);
		int coverEdge;
		int targetCoverEdge = -1;
		int range = ((!unlimitedOpponentRange) ? Mathf.Max(shooter.CurrentShotRange, shooter.CurrentShotRange) : int.MaxValue);
		if (DoTargeting(shooter.GridX, shooter.GridY, x, y, shooter.Cover, unitTempCover, out coverEdge, out targetCoverEdge, range, fenceAndWindowsBlockShot) && targetCoverEdge == -1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Any covering edge on the ray decides: full cover, an edge bordering the target cell, or an
	/// edge on the same line as a cover edge around the target returns false. Half cover elsewhere
	/// leaves the view open.
	/// </summary>
	public bool CanSeePositionWithoutCover(int shooterX, int shooterY, int x, int y)
	{
		GetCoversAroundCell(x, y);
		rayCaster.RayCast(shooterX, shooterY, x, y, rayCastEdges, true, true, false, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes coverOnEdge = Grid.GetCoverOnEdge(edgeIndex);
			if (coverOnEdge != 0)
			{
				if (coverOnEdge == CoverTypes.Full)
				{
					return false;
				}
				if (Grid.IsEdgeAroundCell(edgeIndex, x, y))
				{
					return false;
				}
				if (IsEdgesOnTheSameLineOfAnyCoverAroundCell(edgesAroundCell, edgeIndex))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Lists the sides of the cell that carry any cover. A cell owns its S and W edges; its north
	/// side is the S edge of (x, y + 1) and its east side the W edge of (x + 1, y).
	/// </summary>
	private void GetCoversAroundCell(int x, int y)
	{
		edgesAroundCell.Clear();
		int southEdgeIndex = Grid.GetEdgeIndex(x, y, EdgeDirection.S);
		if (Grid.GetCoverOnEdge(southEdgeIndex) != 0)
		{
			edgesAroundCell.Add(southEdgeIndex);
		}
		int westEdgeIndex = Grid.GetEdgeIndex(x, y, EdgeDirection.W);
		if (Grid.GetCoverOnEdge(westEdgeIndex) != 0)
		{
			edgesAroundCell.Add(westEdgeIndex);
		}
		int northEdgeIndex = Grid.GetEdgeIndex(x, y + 1, EdgeDirection.S);
		if (Grid.GetCoverOnEdge(northEdgeIndex) != 0)
		{
			edgesAroundCell.Add(northEdgeIndex);
		}
		int eastEdgeIndex = Grid.GetEdgeIndex(x + 1, y, EdgeDirection.W);
		if (Grid.GetCoverOnEdge(eastEdgeIndex) != 0)
		{
			edgesAroundCell.Add(eastEdgeIndex);
		}
	}

	/// <summary>
	/// True when the edge lies on the same line as any listed cover edge, as
	/// EdgePosition.AreOnTheSameLine judges it.
	/// </summary>
	private bool IsEdgesOnTheSameLineOfAnyCoverAroundCell(List<int> edgesAroundCell, int edgeIndex)
	{
		EdgePosition edgeByIndex = Grid.GetEdgeByIndex(edgeIndex);
		for (int i = 0; i < edgesAroundCell.Count; i++)
		{
			EdgePosition coverEdgePosition = Grid.GetEdgeByIndex(edgesAroundCell[i]);
			if (EdgePosition.AreOnTheSameLine(edgeByIndex, coverEdgePosition))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Targets from (x, y) with the what-if cover against the target's real cell and cover, within
	/// the shooter's current range.
	/// </summary>
	public bool CanShootUnitFromPosition(TacticsUnit shooter, TacticsUnit target, int x, int y, bool fenceAndWindowsBlockShot)
	{
		unitTempCover.UpdateForPosition(x, y, shooter.transform.forward, false, shooter);
		int coverEdge;
		int targetCoverEdge;
		return DoTargeting(x, y, target.GridX, target.GridY, unitTempCover, target.Cover, out coverEdge, out targetCoverEdge, shooter.CurrentShotRange, fenceAndWindowsBlockShot);
	}

	public bool CanShoot(TacticsUnit shooter, TacticsUnit target, int range, bool fenceAndWindowsBlockShot = false)
	{
		int shooterX;
		int shooterY;
		int targetX;
		int targetY;
		int shooterCoverEdge;
		int targetCoverEdge;
		return CanShoot(shooter, target, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, range, fenceAndWindowsBlockShot);
	}

	/// <summary>
	/// First targets with unlimited range only to learn whether the ray crosses one of the
	/// shooter's own cover edges; if not, the result from its own cell is final. If it does, the
	/// own cell is tried first, then the shooter leans out through its cover openings: a single
	/// opening is tried alone, and with two both are tried and, if both work, the one nearer its
	/// aimed cell wins, ties going to the second. On failure every out value is -1.
	/// </summary>
	public bool CanShoot(TacticsUnit shooter, TacticsUnit target, out int shooterX, out int shooterY, out int shooterCoverEdge, out int targetX, out int targetY, out int targetCoverEdge, int range, bool fenceAndWindowsBlockShot = false)
	{
		DoTargeting(shooter.GridX, shooter.GridY, target.GridX, target.GridY, shooter.Cover, target.Cover, out shooterCoverEdge, out targetCoverEdge, int.MaxValue, fenceAndWindowsBlockShot);
		if (shooterCoverEdge == -1)
		{
			shooterX = shooter.GridX;
			shooterY = shooter.GridY;
			return CanGetShotAt(shooter, target, shooterX, shooterY, out targetX, out targetY, out shooterCoverEdge, out targetCoverEdge, range, fenceAndWindowsBlockShot);
		}
		int coverEdge;
		int targetCoverEdge2;
		if (CanGetShotAt(shooter, target, shooter.GridX, shooter.GridY, out targetX, out targetY, out coverEdge, out targetCoverEdge2, range, fenceAndWindowsBlockShot))
		{
			shooterCoverEdge = coverEdge;
			targetCoverEdge = targetCoverEdge2;
			shooterX = shooter.GridX;
			shooterY = shooter.GridY;
			return true;
		}
		shooter.Cover.GetOpeningShooting(shooterCoverEdge, shootingOpenings, null);
		if (shootingOpenings.Count == 0)
		{
			shooterX = (shooterY = (targetX = (targetY = (shooterCoverEdge = (targetCoverEdge = -1)))));
			return false;
		}
		if (shootingOpenings.Count == 1)
		{
			CoverOpening coverOpening = shootingOpenings[0];
			if (CanGetShotAt(shooter, target, coverOpening.X, coverOpening.Y, out targetX, out targetY, out coverEdge, out targetCoverEdge, range, fenceAndWindowsBlockShot))
			{
				shooterX = coverOpening.X;
				shooterY = coverOpening.Y;
				return true;
			}
			shooterX = (shooterY = (targetX = (targetY = (shooterCoverEdge = (targetCoverEdge = -1)))));
			return false;
		}
		CoverOpening coverOpening2 = shootingOpenings[0];
		CoverOpening coverOpening3 = shootingOpenings[1];
		bool canShootFromFirstOpening = CanGetShotAt(shooter, target, coverOpening2.X, coverOpening2.Y, out var targetX2, out var targetY2, out var shooterCoverEdge2, out targetCoverEdge2, range, fenceAndWindowsBlockShot);
		bool canShootFromSecondOpening = CanGetShotAt(shooter, target, coverOpening3.X, coverOpening3.Y, out var targetX3, out var targetY3, out var coverEdge2, out var targetCoverEdge3, range, fenceAndWindowsBlockShot);
		if (!canShootFromFirstOpening && !canShootFromSecondOpening)
		{
			shooterX = (shooterY = (targetX = (targetY = (shooterCoverEdge = (targetCoverEdge = -1)))));
			return false;
		}
		if (canShootFromFirstOpening && !canShootFromSecondOpening)
		{
			shooterX = coverOpening2.X;
			shooterY = coverOpening2.Y;
			targetX = targetX2;
			targetY = targetY2;
			targetCoverEdge = targetCoverEdge2;
			return true;
		}
		if (!canShootFromFirstOpening && canShootFromSecondOpening)
		{
			shooterX = coverOpening3.X;
			shooterY = coverOpening3.Y;
			targetX = targetX3;
			targetY = targetY3;
			targetCoverEdge = targetCoverEdge3;
			return true;
		}
		if (coverOpening2.DistanceToUnit(targetX2, targetY2) < coverOpening3.DistanceToUnit(targetX3, targetY3))
		{
			shooterX = coverOpening2.X;
			shooterY = coverOpening2.Y;
			targetX = targetX2;
			targetY = targetY2;
			targetCoverEdge = targetCoverEdge2;
		}
		else
		{
			shooterX = coverOpening3.X;
			shooterY = coverOpening3.Y;
			targetX = targetX3;
			targetY = targetY3;
			targetCoverEdge = targetCoverEdge3;
		}
		return true;
	}

	/// <summary>
	/// Target side of CanShoot. If the ray meets none of the target's cover edges, the direct
	/// result stands. Otherwise the target's openings for being shot become aim points: one alone,
	/// or two with the one nearer the shooter winning and ties going to the second. targetX and
	/// targetY give the cell actually aimed at, or -1 when there is no shot.
	/// </summary>
	private bool CanGetShotAt(TacticsUnit shooter, TacticsUnit target, int shooterX, int shooterY, out int targetX, out int targetY, out int shooterCoverEdge, out int targetCoverEdge, int range, bool fenceAndWindowsBlockShot)
	{
		targetX = -1;
		targetY = -1;
		bool canShoot = DoTargeting(shooterX, shooterY, target.GridX, target.GridY, shooter.Cover, target.Cover, out shooterCoverEdge, out targetCoverEdge, range, fenceAndWindowsBlockShot);
		if (targetCoverEdge == -1)
		{
			if (canShoot)
			{
				targetX = target.GridX;
				targetY = target.GridY;
			}
			return canShoot;
		}
		int coverEdge;
		int targetCoverEdge2;
		if (DoTargeting(shooterX, shooterY, target.GridX, target.GridY, shooter.Cover, target.Cover, out coverEdge, out targetCoverEdge2, range, fenceAndWindowsBlockShot))
		{
			shooterCoverEdge = coverEdge;
			targetCoverEdge = targetCoverEdge2;
			targetX = target.GridX;
			targetY = target.GridY;
			return true;
		}
		target.Cover.GetOpeningGettingShot(targetCoverEdge, shootingOpenings);
		if (shootingOpenings.Count == 0)
		{
			return false;
		}
		if (shootingOpenings.Count == 1)
		{
			bool result = DoTargeting(shooterX, shooterY, shootingOpenings[0].X, shootingOpenings[0].Y, shooter.Cover, target.Cover, out coverEdge, out targetCoverEdge2, range, fenceAndWindowsBlockShot);
			if (result)
			{
				shooterCoverEdge = coverEdge;
				targetX = shootingOpenings[0].X;
				targetY = shootingOpenings[0].Y;
			}
			return result;
		}
		bool canShootFirstOpening = DoTargeting(shooterX, shooterY, shootingOpenings[0].X, shootingOpenings[0].Y, shooter.Cover, target.Cover, out var shooterCoverEdge2, out var targetCoverEdge3, range, fenceAndWindowsBlockShot);
		bool canShootSecondOpening = DoTargeting(shooterX, shooterY, shootingOpenings[1].X, shootingOpenings[1].Y, shooter.Cover, target.Cover, out var coverEdge2, out var targetCoverEdge4, range, fenceAndWindowsBlockShot);
		if (!canShootFirstOpening && !canShootSecondOpening)
		{
			return false;
		}
		if (canShootFirstOpening && !canShootSecondOpening)
		{
			shooterCoverEdge = shooterCoverEdge2;
			targetX = shootingOpenings[0].X;
			targetY = shootingOpenings[0].Y;
			return true;
		}
		if (!canShootFirstOpening && canShootSecondOpening)
		{
			shooterCoverEdge = coverEdge2;
			targetX = shootingOpenings[1].X;
			targetY = shootingOpenings[1].Y;
			return true;
		}
		if (shootingOpenings[0].DistanceToUnit(shooterX, shooterY) < shootingOpenings[1].DistanceToUnit(shooterX, shooterY))
		{
			shooterCoverEdge = shooterCoverEdge2;
			targetX = shootingOpenings[0].X;
			targetY = shootingOpenings[0].Y;
		}
		else
		{
			shooterCoverEdge = coverEdge2;
			targetX = shootingOpenings[1].X;
			targetY = shootingOpenings[1].Y;
		}
		return true;
	}

	/// <summary>
	/// Checks range first, then walks the ray. With fenceAndWindowsBlockShot, closed and blocked
	/// windows, window fences and mid and high fences block outright and skip cover bookkeeping.
	/// Otherwise a window fence blocks and full cover blocks, while half cover never blocks; both
	/// cover kinds record the shooter's and target's cover edges on the ray, the last one found
	/// winning. A half wall beside the target gives true with targetCoverEdge set.
	/// </summary>
	private bool DoTargeting(int shooterX, int shooterY, int targetX, int targetY, UnitCover shooterCover, UnitCover targetCover, out int shooterCoverEdge, out int targetCoverEdge, int range, bool fenceAndWindowsBlockShot)
	{
		shooterCoverEdge = -1;
		targetCoverEdge = -1;
		if (CellData.DistanceInCells(shooterX, shooterY, targetX, targetY) > range)
		{
			return false;
		}
		shootingBlockages.Clear();
		rayCaster.RayCast(shooterX, shooterY, targetX, targetY, rayCastEdges, true, true, true, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes coverOnEdge = Grid.GetCoverOnEdge(edgeIndex);
			if (fenceAndWindowsBlockShot)
			{
				EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
				switch (edgeTypes)
				{
				case EdgeTypes.WindowClosed:
				case EdgeTypes.WindowFence:
				case EdgeTypes.MidFence:
				case EdgeTypes.HighFence:
				case EdgeTypes.BlockedWindow:
					shootingBlockages.Add(edgeIndex);
					continue;
				}
			}
			switch (coverOnEdge)
			{
			case CoverTypes.None:
				if (Grid.Edges[edgeIndex] == EdgeTypes.WindowFence)
				{
					shootingBlockages.Add(edgeIndex);
				}
				break;
			case CoverTypes.Full:
			{
				int shooterCoverEdgeIndex = shooterCover.GetCoverEdgeIndex(edgeIndex);
				if (shooterCoverEdgeIndex != -1)
				{
					shooterCoverEdge = shooterCoverEdgeIndex;
				}
				int targetCoverEdgeIndex = targetCover.GetCoverEdgeIndex(edgeIndex);
				if (targetCoverEdgeIndex != -1)
				{
					targetCoverEdge = targetCoverEdgeIndex;
				}
				shootingBlockages.Add(edgeIndex);
				break;
			}
			case CoverTypes.Half:
			{
				int shooterCoverEdgeIndex = shooterCover.GetCoverEdgeIndex(edgeIndex);
				if (shooterCoverEdgeIndex != -1)
				{
					shooterCoverEdge = shooterCoverEdgeIndex;
				}
				int targetCoverEdgeIndex = targetCover.GetCoverEdgeIndex(edgeIndex);
				if (targetCoverEdgeIndex != -1)
				{
					targetCoverEdge = targetCoverEdgeIndex;
				}
				break;
			}
			default:
				throw new Exception("Invalid cover type: " + coverOnEdge);
			}
		}
		return shootingBlockages.Count == 0;
	}

	/// <summary>
	/// Prefers a target shootable from where the shooter stands, reporting the shooter's own cell;
	/// only then searches within moving range.
	/// </summary>
	public TacticsUnit GetBestTargetToShoot(TacticsUnit shooter, bool ignoreUnconcious, TargetingTypes targeting, int actionPoints, out int destX, out int destY)
	{
		TacticsUnit bestTargetWithoutMoving = GetBestTargetWithoutMoving(shooter, ignoreUnconcious, targeting);
		if (bestTargetWithoutMoving != null)
		{
			destX = shooter.GridX;
			destY = shooter.GridY;
			return bestTargetWithoutMoving;
		}
		return GetBestTargetInMovingRange(shooter, ignoreUnconcious, targeting, actionPoints, out destX, out destY);
	}

	/// <summary>
	/// Cops get every active, attackable enemy. An enemy first gets the other enemies the enemy
	/// phase calls its opponents, unless only cops are wanted, and gets cops only when no enemy
	/// opponent was found and cops are not excluded. Unconscious units are dropped when
	/// ignoreUnconcious is set, and the result is the shared opponents list.
	/// </summary>
	public List<TacticsUnit> GetOpponents(TacticsUnit shooter, bool ignoreUnconcious, TargetingTypes targeting)
	{
		opponents.Clear();
		if (shooter is Cop)
		{
			for (int i = 0; i < Enemies.Count; i++)
			{
				TacticsUnit tacticsUnit = Enemies[i];
				if (tacticsUnit.IsActiveOnGround && tacticsUnit.CanBeAttacked && (!ignoreUnconcious || tacticsUnit.IsConscious))
				{
					opponents.Add(tacticsUnit);
				}
			}
		}
		else
		{
			if (targeting != TargetingTypes.OnlyCops)
			{
				for (int j = 0; j < Enemies.Count; j++)
				{
					Enemy enemy;
					if ((enemy = (Enemies[j] as Enemy)).IsActiveOnGround && enemy.CanBeAttacked)
					{
						if (!ignoreUnconcious || enemy.IsConscious)
						{
							if (battle.PhaseController.EnemyPhase.AreOpponents(shooter as Enemy, enemy))
							{
								opponents.Add(enemy);
							}
						}
					}
				}
			}
			if (opponents.Count == 0 && targeting != TargetingTypes.NoCops)
			{
				for (int k = 0; k < Cops.Count; k++)
				{
					TacticsUnit cop = Cops[k];
					if (cop.IsActiveOnGround && cop.CanBeAttacked && (!ignoreUnconcious || cop.IsConscious))
					{
						opponents.Add(cop);
					}
				}
			}
		}
		return opponents;
	}

	/// <summary>
	/// With IgnoreCopsIfPossible, if no opponent from the first list can be shot from here, a
	/// second pass tries cops alone.
	/// </summary>
	public TacticsUnit GetBestTargetWithoutMoving(TacticsUnit shooter, bool ignoreUnconcious, TargetingTypes targeting)
	{
		List<TacticsUnit> opponents = GetOpponents(shooter, ignoreUnconcious, targeting);
		TacticsUnit bestTargetWithoutMoving = GetBestTargetWithoutMoving(shooter, opponents);
		if (bestTargetWithoutMoving == null && targeting == TargetingTypes.IgnoreCopsIfPossible)
		{
			opponents = GetOpponents(shooter, ignoreUnconcious, TargetingTypes.OnlyCops);
			bestTargetWithoutMoving = GetBestTargetWithoutMoving(shooter, opponents);
		}
		return bestTargetWithoutMoving;
	}

	/// <summary>
	/// Unconscious opponents count here, and the search stops at the first one shootable within the
	/// shooter's range.
	/// </summary>
	public bool HasAnyTargetWithoutMoving(TacticsUnit shooter, TargetingTypes targeting)
	{
		List<TacticsUnit> opponents = GetOpponents(shooter, false, targeting);
		for (int i = 0; i < opponents.Count; i++)
		{
			TacticsUnit target = opponents[i];
			if (CanShoot(shooter, target, shooter.CurrentShotRange))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Nearest shootable opponent by world distance. The costly CanShoot runs only for opponents no
	/// farther than the best so far, and an equal distance replaces the earlier pick.
	/// </summary>
	public TacticsUnit GetBestTargetWithoutMoving(TacticsUnit shooter, List<TacticsUnit> opponents)
	{
		TacticsUnit result = null;
		float nearestDistance = float.MaxValue;
		for (int i = 0; i < opponents.Count; i++)
		{
			TacticsUnit tacticsUnit = opponents[i];
			float distance = Vector2.Distance(shooter.GridWorldPosition2D, tacticsUnit.GridWorldPosition2D);
			if (!(distance > nearestDistance) && CanShoot(shooter, tacticsUnit, shooter.CurrentShotRange))
			{
				result = tacticsUnit;
				nearestDistance = distance;
			}
		}
		return result;
	}

	/// <summary>
	/// With pinnedBecauseOfInjury set, only leg- or torso-wounded opponents count. Keeps the
	/// nearest shootable opponent whose cover on the edge the shot resolves against is of the
	/// requested type.
	/// </summary>
	public TacticsUnit GetBestTargetBasedOnCover(TacticsUnit shooter, List<TacticsUnit> opponents, CoverTypes cover, bool pinnedBecauseOfInjury)
	{
		TacticsUnit result = null;
		float nearestDistance = float.MaxValue;
		for (int i = 0; i < opponents.Count; i++)
		{
			TacticsUnit tacticsUnit = opponents[i];
			if (pinnedBecauseOfInjury && tacticsUnit.Injury != InjuryBodyParts.Leg && tacticsUnit.Injury != InjuryBodyParts.Torso)
			{
				continue;
			}
			int shooterCoverEdge;
			int shooterX;
			int shooterY;
			int targetX;
			int targetY;
			int targetCoverEdge;
			if (CanShoot(shooter, tacticsUnit, out shooterX, out shooterY, out shooterCoverEdge, out targetX, out targetY, out targetCoverEdge, shooter.CurrentShotRange))
			{
				float distance = Vector2.Distance(shooter.GridWorldPosition2D, tacticsUnit.GridWorldPosition2D);
				if (Grid.GetCoverOnEdge(targetCoverEdge) == cover && distance < nearestDistance)
				{
					result = tacticsUnit;
					nearestDistance = distance;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Picks the nearest opponent the path finder reaches at all, then follows a path capped at
	/// MaxMoveDistance × action points (4 × 2 = 8 steps) and returns the first stoppable cell after
	/// the start from which a shot would succeed, using a what-if cover facing world +x. If none
	/// works, the target is still returned with the farthest stoppable cell on the path, which may
	/// be the start. With no reachable opponent or no stoppable cell, null comes back with the
	/// shooter's own cell.
	/// </summary>
	public TacticsUnit GetBestTargetInMovingRange(TacticsUnit shooter, bool ignoreUnconcious, TargetingTypes targeting, int actionPoints, out int destX, out int destY, bool fenceAndWindowsBlockShot = false)
	{
		TacticsUnit tacticsUnit = null;
		float nearestDistance = float.MaxValue;
		List<TacticsUnit> opponents = GetOpponents(shooter, ignoreUnconcious, targeting);
		for (int i = 0; i < opponents.Count; i++)
		{
			TacticsUnit opponent = opponents[i];
			float distance = Vector2.Distance(shooter.GridWorldPosition2D, opponent.GridWorldPosition2D);
			if (!(distance > nearestDistance) && PathFinder.Search(shooter.GridX, shooter.GridY, opponent.GridX, opponent.GridY, int.MaxValue, true, path) != 0f)
			{
				tacticsUnit = opponent;
				nearestDistance = distance;
			}
		}
		if (tacticsUnit != null)
		{
			int shotRange = shooter.CurrentShotRange;
			PathFinder.SearchLimitedPath(shooter.GridX, shooter.GridY, tacticsUnit.GridX, tacticsUnit.GridY, shooter.MaxMoveDistance * actionPoints, path);
			for (int j = 1; j < path.Count; j++)
			{
				CellData cellData = path[j];
				if (CanUnitStopOnCell(cellData.PositionX, cellData.PositionY))
				{
					unitTempCover.UpdateForPosition(cellData.PositionX, cellData.PositionY, Vector3.right, false, shooter);
					int coverEdge;
					int targetCoverEdge;
					if (DoTargeting(cellData.PositionX, cellData.PositionY, tacticsUnit.GridX, tacticsUnit.GridY, unitTempCover, tacticsUnit.Cover, out coverEdge, out targetCoverEdge, shotRange, fenceAndWindowsBlockShot))
					{
						destX = cellData.PositionX;
						destY = cellData.PositionY;
						return tacticsUnit;
					}
				}
			}
			if (path.Count > 0)
			{
				for (int pathIndex = path.Count - 1; pathIndex >= 0; pathIndex--)
				{
					if (CanUnitStopOnCell(path[pathIndex].PositionX, path[pathIndex].PositionY))
					{
						destX = path[pathIndex].PositionX;
						destY = path[pathIndex].PositionY;
						return tacticsUnit;
					}
				}
			}
			destX = shooter.GridX;
			destY = shooter.GridY;
			return null;
		}
		destX = shooter.GridX;
		destY = shooter.GridY;
		return null;
	}

	public bool CanThrowTo(TacticsUnit unit, int targetX, int targetY, int minRange, int maxRange)
	{
		int shooterX;
		int shooterY;
		int coverEdge;
		return CanThrowTo(unit, targetX, targetY, minRange, maxRange, out shooterX, out shooterY, out coverEdge);
	}

	/// <summary>
	/// The target must be on the grid, at least minRange away, and passable or holding a unit. If
	/// the throw line meets none of the thrower's cover edges, it succeeds when nothing blocked and
	/// the target is within maxRange. Otherwise the stricter line test is tried from the thrower's
	/// cell, then from each cover opening in turn, and the first that works becomes the throw
	/// origin.
	/// </summary>
	public bool CanThrowTo(TacticsUnit unit, int targetX, int targetY, int minRange, int maxRange, out int shooterX, out int shooterY, out int coverEdge)
	{
		shooterX = -1;
		shooterY = -1;
		coverEdge = -1;
		if (targetX < 0 || targetX >= Grid.gridSizeX || targetY < 0 || targetY >= Grid.gridSizeY)
		{
			return false;
		}
		if (CellData.DistanceInCells(unit.GridX, unit.GridY, targetX, targetY) < minRange)
		{
			return false;
		}
		if (!Grid.GetCellBy2DCoords(targetX, targetY).IsPassable && GetObjectInCell(targetX, targetY) as TacticsUnit == null)
		{
			return false;
		}
		// CheckThrowing fills shootingBlockages, which the test just below reads.
		CheckThrowing(unit.GridX, unit.GridY, targetX, targetY, unit.Cover, out coverEdge);
		if (coverEdge == -1)
		{
			if (shootingBlockages.Count == 0 && CellData.DistanceInCells(unit.GridX, unit.GridY, targetX, targetY) <= maxRange)
			{
				shooterX = unit.GridX;
				shooterY = unit.GridY;
				return true;
			}
			return false;
		}
		if (CanThrowTo(unit.GridX, unit.GridY, targetX, targetY, maxRange))
		{
			shooterX = unit.GridX;
			shooterY = unit.GridY;
			return true;
		}
		unit.Cover.GetOpeningShooting(coverEdge, shootingOpenings, null);
		for (int i = 0; i < shootingOpenings.Count; i++)
		{
			CoverOpening coverOpening = shootingOpenings[i];
			if (CanThrowTo(coverOpening.X, coverOpening.Y, targetX, targetY, maxRange))
			{
				shooterX = coverOpening.X;
				shooterY = coverOpening.Y;
				return true;
			}
		}
		coverEdge = -1;
		return false;
	}

	/// <summary>
	/// High fences and window fences block. Full cover blocks unless it is one of the thrower's
	/// cover edges, which is recorded instead. Half cover is recorded when it is a thrower's cover
	/// edge and blocks when it is a closed or blocked window.
	/// </summary>
	private void CheckThrowing(int unitX, int unitY, int targetX, int targetY, UnitCover unitCover, out int coverEdge)
	{
		coverEdge = -1;
		shootingBlockages.Clear();
		rayCaster.RayCast(unitX, unitY, targetX, targetY, rayCastEdges, true, true, true, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes coverOnEdge = Grid.GetCoverOnEdge(edgeIndex);
			EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
			switch (coverOnEdge)
			{
			case CoverTypes.None:
				if (edgeTypes == EdgeTypes.HighFence || edgeTypes == EdgeTypes.WindowFence)
				{
					shootingBlockages.Add(edgeIndex);
				}
				break;
			case CoverTypes.Full:
			{
				int coverEdgeIndex = unitCover.GetCoverEdgeIndex(edgeIndex);
				if (coverEdgeIndex != -1)
				{
					coverEdge = coverEdgeIndex;
				}
				else
				{
					shootingBlockages.Add(edgeIndex);
				}
				break;
			}
			case CoverTypes.Half:
			{
				int coverEdgeIndex = unitCover.GetCoverEdgeIndex(edgeIndex);
				if (coverEdgeIndex != -1)
				{
					coverEdge = coverEdgeIndex;
				}
				if (edgeTypes == EdgeTypes.WindowClosed || edgeTypes == EdgeTypes.BlockedWindow)
				{
					shootingBlockages.Add(edgeIndex);
				}
				break;
			}
			default:
				throw new Exception("Invalid cover type: " + coverOnEdge);
			}
		}
	}

	/// <summary>
	/// Line test from a chosen origin: any full cover, high fence or window fence on the ray stops
	/// the throw, and among half-cover edges only a closed window does.
	/// </summary>
	private bool CanThrowTo(int shooterX, int shooterY, int targetX, int targetY, int range)
	{
		if (CellData.DistanceInCells(shooterX, shooterY, targetX, targetY) > range)
		{
			return false;
		}
		rayCaster.RayCast(shooterX, shooterY, targetX, targetY, rayCastEdges, true, true, true, false);
		for (int i = 0; i < rayCastEdges.Count; i++)
		{
			int edgeIndex = rayCastEdges[i];
			CoverTypes coverOnEdge = Grid.GetCoverOnEdge(edgeIndex);
			EdgeTypes edgeTypes = Grid.Edges[edgeIndex];
			switch (coverOnEdge)
			{
			case CoverTypes.None:
				if (edgeTypes == EdgeTypes.HighFence || edgeTypes == EdgeTypes.WindowFence)
				{
					return false;
				}
				break;
			case CoverTypes.Full:
				return false;
			case CoverTypes.Half:
				if (edgeTypes == EdgeTypes.WindowClosed)
				{
					return false;
				}
				break;
			default:
				throw new Exception("Invalid cover type: " + coverOnEdge);
			}
		}
		return true;
	}
}
