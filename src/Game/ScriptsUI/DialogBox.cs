/*
 * Base dialog that animates in and out from the real-time stamps of its last Show and Hide, so the
 * animation does not depend on game time scale. Show stamps the time, activates the object and
 * plays a sound. Hide only stamps, and Update scales the box, fades an optional background Image
 * and deactivates the object 0.4 s after hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour {
	public RectTransform BoxTransform;
	public AudioSourceRandomizer Audio_Show;
	public AudioSourceRandomizer Audio_Hide;

	Image background;

	float showTime = -1;
	float hideTime = 0;

	public float TimeSinceShown {
		get {
			return Time.realtimeSinceStartup - showTime;
		}
	}

	public float TimeSinceHidden {
		get {
			return Time.realtimeSinceStartup - hideTime;
		}
	}

	public bool IsShowing {
		get {
			// showTime starts at -1 and hideTime at 0, so a box that has never been shown counts
			// as hidden.
			return showTime >= hideTime;
		}
	}

	public void Awake() {
		background = GetComponent<Image>();
	}

	public float GetActivation(float inTime = 1, float outTime = 1, float inDelay = 0, float outDelay = 0) {
		float inA = Mathf.Clamp01((TimeSinceShown - inDelay) / Mathf.Max(inTime, 0.01f));
		float outA = Mathf.Clamp01((TimeSinceHidden - outDelay) / Mathf.Max(outTime, 0.01f));
		// While showing, outA measures the previous hide, which is usually long past, so the
		// result is inA. After a hide, inA is usually 1, so the result fades from 1 toward 0;
		// hidden 0.2 s ago with outTime 0.4 gives 1 - 0.5 = 0.5.
		return IsShowing ? inA + (1 - outA) : inA + (0 - outA);
	}

	[ContextMenu("Show")]
	public virtual void Show() {
		showTime = Time.realtimeSinceStartup;
		gameObject.SetActive(true);
		// Runs Update at once so scale and background are already set in the frame the box
		// appears.
		Update();
		if (Audio_Show != null) {
			Audio_Show.Play();
		}
		Scene.Instance.TimeQuality.Require(0, 0.5f);
	}

	[ContextMenu("Hide")]
	public virtual void Hide() {
		if (!IsShowing) return;
		if (Audio_Hide != null) {
			Audio_Hide.Play();
		}
		hideTime = Time.realtimeSinceStartup;
		// Forces showTime strictly below hideTime, so IsShowing becomes false even if Show and
		// Hide share one timestamp.
		showTime = Mathf.Min(showTime, hideTime - 0.01f);
		Scene.Instance.TimeQuality.Require(0, 0.3f);
	}

	public void Update() {
		BoxTransform.localScale =
			Vector3.one * (IsShowing ?
				Easing.BubbleEase(
					0, 1, 1,
					3f,
					Mathf2.Unlerp(0, 0.8f, TimeSinceShown)
					) :
				Easing.PowerIn(1, 0,
					3,
					Mathf2.Unlerp(0, 0.25f, TimeSinceHidden)
					)
				);
		if (background != null) {
			Color c = background.color;
			c.a = Mathf.Lerp(0f, 0.5f, GetActivation(0.3f, 0.4f));
			background.color = c;
		}
		// The 0.4 s wait lets the 0.25 s shrink and the 0.4 s background fade finish first.
		if (!IsShowing && TimeSinceHidden > 0.4f) {
			gameObject.SetActive(false);
		}
	}
}
