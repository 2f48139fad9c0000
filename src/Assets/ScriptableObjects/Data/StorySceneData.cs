/*
 * Splits a story line id such as "Intro_3" into scene "Intro" and text index 3, then parses its
 * speaker and logs an error on failure.
 */
using LitJson;

[System.Serializable]
public class StorySceneData : BaseData
{
    public string SceneId;
    public int TextIndex;
    public StorySceneCharacters Speaker;

    protected override void LoadFromJson(JsonData data)
    {
        string[] parts = this.Id.Split('_');
        this.SceneId = parts[0];
        int.TryParse(parts[1], out this.TextIndex);

        if (!TryParseEnum(data, "Speaker", out this.Speaker))
        {
            UnityEngine.Debug.LogError("Could not parse speaker for " + this.Id);
        }
    }
}
