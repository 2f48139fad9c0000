/*
 * Draws the outline of a marked cell grid with pooled flat SpriteRenderers, one for each grid
 * corner next to a marked cell, and fades them all through one shared material. Generate stores
 * the grid, center and range and visits each corner. GetArrangement sorts the four surrounding
 * cells into a pattern, and AddCell takes the next pooled sprite and sets its image, quarter-turn
 * rotation and position. Awake must run first, because it creates the material that new sprites
 * use. Hide only clears a flag; Update lowers the alpha, and Clear deactivates the pool once the
 * alpha reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class GridVisulizer : MonoBehaviour
{
    /// <summary>
    /// The first six values index CellImages directly, so the inspector array must follow this
    /// order; None is never used as an index.
    /// </summary>
    private enum CellPattern
    {
        // NOTE: USED IN ARRAY
        One,
        Two,
        DiagonalConnected,
        DiagonalDisconncted,
        Three,
        Full,
        None,
    }

    [SerializeField]
    [Tooltip("0: UL  1: UL+UR  2: Diagonal Connected  3: Diagonal Disconnected  4: UL+UR+DR  5: Full")]
    [FormerlySerializedAs("GridCells")]
    private Sprite[] CellImages;
    [SerializeField]
    private Material CellMaterial;
    [SerializeField]
    private float MaxAlpha = 1f;

    private bool isVisible;

    private bool[,] cells;
    private int centerX;
    private int centerY;
    private int range;

    private AreConnected connectedFunc;
    /// <summary>
    /// Filled by GetArrangement and read by GetRotation in the same AddCell call. Slots [0]..[3]
    /// are the cells (x-1, y), (x, y), (x, y-1) and (x-1, y-1) around a corner.
    /// </summary>
    private bool[] cellArrangement = new bool[4];

    private List<SpriteRenderer> sprites = new List<SpriteRenderer>();
    /// <summary>
    /// Entries 0..lastUsedSpriteIndex of the pool are in use, and -1 means none; Update and Clear
    /// return early in that case.
    /// </summary>
    private int lastUsedSpriteIndex = -1;

    private Material materialInstance;
    /// <summary>
    /// Its alpha holds the unscaled fade level; Update applies MaxAlpha only to the copy it sends
    /// to the material.
    /// </summary>
    private Color color;
    private float FadeInSpeed = 5f;
    private float FadeOutSpeed = 3f;

    /// <summary>
    /// The 90 degree X turn lays the sprite flat on the XZ plane, and the Y angle then picks one of
    /// four quarter turns.
    /// </summary>
    private readonly Quaternion Rotation0 = Quaternion.Euler(90, 0, 0);
    private readonly Quaternion Rotation90 = Quaternion.Euler(90, 90, 0);
    private readonly Quaternion Rotation180 = Quaternion.Euler(90, 180, 0);
    private readonly Quaternion Rotation270 = Quaternion.Euler(90, 270, 0);

    public void Hide()
    {
        isVisible = false;
    }

    /// <summary>
    /// Clear runs first, so the pool restarts at index 0 and leftover sprites are inactive. The
    /// corners run one step wider than the cell grid, so the outer side of the border cells is
    /// covered too.
    /// </summary>
    public void Generate(bool[,] cells, int centerX, int centerY, int range, AreConnected connectedFunc)
    {
        Clear();

        isVisible = true;

        this.cells = cells;
        this.centerX = centerX;
        this.centerY = centerY;
        this.range = range;
        this.connectedFunc = connectedFunc;

        for (int x = -range; x <= range + 1; ++x)
        {
            for (int y = -range; y <= range + 1; ++y)
            {
                AddCell(x, y);
            }
        }
    }

    private void AddCell(int offsetX, int offsetY)
    {
        CellPattern arrangementResult;
        GetArrangement(offsetX, offsetY, cellArrangement, out arrangementResult);

        if (arrangementResult == CellPattern.None)
        {
            return;
        }

        // Sprites are handed out in order; the pool grows only when more corners are needed than
        // in any earlier Generate.
        ++lastUsedSpriteIndex;

        SpriteRenderer sprite;
        if (sprites.Count > lastUsedSpriteIndex)
        {
            sprite = sprites[lastUsedSpriteIndex];
        }
        else
        {
            // New sprites take this object's layer, share materialInstance so one colour change
            // fades them all, and are scaled to CellSize.
            sprite = new GameObject("GridCell")
            {
                layer = gameObject.layer
            }.AddComponent<SpriteRenderer>();
            sprite.material = materialInstance;
            sprite.transform.SetParent(transform);
            sprite.transform.localScale = new Vector3(CellData.CellSize, CellData.CellSize, CellData.CellSize);
            sprites.Add(sprite);
        }

        sprite.transform.localRotation = GetRotation(cellArrangement, arrangementResult);
        sprite.sprite = CellImages[(int)arrangementResult];

        Vector3 cellWorldPos = CellData.GetCellWorldPos3D(centerX + offsetX, centerY + offsetY);
        // Shifts the sprite half a cell toward cells x-1 and y-1 from the position
        // GetCellWorldPos3D returns for this cell.
        sprite.transform.localPosition = cellWorldPos - new Vector3(CellData.CellSizeHalf, 0, CellData.CellSizeHalf);
        sprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// Writes into the array passed in, and treats indices outside 0..rows-1 as unmarked. Example:
    /// with range 1, corner offset (2, 2) gives x = y = 3 = rows, so only arrangement[3] = cells[2,
    /// 2] can be set.
    /// </summary>
    private void GetArrangement(int offsetX, int offsetY, bool[] arranement, out CellPattern pattern)
    {
        int rows = range * 2 + 1;
        int x = offsetX + range;
        int y = offsetY + range;

        // The reset is needed because the guarded reads below skip out-of-range slots.
        for (int i = 0; i < 4; ++i)
        {
            arranement[i] = false;
        }

        if (x > 0 && y < rows)
        {
            arranement[0] = cells[x - 1, y];
        }

        if (x < rows && y < rows)
        {
            arranement[1] = cells[x, y];
        }

        if (x < rows && y > 0)
        {
            arranement[2] = cells[x, y - 1];
        }

        if (x > 0 && y > 0)
        {
            arranement[3] = cells[x - 1, y - 1];
        }

        int count = 0;
        for (int i = 0; i < 4; ++i)
        {
            if (arranement[i])
            {
                ++count;
            }
        }

        switch (count)
        {
            case 0:
                pattern = CellPattern.None;
                break;
            case 1:
                pattern = CellPattern.One;
                break;
            case 2:
                // connectedFunc takes absolute coordinates, so the corner is shifted back by
                // centerX and centerY before the two diagonal cells are passed in.
                int cellX = centerX + offsetX;
                int cellY = centerY + offsetY;
                // In these two, the two cells forming a diagonal line form one boundry
                // So even though this cell consist of two shapes, they are actually connected
                if (arranement[0] && arranement[2]) // diagonal is below
                {
                    if (connectedFunc(cellX - 1, cellY, cellX, cellY - 1)) // is below towards left connected?
                    {
                        pattern = CellPattern.DiagonalConnected;
                    }
                    else
                    {
                        pattern = CellPattern.DiagonalDisconncted;
                    }
                }
                else if (arranement[1] && arranement[3]) // diagonal is above
                {
                    if (connectedFunc(cellX, cellY, cellX - 1, cellY - 1)) // is above towards right connected?
                    {
                        pattern = CellPattern.DiagonalConnected;
                    }
                    else
                    {
                        pattern = CellPattern.DiagonalDisconncted;
                    }
                }
                else
                {
                    pattern = CellPattern.Two;
                }
                break;
            case 3:
                pattern = CellPattern.Three;
                break;
            case 4:
                pattern = CellPattern.Full;
                break;
            default:
                throw new System.Exception("too many cells");
        }
    }

    /// <summary>
    /// Picks the quarter turn. For One, the filled slot decides: [0]→0°, [1]→90°, [2]→180°,
    /// [3]→270°. For Two, the first filled pair going around the ring decides. For Three, the empty
    /// slot decides: [3]→0°, [0]→90°, [1]→180°, [2]→270°. Both diagonal patterns use 0° for [0]+[2]
    /// and 90° for [1]+[3]. Full falls through to the default.
    /// </summary>
    private Quaternion GetRotation(bool[] arrangement, CellPattern pattern)
    {
        switch (pattern)
        {
            case CellPattern.One:
                if (arrangement[0])
                {
                    return Rotation0;
                }
                else if (arrangement[1])
                {
                    return Rotation90;
                }
                else if (arrangement[2])
                {
                    return Rotation180;
                }
                else
                {
                    return Rotation270;
                }
            case CellPattern.Two:
                if (arrangement[0] && arrangement[1])
                {
                    return Rotation0;
                }
                else if (arrangement[1] && arrangement[2])
                {
                    return Rotation90;
                }
                else if (arrangement[2] && arrangement[3])
                {
                    return Rotation180;
                }
                else
                {
                    return Rotation270;
                }
            case CellPattern.DiagonalConnected:
            case CellPattern.DiagonalDisconncted:
                if (arrangement[0])
                {
                    return Rotation0;
                }
                else
                {
                    return Rotation90;
                }
            case CellPattern.Three:
                if (!arrangement[3])
                {
                    return Rotation0;
                }
                else if (!arrangement[0])
                {
                    return Rotation90;
                }
                else if (!arrangement[1])
                {
                    return Rotation180;
                }
                else
                {
                    return Rotation270;
                }
            default:
                return Rotation0;
        }
    }

    /// <summary>
    /// Copies CellMaterial so fading leaves the asset unchanged, and starts it transparent; this
    /// must happen before AddCell creates any sprite.
    /// </summary>
    private void Awake()
    {
        materialInstance = new Material(CellMaterial);
        color = materialInstance.color;
        color.a = 0f;
        materialInstance.color = color;
    }

    /// <summary>
    /// Does nothing while no sprite is in use; otherwise it writes the material colour on every
    /// frame.
    /// </summary>
    private void Update()
    {
        if (lastUsedSpriteIndex == -1)
        {
            return;
        }

        if (isVisible)
        {
            color.a = Mathf.Clamp01(color.a + Time.deltaTime * FadeInSpeed);
        }
        else
        {
            color.a = Mathf.Clamp01(color.a - Time.deltaTime * FadeOutSpeed);

            // Clamp01 makes zero exact. Clear then sets lastUsedSpriteIndex to -1, which stops
            // these updates.
            if (color.a == 0)
            {
                Clear();
            }
        }

        Color c = color;
        c.a *= MaxAlpha;
        materialInstance.color = c;
    }

    /// <summary>
    /// Deactivates the whole pool, not just the used part, and keeps the objects for reuse.
    /// </summary>
    private void Clear()
    {
        if (lastUsedSpriteIndex == -1)
        {
            return;
        }

        lastUsedSpriteIndex = -1;
        for (int i = 0; i < sprites.Count; ++i)
        {
            sprites[i].gameObject.SetActive(false);
        }
    }
}
