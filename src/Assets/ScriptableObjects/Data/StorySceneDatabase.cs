/*
 * A lazily loaded, statically cached database asset of story scene items.
 */
using System.Collections.Generic;
using System.Linq;

public class StorySceneDatabase : BaseDatabase<StorySceneDatabase, StorySceneData>
{
    private const string AssetName = "StorySceneDatabase";
    private static StorySceneDatabase instance;

    public static StorySceneDatabase Instance
    {
        get
        {
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<StorySceneDatabase>(AssetName);
            }
            return instance;
        }
    }

    public IEnumerable<string> GetAllStorySceneIds()
    {
        // Several items can share a scene id; Distinct yields each id once, in order of first
        // appearance.
        return Items.Select(item => item.SceneId).Distinct();
    }
}
