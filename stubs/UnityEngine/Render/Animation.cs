// Stand-in for UnityEngine (Unity animation): Animator, AnimatorStateInfo.
// No clips are played: the Animator keeps its current state; Play and SetTrigger raise StatePlayed,
// through which the host drives the state machine and the animation events.
using System;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public bool IsName(string name) => name == m_Name;
    }

    public class Animator : Behaviour
    {
        // Host hook: (animator, state or trigger name) for each Play and SetTrigger.
        public static event Action<Animator, string> StatePlayed;

        string m_State;

        public void SetTrigger(string name)
        {
            StatePlayed?.Invoke(this, name);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = stateName;
            StatePlayed?.Invoke(this, stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Name = m_State };
    }
}
