// Stand-in for UnityEngine.AudioClip, AudioBehaviour and AudioSource: a source holds its settings and plays by the
// clock (unscaled time, times pitch); a non-looping source stops at the end of its clip. No sound is made.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;
    }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioSource : AudioBehaviour
    {
        [NonSerialized] private bool playing, paused;
        [NonSerialized] private float position, mark;
        [SerializeField] private float pitchValue = 1f;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public float maxDistance { get; set; } = 500f;
        [field: SerializeField] public float spread { get; set; }
        [field: SerializeField] public float spatialBlend { get; set; }
        /// <summary>
        /// Only stored: Unity starts a source with this set on awake, this stub never does.
        /// </summary>
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Length => clip != null ? clip.length : 0f;
        private float Elapsed => playing && !paused ? (Time.unscaledTime - mark) * pitchValue : 0f;

        // Folds the time played so far into position; a finished non-looping source stops and rewinds.
        private void Sync()
        {
            position += Elapsed;
            mark = Time.unscaledTime;
            if (playing && !loop && position >= Length) { playing = false; paused = false; position = 0f; }
        }

        public float pitch
        {
            get => pitchValue;
            set { Sync(); pitchValue = value; }
        }

        public bool isPlaying
        {
            get { Sync(); return playing && !paused; }
        }

        public float time
        {
            get { Sync(); return loop && Length > 0f ? position % Length : position; }
            set { Sync(); position = value; }
        }

        public void Play()
        {
            Sync();
            if (playing && !paused) position = 0f;
            playing = true;
            paused = false;
            Sync();
        }

        public void Pause() { Sync(); paused = true; }
        public void UnPause() { Sync(); paused = false; }
        public void Stop() { playing = false; paused = false; position = 0f; }
    }
}
