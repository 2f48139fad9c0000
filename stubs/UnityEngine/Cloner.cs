// Stand-in for the engine's Instantiate: copies a GameObject tree with its components and their serialized
// fields; references to objects inside the copied tree point to their copies. The copy comes alive at once
// (Awake/OnEnable) unless it is placed under an asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = (Object)Serial.New(original.GetType());
                    Serial.CopyFields(original, copy, o => o, 0);
                    Messages.Send(copy, "Awake");
                    Messages.Send(copy, "OnEnable");
                }
                else copy = (Object)original.ShallowCopy();
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EnginePlayer.s_AssetDepth++;
            try { clone = CopyTree(source, null, map); }
            finally { EnginePlayer.s_AssetDepth--; }
            Func<Object, Object> remap = o => map.TryGetValue(o, out Object m) ? m : o;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serial.CopyFields(c, pair.Value, remap, 0);
                    if (c is Behaviour b) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                }
            clone.m_Name = source.m_Name + "(Clone)";

            Transform from = source.m_Transform, t = clone.m_Transform;
            // A placement passed along with a parent is ignored here, whereas Unity's Instantiate
            // with a position, rotation and parent puts the copy at that world position and
            // rotation.
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldPositionStays) { t.position = from.position; t.rotation = from.rotation; }
            }
            else if (placement.HasValue) { t.position = placement.Value.Item1; t.rotation = placement.Value.Item2; }
            else { t.m_LocalPosition = from.position; t.m_LocalRotation = from.rotation; t.m_LocalScale = from.lossyScale; }

            if (parent == null || parent.m_GameObject.m_Live) EnginePlayer.MakeLive(clone);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, GameObject parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.m_Name) { m_Active = source.m_Active, layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            if (source.m_Transform is RectTransform rect) ((RectTransform)go.AddInternal(typeof(RectTransform))).CopyRect(rect);
            Transform from = source.m_Transform, t = go.m_Transform;
            t.m_LocalPosition = from.m_LocalPosition;
            t.m_LocalRotation = from.m_LocalRotation;
            t.m_LocalScale = from.m_LocalScale;
            map[source] = go;
            map[from] = t;
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = go.AddInternal(c.GetType());
            if (parent != null)
            {
                t.m_Parent = parent.m_Transform;
                parent.m_Transform.m_Children.Add(t);
            }
            foreach (Transform child in from.m_Children) CopyTree(child.m_GameObject, go, map);
            return go;
        }
    }
}
