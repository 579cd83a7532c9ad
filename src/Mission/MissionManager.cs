/*
 * Polls every mission each frame and, for those with an AndroidId that are fulfilled, triggers the
 * matching achievement through GPGames. A per-index flag is set only when the trigger reports
 * success, so failed attempts retry on later frames and successful ones are sent once; the login
 * callback clears all flags so achievements are sent again after signing in.
 */
using UnityEngine;

public class MissionManager : MonoBehaviour 
{
	public Mission[] Items;

	private bool[] triggered;

    
    public void Start()
    {
        triggered = new bool[Items.Length];
        GPGames.Instance.WhenLogIn(result => {
            for (int i = 0; i < triggered.Length; ++i)
            {
                triggered[i] = false;
            }
        });
    }

	public void Update ()
	{
        for(int i = 0; i < Items.Length; ++i)
        {
            Mission mission = Items[i];
            if(!string.IsNullOrEmpty(mission.AndroidId)  &&  mission.GetIsFulfilled())
            {
                NotifyMissionComplete(i);
            }
        }
	}

    private void NotifyMissionComplete(int i)
    {
        if(!triggered[i])
        {
            Mission mission = Items[i];

            if(GPGames.Instance.TriggerAchievement(mission.AndroidId))
            {
                triggered[i]  = true;
            }
        }
    }
}
