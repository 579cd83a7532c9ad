/*
 * Hides a tower and later pops it into view. Initialise unbinds and locks the slot, deactivates
 * the tower and hides its renderers. Update fires the sound and particles 0.1 seconds before the
 * reveal time, and then calls Reveal, which rebinds, unlocks and shows the tower. The tower then
 * scales up over 0.3 seconds, and one second after the reveal this object destroys itself, with
 * OnDestroy restoring the tower's scale.
 */
using UnityEngine;

public class TowerReveal : MonoBehaviour
{
	public ParticleSystem Particles;


	private float revealTime;

	public TowerSlot Slot;
    public Tower Tower;

    private Renderer[] renderers;
	private bool revealed;


    public AudioSourceRandomizer Sound_Reveal;


    public float TimeTillReveal
    {
        get { return this.revealTime - Time.time; }
    }

    public float TimeSinceReveal
    {
        get { return Time.time - this.revealTime; }
    }

    public void Initialise(Tower tower, TowerSlot slot, float delay)
    {
        this.revealTime = Time.time + delay;
        this.Tower = tower;
		this.Slot = slot;

		if (this.Slot != null)
		{
			this.Slot.Unbind(this.Tower);
			this.Slot.Lock();
		}

        this.Tower.gameObject.SetActive(false);

		this.renderers = Tower.GetComponentsInChildren<Renderer>();
		foreach(var renderer in renderers)
		{
			renderer.enabled = false;
		}

		this.transform.position = Tower.transform.position;
    }

    public void Update()
    {
		// This is true only on the frame whose time step crosses 0.1 s before the reveal, so the
		// effects start once.
		if (this.TimeTillReveal < 0.1f && this.TimeTillReveal + Time.deltaTime >= 0.1f)
        {
            if (this.Sound_Reveal != null)
            {
                this.Sound_Reveal.Play();
            }
			this.Particles.Play();
		}

		// revealed stops a second call, including after an early call to the public Reveal.
		if (this.TimeTillReveal <= 0f && !this.revealed)
        {
            this.Reveal();
        }

        if (this.revealed && this.Tower != null)
        {
			const float power = 3f;

			this.Tower.transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, power, Mathf2.Unlerp(0f, 0.3f, this.TimeSinceReveal));
		}

        if (this.TimeSinceReveal > 1f)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    public void Reveal()
    {
        this.revealed = true;

        if (this.Slot != null)
        {
            if (this.Tower != null)
            {
				this.Slot.Bind(this.Tower, false);
            }

            this.Slot.Unlock();
            this.Slot = null;
        }

        if (this.Tower != null)
        {
            this.Tower.gameObject.SetActive(true);

			if (renderers != null)
			{
				foreach (var renderer in renderers)
				{
					renderer.enabled = true;
				}
				// Clearing the array means a later Reveal does not touch the renderers again.
				renderers = null;
			}
		}
    }

    public void OnDestroy()
    {
        if (this.Tower != null)
        {
            // Restores full scale in case the object is destroyed mid-animation.
            this.Tower.transform.localScale = Vector3.one;
            this.Tower = null;
        }
    }
}
