/// <summary>
/// Values differ from StorySceneActions: here HideText is 1 and StartVibration is 2, not 3 and 4.
/// </summary>
public enum StorySceneVideoActions
{
    Text,
    HideText,
    StartVibration,
    StopVibration
}
