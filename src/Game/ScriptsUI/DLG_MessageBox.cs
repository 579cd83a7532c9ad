/*
 * Dialog with a title and a body; a null argument keeps that field's current text.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_MessageBox : DialogBox {

	public Text TitleText;
	public Text TextText;

	public void Show(string title, string text) {
		if (title != null) TitleText.text = title;
		if (text != null) TextText.text = text;
		base.Show();
	}
}
