// Stand-in for Unity's Input (engine stand-in): touches and keys as the typed-input device set them, advanced once a
// frame (a touch is Began in its first frame, then Moved or Stationary, then Ended; a key is down for one frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        sealed class Finger
        {
            public int Id;
            public Vector2 Position;
            public bool Lifted;
            public bool Reported;
            public Vector2 ReportedPosition;
        }

        static readonly List<Finger> fingers = new List<Finger>();
        static Touch[] frameTouches = new Touch[0];

        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingUp = new HashSet<KeyCode>();
        static int lastFrame = -1;

        static Input()
        {
            Engine.FrameStarting += NextFrame;
        }

        public static Touch[] touches
        {
            get { return (Touch[])frameTouches.Clone(); }
        }

        public static int touchCount
        {
            get { return frameTouches.Length; }
        }

        // Touches drive the mouse as on a phone: button 0 is held while a finger is on the screen.
        public static bool GetMouseButton(int button)
        {
            if (button != 0)
                return false;
            foreach (var t in frameTouches)
            {
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                    return true;
            }
            return false;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return downThisFrame.Contains(key);
        }

        // Called by the engine loop at the start of each frame (once; a second call in the same frame does nothing).
        internal static void NextFrame()
        {
            if (Time.frameCount == lastFrame)
                return;
            if (Time.frameCount < lastFrame)
                Restart();
            lastFrame = Time.frameCount;

            var list = new List<Touch>();
            for (int i = 0; i < fingers.Count; i++)
            {
                var f = fingers[i];
                TouchPhase phase;
                if (!f.Reported)
                    phase = TouchPhase.Began;
                else if (f.Lifted)
                    phase = TouchPhase.Ended;
                else
                    phase = f.Position != f.ReportedPosition ? TouchPhase.Moved : TouchPhase.Stationary;

                var touch = new Touch();
                touch.fingerId = f.Id;
                touch.position = f.Position;
                touch.phase = phase;
                list.Add(touch);

                f.Reported = true;
                f.ReportedPosition = f.Position;
                if (phase == TouchPhase.Ended)
                    fingers.RemoveAt(i--);
                // A finger pressed and lifted between two frames shows Began now and Ended in the next frame.
            }
            frameTouches = list.ToArray();

            downThisFrame.Clear();
            foreach (var k in pendingDown)
            {
                downThisFrame.Add(k);
                held.Add(k);
            }
            foreach (var k in pendingUp)
                held.Remove(k);
            pendingDown.Clear();
            pendingUp.Clear();
        }

        // Time went back (the engine started anew): the fingers and keys of the old run are gone; input given since stays.
        static void Restart()
        {
            fingers.RemoveAll(f => f.Reported);
            frameTouches = new Touch[0];
            held.Clear();
            downThisFrame.Clear();
        }

        // Forgets every finger and key.
        internal static void Reset()
        {
            lastFrame = -1;
            fingers.Clear();
            frameTouches = new Touch[0];
            held.Clear();
            downThisFrame.Clear();
            pendingDown.Clear();
            pendingUp.Clear();
        }

        // Device side: put a finger down at a screen point, or move it there if it is down already.
        internal static void PutFinger(int id, Vector2 position)
        {
            var f = FindFinger(id);
            if (f == null || f.Lifted)
            {
                f = new Finger();
                f.Id = id;
                fingers.Add(f);
            }
            f.Position = position;
        }

        internal static void LiftFinger(int id)
        {
            var f = FindFinger(id);
            if (f != null)
                f.Lifted = true;
        }

        internal static void PressKey(KeyCode key)
        {
            pendingDown.Add(key);
            pendingUp.Remove(key);
        }

        internal static void ReleaseKey(KeyCode key)
        {
            pendingUp.Add(key);
        }

        static Finger FindFinger(int id)
        {
            for (int i = fingers.Count - 1; i >= 0; i--)
            {
                if (fingers[i].Id == id)
                    return fingers[i];
            }
            return null;
        }
    }
}
