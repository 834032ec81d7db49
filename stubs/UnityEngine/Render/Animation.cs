// Stand-in for UnityEngine (Unity animation): Animator, AnimatorStateInfo, RuntimeAnimatorController.
// No clips are played: the Animator keeps its parameters and current state; Play and SetTrigger raise StatePlayed,
// through which the host drives the state machine and the animation events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime, m_Length;

        public int shortNameHash => Animator.StringToHash(m_Name ?? "");
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool IsName(string name) => name == m_Name;
    }

    public class Animator : Behaviour
    {
        // Host hook: (animator, state or trigger name) for each Play and SetTrigger.
        public static event Action<Animator, string> StatePlayed;

        Dictionary<string, object> m_Params;
        string m_State;
        float m_StateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        // Seconds one pass of the current state lasts; the host may set it for the state it plays.
        public float stateLength { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        void SetParam(string name, object value)
        {
            // Copied on write: an Instantiate clone must not share its original's parameters.
            m_Params = m_Params == null ? new Dictionary<string, object>() : new Dictionary<string, object>(m_Params);
            m_Params[name] = value;
        }

        T GetParam<T>(string name) => m_Params != null && m_Params.TryGetValue(name, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => SetParam(name, value);
        public bool GetBool(string name) => GetParam<bool>(name);
        public void SetFloat(string name, float value) => SetParam(name, value);
        public float GetFloat(string name) => GetParam<float>(name);
        public void SetInteger(string name, int value) => SetParam(name, value);
        public int GetInteger(string name) => GetParam<int>(name);
        public void ResetTrigger(string name) => SetParam(name, false);

        public void SetTrigger(string name)
        {
            SetParam(name, true);
            StatePlayed?.Invoke(this, name);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            m_State = stateName;
            m_StateStart = Time.time - normalizedTime * stateLength / (speed == 0f ? 1f : speed);
            StatePlayed?.Invoke(this, stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_Name = m_State,
            m_Length = stateLength,
            m_NormalizedTime = stateLength > 0f ? (Time.time - m_StateStart) * speed / stateLength : 0f
        };
    }
}
