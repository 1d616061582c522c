// Stand-in for UnityEngine's GameObject (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private readonly Transform _transform;
        private bool _activeSelf = true;

        /// <summary>
        /// True for an object built by Resources.Load: not in the scene, never sent messages.
        /// </summary>
        internal readonly bool _isAsset;

        /// <summary>
        /// Only the named constructor exists here; Unity also has a parameterless one, naming the
        /// object "New Game Object", and one that takes component types.
        /// </summary>
        public GameObject(string name)
            : this(name, false)
        {
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            tag = "Untagged";
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!isAsset)
            {
                EngineLoop.SceneObjects.Add(this);
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted; Unity rejects a tag that is not defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is kept; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            ActivationChanged(wasActive);
        }

        /// <summary>
        /// Sends OnEnable (and Awake the first time) or OnDisable down the hierarchy when
        /// activeInHierarchy changed, after SetActive or a new parent.
        /// </summary>
        internal void ActivationChanged(bool wasActive)
        {
            bool active = activeInHierarchy;
            if (active == wasActive || _isAsset)
            {
                return;
            }
            if (active)
            {
                SendActivate();
            }
            else
            {
                SendDeactivate();
            }
        }

        internal void SendActivate()
        {
            foreach (Component component in _components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && activeInHierarchy)
                {
                    behaviour.Activate();
                }
            }
            foreach (Transform child in _transform)
            {
                if (child.gameObject.activeSelf && activeInHierarchy)
                {
                    child.gameObject.SendActivate();
                }
            }
        }

        private void SendDeactivate()
        {
            foreach (Component component in _components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    behaviour.Deactivate(true);
                }
            }
            foreach (Transform child in _transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.SendDeactivate();
                }
            }
        }

        /// <summary>
        /// RequireComponent is not read, so required components are not added first, as Unity adds
        /// them.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T), true);
        }

        /// <summary>
        /// Awake, then OnEnable, run at once when the object is active in the scene (Start before the
        /// component's first Update); the prefab reader and Instantiate add without messages.
        /// </summary>
        internal Component AddComponent(Type type, bool sendMessages)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && !_isAsset)
            {
                EngineLoop.Register(behaviour);
                if (sendMessages && activeInHierarchy)
                {
                    behaviour.Activate();
                }
            }
            return component;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in _components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// The Component constraint rules out interfaces, which Unity's GetComponent&lt;T&gt;
        /// accepts.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component component in _components)
            {
                T match = component as T;
                if (match != null)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Depth first over this object and its children, active objects only.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents<T>());
            foreach (Transform child in _transform)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.SceneObjects.FindAll(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// The first active scene object with this name.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Only plain names match; Unity also takes a path with slashes, such as a parent name,
            // a slash and a child name.
            return EngineLoop.SceneObjects.Find(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// Calls the method of that name (with the value if it takes one) on every component.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component component in _components.ToArray())
            {
                received |= Messages.Send(component, methodName, value);
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal GameObject CloneHierarchy(Transform parent, Dictionary<Object, Object> clones)
        {
            GameObject clone = new GameObject(name, false);
            clone._activeSelf = _activeSelf;
            clone.tag = tag;
            clone.layer = layer;
            clone.hideFlags = hideFlags;
            clone._transform.CopyLocal(_transform, parent);
            clones[this] = clone;
            clones[_transform] = clone._transform;
            foreach (Component component in _components)
            {
                if (!(component is Transform))
                {
                    clones[component] = clone.AddComponent(component.GetType(), false);
                }
            }
            foreach (Transform child in _transform)
            {
                child.gameObject.CloneHierarchy(clone._transform, clones);
            }
            return clone;
        }

        /// <summary>
        /// Every OnDestroy of the hierarchy runs while the whole hierarchy is still reachable, as in
        /// Unity; then the objects die.
        /// </summary>
        internal void DestroyHierarchy()
        {
            List<GameObject> hierarchy = new List<GameObject>();
            CollectHierarchy(hierarchy);
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject._components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        SendDestroy(behaviour);
                    }
                }
            }
            _transform.SetParentRaw(null);
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject._components)
                {
                    component._destroyed = true;
                }
                gameObject._destroyed = true;
                EngineLoop.SceneObjects.Remove(gameObject);
            }
        }

        private void CollectHierarchy(List<GameObject> hierarchy)
        {
            hierarchy.Add(this);
            foreach (Transform child in _transform)
            {
                child.gameObject.CollectHierarchy(hierarchy);
            }
        }

        private static void SendDestroy(MonoBehaviour behaviour)
        {
            behaviour.Deactivate(true);
            if (behaviour._awoken)
            {
                Messages.Send(behaviour, "OnDestroy", null);
            }
            EngineLoop.Unregister(behaviour);
        }

        internal void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                SendDestroy(behaviour);
            }
            _components.Remove(component);
            component._destroyed = true;
        }
    }
}
