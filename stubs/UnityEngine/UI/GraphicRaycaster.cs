// Stand-in for Unity's GraphicRaycaster (engine stand-in): finds the graphics under a screen point on the canvases
// that carry one, topmost first (overlay canvases over camera canvases, higher sorting order over lower, later in the
// hierarchy over earlier), leaving out those a CanvasGroup stops from taking touches.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        struct Hit
        {
            public RaycastResult Result;
            public bool Overlay;
        }

        internal static RaycastResult RaycastTop(Vector2 screenPoint)
        {
            var all = RaycastAll(screenPoint);
            return all.Count > 0 ? all[0] : new RaycastResult();
        }

        /// <summary>
        /// One static pass walks every root object in the scene, while in Unity each
        /// GraphicRaycaster component answers only for its own canvas and the EventSystem sorts the
        /// merged results.
        /// </summary>
        internal static List<RaycastResult> RaycastAll(Vector2 screenPoint)
        {
            var hits = new List<Hit>();
            int order = 0;
            foreach (var root in new List<GameObject>(Engine.RootObjects))
            {
                if (root != null && root.activeInHierarchy)
                    Walk(root.transform, screenPoint, ref order, hits);
            }
            hits.Sort((a, b) =>
            {
                if (a.Overlay != b.Overlay)
                    return a.Overlay ? -1 : 1;
                if (a.Result.sortingOrder != b.Result.sortingOrder)
                    return b.Result.sortingOrder.CompareTo(a.Result.sortingOrder);
                return b.Result.depth.CompareTo(a.Result.depth);
            });
            var results = new List<RaycastResult>();
            foreach (var h in hits)
                results.Add(h.Result);
            return results;
        }

        static void Walk(Transform t, Vector2 screenPoint, ref int order, List<Hit> hits)
        {
            if (!t.gameObject.activeSelf)
                return;
            foreach (var g in t.GetComponents<Graphic>())
            {
                order++;
                if (!g.enabled || !g.raycastTarget)
                    continue;
                Hit hit;
                if (Test(g, screenPoint, order, out hit))
                    hits.Add(hit);
            }
            for (int i = 0; i < t.childCount; i++)
                Walk(t.GetChild(i), screenPoint, ref order, hits);
        }

        static bool Test(Graphic g, Vector2 screenPoint, int order, out Hit hit)
        {
            hit = new Hit();
            var rt = g.rectTransform;
            var canvas = CanvasOf(g.transform);
            if (rt == null || canvas == null)
                return false;
            var raycaster = canvas.GetComponent<GraphicRaycaster>();
            if (raycaster == null || !raycaster.isActiveAndEnabled)
                return false;
            var root = canvas.rootCanvas;
            var cam = EventCamera(canvas);
            Vector3 world;
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, screenPoint, cam, out world))
                return false;
            // No Mask, RectMask2D or other raycast filter is consulted here, so a clipped graphic
            // still counts as hit, unlike in Unity.
            if (!rt.rect.Contains(rt.InverseTransformPoint(world)))
                return false;
            if (!CanvasGroup.AllowsRaycast(g.transform))
                return false;
            hit.Overlay = cam == null;
            hit.Result.gameObject = g.gameObject;
            hit.Result.screenPosition = screenPoint;
            hit.Result.sortingOrder = root.sortingOrder;
            // Here depth is the order of this walk across all roots, not the canvas draw depth
            // Unity gives.
            hit.Result.depth = order;
            return true;
        }

        // The nearest active, enabled canvas at or above an object.
        internal static Canvas CanvasOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled)
                    return c;
            }
            return null;
        }

        // The camera a canvas is seen through; null for an overlay canvas, whose world units are screen pixels.
        internal static Camera EventCamera(Canvas canvas)
        {
            var root = canvas.rootCanvas;
            if (root.renderMode == RenderMode.ScreenSpaceOverlay)
                return null;
            if (root.renderMode == RenderMode.ScreenSpaceCamera)
                return root.worldCamera;
            return root.worldCamera != null ? root.worldCamera : Camera.main;
        }
    }
}
