// The host's side of the engine stand-in (the player's loop and the phone's screen), used by examples/Player and the
// tests; no script calls it. Screen: 1080 x 1920 pixels, origin bottom-left. World units are screen pixels (Camera
// .ScreenToWorldPoint is the identity) and a scene's top-level object sits at world (540, 960) with scale 1 unless its
// layout says otherwise, so an object's transform.position is its screen point.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        const double FrameSeconds = 1.0 / 60;
        static string projectRoot;
        internal static bool quitRequested;

        /// <summary>The folder holding Assets/; by default found by walking up from the working folder, then from the binaries.</summary>
        public static string ProjectRoot
        {
            get => projectRoot ??= FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
            set => projectRoot = value;
        }

        static string FindRoot(string dir)
        {
            for (; dir != null; dir = Path.GetDirectoryName(dir))
                if (Directory.Exists(Path.Combine(dir, "Assets", "Scenes"))) return dir;
            return null;
        }

        /// <summary>True once the app called Application.Quit.</summary>
        public static bool QuitRequested => quitRequested;

        /// <summary>Everything back to a fresh start: scenes, objects, coroutines, time, input, logger, log handlers, the quit
        /// flag, PlayerPrefs (re-read from the file on next use), loaded resources and the store.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Coroutines.Reset();
            AsyncOperation.pending.Clear();
            Time.Reset();
            Input.Reset();
            Debug.logger.logEnabled = true;
            Application.ClearLogHandlers();
            quitRequested = false;
            PlayerPrefs.Reset();
            Resources.Reset();
            Purchasing.StoreStandIn.Reset();
        }

        /// <summary>Loads Assets/Scenes/&lt;name&gt;.layout at once as the only, active scene (Awake and OnEnable run).</summary>
        public static void Boot(string sceneName) => Engine.LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>One frame: a queued touch, async operations, Start, Update, coroutines, then the frame's Destroys.</summary>
        public static void Frame() => Engine.Frame();

        /// <summary>Frames at about 60 a second on the real clock for that long (less if the app quits).</summary>
        public static void RunFor(double seconds)
        {
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds && !quitRequested) Paced();
        }

        /// <summary>Frames until the condition holds (checked before each frame); false when the time runs out first.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds || quitRequested) return condition();
                Paced();
            }
            return true;
        }

        static void Paced()
        {
            var start = Stopwatch.GetTimestamp();
            Engine.Frame();
            var left = FrameSeconds - Stopwatch.GetElapsedTime(start).TotalSeconds;
            if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
        }

        // ---- touches: each queued change is seen by the next frame, one a frame (Input.mousePosition, GetMouseButton*) ----
        public static void TouchDown(float x, float y) => Input.Enqueue(0, x, y);
        public static void TouchMove(float x, float y) => Input.Enqueue(1, x, y);
        public static void TouchUp(float x, float y) => Input.Enqueue(2, x, y);

        static void FlushInput() { while (!Input.Idle) Paced(); }

        static GameObject Require(string path) =>
            Find(path) ?? throw new InvalidOperationException("no active object " + path);

        static Vector2 ScreenPoint(GameObject go) => go.transform.position;

        /// <summary>Touch down and up at the object's screen point, then a click: every IPointerClickHandler of the object
        /// (or of its nearest parent that has one), as the event system sends it.</summary>
        public static void Tap(string path)
        {
            var go = Require(path);
            var at = ScreenPoint(go);
            var data = new PointerEventData { position = at };
            TouchDown(at.x, at.y);
            FlushInput();
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            TouchUp(at.x, at.y);
            FlushInput();
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        static void Send<T>(GameObject go, Action<T> action) where T : class
        {
            for (var t = go.transform; t != null; t = t.m_Parent)
            {
                var handlers = t.gameObject.GetComponents<T>();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers)
                    if (!(h is Behaviour b) || b.isActiveAndEnabled) Engine.Guard(() => action(h));
                return;
            }
        }

        /// <summary>Sets the InputField's text, then its onEndEdit with that text, as typing and leaving the field does.</summary>
        public static void Type(string path, string text)
        {
            var field = Require(path).GetComponent<UI.InputField>() ?? throw new InvalidOperationException(path + " has no InputField");
            Engine.Guard(() =>
            {
                field.text = text;
                field.onEndEdit.Invoke(text);
            });
        }

        /// <summary>A drag on the object by (dx, dy) screen pixels in a few steps: touch down/move/up alongside the
        /// object's drag handlers (OnInitializePotentialDrag, OnBeginDrag with the first step's delta, OnDrag, OnEndDrag).</summary>
        public static void Drag(string path, float dx, float dy)
        {
            const int steps = 5;
            var go = Require(path);
            var at = ScreenPoint(go);
            var step = new Vector2(dx / steps, dy / steps);
            var data = new PointerEventData { position = at };
            TouchDown(at.x, at.y);
            FlushInput();
            Send<IInitializePotentialDragHandler>(go, h => h.OnInitializePotentialDrag(data));
            for (int i = 1; i <= steps; i++)
            {
                var pos = at + step * i;
                data.delta = step;
                data.position = pos;
                if (i == 1) Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
                Send<IDragHandler>(go, h => h.OnDrag(data));
                TouchMove(pos.x, pos.y);
                FlushInput();
            }
            Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
            TouchUp(at.x + dx, at.y + dy);
            FlushInput();
        }

        /// <summary>A fast horizontal swipe across most of the screen at height y (left: from right to left), one frame a step.</summary>
        public static void Flick(bool left, float y)
        {
            float from = left ? 900 : 180, to = left ? 180 : 900;
            TouchDown(from, y);
            for (int i = 1; i <= 4; i++) TouchMove(from + (to - from) * i / 4, y);
            TouchUp(to, y);
            FlushInput();
        }

        /// <summary>OnApplicationPause(paused) on every active MonoBehaviour; pausing writes PlayerPrefs, as on a phone.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in Engine.LiveBehaviours()) Engine.Call(mb, "OnApplicationPause", paused);
            if (paused) PlayerPrefs.Flush();
        }

        public static GameObject Find(string path) => GameObject.Find(path);

        /// <summary>The active hierarchy (every loaded scene's, or the subtree at path) as text: one active object a line,
        /// indented two spaces a level, then " : " and what its components show (Component.Describe), comma-separated.</summary>
        public static string Dump(string path = null)
        {
            var sb = new StringBuilder();
            if (path != null) DumpObject(Require(path), 0, sb);
            else
                foreach (var s in Engine.scenes)
                    foreach (var r in s.roots) DumpObject(r, 0, sb);
            return sb.ToString();
        }

        static void DumpObject(GameObject go, int depth, StringBuilder sb)
        {
            if (go.destroyed || !go.m_Active) return;
            sb.Append(' ', depth * 2).Append(go.name);
            var shows = new List<string>();
            foreach (var c in go.components)
            {
                if (c.destroyed) continue;
                string d = null;
                Engine.Guard(() => d = c.Describe());
                if (d != null) shows.Add(d);
            }
            if (shows.Count > 0) sb.Append(" : ").Append(string.Join(", ", shows));
            sb.Append('\n');
            foreach (Transform child in go.transform) DumpObject(child.gameObject, depth + 1, sb);
        }
    }
}
