// Stand-in for the engine's serialization as Instantiate uses it: which fields are serialized, their defaults, and the
// deep copy of a hierarchy with references inside it pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Dictionary<Type, List<FieldInfo>> serialized = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Public instance fields and [SerializeField] ones through the class chain, of types the engine serializes.</summary>
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        list.Add(f);
            return serialized[type] = list;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as List<List<int>> or int[][] pass this check, because
            // arrays and lists only test their element type, whereas Unity does not serialize a
            // collection of collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericTypeDefinition || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            // Any type marked [Serializable] passes here, and that takes in Dictionary<,> from the
            // class library, whereas Unity serializes no dictionaries.
            return t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        /// <summary>As the engine's deserialization leaves a new component: no null strings, arrays, lists or events.</summary>
        internal static void InitSerialized(object o)
        {
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || f.GetValue(o) != null) continue;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(o, Activator.CreateInstance(t));
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = Build(go, map);
            copy.name = go.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            var t = copy.transform;
            var source = go.transform;
            t.m_LocalPosition = source.m_LocalPosition;
            t.m_LocalScale = source.m_LocalScale;
            if (parent == null)
            {
                t.m_LocalPosition = source.position;
                var scene = Engine.ActiveOrDefaultScene();
                Engine.SetScene(copy, scene);
                scene.roots.Add(copy);
            }
            else
            {
                t.m_Parent = parent;
                parent.children.Add(t);
                Engine.SetScene(copy, parent.gameObject.sceneData);
                if (worldSpace) t.position = source.position;
            }
            Engine.Activate(copy);
            return (Object)map[original];
        }

        // The hierarchy with fresh components (field initializers run); fields are copied once every copy exists.
        static GameObject Build(GameObject go, Dictionary<object, object> map)
        {
            var copy = new GameObject(go.name, null) { m_Active = go.m_Active };
            map[go] = copy;
            map[go.transform] = copy.transform;
            var rt = (RectTransform)copy.transform;
            rt.m_LocalPosition = go.transform.m_LocalPosition;
            rt.m_LocalScale = go.transform.m_LocalScale;
            rt.m_SizeDelta = ((RectTransform)go.transform).m_SizeDelta;
            foreach (var c in go.components)
                if (!c.destroyed && !(c is Transform))
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.m_GameObject = copy;
                    copy.components.Add(cc);
                    map[c] = cc;
                }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.destroyed) continue;
                var cc = Build(child.gameObject, map).transform;
                cc.m_Parent = copy.transform;
                copy.transform.children.Add(cc);
            }
            return copy;
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case string _: return value;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in l) list.Add(Copy(e, map));
                    return list;
                case UnityEventBase ev:
                    var evCopy = (UnityEventBase)Activator.CreateInstance(value.GetType(), true);
                    foreach (var p in ev.persistentCalls)
                        evCopy.persistentCalls.Add(new PersistentCall
                        {
                            target = (Object)Copy(p.target, map), methodName = p.methodName,
                            hasArgument = p.hasArgument, argument = Copy(p.argument, map)
                        });
                    return evCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Namespace == "UnityEngine")) return value;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
