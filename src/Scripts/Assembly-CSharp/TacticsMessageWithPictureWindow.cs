/*
 * Shows a modal window that pages through localized messages, each paired with a picture, and
 * advances one page each time Proceed is called. Show stores the message and image id arrays and
 * starts a private coroutine that waits for the proceed flag between pages. Between pages, FadeTo
 * cross-fades the two Image components and swaps the text at the midpoint of the fade, while the
 * text box height eases toward the new text's size. Closing the window after the last page runs
 * OnClose, which clears the sprites and invokes the stored callback once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TacticsMessageWithPictureWindow : BaseWindowSingleton<TacticsMessageWithPictureWindow>
{	
	[SerializeField] private GameObject TitleRoot;
	[SerializeField] private TMPro.TextMeshProUGUI Title;
	[SerializeField] private Image Image1;
	[SerializeField] private Image Image2;
	[SerializeField] private TMPro.TextMeshProUGUI Text;
	[SerializeField] private LayoutElement TextLayout;
	[SerializeField] private UITextLocalizer ProceedButtonText;
	[SerializeField] private float FadeDuration = 1f;

	private Action callback;
	private string[] messageIds;
	private string[] imageIds;
	private Image currentImage;

	private const float messagePadding = 210f;
	private float previousHeight;

	private bool proceed;
	
	/// <summary>
	/// Coroutine wrapper for callers that want to yield until the window has closed: the callback
	/// only flips a captured flag, and WaitWhile polls it each frame.
	/// </summary>
	public IEnumerator ShowCoroutine(string titleId, string[] messageIds, string[] imageIds)
	{
		bool waiting = true;
		Show(titleId, messageIds, imageIds, "Proceed", delegate ()
		{
			waiting = false;
		});
		yield return new WaitWhile(() => waiting);
	}

	public void ShowSingle(string titleId, string messageId, string imageId, Action callback = null)
	{
		Show(titleId, new string[] { messageId }, new string[] { imageId }, "Proceed", callback);
	}

	/// <summary>
	/// Passes an empty title id so Show hides the title, then turns the title back on and sets raw,
	/// unlocalized text; these two steps must follow Show or it would hide them again.
	/// </summary>
	public void ShowSingleWithTitleText(string titleText, string messageId, string imageId, string proceedButtonTextId, Action callback)
	{
		Show("", new string[] { messageId }, new string[] { imageId }, proceedButtonTextId, callback);
		TitleRoot.SetActive(true);
		Title.text = titleText;
	}

	/// <summary>
	/// imageIds[0] is read unconditionally and each later page reads imageIds at the same index as
	/// messageIds, so both arrays need at least one entry and imageIds at least as many entries as
	/// messageIds.
	/// </summary>
	public void Show(string titleId, string[] messageIds, string[] imageIds, string proceedButtonTextId, Action callback)
	{
		Open();
		ProceedButtonText.SetId(proceedButtonTextId);
		this.messageIds = messageIds;
		this.imageIds = imageIds;
		this.callback = callback;

		TitleRoot.SetActive(!string.IsNullOrWhiteSpace(titleId));
		if (!string.IsNullOrWhiteSpace(titleId))
		{
			Title.text = TextDatabase.Localize(titleId, true);
		}

		// The paging coroutine always starts on Image1; FadeTo then alternates between the two
		// images.
		currentImage = Image1;
		StartCoroutine(ShowCoroutine());
	}

	private IEnumerator ShowCoroutine()
	{
		Image1.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Messages, imageIds[0]);
		Image1.color = new Color(1, 1, 1, 1);
		Image2.color = new Color(1, 1, 1, 0);
		int index = 0;

		SetText(index);
		// previousHeight starts at 0, so a blend of 1 snaps straight to the first page's height
		// instead of animating from zero.
		SetTextHeight(1f); 
		
		while (true)
		{
			// The flag is cleared before each wait, so presses that arrive during a fade are
			// discarded rather than skipping the next page.
			proceed = false;
			while (!proceed)
			{				
				yield return null;
			}
			// Pre-increment: with 3 messages, proceeding on page index 2 makes index 3, which ends
			// the loop and closes the window.
			if (++index >= messageIds.Length)
			{
				break;
			}
			yield return FadeTo(index);
		}

		Close();
	}

	/// <summary>
	/// time runs from 0 to 1 over FadeDuration seconds. The images cross-fade linearly across the
	/// whole span. The text fades out in the first half (alpha 1 - 2t, so 0.5 at t = 0.25), and in
	/// the second half it fades back in with the new content (blend 0.5 at t = 0.75).
	/// </summary>
	private IEnumerator FadeTo(int index)
	{		
		Image nextImage = currentImage == Image1 ? Image2 : Image1;
		// Placing the incoming image directly after the current one in sibling order draws it on
		// top while it fades in.
		nextImage.transform.SetSiblingIndex(currentImage.transform.GetSiblingIndex() + 1);
		nextImage.color = new Color(1, 1, 1, 0);
		nextImage.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Messages, imageIds[index]);
		
		float time = 0f;
		bool textSet = false; // Set the text halfway through fading out the original text, then fade in the new text on the same transition

		while (time < 1f)
		{
			time += Time.deltaTime / FadeDuration;
			currentImage.color = new Color(1, 1, 1, 1f - time);
			nextImage.color = new Color(1, 1, 1, time);
			if(time < 0.5f)
			{
				Text.color = new Color(0f, 0f, 0f, 1f - time * 2);
			}
			else
			{
				if (!textSet)
				{
					SetText(index);
					textSet = true;
				}				
				float blend = (time - 0.5f) * 2;
				SetTextHeight(blend);
				Text.color = new Color(0f, 0f, 0f, blend);
			}
			yield return null;
		}

		// The last frame can push time past 1, so the final colours and height are set exactly
		// here.
		Text.color = new Color(0f, 0f, 0f, 1f);
		SetTextHeight(1f);
		currentImage.color = new Color(1, 1, 1, 0);
		currentImage = nextImage;
	}

	private void SetText(int index)
	{
		Text.text = TextDatabase.Localize(messageIds[index], true);
		// Rebuilds the text mesh now so that preferredHeight, read by SetTextHeight in the same
		// frame, reflects the new string.
		Text.ForceMeshUpdate();
	}

	/// <summary>
	/// The target height is the text's preferred height plus 210 of padding, capped at 470: a
	/// preferred height of 150 gives 360, and 300 gives 510, which is clamped to 470. The target is
	/// only stored as the new start height when blend reaches exactly 1, so partial blends always
	/// interpolate from the previous page's height.
	/// </summary>
	private void SetTextHeight(float blend)
	{
		float height = Text.preferredHeight + messagePadding;
		height = Mathf.Clamp(height, 0f, 470f);

		TextLayout.preferredHeight = Mathf.Lerp(previousHeight, height, blend);
		if (blend == 1)
		{
			previousHeight = height;
		}
	}

	public void Proceed()
	{
		proceed = true;
	}

	/// <summary>
	/// Nulling the callback after invoking it keeps it from running again on a later close.
	/// </summary>
	protected override void OnClose()
	{
		Image2.sprite = Image1.sprite = null;

		callback?.Invoke();
		callback = null;
	}
}
