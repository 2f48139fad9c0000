// Stand-in for UnityEngine.SceneManagement.Scene: a scene of the build list; its root objects are the live root
// GameObjects not kept by DontDestroyOnLoad.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_Index;
        internal string m_Name;

        internal Scene(int index, string name) { m_Index = index; m_Name = name; }

        public int buildIndex => m_Index;
        public string name { get { return m_Name; } set { m_Name = value; } }

        public GameObject[] GetRootGameObjects() =>
            m_Index != SceneManager.s_Active.m_Index ? new GameObject[0]
                : EnginePlayer.s_Live.Where(g => !g.m_Destroyed && !g.m_DontDestroy && g.m_Transform.m_Parent == null).ToArray();
    }
}
