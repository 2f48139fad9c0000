// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction,
// WaitForSecondsRealtime, WaitUntil, WaitWhile and AsyncOperation. A Coroutine runs a stack of IEnumerators:
// a nested IEnumerator runs at once; other yielded values make it wait until the player loop finds them done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Run steps the top enumerator until a yielded value needs waiting on and stores it in m_Wait,
    /// which Ready then tests; AsyncOperation holds completions asked for in one frame until
    /// CompleteAsked releases them together.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal double m_Until;
        internal int m_LastFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
            m_LastFrame = EnginePlayer.Frame;
        }

        internal void Finish()
        {
            m_Done = true;
            m_Owner.m_Coroutines?.Remove(this);
        }

        internal bool OwnerAlive => m_Owner && !m_Owner.m_Dying && m_Owner.m_GameObject.activeInHierarchy;

        // Advances until the next wait (or the end).
        internal void Run()
        {
            m_Wait = null;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction custom)
                {
                    m_Wait = custom;
                    if (Ready()) { m_Wait = null; continue; }
                    return;
                }
                if (y is IEnumerator inner) { m_Stack.Push(inner); continue; }
                if (y is WaitForSeconds w) m_Until = Time.s_Time + w.m_Seconds;
                m_Wait = y;
                return;
            }
        }

        // Whether the current wait is over (WaitForEndOfFrame is resumed by the loop at the end of the frame).
        internal bool Ready()
        {
            try
            {
                switch (m_Wait)
                {
                    case CustomYieldInstruction c: return !c.keepWaiting;
                    case WaitForSeconds _: return Time.s_Time >= m_Until - 1e-5;
                    case Coroutine c: return c.m_Done;
                    case AsyncOperation a: return a.isDone;
                    case WaitForEndOfFrame _: return false;
                    default: return true;
                }
            }
            catch (Exception e) { Debug.LogException(e); Finish(); return false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double m_Until;
        /// <summary>
        /// This stub fixes the deadline from unscaled time when the object is built, and Reset
        /// leaves it as it is. Unity instead starts the wait when the object is first checked, and
        /// resets it once the wait is over, so the same object can be yielded again.
        /// </summary>
        public WaitForSecondsRealtime(float time) { m_Until = Time.s_UnscaledTime + time; }
        public override bool keepWaiting => Time.s_UnscaledTime < m_Until - 1e-5;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        Action<AsyncOperation> m_Completed;

        // Like the engine: a handler added after completion is called at once.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            m_Completed?.Invoke(this);
        }

        // Like the engine, an asset's async load is done in a later frame than the one that asked for it.
        static readonly List<AsyncOperation> s_NextFrame = new List<AsyncOperation>();

        internal void CompleteNextFrame() => s_NextFrame.Add(this);

        internal static void CompleteAsked()
        {
            AsyncOperation[] asked = s_NextFrame.ToArray();
            s_NextFrame.Clear();
            foreach (AsyncOperation op in asked) op.Complete();
        }
    }
}
