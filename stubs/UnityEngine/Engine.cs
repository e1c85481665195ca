// Stand-in of the Unity engine (not Unity's code): the engine's own part, which a host program
// drives. The host registers how each scene is built, builds its prefabs as assets, boots a
// scene and runs frames. Unity has no such public class; only a host calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static int assetDepth, activeScene = -1, changes;
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<Component> toAwake = new List<Component>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int pendingScene = -1;
        static bool loading;

        /// <summary>Exceptions thrown by the scripts' messages; Unity logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        public static void AddScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        /// <summary>Objects made inside build are assets, such as prefabs: they get no messages
        /// and no Find returns them.</summary>
        public static T Asset<T>(Func<T> build) {
            assetDepth++;
            try { return build(); } finally { assetDepth--; }
        }

        /// <summary>A fresh run: empties the world, the clocks, the devices and the loaded
        /// PlayerPrefs, then loads the scene.</summary>
        public static void Boot(int buildIndex) {
            foreach (GameObject g in live.ToArray()) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
            live.Clear(); toAwake.Clear(); toDestroy.Clear(); errors.Clear();
            SceneManager.Clear();
            Time.Reset(); Input.Reset(); Physics.Reset(); PlayerPrefs.Unload();
            GUI.drawn.Clear();
            pendingScene = buildIndex;
            EndOfFrame();
        }

        /// <summary>The player quits; as in Unity, PlayerPrefs are written to disk then.</summary>
        public static void Quit() => PlayerPrefs.Save();

        public static void Frame(float deltaTime) {
            Time.Advance(deltaTime);
            RunStarts();
            while (Time.timeScale > 0 && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f) {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Send("FixedUpdate");
                Physics.Step();
                Time.inFixedStep = false;
            }
            // No LateUpdate follows Update here, unlike Unity, which sends it to every enabled
            // script after all the Update calls.
            Send("Update");
            GUI.drawn.Clear();
            // OnGUI is called once per frame here, whereas Unity calls it at least twice a frame,
            // for its layout and repaint events.
            Send("OnGUI");
            foreach (Camera cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
                foreach (string m in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                    foreach (Behaviour b in cam.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled && b.started))
                        Call(b, m);
            Input.EndFrame();
            EndOfFrame();
        }

        public static void Run(float seconds, float deltaTime = 0.02f) {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Frame(deltaTime);
        }

        internal static void SceneToLoad(int buildIndex) => pendingScene = buildIndex;

        static void EndOfFrame() {
            DestroyPending();
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject g in live.ToArray())
                if (g.transform.parent == null && !g.keep) DestroyNow(g);
            activeScene = index;
            loading = true;
            scenes[index]();
            loading = false;
            Component[] built = toAwake.ToArray();
            toAwake.Clear();
            foreach (Component c in built) Awaken(c);
            SceneManager.Loaded(new Scene(index));
            DestroyPending();
        }

        static IEnumerable<MonoBehaviour> Scripts() =>
            live.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

        static void RunStarts() {
            MonoBehaviour[] waiting;
            while ((waiting = Scripts().Where(b => b.awoken && !b.started && b.enabled && !b.destroyed).ToArray()).Length > 0)
                foreach (MonoBehaviour b in waiting) { b.started = true; Call(b, "Start"); }
        }

        static void Send(string message) {
            foreach (MonoBehaviour b in Scripts())
                if (b.started && b.enabled && !b.destroyed) Call(b, message);
        }

        // Physics messages reach every script of the object, enabled or not, as in Unity.
        internal static void SendTo(GameObject g, string message, object arg) {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed) Call(b, message, arg);
        }

        static void Call(Component c, string message, object arg = null) {
            if (!(c is MonoBehaviour)) return;
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m)) {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == message);
                methods[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Added(Component c) {
            changes++;
            if (c.gameObject.isAsset) return;
            if (loading) toAwake.Add(c);
            else Awaken(c);
        }

        static void Awaken(Component c) {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b) {
            if (b.awoken && !b.destroyed) Call(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void Destroy(Object obj) {
            if (obj is GameObject || obj is Component) toDestroy.Add(obj);
        }

        static void DestroyPending() {
            Object[] list = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object o in list) {
                if (o.destroyed) continue;
                if (o is GameObject g) DestroyNow(g);
                else { Component c = (Component)o; Gone(c); c.gameObject.components.Remove(c); }
            }
        }

        static void DestroyNow(GameObject g) {
            foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in g.components.ToArray()) Gone(c);
            g.destroyed = true;
            live.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
        }

        static void Gone(Component c) {
            changes++;
            if (c.awoken) {
                if (c is Behaviour b && b.enabled) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>Instantiate: a clone of the hierarchy whose serialized fields are copied,
        /// references into the copied hierarchy pointing at the clone's own parts.</summary>
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation) {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject Copy(GameObject src, Transform parent) {
                GameObject dst = new GameObject(src.name) { tag = src.tag, layer = src.layer };
                map[src] = dst;
                foreach (Component sc in src.components) {
                    Component dc = sc is Transform && !(sc is RectTransform) ? dst.transform : (Component)Activator.CreateInstance(sc.GetType(), true);
                    dc.gameObject = dst;
                    if (dc is RectTransform rt) dst.transform.ReplaceWith(rt);
                    else if (!(dc is Transform)) dst.components.Add(dc);
                    map[sc] = dc;
                    pairs.Add((sc, dc));
                }
                if (parent != null) dst.transform.SetParent(parent, false);
                foreach (Transform child in src.transform.children.ToArray()) Copy(child.gameObject, dst.transform);
                return dst;
            }
            GameObject root = Copy(original, null);
            root.name = original.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
                foreach (FieldInfo f in Serialized(from.GetType()))
                    f.SetValue(to, Remap(f.GetValue(from), map));
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            foreach ((Component _, Component to) in pairs) Added(to);
            return root;
        }

        // Engine types keep every field not marked [NonSerialized]; scripts keep their public ones.
        static IEnumerable<FieldInfo> Serialized(Type type) {
            for (Type t = type; t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || t.Assembly == typeof(Object).Assembly)) yield return f;
        }

        static object Remap(object value, Dictionary<Object, Object> map) {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            // A List field is handed over as the same object, so the clone and the original share
            // it, whereas Unity gives the clone its own copy of a serialized list.
            if (!(value is Array a)) return value;
            Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
            return copy;
        }
    }
}
