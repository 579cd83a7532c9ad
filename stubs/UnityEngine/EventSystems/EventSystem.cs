// Stand-in for Unity's EventSystem with its touch input module (engine stand-in): each frame it turns the touches of
// Input into pointer events on the topmost raycast target, bubbling to the parents as ExecuteEvents does.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // Pixels a pointer must move from where it was pressed before a drag begins.
        internal const float DragThreshold = 10;

        internal static EventSystem current;

        // When not null, every event sent is recorded here (the typed-input device reads it back).
        internal static List<KeyValuePair<string, GameObject>> eventLog;

        readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
                current = null;
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
                return;
            foreach (var touch in Input.touches)
                ProcessTouch(touch);
        }

        void ProcessTouch(Touch touch)
        {
            bool pressed = touch.phase == TouchPhase.Began;
            bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;

            PointerEventData data;
            if (!pointers.TryGetValue(touch.fingerId, out data))
            {
                data = new PointerEventData(this);
                data.pointerId = touch.fingerId;
                data.position = touch.position;
                pointers[touch.fingerId] = data;
            }
            data.delta = pressed ? Vector2.zero : touch.position - data.position;
            data.position = touch.position;
            data.button = PointerEventData.InputButton.Left;

            // Raycasts only on press and release, and sends no pointer-enter or pointer-exit
            // events; Unity's input modules raycast each touch every frame and send both.
            if (pressed || released)
                data.pointerCurrentRaycast = GraphicRaycaster.RaycastTop(data.position);

            if (pressed)
                Press(data);
            if (released)
            {
                Release(data);
                pointers.Remove(touch.fingerId);
            }
            else
            {
                Drag(data);
            }
        }

        void Press(PointerEventData data)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            GameObject over = data.pointerCurrentRaycast.gameObject;
            Log("hit", over);

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
            if (pressed != null)
                Log("down", pressed);
            else
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);

            // Always 1 here; Unity's input modules raise the count for a press on the same object
            // within 0.3 seconds of the last click.
            data.clickCount = 1;
            data.pointerPress = pressed;
            // Unlike Unity's input modules, this sends no initializePotentialDrag event to the
            // drag handler on press.
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        void Release(PointerEventData data)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;

            if (data.pointerPress != null && ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler))
                Log("up", data.pointerPress);

            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (clickHandler != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                if (ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler))
                    Log("click", clickHandler);
            }

            data.eligibleForClick = false;
            data.pointerPress = null;

            // No drop event is sent here; when a drag ends, Unity's input modules send one up the
            // hierarchy from the object under the pointer.
            if (data.pointerDrag != null && data.dragging)
            {
                if (ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler))
                    Log("end-drag", data.pointerDrag);
            }
            data.dragging = false;
            data.pointerDrag = null;
        }

        void Drag(PointerEventData data)
        {
            if (data.pointerDrag == null || data.delta.sqrMagnitude <= 0)
                return;

            if (!data.dragging && (data.pressPosition - data.position).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                if (ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler))
                    Log("begin-drag", data.pointerDrag);
                data.dragging = true;
            }

            if (data.dragging)
            {
                // Once a drag begins, an object that took the press but does not take the drag gets its pointer-up.
                if (data.pointerPress != data.pointerDrag)
                {
                    if (data.pointerPress != null && ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler))
                        Log("up", data.pointerPress);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                        }
                if (ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler))
                    Log("drag", data.pointerDrag);
            }
        }

        static void Log(string what, GameObject target)
        {
            if (eventLog != null)
                eventLog.Add(new KeyValuePair<string, GameObject>(what, target));
        }
    }
}
