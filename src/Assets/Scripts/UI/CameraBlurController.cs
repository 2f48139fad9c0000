using UnityEngine;
using UnityEngine.SceneManagement;

// This component is a singleton.
// It represents the UI camera on the top level of the scene, that hold the fancy background effect management.
public class CameraBlurController : MonoBehaviour
{
    // True if a screen is currently blurred.
    static bool isMapBlurred;
    static bool isMapUIBlurred;
    static bool isScreenBlurred;

    // True if a map tile is currently ninja-blurred.
    static bool isOverlayBlurred;

    // True if the blur was supposed to be visible at the end of the last frame.
    bool wasBlurred;

    // This static property says if the blur should be visible or not.
    public static bool IsBlurEnabled
    {
        get
        {
            return isBlurEnabled;
        }
        set
        {
            // Unlike the other setters, this one refreshes even when the value is unchanged.
            isBlurEnabled = value;

            // Update ourselves.
            if (instance != null)
            {
                instance.UpdateBlurInternal();
            }
        }
    }
    // State of the blur on the map.
    public static bool IsMapBlurred
    {
        get
        {
            return isMapBlurred;
        }
        set
        {
            // Assigning the same value returns early so no refresh is triggered.
            if (isMapBlurred == value)
            {
                return;
            }
            isMapBlurred = value;

            // Update ourselves.
            if (instance != null)
            {
                instance.UpdateBlurInternal();
            }
        }
    }

    public static bool IsMapUIBlurred
    {
        get
        {
            return isMapUIBlurred;
        }
        set
        {
            if (isMapUIBlurred == value)
            {
                return;
            }
            isMapUIBlurred = value;

            // Update ourselves.
            if (instance != null)
            {
                instance.UpdateBlurInternal();
            }
        }
    }

    // State of the blur on the UI.
    public static bool IsScreenBlurred
    {
        get
        {
            return isScreenBlurred;
        }
        set
        {
            if (isScreenBlurred == value)
            {
                return;
            }
            isScreenBlurred = value;

            // Update ourselves.
            if (instance != null)
            {
                instance.UpdateBlurInternal();
            }
        }
    }

    // State of the ninja blur.
    public static bool IsOverlayBlured
    {
        get
        {
            return isOverlayBlurred;
        }
        set
        {
            if (isOverlayBlurred == value)
            {
                return;
            }
            isOverlayBlurred = value;

            // Update ourselves.
            if (instance != null)
            {
                instance.UpdateBlurInternal();
            }
        }
    }

    // Serverd references.
    [SerializeField]
    ScreenBlurEffect MapBlur;
    [SerializeField]
    ScreenBlurEffect MapUIBlur;
    [SerializeField]
    ScreenBlurEffect ScreenBlur;
    [SerializeField]
    ScreenBlurEffect OverlayBlur;

    // This enables/disabled full stop blur, used during video.
    static bool isBlurEnabled = true;

    // the instance.
    static CameraBlurController instance;

    /// <summary>
    /// The pause menu counts as visible blur even while IsBlurEnabled is false.
    /// </summary>
    public static bool IsBlurVisible
    {
        get
        {
            // Returns true if the blur is visible.
            return PauseMenu.IsVisible || (IsBlurEnabled && (IsMapBlurred || IsMapUIBlurred || IsScreenBlurred || IsOverlayBlured));
        }
    }

    /// <summary>
    /// Without an instance, the quality manager is still notified, so callers get a quality refresh
    /// either way.
    /// </summary>
    public static void UpdateBlur()
    {
        if (instance != null)
        {
            instance.UpdateBlurInternal();
        }
        else
        {
            GraphicsQualityManager.OnGraphicsQualityChanged();
        }
    }

    /// <summary>
    /// The blurs stack from top to bottom as overlay, screen, map UI, map, and each one is on only
    /// when nothing above it is requested. The pause menu or IsBlurEnabled being false turns all
    /// four off. E.g. with both map and screen requested, only ScreenBlur is on.
    /// </summary>
    void UpdateBlurInternal()
    {
        // The blurs take precendence over one another visually. Some disable the effect of others.
        if (OverlayBlur != null)
        {
            OverlayBlur.IsBlurred = isOverlayBlurred && isBlurEnabled && !PauseMenu.IsVisible;
        }
        if (ScreenBlur != null)
        {
            ScreenBlur.IsBlurred = isScreenBlurred && !isOverlayBlurred && isBlurEnabled && !PauseMenu.IsVisible;
        }
        if (MapUIBlur != null)
        {
            MapUIBlur.IsBlurred = isMapUIBlurred && !isScreenBlurred && !isOverlayBlurred && isBlurEnabled && !PauseMenu.IsVisible;
        }
        if (MapBlur != null)
        {
            MapBlur.IsBlurred = isMapBlurred && !isMapUIBlurred && !isScreenBlurred && !isOverlayBlurred && isBlurEnabled && !PauseMenu.IsVisible;
        }

        // Update graphics quality effects if needed.
        if (wasBlurred != IsBlurVisible)
        {
            GraphicsQualityManager.OnGraphicsQualityChanged();
        }
        wasBlurred = IsBlurVisible;
    }

    // Initializes the instance and resets the blur state.
    private void Awake()
    {
        // The flags are static and outlive the scene, so map, map UI and screen blur are cleared
        // for each new controller.
        instance = this;
        isMapBlurred = false;
        isMapUIBlurred = false;
        isScreenBlurred = false;
    }

    // Sets the instance to null and resets the blur state.
    private void OnDestroy()
    {
        isMapBlurred = false;
        isMapUIBlurred = false;
        isScreenBlurred = false;
        // With no instance, the setters only store the flag until a new controller wakes.
        instance = null;
    }
}
