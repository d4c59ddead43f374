// Stand-in for the game engine (Unity), written for this project: GameObject with its components,
// active flags, tags, layers and the Find functions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        public Transform transform { get; }
        /// <summary>
        /// Any string can be set here; Unity throws a UnityException when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, Host.creationScene) { }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            sceneData = scene;
            transform = new Transform();
            attach(transform, false);
            Host.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        // In a loaded scene (not a prefab), not destroyed.
        internal bool live => sceneData != null && !destroyed;
        // Live and active in the hierarchy: this is where behaviours get their messages.
        internal bool running => live && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = running;
            activeSelf = value;
            if (was && !running) Host.deactivate(this);
            else if (!was && running) Host.activate(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            attach(c, true);
            return c;
        }

        internal void attach(Component c, bool wake)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour m) Host.behaviours.Add(m);
            if (c is Collider col) Host.colliders.Add(col);
            if (wake && c is Behaviour b && running) Host.wakeOrQueue(b);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            foreach (var c in components)
                if (c is T t) return t;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            collect(list, includeInactive);
            return list.ToArray();
        }

        void collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (c is T t) list.Add(t);
            foreach (var child in transform.children) child.gameObject.collect(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; !(t is null); t = t._parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        // A path from a root of a loaded scene ("A/B"), or a name anywhere; only active objects.
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/', 2);
            foreach (var go in Host.objects)
            {
                if (!go.running) continue;
                if (parts.Length == 1 ? go.name == name : go.transform._parent is null && go.name == parts[0])
                {
                    var t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                    if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// An undefined tag just gives an empty array here, where Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Host.objects)
                if (go.running && go.tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
