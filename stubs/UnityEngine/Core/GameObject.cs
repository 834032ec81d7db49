// Stand-in for UnityEngine (Unity engine core): GameObject with components, active state, tags, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The public constructors register each GameObject with Engine and keep its Transform first in
    /// the component list. Adding a component to a live object wakes it at once, and SetActive
    /// calls Engine.Activate or Deactivate only when activeInHierarchy actually changes.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal int m_Scene;
        internal string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            m_Scene = SceneManager.ActiveHandle;
            Engine.Register(this);
            m_Transform = (Transform)AttachComponent(typeof(Transform));
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(bool asset)
        {
            m_IsAsset = asset;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is stored here, whereas Unity throws when the tag is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        public Scene scene => SceneManager.SceneOf(m_Scene);
        internal bool IsLive => !m_IsAsset && !m_Destroyed;

        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (m_IsAsset) return;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        internal Component AttachComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                if (m_Transform != null)
                {
                    c.CopyTransform(m_Transform);
                    m_Components.RemoveRef(m_Transform);
                }
                m_Transform = (Transform)c;
                m_Components.Insert(0, c);
            }
            else m_Components.Add(c);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType)) return null;
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform) && m_Transform is RectTransform) return null;
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = AttachComponent(componentType);
            Inspector.ApplyDefaults(c);
            if (IsLive) Engine.Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (GameObject g in child.m_GameObject.SelfAndDescendants()) yield return g;
        }

        IEnumerable<Component> InChildren(Type type, bool includeInactive) =>
            SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.m_Components).Where(type.IsInstanceOfType);

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (Component c in t.m_GameObject.m_Components)
                        if (type.IsInstanceOfType(c)) yield return c;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component GetComponentInParent(Type type, bool includeInactive = false) => InParent(type, includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c && c.m_GameObject == this) received |= Engine.SendTo(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject g in Engine.LiveObjects())
            {
                if (!g.activeInHierarchy || g.m_Name != path[0] || name.StartsWith("/") && g.m_Transform.m_Parent != null) continue;
                Transform t = path.Length == 1 ? g.m_Transform : g.m_Transform.Find(string.Join("/", path.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}
