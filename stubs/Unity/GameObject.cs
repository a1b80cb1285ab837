// Stand-in for the engine's GameObject: components, activation with its lifecycle, tags, layers and finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] private bool activeSelfValue = true;
        [NonSerialized] internal bool wasActive;
        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            all.Add(this);
            PlayerLoop.Suspend();
            transform = (Transform)AddComponent(componentTypes.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in componentTypes.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
                AddComponent(type);
            PlayerLoop.Resume();
            UpdateActivation();
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            activeSelfValue = value;
            UpdateActivation();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                PlayerLoop.Register(behaviour);
            if (!PlayerLoop.IsSuspended && activeInHierarchy)
                Lifecycle.Activate(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy)
                return;
            found.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children)
                Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            // Inactive ancestors count here; Unity's GetComponentsInParent skips components on
            // inactive objects unless includeInactive is true.
            for (var node = transform; node != null; node = node.parent)
                found.AddRange(node.gameObject.components.OfType<T>());
            return found.ToArray();
        }

        public bool CompareTag(string value) => tag == value;

        /// <summary>
        /// Only whole names match here; Unity's Find also takes a path through the hierarchy,
        /// separated by '/'.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => all.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        /// <summary>
        /// Runs Awake/OnEnable or OnDisable where this object's subtree changed its active state.
        /// </summary>
        internal void UpdateActivation()
        {
            if (PlayerLoop.IsSuspended)
                return;
            var nowActive = activeInHierarchy;
            if (nowActive != wasActive)
            {
                wasActive = nowActive;
                foreach (var component in components.ToArray())
                {
                    if (nowActive)
                        Lifecycle.Activate(component);
                    else
                        Lifecycle.Deactivate(component);
                }
            }
            foreach (var child in transform.children.ToArray())
                child.gameObject.UpdateActivation();
        }
    }
}
