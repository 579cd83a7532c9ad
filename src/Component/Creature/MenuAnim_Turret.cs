/*
 * Holds two inspector-assigned RectTransform references and defines no behaviour of its own.
 */
using UnityEngine;

public class MenuAnim_Turret : MonoBehaviour
{
    public RectTransform Pivot;
    public RectTransform FirePoint;
}
