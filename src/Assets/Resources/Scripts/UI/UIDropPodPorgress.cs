/*
 * Moves a rocket sprite along a Track to show progress toward stage 0's next box drop. Below a
 * start distance the rocket advances in steps, easing in each step. Past that distance it
 * accelerates to the end with a power-in curve. Its scale and alpha fade around each step and at
 * the ends. A pulsing overlay shows while the spawner is stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropPodPorgress : MonoBehaviour {
    public UIGame GameUI;
    public Image  Rocket;


    public Track Track;

    public Graphic FullGraphic;

    private void Update() {
        Game game = GameUI.Game;

        Stage box = game.Stages[0];

        if (box!=null && box.BoxDropper!=null && box.BoxDropper.enabled) {
            BoxSpawner bs = box.BoxDropper;

            float time01 = Mathf.Clamp01(bs.GetTimeTillDrop() / bs.Drop.Interval);

            // Shifts the phase by a fixed fraction of a 5-second interval and wraps it past 1. For
            // example, interval 5 adds 0.18, and interval 10 adds 0.09.
            time01 += 0.18f * (5f/ bs.Drop.Interval);
            if (time01>1) time01 -= 1;

            time01 = 1f - Mathf2.Unlerp(0f, 1f, time01);


            // Clamp start, so we don't go past the start.
            float distance;


            distance = Track.Length * Mathf2.Unlerp(0f, 0.95f, time01);
            // The start distance is a whole number of step lengths (1/0.03 units). For example,
            // Length 100 gives (3 - 1) / 0.03, about 66.7.
            float startDistance = (Mathf.Floor(Track.Length * 0.03f) - 1) / 0.03f;

            if (distance > startDistance) {
                time01 = (distance - startDistance) / (Track.Length-startDistance);
                distance = Easing.PowerIn(startDistance, Track.Length, 4f, Mathf2.Unlerp(0f, 1f, time01));
            } else {
                // Splits distance into a step index and a fraction, then places the rocket 85% of
                // the way back toward the step start. For example, distance 50 gives 1.5, becomes
                // 1.075, and ends at about 35.8. time01 becomes the within-step fraction used for
                // scale.
                distance *= .03f;
                float i = Mathf.Floor(distance);
                time01   =  distance-i;
                distance = Mathf.Lerp(distance, i, 0.85f) / .03f;
            }

            Rocket.transform.position = Track.GetPositionAt(distance, 0f);
            // The sprite's up axis is set perpendicular to the track direction.
            Rocket.transform.localRotation =
                Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, Track.GetDirectionAt(distance))) *
                Quaternion.identity;


            if (distance > startDistance) {
                Rocket.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3f,
                    Mathf2.Unlerp(0.08f, 0.18f, time01) * Mathf2.Unlerp(1f, 0.3f, time01)
                );
            } else {
                Rocket.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3f,
                    Mathf2.Unlerp(0.08f, 0.18f, time01) * Mathf2.Unlerp(1f, 0.8f, time01)
                );
            }

            Color rc = Rocket.color;
            rc.a = Mathf2.Unlerp(0f, 0.05f, time01) * Mathf2.Unlerp(1f, 0.95f, time01);
            Rocket.color = rc;


            FullGraphic.gameObject.SetActive( bs.IsStopped() );
            if (FullGraphic.gameObject.activeInHierarchy) {
                // Once the drop is overdue, TimeTill is negative, so unScaled counts the time
                // overdue. The overlay fades in over 0.5 s and pulses with a period of about 2 s.
                float unScaled = -bs.Drop.TimeTill;

                FullGraphic.color = FullGraphic.color.SetA(
                    Mathf2.Unlerp(
                        0, 0.5f,
                        unScaled
                    ) * Mathf.Lerp(0.1f, 0.5f, 0.5f-0.5f*Mathf.Cos(unScaled*3.14f)) // Mild pulse
                );
            }
        }
        
    }
}
