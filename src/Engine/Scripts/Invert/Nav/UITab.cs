// A page of the bottom tab bar (the game's own code): UIGame slides it through RTInfo; its tab-bar
// button carries a notification dot.
using UnityEngine;
using UnityEngine.UI;

public class UITab : UIPage
{
    public Image ICO_Notification;

    RectTransformInfo rtInfo;

    // The tab's RectTransform with its rest layout, taken the first time it is asked for.
    public RectTransformInfo RTInfo
    {
        get
        {
            if (rtInfo == null)
            {
                rtInfo = new RectTransformInfo(GetComponent<RectTransform>());
            }
            return rtInfo;
        }
    }

    // Shows the dot when the tab holds something new; the tabs decide what that is.
    public virtual void UpdateNotificationIcon()
    {
    }

    // An open tab shows no dot (each tab's UpdateNotificationIcon counts nothing while it is active):
    // hide it at once rather than at the next periodic refresh.
    public virtual void Update()
    {
        if (IsActive && ICO_Notification != null && ICO_Notification.gameObject.activeSelf)
        {
            ICO_Notification.gameObject.SetActive(false);
        }
    }
}
