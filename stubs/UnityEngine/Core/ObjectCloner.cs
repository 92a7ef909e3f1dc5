// Stand-in for the Unity engine: what Object.Instantiate copies (host side).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Host side (not Unity API): Instantiate. A GameObject is cloned with its hierarchy; every
    /// component of the clone is a new instance (its field initializers run) that gets copies of
    /// the original's serialized fields: public or [SerializeField] instance fields that are not
    /// static, readonly or [NonSerialized], of a serializable type (primitives, enums, strings,
    /// Unity value types, [Serializable] classes and structs copied deeply, arrays and List&lt;T&gt;
    /// of those, and UnityEngine.Object references, which point at their clones when they lie
    /// inside the cloned hierarchy). As in the engine, a null array, list or serializable class
    /// comes out empty, and nesting stops at depth 10.
    /// </summary>
    internal static class ObjectCloner
    {
        const string CloneSuffix = "(Clone)";
        const int MaxDepth = 10;
        const BindingFlags DeclaredInstanceFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, bool> s_serializableTypes = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly object s_lock = new object();

        internal static T Instantiate<T>(T original, Transform parent, bool usePose, Vector3 position, Quaternion rotation)
            where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject gameObject:
                    return (T)(Object)CloneHierarchy(gameObject, parent, usePose, position, rotation, map);
                case Component component:
                    CloneHierarchy(component.gameObject, parent, usePose, position, rotation, map);
                    return (T)map[component];
                case ScriptableObject scriptableObject:
                    return (T)(Object)CloneScriptableObject(scriptableObject, map);
                default:
                    Object copy = original.HostInstantiate();
                    if (copy.GetInstanceID() == original.GetInstanceID())
                    {
                        copy.AssignNewInstanceId();
                    }
                    copy.name = original.name + CloneSuffix;
                    return (T)copy;
            }
        }

        static GameObject CloneHierarchy(GameObject original, Transform parent, bool usePose, Vector3 position, Quaternion rotation, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component Original, Component Clone)>();
            GameObject root = CloneObjectTree(original, map, pairs);
            root.name = original.name + CloneSuffix;

            foreach ((Component source, Component clone) in pairs)
            {
                CopySerializedFields(source, clone, source.GetType(), map, 0);
                clone.hideFlags = source.hideFlags;
                if (source is Behaviour sourceBehaviour)
                {
                    ((Behaviour)clone).SetEnabledQuietly(sourceBehaviour.enabled);
                }
            }
            foreach ((Component _, Component clone) in pairs)
            {
                clone.HostOnAttached();
            }

            if (parent != null)
            {
                root.transform.AttachToParent(parent);
            }
            else if (!usePose && original.transform.parent != null)
            {
                // A clone of a child object becomes a root at the original's world pose.
                root.transform.localPosition = original.transform.position;
                root.transform.localRotation = original.transform.rotation;
                root.transform.localScale = original.transform.lossyScale;
            }
            if (usePose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            SceneRuntime.ActivateNewHierarchy(root);
            return root;
        }

        // The objects and components of the clone, no fields copied and no messages sent yet.
        static GameObject CloneObjectTree(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(original.name);
            clone.SetActiveSelfQuietly(original.activeSelf);
            clone.layer = original.layer;
            clone.tag = original.tag;
            clone.hideFlags = original.hideFlags;
            map[original] = clone;

            Transform source = original.transform;
            Transform target = clone.transform;
            map[source] = target;
            target.hideFlags = source.hideFlags;
            target.localPosition = source.localPosition;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;

            foreach (Component component in original.Components.ToArray())
            {
                if (component is Transform || component.IsDestroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                SceneRuntime.AttachComponent(clone, copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }

            foreach (Transform child in source.Children.ToArray())
            {
                if (child.IsDestroyed)
                {
                    continue;
                }
                GameObject childClone = CloneObjectTree(child.gameObject, map, pairs);
                childClone.transform.AttachToParent(target);
            }
            return clone;
        }

        static ScriptableObject CloneScriptableObject(ScriptableObject original, Dictionary<Object, Object> map)
        {
            Type type = original.GetType();
            var clone = (ScriptableObject)Activator.CreateInstance(type, true);
            map[original] = clone;
            CopySerializedFields(original, clone, type, map, 0);
            clone.name = original.name + CloneSuffix;
            SceneRuntime.AwakenScriptableObject(clone);
            return clone;
        }

        static void CopySerializedFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields(type))
            {
                object value = field.GetValue(source);
                field.SetValue(target, CopyValue(value, field.FieldType, map, depth));
            }
        }

        static object CopyValue(object value, Type declaredType, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return EmptyValue(declaredType, depth);
            }
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out Object clone) ? clone : reference;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }
            if (value is Array array)
            {
                Type elementType = declaredType.IsArray ? declaredType.GetElementType() : type.GetElementType();
                Array copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), elementType, map, depth), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                Type elementType = type.GetGenericArguments()[0];
                var source = (IList)value;
                var copy = (IList)Activator.CreateInstance(type, source.Count);
                foreach (object element in source)
                {
                    copy.Add(CopyValue(element, elementType, map, depth));
                }
                return copy;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
            {
                // The engine's own value types (Vector3, Color, Bounds...) copy as they are.
                return value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            // Serialized by the declared type, as the engine does (no polymorphism).
            Type copyType = IsSerializableType(declaredType) && !declaredType.IsAbstract ? declaredType : type;
            object result = CreateDefault(copyType);
            CopySerializedFields(value, result, copyType, map, depth + 1);
            return result;
        }

        // What a null field of the type comes out as: empty arrays and lists, a new instance of
        // a serializable class, null for references to Objects.
        static object EmptyValue(Type declaredType, int depth)
        {
            if (declaredType.IsArray)
            {
                return Array.CreateInstance(declaredType.GetElementType(), 0);
            }
            if (IsList(declaredType))
            {
                return Activator.CreateInstance(declaredType);
            }
            if (declaredType == typeof(string) || typeof(Object).IsAssignableFrom(declaredType) || declaredType.IsValueType)
            {
                return null;
            }
            if (depth >= MaxDepth || declaredType.IsAbstract)
            {
                return null;
            }
            return CreateDefault(declaredType);
        }

        static object CreateDefault(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_lock)
            {
                if (s_serializedFields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
            }
            var fields = new List<FieldInfo>();
            for (Type current = type; current != null && current != typeof(Object) && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(DeclaredInstanceFields))
                {
                    if (IsSerializedField(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            FieldInfo[] result = fields.ToArray();
            lock (s_lock)
            {
                s_serializedFields[type] = result;
            }
            return result;
        }

        static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        static bool IsSerializableType(Type type)
        {
            lock (s_lock)
            {
                if (s_serializableTypes.TryGetValue(type, out bool cached))
                {
                    return cached;
                }
            }
            bool result = ComputeSerializable(type);
            lock (s_lock)
            {
                s_serializableTypes[type] = result;
            }
            return result;
        }

        static bool ComputeSerializable(Type type)
        {
            if (type == typeof(string) || type.IsEnum)
            {
                return true;
            }
            if (type.IsPrimitive)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                return type.GetArrayRank() == 1 && !element.IsArray && !IsList(element) && IsSerializableType(element);
            }
            if (IsList(type))
            {
                Type element = type.GetGenericArguments()[0];
                return !element.IsArray && !IsList(element) && IsSerializableType(element);
            }
            if (type.IsInterface || type.IsPointer || type.IsByRef || type.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.Assembly == typeof(Object).Assembly)
            {
                // The engine's value types, and its [Serializable] classes (Gradient...).
                return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
            }
            if (type.Assembly == typeof(object).Assembly || (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract;
        }

        static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }
    }
}
