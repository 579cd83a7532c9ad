// Stand-in for Unity's ExecuteEvents (engine stand-in): sends an event to the handlers on an object, or to the first
// object up the hierarchy that has one.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Event data that is not a PointerEventData reaches these handlers as null in this stub,
        /// while Unity checks the data's type and throws an ArgumentException.
        /// </summary>
        static readonly EventFunction<IPointerDownHandler> s_PointerDown =
            (h, e) => h.OnPointerDown(e as PointerEventData);
        static readonly EventFunction<IPointerUpHandler> s_PointerUp =
            (h, e) => h.OnPointerUp(e as PointerEventData);
        static readonly EventFunction<IPointerClickHandler> s_PointerClick =
            (h, e) => h.OnPointerClick(e as PointerEventData);
        static readonly EventFunction<IBeginDragHandler> s_BeginDrag =
            (h, e) => h.OnBeginDrag(e as PointerEventData);
        static readonly EventFunction<IDragHandler> s_Drag =
            (h, e) => h.OnDrag(e as PointerEventData);
        static readonly EventFunction<IEndDragHandler> s_EndDrag =
            (h, e) => h.OnEndDrag(e as PointerEventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return s_PointerDown; }
        }

        public static EventFunction<IPointerUpHandler> pointerUpHandler
        {
            get { return s_PointerUp; }
        }

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return s_PointerClick; }
        }

        public static EventFunction<IBeginDragHandler> beginDragHandler
        {
            get { return s_BeginDrag; }
        }

        public static EventFunction<IDragHandler> dragHandler
        {
            get { return s_Drag; }
        }

        public static EventFunction<IEndDragHandler> endDragHandler
        {
            get { return s_EndDrag; }
        }

        // The handlers of type T on the object: components that implement T and, if behaviours, are active and enabled.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy)
                return list;
            foreach (var c in target.GetComponents<Component>())
            {
                if (!(c is T))
                    continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled)
                    continue;
                list.Add((T)(object)c);
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction)
            where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            if (handler == null)
                return null;
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null)
                return null;
            for (var t = root.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            }
            return null;
        }
    }
}
