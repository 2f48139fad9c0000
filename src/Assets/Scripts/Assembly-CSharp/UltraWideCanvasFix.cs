/*
 * On start, makes the canvas scaler match height when the screen is wider than the set aspect
 * ratio, and match width otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UltraWideCanvasFix : MonoBehaviour
{
    [SerializeField]
    private CanvasScaler CanvasScaler;
    
    private void Reset()
    {
        CanvasScaler = GetComponent<CanvasScaler>();
    }

    private void Start()
    {
        if ((float)Screen.width / Screen.height > 1.7877778f)
        {
            CanvasScaler.matchWidthOrHeight = 1f;
        }
        else
        {
            CanvasScaler.matchWidthOrHeight = 0f;
        }
    }
}
