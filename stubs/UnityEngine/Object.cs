// Stand-in for UnityEngine's Object (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        /// <summary>
        /// Set by Destroy at the end of the frame (or at once by DestroyImmediate); from then on the
        /// object compares equal to null, like Unity's destroyed objects.
        /// </summary>
        internal bool _destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x._destroyed;
            bool yNull = (object)y == null || y._destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        /// <summary>
        /// Deferred to the end of the frame, as in Unity.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                EngineLoop.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            GameObject gameObject = obj as GameObject;
            Component component = obj as Component;
            if (gameObject != null)
            {
                gameObject.DestroyHierarchy();
            }
            else if (component is Transform)
            {
                Debug.LogError("Can't destroy Transform component of " + component.name + ".");
            }
            else if (component != null)
            {
                component.gameObject.DestroyComponent(component);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        /// <summary>
        /// There is only one scene here, so every object is kept anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>
        /// Active scene objects only (no assets, no inactive objects). The array is of the asked type,
        /// so callers can cast it (e.g. to Checkpoint[]).
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject gameObject in EngineLoop.SceneObjects)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    found.Add(gameObject);
                }
                foreach (Component component in gameObject._components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, true, position, rotation);
        }

        /// <summary>
        /// Clones a GameObject (or the GameObject of a component, returning the clone's matching
        /// component; the scripts instantiate nothing else) with its components and children into
        /// the scene. Fields are copied shallowly (of a script, the serialized ones only); references
        /// to objects inside the cloned hierarchy (also inside arrays, lists and [Serializable]
        /// classes) point to the clones. Awake and OnEnable run afterwards.
        /// </summary>
        private static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                Debug.LogWarning("Instantiate: the object to instantiate is null.");
                return null;
            }
            Component originalComponent = original as Component;
            GameObject source = originalComponent != null ? originalComponent.gameObject : (GameObject)original;

            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject clone = source.CloneHierarchy(null, clones);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in clones)
            {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, clones);
                }
            }
            clone.transform.position = place ? position : source.transform.position;
            clone.transform.rotation = place ? rotation : source.transform.rotation;
            if (clone.activeInHierarchy)
            {
                clone.SendActivate();
            }
            return originalComponent != null ? clones[originalComponent] : clone;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> clones)
        {
            // MonoBehaviour's own fields are the engine's run state (coroutines, Start done) and
            // delegates are not serialized, so neither is copied. Of a script's other fields only the
            // serialized ones are (public and not [NonSerialized], or [SerializeField]); the engine's
            // own components keep all their state.
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                if (type == typeof(MonoBehaviour))
                {
                    continue;
                }
                bool script = type.Assembly != typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute), false) : field.IsDefined(typeof(SerializeField), false);
                    if (!typeof(Delegate).IsAssignableFrom(field.FieldType) && (serialized || !script))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), clones));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            if (value == null)
            {
                return null;
            }
            Object unityObject = value as Object;
            if (unityObject != null)
            {
                Object clone;
                return clones.TryGetValue(unityObject, out clone) ? clone : value;
            }
            Type type = value.GetType();
            Array array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyValue(copy.GetValue(i), clones), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, clones));
                }
                return copy;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !(value is Delegate))
            {
                object copy = MemberwiseCloneMethod.Invoke(value, null);
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(copy, CopyValue(field.GetValue(copy), clones));
                    }
                }
                return copy;
            }
            return value;
        }

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
