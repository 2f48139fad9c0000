/*
 * Plays a comic-style story scene by walking a time-ordered action list against a clock tied to
 * the scene's audio track, showing page frames, subtitles and vibrations as each action's time
 * comes up. Play resets state and starts PlayCoroutine, which fires at most one action per frame
 * and calls UpdateTime to advance the clock and keep the AudioSource in step. Pause and Resume
 * freeze and restore the global Time.timeScale, SkipLine fast-forwards to the next text hide by
 * raising timeScale and pitch, and Stop fades the audio out. Callers poll IsFinished, which turns
 * true after the final wait in the coroutine or at the end of the fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StorySceneObject : MonoBehaviour
{
    public string Id = "S00";

    public List<StoryScenePage> Pages = new List<StoryScenePage>();

    public List<StorySceneAction> Actions = new List<StorySceneAction>();

    public AudioSource Sound;

    public bool IsFinished { get; private set; }

    private bool isStopped;
    const float SoundFadeOutDuration = 1.0f;

    private bool finishing;

    /// <summary>
    /// In test mode the audio bypasses the cutscene mixer group and goes to the default output.
    /// </summary>
    public void Play(bool testMode)
    {
        Sound.outputAudioMixerGroup = AudioManager.CutsceneAudioGroup;
        if (testMode == true)
        {
            Sound.outputAudioMixerGroup = null;
        }

        IsFinished = false;
        isStopped = false;
        isPaused = false;
        StartCoroutine(PlayCoroutine());
    }


    public void Pause()
    {
        if (isStopped == true)
        {
            return;
        }
        isPaused = true;
        Sound.Pause();
        // Setting the global time scale to zero halts deltaTime-driven code everywhere, not only
        // this scene, until Resume or Stop sets it back to 1.
        Time.timeScale = 0;
    }

    public void Resume()
    {
        if (isStopped == true)
        {
            return;
        }

        isPaused = false;
        Sound.UnPause();

        Time.timeScale = 1;
    }

    /// <summary>
    /// Stop is one-shot: once isStopped is set, Pause, Resume, SkipLine and further Stop calls
    /// return early.
    /// </summary>
    public void Stop()
    {
        if (isStopped == true)
        {
            return;
        }
        isStopped = true;

        StartCoroutine(StopCoroutine());
    }


    /// <summary>
    /// Counts HideText actions before the given index, starting at 1; for actions [Text, HideText,
    /// Text], action 0 gets 1 and action 2 gets 2, so each Text between two hides shares a number.
    /// </summary>
    public int GetTextIndex(int actionIndex)
    {
        int textIndex = 1;
        for (int i = 0; i < actionIndex && i < Actions.Count; i++)
        {
            if (Actions[i].Action == StorySceneActions.HideText)
            {
                textIndex++;
            }
        }
        return textIndex;
    }

    public string GetTextId(int actionIndex)
    {
        // With Id "S00" and text index 2 this yields "S00_0002".
        return Id + "_" + GetTextIndex(actionIndex).ToString("0000");
    }

    public string GetLocalizedText(int actionIndex)
    {
        return TextDatabase.Localize(GetTextId(actionIndex));
    }

    IEnumerator StopCoroutine()
    {
        // The time scale goes back to 1 first so the deltaTime-based fade runs at normal speed;
        // volume then drops linearly from 1 toward 0 over SoundFadeOutDuration seconds before the
        // sound stops.
        Time.timeScale = 1;
        float timer = SoundFadeOutDuration;
        while (timer > 0.0f)
        {
            timer -= Time.deltaTime;
            Sound.volume = timer / SoundFadeOutDuration;
            yield return 0;
        }
        
        Sound.Stop();

        IsFinished = true;
    }


    /// <summary>
    /// Starts true, so SkipLine does nothing until Play clears it.
    /// </summary>
    private bool isPaused = true;


    /// <summary>
    /// Multiplier applied to both Time.timeScale and audio pitch while a skip is running.
    /// </summary>
    const float skipLineSpeed = 30;

    float nextSkipTime;

    /// <summary>
    /// Only sets a target in nextSkipTime; UpdateTime then races the clock toward it. The target is
    /// the stored Time of the next HideText after the current action, or just before the clip end
    /// when none is left.
    /// </summary>
    public void SkipLine()
    {
        if (isPaused == true || isStopped == true || finishing == true)
        {
            return;
        }

        // A target still ahead of the clock means a skip is already under way, so extra presses
        // are ignored.
        if (nextSkipTime >= time)
        {
            return;
        }

        for (int i = actionIndex + 1; i < Actions.Count; i++)
        {
            var nextAction = Actions[i];
            if (nextAction.Action == StorySceneActions.HideText)
            {
                nextSkipTime = nextAction.Time;
                return;
            }
        }

        if (Sound.clip != null)
        {
            nextSkipTime = Sound.clip.length - 0.01f;
        }
    }


    public IEnumerator PlayCoroutine()
    {
        finishing = false;

        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].RectTransform.gameObject.SetActive(true);
            Pages[i].DisableAllFrames();
        }

        time = 0.0f;
        nextSkipTime = 0.0f;
        wasNotNormalizedTime = false;
        pageIndex = 0;

        actionIndex = 0;

        Sound.Play();

        // actionIndex holds the last executed action, so -1 means none yet and the loop always
        // inspects Actions[actionIndex + 1].
        actionIndex = -1;
        while (actionIndex < Actions.Count - 1)
        {
            StorySceneAction nextAction = Actions[actionIndex + 1];

				float actionTime = nextAction.Time;
				if (nextAction.Action == StorySceneActions.HideText) //Add a little delay to the fade out.
				{
						// HideText fires 0.4 s early to give the subtitle fade-out a head start; a
						// HideText stored at 5.0 fires once the clock reaches 4.6.
						actionTime -= 0.4f;
				}

				if (actionTime <= time)
            {
                // Incremented before the switch, so GetFrameAnimationDuration and GetLocalizedText
                // below see the action being executed.
                actionIndex++;
                switch (nextAction.Action)
                {
                    case StorySceneActions.NextPage:
                        Pages[pageIndex].Hide(nextAction.EntryAnimation, nextAction.FadeSpeed);
                        pageIndex++;
                        break;

                    case StorySceneActions.NextFrame:
                        Pages[pageIndex].ShowNextFrame(
                            nextAction.Frame, nextAction.Time, GetFrameAnimationDuration(),
                            nextAction.EntryAnimation, nextAction.Animation, nextAction.AnimationMultiplier,
                            nextAction.FadeSpeed);
                        break;

                    case StorySceneActions.Text:
                        StorySceneSubtitle.ShowText(nextAction.Speaker, GetLocalizedText(actionIndex));
                        break;

                    case StorySceneActions.HideText:
                        StorySceneSubtitle.HideText();
                        break;

                    case StorySceneActions.StartVibration:
                        VibrationManager.PlayVibration(nextAction.Vibration, nextAction.Looping);
                        break;

                    case StorySceneActions.StopVibration:
                        VibrationManager.StopVibration(0);
                        break;

                    // An unknown action type throws, which ends the coroutine.
                    default:
                        throw new System.Exception("Invalid action type: " + nextAction.Action);
                }
            }


            // The clock advances every frame whether or not an action fired.
            UpdateTime();

            yield return null;
        }

        // From here on SkipLine is ignored.
        finishing = true;

        Time.timeScale = 1;

        // Keeps waiting while the last page still has an active frame and the audio is either
        // absent or still playing; it ends when that page clears, or when a clip exists and has
        // stopped.
        yield return new WaitWhile(() => Pages[Pages.Count - 1].HasActiveFrame == true && (Sound.clip == null || Sound.isPlaying == true));

        IsFinished = true;
    }


    /// <summary>
    /// Measures how long the current frame stays shown. The backward walk, starting with the
    /// current action and stopping at a NextPage, keeps the earliest matching NextFrame time up to
    /// the first one that has an entry animation; the forward walk stops at the next NextPage or at
    /// a matching NextFrame with an entry animation. E.g. frame 0 shown at 2 with Fade, again at 4
    /// with None, NextPage at 9: start 2, end 9, result 7.
    /// </summary>
    private float GetFrameAnimationDuration()
    {
        StorySceneAction currentAction = Actions[actionIndex];
        float startTime = currentAction.Time;
        // With no later matching action or page change, the end stays at the current action's
        // time.
        float endTime = startTime;

        for (int i = actionIndex; i >= 0; i--)
        {
            StorySceneAction previousAction = Actions[i];
            if (previousAction.Action == StorySceneActions.NextPage)
            {
                break;
            }

            if (previousAction.Action == StorySceneActions.NextFrame && previousAction.Frame == currentAction.Frame)
            {
                startTime = previousAction.Time;
                if (previousAction.EntryAnimation != StoryFrameEntryAnimations.None)
                {
                    break;
                }
            }
        }

        for (int i = actionIndex + 1; i < Actions.Count; i++)
        {
            StorySceneAction followingAction = Actions[i];
            if (followingAction.Action == StorySceneActions.NextPage)
            {
                endTime = followingAction.Time;
                break;
            }

            if (followingAction.Action == StorySceneActions.NextFrame && followingAction.Frame == currentAction.Frame)
            {
                endTime = followingAction.Time;
                if (followingAction.EntryAnimation != StoryFrameEntryAnimations.None)
                {
                    break;
                }
            }
        }

        return endTime - startTime;
    }


    /// <summary>
    /// While skipping, timeScale 30 makes deltaTime 30 times larger (about 0.5 s per frame at 60
    /// fps), the audio plays at pitch 30 with its position forced to the clock, and on reaching the
    /// target the clock snaps to it and speed returns to 1.
    /// </summary>
    private void UpdateTime()
    {
        if (nextSkipTime > time)
        {
            Time.timeScale = skipLineSpeed;

            time += Time.deltaTime;

            if (time >= nextSkipTime)
            {
                time = nextSkipTime;
                Sound.pitch = 1;
                Time.timeScale = 1;
            }
            else
            {
                Sound.pitch = skipLineSpeed;
            }

            Sound.time = time;

            return;
        }

        time += Time.deltaTime;

        // Limit the time to the sound clip duration to prevent the audio source from looping with timeScale
        if (Sound.clip != null)
        {
            // Keeping just under the clip length means the seek below never wraps the AudioSource
            // back to the start.
            time = Mathf.Clamp(time, 0f, Sound.clip.length - 0.01f);
        }


        // Pitch follows any other time scale too, e.g. 0 while paused.
        Sound.pitch = Time.timeScale;

        // While the time scale is not 1 the audio position is forced to the clock every frame; the
        // flag makes sure one final resync happens after it returns to 1, after which the audio
        // runs freely.
        if (Time.timeScale != 1)
        {
            wasNotNormalizedTime = true;

            Sound.time = time;

            return;
        }

        if (wasNotNormalizedTime == true)
        {
            wasNotNormalizedTime = false;

            Sound.time = time;
        }
    }


    private float time;
    private bool wasNotNormalizedTime;
    private int pageIndex;
    private int actionIndex;
}
