/*
 * Each frame, moves this rect's top offset toward a target that leaves room for an ad banner, and
 * shows the backing image only while that offset is more than half a unit. The target starts at
 * minus the AdBanner image height. When the ad manager reports a positive banner height, that
 * height is scaled by display density, converted from screen to canvas-local space and measured
 * from the canvas top.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAdBufferSpace : MonoBehaviour {
    public Image    BufferBacking;
    public Image    AdBanner;

    float bannerChangeTime;

    public void Update() {
        RectTransform rt = (RectTransform)transform;

        if (Scene.Instance.Advertisements!=null) {
            AdvertManager ad = Scene.Instance.Advertisements;

            float adBuffer = 0;

            if (AdBanner!=null) {
                adBuffer -= AdBanner.rectTransform.rect.height;
            }

            float bannerHeight = ad.BannerHeight;

            {
                if (bannerHeight>0) {
                    Canvas c = GetComponentInParent<Canvas>();

                    RectTransform canvasRt = (RectTransform)c.transform;

                    Vector2 lp;

                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        canvasRt,
                        new Vector2(0,   adBuffer + bannerHeight*DisplayMetricsAndroid.Density),
                        c.worldCamera,
                        out lp
                    );

                    adBuffer = -(canvasRt.rect.yMax + lp.y);
                }
            }


            Vector2 om = rt.offsetMax;

            // The ease clock restarts only when the target differs and over 0.2 s have passed
            // since the last restart, so a target that keeps changing does not restart the ease
            // every frame.
            if (Time.time>(bannerChangeTime+0.2f) && om.y!=adBuffer ) {
                bannerChangeTime = Time.time;
            }

            om.y = Mathf.Lerp(om.y, adBuffer, Easing.StatefulPowerInOut(
                Time.time - bannerChangeTime,
                Time.deltaTime,
                0.2f,
                4
            ) );

            rt.offsetMax = om;


            BufferBacking.gameObject.SetActive( Mathf.Abs(om.y) > 0.5f );
        }
        
    }
}
