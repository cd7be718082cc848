// Stand-in for Unity's Instantiate (Unity can't be had here): deep copy of a hierarchy's serialized fields, re-pointed to the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Suspend();
            try
            {
                GameObject root = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                root._name = source._name + "(Clone)";
                Transform t = root._transform;
                if (parent == null || worldStays)
                {
                    t.position = source._transform.position;
                    t.rotation = source._transform.rotation;
                }
                if (parent != null) t.SetParent(parent, worldStays);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
            }
            finally
            {
                Resume();
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source._name) { _activeSelf = source._activeSelf, layer = source.layer, tag = source.tag };
            if (source._transform is RectTransform) MakeRect(go);
            go._transform.CopyFrom(source._transform);
            map[source] = go;
            map[source._transform] = go._transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go._components.Add(copy);
                map[c] = copy;
                ComponentAdded(copy);
            }
            foreach (Transform child in source._transform._children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy._transform._parent = go._transform;
                go._transform._children.Add(childCopy._transform);
            }
            return go;
        }

        // Non-GameObject assets (materials, ScriptableObjects...): a member-wise copy with its own collections.
        private static Object CloneAsset(Object original)
        {
            var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.Renew();
            copy._name = original.name + "(Clone)";
            for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object v = f.GetValue(copy);
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v is ICollection && v.GetType().IsGenericType) f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                }
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f)) yield return f;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                object v = CopyValue(f.GetValue(source), map, depth);
                if (v != Skip) f.SetValue(target, v);
            }
        }

        internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (depth > 10) return Skip;
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object v = CopyValue(a.GetValue(i), map, depth + 1);
                    if (v != Skip) copy.SetValue(v, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map, depth + 1);
                    list.Add(v == Skip ? null : v);
                }
                return list;
            }
            if (t.IsValueType)
            {
                CopyFields(value, value, map, depth + 1);
                return value;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.IsAbstract || (t.Namespace ?? "").StartsWith("System")) return Skip;
            object obj = New(t);
            CopyFields(value, obj, map, depth + 1);
            return obj;
        }

        // Unity's serializer never leaves a serialized array, list, string or [Serializable] class field null.
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 5) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t)
                    : t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !(t.Namespace ?? "").StartsWith("System") ? New(t) : null;
                if (v == null) continue;
                if (!t.IsArray && !(v is string) && !(v is IList)) FillDefaults(v, depth + 1);
                f.SetValue(target, v);
            }
        }

        internal static object New(Type t)
            => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
    }
}
