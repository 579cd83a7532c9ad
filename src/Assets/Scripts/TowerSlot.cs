/*
 * Holds a Tower as a child and animates it into place. Bind reparents the tower, marks it powered
 * and takes a lock. Each frame, Update eases any leftover local offset to zero, fires a slam
 * effect partway through, and fades in a crack sprite once the tower has settled. Bind, Unbind,
 * Lock and Unlock all share one counter.
 */
using UnityEngine;

public class TowerSlot : MonoBehaviour {
    public Tower Tower;
    public Stage Stage;
    /// <summary>
    /// Bind and Lock add one and Unbind and Unlock take one away, so Available is true only while
    /// the calls balance to zero.
    /// </summary>
    private int lockedCount=0;

    public SpriteRenderer CrackScar;
    public AudioSourceRandomizer SlamSound;

    public Color HighlightColor = Color.white;
    public Color OccupiedColor = Color.white;
    public Color VacantColor = Color.white;
    public Color LockedColor = Color.white;

    public bool Available { get { return lockedCount == 0; } }

    public void Awake() {
        Tower = GetComponentInChildren<Tower>();
        UpdateColor();
    }

    public void OnEnable() {
    }

    public void OnDisable() {
    }

    /// <summary>
    /// With preservePos the tower keeps its world position, which leaves a local offset for Update
    /// to ease away; otherwise it snaps to the slot origin.
    /// </summary>
    public void Bind(Tower tower, bool preservePos = false) {
        this.Tower = tower;
        if (preservePos) {
            tower.transform.SetParent(transform, true);
        } else {
            tower.transform.SetParent(transform, false);
            tower.transform.localPosition = Vector3.zero;
            tower.transform.localRotation = Quaternion.identity;
        }
        tower.transform.localScale = Vector3.one;
        Tower.NotifyPowered(true);
        lockedCount++;
        UpdateColor();
    }

    public void Unbind(Tower tower) {
        lockedCount--;
        Tower.NotifyPowered(false);
        this.Tower.transform.SetParent(this.Stage.World.transform, true);
        this.Tower = null;
        UpdateColor();
    }

    public void NotifySlam(bool sound=true) {
        Stage.Camera.Shake(0.05f, 0.1f);
        if (sound && SlamSound != null) {
            SlamSound.Play(transform.position);
        }
        if (Stage.SmokeParticles != null) {
            Stage.SmokeParticles.transform.position = transform.position;
            Stage.SmokeParticles.Emit(15);
        }
    }

    public void Update() {
        if (Tower != null) {
            Vector3 localPos = Tower.transform.localPosition;
            // Runs only while an offset remains, so a snapped bind skips both the glide and the
            // slam.
            if (localPos != Vector3.zero) {
                float dt = Tower.TimeSincePowered;
                float powerIn1 = Easing.StatefulPowerInOut(dt + 0.1f, Time.deltaTime, 0.3f, 2f);
                float powerIn2 = Easing.StatefulPowerIn(dt, Time.deltaTime, 0.3f, 3f);
                // Each frame the remaining offset shrinks by an eased fraction. The vertical axis
                // uses a separate Easing call from the other two axes and the rotation.
                localPos.x = localPos.x * (1f - powerIn1);
                localPos.y = localPos.y * (1f - powerIn2);
                localPos.z = localPos.z * (1f - powerIn1);
                Tower.transform.localPosition = localPos;
                if(!(Tower is TowerBox)) {
                    Tower.transform.localRotation = Quaternion.Lerp(Tower.transform.localRotation, Quaternion.identity, powerIn1);
                }
                // Fires once, in the frame where TimeSincePowered crosses 0.27: with deltaTime
                // 0.02, a dt of 0.28 fires because 0.26 is below 0.27.
                if (dt >= 0.27f && dt - Time.deltaTime < 0.27f) {
                    NotifySlam();
                }
            }
        }
        if (CrackScar != null) {
            // Appears within about 0.14 units of the origin (0.02 squared distance). Alpha moves
            // 10 per second, so a full fade takes 0.1 seconds.
            bool appear = Tower != null && Tower.transform.localPosition.sqrMagnitude < 0.02f;
            var color = CrackScar.color;
            color.a = Mathf.MoveTowards(color.a, appear ? 1 : 0, Time.deltaTime * 10f);
            bool visible = color.a > 0;
            CrackScar.enabled = visible;
            if (visible) {
                CrackScar.color = color;
            }
        }
    }

    public void OnDrawGizmos() {
        Gizmos.DrawWireCube(transform.position + new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1));
    }

    private void UpdateColor() {
    }

    public void Lock() {
        lockedCount++;
        UpdateColor();
    }

    public void Unlock() {
        lockedCount--;
        UpdateColor();
    }

    public void SetHighlighted(bool value) {
    }

    public StageMeta.TowerMeta GetMeta() {
        return Tower != null ? Tower.GetMeta() : default(StageMeta.TowerMeta);
    }
}
