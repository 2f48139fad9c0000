/*
 * Snapshot of a tactics battle for one save slot. It holds per-object state lists (objectives,
 * civilians, hostages, loot, switches, blood stains, bombs, roofs, doors, windows), along with
 * camera position, limits and selected cell, the light cycle and weather. It also stores the phase
 * snapshot, mission-specific state, safe-zone permissions and music state, plus a screenshot and
 * timestamp for listing the save.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class TacticsSaveState
{
    public List<ObjectiveState> Objectives { get; set; } = new List<ObjectiveState>();
    public List<CivilianState> Civilians { get; set; } = new List<CivilianState>();
    public List<HostageState> Hostages { get; set; } = new List<HostageState>();
    public List<LootBoxState> LootBoxes { get; set; } = new List<LootBoxState>();
    public List<LootableObjectState> LootableObjects { get; set; } = new List<LootableObjectState>();
    public List<SwitchState> Switches { get; private set; } = new List<SwitchState>();
    public List<BloodStainState> BloodStains { get; set; } = new List<BloodStainState>();
    public List<bool> BombsDefused { get; set; } = new List<bool>();
    /// <summary>
    /// Used for Xml Serialize
    /// </summary>
    public long TimeTicks { get; set; }
    /// <summary>
    /// TimeTicks is read as a Windows file time in UTC and converted to local time. It is
    /// recomputed on each read and is not stored.
    /// </summary>
    public DateTime Time => DateTime.FromFileTimeUtc(TimeTicks).ToLocalTime();
    public byte[] Screenshot { get; set; }
    public int RebelPoints { get; set; }
    public Vector3 CameraPosition { get; set; }
    public int CameraLimitMinX { get; set; }
    public int CameraLimitMinY { get; set; }
    public int CameraLimitMaxX { get; set; }
    public int CameraLimitMaxY { get; set; }
    public int SelectedCellX { get; set; }
    public int SelectedCellY { get; set; }
    public int CurrentLightCycle { get; set; }
    public int SniperScoutedRoom { get; set; }
    public bool BadWeather { get; set; }
    public List<string> Notes { get; set; } = new List<string>();
    public List<int> EnemiesHighlightedByGuardian { get; set; } = new List<int>();

    public List<bool> Roofs { get; set; } = new List<bool>();
    public List<DoorStates> Doors { get; set; } = new List<DoorStates>();
    public List<WindowStates> Windows { get; set; } = new List<WindowStates>();

    public PhaseTacticsState Phase { get; set; } = new PhaseTacticsState();
    /// <summary>
    /// The declared type is BaseTacticsMissionState, so the serializer must be able to handle
    /// whichever concrete subtype is stored here.
    /// </summary>
    public BaseTacticsMissionState Mission { get; set; }

    public bool CanUseSafeZone { get; set; }
    public bool CanUseSpecialSafeZone { get; set; }
    public bool AnyCopCanExitThroughSafeZone { get; set; }
    public TacticsMusicStates MusicState { get; set; }
}
