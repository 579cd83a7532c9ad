/*
 * Offers a reward through a task: Buy opens the task's dialog, counts the attempt whatever the
 * answer, and on success sends BuyReward to the target given in Initialise, while the glow pulses
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardOverlay : MonoBehaviour
{
    public MonoBehaviour PurchaseTarget;

    public TaskItem Task;
    public Image Icon;

    public Transform Glow;

    public bool Expired { get { return !Task.GetReadyForInvoke(); } }

    public void Buy()
    {
        Task.BeginDlg(result =>
        {
            Task.CompleteCount++;
            Task.ClaimedCount++;

            if (result)
            {
                PurchaseTarget.SendMessage("BuyReward");
            }
        });
    }

    public void Initialise(TaskItem task, MonoBehaviour target)
    {
        Task = task;
        PurchaseTarget = target;
        Icon.sprite = task.Icon;
    }

    public void Update()
    {
        UISInApp.UpdateGlow(Glow.transform, true);
    }
}
