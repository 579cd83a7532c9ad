/*
 * A navigable screen whose activation and deactivation times drive a 0–1 transition value for
 * animating in and out. Navigation tells the parent GUIManager, deactivates this page, activates
 * the target and keeps PreviousPage links that NavigateBack and SendBack follow. Static helpers
 * turn that value into staggered slide or zoom effects for item lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPage : MonoBehaviour
{
    GUIManager manager;
    public GUIManager Manager { get { if (manager == null) { manager = GetComponentInParent<GUIManager>(); } return manager; } }
    public UIPage PreviousPage { get; private set; }

    /// <summary>
    /// With these starting values IsActive is false until Activate runs.
    /// </summary>
    protected float activationTime = float.MinValue,
                  deactivationTime = -100;

    public float TimeSinceActivation { get { return Time.time - activationTime; } }
    public float TimeSinceDeactivation { get { return Time.time - deactivationTime; } }

    public bool IsActive { get { return activationTime >= deactivationTime; } }

    /// <summary>
    /// Active 0.5 s with inTime 1 gives 0.5; deactivated 0.25 s after a full entrance with outTime
    /// 1 gives 0.75. The 0.01 floor keeps zero durations from dividing by zero.
    /// </summary>
    public float GetActivation(float inTime = 1, float outTime = 1, float inDelay = 0, float outDelay = 0)
    {
        float timeIn = Mathf.Clamp01((TimeSinceActivation - inDelay) / Mathf.Max(inTime, 0.01f));
        float timeOut = Mathf.Clamp01((TimeSinceDeactivation - outDelay) / Mathf.Max(outTime, 0.01f));

        return Mathf.Clamp01(IsActive ? timeIn + (1 - timeOut) : timeIn - timeOut);
    }

    public void Awake()
    {
        
    }

    public virtual void Activate()
    {
        // With no previous page the activation time is pushed to -10, so the page appears fully
        // shown instead of animating in; navigation sets LastActive before this runs.
        activationTime = Manager.LastActive == null ? -10 : Time.time;
        gameObject.SetActive(true);
    }
    
    public virtual void Deactivate()
    {
        Deactivate_NoDisable();
        gameObject.SetActive(false);
    }

    protected void Deactivate_NoDisable()
    {
        deactivationTime = Time.time;
        // Keeps activationTime below deactivationTime, so IsActive turns false even for a page
        // activated this frame.
        activationTime = Mathf.Min(activationTime, deactivationTime - 0.01f);
    }

    /// <summary>
    /// The target inherits this page's PreviousPage, so going back from it skips this page.
    /// </summary>
    public void NavigateSwap(UIPage page)
    {
        var previous = PreviousPage;
        NavigateTo(page);
        page.PreviousPage = previous;
    }

    public void NavigateTo(UIPage page)
    {
        NavigateTo(page, true);
    }

    /// <summary>
    /// If the target already sits within ten PreviousPage links of this page, or is this page, its
    /// link is kept, so returning to an earlier page creates no cycle. Example: from C with chain
    /// C→B→A, NavigateTo(A) finds A and leaves A's link alone.
    /// </summary>
    public void NavigateTo(UIPage page, bool changePrevious)
    {
        UIPage previous = null;

        if (page != null && changePrevious)
        {
            UIPage check = this;
            for (int i = 0; i < 10; ++i)
            {
                if (check == null || check == page)
                    break;
                check = check.PreviousPage;
            }

            if (check == page)
                changePrevious = false;

            if (changePrevious)
                previous = this;
        }

        if (previous != null)
            page.PreviousPage = previous;

        // The manager updates Active and LastActive before the target's Activate reads LastActive.
        if (Manager != null)
            Manager.NotifyTransitionBegin(this, page);

        Deactivate();

        if (page != null)
            page.Activate();

        if (Manager != null)
            Manager.NotifyTransition(this, page);
    }

    public void NavigateBack()
    {
        NavigateTo(PreviousPage, false);
    }

    /// <summary>
    /// Routed through the active page so this page gets a PreviousPage link to it.
    /// </summary>
    public void NavigateToSelf()
    {
        if (Manager != null)
            Manager.Active.NavigateTo(this);
    }

    public virtual bool SendBack()
    {
        if (PreviousPage != null)
        {
            NavigateBack();
            return true;
        }

        return false;
    }


    /// <summary>
    /// timeScale drops to 0 as activation reaches 1 and grows with item count; each item's input is
    /// shifted 0.1 later, and an item hides once its value reaches 1. Example: three items at
    /// activation 0 give inputs 0.8, 0.7 and 0.6.
    /// </summary>
    protected static void AnimateSlide(List<RectTransformInfo> items, float activation, float amount = 1000)
    {
        var timeScale = (1 - activation) * (0.5f + items.Count * 0.1f);

        for (int i = 0; i < items.Count; ++i)
        {
            var item = items[i];
            float timeVal = Mathf2.Unlerp(0f, 0.5f, timeScale - (0.1f) * i);

            item.Transform.gameObject.SetActive(timeVal < 1);

            item.Offset = Vector2.up * Easing.PowerIn(0, amount * (1 + i), 3 + i, timeVal);
            item.Transform.localRotation = Quaternion.AngleAxis(Easing.PowerIn(0f, 5, 3 + i, timeVal), Vector3.forward);

            var s = Easing.PowerIn(1, 1 / (i * 0.1f + 1), 3 + i, timeVal);
            item.Transform.localScale = new Vector3(s, 1 / s, 1);
        }
    }

    /// <summary>
    /// Each item's range starts 0.05 later; with three items at activation 1, timeScale is 1.1,
    /// exactly the end of the last item's range. Items show only once their value exceeds 0.
    /// </summary>
    protected static void AnimateZoom(List<RectTransformInfo> items, float activation, float depth = 1000)
    {
        var timeScale = activation * (1 + (items.Count - 1) * 0.05f);

        for (int i = 0; i < items.Count; ++i)
        {
            var item = items[i];
            float timeVal = Mathf2.Unlerp(0.05f * i, 1f + 0.05f * i, timeScale);

            item.Transform.gameObject.SetActive(timeVal > 0);

            item.Depth = Easing.PowerOut(depth, 0, 2 + i, timeVal);
            item.Alpha = Easing.PowerInOut(0, 1, 2, timeVal);
        }
    }
}
