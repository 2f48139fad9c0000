/*
 * A static registry of open windows and priority focus groups that decides the game pause state,
 * the camera blur flags and which focus group holds focus. Windows enter through
 * OnFocusGroupOpened and leave through OnFocusGroupClosed. The first such call creates a
 * persistent GameObject whose Update clears the closing and opening markers once their transitions
 * finish and refreshes blur every frame. Full-screen windows hide the other canvases and restore
 * them on close, and scene unloads remove destroyed entries from each list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class WindowManager : MonoBehaviour
{
	private static GameObject instance;
	private static List<BaseWindow> openWindows = new List<BaseWindow>(10);
	private static List<BaseWindow> overlayWindows = new List<BaseWindow>(10);
	private static List<BaseWindow> extraLayerWindows = new List<BaseWindow>();
	private static List<Canvas> disabledCanvases = new List<Canvas>();
	private static List<PriorityFocusGroup> focusGroups = new List<PriorityFocusGroup>();

	public static BaseWindow TopMostWindow
	{
		get
		{
			if (openWindows.Count == 0)
			{
				return null;
			}

			// The most recently opened window is last in the list.
			return openWindows[openWindows.Count - 1];
		}
	}

	public static BaseWindow LastWindowClosing { get; private set; }
	public static BaseWindow NewWindowOpening { get; private set; }

	public static bool AnyWindowOpen
	{
		get
		{
			// Stays true while the last window closed is still transitioning out.
			return ScreenFade.FullscreenMessageVisible || openWindows.Count > 0 || LastWindowClosing != null;
		}
	}

	public static bool IsFullScreenWindowOpened { get; private set; }

	private static void OnWindowOpened(BaseWindow window)
	{
		WindowManager.Initialize();
		NewWindowOpening = window;

		// Reopening a window that is still closing cancels its closing state.
		if (LastWindowClosing == window)
		{
			LastWindowClosing = null;
		}

		if (!openWindows.Contains(window))
		{
			openWindows.Add(window);
			WindowManager.UpdateGamePause();
		}

		if (window.Layer == WindowsLayers.Overlay || window.Layer == WindowsLayers.OverlayTop)
		{
			if (!overlayWindows.Contains(window))
			{
				overlayWindows.Add(window);
			}
		}
		else if (window.Layer == WindowsLayers.ExtraLayer)
		{
			if (!extraLayerWindows.Contains(window))
			{
				extraLayerWindows.Add(window);
			}
		}
	}

	private static void OnWindowClosed(BaseWindow window)
	{
		WindowManager.Initialize();
		if (NewWindowOpening == window)
		{
			NewWindowOpening = null;
		}

		LastWindowClosing = window;

		openWindows.Remove(window);

		if (window.Layer == WindowsLayers.Overlay || window.Layer == WindowsLayers.OverlayTop)
		{
			overlayWindows.Remove(window);
		}
		else if (window.Layer == WindowsLayers.ExtraLayer)
		{
			extraLayerWindows.Remove(window);
		}

		WindowManager.UpdateGamePause();
	}

	public static void OnFullScreenWindowOpened(BaseWindow window)
	{
		IsFullScreenWindowOpened = true;

		Canvas windowCanvas = window.GetComponentInParent<Canvas>();

		Canvas[] allCanvases = Object.FindObjectsOfType<Canvas>();
		foreach (Canvas canvas in allCanvases)
		{
			if (canvas != windowCanvas && !canvas.CompareTag("VisibleOnFullscreen"))
			{
				canvas.enabled = false;
				disabledCanvases.Add(canvas);
			}
		}
	}

	public static void OnFullScreenWindowClosed(BaseWindow window)
	{
		IsFullScreenWindowOpened = false;

		foreach (Canvas canvas in disabledCanvases)
		{
			canvas.enabled = true;
		}

		disabledCanvases.Clear();
	}

	public static void OnFocusGroupOpened(PriorityFocusGroup focusGroup)
	{
		if (!focusGroups.Contains(focusGroup))
		{
			BaseWindow window = focusGroup as BaseWindow;
			if (window != null)
			{
				OnWindowOpened(window);
			}
		}

		// Ties go to the newcomer. With tracked priorities 1 and 2, a new group of priority 2
		// takes focus from all the others, while a new group of priority 1 gets none and leaves
		// the current holder unchanged.
		if (!focusGroups.Exists((f) =>
			{
				return f.Priority > focusGroup.Priority;
			}))
		{
			focusGroups.ForEach((f) =>
				{
					f.ShouldGetFocus = false;
				});

			focusGroup.ShouldGetFocus = true;
		}
		else
		{
			focusGroup.ShouldGetFocus = false;
		}

		if (!focusGroups.Contains(focusGroup))
		{
			focusGroups.Add(focusGroup);
		}

		UpdateGamePause();
	}

	public static void OnFocusGroupClosed(PriorityFocusGroup focusGroup)
	{
		if (focusGroups.Contains(focusGroup))
		{
			BaseWindow window = focusGroup as BaseWindow;
			if (window != null)
			{
				OnWindowClosed(window);
			}
		}

		focusGroup.ShouldGetFocus = false;
		focusGroups.Remove(focusGroup);

		if (focusGroups.Count == 0)
		{
			UpdateGamePause();
			return;
		}

		PriorityFocusGroup top = focusGroups[focusGroups.Count - 1];
		// Picks the highest priority. Scanning from the end and replacing only on a strictly
		// greater value makes ties resolve to the latest added, so [A 2, B 1, C 2] gives C.
		for (int i = focusGroups.Count - 1; i >= 0; i--)
		{
			if (focusGroups[i].Priority > top.Priority)
			{
				top = focusGroups[i];
			}
		}

		top.ShouldGetFocus = true;

		UpdateGamePause();
	}

	private static void Initialize()
	{
		if (instance != null)
		{
			return;
		}

		instance = new GameObject(typeof(WindowManager).Name);
		instance.AddComponent<WindowManager>();
		// Keeps the host and its Update running across scene loads.
		DontDestroyOnLoad(instance);
	}

	private void Awake()
	{
		SceneManager.sceneUnloaded += CleanUp;
	}

	private void Update()
	{
		if (LastWindowClosing != null && LastWindowClosing.CompletelyClosed)
		{
			LastWindowClosing = null;

			UpdateGamePause();
		}

		if (NewWindowOpening != null && NewWindowOpening.CompletelyOpen)
		{
			NewWindowOpening = null;
		}

		UpdateEffect();
	}

	private static void UpdateGamePause()
	{
		bool isPaused = BaseStoryScene.AnyStoryVisible;
		for (int i = 0; i < openWindows.Count; i++)
		{
			if (openWindows[i].StopsTime)
			{
				isPaused = true;
			}
		}

		// A closing window that stops time keeps the game paused until it has fully closed and
		// Update clears LastWindowClosing.
		if (LastWindowClosing != null && LastWindowClosing.StopsTime)
		{
			isPaused = true;
		}

		// Before the game has initialized, the pause state is computed but not applied.
		if (GameManager.GameInitialized)
		{
			GameManager.IsPaused = isPaused;
		}
	}

	private void UpdateEffect()
	{
		// The map blur is dropped while a full-screen window is open, because the other canvases
		// are hidden then.
		CameraBlurController.IsMapUIBlurred = openWindows.Count > 0 && !IsFullScreenWindowOpened;
		CameraBlurController.IsScreenBlurred = overlayWindows.Count > 0;
		CameraBlurController.IsOverlayBlured = extraLayerWindows.Count > 0;
	}

	private void OnDestroy()
	{
		SceneManager.sceneUnloaded -= CleanUp;
	}

	public void CleanUp(Scene scene)
	{
		LastWindowClosing = null;

		// Only destroyed entries are removed; windows that survive the unload stay registered.
		this.RemoveIfNeeded(openWindows);
		IsFullScreenWindowOpened = false;
		this.RemoveIfNeeded(disabledCanvases);
		this.RemoveIfNeeded(overlayWindows);
		this.RemoveIfNeeded(extraLayerWindows);
		this.RemoveIfNeeded(focusGroups);
	}

	private void RemoveIfNeeded<T>(List<T> components) where T : Component
	{
		if (components == null)
		{
			return;
		}

		// Iterates backwards so that removals do not shift elements not yet visited; a destroyed
		// Unity object compares equal to null here.
		for (int i = components.Count - 1; i >= 0; i--)
		{
			if (components[i] == null)
			{
				components.Remove(components[i]);
			}
		}
	}
}
