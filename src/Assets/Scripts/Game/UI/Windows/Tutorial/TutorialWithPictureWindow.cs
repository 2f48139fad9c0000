/*
 * Shows a paged tutorial in which each page pairs a localized message with an image loaded by id.
 * Show opens the window and starts a coroutine that shows page 0, waits for Proceed, then
 * cross-fades to each following page until messageIds runs out and the window closes. OnClose runs
 * the stored callback once; ShowCoroutine(string[], string[]) relies on this to let a caller's
 * coroutine wait for the whole sequence.
 */
using UnityEngine;

public class TutorialWithPictureWindow : BaseWindowSingleton<TutorialWithPictureWindow>
{ 
    [SerializeField]
    private float FadeDuration = 1.0f;

    [SerializeField]
    private UnityEngine.UI.Image Image1;
    [SerializeField]
    private UnityEngine.UI.Image Image2;

    [SerializeField]
    private TMPro.TextMeshProUGUI Text;

    [SerializeField]
    private UnityEngine.UI.LayoutElement TextLayout;

    private System.Action callback;
    private string[] messageIds;
    /// <summary>
    /// Read with the same index as messageIds, so it needs at least as many entries.
    /// </summary>
    private string[] imageIds;
    private UnityEngine.UI.Image currentImage;

    private const float messagePadding = 180;
    private float previousHeight;

    private bool proceed;


    public System.Collections.IEnumerator ShowCoroutine(string[] messageIds, string[] imageIds)
    {
        var waiting = true;

        Show(messageIds, imageIds, () => { waiting = false; });
        yield return new UnityEngine.WaitWhile(() => { return waiting; });
    }

    public void ShowSingle(string messageId, string imageId, System.Action callback = null)
    {
        Show(new string[] { messageId }, new string[] { imageId }, callback);
    }

    public void Show(string[] messageIds, string[] imageIds, System.Action callback)
    {
        Open();

        this.messageIds = messageIds;
        this.imageIds = imageIds;

        this.callback = callback;

        currentImage = Image1;

        StartCoroutine(ShowCoroutine());
    }

    private System.Collections.IEnumerator ShowCoroutine()
    {
        Image1.sprite = GameAssetBundleManager.Load<UnityEngine.Sprite>(AssetCategory.Messages, imageIds[0]);
        Image1.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f);
        Image2.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);

        int index = 0;
        SetText(index);
        SetTextHeight(1.0f);

        while (true)
        {
            // Reset after each fade, so Proceed calls made during a transition are dropped.
            proceed = false;
            while (proceed == false)
            {
                yield return null;
            }

            if (++index >= messageIds.Length)
            {
                break;
            }

            yield return FadeTo(index);
        }

        Close();
    }

    private System.Collections.IEnumerator FadeTo(int index)
    {
        var nextImage = (currentImage == Image1) ? Image2 : Image1;
        // Placing the next image just after the current one in sibling order draws it on top while
        // the two alphas cross.
        nextImage.transform.SetSiblingIndex(currentImage.transform.GetSiblingIndex() + 1);
        nextImage.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
        nextImage.sprite = GameAssetBundleManager.Load<UnityEngine.Sprite>(AssetCategory.Messages, imageIds[index]);

        var time = 0.0f;
        var textSet = false;
        while (time < 1.0f)
        {
            time += UnityEngine.Time.deltaTime / FadeDuration;

            currentImage.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f - time);
            nextImage.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, time);

            // Text fades out over the first half, is swapped at the midpoint, then fades in while
            // the layout height blends; at time 0.75 the new text is half opaque and the height
            // sits halfway between old and new.
            if (time < 0.5f)
            {
                Text.color = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 1.0f - (time * 2.0f));
            }
            else
            {
                if (textSet == false)
                {
                    SetText(index);
                    textSet = true;
                }

                var color = (time - 0.5f) * 2.0f;

                SetTextHeight(color);
                Text.color = new UnityEngine.Color(0.0f, 0.0f, 0.0f, color);
            }

            yield return null;
        }

        // The last frame can push time past 1, so the end state is set explicitly.
        Text.color = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 1.0f);
        SetTextHeight(1.0f);
        currentImage.color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f);
        currentImage = nextImage;
    }

    private void SetText(int index)
    {
        Text.text = TextDatabase.Localize(messageIds[index], true);
        Text.ForceMeshUpdate();
    }

    private void SetTextHeight(float blend)
    {
        var height = Text.preferredHeight + messagePadding;

        TextLayout.preferredHeight = UnityEngine.Mathf.Lerp(previousHeight, height, blend);

        // Only a finished blend becomes the base for the next transition, which is why FadeTo ends
        // with SetTextHeight(1).
        if (blend == 1.0f)
        {
            previousHeight = height;
        }
    }

    public void Proceed()
    {
        proceed = true;
    }

    protected override void OnClose()
    {
        Image2.sprite = Image1.sprite = null;
        // Cleared after invoking, so each Show fires its callback at most once.
        callback?.Invoke();
        callback = null;
    }
}
