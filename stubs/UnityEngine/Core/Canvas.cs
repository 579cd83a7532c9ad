// Stand-in for Unity's Canvas (engine stand-in): a root screen-space canvas covers the screen, in front of its camera.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float planeDistance = 100;
        public int sortingOrder;

        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parentTransform; t != null; t = t.parentTransform)
                {
                    if (t.owner.GetComponent<Canvas>() != null)
                        return false;
                }
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parentTransform; t != null; t = t.parentTransform)
                {
                    var c = t.owner.GetComponent<Canvas>();
                    if (c != null)
                        root = c;
                }
                return root;
            }
        }

        // Where a screen-space canvas stands in the world: pixels on an overlay, or a plane filling its camera's view.
        internal void ScreenPlacement(out Vector3 position, out Quaternion rotation, out float scale)
        {
            var cam = worldCamera;
            if (renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                var t = cam.transform;
                rotation = t.rotation;
                position = t.position + t.forward * planeDistance;
                float viewHeight = cam.orthographic ? cam.orthographicSize * 2
                    : 2 * planeDistance * (float)System.Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                scale = viewHeight / Screen.height;
                return;
            }
            position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            rotation = Quaternion.identity;
            // Unity scales an overlay canvas by its scaleFactor, which a CanvasScaler sets; this
            // stub always uses 1, so one canvas unit is one screen pixel.
            scale = 1;
        }
    }
}
