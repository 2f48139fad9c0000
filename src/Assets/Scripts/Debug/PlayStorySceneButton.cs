/*
 * Fills a legacy dropdown with every story scene id at start. A click hides the debug overlay,
 * plays the selected scene and fades the screen in when the scene finishes.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayStorySceneButton : NoFocusButton
{
	[UnityEngine.SerializeField] private Dropdown DropDown;

	private void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		DropDown.ClearOptions();

		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

		foreach (string item in StorySceneDatabase.Instance.GetAllStorySceneIds())
		{
			Dropdown.OptionData datum = new Dropdown.OptionData();
			datum.text = item;
			options.Add(datum);
		}

		DropDown.AddOptions(options);
	}

	protected override void OnClick()
	{
		DebugOverlay.Hide();
		StorySceneObjectPlayer.Show(DropDown.options[DropDown.value].text, () => { ScreenFade.FadeIn(); });
	}

	void Update()
	{
		// Treats the dropdown's last child as its open list. If that child has a Canvas, it is put
		// on the Overlay sorting layer each frame.
		var dropDown = DropDown.transform.GetChild(DropDown.transform.childCount - 1).GetComponent<UnityEngine.Canvas>();

		if (dropDown != null)
		{
			dropDown.sortingLayerName = "Overlay";
		}
	}
}
