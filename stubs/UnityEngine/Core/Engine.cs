// The engine stand-in's player loop: it keeps the scene's objects and calls the scripts' messages in Unity's order
// (Awake and OnEnable on activation, Start before the first Update, Update, Invoke and coroutines, LateUpdate,
// Destroy at the end of the frame, then WaitForEndOfFrame coroutines). It draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Time.time grows by Time.FrameTime on each call of Frame, not with elapsed real time as in
    /// Unity.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Action>> scheduled = new List<KeyValuePair<float, Action>>();
        static bool loading;
        static bool quitting;
        static List<KeyValuePair<FieldInfo, object>> staticValues;

        // Called at the start of every frame, before any script runs (the input device advances its state here).
        internal static event Action FrameStarting;

        public static bool QuitRequested
        {
            get { return quitting; }
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Track(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
                behaviours.Add(mb);
        }

        internal static List<GameObject> AllGameObjects()
        {
            gameObjects.RemoveAll(g => g.destroyed);
            return new List<GameObject>(gameObjects);
        }

        internal static List<GameObject> RootObjects
        {
            get { return AllGameObjects().FindAll(g => g.transform.parentTransform == null); }
        }

        internal static int RootIndex(GameObject go)
        {
            return RootObjects.IndexOf(go);
        }

        // Builds a scene: objects created inside `build` get Awake and OnEnable only once all of it stands, as when
        // Unity loads a scene with its inspector values.
        public static void LoadScene(Action build)
        {
            if (staticValues == null)
                staticValues = ReadStatics();
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            foreach (var root in RootObjects)
                RefreshHierarchy(root);
        }

        internal static void RefreshComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null && !loading)
                RefreshBehaviour(mb);
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (loading)
                return;
            var list = new List<GameObject>();
            CollectHierarchy(go, list);
            foreach (var g in list)
            {
                foreach (var c in g.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null)
                        RefreshBehaviour(mb);
                }
            }
        }

        static void CollectHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children.ToArray())
                CollectHierarchy(child.owner, list);
        }

        static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.destroyed)
                return;
            bool active = mb.owner.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
                if (mb.destroyed)
                    return;
                active = mb.owner.activeInHierarchy;
            }
            bool shouldLive = active && mb.enabledValue && mb.awoken;
            if (shouldLive && !mb.live)
            {
                mb.live = true;
                Messages.Call(mb, "OnEnable");
            }
            else if (!shouldLive && mb.live)
            {
                mb.live = false;
                Messages.Call(mb, "OnDisable");
            }
            if (!active)
                mb.StopAllCoroutines();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj.destroyPending)
            {
                obj.destroyPending = true;
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            var go = obj as GameObject;
            var component = obj as Component;
            // A Transform passed here destroys its whole game object, where Unity refuses to
            // destroy a Transform and logs an error instead.
            if (go != null)
                DestroyGameObject(go);
            else if (component is Transform)
                DestroyGameObject(component.gameObject);
            else if (component != null)
                DestroyComponent(component);
            else
                obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Messages.Call(mb, "OnDisable");
                }
                if (mb.awoken)
                    Messages.Call(mb, "OnDestroy");
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.owner.components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            var list = new List<GameObject>();
            CollectHierarchy(go, list);
            foreach (var g in list)
            {
                foreach (var c in g.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && mb.live && !mb.destroyed)
                    {
                        mb.live = false;
                        Messages.Call(mb, "OnDisable");
                    }
                }
            }
            foreach (var g in list)
            {
                foreach (var c in g.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && mb.awoken && !mb.destroyed)
                        Messages.Call(mb, "OnDestroy");
                }
            }
            foreach (var g in list)
            {
                foreach (var c in g.components)
                {
                    c.destroyed = true;
                    var mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        mb.StopAllCoroutines();
                        behaviours.Remove(mb);
                    }
                }
                g.destroyed = true;
            }
            var parent = go.transform.parentTransform;
            if (parent != null)
                parent.children.Remove(go.transform);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var obj in list)
                    DestroyNow(obj);
            }
        }

        internal static void After(float seconds, Action action)
        {
            scheduled.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
        }

        // Sends a message to every script that is active and enabled.
        internal static void SendToAll(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.live && !mb.destroyed)
                    Messages.Call(mb, message, arg);
            }
        }

        internal static void Quit()
        {
            if (quitting)
                return;
            SendToAll("OnApplicationQuit", null);
            quitting = true;
        }

        static void CallEach(List<MonoBehaviour> list, string message)
        {
            foreach (var mb in list)
            {
                if (mb.live && mb.started && !mb.destroyed)
                    Messages.Call(mb, message);
            }
        }

        public static void Frame()
        {
            Time.time += Time.FrameTime;
            Time.frameCount++;
            if (FrameStarting != null)
                FrameStarting();

            var due = scheduled.FindAll(s => s.Key <= Time.time);
            scheduled.RemoveAll(s => s.Key <= Time.time);
            foreach (var s in due)
            {
                try
                {
                    s.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            foreach (var mb in behaviours.ToArray())
            {
                if (mb.live && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    Messages.Call(mb, "Start");
                }
            }

            var snapshot = behaviours.ToArray();
            var list = new List<MonoBehaviour>(snapshot);
            CallEach(list, "Update");

            foreach (var mb in snapshot)
            {
                if (mb.destroyed || mb.invokes.Count == 0)
                    continue;
                var ready = mb.invokes.FindAll(i => i.Key <= Time.time);
                mb.invokes.RemoveAll(i => i.Key <= Time.time);
                foreach (var invoke in ready)
                {
                    if (!mb.destroyed && mb.owner.activeInHierarchy)
                        Messages.Call(mb, invoke.Value);
                }
            }

            foreach (var mb in snapshot)
            {
                foreach (var co in mb.coroutines.ToArray())
                    co.Step(Coroutine.Phase.Frame);
            }

            // Objects destroyed in Update are gone before LateUpdate, as after Unity's delayed tasks.
            ProcessDestroyQueue();
            CallEach(list, "LateUpdate");
            ProcessDestroyQueue();

            foreach (var mb in behaviours.ToArray())
            {
                foreach (var co in mb.coroutines.ToArray())
                    co.Step(Coroutine.Phase.EndOfFrame);
            }
            ProcessDestroyQueue();
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds - Time.FrameTime * 0.5f;
            while (Time.time < end && !quitting)
                Frame();
        }

        // The static fields of the game's scripts as they stand before the first scene is built.
        static List<KeyValuePair<FieldInfo, object>> ReadStatics()
        {
            var engineName = typeof(Engine).Assembly.GetName().Name;
            var result = new List<KeyValuePair<FieldInfo, object>>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == typeof(Engine).Assembly || !Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == engineName))
                    continue;
                foreach (var type in assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters)
                        continue;
                    foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly)
                            result.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                    }
                }
            }
            return result;
        }

        // Forgets the whole scene, the scripts' static fields and time, as a new start of the program does.
        public static void Reset()
        {
            if (staticValues != null)
            {
                foreach (var pair in staticValues)
                    pair.Key.SetValue(null, pair.Value);
            }
            foreach (var go in gameObjects)
            {
                go.destroyed = true;
                foreach (var c in go.components)
                    c.destroyed = true;
            }
            gameObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            scheduled.Clear();
            quitting = false;
            TypedInput.Reset();
            Time.time = 0;
            Time.frameCount = 0;
            PlayerPrefs.Reload();
        }
    }
}
