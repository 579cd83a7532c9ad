/*
 * Yes/no dialog: Confirm reports true, and any other close through Hide reports false after the
 * base hide runs.
 */
using UnityEngine;

public class DLG_Confirm : DialogBox {

	public System.Action<bool> OnResult;

	public void Show(System.Action<bool> onResult) {
		OnResult = onResult;
		base.Show();
	}

	public override void Hide () {
		base.Hide();
		if (OnResult != null) OnResult(false);
	}

	public void Confirm() {
		if (OnResult != null) OnResult(true);
		base.Hide();
	}


}
