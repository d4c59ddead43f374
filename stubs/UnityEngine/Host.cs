// Stand-in for the game engine (Unity), written for this project. Host is not a Unity type: it plays the
// engine's part for the example and the tests (scenes, prefabs, input, frames, gizmos, reset), and keeps
// the engine's object lists and the lifecycle of behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, building;
        static readonly List<Behaviour> pendingWake = new List<Behaviour>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static bool makingPrefab;
        static string tempFolder;

        public static string persistentDataPath { get; set; }

        // Where a new object goes: the scene being built, none while a prefab is made, else the active scene.
        internal static SceneData creationScene => makingPrefab ? null : building ?? activeScene;

        static Host() { reset(); }

        public static void reset()
        {
            pendingWake.Clear();
            building = null;
            makingPrefab = false;
            foreach (var go in objects.ToArray())
                if (go.transform._parent is null)
                    try { destroyNow(go); } catch (Exception) { }
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Physics.pairs.Clear();
            builders.Clear();
            layers.Clear();
            scenes.Clear();
            activeScene = new SceneData("");
            scenes.Add(activeScene);
            Input.clear();
            PlayerPrefs.DeleteAll();
            Gizmos.drawn.Clear();
            Gizmos.color = Color.white;
            DG.Tweening.TweenManager.clear();
            Time.frames = 0;
            Debug.unityLogger.logEnabled = true;
            Random.reset();
            if (tempFolder != null)
                try { Directory.Delete(tempFolder, true); } catch (IOException) { }
            tempFolder = persistentDataPath = Directory.CreateTempSubdirectory("host-").FullName;
        }

        public static void registerScene(string name, Action build) { builders[name] = build; }

        public static GameObject prefab(string name, Action<GameObject> build)
        {
            bool outer = makingPrefab;
            makingPrefab = true;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { makingPrefab = outer; }
        }

        public static void press(KeyCode k) { Input.pressed.Add(k); }

        public static void hold(KeyCode k, bool down)
        {
            if (!down) { Input.held.Remove(k); Input.heldNew.Remove(k); }
            else if (Input.held.Add(k)) Input.heldNew.Add(k);
        }

        public static void scroll(float y) { Input.pendingScroll = y; }

        public static void setLayer(string name, int index) { layers[name] = index; }

        public static void frames(int n)
        {
            for (int i = 0; i < n; i++) frame();
        }

        public static void run(float seconds) => frames((int)Math.Ceiling(seconds / Time.deltaTime - 1e-3));

        public static void frame()
        {
            Time.frames++;
            Input.beginFrame();
            for (bool any = true; any;)
            {
                any = false;
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.enableCalled)
                    {
                        b.started = any = true;
                        send(b, Msg.Start);
                    }
            }
            Physics.updateTriggers();
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enableCalled) send(b, Msg.Update);
            // Again while some coroutine moved on: one waiting for a coroutine that just ended goes on too.
            for (bool any = true; any;)
            {
                any = false;
                foreach (var c in coroutines.ToArray())
                    if (!c.done && c.ready) { c.step(); any = true; }
            }
            DG.Tweening.TweenManager.update();
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enableCalled) send(b, Msg.LateUpdate);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame) c.step();
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) destroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        public static void drawGizmos()
        {
            Gizmos.drawn.Clear();
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.go.running)
                {
                    Gizmos.color = Color.white;
                    send(b, Msg.OnDrawGizmos);
                }
        }

        // Scenes

        internal static Scene loadScene(string name, bool additive)
        {
            if (!builders.TryGetValue(name, out var build))
                throw new ArgumentException("Scene '" + name + "' has no builder: call Host.registerScene(\"" + name + "\", ...) first");
            // Loading finishes inside this call, with the old root objects destroyed and the new
            // scene built at once; Unity's SceneManager.LoadScene completes the load in the next
            // frame.
            if (!additive)
            {
                foreach (var go in objects.ToArray())
                    if (go.sceneData != null && go.transform._parent is null) destroyNow(go);
                foreach (var s in scenes) s.loaded = false;
                scenes.Clear();
            }
            var scene = new SceneData(name);
            scenes.Add(scene);
            if (!additive) activeScene = scene;
            var outer = building;
            bool outerPrefab = makingPrefab;
            building = scene;
            makingPrefab = false;
            try { build(); }
            finally { building = outer; makingPrefab = outerPrefab; }
            if (building == null)
                while (pendingWake.Count > 0)
                {
                    var list = pendingWake.ToArray();
                    pendingWake.Clear();
                    foreach (var b in list) { b.queued = false; wake(b); }
                }
            return new Scene(scene);
        }

        internal static void unloadScene(string name)
        {
            var scene = scenes.Find(s => s.name == name);
            if (scene == null) return;
            foreach (var go in objects.ToArray())
                if (go.sceneData == scene && go.transform._parent is null) destroyNow(go);
            scene.loaded = false;
            scenes.Remove(scene);
            if (activeScene == scene)
            {
                // Unity won't unload its last loaded scene; here an empty unnamed scene takes its
                // place and becomes active.
                if (scenes.Count == 0) scenes.Add(new SceneData(""));
                activeScene = scenes[0];
            }
        }

        internal static void setScene(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            foreach (var t in go.transform.children) setScene(t.gameObject, scene);
        }

        // Lifecycle

        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter, OnTriggerExit, OnDrawGizmos }

        static readonly string[] msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        // Calls a message method (any access, declared in the class or a base) on a MonoBehaviour;
        // an IEnumerator result is started as a coroutine, as the engine does for Start.
        internal static void send(Behaviour b, Msg msg, object arg = null)
        {
            if (!(b is MonoBehaviour mb)) return;
            var type = b.GetType();
            if (!messages.TryGetValue(type, out var table)) messages[type] = table = findMessages(type);
            var m = table[(int)msg];
            if (m == null) return;
            var args = arg == null || m.GetParameters().Length == 0 ? null : new[] { arg };
            var result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
            if (result is IEnumerator e) mb.StartCoroutine(e);
        }

        static MethodInfo[] findMessages(Type type)
        {
            var table = new MethodInfo[msgNames.Length];
            for (int i = 0; i < msgNames.Length; i++)
                for (var t = type; table[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == msgNames[i] && m.GetParameters().Length <= 1) { table[i] = m; break; }
            return table;
        }

        internal static void wakeOrQueue(Behaviour b)
        {
            if (building == null) wake(b);
            else if (!b.queued) { b.queued = true; pendingWake.Add(b); }
        }

        // Awake once, then OnEnable when enabled, while its object runs.
        internal static void wake(Behaviour b)
        {
            if (b.destroyed || !b.go.running) return;
            if (!b.awoken) { b.awoken = true; send(b, Msg.Awake); }
            if (b._enabled && !b.enableCalled && !b.destroyed && b.go.running)
            {
                b.enableCalled = true;
                send(b, Msg.OnEnable);
            }
        }

        internal static void disable(Behaviour b)
        {
            b.enableCalled = false;
            send(b, Msg.OnDisable);
        }

        // go has just become active in the hierarchy: wake its behaviours and its active children's.
        internal static void activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) wakeOrQueue(b);
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) activate(t.gameObject);
        }

        // go has just become inactive: OnDisable and no more coroutines below it.
        internal static void deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enableCalled) disable(b);
                if (c is MonoBehaviour m) m.StopAllCoroutines();
            }
            foreach (var t in go.transform.children.ToArray())
                if (t.gameObject.activeSelf) deactivate(t.gameObject);
        }

        internal static void destroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.running) deactivate(go);
                destroyTree(go);
                go.transform._parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // A Transform is silently kept here, while Unity refuses to destroy a Transform
                // and logs an error telling you to destroy the GameObject instead.
                if (c is Transform) return;
                if (c is Behaviour b && b.enableCalled) disable(b);
                if (c is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                    if (m.awoken) send(m, Msg.OnDestroy);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void destroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour m)
                {
                    m.StopAllCoroutines();
                    if (m.awoken) send(m, Msg.OnDestroy);
                }
            foreach (var t in go.transform.children.ToArray()) destroyTree(t.gameObject);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }
    }
}
