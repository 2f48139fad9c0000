/*
 * Shows the speaker name and subtitle line for story scenes through static methods backed by
 * whichever instance was enabled most recently. Two name labels and two text labels are used as
 * pairs: when the box is fully faded (alpha 0) the text is set directly, and when it is visible
 * ChangeText cross-fades to the other label while SwitchNames fires the animator trigger and eases
 * the name width. nameIndex and textIndex mark the label currently shown and flip when each
 * coroutine completes. Visibility is driven by the animator's IsVisible bool, and widths follow
 * the labels' preferred widths capped at MaxWidth.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorySceneSubtitle : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;

    [SerializeField]
    private CanvasGroup CanvasGroup;

    [SerializeField]
    private TextMeshProUGUI[] Names;

    [SerializeField]
    private LayoutElement NameLayout;

    [SerializeField]
    private TextMeshProUGUI[] Texts;

    [SerializeField]
    private LayoutElement TextLayout;

    [SerializeField]
    private float MaxWidth = 1200;

    private Color textColor;

    private StorySceneCharacters currentSpeaker;

    private int nameIndex;
    private int textIndex;

    const float FadeSpeed = 4.0f;
    private const float CharacterChangeSpeed = 4.0f;


    private static StorySceneSubtitle instance;

    private static int IsVisibleHash = Animator.StringToHash("IsVisible");
    private static int SwitchNamesHash = Animator.StringToHash("SwitchNames");


    /// <summary>
    /// Null or empty text is ignored, so a blank localized line leaves the previous subtitle up.
    /// </summary>
    public static void ShowText(StorySceneCharacters speaker, string text)
    {
        if (instance == null || string.IsNullOrEmpty(text) == true)
        {
            return;
        }

        instance.ShowTextInternal(speaker, text);
    }

    public static void HideText()
    {
        if (instance == null)
        {
            return;
        }

        // Only the animator flag changes; the label text stays until the next ShowText.
        instance.Animator.SetBool(IsVisibleHash, false);
    }

    private void Awake()
    {
        // The first label's colour is copied once; SetTextAlpha reuses it, so both labels share
        // RGB and differ only in alpha.
        textColor = Texts[0].color;
    }

    private void ShowTextInternal(StorySceneCharacters speaker, string text)
    {
        if (CanvasGroup.alpha == 0)
        {
            Names[nameIndex].text = speaker.GetText();
            Names[nameIndex].ForceMeshUpdate();
            NameLayout.preferredWidth = Names[nameIndex].preferredWidth;


            // Measured with wrapping off to get the full single-line width; only past MaxWidth is
            // wrapping enabled and the width capped, so a 1500 px line with MaxWidth 1200 gets a
            // 1200 px layout.
            Texts[textIndex].enableWordWrapping = false;
            Texts[textIndex].text = text;
            Texts[textIndex].ForceMeshUpdate();

            SetTextAlpha(textIndex, 1);

            float width = Texts[textIndex].preferredWidth;

            if (width > MaxWidth)
            {
                width = MaxWidth;

                Texts[textIndex].enableWordWrapping = true;

                TextLayout.preferredWidth = width;
            }
            else
            {
                TextLayout.preferredWidth = Texts[textIndex].preferredWidth;
            }

            int other = textIndex == 0 ? 1 : 0;

            // The other label is made transparent so a line left from an earlier cross-fade does
            // not show.
            SetTextAlpha(other, 0);
        }
        else
        {
            // The name only animates when the speaker differs from the last one shown.
            if (speaker != currentSpeaker)
            {
                StartCoroutine(SwitchNames(speaker));
            }

            StartCoroutine(ChangeText(text));
        }

        instance.Animator.SetBool(IsVisibleHash, true);

        currentSpeaker = speaker;
    }

    private void SetTextAlpha(int textIndex, float alpha)
    {
        textColor.a = alpha;
        Texts[textIndex].color = textColor;
    }

    /// <summary>
    /// Runs in two phases, each lasting 1 / FadeSpeed = 0.25 s: the old label fades out while the
    /// width covers the first half of the SmoothStep curve, then the new one fades in while the
    /// width completes it. textIndex flips only at the end.
    /// </summary>
    private IEnumerator ChangeText(string newText)
    {
        int newTextIndex = textIndex == 0 ? 1 : 0;

        Texts[newTextIndex].gameObject.SetActive(true);

        Texts[newTextIndex].enableWordWrapping = false;
        Texts[newTextIndex].text = newText;
        Texts[newTextIndex].ForceMeshUpdate();

        SetTextAlpha(newTextIndex, 0);

        float startWidth = TextLayout.preferredWidth;
        float endWidth = Texts[newTextIndex].preferredWidth;

        if (endWidth > MaxWidth)
        {
            endWidth = MaxWidth;

            Texts[newTextIndex].enableWordWrapping = true;
        }

        float alpha = 1;
        while (alpha > 0)
        {
            alpha = Mathf.Clamp01(alpha - Time.deltaTime * FadeSpeed);
            SetTextAlpha(textIndex, alpha);
            TextLayout.preferredWidth = Mathf.SmoothStep(startWidth, endWidth, (1 - alpha) * 0.5f);
            yield return null;
        }
        SetTextAlpha(textIndex, 0);
        Texts[textIndex].gameObject.SetActive(false);

        alpha = 0;
        while (alpha < 1)
        {
            alpha = Mathf.Clamp01(alpha + Time.deltaTime * FadeSpeed);
            SetTextAlpha(newTextIndex, alpha);
            TextLayout.preferredWidth = Mathf.SmoothStep(startWidth, endWidth, 0.5f + alpha * 0.5f);
            yield return null;
        }
        SetTextAlpha(newTextIndex, 1);
        TextLayout.preferredWidth = endWidth;

        textIndex = newTextIndex;
    }


    /// <summary>
    /// Over 1 / CharacterChangeSpeed = 0.25 s the name layout width eases toward the new label's
    /// width; which label is visible is left to the SwitchNames animator trigger.
    /// </summary>
    private IEnumerator SwitchNames(StorySceneCharacters newSpeaker)
    {
        Animator.SetTrigger(SwitchNamesHash);

        int newNameIndex = nameIndex == 0 ? 1 : 0;
        Names[newNameIndex].text = newSpeaker.GetText();
        Names[newNameIndex].ForceMeshUpdate();

        float startWidth = NameLayout.preferredWidth;
        float endWidth = Names[newNameIndex].preferredWidth;

        float alpha = 0;
        while (alpha < 1)
        {
            alpha = Mathf.Clamp01(alpha + Time.deltaTime * CharacterChangeSpeed);
            NameLayout.preferredWidth = Mathf.SmoothStep(startWidth, endWidth, alpha);
            yield return null;
        }
        NameLayout.preferredWidth = endWidth;

        nameIndex = newNameIndex;
    }

    private void OnEnable()
    {
        instance = this;
    }

    private void OnDisable()
    {
        // Clears the static reference only if it still points here, so another subtitle enabled in
        // between keeps it.
        if (instance == this)
        {
            instance = null;
        }
    }
}
