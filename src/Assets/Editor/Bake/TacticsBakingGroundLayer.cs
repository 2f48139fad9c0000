/*
 * Serializable grid layout for one baked ground layer: cell count, cell size and offset, plus
 * lists of tile indexes that are handled specially.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TacticsBakingGroundLayer
{
	public Vector2Int CellCount;
	public float CellSize = 50;
	public Vector2 Offset;
	public List<int> TileIndexesForCutoutShader = new List<int>();
	public List<int> TileIndexesForRoomLighting = new List<int>();
	public List<int> TileIndexesToDisable = new List<int>();
	public List<int> LowResCells = new List<int>();
}
