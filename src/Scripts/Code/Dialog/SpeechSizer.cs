/*
 * Each frame, moves its rect's top edge by the gap between the text's preferred height and its
 * current height, so the rect grows or shrinks to fit.
 */
using UnityEngine;

using UnityEngine.UI;

public class SpeechSizer : MonoBehaviour {

	public Text Text;
	
	public void Update() {
		RectTransform rt = (RectTransform)transform;
		RectTransform txt = (RectTransform)Text.transform;
		Vector2 extend = new Vector2(0, Text.preferredHeight - txt.rect.height);
		rt.offsetMax += extend;
	}
}
