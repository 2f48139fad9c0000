/*
 * A build settings asset that DataAssetManager loads or creates on the first read of Instance;
 * later reads get the same cached object.
 */
using UnityEngine;

public class BuildInfo : ScriptableObject
{
    public string VersionNumber;
    public bool ShowBetaOverlay;
    public bool CensorSexualContent;
    public bool MacAppStore;

    private const string AssetName = "BuildInfo";
    private static BuildInfo instance;

    public static BuildInfo Instance
    {
        get
        {
            if (instance == null)
            {
                instance = DataAssetManager.LoadOrCreateDataAsset<BuildInfo>(AssetName);
            }
            return instance;
        }
    }
}
