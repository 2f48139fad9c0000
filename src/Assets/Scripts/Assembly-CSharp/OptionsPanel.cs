/*
 * Pages through the OptionsGroup list like a carousel, keeping the page counter and current index
 * in step. Apply is routed to the OptionsManager method for the visible page. ShowFirst resets the
 * panel to page 0 after loading settings into the widgets. ShowNext and ShowPrevious wrap around
 * at both ends and are throttled by a real-time timer that Update advances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour
{
	[SerializeField]
	private List<OptionsGroup> Groups;

	[SerializeField]
	private OptionsManager OptionsManager;

	[SerializeField]
	private PageCounter PageCounter;

	[SerializeField]
	private Button ApplyButton;

	private int currentIndex;

	private bool removedGraphics;

	private float timeSinceLastMove = 1f;

	public bool RunningOnConsole
	{
		get
		{
			if (Application.platform != RuntimePlatform.PS4 && Application.platform != RuntimePlatform.Switch && Application.platform != RuntimePlatform.XboxOne)
			{
				return false;
			}
			return true;
		}
	}

	public IEnumerator ShowFirst()
	{
		if (RunningOnConsole)
		{
			ApplyButton.gameObject.SetActive(value: false);
		}
		// On consoles the first group is removed from the list only once per panel. The
		// removedGraphics flag prevents later openings from removing another page.
		if (RunningOnConsole && !removedGraphics)
		{
			removedGraphics = true;
			Groups.RemoveAt(0);
		}
		// Waits ten frames before reading the settings into the widgets.
		for (int i = 0; i < 10; i++)
		{
			yield return null;
		}
		OptionsManager.InitializeSettings();
		for (int j = 0; j < Groups.Count; j++)
		{
			if (j == 0)
			{
				Groups[j].Show();
			}
			else
			{
				Groups[j].Hide();
			}
		}
		currentIndex = 0;
		PageCounter.SetIndex(currentIndex, Groups.Count);
		// Resetting the timer also means the first page change must wait 0.35 s after opening.
		timeSinceLastMove = 0f;
	}

	public void ShowNext()
	{
		// Moves are ignored until 0.35 s of unscaled time have passed since the previous one.
		if (!(timeSinceLastMove < 0.35f))
		{
			timeSinceLastMove = 0f;
			int previousIndex = currentIndex;
			currentIndex++;
			// Wraps to the first page; for example, with 3 groups index 2 goes to 0.
			if (currentIndex > Groups.Count - 1)
			{
				currentIndex = 0;
			}
			Groups[previousIndex].HideToLeft();
			Groups[currentIndex].ShowFromRight();
			PageCounter.SetIndex(currentIndex, Groups.Count);
			SoundEffectManager.PlaySound("Click");
		}
	}

	public void ShowPrevious()
	{
		if (!(timeSinceLastMove < 0.35f))
		{
			timeSinceLastMove = 0f;
			int previousIndex = currentIndex;
			currentIndex--;
			if (currentIndex < 0)
			{
				currentIndex = Groups.Count - 1;
			}
			Groups[previousIndex].HideToRight();
			Groups[currentIndex].ShowFromLeft();
			PageCounter.SetIndex(currentIndex, Groups.Count);
			SoundEffectManager.PlaySound("Click");
		}
	}

	public void ApplySettings()
	{
		// Index 0 applies graphics, 1 applies audio and 2 applies the other options. Any other
		// index applies nothing.
		if (currentIndex == 0)
		{
			OptionsManager.ApplyGraphicsOptions();
		}
		else if (currentIndex == 1)
		{
			OptionsManager.ApplyAudioOptions();
		}
		else if (currentIndex == 2)
		{
			OptionsManager.ApplyOtherOptions();
		}
	}

	private void Update()
	{
		timeSinceLastMove += Time.unscaledDeltaTime;
	}
}
