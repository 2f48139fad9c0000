/*
 * Maps each edge type to three properties used by grid queries: a priority rank from 0 to 14,
 * whether interaction can pass over it, and the cover it gives. Every method throws for a value it
 * does not list, so a new EdgeTypes member needs a case in each.
 */
using System;

public static class EdgeTypesExtensions
{
  /// <summary>
  /// GridRayCaster uses this rank to pick one edge of a pair at a grid corner: the lower rank by
  /// default and the higher with reversePriority. For example, LowWall ranks 4 against Wall at 14.
  /// </summary>
  public static int GetPriority(this EdgeTypes edge)
  {
    switch (edge)
    {
      case EdgeTypes.None:
        return 0;
      case EdgeTypes.Drop:
        return 1;
      case EdgeTypes.DoorOpen:
        return 2;
      case EdgeTypes.LowFence:
        return 3;
      case EdgeTypes.LowWall:
        return 4;
      case EdgeTypes.BlockedWindow:
        return 5;
      case EdgeTypes.WindowOpen:
        return 6;
      case EdgeTypes.WindowClosed:
        return 7;
      case EdgeTypes.WindowFence:
        return 8;
      case EdgeTypes.HighFence:
        return 9;
      case EdgeTypes.LowBlockage:
        return 10;
      case EdgeTypes.MidFence:
        return 11;
      case EdgeTypes.DoorClosed:
        return 12;
      case EdgeTypes.HighBlockage:
        return 13;
      case EdgeTypes.Wall:
        return 14;
      default:
        throw new Exception("Invalid edge type: " + edge);
    }
  }

  /// <summary>
  /// None and DoorOpen always allow interaction. LowWall, LowBlockage, LowFence, HighBlockage and
  /// WindowOpen follow the flag, and every other listed type blocks.
  /// </summary>
  public static bool CanInteractOver(this EdgeTypes edge, bool canInteractOverLowCover)
  {
    switch (edge)
    {
      case EdgeTypes.None:
        return true;
      case EdgeTypes.Wall:
        return false;
      case EdgeTypes.LowWall:
        return canInteractOverLowCover;
      case EdgeTypes.LowBlockage:
        return canInteractOverLowCover;
      case EdgeTypes.LowFence:
        return canInteractOverLowCover;
      case EdgeTypes.MidFence:
        return false;
      case EdgeTypes.HighFence:
        return false;
      case EdgeTypes.HighBlockage:
        return canInteractOverLowCover;
      case EdgeTypes.WindowOpen:
        return canInteractOverLowCover;
      case EdgeTypes.WindowClosed:
        return false;
      case EdgeTypes.DoorOpen:
        return true;
      case EdgeTypes.DoorClosed:
        return false;
      case EdgeTypes.WindowFence:
        return false;
      case EdgeTypes.Drop:
        return false;
      case EdgeTypes.BlockedWindow:
        return false;
      default:
        throw new Exception("Invalid edge type: " + edge);
    }
  }


  /// <summary>
  /// Low, high and window fences, open doors and drops give no cover. Wall, MidFence, HighBlockage
  /// and DoorClosed give full cover. Low walls, low blockages and every window type except
  /// WindowFence give half cover.
  /// </summary>
  public static CoverTypes GetCover(this EdgeTypes edge)
  {
    switch (edge)
    {
      case EdgeTypes.None:
      case EdgeTypes.DoorOpen:
      case EdgeTypes.LowFence:
      case EdgeTypes.HighFence:
      case EdgeTypes.WindowFence:
      case EdgeTypes.Drop:
        return CoverTypes.None;
      case EdgeTypes.Wall:
      case EdgeTypes.MidFence:
      case EdgeTypes.HighBlockage:
      case EdgeTypes.DoorClosed:
        return CoverTypes.Full;
      case EdgeTypes.LowBlockage:
      case EdgeTypes.WindowOpen:
      case EdgeTypes.LowWall:
      case EdgeTypes.WindowClosed:
      case EdgeTypes.BlockedWindow:
        return CoverTypes.Half;
      default:
        throw new Exception("Invalid edge type: " + edge);
    }
  }
}
