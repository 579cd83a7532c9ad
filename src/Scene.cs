/*
 * Picks a graphics quality level from screen height at startup. Each frame it then adjusts vsync
 * and frame rate from recent input and the smoothed frame rate. Instance finds the scene object
 * lazily.
 */
using UnityEngine;

public class Scene : MonoBehaviour
{
	const string UnityPlayerQualityKey = "UnityGraphicsQuality";
	const int UncappedTargetFR = -1;
	
	public PurchaseManager Purchases;
	public AdvertManager Advertisements;
	public CameraManager CameraManager;
	public Game Game;
	public Settings Settings;
	public Translations Translations;
	public int LowQualitySHeight = 1100;
	public int MedQualitySHeight = 1600;
	public TimeQualityRange TimeQuality = new TimeQualityRange();
	
	float lastTouchTime = 0;
	public float TimeSinceTouch { get { return Time.time - lastTouchTime; } }
	
	float slowL = 0;
	bool isSlow = false;
	
	public void Awake()
	{
		// With the defaults, a screen 1080 pixels tall gets level 0, 1200 gets level 1, and 1600
		// or more gets level 2.
		int q = (Screen.height < LowQualitySHeight ? 0 : Screen.height < MedQualitySHeight ? 1 : 2);
		if (QualitySettings.GetQualityLevel() != q)
		{
			int prev = QualitySettings.GetQualityLevel();
			QualitySettings.SetQualityLevel(q);
			PlayerPrefs.SetInt(UnityPlayerQualityKey, q);
			PlayerPrefs.Save();
			Debug.Log("Setting quality setting from " + prev + " to " + q);
		}
		Application.targetFrameRate = UncappedTargetFR;
	}
	
	public void LateUpdate()
	{
		// A true result from TimeQuality.Get() counts as a touch and resets the idle timer.
		if (Input.touchCount > 0 || Input.GetMouseButton(0) || TimeQuality.Get())
		{
			lastTouchTime = Time.time;
		}
		
		int vSync = QualitySettings.vSyncCount;
		
		// After 15 idle seconds, vSync 2 sets targetFrameRate to 60/2 = 30.
		if (TimeSinceTouch > 15) {
			vSync = 2;
		}
		else
		{
			int lowFPS = (isSlow ? 30 : 20);
			if (1 / Time.smoothDeltaTime < lowFPS)
			{
				// slowL holds seconds spent below the threshold as a positive value and seconds
				// above it as a negative value, and it drops to zero when the side changes. Going
				// slow needs over 2 s below 20 fps; recovering needs over 6 s at 30 fps or more.
				slowL = Mathf.Max(slowL + Time.deltaTime, 0);
			}
			else
			{
				slowL = Mathf.Min(slowL - Time.deltaTime, 0);
			}
			
			if (slowL > 2) {
				isSlow = true;
			}
			else if (slowL < -6) {
				isSlow = false;
			}
			
			vSync = (isSlow ? 0 : 1);
		}
		
		if (vSync != QualitySettings.vSyncCount)
		{
			QualitySettings.vSyncCount = vSync;
			Debug.Log("Changing vsync to " + vSync);
			// vSync 0 gives a target of 60/1 = 60 fps.
			if (vSync == 1) {
				Application.targetFrameRate = UncappedTargetFR;
			}
			else {
				Application.targetFrameRate = 60 / Mathf.Max(vSync, 1);
			}
		}
	}
	
	private static Scene instance = null;
	public static Scene Instance
	{
		get
		{
			if (instance == null) {
				instance = FindObjectOfType<Scene>();
			}
			return instance;
		}
	}
}
