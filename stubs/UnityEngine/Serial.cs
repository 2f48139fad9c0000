// Stand-in for the engine's serialization: which fields are serialized (public or [SerializeField], not
// [NonSerialized], static or readonly, of a serializable kind), the defaults the engine gives them (no null
// string, list, array or [Serializable] class), copying them for Instantiate, and reading and writing them as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class Serial
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][] or List<int[]> pass here; Unity serializes no
            // array or List whose element is itself an array or List.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            // Any struct outside System namespaces passes here; Unity serializes only its own
            // built-in structs and those marked [Serializable].
            return t.IsValueType || IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace != null && t.Namespace.StartsWith("System"));

        internal static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // The engine never leaves a serialized string, array, List or [Serializable] class field null.
        internal static void FillDefaults(object obj, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) v = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft) && depth < MaxDepth) v = New(ft);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (IsSerializableClass(ft)) FillDefaults(v, depth + 1);
                else if ((ft.IsArray ? ft.GetElementType() : IsList(ft) ? ft.GetGenericArguments()[0] : null) is Type et && IsSerializableClass(et))
                    foreach (object item in (IList)v) if (item != null) FillDefaults(item, depth + 1);
            }
        }

        internal static void CopyFields(object from, object to, Func<Object, Object> remap, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Clone(f.GetValue(from), remap, depth));
        }

        static object Clone(object v, Func<Object, Object> remap, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return remap(o);
            Type t = v.GetType();
            // A struct is returned as it stands, so an array or class inside it is shared with the
            // copy and any engine-object reference inside it is not remapped; Unity's Instantiate
            // gives the copy its own containers and remaps those references too.
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, a.Length);
                // Elements of a struct array are copied as they stand, so engine-object references
                // held inside those structs keep pointing at the source objects, unlike in Unity's
                // Instantiate.
                if (et.IsValueType) Array.Copy(a, copy, a.Length);
                else for (int i = 0; i < a.Length; i++) copy.SetValue(Clone(a.GetValue(i), remap, depth), i);
                return copy;
            }
            if (IsList(t))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) copy.Add(Clone(item, remap, depth));
                return copy;
            }
            if (depth >= MaxDepth) return null;
            object obj = New(t);
            CopyFields(v, obj, remap, depth + 1);
            return obj;
        }

        // Reads the serialized fields of target from JSON; an engine-object field given by name is loaded from
        // the bundle (a blank placeholder for missing art), a ScriptableObject may also be given inline, and so may
        // a prefab component's GameObject or component field: its blank child object (carrying that component, or
        // the one its "Component" names). A component's "children" are more child objects (see Placeholders.AddChildren).
        internal static void Populate(object target, string json, AssetBundle bundle)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = s_Resolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = { new ObjectRefConverter(bundle, (target as Component)?.gameObject) },
            };
            JsonConvert.PopulateObject(json, target, settings);
            FillDefaults(target, 0);
            if (target is Component owner && Newtonsoft.Json.Linq.JObject.Parse(json)["children"] is Newtonsoft.Json.Linq.JArray children)
                Placeholders.AddChildren(owner.gameObject, children, bundle);
        }

        // The serialized fields of an asset as JSON, in the form Populate reads: an engine-object field by its name.
        internal static string ToJson(Object asset)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = s_Resolver, Converters = { new ObjectRefConverter(null, null) } });
            var json = new Newtonsoft.Json.Linq.JObject();
            foreach (FieldInfo f in Fields(asset.GetType()))
                json[f.Name] ??= f.GetValue(asset) is object value ? Newtonsoft.Json.Linq.JToken.FromObject(value, serializer) : Newtonsoft.Json.Linq.JValue.CreateNull();
            return json.ToString();
        }

        static readonly FieldResolver s_Resolver = new FieldResolver();

        /// <summary>
        /// Unity rejects a field name serialized twice along a class chain with an error; here the
        /// duplicate is settled by keeping the most derived field.
        /// </summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            // A name serialized again by a base class is read into the most derived field only.
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Fields(objectType).GroupBy(f => f.Name).Select(g => (MemberInfo)g.First()).ToList();

            // Objects are made like the engine makes them: by their parameterless constructor, else with none run.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract)
                {
                    contract.DefaultCreator = () => New(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        sealed class ObjectRefConverter : JsonConverter
        {
            readonly AssetBundle m_Bundle;
            readonly GameObject m_Owner;
            public ObjectRefConverter(AssetBundle bundle, GameObject owner) { m_Bundle = bundle; m_Owner = owner; }

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue((Object)value ? ((Object)value).name : null);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    string assetName = (string)reader.Value;
                    return m_Bundle != null ? m_Bundle.LoadAsset(assetName, objectType) : Placeholders.Blank(objectType, assetName);
                }
                if (reader.TokenType == JsonToken.StartObject && typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                    return ScriptableObject.Create(objectType, Newtonsoft.Json.Linq.JObject.Load(reader).ToString(), m_Bundle);
                if (reader.TokenType == JsonToken.StartObject && m_Owner != null && (objectType == typeof(GameObject) || typeof(Component).IsAssignableFrom(objectType)))
                    return Placeholders.InlineChild(m_Owner, objectType, Newtonsoft.Json.Linq.JObject.Load(reader), m_Bundle, existingValue as Object);
                reader.Skip();
                return null;
            }
        }
    }
}
