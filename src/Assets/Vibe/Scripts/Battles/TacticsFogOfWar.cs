/*
 * Keeps a per-cell map of what conscious cops can see, derives per-room visibility from it, and
 * paints a point-filtered texture with one pixel per grid cell, published as the global
 * "_FogOfWar". Initialize must run first. UpdateFogOfWarEverywhere rebuilds everything. The
 * incremental path is StartUpdatingForCop, which fills the cell map around one cop's position on
 * the caller's thread or a thread-pool thread, followed by ApplyUpdateForCop, which waits on
 * waitEvent and repaints nearby rooms whose visibility changed. Cell room ids start at 1, with 0
 * meaning no room, so per-room arrays use id minus one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

[ExecuteInEditMode]
public class TacticsFogOfWar : MonoBehaviour 
{
    /// <summary>
    /// Raised after each full or per-cop update and after the sniper room is set or cleared.
    /// </summary>
    public event Action OnVisibilityChanged;

    #region Fields

    /// <summary>
    /// InitializeTexture and FillRoom raise each channel to at least 0.2, so pure black is painted
    /// as dark grey.
    /// </summary>
    [SerializeField]
    private Color InvisibleAreaColor = Color.black;

    /// <summary>
    /// IsCellVisible does not treat cells in these rooms as visible just because their room is
    /// visible, unless the room is the sniper-scouted one.
    /// </summary>
    [SerializeField]
    [Tooltip("Objects in big rooms won't be visible just because the room is visible.")]
    private List<int> BigRoomIds = new List<int>();

    [SerializeField]
    [Tooltip("Objects in big rooms won't be visible just because the room is visible.")]
    public List<int> NoSniperScoutRoomIds = new List<int>();

    #endregion
    #region PrivateFields

    private Battleground battleground;
    private GridRayCaster rayCaster;
    /// <summary>
    /// Once set, the update methods return immediately, and nothing here clears it.
    /// </summary>
    private bool updateDisabled;
    /// <summary>
    /// Indexed [x, y] in grid cells. True when at least one cop can see the cell.
    /// </summary>
    private bool[,] visibilityMap;
    /// <summary>
    /// Indexed by room id minus one.
    /// </summary>
    private bool[] roomVisibility;

    /// <summary>
    /// updateX, updateY, updatingUnit and updateRange hold the pending per-cop pass. They are
    /// written by StartUpdatingForCop and read by UpdateVisiblityMap, possibly on another thread,
    /// and by ApplyUpdateForCop.
    /// </summary>
    private int updateX;
    private int updateY;
    private Cop updatingUnit;
    private int updateRange;
    /// <summary>
    /// Half-width of tempVisibilityMap. The array is only ever grown, never shrunk.
    /// </summary>
    private int maxSupportedRange;
    /// <summary>
    /// Square scratch map of side 2 * maxSupportedRange + 1, centred on the update position.
    /// </summary>
    private bool[,] tempVisibilityMap;
    /// <summary>
    /// Scratch list handed to CanCopSeeOptimized on every call.
    /// </summary>
    private List<int> hitEdges = new List<int>();

    /// <summary>
    /// Shared instance returned whenever updates are disabled.
    /// </summary>
    private List<TacticsObject> emptyObjectList = new List<TacticsObject>();

    /// <summary>
    /// Cover for the updating cop at its future position, recomputed in each pass.
    /// </summary>
    private UnitCover tempCover;
    /// <summary>
    /// Starts signalled. It is reset when an async pass is queued and set when a pass finishes, so
    /// WaitOne returns only when no pass is running.
    /// </summary>
    private ManualResetEvent waitEvent = new ManualResetEvent(true);

    /// <summary>
    /// 0 means no room is sniper-scouted.
    /// </summary>
    private int sniperVisibleRoom;
    private Texture2D fogOfWar;

    #endregion
    #region Methods

    public void Initialize(Battle battle, Battleground battleground)
    {
		this.battleground = battleground;
		// Must run before InitializeTexture, which reads the grid through battleground.
		rayCaster = new GridRayCaster(battle.grid);
        visibilityMap = new bool[battleground.Grid.gridSizeX, battleground.Grid.gridSizeY];
        roomVisibility = new bool[battleground.Grid.MaxRoomId];
        InitializeTexture();
        tempCover = new UnitCover(null, battle);
    }

    public void DisableUpdate()
    {
        updateDisabled = true;
    }

    /// <summary>
    /// Clears every cell to unseen and every pixel to white, then fills each cop's view square.
    /// Already-seen cells are skipped, so the result is the union over all cops. Afterwards each
    /// room is rechecked, and invisible rooms are painted dark. Cells outside any room stay white.
    /// </summary>
    public List<TacticsObject> UpdateFogOfWarEverywhere()
    {
        if(updateDisabled)
            return emptyObjectList;

        var grid = battleground.Grid;
        var gridSizeX = grid.gridSizeX;
        var gridSizeY = grid.gridSizeY;

        for (int x = 0; x < gridSizeX; ++x)
        {
            for (int y = 0; y < gridSizeY; ++y)
            {
                visibilityMap[x, y] = false;
                fogOfWar.SetPixel(x, y, Color.white);
            }
        }

        for (int i = 0, iMax = battleground.Cops.Count; i < iMax; ++i)
        {
            var cop = battleground.Cops[i] as Cop;

            for (int x = cop.GridX - cop.MaxViewDistance; x <= cop.GridX + cop.MaxViewDistance; ++x)
            {
                if(x < 0 || x >= grid.gridSizeX)
                    continue;
                for (int y = cop.GridY - cop.MaxViewDistance; y <= cop.GridY + cop.MaxViewDistance; ++y)
                {
                    if(y < 0 || y >= grid.gridSizeY)
                        continue;

                    // Skips the line-of-sight test for cells an earlier cop already sees.
                    if(visibilityMap[x, y])
                        continue;

                    visibilityMap[x, y] = battleground.CopCanSee(cop, x, y);
                }
            }
        }

        for (int roomId = 0; roomId < grid.MaxRoomId; ++roomId)
        {
            var bounds = grid.RoomBounds[roomId];
            // Room id is roomId + 1 because cell ids are 1-based while RoomBounds is 0-based.
            roomVisibility[roomId] = CheckRoomVisibility(roomId + 1, bounds);

            if (!IsRoomVisible(roomId + 1))
                FillRoom(roomId + 1, bounds, InvisibleAreaColor);
        }

        // Uploads all SetPixel changes in a single call.
        fogOfWar.Apply();

        if (OnVisibilityChanged != null)
            OnVisibilityChanged();

        return battleground.UpdateObjectVisibility(null, null);
    }

    /// <summary>
    /// futureX and futureY let a caller preview visibility from a cell the cop has not moved to
    /// yet. updateRange widens the cop's view distance by additionalRange.
    /// </summary>
    public void StartUpdatingForCop(Cop cop, int futureX, int futureY, int additionalRange, bool async)
    {
        if(updateDisabled)
            return;

        updatingUnit = cop;
        updateX = futureX;
        updateY = futureY;
        updateRange = cop.MaxViewDistance + additionalRange;

        // Blocks until any earlier queued pass finishes, since every pass writes the same scratch
        // and visibility maps.
        waitEvent.WaitOne();
        
        if (async)
        {
            // Reset before queueing, so ApplyUpdateForCop and the next StartUpdatingForCop wait
            // until the worker calls Set.
            waitEvent.Reset();
            ThreadPool.QueueUserWorkItem(UpdateVisiblityMap, null);
        }
        else
        {
            // Runs on the caller's thread, and the event stays signalled throughout.
            UpdateVisiblityMap(null);
        }
    }

    private void CancelAsyncUpdate()
    {
        // Lets any running pass finish, then forgets the pending cop.
        if(updatingUnit != null)
        {
            waitEvent.WaitOne();
            updatingUnit = null;
        }
    }

    /// <summary>
    /// Must follow StartUpdatingForCop. Only rooms for which bounds.IsInside accepts the cop's
    /// current cell with updateRange are rechecked. A room is repainted, and the texture uploaded,
    /// only when its visibility flips, but the event fires in every case.
    /// </summary>
    public List<TacticsObject> ApplyUpdateForCop(List<TacticsObject> excludingObjects = null)
    {
        if(updateDisabled)
            return emptyObjectList;

        waitEvent.WaitOne();

        // Takes the pending cop and clears the field, so each Start is applied once.
        var unit = updatingUnit;
        updatingUnit = null;

        var grid = battleground.Grid;
        bool anyChanges = false;

        for (int roomId = 0; roomId < grid.MaxRoomId; ++roomId)
        {
            var bounds = grid.RoomBounds[roomId];

            if(bounds.IsInside(unit.GridX, unit.GridY, updateRange))
            {
                bool visible = CheckRoomVisibility(roomId + 1, bounds);
                if (roomVisibility[roomId] != visible)
                {
                    roomVisibility[roomId] = visible;
                    FillRoom(roomId + 1, bounds, roomVisibility[roomId] ? Color.white : InvisibleAreaColor);
                    anyChanges = true;
                }
            }
        }

        if (anyChanges)
            fogOfWar.Apply();

        if (OnVisibilityChanged != null)
            OnVisibilityChanged();

        return battleground.UpdateObjectVisibility(unit, excludingObjects);
    }

    /// <summary>
    /// Synchronous preview at the cop's current cell, applied immediately.
    /// </summary>
    public List<TacticsObject> UpdateForCop(Cop cop, int additionalRange = 0, List<TacticsObject> excludingObjects = null)
    {
        StartUpdatingForCop(cop, cop.GridX, cop.GridY, additionalRange, false);
        return ApplyUpdateForCop(excludingObjects);
    }

    /// <summary>
    /// Worker for StartUpdatingForCop. It recomputes only the window of cells within updateRange of
    /// the update position, clamped to the grid. That window is tested against every conscious cop
    /// using each cop's own view distance.
    /// </summary>
    private void UpdateVisiblityMap(object obj)
    {
        if(maxSupportedRange < updateRange)
        {
            // For example, updateRange 12 needs a 25 by 25 array.
            int range = (updateRange * 2) + 1;
            tempVisibilityMap = new bool[range, range];
            maxSupportedRange = updateRange;
        }

        var grid = battleground.Grid;

        int minX = Mathf.Clamp(updateX - updateRange, 0, grid.gridSizeX - 1);
        int maxX = Mathf.Clamp(updateX + updateRange, 0, grid.gridSizeX - 1);
        int minY = Mathf.Clamp(updateY - updateRange, 0, grid.gridSizeY - 1);
        int maxY = Mathf.Clamp(updateY + updateRange, 0, grid.gridSizeY - 1);

        // These offsets map grid coordinates to scratch coordinates. With updateX 10 and
        // updateRange 12, dX is 2, so grid x 0 maps to scratch column 2 and x 22 maps to column
        // 24.
        int dX = -updateX + updateRange;
        int dY = -updateY + updateRange;

        // The first conscious cop overwrites stale scratch values. Later cops only test cells
        // still unseen, which ORs their views together.
        bool addtiveVisibility = false;

        for (int copId = 0, copIdMax = battleground.Cops.Count; copId < copIdMax; ++copId)
        {
            var cop = battleground.Cops[copId] as Cop;

            if(!cop.IsConscious)
                continue;

            int copPosX;
            int copPosY;

            UnitCover currentCover;

            // The updating cop is tested from the previewed cell with cover computed there. Other
            // cops use their current cells and their own Cover.
            if(cop == updatingUnit)
            {
                copPosX = updateX;
                copPosY = updateY;
                tempCover.UpdateForPosition(copPosX, copPosY, Vector3.forward, false, cop);
                currentCover = tempCover;
            }
            else
            {
                copPosX = cop.GridX;
                copPosY = cop.GridY;
                currentCover = cop.Cover;
            }

            int maxViewDistance = cop.MaxViewDistance;

            for (int x = minX; x <= maxX; ++x)
            {
                int copRelativeX = x + dX;
                for (int y = minY; y <= maxY; ++y)
                {
                    int copRelativeY = y + dY;

                    if(!addtiveVisibility || !tempVisibilityMap[copRelativeX, copRelativeY])
                        tempVisibilityMap[copRelativeX, copRelativeY] = battleground.CanCopSeeOptimized(cop, currentCover, copPosX, copPosY, x, y, maxViewDistance, rayCaster, hitEdges);
                }
            }

            addtiveVisibility = true;
        }

        // Copies the window back. Cells outside it keep their earlier values.
        for (int x = minX; x <= maxX; ++x)
        {
            int copRelativeX = x + dX;
            for (int y = minY; y <= maxY; ++y)
            {
                int copRelativeY = y + dY;

                visibilityMap[x, y] = tempVisibilityMap[copRelativeX, copRelativeY];
            }
        }

        // Signals completion to any thread blocked in WaitOne.
        waitEvent.Set();
    }

    /// <summary>
    /// A cell counts as visible if some cop sees it directly. Otherwise it counts if its room is
    /// visible and lit, except in big rooms unless that room is sniper-scouted. Room id 0 fails at
    /// IsRoomVisible, so IsLightOn is not called for it.
    /// </summary>
    public bool IsCellVisible(int x, int y)
    {
        if(visibilityMap[x, y])
            return true;

        int roomId = battleground.Grid.CellRoomIds[battleground.Grid.GetCellIndex(x, y)];

        return IsRoomVisible(roomId) 
            && battleground.IsLightOn(roomId)
            && (!BigRoomIds.Contains(roomId) || roomId == sniperVisibleRoom);
    }

    /// <summary>
    /// Cells outside rooms (id 0) are never room-visible, and the sniper-scouted room always is.
    /// </summary>
    public bool IsRoomVisible(int roomId)
    {
		if (roomId == 0)
			return false;

        if(sniperVisibleRoom == roomId)
            return true;
        
        return roomVisibility[roomId -1];
    }

    /// <summary>
    /// Only repaints the texture white. roomVisibility and object visibility are left as they are.
    /// </summary>
    public void OverrideRoomVisibility(int roomId)
    {
        if(roomId == 0)
            return;

        var bounds = battleground.Grid.RoomBounds[roomId - 1];
        FillRoom(roomId, bounds, Color.white);
        fogOfWar.Apply();
    }

    /// <summary>
    /// Tints the room's pixels. The clamp in FillRoom leaves this colour unchanged because every
    /// channel is already at least 0.2.
    /// </summary>
    public void BeginRoomHighlight(int roomId)
    {
        var bounds = battleground.Grid.RoomBounds[roomId - 1];
        FillRoom(roomId, bounds, new Color(.5f, .25f, .25f, 1f));
        fogOfWar.Apply();
    }

    /// <summary>
    /// Paints the room dark regardless of whether it is visible.
    /// </summary>
    public void RestRoomFogOfWar(int roomId)
    {
        var bounds = battleground.Grid.RoomBounds[roomId - 1];
        FillRoom(roomId, bounds, InvisibleAreaColor);
        fogOfWar.Apply();
    }

    /// <summary>
    /// Makes IsRoomVisible report this room as visible, and lets its cells pass the big-room check
    /// in IsCellVisible, until ClearSniperVisibleRoom is called. Object visibility is refreshed
    /// immediately.
    /// </summary>
    public void SetSniperVisibleRoom(int roomId)
    {
        sniperVisibleRoom = roomId;
        var bounds = battleground.Grid.RoomBounds[roomId - 1];
        FillRoom(roomId, bounds, Color.white);

        if (OnVisibilityChanged != null)
            OnVisibilityChanged();
        fogOfWar.Apply();
        battleground.UpdateObjectVisibility(null, null);
    }

    public void ClearSniperVisibleRoom()
    {
        if(sniperVisibleRoom == 0)
            return;

        int roomId = sniperVisibleRoom;
        // Cleared before the IsRoomVisible check below, so the room is judged by its own computed
        // visibility.
        sniperVisibleRoom = 0;
        var bounds = battleground.Grid.RoomBounds[roomId - 1];

        if(!IsRoomVisible(roomId))
            FillRoom(roomId, bounds, InvisibleAreaColor);

        if (OnVisibilityChanged != null)
            OnVisibilityChanged();
        fogOfWar.Apply();
        battleground.UpdateObjectVisibility(null, null);
    }

    /// <summary>
    /// Only the scouted room is saved. The cell and room maps are recomputed by later updates.
    /// </summary>
    public void SaveState(TacticsSaveState state)
    {
        state.SniperScoutedRoom = sniperVisibleRoom;
    }

    public void LoadFromSavedState(TacticsSaveState state)
    {
        // Waits for any running pass so it cannot write the maps while state is being restored.
        CancelAsyncUpdate();
        sniperVisibleRoom = state.SniperScoutedRoom;
    }

    #endregion
    #region PrivateMethods

    /// <summary>
    /// Coordinates outside the grid, and cells with room id 0, count as outside any room.
    /// </summary>
    private bool IsInsideRoom(int x, int y)
    {
        if(x < 0 || x >= battleground.Grid.gridSizeX || y < 0 || y >= battleground.Grid.gridSizeY)
            return false;

        int cellIndex = battleground.Grid.GetCellIndex(x, y);

        return battleground.Grid.CellRoomIds[cellIndex] != 0;
    }

    #endregion
    #region UnityMessages

    void Awake()
    {
        // In the editor, a white texture is bound so shaders that sample "_FogOfWar" show no fog.
        // In play mode, the texture is bound by InitializeTexture instead.
        if(!Application.isPlaying)
        {
            Shader.SetGlobalTexture("_FogOfWar", Texture2D.whiteTexture);
            return;
        }
    }

    /// <summary>
    /// Destroys the runtime texture created by InitializeTexture.
    /// </summary>
    void OnDestroy()
    {
        if(fogOfWar != null)
        {
            Destroy(fogOfWar);
        }
        fogOfWar = null;
    }

    /// <summary>
    /// One pixel per cell, with no mipmaps. Point filtering keeps cell edges hard, and Clamp stops
    /// wrapping at the map edges. The whole map starts dark until the first update paints it.
    /// </summary>
    private void InitializeTexture()
    {
        int width = battleground.Grid.gridSizeX;
        int height = battleground.Grid.gridSizeY;
        
        fogOfWar = new Texture2D(width, height, TextureFormat.RGB24, false);
        fogOfWar.wrapMode = TextureWrapMode.Clamp;
        fogOfWar.filterMode = FilterMode.Point;

        // Each channel is clamped to [0.2, 1], so the default black becomes (0.2, 0.2, 0.2, 1).
        InvisibleAreaColor = new Color(
            Mathf.Clamp(InvisibleAreaColor.r, 0.2f, 1f),
            Mathf.Clamp(InvisibleAreaColor.g, 0.2f, 1f),
            Mathf.Clamp(InvisibleAreaColor.b, 0.2f, 1f),
            Mathf.Clamp(InvisibleAreaColor.a, 0.2f, 1f)
            );
        
        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                fogOfWar.SetPixel(i, j, InvisibleAreaColor);
            }
        }
        fogOfWar.Apply();
        Shader.SetGlobalTexture("_FogOfWar", fogOfWar);
        Shader.SetGlobalVector("_MapSize", new Vector2(width, height));
        Shader.SetGlobalVector("_MapPadding", new Vector2(0f, 0f));
    }

    /// <summary>
    /// A room is visible as soon as one seen cell inside its bounds carries its id. The id check is
    /// needed because bounds can also cover cells of other rooms.
    /// </summary>
    private bool CheckRoomVisibility(int roomId, GridBounds bounds)
    {
        var grid = battleground.Grid;
        var cellRoomIds = battleground.Grid.CellRoomIds;

        for (int x = bounds.X1; x <= bounds.X2; ++x)
        {
            for (int y = bounds.Y1; y <= bounds.Y2; ++y)
            {
                if (!visibilityMap[x, y])
                    continue;

                int cellIndex = grid.GetCellIndex(x, y);
                if (cellRoomIds[cellIndex] == roomId)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Paints only cells carrying roomId, with each channel raised to at least 0.2, so white stays
    /// white. It does not call Apply, so callers must upload the texture themselves.
    /// </summary>
    private void FillRoom(int roomId, GridBounds bounds, Color color)
    {
        var grid = battleground.Grid;
        var cellRoomIds = battleground.Grid.CellRoomIds;
        color = new Color(
            Mathf.Clamp(color.r, 0.2f, 1f),
            Mathf.Clamp(color.g, 0.2f, 1f),
            Mathf.Clamp(color.b, 0.2f, 1f),
            Mathf.Clamp(color.a, 0.2f, 1f)
            );

        for (int x = bounds.X1; x <= bounds.X2; ++x)
        {
            for (int y = bounds.Y1; y <= bounds.Y2; ++y)
            {
                int cellIndex = grid.GetCellIndex(x, y);
                if (cellRoomIds[cellIndex] == roomId)
                    fogOfWar.SetPixel(x, y, color);
            }
        }
    }

    #endregion
}
