/*
 * Drives one slot of a radial action menu. Initialize binds a TacticsAction and stores the
 * highlight and click callbacks, then sets the animator flags, background, icon size, noise marker
 * and chance gauge from that action. Pointer entry reports the slot through the highlight
 * callback. OnClick reports it through the click callback at most once per Initialize, and only
 * while the slot is filled and active and the owning RadialMenu reports it is completely open. The
 * chance gauge runs as a coroutine that replays its sweep each time the fill image becomes active
 * in the hierarchy again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RadialMenuItem : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private Animator Animator;

    [SerializeField]
    private Button Button;

    [SerializeField]
    private Image Icon;

    [SerializeField]
    private RectTransform IconRectTransform;

    [SerializeField]
    private Image Background;

    [SerializeField]
    private Sprite NormalBackground;

    [SerializeField]
    private Sprite SubActionBackground;

    [SerializeField]
    private Image Chance;

    [SerializeField]
    private Image ChanceFill;

    [SerializeField]
    private RectTransform ChancePoint;

    [SerializeField]
    private GameObject Noise;


    /// <summary>
    /// Animator parameter names are hashed once for the type, so the setters pass ints instead of
    /// strings.
    /// </summary>
    private static int IsEmptyHash = Animator.StringToHash("IsEmpty");
    private static int IsRedHash = Animator.StringToHash("IsRed");
    private static int IsActiveHash = Animator.StringToHash("IsActive");
    private static int IsSelected = Animator.StringToHash("IsSelected");


    public TacticsAction Action { get; private set; }

    /// <summary>
    /// The backing field is always updated, but the button, animator and visuals are changed only
    /// while the object is active in the hierarchy. The red flag is set to the opposite of
    /// emptiness, so a filled slot starts red until Initialize overrides it from an action that has
    /// an icon. Setting true also restores the normal background and hides the chance gauge and
    /// noise marker.
    /// </summary>
    public bool IsEmpty
    {
        get { return isEmpty; }
        set
        {
            isEmpty = value;

            if (!gameObject.activeInHierarchy) return;

            Button.interactable = !value;
            Animator.SetBool(IsEmptyHash, value);
            Animator.SetBool(IsRedHash, !value);

            if (isEmpty)
            {
                Background.sprite = NormalBackground;
                Chance.enabled = false;
                ChanceFill.enabled = false;
                ChancePoint.gameObject.SetActive(false);
                Noise.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlike IsEmpty, this writes the animator even when the object is inactive.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            isActive = value;
            Animator.SetBool(IsActiveHash, value);
        }
    }

    private bool isEmpty;
    private bool isActive;
    private System.Action<RadialMenuItem> highlightCallback;
    private System.Action<RadialMenuItem> clickCallback;
    private RadialMenu radialMenu;
    private BaseEventData selectEvent;

    /// <summary>
    /// Blocks a second click from reporting the same slot; only Initialize resets it.
    /// </summary>
    private bool clicked = false;

    public void Initialize(RadialMenu radialMenu, TacticsAction action, System.Action<RadialMenuItem> highlightCallback, System.Action<RadialMenuItem> clickCallback)
    {
        this.Action = action;
        // This runs first because it re-enables the button and sets red to true; the icon branch
        // below may then set red back from ShouldBeRed.
        IsEmpty = false;
        Animator.SetBool(RadialMenuItem.IsSelected, false);

        this.radialMenu = radialMenu;
        this.clickCallback = clickCallback;
        this.highlightCallback = highlightCallback;

        clicked = false;
        Button.interactable = true;
        IsActive = action.IsEnabled;

        if (action.Icon != null)
        {
            Icon.sprite = action.Icon;
            Animator.SetBool(IsRedHash, action.ShouldBeRed);
        }

        // Perks, healing and carry/put-down actions are drawn as sub-actions, with the other
        // background and a 55×55 icon instead of 74×74.
        bool isSubAction = action.ActionType == TacticsActions.Perks || action.ActionType == TacticsActions.Healing || action.ActionType == TacticsActions.CarryPutDown;
        Background.sprite = isSubAction ? SubActionBackground : NormalBackground;
        IconRectTransform.sizeDelta = isSubAction ? new Vector2(55f, 55f) : new Vector2(74f, 74f);

        Noise.SetActive(action.IsNoisy);

        Chance.enabled = action.ChanceVisible;
        ChanceFill.enabled = action.ChanceVisible;
        ChancePoint.gameObject.SetActive(action.ChanceVisible);

        if (action.ChanceVisible)
        {
            // The gauge is animated on a radius of 82 units after a 0.33 s delay.
            StartCoroutine(AnimateChanceUI(ChanceFill, ChancePoint, 82f, action.Chance, 0.33f));
        }
    }

    /// <summary>
    /// Makes the button the EventSystem's selected object and also calls its OnSelect directly. The
    /// event data is created on first use and reused afterwards.
    /// </summary>
    public void Select()
    {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Button.gameObject);
        if (selectEvent == null)
        {
            selectEvent = new BaseEventData(UnityEngine.EventSystems.EventSystem.current);
        }

        Button.OnSelect(selectEvent);
    }

    private void OnClick()
    {
        if (clicked || IsEmpty || !IsActive || !radialMenu.CompletelyOpen) return;

        clicked = true;
        Animator.SetBool(IsSelected, true);
        // The callback is cleared before it is invoked, so a reentrant call finds nothing to run.
        var cb = clickCallback;
        clickCallback = null;
        cb?.Invoke(this);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        // Only empty slots are ignored, so inactive slots are still highlighted.
        if (IsEmpty) return;
        highlightCallback?.Invoke(this);
    }

    /// <summary>
    /// Speed s = 2/chance, clamped to [0.1, 2]. Chance 0.5 gives 4, clamped to 2, so the sweep
    /// takes 0.5 s; chance 10 gives 0.2, about 5 s. The fill ends at chance*0.5: chance 0.5 fills a
    /// quarter and turns the point 90° from straight down. The first third of the time grows the
    /// point to 1.5 scale; the rest shrinks it to 1 while sweeping. Once it finishes, the loop
    /// waits for the image to go inactive and then resets for the next showing.
    /// </summary>
    public static IEnumerator AnimateChanceUI(Image fill, RectTransform point, float distance, float chance, float delay = 0f)
    {
        const float speed = 2f;

        float s = Mathf.Clamp(speed / chance, 0.1f, speed);
        while (true)
        {
            fill.fillAmount = 0f;
            point.localScale = Vector3.zero;
            point.anchoredPosition = Vector3.down * distance;

            while (!fill.gameObject.activeInHierarchy) yield return null;

            float remainingDelay = delay;
            while (remainingDelay > 0f)
            {
                remainingDelay -= Time.deltaTime;
                yield return null;
            }

            float time = 0f;
            while (fill.gameObject.activeInHierarchy && time < 1)
            {
                time += Time.deltaTime * s;
                if (time < 1f / 3f)
                {
                    point.localScale = Vector3.one * time * 3f * 1.5f;
                }
                else
                {
                    float delta = (time - 1f / 3f) / (2f / 3f);
                    float f = Mathf.SmoothStep(0f, chance * .5f, delta);
                    point.localScale = Vector3.one * Mathf.Lerp(1.5f, 1f, delta);
                    fill.fillAmount = f;
                    point.anchoredPosition = (Quaternion.Euler(0f, 0f, -360f * f) * Vector3.down) * distance;
                }
                yield return null;
            }
            while (fill.gameObject.activeInHierarchy)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor; it takes the Animator and Button from the same GameObject.
    /// </summary>
    private void Reset()
    {
        Animator = GetComponent<Animator>();
        Button = GetComponent<Button>();
    }
}
