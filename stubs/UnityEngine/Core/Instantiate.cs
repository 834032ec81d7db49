// Stand-in for UnityEngine (Unity engine core): Instantiate's cloning and the inspector's serialized-field defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class SerialFields
    {
        internal static readonly Assembly Stubs = typeof(Object).Assembly;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool IsStub(Type t) => t.Assembly == Stubs;

        // Fields Unity would copy: all the engine's own state; in game types what Unity serializes.
        internal static IEnumerable<FieldInfo> Fields(Type type, bool serializedOnly)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (IsStub(t) ? !serializedOnly : IsSerialized(f))
                        yield return f;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && CanSerialize(f.FieldType, 0);

        static bool CanSerialize(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return depth == 0 && t.GetArrayRank() == 1 && CanSerialize(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && CanSerialize(t.GetGenericArguments()[0], 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsSealed) return false;
            return IsStub(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsCloneableClass(Type t) =>
            t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray
            && (IsStub(t) || t.IsDefined(typeof(SerializableAttribute), false));
    }

    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = original as GameObject ?? (original as Component)?.m_GameObject;
            if (root == null)
            {
                Object copy = (Object)CloneClass(original, map);
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component from, Component to)>();
            foreach (GameObject g in root.SelfAndDescendants())
            {
                var ng = new GameObject(false) { m_Name = g.m_Name, m_Tag = g.m_Tag, layer = g.layer, isStatic = g.isStatic, m_ActiveSelf = g.m_ActiveSelf };
                map[g] = ng;
                foreach (Component c in g.m_Components)
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    nc.m_GameObject = ng;
                    ng.m_Components.Add(nc);
                    if (c == g.m_Transform) ng.m_Transform = (Transform)nc;
                    map[c] = nc;
                    pairs.Add((c, nc));
                }
            }
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            var clone = (GameObject)map[root];
            clone.m_Name = root.m_Name + "(Clone)";
            Transform t = clone.m_Transform, src = root.m_Transform;
            t.m_Parent = null;
            bool asset = parent != null && parent.m_GameObject.m_IsAsset;
            int scene = parent != null ? parent.m_GameObject.m_Scene : SceneManagement.SceneManager.ActiveHandle;
            foreach (GameObject g in clone.SelfAndDescendants())
            {
                g.m_IsAsset = asset;
                g.m_Scene = scene;
                if (!asset) Engine.Register(g);
            }
            if (position.HasValue)
            {
                if (parent != null) SetParentQuiet(t, parent);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else
            {
                Vector3 pos = src.position;
                Quaternion rot = src.rotation;
                if (parent != null) SetParentQuiet(t, parent);
                if (parent == null || worldSpace)
                {
                    t.position = pos;
                    t.rotation = rot;
                }
            }
            if (!asset) Engine.Activate(clone);
            return map[original] as Object;
        }

        static void SetParentQuiet(Transform t, Transform parent)
        {
            t.m_Parent = parent;
            parent.m_Children.Add(t);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerialFields.Fields(from.GetType(), false)) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (map.TryGetValue(v, out object done)) return done;
            switch (v)
            {
                case Array a:
                {
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    map[v] = na;
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                    return na;
                }
                case Delegate d:
                    return d.Target != null && map.TryGetValue(d.Target, out object target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    map[v] = nl;
                    foreach (object e in list) nl.Add(Copy(e, map));
                    return nl;
                }
            }
            if (SerialFields.IsCloneableClass(v.GetType())) return CloneClass(v, map);
            return v.GetType().Namespace == "System.Collections.Generic" ? map[v] = Activator.CreateInstance(v.GetType(), v) : v;
        }

        static object CloneClass(object v, Dictionary<object, object> map)
        {
            Type t = v.GetType();
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }
    }

    static class Inspector
    {
        internal static bool IsAssetType(Type t) =>
            typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !typeof(GameObject).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)
            && SerialFields.IsStub(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>
        /// Fills the null serialized fields of a non-stub component. GameObject fields get a new
        /// child GameObject named after the field. Component fields get a component of their type
        /// added on such a child. Asset-type fields get a fresh instance. Unity, by contrast,
        /// leaves unassigned object-reference fields null.
        /// </summary>
        internal static void ApplyDefaults(Component c)
        {
            if (!SerialFields.IsStub(c.GetType())) Fill(c, c.m_GameObject, 0);
        }

        static void Fill(object target, GameObject owner, int depth)
        {
            foreach (FieldInfo f in SerialFields.Fields(target.GetType(), true))
                if (f.GetValue(target) == null && Default(f.FieldType, f.Name, owner, depth) is object v)
                    f.SetValue(target, v);
        }

        static object Default(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(GameObject)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (!SerialFields.IsStub(t) || t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
                GameObject g = Child(owner, name);
                return t == typeof(Transform) ? g.transform : t == typeof(RectTransform) ? g.AddComponent<RectTransform>() ?? g.transform : g.AddComponent(t);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (!IsAssetType(t)) return null;
                var asset = (Object)Activator.CreateInstance(t);
                asset.m_Name = name;
                return asset;
            }
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth >= 7 || !SerialFields.IsCloneableClass(t) || t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            object o = Activator.CreateInstance(t, true);
            if (!SerialFields.IsStub(t)) Fill(o, owner, depth + 1);
            return o;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var g = new GameObject(name);
            g.m_Transform.SetParent(owner.m_Transform, false);
            return g;
        }
    }
}
