/*
 * Hides every other Canvas while a full-screen canvas is shown and restores them later.
 * DisableOtherCanvases skips thisCanvas and canvases tagged VisibleOnFullscreen and records the
 * rest; EnableOtherCanvases turns the recorded ones back on and forgets them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FullScreenCanvasManager
{
    private List<Canvas> disabledCanvases = new List<Canvas>();

    public void DisableOtherCanvases(Canvas thisCanvas)
    {
        var canvases = GameObject.FindObjectsOfType<Canvas>();
        foreach (var canvas in canvases)
        {
            if (canvas != thisCanvas && !canvas.CompareTag("VisibleOnFullscreen"))
            {
                canvas.enabled = false;
                disabledCanvases.Add(canvas);
            }
        }
    }

    public void EnableOtherCanvases()
    {
        foreach (var canvas in disabledCanvases)
        {
            canvas.enabled = true;
        }
        disabledCanvases.Clear();
    }
}
