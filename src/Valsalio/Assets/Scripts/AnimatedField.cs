/*
 * Keeps a target Value and a displayed value that Update eases toward it; ValueD floors the
 * displayed value and Set snaps it to the target.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatedField {
    [SerializeField]
    private double value;
    [HideInInspector]
    private double valueF;

    public double Value {
        get { return value; }
        set { this.value = value; }
    }

    public long ValueD {
        get { return (long)Math.Floor(valueF); }
        set { valueF = value; }
    }

    public void Update(float dt) {
        // Gaps above 5000 use a separate Easing call with a larger time step.
        if (Math.Abs(valueF - value) > 5000d) {
            valueF = value + Easing.PowerEase((float)(valueF - value), 0f, 8f, dt * 5f, 0f);
        } else {
            valueF = value + Easing.PowerEase((float)(valueF - value), 0f, 7f, dt * 3f, 1f);
        }
    }

    public void Set() {
        ValueD = (long)Math.Floor(value);
    }
}
