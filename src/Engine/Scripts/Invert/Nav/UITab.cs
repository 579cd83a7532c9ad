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

    public void Update()
    {
    }
}
