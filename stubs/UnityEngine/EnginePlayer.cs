// Stand-in only (no engine counterpart): the host's player loop. Each frame: time advances, pending scene loads
// complete, Start for new behaviours, Update, coroutines and Invokes, LateUpdate, WaitForEndOfFrame coroutines,
// then the objects destroyed this frame go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EnginePlayer
    {
        internal sealed class Invocation { public MonoBehaviour target; public MethodInfo method; public double due; public bool done; }

        internal static readonly List<GameObject> s_Live = new List<GameObject>();
        internal static readonly List<Behaviour> s_Enabled = new List<Behaviour>();
        internal static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        internal static readonly List<(Object obj, double due)> s_PendingDestroy = new List<(Object, double)>();
        internal static int s_AssetDepth;

        public static float FrameSeconds = 1f / 30f;
        public static int Frame { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static void AddScene(string name, params Type[] rootComponents) => SceneManager.s_Build.Add((name, rootComponents));

        public static void LoadScene(string nameOrIndex)
        {
            if (int.TryParse(nameOrIndex, out int index)) SceneManager.LoadScene(index);
            else SceneManager.LoadScene(nameOrIndex);
        }

        public static void LoadScene(int index) => SceneManager.LoadScene(index);

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        // Sends OnApplicationPause / OnApplicationFocus to every enabled behaviour.
        public static void SendApplicationPause(bool paused) { foreach (Behaviour b in s_Enabled.ToArray()) if (b.m_OnEnabled) Messages.Send(b, "OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focused) { foreach (Behaviour b in s_Enabled.ToArray()) if (b.m_OnEnabled) Messages.Send(b, "OnApplicationFocus", focused); }

        public static void Step(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                Frame++;
                // Each frame advances time by the fixed FrameSeconds, where Unity uses the real
                // time the frame took.
                Time.Advance(FrameSeconds);
                SceneManager.CompletePendingLoads();
                AsyncOperation.CompleteAsked();
                RunStarts();
                // No FixedUpdate or physics step runs here; Unity calls FixedUpdate, at its own
                // fixed rate, ahead of Update.
                Broadcast("Update");
                RunCoroutines(false);
                RunInvokes();
                Broadcast("LateUpdate");
                RunCoroutines(true);
                RunDestroys();
                s_Enabled.RemoveAll(b => { bool gone = !b.m_OnEnabled; if (gone) b.m_Registered = false; return gone; });
                s_Coroutines.RemoveAll(c => c.m_Done);
                s_Invokes.RemoveAll(i => i.done);
            }
        }

        // A new start for a test, as a game that goes back to its first scene: the active scene is unloaded and
        // the build list, time scale and quit request cleared. The objects kept by DontDestroyOnLoad and their
        // coroutines stay, as the game's static members that point at them do; so do loaded asset bundles.
        public static void Reset()
        {
            SceneManager.UnloadActive();
            SceneManager.ResetState();
            FrameSeconds = 1f / 30f;
            Time.timeScale = 1f;
            PlayerPrefs.s_Data = null;
            QuitRequested = false;
        }

        internal static void Enabled(Behaviour b)
        {
            if (!b.m_Registered) { b.m_Registered = true; s_Enabled.Add(b); }
            if (!b.m_Started) s_PendingStart.Add(b);
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                Behaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.m_Started || !b.m_OnEnabled) continue;
                    b.m_Started = true;
                    if (Messages.Send(b, "Start") is System.Collections.IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
        }

        static void Broadcast(string message)
        {
            int n = s_Enabled.Count;
            for (int i = 0; i < n; i++)
            {
                Behaviour b = s_Enabled[i];
                if (b.m_OnEnabled && b.m_Started) Messages.Send(b, message);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_Coroutines[i];
                if (c.m_Done || (c.m_Wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.m_LastFrame == Frame)) continue;
                if (!c.OwnerAlive) { c.Finish(); continue; }
                if (!endOfFrame && !c.Ready()) continue;
                c.m_LastFrame = Frame;
                c.Run();
            }
        }

        static void RunInvokes()
        {
            int n = s_Invokes.Count;
            for (int i = 0; i < n; i++)
            {
                Invocation inv = s_Invokes[i];
                if (inv.done || Time.s_Time < inv.due - 1e-5) continue;
                inv.done = true;
                if (inv.target) Messages.Call(inv.target, inv.method);
            }
        }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 10 && s_PendingDestroy.Any(p => p.due <= Time.s_Time + 1e-5); pass++)
            {
                var due = s_PendingDestroy.Where(p => p.due <= Time.s_Time + 1e-5).ToList();
                s_PendingDestroy.RemoveAll(p => p.due <= Time.s_Time + 1e-5);
                foreach (var p in due) DestroyNow(p.obj);
            }
            s_Live.RemoveAll(g => g.m_Destroyed);
        }

        // Makes an asset-built tree live: it joins the scene and gets Awake/OnEnable.
        internal static void MakeLive(GameObject root)
        {
            foreach (GameObject g in GameObject.Subtree(root))
                if (!g.m_Live) { g.m_Live = true; s_Live.Add(g); }
            GameObject.RefreshTree(root);
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject g in s_Live.ToArray())
            {
                if (g.m_Destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.m_Dying) return;
                List<GameObject> all = GameObject.Subtree(go);
                foreach (GameObject g in all) g.m_Dying = true;
                foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) (c as Behaviour)?.Refresh();
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.m_Awoken) Messages.Send(b, "OnDestroy");
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                foreach (GameObject g in all)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.components) c.m_Destroyed = true;
                }
            }
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy its GameObject instead.");
            else if (obj is Component comp)
            {
                if (comp.m_Dying) return;
                comp.m_Dying = true;
                if (comp is Behaviour b)
                {
                    b.Refresh();
                    if (b.m_Awoken && b.m_GameObject.m_Live) Messages.Send(b, "OnDestroy");
                }
                comp.m_GameObject.components.Remove(comp);
                comp.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }
    }
}
