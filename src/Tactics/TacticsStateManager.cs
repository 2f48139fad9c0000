/*
 * Connects the running Battle to the save system during tactics. It decides when saving and
 * loading are allowed, opens the save window on F2/F3 or ShowSaveLoad, writes slots with a small
 * screenshot, loads slots behind a screen fade, and makes save-and-exit and in-memory secret
 * snapshots. The static members route to whichever instance last called Initialize; before that
 * they do nothing, report false, or call back with false. The screenshot render texture is created
 * on first use and kept until DestroyAssets.
 */
using System;
using UnityEngine;

public class TacticsStateManager
{
	static TacticsStateManager instance;

	Battle battle;
	RenderTexture screenshotRT;
	/// <summary>
	/// Size of the save slot thumbnail, used for both the render texture and the read-back texture.
	/// </summary>
	Vector2Int screenshotResolution = new Vector2Int(259, 145);
	Camera screenshotCamera;

	public static bool CanSaveLoad
	{
		get { return instance != null && instance.CanDoSaveLoad; }
	}

	bool CanDoSaveLoad
	{
		get
		{
			// Checks run from coarse to fine: save system idle, battle ready and playing, not
			// CharacterSelect, and not horde mode.
			if (GameSaveManager.IsBusy)
				return false;

			if (battle == null || Battle.IsInTacticsMode == false || Battle.Playing == false || battle.Initialized == false)
				return false;

			if (GameManager.State.Tactics.Location == RiptonMapLocations.CharacterSelect)
				return false;

			if (battle.Mission.IsHordeMode)
				return false;

			// During the enemy turn, saving and loading wait only for the enemy phase to finish
			// preparing.
			if (battle.PhaseController.CurrentSide == TeamSide.Enemy)
				return battle.PhaseController.EnemyPhase.IsPrepairing == false;

			// On the player's turn, a unit must be selected and the board must be idle: no action
			// running, no modal UI, no area targeting, no disabled input and no dispatch message
			// open.
			if (battle.PhaseController.PlayerPhase.AnyUnitExecutingAction || battle.PhaseController.PlayerPhase.SelectedUnit == null || battle.TacticsUI.ModalUIVisible ||
				battle.InputManager.IsDoingAreaAction || battle.InputManager.InputDisabled || BaseWindowSingleton<DispatchMessageWindow>.AnyIsOpen)
				return false;

			return battle.PhaseController.PlayerPhase.IsPrepairing == false;
		}
	}

	public static bool CanSave
	{
		get { return instance != null && instance.CanDoSave; }
	}

	public bool CanDoSave
	{
		get
		{
			// A negative SavePoints count fails the > 0 test, so unlimited saving relies on
			// HasUnlimitedSavePoints.
			return battle.PhaseController.CurrentSide == TeamSide.Player && battle.InputManager.InputDisabled == false && 
				battle.PhaseController.PlayerPhase.IsPrepairing == false && (GameManager.State.Tactics.SavePoints > 0 || GameManager.State.HasUnlimitedSavePoints);
		}
	}
	
	public void Initialize(Battle battle)
	{
		this.battle = battle;
		instance = this;
	}

	public void Update()
	{
		// Either key opens the same save/load window, but only when no other window is open.
		if (Input.GetKeyUp(KeyCode.F2) || Input.GetKeyUp(KeyCode.F3))
		{
			if (CanSaveLoad && WindowManager.AnyWindowOpen == false)
				SaveLoad();
		}
	}

	public static void ShowSaveLoad()
	{
		if (instance != null)
			instance.SaveLoad();
	}

	public static void DoSaveAndExit(Action<bool> callback)
	{
		if (instance != null)
			instance.SaveAndExit(callback);
		else
			callback(false);
	}

	public static void MakeASecretSave()
	{
		if (instance == null) return;

		// The snapshot is kept in memory only: it spends no save point and is not written to disk
		// here. SecretSave is also excluded from XML.
		TacticsSaveState slot = new TacticsSaveState();
		slot.TimeTicks = DateTime.Now.ToFileTimeUtc();

		instance.battle.SaveState(slot);
		GameManager.State.Tactics.SecretSave = slot;

		GC.Collect();
	}

	public void DestroyAssets()
	{
		if (screenshotRT != null)
		{
			UnityEngine.Object.Destroy(screenshotRT);
			screenshotRT = null;
		}
	}

	void SaveLoad()
	{
		BaseWindowSingleton<TacticsSaveWindow>.Instance.Show(battle, Save, Load);
	}

	void SaveAndExit(Action<bool> callback)
	{
		TacticsSaveState slot = new TacticsSaveState();
		slot.TimeTicks = DateTime.Now.ToFileTimeUtc();

		battle.SaveState(slot);
		// Saves with no screenshot and passes the caller's callback through, so the caller learns
		// whether the write succeeded.
		GameSaveManager.SaveGame(slot, null, true, false, callback);
		GC.Collect();
	}

	Tuple<TacticsSaveState, Texture2D> Save()
	{
		// A save point is spent before the battle is captured.
		TacticsSaveState tacticsSave = GameManager.State.Tactics.AddNewSaveSlot();

		battle.SaveState(tacticsSave);
		Texture2D screenshot = GetScreenshot();
		// The write result is ignored here; the slot and screenshot are returned so the save
		// window can show them at once.
		GameSaveManager.SaveGame(tacticsSave, screenshot, false, false, success => { });
		GC.Collect();

		return new Tuple<TacticsSaveState, Texture2D>(tacticsSave, screenshot);
	}

	void Load(TacticsLazyLoader slot)
	{
		// The nested callbacks fix the order: fade out, load the slot, apply it to the battle,
		// then fade in.
		ScreenFade.FadeOut(() =>
		{
			GameSaveManager.GameSave.LoadTacticsState(slot, (tacticsState) =>
			{
				battle.LoadFromSavedState(tacticsState);
				ScreenFade.FadeIn();
			});
		});
	}

	Texture2D GetScreenshot()
	{
		// ReadPixels copies from RenderTexture.active, so the previous active texture is kept here
		// and restored at the end.
		RenderTexture active = RenderTexture.active;

		Camera cam = battle.CameraController.GameCamera;
		
		OffscreenCamera offscreenCam = cam.GetComponent<OffscreenCamera>();
		// The OffscreenCamera component is switched off for this render and back on afterwards.
		if (offscreenCam) offscreenCam.enabled = false;

		if (screenshotRT == null)
		{
			Debug.Log("Creating a render texture for save slot screenshot");
			// 16-bit depth buffer. The texture is reused across saves, while a new Texture2D is
			// made for each call and belongs to the caller.
			screenshotRT = new RenderTexture(screenshotResolution.x, screenshotResolution.y, 16);
		}

		RenderTexture.active = screenshotRT;

		cam.targetTexture = screenshotRT;
		cam.Render();
		cam.targetTexture = null;

		Texture2D texture = new Texture2D(screenshotResolution.x, screenshotResolution.y);
		texture.ReadPixels(new Rect(0, 0, screenshotResolution.x, screenshotResolution.y), 0, 0);
		texture.Apply();
		
		if (offscreenCam) offscreenCam.enabled = true;
		RenderTexture.active = active;

		return texture;
	}


	Texture2D GetScreenshotOSX()
	{
		RenderTexture active = RenderTexture.active;

		Camera cam = battle.CameraController.GameCamera;

		OffscreenCamera offscreenCam = cam.GetComponent<OffscreenCamera>();
		if (offscreenCam) offscreenCam.enabled = false;

		if (screenshotRT == null)
		{
			Debug.Log("Creating a render texture for save slot screenshot");
			screenshotRT = new RenderTexture(screenshotResolution.x, screenshotResolution.y, 16);
		}

		// The hidden child camera is created once and follows the game camera; it copies size,
		// culling mask and depth and uses an opaque black background.
		if (screenshotCamera == null)
		{
			// Create screenshot camera
			GameObject go = new GameObject("ScreenshotCamera");
			// DontSave keeps the helper object out of saved scenes.
			go.hideFlags = HideFlags.DontSave;
			go.transform.SetParent(cam.transform, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			screenshotCamera = go.AddComponent<Camera>();
			screenshotCamera.orthographicSize = cam.orthographicSize;
			screenshotCamera.cullingMask = cam.cullingMask;
			// This controls the screenshot background color
			screenshotCamera.clearFlags = CameraClearFlags.SolidColor;
			screenshotCamera.backgroundColor = new Color(0, 0, 0, 1);
			screenshotCamera.depth = cam.depth;
			screenshotCamera.allowMSAA = false;
			screenshotCamera.useOcclusionCulling = false;
			screenshotCamera.allowHDR = true;
			// Kept disabled so it renders only through the explicit Render call below.
			screenshotCamera.enabled = false;

		}
		// Only orthographic is resynced on each call; the other settings are copied at creation
		// only.
		screenshotCamera.orthographic = cam.orthographic;

		RenderTexture.active = screenshotCamera.targetTexture = screenshotRT;
		screenshotCamera.Render();
		screenshotCamera.targetTexture = null;

		Texture2D texture = new Texture2D(screenshotResolution.x, screenshotResolution.y);
		texture.ReadPixels(new Rect(0, 0, screenshotResolution.x, screenshotResolution.y), 0, 0);
		texture.Apply();

		if (offscreenCam) offscreenCam.enabled = true;
		RenderTexture.active = active;

		return texture;
	}
}
