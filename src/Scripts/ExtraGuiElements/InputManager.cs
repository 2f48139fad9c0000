/*
 * Wraps Rewired player 0 as a static facade for button, axis and mouse queries, and tracks which
 * kind of device is in use so UI can switch prompts and mouse handling. Awake keeps the first
 * instance, which owns the Rewired UI input module, and destroys later copies. Awake also
 * subscribes to controller connect events. Update polls the last active controller at most every
 * 0.1 s of unscaled time to set CurrentDevice. Static state shared by all calls includes an
 * exclusive focus holder and an exclusive action id, both cleared on every scene load, and the
 * active map category, which enables that category's maps on player 0 and disables the rest.
 * Outside the Windows, macOS and Linux players, gamepads can be locked to the last one used and
 * unlocked again, and keyboard camera keys can be swapped between AZERTY and standard bindings.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.ControllerExtensions;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour
{
	/// <summary>
	/// Set by GetExclusiveFocus; a second claim while one is held is logged as an error but still
	/// replaces the holder. Cleared by ReleaseExclusiveFocus or by any scene load.
	/// </summary>
	public static GameObject ExclusiveFocusHolder { get; private set; }
	public static bool VibrationEnabled {get;set;}
	public static int GamepadId {get;private set;}
	public static ulong GamepadPlatformSpecificId {get;private set;}
	public static int SystemUserId {get;private set;}
	/// <summary>
	/// When set, GetButton, GetButtonDown and GetNegativeButtonDown return false for every other
	/// action; the axis queries ignore it.
	/// </summary>
	private static InputActions? exclusiveActionId;

	public static event Action<int> OnGamepadDisconnected;
	public static event Action<int> OnGamepadConnected;

	[SerializeField]
	bool OverrideCurrentDevice;
	[SerializeField]
	InputDevices DeviceOverride;
	[SerializeField]
	RewiredStandaloneInputModule standaloneInputModule;
	[SerializeField]
	float BaseDPI = 72;
	/// <summary>
	/// Set by the first LockGamepadToLastOneUsed; until then UnlockAllGamepads does nothing.
	/// </summary>
	static bool everLockedGamepadToPlayer;

	/// <summary>
	/// Reads player 0's joystick count live, so it can drop after LockGamepadToLastOneUsed removes
	/// the other pads.
	/// </summary>
	public static int NumAssignedGamepads {get
	{
		return Rewired.ReInput.players.GetPlayer(0).controllers.joystickCount;
	}}

	public static void GetExclusiveFocus(GameObject obj)
	{
		if (ExclusiveFocusHolder != null) {
			Debug.LogError("ExclusiveFocusHolder: " + ExclusiveFocusHolder.name);
		}
		ExclusiveFocusHolder = obj;
	}
	public static void ReleaseExclusiveFocus()
	{
		ExclusiveFocusHolder = null;
	}
	public static void SetExclusiveActionId(InputActions actionId)
	{
		exclusiveActionId = actionId;
	}
	public static void ReleaseExclusiveActionId()
	{
		exclusiveActionId = null;
	}

	static InputManager instance;
	static InputMapCategories currentMapCategory = InputMapCategories.Default;
	/// <summary>
	/// Unchanged values are ignored. If Rewired is not ready, SetMapCategory returns before
	/// storing, so the getter keeps the old category.
	/// </summary>
	public static InputMapCategories CurrentMapCategory { get { return currentMapCategory;} set {
		if (value == currentMapCategory) {
			return;
		}
		SetMapCategory(value);
	}}

	static bool mouseInputAllowed = true;
	/// <summary>
	/// The value is always stored, but it is pushed to the input module only in mouse/keyboard or
	/// touch mode; SetCurrentDeviceToMouseAndKeyboard applies the stored value when switching back
	/// from a gamepad.
	/// </summary>
	public static bool MouseInputAllowed { get { return mouseInputAllowed;} set {
		if (mouseInputAllowed == value) {
			return;
		}
		mouseInputAllowed = value;
		if (CurrentDevice == InputDevices.MouseAndKeyboard ||
		    CurrentDevice == InputDevices.TouchScreen) {
			StandaloneInputModule.allowMouseInput = mouseInputAllowed;
		}
	}}

	// keeps track of whether controllers have been unlocked from the current player
	static bool unlockedAllGamepads = true;
	// keeps track of whether we allow the use of gamepads
	static bool gamepadControlsEnabled = true;

	void Awake()
	{
		// A duplicate manager destroys its own GameObject so the static StandaloneInputModule
		// getter keeps pointing at the first instance's module.
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;

		if (ReInput.isReady) {
			ReInput.ControllerConnectedEvent += OnControllerConnected;
			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
			ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

			// gamepadControlsEnabled is static, so a disable requested earlier is reapplied to the
			// joysticks Rewired reports now.
			if (!gamepadControlsEnabled) {
				DisabledGamepadControl();
			}
		} else {
			Debug.LogError("Rewired input is not initialized!");
		}

		// Setup stuff for desktop platforms
		if (Application.platform == RuntimePlatform.WindowsPlayer ||
		    Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.LinuxPlayer) {
			// Desktop players accept both mouse and touch events, so touch-screen laptops work
			// with either.
			standaloneInputModule.allowMouseInputIfTouchSupported = true;
			standaloneInputModule.allowTouchInput = true;
		}

		// Scene loads clear exclusive focus and the exclusive action id so a holder from the
		// previous scene cannot keep blocking input.
		SceneManager.sceneLoaded += SceneLoaded;
	}
	void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneLoaded;
	}

	void OnControllerPreDisconnect(ControllerStatusChangedEventArgs obj)
	{
		Debug.Log("OnControllerPreDisconnect id: " + obj.controllerId + " type: " + obj.controllerType);
	}
	void OnControllerDisconnected(ControllerStatusChangedEventArgs obj)
	{
		Debug.LogError("OnControllerDisconnected id: " + obj.controllerId + " type: " + obj.controllerType);
		// Only joystick disconnects reach OnGamepadDisconnected, passing Rewired's controller id.
		if (obj.controllerType == ControllerType.Joystick &&
		    OnGamepadDisconnected != null) {
			OnGamepadDisconnected(obj.controllerId);
		}
	}
	void OnControllerConnected(ControllerStatusChangedEventArgs obj)
	{
		Debug.Log("OnControllerConnected id: " + obj.controllerId + " type: " + obj.controllerType);
		// While gamepads are disabled, a newly connected pad is stripped from all players again
		// and no connect event is raised.
		if (!gamepadControlsEnabled) {
			DisabledGamepadControl();
			return;
		}
		if (obj.controllerType == ControllerType.Joystick &&
		    OnGamepadConnected != null) {
			OnGamepadConnected(obj.controllerId);
		}
	}
	void SceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (ExclusiveFocusHolder != null) {
			ReleaseExclusiveFocus();
		}
		ReleaseExclusiveActionId();
	}

	/// <summary>
	/// Picks the starting device by platform: phones start on touch, consoles on their own pad with
	/// mouse input off, and everything else on mouse and keyboard until Update detects otherwise.
	/// </summary>
	void Start()
	{
		FixDragThreshold();
		switch (Application.platform) {
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.Android:
			CurrentDevice = InputDevices.TouchScreen;
			break;
		case RuntimePlatform.PS4:
			CurrentDevice = InputDevices.PlayStationController;
			DisableMouseInput ();
			break;
		case RuntimePlatform.XboxOne:
			CurrentDevice = InputDevices.XboxController;
			DisableMouseInput ();
			break;
		case RuntimePlatform.Switch:
			CurrentDevice = InputDevices.NintendoController;
			DisableMouseInput ();
			break;
		default:
			SetCurrentDeviceToMouseAndKeyboard ();
			break;
		}
	}

	/// <summary>
	/// Scales the EventSystem drag threshold by screen DPI relative to BaseDPI. Example: threshold
	/// 10 at 144 dpi with BaseDPI 72 gives 10 * 144 / 72 = 20 pixels. A dpi of 0 means Unity could
	/// not read it, so the threshold is left alone.
	/// </summary>
	void FixDragThreshold()
	{
		if (EventSystem.current == null) {
			return;
		}
		float dpi = Screen.dpi;
		if (dpi == 0) {
			return;
		}
		int threshold = Mathf.RoundToInt(EventSystem.current.pixelDragThreshold * dpi / BaseDPI);
		Debug.Log("Current Disply DPI: " + dpi);
		Debug.Log("Setting drag threshold to: " + threshold);
		EventSystem.current.pixelDragThreshold = threshold;
	}

	GameObject selectedObject;
	void Update()
	{
		// When a navigation axis passes 0.4 and the selection has moved, a pointer-exit is sent to
		// last frame's selection so its hover state is cleared. Skipped in the Tactics map
		// category.
		if (EventSystem.current != null && currentMapCategory != InputMapCategories.Tactics) {
			if (Mathf.Abs(GetAxisRaw(InputActions.Horizontal)) > 0.4f ||
			    Mathf.Abs(GetAxisRaw(InputActions.Vertical)) > 0.4f) {
				if (selectedObject != null && selectedObject != EventSystem.current.currentSelectedGameObject) {
					var eventSystem = new PointerEventData(EventSystem.current);
					ExecuteEvents.Execute(selectedObject, eventSystem, ExecuteEvents.pointerExitHandler);
				}
			}

			selectedObject = EventSystem.current.currentSelectedGameObject;
		}

		// The inspector override forces the device every frame and bypasses automatic detection.
		if (OverrideCurrentDevice) {
			CurrentDevice = DeviceOverride;
			if (CurrentDevice == InputDevices.MouseAndKeyboard) {
				SetCurrentDeviceToMouseAndKeyboard ();
			} else {
				DisableMouseInput ();
			}
			return;
		}

		UpdateCurrentDevice();
	}

	static float timeSinceLastDeviceUpdate;
	static Vector3 previousMousePosition;
	/// <summary>
	/// Waiting frames record the mouse position, so the movement test on the check frame compares
	/// against the frame just before it. Unscaled time keeps detection running while the game is
	/// paused.
	/// </summary>
	static void UpdateCurrentDevice()
	{
		timeSinceLastDeviceUpdate += Time.unscaledDeltaTime;
		if (timeSinceLastDeviceUpdate < 0.1f) {
			if (Input.mousePresent) {
				previousMousePosition = Input.mousePosition;
			}
			return;
		}
		timeSinceLastDeviceUpdate = 0;
		// don't update if rewired is not initialized yet
		if (!ReInput.isReady) {
			return;
		}
		var lastController = ReInput.controllers.GetLastActiveController();
		if (lastController == null) {
			return;
		}
		if (!lastController.isConnected) {
			return;
		}
		switch (lastController.type) {
		case ControllerType.Keyboard:
			if (CurrentDevice != InputDevices.MouseAndKeyboard) {
				SetCurrentDeviceToMouseAndKeyboard ();
			}
			break;
		// Mouse activity counts only with the left or right button held or a move of more than one
		// pixel since the previous frame, since squared distance > 1 means distance > 1.
		case ControllerType.Mouse:
			if (Input.GetMouseButton(0)
			    || Input.GetMouseButton(1) || Vector3.SqrMagnitude(Input.mousePosition - previousMousePosition) > 1) {
				previousMousePosition = Input.mousePosition;
				SetCurrentDeviceToMouseAndKeyboard ();
			}
			break;
		case ControllerType.Joystick:
			if (gamepadControlsEnabled) {
				// Uses player 0's last active controller; the cast gives null for non-joysticks. A
				// button press or a left-stick (axis pair 0) magnitude over 0.5 switches the
				// device, so small stick drift does not.
				var joystick = ReInput.players.GetPlayer(0).controllers.GetLastActiveController() as Rewired.Joystick;
				if (joystick != null) {
					if (joystick.GetAnyButton()) {
						SetCurrentDeviceByJoystic(joystick);
					} else {
						Vector2 axis = joystick.GetAxis2DRaw(0);
						if (axis != Vector2.zero && Mathf.Abs(axis.magnitude) > 0.5f) {
							SetCurrentDeviceByJoystic(joystick);
						}
					}
				}
			}
			break;
		default:
			break;
		}
	}

	// Gamepad stuff
	public static void Vibrate(float leftMotorValue, float rightMotorValue)
	{
		// When no gamepad is in use or vibration is off, the motors are set to 0 instead of
		// skipping, which stops any running vibration on the last active joystick.
		if (!ReInput.isReady) {
			return;
		}
		if (!UsingGamepad || !VibrationEnabled) {
			leftMotorValue = 0;
			rightMotorValue = 0;
		}
		var controller = ReInput.controllers.GetLastActiveController() as Rewired.Joystick;
		if (controller != null) {
			controller.SetVibration( leftMotorValue, rightMotorValue );
		}
	}
	public static void StopVibration()
	{
		if (!ReInput.isReady) {
			return;
		}
		// Stops every vibration-capable joystick assigned to player 0, not just the last one used.
		foreach (var joystick in ReInput.players.GetPlayer(0).controllers.Joysticks) {
			if (joystick.supportsVibration) {
				joystick.StopVibration ();
			}
		}
	}

	/// <summary>
	/// Written by Start, Update and the device-switching helpers; the UI components read it every
	/// frame.
	/// </summary>
	public static InputDevices CurrentDevice {
		get;
		internal set;
	}

	public static bool UsingGamepad {
		get {
			return CurrentDevice == InputDevices.PlayStationController 
			|| CurrentDevice == InputDevices.XboxController
			|| CurrentDevice == InputDevices.NintendoController;
		}
	}
	/// <summary>
	/// True for touch devices and also for the Nintendo controller.
	/// </summary>
	public static bool HasTouchScreen {
		get {
			return CurrentDevice == InputDevices.TouchScreen
			|| CurrentDevice == InputDevices.NintendoController;
		}
	}

	/// <summary>
	/// No-op on desktop players, when already unlocked, or before any lock has happened. Turns
	/// automatic joystick assignment back on and adds every joystick Rewired knows to player 0.
	/// </summary>
	public static void UnlockAllGamepads()
	{
		if (!ReInput.isReady) {
			return;
		}
		if (Application.platform == RuntimePlatform.WindowsPlayer ||
		    Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.LinuxPlayer) {
			return;
		}
		if (unlockedAllGamepads || !everLockedGamepadToPlayer) {
			return;
		}
		unlockedAllGamepads = true;
		Debug.LogError("UnlockAllGamepads");
		ReInput.configuration.autoAssignJoysticks = true;
		var player = ReInput.players.GetPlayer(0);
		ControllerAssignedToPlayer = false;
		foreach (var controller in ReInput.controllers.Joysticks) {
			player.controllers.AddController(controller, false);
		}
	}
	/// <summary>
	/// Keeps player 0's last active controller, or preferredId when there is none, and removes
	/// every other connected joystick; disconnected ones are left untouched. Example: pads 1 and 3
	/// connected, last active 3: pad 1 is removed, the count is 1 and ControllerAssignedToPlayer
	/// becomes true. With no last active controller and the default -1, every connected pad is
	/// removed and the flag is false. Auto assignment is then turned off so newly connected pads
	/// stay unassigned.
	/// </summary>
	public static void LockGamepadToLastOneUsed(int preferredId = -1)
	{
		if (!ReInput.isReady) {
			return;
		}
		if (Application.platform == RuntimePlatform.WindowsPlayer ||
		    Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.LinuxPlayer) {
			return;
		}
		Debug.LogError ("LockGamepadToLastOneUsed");
		var player = ReInput.players.GetPlayer(0);
		var lastController = player.controllers.GetLastActiveController();
		if (lastController == null) {
			Debug.Log("lastController == null");
		}
		GamepadId = lastController != null ? lastController.id : preferredId;
		Debug.Log ("locking controller to: " + GamepadId);
		int controllersAssignedToPlayer = 0;
		foreach (var controller in ReInput.controllers.Joysticks) {
			if (controller.isConnected) {
				if (controller.id != GamepadId) {
					player.controllers.RemoveController(controller);
				} else {
					controllersAssignedToPlayer++;
				}
			}
		}
		if (controllersAssignedToPlayer > 0) {
			ControllerAssignedToPlayer = true;
		} else {
			ControllerAssignedToPlayer = false;
			Debug.LogError("LockGamepadToLastOneUsed: no controller could be selected.");
		}
		ReInput.configuration.autoAssignJoysticks = false;
		everLockedGamepadToPlayer = true;
		unlockedAllGamepads = false;
		// Re-runs SetMapCategory with the stored category so only that category's maps are enabled
		// on player 0's remaining controllers.
		SetMapCategory(currentMapCategory);
		DoPlatformSpecificTasks();
	}
	public static bool ControllerAssignedToPlayer { get; private set; }

	public static void DisabledGamepadControl()
	{
		// The flag is set before the readiness check so Awake and OnControllerConnected can apply
		// the disable later.
		gamepadControlsEnabled = false;
		if (!ReInput.isReady) {
			return;
		}
		foreach (var joystick in ReInput.controllers.Joysticks) {
			ReInput.controllers.RemoveControllerFromAllPlayers(joystick, true);
		}
		foreach (var controller in ReInput.controllers.CustomControllers) {
			ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
		}
		SetCurrentDeviceToMouseAndKeyboard();
	}

	public static void EnableGamepadControls()
	{
		// Does nothing if already enabled; otherwise it calls ReInput.Reset instead of re-adding
		// controllers one by one.
		if (gamepadControlsEnabled) {
			return;
		}
		gamepadControlsEnabled = true;
		ReInput.Reset();
	}

	// Inputs
	public static bool GetButton(InputActions button)
	{
		// Action ids are the InputActions values cast to int, so the enum must match Rewired's
		// action ids.
		if (exclusiveActionId != null && button != exclusiveActionId) {
			return false;
		}
		if (!ReInput.isReady) {
			return false;
		}
		return ReInput.players.GetPlayer(0).GetButton((int)button);
	}
	public static bool GetButtonDown(InputActions button)
	{
		if (exclusiveActionId != null && button != exclusiveActionId) {
			return false;
		}
		if (!ReInput.isReady) {
			return false;
		}
		return ReInput.players.GetPlayer(0).GetButtonDown((int)button);
	}
	public static bool GetNegativeButtonDown(InputActions button)
	{
		if (exclusiveActionId != null && button != exclusiveActionId) {
			return false;
		}
		if (!ReInput.isReady) {
			return false;
		}
		return ReInput.players.GetPlayer(0).GetNegativeButtonDown((int)button);
	}
	public static float GetAxis(InputActions axis)
	{
		if (!ReInput.isReady) {
			// Before Rewired is ready, this falls back to Unity's legacy axis named after the enum
			// member, which needs an axis of that name in Unity's input settings.
			return Input.GetAxis(axis.ToString());
		}
		return ReInput.players.GetPlayer(0).GetAxis((int)axis);
	}
	public static float GetAxisRaw(InputActions axis)
	{
		if (!ReInput.isReady) {
			return Input.GetAxisRaw(axis.ToString());
		}
		return ReInput.players.GetPlayer(0).GetAxisRaw((int)axis);
	}
	/// <summary>
	/// Builds a -1/0/1 vector from press edges only. Negative is checked after positive, so if both
	/// fire in one frame the negative wins. Example: right pressed this frame and no vertical input
	/// gives (1, 0). Going through GetButtonDown means the exclusive action id applies here.
	/// </summary>
	public static Vector2 GetAxis2DDown()
	{
		if (!ReInput.isReady) {
			return Vector2.zero;
		}
		var axis = Vector2.zero;
		if (InputManager.GetButtonDown(InputActions.Horizontal)) {
			axis.x = 1;
		}
		if (InputManager.GetNegativeButtonDown(InputActions.Horizontal)) {
			axis.x = -1;
		}
		if (InputManager.GetButtonDown(InputActions.Vertical)) {
			axis.y = 1;
		}
		if (InputManager.GetNegativeButtonDown(InputActions.Vertical)) {
			axis.y = -1;
		}
		return axis;
	}
	public static Vector2 GetAxis2D()
	{
		if (!ReInput.isReady) {
			return Vector2.zero;
		}
		// Uses Rewired action names rather than enum ids, and ignores the exclusive action id.
		return ReInput.players.GetPlayer(0).GetAxis2D("Horizontal", "Vertical");
	}
	public static Vector3 GetAcceleration()
	{
		// Only the PlayStation path produces a reading, from the DualShock 4 extension; other
		// devices return zero.
		if (!ReInput.isReady || !UsingGamepad) {
			return Vector3.zero;
		}
		if (CurrentDevice == InputDevices.PlayStationController) {
			return GetDualShockAcceleration();
		}
		if (CurrentDevice == InputDevices.NintendoController) {
			return GetNintendoSwitchAcceleration();
		}
		return Vector3.zero;
	}
	public static bool AnyButtonDown {
		get {
			// Left and right mouse clicks count in addition to Rewired's or Unity's key state.
			bool button = ReInput.isReady ? ReInput.players.GetPlayer(0).GetAnyButtonDown() : Input.anyKeyDown;
			return button
			|| Input.GetMouseButtonDown(0)
			|| Input.GetMouseButtonDown(1);
		}
	}
	public static bool AnyButtonUp {
		get {
			bool button = ReInput.isReady ? ReInput.players.GetPlayer(0).GetAnyButtonUp() : Input.anyKey;
			return  button
			|| Input.GetMouseButtonUp(0)
			|| Input.GetMouseButtonUp(1);
		}
	}
	public static bool AnyButton {
		get {
			bool button = ReInput.isReady ? ReInput.players.GetPlayer(0).GetAnyButton() : Input.anyKey;
			return  button
			|| Input.GetMouseButton(0)
			|| Input.GetMouseButton(1);
		}
	}
	public static Vector3 MousePosition {
		get {
			return Input.mousePosition;
		}
	}
	public static bool GetMouseButton(int button)
	{
		return Input.GetMouseButton(button);
	}
	public static bool GetMouseButtonDown(int button)
	{
		return Input.GetMouseButtonDown(button);
	}

	static Player player0;
	/// <summary>
	/// Caches player 0 on first use and returns null when Rewired is not ready, or when there is no
	/// active controller or it is disconnected.
	/// </summary>
	static Rewired.Controller GetLastController()
	{
		if (!ReInput.isReady) {
			return null;
		}
		if (player0 == null) {
			player0 = Rewired.ReInput.players.GetPlayer(0);
		}
		if (player0 == null) {
			return null;
		}
		var controller = player0.controllers.GetLastActiveController();
		if (controller == null) {
			return null;
		}
		if (!controller.isConnected) {
			return null;
		}
		return controller;
	}
	static void DoPlatformSpecificTasks()
	{
		// With no connected controller, SystemUserId is reset to -1 and the change is logged once;
		// with a controller nothing happens.
		var controller = GetLastController();
		if (controller == null) {
			if (SystemUserId != -1) {
				Debug.LogErrorFormat("Input system user id changed from {0} to {1}", new object[] {SystemUserId, -1});
				SystemUserId = -1;
			}
			return;
		}
	}

	static Vector3 GetNintendoSwitchAcceleration()
	{
		return Vector3.zero;
	}
	static Vector3 GetDualShockAcceleration()
	{
		var controller = GetLastController();
		if (controller == null) {
			return Vector3.zero;
		}
		var extension = controller.GetExtension<IDualShock4Extension>();
		if (extension == null) {
			return Vector3.zero;
		}
		return extension.GetAccelerometerValue();
	}

	static void SetCurrentDeviceToMouseAndKeyboard()
	{
		CustomCursor.MouseInputEnabled();
		CurrentDevice = InputDevices.MouseAndKeyboard;
		// Restores the module's mouse input from the stored MouseInputAllowed flag, which gamepad
		// modes had turned off.
		StandaloneInputModule.allowMouseInput = mouseInputAllowed;
	}
	/// <summary>
	/// Matches the lowercased joystick name: "dualshock" selects PlayStation and "xinput" or "xbox"
	/// selects Xbox. Any other pad is removed from all players and the device falls back to mouse
	/// and keyboard. GamepadId is recorded before the match.
	/// </summary>
	static void SetCurrentDeviceByJoystic(Rewired.Joystick joystick)
	{
		GamepadId = joystick.id;
		string name = joystick.name.ToLower();
		if (name.Contains("dualshock")) {
			DisableMouseInput();
			CurrentDevice = InputDevices.PlayStationController;
		} else if (name.Contains("xinput") || name.Contains("xbox")) {
			DisableMouseInput();
			CurrentDevice = InputDevices.XboxController;
		} else {
			// ignore unknown controllers
			ReInput.controllers.RemoveControllerFromAllPlayers(joystick, true);
			SetCurrentDeviceToMouseAndKeyboard();
		}
		DisableMouseInput();
	}
	/// <summary>
	/// Turns off module mouse input and hides the operating-system cursor.
	/// </summary>
	static void DisableMouseInput()
	{
		CustomCursor.MouseInputDisabled();
		StandaloneInputModule.allowMouseInput = false;
		Cursor.visible = false;
	}

	/// <summary>
	/// For each InputMapCategories value, player 0's maps of that category are enabled if it equals
	/// the selected one and disabled otherwise, so just one category stays active. Example: Tactics
	/// enables the Tactics maps and disables Default. The enum's int values must match Rewired
	/// category ids.
	/// </summary>
	static void SetMapCategory(InputMapCategories value)
	{
		if (!ReInput.isReady) {
			return;
		}

		var player = ReInput.players.GetPlayer(0);
		List<InputMapCategories> categories = InputMapCategoriesExtensions.GetValues();
		int selectedCategory = (int) value;
		for (int i = 0; i < categories.Count; i++) {
			int category = (int) categories[i];
			player.controllers.maps.SetMapsEnabled(selectedCategory == category, category);
		}

		currentMapCategory = value;
	}
	static RewiredStandaloneInputModule StandaloneInputModule {
		get {
			if (instance == null) {
				return null;
			}
			return instance.standaloneInputModule;
		}
	}

	/// <summary>
	/// In keyboard 0's Default map (layout 0), this rebinds the negative side of CameraHorizontal
	/// to Q and the positive side of CameraVertical to Z. SetToStandard puts back A and W.
	/// </summary>
	public static void SetToAzerty()
	{
		if (!ReInput.isReady) {
			return;
		}
		var player = ReInput.players.GetPlayer(0);
		Rewired.Controller controller = player.controllers.GetController(ControllerType.Keyboard, 0);
		ControllerMap map  = player.controllers.maps.GetMap(controller.type, controller.id, (int)InputMapCategories.Default, 0);
		// find all elements that might need to be changed
		foreach(var actionElementMap in GetElements(map, InputActions.CameraHorizontal, Pole.Negative)) {
			ReplaceElementMap(map, actionElementMap, KeyCode.Q);
		}
		foreach(var actionElementMap in GetElements(map, InputActions.CameraVertical, Pole.Positive)) {
			ReplaceElementMap(map, actionElementMap, KeyCode.Z);
		}
	}
	public static void SetToStandard()
	{
		if (!ReInput.isReady) {
			return;
		}
		var player = ReInput.players.GetPlayer(0);
		Rewired.Controller controller = player.controllers.GetController(ControllerType.Keyboard, 0);
		ControllerMap map  = player.controllers.maps.GetMap(controller.type, controller.id, (int)InputMapCategories.Default, 0);
		// find all elements that might need to be changed back
		foreach(var actionElementMap in GetElements(map, InputActions.CameraHorizontal, Pole.Negative)) {
			ReplaceElementMap(map, actionElementMap, KeyCode.A);
		}
		foreach(var actionElementMap in GetElements(map, InputActions.CameraVertical, Pole.Positive)) {
			ReplaceElementMap(map, actionElementMap, KeyCode.W);
		}
	}

	/// <summary>
	/// Matches are copied into a new list, so callers edit the map only after enumerating it has
	/// finished.
	/// </summary>
	static List<ActionElementMap> GetElements(ControllerMap controllerMap, InputActions action, Pole axisContribution)
	{
		List<ActionElementMap> output = new List<ActionElementMap>();
		foreach(var actionElementMap in controllerMap.ElementMapsWithAction((int) action))
		{
			if (actionElementMap.axisContribution == axisContribution) {
				output.Add(actionElementMap);
			}
		}
		return output;
	}
	/// <summary>
	/// The assignment keeps the old entry's action, pole, range and element map id, so that entry
	/// is the one replaced with a raw key binding.
	/// </summary>
	static void ReplaceElementMap(ControllerMap controllerMap, ActionElementMap oldItem, KeyCode key)
	{
		// data that is going to be copied
		var ea = new ElementAssignment();
		ea.actionId = oldItem.actionId;
		ea.axisContribution = oldItem.axisContribution;
		ea.axisRange = oldItem.axisRange;
		ea.elementIdentifierId = oldItem.elementIdentifierId;
		ea.elementMapId = oldItem.id;
		ea.type = ElementAssignmentType.RawKey;
		ea.keyboardKey = key;

		// replace the element with another one with different data
		controllerMap.ReplaceOrCreateElementMap(ea);
	}
}
/// <summary>
/// Builds the enum value list on the first call and returns that same list instance afterwards, so
/// any change a caller makes to it would also be seen by SetMapCategory.
/// </summary>
public static class InputMapCategoriesExtensions
{
	static List<InputMapCategories> values = null;
	public static List <InputMapCategories> GetValues()
	{
		if (values != null) {
			return values;
		}
		values = new List<InputMapCategories>();
		foreach(InputMapCategories category in System.Enum.GetValues(typeof(InputMapCategories))) {
			values.Add(category);
		}
		return values;
	}
}
