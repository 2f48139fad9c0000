// Stand-in for UnityEditor.AssetDatabase: the editor's assets are files at paths relative to the project's folder
// (the current directory), each the JSON of its serialized fields, the form of the data folder's files.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace UnityEditor
{
    public sealed class AssetDatabase
    {
        static readonly Dictionary<Object, string> s_Paths = new Dictionary<Object, string>();

        public static bool IsValidFolder(string path) => Directory.Exists(path);

        public static void CreateAsset(Object asset, string path)
        {
            s_Paths[asset] = path;
            File.WriteAllText(path, Serial.ToJson(asset));
        }

        // Writes the assets marked dirty to their files.
        public static void SaveAssets()
        {
            // Only assets created here are written; other dirty assets are dropped unsaved.
            foreach (Object asset in EditorUtility.s_Dirty)
                if (s_Paths.TryGetValue(asset, out string path)) File.WriteAllText(path, Serial.ToJson(asset));
            EditorUtility.s_Dirty.Clear();
        }
    }
}
