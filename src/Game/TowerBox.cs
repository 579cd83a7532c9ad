/*
 * Turns a box tower into a randomly chosen laser tower when it is shot. Open puts the laser tower
 * into the box's slot at once, then LateUpdate plays a 0.4 second swap: the box shrinks away while
 * the laser tower grows and swings upright. The box then destroys itself, and OnDestroy re-enables
 * the laser tower. openTime doubles as the opened flag, with zero meaning closed.
 */
using UnityEngine;

public class TowerBox : Tower
{
    float openTime;

    [HideInInspector]
    public TowerLaser NewTower;

    public AudioSourceRandomizer Sound_Open;

    public float TimeSinceOpen
    {
        get { return Time.time - openTime; }
    }

    public bool IsOpen { get { return openTime != 0; } }

    public void Open()
    {
        var slot = Stage.GetSlotForTower(this);
        // A box with no slot cannot be replaced, so nothing happens.
        if (slot == null)
            return;

        if (slot != null)
        {
            Stage.NotifyPodOpened(this);
            slot.Unbind(this);
            NewTower = SpawnAt(Stage, slot);
            NewTower.UpdateSheen(false);
            Stage.NotifySlotChanged(slot);

            // On an inactive stage openTime stays zero, so the laser tower stays enabled, no
            // animation plays and LateUpdate never removes the box.
            if (Stage.isActiveAndEnabled)
            {
                NewTower.enabled = false;
                openTime = Time.time;
                Animation anim = GetComponentInChildren<Animation>();
                anim.clip = anim.GetClip("Open");
                anim.Play();

                if (Sound_Open != null)
                {
                    Sound_Open.Play(this.transform.position);
                }
            }
        }
    }

    public static TowerLaser SpawnAt(Stage stage, TowerSlot slot)
    {
        // The cap comes from the box dropper when there is one, else 1, and is held to the number
        // of tower types; a dropper cap of 5 with three types passes 3 to SelectRandom.
        var maxTowerType = 1;
        if (stage.BoxDropper != null)
        {
            maxTowerType = stage.BoxDropper.MaxTowerType;
        }

        if (maxTowerType > stage.TowerTypes.Length)
            maxTowerType = stage.TowerTypes.Length;

        var type = stage.TowerTypes.SelectRandom(maxTowerType);
        return (TowerLaser)stage.Spawn(type, slot);
    }

    public void LateUpdate()
    {
        if (IsOpen)
        {
            transform.localScale = Vector3.one * Easing.PowerIn(1, 0, 2, Mathf2.Unlerp(0.1f, 0.4f, TimeSinceOpen));
            if (NewTower != null)
            {
                NewTower.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 4, Mathf2.Unlerp(0.0f, 0.3f, TimeSinceOpen));
                NewTower.SetPivotRotation(NewTower.GetPivotRotation() * Quaternion.AngleAxis(Easing.PowerInOut(-90, 0, 2, Mathf2.Unlerp(0.0f, 0.4f, TimeSinceOpen)), Vector3.right));
            }

            if (TimeSinceOpen >= 0.4f)
            {
                Destroy(gameObject);
            }
        }
    }

    public override void AttemptShoot()
    {
        Open();
        base.AttemptShoot();
    }

    public void OnDestroy()
    {
        if (NewTower != null)
        {
            NewTower.enabled = true;
        }

        base.OnDestroy();
    }

}
