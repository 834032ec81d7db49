// Stand-in for UnityEngine (Unity engine core): Unity coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, EndOfFrame, Fixed, Child, Async }

        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static int s_Pass;
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        Wait m_Wait;
        object m_On;
        int m_Frame, m_Pass;
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_All.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            m_Done = true;
            s_All.Remove(this);
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (match(c)) c.Stop();
        }

        internal static void Reset() => s_All.Clear();

        internal static void Resume(Wait phase)
        {
            int pass = ++s_Pass;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || c.m_Pass == pass || !c.Ready(phase)) continue;
                c.Advance();
            }
        }

        bool Ready(Wait phase)
        {
            if (phase != Wait.Frame) return m_Wait == phase;
            if (Time.frameCount <= m_Frame) return false;
            switch (m_Wait)
            {
                case Wait.Frame: return true;
                case Wait.Async: return ((AsyncOperation)m_On).isDone;
                default: return false;
            }
        }

        void Advance()
        {
            if (m_Done) return;
            if (!m_Owner || !m_Owner.gameObject.activeInHierarchy)
            {
                Stop();
                return;
            }
            bool more;
            try
            {
                more = m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Stop();
                foreach (Coroutine w in m_Waiters.ToArray()) w.Advance();
                return;
            }
            object y = m_Routine.Current;
            m_Frame = Time.frameCount;
            m_Pass = s_Pass;
            m_On = y;
            m_Wait = Wait.Frame;
            switch (y)
            {
                case Coroutine c when !c.m_Done:
                    m_Wait = Wait.Child;
                    c.m_Waiters.Add(this);
                    break;
                case IEnumerator e:
                    Coroutine child = Start(m_Owner, e);
                    if (!child.m_Done)
                    {
                        m_Wait = Wait.Child;
                        child.m_Waiters.Add(this);
                    }
                    break;
                case WaitForEndOfFrame _:
                    m_Wait = Wait.EndOfFrame;
                    break;
                case WaitForFixedUpdate _:
                    m_Wait = Wait.Fixed;
                    break;
                case AsyncOperation _:
                    m_Wait = Wait.Async;
                    break;
            }
        }
    }
}
