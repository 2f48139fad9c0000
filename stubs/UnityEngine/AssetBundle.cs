// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest and AssetBundleCreateRequest: a bundle is a folder of
// the data folder; an asset is a file found by its name without extension (any case): a ScriptableObject (or
// the component of a prefab) reads its serialized fields from <name>.json, a TextAsset is the file. Missing art
// is a blank object of the asked type; a missing prefab a blank placeholder prefab. A prefab whose JSON names a
// "ComponentOnChild" carries that component on a child, not on its root; one whose JSON names a "Component" carries
// it on its root, also when loaded as a GameObject, with the others its "Components" list names (fields of their
// types take the root's own). Art whose JSON is there (an AudioClip's length) reads its fields
// from it. An async asset load is done in the next frame, a bundle's at once. Each build of the game that loads a
// folder (the tests hold the game and its editor build) has a bundle of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        string m_Path;
        Assembly m_Build;
        string[] m_Files;
        readonly Dictionary<string, GameObject> m_Prefabs = new Dictionary<string, GameObject>();
        readonly HashSet<string> m_OnChild = new HashSet<string>();
        readonly Dictionary<(string, Type), Object> m_Assets = new Dictionary<(string, Type), Object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, Assembly.GetCallingAssembly());

        static AssetBundle LoadFromFile(string path, Assembly build)
        {
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (!Directory.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            if (s_Loaded.Any(b => b.m_Path == full && b.m_Build == build))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { m_Path = full, m_Build = build, m_Name = Path.GetFileName(full), m_Files = Directory.GetFiles(full, "*", SearchOption.AllDirectories) };
            s_Loaded.Add(bundle);
            return bundle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path, Assembly.GetCallingAssembly()) };
            request.Complete();
            return request;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_Loaded.ToArray();

        public bool Contains(string name) => FindFile(name, null) != null;

        public string[] GetAllAssetNames() => m_Files.Select(f => Path.GetFileNameWithoutExtension(f).ToLowerInvariant()).ToArray();

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest { asset = LoadAsset<T>(name) };
            request.CompleteNextFrame();
            return request;
        }

        public Object LoadAsset(string name, Type type)
        {
            string key = name.ToLowerInvariant();
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                m_Prefabs.TryGetValue(key, out GameObject prefab);
                if (prefab == null && FindFile(name, ".json") is string file
                    && Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["ComponentOnChild"] is Newtonsoft.Json.Linq.JToken held)
                {
                    Type heldType = Placeholders.TypeNamed((string)held);
                    prefab = m_Prefabs[key] = Placeholders.PrefabOnChild(heldType, name);
                    Serial.Populate(prefab.m_Transform.m_Children[0].m_GameObject.GetComponent(heldType), File.ReadAllText(file), this);
                    m_OnChild.Add(key);
                }
                else if (prefab == null && FindFile(name, ".json") is string rootFile
                    && Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(rootFile))["Component"] is Newtonsoft.Json.Linq.JToken carried)
                {
                    Type carriedType = Placeholders.TypeNamed((string)carried);
                    var listed = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(rootFile))["Components"] as Newtonsoft.Json.Linq.JArray;
                    prefab = m_Prefabs[key] = listed == null ? Placeholders.Prefab(carriedType, name)
                        : Placeholders.Prefab(listed.Select(t => Placeholders.TypeNamed((string)t)).Prepend(carriedType).ToArray(), name);
                    Serial.Populate(prefab.GetComponent(carriedType), File.ReadAllText(rootFile), this);
                }
                if (m_OnChild.Contains(key) && type != typeof(GameObject)) return null;
                if (type == typeof(GameObject)) return prefab ?? (m_Prefabs[key] = (GameObject)Placeholders.Blank(type, name));
                if (prefab != null && prefab.GetComponent(type) is Component found) return found;
                if (type.IsAbstract) return null;
                prefab = Placeholders.Prefab(type, name);
                Component component = prefab.GetComponent(type);
                string json = FindFile(name, ".json");
                if (json != null) Serial.Populate(component, File.ReadAllText(json), this);
                m_Prefabs[key] = prefab;
                return component;
            }
            if (m_Assets.TryGetValue((key, type), out Object asset)) return asset;
            if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
            {
                string file = FindFile(name, null);
                if (file != null) asset = new TextAsset { m_Name = name, m_Bytes = File.ReadAllBytes(file) };
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = FindFile(name, ".json");
                if (file != null && !type.IsAbstract)
                {
                    asset = ScriptableObject.Create(type, File.ReadAllText(file), this);
                    asset.m_Name = Path.GetFileNameWithoutExtension(file);
                }
            }
            else
            {
                asset = Placeholders.Blank(type, name);
                if (asset != null && FindFile(name, ".json") is string fields) Serial.Populate(asset, File.ReadAllText(fields), this);
            }
            return m_Assets[(key, type)] = asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Prefabs.Values.Cast<Object>().Concat(m_Assets.Values)) EnginePlayer.DestroyNow(o);
            m_Destroyed = true;
        }

        // The file named name (without extension, any case), preferring the given extension.
        string FindFile(string name, string extension)
        {
            var matches = m_Files.Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                                             || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)).ToList();
            return extension == null ? matches.FirstOrDefault()
                : matches.FirstOrDefault(f => string.Equals(Path.GetExtension(f), extension, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
