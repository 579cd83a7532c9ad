// Stand-in for Unity's canvas update (engine stand-in): once a frame the layout groups place their children and the
// graphics whose look changed rebuild their meshes. Unity does it after LateUpdate; here it runs as each frame starts
// (what scripts see in a frame is the same); the typed input lays the canvas out again before it reads a screen point.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static class CanvasUpdateRegistry
    {
        static readonly List<LayoutGroup> layoutGroups = new List<LayoutGroup>();
        static readonly List<Graphic> graphics = new List<Graphic>();

        static CanvasUpdateRegistry()
        {
            Engine.FrameStarting += PerformUpdate;
        }

        internal static void Register(LayoutGroup group)
        {
            if (!layoutGroups.Contains(group))
                layoutGroups.Add(group);
        }

        internal static void Unregister(LayoutGroup group)
        {
            layoutGroups.Remove(group);
        }

        internal static void Register(Graphic graphic)
        {
            if (!graphics.Contains(graphic))
                graphics.Add(graphic);
        }

        internal static void Unregister(Graphic graphic)
        {
            graphics.Remove(graphic);
        }

        internal static void PerformUpdate()
        {
            PerformLayout();
            PerformGraphicUpdate();
        }

        internal static void PerformLayout()
        {
            layoutGroups.RemoveAll(g => g == null);
            var groups = layoutGroups.ToArray();
            // Outer groups first, so inner ones lay out inside the places given to them.
            Array.Sort(groups, (a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));
            foreach (var g in groups)
            {
                if (g == null || !g.isActiveAndEnabled)
                    continue;
                try
                {
                    g.CalculateLayoutInputHorizontal();
                    g.SetLayoutHorizontal();
                    g.CalculateLayoutInputVertical();
                    g.SetLayoutVertical();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void PerformGraphicUpdate()
        {
            graphics.RemoveAll(g => g == null);
            foreach (var g in graphics.ToArray())
            {
                if (g == null || !g.verticesDirty || !g.isActiveAndEnabled)
                    continue;
                try
                {
                    g.Rebuild();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (var p = t.parent; p != null; p = p.parent)
                depth++;
            return depth;
        }
    }
}
