/// <summary>
/// Two story characters, Jack 0 and Cop 1.
/// </summary>
public enum StorySceneCharacters
{
    Jack,
    Cop
}
