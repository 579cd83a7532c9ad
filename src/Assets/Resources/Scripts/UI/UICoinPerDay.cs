/*
 * Shows a daily coin timer while DailyCoins is positive: the amount, the hours left until midnight
 * and the fraction of the day passed. When time cheating is detected, the hour becomes -1, so the
 * timer shows "--" and an empty bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UICoinPerDay : MonoBehaviour {
    public UIGame GameUI;
    public Transform CoinTimer;
    public Image  Progress;
    public Text   Amount;
    public Text   Timer;

    int hash;

    public void Update() {
        Game game = GameUI.Game;
        GameStats gs = game.GameStats;

        int coins = gs.DailyCoins;

        CoinTimer.gameObject.SetActive(coins>0);

        if (CoinTimer.gameObject.activeInHierarchy) {
            int hours = game.IsTimeCheated ? -1: DateTime.Now.Hour;

            int current = (coins.GetHashCode() + hours.GetHashCode());
            if ( current != hash ) {

                Amount.text = "+" + (coins);
                // At hour 15 this shows "8h" and sets the fill to 0.625.
                Timer.text  = hours<0 ? "--" : (23 - hours) + "h";
                Progress.fillAmount = hours<0 ? 0f : (hours / 24f);
            }
        }
    }
}
