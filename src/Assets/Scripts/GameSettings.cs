/*
 * Holds the player's options, stores them as UTF-16 XML through GameStorageManager, and pushes
 * them into Unity quality settings, audio, language and input. Load clears Current, keeps a
 * one-shot callback and calls Initialize, which asks storage for the bytes. If the file is
 * missing, or the player declines a retry, it builds a default object instead. Command-line and
 * Windows 7 overrides are then applied and Loaded is set before the callback fires. Outside the
 * editor the Apply methods are not called here, so callers must run them. Save refuses to overlap
 * itself: a second request schedules one delayed retry.
 */
using Rewired;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.PostProcessing;

public class GameSettings
{
	public static GameSettings Current { get; private set; }

	public static bool Loaded { get; private set; }

	public int Width { get; set; }
	public int Height { get; set; }
	public bool IsFullScreen { get; set; }

	public int VSync { get; set; }
	public int TextureLOD { get; set; }
	public int FXQuality { get; set; }
	public float SFXVolume
	{
		get { return sfxVolume; }
		// Mathf.Clamp01 keeps each volume in 0..1, so 1.4 is stored as 1 and -0.2 as 0.
		// Deserialized values pass through the same setter.
		set { sfxVolume = Mathf.Clamp01(value); }
	}

	public float MusicVolume
	{
		get { return musicVolume; }
		set { musicVolume = Mathf.Clamp01(value); }
	}

	public float CutscenesVolume
	{
		get { return cutscenesVolume; }
		set { cutscenesVolume = Mathf.Clamp01(value); }
	}

	public SystemLanguage Language
	{
		get { return language; }
		set { language = value; }
	}

	public bool GamepadInput { get; set; }
	public bool Vibration { get; set; }
	public bool GamepadSound { get; set; }
	public bool UseCustomCursor { get; set; }

	public bool CreditsEnabled { get; set; }
	public bool DonePerformaceTest { get; set; }
	public float SafeArea { get; set; }
	public TutorialSettings Tutorial { get; set; } = new TutorialSettings();
	public GameGlobalStats GlobalStats { get; set; } = new GameGlobalStats();

	VideoPlayback video;
	public VideoPlayback Video
	{
		get { return video; }
		set
		{
			// On XboxOne, PS4 and Switch any assignment is dropped. That includes the constructor
			// default and values read back from XML, so the field keeps its initial enum value
			// there.
			if (UnityEngine.Application.platform == RuntimePlatform.XboxOne ||
				UnityEngine.Application.platform == RuntimePlatform.PS4 ||
				UnityEngine.Application.platform == RuntimePlatform.Switch)
			{
				return;
			}

			video = value;
		}
	}

	/// <summary>
	/// XboxOne and Switch use a fixed 0.75 whatever the settings say. Elsewhere FXQuality 0 gives
	/// 0.75, 1 gives 0.85 and any other value gives 1. Before settings exist the result is 1.
	/// </summary>
	public static float ResolutionScale
	{
		get
		{
			if (UnityEngine.Application.platform == RuntimePlatform.XboxOne ||
				UnityEngine.Application.platform == RuntimePlatform.Switch)
			{
				return 0.75f;
			}

			if (Current == null)
				return 1;

			if (Current.FXQuality == 0)
				return 0.75f;

			if (Current.FXQuality == 1)
				return 0.85f;

			return 1;
		}
	}

	public static float TransparentResolutionScale
	{
		get
		{
			if (UnityEngine.Application.platform == RuntimePlatform.Switch)
			{
				return 0.6f;
			}

			return 1;
		}
	}

	float sfxVolume = 1, musicVolume = 1, cutscenesVolume = 1;

	/// <summary>
	/// Field initializers run for every instance, including ones the XmlSerializer creates, so
	/// TextDatabase.Instance must be ready before any GameSettings is built.
	/// </summary>
	SystemLanguage language = TextDatabase.Instance.DefaultLanguage;

	/// <summary>
	/// Cleared just before it is invoked, so a callback that calls Load again stores its own
	/// callback rather than losing it.
	/// </summary>
	static Action reloadCallback;

    public bool AzertyKeyboard
    {
        get { return language == SystemLanguage.French; }
    }

    public static void Load(Action callback)
	{
		reloadCallback = callback;
		// Resetting both flags makes Initialize go back to storage instead of returning early with
		// the old object.
		Current = null;
		Loaded = false;
		Initialize();
	}

	static void Initialize()
	{
		// Settings that are already in memory only get the gamepad override reapplied; nothing is
		// reloaded.
		if (Current != null)
		{
			if (ShouldDisableGamepad())
				Current.GamepadInput = false;

			return;
		}

		if (Loaded)
			return;

		UnityEngine.Debug.Log("Trying to load settings...");
		Load((settings, result) =>
		{
			if (settings != null)
			{
				UnityEngine.Debug.Log("Loaded Settings from file. Language: " + settings.language);
				Current = settings;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Creating new settings object.");

				Current = new GameSettings();
			}

			// The overrides run after loading so that a saved file cannot turn the gamepad back on
			// under -disablegamepad, or leave standard video playback on Windows 7.
			if (ShouldDisableGamepad())
				Current.GamepadInput = false;
			if (ShouldForceSafeVideoPlayback())
				Current.Video = VideoPlayback.Safe;

			if (UnityEngine.Application.isEditor)
			{
				Current.ApplyGraphicsOptions();
				Current.ApplyAudioOptions();
				Current.ApplyOtherOptions();
			}

			// Set before the callback runs, so code inside the callback sees Loaded as true.
			Loaded = true;

			if (reloadCallback != null)
			{
				Action temp = reloadCallback;
				reloadCallback = null;
				temp();
			}
		});
	}

	public GameSettings()
	{
		Width = UnityEngine.Screen.width;
		Height = UnityEngine.Screen.height;
		IsFullScreen = true;
		// FXQuality 2 is the highest tier read by ResolutionScale, ApplyGraphicsOptions and
		// SetTextureLOD.
		FXQuality = 2;
		MusicVolume = 1;
		SFXVolume = 1;
		CutscenesVolume = 1;
		GamepadInput = !ShouldDisableGamepad();
		Video = ShouldForceSafeVideoPlayback() ? VideoPlayback.Safe : VideoPlayback.Standard;
		Vibration = true;
		GamepadSound = true;
		UseCustomCursor = true;
		Language = TextDatabase.Instance.GetPossibleLanguage(UnityEngine.Application.systemLanguage);
		SafeArea = 1.0f;
	}

	public void ApplyGraphicsOptions()
	{
		// Shadows are hard-only on every platform. The consoles get a fixed shadow resolution.
		// Other platforms map FXQuality 2 to High, 1 to Medium and anything else to Low.
		UnityEngine.QualitySettings.shadows = UnityEngine.ShadowQuality.HardOnly;

		if (UnityEngine.Application.platform == RuntimePlatform.PS4 ||
			UnityEngine.Application.platform == RuntimePlatform.XboxOne)
		{
			UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Medium;
		}
		else if (UnityEngine.Application.platform == RuntimePlatform.Switch)
		{
			UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Low;
		}
		else if (FXQuality == 2)
		{
			UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.High;
		}
		else if (FXQuality == 1)
		{
			UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Medium;
		}
		else
		{
			UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.Low;
		}

		// The global FOLIAGE_ANIMATION shader keyword is on for FXQuality 1 and above.
		if (FXQuality > 0)
		{
			UnityEngine.Shader.EnableKeyword("FOLIAGE_ANIMATION");
		}
		else
		{
			UnityEngine.Shader.DisableKeyword("FOLIAGE_ANIMATION");
		}

		if (UnityEngine.Application.isEditor)
		{
			UnityEngine.Application.targetFrameRate = -1; 
			UnityEngine.QualitySettings.vSyncCount = 0;
		}
		else
		{
			// Consoles ignore the stored VSync and overwrite it: 2 in tactics mode, which targets
			// 30 fps, and 1 otherwise, which targets 60 fps. The overwritten value is saved on the
			// next Save.
			if (UnityEngine.Application.platform == RuntimePlatform.Switch ||
				UnityEngine.Application.platform == RuntimePlatform.PS4 ||
				UnityEngine.Application.platform == RuntimePlatform.XboxOne)
			{
				if (Battle.IsInTacticsMode)
				{
					VSync = 2;
				}
				else
				{
					VSync = 1;
				}
			}

			// VSync 0 leaves the frame rate uncapped, 1 caps it at 60, and any other value caps it
			// at 30. The same number is then passed to vSyncCount.
			if (VSync == 0)
			{
				UnityEngine.Application.targetFrameRate = -1;
			}
			else if (VSync == 1)
			{
				UnityEngine.Application.targetFrameRate = 60;
			}
			else
			{
				UnityEngine.Application.targetFrameRate = 30;
			}

			UnityEngine.QualitySettings.vSyncCount = VSync;
		}

		SetTextureLOD();

		// Desktop players apply the stored size through a coroutine. Other platforms instead copy
		// the actual screen size into the settings, so a stored size never changes their display.
		if (UnityEngine.Screen.width != Width ||
			UnityEngine.Screen.height != Height ||
			UnityEngine.Screen.fullScreen != IsFullScreen)
		{
			if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
				UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ||
				UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer)
			{
				CoroutineScheduler.RunCoroutine(SetResolution());
			}
			else
			{
				Width = UnityEngine.Screen.width;
				Height = UnityEngine.Screen.height;
			}
		}

		// Listeners are notified last, after shadows, frame rate and texture limit are in place.
		GraphicsQualityManager.OnGraphicsQualityChanged();
	}

	/// <summary>
	/// masterTextureLimit 0 means full-size textures and 1 means half-size. On desktop players and
	/// the Windows editor, a width above 1920 gives 0, exactly 1920 with FXQuality 2 gives 0, and
	/// anything else gives 1; for example 1920 at FXQuality 1 gives 1. Other platforms except
	/// Switch use 0 only above 1920. Switch keeps its current limit.
	/// </summary>
	void SetTextureLOD()
	{
		RuntimePlatform platform = UnityEngine.Application.platform;
		if (platform == RuntimePlatform.Switch)
			return;

		if (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.LinuxPlayer || platform == RuntimePlatform.WindowsEditor)
		{
			if (UnityEngine.Screen.width >= 1920)
			{
				if (UnityEngine.Screen.width > 1920)
				{
					TextureLOD = 0;
				}
				else if (UnityEngine.Screen.width == 1920 && FXQuality == 2)
				{
					TextureLOD = 0;
				}
				else
				{
					TextureLOD = 1;
				}
			}
			else
			{
				TextureLOD = 1;
			}
		}
		else
		{
			if (UnityEngine.Screen.width > 1920)
			{
				TextureLOD = 0;
			}
			else
			{
				TextureLOD = 1;
			}
		}

		UnityEngine.Debug.LogWarning(string.Format("Setting texture LOD to {0}", TextureLOD));
		UnityEngine.QualitySettings.masterTextureLimit = TextureLOD;
	}

	IEnumerator SetResolution()
	{
		// Waits one frame before changing the resolution.
		yield return null;
		UnityEngine.Screen.SetResolution(Width, Height, IsFullScreen);
		UnityEngine.Canvas.ForceUpdateCanvases();
	}

	public void ApplyAudioOptions()
	{
		AudioManager.ApplySettings(sfxVolume, musicVolume, cutscenesVolume);
	}

	public void ApplyOtherOptions()
	{
		TextDatabase.Instance.ApplyLanguageChange(Language);

		if (GamepadInput)
			InputManager.EnableGamepadControls();
		else
			InputManager.DisabledGamepadControl();
		InputManager.VibrationEnabled = Vibration;
		CustomCursor.SetCustomCursor(UseCustomCursor);
	}

	/// <summary>
	/// One serializer, shared by both saving and loading, covers the public read/write properties,
	/// including the nested Tutorial and GlobalStats objects.
	/// </summary>
	static XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));

	public void Save(Action<StorageResults> callback = null)
	{
		UnityEngine.Debug.Log("GameSettings.Save() " + language);

		// While a save is running, the first extra request schedules one retry via
		// CoroutineScheduler.Invoke with a delay of 15. Any further requests before that retry
		// fires report Success without saving anything.
		if (!saving)
		{
			saving = true;
			ScreenFade.ShowSaveMessage(false);
			SaveInternal(false, result =>
			{
				ScreenFade.HideSaveMessage();
				saving = false;
				if (callback != null) callback(result);
			});
		}
		else
		{
			if (!retryLater)
			{
				retryLater = true;
				CoroutineScheduler.Invoke(() =>
				{
					retryLater = false;
					Save(callback);
				}, 15);
			}
			else
			{
				if (callback != null) callback(StorageResults.Success);
			}
		}
	}

	bool saving;
	bool retryLater;

	/// <summary>
	/// On failure the player sees Retry or Continue. Choice 1 runs again with isRetry true. Any
	/// other choice fades the screen back in and passes the failing result on. A retry that later
	/// succeeds also fades in.
	/// </summary>
	void SaveInternal(bool isRetry, Action<StorageResults> callback)
	{
		Save(isRetry, result =>
		{
			if (result != StorageResults.Success)
			{
				ScreenFade.ShowFullScreenMessage(
					TextDatabase.Localize(UnityEngine.Application.platform == RuntimePlatform.PS4 && result == StorageResults.FileCorrupted ? "SaveErrorMessagePS4" : "SaveErrorMessage", true),
					TextDatabase.Localize("Retry", true), TextDatabase.Localize("ContinueWithoutSave", true),
					choice =>
					{
						ScreenFade.HideFullScreenMessage(() =>
						{
							if (choice == 1)
								SaveInternal(true, callback);
							else
							{
								ScreenFade.FadeIn(null);
								if (callback != null) callback(result);
							}
						});
					});
			}
			else
			{
				if (isRetry)
					ScreenFade.FadeIn(null);

				if (callback != null)
					callback(result);
			}
		});
	}

	/// <summary>
	/// Serializes this object into an in-memory UTF-16 stream and hands the bytes to
	/// GameStorageManager. Exceptions are logged here and not rethrown.
	/// </summary>
	void Save(bool isRetry, Action<StorageResults> callback = null)
	{
		try
		{
			MemoryStream ms = new MemoryStream();
			StreamWriter writer = new StreamWriter(ms, Encoding.Unicode);
			serializer.Serialize(writer, this);
			GameStorageManager.SaveSettings(ms.ToArray(), isRetry, callback);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogError("Error while saving the settings: " + e.Message);
			UnityEngine.Debug.LogError(e.ToString());
		}
	}

	/// <summary>
	/// A missing file quietly yields null. Any other read failure asks the player to Retry, which
	/// requests the data again, or Continue, which yields null. Only the first length bytes are
	/// parsed, with DTDs prohibited and no resolver. A parse exception also yields null, so
	/// Initialize falls back to defaults.
	/// </summary>
	static void Load(Action<GameSettings, StorageResults> callback)
	{
		GameStorageManager.LoadSettings((bytes, length, result) =>
		{
			UnityEngine.Debug.Log("loading the settings: " + result);
			if (bytes == null)
			{
				if (result == StorageResults.FileNotFound)
				{
					callback(null, result);
					return;
				}

                ScreenFade.ShowFullScreenMessage(
                    result == StorageResults.FileCorrupted ? TextDatabase.Localize("LoadErrorMessageCorrupt", true) : TextDatabase.Localize("LoadErrorMessage", true),
					TextDatabase.Localize("Retry", true), TextDatabase.Localize("Continue", true),
					choice =>
					{
						ScreenFade.HideFullScreenMessage(() =>
							{
								if (choice == 1)
									Load(callback);
								else
									callback(null, result);
							});
					});

				return;
			}

			try
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(bytes, 0, length), Encoding.Unicode))
				using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					// The as cast yields null for an unexpected root object, and that null goes to
					// the callback labelled Success.
					GameSettings settings = serializer.Deserialize(xmlReader) as GameSettings;
					callback(settings, StorageResults.Success);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(" *********************************** Error while loading the settings: " + e.Message);
				callback(null, StorageResults.OtherError);
			}
		});
	}

	/// <summary>
	/// The arguments are scanned again on every call. The match ignores case, so -disableGamepad
	/// also counts.
	/// </summary>
	static bool ShouldDisableGamepad()
	{
		string[] args = System.Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i].ToUpper() == "-DISABLEGAMEPAD")
			{
				UnityEngine.Debug.Log("Disabling gamepad input from commandline");
				return true;
			}
		}
		return false;
	}

	static bool? shouldForceSafeVideo;
	public static bool ShouldForceSafeVideoPlayback()
	{
		if (shouldForceSafeVideo.HasValue)
			return shouldForceSafeVideo.Value;

		// Force safe video playback on all versions of Windows 7.
		bool isWindows7 = UnityEngine.SystemInfo.operatingSystem.ToLower().Contains("windows 7");
		// Cached after the first call, so the operating-system string is read only once.
		shouldForceSafeVideo = isWindows7;
		return shouldForceSafeVideo.Value;
	}
}
