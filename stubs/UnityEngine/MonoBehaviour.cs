// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke; its messages (Awake, Start, Update...) are
// found by name and called by the player loop (EnginePlayer).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity throws NullReferenceException for a null routine, while this stub logs and
            // returns null.
            if (routine == null) { Debug.LogError("StartCoroutine: the routine is null"); return null; }
            if (!m_GameObject.m_Live || !m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            (m_Coroutines ??= new List<Coroutine>()).Add(c);
            EnginePlayer.s_Coroutines.Add(c);
            c.Run();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Finish();

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Finish();
        }

        public void Invoke(string methodName, float time)
        {
            var m = Messages.Find(GetType(), methodName, 0);
            if (m == null) Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
            else EnginePlayer.s_Invokes.Add(new EnginePlayer.Invocation { target = this, method = m, due = Time.s_Time + time });
        }
    }
}
