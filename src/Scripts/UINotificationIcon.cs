/*
 * Animates a notification icon: it pops in over 0.8 seconds after being enabled, breathes in scale
 * with a two-second period, and every 12 seconds gives a short bubble wobble in scale and,
 * optionally, rotation.
 */
using UnityEngine;
using UnityEngine.Events;

public class UINotificationIcon : MonoBehaviour {

    float activationTime;
    public float TimeSinceActivation { get { return Time.time - activationTime; } }

    public float BreatheIntensity = 0.1f;
    public float BubbleIntensity = 0.5f;
    public float BubbleRotationIntensity = 0f;
    Quaternion initialRotation;

    public void OnEnable () {
        activationTime = Time.time;
        initialRotation = transform.localRotation;
    }

    public void LateUpdate () {
        RectTransform self = (RectTransform)transform;
        // The instance id shifts each icon's 12-second cycle by up to about 9.3 seconds so icons
        // don't wobble together; the 0.001^modTime factor shrinks the wobble to a thousandth after
        // one second.
        float modTime = (Time.time + Mathf.Abs(GetInstanceID()%150/16f)) % 12;
        float mul = Mathf.Sin(Time.time*Mathf.PI);
        float bubble = Mathf.Sin(modTime*6*4) * Mathf.Pow(0.001f, modTime);

        self.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) * 
            (1 + BreatheIntensity*mul) * 
            (1 + BubbleIntensity*bubble);
        
        if (BubbleRotationIntensity > 0) {
            float bubbleR = Mathf.Sin(modTime*6*4) * Mathf.Pow(0.001f, modTime);
            self.localRotation = initialRotation * Quaternion.AngleAxis(BubbleRotationIntensity*bubbleR, Vector3.forward);
        }
    }
}
