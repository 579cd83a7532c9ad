/*
 * Shows the player's rank badge, changing it whenever the game's unlocked stage differs from Rank
 * and playing a pulse, charge particles and a sound for each change after the first. Update tries
 * a rank-up only when no tower reveal is showing and the dialog is closed. It then picks the
 * sprite from Rank and the time since the last change, and emits a sparkle at a child point of the
 * current rank's container on a fixed period.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRank : MonoBehaviour
{
    public Image IMG_RankImage;
    public Image IMG_RankPulse;

    public Sprite[] RankSprites = new Sprite[4];

    public ParticleSystem ChargeParticles;
    public ParticleSystem SparkleParticles;
    public Transform[] SparklePointContainers;

    public int Rank = -1;
    /// <summary>
    /// Starts at -10 so the pulse stays hidden when the scene begins at time zero.
    /// </summary>
    private float rankUpTime = -10;
    public DialogManager Dialog;
    public AudioSourceRandomizer Sound_RankUp;

    public float TimeSinceRankUp { get { return Time.time - rankUpTime; } }

    float PulseSTime = 1.0f;
    float PulseETime = 1.5f;

    public void Update()
    {
        // If there is a visible reveal, wait until it and the dialog is completed before ranking up.
        if (Reveal_TowerUnlocked.ShowCount == 0 &&
            !Dialog.IsActive)
        {
            AttemptRankUp();
        }

        int r = Rank;
        // For the first PulseSTime seconds after a rank-up the previous sprite is still shown.
        // Rank -1 clamps to sprite 0.
        if (TimeSinceRankUp < PulseSTime)
        {
            r -= 1;
        }

        Sprite sprite = RankSprites[Mathf.Clamp(r, 0, RankSprites.Length - 1)];
        IMG_RankImage.sprite = sprite;

        IMG_RankPulse.sprite = sprite;
        IMG_RankPulse.enabled = TimeSinceRankUp < PulseETime;
        if (IMG_RankPulse.enabled)
        {
            float pt1 = Mathf2.Unlerp(0, PulseSTime, TimeSinceRankUp);
            float pt2 = Mathf2.Unlerp(PulseSTime, PulseETime, TimeSinceRankUp);
            var tRect = (RectTransform)IMG_RankPulse.transform;
            tRect.localScale = Vector3.one * Easing.PowerOut(1, 3, 2, pt2);
            IMG_RankPulse.color = IMG_RankPulse.color.SetA(
                Easing.PowerIn(0, 1, 2, pt1) *
                Easing.PowerInOut(1, 0, 2, pt2));
        }

        Transform sparklePointContainer = Rank >= 0 && Rank < SparklePointContainers.Length ? SparklePointContainers[Rank] : null;
        if (SparkleParticles != null && sparklePointContainer != null)
        {
            float sparklePeriod = 13.5f;
            float lastTime = Time.time - Time.deltaTime;
            float curTime = Time.time;
            // This is the next multiple of 13.5 at or after the previous frame's time, so a
            // sparkle fires on the one frame that passes it: last 26.9, now 27.05, boundary 27, so
            // it emits.
            float nextTime = Mathf.Ceil(lastTime / sparklePeriod) * sparklePeriod;
            if (curTime > nextTime)
            {
                // Just divided - time to spawn a sparkle
                int point = Random.Range(0, sparklePointContainer.childCount);
                SparkleParticles.transform.position = sparklePointContainer.GetChild(point).position;
                SparkleParticles.Emit(1);
            }
        }
    }

    public void AttemptRankUp()
    {
        var game = Scene.Instance.Game;
        // Any restart pins the rank to the last sprite index.
        int unlockedStageId = game.GameStats.RestartCount > 0 ? RankSprites.Length - 1 : game.GetUnlockedStageId();
        if (unlockedStageId != Rank)
        {
            // The first assignment from -1 sets the rank silently, so loading a game plays no
            // effect; any later change, up or down, animates.
            if (Rank != -1)
            {
                rankUpTime = Time.time;
                ChargeParticles.Play();
                if (Sound_RankUp != null)
                {
                    Sound_RankUp.Play();
                }
            }
            Rank = unlockedStageId;
        }
    }
}
