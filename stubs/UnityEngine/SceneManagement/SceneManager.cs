// Stand-in for UnityEngine.SceneManagement.SceneManager: the build list set by the host (EnginePlayer.AddScene).
// A load completes at the start of the next frame (an async one once allowSceneActivation is true): the old
// scene's objects are destroyed (not DontDestroyOnLoad ones), the new scene's root objects made (blank placeholders,
// linked to each other where a field's type is another root component, with the fields data/Scenes holds for them),
// then sceneUnloaded, activeSceneChanged and sceneLoaded are raised.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public class SceneManager
    {
        internal static readonly List<(string name, Type[] roots)> s_Build = new List<(string, Type[])>();
        internal static Scene s_Active = new Scene(-1, "");
        static readonly List<(int index, AsyncOperation op)> s_Pending = new List<(int, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int index = s_Build.FindIndex(s => s.name == sceneName);
            if (index < 0) index = s_Build.FindIndex(s => string.Equals(s.name, sceneName, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) return LoadSceneAsync(index);
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Build.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { progress = 0.9f };
            s_Pending.Add((sceneBuildIndex, op));
            return op;
        }

        internal static void CompletePendingLoads()
        {
            while (s_Pending.Count > 0 && s_Pending[0].op.allowSceneActivation)
            {
                var (index, op) = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(index);
                op.Complete();
            }
        }

        // The active scene's objects are destroyed (not DontDestroyOnLoad ones), then sceneUnloaded is raised.
        internal static void UnloadActive()
        {
            Scene old = s_Active;
            foreach (GameObject g in EnginePlayer.s_Live.ToArray())
                if (!g.m_Destroyed && !g.m_DontDestroy && g.m_Transform.m_Parent == null) EnginePlayer.DestroyNow(g);
            if (old.m_Index >= 0) Raise(sceneUnloaded, h => h(old));
        }

        static void Load(int index)
        {
            Scene old = s_Active;
            UnloadActive();
            s_Active = new Scene(index, s_Build[index].name);
            Time.s_LevelLoadTime = Time.s_Time;
            List<Component> roots = s_Build[index].roots.Select(t => Placeholders.Bare(t, t.Name).GetComponent(t)).ToList();
            foreach (Component root in roots) Root(root, roots);
            foreach (Component root in roots) EnginePlayer.MakeLive(root.gameObject);
            Raise(activeSceneChanged, h => h(old, s_Active));
            Raise(sceneLoaded, h => h(s_Active, LoadSceneMode.Single));
        }

        // A root component's serialized field whose type is another root component of the scene is linked to it;
        // the other fields are filled like a placeholder prefab's, then may be given in data/Scenes/<component>.json.
        static void Root(Component component, List<Component> others)
        {
            Type type = component.GetType();
            foreach (System.Reflection.FieldInfo f in Serial.Fields(type))
                if (others.FirstOrDefault(o => o != component && f.FieldType.IsInstanceOfType(o)) is Component other) f.SetValue(component, other);
            Placeholders.Fill(component.gameObject, type);
            string json = System.IO.Path.Combine(Application.streamingAssetsPath, "Scenes", type.Name + ".json");
            if (!System.IO.File.Exists(json)) return;
            Placeholders.AddListed(component.gameObject, Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(json)));
            Serial.Populate(component, System.IO.File.ReadAllText(json), null);
        }

        static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try { call((T)d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ResetState()
        {
            s_Build.Clear();
            s_Pending.Clear();
            s_Active = new Scene(-1, "");
        }
    }
}
