// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour (shell, to be filled).
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; }
        public Transform transform { get; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }
}
