/// <summary>
/// Six story scene action kinds, from Text at 0 to StopVibration at 5.
/// </summary>
public enum StorySceneActions
{
    Text,
    NextFrame,
    NextPage,
    HideText,
    StartVibration,
    StopVibration
}
