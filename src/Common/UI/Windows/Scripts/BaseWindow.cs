/*
 * Drives a UI window through an animated open and close cycle. Open activates the object, sets the
 * Animator's IsVisible flag and registers with WindowManager, then a coroutine polls the Animator
 * until the visible state settles before marking the window completely open and raising open
 * notifications. Close runs in reverse: once the hidden state is reached, the object is
 * deactivated, its scale and alpha are reset, close notifications are raised and any stored
 * one-shot callback runs. The CompletelyOpen, Closing and CompletelyClosed flags track the current
 * phase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class BaseWindow : PriorityFocusGroup
{
    public bool StopsTime => stopsTime;
    [SerializeField]
    private bool InitiallyClosed = true;

    [SerializeField]
    private bool IsFullScreen;

    [SerializeField]
    private WindowsLayers layer;
    public WindowsLayers Layer => layer;

    [SerializeField]
    private bool stopsTime = true;
    [SerializeField]
    private bool isCentered = true;
    public bool IsCentered => isCentered;

    [SerializeField]
    private GameObject WindowContent;

    [SerializeField]
    protected Animator Animator;
    /// <summary>
    /// Hashed once so each SetBool call skips the string lookup.
    /// </summary>
    private static int isVisibleHandle = Animator.StringToHash("IsVisible");

    [SerializeField]
    private CanvasGroup CanvasGroup;
    [SerializeField]
    private RectTransform rectTransform;
    public RectTransform RectTransform => rectTransform;

    /// <summary>
    /// Base-layer state names the coroutines wait for; if the Animator controller never reaches a
    /// state with exactly this name, the polling loop never ends.
    /// </summary>
    private static string VisibleWindowStateName = "WindowVisible";
    private static string HiddenWindowStateName = "WindowHidden";

    public bool IsOpen => gameObject.activeInHierarchy;
    public bool IsFullScreenWindow => IsFullScreen;
    /// <summary>
    /// Focus is withheld while the open animation plays, until OnOpenAnimationEnded sets
    /// CompletelyOpen.
    /// </summary>
    public override bool HasFocus => base.HasFocus && CompletelyOpen;
    public bool CompletelyOpen { get; private set; }
    public bool Closing { get; private set; }
    public bool CompletelyClosed { get; private set; }

    public delegate void WindowEvent();
    public event WindowEvent OnOpenEvent;
    public event WindowEvent OnCloseEvent;

    [ContextMenu("Open")]
    public virtual void Open()
    {
        CompletelyOpen = false;
        CompletelyClosed = false;
        Closing = false;

        gameObject.SetActive(true);

        if (WindowContent != null)
        {
            WindowContent.SetActive(true);
        }

        if (transform.parent != null)
        {
            transform.SetAsLastSibling();
        }
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        PlayOpenSound();

        Animator.SetBool(isVisibleHandle, true);

        // The window's priority comes from the serialized layer and is set before WindowManager is
        // told the window opened.
        InitializePriority(layer);
        WindowManager.OnFocusGroupOpened(this);

        StartCoroutine(RaiseWindowOpenedEvent());
    }

    private System.Action closeCallback;
    /// <summary>
    /// The callback is kept until the window next finishes closing, then invoked once and cleared.
    /// </summary>
    public void OpenWithCallback(System.Action callback)
    {
        closeCallback = callback;
        CompletelyOpen = false;
        Open();
    }

    public virtual void Close()
    {
        if (this.gameObject == null || !this.gameObject.activeSelf)
        {
            return;
        }
        // A close request made during the open animation is ignored with a warning, so Close only
        // works once CompletelyOpen is true.
        if (!CompletelyOpen)
        {
            Debug.LogWarning("Trying to close a window that hasn't been opened completely yet: " + this.name);
            return;
        }
        CompletelyOpen = false;
        Closing = true;

        PlayCloseSound();

        Animator.SetBool(isVisibleHandle, false);

        // A full-screen window reports closing at the start of its close animation, not after it.
        TurnOtherCanvasesBackOn();

        WindowManager.OnFocusGroupClosed(this);

        StartCoroutine(RaiseWindowClosedEvent(false));
    }

    public void Close(System.Action callback)
    {
        if (this.gameObject == null || !this.gameObject.activeSelf)
        {
            callback();
            return;
        }
        if (!CompletelyOpen)
        {
            Debug.LogWarning("Trying to close a window that hasn't been opened completely yet: " + this.name);
            return;
        }

        closeCallback = callback;
        Close();
    }

    /// <summary>
    /// Layer 0's state is read only when it is not in transition, and OnOpenAnimationEnded runs one
    /// frame after the visible state is first seen.
    /// </summary>
    private IEnumerator RaiseWindowOpenedEvent()
    {
        bool isOpened = false;
        while (!isOpened)
        {
            if (!Animator.IsInTransition(0))
            {
                isOpened = Animator.GetCurrentAnimatorStateInfo(0).IsName(VisibleWindowStateName);
            }
            yield return 0;
            if (isOpened)
            {
                OnOpenAnimationEnded();
            }
        }
    }

    private IEnumerator RaiseWindowClosedEvent(bool isFromStartup)
    {
        bool isClosed = false;
        while (!isClosed)
        {
            if (!Animator.IsInTransition(0))
            {
                isClosed = Animator.GetCurrentAnimatorStateInfo(0).IsName(HiddenWindowStateName);
            }
            yield return 0;
            if (isClosed)
            {
                OnCloseAnimationEnded(isFromStartup);
            }
        }
    }

    private void OnOpenAnimationEnded()
    {
        CompletelyOpen = true;

        OnOpen();
        if (OnOpenEvent != null)
        {
            OnOpenEvent();
        }

        TurnOtherCanvasesOff();
    }

    /// <summary>
    /// Awake passes true when hiding at startup, which skips OnClose and OnCloseEvent, though a
    /// stored callback still runs.
    /// </summary>
    private void OnCloseAnimationEnded(bool isFromStartup)
    {
        Closing = false;
        CompletelyClosed = true;
        gameObject.SetActive(false);

        // Leaves the inactive window at scale 1 and fully transparent.
        transform.localScale = new Vector3(1f, 1f, 1f);
        CanvasGroup.alpha = 0f;
        if (!isFromStartup)
        {
            OnClose();
            OnCloseEvent?.Invoke();
        }
        if (closeCallback != null)
        {
            // Clearing the field before invoking lets the callback store a new callback through
            // OpenWithCallback or Close without it being erased afterward.
            var callback = closeCallback;
            closeCallback = null;
            callback();
        }
    }

    private void Reset()
    {
        FindNeededComponents();
    }

    /// <summary>
    /// A window that starts closed is hidden at once with no animation; otherwise it is deactivated
    /// first so that Open runs its full sequence.
    /// </summary>
    protected virtual void Awake()
    {
        if (InitiallyClosed)
        {
            OnCloseAnimationEnded(true);
        }
        else
        {
            gameObject.SetActive(false);
            Open();
        }
    }

    protected virtual void OnOpen() { }
    protected virtual void OnClose() { }

    protected virtual void Update() { }

    protected virtual void PlayOpenSound()
    {
        SoundEffectManager.PlaySound("UIWindowOpen");
    }

    protected virtual void PlayCloseSound()
    {
        SoundEffectManager.PlaySound("UIWindowClose");
    }

    /// <summary>
    /// Runs only after the open animation ends, so other canvases stay visible while a full-screen
    /// window animates in.
    /// </summary>
    private void TurnOtherCanvasesOff()
    {
        if (!IsFullScreen)
        {
            return;
        }
        WindowManager.OnFullScreenWindowOpened(this);
    }

    private void TurnOtherCanvasesBackOn()
    {
        if (!IsFullScreen)
        {
            return;
        }
        WindowManager.OnFullScreenWindowClosed(this);
    }

    [ContextMenu("Find Components")]
    public void FindNeededComponents()
    {
        if (Animator == null)
        {
            Animator = GetComponent<Animator>();
        }
        if (CanvasGroup == null)
        {
            CanvasGroup = GetComponent<CanvasGroup>();
        }
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
    }
}
