// Stand-in for the game engine (Unity), written for this project: the base Object with the engine's
// "fake null" (a destroyed object == null), Instantiate (copies a hierarchy), Destroy and FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Deferred to the end of the frame, as in the engine.
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (!Host.pendingDestroy.Contains(obj)) Host.pendingDestroy.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Components (or GameObjects) of active objects in loaded scenes, enabled or not.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.objects)
            {
                if (!go.running) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => clone(original, parent);

        // Copies the whole hierarchy: new instances (their own initialisers), then public and
        // [SerializeField] fields, with references into the copied hierarchy pointing at the copies.
        static T clone<T>(T original, Transform parent) where T : Object
        {
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var scene = parent is null ? Host.creationScene : parent.gameObject.sceneData;
            var copy = cloneTree(src, scene, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) copyFields(c, pair.Value, map, 0);
            copy.name = src.name + "(Clone)";
            var t = copy.transform;
            if (parent is null)
            {
                t.localPosition = src.transform.position;
                t.localRotation = src.transform.rotation;
            }
            else
            {
                t._parent = parent;
                parent.children.Add(t);
            }
            if (copy.running) Host.activate(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject cloneTree(GameObject src, SceneData scene, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, scene);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelf = src.activeSelf;
            var st = src.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[src] = go;
            map[st] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                go.attach(n, false);
                map[c] = n;
            }
            foreach (var child in st.children)
            {
                var ct = cloneTree(child.gameObject, scene, map).transform;
                ct._parent = go.transform;
                go.transform.children.Add(ct);
            }
            return go;
        }

        static void copyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            // Readonly fields that pass the test below are copied too, unlike Unity, whose
            // serializer skips readonly fields.
            for (var type = src.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour)
                 && type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && serializable(f.FieldType))
                        f.SetValue(dst, copyValue(f.GetValue(src), map, depth));
        }

        // The kinds of values the engine serialises (and so copies); other fields keep their initialisers.
        static bool serializable(Type t)
        {
            // Any struct passes here, while Unity copies a custom struct only when it is marked
            // Serializable.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                   && !(t.Namespace ?? "").StartsWith("System");
        }

        static object copyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null plain class value stays null in the copy, while Unity's serializer,
                // without SerializeReference, gives the copy a new instance of the field's type.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(copyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) copy.Add(copyValue(e, map, depth));
                    return copy;
            }
            if (v.GetType().IsValueType || depth >= 10) return v;
            // The copy takes the value's runtime type, while Unity's serializer, without
            // SerializeReference, uses the field's declared type.
            var ctor = v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            var n = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(v.GetType());
            copyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
