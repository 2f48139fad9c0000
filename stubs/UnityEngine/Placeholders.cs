// Stand-in for assets the data folder doesn't hold: a blank object of the asked type with the asked name, and
// blank prefabs: a GameObject carrying the asked component, each serialized GameObject/Transform/component field
// filled with the object's own component (where RequireComponent put it) or a blank child carrying one
// (recursively, a type at most once on a path). Prefabs are assets: not live until instantiated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject)) return AssetObject(name);
            if (typeof(Component).IsAssignableFrom(type)) return type.IsAbstract ? null : Prefab(type, name).GetComponent(type);
            if (type.IsAbstract) return null;
            Object o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.Create(type, null, null) : (Object)Serial.New(type);
            o.name = name;
            return o;
        }

        internal static GameObject Prefab(Type componentType, string name)
        {
            GameObject go = AssetObject(name);
            EnginePlayer.s_AssetDepth++;
            try
            {
                go.AddComponent(componentType);
                Fill(go, new HashSet<Type> { componentType }, componentType);
            }
            finally { EnginePlayer.s_AssetDepth--; }
            return go;
        }

        static GameObject AssetObject(string name)
        {
            EnginePlayer.s_AssetDepth++;
            try
            {
                var go = new GameObject(name);
                go.AddInternal(typeof(RectTransform));
                return go;
            }
            finally { EnginePlayer.s_AssetDepth--; }
        }

        // A prefab whose component sits on a child named after its class, with the objects of its fields beside it
        // under the prefab's root (like a window inside its own canvas).
        internal static GameObject PrefabOnChild(Type componentType, string name)
        {
            GameObject root = AssetObject(name);
            GameObject holder = Child(root, componentType.Name);
            EnginePlayer.s_AssetDepth++;
            try
            {
                holder.AddComponent(componentType);
                Fill(holder, new HashSet<Type> { componentType }, componentType, root);
            }
            finally { EnginePlayer.s_AssetDepth--; }
            return root;
        }

        // owner: the component class the object was made for (names the Animator controller); parent: where the
        // objects of the fields go (the object itself unless given).
        static void Fill(GameObject go, HashSet<Type> path, Type owner, GameObject parent = null)
        {
            var required = go.components.SelectMany(c => c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                .Select(r => ((RequireComponent)r).m_Type).ToList();
            foreach (Component comp in go.components.ToArray())
            {
                if (comp is Animator animator && animator.runtimeAnimatorController == null)
                    animator.runtimeAnimatorController = Animator.ControllerFor(owner);
                foreach (FieldInfo f in Serial.Fields(comp.GetType()))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(comp) is Object set && set) continue;
                    if (ft == typeof(GameObject)) f.SetValue(comp, Child(parent ?? go, f.Name));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        Component own = required.Any(r => ft.IsAssignableFrom(r) || r.IsAssignableFrom(ft)) ? go.GetComponent(ft) : null;
                        if (own != null) { f.SetValue(comp, own); continue; }
                        if (path.Contains(ft)) continue;
                        GameObject child = Child(parent ?? go, f.Name);
                        Component c = child.AddComponent(ft);
                        Fill(child, new HashSet<Type>(path) { ft }, typeof(Animator).IsAssignableFrom(ft) ? comp.GetType() : ft);
                        f.SetValue(comp, c);
                    }
                }
            }
        }

        // A prefab's child given inline in its JSON: a blank child object, or one carrying the component (filled
        // like a placeholder, then its fields read from the JSON); "Component" names the class where the field's
        // type is abstract, or for a child listed under "Children". It takes the place of the blank child that
        // the field held.
        internal static Object InlineChild(GameObject parent, Type type, string json, AssetBundle bundle, Object replaced = null)
        {
            GameObject blank = replaced is Component c ? c.gameObject : replaced as GameObject;
            if (blank != null && blank != parent && blank.m_Transform.m_Parent == parent.m_Transform)
            {
                parent.m_Transform.m_Children.Remove(blank.m_Transform);
                blank.m_Transform.m_Parent = null;
            }
            if (Newtonsoft.Json.Linq.JObject.Parse(json)["Component"] is Newtonsoft.Json.Linq.JToken named) type = FindType((string)named);
            GameObject child = Child(parent, type.Name);
            if (type == typeof(GameObject)) return child;
            Component component = child.AddComponent(type);
            if (component is Transform) return component;
            Fill(child, new HashSet<Type> { type }, type);
            Serial.Populate(component, json, bundle);
            return component;
        }

        internal static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = AssetObject(name);
            child.m_Transform.m_Parent = parent.m_Transform;
            parent.m_Transform.m_Children.Add(child.m_Transform);
            return child;
        }
    }
}
