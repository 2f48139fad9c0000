// Stand-in for assets the data folder doesn't hold: a blank object of the asked type with the asked name, and
// blank prefabs: a GameObject carrying the asked component, each serialized GameObject/Transform/component field
// filled with the object's own component (where RequireComponent put it) or a blank child carrying one
// (recursively, a type at most once on a path: a field of a type already on the path, or of an abstract type, gets
// the component of the nearest object above that carries one; an Animator field, where data/Controllers holds a
// controller for the component's class, the object's own Animator, whose animation events reach the component; a
// field named as a prefab, "...Prefab", a blank prefab of its own); a material field or a renderer gets a blank
// material. Prefabs are assets: not live until instantiated.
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
            GameObject go = Bare(componentType, name);
            Fill(go, componentType);
            return go;
        }

        // A blank prefab whose root carries all the components (the first names the Animator's controller, else the
        // first of the others that data/Controllers holds one for); their fields of each other's types point at them.
        internal static GameObject Prefab(Type[] componentTypes, string name)
        {
            GameObject go = Bare(componentTypes[0], name);
            EnginePlayer.s_AssetDepth++;
            try
            {
                for (int i = 1; i < componentTypes.Length; i++) go.AddComponent(componentTypes[i]);
                if (go.GetComponent<Animator>() is Animator animator)
                    animator.runtimeAnimatorController = componentTypes.Select(Animator.ControllerFor).FirstOrDefault(c => c != null);
                Fill(go, new HashSet<Type>(componentTypes), componentTypes[0], ownTypes: componentTypes);
            }
            finally { EnginePlayer.s_AssetDepth--; }
            return go;
        }

        // A blank object carrying the component, its fields not filled yet.
        internal static GameObject Bare(Type componentType, string name)
        {
            GameObject go = AssetObject(name);
            EnginePlayer.s_AssetDepth++;
            try { go.AddComponent(componentType); }
            finally { EnginePlayer.s_AssetDepth--; }
            return go;
        }

        internal static void Fill(GameObject go, Type componentType)
        {
            EnginePlayer.s_AssetDepth++;
            try { Fill(go, new HashSet<Type> { componentType }, componentType); }
            finally { EnginePlayer.s_AssetDepth--; }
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
                if (comp is Renderer renderer && renderer.sharedMaterial == null) renderer.sharedMaterial = new Material { name = go.name };
                foreach (FieldInfo f in Serial.Fields(comp.GetType()))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(comp) is Object set && set) continue;
                    if (ft == typeof(GameObject)) f.SetValue(comp, Child(parent ?? go, f.Name));
                    else if (ft == typeof(Material)) f.SetValue(comp, new Material { name = f.Name });
                    else if (typeof(Component).IsAssignableFrom(ft) && (ft.IsAbstract || path.Contains(ft))) f.SetValue(comp, Above(go, ft));
                    else if (typeof(Component).IsAssignableFrom(ft) && f.Name.EndsWith("Prefab")) f.SetValue(comp, Prefab(ft, f.Name).GetComponent(ft));
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        Component own = required.Any(r => ft.IsAssignableFrom(r) || r.IsAssignableFrom(ft)) ? go.GetComponent(ft) : null;
                        if (own != null) { f.SetValue(comp, own); continue; }
                        if (ft == typeof(Animator) && go.GetComponent<Animator>() == null && Animator.ControllerFor(comp.GetType()) is RuntimeAnimatorController made)
                        {
                            Animator ownAnimator = go.AddComponent<Animator>();
                            ownAnimator.runtimeAnimatorController = made;
                            f.SetValue(comp, ownAnimator);
                            continue;
                        }
                        GameObject child = Child(parent ?? go, f.Name);
                        Component c = child.AddComponent(ft);
                        Fill(child, new HashSet<Type>(path) { ft }, typeof(Animator).IsAssignableFrom(ft) ? comp.GetType() : ft);
                        f.SetValue(comp, c);
                    }
                }
            }
        }

        // A type named in the data: a game class (the game's, before the editor build's copy of it), or the engine's.
        internal static Type TypeNamed(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Assembly-CSharp-Editor")
                .Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name)).First(t => t != null);

        // The component of that type on the object or the nearest object above it that carries one: a prefab's
        // part pointing back at what it belongs to.
        static Component Above(GameObject go, Type type)
        {
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
                if (t.m_GameObject.GetComponent(type) is Component found) return found;
            return null;
        }

        // A prefab's child given inline in its JSON: the blank child (or the object's own component) that the field
        // already holds, else a new blank child object carrying the component (of the field's type, or the class its
        // "Component" names where that type is abstract or a base; filled like a placeholder). It carries the other components its "Components"
        // list names. Its fields are read from the JSON: a GameObject's by the component its "Component" names; a
        // Transform's or one that carries none adds the objects of its "children" list.
        // "m_IsActive": false saves the object inactive, as a template or a prefab kept under the object is.
        // "m_LocalPosition" and "m_LocalEulerAnglesHint" place and turn it in its parent, as a scene's camera.
        // "m_Father" names an object above the owner that holds it instead: a part the owner points at, not its own.
        internal static Object InlineChild(GameObject parent, Type type, JObject json, AssetBundle bundle, Object existing)
        {
            if (type != typeof(GameObject) && json["Component"] is JToken named) type = TypeNamed((string)named);
            GameObject child = existing is Component held ? held.gameObject : existing as GameObject;
            if (child == null || child.m_Transform.root != parent.m_Transform.root || !type.IsInstanceOfType(existing))
            {
                child = Child(parent, type.Name);
                existing = type == typeof(GameObject) ? child : child.AddComponent(type);
                if (existing is Component) Fill(child, new HashSet<Type> { type }, type);
            }
            AddListed(child, json);
            Component fields = existing is Component component ? component
                : json["Component"] is JToken carried ? child.GetComponent(TypeNamed((string)carried)) ?? child.AddComponent(TypeNamed((string)carried)) : null;
            if (fields != null && !(fields is Transform)) Serial.Populate(fields, json.ToString(), bundle);
            else if (json["children"] is JArray children) AddChildren(child, children, bundle);
            if (json["m_IsActive"] is JToken active) child.m_Active = (bool)active;
            if (json["m_LocalPosition"] is JToken position) child.m_Transform.m_LocalPosition = position.ToObject<Vector3>();
            if (json["m_LocalEulerAnglesHint"] is JToken angles) child.m_Transform.localEulerAngles = angles.ToObject<Vector3>();
            if (json["m_Father"] is JToken father)
            {
                Transform holder = parent.m_Transform;
                while (holder.m_GameObject.name != (string)father) holder = holder.m_Parent;
                child.m_Transform.m_Parent.m_Children.Remove(child.m_Transform);
                child.m_Transform.m_Parent = holder;
                holder.m_Children.Add(child.m_Transform);
            }
            return existing;
        }

        // The objects of a "children" list, added under the parent: each carries the components that its keys name
        // (full type names), each reading its fields from the key's value; their fields of each other's types point
        // at each other.
        internal static void AddChildren(GameObject parent, JArray children, AssetBundle bundle)
        {
            foreach (JObject item in children)
            {
                var types = item.Properties().Select(p => TypeNamed(p.Name)).ToList();
                GameObject child = Child(parent, types[0].Name);
                foreach (Type type in types) child.AddComponent(type);
                Fill(child, new HashSet<Type>(types), types[0], ownTypes: types);
                foreach (JProperty p in item.Properties()) Serial.Populate(child.GetComponent(TypeNamed(p.Name)), p.Value.ToString(), bundle);
            }
        }

        // The other components an object carries beside its own, named in its JSON as "Components": [full type names].
        internal static void AddListed(GameObject go, JObject json)
        {
            if (!(json["Components"] is JArray names)) return;
            var types = names.Select(name => TypeNamed((string)name)).ToList();
            foreach (Type type in types)
                if (go.GetComponent(type) == null) go.AddComponent(type);
            // Like RequireComponent's, the listed components are the object's own: the fields of their types point at them.
            foreach (Component comp in go.components.ToArray())
                foreach (FieldInfo f in Serial.Fields(comp.GetType()))
                    if (types.Contains(f.FieldType) && f.GetValue(comp) is Component held && held && held.gameObject != go && held.transform.parent == go.transform)
                        f.SetValue(comp, go.GetComponent(f.FieldType));
            EnginePlayer.s_AssetDepth++;
            try { Fill(go, new HashSet<Type>(types), types[0], ownTypes: types); }
            finally { EnginePlayer.s_AssetDepth--; }
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = AssetObject(name);
            child.m_Transform.m_Parent = parent.m_Transform;
            parent.m_Transform.m_Children.Add(child.m_Transform);
            return child;
        }
    }
}
