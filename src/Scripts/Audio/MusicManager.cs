/*
 * A singleton that gives music tracks their mixer group and stops every active MusicTrack in the
 * loaded scenes with the given fade time.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager
{
    public static MusicManager Instance { get; } = new MusicManager();

    public AudioMixerGroup MusicChannel
    {
        get { return AudioManager.MusicAudioGroup; }
    }

    public void StopMusic(float fadeTime)
    {
        foreach (MusicTrack track in Object.FindObjectsOfType<MusicTrack>())
        {
            track.Stop(fadeTime);
        }
    }
}
