/*
 * Rolls an object along a randomly chosen track. Reset hides the object, parks it far above the
 * scene and sets a negative wait of 1 to 120 whole seconds. Update counts that wait up, then picks
 * a track, bounces the object along it at Speed while spinning the visuals, and resets once past
 * the track's end.
 */
using UnityEngine;

public class Tumbleweed : MonoBehaviour
{
    public Track[] Tracks;
    public Transform Visuals;
    public float Speed = 2;

    private float trackPos;
    /// <summary>
    /// -1 means waiting, and during the wait trackPos holds the negative time left.
    /// </summary>
    private int trackId = -1;

    public void Start()
    {
        this.Reset();
    }

    public void Update()
    {
        if (this.trackId == -1)
        {
            this.trackPos += Time.deltaTime;
            if (this.trackPos >= 0)
            {
                this.trackId = Random.Range(0, this.Tracks.Length);
				this.Visuals.gameObject.SetActive(true);
            }
        }

        if (this.trackId >= 0)
        {
            Track track = this.Tracks[this.trackId];
            this.trackPos += this.Speed*Time.deltaTime;
            this.transform.position = track.GetPositionAt(this.trackPos, 0) + Vector3.up*(0.2f + 0.2f*Mathf.Pow(Mathf.Abs(Mathf.Sin(Time.time*Mathf.PI)), 1.3f));
            // Spins about the axis across the direction of travel by distance in radians, which
            // matches rolling for a radius of one.
            this.Visuals.Rotate(Vector3.Cross(Vector3.up, track.GetDirectionAt(this.trackPos)), Time.deltaTime*this.Speed*Mathf.Rad2Deg);
            if (this.trackPos > track.Length) this.Reset();
        }
    }

    public void Reset()
    {
        this.trackId = -1;
        this.trackPos = Random.Range(-120, 0);
        this.Visuals.gameObject.SetActive(false);
        this.transform.position = Vector3.up * 1000;
    }
}
