// Stand-in for UnityEngine.Video: VideoPlayer, VideoClip and their enums. No video is decoded: a clip's length is
// read from its JSON in data/ (a clip without one has length 0, so callers waiting for its end go on at once);
// Prepare() is done at once, and a playing player's time runs with the unscaled clock until Stop, Pause or the end
// of its clip, where it stops.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { APIOnly = 4 }
    public enum VideoAudioOutputMode { AudioSource = 1 }

    public sealed class VideoClip : Object
    {
        [SerializeField] private double m_Length;

        public double length => m_Length;
    }

    public sealed class VideoPlayer : Behaviour
    {
        private bool playing;
        private double position, mark;

        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get { Sync(); return playing; } }
        public Texture texture => null;

        public double time
        {
            get { Sync(); return position; }
            set { Sync(); position = value; }
        }

        // Folds the time played so far into position; at the end of a clip with a length the player stops there.
        private void Sync()
        {
            if (!playing) return;
            position += Time.unscaledTime - mark;
            mark = Time.unscaledTime;
            double length = clip != null ? clip.length : 0;
            if (length > 0 && position >= length) { position = length; playing = false; }
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void Prepare() => isPrepared = true;

        public void Play()
        {
            if (playing) return;
            isPrepared = true;
            playing = true;
            mark = Time.unscaledTime;
        }

        public void Pause() { Sync(); playing = false; }
        public void Stop() { position = 0; playing = false; isPrepared = false; }
    }
}
