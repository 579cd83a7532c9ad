/*
 * GUI manager that blends audio mixer snapshots between game and menu pages, widens the canvas
 * reference resolution on dense screens, fades an intro overlay and routes back presses.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Audio;

public class GUIManagerTE : GUIManager {

	public DialogBox[] Dialogs;
	public UIMenu Menu;
	public AudioMixer Mixer;
	public bool EnableDPIScaling = true;

	public CanvasScaler Scaler;
	Vector2 scalerRes;

	public Image WhiteIntro;

	public void Awake() {
		if (Scaler != null) {
			scalerRes = Scaler.referenceResolution;
		}
	}

	public override void NotifyTransition (UIPage oldPage, UIPage newPage)
	{
		base.NotifyTransition (oldPage, newPage);
		// The game page uses the "Full" snapshot and every other page uses "Menu", blended over
		// 0.3 s.
		var snap = Mixer.FindSnapshot(newPage is UIGame ? "Full" : "Menu");
		snap.TransitionTo(0.3f);
	}

	public override void Update() {
		var dpi = Screen.dpi;
		if (Scaler != null && dpi > 0) {
			Vector2 res = scalerRes;
			if (EnableDPIScaling) {
				float wInch = Screen.width / dpi;
				// The reference width becomes at least 320 units per physical inch; a
				// 1080-pixel-wide screen at 360 dpi is 3 inches, giving at least 960.
				res.x = Mathf.Max(res.x, wInch * 320);
			}
			Scaler.referenceResolution = res;
		}
		base.Update();
	}

	public void LateUpdate() {
		float white = Mathf2.Unlerp(0, 3, Time.timeSinceLevelLoad);
		WhiteIntro.enabled = white < 1;
		if (WhiteIntro.enabled) {
			var wa = Mathf2.Unlerp(0, 0.1f, Time.timeSinceLevelLoad);
			Color c = Color.Lerp(Color.black, Color.white, wa);
			// Alpha is 1 only while wa is below 1, that is, during the first 0.1 s. The PowerOut
			// factor then scales every channel over 3 s.
			c.a = wa >= 1 ? 0 : 1;
			c *= Easing.PowerOut(1, 0, 2, white);
			WhiteIntro.color = c;
		}
	}

	public override void SendBack() {
		// Back goes first to an advert, then to the first showing dialog in array order, then to
		// the active page, and only then opens the menu if it is not already active.
		if (AdvertManager.SendBack()) return;
		for (int i = 0; i < Dialogs.Length; i++)
			if (Dialogs[i].IsShowing) {
				Dialogs[i].Hide();
				return;
			}
		if (Active != null && Active.SendBack()) { } else if (Menu != null && !Menu.IsActive) {
			Menu.NavigateToSelf();
		}
	}
}
