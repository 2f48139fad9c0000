/*
 * Serializable per-enemy setup: spawn cell, goal cell, behavior flags and scripted paths, with
 * cells stored as plain coordinate pairs. ShiftData moves every stored coordinate by the same
 * offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnemyData
{
  public int MeshIndex;
  public Cell EnemySource;
  public bool KillsHostageOnAlarm;
  public bool KillsHostageOnSight;
  public int KillHostageWaitTurns;
  public int GroupId;
  public EnemyBehaviors Behavior;
  public Cell Goal;
  public bool IsActivatedLater;
  public int WaveNumber;
  public bool DoesntAttack;
  public bool DoesntEscape;
  public bool InitiallyDead;
  public bool OnlyAlertedByCops;
  public bool LookoutGuy;
  public bool ShowSafeZoneOnCollect;
  public bool AlwaysInHalfCover;
  public bool OnlyNormalDifficulty;
  public List<Action> Actions = new List<Action>();

  [Serializable]
  public struct Cell
  {
    public int PositionX;
    public int PositionY;

    public Cell(CellData cell)
    {
      PositionX = cell.PositionX;
      PositionY = cell.PositionY;
    }

    /// <summary>
    /// Compares only coordinates and returns false for null.
    /// </summary>
    public bool Similar(CellData cell)
    {
      return cell != null && cell.PositionX == PositionX && cell.PositionY == PositionY;
    }

    /// <summary>
    /// Builds a new CellData with only its position set; every other field stays at its default.
    /// </summary>
    public CellData ToCellData()
    {
      return new CellData
      {
        PositionX = PositionX,
        PositionY = PositionY
      };
    }
  }

  [Serializable]
  public class Action
  {
    public List<Cell> Path = new List<Cell>();
  }

  /// <summary>
  /// Adds the offset to the source, the goal and each path cell. For example, an offset of (2,0)
  /// moves (3,4) to (5,4).
  /// </summary>
  public void ShiftData(int addedCellsX, int addedCellsY)
  {
    EnemySource.PositionX += addedCellsX;
    EnemySource.PositionY += addedCellsY;
    Goal.PositionX += addedCellsX;
    Goal.PositionY += addedCellsY;

    foreach (var action in Actions)
    {
      for (var i = 0; i < action.Path.Count; ++i)
      {
        var cell = action.Path[i];
        cell.PositionX += addedCellsX;
        cell.PositionY += addedCellsY;
        // Cell is a struct, so the changed copy must be written back into the list or the shift is
        // lost.
        action.Path[i] = cell;
      }
    }
  }
}
