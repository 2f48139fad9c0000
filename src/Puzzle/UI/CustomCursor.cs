/*
 * Drives the mouse cursor in one of two modes. In software mode a UI Image follows the mouse and
 * fades in and out. In hardware mode the system cursor is given a texture and is shown or hidden.
 * Most state is static, so the static methods work through the one registered instance.
 * SetCursorImage and ResetCursorImage need that instance, so Awake must have run first on a
 * supported platform. LateUpdate checks the mode every frame. The hardware texture is applied
 * again only after setSystemCursorTexture is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomCursor : MonoBehaviour
{
    [SerializeField]
    private Texture2D SystemCursorTexture;
    [SerializeField]
    private Vector2 SystemCursorHotspot;
    [SerializeField]
    private float FadeSpeed = 2;
    [SerializeField]
    private Canvas Canvas;
    [SerializeField]
    private Image Image;

    private static bool useCustomCursor;
    /// <summary>
    /// Set and cleared by MouseInputEnabled and MouseInputDisabled; while false, the cursor fades
    /// out or is hidden in both modes.
    /// </summary>
    private static bool isEnabled;

    private bool imageEnabled = true;
    private float alpha = 1;
    private Texture2D customSystemCursor;
    private Sprite DefaultCursorSprite;
    private static CustomCursor instance;
    private Vector2 DefaultCusorSize;
    /// <summary>
    /// False means the hardware cursor texture must be applied again on the next LateUpdate in
    /// hardware mode.
    /// </summary>
    private static bool setSystemCursorTexture;
    /// <summary>
    /// +1 fades the software cursor in and -1 fades it out; for the hardware cursor, positive only
    /// means it may be shown.
    /// </summary>
    private static float fadeDirection = 1;

    public static bool IsVisible
    {
        get { return fadeDirection > 0; }
        set { fadeDirection = value ? 1 : -1; }
    }

    public static void MouseInputEnabled()
    {
        isEnabled = true;
    }

    public static void MouseInputDisabled()
    {
        isEnabled = false;
    }

    public static void SetCustomCursor(bool customCursor)
    {
        if (!PlatformSupported)
        {
            return;
        }

        useCustomCursor = customCursor;

        if (useCustomCursor)
        {
            // In the editor the system cursor stays visible even while the software cursor is
            // drawn.
            if (!Application.isEditor)
            {
                Cursor.visible = false;
            }
        }
        else
        {
            Cursor.visible = true;
        }
    }

    public static void FadeIn()
    {
        fadeDirection = 1;
    }

    public static void FadeOut()
    {
        fadeDirection = -1;
    }

    public static void SetCursorImage(Sprite software, Texture2D system, Vector2 softwareSize)
    {
        if (!PlatformSupported)
        {
            return;
        }

        // Needs a registered instance; if no supported instance has woken yet, this dereferences
        // null.
        instance.Image.sprite = software;
        instance.Image.GetComponent<RectTransform>().sizeDelta = softwareSize;
        instance.customSystemCursor = system;
        // Forces LateUpdate to apply the new system texture once; a null texture falls back to the
        // default SystemCursorTexture.
        setSystemCursorTexture = false;
    }

    public static void ResetCursorImage()
    {
        if (!PlatformSupported)
        {
            return;
        }

        instance.Image.sprite = instance.DefaultCursorSprite;
        instance.Image.GetComponent<RectTransform>().sizeDelta = instance.DefaultCusorSize;
        instance.customSystemCursor = null;
        setSystemCursorTexture = false;
    }

    private void Awake()
    {
        // Only the first instance registers itself; any later one leaves the static state alone.
        if (instance != null)
        {
            return;
        }

        if (PlatformSupported)
        {
            SetCustomCursor(useCustomCursor);
        }
        else
        {
            this.gameObject.SetActive(false);
            return;
        }

        // Saves the scene's own sprite and size so ResetCursorImage can restore them.
        DefaultCursorSprite = Image.sprite;
        DefaultCusorSize = Image.GetComponent<RectTransform>().sizeDelta;
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void LateUpdate()
    {
        if (useCustomCursor)
        {
            if (!imageEnabled)
            {
                Image.enabled = true;
                imageEnabled = true;
            }
            UpdateCustomCursor();
        }
        else
        {
            if (imageEnabled)
            {
                Image.enabled = false;
                imageEnabled = false;
            }
            if (!setSystemCursorTexture)
            {
                Cursor.SetCursor(customSystemCursor != null ? customSystemCursor : SystemCursorTexture, SystemCursorHotspot, CursorMode.Auto);
                setSystemCursorTexture = true;
            }
            // In hardware mode the cursor shows while fading in with mouse input on and no screen
            // fade running. It is also forced on whenever a full-screen message or the pause menu
            // is up.
            Cursor.visible = ((fadeDirection > 0 && isEnabled && !ScreenFade.IsFading) || ScreenFade.FullscreenMessageVisible || PauseMenu.IsVisible);
        }
    }

    private void UpdateCustomCursor()
    {
        var pos = Canvas.worldCamera.ScreenToWorldPoint(Input.mousePosition);
        // Flattens the point onto the canvas plane so the image does not move in depth.
        pos.z = 0;
        transform.position = pos;

        // Each later check overrides the earlier ones, so disabled mouse input always wins. For
        // example, pause gives +1, a running screen fade gives -1, and a full-screen message gives
        // +1 again.
        var fade = fadeDirection;
        if (PauseMenu.IsVisible)
        {
            fade = 1;
        }
        if (ScreenFade.IsFading)
        {
            fade = -1;
        }
        if (ScreenFade.FullscreenMessageVisible)
        {
            fade = 1;
        }

        if (!isEnabled)
        {
            fade = -1;
        }

        // Uses unscaled time, so the fade still runs while the game is paused. With FadeSpeed 2
        // and a 0.1 s frame, alpha moves by 0.2, so a full fade takes 0.5 s.
        alpha += fade * FadeSpeed * Time.unscaledDeltaTime;
        alpha = Mathf.Clamp01(alpha);
        Image.color = new Color(1, 1, 1, alpha);
    }

    private static bool PlatformSupported
    {
        get
        {
            // The editor counts as supported whatever platform it targets.
            if (Application.isEditor)
                return true;

            if (Application.platform == RuntimePlatform.Switch)
                return false;

            if (Application.platform == RuntimePlatform.PS4)
                return false;

            if (Application.platform == RuntimePlatform.Android)
                return false;

            if (Application.platform == RuntimePlatform.XboxOne)
                return false;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
                return false;

            return true;
        }
    }
}
