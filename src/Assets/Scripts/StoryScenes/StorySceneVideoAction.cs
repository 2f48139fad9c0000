// One timed step of a story video: what happens at Time seconds into the video.
[System.Serializable]
public class StorySceneVideoAction
{
    /// <summary>
    /// Unity serializes these fields by name, so renaming one drops its saved value in existing
    /// scenes.
    /// </summary>
    public StorySceneVideoActions Action;
    public float Time;

    // Text.
    public StorySceneCharacters Speaker;

    // StartVibration.
    public VibrationTypes Vibration;
    public bool Looping;
}
