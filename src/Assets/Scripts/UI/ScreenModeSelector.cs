using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Lets the user select the appropriate screen mode.
public class ScreenModeSelector : MonoBehaviour
{
	// Some useful references.
	[SerializeField]
	OptionsList List;

	// If set to true then use fullscreen.
	public bool SelectedFullScreenMode
	{
		get
		{
			// Index 1 is fullscreen and 0 is windowed, so the list entries must be in that order.
			return List.CurrentIndex == 1;
		}
	}

	void OnEnable()
	{
		// Resynced on every enable, so changes made elsewhere show up.
		SetCurrentMode();
	}

	void Start()
	{
		SetCurrentMode();
	}

	// Sets the current fullscreen mode.
	public void SetCurrentMode()
	{
		if (Screen.fullScreen)
		{
			List.CurrentIndex = 1;
		}
		else
		{
			List.CurrentIndex = 0;
		}
	}
}
