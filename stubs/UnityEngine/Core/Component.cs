// Stand-in for UnityEngine (Unity engine core): Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_OnEnableCalled, m_Started;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        internal virtual void CopyTransform(Transform from)
        {
        }

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_GameObject.GetComponentInParent(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            m_GameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            m_GameObject.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.IsLive || !m_Awoken) return;
                if (value && m_GameObject.activeInHierarchy) Engine.Wake(this);
                else if (!value && m_OnEnableCalled) Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_OnEnableCalled && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName, object value = null) =>
            StartCoroutine((IEnumerator)Engine.Call(this, methodName, value));

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.m_Routine == routine);
        public void StopCoroutine(string methodName) => Coroutine.StopWhere(c => ReferenceEquals(c.m_Owner, this) && c.m_Method == methodName);
        public void StopAllCoroutines() => Coroutine.StopWhere(c => ReferenceEquals(c.m_Owner, this));

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.s_Invokes.Add(new Engine.Invocation { Owner = this, Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        public void CancelInvoke() => Engine.s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this));
        public void CancelInvoke(string methodName) => Engine.s_Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this) && i.Method == methodName);
        public bool IsInvoking(string methodName) => Engine.s_Invokes.Exists(i => ReferenceEquals(i.Owner, this) && i.Method == methodName);
        public bool IsInvoking() => Engine.s_Invokes.Exists(i => ReferenceEquals(i.Owner, this));
    }
}
