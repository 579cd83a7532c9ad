/*
 * Shows a choice between local and cloud save data, listing each side's coins and biomass, and
 * reports the pick through the callback passed to Show. Closing the box by any other route reports
 * Cancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_CloudConflict : DialogBox {

	public enum Results {
		Cancel,
		Local,
		Cloud
	}

	public Text LocalStats;
	public Text CloudStats;
	public System.Action<Results> OnResult;

	public void Show(System.Action<Results> onResult, GameMeta local, GameMeta cloud) {
		OnResult = onResult;
		LocalStats.text = StringifyStats(local);
		CloudStats.text = StringifyStats(cloud);
		base.Show();
	}

	string StringifyStats(GameMeta game) {
		return UIGame.StringifyCost((long)game.Coins) + " Coins\n" + UIGame.StringifyCost((long)game.Biomass) + " Biomass";
	}

	public override void Hide() {
		if (OnResult != null) OnResult(Results.Cancel);
		base.Hide();
	}

	/// <summary>
	/// Calls base.Hide so the overridden Hide does not report Cancel as well; the same holds for
	/// ConfirmCloud.
	/// </summary>
	public void ConfirmLocal() {
		if (OnResult != null) OnResult(Results.Local);
		base.Hide();
	}

	public void ConfirmCloud() {
		if (OnResult != null) OnResult(Results.Cloud);
		base.Hide();
	}

}
