/*
 * Drives a looping swim motion from this transform's horizontal anchored position: each 100 units
 * of x is one cycle, bobbing the body by up to 30 units and rocking head, body and tail by up to
 * 15° each.
 */
using UnityEngine;

public class MenuAnm_Leviathan : MonoBehaviour
{
    public RectTransform BodyTransform;
    public RectTransform HeadTransform;
    public RectTransform TailTransform;
    public float HeadDelay = 0.0f;
    public float BodyDelay = 0.5f;
    public float TailDelay = 1.5f;

    public void Update()
    {
        RectTransform MyTransform = (RectTransform)transform;
        float p = 1.0f - MyTransform.anchoredPosition.x / 100f % 1.0f;

        BodyTransform.anchoredPosition = new Vector2(0f, 30f*Mathf.Sin(p*Mathf.PI*2f));
        // A delay shifts the phase by delay·π, half a cycle per unit; the default tail delay of
        // 1.5 lags three quarters of a cycle.
        HeadTransform.localRotation = Quaternion.AngleAxis(Mathf.Sin(p*Mathf.PI*2f - Mathf.PI*HeadDelay)*15f, Vector3.forward);
        BodyTransform.localRotation = Quaternion.AngleAxis(Mathf.Sin(p*Mathf.PI*2f - Mathf.PI*BodyDelay)*15f, Vector3.forward);
        TailTransform.localRotation = Quaternion.AngleAxis(Mathf.Sin(p*Mathf.PI*2f - Mathf.PI*TailDelay)*15f, Vector3.forward);
    }
}
