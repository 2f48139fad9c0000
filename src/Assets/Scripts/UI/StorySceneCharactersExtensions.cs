/// <summary>
/// Looks up a character's localized display name under the key made of its enum name followed by
/// "_Name".
/// </summary>
public static class StorySceneCharactersExtensions
{
    public static string GetText(this StorySceneCharacters character)
    {
        return TextDatabase.Localize(character + "_Name", true);
    }
}
