/*
 * Shows a titled sequence of messages, each paired with an icon, and advances one message each
 * time Proceed is called. Show opens the window, stores the ids and starts a private coroutine.
 * That coroutine shows the first entry, waits for Proceed, then cross-fades to the next icon and
 * text until the messages run out, and closes. Two Image components alternate as the current and
 * incoming icon during each fade. The box height is blended from the old text height to the new
 * one.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialWithIconWindow : BaseWindowSingleton<TutorialWithIconWindow>
{
    [SerializeField] private TextMeshProUGUI Title;
    [SerializeField] private GameObject TitleRoot;
    [SerializeField] private Image Icon1;
    [SerializeField] private Image Icon2;
    [SerializeField] private TextMeshProUGUI Text;
    [SerializeField] private LayoutElement TextLayout;
    /// <summary>
    /// Seconds for one full cross-fade. It must be nonzero, because the fade divides by it.
    /// </summary>
    [SerializeField] private float FadeDuration = 1;
    
    private System.Action callback;
    private string[] messageIds;
    private string[] iconIds;
    private Image currentImage;

    /// <summary>
    /// Extra height added around the text, with messageMinHeight as the floor for the layout
    /// height.
    /// </summary>
    private const float messagePadding = 180;
    private const float messageMinHeight = 300;
    /// <summary>
    /// The last fully reached layout height, used as the start point of the next height blend.
    /// </summary>
    private float previousHeight;

    /// <summary>
    /// Polled once per frame by the private coroutine. Proceed sets it, and the coroutine clears it
    /// before each wait.
    /// </summary>
    private bool proceed;

    /// <summary>
    /// Lets a caller yield on the whole sequence: the completion callback clears the flag that
    /// WaitWhile checks.
    /// </summary>
    public IEnumerator ShowCoroutine(string titleId, string[] messageIds, string[] iconIds)
    {
        var waiting = true;
        Show(titleId, messageIds, iconIds, () =>
        {
            waiting = false;
        });
        yield return new WaitWhile(() => waiting);
    }

    public void ShowSingle(string titleId, string messageId, string iconId, System.Action callback = null)
    {
        Show(titleId, new[] {messageId}, new[] {iconId}, callback);
    }

    /// <summary>
    /// messageIds must hold at least one entry, and iconIds must hold at least as many entries as
    /// messageIds, because both are indexed by the same position.
    /// </summary>
    public void Show(string titleId, string[] messageIds, string[] iconIds, System.Action callback)
    {
        Open();
        this.messageIds = messageIds;
        this.iconIds = iconIds;
        this.callback = callback;
        
        if (string.IsNullOrEmpty(titleId))
        {
            TitleRoot.SetActive(false);
        }
        else
        {
            TitleRoot.SetActive(true);
            Title.text = TextDatabase.Localize(titleId);
        }
        
        currentImage = Icon1;
        StartCoroutine(ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        // The first icon appears fully opaque at once, with no fade.
        Icon1.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Messages, iconIds[0]);
        Icon1.color = new Color(1, 1, 1, 1);
        Icon2.color = new Color(1, 1, 1, 0);
        var index = 0;
        SetText(index);
        SetTextHeight(1);
        while (true)
        {
            proceed = false;
            while (!proceed)
            {
                yield return null;
            }

            index++;
            // The sequence closes after Proceed is called on the last message.
            if (index >= messageIds.Length)
            {
                break;
            }

            yield return FadeTo(index);
        }
        Close();
    }

    private IEnumerator FadeTo(int index)
    {
        var nextImage = (currentImage == Icon1 ? Icon2 : Icon1);
        // Places the incoming icon just after the current one among its siblings, so it draws on
        // top while fading in.
        nextImage.transform.SetSiblingIndex(currentImage.transform.GetSiblingIndex() + 1);
        nextImage.color = new Color(1, 1, 1, 0);
        nextImage.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Messages, iconIds[index]);

        var time = 0f;
        var textSet = false;
        // time runs from 0 to 1 over FadeDuration seconds. The icons cross-fade over the whole
        // span. The old text fades out in the first half, then the new text is set once and fades
        // in while the height blends.
        while (time < 1)
        {
            time += Time.deltaTime / FadeDuration;
            currentImage.color = new Color(1, 1, 1, 1 - time);
            nextImage.color = new Color(1, 1, 1, time);
            if (time < 0.5f)
            {
                Text.color = new Color(0, 0, 0, 1 - time * 2);
            }
            else
            {
                if (!textSet)
                {
                    SetText(index);
                    textSet = true;
                }
                // Maps time from 0.5 to 1 onto alpha from 0 to 1. For example, time 0.75 gives
                // alpha 0.5.
                var alpha = (time - 0.5f) * 2;
                SetTextHeight(alpha);
                Text.color = new Color(0, 0, 0, alpha);
            }
            
            yield return null;
        }

        // Snaps to the final state, because the last frame can overshoot time 1.
        Text.color = new Color(0, 0, 0, 1);
        SetTextHeight(1);
        currentImage.color = new Color(1, 1, 1, 0);
        currentImage = nextImage;
    }

    private void SetText(int index)
    {
        Text.text = TextDatabase.Localize(messageIds[index]);
        // Forces the text mesh to update so that preferredHeight reflects the new text before the
        // height is computed.
        Text.ForceMeshUpdate();
    }

    private void SetTextHeight(float blend)
    {
        // Example: a preferred text height of 100 gives max(280, 300) = 300, and a height of 200
        // gives 380.
        var preferredHeight = Mathf.Max(Text.preferredHeight + messagePadding, messageMinHeight);
        TextLayout.preferredHeight = Mathf.Lerp(previousHeight, preferredHeight, blend);
        // Only a completed blend updates previousHeight, so mid-fade values never become the next
        // start point.
        if (blend == 1)
        {
            previousHeight = preferredHeight;
        }
    }

    public void Proceed()
    {
        proceed = true;
    }
    
    protected override void OnClose()
    {
        Icon1.sprite = null;
        Icon2.sprite = null;
        // The callback is cleared before it runs, so it fires only once per sequence.
        var tempCallback = callback;
        callback = null;
        tempCallback?.Invoke();
    }
}
