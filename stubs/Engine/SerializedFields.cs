// Stand-in for the Unity engine: what the engine's serializer gives a script: which fields are serialized,
// the blank values an editor-made scene or prefab holds, and the deep copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private const int MaxBlankDepth = 2;
        private static int _depth;
        private static readonly Dictionary<Component, int> _depths = new Dictionary<Component, int>();

        /// <summary>Fields a prefab description sets to null on purpose (a reference wired at run time): they get no blank.</summary>
        internal static readonly HashSet<KeyValuePair<Component, string>> KeptNull = new HashSet<KeyValuePair<Component, string>>();

        /// <summary>The fields the engine serializes for a type: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        public static IEnumerable<FieldInfo> Of(Type type, bool allFields)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields the compiler generates are skipped, so an auto-property backing field
                    // marked [field: SerializeField] is never serialized here, unlike Unity, which
                    // serializes it.
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                        continue;
                    if (allFields || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        yield return f;
                }
            }
        }

        private static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        /// <summary>Gives null serialized fields of freshly built components the values an editor-made object holds.</summary>
        public static void FillPending(List<Component> pending)
        {
            for (int i = 0; i < pending.Count; i++)
            {
                Component c = pending[i];
                int depth;
                if (!_depths.TryGetValue(c, out depth))
                    depth = 0;
                _depths.Remove(c);
                if (IsEngineType(c.GetType()))
                    continue;
                foreach (FieldInfo f in Of(c.GetType(), false))
                    if (f.GetValue(c) == null && !KeptNull.Remove(new KeyValuePair<Component, string>(c, f.Name)))
                    {
                        object blank = Blank(f.FieldType, f.Name, c, depth);
                        if (blank != null)
                            f.SetValue(c, blank);
                    }
            }
        }

        private static object Blank(Type type, string name, Component owner, int depth)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (typeof(UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract)
                return Activator.CreateInstance(type);
            // Unlike Unity, where an unassigned GameObject or component reference in an
            // editor-made object stays null, this stub builds a child object named after the field
            // under the owner and returns that object, its transform or a new component on it;
            // such a component gets its own blanks one level deeper, and at MaxBlankDepth (2) the
            // field stays null.
            if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                if (depth >= MaxBlankDepth)
                    return null;
                GameObject child = new GameObject(name);
                child.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject))
                    return child;
                if (typeof(Transform).IsAssignableFrom(type))
                    return child.transform;
                Component added = child.AddComponent(type);
                _depths[added] = depth + 1;
                return added;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract
                && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null && depth < 4)
            {
                object value = Activator.CreateInstance(type);
                foreach (FieldInfo f in Of(type, false))
                    if (f.GetValue(value) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(value, Blank(f.FieldType, f.Name, owner, depth + 1));
                return value;
            }
            return null;
        }

        /// <summary>Copies the serialized state of one component onto its clone, pointing references inside the copied tree into the copy.</summary>
        public static void Copy(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = IsEngineType(from.GetType());
            foreach (FieldInfo f in Of(from.GetType(), engine))
            {
                object value = CopyValue(f.GetValue(from), map, engine, 0, out bool keep);
                if (keep)
                    f.SetValue(to, value);
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool engine, int depth, out bool keep)
        {
            keep = true;
            if (value == null)
                return null;
            Type type = value.GetType();
            if (value is Object obj)
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
                return value;
            if (type.IsValueType)
                return value;
            // The clone gets a new, empty event, so persistent listeners set on the original are
            // lost, unlike Unity's Instantiate, which copies them.
            if (value is UnityEventBase)
                return Activator.CreateInstance(type);
            if (depth > 8)
            {
                keep = false;
                return null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, engine, depth + 1, out _), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map, engine, depth + 1, out _));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate) && !(value is IDictionary))
            {
                object copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo f in Of(type, true))
                {
                    object v = CopyValue(f.GetValue(value), map, engine, depth + 1, out bool keepField);
                    if (keepField)
                        f.SetValue(copy, v);
                }
                return copy;
            }
            keep = false;
            return null;
        }
    }

    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return original.CloneAsset();

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = null;
            EngineHost.Build(false, () =>
            {
                copy = CopyTree(source, map, pairs);
                foreach (KeyValuePair<Component, Component> pair in pairs)
                    SerializedFields.Copy(pair.Key, pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (parent != null)
                    copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue)
                    copy.transform.position = position.Value;
                if (rotation.HasValue)
                    copy.transform.rotation = rotation.Value;
            }, fill: false);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy._activeSelf = source._activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            Transform st = source.transform;
            Transform ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            RectTransform sr = (RectTransform)st;
            RectTransform cr = (RectTransform)ct;
            cr.anchorMin = sr.anchorMin;
            cr.anchorMax = sr.anchorMax;
            cr.pivot = sr.pivot;
            cr.sizeDelta = sr.sizeDelta;
            map[st] = ct;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc._gameObject = copy;
                if (c is Behaviour b)
                    ((Behaviour)cc)._enabled = b._enabled;
                copy._components.Add(cc);
                EngineHost.ComponentAddedToBuild(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st._children)
            {
                if (child._destroyed)
                    continue;
                GameObject childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform._parent = ct;
                ct._children.Add(childCopy.transform);
            }
            return copy;
        }
    }
}
