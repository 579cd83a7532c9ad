/*
 * On Awake, assigns the MultiLang value to the sibling Text.
 */
using UnityEngine;

public class UITMultiLanguage : MonoBehaviour
{
    public MultiLang Text;

    public void Awake()
    {
        GetComponent<UnityEngine.UI.Text>().text = Text;
    }
}
