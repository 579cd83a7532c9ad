/*
 * One row of the mission list, bound to a Mission by Initialise and refreshed every frame. Update
 * shows value over target for single-parameter missions and a percentage otherwise, then swaps the
 * reward icon for the claim button once fulfilled; after a claim the button stays visible but is
 * disabled and reads Claimed. It also hides the glow particles when they sit above the scroll
 * container's top edge and keeps the glow running while a reward waits to be claimed. Claim
 * forwards to the owning UIMissions.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMission_Item : MonoBehaviour 
{
	public UIMissions MissionsUI;
	public Text TXT_Title;
	public Text TXT_Description;
	public Text TXT_Progress;
    public Transform GlowTransform;
    public ParticleSystem GlowParticles;
    public Button BTN_Buy;
    public Text TXT_Buy;
    public Image RewardIcon;
    public RectTransform ScrollContainer;
    ColorBlock initialColours;

	public Mission Mission;

	public void Initialise(UIMissions missionsUI, Mission mission)
	{
		MissionsUI = missionsUI;
		Mission = mission;
		
		if(Mission != null)
		{
            if(TXT_Title != null)
            {
			    TXT_Title.text = Mission.Name;
            }

            if(TXT_Description != null)
            {
			    TXT_Description.text = Mission.Description;
            }

            if(RewardIcon != null)
            {
                RewardIcon.sprite = Mission.Icon;
            }
		}

		gameObject.SetActive(true);
	}

    public void Awake()
    {
        // Stores the button's colours before Update first rewrites them.
        initialColours = BTN_Buy.colors;
    }

	public void Update()
	{
        bool fulfilled = false;
		// Single-parameter missions show raw counts capped at the target; e.g. value 12 with
		// target 10 shows StringifyCost(10) / StringifyCost(10).
		if(Mission.Parameters.Length == 1)
		{
			Mission.Parameter parameter = Mission.Parameters[0];
			float value = Mission.GetValue(parameter.Variable);
			float count = parameter.Count;
			
			TXT_Progress.text = UIGame.StringifyCost(Mathf.Min(value, count)) + " / " + UIGame.StringifyCost(count);

            // For a positive target this matches percentage >= 1, since the percentage is
            // min(value, target)/target.
            fulfilled = value>= count;
		}
		else
		{
            float percentage = Mission.GetCompletePercentage();
            fulfilled = percentage >= 1.0f;
			
			// Shown as a whole percent, clamped to 0–100.
			TXT_Progress.text = (Mathf.Clamp01(percentage)*100f).ToString ("0") + "%";
		}

        bool claimed = Mission.ClaimCount >= 1;
        if(claimed)
        {
            // A claimed mission counts as fulfilled so its disabled Claimed button stays visible.
            fulfilled = true;
        }

        BTN_Buy.gameObject.SetActive(fulfilled);
        RewardIcon.gameObject.SetActive(!fulfilled);

        if(fulfilled)
        {
            BTN_Buy.interactable = !claimed;
            ColorBlock colours = BTN_Buy.colors;
            colours.normalColor = fulfilled ? new Color(1.0f, 0.95f, 0.8f, 1.0f) : initialColours.normalColor;
            colours.disabledColor = fulfilled ? new Color(0.5f, 1.0f, 0.5f, 0.5f) : initialColours.disabledColor;
            BTN_Buy.colors = colours;
            TXT_Buy.text = claimed ? "Claimed" : "+1 Coin";
        }

        Rect scrollContainerRect = ScrollContainer.rect;

        // Top edge of the container in world space, compared with the particles' world y.
        float scrollMaxY = ScrollContainer.TransformPoint(new Vector3(0f, scrollContainerRect.yMax, 0f)).y;

        float particlesY = GlowParticles.transform.position.y;

        /*Even if not part of scroll rect (eg row is new and hasn't been added to the scroll list)
        , only animate when visible on screen*/
        GlowParticles.gameObject.SetActive(particlesY <= scrollMaxY);

        UISInApp.UpdateGlow(GlowTransform, fulfilled && !claimed);
	}
    
    public void Claim()
    {
        MissionsUI.Claim(Mission);
    }
}
