// Stand-in for TMPro.TMP_FontAsset (and its base TMP_Asset): a named font asset; no glyphs.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject { }

    public class TMP_FontAsset : TMP_Asset { }
}
