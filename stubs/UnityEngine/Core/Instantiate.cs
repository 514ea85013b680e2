// Stand-in for Unity's Object.Instantiate cloning (Unity can't run here): copies a GameObject hierarchy (or a
// ScriptableObject / other engine object), making each component anew through its parameterless constructor
// and then copying its serialized fields the way Unity's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private const int MaxCopyDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool useParent, bool worldPose,
            Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);

            GameObject source = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                source = sourceComponent.m_GameObject;
            }
            if (ReferenceEquals(source, null))
            {
                // A ScriptableObject, material, mesh...: a new instance with the fields copied.
                Object copy = (Object)CreateObject(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.m_Name = original.m_Name + "(Clone)";
                ScriptableObject so = copy as ScriptableObject;
                if (so != null)
                {
                    AwakeScriptableObject(so);
                }
                return copy;
            }

            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            s_Suspended++;
            try
            {
                root = CloneTree(source, null, map, pairs);
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
                root.m_Name = source.m_Name + "(Clone)";
                Transform rt = root.m_Transform;
                Transform st = source.m_Transform;
                if (useParent && !ReferenceEquals(parent, null))
                {
                    rt.SetParent(parent, false);
                }
                if (worldPose)
                {
                    rt.position = position;
                    rt.rotation = rotation;
                }
                else if (!useParent && !ReferenceEquals(st.m_Parent, null))
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
                foreach (KeyValuePair<Component, Component> pair in pairs)
                {
                    try
                    {
                        pair.Value.OnComponentAdded();
                    }
                    catch (Exception e)
                    {
                        ReportException(e);
                    }
                }
            }
            finally
            {
                s_Suspended--;
            }

            // Awake/OnEnable now (during a scene build: when the build ends).
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                MonoBehaviour mb = pair.Value as MonoBehaviour;
                if (mb != null)
                {
                    Refresh(mb);
                }
            }
            if (sourceComponent != null)
            {
                Object clone;
                map.TryGetValue(sourceComponent, out clone);
                return clone;
            }
            return root;
        }

        // New objects with the same name, tag, layer, activeSelf, local pose and component types; fields later.
        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = new GameObject(src.m_Name);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            Transform st = src.m_Transform;
            Transform dt = dst.m_Transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            if (!ReferenceEquals(parent, null))
            {
                dt.SetParentRaw(parent);
            }
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = (Component)CreateObject(c.GetType());
                if (copy == null)
                {
                    continue;
                }
                Attach(dst, copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.m_Children.ToArray())
            {
                CloneTree(child.m_GameObject, dt, map, pairs);
            }
            return dst;
        }

        // Through the (possibly non-public) parameterless constructor, so field initializers run.
        private static object CreateObject(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- field copying

        private static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            ISerializationCallbackReceiver before = src as ISerializationCallbackReceiver;
            if (before != null)
            {
                try
                {
                    before.OnBeforeSerialize();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
            for (Type t = src.GetType(); t != null && !IsCoreBase(t) && !IsSystemType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in FieldsToCopy(t))
                {
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
            Behaviour b = src as Behaviour;
            if (b != null)
            {
                ((Behaviour)dst).m_Enabled = b.m_Enabled;
            }
            ISerializationCallbackReceiver after = dst as ISerializationCallbackReceiver;
            if (after != null)
            {
                try
                {
                    after.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        // Fields declared by t that a clone gets. The engine's own stand-in types (this assembly): every instance
        // field except [NonSerialized] ones and readonly value fields (ids). Project types: like Unity's
        // serializer, public or [SerializeField] fields, not readonly, not [NonSerialized], of a type Unity
        // serializes (others keep the value their initializer gave).
        private static FieldInfo[] FieldsToCopy(Type t)
        {
            FieldInfo[] fields;
            if (s_CopyFields.TryGetValue(t, out fields))
            {
                return fields;
            }
            bool engineType = t.Assembly == typeof(Object).Assembly;
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    continue;
                }
                if (engineType)
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType)
                    {
                        continue;
                    }
                }
                else if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    || !IsSerializedType(f.FieldType))
                {
                    continue;
                }
                list.Add(f);
            }
            fields = list.ToArray();
            s_CopyFields[t] = fields;
            return fields;
        }

        private static bool IsSerializedType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            // Every struct counts as serialized here, including custom ones without
            // [Serializable], unlike Unity, which serializes a custom struct only when it is
            // marked [Serializable].
            if (t.IsValueType)
            {
                return true;
            }
            if (t.IsArray)
            {
                // Recursing on the element type lets jagged arrays and lists of lists through
                // (int[][] gives true), unlike Unity's serializer, which skips nested containers.
                return t.GetArrayRank() == 1 && IsSerializedType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializedType(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || IsSystemType(t))
            {
                return false;
            }
            return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSystemType(Type t)
        {
            string assembly = t.Assembly.GetName().Name;
            return t.Assembly == typeof(object).Assembly || assembly.StartsWith("System", StringComparison.Ordinal)
                || assembly.StartsWith("Microsoft", StringComparison.Ordinal);
        }

        // References into the cloned hierarchy point at the clones; other engine objects stay shared; arrays,
        // lists and dictionaries become new collections; serializable plain classes are deep-copied.
        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field value stays null in the clone here, unlike Unity's serializer, which
            // gives the clone an empty array or list, or a new instance of a serializable class,
            // where the original held null.
            if (value == null)
            {
                return null;
            }
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsValueType || value is string)
            {
                return value;
            }
            Delegate d = value as Delegate;
            if (d != null)
            {
                return RemapDelegate(d, map);
            }
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    copy[CopyValue(entry.Key, map, depth)] = CopyValue(entry.Value, map, depth);
                }
                return copy;
            }
            if (depth < MaxCopyDepth && !IsSystemType(t)
                && (t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false)))
            {
                // The copy is made of the value's runtime type, so a subclass instance stays a
                // subclass, unlike Unity's serializer, which without [SerializeReference] copies a
                // plain class field as its declared type and drops the subclass data.
                object copy = CreateObject(t);
                if (copy != null)
                {
                    CopyFields(value, copy, map, depth + 1);
                    return copy;
                }
            }
            return value;
        }

        // A delegate bound to an object of the cloned hierarchy is bound to that object's clone.
        private static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                Object target = part.Target as Object;
                Object mapped;
                if (!ReferenceEquals(target, null) && map.TryGetValue(target, out mapped))
                {
                    try
                    {
                        p = Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
                    }
                    catch (ArgumentException)
                    {
                        p = part;
                    }
                }
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
