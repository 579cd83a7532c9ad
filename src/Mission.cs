/*
 * Mission definition whose progress is measured from live game statistics. Each Parameter names a
 * Variable and a target Count; GetValue reads that variable from the Game, and
 * GetCompletePercentage sums each value capped at its target and divides by the sum of targets.
 * Fulfilled means full progress or an earlier claim, claimable means fulfilled but not yet
 * claimed, and complete means claimed. NotifyClaimed increments ClaimCount, which moves a mission
 * from claimable to complete.
 */
using UnityEngine;

public class Mission : MonoBehaviour
{
    [System.Serializable]
    public struct Parameter
    {
        public enum Variables
        {
            MaxTowerLevel,
            GameTowerLevel,
            MergeCount,
            BioTowerCount,
            CoinTowerCount,
            CoinUpgradeCount,
            IAPUpgradeCount,
            BioIncome,
            TotalBiomass,
            TotalCoins,
            TotalPodsOpened,
            RestartCount,
            UniqueTowers
        }

        public Variables Variable;

        public float Count;
    }

    public string Name;
    
    [Multiline]
    public string Description;
    
    public Game Game;

    public string FileId;

    public Parameter[] Parameters;

    public Sprite Icon;

    public Mission Prerequisite;

    public bool ShowWhenComplete;

    public Item_IAP Reward;

    [HideInInspector]
    public int ClaimCount;

    public string AndroidId;

    public bool GetIsFulfilled()
    {
        // An earlier claim keeps the mission fulfilled even if the tracked value later drops below
        // its target.
        return (GetCompletePercentage() >= 1.0f) || (ClaimCount > 0);
    }

    public bool GetIsClaimable()
    {
        return (ClaimCount == 0) && GetIsFulfilled();
    }

    public bool GetIsComplete()
    {
        return (ClaimCount >= 1) && GetIsFulfilled();
    }

    public float GetCompletePercentage()
    {
        float done = 0f;
        float total = 0f;
        // Capping stops one overshooting parameter from covering another; e.g. targets 10 and 10
        // with values 30 and 5 give (10+5)/20 = 0.75. With no parameters, or targets summing to
        // zero, the result is 0/0, which is NaN and fails any >= 1 test.
        for (int i = 0; i < this.Parameters.Length; i++)
        {
            Mission.Parameter parameter = this.Parameters[i];
            float value = this.GetValue(parameter.Variable);
            done += Mathf.Min(value, parameter.Count);
            total += parameter.Count;
        }
        return done / total;
    }

    public float GetValue(Mission.Parameter.Variables variable)
    {
        switch (variable)
        {
            case Parameter.Variables.MaxTowerLevel:
                return this.Game.GameStats.MaxTowerLevel;
            case Parameter.Variables.GameTowerLevel:
                return this.Game.GameStats.GameTowerLevel;
            case Parameter.Variables.MergeCount:
                return this.Game.GameStats.TotalMerges;
            case Parameter.Variables.BioTowerCount:
                return this.Game.GameStats.BiomassTowerCount;
            case Parameter.Variables.CoinTowerCount:
                return this.Game.GameStats.CoinTowerCount;
            case Parameter.Variables.CoinUpgradeCount:
                return this.Game.GameStats.CoinUpgradeCount;
            case Parameter.Variables.IAPUpgradeCount:
                return this.Game.GameStats.IAPUpgradeCount;
            case Parameter.Variables.BioIncome:
                // Computed from estimated average base income scaled by the production factor
                // rather than read from a stored stat.
                return this.Game.EstimateAverageBaseIncome() * this.Game.ProductionFactor;
            case Parameter.Variables.TotalBiomass:
                return (float)this.Game.GameStats.TotalBiomass;
            case Parameter.Variables.TotalCoins:
                return (float)this.Game.GameStats.TotalCoins;
            case Parameter.Variables.TotalPodsOpened:
                return this.Game.GameStats.TotalPodsOpened;
            case Parameter.Variables.RestartCount:
                return this.Game.GameStats.RestartCount;
            case Parameter.Variables.UniqueTowers:
                // Counts each stage and tower type pair that has at least one tower, so a type
                // listed in two stages can count twice.
                int count = 0;
                for (int i = 0; i < this.Game.Stages.Length; i++)
                {
                    Stage stage = this.Game.Stages[i];
                    for (int j = 0; j < stage.TowerTypes.Length; j++)
                    {
                        if (stage.GetTowerCount(stage.TowerTypes[j]) > 0)
                        {
                            count++;
                        }
                    }
                }
                return count;
        }
        // Reached only for a value outside the enum.
        throw new System.ArgumentOutOfRangeException("variable");
    }

    public void NotifyClaimed()
    {
        ClaimCount++;
    }
}
