/*
 * Feeds the wall-fade shader through global properties. The grid cursor's world position is sent
 * every LateUpdate. The fade distance and minimum alpha are sent when the component is enabled and
 * whenever inspector values change.
 */
using UnityEngine;

public class TacticsWallFade : MonoBehaviour
{
    [SerializeField]
    private GridCursor Cursor;

    [SerializeField]
    private float FadeDistance = 4f;

    [SerializeField]
    [Range(0f, 1f)]
    private float FadeMinAlpha = 0.5f;

    /// <summary>
    /// Property IDs are cached in statics shared by all instances; -1 means the ID has not been
    /// looked up yet.
    /// </summary>
    static int WallsFadePositionId = -1;
    static int WallsFadeDistaceId = -1;
    static int WallsFadeMinAlphaId = -1;

    void OnEnable()
    {
        SetFadeDistance();
        SetFadeMinAlpha();
    }

    void OnValidate()
    {
        SetFadeDistance();
        SetFadeMinAlpha();
    }

    /// <summary>
    /// LateUpdate sends the cursor position after it has moved this frame.
    /// </summary>
    void LateUpdate()
    {
        if (WallsFadePositionId == -1)
            WallsFadePositionId = Shader.PropertyToID("_WallsFadePosition");
        Shader.SetGlobalVector(WallsFadePositionId, Cursor.transform.position);
    }

    void SetFadeDistance()
    {
        if (WallsFadeDistaceId == -1)
            WallsFadeDistaceId = Shader.PropertyToID("_WallsFadeDistance");
        Shader.SetGlobalFloat(WallsFadeDistaceId, FadeDistance);
    }

    void SetFadeMinAlpha()
    {
        if (WallsFadeMinAlphaId == -1)
            WallsFadeMinAlphaId = Shader.PropertyToID("_WallsFadeMinAlpha");
        Shader.SetGlobalFloat(WallsFadeMinAlphaId, FadeMinAlpha);
    }
}
