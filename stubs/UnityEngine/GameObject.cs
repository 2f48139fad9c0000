// Stand-in for UnityEngine.GameObject: a named node holding components (the first is its Transform), active
// state, tag and layer. A GameObject made while an asset (prefab) is built is not live: it gets no messages
// until it is instantiated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true, m_Live, m_DontDestroy, m_Dying;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            AddInternal(typeof(Transform));
            m_Live = EnginePlayer.s_AssetDepth == 0;
            if (m_Live) EnginePlayer.s_Live.Add(this);
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept as the tag here, whereas Unity throws for a tag not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_Active) return false;
                return true;
            }
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>
        /// A tag that is not defined just finds nothing in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EnginePlayer.s_Live.FindAll(g => !g.m_Destroyed && g.m_Tag == tag && g.activeInHierarchy).ToArray();

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type.IsAbstract && GetComponent(r.m_Type) == null) AddComponent(r.m_Type);
            Component c = AddInternal(componentType);
            (c as Behaviour)?.Refresh();
            return c;
        }

        // Creates the component without messages (Transform -> RectTransform swaps the transform in place).
        internal Component AddInternal(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && m_Transform != null)
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                Component.s_Owner = this;
                var rect = new RectTransform { m_GameObject = this };
                m_Transform.MoveTo(rect);
                components[0] = rect;
                m_Transform = rect;
                return rect;
            }
            Component.s_Owner = this;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            if (c is Transform t) { m_Transform = t; components.Insert(0, t); }
            else components.Add(c);
            Serial.FillDefaults(c, 0);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components) if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>()
        {
            foreach (GameObject g in Subtree(this))
                if (g.activeInHierarchy && g.GetComponent<T>() is T found) return found;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.activeInHierarchy && t.m_GameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (GameObject g in Subtree(this))
                if (includeInactive || g.activeInHierarchy)
                    foreach (Component c in g.components) if (c is T t) results.Add(t);
        }

        // This object and all below it, depth first.
        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            AddSubtree(root, list);
            return list;
        }

        static void AddSubtree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform child in g.m_Transform.m_Children) AddSubtree(child.m_GameObject, list);
        }

        internal static void RefreshTree(GameObject root)
        {
            if (!root.m_Live) return;
            foreach (GameObject g in Subtree(root))
                foreach (Component c in g.components.ToArray())
                    (c as Behaviour)?.Refresh();
        }
    }
}
