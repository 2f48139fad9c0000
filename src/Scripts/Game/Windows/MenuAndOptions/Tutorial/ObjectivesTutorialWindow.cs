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
		string[] array = TextDatabase.Localize("Tutorial_MissionObjectives").Split(new string[1]
		{
			"{0}"
		}, StringSplitOptions.RemoveEmptyEntries);
		if (array.Length >= 2)
		{
			Text1.text = array[0].Trim();
			Text2.text = array[1].Trim();
		}
		else if (array.Length == 1)
		{
			if (TextDatabase.Localize("Tutorial_MissionObjectives").IndexOf("{") == 0)
			{
				Text1.text = "";
				Text2.text = array[0].Trim();
			}
			else
			{
				Text1.text = array[0].Trim();
				Text2.text = "";
			}
		}
		this.callback = callback;
		Open();
	}

	protected override void Update()
	{
		Rect rect = Icon.sprite.rect;
		float num = rect.width;
		float num2 = rect.height;
		num *= 40f / num2;
		num2 = 40f;
		Layout.preferredWidth = num;
		Layout.preferredHeight = num2;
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
