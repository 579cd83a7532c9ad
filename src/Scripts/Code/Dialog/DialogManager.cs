/*
 * Runs speech bubbles for on-screen characters. BeginSpeech sets a character's text, adds a
 * SpeechInstance to ActiveInstances and marks it active. Each Update shows only characters that
 * have an instance, animates each instance in while it is active or out once it is not, and
 * removes inactive ones 0.3 s after deactivation. A pointer press on this object deactivates every
 * active speech.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class DialogManager : MonoBehaviour, IPointerDownHandler {

	[System.Serializable]
	public class SpeechInstance {
		public DCharacter Character;
		public string Text;
		public float Duration = -1; // forever and ever, amen
		public bool Sound;

		private bool isActive;
		private float activeTime;

		public bool IsActive { get { return isActive; } }
		public float TimeSinceActive { get { return Time.time - activeTime; } }

		public SpeechInstance(DCharacter character, string text, float duration = -1) {
			Character = character;
			Text = text;
			Duration = duration;
		}

		public void SetActive(bool active) {
			isActive = active;
			// The stamp resets on both activation and deactivation, so TimeSinceActive drives the
			// intro while active and the outro afterwards.
			activeTime = Time.time;
		}
	}

	public List<SpeechInstance> ActiveInstances = new List<SpeechInstance>();
	public DCharacter[] Characters;
	public UIGame GameUI;
	public float GameYOffset = 150;
	public float HmmDelay = 0.8f;

	public AudioSourceRandomizer Sound_Dialog;

	public bool IsActive {
		get {
			for(int i = 0; i < ActiveInstances.Count; i++) {
				if (ActiveInstances[i].IsActive)
					return true;
			}
			return false;
		}
	}

	public DCharacter GetCharacter(string name) {
		for (int i = 0; i < Characters.Length; i++) {
			// Returns the first character whose name matches exactly, or null.
			if (Characters[i].Name == name)
				return Characters[i];
		}
		return null;
	}

	public SpeechInstance BeginSpeech(DCharacter avatar, string text, float duration = -1, bool sound = true) {
		// Sound controls only the delayed character sound; Sound_Dialog still plays on every
		// BeginSpeech.
		return BeginSpeech(new SpeechInstance(avatar, text, duration) { Sound = sound });
	}

	public SpeechInstance BeginSpeech(SpeechInstance speech) {
		DCharacter ch = speech.Character;
		ch.SpeechText.text = speech.Text;
		if (GameYOffset > 0) {
			RectTransform rt = (RectTransform)ch.transform;
			// The bottom edge is raised by GameYOffset while the game UI is active and is set back
			// to 0 otherwise.
			rt.offsetMin = new Vector2(rt.offsetMin.x, GameUI != null && GameUI.IsActive ? GameYOffset : 0);
		}
		ActiveInstances.Add(speech);
		speech.SetActive(true);
		// Runs Update at once so the character is enabled and posed in the same frame as the call.
		Update();
		if (Sound_Dialog != null) {
			Sound_Dialog.Play();
		}
		Scene.Instance.TimeQuality.Require(0, 0.5f);
		return speech;
	}

	public void Update() {
		// A character with no instance, active or fading out, is hidden.
		for(int i = 0; i < Characters.Length; i++) {
			DCharacter ch = Characters[i];
			int has = 0;
			for(int j = 0; j < ActiveInstances.Count; j++) {
				if (ActiveInstances[j].Character == Characters[i])
					has++;
			}
			ch.gameObject.SetActive(has > 0);
		}
		// When one character has several instances, each writes the same visuals in turn, so the
		// later entry in the list sets the final pose.
		for(int i = 0; i < ActiveInstances.Count; i++) {
			SpeechInstance speech = ActiveInstances[i];
			float timeActive = speech.TimeSinceActive;
			DCharacter ch = speech.Character;
			RectTransform bubble = ch.SpeechBubble;
			Vector3 one = Vector3.one;

			// Fires only in the frame where timeActive first reaches HmmDelay, because the
			// previous frame's time was still below it.
			if (timeActive - Time.deltaTime < HmmDelay && timeActive >= HmmDelay && speech.Sound) {
				var snd = ch.Sound_Default;
				if (snd != null)
					snd.Play();
			}

			if (ch.TapCue != null) {
				// With the default Duration of -1 the cue shows at once, and its alpha ramps over
				// 0.5 s past Duration.
				ch.TapCue.gameObject.SetActive(timeActive > speech.Duration);
				ch.TapCue.color = ch.TapCue.color.SetA(Mathf2.Unlerp(0, 0.5f, timeActive - speech.Duration));
			}

			if (speech.IsActive) {
				ch.Avatar.transform.localScale = one * Easing.BackEase(0, 1, 0.2f, Mathf2.Unlerp(0, 0.25f, timeActive));

				// bubbleY rises from -400 and overshoots 0. Negative values lower the bubble and
				// positive overshoot stretches it, so 30 gives a y scale of 1.1.
				float bubbleY = Easing.BubbleEase(-400, 0, 0.5f, 2f, Mathf2.Unlerp(0, 0.8f, timeActive));
				SetOffsetMin(bubble, new Vector2(0, Mathf.Min(0, bubbleY)));
				bubble.localScale = new Vector3(1, 1 + Mathf.Max(0, bubbleY) / 300, 1);

				ch.Group.alpha = Mathf2.Unlerp(0, 0.2f, timeActive);
			}
			else {
				ch.Avatar.transform.localScale = one * Easing.PowerIn(1, 0, 3, Mathf2.Unlerp(0.05f, 0.3f, timeActive));
				SetOffsetMin(bubble, new Vector2(0, Easing.PowerIn(0, -300, 3, Mathf2.Unlerp(0f, 0.2f, timeActive) )));
				bubble.localScale = new Vector3(1, Easing.PowerIn(1, 0.9f, 2, Mathf2.Unlerp(0, 0.2f, timeActive)), 1);

				// The bounds are reversed so alpha falls during the 0.3 s that the instance stays
				// before removal.
				ch.Group.alpha = Mathf2.Unlerp(0.3f, 0, timeActive);
			}

			if (!speech.IsActive) {
				if (timeActive > 0.3f) {
					// The decrement keeps the loop on the element that has shifted into this
					// index.
					ActiveInstances.RemoveAt(i--);
				}
			}
		}
	}

	void SetOffsetMin(RectTransform bubble, Vector2 offMin) {
		// Moves offsetMax by the same amount as offsetMin, which keeps the rect's size.
		var offMax = bubble.offsetMax - bubble.offsetMin;
		bubble.offsetMin = offMin;
		bubble.offsetMax = offMin + offMax;
	}

	public void OnPointerDown(PointerEventData eventData) {
		// A press only deactivates; fading and removal happen in later Updates.
		CancelSpeech();
	}

	public void CancelSpeech() {
		for(int i = 0; i < ActiveInstances.Count; i++) {
			if (ActiveInstances[i].IsActive)
				ActiveInstances[i].SetActive(false);
		}
		Scene.Instance.TimeQuality.Require(0, 0.3f);
	}

}
