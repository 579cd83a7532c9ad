/*
 * UI parts for one dialogue speaker; Name is the GameObject's name, which
 * DialogManager.GetCharacter matches against.
 */
using UnityEngine;
using UnityEngine.UI;

public class DCharacter : MonoBehaviour {

	public CanvasGroup Group;
	public Image Avatar;

	public RectTransform SpeechBubble;
	public Text SpeechText;
	public Text TapCue;
	public AudioSourceRandomizer Sound_Default;

	public string Name {
		get {
			return name;
		}
	}
}
