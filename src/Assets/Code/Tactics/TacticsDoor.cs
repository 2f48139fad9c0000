/*
 * Places a door on one edge of the battle grid and keeps the grid's edge data in step with the
 * door's animated state. Initialize sets the position and facing from the neighbouring edges and
 * records the cell a back door is opened from. CanBeOpened and CanBeOpenedExtendedRange then test
 * a unit's cell against that edge. Open, Close and Break pick an animator trigger, store a
 * callback that OnActionEnded runs once, and call SetState. SetState writes DoorOpen or DoorClosed
 * into the door's edge and, for 90-degree swings, turns a side edge into HighBlockage and
 * refreshes the cover of nearby units.
 */
using System;
using UnityEngine;

public class TacticsDoor : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    private Battle battle;
    private BattleGrid grid;
    private EdgePosition edge;
    private Action callback;
    /// <summary>
    /// Saved type of the side edge that a 90-degree swing blocks, written back when the door leaves
    /// that state. It holds one value, so only one side edge is borrowed at a time.
    /// </summary>
    private EdgeTypes otherEdgeOriginalState;
    /// <summary>
    /// Cell a back door must be opened from, set by GetOpenPosition during Initialize.
    /// </summary>
    private int openX;
    private int openY;

    public bool IsBackDoor { get; private set; }

    public int EdgeIndex { get; private set; }

    public DoorStates State { get; private set; }

    public void Initialize(Battle battle, int edgeIndex, bool canBeOpenedFromBehind, int direction, bool isRised)
    {
        this.battle = battle;
        grid = battle.grid;
        EdgeIndex = edgeIndex;
        edge = grid.GetEdgeByIndex(edgeIndex);
        transform.position = edge.GetWorldPosition3D();

        if (isRised)
        {
            Vector3 pos = transform.position;
            // Raised doors sit 0.7 units above the edge's world position.
            pos.y += 0.7f;
            transform.position = pos;
        }

        // Facing comes from the parallel edge one cell back along the same line. For an S edge at
        // (5,3) that is the S edge at (4,3). If that edge is a door, empty or low, S doors turn
        // 180 degrees and other doors turn 90 instead of -90. GetCellToLeft and the other side
        // lookups read this facing through transform.forward.
        if (edge.Direction == EdgeDirection.S)
        {
            EdgeTypes left = grid.Edges[grid.GetEdgeIndex(edge.X - 1, edge.Y, edge.Direction)];

            if (EdgeIsNotGood(left))
            {
                transform.rotation = Quaternion.Euler(0f, 180, 0f);
            }
            else
            {
                transform.rotation = Quaternion.identity;
            }
        }
        else
        {
            EdgeTypes left = grid.Edges[grid.GetEdgeIndex(edge.X, edge.Y - 1, edge.Direction)];

            if (EdgeIsNotGood(left))
            {
                transform.rotation = Quaternion.Euler(0f, 90, 0f);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0f, -90, 0f);
            }
        }

        // A door already marked open on the grid is opened at once with no callback, and the
        // diagonal offset of the reference point decides the swing side. This runs before
        // IsBackDoor and the open cell are set, and Open does not read them.
        if (grid.Edges[edgeIndex] == EdgeTypes.DoorOpen)
        {
            Open(transform.position + new Vector3(1f, 0f, 1f), null);
        }

        IsBackDoor = canBeOpenedFromBehind;
        GetOpenPosition(direction);
    }

    /// <summary>
    /// A door that is not a back door opens from either cell the edge separates. For an S edge at
    /// (5,3) that is (5,3) or (5,2); for other edges it is (5,3) or (4,3). A back door opens only
    /// from the cell chosen by GetOpenPosition.
    /// </summary>
    public bool CanBeOpened(int unitX, int unitY)
    {
        if (IsBackDoor)
        {
            return unitX == openX && unitY == openY;
        }

        if (edge.Direction == EdgeDirection.S)
        {
            return unitX == edge.X && (unitY == edge.Y || unitY == edge.Y - 1);
        }
        else
        {
            return unitY == edge.Y && (unitX == edge.X || unitX == edge.X - 1);
        }
    }

    /// <summary>
    /// Also accepts the cells beside the opening cells along the edge. For an S edge at (5,3) it
    /// accepts (5,3), (5,2), (4,3), (6,3), (4,2) and (6,2). A back door accepts its open cell plus
    /// the two cells next to it along the edge, and only for S or W edges.
    /// </summary>
    public bool CanBeOpenedExtendedRange(int unitX, int unitY)
    {
        if (IsBackDoor)
        {
            if (unitX == openX && unitY == openY)
            {
                return true;
            }
            else if (edge.Direction == EdgeDirection.S && unitY == openY && (unitX == openX + 1 || unitX == openX - 1))
            {
                return true;
            }
            else if (edge.Direction == EdgeDirection.W && unitX == openX && (unitY == openY + 1 || unitY == openY - 1))
            {
                return true;
            }

            return false;
        }

        if (edge.Direction == EdgeDirection.S)
        {
            if (unitX == edge.X && (unitY == edge.Y || unitY == edge.Y - 1))
            {
                return true;
            }
            else if (unitY == edge.Y && (unitX == edge.X - 1 || unitX == edge.X + 1))
            {
                return true;
            }
            else if (unitY == edge.Y - 1 && (unitX == edge.X - 1 || unitX == edge.X + 1))
            {
                return true;
            }
        }
        else
        {
            if (unitY == edge.Y && (unitX == edge.X || unitX == edge.X - 1))
            {
                return true;
            }
            else if (unitX == edge.X && (unitY == edge.Y - 1 || unitY == edge.Y + 1))
            {
                return true;
            }
            else if (unitX == edge.X - 1 && (unitY == edge.Y - 1 || unitY == edge.Y + 1))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The swing side comes from the angle between the door's forward axis and the vector from the
    /// unit to the door: under 90 degrees it swings left, otherwise right. The full swing is used
    /// when the cell on that side is off the grid (null) or passable and, if checkEdges is set,
    /// that side has no edge. Otherwise the 90-degree variant is used, which SetState turns into a
    /// blocked side edge.
    /// </summary>
    public void Open(Vector3 unitPosition, Action callback, bool checkEdges = false)
    {
        this.callback = callback;

        Vector3 rel = transform.position - unitPosition;
        Vector3 forward = transform.forward;
        float angle = Vector3.Angle(rel, forward);

        if (angle < 90)
        {
            CellData other = GetCellToLeft();
            EdgeTypes otherEdge = GetEdgeType(GetEdgeToLeft());

            if ((other == null || other.IsPassable)
                && (!checkEdges || otherEdge == EdgeTypes.None))
            {
                Animator.SetTrigger("OpenLeft");
                SetState(DoorStates.OpenLeft);
            }
            else
            {
                Animator.SetTrigger("OpenLeft90");
                SetState(DoorStates.OpenLeft90);
            }
        }
        else
        {
            CellData other = GetCellToRight();
            EdgeTypes otherEdge = GetEdgeType(GetEdgeToRight());

            if ((other == null || other.IsPassable)
                && (!checkEdges || otherEdge == EdgeTypes.None))
            {
                Animator.SetTrigger("OpenRight");
                SetState(DoorStates.OpenRight);
            }
            else
            {
                Animator.SetTrigger("OpenRight90");
                SetState(DoorStates.OpenRight90);
            }
        }
    }

    /// <summary>
    /// Goes through SetState, which restores any side edge borrowed by a 90-degree swing.
    /// </summary>
    public void Close(Action callback)
    {
        this.callback = callback;
        Animator.SetTrigger("Close");
        SetState(DoorStates.Close);
    }

    /// <summary>
    /// Uses the same side and swing choice as Open but with break triggers, so a broken door that
    /// ends at 90 degrees also blocks a side edge.
    /// </summary>
    public void Break(Vector3 unitPosition, Action callback, bool checkEdges = false)
    {
        this.callback = callback;

        Vector3 rel = transform.position - unitPosition;
        Vector3 forward = transform.forward;
        float angle = Vector3.Angle(rel, forward);

        if (angle < 90)
        {
            CellData other = GetCellToLeft();
            EdgeTypes otherEdge = GetEdgeType(GetEdgeToLeft());

            if ((other == null || other.IsPassable)
                && (!checkEdges || otherEdge == EdgeTypes.None))
            {
                Animator.SetTrigger("BreakLeft");
                SetState(DoorStates.BreakLeft);
            }
            else
            {
                Animator.SetTrigger("BreakLeft90");
                SetState(DoorStates.BreakLeft90);
            }
        }
        else
        {
            CellData other = GetCellToRight();
            EdgeTypes otherEdge = GetEdgeType(GetEdgeToRight());

            if ((other == null || other.IsPassable)
                && (!checkEdges || otherEdge == EdgeTypes.None))
            {
                Animator.SetTrigger("BreakRight");
                SetState(DoorStates.BreakRight);
            }
            else
            {
                Animator.SetTrigger("BreakRight90");
                SetState(DoorStates.BreakRight90);
            }
        }
    }

    /// <summary>
    /// Clears the stored callback before invoking it. A callback that starts a new door action can
    /// then store its own callback without it being wiped, and a second call does nothing.
    /// </summary>
    public void OnActionEnded()
    {
        Action action = callback;
        callback = null;
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Restores a saved state without playing the transition. Close uses CloseInstantly and every
    /// other state uses its enum name as the trigger, so the animator needs triggers with those
    /// exact names.
    /// </summary>
    public void LoadState(DoorStates state)
    {
        if (state == State)
        {
            return;
        }

        SetState(state);

        if (state == DoorStates.Close)
        {
            Animator.SetTrigger("CloseInstantly");
        }
        else
        {
            Animator.SetTrigger(state.ToString());
        }
    }

    /// <summary>
    /// When the state changes, a side edge held by the old 90-degree state is restored to its saved
    /// type. A new 90-degree state then saves the side edge's type and sets it to HighBlockage.
    /// Restoring comes first so the saved value is not overwritten. The door's own edge is
    /// rewritten on every call, even when the state is unchanged.
    /// </summary>
    private void SetState(DoorStates newState)
    {
        int otherEdge = -1;

        if (State != newState)
        {
            if (newState == DoorStates.Close)
            {
                otherEdge = GetEdgeInState(State);

                if (otherEdge != -1)
                {
                    grid.Edges[otherEdge] = otherEdgeOriginalState;
                    grid.UpdateCellRelationsAroundEdge(otherEdge);
                }
            }
            else
            {
                if (State != DoorStates.Close)
                {
                    int previousEdge = GetEdgeInState(State);

                    if (previousEdge != -1)
                    {
                        grid.Edges[previousEdge] = otherEdgeOriginalState;
                        grid.UpdateCellRelationsAroundEdge(previousEdge);
                    }
                }

                otherEdge = GetEdgeInState(newState);
                if (otherEdge != -1)
                {
                    otherEdgeOriginalState = grid.Edges[otherEdge];
                    grid.Edges[otherEdge] = EdgeTypes.HighBlockage;
                    grid.UpdateCellRelationsAroundEdge(otherEdge);
                }
            }
        }

        if (newState == DoorStates.Close)
        {
            grid.Edges[EdgeIndex] = EdgeTypes.DoorClosed;
            grid.UpdateCellRelationsAroundEdge(EdgeIndex);
        }
        else
        {
            grid.Edges[EdgeIndex] = EdgeTypes.DoorOpen;
            grid.UpdateCellRelationsAroundEdge(EdgeIndex);
        }

        // Units around a side edge are refreshed only when that edge changed, because blocking or
        // freeing it can change their cover. This step is skipped when there is no battleground.
        if (otherEdge != -1 && battle.Battleground != null)
        {
            foreach (TacticsObject o in battle.Battleground.GetObjectsAroundIndex(otherEdge))
            {
                TacticsUnit unit = o as TacticsUnit;

                if (unit == null)
                {
                    continue;
                }

                unit.Cover.Update();
            }
        }

        State = newState;
    }

    /// <summary>
    /// Full swings occupy no side edge (-1), and 90-degree swings occupy the side edge on their
    /// swing side. Any other state throws, Close included.
    /// </summary>
    private int GetEdgeInState(DoorStates state)
    {
        switch (state)
        {
            case DoorStates.OpenLeft:
            case DoorStates.OpenRight:
            case DoorStates.BreakLeft:
            case DoorStates.BreakRight:
                return -1;

            case DoorStates.OpenLeft90:
            case DoorStates.BreakLeft90:
                return GetEdgeToLeft();

            case DoorStates.OpenRight90:
            case DoorStates.BreakRight90:
                return GetEdgeToRight();

            default:
                throw new Exception("Invalid state");
        }
    }

    /// <summary>
    /// For an S edge at (5,3) facing +z the left cell is (4,3), otherwise (6,2). GetCellToRight
    /// mirrors this.
    /// </summary>
    private CellData GetCellToLeft()
    {
        Vector3 forward = transform.forward;

        if (edge.Direction == EdgeDirection.S)
        {
            if (forward.z > 0)
            {
                return grid.GetCellBy2DCoords(edge.X - 1, edge.Y);
            }
            else
            {
                return grid.GetCellBy2DCoords(edge.X + 1, edge.Y - 1);
            }
        }
        else
        {
            if (forward.x > 0)
            {
                return grid.GetCellBy2DCoords(edge.X, edge.Y + 1);
            }
            else
            {
                return grid.GetCellBy2DCoords(edge.X - 1, edge.Y - 1);
            }
        }
    }

    private CellData GetCellToRight()
    {
        Vector3 forward = transform.forward;

        if (edge.Direction == EdgeDirection.S)
        {
            if (forward.z > 0)
            {
                return grid.GetCellBy2DCoords(edge.X - 1, edge.Y - 1);
            }
            else
            {
                return grid.GetCellBy2DCoords(edge.X + 1, edge.Y);
            }
        }
        else
        {
            if (forward.x > 0)
            {
                return grid.GetCellBy2DCoords(edge.X - 1, edge.Y + 1);
            }
            else
            {
                return grid.GetCellBy2DCoords(edge.X, edge.Y - 1);
            }
        }
    }

    /// <summary>
    /// Edge between the door's cell and its left neighbour. For an S edge at (5,3) facing +z it is
    /// the edge between (5,3) and (4,3).
    /// </summary>
    private int GetEdgeToLeft()
    {
        Vector3 forward = transform.forward;

        if (edge.Direction == EdgeDirection.S)
        {
            if (forward.z > 0)
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y, edge.X - 1, edge.Y);
            }
            else
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y - 1, edge.X + 1, edge.Y - 1);
            }
        }
        else
        {
            if (forward.x > 0)
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y, edge.X, edge.Y + 1);
            }
            else
            {
                return grid.GetEdgeIndexBetweenCells(edge.X - 1, edge.Y, edge.X - 1, edge.Y - 1);
            }
        }
    }

    private int GetEdgeToRight()
    {
        Vector3 forward = transform.forward;

        if (edge.Direction == EdgeDirection.S)
        {
            if (forward.z > 0)
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y - 1, edge.X - 1, edge.Y - 1);
            }
            else
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y, edge.X + 1, edge.Y);
            }
        }
        else
        {
            if (forward.x > 0)
            {
                return grid.GetEdgeIndexBetweenCells(edge.X - 1, edge.Y, edge.X - 1, edge.Y + 1);
            }
            else
            {
                return grid.GetEdgeIndexBetweenCells(edge.X, edge.Y, edge.X, edge.Y - 1);
            }
        }
    }

    /// <summary>
    /// Values 0 to 3 pick the back door's open cell relative to the edge. Both 2 and 3 give the
    /// edge's own cell, and any other value throws.
    /// </summary>
    private void GetOpenPosition(int direction)
    {
        switch (direction)
        {
            case 0:
                openX = edge.X;
                openY = edge.Y - 1;
                break;

            case 1:
                openX = edge.X - 1;
                openY = edge.Y;
                break;

            case 2:
                openX = edge.X;
                openY = edge.Y;
                break;

            case 3:
                openX = edge.X;
                openY = edge.Y;
                break;

            default:
                throw new Exception($"Invalid door direction: {direction}");
        }
    }

    /// <summary>
    /// True for door, empty and low edge types; any other type keeps the default facing in
    /// Initialize.
    /// </summary>
    private bool EdgeIsNotGood(EdgeTypes left)
    {
        return
            left == EdgeTypes.DoorClosed ||
            left == EdgeTypes.DoorOpen ||
            left == EdgeTypes.None ||
            left == EdgeTypes.LowBlockage ||
            left == EdgeTypes.LowFence ||
            left == EdgeTypes.LowWall;
    }

    /// <summary>
    /// Maps the -1 no-edge index to None, so Open's edge check treats that side as free.
    /// </summary>
    private EdgeTypes GetEdgeType(int edgeIndex)
    {
        if (edgeIndex == -1)
        {
            return EdgeTypes.None;
        }

        return grid.Edges[edgeIndex];
    }   
}
