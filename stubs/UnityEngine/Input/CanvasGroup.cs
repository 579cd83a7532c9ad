// Stand-in for Unity's CanvasGroup (engine stand-in): alpha, and whether the UI below it takes touches and is interactable.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public bool interactable = true;
        public bool blocksRaycasts = true;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Mathf.Clamp01(value); }
        }

        // Whether the groups on an object and its parents let a touch reach it (blocksRaycasts all the way up).
        internal static bool AllowsRaycast(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.blocksRaycasts)
                        return false;
                }
            }
            return true;
        }

        // Whether the groups on an object and its parents leave it interactable.
        internal static bool AllowsInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                        return false;
                }
            }
            return true;
        }
    }
}
