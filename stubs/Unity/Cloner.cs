// Stand-in for the engine's serialisation as Instantiate and scene loading use it: serialised fields are copied,
// references into the cloned hierarchy point at the clones, and serialised fields are never left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            PlayerLoop.Suspend();
            var root = Build(source, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component component)
                    CopyFields(component, pair.Value, map);
            }
            root.transform.SetParent(parent, false);
            if (position.HasValue)
                root.transform.position = position.Value;
            if (rotation.HasValue)
                root.transform.rotation = rotation.Value;
            PlayerLoop.Resume();
            root.UpdateActivation();
            return map[original];
        }

        private static GameObject Build(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name + "(Clone)", source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => c is not Transform))
                map[component] = clone.AddComponent(component.GetType());
            foreach (var child in source.transform.children)
            {
                var childClone = Build(child.gameObject, map);
                childClone.name = child.gameObject.name;
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized)
                        continue;
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                        yield return field;
                }
            }
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                var value = CloneValue(field.GetValue(source), field.FieldType, map);
                if (value != Skip)
                    field.SetValue(target, value);
            }
        }

        /// <summary>
        /// Gives serialised fields the values the engine's deserialisation leaves: empty strings, lists and
        /// arrays and new instances of serialisable classes where the field was null.
        /// </summary>
        public static void Normalize(object target)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var value = field.GetValue(target);
                if (value == null)
                {
                    value = CloneValue(null, field.FieldType, null);
                    if (value != Skip)
                        field.SetValue(target, value);
                }
                else if (IsSerializableClass(field.FieldType))
                {
                    Normalize(value);
                }
            }
        }

        /// <summary>
        /// Generic types are left out here, so fields of a generic [Serializable] class are
        /// skipped, where Unity serialises them.
        /// </summary>
        private static bool IsSerializableClass(Type type) =>
            !type.IsGenericType && !type.IsArray && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type)
            && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);

        private static bool IsListType(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static bool IsSerializable(Type type) =>
            type == typeof(string) || type.IsPrimitive || type.IsEnum || typeof(Object).IsAssignableFrom(type)
            || typeof(Events.UnityEventBase).IsAssignableFrom(type) || (type.IsValueType && type.Assembly == typeof(Object).Assembly)
            || IsSerializableClass(type);

        private static object CloneValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (type == typeof(string))
                return value ?? "";
            if (type.IsPrimitive || type.IsEnum)
                return value;
            if (typeof(Object).IsAssignableFrom(type))
                return value is Object obj && map != null && map.TryGetValue(obj, out var mapped) ? mapped : value;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type))
                return value == null ? Activator.CreateInstance(type) : ((Events.UnityEventBase)value).Clone(map);
            if (type.IsArray && IsSerializable(type.GetElementType()))
            {
                var element = type.GetElementType();
                var source = (Array)value ?? Array.CreateInstance(element, 0);
                var array = Array.CreateInstance(element, source.Length);
                for (var i = 0; i < source.Length; i++)
                    array.SetValue(CloneValue(source.GetValue(i), element, map), i);
                return array;
            }
            if (IsListType(type) && IsSerializable(type.GetGenericArguments()[0]))
            {
                var element = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value ?? Array.Empty<object>())
                    list.Add(CloneValue(item, element, map));
                return list;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                return value;
            // A null field of a class type gets a new instance, and the instance's own null fields
            // are filled the same way, with no bound on the depth; Unity stops such nesting at a
            // depth of ten.
            if (IsSerializableClass(type))
            {
                var copy = Activator.CreateInstance(type);
                if (value != null)
                    CopyFields(value, copy, map);
                else
                    Normalize(copy);
                return copy;
            }
            return Skip;
        }

        /// <summary>
        /// A listener keeps pointing at objects of the clone: its target, or the objects its closure captured.
        /// </summary>
        public static Delegate Remap(Delegate listener, Dictionary<Object, Object> map)
        {
            var target = RemapTarget(listener.Target, map);
            return target == null ? listener : Delegate.CreateDelegate(listener.GetType(), target, listener.Method);
        }

        private static object RemapTarget(object target, Dictionary<Object, Object> map)
        {
            if (target is Object obj)
                return map != null && map.TryGetValue(obj, out var mapped) ? mapped : obj;
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                return target;
            var copy = RuntimeHelpers.GetUninitializedObject(target.GetType());
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(copy, RemapTarget(field.GetValue(target), map));
            return copy;
        }
    }
}
