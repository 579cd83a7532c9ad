using System;
using UnityEngine;

[Serializable]
public class GameStats
{
    // Settings that upgrades change (PurchaseManager re-applies them on load as well).
    public int MaxCollectionTime = 2 * 60 * 60;  // seconds of absence that still earn; `away=` raises it
    public int DailyCoins;                       // coins for each new day; 0 = none
    public bool EnableDragOpenGesture;
    public int ComboTower;                       // automatic follow-up merges after a merge

    // Lifetime counters.
    public int TotalPodsOpened;
    public int TotalGiftsOpened;
    public int TotalMerges;
    public int BiomassTowerCount;
    public int CoinTowerCount;
    public int CoinUpgradeCount;
    public int IAPUpgradeCount;
    public double TotalBiomass;
    public double TotalCoins;

    // Levels: 0-based over the tower types of stages 0-2, then the black hole's.
    public int MaxTowerLevel;          // highest ever
    public int GameTowerLevel;         // highest in this round
    public int CumulativeTowerLevel;   // the highest levels of all rounds, summed

    // Rounds: a restart (recreating the universe) ends one.
    public int RestartCount;
    public TimeSpan FastestRoundRestart;      // TimeSpan.Zero until a round has ended
    public DateTime RoundStartTime = DateTime.Now;

    // The black hole's level needed to recreate, and the level it cannot grow past.
    [SerializeField]
    int requiredCriticalMass = 10;
    [SerializeField]
    int maximumCriticalMass = 100;

    public int MaximumCriticalMass
    {
        get { return Math.Max(1, maximumCriticalMass); }
    }

    public int RequiredCriticalMass
    {
        get { return Math.Min(Math.Max(1, requiredCriticalMass), MaximumCriticalMass); }
    }

    // Biomass production grows by 10% with every restart.
    public float GetProductionFactor(DateTime time)
    {
        return 1f + 0.1f * RestartCount;
    }

    public void NotifyPodOpened()
    {
        TotalPodsOpened++;
    }

    public void NotifyGiftOpened()
    {
        TotalGiftsOpened++;
    }

    // type is the type the merge made (null when unknown); level is its level.
    public void NotifyMerge(TowerType type, int level)
    {
        TotalMerges++;

        if (level > GameTowerLevel)
        {
            CumulativeTowerLevel += level - GameTowerLevel;
            GameTowerLevel = level;
        }

        if (level > MaxTowerLevel)
        {
            MaxTowerLevel = level;
        }

        if (type != null)
        {
            type.MergeCount++;
        }
    }

    // currency: "bio", "coin" or "free"; the type's buy counts set its prices.
    public void NotifyTowerPurchase(TowerType type, string currency)
    {
        switch (currency)
        {
            case "bio":
                BiomassTowerCount++;
                if (type != null)
                {
                    type.BuyCountBio++;
                }
                break;
            case "coin":
                CoinTowerCount++;
                if (type != null)
                {
                    type.BuyCountCoin++;
                }
                break;
        }
    }

    // "coin" counts as a coin upgrade, "$" (real money) as an IAP upgrade; other currencies are not counted.
    public void NotifyUpgradePurchase(Item_IAP item, string currency)
    {
        switch (currency)
        {
            case "coin":
                CoinUpgradeCount++;
                break;
            case "$":
                IAPUpgradeCount++;
                break;
        }
    }

    // The round ends: it is timed, counted, and the next one starts from level 0.
    public void NotifyRestart()
    {
        var now = DateTime.Now;
        var round = now - RoundStartTime;

        if (round > TimeSpan.Zero && (FastestRoundRestart == TimeSpan.Zero || round < FastestRoundRestart))
        {
            FastestRoundRestart = round;
        }

        RoundStartTime = now;
        RestartCount++;
        GameTowerLevel = 0;
    }

    // Writes or reads the stats in place. Reading with stats == null reads past them.
    public static void Serialize(Serializer serializer, GameStats stats)
    {
        if (stats == null)
        {
            stats = new GameStats();
        }

        stats.MaxCollectionTime = serializer.SerializeInline(stats.MaxCollectionTime);
        stats.DailyCoins = serializer.SerializeInline(stats.DailyCoins);
        stats.EnableDragOpenGesture = serializer.SerializeInline(stats.EnableDragOpenGesture);
        stats.ComboTower = serializer.SerializeInline(stats.ComboTower);

        stats.TotalPodsOpened = serializer.SerializeInline(stats.TotalPodsOpened);
        stats.TotalGiftsOpened = serializer.SerializeInline(stats.TotalGiftsOpened);
        stats.TotalMerges = serializer.SerializeInline(stats.TotalMerges);
        stats.BiomassTowerCount = serializer.SerializeInline(stats.BiomassTowerCount);
        stats.CoinTowerCount = serializer.SerializeInline(stats.CoinTowerCount);
        stats.CoinUpgradeCount = serializer.SerializeInline(stats.CoinUpgradeCount);
        stats.IAPUpgradeCount = serializer.SerializeInline(stats.IAPUpgradeCount);
        stats.TotalBiomass = SerializeDouble(serializer, stats.TotalBiomass);
        stats.TotalCoins = SerializeDouble(serializer, stats.TotalCoins);

        stats.MaxTowerLevel = serializer.SerializeInline(stats.MaxTowerLevel);
        stats.GameTowerLevel = serializer.SerializeInline(stats.GameTowerLevel);
        stats.CumulativeTowerLevel = serializer.SerializeInline(stats.CumulativeTowerLevel);

        stats.RestartCount = serializer.SerializeInline(stats.RestartCount);
        serializer.Serialize(ref stats.FastestRoundRestart);
        serializer.Serialize(ref stats.RoundStartTime);
    }

    // a double kept whole, through its 64 bits
    static double SerializeDouble(Serializer serializer, double value)
    {
        return System.BitConverter.Int64BitsToDouble(serializer.SerializeInline(System.BitConverter.DoubleToInt64Bits(value)));
    }
}
