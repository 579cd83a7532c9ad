/*
 * Base enemy: Damage lowers Health, and at zero or below Die notifies the stage and destroys the
 * object; subclasses override movement and death.
 */
using UnityEngine;

public class Grunt : StageEntity
{

	[HideInInspector]
	public GruntType Type;

	public float Speed = 1.0f;

	public float Health = 5.0f;

	public void OnEnable ()
	{
		// Running Update on enable places the grunt before its first frame.
		Update ();
	}

	public virtual void Update ()
	{

	}

	public virtual void Damage (Tower killer, float amount)
	{
		Health -= amount;
		if (Health <= 0)
			Die (killer);
	}

	public virtual void Die (Tower killer)
	{
		Stage.NotifyDeath (killer, this);
		Destroy ();
	}

	public void Destroy ()
	{
		Destroy (gameObject);
	}

	public virtual Vector3 GetPositionIn (float dtime)
	{
		return Vector3.zero;
	}

}
