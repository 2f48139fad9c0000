// Stand-in for assets the data folder doesn't hold: a blank object of the asked type with the asked name, and
// blank prefabs: a GameObject carrying the asked component, each serialized GameObject/Transform/component field
// filled with the object's own component (where RequireComponent put it) or a blank child carrying one
// (recursively, a type at most once on a path). Prefabs are assets: not live until instantiated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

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
        // objects of the fields go (the object itself unless given); ownTypes: component types that the fields of
        // those types take from the object itself, like the ones RequireComponent put there.
        static void Fill(GameObject go, HashSet<Type> path, Type owner, GameObject parent = null, IEnumerable<Type> ownTypes = null)
        {
            var required = go.components.SelectMany(c => c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                .Select(r => ((RequireComponent)r).m_Type).Concat(ownTypes ?? Type.EmptyTypes).ToList();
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

        // A prefab's child given inline in its JSON: the blank child that the field already holds, else a new blank
        // child object (carrying the component, filled like a placeholder; a new one when its "Components" list names a
        // type derived from the field's, which the field then takes); it carries the components that list names, its
        // fields are read from the JSON, and each object of its "children" list is added under it.
        internal static Object InlineChild(GameObject parent, Type type, JObject json, AssetBundle bundle, Object existing)
        {
            GameObject child = existing is Component held ? held.gameObject : existing as GameObject;
            Type own = Listed(json).FirstOrDefault(t => t != type && type.IsAssignableFrom(t)) ?? type;
            if (child == null || child == parent || child.m_Transform.root != parent.m_Transform.root || own != type)
            {
                child = Child(parent, type.Name);
                existing = type == typeof(GameObject) ? child : child.AddComponent(own);
                if (existing is Component) Fill(child, new HashSet<Type> { own }, own);
            }
            AddListed(child, json);
            if (existing is Component component && !(component is Transform)) Serial.Populate(component, json.ToString(), bundle);
            if (json["children"] is JArray children)
                foreach (JObject item in children) ListedChild(child, item, bundle);
            return existing;
        }

        // An object of a "children" list: it carries the components that its keys name (full type names), each
        // reading its fields from the key's value; their fields of each other's types point at each other.
        static void ListedChild(GameObject parent, JObject item, AssetBundle bundle)
        {
            var types = item.Properties().Select(p => TypeNamed(p.Name)).ToList();
            GameObject child = Child(parent, types[0].Name);
            foreach (Type type in types) child.AddComponent(type);
            Fill(child, new HashSet<Type>(types), types[0], ownTypes: types);
            foreach (JProperty p in item.Properties()) Serial.Populate(child.GetComponent(TypeNamed(p.Name)), p.Value.ToString(), bundle);
        }

        // The other components an object carries beside its own, named in its JSON as "Components": [full type names].
        internal static void AddListed(GameObject go, JObject json)
        {
            foreach (Type type in Listed(json))
                if (go.GetComponent(type) == null) go.AddComponent(type);
        }

        static IEnumerable<Type> Listed(JObject json) =>
            json["Components"] is JArray names ? names.Select(name => TypeNamed((string)name)).ToList() : new List<Type>();

        internal static Type TypeNamed(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = AssetObject(name);
            child.m_Transform.m_Parent = parent.m_Transform;
            parent.m_Transform.m_Children.Add(child.m_Transform);
            return child;
        }
    }
}
