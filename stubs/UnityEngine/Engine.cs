// Stand-in for the engine's player loop: scenes, the life cycle by reflection, deferred Destroy, Find and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    static class Engine
    {
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static int frameCount;
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Reset()
        {
            // Scripts may make objects while they are torn down (OnDisable, OnDestroy): those go too.
            for (int round = 0; round < 5 && scenes.Count > 0; round++)
                foreach (var s in scenes.ToArray()) UnloadScene(s.name);
            scenes.Clear();
            activeScene = null;
            pendingDestroy.Clear();
            frameCount = 0;
        }

        // ---- calls into scripts ----

        /// <summary>Runs a script call; an exception is logged as the engine does (LogType.Exception) and the loop goes on.</summary>
        internal static bool Guard(Action action)
        {
            try { action(); return true; }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.Emit(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
                return false;
            }
        }

        /// <summary>The method of that name on the type or its bases, private ones included (the most derived wins).</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsAbstract) { found = m; break; }
            return methods[(type, name)] = found;
        }

        /// <summary>A life-cycle message: the method by name, if the script has it; an IEnumerator it returns runs as a coroutine.</summary>
        internal static void Call(Object target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null || m.GetParameters().Length != args.Length) return;
            Guard(() =>
            {
                var r = m.Invoke(target, args.Length == 0 ? null : args);
                // Here any message that returns an IEnumerator starts a coroutine, Awake included,
                // whereas in Unity only some messages, such as Start, can act as coroutines and
                // Awake cannot.
                if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e, null);
            });
        }

        // ---- components and activation ----

        internal static Component Create(Type type, GameObject go)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            Cloner.InitSerialized(c);
            go.components.Add(c);
            return c;
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        /// <summary>The object just became active in the hierarchy: Awake (once) and OnEnable through its active subtree.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;   // deactivated during the pass: the rest waits for the next activation
                if (c.destroyed) continue;
                Activate(c);
            }
            foreach (Transform child in go.transform)
                if (!child.gameObject.destroyed) Activate(child.gameObject);
        }

        internal static void Activate(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !b.live && c.gameObject.activeInHierarchy && !c.destroyed)
            {
                b.live = true;
                Call(c, "OnEnable");
            }
        }

        /// <summary>The object just left the hierarchy's active part: OnDisable through the subtree, its coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in new List<GameObject>(Subtree(go)))
            {
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.live) { b.live = false; Call(c, "OnDisable"); }
                Coroutines.StopAll(g);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || !b.awoken || !b.m_GameObject.activeInHierarchy) return;
            if (b.enabled && !b.live) { b.live = true; Call(b, "OnEnable"); }
            else if (!b.enabled && b.live) { b.live = false; Call(b, "OnDisable"); }
        }

        // ---- destroy ----

        internal static void Destroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = new List<GameObject>(Subtree(go));
                foreach (var g in all)
                    foreach (var c in g.components.ToArray()) if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
                var t = go.transform;
                if (t.m_Parent != null) t.m_Parent.children.Remove(t);
                else go.sceneData?.roots.Remove(go);
                t.m_Parent = null;
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    Coroutines.StopAll(g);
                    g.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is Behaviour b && b.live) { b.live = false; Call(c, "OnDisable"); }
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                if (c.awoken) Call(c, "OnDestroy");
                c.m_GameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // ---- scenes ----

        /// <summary>Moves a top-level object to the scene that Single loads never unload.</summary>
        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object is ignored here without a word, unlike Unity, which logs a warning
            // that DontDestroyOnLoad only works for root GameObjects.
            if (!go || go.transform.m_Parent != null) return;
            var keep = scenes.Find(s => s.name == KeepScene);
            if (keep == null) scenes.Add(keep = new SceneData(KeepScene));
            go.sceneData?.roots.Remove(go);
            SetScene(go, keep);
            keep.roots.Add(go);
        }

        const string KeepScene = "DontDestroyOnLoad";

        internal static SceneData ActiveOrDefaultScene()
        {
            if (activeScene == null) { activeScene = new SceneData("Untitled"); scenes.Add(activeScene); }
            return activeScene;
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            foreach (var g in Subtree(go)) g.sceneData = scene;
        }

        internal static string ScenePath(string name) => Path.Combine(Host.ProjectRoot, "Assets", "Scenes", name + ".layout");

        internal static void LoadScene(string name, LoadSceneMode mode)
        {
            var scene = new SceneData(name) { loaded = false };
            var roots = Layout.Load(ScenePath(name), scene, true);
            if (mode == LoadSceneMode.Single)
                foreach (var s in scenes.ToArray()) if (s.name != KeepScene) UnloadScene(s.name);
            scenes.Add(scene);
            scene.loaded = true;
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            foreach (var r in roots) if (!r.destroyed) Activate(r);
        }

        internal static void UnloadScene(string name)
        {
            var scene = scenes.Find(s => s.name == name);
            if (scene == null) return;
            foreach (var r in scene.roots.ToArray()) DestroyNow(r);
            scene.loaded = false;
            scenes.Remove(scene);
            if (activeScene == scene) activeScene = scenes.Find(s => s.name != KeepScene);
        }

        // ---- queries ----

        static IEnumerable<GameObject> AllActive()
        {
            foreach (var s in scenes.ToArray())
                foreach (var r in s.roots.ToArray())
                    foreach (var g in ActiveSubtree(r)) yield return g;
        }

        static IEnumerable<GameObject> ActiveSubtree(GameObject go)
        {
            if (go.destroyed || !go.m_Active) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in ActiveSubtree(child.gameObject)) yield return g;
        }

        /// <summary>GameObject.Find: an active object by name, or by a path "A/B/C" (its last names; "/A/B" from a root).</summary>
        internal static GameObject FindActive(string path)
        {
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var g in AllActive())
            {
                if (g.name != parts[parts.Length - 1]) continue;
                var t = g.transform;
                int i = parts.Length - 1;
                while (i > 0 && t.m_Parent != null && t.m_Parent.gameObject.name == parts[i - 1]) { t = t.m_Parent; i--; }
                if (i == 0 && (!rooted || t.m_Parent == null)) return g;
            }
            return null;
        }

        internal static T FindFirst<T>(Func<T, bool> match) where T : Component
        {
            foreach (var g in AllActive())
                foreach (var c in g.components)
                    if (c is T t && !c.destroyed && match(t)) return t;
            return null;
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in AllActive())
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb && mb.live && !c.destroyed) list.Add(mb);
            return list;
        }

        // ---- the frame ----

        internal static void Frame()
        {
            frameCount++;
            Time.NextFrame();
            Input.NextFrame();
            AsyncOperation.PollAll();
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in LiveBehaviours())
                    if (!mb.started && mb.live) { mb.started = true; any = true; Call(mb, "Start"); }
                if (!any) break;
            }
            // This frame sends Start and Update and then resumes coroutines; it sends no
            // FixedUpdate or LateUpdate, both of which Unity sends each frame.
            foreach (var mb in LiveBehaviours())
                if (mb.started && mb.live && !mb.destroyed) Call(mb, "Update");
            Coroutines.Tick();
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }
    }
}
