using UnityEngine;

public class RectTransformInfo
{
    public RectTransform Transform { get; private set; }

    public Vector2 AnchorMin { get; private set; }
    public Vector2 OffsetMin { get; private set; }
    public Vector2 OffsetMax { get; private set; }

    readonly float restDepth;
    CanvasGroup canvasGroup;

    public RectTransformInfo(RectTransform transform)
    {
        Transform = transform;
        AnchorMin = transform.anchorMin;
        OffsetMin = transform.offsetMin;
        OffsetMax = transform.offsetMax;
        restDepth = transform.localPosition.z;
    }

    // Moves the rect by this much from its rest position, keeping its size.
    public Vector2 Offset
    {
        set
        {
            Transform.offsetMin = OffsetMin + value;
            Transform.offsetMax = OffsetMax + value;
        }
    }

    // Pushes the rect this far back from its rest depth.
    public float Depth
    {
        set
        {
            var position = Transform.localPosition;
            position.z = restDepth + value;
            Transform.localPosition = position;
        }
    }

    // The opacity of the rect and all under it, through a CanvasGroup (added when there is none).
    public float Alpha
    {
        set
        {
            if (canvasGroup == null)
            {
                canvasGroup = Transform.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = Transform.gameObject.AddComponent<CanvasGroup>();
                }
            }
            canvasGroup.alpha = value;
        }
    }
}
