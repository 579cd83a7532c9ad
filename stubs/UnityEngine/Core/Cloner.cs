// Part of the engine stand-in: Instantiate clones a GameObject with its whole hierarchy and every component's
// serialized fields, references inside the original pointed at their clones.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var component = original as Component;
            var go = component != null ? component.gameObject : original as GameObject;
            // Unity can also instantiate other objects, such as a ScriptableObject or a Material;
            // this stub clones only a GameObject, or the GameObject of a component, and throws for
            // anything else.
            if (go == null)
                throw new NotSupportedException("Instantiate of " + original.GetType().Name);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<GameObject, GameObject>>();
            var copy = CloneStructure(go, map, pairs);
            copy.name = go.name + "(Clone)";

            foreach (var pair in pairs)
            {
                for (int i = 0; i < pair.Key.components.Count; i++)
                {
                    var from = pair.Key.components[i];
                    var to = pair.Value.components[i];
                    var fromTransform = from as Transform;
                    if (fromTransform != null)
                    {
                        var toTransform = (Transform)to;
                        toTransform.localPositionValue = fromTransform.localPositionValue;
                        toTransform.localRotation = fromTransform.localRotation;
                        toTransform.localScale = fromTransform.localScale;
                    }
                    Serialization.CopyFields(from, to, map);
                }
            }

            var copyTransform = copy.transform;
            if (parent != null)
            {
                copyTransform.parentTransform = parent;
                parent.children.Add(copyTransform);
                if (worldPositionStays)
                {
                    copyTransform.position = go.transform.position;
                    copyTransform.rotation = go.transform.rotation;
                }
            }

            foreach (var pair in pairs)
                pair.Value.activeSelfValue = pair.Key.activeSelfValue;
            foreach (var pair in pairs)
            {
                foreach (var c in pair.Value.components)
                    Engine.Track(c);
            }
            Engine.RefreshHierarchy(copy);

            Object result;
            map.TryGetValue(original, out result);
            return result;
        }

        // Creates the clone's objects and components, inactive until the copy is complete.
        static GameObject CloneStructure(GameObject go, Dictionary<Object, Object> map, List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            var copy = new GameObject(go.name, go.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.activeSelfValue = false;
            copy.tag = go.tag;
            copy.layer = go.layer;
            map[go] = copy;
            map[go.transform] = copy.transform;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(go, copy));
            for (int i = 1; i < go.components.Count; i++)
            {
                var from = go.components[i];
                var to = (Component)Activator.CreateInstance(from.GetType(), true);
                to.owner = copy;
                var fromBehaviour = from as Behaviour;
                if (fromBehaviour != null)
                    ((Behaviour)to).enabledValue = fromBehaviour.enabledValue;
                copy.components.Add(to);
                map[from] = to;
            }
            foreach (var child in go.transform.children)
            {
                var childCopy = CloneStructure(child.owner, map, pairs);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }
    }
}
