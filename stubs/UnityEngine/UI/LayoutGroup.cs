// Stand-in for Unity's LayoutGroup and VerticalLayoutGroup (engine stand-in): when the canvas updates, a vertical group
// stacks its active children from its top down by their heights; their horizontal placement is left as it is.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            CanvasUpdateRegistry.Register(this);
        }

        protected override void OnDisable()
        {
            CanvasUpdateRegistry.Unregister(this);
            base.OnDisable();
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
            float top = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                    continue;
                float height = child.rect.height;
                child.anchorMin = new Vector2(child.anchorMin.x, 1);
                child.anchorMax = new Vector2(child.anchorMax.x, 1);
                child.sizeDelta = new Vector2(child.sizeDelta.x, height);
                child.anchoredPosition = new Vector2(child.anchoredPosition.x, -(top + height * (1 - child.pivot.y)));
                top += height;
            }
        }
    }
}
