/*
 * Animated settings panel whose controls mirror Scene.Instance.Settings. OnEnable loads the stored
 * values into the sliders and toggles and stamps the activation time. LateUpdate eases the panel
 * in from that time, and each change handler writes the control's value back. The toggle handlers
 * send an analytics "setting" event only when the new value differs from the stored one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Ext;

public class UISettings : MonoBehaviour
{
    public Slider SLD_MusicVolume;
    public Slider SLD_SoundVolume;
    public Toggle TGL_ScreenShake;
    public Toggle TGL_BannerNotif;
    public Toggle TGL_BannerAds;
    public Image DimPanel;
    public RectTransform Panel;


    private RectTransformInfo panelInfo;

    private float activationTime;
    public float TimeSinceActivation { get { return Time.time - activationTime; } }


    public void OnEnable()
    {
        // settings are initialised from the settings class
        if (SLD_MusicVolume != null) SLD_MusicVolume.value = Scene.Instance.Settings.GetMusicVolume();
        if (SLD_SoundVolume != null) SLD_SoundVolume.value = Scene.Instance.Settings.GetSoundVolume();
        if (TGL_ScreenShake != null) TGL_ScreenShake.isOn = Scene.Instance.Settings.GetScreenShake();
        if (TGL_BannerNotif != null) TGL_BannerNotif.isOn = Scene.Instance.Settings.GetNotifications();
        if (TGL_BannerAds != null) TGL_BannerAds.isOn = Scene.Instance.Settings.GetBannerAds();
        activationTime = Time.time;
        Scene.Instance.TimeQuality.Require(0f, 0.5f);
    }
    public void LateUpdate()
    {
        // The wrapper around Panel is built on the first frame and reused afterwards; its Offset
        // is what moves the panel.
        if (panelInfo == null) panelInfo = new RectTransformInfo(Panel);
        // The scale and dim finish 0.15 s after activation and the slide 0.5 s after. For example,
        // at 0.075 s frac1 is 0.5 and frac2 is 0.15.
        float frac1 = Mathf2.Unlerp(0, 0.15f, TimeSinceActivation);
        float frac2 = Mathf2.Unlerp(0, 0.5f, TimeSinceActivation);

        panelInfo.Transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3, frac1);
        // Slides the panel from 500 units below its resting offset up to 0.
        panelInfo.Offset = new Vector2(0, Easing.PowerOut(-500, 0, 8, frac2));
        // Fades the dim panel up to alpha 180/255; only its alpha changes.
        DimPanel.color = DimPanel.color.SetA(Easing.PowerOut(0, 180 / 255f, 2, frac1));
    }
    public void MusicVolume_Changed(float value)
    {
        Scene.Instance.Settings.SetMusicVolume(value);
    }
    public void SoundVolume_Changed(float value)
    {
        Scene.Instance.Settings.SetSoundVolume(value);
    }
    public void ScreenShake_Changed(bool value)
    {
        // The comparison has to run before SetScreenShake. Afterwards the stored value would
        // already match, and no event would be logged.
        if (Scene.Instance.Settings.GetScreenShake() != value) Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "sshake" }, { "value", value } });
        Scene.Instance.Settings.SetScreenShake(value);
    }
    public void BannerAds_Changed(bool value)
    {
        if (Scene.Instance.Settings.GetBannerAds() != value) Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "bannerads" }, { "value", value } });
        Scene.Instance.Settings.SetBannerAds(value);
    }
    public void Notifications_Changed(bool value)
    {
        if (Scene.Instance.Settings.GetNotifications() != value) Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "notificationa" }, { "value", value } });
        Scene.Instance.Settings.SetNotifications(value);
    }

}
