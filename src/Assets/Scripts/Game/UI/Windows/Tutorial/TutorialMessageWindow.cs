/*
 * Runs tutorial steps in a singleton window. Show sets the slide look and opens; its open callback
 * then calls ShowMessage, which sizes the text panel, places it against an arrow and plays the
 * show animation. Proceed hides the message and runs the stored callback once the panel is gone,
 * which lets steps chain. FocusObject copies a scene object under FocusObjectRoot as a highlight
 * that fades in and takes no input, except for one button that can be kept live and closes the
 * window when clicked. The three focus lists stay index-aligned and are emptied together by
 * ClearFocusObject (also on close) or FadeOutFocusObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialMessageWindow : BaseWindowSingleton<TutorialMessageWindow>
{
    /// <summary>
    /// SetText tries panel widths in steps of 100 from min to max, so 600 and 1000 give 600, 700,
    /// 800, 900 and 1000.
    /// </summary>
    [SerializeField]
    private int MinMessageWidth = 600;
    [SerializeField]
    private int MaxMessageWidth = 1000;

    [SerializeField]
    private Image[] Slides;
    [SerializeField]
    private Sprite NormalSlides;
    [SerializeField]
    private Sprite ThinSlides;
    [SerializeField]
    private GameObject DarkScreen;
    /// <summary>
    /// Hidden when thin slides are used.
    /// </summary>
    [SerializeField]
    private GameObject IDs;

    [SerializeField]
    private TextMeshProUGUI Text;
    [SerializeField]
	private RectTransform TextContainerRectTransform;
    [SerializeField]
    private TMP_FontAsset LatinFont;
	[SerializeField]
    private TMP_FontAsset RussianFont;



    [SerializeField]
    private Transform FocusObjectRoot;
    /// <summary>
    /// Indexed by a TutorialArrows value minus one; the two arrays below hold the matching default
    /// position and size for each head, filled by CollectArrowData.
    /// </summary>
    [SerializeField]
    private RectTransform[] ArrowHeads;
    [SerializeField]
    private Vector2[] ArrowHeadSizes;
    [SerializeField]
    private Vector2[] ArrowHeadPositions;
    [SerializeField]
    private RectTransform MessagePanel;

    /// <summary>
    /// Indexed by TutorialIcons value; ClearFocusObject hides all of them.
    /// </summary>
    [SerializeField]
    private GameObject[] Icons;


    /// <summary>
    /// Each object with the progress button has a twin without it, and ToggleProgressButton keeps
    /// exactly one of each pair active.
    /// </summary>
    [Space, SerializeField]
    private GameObject BackgroundFill;
    [SerializeField]
    private GameObject BackgroundFillWithoutButton;
    [SerializeField]
    private GameObject Frame;
    [SerializeField]
    private GameObject FrameWithoutButton;
    [SerializeField]
    private GameObject ProgressButton;

    /// <summary>
    /// Parallel lists: the spawned copy's CanvasGroup, whether it was centered, and the source
    /// object that a centered copy flies back to on fade-out.
    /// </summary>
    private List<CanvasGroup> focusObjects = new List<CanvasGroup>();
    private List<bool> focusObjectsCentered = new List<bool>();
    private List<GameObject> originalFocusObjects = new List<GameObject>();

    private Action openCallback;


    /// <summary>
    /// Counts messages since Show; the first message skips the NextSlide trigger.
    /// </summary>
    private int currentSlide;

    /// <summary>
    /// Set only when FocusObject keeps a button live; FocusButtonClick and ClearFocusObject null it
    /// again.
    /// </summary>
    private Button focusButton;
    private UnityEngine.Events.UnityAction focusButtonListener;
    private System.Action focusButtonCallback;

    private UIButtonActionActivator focusButtonActivator;


    private System.Action callback;

    private static int MessageVisibleHash = Animator.StringToHash("MessageVisible");
    private static int NextSlideHash = Animator.StringToHash("NextSlide");

    /// <summary>
    /// Captured on the first SetText so the 1.5x CJK scale is always applied to the base size and
    /// never compounds.
    /// </summary>
    private float? defaultFontSize;

    public void Show(bool darkenScreen = true, bool thinSlides = false, Action openCallback = null)
    {
        // The progress button is shown by default; a later FocusObject with an active button hides
        // it again.
        ToggleProgressButton(true);

        this.openCallback = openCallback;

        var sprite = thinSlides ? ThinSlides : NormalSlides;

        DarkScreen.SetActive(darkenScreen);
        IDs.SetActive(!thinSlides);
        // Alignment resets on every Show, so CenterText must be called after Show to affect the
        // next messages.
        Text.alignment = TextAlignmentOptions.TopLeft;

        for (int i = 0; i < Slides.Length; i++)
        {
            Slides[i].sprite = sprite;
        }

        currentSlide = 0;
        Open();
    }

    public void CenterText()
    {
        Text.alignment = TextAlignmentOptions.Center;
    }

    protected override void OnOpen()
    {
        // Cleared before invoking so a callback that calls Show again keeps the new openCallback
        // instead of having it wiped.
        var cb = openCallback;
        openCallback = null;

        if (cb != null)
        {
            cb();
        }
    }

    protected override void OnClose()
    {
        ClearFocusObject();
    }

    public void ShowIcon(TutorialIcons icon)
    {
        Icons[(int)icon].SetActive(true);
    }

    public void FocusObject(GameObject obj, bool centered = false, bool buttonIsActive = false, Action callback = null)
    {
        // Passing true keeps the copy's world position, so it lands exactly over the original on
        // screen.
        var spawnedObj = Instantiate(obj, FocusObjectRoot, true);

        if (buttonIsActive)
        {
            // The need for a listener here and in the callback is because FocusObject is
            // called in RequestStopPromptAndGetClaimWindow.JoinAndDisplayParty() before
            // we want the button with focus to stop responding to input.
            // Localization means that we can't store the button in a field from the
            // prefab because the Awake() has already run, so using a Find or
            // GetComponent is unreliable
            
            focusButton = spawnedObj.GetComponentInChildren<Button>();
            
            if (focusButtonListener == null )
            {
                // One delegate instance is reused so it can later be removed by reference.
                focusButtonListener = FocusButtonClick;
            }
            
            focusButton.onClick.AddListener(focusButtonListener);

            focusButtonCallback = callback;


            focusButtonActivator = spawnedObj.GetComponentInChildren<UIButtonActionActivator>();
            if (focusButtonActivator != null)
            {
                // Links the activator and its icon to this window; ToggleFocusObjectRayCast clears
                // or restores that link.
                focusButtonActivator.FocusGroup = this;

                if (focusButtonActivator.Icon != null)
                {
                    focusButtonActivator.Icon.FocusGroup = this;
                }
            }
        }

        // Strips interaction and animation components from every object in the copy except
        // focusButton's own, so only that button still reacts.
        RemoveButtons(spawnedObj.transform);

        // When the focused button is the way forward, the progress button is swapped for the
        // variant without it.
        ToggleProgressButton(!buttonIsActive);


        if (centered)
        {
            // A centered copy sits at local (0, 200) at double scale; FadeOutFocusObject flies it
            // back to its source.
            spawnedObj.transform.localPosition = new Vector3(0.0f, 200.0f);
            spawnedObj.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        }

        var cg = spawnedObj.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = spawnedObj.AddComponent<CanvasGroup>();
        }
        
        cg.alpha = 0.0f;
        // Only a copy with a live button catches pointer input, so plain highlights do not block
        // clicks beneath them.
        cg.blocksRaycasts = buttonIsActive;

        // Alpha rises by 4 per second, so the fade-in takes about 0.25 s.
        StartCoroutine(FadeInFocusObject(cg, null));

        focusObjects.Add(cg);
        focusObjectsCentered.Add(centered);
        originalFocusObjects.Add(obj);
    }

    public void ToggleProgressButton(bool visible)
    {
        BackgroundFill.SetActive(visible);
        Frame.SetActive(visible);
        ProgressButton.SetActive(visible);

        BackgroundFillWithoutButton.SetActive(!visible);
        FrameWithoutButton.SetActive(!visible);
    }

    public void ToggleFocusObjectRayCast(bool enabled)
    {
        foreach (var cg in focusObjects)
        {
            cg.blocksRaycasts = enabled;
        }

        if (focusButtonActivator != null)
        {
            // Disabling input also unlinks the activator and its icon from this window; enabling
            // relinks them.
            focusButtonActivator.FocusGroup = enabled ? this : null;

            if (focusButtonActivator.Icon != null)
            {
                focusButtonActivator.Icon.FocusGroup = enabled ? this : null;
            } 
        }
    }

    public void RemoveOtherButtonListeners()
    {
        // Leaves focusButtonListener as the only listener, so a click just closes the window
        // through FocusButtonClick. It needs a focusButton set by FocusObject.
        focusButton.onClick.RemoveAllListeners();
        focusButton.onClick.AddListener(focusButtonListener);
    }

    private void RemoveButtons(Transform root)
    {
        if (focusButton == null || focusButton.transform != root)
        {
            // Reuses the components list across the recursion to avoid allocating per node; it is
            // cleared before descending.
            root.GetComponents(components);

            for (int i = 0; i < components.Count; i++)
            {
                var comp = components[i];

                if (comp is Button || comp is Animator || comp is NoFocusButton || comp is ResourceSlot)
                {
                    Destroy(comp);
                }
            }

            components.Clear();
        }

        for (int i = 0; i < root.childCount; i++)
        {
            RemoveButtons(root.GetChild(i));
        }
    }

    private void FocusButtonClick()
    {
        // Clicks before the window has fully opened are ignored.
        if (CompletelyOpen == false)
        {
            return;
        }

        focusButton.onClick.RemoveListener(focusButtonListener);

        // The listener is removed before closing, so repeated clicks during the close do nothing;
        // the callback given to FocusObject goes to Close.
        Close(focusButtonCallback);
        focusButton = null;
        focusButtonCallback = null;
    }

    private List<Component> components = new List<Component>();

    private IEnumerator FadeInFocusObject(CanvasGroup obj, Action callback)
    {
        while (obj.alpha < 1.0f)
        {
            obj.alpha += Time.deltaTime * 4.0f;
            yield return null;
        }

        if (callback != null)
        {
            callback();
        }
    }

    public void ClearFocusObject()
    {
        for (int i = 0; i < focusObjects.Count; i++)
        {
            var obj = focusObjects[i];

            // Deactivating first hides the copy at once, since Destroy only takes effect at the
            // end of the frame.
            obj.gameObject.SetActive(false);
            Destroy(obj.gameObject);
        }

        focusObjects.Clear();
        focusObjectsCentered.Clear();
        originalFocusObjects.Clear();

        for (int i = 0; i < Icons.Length; i++)
        {
            Icons[i].SetActive(false);
        }

        focusButton = null;
        focusButtonActivator = null;
    }

    public void FadeOutFocusObject()
    {
        for (int i = 0; i < focusObjects.Count; i++)
        {
            var obj = focusObjects[i];

            var centered = focusObjectsCentered[i];
            if (centered == true)
            {
                var original = originalFocusObjects[i];
                StartCoroutine(FadeOutCenteredFocusObject(obj, centered, original));
            }
            else
            {
                StartCoroutine(FadeOutFocusObject(obj));
            }
        }

        // The lists are emptied right away while the coroutines keep their own references, so new
        // focus objects can be added during the fade.
        focusObjects.Clear();
        focusObjectsCentered.Clear();
        originalFocusObjects.Clear();
    }

    private IEnumerator FadeOutFocusObject(CanvasGroup obj)
    {
        while (obj.alpha > 0.0f)
        {
            obj.alpha -= Time.deltaTime * 4.0f;
            yield return null;
        }

        obj.gameObject.SetActive(false);
        Destroy(obj.gameObject);
    }

    private IEnumerator FadeOutCenteredFocusObject(CanvasGroup obj, bool centered, GameObject original)
    {
        var speed = Vector3.zero;

        while (true)
        {
            // The target is re-read each frame, so the copy follows the source object even if it
            // moves.
            var position = original.transform.position;

            var newPosition = Vector3.SmoothDamp(obj.transform.position, position, ref speed, 0.4f);

            // SmoothDamp with 0.4 s smoothing approaches the target but never quite reaches it, so
            // within 5 units (x and y only) the copy snaps into place and the fade begins.
            if (Vector2.Distance(newPosition, position) > 5.0f)
            {
                obj.transform.position = newPosition;
            }
            else
            {
                obj.transform.position = position;
                break;
            }

            yield return null;
        }

        while (obj.alpha > 0.0f)
        {
            obj.alpha -= Time.deltaTime * 4.0f;
            yield return null;
        }

        obj.gameObject.SetActive(false);
        Destroy(obj.gameObject);
    }

    public void ShowMessage(string text, TutorialArrows arrow, Vector2 position, bool keepPosition = false, Action callback = null, 
            TutorialArrows secondArrow = TutorialArrows.None, Vector2? secondArrowPosition = null)
    {
        // Stored before the coroutine starts; a second ShowMessage before Proceed replaces it.
        this.callback = callback;
        StartCoroutine(ShowMessageCoroutine(text, arrow, position, keepPosition, secondArrow, secondArrowPosition));
    }

    public void ShowSimpleMessage(string text, Action callback = null)
    {
        // Opens without darkening and with thin slides, shows one message without an arrow, and
        // closes on proceed, passing the callback to Close.
        Show(false, true, () =>
        {
            ShowMessage(text, TutorialArrows.None, Vector3.zero, false, () =>
            {
                Close(callback);
            });
        });
    }

    private IEnumerator ShowMessageCoroutine(string text, TutorialArrows arrow, Vector2 position, bool keepPosition, 
        TutorialArrows secondArrow, Vector2? secondArrowPosition)
    {
        // Text is laid out before the slide-change trigger and again after it, each time with the
        // Animator paused while sizing.
        yield return SetText(text);

        if (currentSlide > 0)
        {
            Animator.SetTrigger(NextSlideHash);
        }

        currentSlide += 1;

        yield return SetText(text);

        SetPosition(arrow, position, keepPosition, secondArrow, secondArrowPosition);

        // SetText leaves MessagePanel active; this waits until it has been deactivated again
        // before MessageVisible is raised.
        yield return new WaitWhile(() => { return MessagePanel.gameObject.activeSelf; });

        Animator.SetBool(MessageVisibleHash, true);
        // Input is accepted only 0.25 s after the message starts showing.
        yield return new WaitForSeconds(0.25f);

        waitingForInput = true;
    }

    private IEnumerator SetText(string text)
    {
        // The Animator is paused so it cannot overwrite the panel size while widths are measured.
        Animator.enabled = false;
        MessagePanel.gameObject.SetActive(true);

		if (defaultFontSize == null)
			defaultFontSize = Text.fontSize;

		if (GameSettings.Current.Language == SystemLanguage.Russian)
        {
            Text.font = RussianFont;
			Text.fontSize = defaultFontSize.Value;
            Text.lineSpacing = 100.0f;
        }
        else if (GameSettings.Current.Language == SystemLanguage.Chinese || GameSettings.Current.Language == SystemLanguage.Korean || GameSettings.Current.Language == SystemLanguage.Japanese)
        {
            // CJK languages use a separate font at 1.5x the base size with no extra line spacing.
            Text.font = FixCJKFont.GetCursiveFont();
            Text.fontSize = defaultFontSize.Value * 1.5f;
            Text.lineSpacing = 0.0f;
        }
		else
        {
            Text.font = LatinFont;
			Text.fontSize = defaultFontSize.Value;
            Text.lineSpacing = 100.0f;
        }
	
        Text.text = text;

        var panelHeight = MessagePanel.rect.height;
        // The container's height, read once before the loop, is the target the wrapped text must
        // fit into.
        var preferedHeight = TextContainerRectTransform.rect.height;

        for (int width = MinMessageWidth; width <= MaxMessageWidth; width += 100)
        {
            MessagePanel.sizeDelta = new Vector2(width, panelHeight);
            Text.ForceMeshUpdate();

            // Each width waits a frame so layout updates before renderedHeight is read. The first
            // width that fits wins, so text fitting at 800 stops after three tries; if none fits,
            // the panel ends at MaxMessageWidth.
            yield return null;

            if (Text.renderedHeight <= preferedHeight)
            {
                break;
            }

            yield return null;
        }

        Animator.enabled = true;
    }

    private void SetPosition(TutorialArrows arrow, Vector2 position, bool keepPosition, 
        TutorialArrows secondArrow, Vector2? secondArrowPosition)
    {
        // Only the chosen arrow head stays visible, and every head is hidden when the index
        // matches none of them.
        int arrowIndex = (int)arrow - 1;

        for (int i = 0; i < ArrowHeads.Length; i++)
        {
            ArrowHeads[i].gameObject.SetActive(i == arrowIndex);
        }

        if (arrow == TutorialArrows.None)
        {
            // Without an arrow the panel is centered horizontally on position, e.g. a 700-wide
            // panel at x 0 gets its left edge at -350.
            MessagePanel.localPosition = position - new Vector2(MessagePanel.rect.width * 0.5f, 0.0f);
        }
        else
        {
            var arrowHead = ArrowHeads[arrowIndex];

            var headPos = ArrowHeadPositions[arrowIndex];
            var headSize = ArrowHeadSizes[arrowIndex];

            // Right-facing arrows keep their current layout; all others are reset to the stored
            // defaults first.
            if (arrow == TutorialArrows.Right || arrow == TutorialArrows.BottomRightDiagonal || arrow == TutorialArrows.TopRightDiagonal)
            {
                headPos = arrowHead.localPosition;
                headSize = arrowHead.sizeDelta;
            }
            else
            {
                arrowHead.localPosition = headPos;
                arrowHead.sizeDelta = headSize;
            }

            // Offsetting by the arrow's local position places the panel so the arrow head lands on
            // position.
            var diff = (Vector3)position - arrowHead.localPosition;
            if (keepPosition)
            {
                // keepPosition holds the panel at its current y and stretches the arrow instead.
                // With diff.y 300 and panel y 100, the offset is 200: the panel stays at 100 and
                // the arrow head grows and moves up by 200.
                float heightOffset = diff.y - MessagePanel.localPosition.y;
                diff.y -= heightOffset;

                headSize.y += heightOffset;
                headPos.y += heightOffset;

                arrowHead.localPosition = headPos;
                arrowHead.sizeDelta = headSize;
            }

            MessagePanel.localPosition = diff;
        }

        if (secondArrow != TutorialArrows.None)
        {
            int secondArrowIndex = (int)secondArrow - 1;
            var arrowHead = ArrowHeads[secondArrowIndex];
            arrowHead.gameObject.SetActive(true);

            if (secondArrowPosition != null)
            {
                // Should only need to test in the x axis, except that arrows by default don't really behave
                // the way we'd expect.  Will look further into this once a need arrises.
                var diff = (Vector3)secondArrowPosition.Value - (arrowHead.localPosition + MessagePanel.localPosition);

                var headSize = ArrowHeadSizes[secondArrowIndex];
                var headPos = ArrowHeadPositions[secondArrowIndex];

                // The second arrow is widened by the horizontal gap and shifted by it, so it
                // reaches secondArrowPosition, measured in the panel's parent space.
                headSize.x += Mathf.Abs(diff.x);
                headPos.x += diff.x;

                arrowHead.localPosition = headPos;
                arrowHead.sizeDelta = headSize;
            }
        }
    }

    /// <summary>
    /// Set when a message finishes showing and cleared by Proceed, so only the first Proceed per
    /// message counts.
    /// </summary>
    private bool waitingForInput;

    public void Proceed()
    {
        if (waitingForInput == false)
        {
            return;
        }

        waitingForInput = false;

        Animator.SetBool(MessageVisibleHash, false);

        StartCoroutine(RaiseCallback());
    }

    private IEnumerator RaiseCallback()
    {
        // The callback waits until the hide animation leaves MessagePanel inactive.
        yield return new WaitUntil(() => { return !MessagePanel.gameObject.activeSelf; });

        var cb = callback;
        // Cleared before invoking so the callback can call ShowMessage and store the next step's
        // callback.
        callback = null;

        if (cb != null)
        {
            cb();
        }
    }

    /// <summary>
    /// Editor menu action that snapshots each arrow head's current position and size as the
    /// defaults SetPosition restores.
    /// </summary>
    [ContextMenu("Collect arrow data")]
    void CollectArrowData()
    {
        ArrowHeadPositions = new Vector2[ArrowHeads.Length];
        ArrowHeadSizes = new Vector2[ArrowHeads.Length];

        for (int i = 0; i < ArrowHeads.Length; i++)
        {
            ArrowHeadPositions[i] = ArrowHeads[i].transform.localPosition;
            ArrowHeadSizes[i] = ArrowHeads[i].sizeDelta;
        }
    }

    /// <summary>
    /// Editor menu action that chains messages of different lengths through a close and reopen to
    /// exercise the width search.
    /// </summary>
    [ContextMenu("Test")]
    private void Test()
    {
        if (IsOpen == false)
        {
            Show(false, false);
        }

        string longMessage = "Be the first to check out upcoming Unity features by running your project in the latest Unity beta! " +
            "By reporting any bugs you encounter using the Unity Bug Reporter Tool in the Help menu, you’ll help us catch edge cases faster. Now available in Beta, Unity Hub simplifies how you find, download, and manage your Unity Editor installs and view all your Unity projects. " +
            "It will also help you discover features to help you get started faster - such as the new Templates feature.";

        string mediumMessage = "Be the first to check out upcoming Unity features by running your project in the latest Unity beta! " +
            "By reporting any bugs you encounter using the Unity Bug Reporter Tool in the Help menu, you’ll help us catch edge cases faster. Now available in Beta, Unity Hub simplifies how you find, download, and manage your Unity Editor installs and view all your Unity projects. ";

        string bugMessage = "Be the first to check out upcoming Unity features by running your project in the latest Unity beta! " +
            "By reporting any bugs you encounter using the Unity Bug Reporter Tool in the Help menu, you’ll help us catch edge cases faster.";

        string shortMessage = "Be the first to check out upcoming Unity features by running your project in the latest Unity beta!";

        ShowMessage(bugMessage, TutorialArrows.Top, Vector2.zero, false, () =>
        {
            Close(() =>
            {
                Show(true, false, () =>
                {
                    ShowMessage(longMessage, TutorialArrows.Top, Vector2.zero, false, () =>
                    {
                        ShowMessage(shortMessage, TutorialArrows.Top, Vector2.zero, false, () =>
                        {
                            ShowMessage(mediumMessage, TutorialArrows.Top, Vector2.zero, false, () =>
                            {
                                ShowMessage(bugMessage, TutorialArrows.Top, Vector2.zero, false, () =>
                                {
                                    Close();
                                });
                            });
                        });
                    });
                });
            });
        });
    }
}
