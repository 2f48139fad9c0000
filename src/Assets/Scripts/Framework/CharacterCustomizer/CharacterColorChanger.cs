/*
 * Groups the vertex colors of a skinned mesh by distinct value so that each group can be recolored
 * later. The "Get Colors" command reads the shared mesh's vertex colors and stores each distinct
 * color once, along with every vertex index that carries it. ChangeColor then reads the colors
 * again, overwrites one group's indices and writes the list back. Get Colors must run first,
 * because the stored indices follow the mesh's current vertex order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

#pragma warning disable 649
public class CharacterColorChanger : MonoBehaviour
{
    [SerializeField]
    SkinnedMeshRenderer Mesh;
    [SerializeField]
    List<ColorInfo> CharacterColors = new List<ColorInfo>();

    [SerializeField]
    Color TestColor = UnityEngine.Color.red;
    [SerializeField]
    int TestIndex;

    [ContextMenu("Get Colors")]
    void GetColors()
    {
        if (Mesh == null)
        {
            return;
        }

        // Clearing first stops a rerun from appending duplicate groups.
        CharacterColors.Clear();

        var colorExists = new List<Color>();
        var mesh = Mesh.sharedMesh;

        var colors = new List<Color>(mesh.vertexCount);
        mesh.GetColors(colors);
        for (int i = 0; i < colors.Count; i++)
        {
            var color = colors[i];
            // Groups follow first appearance: colors [red, blue, red] give group 0 red with
            // indices 0 and 2, and group 1 blue with index 1.
            if (colorExists.Contains(color) == false)
            {
                colorExists.Add(color);
                var info = new ColorInfo();
                info.GetColorIndices(colors, color);
                CharacterColors.Add(info);
            }
        }
    }

    public void ChangeColor(int index, Color newColor)
    {
        var mesh = Mesh.sharedMesh;
        var colors = new List<Color>(mesh.vertexCount);
        mesh.GetColors(colors);
        
        // The index picks a group in first-appearance order, and an index outside CharacterColors
        // throws.
        CharacterColors[index].ApplyNewColor(colors, newColor);

        // Edits to the list reach the mesh only here; because sharedMesh is edited, every renderer
        // using that mesh asset changes.
        mesh.SetColors(colors);
    }

    [ContextMenu("Change Test Color")]
    void ChangeTestColor()
    {
        ChangeColor(TestIndex, TestColor);
    }

    [Serializable]
    public class ColorInfo
    {
        public Color Color;
        public List<int> Indices = new List<int>();

        public void GetColorIndices(List<Color> colors, Color color)
        {
            Color = color;
            for (int i = 0; i < colors.Count; ++i)
            {
                if (colors[i] == color)
                {
                    Indices.Add(i);
                }
            }
        }

        public void ApplyNewColor(List<Color> colors, Color newColor)
        {
            for (int i = 0; i < Indices.Count; ++i)
            {
                colors[Indices[i]] = newColor;
            }
        }
    }
}
