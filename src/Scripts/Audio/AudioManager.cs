/*
 * Loads the AudioMixer asset from the Sounds bundle on first use and caches it. Each group getter
 * returns the first mixer group whose path matches its name. ApplySettings and SetScreenVisibility
 * convert linear volumes from 0 to 1 into decibels for the mixer's exposed parameters.
 */
using UnityEngine;
using UnityEngine.Audio;

// The game's audio mixer: a group per kind of sound, volumes set from the settings and the screen fade.
public static class AudioManager
{
    private const string MixerName = "AudioMixer";

    private static AudioMixer mixer;

    private static AudioMixer Mixer
    {
        get
        {
            if (mixer == null)
            {
                mixer = GameAssetBundleManager.Load<AudioMixer>(AssetCategory.Sounds, MixerName);
            }

            return mixer;
        }
    }

    public static AudioMixerGroup SFXAudioGroup
    {
        get { return Mixer.FindMatchingGroups("SFX")[0]; }
    }

    public static AudioMixerGroup MusicAudioGroup
    {
        get { return Mixer.FindMatchingGroups("Music")[0]; }
    }

    public static AudioMixerGroup CutsceneAudioGroup
    {
        get { return Mixer.FindMatchingGroups("Cutscenes")[0]; }
    }

    public static void ApplySettings(float sfxVolume, float musicVolume, float cutscenesVolume)
    {
        Mixer.SetFloat("SFXVolume", ToDecibels(sfxVolume));
        Mixer.SetFloat("MusicVolume", ToDecibels(musicVolume));
        Mixer.SetFloat("CutscenesVolume", ToDecibels(cutscenesVolume));
    }

    // All sound fades with the screen.
    public static void SetScreenVisibility(float visibility)
    {
        Mixer.SetFloat("MasterVolume", ToDecibels(visibility));
    }

    private static float ToDecibels(float volume)
    {
        // Converts amplitude to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1 gives -20 dB.
        // Values at or below 0.0001, which is -80 dB, become -80, so zero never reaches the
        // logarithm.
        return volume > 0.0001f ? 20f * (float)System.Math.Log10(volume) : -80f;
    }
}
