/*
 * Base state for placed tactics objects, such as hostages and loot boxes. It holds the grid cell
 * and rotation, visibility and disappearance, overlay markers, the safe-zone flag, and which unit
 * index carries the object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class TacticsObjectState
{
    public bool BlocksCell { get; set; }
    public int GridX { get; set; }
    public int GridY { get; set; }
    public float Rotation { get; set; }
    public bool IsVisible { get; set; }
    public bool Disappered { get; set; }
    public List<OverlayMarkers> Markers { get; set; } = new List<OverlayMarkers>();
    public bool IsInSafeZone { get; set; }
    public bool IsBeingCarried { get; set; }
    public int UnitCarryingThisIndex { get; set; }
}
