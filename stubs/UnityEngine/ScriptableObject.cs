// Stand-in for UnityEngine.ScriptableObject: a data object; Awake and OnEnable are sent when it is made
// (after its fields are read, for one loaded from a data file).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Create(typeof(T), null, null);

        internal static ScriptableObject Create(Type type, string json, AssetBundle bundle)
        {
            var so = (ScriptableObject)Serial.New(type);
            so.m_Name = "";
            if (json != null) Serial.Populate(so, json, bundle);
            else Serial.FillDefaults(so, 0);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
