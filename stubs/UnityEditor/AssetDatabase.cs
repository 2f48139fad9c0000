// Stand-in for the UnityEditor namespace. The editor scripts import it and call none of its members; the game
// calls AssetDatabase only inside its UNITY_EDITOR blocks, which the game's build leaves out. This class gives the
// namespace something to hold.
namespace UnityEditor
{
    public sealed class AssetDatabase
    {
    }
}
