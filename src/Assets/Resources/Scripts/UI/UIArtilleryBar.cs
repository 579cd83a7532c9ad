/*
 * Fills a bar with the merges made since the last bonus. Once MergePerBonus merges are reached and
 * the stage id is below 3, an invoke button slides out, fades in its label and shows a pulsing
 * ring. Invoke drops the asteroid bonus and moves the merge baseline to the current total.
 * Serialize stores that baseline, so the count since the last bonus survives a reload.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIArtilleryBar : MonoBehaviour {
    public UIGame GameUI;

    public RectTransform FillRect;
    public Image FillColour;
    public int MergePerBonus = 50;

    int startMerges;


    // Interactible, and button
    public Button BTN_Invoke;
    public Text   TXT_Invoke;
    public Image IMG_Pulse;
    float interactChangeTime;

    public Game Game {
        get {
            return GameUI.Game;
        }
    }

    
    public void Awake() {

    }

    // Update is called once per frame
    public void Update() {

        // Get values.
        Vector2 rt = FillRect.anchorMax;
        Color cl = FillColour.color;

        // Counts merges since the last Invoke by subtracting the stored baseline from the running
        // total.
        int artilleryMerges = Game.GameStats.TotalMerges - startMerges;

        // Get target values
        float targetWidth = Mathf.Lerp(0.01f, 1, artilleryMerges / (float)MergePerBonus);
        // After a reset the target drops far below the current width, so the bar keeps growing to
        // full while fading out, then snaps to zero. For example, width 0.9 and target 0.01 gives
        // 0.01 < 0.4, so the target becomes 1.01 and the width clamps at 1.
        bool shouldBeWhite = targetWidth < (rt.x-0.5f);
        if (shouldBeWhite) targetWidth += 1;


        // Write new values.
        cl.a          = Easing.PowerEase(cl.a, shouldBeWhite ? 0 : 1, 2, Time.deltaTime*2);
        rt.x          = Mathf.Clamp01( Easing.PowerEase(rt.x, targetWidth, 3, Time.deltaTime*2) );

        // The width snaps back only when the bar is full and fully transparent, so the refill
        // starts hidden and then grows toward its new target.
        if (rt.x >= 1 && cl.a==0) {
            rt.x = 0;
        }


        FillRect.anchorMax = rt;
        FillColour.color = cl;



        bool shouldBeInteractible = artilleryMerges>=MergePerBonus && Game.StageId<3;

        if (BTN_Invoke.interactable!=shouldBeInteractible) {
            BTN_Invoke.interactable = shouldBeInteractible;
            // Recording the change time restarts both the slide/fade ease and the pulse phase.
            interactChangeTime = Time.time;
        }


        float timeSinceInt   = Time.time - interactChangeTime;

        float t = Easing.StatefulPowerInOut(
            timeSinceInt,
            Time.deltaTime,
            0.5f,
            2
        );

        RectTransform btnRt = (RectTransform)BTN_Invoke.transform;
        Vector2 btnOSMin = btnRt.offsetMin;
        btnOSMin.y = Mathf.Lerp(btnOSMin.y, BTN_Invoke.interactable ? -32 : 0, t);
        btnRt.offsetMin = btnOSMin;

        TXT_Invoke.color = TXT_Invoke.color.SetA(
            Mathf.Lerp(TXT_Invoke.color.a, BTN_Invoke.interactable ? 1 : 0, t)
            );
        TXT_Invoke.enabled = TXT_Invoke.color.a > 0;



        IMG_Pulse.enabled = BTN_Invoke.interactable;


        if (IMG_Pulse.enabled) {
            // The pulse repeats every 0.5 s, and the ring grows by 20 units on each side.
            float pulse01 = Mathf.Repeat(timeSinceInt/0.5f, 1f);

            RectTransform pulseRt = IMG_Pulse.rectTransform;
            pulseRt.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-20, -20), pulse01);
            pulseRt.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2( 20,  20), pulse01);

            // The product of the two ramps is zero at the start and at the end of each cycle, so
            // the ring fades in and then out.
            IMG_Pulse.color = Color.white * (Mathf2.Unlerp(1, 0.3f, pulse01) * Mathf2.Unlerp(0f, 0.3f, pulse01));
        }
    }




    public void Invoke() {
        Game.DropAsteroidBonus();
        startMerges = Game.GameStats.TotalMerges;
    }





    #region SERIALIZATION
    public void Serialize(Serializer serializer) {
        // Saves older than version 6 carry no baseline, so startMerges keeps its current value.
        if (serializer.Version >= 6) {
            serializer.Serialize(ref startMerges);
        }
    }
    #endregion
}
