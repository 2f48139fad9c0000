/*
 * Builds one flat mesh that outlines a grid of marked cells, and fades it in and out through a
 * material alpha. Generate stores the bool grid, its center and its range, then visits every
 * corner point of the grid. For each corner, GetArrangement reads the four cells around it and
 * sorts them into a CellPattern. AddCell then adds one quad whose UVs pick the matching tile and
 * rotation from a shared texture atlas. Stair cells are added afterwards as sloped quads, and all
 * lists go to the Mesh in one upload. Awake must run first, because it builds the material copy,
 * the Mesh and the static tables.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Answers whether two cells, given by absolute grid coordinates, are linked; the visualizers call
/// it only for the two cells of a diagonal pair around a corner.
/// </summary>
public delegate bool AreConnected(int x1, int y1, int x2, int y2);

public class GridMeshVisualizer : MonoBehaviour
{
    /// <summary>
    /// The first six values are used as the first index into arrangementUVs, so their order must
    /// match the table; None is never used as an index because AddCell returns before looking up
    /// UVs for it.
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
    private float MaxAlpha = 1f;

    [SerializeField]
    private MeshRenderer MeshRenderer;
    [SerializeField]
    private MeshFilter MeshFilter;

    /// <summary>
    /// Target of the fade: set to true by Generate and to false by Hide, and Update moves alpha
    /// toward 1 or 0 to match.
    /// </summary>
    private bool isVisible;

    /// <summary>
    /// cells[i, j] is the absolute cell (centerX + i - range, centerY + j - range), so the grid
    /// must cover at least 2*range+1 entries in each direction.
    /// </summary>
    private bool[,] cells;
    private int centerX;
    private int centerY;
    private int range;

    private AreConnected connectedFunc;
    /// <summary>
    /// Scratch output of GetArrangement, read right after by GetUVs: [0] is cell (x-1, y), [1] is
    /// (x, y), [2] is (x, y-1) and [3] is (x-1, y-1), taken around the corner being classified.
    /// </summary>
    private bool[] arrangement = new bool[4];

    /// <summary>
    /// Set once AddCell has added a quad; it gates the upload in Generate and all the work in
    /// Update, and Clear resets it.
    /// </summary>
    private bool hasMesh;
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<int> triangles = new List<int>();
    /// <summary>
    /// First vertex index of the next quad; it advances by 4 per quad, so triangle indices match
    /// the vertices added to the shared list.
    /// </summary>
    private int quadStartIndex;
    private Mesh mesh;

    /// <summary>
    /// Per-instance copy of the renderer's material, so fading this visualizer leaves the material
    /// asset unchanged.
    /// </summary>
    private Material materialInstance;
    private float alpha;
    /// <summary>
    /// Fade rates in alpha per second: at 5, a full fade-in takes 0.2 s, and at 3, a fade-out from
    /// 1 takes about 0.33 s.
    /// </summary>
    private float FadeInSpeed = 5f;
    private float FadeOutSpeed = 3f;
    /// <summary>
    /// The last value sent to the material, so Update calls SetFloat only on frames where alpha
    /// changed.
    /// </summary>
    private float previousAlpha;

    /// <summary>
    /// Only starts a fade-out; the geometry stays until Update sees alpha reach zero and calls
    /// Clear.
    /// </summary>
    public void Hide()
    {
        isVisible = false;
    }

    /// <summary>
    /// Rebuilds everything from scratch. The corner loops run from -range to range+1, one step
    /// wider than the cell grid, because each quad sits on a corner shared by four cells. Example:
    /// range 2 gives 5 by 5 cells and 6 by 6 = 36 corners. A call made during a fade-out fades back
    /// in from the current alpha, not from zero.
    /// </summary>
    public void Generate(bool[,] cells, int centerX, int centerY, int range, AreConnected connectedFunc, List<CellData> stairs = null)
    {
        // Clear empties the lists and turns the renderer off; if no corner gives a pattern, the
        // renderer stays off.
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

        // Stair quads are added after the cell quads and continue from the same quadStartIndex, so
        // all geometry ends up in submesh 0.
        if (stairs != null)
        {
            for (int i = 0; i < stairs.Count; ++i)
            {
                AddStairs(stairs[i]);
            }
        }

        // hasMesh is set only by AddCell. mesh.Clear drops the old triangles first, so a shorter
        // vertex list cannot leave indices pointing past its end.
        if (hasMesh)
        {
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            MeshRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Adds four UVs and four vertices for one corner, unless none of its cells is marked. Both
    /// calls must add exactly four entries, so the UV and vertex lists stay the same length.
    /// </summary>
    private void AddCell(int offsetX, int offsetY)
    {
        CellPattern arrangementResult;
        GetArrangement(offsetX, offsetY, out arrangementResult);

        if (arrangementResult == CellPattern.None)
        {
            return;
        }

        // GetUVs reads the arrangement array that GetArrangement filled just above, so no other
        // classification may run in between.
        AddCellUVS(arrangementResult);
        AddCellQuad(offsetX, offsetY);

        hasMesh = true;
    }

    private void AddCellUVS(CellPattern pattern)
    {
        Vector2[] uv = GetUVs(pattern);
        uvs.AddRange(uv);
    }

    /// <summary>
    /// Places a CellSize square on the XZ plane at y 0, starting half a cell below the absolute
    /// coordinate. Example: with CellSize s, centerX 10 and offsetX -2, it spans x from 7.5s to
    /// 8.5s. The vertices go top-left, top-right, bottom-right, bottom-left. The triangles (0,1,3)
    /// and (3,1,2) are clockwise when seen from above, which makes them front-facing in Unity.
    /// </summary>
    private void AddCellQuad(int offsetX, int offsetY)
    {
        const float offset = CellData.CellSize;

        float x = (centerX + offsetX - 0.5f) * offset;
        float z = (centerY + offsetY - 0.5f) * offset;

        vertices.Add(new Vector3(x, 0, z + offset));
        vertices.Add(new Vector3(x + offset, 0, z + offset));
        vertices.Add(new Vector3(x + offset, 0, z));
        vertices.Add(new Vector3(x, 0, z));

        triangles.Add(quadStartIndex);
        triangles.Add(quadStartIndex + 1);
        triangles.Add(quadStartIndex + 3);
        triangles.Add(quadStartIndex + 3);
        triangles.Add(quadStartIndex + 1);
        triangles.Add(quadStartIndex + 2);

        quadStartIndex += 4;
    }

    /// <summary>
    /// Starts as the unit square; InitializeData overwrites it in place with atlas tile (0, 5), so
    /// it is only correct after the first Awake.
    /// </summary>
    private static Vector2[] stairsUVs = new Vector2[]
    {
        new Vector2(0, 1),
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 0)
    };

    /// <summary>
    /// The stair UVs are never rotated; the vertex order chosen by LookDirection turns the texture
    /// along with the stair.
    /// </summary>
    private void AddStairs(CellData cell)
    {
        uvs.AddRange(stairsUVs);
        AddStairsQuad(cell.PositionX, cell.PositionY, cell.LookDirection);
    }

    /// <summary>
    /// xIndex and yIndex are absolute cell coordinates with no half-cell shift, unlike AddCellQuad.
    /// direction must be 0–3 because it indexes stairsVertices. The vertex sets are cyclic shifts
    /// of each other, so the same triangle pattern keeps the same winding for every direction.
    /// </summary>
    private void AddStairsQuad(int xIndex, int yIndex, int direction)
    {
        Vector3 offset = new Vector3(xIndex * CellData.CellSize, 0, yIndex * CellData.CellSize);
        // This local hides the vertices field, which is why the loop writes through this.vertices.
        Vector3[] vertices = stairsVertices[direction];

        for (int i = 0; i < 4; ++i)
        {
            this.vertices.Add(vertices[i] + offset);
        }


        triangles.Add(quadStartIndex);
        triangles.Add(quadStartIndex + 1);
        triangles.Add(quadStartIndex + 3);
        triangles.Add(quadStartIndex + 3);
        triangles.Add(quadStartIndex + 1);
        triangles.Add(quadStartIndex + 2);

        quadStartIndex += 4;
    }

    /// <summary>
    /// Turns the corner offset into local indices and samples the four cells around it; any index
    /// outside 0..rows-1 counts as unmarked. Example: range 1 gives rows 3, and corner offset (-1,
    /// -1) becomes x 0, y 0, so only arrangement[1] = cells[0, 0] can be set.
    /// </summary>
    private void GetArrangement(int offsetX, int offsetY, out CellPattern pattern)
    {
        int rows = range * 2 + 1;
        int x = offsetX + range;
        int y = offsetY + range;

        // The reset is needed because the guarded reads below leave slots for out-of-range cells
        // untouched.
        for (int i = 0; i < 4; ++i)
        {
            arrangement[i] = false;
        }

        if (x > 0 && y < rows)
        {
            arrangement[0] = cells[x - 1, y];
        }

        if (x < rows && y < rows)
        {
            arrangement[1] = cells[x, y];
        }

        if (x < rows && y > 0)
        {
            arrangement[2] = cells[x, y - 1];
        }

        if (x > 0 && y > 0)
        {
            arrangement[3] = cells[x - 1, y - 1];
        }

        int count = 0;
        for (int i = 0; i < 4; ++i)
        {
            if (arrangement[i])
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
                // connectedFunc takes absolute coordinates, so the local corner is shifted back by
                // centerX and centerY; each call passes exactly the two cells of the diagonal.
                int cellX = centerX + offsetX;
                int cellY = centerY + offsetY;
                // In these two, the two cells forming a diagonal line form one boundry
                // So even though this cell consist of two shapes, they are actually connected
                if (arrangement[0] && arrangement[2]) // diagonal is below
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
                else if (arrangement[1] && arrangement[3]) // diagonal is above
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
                    // The remaining pairs, such as [0]+[1] or [2]+[3], share a side, so no
                    // connection check is needed.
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
    /// Returns arrangementUVs[pattern][rotation]. For One, the filled slot sets the rotation:
    /// [1]→0, [2]→1, [3]→2, [0]→3. For Two, it is the first filled pair going around the ring. For
    /// Three, the single empty slot sets it: [3]→0, [0]→1, [1]→2, [2]→3. The result is the shared
    /// static array, so callers must copy it, as AddRange does.
    /// </summary>
    private Vector2[] GetUVs(CellPattern pattern)
    {
        switch (pattern)
        {
            case CellPattern.One:
                if (arrangement[0])
                {
                    return arrangementUVs[0][3];
                }
                else if (arrangement[1])
                {
                    return arrangementUVs[0][0];
                }
                else if (arrangement[2])
                {
                    return arrangementUVs[0][1];
                }
                else
                {
                    return arrangementUVs[0][2];
                }
            case CellPattern.Two:
                if (arrangement[0] && arrangement[1])
                {
                    return arrangementUVs[1][0];
                }
                else if (arrangement[1] && arrangement[2])
                {
                    return arrangementUVs[1][1];
                }
                else if (arrangement[2] && arrangement[3])
                {
                    return arrangementUVs[1][2];
                }
                else
                {
                    return arrangementUVs[1][3];
                }
            // A diagonal has only two layouts, [0]+[2] or [1]+[3], so testing [0] is enough; for
            // the same layout, the disconnected tile uses the other rotation index.
            case CellPattern.DiagonalConnected:
                if (arrangement[0])
                {
                    return arrangementUVs[2][0];
                }
                else
                {
                    return arrangementUVs[2][1];
                }
            case CellPattern.DiagonalDisconncted:
                if (arrangement[0])
                {
                    return arrangementUVs[3][1];
                }
                else
                {
                    return arrangementUVs[3][0];
                }
            case CellPattern.Three:
                if (!arrangement[3])
                {
                    return arrangementUVs[4][0];
                }
                else if (!arrangement[0])
                {
                    return arrangementUVs[4][1];
                }
                else if (!arrangement[1])
                {
                    return arrangementUVs[4][2];
                }
                else
                {
                    return arrangementUVs[4][3];
                }
            // Full ends up here; None never reaches GetUVs.
            default:
                return arrangementUVs[5][0];
        }
    }

    /// <summary>
    /// Maps a 0–1 UV into one tile of an atlas that is 2 tiles wide (U scale 0.5) and 8 tiles tall
    /// (V scale 0.125). Example: for tile (1, 7), (0, 0) becomes (0.5, 0.875) and (1, 1) stays (1,
    /// 1).
    /// </summary>
    private Vector2 TransformUV(Vector2 value, int x, int y)
    {
        value.x *= textureUScale;
        value.x += x * textureUScale;

        value.y *= textureVScale;
        value.y += y * textureVScale;

        return value;
    }

    /// <summary>
    /// Copies the four rotated sets into arrangementUVs[index], then moves each entry into tile (x,
    /// y). Because only the copies are changed, every call starts from the unit-square UVs.
    /// </summary>
    private void FillRotations(int index, int x, int y, Vector2[] rotation000, Vector2[] rotation090, Vector2[] rotation180, Vector2[] rotation270)
    {
        arrangementUVs[index] = new Vector2[4][];
        arrangementUVs[index][0] = new Vector2[4];
        rotation000.CopyTo(arrangementUVs[index][0], 0);

        arrangementUVs[index][1] = new Vector2[4];
        rotation090.CopyTo(arrangementUVs[index][1], 0);

        arrangementUVs[index][2] = new Vector2[4];
        rotation180.CopyTo(arrangementUVs[index][2], 0);

        arrangementUVs[index][3] = new Vector2[4];
        rotation270.CopyTo(arrangementUVs[index][3], 0);

        for (int j = 0; j < 4; ++j)
        {
            for (int i = 0; i < 4; ++i)
            {
                arrangementUVs[index][j][i] = TransformUV(arrangementUVs[index][j][i], x, y);
            }
        }
    }

    /// <summary>
    /// Resets the build lists and counters but keeps the Mesh object, whose data is replaced by the
    /// next Generate that produces quads.
    /// </summary>
    private void Clear()
    {
        hasMesh = false;
        MeshRenderer.enabled = false;
        vertices.Clear();
        uvs.Clear();
        triangles.Clear();
        quadStartIndex = 0;
    }

    /// <summary>
    /// Must run before Generate, which uses materialInstance, mesh and the static tables filled by
    /// InitializeData.
    /// </summary>
    private void Awake()
    {
        // The property id is cached in a static field shared by all instances, with -1 meaning it
        // has not been looked up yet.
        if (AlphaShaderId == -1)
        {
            AlphaShaderId = Shader.PropertyToID("_Alpha");
        }

        alpha = 0;
        // Assigning the copy back gives this renderer its own material, which starts fully
        // transparent.
        materialInstance = new Material(MeshRenderer.sharedMaterial);
        materialInstance.SetFloat(AlphaShaderId, 0);
        MeshRenderer.sharedMaterial = materialInstance;

        mesh = new Mesh();
        MeshFilter.sharedMesh = mesh;

        InitializeData();
    }

    private static int AlphaShaderId = -1;

    /// <summary>
    /// Example: with FadeInSpeed 5 and a 60 fps frame of about 0.0167 s, alpha rises by about 0.083
    /// per frame.
    /// </summary>
    private void Update()
    {
        if (!hasMesh)
        {
            return;
        }

        if (isVisible)
        {
            alpha = Mathf.Clamp01(alpha + Time.deltaTime * FadeInSpeed);
        }
        else
        {
            alpha = Mathf.Clamp01(alpha - Time.deltaTime * FadeOutSpeed);

            // Clamp01 makes zero exact. Clear resets hasMesh, so Update does nothing more until
            // the next Generate.
            if (alpha == 0)
            {
                Clear();
            }
        }

        if (alpha != previousAlpha)
        {
            previousAlpha = alpha;
            materialInstance.SetFloat(AlphaShaderId, alpha * MaxAlpha);
        }
    }

    #region Data

    /// <summary>
    /// Shared by all instances: the first Awake builds the tables once, and after that they are
    /// only read.
    /// </summary>
    private static bool initialized;

    private const float textureUScale = 0.5f;
    private const float textureVScale = 0.125f;

    /// <summary>
    /// Index order: CellPattern value 0–5, then rotation 0–3, then the quad corner in vertex order.
    /// </summary>
    private static Vector2[][][] arrangementUVs; // Arrangement, rotation, points for each

    private static Vector3[][] stairsVertices;

    private void InitializeData()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;

        // UV corners in the same order as the AddCellQuad vertices: top-left, top-right,
        // bottom-right, bottom-left.
        Vector2[] rotation000 = new Vector2[]
        {
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(1, 0),
            new Vector2(0, 0)
        };

        // Each rotated set is a cyclic shift of rotation000, so the texture turns a quarter step
        // while the vertex order stays fixed.
        Vector2[] rotation090 = new Vector2[]
        {
            rotation000[3],
            rotation000[0],
            rotation000[1],
            rotation000[2]
        };

        Vector2[] rotation180 = new Vector2[]
        {
            rotation000[2],
            rotation000[3],
            rotation000[0],
            rotation000[1]
        };

        Vector2[] rotation270 = new Vector2[]
{
            rotation000[1],
            rotation000[2],
            rotation000[3],
            rotation000[0]
};

        // Atlas tiles per pattern: One (0,6), Two (1,6), DiagonalConnected (0,0),
        // DiagonalDisconncted (1,0), Three (0,7), Full (1,7).
        arrangementUVs = new Vector2[6][][]; // 6 arrangements
        FillRotations(0, 0, 6, rotation000, rotation090, rotation180, rotation270);
        FillRotations(1, 1, 6, rotation000, rotation090, rotation180, rotation270);
        FillRotations(2, 0, 0, rotation000, rotation090, rotation180, rotation270);
        FillRotations(3, 1, 0, rotation000, rotation090, rotation180, rotation270);
        FillRotations(4, 0, 7, rotation000, rotation090, rotation180, rotation270);
        FillRotations(5, 1, 7, rotation000, rotation090, rotation180, rotation270);

        // Transform orginal texcoord data by texture sheet index
        for (int i = 0; i < 4; ++i)
        {
            stairsUVs[i] = TransformUV(rotation000[i], 0, 5);
        }

        // Stair corners use the AddCellQuad order; the other directions shift this list the
        // opposite way to the UV rotations.
        Vector3[] rotation0 = new Vector3[]
        {
            new Vector3(0, 0, CellData.CellSize),
            new Vector3(CellData.CellSize, 0, CellData.CellSize),
            new Vector3(CellData.CellSize, 0, 0),
            new Vector3(0, 0, 0),
        };

        Vector3[] rotation90 = new Vector3[]
        {
            rotation0[1],
            rotation0[2],
            rotation0[3],
            rotation0[0],
        };

        Vector3[] vertexRotation180 = new Vector3[]
        {
            rotation0[2],
            rotation0[3],
            rotation0[0],
            rotation0[1],
        };

        Vector3[] vertexRotation270 = new Vector3[]
        {
            rotation0[3],
            rotation0[0],
            rotation0[1],
            rotation0[2],
        };

        stairsVertices = new Vector3[4][];
        for (int i = 0; i < 4; ++i)
        {
            switch (i)
            {
                case 0:
                    stairsVertices[i] = rotation0;
                    break;
                case 1:
                    stairsVertices[i] = rotation90;
                    break;
                case 2:
                    stairsVertices[i] = vertexRotation180;
                    break;
                case 3:
                    stairsVertices[i] = vertexRotation270;
                    break;
            }
            // Corners 2 and 3 drop by 0.7 so the quad slopes. Direction 0 lowers (s,0,0) and
            // (0,0,0), the z = 0 edge; direction 1 lowers the x = 0 edge, 2 the z = s edge, and 3
            // the x = s edge. Vector3 is a struct, and the rotated arrays were built before this
            // step, so lowering one array leaves the others as they are.
            stairsVertices[i][2].y = -0.7f;
            stairsVertices[i][3].y = -0.7f;
        }
    }
    #endregion
}
