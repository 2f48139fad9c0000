/*
 * Holds the placement data for a grid-based battle map as Unity-serializable lists: enemies, cops,
 * doors and windows, loot, lootable objects, switches, hostages, civilians, spawn points,
 * contracts and more. Entries are keyed by cell coordinates, or by edge index for doors and
 * windows. Lookups scan a list and return the first entry whose X/Y or EdgeIndex matches, and most
 * cell getters append a new entry when none matches. For a grid resize, the Collect methods gather
 * door and window data that CleanUpAfterResize hands out in order, and ShiftData moves every
 * stored position. CleanUpForDataCollection reconciles the lists with what the grid's cells and
 * edges currently hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marked Serializable so Unity can store the public lists with a level; every list starts empty
/// rather than null, so callers can iterate after construction without null checks.
/// </summary>
[Serializable]
public class BattleStartData
{
    /// <summary>
    /// Enemies are matched to cells through EnemySource.PositionX and PositionY rather than through
    /// X/Y fields of their own.
    /// </summary>
    public List<EnemyData> EnemyDataList = new List<EnemyData>();
    /// <summary>
    /// Doors and windows are keyed by grid edge index, not by cell coordinates, so ShiftData remaps
    /// them through BattleGrid.ShiftEdgeIndex instead of adding offsets.
    /// </summary>
    public List<DoorData> DoorData = new List<DoorData>();
    public List<WindowData> WindowData = new List<WindowData>();
    /// <summary>
    /// Each cop has a cell position plus a slot group and slot index; CreateNewCopData gives out
    /// the lowest slot index that is free in the Contracts.Default group.
    /// </summary>
    public List<CopData> CopDataList = new List<CopData>();
    public List<TacticsLootData> LootDataList = new List<TacticsLootData>();
    /// <summary>
    /// Lootable entries pair a cell with a scene GameObject, so they can be found by coordinates or
    /// by the object itself.
    /// </summary>
    public List<TacticsLootableObjectData> LootableObjectDataList = new List<TacticsLootableObjectData>();
    public List<TacticsLightSiwtchData> LightSwitchList = new List<TacticsLightSiwtchData>();
    public List<TacticsCameraFeedData> CameraFeedList = new List<TacticsCameraFeedData>();
    public List<TacticsHostageData> HostageList = new List<TacticsHostageData>();
    public List<TacticsBombData> BombList = new List<TacticsBombData>();
    public List<SwitchData> SwitchList = new List<SwitchData>();
    public List<EnemySpawnPointData> EnemySpawnPoints = new List<EnemySpawnPointData>();
    public List<CivilianData> CivilianList = new List<CivilianData>();
    //Side jobs
    public List<ContractData> ContractDataList = new List<ContractData>();
    public List<TacticsHordeLootData> HordeLootDataList = new List<TacticsHordeLootData>();
    /// <summary>
    /// Returns the first enemy whose source position equals the cell's position, or null; unlike
    /// most cell getters here it never creates an entry.
    /// </summary>
    public EnemyData GetEnemyDataForCell(CellData cell)
    {
        for (int i = 0; i < EnemyDataList.Count; i++)
        {
            var data = EnemyDataList[i];
            if (data.EnemySource.PositionX == cell.PositionX && data.EnemySource.PositionY == cell.PositionY)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Read-only lookup of the first cop placed on the given cell; returns null when there is none.
    /// </summary>
    public CopData GetCopDataForCelll(CellData cell)
    {

        for (int i = 0; i < CopDataList.Count; i++)
        {
            var data = CopDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds a cop by its group and index pair; CreateNewCopData calls this once per candidate
    /// index, so the slot search scans the list repeatedly.
    /// </summary>
    public CopData GetCopDataForSlotIndex(Contracts group, int slotIndex)
    {
        for (int i = 0; i < CopDataList.Count; i++)
        {
            var data = CopDataList[i];
            if (data.SlotGroup == group && data.SlotIndex == slotIndex)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Removes only the first cop found on the cell and then stops; any later cop entries with the
    /// same coordinates stay in the list.
    /// </summary>
    public void RemoveCopData(CellData cell)
    {
        for (int i = 0; i < CopDataList.Count; i++)
        {
            var data = CopDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                CopDataList.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Places a new cop on the cell and gives it the lowest slot index not used in the
    /// Contracts.Default group.
    /// </summary>
    public CopData CreateNewCopData(CellData cell)
    {
        // The search loop runs up to and including Count. With n cops, at most n indices can be
        // taken, so one of the n + 1 candidates 0..n is always free and freeIndex never stays -1.
        // Example: three cops hold Default slots 0, 1 and 3; 0 and 1 are taken and 2 is free, so
        // the new cop gets slot 2.
        int freeIndex = -1;
        //0 is the first
        for (int i = 0; i < CopDataList.Count + 1; i++)
        {
            if (GetCopDataForSlotIndex(Contracts.Default, i) == null)
            {
                freeIndex = i;
                break;
            }
        }
        // SlotGroup is not set here, so the new cop keeps the default value of the Contracts enum.
        // The entry is appended even if another cop already sits on the same cell.
        var newData = new CopData() { X = cell.PositionX, Y = cell.PositionY, SlotIndex = freeIndex };
        CopDataList.Add(newData);

        return newData;
    }
    //-------------------------------
    public TacticsCameraFeedData GetCameraFeedData(CellData cell)
    {
        // Get-or-create: returns the camera feed on the cell, or appends and returns a new one
        // that holds only the coordinates, so even a plain lookup grows the list. The light
        // switch, hostage, bomb, switch, loot, lootable, spawn point, civilian and horde loot
        // getters below follow the same pattern.
        for (int i = 0; i < CameraFeedList.Count; i++)
        {
            var data = CameraFeedList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new TacticsCameraFeedData() { X = cell.PositionX, Y = cell.PositionY };
        CameraFeedList.Add(newData);
        return newData;
    }

    public void RemoveCameraFeedData(CellData cell)
    {
        // Removes every camera feed on the cell. Stepping i back after RemoveAt re-examines the
        // element that slid into slot i, so adjacent duplicates are not skipped.
        for (int i = 0; i < CameraFeedList.Count; i++)
        {
            var data = CameraFeedList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                CameraFeedList.RemoveAt(i);
                i--;
            }
        }
    }
    //-------------
    public TacticsLightSiwtchData GetLightSwitchData(CellData cell)
    {
        for (int i = 0; i < LightSwitchList.Count; i++)
        {
            var data = LightSwitchList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new TacticsLightSiwtchData() { X = cell.PositionX, Y = cell.PositionY };
        LightSwitchList.Add(newData);
        return newData;
    }

    public void RemoveLightSiwtchData(CellData cell)
    {
        // Removes every light switch entry on the cell, using the same step back after each
        // removal as the camera feed removal.
        for (int i = 0; i < LightSwitchList.Count; i++)
        {
            var data = LightSwitchList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                LightSwitchList.RemoveAt(i);
                i--;
            }
        }
    }
    //---------
    public TacticsHostageData GetHostageData(CellData cell)
    {
        for (int i = 0; i < HostageList.Count; i++)
        {
            var data = HostageList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new TacticsHostageData() { X = cell.PositionX, Y = cell.PositionY };
        HostageList.Add(newData);
        return newData;
    }

    public void RemoveHostageData(CellData cell)
    {
        // Removes every hostage on the cell, not just the first match.
        for (int i = 0; i < HostageList.Count; i++)
        {
            var data = HostageList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                HostageList.RemoveAt(i);
                i--;
            }
        }
    }
    //---------
    public TacticsBombData GetBombData(CellData cell)
    {
        for (int i = 0; i < BombList.Count; i++)
        {
            var data = BombList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new TacticsBombData() { X = cell.PositionX, Y = cell.PositionY };
        BombList.Add(newData);
        return newData;
    }

    public void RemoveBombData(CellData cell)
    {
        // Removes every bomb entry on the cell, stepping back after each removal.
        for (int i = 0; i < BombList.Count; i++)
        {
            var data = BombList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                BombList.RemoveAt(i);
                i--;
            }
        }
    }
    //---------
    public SwitchData GetSwitchData(CellData cell)
    {
        for (int i = 0; i < SwitchList.Count; i++)
        {
            var data = SwitchList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new SwitchData() { X = cell.PositionX, Y = cell.PositionY };
        SwitchList.Add(newData);
        return newData;
    }

    public void RemoveBuzzSwitchData(CellData cell)
    {
        // Removes every SwitchList entry on the cell, matching on X and Y only.
        for (int i = 0; i < SwitchList.Count; i++)
        {
            var data = SwitchList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                SwitchList.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Returns the first door whose EdgeIndex equals edgeIndex, or null. It never creates data,
    /// which lets the resize and cleanup code use null to find door edges that still lack data.
    /// </summary>
    public DoorData GetDoorDataForEdge(int edgeIndex)
    {
        for (int i = 0; i < DoorData.Count; i++)
        {
            var data = DoorData[i];
            if (data.EdgeIndex == edgeIndex)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Window counterpart of GetDoorDataForEdge: returns the first match by edge index, or null,
    /// and never adds an entry.
    /// </summary>
    public WindowData GetWindowDataForEdge(int edgeIndex)
    {
        for (int i = 0; i < WindowData.Count; i++)
        {
            var data = WindowData[i];
            if (data.EdgeIndex == edgeIndex)
            {
                return data;
            }
        }
        return null;
    }



    //----------------
    public TacticsLootData GetLootDataForCell(CellData cell)
    {
        // Get-or-create for loot: a cell with no loot entry receives a new TacticsLootData that
        // holds only its coordinates.
        for (int i = 0; i < LootDataList.Count; i++)
        {
            var data = LootDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        TacticsLootData newData = new TacticsLootData();
        newData.X = cell.PositionX;
        newData.Y = cell.PositionY;
        LootDataList.Add(newData);
        return newData;
    }

    public void RemoveLootFromCell(CellData cell)
    {
        // Unlike most removal methods here, stops after the first loot entry on the cell.
        for (int i = 0; i < LootDataList.Count; i++)
        {
            var data = LootDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                LootDataList.RemoveAt(i);
                return;
            }
        }
    }
    //---------------------
    public int GetLootableObjectIndexForCell(CellData cell)
    {
        // Returns the list position of the first lootable on the cell, or -1. This tests for a
        // lootable without the side effect of GetLootableObjectDataForCell, which creates one.
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            var data = LootableObjectDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return i;
            }
        }
        return -1;
    }

    public TacticsLootableObjectData GetLootableObjectDataForCell(CellData cell)
    {
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            var data = LootableObjectDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        TacticsLootableObjectData newData = new TacticsLootableObjectData();
        newData.X = cell.PositionX;
        newData.Y = cell.PositionY;
        LootableObjectDataList.Add(newData);
        return newData;
    }

    public void RemoveLootableObjectFromCell(CellData cell)
    {
        // Removes only the first lootable entry on the cell.
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            var data = LootableObjectDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                LootableObjectDataList.RemoveAt(i);
                return;
            }
        }
    }

    public TacticsLootableObjectData GetLootableObject(GameObject gameObject)
    {
        // Reverse lookup from a scene object to its lootable entry, comparing with Unity's
        // GameObject equality; returns null when no entry references the object.
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            if (LootableObjectDataList[i].LootableObject == gameObject)
            {
                return LootableObjectDataList[i];
            }
        }
        return null;
    }

    public EnemySpawnPointData GetEnemySpawnPointData(CellData cell)
    {
        // Get-or-create for enemy spawn points; the new point keeps MeshIndex at 0.
        for (int i = 0; i < EnemySpawnPoints.Count; i++)
        {
            var data = EnemySpawnPoints[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new EnemySpawnPointData() { X = cell.PositionX, Y = cell.PositionY };
        EnemySpawnPoints.Add(newData);
        return newData;
    }

    public void RemoveEnemySpawnPointData(CellData cell)
    {
        // Removes every spawn point on the cell, stepping back after each removal.
        for (int i = 0; i < EnemySpawnPoints.Count; i++)
        {
            var data = EnemySpawnPoints[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                EnemySpawnPoints.RemoveAt(i);
                i--;
            }
        }
    }
    //--------------------------------
    public CivilianData GetCivilianData(CellData cell)
    {
        // Get-or-create for civilians; the new entry has no spawn transform, cover objects or
        // prefab name.
        for (int i = 0; i < CivilianList.Count; i++)
        {
            var data = CivilianList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new CivilianData() { X = cell.PositionX, Y = cell.PositionY };
        CivilianList.Add(newData);
        return newData;
    }

    public void RemoveCivilianData(CellData cell)
    {
        // Removes every civilian on the cell, not just the first.
        for (int i = 0; i < CivilianList.Count; i++)
        {
            var data = CivilianList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                CivilianList.RemoveAt(i);
                i--;
            }
        }
    }
    //----------
    public TacticsHordeLootData GetHordeLootData(CellData cell)
    {
        // Get-or-create for horde loot; Mesh starts at the default value of TacticsHordeLoot.
        for (int i = 0; i < HordeLootDataList.Count; i++)
        {
            var data = HordeLootDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                return data;
            }
        }

        var newData = new TacticsHordeLootData() { X = cell.PositionX, Y = cell.PositionY };
        HordeLootDataList.Add(newData);
        return newData;
    }

    public void RemoveHordeLootData(CellData cell)
    {
        for (int i = 0; i < HordeLootDataList.Count; i++)
        {
            var data = HordeLootDataList[i];
            if (data.X == cell.PositionX && data.Y == cell.PositionY)
            {
                HordeLootDataList.RemoveAt(i);
                i--;
            }
        }
    }
    //----------
    public Contracts GetCellContract(int cellX, int cellY)
    {
        // Cells without a contract entry report Contracts.Default, so callers never get null; only
        // the first entry for a cell is read.
        for (int i = 0; i < ContractDataList.Count; i++)
        {
            var data = ContractDataList[i];
            if (data.X == cellX && data.Y == cellY)
            {
                return data.Contract;
            }
        }

        return Contracts.Default;
    }

    public void SetCellContract(int cellX, int cellY, Contracts contract)
    {
        // Updates the first entry for the cell in place, or appends a new one.
        // CleanUpForDataCollection later drops any entry whose Contract is the zero Contracts
        // value.
        for (int i = 0; i < ContractDataList.Count; i++)
        {
            var data = ContractDataList[i];
            if (data.X == cellX && data.Y == cellY)
            {
                data.Contract = contract;
                return;
            }
        }

        var newData = new ContractData() { Contract = contract, X = cellX, Y = cellY };
        ContractDataList.Add(newData);
    }

    //----------------
    public void CleanUpAfterResize(BattleGrid grid)
    {
        // Brings door, window and placement data in line with a resized grid. Doors and windows
        // whose edge now lies at X >= gridSizeX or Y >= gridSizeY are dropped first. Then each
        // door or window edge still lacking data gets an entry built from the lists filled by
        // CollectDoorDataBeforeResize and CollectWindowDataBeforeResize, so those must run
        // earlier.
        for (int i = 0; i < DoorData.Count; i++)
        {
            DoorData data = DoorData[i];
            // GetEdgeByIndex turns the stored edge index into grid coordinates so it can be tested
            // against the new size.
            EdgePosition edgePosition = grid.GetEdgeByIndex(data.EdgeIndex);
            if (edgePosition.X >= grid.gridSizeX || edgePosition.Y >= grid.gridSizeY)
            {
                //Out of bounds
                DoorData.RemoveAt(i);
                i--;
            }
        }
        //Add new doors
        int addedDoorCount = 0;
        // Scans every edge. A door edge with no entry receives the next unused element of
        // tempDoorData, and a non-door edge that still has door data loses it.
        for (int y = 0; y < grid.Edges.Length; y++)
        {
            var doorData = GetDoorDataForEdge(y);
            if (grid.Edges[y] == EdgeTypes.DoorClosed || grid.Edges[y] == EdgeTypes.DoorOpen)
            {
                //Add new doors
                if (doorData == null)
                {
                    // tempDoorData is consumed strictly in order by addedDoorCount, so the n-th
                    // door edge found without data gets the n-th collected entry. If more such
                    // edges exist than collected entries, the list indexer throws
                    // ArgumentOutOfRangeException.
                    DoorData temp = tempDoorData[addedDoorCount];
                    // Copies the collected door's settings onto the new edge index;
                    // SecondHalfIndex is reset to 0 rather than copied.
                    DoorData.Add(new DoorData() { EdgeIndex = y, IsGenerated = temp.IsGenerated, MeshIndex = temp.MeshIndex, Direction = temp.Direction, OpensFromBehind = temp.OpensFromBehind, IsDoubleDoor = temp.IsDoubleDoor, SecondHalfIndex = 0, IsLocked = temp.IsLocked, LockPassword = temp.LockPassword, RequireItem = temp.RequireItem });
                    addedDoorCount++;
                }
            }
            else
            {
                //Remove doors
                if (doorData != null)
                {
                    DoorData.Remove(doorData);
                    doorData = null;
                }
            }
        }
        //---------------
        //Remove segments outside bounds
        for (int i = 0; i < WindowData.Count; i++)
        {
            WindowData data = WindowData[i];
            EdgePosition edgePosition = grid.GetEdgeByIndex(data.EdgeIndex);
            // Same upper-bound test as for doors, using the window's edge position.
            if (edgePosition.X >= grid.gridSizeX || edgePosition.Y >= grid.gridSizeY)
            {
                //Out of bounds
                WindowData.RemoveAt(i);
                i--;
            }
        }
        //Add new windows
        int addedWindowCount = 0;
        // Mirrors the door pass: window edges lacking data are filled from tempWindowData, and
        // non-window edges lose their window data.
        for (int y = 0; y < grid.Edges.Length; y++)
        {
            var windowData = GetWindowDataForEdge(y);
            if (grid.Edges[y] == EdgeTypes.WindowClosed || grid.Edges[y] == EdgeTypes.WindowOpen)
            {
                //Add new windows
                if (windowData == null)
                {
                    // Consumed in order like tempDoorData. Only IsGenerated and MeshIndex carry
                    // over, so IsLocked starts false on the new entry.
                    WindowData windowTempData = tempWindowData[addedWindowCount];
                    WindowData.Add(new WindowData() { EdgeIndex = y, IsGenerated = windowTempData.IsGenerated, MeshIndex = windowTempData.MeshIndex });
                    addedWindowCount++;
                }
            }
            else
            {
                //Remove windows
                if (windowData != null)
                {
                    WindowData.Remove(windowData);
                    windowData = null;
                }
            }
        }
        //--------------
        //Remove enemy actions and data out of bounds
        for (int i = EnemyDataList.Count - 1; i > -1; i--)
        {
            // Enemies are walked from the end so RemoveAt(i) never shifts an unvisited element.
            // Path points beyond the new size are dropped from each action before the enemy's own
            // source position is tested.
            for (int j = 0; j < EnemyDataList[i].Actions.Count; j++)
            {
                var action = EnemyDataList[i].Actions[j];
                // Path points are also removed back to front, so the indices k still to be visited
                // stay valid.
                for (int k = action.Path.Count - 1; k > -1; k--)
                {
                    if (action.Path[k].PositionX >= grid.gridSizeX || action.Path[k].PositionY >= grid.gridSizeY)
                    {
                        action.Path.RemoveAt(k);
                    }
                }

            }
            // An enemy whose source cell now falls outside the grid is removed together with its
            // already-trimmed actions.
            if (EnemyDataList[i].EnemySource.PositionX >= grid.gridSizeX || EnemyDataList[i].EnemySource.PositionY >= grid.gridSizeY)
            {
                EnemyDataList.RemoveAt(i);
            }
        }
        //cops
        for (int i = 0; i < CopDataList.Count; i++)
        {
            var copData = CopDataList[i];
            // Cops and the cell-based lists below use a forward scan with i-- after each removal,
            // dropping any entry at X >= gridSizeX or Y >= gridSizeY.
            if (copData.X >= grid.gridSizeX || copData.Y >= grid.gridSizeY)
            {
                CopDataList.RemoveAt(i);
                i--;
            }
        }
        //Remove loot out of bounds
        for (int i = 0; i < LootDataList.Count; i++)
        {
            var data = LootDataList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                LootDataList.RemoveAt(i);
                i--;
            }
        }
        //Lootables
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            var data = LootableObjectDataList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                LootableObjectDataList.RemoveAt(i);
                i--;
            }
        }
        //Cameras
        for (int i = 0; i < CameraFeedList.Count; i++)
        {
            var data = CameraFeedList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                CameraFeedList.RemoveAt(i);
                i--;
            }
        }
        //Light switch
        for (int i = 0; i < LightSwitchList.Count; i++)
        {
            var data = LightSwitchList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                LightSwitchList.RemoveAt(i);
                i--;
            }
        }
        //Hostages
        for (int i = 0; i < HostageList.Count; i++)
        {
            var data = HostageList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                HostageList.RemoveAt(i);
                i--;
            }
        }
        //Bombs
        for (int i = 0; i < BombList.Count; i++)
        {
            var data = BombList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                BombList.RemoveAt(i);
                i--;
            }
        }
        //Switchs
        for (int i = 0; i < SwitchList.Count; i++)
        {
            var data = SwitchList[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                SwitchList.RemoveAt(i);
                i--;
            }
        }
        //Enemy spawn points
        for (int i = 0; i < EnemySpawnPoints.Count; i++)
        {
            var data = EnemySpawnPoints[i];
            if (data.X >= grid.gridSizeX || data.Y >= grid.gridSizeY)
            {
                EnemySpawnPoints.RemoveAt(i);
                i--;
            }
        }
    }

    public void ShiftData(BattleGrid grid, int addedCellsX, int addedCellsY)
    {
        // Moves stored positions by the number of added cells. Cell-based entries get addedCellsX
        // and addedCellsY added to X and Y, while doors and windows are remapped by
        // BattleGrid.ShiftEdgeIndex because an edge index is not a plain coordinate. Example: loot
        // at (2, 3) with 1 column and 2 rows added ends at (3, 5).
        for (int i = 0; i < DoorData.Count; i++)
        {
            DoorData[i].EdgeIndex = grid.ShiftEdgeIndex(DoorData[i].EdgeIndex, addedCellsX, addedCellsY);
        }

        for (int i = 0; i < WindowData.Count; i++)
        {
            WindowData[i].EdgeIndex = grid.ShiftEdgeIndex(WindowData[i].EdgeIndex, addedCellsX, addedCellsY);
        }

        for (int i = 0; i < EnemyDataList.Count; i++)
        {
            // Enemies delegate the shift to EnemyData.ShiftData instead of having fields changed
            // here.
            EnemyDataList[i].ShiftData(addedCellsX, addedCellsY);
        }

        for (int i = 0; i < CopDataList.Count; i++)
        {
            CopDataList[i].X += addedCellsX;
            CopDataList[i].Y += addedCellsY;
        }

        for (int i = 0; i < LootDataList.Count; i++)
        {
            LootDataList[i].X += addedCellsX;
            LootDataList[i].Y += addedCellsY;
        }

        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            LootableObjectDataList[i].X += addedCellsX;
            LootableObjectDataList[i].Y += addedCellsY;
        }

        for (int i = 0; i < CameraFeedList.Count; i++)
        {
            CameraFeedList[i].X += addedCellsX;
            CameraFeedList[i].Y += addedCellsY;
        }
        for (int i = 0; i < LightSwitchList.Count; i++)
        {
            LightSwitchList[i].X += addedCellsX;
            LightSwitchList[i].Y += addedCellsY;
        }

        for (int i = 0; i < HostageList.Count; i++)
        {
            HostageList[i].X += addedCellsX;
            HostageList[i].Y += addedCellsY;
        }

        for (int i = 0; i < BombList.Count; i++)
        {
            BombList[i].X += addedCellsX;
            BombList[i].Y += addedCellsY;
        }

        for (int i = 0; i < SwitchList.Count; i++)
        {
            SwitchList[i].X += addedCellsX;
            SwitchList[i].Y += addedCellsY;
        }

        for (int i = 0; i < EnemySpawnPoints.Count; i++)
        {
            EnemySpawnPoints[i].X += addedCellsX;
            EnemySpawnPoints[i].Y += addedCellsY;
        }

        for (int i = 0; i < CivilianList.Count; i++)
        {
            CivilianList[i].X += addedCellsX;
            CivilianList[i].Y += addedCellsY;
        }

        for (int i = 0; i < HordeLootDataList.Count; i++)
        {
            HordeLootDataList[i].X += addedCellsX;
            HordeLootDataList[i].Y += addedCellsY;
        }

        for (int i = 0; i < ContractDataList.Count; i++)
        {
            ContractDataList[i].X += addedCellsX;
            ContractDataList[i].Y += addedCellsY;
        }
    }

    /// <summary>
    /// Filled by the Collect...BeforeResize methods and read by CleanUpAfterResize. As private
    /// fields without SerializeField, Unity does not save them, so they exist only in memory.
    /// </summary>
    private List<DoorData> tempDoorData = new List<DoorData>();
    private List<WindowData> tempWindowData = new List<WindowData>();
    /// <summary>
    /// Clears and refills tempDoorData with one element per door edge, in ascending edge order.
    /// Each element is either the existing DoorData object itself (a reference, not a copy) or,
    /// when the edge has none, a fresh DoorData holding only the edge index.
    /// </summary>
    public void CollectDoorDataBeforeResize(BattleGrid grid)
    {
        tempDoorData.Clear();
        for (int i = 0; i < grid.Edges.Length; i++)
        {
            if (grid.Edges[i] == EdgeTypes.DoorClosed || grid.Edges[i] == EdgeTypes.DoorOpen)
            {
                var doorData = GetDoorDataForEdge(i);
                if (doorData != null)
                {
                    tempDoorData.Add(doorData);
                }
                else
                {
                    tempDoorData.Add(new DoorData() { EdgeIndex = i });
                }
            }
        }
    }

    /// <summary>
    /// Window counterpart: one element per window edge in ascending order, either the existing
    /// WindowData reference or a new entry with only EdgeIndex set.
    /// </summary>
    public void CollectWindowDataBeforeResize(BattleGrid grid)
    {
        tempWindowData.Clear();
        for (int i = 0; i < grid.Edges.Length; i++)
        {
            if (grid.Edges[i] == EdgeTypes.WindowClosed || grid.Edges[i] == EdgeTypes.WindowOpen)
            {
                var windowData = GetWindowDataForEdge(i);
                if (windowData != null)
                {
                    tempWindowData.Add(windowData);
                }
                else
                {
                    tempWindowData.Add(new WindowData() { EdgeIndex = i });
                }
            }
        }
    }
    //--------------
    public void CleanUpForDataCollection(BattleGrid grid)
    {
        //Remove enemies and cops if contents changed on cell
        for (int i = 0; i < EnemyDataList.Count; i++)
        {
            // Reconciles the lists with the grid's current contents. Any entry whose cell is null,
            // or no longer holds the matching CellContent, is removed. Door and window data is
            // added for new door and window edges, and removed for edges that changed type or lie
            // beyond Edges.
            var data = EnemyDataList[i];
            // The enemy's cell is found from its source position, the same key GetEnemyDataForCell
            // uses.
            var cell = grid.GetCellBy2DCoords(data.EnemySource.PositionX, data.EnemySource.PositionY);
            if (cell == null || cell.Content != CellContent.Enemy)
            {
                EnemyDataList.RemoveAt(i);
                i--;
            }
        }
        for (int i = 0; i < CopDataList.Count; i++)
        {
            var data = CopDataList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Cop)
            {
                CopDataList.RemoveAt(i);
                i--;
            }
        }
        //-----------
        //Add new doors
        for (int y = 0; y < grid.Edges.Length; y++)
        {
            var doorData = GetDoorDataForEdge(y);
            if (grid.Edges[y] == EdgeTypes.DoorClosed || grid.Edges[y] == EdgeTypes.DoorOpen)
            {
                if (doorData == null)
                {
                    // New door entries carry only the edge index; every other setting starts at
                    // its default.
                    DoorData.Add(new DoorData() { EdgeIndex = y });
                }
            }
        }
        //Remove doors if no longer a cell edge or zone segment content
        for (int i = 0; i < DoorData.Count; i++)
        {
            DoorData data = DoorData[i];
            // An index past the end of Edges is removed before Edges is indexed, so the edge type
            // lookup below cannot go out of range.
            if (data.EdgeIndex >= grid.Edges.Length)
            {
                DoorData.RemoveAt(i);
                i--;
                continue;
            }
            EdgeTypes edgeType = grid.Edges[data.EdgeIndex];

            if (edgeType != EdgeTypes.DoorClosed && edgeType != EdgeTypes.DoorOpen)
            {
                DoorData.RemoveAt(i);
                i--;
            }
        }
        //-----------
        //Add new windows
        for (int y = 0; y < grid.Edges.Length; y++)
        {
            var windowData = GetWindowDataForEdge(y);
            if (grid.Edges[y] == EdgeTypes.WindowClosed || grid.Edges[y] == EdgeTypes.WindowOpen)
            {
                if (windowData == null)
                {
                    // New window entries carry only the edge index, so IsLocked and IsGenerated
                    // start false.
                    WindowData.Add(new WindowData() { EdgeIndex = y });
                }
            }
        }
        //Remove windows if no longer a cell edge or zone segment content
        for (int i = 0; i < WindowData.Count; i++)
        {
            WindowData data = WindowData[i];
            // Same bounds guard as for doors, checked before the window's edge type is read.
            if (data.EdgeIndex >= grid.Edges.Length)
            {
                WindowData.RemoveAt(i);
                i--;
                continue;
            }
            EdgeTypes edgeType = grid.Edges[data.EdgeIndex];

            if (edgeType != EdgeTypes.WindowClosed && edgeType != EdgeTypes.WindowOpen)
            {
                WindowData.RemoveAt(i);
                i--;
            }
        }
        //------------
        //Loot
        for (int i = 0; i < LootDataList.Count; i++)
        {
            var data = LootDataList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Loot)
            {
                LootDataList.RemoveAt(i);
                i--;
            }
        }
        //Lootables
        for (int i = 0; i < LootableObjectDataList.Count; i++)
        {
            var data = LootableObjectDataList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Lootable)
            {
                LootableObjectDataList.RemoveAt(i);
                i--;
            }
        }
        //Hostages
        for (int i = 0; i < HostageList.Count; i++)
        {
            var data = HostageList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Hostage)
            {
                HostageList.RemoveAt(i);
                i--;
            }
        }
        //Civilians
        for (int i = 0; i < CivilianList.Count; i++)
        {
            var data = CivilianList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Civilian)
            {
                CivilianList.RemoveAt(i);
                i--;
            }
        }
        //Switchs
        for (int i = 0; i < SwitchList.Count; i++)
        {
            var data = SwitchList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            if (cell == null || cell.Content != CellContent.Switch)
            {
                SwitchList.RemoveAt(i);
                i--;
            }
        }
        //Remove contracts
        for (int i = 0; i < ContractDataList.Count; i++)
        {
            var data = ContractDataList[i];
            var cell = grid.GetCellBy2DCoords(data.X, data.Y);
            // Contract entries stay only while the cell exists, its Content is not the zero
            // CellContent value and the stored Contract is not the zero Contracts value. Unlike
            // the other lists, no particular content type is required.
            if (cell == null || cell.Content == 0 || data.Contract == 0)
            {
                ContractDataList.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Empties the lists named below in place, so anything holding a reference to one of these list
    /// objects sees it empty.
    /// </summary>
    public void Clear()
    {
        EnemyDataList.Clear();
        CopDataList.Clear();
        DoorData.Clear();
        WindowData.Clear();
        LootDataList.Clear();
        LootableObjectDataList.Clear();
        CameraFeedList.Clear();
        LightSwitchList.Clear();
        HostageList.Clear();
        BombList.Clear();
        EnemySpawnPoints.Clear();
        CivilianList.Clear();
        ContractDataList.Clear();
    }
}

/// <summary>
/// Assigns a contract value to the cell at X, Y; read and written through GetCellContract and
/// SetCellContract.
/// </summary>
[Serializable]
public class ContractData
{
    public int X;
    public int Y;
    public Contracts Contract;
}

/// <summary>
/// Settings of one door, identified by the grid edge it sits on rather than by cell coordinates.
/// </summary>
[Serializable]
public class DoorData
{
    public int EdgeIndex;
    public bool IsGenerated;
    public int MeshIndex;
    public bool IsDoubleDoor;
    public int SecondHalfIndex;
    /// <summary>
    /// FormerlySerializedAs makes Unity load values saved under the field name HasCombinationLock
    /// into IsLocked.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("HasCombinationLock")]
    public bool IsLocked;
    public string LockPassword;
    public TacticsItems RequireItem;
    public bool OpensFromBehind;
    public int Direction;

    /// <summary>
    /// A password lock needs both IsLocked and a password that is not null, empty or whitespace; a
    /// password on an unlocked door does not count.
    /// </summary>
    public bool IsLockedByPassword { get { return IsLocked && !string.IsNullOrWhiteSpace(LockPassword); } }

    public bool IsLockedByItem { get { return IsLocked && RequireItem != TacticsItems.None; } }

    /// <summary>
    /// A door can be broken unless it is locked by password or by item. Example: IsLocked true, a
    /// blank LockPassword and RequireItem None make both lock properties false, so CanBeBroken is
    /// true despite IsLocked.
    /// </summary>
    public bool CanBeBroken { get { return !IsLockedByItem && !IsLockedByPassword; } }
}


/// <summary>
/// Window settings keyed by edge index like DoorData; CleanUpAfterResize carries over only
/// IsGenerated and MeshIndex.
/// </summary>
[Serializable]
public class WindowData
{
    public int EdgeIndex;
    public bool IsGenerated;
    public int MeshIndex;
    public bool IsLocked;
}

/// <summary>
/// SlotGroup and SlotIndex together form the key that GetCopDataForSlotIndex searches.
/// </summary>
[Serializable]
public class CopData
{
    public int X;
    public int Y;
    public Contracts SlotGroup;
    public int SlotIndex;

}

[Serializable]
public class TacticsLootData
{
    public string Id;
    public int X;
    public int Y;
    public string LootId;
    public TacticsItems Item;
    public bool IsImportant;
    public TacticsLootBoxVisuals Visual;
    public bool ShowSafeZoneOnCollect = false;
    public string OverrideNameId;
}

[Serializable]
public class TacticsHordeLootData
{
    public int X;
    public int Y;
    public TacticsHordeLoot Mesh;
}

[Serializable]
public class TacticsLootableObjectData
{
    public int X;
    public int Y;
    public string LootIds;
    public TacticsItems Items;
    public GameObject LootableObject;
    public string Id;
    public bool IsImportant;
    /// <summary>
    /// New lootables start active, while the other flags start false.
    /// </summary>
    public bool IsActive = true;
    public bool DisableObjectAfterLoot;
    public bool PinOnObjectCenter;

    //Notes
    public bool IsNote;

    //Password
    public string Password;
    /// <summary>
    /// The password lock here depends only on a non-blank Password; there is no separate IsLocked
    /// flag as DoorData has.
    /// </summary>
    public bool IsLockedWithPassword { get { return !string.IsNullOrWhiteSpace(Password); } }

    public string PinNameId;
}

/// <summary>
/// Keyed by cell like the other lists; ObjectInScene is a Unity object reference stored alongside
/// the coordinates and room id.
/// </summary>
[Serializable]
public class TacticsLightSiwtchData
{
    public int X;
    public int Y;
    public int RoomId;
    public GameObject ObjectInScene;
}
[Serializable]
public class TacticsCameraFeedData
{
    public int X;
    public int Y;
    public int RoomId;
    public GameObject ObjectInScene;
}

[Serializable]
public class TacticsHostageData
{
    public int X;
    public int Y;
    public string PrefabName;
    public string Animation;
    public bool NeedsToBeSaved;
    public string Id;
}

[Serializable]
public class TacticsBombData
{
    public int X;
    public int Y;
}

/// <summary>
/// Lookups and removals in BattleStartData match a switch on X and Y only.
/// </summary>
[Serializable]
public class SwitchData
{
    public int X;
    public int Y;
    public int TargetX;
    public int TargetY;
    public GameObject SwitchObject;
    public GameObject ObjectToTurnOn;
    public bool OneUse;
    public string Id;
    public string SoundEffect;
    public bool IsImportant;
    public bool IsLock;
    public string LockPassword;
    public bool IsElectronicLock;
    public TacticsItems LockItem;
    public bool RemoveLockItemAfterUse;
    public string PinTitleId;
    public string ActionId;
}


[Serializable]
public class EnemySpawnPointData
{
    public int X;
    public int Y;
    public int MeshIndex;

    /// <summary>
    /// An explicit parameterless constructor is needed because declaring the copy constructor
    /// removes the implicit one, and GetEnemySpawnPointData creates entries through it.
    /// </summary>
    public EnemySpawnPointData() { }

    /// <summary>
    /// Copies all three fields into a new, independent instance.
    /// </summary>
    public EnemySpawnPointData(EnemySpawnPointData data)
    {
        X = data.X;
        Y = data.Y;
        MeshIndex = data.MeshIndex;
    }
}

/// <summary>
/// Keyed by X and Y; CleanUpForDataCollection drops the entry once its cell no longer holds
/// CellContent.Civilian.
/// </summary>
[Serializable]
public class CivilianData
{
    public int X;
    public int Y;
    public Transform SpawnPosition;
    public Animator CoverAnimator;
    public GameObject CoverObject;
    public string PrefabName;
    public bool NeedsHealing;
    public bool ShowSafeZoneOnCollect;
}
