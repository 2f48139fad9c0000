using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Lets the user select the appropriate resolution.
public class ResolutionSelector : MonoBehaviour
{
	// Some useful references.
	[SerializeField]
	OptionsList List;

	// Avaliable resolutions.
	Resolution[] resolutions;

	public Resolution SelectedResolution
	{
		get
		{
			try
			{
				// An out-of-range index or uninitialized list logs the exception and falls back to
				// the current screen resolution.
				return resolutions[List.CurrentIndex];
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				return Screen.currentResolution;
			}
		}
	}

	// Initializes the resolutions.
	public void InitializeResolutions()
	{
		List.Clear();
		// Only width and height are copied, so Distinct merges modes that differ only by refresh
		// rate.
		resolutions = Screen.resolutions.Select(resolution => new Resolution { width = resolution.width, height = resolution.height }).Distinct().ToArray();
		for (int i = 0; i < resolutions.Length; i++)
		{
			var resolution = resolutions[i];
			List.AddItem(resolution.width + "x" + resolution.height);
		}
	}

	// Sets the current resolution.
	public void SetResolution(int width, int height)
	{
		for (int i = 0; i < resolutions.Length; i++)
		{
			var resolution = resolutions[i];
			if (resolution.width == Screen.width && resolution.height == Screen.height)
			{
				List.CurrentIndex = i;
				return;
			}
		}

		// Couldn't find it. Select the last one.
		List.CurrentIndex = List.Count - 1;
	}
}
