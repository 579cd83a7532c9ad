/*
 * Configures one scored candidate for pointer input: the MonoBehaviour that receives events,
 * required clicks, button, drag and hold, a precedence added to its score, and whether state
 * changes may re-select it.
 */
using System;
using UnityEngine;

[Serializable]
public class Interaction
{
    public enum RequiredTypes
    {
        Ignore,
        Yes,
        No,
    }

    public bool Enabled { get { return Behaviour != null && Behaviour.enabled && (!(Behaviour is IInteractionValid) || (Behaviour as IInteractionValid).IsInteractionValid); } }

    public MonoBehaviour Behaviour;

    public int RequiredClicks = 0;
    public int RequiredButton = -1;
    public RequiredTypes Drag = RequiredTypes.Ignore;
    public RequiredTypes Hold = RequiredTypes.Ignore;

    public float Precedence = 0;
    public bool Interruptible = false;
}
