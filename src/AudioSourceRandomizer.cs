/*
 * Plays child AudioSources in turn, with an optional cooldown and random pitch, either at once or
 * after a delay.
 */
using System.Collections;
using UnityEngine;


public class AudioSourceRandomizer : MonoBehaviour
{
    /// <summary>
    /// At -1 the cooldown never blocks, because the time since the last play is never negative.
    /// </summary>
    public float Cooldown = -1;
    public float PitchFrom = 1;
    public float PitchTo = 1;

    [HideInInspector]
    public AudioSource[] Sources;
    private float lastPlayTime;
    private int lastPlayId;

    public float TimeSinceLastPlay { get { return Time.time - lastPlayTime; } }

    #region Unity
    public void Awake()
    {
        // Sources are only gathered here, so children added later are not used.
        Sources = GetComponentsInChildren<AudioSource>();
    }
    #endregion
    public void Play()
    {
        Play(transform.position);
    }
    public void Play(Vector3 pos)
    {
        if (TimeSinceLastPlay <= Cooldown) return;
        if (Sources.Length == 0) return;

        lastPlayTime = Time.time;
        // The post-increment cycles through sources: with 3 sources, successive plays use 0, 1, 2,
        // 0, and so on.
        AudioSource source = Sources[lastPlayId++ % Sources.Length];

        source.transform.position = pos;
        if (PitchFrom != PitchTo)
            source.pitch = Random.Range(PitchFrom, PitchTo);

        source.Play();
    }
    public void PlayDelayed(float delay)
    {
        if(delay > 0)   StartCoroutine(_PlayDelayed(delay));
        else            Play();
    }
    IEnumerator _PlayDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        Play();
    }
}
