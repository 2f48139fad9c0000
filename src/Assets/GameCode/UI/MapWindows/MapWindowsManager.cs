/*
 * Parents each new window under one of several serialized root transforms, chosen by its layer,
 * and then fits it to that root. The manager is a scene singleton: Awake registers the
 * last-awakened instance and OnDestroy clears it only if it is still the registered one. AddWindow
 * logs an error and does nothing before any instance is registered. After reparenting, it resets
 * local position and scale and sets the RectTransform offsets.
 */
using UnityEngine;

public class MapWindowManager : MonoBehaviour
{
    [SerializeField] private Transform MapWindowsRoot;
    [SerializeField] private Transform DispatchWindowsRoot;
    [SerializeField] private Transform DefaultWindowsRoot;
    [SerializeField] private Transform AffairsWindowsRoot;
    [SerializeField] private Transform TopWindowsRoot;
    [SerializeField] private Transform OverlayWindowsRoot;
    [SerializeField] private Transform OverlayTopWindowsRoot;
    [SerializeField] private Transform ExtraLayerWindowsRoot;
    [SerializeField] private Transform OverlayCardOnHighestLayer;

    static MapWindowManager instance;
    public static bool IsReady => instance != null;
    /// <summary>
    /// Reads null before any Awake or after the registered instance is destroyed.
    /// </summary>
    public static Transform OverlayCardRoot => instance?.OverlayCardOnHighestLayer;

    public static void AddWindow(BaseWindow window, WindowsLayers layer)
    {
        if (!IsReady)
        {
            Debug.LogError("Trying to create window '" + window.name + "' when the Window manager is still not ready!");
            return;
        }

        Transform root = GetRoot(layer);
        // SetParent keeps the world pose by default, so local position and scale are reset right
        // after to place the window at the root's origin at unit scale.
        window.transform.SetParent(root);
        window.transform.localPosition = Vector3.zero;
        window.transform.localScale = Vector3.one;

        if (window.IsCentered)
        {
            // Zero offsets on both corners make a centered window match its anchor rectangle
            // exactly.
            window.RectTransform.offsetMin = new Vector2(0, 0);
            window.RectTransform.offsetMax = new Vector2(0, 0);
        }
        else
        {
            // A bottom offset of 180 lifts the lower edge 180 units above its anchor, leaving a
            // strip under the window, while the top and right stay flush.
            window.RectTransform.offsetMin = new Vector2(0, 180f);
            window.RectTransform.offsetMax = new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Only the eight listed layers resolve; None or any other value throws, and the exception
    /// reaches AddWindow's caller.
    /// </summary>
    static Transform GetRoot(WindowsLayers layer)
    {
        switch (layer)
        {
            case WindowsLayers.Map:
                return instance.MapWindowsRoot;
            case WindowsLayers.Dispatch:
                return instance.DispatchWindowsRoot;
            case WindowsLayers.Default:
                return instance.DefaultWindowsRoot;
            case WindowsLayers.Affairs:
                return instance.AffairsWindowsRoot;
            case WindowsLayers.Top:
                return instance.TopWindowsRoot;
            case WindowsLayers.Overlay:
                return instance.OverlayWindowsRoot;
            case WindowsLayers.OverlayTop:
                return instance.OverlayTopWindowsRoot;
            case WindowsLayers.ExtraLayer:
                return instance.ExtraLayerWindowsRoot;
            case WindowsLayers.None:
            default:
                throw new System.ApplicationException("Invalid layer: " + layer);
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Prevents a destroyed older manager from clearing a newer one that registered after it.
        if (instance == this)
        {
            instance = null;
        }
    }
}
