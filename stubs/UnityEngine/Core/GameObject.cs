// Stand-in for Unity's GameObject (engine stand-in): components, activation, hierarchy queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;

        /// <summary>
        /// This is a plain field, so any value is kept, where Unity's setter rejects a layer
        /// outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// This is a plain field: any string can be set and CompareTag only compares text, where
        /// Unity rejects a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool wantsRectTransform = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            var t = wantsRectTransform ? new RectTransform() : new Transform();
            t.owner = this;
            this.components.Add(t);
            Engine.Register(this);
            foreach (var type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parentTransform)
                {
                    if (!t.owner.activeSelfValue)
                        return false;
                }
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed)
                return;
            activeSelfValue = value;
            Engine.RefreshHierarchy(this);
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                    transform.ReplaceWith(new RectTransform());
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            Serialization.FillDefaults(c);
            components.Add(c);
            Engine.Track(c);
            Engine.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T && !c.destroyed)
                    return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T && !c.destroyed)
                    list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentTransform)
            {
                if (!t.owner.activeInHierarchy)
                    continue;
                var c = t.owner.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return false;
            foreach (var c in go.components)
            {
                if (c is T && !c.destroyed)
                {
                    list.Add((T)(object)c);
                    if (firstOnly)
                        return true;
                }
            }
            foreach (var child in go.transform.children)
            {
                if (Collect(child.owner, includeInactive, list, firstOnly) && firstOnly)
                    return true;
            }
            return false;
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (var c in components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && Messages.Call(mb, methodName, value))
                        received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    /// <summary>
    /// Only RequireReceiver is defined here; Unity's enum also has DontRequireReceiver, with the
    /// value 1.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0
    }
}
