/*
 * Scores one candidate cover cell for a unit from battleground queries about the opponents around
 * it. Initialize fills the counts, the nearest-opponent distance and Score in one pass, so it must
 * run before Score is read or compared. CompareTo orders instances by ascending Score, so lists of
 * candidates can be sorted directly.
 */
using Rewired;
using UnityEngine;

internal class PossibleCover : System.IComparable<PossibleCover>
{
	public CellData Cell;
	/// <summary>
	/// Set only by Initialize. Each opponent that can shoot the cell or see it without cover adds
	/// 10, and each opponent shootable from it subtracts 5.
	/// </summary>
	public float Score;

	private int canShootThis;
	private int canSeeThisWithoutCover;
	public int CanBeShotFromThis;

	private TacticsUnit closestOpponent;
	private float distanceToClosestOpponent;
	/// <summary>
	/// Score rounded to one decimal place, e.g. 7.46 gives "7.5".
	/// </summary>
	public string ScoreLable
	{
		get 
		{
			return string.Format("{0:0.0}",Score);
		}
	}

	public void Initialize(Battleground battleground, TacticsUnit unit, CellData cell, bool passive)
	{
		Cell = cell;
		canShootThis = battleground.GetOpponentsThatCanShootPosition(unit, cell.PositionX, cell.PositionY, false, false).Count;
		CanBeShotFromThis = battleground.GetOpponentsThatCanBeShotFromPosition(unit, cell.PositionX, cell.PositionY, false).Count;
		canSeeThisWithoutCover = battleground.GetOpponentsThatSeePositionWithoutCover(unit, cell.PositionX, cell.PositionY).Count;
		closestOpponent = battleground.GetNearestOpponent(unit, cell.PositionX, cell.PositionY, true);
		if (closestOpponent != null)
		{
			// If no opponent is found, distanceToClosestOpponent keeps its previous value, which
			// is 0 on a fresh instance.
			distanceToClosestOpponent = Vector2.Distance(closestOpponent.GridWorldPosition2D, cell.PositionWorldSpace2D);
		}
		float distanceFromUnit = Vector2.Distance(unit.GridWorldPosition2D, cell.PositionWorldSpace2D);
		if (passive)
		{
			// Passive scoring adds the distance from the unit's current position. For example,
			// distance 3 with one shooter, no uncovered viewers and two targets gives 3 + 10 + 0 -
			// 10 = 3.
			Score = distanceFromUnit + canShootThis * 10 + canSeeThisWithoutCover * 10 - CanBeShotFromThis * 5;
		}
		else
		{
			// Non-passive scoring adds the distance to the nearest opponent instead, so the same
			// counts give a different ordering.
			Score = distanceToClosestOpponent + canShootThis * 10 + canSeeThisWithoutCover * 10 - CanBeShotFromThis * 5;
		}
	}

	public void LogThis()
	{
		Debug.LogFormat(ToString());
	}

	public override string ToString()
	{
		return $"Cover -- canShootThis: {canShootThis}  CanBeShotFromThis: {CanBeShotFromThis}  canSeeThisWithoutCover: {canSeeThisWithoutCover}  distanceToClosestOpponent: {distanceToClosestOpponent}  score: {Score}";
	}

	/// <summary>
	/// Sorting with this comparer puts the lowest Score first.
	/// </summary>
	public int CompareTo(PossibleCover other)
	{
		return Score.CompareTo(other.Score);
	}
}
