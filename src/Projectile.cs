/*
 * Flies along its forward axis each frame; once its target is gone or no longer ahead, it damages
 * any live target for Source and destroys itself.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public Tower Source;
	public Grunt Target;
	public float Speed = 10;
	public float Interval = 1;
	public float Damage = 1;

	public void Update()
	{
		transform.position += transform.forward * (Speed * Time.deltaTime);
		if(Target == null || Vector3.Dot(transform.forward, Target.transform.position - transform.position) <= 0)
		{
			if(Target != null)
			{
				Target.Damage(Source, Damage);
			}
			Destroy(gameObject);
		}
	}
}
