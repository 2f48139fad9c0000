/*
 * Checks that the device used last sets the game's input state: InputManager.CurrentDevice, hint
 * objects, input icons, the cursor and pad vibration. Every press goes through Rewired's player 0,
 * and Press holds a button for five frames before releasing it, either on a given virtual joystick
 * or with no controller. The tests connect joysticks by name and disconnect them in finally
 * blocks. The last test adds a back button to the options window and closes that window with
 * Cancel and with Submit.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputTests : GameTest
{
	/// <summary>
	/// Static, so it is read once for the class, and every press in these tests goes through player
	/// 0.
	/// </summary>
	private static readonly Player player = ReInput.players.GetPlayer(0);

	// Presses an action through a controller for a few frames, then releases it.
	private static void Press(InputActions action, Controller controller = null)
	{
		// With no controller the press counts as mouse and keyboard, as the first test checks
		// after its pad press.
		player.SetButton((int)action, true, controller);
		EnginePlayer.Step(5);
		player.SetButton((int)action, false, controller);
		// One more frame after the release lets the game process the button going up.
		EnginePlayer.Step();
	}

	[Fact]
	public void TheDeviceLastUsedSetsTheHintsTheIconsTheCursorAndVibrationReachesThePad()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameObject hints = new GameObject("Hints"), padHint = new GameObject("PadHint"), keyHint = new GameObject("KeyHint");
		// The components are added while hints is inactive, and their private fields are set
		// before it becomes active.
		hints.SetActive(false);
		Set(hints.AddComponent<ShowIfGamepadInput>(), "Target", padHint);
		Set(hints.AddComponent<ShowIfMouseKeyboard>(), "Target", keyHint);
		Image image = hints.AddComponent<Image>();
		InputIcon icon = hints.AddComponent<InputIcon>();
		Set(icon, "Image", image);
		Set(icon, "Action", InputActions.Cancel);
		hints.SetActive(true);
		// The cursor is made visible first, so the test can see the pad press hide it.
		Cursor.visible = true;
		Joystick pad = ReInput.ConnectJoystick("XInput Gamepad");
		try
		{
			Press(InputActions.ShowDetails, pad);
			Assert.Equal(InputDevices.XboxController, InputManager.CurrentDevice);
			Assert.True(padHint.activeSelf);
			Assert.False(keyHint.activeSelf);
			Assert.Equal("XboxControllerCancel", image.sprite.name);
			Assert.True(image.enabled);
			Assert.False(Cursor.visible);

			// BigHit drives both pad motors above 0.9 on the next frame.
			VibrationManager.PlayVibration(VibrationTypes.BigHit);
			EnginePlayer.Step();
			Assert.True(pad.leftMotorLevel > 0.9f && pad.rightMotorLevel > 0.9f);
			// The left motor must then fall back to exactly zero within 30 frames.
			Assert.True(EnginePlayer.RunUntil(() => pad.leftMotorLevel == 0f, 30));

			Press(InputActions.ShowDetails);
			Assert.Equal(InputDevices.MouseAndKeyboard, InputManager.CurrentDevice);
			Assert.False(padHint.activeSelf);
			Assert.True(keyHint.activeSelf);
			Assert.Equal("MouseAndKeyboardCancel", image.sprite.name);
			// With mouse and keyboard the Cancel icon switches sprite, but the image is hidden.
			Assert.False(image.enabled);
		}
		finally
		{
			ReInput.DisconnectJoystick(pad);
		}
	}

	[Fact]
	public void APadOfUnknownMakeIsLeftOutAndADualShockIsAPlayStationController()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		Joystick unknown = ReInput.ConnectJoystick("Generic USB Joystick");
		Joystick dualShock = ReInput.ConnectJoystick("Sony DualShock 4");
		try
		{
			// A pad whose make is not known leaves the device on mouse and keyboard and is not
			// assigned to player 0.
			Press(InputActions.ShowDetails, unknown);
			Assert.Equal(InputDevices.MouseAndKeyboard, InputManager.CurrentDevice);
			Assert.DoesNotContain(unknown, player.controllers.Joysticks);

			Press(InputActions.ShowDetails, dualShock);
			Assert.Equal(InputDevices.PlayStationController, InputManager.CurrentDevice);
			// A DualShock is taken as a PlayStation controller, and its joystick id becomes the
			// gamepad id.
			Assert.Equal(dualShock.id, InputManager.GamepadId);
		}
		finally
		{
			ReInput.DisconnectJoystick(unknown);
			ReInput.DisconnectJoystick(dualShock);
			// Runs after both pads are gone, so the device ends up back on mouse and keyboard.
			Press(InputActions.ShowDetails);
		}
	}

	// A back button of the options, as its prefab has it: Cancel clicks it while its window has the focus.
	[Fact]
	public void BackClosesTheFocusedWindowAndSubmitPressesItsSelectedButton()
	{
		EnginePlayer.LoadScene(0);
		MainMenu menu = WaitMainMenu();
		menu.ShowOptions();
		OptionsMenu options = BaseWindowSingleton<OptionsMenu>.Instance;
		WaitOpen(options);
		GameObject back = new GameObject("Back");
		back.SetActive(false);
		// Parented to the options window, so its Cancel action applies while that window has the
		// focus.
		back.transform.SetParent(options.transform);
		Button button = back.AddComponent<Button>();
		button.onClick.AddListener(options.Close);
		Set(back.AddComponent<UIButtonActionActivator>(), "Actions", new[] { InputActions.Cancel });
		back.SetActive(true);

		Press(InputActions.Cancel);
		Assert.True(EnginePlayer.RunUntil(() => !options.IsOpen, 60));

		menu.ShowOptions();
		WaitOpen(options);
		// Selecting the back button lets Submit press it, which closes the window through the same
		// listener.
		EventSystem.current.SetSelectedGameObject(back);
		Press(InputActions.Submit);
		Assert.True(EnginePlayer.RunUntil(() => !options.IsOpen, 60));
	}
}
