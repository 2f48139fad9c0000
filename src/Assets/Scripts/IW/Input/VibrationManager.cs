/*
 * Plays rumble patterns, each a pair of animation curves, by sampling both curves every frame and
 * passing the low and high strengths to InputManager. The static PlayVibration and StopVibration
 * calls go to the instance registered in Awake, and they do nothing when no instance exists.
 * Starting a pattern resets its time, fade and multiplier. UpdatePlayback then advances the
 * pattern and loops or stops it when the longer curve ends. A nonzero fade duration lowers the
 * multiplier until the rumble stops, and while the pause menu is visible every frame stops
 * playback at once.
 */
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
    [System.Serializable]
    public class VibrationData
    {
        public AnimationCurve Low;
        public AnimationCurve High;

        /// <summary>
        /// The pattern length is the time of the last key of whichever curve ends later, and an
        /// empty curve counts as 0. For example, Low ending at 0.4 and High at 0.6 gives 0.6.
        /// </summary>
        public float Duration
        {
            get
            {
                float lowDuration = this.Low.length > 0 ? this.Low[this.Low.length - 1].time : 0;
                float highDuration = this.High.length > 0 ? this.High[this.High.length - 1].time : 0;

                return Mathf.Max(lowDuration, highDuration);
            }
        }
    }

    [SerializeField]
    private VibrationData[] Vibrations;

    [SerializeField, Space]
    [InspectorButton("Test", "TestVibration", true, 50f)]
    private int TestIndex;

    /// <summary>
    /// Set by the last VibrationManager to run Awake, and used by every static call.
    /// </summary>
    private static VibrationManager instance;

    private VibrationData playingVibration;
    private float playTime;
    private bool looping;
    /// <summary>
    /// Scales both curve samples. It is reset to 1 on play and only goes down during a fade-out.
    /// </summary>
    private float multiplier;
    /// <summary>
    /// Seconds the multiplier takes to fall from 1 to 0. A value of 0 means no fade is running.
    /// </summary>
    private float fadeOutDuration;


    public static void PlayVibration(VibrationTypes vibration, bool looping = false)
    {
        if (instance != null)
        {
            // The enum's integer value is used directly as an index into Vibrations, so the
            // inspector array order has to match the enum values.
            instance.PlayInternal((int)vibration, looping);
        }
    }

    public static void StopVibration(float fadeDuration = 0)
    {
        if (instance != null)
        {
            instance.FadeOutInternal(fadeDuration);
        }
    }

    private void PlayInternal(int index, bool looping)
    {
        // The old rumble is cut before the new pattern replaces it. The new pattern starts at time
        // 0 at full strength, which also cancels any fade in progress.
        InputManager.StopVibration();
        this.playingVibration = Vibrations[index];
        this.playTime = 0;
        this.looping = looping;
        this.fadeOutDuration = 0;
        this.multiplier = 1;
    }

    private void FadeOutInternal(float duration)
    {
        // A zero duration stops playback at once. Any other value only starts the ramp, and the
        // pattern keeps playing, or looping, until the multiplier reaches 0.
        if (duration == 0)
        {
            InputManager.StopVibration();
            this.playingVibration = null;
            return;
        }
        this.fadeOutDuration = duration;
    }
    private void TestVibration()
    {
        // Indices at or past the end of the array are ignored.
        if (this.TestIndex >= Vibrations.Length)
        {
            return;
        }

        this.PlayInternal(TestIndex, false);

    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (PauseMenu.IsVisible)
        {
            // This uses the default fade of 0, so playingVibration is cleared and the rumble does
            // not resume when the menu closes.
            StopVibration();
            return;
        }
        this.UpdatePlayback();
    }

    private void UpdatePlayback()
    {
        if (this.playingVibration == null)
        {
            return;
        }

        // The end check runs before sampling, so a looping pattern wraps to time 0 on the frame it
        // reaches Duration.
        if (this.playTime >= this.playingVibration.Duration)
        {
            if (this.looping)
            {
                this.playTime = 0;
            }
            else
            {
                InputManager.StopVibration();
                this.playingVibration = null;
                return;
            }
        }

        float low = playingVibration.Low.Evaluate(this.playTime);
        float high = playingVibration.High.Evaluate(this.playTime);

        InputManager.Vibrate(low * multiplier, high * multiplier);

        if (this.fadeOutDuration > 0)
        {
            // For example, a fade of 0.5 seconds at 60 fps lowers the multiplier by about 0.033
            // per frame and ends after roughly 30 frames. The current frame was already sent at
            // the old strength.
            this.multiplier -= Time.deltaTime / this.fadeOutDuration;
            if (this.multiplier <= 0)
            {
                InputManager.StopVibration();
                this.playingVibration = null;
                return;
            }
        }

        // Time advances after sampling, so the first frame of a pattern plays the curve values at
        // time 0.
        this.playTime += Time.deltaTime;
    }
}
