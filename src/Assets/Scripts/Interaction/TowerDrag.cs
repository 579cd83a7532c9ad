/*
 * Handles a single touch on towers, boxes and gifts. BeginInteraction records what lies under the
 * touch ray in Dragging. UpdateInteraction chooses a mode once per gesture: force-touch buff,
 * gift, box opening or tower drag. It then tracks the ray and smoothed velocity each frame. Update
 * eases a dragged tower toward the projected finger point and also runs chains of automatic
 * merges. EndInteraction opens, shoots, merges, binds or places the tower. CancelInteraction
 * rebinds the tower to its source slot. Dragging is null between gestures, and slots are locked
 * while a drag holds or targets them.
 */
using UnityEngine;

public class TowerDrag : MonoBehaviour
{
	/// <summary>
	/// Auto-merge state: the time of the last merge step, how many steps remain, and the tower the
	/// chain continues from.
	/// </summary>
	private float autoMergeTime;
	private int autoMergeCount;
	private Tower autoMergeTower;

    /// <summary>
    /// A press must exceed this TotalDrag before it becomes a tower or box drag. An unstarted press
    /// released below RequiredDragForBoxOpen counts as a tap.
    /// </summary>
    public const float RequiredDragForTowerDrag = 16f;
    public const float RequiredDragForBoxOpen = 64f;

    /// <summary>
    /// Per-gesture state. BeginInteraction creates it and ClearDragging sets it back to null.
    /// </summary>
    public DragParameters Dragging;
    /// <summary>
    /// Visuals attached under the dragged tower. They are replaced whenever a tower drag starts and
    /// faded out when the drag ends.
    /// </summary>
    private TowerDragVisuals TowerDragVisuals;

    public AudioSourceRandomizer Sound_PickUp;
    public AudioSourceRandomizer Sound_Drop;

    public class DragParameters
    {
        public enum Modes
        {
            None,
            Tower,
            Box,
            Buff,
            Entity
        }
        public Modes Mode;

        public Tower Tower;
        public GoldenTurretGift Gift;

        public Stage Stage;
        public TowerSlot Source;
        public MonoBehaviour Destination;

        public Vector3 Velocity;
        public Ray MouseRay;
        /// <summary>
        /// Stays 0 until Start is called. Started and UpdateDest both use that zero to mean the
        /// drag has not begun.
        /// </summary>
        public float startTime;

        public float TimeSinceStart
        {
            get
            {
                return Time.time - startTime;
            }
        }
        public bool Started
        {
            get
            {
                return startTime > 0;
            }
        }
        public void Start()
        {
            // Only the first call records a time, so later calls keep the original start.
            if (startTime == 0)
                startTime = Time.time;
        }
        /// <summary>
        /// Unlocks the previous slot and locks the new one, so this drag holds at most one
        /// destination slot lock. Tower destinations are not locked. Passing null releases the
        /// lock.
        /// </summary>
        public void SetDestination(MonoBehaviour destination)
        {
            if (Destination != destination)
            {
                if (Destination is TowerSlot)
                    ((TowerSlot)Destination).Unlock();

                Destination = destination;

                if (Destination is TowerSlot)
                    ((TowerSlot)Destination).Lock();
            }
        }
    }
    public Game Game
    {
        get
        {
            return Scene.Instance.Game;
        }
    }

    /// <summary>
    /// Picks the gift and the tower nearest the touch ray and finds the slot holding that tower. No
    /// drag mode is chosen here. UpdateInteraction decides the mode later.
    /// </summary>
    public void BeginInteraction(Performance performance)
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
        {
            performance.Defer(true);
            return;
        }

        Ray mray = mainCamera.ScreenPointToRay(performance.ClickPosition);

        Stage stage = Game.Stage;
        // Squared distance limit, so only gifts within 1 unit of the ray count. Each closer hit
        // then tightens the limit.
        float minDist = 1;
        GoldenTurretGift closestGift = null;
        for (int i = 0; i < stage.Gifts.Count; i++)
        {
            GoldenTurretGift gift = stage.Gifts[i];
            float dist = mray.DistanceSqrTo(gift.transform.position);
            if (dist < minDist)
            {
                closestGift = gift;
                minDist = dist;
            }
        }

        Tower tower = GetTowerUnderRay(mray, null, 1f);
        TowerSlot slot = null;
        // This is true only for a non-null tower, so the slot lookup runs only when something was
        // hit.
        if (tower is Tower)
            slot = stage.GetWhere<TowerSlot, IsSlot>(new IsSlot {
                Tower = tower
            });

		// A new touch stops any pending auto-merge chain.
		CancelAutoMerge();
        Dragging = new DragParameters
        {
            Tower = tower,
            Gift = closestGift,
            Stage = tower != null ? tower.Stage : Game.Stage,
            Source = slot,
            Destination = null,
            Velocity = Vector3.zero
        };
        Dragging.MouseRay = mray;
    }
    /// <summary>
    /// Match is checked in order. The tower's own slot matches. A slot holding a box does not
    /// match. A slot holding a tower matches only if the types are equal. An empty slot matches
    /// when it is Available.
    /// </summary>
    private struct IsFreeOrMergeSlot : Stage.ISelector
    {
        public Tower Tower;
        public TowerSlot Slot;

        public bool Match(MonoBehaviour obj) {
            var otherSlot = (TowerSlot)obj;
            return Slot == otherSlot
                ? true
                : otherSlot.Tower is TowerBox
                ? false
                : otherSlot.Tower != null
                ? Tower.Type == otherSlot.Tower.Type
                : otherSlot.Available;
        }
    }
    /// <summary>
    /// Rejects only boxes that are already open. Every other tower can be dragged.
    /// </summary>
    private struct CanDragTower : Stage.ISelector
    {
        public bool Match(MonoBehaviour obj)
        {
            return obj is TowerBox
                ? !((TowerBox)obj).IsOpen
                : true;
        }
    }
    /// <summary>
    /// Matches the slot whose Tower is the given tower.
    /// </summary>
    private struct IsSlot : Stage.ISelector
    {
        public Tower Tower;
        public bool Match(MonoBehaviour obj)
        {
            return ((TowerSlot)obj).Tower == Tower;
        }
    }
    /// <summary>
    /// Returns the tower nearest the ray within minDist, skipping nulls and open boxes. With merge
    /// given, it searches merge's stage and skips merge itself and towers of another type. For
    /// example, minDist 1.5 gives a squared limit of 2.25. A tower at squared distance 2 is taken,
    /// and the limit tightens to 2.
    /// </summary>
    private Tower GetTowerUnderRay(Ray mray, Tower merge = null, float minDist = 1.5f)
    {
        Tower tower = null;
        float minDistSqr = minDist * minDist;
        Stage stage = (merge != null ? merge.Stage : Game.Stage);
			for (int i = 0; i < stage.Towers.Count; i++)
			{
				Tower otherTower = stage.Towers[i];

				if (otherTower == null)
					continue; 

				if (merge != null)
				{
					if (otherTower == merge)
						continue;

					if (otherTower.Type != merge.Type)
						continue;
				}

                if (otherTower is TowerBox && ((TowerBox)otherTower).IsOpen)
                    continue;

				Vector3 offTowerPos = otherTower.transform.position;
                // Measures against the position minus the type's ShowOffOffset, not the raw
                // transform position.
                if (otherTower.Type != null)
                    offTowerPos -= otherTower.Type.ShowOffOffset;

				float distSqr = mray.DistanceSqrTo(offTowerPos);
				if (distSqr < minDistSqr)
				{
					tower = otherTower;
					minDistSqr = distSqr;
				}
			}
        return tower;
    }
    /// <summary>
    /// Does nothing if a drag has already started. A TowerBox in Tower mode returns before
    /// Dragging.Start, so that drag stays unstarted. A tower is unbound from its source slot, and
    /// the slot is locked so nothing takes it during the drag.
    /// </summary>
    private void StartDragging(DragParameters.Modes mode)
    {
        if (Dragging.Started)
            return;

        Dragging.Mode = mode;

        if (mode == DragParameters.Modes.Buff)
        {
        }
        else if (mode == DragParameters.Modes.Tower)
        {
            Dragging.Gift = null;
            Tower tower = Dragging.Tower;
            if (tower is TowerBox)
                return;

            tower.NotifyDragging(true, Vector3.zero);

            TowerSlot sourceSlot = Dragging.Source;

            if (sourceSlot != null)
            {
                sourceSlot.Unbind(tower);
                sourceSlot.Lock();
            }

            Stage stage = Dragging.Stage;
            if (this.TowerDragVisuals != null)
            {
                Destroy(this.TowerDragVisuals.gameObject);
                this.TowerDragVisuals = null;
            }
            if (stage.TowerDragVisuals != null)
            {
                this.TowerDragVisuals = UnityExt.Instantiate<TowerDragVisuals>(stage.TowerDragVisuals, tower.transform, true, false);
                this.TowerDragVisuals.transform.localPosition = Vector3.zero;
            }
        }
        Dragging.Start();

        if (Sound_PickUp != null)
            Sound_PickUp.Play();
    }
    /// <summary>
    /// Two or more fingers defer the gesture. While the drag is unstarted, the mode check runs
    /// again every frame until one mode starts.
    /// </summary>
    public void UpdateInteraction(Performance performance)
    {
        if (performance.TouchCount > 1)
        {
            performance.Defer(true);
            return;
        }

        Camera mainCamera = Camera.main;
        if (mainCamera == null)
            return;

		if (Dragging != null)
		{
			if (!Dragging.Started)
			{
				// With force touch disabled, force stays 0 against a fmax of 2. The threshold is
				// then 1.5, so buff mode can't start.
				float force = 0, fmax = 2f;
				if (Game.EnableForceTouch)
					force = performance.GetPressure(out fmax);

				// The threshold is halfway between 1 and the maximum pressure. For example, fmax 3
				// needs pressure above 2.
				if (force > (1 + fmax) / 2)
				{
					Dragging.Tower = null;
					StartDragging(DragParameters.Modes.Buff);
				}
				else
				if (Dragging.Gift != null)
				{
					StartDragging(DragParameters.Modes.Entity);
				}
				else if (performance.TotalDrag > TowerDrag.RequiredDragForTowerDrag && Dragging.Tower != null)
				{
					// Without EnableDragOpenGesture, a dragged box never starts. EndInteraction
					// then treats the release as a tap only if TotalDrag is below 64.
					if (Dragging.Tower is TowerBox)
					{
						if (Game.GameStats.EnableDragOpenGesture)
						{
							StartDragging(DragParameters.Modes.Box);
						}
					}
					else
					if (Dragging.Tower is Tower)
					{
						StartDragging(DragParameters.Modes.Tower);
					}
				}
			}

			if (Dragging.Started)
			{
				Ray mouseRay = mainCamera.ScreenPointToRay(performance.CurrentPosition);
				// Projects the previous frame's ray before it is overwritten, so the two points
				// give this frame's movement.
				Vector3 prevPoint = ProjectMouseRay(Dragging.MouseRay);

				Dragging.MouseRay = mouseRay;

				Vector3 curPoint = ProjectMouseRay(mouseRay);

				// Blends toward the instantaneous velocity. At 60 fps the factor is 30/60 = 0.5
				// per frame.
				Dragging.Velocity = Vector3.Lerp(
										Dragging.Velocity,
										(curPoint - prevPoint) / Time.deltaTime,
										Time.deltaTime * 30
									);

				switch (Dragging.Mode)
				{
					case DragParameters.Modes.Tower:
						UpdateDest();
						break;

					case DragParameters.Modes.Buff:
						Dragging.Stage.BuffArea(curPoint);
						break;

					case DragParameters.Modes.Box:
						// Opens the box under the finger, then picks up the next box under the
						// ray. Open boxes are skipped, so sweeping across boxes opens them one
						// after another.
						if (Dragging.Tower is TowerBox)
						{
							((TowerBox)Dragging.Tower).Open();
							Dragging.Tower = null;
						}
						Tower newTower = GetTowerUnderRay(Dragging.MouseRay);
						if (newTower is TowerBox)
							Dragging.Tower = newTower;
						break;
				}
				Scene.Instance.TimeQuality.Require(0, 0.1f);
			}
		}
    }
    /// <summary>
    /// Maps a ray to a drag point. On sphere stages, the radius is the distance from the center to
    /// the source slot (or the first slot) plus 0.5. If the ray passes within that radius, the code
    /// steps back from hit by sqrt(r² − d²). For example, radius 5 and distance 3 step back 4.
    /// Otherwise it uses a plane chosen in this order: the source slot, the tower area, the tower's
    /// parent, then world up at height 0.5.
    /// </summary>
    private Vector3 ProjectMouseRay(Ray ray)
    {
        Stage stage = Dragging.Stage;

        if (stage.SphereArea != null)
        {
            Vector3 center = stage.SphereArea.position;
            TowerSlot firstSlot = Dragging.Source != null ? Dragging.Source : stage.TowerSlots[0];
            float radius = (firstSlot.transform.position - center).magnitude + 0.5f;

            Vector3 hit = ray.ProjectTo(ray.direction, center);
            float dist = Vector3.Distance(hit, center);
            if (dist < radius)
            {
                return hit - ray.direction * Mathf.Sqrt(radius * radius - dist * dist);
            }
        }

		Vector3 normal;
		float yPlane;

		if (Dragging.Source != null)
		{
			normal = Dragging.Source.transform.up;
			// The plane sits 0.5 above the source slot along its up axis, but it is measured as
			// the slot's world y.
			yPlane = Dragging.Source.transform.position.y + 0.5f;
		}
		else if (stage.TowerArea != null)
		{
			normal = stage.TowerArea.transform.up;
			yPlane = Vector3.Dot(normal, stage.TowerArea.transform.position);
		}
		else if (Dragging.Tower != null)
		{
			normal = Dragging.Tower.transform.parent.up;
			yPlane = Vector3.Dot(normal, Dragging.Tower.transform.position);
		}
		else
		{
			normal = Vector3.up;
			yPlane = 0.5f;
		}

        return ray.ProjectTo(normal, yPlane);
    }
	/// <summary>
	/// The chain length comes from GameStats.ComboTower. Setting the time to now makes the first
	/// step wait 0.6 s.
	/// </summary>
	private void BeginAutoMerge(Tower tower)
	{
		autoMergeTower = tower;
		autoMergeCount = Game.GameStats.ComboTower;
		autoMergeTime = Time.time;
	}
	private void CancelAutoMerge()
	{
		autoMergeTower = null;
		autoMergeCount = 0;
	}
    /// <summary>
    /// Every 0.6 s while steps remain, merges the chain tower with the nearest same-type tower
    /// within 5 units (squared limit 25). The tower is unbound from its slot before merging. If the
    /// merge fails, it is rebound and the chain stops. If the result moved to another stage, the
    /// chain also stops. Otherwise the result continues the chain and the count drops, so
    /// ComboTower 2 allows up to two extra merges.
    /// </summary>
    public void Update()
    {
		float timeSinceMerge = Time.time - autoMergeTime;
        if (autoMergeCount > 0 &&
			autoMergeTower != null &&
			timeSinceMerge > 0.6f)
        {
			Stage stage = autoMergeTower.Stage;
			if (stage != null)
			{
				Tower other = null;
				float mergeDist = 25;
				for (int i = 0; i < stage.Towers.Count; i++)
				{
					Tower t = stage.Towers[i];
					if (t == null || t == autoMergeTower)
						continue;

					if (t.Type != autoMergeTower.Type)
						continue; // merge OF the same kind.

					float distSqr = (t.transform.position - autoMergeTower.transform.position).sqrMagnitude;
					if (distSqr < mergeDist)
					{
						mergeDist = distSqr;
						other = t;
					}			
				}

				if (other != null)
				{
					TowerSlot slot1 = stage.GetSlotForTower(autoMergeTower);
					if (slot1 != null)
					{
						slot1.Unbind(autoMergeTower);
					}

					Tower mergedTower = stage.Merge(other, autoMergeTower);
					if (mergedTower == null)
					{
						// reset
						if (slot1 != null)
							slot1.Bind(autoMergeTower, false);

						CancelAutoMerge();
					}
					else
					if (mergedTower.Stage != autoMergeTower.Stage)
					{
						CancelAutoMerge();
					}
					else
					{
						autoMergeTower = mergedTower;
						autoMergeTime = Time.time;
						autoMergeCount--;
					}
				}
				else
				{
					CancelAutoMerge();
				}
			}
		}

        // Everything below moves the dragged tower, so it needs an active gesture.
        if (Dragging == null)
            return;

        if (Dragging.Started)
        {
            switch (Dragging.Mode)
            {
                case DragParameters.Modes.Tower:
                    Vector3 curPoint = ProjectMouseRay(Dragging.MouseRay);
                    Tower tower = Dragging.Tower;

                    // The ease depends on time since drag start, then RestrictTowerPosition keeps
                    // the tower inside the stage's tower area.
                    float dragLerp = Easing.StatefulPowerInOut(Dragging.TimeSinceStart, Time.deltaTime, 0.2f, 2f);

                    tower.transform.position = Vector3.Lerp(tower.transform.position, curPoint, dragLerp);

                    RestrictTowerPosition(tower);

                    break;
            }
        }
    }

    /// <summary>
    /// On slot stages, the starting limit is the squared distance from the hit point to the source
    /// slot. Occupied slots qualify only if they hold a non-box tower of the same type. A slot is
    /// taken when its range is below the limit times 3 (if it holds a tower or none is chosen yet)
    /// or times 1. An occupied slot's range is stored divided by 3. For example, with the source at
    /// 12, an empty slot at 30 passes (30 &lt; 36). A merge slot at 60 then passes (60 &lt; 90) and
    /// stores 20.
    /// </summary>
    public void UpdateDest()
    {
        if (Dragging == null || Dragging.startTime == 0)
            return;

        Stage stage = Dragging.Stage;
        Vector3 hitPoint = ProjectMouseRay(Dragging.MouseRay);
        Tower tower = Dragging.Tower;
        if (stage.TowerSlots.Length > 0)
        {
            TowerSlot hitSlot = null;
            // Clearing first unlocks last frame's slot, so a slot no longer targeted is freed even
            // if nothing is hit.
            Dragging.SetDestination(null);

            float hitSlotRange = (hitPoint - Dragging.Source.transform.position).sqrMagnitude;
            for (int i = 0; i < stage.TowerSlots.Length; i++)
            {
                TowerSlot slot = stage.TowerSlots[i];
                if (slot == Dragging.Source)
                    continue;

                var sourceTower = slot.Tower;
                if (!slot.Available)
                {
                    if (sourceTower == null)
                        continue;

                    if (sourceTower is TowerBox)
                        continue;

                    if (sourceTower.Type != tower.Type)
                        continue;
                }

                float range = (hitPoint - slot.transform.position).sqrMagnitude;
                bool pullToMergeSlots = sourceTower != null || hitSlot == null;
                if (range < hitSlotRange * (pullToMergeSlots ? 3 : 1))
                {
                    hitSlot = slot;
                    hitSlotRange = sourceTower != null ? range / 3 : range;
                }
            }
            Dragging.SetDestination(hitSlot);
        }
        else
        {
            // On stages without slots, the destination is a same-type tower under the ray, or
            // null.
            Tower mergeTower = GetTowerUnderRay(Dragging.MouseRay, Dragging.Tower);
            if (mergeTower != null)
            {
                if (mergeTower.Type != Dragging.Tower.Type)
                    mergeTower = null;
            }
            Dragging.SetDestination(mergeTower);
        }
    }
    /// <summary>
    /// Converts the position to the tower area's local space and clamps its XZ into Area. The local
    /// height is kept, and the result is written back in world space.
    /// </summary>
    private void RestrictTowerPosition(Tower tower)
    {
        Stage stage = tower.Stage;
        if (stage.TowerArea != null)
        {
            StageArea area = stage.TowerArea;
            Vector3 localPos = area.transform.InverseTransformPoint(tower.transform.position);
            if (!area.Area.Contains(localPos.XZ()))
            {
                localPos = RectEx.Clamp(area.Area, localPos.XZ()).Y(localPos.y);
            }
            tower.transform.position = area.transform.TransformPoint(localPos);
        }
    }

    /// <summary>
    /// Resolves the gesture. Gift drags open the gift. An unstarted press becomes a box open or a
    /// shot if TotalDrag stays below 64. A started tower drag merges with the destination's tower,
    /// binds to an empty destination slot, or is left where it is.
    /// </summary>
    public void EndInteraction(Performance performance)
    {
        if (this.TowerDragVisuals != null)
        {
            this.TowerDragVisuals.FadeOut();
            this.TowerDragVisuals = null;
        }

        if (Dragging == null)
        {
            return;
        }

        if (Dragging.Mode == DragParameters.Modes.Entity)
        {
            if (Dragging.Gift != null)
            {
                Dragging.Gift.Open();
            }
            else
            {
                Debug.LogError("Unknown entity type: " + Dragging.Gift);
            }
            CancelInteraction(performance);
            return;
        }

        Tower tower = Dragging.Tower;
        if (tower != null && !Dragging.Started)
        {
            if (performance.TotalDrag < RequiredDragForBoxOpen)
            {
                if (tower is TowerBox)
                    ((TowerBox)tower).Open();
                else
                    tower.AttemptShoot();
            }
            CancelInteraction(performance);
            return;
        }

        // With no target, the tower goes back to its source slot.
        MonoBehaviour dest = Dragging.Destination;
        if (dest == null)
            dest = Dragging.Source;

        if (tower != null)
        {
            tower.NotifyDragging(false, Dragging.Velocity);
        }

        // Releases the destination lock before binding or merging into that slot.
        Dragging.SetDestination(null);

        if (Sound_Drop != null)
            Sound_Drop.Play();

        if (tower != null && Dragging.Mode == DragParameters.Modes.Tower)
        {
            Stage stage = Dragging.Stage;

			TowerSlot destSlot = dest as TowerSlot;

            // dest is either a slot or, on slotless stages, a tower.
            Tower other = destSlot != null ? destSlot.Tower : (Tower) dest;
            if (other != null)
            {
                // Merge towers:
                Tower merged = stage.Merge(other, tower);
                if (merged == null)
                {
                    // A failed merge goes through CancelInteraction, which rebinds the tower to
                    // its source.
                    CancelInteraction(performance);
                    return;
                }
                else
                if (merged.Stage == stage)
                {
					// Only a merge that stays on this stage starts an auto-merge chain.
					BeginAutoMerge(merged);
                }

                tower = merged;
            }
			else if (destSlot != null)
			{
				destSlot.Bind(tower, true);
			}
            else
            {
                RestrictTowerPosition(tower);
                tower.AttemptShoot();
            }

            // Releases the lock that StartDragging placed on the source slot.
            if (Dragging.Source != null)
            {
                Dragging.Source.Unlock();
            }
        }

        ClearDragging();
    }
    /// <summary>
    /// Only a started tower drag is put back into its source slot. An unstarted gesture is just
    /// cleared.
    /// </summary>
    public void CancelInteraction(Performance performance)
    {
        if (Dragging != null)
        {
            if (Dragging.Started)
            {
                if (Dragging.Source != null && Dragging.Mode == DragParameters.Modes.Tower)
                {
                    Dragging.Source.Unlock();
                    Dragging.Source.Bind(Dragging.Tower, true);
                }

                if (Dragging.Tower != null)
                {
                    Dragging.Tower.NotifyDragging(false, Vector3.zero);
                }
                Dragging.SetDestination(null);
            }
            ClearDragging();
        }
    }
    private void ClearDragging()
    {
        // Requires a non-null Dragging. A buff drag also ends the stage's buff entity drag here.
        if (Dragging.Mode == DragParameters.Modes.Buff && Dragging.Stage.BuffEntity != null)
            Dragging.Stage.BuffEntity.EndDrag();

        Dragging = null;
    }
}
