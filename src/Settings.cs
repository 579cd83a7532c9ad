/*
 * Keeps player settings in PlayerPrefs: music and sound volumes applied to an AudioMixer, plus
 * flags for screen shake, notifications and banner ads. Volumes are stored as 0–1 values and
 * turned into decibels on a cubic curve. Start applies the stored values, or the mixer's defaults,
 * and passes the banner flag to the AdvertManager. Each setter writes and saves at once.
 */
using UnityEngine;
using UnityEngine.Audio;

public class Settings : MonoBehaviour
{
	const string MusicVolumeKey = "SET_AUDIO_MusicVol";
	const string SoundVolumeKey = "SET_AUDIO_SoundVol";
	const string ScreenShakeKey = "SET_EFFECT_ScreenShake";
	const string NotificationsKey = "SET_Notifications";
	const string BannerKey = "SET_ADS_Banner";

	bool screenShake;
	bool notifications;
	bool bannerAds;
	public AudioMixer MasterMixer;

	public void Start()
	{
		SetMusicVolume(GetAudioValue(MusicVolumeKey, "musicVol"));
		SetSoundVolume(GetAudioValue(SoundVolumeKey, "soundVol"));
		
		screenShake = (PlayerPrefs.GetInt(ScreenShakeKey, 1) != 0);
		notifications = (PlayerPrefs.GetInt(NotificationsKey, 1) != 0);
		bannerAds = (PlayerPrefs.GetInt(BannerKey, 0) != 0);
		
		AdvertManager ads = Scene.Instance.Advertisements;
		if (ads != null)
		{
			ads.SetBannerEnabled(bannerAds);
		}
	}
	
	/// <summary>
	/// On this cubic curve 1 maps to 0 dB, 0 maps to -80 dB, and 0.5 maps to -80*0.125 = -10 dB.
	/// </summary>
	private float NrmToDB(float valueN)
	{
		return -80 * Mathf.Pow(1 - valueN, 3);
	}
	/// <summary>
	/// Inverse of NrmToDB, expecting dB in -80..0: -10 dB gives 1 - 0.125^(1/3) = 0.5.
	/// </summary>
	private float DBToNrm(float valueDB)
	{
		return 1 - Mathf.Pow(valueDB / -80, 1f/3);
	}
	
	/// <summary>
	/// A stored value wins; otherwise the mixer's current dB is normalised, and if the parameter
	/// isn't found the result is full volume, 1.
	/// </summary>
	private float GetAudioValue(string key, string mixerName)
	{
		if (PlayerPrefs.HasKey(key)) {
			return PlayerPrefs.GetFloat(key);
		}
		else {
			float dB;
			if (MasterMixer.GetFloat(mixerName, out dB)) {
				return DBToNrm(dB);
			}
			else {
				return 1;
			}
		}
	}
	
	public float GetMusicVolume()
	{
		return GetAudioValue(MusicVolumeKey, "musicVol");
	}
	
	public void SetMusicVolume(float value)
	{
		MasterMixer.SetFloat("musicVol", NrmToDB(value));
		PlayerPrefs.SetFloat(MusicVolumeKey, value);
		PlayerPrefs.Save();
	}
	
	public float GetSoundVolume()
	{
		return GetAudioValue(SoundVolumeKey, "soundVol");
	}
	
	public void SetSoundVolume(float value)
	{
		MasterMixer.SetFloat("soundVol", NrmToDB(value));
		PlayerPrefs.SetFloat(SoundVolumeKey, value);
		PlayerPrefs.Save();
	}
	
	public bool GetScreenShake()
	{
		return screenShake;
	}
	
	public void SetScreenShake(bool enable)
	{
		PlayerPrefs.SetInt(ScreenShakeKey, (screenShake = enable) ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Muting forces -80 dB but leaves the stored values alone, so unmuting restores the saved
	/// volumes.
	/// </summary>
	public void MuteOverride(bool mute)
	{
		MasterMixer.SetFloat("musicVol", (mute ? -80 : NrmToDB(GetMusicVolume())));
		MasterMixer.SetFloat("soundVol", (mute ? -80 : NrmToDB(GetSoundVolume())));
	}
	
	public bool GetNotifications()
	{
		return notifications;
	}
	
	public void SetNotifications(bool enable)
	{
		PlayerPrefs.SetInt(NotificationsKey, (notifications = enable) ? 1 : 0);
		PlayerPrefs.Save();
		
		if (enable) {
			Notifications.RequestPermission();
		}
	}
	
	public bool GetBannerAds()
	{
		return bannerAds;
	}
	
	public void SetBannerAds(bool enable)
	{
		PlayerPrefs.SetInt(BannerKey, (bannerAds = enable) ? 1 : 0);
		PlayerPrefs.Save();
		
		AdvertManager ads = Scene.Instance.Advertisements;
		if (ads != null)
		{
			ads.SetBannerEnabled(bannerAds);
		}
	}
}
