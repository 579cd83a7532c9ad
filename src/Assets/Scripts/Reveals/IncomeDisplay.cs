/*
 * Shows a floating text label that waits out a delay, bobs with a fading wobble, then shrinks and
 * fades away. Initialise records the start time, text, position and delay. TimeSinceActivated
 * counts from the end of that delay, so it is negative while the label waits. LateUpdate drives
 * the whole animation from that one clock. When the label is done, it is handed to its Stage
 * through ReturnIncomeDisplay if it has one, and otherwise its GameObject is destroyed.
 */
using UnityEngine;

public class IncomeDisplay : MonoBehaviour
{
    float startTime;
    public float Delay;

    public TextMesh TextMesh;
    public MeshRenderer TextRenderer;

    public Stage Stage;

    Vector3 initialPos;
    Vector3 initialScale;

    public float TimeSinceActivated
    {
        // Negative until the delay has passed. With Delay 0.5, it reads -0.3 at 0.2 seconds after
        // Initialise, so LateUpdate keeps the renderer disabled.
        get { return Time.time - startTime - Delay; }
    }
    public string Text
    {
        get { return this.TextMesh.text; }
        set { this.TextMesh.text = value; }
    }
    public float Duration = 2;

    // Use this for initialization
    public void Start()
    {
        this.initialScale = transform.localScale;
    }
    public void Initialise(string text, Vector3 position, float delay)
    {
        this.startTime = Time.time;
        this.Text = text;
        this.transform.position = this.initialPos = position;
        this.Delay = delay;
    }

    // Update is called once per frame
    public void LateUpdate()
    {
        // Destroy when done
        if (TimeSinceActivated >= Duration)
        {
            if (this.Stage != null)
                Stage.ReturnIncomeDisplay(this);
            else
                Object.Destroy(gameObject);
            return;
        }

        // Disable text
        TextRenderer.enabled = TimeSinceActivated > 0;
        if (!TextRenderer.enabled)
            return;

        // Move every frame
        transform.position =
            initialPos // Base position
            + Vector3.up * 0.3f * Mathf.Sin(TimeSinceActivated * 6 * 6) * Mathf.Pow(0.002f, TimeSinceActivated) // Initial breathing
            + Vector3.zero;

        // Show
        transform.localScale = this.initialScale * Easing.PowerIn(1, 0, 5, Mathf.Clamp01(TimeSinceActivated));
        Color col = TextMesh.color;
        col.a = Easing.PowerIn(1, 0, 3, TimeSinceActivated);
        TextMesh.color = col;
    }
}
