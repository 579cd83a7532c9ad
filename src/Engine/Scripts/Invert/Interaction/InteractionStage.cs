/*
 * Receives EventSystem press, release and drag callbacks, records each pointer in one reused
 * Performance, and on every pass derives an InteractionState of down, dragged, holding and
 * still-possible outcomes. When selection is allowed, it scores every enabled, non-blacklisted
 * Interaction and attaches the best one through Performance, which forwards lifecycle events to
 * that behaviour by reflection. Pointer callbacks and Update all funnel into UpdatePerformance,
 * and lastUpdateFrame keeps Update from running it again in a frame a callback already handled. A
 * new press too late or too far from the last sequence cancels and resets the Performance;
 * otherwise clicks accumulate for multi-tap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractionStage : UIBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Seconds measured from the first press of a sequence (ClickTime), so it bounds both multi-tap
    /// spacing and the time before a press counts as a hold.
    /// </summary>
    public const float DoubleTapTime = 0.2f;
    /// <summary>
    /// Screen-space distance; it is compared squared against the distance to the average press
    /// position.
    /// </summary>
    public const float DoubleTapDistance = 40;
    /// <summary>
    /// Threshold on Performance.TotalDrag, the accumulated movement of the pointer centroid.
    /// </summary>
    public const float DragDistance = 5;

    public bool SimulateTouch = false;
    public Interaction[] Interactions;

    /// <summary>
    /// Created on the first press and then reused; Reset clears it instead of replacing it.
    /// </summary>
    Performance performance;
    /// <summary>
    /// State from the last pass that ran selection; later passes compare against it to detect
    /// transitions.
    /// </summary>
    InteractionState performanceState;
    int lastUpdateFrame = -1;
    
    public void OnPointerDown(PointerEventData eventData)
    {
        var pos = eventData.position;

        if (performance == null)
            performance = new Performance();

        // Example: a tap at t=1.00 and a second press at t=1.15 within 40 px gives TimeDown 0.15,
        // so devices are kept and ClickCount reaches 2; a press at t=1.30 gives 0.30 > 0.2, so the
        // old behaviour is cancelled and ClickCount restarts.
        if (performance.TouchCount == 0)
        {
            if (performance.TimeDown > DoubleTapTime || (pos - performance.ClickPosition).sqrMagnitude > DoubleTapDistance * DoubleTapDistance)
            {
                performance.Cancel();
                performance.Reset();
            }
        }

        // Only the first pointer of a press restarts timing and clears HasInteracted, which
        // reopens selection; extra fingers join the running press.
        if (!performance.IsDown)
        {
            performance.HasInteracted = false;
            performance.ClickTime = Time.time;
        }

        // Linear search by pointerId; a new pointer starts with all three positions at the press
        // point, so it adds no drag on its first pass.
        int deviceID = 0;
        while (deviceID < performance.Devices.Count && performance.Devices[deviceID].Id != eventData.pointerId)
            ++deviceID;

        if (deviceID >= performance.Devices.Count)
            performance.Devices.Add(new Performance.DeviceData()
            {
                Id = eventData.pointerId,
                ClickPosition = pos,
                OldPosition = pos,
                Position = pos
            });

        // DeviceData is a struct, so the changed copy must be written back into the list.
        var device = performance.Devices[deviceID];
        // A pointer already down adds no click, so OnBeginDrag re-entering here for a held pointer
        // does not count twice.
        if (!device.Down)
        {
            device.DownTime = Time.time;
            performance.Devices[deviceID] = device;

            performance.ClickCount++;
        }

        // -1 makes ScoreInteraction skip the button criterion entirely.
        performance.ButtonId = -1;
        UpdatePerformanceState(eventData.pointerId, eventData.position, true);

        UpdatePerformance();
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        UpdatePerformanceState(eventData.pointerId, eventData.position, false);

        UpdatePerformance();
    }

    /// <summary>
    /// For a pointer already down, the press path only refreshes its position: no reset, no new
    /// ClickTime and no extra click.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        OnPointerDown(eventData);
    }
    
    public void OnDrag(PointerEventData eventData)
    {
        UpdatePerformanceState(eventData.pointerId, eventData.position, true);

        UpdatePerformance();
    }
    
    /// <summary>
    /// A release for a pointer already marked up only updates its position.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        OnPointerUp(eventData);
    }

    /// <summary>
    /// Down is derived from whichever of DownTime and UpTime is later, so a state flip just stamps
    /// the matching time. Pointers never recorded by a press are ignored.
    /// </summary>
    void UpdatePerformanceState(int pointId, Vector3 pointPos, bool down)
    {
        if (performance != null)
        {
            int deviceID = 0;
            while (deviceID < performance.Devices.Count && performance.Devices[deviceID].Id != pointId)
                ++deviceID;

            if (deviceID < performance.Devices.Count)
            {
                var device = performance.Devices[deviceID];
                device.Position = pointPos;

                if (down != device.Down)
                {
                    if (down)
                        device.DownTime = Time.time;
                    else
                        device.UpTime = Time.time;
                }

                performance.Devices[deviceID] = device;
            }
        }
    }

    /// <summary>
    /// Keeps hold timing and UpdateInteraction running on frames with no pointer events.
    /// </summary>
    public void Update()
    {
        if (Time.frameCount != lastUpdateFrame)
            UpdatePerformance();
    }
    
    void UpdatePerformance()
    {
        lastUpdateFrame = Time.frameCount;

        if (performance != null)
        {
            // Adds the centroid's movement since the last pass; two passes moving 3 px each give 6
            // > 5, so the press becomes dragged.
            if (performance.TouchCount > 0)
                performance.TotalDrag += Vector2.Distance(performance.OldPosition, performance.CurrentPosition);

            // Example: held 0.3 s without moving gives isHolding true and canDrag false; at 0.1 s
            // canDouble, canDrag and canHold are all true, so the outcome is still open.
            var time = performance.TimeDown;
            var isDown = performance.IsDown;
            var isDragged = performance.TotalDrag > DragDistance;
            var isHolding = isDown && time > DoubleTapTime;
            var canDouble = time < DoubleTapTime && !isDragged;
            var canDrag = isDragged || (isDown && time < DoubleTapTime);
            var canHold = isHolding || (isDown && !isDragged);


            InteractionState state = new InteractionState()
            {
                ButtonId = performance.ButtonId,
                ClickCount = performance.ClickCount,
                IsDown = isDown,
                IsDragged = isDragged,
                IsHolding = isHolding,
                CanDouble = canDouble,
                CanDrag = canDrag,
                CanHold = canHold,
            };

            // Selection runs when nothing is attached and none has been attached during this
            // press, or, for an Interruptible current interaction, whenever the state differs from
            // the stored one.
            bool canInteract = performance.Behaviour == null && !performance.HasInteracted;
            if(performance.Interaction != null && performance.Interaction.Interruptible)
            {
                canInteract |= performanceState != state;
            }

            // Hold and drag notices go to the attached behaviour, judged against the state stored
            // at the last selection.
            if (performanceState != state && performance.Behaviour != null)
            {
                if (state.IsHolding && !performanceState.IsHolding)
                    performance.NotifyEvent("NotifyHoldInteraction");

                if (state.IsDragged && !performanceState.IsDragged)
                    performance.NotifyEvent("NotifyDragInteraction");
            }
            
            if (canInteract)
            {
                bool changeable;
                // changeable reports that some candidate could still outscore the winner, so the
                // choice is not final.
                var interaction = GetBestInteraction(state, performance.Blacklist, out changeable);
                if (interaction != null)
                {
                    // A final choice starts the winner; while undecided, only an Interruptible
                    // winner is attached tentatively.
                    if(!changeable || interaction.Interruptible)
                        performance.Start(interaction.Behaviour, interaction);
                }
                
                // ConfirmInteraction is sent only once no other candidate can overtake, and again
                // on each later selection pass that stays final.
                if(!changeable && performance.Behaviour != null)
                    performance.ConfirmStart();

                performanceState = state;
            }

            // Releasing every pointer sends EndInteraction; HasInteracted stays true, so nothing
            // new attaches until the next press.
            if (!isDown && performance.Behaviour != null)
                performance.Stop();
        }

        // Sent on every pass while a pointer is down, which can be more than once per frame when
        // events arrive.
        if (performance != null)
            if (performance.IsDown)
                performance.Update();

        if (performance != null)
        {
            // Rolls positions forward so the next pass's drag delta and old-position averages
            // start from this pass.
            for (int i = 0; i < performance.Devices.Count; ++i)
            {
                var d = performance.Devices[i];
                d.OldPosition = d.Position;
                performance.Devices[i] = d;
            }
        }
    }

    /// <summary>
    /// Adds bonus on a match and penalty otherwise; minScore gains penalty if the value can still
    /// change, else the actual delta, and maxScore gains the actual delta if it can change, else
    /// bonus. Example: mismatch with bonus 1.1, penalty -1, unchangeable gives score -1, min -1,
    /// max +1.1.
    /// </summary>
    void CalculateScores(bool value, bool desired, bool canChange, float bonus, float penalty, ref float score, ref float minScore, ref float maxScore)
    {
        float delta = value == desired ? bonus : penalty;
        score += delta;

        minScore += canChange ? penalty : delta;
        maxScore += canChange ? delta : bonus;
    }
    
    /// <summary>
    /// Sums criteria into a score and the bounds GetBestInteraction uses to judge whether the pick
    /// is final.
    /// </summary>
    private float ScoreInteraction(Interaction interaction, InteractionState state, out float minScore, out float maxScore)
    {
        float score = 0;
        minScore = maxScore = score;

        // RequiredClicks 0 accepts any count; only a count still below the requirement is treated
        // as able to change.
        bool clicksFit = interaction.RequiredClicks == 0 || interaction.RequiredClicks == state.ClickCount;
        CalculateScores(clicksFit, true, !clicksFit && interaction.RequiredClicks > state.ClickCount, 2, 0, ref score, ref minScore, ref maxScore);
        
        // An interaction without a required button earns a flat +1 and no bound change when the
        // state carries a button.
        if(state.ButtonId != -1)
        {
            if(interaction.RequiredButton == -1)
            {
                ++score;
            }
            else
            {
                CalculateScores(interaction.RequiredButton == state.ButtonId, true, interaction.RequiredButton != state.ButtonId, 1.1f, -2, ref score, ref minScore, ref maxScore);
            }
        }

        if (interaction.Drag != Interaction.RequiredTypes.Ignore)
        {
            bool requireDrag = interaction.Drag == Interaction.RequiredTypes.Yes;
            // The drag criterion stays open while CanDrag and IsDragged disagree, that is while a
            // drag may still begin.
            CalculateScores(state.IsDragged, requireDrag, state.CanDrag != state.IsDragged, 1.1f, -1, ref score, ref minScore, ref maxScore);
        }
        
        if (interaction.Hold != Interaction.RequiredTypes.Ignore)
        {
            bool requireHold = interaction.Hold == Interaction.RequiredTypes.Yes;

            // A dragged press earns no hold bonus, so drag interactions are not also rewarded as
            // holds.
            CalculateScores(state.IsHolding, requireHold, state.CanHold != state.IsHolding, state.IsDragged ? 0 : 1.1f, -1, ref score, ref minScore, ref maxScore);
        }

        score += interaction.Precedence;


        // A public method named ScoreInteraction on the behaviour gets the performance, current
        // score and state, filled positionally by parameter count. With at most one parameter its
        // float result is added; with two or more it replaces the score. The bounds are not
        // adjusted.
        var scoref = interaction.Behaviour.GetType().GetMethod("ScoreInteraction");
        if (scoref != null)
        {
            var parameters = new object[scoref.GetParameters().Length];
            if (parameters.Length >= 1)
                parameters[0] = performance;
            if (parameters.Length >= 2)
                parameters[1] = score;
            if (parameters.Length >= 3)
                parameters[2] = state;

            var delta = (float)scoref.Invoke(interaction.Behaviour, parameters);
            if(parameters.Length <= 1)
                score += delta;
            else
                score = delta;
        }
        
        return score;
    }
    
    /// <summary>
    /// Snapshot compared across passes; equality covers every field, so any flag or count change
    /// counts as a transition.
    /// </summary>
    public struct InteractionState
    {
        public int ButtonId;
        public int ClickCount;

        public bool IsDown;

        public bool IsDragged;
        public bool IsHolding;

        public bool CanDouble;
        public bool CanDrag;
        public bool CanHold;
        
        public override bool Equals(object obj)
        {
            return obj is InteractionState && ((InteractionState)obj) == this;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public static bool operator ==(InteractionState s1, InteractionState s2)
        {
            return s1.ButtonId == s2.ButtonId
                && s1.ClickCount == s2.ClickCount
                && s1.IsDown == s2.IsDown
                && s1.IsDragged == s2.IsDragged
                && s1.IsHolding == s2.IsHolding
                && s1.CanDouble == s2.CanDouble
                && s1.CanDrag == s2.CanDrag
                && s1.CanHold == s2.CanHold;
        }
        public static bool operator !=(InteractionState s1, InteractionState s2)
        {
            return !(s1 == s2);
        }
    }

    /// <summary>
    /// The winner must score strictly above 0 and ties keep the earlier array entry, so with no
    /// winner minScore stays 0. canChange is true when any candidate's maximum exceeds the winner's
    /// minimum.
    /// </summary>
    Interaction GetBestInteraction(InteractionState state, List<MonoBehaviour> blacklist, out bool canChange)
    {
        Interaction interaction = null;
        float bestScore = 0;
        float minScore = 0;
        float maxScore = 0;

        for (int i = 0; i < Interactions.Length; ++i)
        {
            Interaction interact = Interactions[i];
            if (!interact.Enabled)
                continue;

            if (blacklist != null && blacklist.Contains(interact.Behaviour))
                continue;
            
            float interactMinScore, interactMaxScore;
            var interactScore = ScoreInteraction(interact, state, out interactMinScore, out interactMaxScore);
            if (interactScore > bestScore)
            {
                interaction = interact;
                bestScore = interactScore;
                minScore = interactMinScore;
            }

            if (interactMaxScore > maxScore)
                maxScore = interactMaxScore;
        }

        canChange = maxScore > minScore;

        return interaction;
    }
}
