/*
 * Tutorial window that splits a localized sentence at its "{0}" marker into Text1 and Text2. It
 * resizes Icon to 40 units high every frame and calls the stored callback once on close.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivesTutorialWindow : BaseWindowSingleton<ObjectivesTutorialWindow>
{
	[SerializeField]
	private TextMeshProUGUI Text1;

	[SerializeField]
	private TextMeshProUGUI Text2;

	[SerializeField]
	private Image Icon;

	[SerializeField]
	private LayoutElement Layout;

	private Action callback;

	public void Show(Action callback)
	{
		string[] textParts = TextDatabase.Localize("Tutorial_MissionObjectives").Split(new string[1]
		{
			"{0}"
		}, StringSplitOptions.RemoveEmptyEntries);
		// Example: "A {0} B" gives "A" and "B" after trimming. "{0} B" leaves one part, which goes
		// to Text2 because the string starts with a brace. With no parts at all, the labels keep
		// their previous text.
		if (textParts.Length >= 2)
		{
			Text1.text = textParts[0].Trim();
			Text2.text = textParts[1].Trim();
		}
		else if (textParts.Length == 1)
		{
			if (TextDatabase.Localize("Tutorial_MissionObjectives").IndexOf("{") == 0)
			{
				Text1.text = "";
				Text2.text = textParts[0].Trim();
			}
			else
			{
				Text1.text = textParts[0].Trim();
				Text2.text = "";
			}
		}
		this.callback = callback;
		Open();
	}

	protected override void Update()
	{
		Rect rect = Icon.sprite.rect;
		float width = rect.width;
		float height = rect.height;
		// The aspect ratio is kept: an 80 by 20 sprite becomes 160 by 40.
		width *= 40f / height;
		height = 40f;
		Layout.preferredWidth = width;
		Layout.preferredHeight = height;
	}

	protected override void OnClose()
	{
		if (callback != null)
		{
			callback();
		}
		callback = null;
	}
}
