/*
 * Shows or hides this object's renderer whenever the fog of war reports a change, according to
 * whether the grid cell it was given is visible.
 */
using UnityEngine;

public class ToggleOnGridVisibility : MonoBehaviour
{
    [SerializeField]
    private Renderer Renderer;

    private Battle battle;
    private int x;
    private int y;

    private void Reset()
    {
        // Runs in the editor when the component is added or reset, and picks the first renderer
        // found on this object or its children.
        Renderer = GetComponentInChildren<Renderer>();
    }

    public void Initialize(Battle battle, int x, int y)
    {
        this.battle = battle;
        // The renderer keeps its current state until the first visibility event arrives after this
        // subscription.
        this.battle.Battleground.FogOfWar.OnVisibilityChanged += OnGridVisibilityChanged;

        this.x = x;
        this.y = y;
    }

    public void OnGridVisibilityChanged()
    {
        Renderer.enabled = battle.Battleground.FogOfWar.IsCellVisible(x, y);
    }
}
