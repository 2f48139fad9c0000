// Stand-in for UnityEngine.Object: the base of every engine object (shell, to be filled).
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }
}
