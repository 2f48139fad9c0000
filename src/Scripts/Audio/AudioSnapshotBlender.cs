/*
 * Blends an AudioMixer between a default and a target snapshot. Awake pairs the two snapshots with
 * two fixed weight sets, and each fade method passes one set to TransitionToSnapshots over the
 * given duration, so neither should run before Awake.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioSnapshotBlender : MonoBehaviour
{
    [SerializeField] private AudioMixer Mixer;
    [SerializeField] private AudioMixerSnapshot DefaultSnapshot;
    [SerializeField] private AudioMixerSnapshot TargetSnapshot;

    private AudioMixerSnapshot[] snapshots;
    private float[] defaultWeights;
    private float[] targetWeights;

    public void FadeToTarget(float duration)
    {
        Mixer.TransitionToSnapshots(snapshots, targetWeights, duration);
    }
    public void FadeToDefault(float duration)
    {
        Mixer.TransitionToSnapshots(snapshots, defaultWeights, duration);
    }

    private void Awake()
    {
        snapshots = new AudioMixerSnapshot[] { DefaultSnapshot, TargetSnapshot };
        // Weights match the snapshots array by index, so {1, 0} is fully default and {0, 1} fully
        // target.
        defaultWeights = new float[] { 1, 0 };
        targetWeights = new float[] { 0, 1 };
    }
}
