/*
 * A stage gift cloned from a prefab: Create parents it under the stage's gift pivot or world and
 * registers it, and Open notifies the stage and then removes it.
 */
using UnityEngine;

public class GoldenTurretGift : StageEntity
{

	public Transform Visuals;

	public void Open ()
	{
		if (Stage != null) {
			Stage.NotifyGiftOpened (this);
		}

		OnDestroy ();
		Destroy (gameObject);
	}

	public GoldenTurretGift Create (Stage stage)
	{
		Transform parent = null;
		if (stage != null) {
			parent = stage.GiftPivot != null ? stage.GiftPivot : stage.World;
		}

		var instance = this.Instantiate (parent);
		if (stage != null) {
			stage.AddItem (instance);
		}
		return instance;
	}

}
