/*
 * Extension helpers for Unity objects: a typed clone of a component's prefab that can come out
 * inactive while the prefab itself is left as it was, and a layer setter that can walk the whole
 * child hierarchy depth first.
 */
using UnityEngine;

namespace PowerTools
{
    public static class UnityExt
    {
        // When active is false the clone is made from a deactivated template, so its Awake and OnEnable
        // wait until the caller activates it; the template's own state is restored afterwards.
        public static T Instantiate<T>(this T prefab, Transform parent = null, bool active = true, bool worldPositionStays = false) where T : Component
        {
            var template = prefab.gameObject;
            var templateActive = template.activeSelf;

            // Only an active template is switched off; an inactive one already yields an inactive
            // clone.
            if (!active && templateActive)
            {
                template.SetActive(false);
            }

            T instance;
            try
            {
                instance = Object.Instantiate(prefab, parent, worldPositionStays);
            }
            finally
            {
                // Runs even if Instantiate throws, so the prefab never stays deactivated.
                if (template.activeSelf != templateActive)
                {
                    template.SetActive(templateActive);
                }
            }

            // An inactive prefab gives an inactive clone, so active=true switches the clone on
            // here.
            if (active && !instance.gameObject.activeSelf)
            {
                instance.gameObject.SetActive(true);
            }

            return instance;
        }

        public static void SetLayer(Component component, int layer, bool recursive)
        {
            SetLayer(component.transform, layer, recursive);
        }

        static void SetLayer(Transform transform, int layer, bool recursive)
        {
            transform.gameObject.layer = layer;

            if (!recursive)
            {
                return;
            }

            for (var i = 0; i < transform.childCount; i++)
            {
                SetLayer(transform.GetChild(i), layer, true);
            }
        }
    }
}
