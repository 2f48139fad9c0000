/*
 * Draws page indicator dots: SetIndex shows count dots, cloning FirstItem under the same parent
 * when more are needed, and marks the dot at index with SelectedAlpha and the others with
 * DeselectedAlpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PageCounter : MonoBehaviour
{
    private List<Image> Items = new List<Image>();

    [SerializeField]
    private float SelectedAlpha = 1.0f;

    [SerializeField]
    private float DeselectedAlpha = 0.5f;

    [SerializeField]
    private Image FirstItem;

    public void SetIndex(int index, int count)
    {
        if (Items.Count == 0)
        {
            Items.Add(FirstItem);
        }

        // Grows until there are more images than count, so one spare stays hidden; count 3 gives
        // four images with the fourth inactive, and an index outside 0 to count-1 highlights no
        // visible dot.
        while (Items.Count <= count)
        {
            var newImage = Instantiate(FirstItem, FirstItem.transform.parent, false);
            Items.Add(newImage);
        }

        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].gameObject.SetActive(i < count);
            var color = Items[i].color;
            Items[i].color = new Color(color.r, color.g, color.b, i == index ? SelectedAlpha : DeselectedAlpha);
        }
    }
}
