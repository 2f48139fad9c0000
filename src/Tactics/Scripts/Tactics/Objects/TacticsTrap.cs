/*
 * A trap on a grid cell that starts armed and hidden. Close and Disarm both deactivate it and set
 * the cell's content to None. Close plays the closing animation in plain white, while Disarm
 * reveals the trap with a blinking outline.
 */
using UnityEngine;

public class TacticsTrap : TacticsObject
{
    [SerializeField]
    private Animator Animator;
    public bool IsActive { get; set; }
    public static readonly Color OutlineColor = new Color(0.675f, 0.17f, 0.17f, 1);
    public override bool BlocksCell { get { return false; } }
    public override bool CanUnitStopOnCell { get { return true; } }

    public void Initialize(Battle battle, CellData cell)
    {
        base.Initialize(battle);

        GridX = cell.PositionX;
        GridY = cell.PositionY;

        transform.position = cell.PositionWorldSpace3D;
        IsActive = true;
        // The trap stays hidden until Disarm makes it visible.
        IsVisible = false;
    }

    public void Close()
    {
        gameObject.SetActive(true);
        SetColor(new Color(1f, 1f, 1f, 1f));

        Animator.SetTrigger("Close");
        IsActive = false;
        // The cell content is cleared so the grid no longer treats this cell as holding the trap.
        Battle.grid.cells[Battle.grid.GetCellIndex(GridX, GridY)].Content = CellContent.None;
    }

    public void Disarm()
    {
        IsActive = false;
        IsVisible = true;
        StartCoroutine(ShowBlinkingOutline(OutlineColor));

        Battle.grid.cells[Battle.grid.GetCellIndex(GridX, GridY)].Content = CellContent.None;
        gameObject.SetActive(true);
    }
}
