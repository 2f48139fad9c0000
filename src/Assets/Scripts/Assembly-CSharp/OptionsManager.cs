/*
 * Copies values between the options widgets and GameSettings.Current. InitializeSettings loads the
 * stored settings into the widgets. Each Apply method writes one page back (graphics, audio or
 * other), applies it, and saves on desktop players. Widgets map to settings by index: volumes use
 * steps of tenths, on/off lists use index 1 for on, and the safe-area list starts at 90 percent.
 */
using UnityEngine;

public class OptionsManager : MonoBehaviour
{
	[SerializeField]
	private ScreenModeSelector ScreenMode;

	[SerializeField]
	private ResolutionSelector Resolution;

	[SerializeField]
	private OptionsList VSync;

	[SerializeField]
	private OptionsList EffectsQuality;

	[SerializeField]
	private OptionsList SFXVolume;

	[SerializeField]
	private OptionsList MusicVolume;

	[SerializeField]
	private OptionsList CutsceneVolume;

	[SerializeField]
	private OptionsList Language;

	[SerializeField]
	private OptionsList Gamepad;

	[SerializeField]
	private OptionsList Vibration;

	[SerializeField]
	private OptionsList Cursor;

	[SerializeField]
	private OptionsList GamepadSound;

	[SerializeField]
	private OptionsList SafeArea;

	public void ApplyGraphicsOptions()
	{
		// Resolution and screen mode are only read on standalone desktop players outside the
		// editor. Elsewhere the stored size and mode stay unchanged.
		if (!Application.isEditor && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer))
		{
			GameSettings.Current.Width = Resolution.SelectedResolution.width;
			GameSettings.Current.Height = Resolution.SelectedResolution.height;
			GameSettings.Current.IsFullScreen = ScreenMode.SelectedFullScreenMode;
		}
		GameSettings.Current.VSync = VSync.CurrentIndex;
		GameSettings.Current.FXQuality = EffectsQuality.CurrentIndex;
		GameSettings.Current.ApplyGraphicsOptions();
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
		{
			GameSettings.Current.Save();
		}
	}

	public void ApplyAudioOptions()
	{
		// Index to volume is index divided by 10; for example, index 7 gives 0.7.
		GameSettings.Current.SFXVolume = (float)SFXVolume.CurrentIndex / 10f;
		GameSettings.Current.MusicVolume = (float)MusicVolume.CurrentIndex / 10f;
		GameSettings.Current.CutscenesVolume = (float)CutsceneVolume.CurrentIndex / 10f;
		GameSettings.Current.GamepadSound = GamepadSound.CurrentIndex == 1;
		GameSettings.Current.ApplyAudioOptions();
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
		{
			GameSettings.Current.Save();
		}
	}

	public void ApplyOtherOptions()
	{
		// Language, Gamepad and Cursor may be left unassigned. Their settings are then neither
		// written here nor shown by InitializeSettings.
		if (Language != null)
		{
			// The index selects from TextDatabase.Instance.Languages, the same order
			// InitializeSettings used to fill the list.
			GameSettings.Current.Language = TextDatabase.Instance.Languages[Language.CurrentIndex];
		}
		// Index 1 means on; any other index means off.
		GameSettings.Current.Vibration = Vibration.CurrentIndex == 1;
		if (Gamepad != null)
		{
			GameSettings.Current.GamepadInput = Gamepad.CurrentIndex == 1;
		}
		if (Cursor != null)
		{
			GameSettings.Current.UseCustomCursor = Cursor.CurrentIndex == 1;
		}
		// The first entry is 90 percent: index 0 gives 0.90 and index 5 gives 0.95.
		GameSettings.Current.SafeArea = (float)(SafeArea.CurrentIndex + 90) / 100f;
		GameSettings.Current.ApplyOtherOptions();
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
		{
			GameSettings.Current.Save();
		}
	}

	public void InitializeSettings()
	{
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
		{
			// The resolution list must be built before the stored width and height can be selected
			// in it.
			Resolution.InitializeResolutions();
			Resolution.SetResolution(GameSettings.Current.Width, GameSettings.Current.Height);
		}
		ScreenMode.SetCurrentMode();
		VSync.CurrentIndex = GameSettings.Current.VSync;
		EffectsQuality.CurrentIndex = GameSettings.Current.FXQuality;
		// Reverse of the audio mapping: a stored 0.7 becomes index 7.
		SFXVolume.CurrentIndex = (int)(GameSettings.Current.SFXVolume * 10f);
		MusicVolume.CurrentIndex = (int)(GameSettings.Current.MusicVolume * 10f);
		CutsceneVolume.CurrentIndex = (int)(GameSettings.Current.CutscenesVolume * 10f);
		if (Language != null)
		{
			// The list is rebuilt on every call from the localized name of each language, in
			// TextDatabase order, so its indices match the Languages array.
			Language.Clear();
			for (int i = 0; i < TextDatabase.Instance.Languages.Length; i++)
			{
				string localizedLanguageName = TextDatabase.GetLocalizedLanguageName(TextDatabase.Instance.Languages[i]);
				Language.AddItem(localizedLanguageName);
			}
			Language.CurrentIndex = TextDatabase.Instance.GetLanguageIndex(GameSettings.Current.Language);
		}
		if (Gamepad != null)
		{
			Gamepad.CurrentIndex = (GameSettings.Current.GamepadInput ? 1 : 0);
		}
		if (Cursor != null)
		{
			Cursor.CurrentIndex = (GameSettings.Current.UseCustomCursor ? 1 : 0);
		}
		Vibration.CurrentIndex = (GameSettings.Current.Vibration ? 1 : 0);
		GamepadSound.CurrentIndex = (GameSettings.Current.GamepadSound ? 1 : 0);
		// Reverse of the safe-area mapping: 0.95 gives 95 − 90 = 5.
		SafeArea.CurrentIndex = (int)(GameSettings.Current.SafeArea * 100f) - 90;
	}
}
