/*
 * Stores a mesh as four raw binary TextAssets (UVs, vertices, triangle indices and colours) and
 * rebuilds it when the component wakes. Awake reads the assets into the private arrays and gives
 * the MeshFilter a newly built mesh. The reverse path copies the current sharedMesh into the same
 * arrays with Serialize, then writes them as files with SaveToFiles in the layout the Load methods
 * read back.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class SerializeMesh : MonoBehaviour
{
    /// <summary>
    /// These arrays exist only at runtime, and Load or Serialize must fill them before Rebuild or
    /// SaveToFiles runs.
    /// </summary>
    [System.NonSerialized]
    private Vector2[] uv;

    [System.NonSerialized]
    private Vector3[] verticies;

    [System.NonSerialized]
    private int[] triangles;

    [System.NonSerialized]
    private Color[] colors;

    /// <summary>
    /// Each asset holds packed little-endian values with no header or count: 8 bytes per UV, 12 per
    /// vertex, 4 per triangle index and 16 per colour.
    /// </summary>
    [SerializeField]
    private TextAsset UVAsset;

    [SerializeField]
    private TextAsset VerticiesAsset;

    [SerializeField]
    private TextAsset TrianglesAsset;

    [SerializeField]
    private TextAsset ColorsAsset;

    private void Awake()
    {
        Load();
        // Each Awake builds a new Mesh and replaces the filter's sharedMesh with it.
        GetComponent<MeshFilter>().sharedMesh = Rebuild();
    }

    /// <summary>
    /// Copies the mesh arrays so that SaveToFiles can write them.
    /// </summary>
    public void Serialize()
    {
        Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
        uv = mesh.uv;
        verticies = mesh.vertices;
        triangles = mesh.triangles;
        colors = mesh.colors;
    }

    public Mesh Rebuild()
    {
        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        Mesh mesh = new Mesh
        {
            vertices = verticies,
            triangles = triangles,
            uv = uv,
            colors = colors
        };

        // Normals are not stored, so they are recomputed, and the bounds are rebuilt from the
        // loaded vertices.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        return mesh;
    }

    /// <summary>
    /// folderPath is joined by plain concatenation, so it needs a trailing separator. Existing
    /// files are overwritten.
    /// </summary>
    public void SaveToFiles(string folderPath)
    {
        string uvPath = folderPath + "uv.bytes";
        string verticiesPath = folderPath + "verticies.bytes";
        string trianglesPath = folderPath + "triangles.bytes";
        string colorsPath = folderPath + "colors.bytes";

        SaveUVsToFile(uvPath, uv);
        SaveVerticiesToFile(verticiesPath, verticies);
        SaveTrianglesToFile(trianglesPath, triangles);
        SaveColorsToFile(colorsPath, colors);
    }

    public void Load()
    {
        LoadUVAsset(ref uv);
        LoadVerticiesAsset(ref verticies);
        LoadTrianglesAsset(ref triangles);
        LoadColorsAsset(ref colors);
    }

    private void LoadUVAsset(ref Vector2[] array)
    {
        List<Vector2> list = new List<Vector2>();
        using (MemoryStream stream = new MemoryStream(UVAsset.bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int readBytes = 0;
                // Reads records until the stream is used up. An empty asset gives an empty array,
                // and a length that is not a whole number of records makes the last read throw.
                while (readBytes < reader.BaseStream.Length)
                {
                    float x = reader.ReadSingle(); readBytes += 4;
                    float y = reader.ReadSingle(); readBytes += 4;
                    list.Add(new Vector2(x, y));
                }
            }
        }

        array = list.ToArray();
    }

    private void LoadVerticiesAsset(ref Vector3[] array)
    {
        List<Vector3> list = new List<Vector3>();
        using (MemoryStream stream = new MemoryStream(VerticiesAsset.bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int readBytes = 0;
                // Same loop with 12-byte records: x, y, z.
                while (readBytes < reader.BaseStream.Length)
                {
                    float x = reader.ReadSingle(); readBytes += 4;
                    float y = reader.ReadSingle(); readBytes += 4;
                    float z = reader.ReadSingle(); readBytes += 4;
                    list.Add(new Vector3(x, y, z));
                }
            }
        }

        array = list.ToArray();
    }

    private void LoadTrianglesAsset(ref int[] array)
    {
        List<int> list = new List<int>();
        using (MemoryStream stream = new MemoryStream(TrianglesAsset.bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int readBytes = 0;
                // Same loop with one 4-byte int per index.
                while (readBytes < reader.BaseStream.Length)
                {
                    int x = reader.ReadInt32(); readBytes += 4;
                    list.Add(x);
                }          
            }
        }

        array = list.ToArray();
    }

    private void LoadColorsAsset(ref Color[] array)
    {
        List<Color> list = new List<Color>();
        using (MemoryStream stream = new MemoryStream(ColorsAsset.bytes))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int readBytes = 0;
                // Same loop with 16-byte records: r, g, b, a.
                while (readBytes < reader.BaseStream.Length)
                {
                    float r = reader.ReadSingle(); readBytes += 4;
                    float g = reader.ReadSingle(); readBytes += 4;
                    float b = reader.ReadSingle(); readBytes += 4;
                    float a = reader.ReadSingle(); readBytes += 4;
                    list.Add(new Color(r, g, b, a));
                }
            }
        }

        array = list.ToArray();
    }

    /// <summary>
    /// Writes each int as 4 little-endian bytes, matching LoadTrianglesAsset. With a null array the
    /// file is still created empty before the loop throws.
    /// </summary>
    public void SaveTrianglesToFile(string path, int[] array)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (var val in array)
                {
                    writer.Write(val);
                }

                writer.Close();
            }
        }
    }

    /// <summary>
    /// Writes x then y for each UV, the order LoadUVAsset reads back.
    /// </summary>
    public void SaveUVsToFile(string path, Vector2[] array)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (var val in array)
                {
                    writer.Write(val.x);
                    writer.Write(val.y);
                }

                writer.Close();
            }
        }
    }

    public void SaveVerticiesToFile(string path, Vector3[] array)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (var val in array)
                {
                    writer.Write(val.x);
                    writer.Write(val.y);
                    writer.Write(val.z);
                }

                writer.Close();
            }
        }
    }

    /// <summary>
    /// Writes r, g, b, a as four floats per colour, the order LoadColorsAsset reads back.
    /// </summary>
    public void SaveColorsToFile(string path, Color[] array)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (var val in array)
                {
                    writer.Write(val.r);
                    writer.Write(val.g);
                    writer.Write(val.b);
                    writer.Write(val.a);
                }

                writer.Close();
            }
        }
    }
}
