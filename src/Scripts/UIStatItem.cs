/*
 * Stripes list rows by sibling order: even indices get white and odd ones black, keeping the
 * background's original alpha.
 */
using Ext;
using UnityEngine;
using UnityEngine.UI;

public class UIStatItem : MonoBehaviour
{
    public Text TXT_Label;
    public Text TXT_Value;

    public void Awake()
    {
        Image background = GetComponent<Image>();
        background.color = (transform.GetSiblingIndex() % 2 == 0 ? Color.white : Color.black).SetA(background.color.a);
    }
}
