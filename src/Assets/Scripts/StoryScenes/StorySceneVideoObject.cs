/*
 * Drives subtitles and vibrations for a video story scene by comparing a time-ordered action list
 * against the playing video's time. Play keeps the player and starts PlayCoroutine, which fires at
 * most one action per frame and sets IsFinished right after the last action, without waiting for
 * the video to end. Text ids are built as in StorySceneObject, by counting earlier HideText
 * actions. Time comes from the player rather than a local clock, so there is no skip or pause
 * handling here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StorySceneVideoObject : MonoBehaviour
{
    public string Id = "S00";

    public List<StorySceneVideoAction> Actions = new List<StorySceneVideoAction>();

    public bool IsFinished { get; private set; }

    private MyVideoPlayer videoPlayer;

    private int actionIndex;

    public void Play(MyVideoPlayer videoPlayer)
    {
        this.videoPlayer = videoPlayer;

        IsFinished = false;
        StartCoroutine(PlayCoroutine());
    }

    public int GetTextIndex(int actionIndex)
    {
        int textIndex = 1;
        for (int i = 0; i < actionIndex && i < Actions.Count; i++)
        {
            if (Actions[i].Action == StorySceneVideoActions.HideText)
            {
                textIndex++;
            }
        }
        return textIndex;
    }

    public string GetTextId(int actionIndex)
    {
        return Id + "_" + GetTextIndex(actionIndex).ToString("0000");
    }

    public string GetLocalizedText(int actionIndex)
    {
        return TextDatabase.Localize(GetTextId(actionIndex));
    }

    public IEnumerator PlayCoroutine()
    {
        actionIndex = 0;

        // -1 means no action executed yet; the loop always looks at the next one.
        actionIndex = -1;
        while (actionIndex < Actions.Count - 1)
        {
            StorySceneVideoAction nextAction = Actions[actionIndex + 1];

            float actionTime = nextAction.Time;
            if (nextAction.Action == StorySceneVideoActions.HideText) //Add a little delay to the fade out.
            {
                // Same 0.4 s head start for the subtitle fade-out as the comic scenes.
                actionTime -= 0.4f;
            }

            // For the MJPEG backend this time stays unchanged until its data has loaded, so no
            // action fires before then.
            if (actionTime <= videoPlayer.Time)
            {
                actionIndex++;
                switch (nextAction.Action)
                {
                    case StorySceneVideoActions.Text:
                        StorySceneSubtitle.ShowText(nextAction.Speaker, GetLocalizedText(actionIndex));
                        break;

                    case StorySceneVideoActions.HideText:
                        StorySceneSubtitle.HideText();
                        break;

                    case StorySceneVideoActions.StartVibration:
                        VibrationManager.PlayVibration(nextAction.Vibration, nextAction.Looping);
                        break;

                    case StorySceneVideoActions.StopVibration:
                        VibrationManager.StopVibration(0);
                        break;

                    default:
                        throw new System.Exception("Invalid action type: " + nextAction.Action);
                }
            }

            yield return null;
        }

        Time.timeScale = 1;
        IsFinished = true;
    }
}
