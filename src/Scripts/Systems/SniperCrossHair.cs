/*
 * Places a UI crosshair over a world target. The target is projected through the battle's game
 * camera into ScreenRect's units, with the origin at the rect's centre. Initialize must run before
 * Show so the camera is known. Show stores the target, snaps onto it on first appearance and sets
 * the animator flags. LateUpdate then follows the target each frame, clamped to the rect's edges,
 * either locked exactly or smoothed. Hide clears every flag.
 */
using UnityEngine;

public class SniperCrossHair : MonoBehaviour
{
    [SerializeField]
    private RectTransform RectTransform;
    [SerializeField]
    private RectTransform ScreenRect;
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private Transform Fill;
    [SerializeField]
    private Transform Cross;
    [SerializeField]
    private GameObject InputHint;


    private static int IsVisibleHash = Animator.StringToHash("IsVisible");
    private static int IsOverEnemyHash = Animator.StringToHash("IsOverEnemy");
    private static int IsOverRoofHash = Animator.StringToHash("IsOverRoof");
    private static int IsUnavailableHash = Animator.StringToHash("Unavailable");

    public bool IsVisible { get; private set; }

    /// <summary>
    /// The value is clamped to [0,1] and mapped linearly to a scale of 0.335..1; for example, 0.5
    /// gives 0.6675 for both the fill and the cross.
    /// </summary>
    public float CrossSize
    {
        get
        {
            return crossSize;
        }
        set
        {
            crossSize = Mathf.Clamp01(value);
            const float minScale = 0.335f;
            const float maxScale = 1f;

            float distance = Mathf.Lerp(minScale, maxScale, crossSize);
            Fill.localScale = new Vector3(distance, distance, distance);
            Cross.localScale = new Vector3(distance, distance, distance);
        }
    }

    private Camera gameCamera;

    private Battle battle;
    private Transform target;
    private bool lockTarget;

    private float crossSize = 1f;
    private Vector2 velocity;

    public void Initialize(Battle battle)
    {
        this.battle = battle;
        gameCamera = battle.CameraController.GameCamera;
    }

    public void Show(Transform target, bool isOverEnemy, bool isOverRoom, bool IsUnavailable, bool lockTarget)
    {
        this.target = target;
        this.lockTarget = lockTarget;

        // Only the first Show after hiding resets the size, snaps the position and zeroes the
        // smoothing velocity. Later calls while visible just retarget, so an unlocked crosshair
        // glides to the new target.
        if (!IsVisible)
        {
            IsVisible = true;
            CrossSize = 1f;

            Animator.SetBool(IsVisibleHash, true);

            // The snap is not clamped; LateUpdate clamps from the next frame on.
            RectTransform.anchoredPosition = GetScreenPosition(target.position);
            velocity = Vector2.zero;
        }

        Animator.SetBool(IsOverEnemyHash, isOverEnemy);
        Animator.SetBool(IsOverRoofHash, isOverRoom);
        Animator.SetBool(IsUnavailableHash, IsUnavailable);

        // The input hint is hidden while a tutorial action is executing.
        InputHint.SetActive(battle.InputManager.ExecutingTutorialAction == null);
    }

    public void Hide()
    {
        IsVisible = false;
        Animator.SetBool(IsVisibleHash, false);
        Animator.SetBool(IsOverEnemyHash, false);
        Animator.SetBool(IsOverRoofHash, false);
        Animator.SetBool(IsUnavailableHash, false);
    }

    private void LateUpdate()
    {
        if (!IsVisible) return;

        Vector2 position = GetScreenPosition(target.position);
        position.x = Mathf.Clamp(position.x, -ScreenRect.rect.width / 2f, ScreenRect.rect.width / 2f);
        position.y = Mathf.Clamp(position.y, -ScreenRect.rect.height / 2f, ScreenRect.rect.height / 2f);

        if (lockTarget)
        {
            RectTransform.anchoredPosition = position;
        }
        else
        {
            // Uses a 0.1 s smoothing time and a top speed of 10000 units per second. The velocity
            // carries over between frames and is reset only in Show.
            Vector2 newPosition = Vector2.SmoothDamp(RectTransform.anchoredPosition, position, ref velocity, 0.1f, 10000f, Time.deltaTime);
            RectTransform.anchoredPosition = newPosition;
        }        
    }

    /// <summary>
    /// Converts pixels to rect units. With a camera 1920 pixels wide and a rect 1000 wide, pixel x
    /// 1440 gives 0.75 - 0.5 = 0.25, then 250 units right of centre.
    /// </summary>
    private Vector2 GetScreenPosition(Vector3 position)
    {
        Vector2 point = gameCamera.WorldToScreenPoint(position);
        point.x = (point.x / gameCamera.pixelWidth) - 0.5f;
        point.y = (point.y / gameCamera.pixelHeight) - 0.5f;
        point.x *= ScreenRect.rect.width;
        point.y *= ScreenRect.rect.height;

        return point;
    }
}
