/*
 * A context menu popup that registers as a top-priority focus group. Show waits 0.15 s, then plays
 * the show animation and moves the menu to the root of the hierarchy as its last child so it draws
 * above the list. Hide plays the hide animation and, after 0.2 s, puts the menu back under its
 * original parent at its original index, position and scale, then deactivates it and unregisters.
 * Both delays use Invoke, so they run on scaled game time.
 */
using UnityEngine;

public class ListItemContextMenu : PriorityFocusGroup
{
    private static int isVisibleHandle = Animator.StringToHash("IsVisible");

    private Animator animator;
    /// <summary>
    /// Original parent and index, captured in Awake before any detaching, used by FinishHiding to
    /// put the menu back.
    /// </summary>
    private Transform parent;
    private int siblingIndex;

    private bool initialized;
    private Vector3 position;
    private Vector3 scale;
    /// <summary>
    /// True between Hide and FinishHiding, so repeated Hide calls start the hide animation only
    /// once.
    /// </summary>
    private bool hiding;
    public bool IsVisisble
    {
        get;
        private set;
    }

    public override UIElementPriority Priority
    {
        get { return UIElementPriority.Top; }
    }

    public bool StartedShowAnimation
    {
        get;
        private set;
    }

    public override bool HasFocus
    {
        get
        {
            // Focus is not reported until the delayed show has started, so input reaches the menu
            // only once it is visible.
            return base.HasFocus && StartedShowAnimation;
        }
    }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        parent = transform.parent;
        siblingIndex = transform.GetSiblingIndex();
    }

    /// <summary>
    /// Captures local position and scale only on the first Show, while the menu is still under its
    /// original parent, so every restore uses those values.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;
        position = transform.localPosition;
        scale = transform.localScale;
    }

    public void Show()
    {
        // IsVisisble stays true through the hide delay, so Show is ignored until FinishHiding has
        // run.
        if (IsVisisble)
        {
            return;
        }

        StartedShowAnimation = false;
        IsVisisble = true;
        hiding = false;
        Initialize();
        WindowManager.OnFocusGroupOpened(this);
        Invoke("StartAnimation", 0.15f);
    }

    private void StartAnimation()
    {
        animator.SetBool(isVisibleHandle, true);
        DetachFromParent();
        StartedShowAnimation = true;
    }

    public void Hide()
    {
        if (!IsVisisble || hiding)
        {
            return;
        }

        hiding = true;
        animator.SetBool(isVisibleHandle, false);
        Invoke("FinishHiding", 0.2f);
    }

    private void DetachFromParent()
    {
        transform.SetParent(transform.root);
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Puts the hierarchy placement back before deactivating, so the next Show starts from the
    /// original layout.
    /// </summary>
    private void FinishHiding()
    {
        hiding = false;
        IsVisisble = false;
        transform.SetParent(parent);
        transform.SetSiblingIndex(siblingIndex);
        transform.localPosition = position;
        transform.localScale = scale;
        gameObject.SetActive(false);
        WindowManager.OnFocusGroupClosed(this);
    }
}
