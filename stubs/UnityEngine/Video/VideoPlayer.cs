// Stand-in for UnityEngine.Video: VideoPlayer, VideoClip and their enums. No video is decoded: Prepare() is done at
// once, and a playing player's time runs with the unscaled clock until Stop or Pause (a clip without a file has
// length 0, so callers waiting for its end go on at once).
namespace UnityEngine.Video
{
    public enum VideoRenderMode { APIOnly = 4 }
    public enum VideoAudioOutputMode { AudioSource = 1 }

    public sealed class VideoClip : Object
    {
        public double length { get; private set; }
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
        public bool isPlaying => playing;
        public Texture texture => null;

        public double time
        {
            get => playing ? position + Time.unscaledTime - mark : position;
            set { position = value; mark = Time.unscaledTime; }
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

        public void Pause() { position = time; playing = false; }
        public void Stop() { position = 0; playing = false; isPrepared = false; }
    }
}
