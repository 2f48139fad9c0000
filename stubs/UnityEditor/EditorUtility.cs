// Stand-in for UnityEditor.EditorUtility: marks an asset changed, for AssetDatabase.SaveAssets to write.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public sealed class EditorUtility
    {
        internal static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        public static void SetDirty(Object target) => s_Dirty.Add(target);
    }
}
