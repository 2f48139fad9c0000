/*
 * Opens the pause menu when no fade, splash screen or already visible pause menu blocks it. Each
 * frame it also resizes its input icon for the current controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseButton : NoFocusButton
{
	[SerializeField]
	private RectTransform InputIconRect;

	[SerializeField]
	private LayoutElement InputIconElement;

	[SerializeField]
	private VerticalLayoutGroup Layout;

	private const int normalSize = 50;

	private const int ps4Size = 70;

	protected override void OnClick()
	{
		// Every condition must hold, including that the PauseMenu window is loaded; otherwise the
		// click is ignored.
		if (!ScreenFade.IsFading && !PauseMenu.IsVisible && !GameSplashScreen.SplashVisible && TacticsScreenUI.PauseMenuCanBeShown && BaseWindowSingleton<PauseMenu>.IsLoaded)
		{
			BaseWindowSingleton<PauseMenu>.Instance.Open();
		}
	}

	private void LateUpdate()
	{
		// A PlayStation controller gets a 70-unit icon with spacing 10, and other gamepads get 50
		// with no spacing. With mouse and keyboard, the last sizes set are kept.
		if (InputManager.CurrentDevice == InputDevices.PlayStationController)
		{
			InputIconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 70f);
			InputIconElement.preferredWidth = 70f;
			InputIconElement.preferredHeight = 70f;
			Layout.spacing = 10f;
		}
		else if (InputManager.UsingGamepad)
		{
			InputIconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 50f);
			InputIconElement.preferredWidth = 50f;
			InputIconElement.preferredHeight = 50f;
			Layout.spacing = 0f;
		}
	}
}
