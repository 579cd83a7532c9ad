/*
 * Animates two old towers merging after Initialise, which must run first. Initialise takes the
 * first tower's transform, hides the new tower's renderers and reparents the old towers. It then
 * calls Destroy on their Tower components and strips their animators and particle systems, keeping
 * their renderers on as props. LateUpdate drives everything from TimeSinceMerge. A plain merge
 * tilts both towers together and swaps in the new tower with a bubble scale at 0.4 seconds. A
 * level-up instead squashes, wobbles and launches Tower1 while Tower2 slides into it. The slam
 * sound plays once, and the object destroys itself after 0.8 seconds.
 */
using UnityEngine;

public class TowerMerge : MonoBehaviour
{
	public Tower NewTower;
	public TowerType OldTowerType;
	public Transform Tower1;
	public Transform Tower2;
	public Transform Tower1Pivot;
	public Transform Tower2Pivot;
	public ParticleSystem SparkParticles;
	public ParticleSystem SmokeParticles;

	public AudioSourceRandomizer Sound_Start;
	public AudioSourceRandomizer Sound_Slam;
	public AudioSourceRandomizer Sound_Warp;

	/// <summary>
	/// These are hidden in Initialise and re-enabled at the reveal or in OnDisable.
	/// </summary>
	private Renderer[] newTower_renderers;

	public bool NextLevel;

    /// <summary>
    /// This is the animation start time; Delay pushes it later, shifting every timing.
    /// </summary>
    private float mergeTime;
    /// <summary>
    /// These flags latch so the slam and warp sounds each play once.
    /// </summary>
    private bool hasSlammed;
    private bool hasWarped;

    public float TimeSinceMerge
    {
        get { return Time.time - mergeTime; }
    }

    public void Initialise(Tower newTower, Tower tower1, Tower tower2, bool nextLevel = false)
    {
        this.mergeTime = Time.time;

        this.transform.position = tower1.transform.position;
		this.transform.rotation = tower1.transform.rotation;
		this.transform.localScale = tower1.transform.localScale;

		this.NewTower = newTower;
		this.NextLevel = nextLevel;

		if (this.NewTower is TowerLaser)
            ((TowerLaser) this.NewTower).Shoot.Reset();

		this.newTower_renderers = this.NewTower.GetComponentsInChildren<Renderer>();
		foreach (var renderer in newTower_renderers)
		{
			renderer.enabled = false;
		}


		// In a plain merge the old towers follow the new tower; in a level-up they stay under this
		// object.
		if (!nextLevel)
		{
			tower1.transform.SetParent(newTower.transform, true);
			tower2.transform.SetParent(newTower.transform, true);
		}
		else
		{
			tower1.transform.SetParent(this.transform, true);
			tower2.transform.SetParent(this.transform, true);
		}



		this.OldTowerType = tower1.Type;
		this.Tower1 = tower1.transform;
		this.Tower2 = tower2.transform;
		this.Tower1Pivot = tower1.Pivot;
		this.Tower2Pivot = tower2.Pivot;

		tower1.Destroy();
		tower2.Destroy();

		// Removing animators and particle systems leaves this script as the only thing moving the
		// old meshes.
		foreach (var anim in Tower1.GetComponentsInChildren<Animator>())
		{
			UnityEngine.Object.Destroy(anim);
		}
		foreach (var anim in Tower2.GetComponentsInChildren<Animator>())
		{
			UnityEngine.Object.Destroy(anim);
		}

		foreach (var particles in Tower1.GetComponentsInChildren<ParticleSystem>())
		{
			UnityEngine.Object.Destroy(particles);
		}
		foreach (var particles in Tower2.GetComponentsInChildren<ParticleSystem>())
		{
			UnityEngine.Object.Destroy(particles);
		}

		// Includes inactive children, so every renderer of the old towers ends up visible.
		foreach (var renderer in Tower1.GetComponentsInChildren<Renderer>(true))
		{
			renderer.enabled = true;
		}
		foreach (var renderer in Tower2.GetComponentsInChildren<Renderer>(true))
		{
			renderer.enabled = true;
		}

		if (this.Sound_Start != null)
		{
			this.Sound_Start.Play(this.transform.position);
		}
    }

    public void OnDisable()
    {
        // If the object is disabled or destroyed, this shows the new tower and removes the old
        // towers and this object. Nothing happens without NewTower.
        if (this.NewTower != null)
        {
            for (int i = 0; i < this.newTower_renderers.Length; ++i)
            {
                this.newTower_renderers[i].enabled = true;
            }
            if (this.Tower1 != null)
            {
                UnityEngine.Object.Destroy(this.Tower1.gameObject);
                this.Tower1 = null;
            }
            if (this.Tower2 != null)
            {
                UnityEngine.Object.Destroy(this.Tower2.gameObject);
                this.Tower2 = null;
            }
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    public void Delay(float delay)
    {
        this.mergeTime += delay;
    }

    public void LateUpdate()
	{
        float timeSinceMerge = this.TimeSinceMerge;
		const float maxDuration = 0.8f;
		const float durationNext = 0.8f;

		// Gives the old pivot's forward axis relative to the prefab's rest rotation, or world
		// forward once Tower1Pivot is gone.
		Quaternion invOldRot = Quaternion.Inverse(this.OldTowerType.TowerPrefab.Pivot.rotation);
		Vector3 pivotAxis = this.Tower1Pivot != null ? this.Tower1Pivot.rotation * invOldRot * Vector3.forward : Vector3.forward;

		bool slammed = false;

		if (this.NextLevel)
		{
			const float decay = 0.15f;
			const float power = 2f;


			// k0 and k1 serve as per-frame blend factors for StatefulEaseRot and Lerp, so
			// transforms chase their targets. k2 eases from 0 to 1 over 0.11–0.25 s to straighten
			// the tilt, and reaching 1 counts as the slam.
			float k0 = Easing.StatefulPowerOut(timeSinceMerge, Time.deltaTime, decay, power);
			float k1 = Easing.StatefulPowerOut(timeSinceMerge, Time.deltaTime, decay, power);
			float k2 = Easing.PowerIn(0f, 1f, 2f, Mathf2.Unlerp(0.11f, 0.25f, timeSinceMerge));
			slammed = k2 >= 1f;

			if (this.Tower1 != null)
			{
				// Tower1 stays still until 0.6 s and then rises until 0.8 s.
				this.Tower1.localPosition = Vector3.up * Easing.PowerIn(0f, 15f, 4f, Mathf2.Unlerp(0.6f, durationNext, timeSinceMerge));

				float power2 = 3;
				float div = 7f;
				float div2 = 6f;
				float length = 0.35f;


				float verticalScaling = Easing.PowerInOut(1f, 0.6f, power2, Mathf2.Unlerp(0.3f, 0.5f, timeSinceMerge));


				// Adds a decaying wobble from 0.24 s. For example, 0.1 s later scale2 = 1 - 0.35 *
				// sin(4.2) * 0.002^0.1 ≈ 1.16.
				float time = Mathf.Max(0, timeSinceMerge - 0.24f);
				float scale2 = 1f - length * Mathf.Sin(time * div2 * div) * Mathf.Pow(0.002f, time);
				float horizontalScaling = Easing.PowerInOut(1f, 0.2f, 2f, Mathf2.Unlerp(0.5f, durationNext, timeSinceMerge));
				float xzScale = scale2 * horizontalScaling;
				// Horizontal thinning is divided out of y, so the tower grows taller as it
				// narrows.
				float yScale = scale2 / horizontalScaling * verticalScaling;


				this.Tower1.localScale = new Vector3(xzScale, yScale, xzScale);
				
				StatefulEaseRot(this.Tower1, Quaternion.Lerp(Quaternion.AngleAxis(20f, pivotAxis), Quaternion.identity, k2), k1);

				if (timeSinceMerge > 0.5f && !this.hasWarped)
				{
					this.hasWarped = true;
					if (this.Sound_Warp != null)
					{
						this.Sound_Warp.Play(this.transform.position);
					}
				}
			}

			if (this.Tower2 != null)
			{
				// Tower2 slides onto Tower1 and copies its pivot rotation, and it is destroyed
				// once the slam completes.
				this.Tower2.localPosition = Vector3.Lerp(this.Tower2.localPosition, this.Tower1.localPosition, k0);

				StatefulEaseRot(this.Tower2Pivot, this.Tower1Pivot.localRotation, k1);

				StatefulEaseRot(this.Tower2, Quaternion.Lerp(Quaternion.AngleAxis(-20f, pivotAxis), Quaternion.identity, k2), k1);

				if (k2 >= 1)
				{
					UnityEngine.Object.Destroy(this.Tower2.gameObject);
					this.Tower2 = null;
				}
			}

			// Smoke is emitted only on the frame that crosses 0.4 s.
			float lastTime = timeSinceMerge - Time.deltaTime;
			if (timeSinceMerge >= 0.4f && lastTime < 0.4f)
			{
				this.SmokeParticles.Emit(20);
			}
		}
		else if(this.NewTower != null)
		{
			const float decay = 0.3f;
			const float power = 2f;

			float k0 = Easing.StatefulPowerOut(timeSinceMerge, Time.deltaTime, decay, power);
			float k1 = Easing.StatefulPowerOut(timeSinceMerge, Time.deltaTime, 0.2f, power);
			float k2 = Easing.PowerIn(0f, 1f, 2f, Mathf2.Unlerp(0.2f, 0.4f, timeSinceMerge));
			slammed = k2 >= 1f;

			float scale = Easing.BackEase(0.7f, 1f, 1f, 1f - Mathf2.Unlerp(0.1f, 0.4f, timeSinceMerge));

            // Takes the new pivot's rotation away from its prefab rest pose and expresses it in
            // the old pivot's parent space, so the old pivots can turn to match it.
            var rot1Pivot = this.NewTower.Pivot.rotation * Quaternion.Inverse(this.NewTower.Type.TowerPrefab.Pivot.rotation);
            var rot1Rot = (Quaternion.Inverse(this.OldTowerType.TowerPrefab.Pivot.parent.rotation) * rot1Pivot * this.OldTowerType.TowerPrefab.Pivot.rotation);


            if (this.Tower1 != null)
            {
                StatefulEaseRot(this.Tower1, Quaternion.Lerp(Quaternion.AngleAxis(20f, pivotAxis), Quaternion.identity, k2), k0);
				StatefulEaseRot(this.Tower1Pivot, rot1Rot, k0);
				this.Tower1.localScale = Vector3.one * scale;
			}
			if (this.Tower2 != null)
            {
				this.Tower2.localPosition = Vector3.Lerp(this.Tower2.localPosition, Vector3.zero, k1);
				StatefulEaseRot(this.Tower2, Quaternion.Lerp(Quaternion.AngleAxis(-20f, pivotAxis), Quaternion.identity, k2), k0);
				StatefulEaseRot(this.Tower2Pivot, rot1Rot, k0);
                this.Tower2.localScale = Vector3.one * scale;
			}
		}

		if (slammed && !this.hasSlammed)
		{
			this.hasSlammed = slammed;
			if (this.Sound_Slam != null)
			{
				this.Sound_Slam.Play(this.transform.position);
			}
		}

		if (!this.NextLevel)
		{
			// From 0.4 s to 0.8 s the new tower scales up. On the first such frame its renderers
			// come back and sparks and smoke are emitted, and Tower1 is destroyed so this block
			// runs once.
			if (this.NewTower != null && timeSinceMerge >= 0.4f)
			{
				const float power = 3f;

				// For example, at 0.6 s k0 is 0.5.
				float k0 = Mathf.Clamp01((timeSinceMerge - 0.4f) / (0.8f - 0.4f));

				this.NewTower.transform.localScale = Vector3.one * Easing.BubbleEase(0.4f, 1f, 1f, power, k0);

				if (this.Tower1 != null)
				{
					for (int i = 0; i < this.newTower_renderers.Length; ++i)
					{
						this.newTower_renderers[i].enabled = true;
					}
					this.Tower2.SetParent(this.NewTower.transform, true);
					UnityEngine.Object.Destroy(this.Tower1.gameObject);
					this.Tower1 = null;

					this.SparkParticles.Emit(100);
					this.SmokeParticles.Emit(20);
				}
			}
			// Past 0.4 s, any old tower that remains is removed.
			if (timeSinceMerge > 0.4f)
			{
				if (this.Tower1 != null)
				{
					UnityEngine.Object.Destroy(this.Tower1.gameObject);
					this.Tower1 = null;
				}
				if (this.Tower2 != null)
				{
					UnityEngine.Object.Destroy(this.Tower2.gameObject);
					this.Tower2 = null;
				}
			}
		}

		// The delayed destroy is re-requested on every frame from 0.8 s onward.
		if (timeSinceMerge >= maxDuration)
		{
			UnityEngine.Object.Destroy(this.gameObject, 0.4f);
		}
	}

	/// <summary>
	/// Moves a fraction lerp of the way toward target, so calling it every frame converges on the
	/// target.
	/// </summary>
	private void StatefulEaseRot(Transform transform, Quaternion target, float lerp)
	{
		transform.localRotation = Quaternion.Lerp(transform.localRotation, target, lerp);
	}
}
