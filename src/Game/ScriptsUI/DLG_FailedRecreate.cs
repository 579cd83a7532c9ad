/*
 * Confirm dialog that, each time it is enabled, fills {{Level}} in the detail template saved at
 * Awake with the game's required critical mass.
 */
using UnityEngine;

using UnityEngine.UI;

public class DLG_FailedRecreate : DLG_Confirm {

	private string details;
	public Text TXT_Details;

	public void Awake() {
		base.Awake();
		details = TXT_Details.text;
	}

	public void OnEnable() {
		TXT_Details.text = details.Replace("{{Level}}", Scene.Instance.Game.GameStats.RequiredCriticalMass.ToString() );
	}
}
