/*
 * Records, in the viewport space of the parent canvas's world camera, the rect of this object and
 * of FullRT. Recording happens only in play mode, once OnEnable has found a canvas. The overridden
 * layout steps do nothing, so this group positions no children.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICameraBounds : LayoutGroup {

    Canvas canvas;

    public RectTransform FullRT;

    public Rect FullRect;
    public Rect CurrentRect;

    new public void OnEnable() {
        base.OnEnable();

        canvas = GetComponentInParent<Canvas>();
    }

    public void UpdateBounds() {
        if (!Application.isPlaying) {
            return;
        }

        if (canvas==null) {
            return;
        }

        RectTransform rt = (RectTransform)transform;

        CurrentRect = GetViewportRect(rt);
        FullRect = GetViewportRect(FullRT);
    }

    Rect GetViewportRect(RectTransform rt) {
        Camera cam = canvas.worldCamera;

        Rect rrt = rt.rect;
        // The local min and max corners go to world space and then to viewport space, and the two
        // points become the returned rect.
        Vector3 tl = rt.TransformPoint( (Vector3)rrt.min );
        Vector3 br = rt.TransformPoint( (Vector3)rrt.max );

        tl = cam.WorldToViewportPoint(tl);
        br = cam.WorldToViewportPoint(br);

        return Rect.MinMaxRect(tl.x, tl.y, br.x, br.y);
    }


        public override void CalculateLayoutInputVertical() {
        }

        public override void SetLayoutHorizontal() {
        }

        public override void SetLayoutVertical() {
        }

        

}
