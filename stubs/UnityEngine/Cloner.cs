// Stand-in for the Unity engine's Instantiate (copies a hierarchy and its serialized fields): not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Events;

namespace StandIn
{
    internal static class Cloner
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly string[] poseFields = { "<localPosition>k__BackingField", "<localRotation>k__BackingField", "<localScale>k__BackingField" };

        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // Any other kind of object gets only a shallow MemberwiseClone here, so its
                // reference-type fields such as lists and arrays stay shared with the original;
                // Unity copies such an object through its serializer, which gives the copy its own
                // serialized data.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", All).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject clone;
            Engine.BeginDefer();
            try
            {
                clone = CloneObject(source, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map.ToList())
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                Transform t = clone.transform;
                Transform s = source.transform;
                if (parent != null && !worldStays)
                {
                    t.SetParent(parent, false);
                    t.localPosition = s.localPosition;
                    t.localRotation = s.localRotation;
                }
                else
                {
                    t.position = s.position;
                    t.rotation = s.rotation;
                    t.localScale = s.lossyScale;
                    if (parent != null) t.SetParent(parent, true);
                }
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally
            {
                Engine.EndDefer();
            }
            Engine.EnteredScene(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeFlag = source.activeFlag;
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectField = go;
                go.components.Add(copy);
                copy.OnAttached();
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map);
                Engine.RemoveRoot(childCopy);
                childCopy.transform.parentField = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            foreach (Component c in go.components.Skip(1)) Engine.ComponentAdded(c);
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(All))
                {
                    if (t == typeof(Behaviour)) { if (f.Name != "enabledFlag") continue; }
                    else if (t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                    else if (t == typeof(Transform)) { if (!poseFields.Contains(f.Name)) continue; }
                    else if (t.Assembly == typeof(Object).Assembly && engineType) { }
                    else if (!Serialized(f)) continue;
                    if (f.GetValue(from) is UnityEvent e && f.GetValue(to) is UnityEvent copy) e.CopyPersistentTo(copy, o => (Object)Map(o, map, 0));
                    if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(from);
                    if (!engineType && !Serializable(f.FieldType)) continue;
                    f.SetValue(to, Map(value, map, 0));
                }
            }
        }

        private static bool Serialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !f.IsLiteral
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Any struct counts as serializable here, even without [Serializable]; Unity
            // serializes a custom struct field only when the struct carries that attribute.
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object Map(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Map(item, map, depth));
                return list;
            }
            // Copying by value stops after seven nested levels here, and deeper objects are then
            // shared with the original by reference; Unity's serializer goes down to ten levels.
            if (depth < 7 && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(All).Where(Serialized))
                        f.SetValue(copy, Map(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
