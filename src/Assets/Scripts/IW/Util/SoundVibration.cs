/*
 * Plays one vibration as the AudioSource's playback time passes each timestamp, at most one per
 * call, so the owner has to call Update regularly.
 */
using UnityEngine;

public class SoundVibration
{
    private AudioSource sound;
    private VibrationTypes vibration;
    private float[] timestamps;
    private int currentIndex = -1;

    public SoundVibration(AudioSource sound, VibrationTypes vibration, params float[] timestamps)
    {
        this.sound = sound;
        this.vibration = vibration;
        this.timestamps = timestamps;
    }

    public void Update()
    {
        int next = currentIndex + 1;

        // Timestamps have to be ascending, and once the last one has fired, Update does nothing.
        if (next >= timestamps.Length) { return; }

        float time = this.sound.time;
        float timestamp = timestamps[next];
        if (time >= timestamp)
        {
            this.currentIndex = next;
            VibrationManager.PlayVibration(this.vibration);
        }
    }
}
