/*
 * Base for tower effects; Trigger does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class TEffect : MonoBehaviour
{
	public float TriggerOffset;
	public AudioSourceRandomizer ShootAudio;

	public virtual void Trigger(float time) {}
}
