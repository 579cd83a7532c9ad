// Stand-in for Unity's Selectable and ColorBlock (engine stand-in): the base of the UI controls; it is interactable when
// its own flag and every CanvasGroup above it allow. The tint colours are held, and no tint is applied.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color disabledColor;

        internal static ColorBlock defaultColorBlock
        {
            get
            {
                var block = new ColorBlock();
                block.normalColor = Color.white;
                block.disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f);
                return block;
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        bool m_Interactable = true;
        Graphic m_TargetGraphic;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        internal bool isPointerDown;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            // A control with no target graphic set uses the graphic on its own object.
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        internal bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(transform);
        }

        internal static bool IsLeft(PointerEventData eventData)
        {
            // A null event counts as a left press in this stub; Unity reads its button, so a null
            // event throws there.
            return eventData == null || eventData.button == PointerEventData.InputButton.Left;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsLeft(eventData))
                isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (IsLeft(eventData))
                isPointerDown = false;
        }
    }
}
