/*
 * Works out the cover around one unit's grid cell and answers cover queries against it: which
 * sides have cover, where the unit can step out to shoot or be shot, which way it should face, and
 * whether cover blocks an observer. Update (for the unit's own cell) and UpdateForPosition (for
 * any cell) both call Clear and then AddCovers, which fills three parallel lists of cover edges
 * plus per-side flags. Every later query reads that state, so those queries answer for whichever
 * cell was last computed. After the covers are found, GetSuggestedDirection picks a facing along
 * the cover line, and ChangeSuggestecDirectionBasedOnOpponents may turn it toward adjacent or
 * nearby opponents. Cops also get their cover mesh refreshed on each Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitCover
{
    /// <summary>
    /// True once AddCoverFor has recorded at least one edge with cover, so it is false straight
    /// after Clear.
    /// </summary>
    public bool IsInCover => edgeIndexes.Count > 0;

    /// <summary>
    /// Set when any recorded edge is half cover, or when AlwaysInHalfCover is on and any cover edge
    /// was recorded.
    /// </summary>
    public bool IsInHalfCover { get; private set; }

    public Vector3 SuggestedDirection { get; private set; }

    /// <summary>
    /// When set, any cover found counts as half cover, even if it is full.
    /// </summary>
    public bool AlwaysInHalfCover { get; set; }

    TacticsUnit unit;
    Battle battle;
    int gridX;
    int gridY;
    /// <summary>
    /// Per side, true when the edge between the cell and that neighbour is anything other than None
    /// or DoorOpen, whether or not it gives cover.
    /// </summary>
    bool frontBlocked;
    bool backBlocked;
    bool leftBlocked;
    bool rightBlocked;
    /// <summary>
    /// edges, edgeIndexes and fullCovers are filled together in AddCoverFor, so entry i in each
    /// describes the same cover edge.
    /// </summary>
    List<EdgePosition> edges = new List<EdgePosition>();
    List<int> edgeIndexes = new List<int>();
    List<bool> fullCovers = new List<bool>();
    /// <summary>
    /// Per side, true when the edge on that side gives cover, meaning the unit cannot look past it
    /// toward that side.
    /// </summary>
    bool frontCover;
    bool backCover;
    bool leftCover;
    bool rightCover;
    /// <summary>
    /// Set by CheckDirectionForOpponent when an adjacent opponent changed the facing, so the
    /// nearest-opponent fallback is skipped.
    /// </summary>
    bool changedSuggestedDirection;

    public UnitCover(TacticsUnit unit, Battle battle)
    {
        this.unit = unit;
        this.battle = battle;
    }

    public void Update()
    {
        // Clearing first means every early return below leaves IsInCover false, so the cop's mesh
        // refresh in that branch hides the cover meshes.
        Clear();

        // Units that cannot use cover keep their current facing: dead, in a safe zone, stunned,
        // frozen, with hurt legs or torso, carrying something, or an enemy that neither attacks
        // other opponents nor has had the alarm raised for it.
        if (unit.IsDead ||
            unit.IsInSafeZone ||
            unit.RemainingStunnedTurns > 0 ||
            unit is Enemy && (unit as Enemy).RemainingFreezeTurns > 0 ||
            !unit.LegsIsAlright ||
            unit.Injury == InjuryBodyParts.Torso ||
            unit.IsCarrying ||
            (unit is Enemy && !(unit as Enemy).AttackingOtherOpponents && !battle.PhaseController.IsAlarmRaisedFor(unit as Enemy)))
        {
            this.SuggestedDirection = unit.transform.forward;
            
            if (unit is Cop)
            {
                (unit as Cop).CoverMesh.UpdateCoverMesh();
            }

            return;
        }

        // Unarmed civilians keep their facing and get no cover at all.
        if (unit is Enemy && (unit as Enemy).IsUnarmedCivilian)
        {
            this.SuggestedDirection = unit.transform.forward;
            return;
        }

        // Stores the cell so the opening and vision queries work from where the unit actually
        // stands.
        gridX = unit.GridX;
        gridY = unit.GridY;
        AddCovers(gridX, gridY);
        this.SuggestedDirection = ChangeSuggestecDirectionBasedOnOpponents(
            GetSuggestedDirection(unit.transform.forward), gridX, gridY, unit);

        if (unit is Cop)
        {
            (unit as Cop).CoverMesh.UpdateCoverMesh();
        }
    }

    /// <summary>
    /// Computes cover for an arbitrary cell using the given unit rather than the owner for the
    /// alarm, carrying and opponent checks, and overwrites the stored cover state. If
    /// calculateSuggestedDirection is false, SuggestedDirection keeps its previous value.
    /// </summary>
    public void UpdateForPosition(int x, int y, Vector3 currentDirection, bool calculateSuggestedDirection, TacticsUnit unit)
    {
        Clear();

        gridX = x;
        gridY = y;

        // An enemy without a raised alarm, or a carrying unit, gets the passed direction back and
        // no covers, so IsInCover stays false.
        if (unit is Enemy && !battle.PhaseController.IsAlarmRaisedFor(unit as Enemy))
        {
            SuggestedDirection = currentDirection;
            return;
        }

        if (unit.IsCarrying)
        {
            this.SuggestedDirection = currentDirection;
            return;
        }

        AddCovers(x, y);

        if (calculateSuggestedDirection)
        {
            this.SuggestedDirection = ChangeSuggestecDirectionBasedOnOpponents(
                GetSuggestedDirection(currentDirection), x, y, unit);
        }
    }

    /// <summary>
    /// Edges are stored as the S and W edges of cells: the front (+y) side of cell (x, y) is the S
    /// edge of cell (x, y + 1), and the back side is its own S edge.
    /// </summary>
    public CoverTypes GetCoverInFront(int x, int y)
    {
        return GetCoverOnEdge(x, y + 1, EdgeDirection.S);
    }

    public CoverTypes GetCoverInBack(int x, int y)
    {
        return GetCoverOnEdge(x, y, EdgeDirection.S);
    }

    /// <summary>
    /// The left (-x) side is the cell's own W edge, and the right side is the W edge of cell (x +
    /// 1, y).
    /// </summary>
    public CoverTypes GetCoverInLeft(int x, int y)
    {
        return GetCoverOnEdge(x, y, EdgeDirection.W);
    }

    public CoverTypes GetCoverInRight(int x, int y)
    {
        return GetCoverOnEdge(x + 1, y, EdgeDirection.W);
    }

    CoverTypes GetCoverOnEdge(int x, int y, EdgeDirection direction)
    {
        // Returns None on every side whenever the last computed cell had no cover, even if the
        // grid has cover there.
        if (!IsInCover)
        {
            return CoverTypes.None;
        }

        var grid = battle.Battleground.Grid;
        int edgeIndex = grid.GetEdgeIndex(x, y, direction);
        return grid.GetCoverOnEdge(edgeIndex);
    }

    /// <summary>
    /// Maps an edge that was hit to the unit's own cover edge that has the same cover type and lies
    /// on the same line, so a shot into a continuing wall resolves to the piece next to the unit;
    /// returns -1 if there is no cover or no match.
    /// </summary>
    public int GetCoverEdgeIndex(int hitEdgeIndex)
    {
        if (!IsInCover)
        {
            return -1;
        }

        var grid = battle.Battleground.Grid;
        var hitTypes = grid.GetCoverOnEdge(hitEdgeIndex);
        var hitEdge = grid.GetEdgeByIndex(hitEdgeIndex);

        for (int i = 0; i < edges.Count; i++)
        {
            if (hitTypes == grid.GetCoverOnEdge(edgeIndexes[i])
                && EdgePosition.AreOnTheSameLine(hitEdge, edges[i]))
            {
                return edgeIndexes[i];
            }
        }

        return -1;
    }

    /// <summary>
    /// Lists the cells beside the unit, along the line of the given cover edge, from which it is
    /// exposed: left and right for an S edge, front and back for a W edge. A side is left out when
    /// the edge toward it is blocked, or when the parallel edge in that neighbour cell is full
    /// cover.
    /// </summary>
    public void GetOpeningGettingShot(int coverEdgeIndex, List<CoverOpening> openings)
    {
        openings.Clear();

        if (!IsInCover)
        {
            return;
        }

        var coverEdge = battle.Battleground.Grid.GetEdgeByIndex(coverEdgeIndex);
        if (coverEdge.Direction == EdgeDirection.S)
        {
            if (!leftBlocked
                && GetCover(coverEdge, -1, 0) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX - 1, gridY));
            }

            if (!rightBlocked
                && GetCover(coverEdge, 1, 0) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX + 1, gridY));
            }
        }
        else
        {
            if (!frontBlocked
                && GetCover(coverEdge, 0, 1) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX, gridY + 1));
            }

            if (!backBlocked
                && GetCover(coverEdge, 0, -1) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX, gridY - 1));
            }
        }
    }
    
    /// <summary>
    /// Same as GetOpeningGettingShot, but the unit must also be able to step into the side cell, as
    /// checked by CanMoveToCell. The optional unit lets a cell that this unit itself occupies still
    /// count.
    /// </summary>
    public void GetOpeningShooting(int coverEdgeIndex, List<CoverOpening> openings, TacticsUnit unit = null)
    {
        openings.Clear();

        if (!IsInCover)
        {
            return;
        }

        // The height of the cell the unit stands in; a side cell at a different height cannot be
        // used as a shooting opening.
        CellHeights unitHeight = battle.grid.GetCellBy2DCoords(gridX, gridY).Height;

        var coverEdge = battle.Battleground.Grid.GetEdgeByIndex(coverEdgeIndex);
        if (coverEdge.Direction == EdgeDirection.S)
        {
            if (!leftBlocked
                && CanMoveToCell(-1, 0, unitHeight, unit)
                && GetCover(coverEdge, -1, 0) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX - 1, gridY));
            }

            if (!rightBlocked
                && CanMoveToCell(1, 0, unitHeight, unit)
                && GetCover(coverEdge, 1, 0) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX + 1, gridY));
            }
        }
        else
        {
            if (!frontBlocked
                && CanMoveToCell(0, 1, unitHeight, unit)
                && GetCover(coverEdge, 0, 1) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX, gridY + 1));
            }

            if (!backBlocked
                && CanMoveToCell(0, -1, unitHeight, unit)
                && GetCover(coverEdge, 0, -1) != CoverTypes.Full)
            {
                openings.Add(new CoverOpening(gridX, gridY - 1));
            }
        }
    }

    /// <summary>
    /// Collects openings for every cover edge at once, requiring passable side cells.
    /// OpeningsContains stops a cell being added twice; for example, cover on both the front and
    /// back S edges would otherwise add the left cell twice.
    /// </summary>
    public void GetAllOpenings(List<CoverOpening> openings)
    {
        openings.Clear();

        if (!IsInCover)
        {
            return;
        }

        for (int i = 0; i < edges.Count; i++)
        {
            var coverEdge = edges[i];
            if (coverEdge.Direction == EdgeDirection.S)
            {
                if (!leftBlocked
                    && IsCellEmpty(-1, 0)
                    && GetCover(coverEdge, -1, 0) != CoverTypes.Full
                    && !OpeningsContains(openings, gridX - 1, gridY))
                {
                    openings.Add(new CoverOpening(gridX - 1, gridY));
                }

                if (!rightBlocked
                    && IsCellEmpty(1, 0) 
                    && GetCover(coverEdge, 1, 0) != CoverTypes.Full
                    && !OpeningsContains(openings, gridX + 1, gridY))
                {
                    openings.Add(new CoverOpening(gridX + 1, gridY));
                }
            }
            else
            {
                if (!frontBlocked
                    && IsCellEmpty(0, 1)
                    && GetCover(coverEdge, 0, 1) != CoverTypes.Full
                    && !OpeningsContains(openings, gridX, gridY + 1))
                {
                    openings.Add(new CoverOpening(gridX, gridY + 1));
                }

                if (!backBlocked
                    && IsCellEmpty(0, -1)
                    && GetCover(coverEdge, 0, -1) != CoverTypes.Full
                    && !OpeningsContains(openings, gridX, gridY - 1))
                {
                    openings.Add(new CoverOpening(gridX, gridY - 1));
                }
            }
        }
    }
    
    /// <summary>
    /// Classifies how the unit must lean to use an opening. Standing in its own cell means Straight
    /// when there is no cover edge (-1), or UpLeft/UpRight from the side of the cover it faces. A
    /// neighbouring cell means OutLeft/OutRight, with neededDirection pointing from the unit's cell
    /// to that opening.
    /// </summary>
    public CoverDirections GetCoverDirection(int openingX, int openingY, int coverEdge, out Vector3 neededDirection)
    {
        // Re-reads the owner's live cell, replacing any cell set by UpdateForPosition.
        if (unit != null)
        {
            gridX = unit.GridX;
            gridY = unit.GridY;
        }

        if (gridX == openingX && gridY == openingY)
        {
            if (coverEdge == -1)
            {
                neededDirection = unit.transform.forward;
                return CoverDirections.Straight;
            }

            var coverDirection = battle.Battleground.Grid.GetCellToEdgeDirection(gridX, gridY, coverEdge);
            Vector3 cross = Vector3.Cross(unit.transform.forward, coverDirection);
            neededDirection = Vector3.zero;

            // A near-zero cross product means the unit faces straight toward or away from the
            // cover, so no side can be read. A side-facing direction from GetBestDirectionForCover
            // is used instead, and the cross product is worked out again.
            if (Mathf.Abs(cross.y) < 0.1)
            {
                neededDirection = unit.Cover.GetBestDirectionForCover(coverEdge);
                cross = Vector3.Cross(neededDirection, coverDirection);
            }

            // neededDirection stays zero unless the fallback above ran; in that case the current
            // facing is returned.
            if (cross.y < 0)
            {
                if (neededDirection == Vector3.zero)
                {
                    neededDirection = unit.transform.forward;
                }

                return CoverDirections.UpLeft;
            }
            else
            {
                if (neededDirection == Vector3.zero)
                {
                    neededDirection = unit.transform.forward;
                }

                return CoverDirections.UpRight;
            }
        }

        // For example, with the unit at (5, 5) and the opening at (4, 5), neededDirection is (-1,
        // 0, 0). The branches below then pick left or right from which axis the cover lies on and
        // which side of the unit the opening is.
        neededDirection = new Vector3(openingX - gridX, 0, openingY - gridY);
        Vector3 direction = battle.Battleground.Grid.GetCellToEdgeDirection(gridX, gridY, coverEdge);
        if (direction.x > 0)
        {
            if (openingY < gridY)
            {
                return CoverDirections.OutLeft;
            }
            else
            {
                return CoverDirections.OutRight;
            }
        }
        else if (direction.x < 0)
        {
            if (openingY > gridY)
            {
                return CoverDirections.OutLeft;
            }
            else
            {
                return CoverDirections.OutRight;
            }
        }
        else if (direction.z > 0)
        {
            if (openingX > gridX)
            {
                return CoverDirections.OutLeft;
            }
            else
            {
                return CoverDirections.OutRight;
            }
        }
        else
        {
            if (openingX < gridX)
            {
                return CoverDirections.OutLeft;
            }
            else
            {
                return CoverDirections.OutRight;
            }
        }
    }

    /// <summary>
    /// An S edge whose Y is above the unit's row is the front edge (S edge of cell y + 1), so it
    /// gives forward; the unit's own S edge gives back. W edges are treated the same way on x,
    /// giving right or left.
    /// </summary>
    public Vector3 GetUnitToCoverDirection(int coverEdgeIndex)
    {
        if (unit != null)
        {
            gridX = unit.GridX;
            gridY = unit.GridY;
        }

        var coverEdge = battle.grid.GetEdgeByIndex(coverEdgeIndex);
        if (coverEdge.Direction == EdgeDirection.S)
        {
            if (coverEdge.Y > gridY)
            {
                return Vector3.forward;
            }
            else
            {
                return Vector3.back;
            }
        }
        else
        {
            if (coverEdge.X > gridX)
            {
                return Vector3.right;
            }
            else
            {
                return Vector3.left;
            }
        }
    }

    /// <summary>
    /// Cover blocks the observer when any cover edge lies within 80 degrees of the direction from
    /// the unit's cell to the observer. For example, an observer straight in front of a unit with
    /// front cover gives an angle near 0, so the cover blocks.
    /// </summary>
    public bool BlocksVision(int observerX, int observerY)
    {
        if (!IsInCover)
        {
            return false;
        }

        Vector2 from = new Vector2(gridX, gridY);
        Vector2 fromObserver = (new Vector2(observerX, observerY) - from).normalized;
        for (int i = 0; i < edgeIndexes.Count; i++)
        {
            int edgeIndex = edgeIndexes[i];
            if (Vector2.Angle(
                    (battle.Battleground.Grid.GetEdgePosition(edgeIndex) - from).normalized,
                    fromObserver)
                < 80)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Prefers a side direction along the cover line where the unit's own edge has no cover and the
    /// cover does not continue into the neighbour cell: left then right for S edges, forward then
    /// back for W edges. If none qualifies, it falls back to left or forward.
    /// </summary>
    Vector3 GetBestDirectionForCover(int coverEdges)
    {
        var cover = battle.Battleground.Grid.GetEdgeByIndex(coverEdges);
        if (cover.Direction == EdgeDirection.S)
        {
            if (!leftCover && GetCover(cover, -1, 0) == CoverTypes.None)
            {
                return Vector3.left;
            }

            if (!rightCover && GetCover(cover, 1, 0) == CoverTypes.None)
            {
                return Vector3.right;
            }
        }
        else
        {
            if (!frontCover && GetCover(cover, 0, 1) == CoverTypes.None)
            {
                return Vector3.forward;
            }

            if (!backCover && GetCover(cover, 0, -1) == CoverTypes.None)
            {
                return Vector3.back;
            }
        }

        if (cover.Direction == EdgeDirection.S)
        {
            return Vector3.left;
        }
        else
        {
            return Vector3.forward;
        }
    }

    /// <summary>
    /// gridX and gridY are not reset; they are always set again before AddCovers runs.
    /// </summary>
    public void Clear()
    {
        edges.Clear();
        edgeIndexes.Clear();
        fullCovers.Clear();
        IsInHalfCover = false;
        frontBlocked = backBlocked = leftBlocked = rightBlocked = false;
        frontCover = backCover = leftCover = rightCover = false;
    }

    void AddCovers(int x, int y)
    {
        var grid = battle.Battleground.Grid;

        // Each call writes the side's cover and blocked flags directly into the fields, and
        // appends to the edge lists only when that side has cover.
        AddCoverFor(grid.GetEdgeIndexBetweenCells(x, y, x - 1, y), out this.leftCover, out this.leftBlocked);
        AddCoverFor(grid.GetEdgeIndexBetweenCells(x, y, x + 1, y), out this.rightCover, out this.rightBlocked);
        AddCoverFor(grid.GetEdgeIndexBetweenCells(x, y, x, y - 1), out this.backCover, out this.backBlocked);
        AddCoverFor(grid.GetEdgeIndexBetweenCells(x, y, x, y + 1), out this.frontCover, out this.frontBlocked);
    }

    void AddCoverFor(int edgeIndex, out bool isCover, out bool blocked)
    {
        // An edge index of -1 leaves the side neither blocked nor covered.
        if (edgeIndex == -1)
        {
            isCover = false;
            blocked = false;
            return;
        }

        var type = battle.Battleground.Grid.Edges[edgeIndex];
        // blocked is set before the cover check, so a side can be blocked without giving cover.
        blocked = type != EdgeTypes.None && type != EdgeTypes.DoorOpen;

        var cover = battle.Battleground.Grid.GetCoverOnEdge(edgeIndex);
        if (cover == CoverTypes.None)
        {
            isCover = false;
            return;
        }

        edgeIndexes.Add(edgeIndex);
        fullCovers.Add(cover == CoverTypes.Full);

        if (cover == CoverTypes.Half || AlwaysInHalfCover)
        {
            IsInHalfCover = true;
        }
        edges.Add(battle.Battleground.Grid.GetEdgeByIndex(edgeIndex));

        isCover = true;
    }

    bool OpeningsContains(List<CoverOpening> openings, int x, int y)
    {
        for (int i = 0; i < openings.Count; i++)
        {
            if (openings[i].X == x && openings[i].Y == y)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts as empty only if the grid reports the offset cell as passable.
    /// </summary>
    private bool IsCellEmpty(int offsetX, int offsetY)
    {
        int x = gridX + offsetX;
        int y = gridY + offsetY;
        return battle.Battleground.Grid.IsCellPassable(x, y);
    }

    bool CanMoveToCell(int offsetX, int offsetY, CellHeights unitHeight, TacticsUnit unit)
    {
        int x = gridX + offsetX;
        int y = gridY + offsetY;
        if (!battle.Battleground.Grid.IsCellPassable(x, y))
        {
            // An impassable cell is still allowed when the object in it is the given unit, so the
            // unit's own planned position does not close an opening.
            if (unit == null || battle.Battleground.GetObjectInCell(x, y) != unit)
            {
                return false;
            }
        }

        return battle.grid.GetCellBy2DCoords(x, y).Height == unitHeight;
    }

    /// <summary>
    /// The first pass only picks side directions where the cover line ends beside the unit,
    /// choosing the one with the smallest angle to currentDirection. The second pass accepts any
    /// uncovered side and keeps currentDirection if none qualifies, which also covers the case of
    /// no cover edges at all. For example, with front cover and a forward facing, left and right
    /// both measure 90 degrees; because of the strict &lt; in CheckDirection, left wins as it is
    /// checked first.
    /// </summary>
    Vector3 GetSuggestedDirection(Vector3 currentDirection)
    {
        // Try to find an uncovered direction
        float minAngle = float.MaxValue;
        Vector3 bestDirection = Vector3.zero;
        for (int i = 0; i < edges.Count; i++)
        {
            var edge = edges[i];
            if (edge.Direction == EdgeDirection.S)
            {
                if (!leftCover && GetCover(edge, -1, 0) == CoverTypes.None)
                {
                    CheckDirection(currentDirection, Vector3.left, ref minAngle, ref bestDirection);
                }

                if (!rightCover && GetCover(edge, 1, 0) == CoverTypes.None)
                {
                    CheckDirection(currentDirection, Vector3.right, ref minAngle, ref bestDirection);
                }
            }
            else
            {
                if (!frontCover && GetCover(edge, 0, 1) == CoverTypes.None)
                {
                    CheckDirection(currentDirection, Vector3.forward, ref minAngle, ref bestDirection);
                }

                if (!backCover && GetCover(edge, 0, -1) == CoverTypes.None)
                {
                    CheckDirection(currentDirection, Vector3.back, ref minAngle, ref bestDirection);
                }
            }
        }

        if (bestDirection != Vector3.zero)
        {
            return bestDirection;
        }

        // Rotating away from the cover
        minAngle = float.MaxValue;
        bestDirection = currentDirection;
        for (int i = 0; i < edges.Count; i++)
        {
            var edge = edges[i];
            if (edge.Direction == EdgeDirection.S)
            {
                if (!leftCover)
                {
                    CheckDirection(currentDirection, Vector3.left, ref minAngle, ref bestDirection);
                }

                if (!rightCover)
                {
                    CheckDirection(currentDirection, Vector3.right, ref minAngle, ref bestDirection);
                }
            }
            else
            {
                if (!frontCover)
                {
                    CheckDirection(currentDirection, Vector3.forward, ref minAngle, ref bestDirection);
                }

                if (!backCover)
                {
                    CheckDirection(currentDirection, Vector3.back, ref minAngle, ref bestDirection);
                }
            }
        }

        return bestDirection;
    }

    /// <summary>
    /// Ties keep the direction that was checked earlier.
    /// </summary>
    private static void CheckDirection(Vector3 currentDirection, Vector3 direction, ref float minAngle, ref Vector3 bestDirection)
    {
        float angle = Vector3.Angle(currentDirection, direction);

        if (angle < minAngle)
        {
            minAngle = angle;
            bestDirection = direction;
        }
    }

    /// <summary>
    /// Civilians keep the cover-based facing. Otherwise, an adjacent hostile unit that can be
    /// reached takes priority, choosing the one at the smallest angle to the suggested direction.
    /// Only when there is none does the nearest opponent decide.
    /// </summary>
    Vector3 ChangeSuggestecDirectionBasedOnOpponents(Vector3 suggestedDirection, int x, int y, TacticsUnit unit)
    {
        if (unit is Civilian)
        {
            return suggestedDirection;
        }

        float minAngle = float.MaxValue;
        Vector3 newSuggestedDirection = suggestedDirection;
        changedSuggestedDirection = false;
        // The order of these eight offsets decides ties between adjacent opponents. The diagonal
        // vectors are not normalized, but only their angle is used.
        CheckDirectionForOpponent(suggestedDirection, x, y, 1, 0, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, 0, 1, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, 1, 1, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, 0, -1, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, -1, 0, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, -1, -1, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, 1, -1, unit, ref minAngle, ref newSuggestedDirection);
        CheckDirectionForOpponent(suggestedDirection, x, y, -1, 1, unit, ref minAngle, ref newSuggestedDirection);

        if (!changedSuggestedDirection)
        {
            var opponent = battle.Battleground.GetNearestOpponent(unit, x, y, true);
            if (opponent != null)
            {
                // The 2D world offset is moved onto the XZ plane and then normalized by its
                // length.
                Vector3 opponentDirection = opponent.GridWorldPosition2D - CellData.GetCellWorldPos2D(x, y);
                opponentDirection = new Vector3(opponentDirection.x, 0, opponentDirection.y);
                float magnitude = opponentDirection.magnitude;
                opponentDirection /= magnitude;

                // A distant opponent (more than ten cells away) that is nearly perpendicular to
                // the suggested facing leaves the facing as it is.
                if (magnitude > CellData.CellSize * 10
                    && Mathf.Abs(Vector3.Dot(opponentDirection, newSuggestedDirection)) < 0.1f)
                {
                    return newSuggestedDirection;
                }

                // In cover, the unit keeps the suggested facing if it is within 100 degrees of the
                // opponent; otherwise it turns the opposite way.
                if (IsInCover)
                {
                    if (Vector3.Angle(newSuggestedDirection, opponentDirection) < 100)
                    {
                        return newSuggestedDirection;
                    }

                    return -newSuggestedDirection;
                }

                if (unit is Enemy)
                {
                    return opponentDirection;
                }

                // Units out of cover that are not enemies turn toward the opponent only when it is
                // closer than 5.6; otherwise they keep the suggested facing.
                if (magnitude < 5.6f)
                {
                    return opponentDirection;
                }
            }
        }

        return newSuggestedDirection;

    }
    /// <summary>
    /// Considers the unit at one offset cell as a facing target only if the two cells connect
    /// without obstruction (diagonals need full access), and that unit is alive, outside a safe
    /// zone, not torso-injured and visible. Cops skip other cops, and enemies skip enemies that the
    /// enemy phase does not mark as opponents.
    /// </summary>
    void CheckDirectionForOpponent(Vector3 currentDirection, int x, int y, int OffsetX, int OffsetY, TacticsUnit unit, ref float minAngle, ref Vector3 bestDirection)
    {
        if (!battle.Battleground.Grid.AreClearConnected(x, y, x + OffsetX, y + OffsetY, allowHalfAccessForDiagonal: false))
        {
            return;
        }

        var objectInCel = battle.Battleground.GetObjectInCell(x + OffsetX, y + OffsetY);
        var cel = objectInCel as TacticsUnit;

        if (cel == null || cel.IsDead || cel.IsInSafeZone || cel.Injury == InjuryBodyParts.Torso || !cel.IsVisible)
        {
            return;
        }
        
        if (unit is Cop && cel is Cop)
        {
            return;
        }

        if (cel is Enemy enemy && unit is Enemy opponent && !battle.PhaseController.EnemyPhase.AreOpponents(enemy, opponent))
        {
            return;
        }


        Vector3 direction = new Vector3(OffsetX, 0, OffsetY);
        float angle = Vector3.Angle(currentDirection, direction);

        if (angle < minAngle)
        {
            minAngle = angle;
            bestDirection = direction;
            changedSuggestedDirection = true;
        }
    }

    /// <summary>
    /// Reads the cover on the edge with the same direction in the neighbouring cell, which tells
    /// whether the cover line continues past the unit on that side.
    /// </summary>
    CoverTypes GetCover(EdgePosition edge, int xOffset, int yOffset)
    {
        int edgeIndex = battle.Battleground.Grid.GetEdgeIndex(edge.X + xOffset, edge.Y + yOffset, edge.Direction);
        return battle.Battleground.Grid.GetCoverOnEdge(edgeIndex);
    }
}

public struct CoverOpening
{
    public int X;
    public int Y;

    public CoverOpening(int x, int y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// The distance between this opening's cell and the given cell, in world units. For example,
    /// (0, 0) to (3, 4) gives 5 × CellSize.
    /// </summary>
    public float DistanceToUnit(int x, int y)
    {
        Vector2 vSourceTile = new Vector2(x, y) * CellData.CellSize;
        Vector2 vOpenTile = new Vector2(X, Y) * CellData.CellSize;

        return Vector2.Distance(vSourceTile, vOpenTile);
    }
}
