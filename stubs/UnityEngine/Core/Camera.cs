// Stand-in for Unity's Camera (engine stand-in): perspective and orthographic projection between world, viewport and
// screen; it renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllGameObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy)
                        continue;
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        Rect PixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public int pixelWidth
        {
            get { return Mathf.RoundToInt(PixelRect.width); }
        }

        public int pixelHeight
        {
            get { return Mathf.RoundToInt(PixelRect.height); }
        }

        /// <summary>
        /// Read-only here and always taken from the pixel rect; in Unity, aspect can also be set.
        /// </summary>
        public float aspect
        {
            get
            {
                Rect r = PixelRect;
                return r.height > 0 ? r.width / r.height : 1;
            }
        }

        float HalfHeightAt(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            float x = halfW != 0 ? local.x / halfW : 0;
            float y = halfH != 0 ? local.y / halfH : 0;
            return new Vector3((x + 1) * 0.5f, (y + 1) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = PixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = PixelRect;
            float vx = r.width > 0 ? (position.x - r.x) / r.width : 0;
            float vy = r.height > 0 ? (position.y - r.y) / r.height : 0;
            return ViewportToWorld(vx, vy, position.z);
        }

        Vector3 ViewportToWorld(float vx, float vy, float depth)
        {
            float halfH = HalfHeightAt(depth);
            var local = new Vector3((vx * 2 - 1) * halfH * aspect, (vy * 2 - 1) * halfH, depth);
            var t = transform;
            return t.position + t.rotation * local;
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorld(position.x, position.y, nearClipPlane);
            Vector3 far = ViewportToWorld(position.x, position.y, nearClipPlane + 1);
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = PixelRect;
            float vx = r.width > 0 ? (position.x - r.x) / r.width : 0;
            float vy = r.height > 0 ? (position.y - r.y) / r.height : 0;
            return ViewportPointToRay(new Vector3(vx, vy, 0));
        }
    }
}
