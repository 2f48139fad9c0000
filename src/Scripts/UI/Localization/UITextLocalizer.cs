/*
 * Fills a TextMeshProUGUI from TextDatabase using a text id, refreshing each time the object is
 * enabled or the id changes.
 */
using UnityEngine;
using TMPro;

public class UITextLocalizer : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Text;

	[SerializeField]
	[InspectorButton("Create Sheet Entry", "CreateSheetEntry", false, 50)]
	private string TextId;

	private void Reset()
	{
		this.Text = GetComponent<TextMeshProUGUI>();
	}

	private void OnEnable()
	{
		this.Localize();
	}

	public void Localize()
	{
		if (Text == null || TextId == null)
		{
			return;
		}

		Text.text = TextDatabase.Localize(TextId, true);
	}

	public void OverrideText(string text)
	{
		// Clearing the id stops Localize, including the call on the next OnEnable, from replacing
		// the custom text.
		TextId = null;

		Text.text = text;
	}

	public void CopyFromOther(UITextLocalizer otherLocalizer, TextMeshProUGUI newText)
	{
		TextId = otherLocalizer.TextId;
		Text = newText;

		this.Localize();
	}

	public void SetId(string id)
	{
		if (TextId == id)
		{
			return;
		}
		TextId = id;
		
		Localize();
	}

	public string GetID()
	{
		return TextId;
	}
}
