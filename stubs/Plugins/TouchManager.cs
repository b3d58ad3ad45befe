// Stand-in for naichilab's InputEvents asset-store plugin (TouchManager and its event arguments).
// TouchManager.Instance is made on first use as a GameObject that lasts across scene loads; each frame
// it reads the engine's touch input (mouse button 0) and raises TouchStart, Drag, TouchEnd and, for a
// fast swipe, FlickComplete.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace naichilab.InputEvents
{
    public class TouchManager : MonoBehaviour
    {
        const float FlickMinDistance = 100f;    // screen pixels between touch start and end
        const float FlickMaxSeconds = 0.5f;     // from touch start to end

        static TouchManager instance;

        public static TouchManager Instance
        {
            get
            {
                // Made again when the last one was destroyed, or left in no loaded scene by a teardown
                // that asked for it from an OnDisable.
                if (instance == null || instance.gameObject.scene != SceneManager.GetSceneByName(instance.gameObject.scene.name))
                {
                    var go = new GameObject("TouchManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TouchManager>();
                }
                return instance;
            }
        }

        public event EventHandler<CustomInputEventArgs> TouchStart;
        public event EventHandler<CustomInputEventArgs> TouchEnd;
        public event EventHandler<CustomInputEventArgs> Drag;
        public event EventHandler<FlickEventArgs> FlickComplete;

        bool touching;
        Vector2 startPosition, lastPosition;
        float startTime;

        void Update()
        {
            Vector3 mouse = UnityEngine.Input.mousePosition;
            var pos = new Vector2(mouse.x, mouse.y);
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                touching = true;
                startPosition = lastPosition = pos;
                startTime = Time.time;
                TouchStart?.Invoke(this, new CustomInputEventArgs(pos));
            }
            else if (touching && UnityEngine.Input.GetMouseButton(0) && (pos.x != lastPosition.x || pos.y != lastPosition.y))
            {
                lastPosition = pos;
                Drag?.Invoke(this, new CustomInputEventArgs(pos));
            }
            if (touching && UnityEngine.Input.GetMouseButtonUp(0))
            {
                touching = false;
                TouchEnd?.Invoke(this, new CustomInputEventArgs(pos));
                float dx = pos.x - startPosition.x, dy = pos.y - startPosition.y;
                if (Math.Sqrt(dx * dx + dy * dy) >= FlickMinDistance && Time.time - startTime <= FlickMaxSeconds)
                {
                    FlickEventArgs.Direction4 d = Math.Abs(dx) >= Math.Abs(dy)
                        ? (dx > 0 ? FlickEventArgs.Direction4.Right : FlickEventArgs.Direction4.Left)
                        : (dy > 0 ? FlickEventArgs.Direction4.Up : FlickEventArgs.Direction4.Down);
                    FlickComplete?.Invoke(this, new FlickEventArgs(pos, d));
                }
            }
        }
    }

    /// <summary>The touch a TouchManager event is about.</summary>
    public class TouchInput
    {
        public Vector2 ScreenPosition { get; private set; }

        public TouchInput(Vector2 screenPosition)
        {
            ScreenPosition = screenPosition;
        }
    }

    public class CustomInputEventArgs : EventArgs
    {
        public TouchInput Input { get; private set; }

        public CustomInputEventArgs(Vector2 screenPosition)
        {
            Input = new TouchInput(screenPosition);
        }
    }

    public class FlickEventArgs : CustomInputEventArgs
    {
        /// <summary>The way the finger moved; screen y grows upwards.</summary>
        public enum Direction4 { Up, Right, Down, Left }

        public Direction4 Direction { get; private set; }

        public FlickEventArgs(Vector2 screenPosition, Direction4 direction) : base(screenPosition)
        {
            Direction = direction;
        }
    }
}
