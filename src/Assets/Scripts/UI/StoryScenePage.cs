/*
 * Holds one page of a story scene: its RectTransform, its frames with variations and its mask
 * objects. The first ShowNextFrame on a page asks StorySceneMask to render the page's masks and
 * caches the resulting texture for the frames; DisableAllFrames and Hide drop that cache, so the
 * next frame shown renders the masks again. StorySceneMask hands out one shared texture, so the
 * cached reference always shows whatever was rendered last.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StoryScenePage
{
    public int Rows = 2;
    public int Columns = 2;

    public float[] RowCoefs;

    public float[] ColumnCoefs;

    public List<StorySceneFrameWithVariations> Frames = new List<StorySceneFrameWithVariations>();

    public List<GameObject> Masks = new List<GameObject>();

    public int[] MergeIds;

    public RectTransform RectTransform;

    private bool maskGenerated;
    private Texture maskTexture;

    private const float ScreenWidth = 1920;
    private const float ScreenHeight = 1080;

    private const float LayoutWidth = 1800;
    private const float LayoutHeigt = 850;
    private const float LayoutTop = 50;

    private const float LayoutLeft = 60;

    private const float CellSpacing = 30;

    /// <summary>
    /// The scene polls this to wait for the last page's frames to finish before reporting itself
    /// finished.
    /// </summary>
    public bool HasActiveFrame
    {
        get
        {
            for (int i = 0; i < Frames.Count; i++)
            {
                if (Frames[i].HasActiveVariant == true)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void DisableAllFrames()
    {
        for (int i = 0; i < Frames.Count; i++)
        {
            for (int j = 0; j < Frames[i].Variations.Count; j++)
            {
                Frames[i].Variations[j].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < Masks.Count; i++)
        {
            Masks[i].SetActive(false);
        }

        // Clearing the cache forces a fresh mask render on the next ShowNextFrame.
        maskTexture = null;
    }

    public void Hide(StoryFrameEntryAnimations entryAnimation, float fadeSpeed)
    {
        for (int i = 0; i < Frames.Count; i++)
        {
            Frames[i].Hide(entryAnimation, fadeSpeed);
        }

        // Same reset as in DisableAllFrames, so a page shown again after hiding renders its masks
        // anew.
        maskTexture = null;
    }

    public void ShowNextFrame(
        int frameIndex, float time, float duration,
        StoryFrameEntryAnimations entryAnimation, StoryFrameAnimationTypes animation, float multiplier,
        float fadeSpeed)
    {
        GenerateMaskIfNeeded();

        Frames[frameIndex].ShowNextVariation(time, duration, entryAnimation, animation, maskTexture, multiplier, fadeSpeed);
    }

    /// <summary>
    /// GenerateMask throws when no StorySceneMask instance exists, so showing a frame requires one
    /// in the scene.
    /// </summary>
    private void GenerateMaskIfNeeded()
    {
        if (maskTexture != null)
        {
            return;
        }

        maskTexture = StorySceneMask.GenerateMask(Masks);
    }
}
