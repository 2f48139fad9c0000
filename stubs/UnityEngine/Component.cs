// Stand-in for UnityEngine.Component and UnityEngine.Behaviour. A Behaviour keeps its life cycle here
// (Awake, OnEnable/OnDisable as it and its GameObject are enabled, activated, destroyed).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal static GameObject s_Owner;
        internal GameObject m_GameObject;
        internal bool m_Dying;

        public Component() { m_GameObject = s_Owner; s_Owner = null; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            m_GameObject.GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awoken, m_OnEnabled, m_Started, m_Registered;

        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; Refresh(); }
        }

        // Brings the messages up to date with the state: Awake once the object is first active, OnEnable/OnDisable
        // as "live, enabled and active in hierarchy" changes; coroutines stop when the object is inactive or dies.
        internal void Refresh()
        {
            GameObject go = m_GameObject;
            if (go == null) return;
            bool alive = go.m_Live && !go.m_Dying && !m_Dying && !m_Destroyed;
            if (alive && !m_Awoken && go.activeInHierarchy) { m_Awoken = true; Messages.Send(this, "Awake"); }
            bool want = alive && m_Enabled && go.activeInHierarchy;
            if (want && !m_OnEnabled)
            {
                m_OnEnabled = true;
                EnginePlayer.Enabled(this);
                Messages.Send(this, "OnEnable");
            }
            else if (!want && m_OnEnabled)
            {
                m_OnEnabled = false;
                Messages.Send(this, "OnDisable");
            }
            if ((!alive || !go.activeInHierarchy) && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }
}
