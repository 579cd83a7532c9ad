// Stand-in for Unity's RectTransform (engine stand-in): anchors, pivot, size and rect computed from the parent's rect;
// a root screen-space canvas fills the screen.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition = Vector2.zero;

        static Vector2 Mul(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        RectTransform ParentRect
        {
            get { return parentTransform as RectTransform; }
        }

        Canvas ScreenCanvas
        {
            get
            {
                var canvas = owner.GetComponent<Canvas>();
                if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace)
                    return null;
                return canvas;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                if (ScreenCanvas != null)
                {
                    size = new Vector2(Screen.width, Screen.height);
                    return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
                }
                var p = ParentRect;
                Vector2 parentSize = p != null ? p.rect.size : Vector2.zero;
                size = Mul(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Mul(sizeDelta, pivot); }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Mul(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Mul(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Mul(sizeDelta, pivot);
            }
        }

        Vector2 AnchorReference()
        {
            var p = ParentRect;
            if (p == null)
                return Vector2.zero;
            Rect pr = p.rect;
            Vector2 anchorPivot = anchorMin + Mul(anchorMax - anchorMin, pivot);
            return pr.min + Mul(pr.size, anchorPivot);
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 xy = AnchorReference() + anchoredPosition;
                return new Vector3(xy.x, xy.y, localPositionValue.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
                localPositionValue = value;
            }
        }

        public override Matrix4x4 localToWorldMatrix
        {
            get
            {
                var canvas = ScreenCanvas;
                if (canvas == null)
                    return base.localToWorldMatrix;
                Vector3 pos;
                Quaternion rot;
                float scale;
                canvas.ScreenPlacement(out pos, out rot, out scale);
                return Matrix4x4.TRS(pos, rot, new Vector3(scale, scale, scale));
            }
        }

        internal override Quaternion WorldRotation()
        {
            var canvas = ScreenCanvas;
            if (canvas == null)
                return base.WorldRotation();
            Vector3 pos;
            Quaternion rot;
            float scale;
            canvas.ScreenPlacement(out pos, out rot, out scale);
            return rot;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one shorter than four, throws here; Unity logs an error and returns
            // without filling it.
            Rect r = rect;
            var m = localToWorldMatrix;
            fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0));
            fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0));
            fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
            fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0));
        }
    }
}
