// Stand-in for Unity's Graphic and MaskableGraphic (engine stand-in): colour, material and raycast target of a UI
// element; its mesh is built by OnPopulateMesh when the canvas updates, and kept, never drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        Material m_Material;
        bool m_RaycastTarget = true;

        internal bool verticesDirty = true;
        // The mesh of the last rebuild (a new helper each time, so clones never share one).
        internal VertexHelper lastMesh;

        public Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set
            {
                if (ReferenceEquals(m_Material, value))
                    return;
                m_Material = value;
                SetVerticesDirty();
            }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CanvasUpdateRegistry.Register(this);
            SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            CanvasUpdateRegistry.Unregister(this);
            base.OnDisable();
        }

        internal void SetVerticesDirty()
        {
            verticesDirty = true;
        }

        // The plain mesh of a graphic: one quad over its rect in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var rt = rectTransform;
            if (rt == null)
                return;
            Rect r = rt.rect;
            vh.AddQuad(new Vector3(r.xMin, r.yMin, 0), new Vector3(r.xMax, r.yMax, 0), color);
        }

        internal void Rebuild()
        {
            verticesDirty = false;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            lastMesh = vh;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
