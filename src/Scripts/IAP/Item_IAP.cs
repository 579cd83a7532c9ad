/*
 * Describes a purchasable item: store product ids, biomass and coin prices, purchase requirements
 * and recommendations, and a recurring bonus schedule. AvailableForPurchase combines purchase
 * history with RequirementsSatisfied, which checks the current game's biomass, coins, highest
 * tower level, restart count and prerequisite purchase from Scene.Instance.Game. AutoPurchased
 * marks items with no store product, no ad option and no in-game price. GetBonusData counts whole
 * hours on the local clock to decide whether a bonus window is open.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public  class  Item_IAP : MonoBehaviour
{
    [Serializable]
    public  class  BonusSchedule
    {
        public  string  SaleTxtOverride;
        public  float     BonusFactor  = 1.0f;
        public  int      BonusActiveDays  = 5;
        public  int      BonusIntervalDays  = 24;
    }

    [Serializable]
    public  class  InAppData
    {
        public  string  Name;
        [Multiline]
        public  string  Description;
        public  ProductType  Type;
        public  string  CostStr;
        public  bool  IAPPurchasable;
    }

    [Serializable]
    public  class  RequirementsData
    {
        public  Item_IAP  Prerequisite;
        /// <summary>
        /// With the -1 defaults each threshold passes for any non-negative game value, since the
        /// checks compare with &gt;=.
        /// </summary>
        public  int  RequiredRestarts  = -1;
        public  int  RequiredTowerLevel  = -1;
        public  int  RequiredBiomass  = -1;
        public  int  RequiredCoins  = -1;
    }

    public  string  FileId;

    public  string  ProductId;
    public  ProductType  ProductType;

    //Apple purchase Id
    public  string  ProductIdApple;
    public  string  ProductIdGoogle;
    public  string  ProductIdMicrosoft;

    public  string  PrereqShortName;
    public  Sprite  Thumbnail;

    public  InAppData  Data;

    /// <summary>
    /// AutoPurchased treats a negative cost as no price in that currency.
    /// </summary>
    public  long  BiomassCost  = -1;
    public  long  CoinCost  = -1;

    public  bool  ShowWhenUnlocked;
    public  bool  IsPersistent;
    public  bool  AdPurchasable;
    public  string[]  Codes;
    public  RequirementsData  Requirements;
    public  RequirementsData  Recommendations;

    public  int  PurchaseCount;
    public  string[]  Commands;

    public  AudioSourceRandomizer  Sound_Purchase;

    public  BonusSchedule  Bonus;

    public  bool  AvailableForPurchase
    {
        get {
            // Non-consumables become unavailable after their first purchase; consumables stay
            // available as long as requirements hold.
            return (PurchaseCount == 0 || ProductType == ProductType.Consumable) &&
                RequirementsMet;
        }
    }

    public  bool  RequirementsMet
    {
        get
        {
            return RequirementsSatisfied(Requirements);
        }
    }

    public  bool  RecommendationsMet
    {
        get
        {
            return RequirementsSatisfied(Recommendations);
        }
    }

    private  bool  RequirementsSatisfied(RequirementsData  requirements)
    {
        Game  game = Scene.Instance.Game;
        // A null RequirementsData counts as not met, so it blocks purchase rather than allowing
        // it.
        return  requirements != null &&
            (game.BioMass >= requirements.RequiredBiomass &&
            game.Coins >= requirements.RequiredCoins &&
            (requirements.Prerequisite == null || requirements.Prerequisite.PurchaseCount > 0) &&
            game.GameStats.MaxTowerLevel >= requirements.RequiredTowerLevel &&
            !(game.GameStats.RestartCount < requirements.RequiredRestarts));
    }

    public  bool  AutoPurchased
    {
        get
        {
            return  string.IsNullOrEmpty(ProductId) && !AdPurchasable &&
                 BiomassCost < 0 && CoinCost < 0;
        }
    }
    
    public bool IsPremium
    {
        get { return !string.IsNullOrEmpty(ProductId); }
    }
    
	public  void  GetBonusData(out  float  factor,  out  int  hoursLeft)
    {
        factor  = 1.0f;
        hoursLeft  = -1;
        if(Bonus.BonusFactor  >  1.0f)
        {
            // Ticks are 100 ns, so dividing by 36,000,000,000 gives whole hours since DateTime's
            // zero point, on local time.
            long  now  = System.DateTime.Now.Ticks  / 36000000000L;
            // Periods are BonusIntervalDays·24 hours long and the bonus covers the first
            // BonusActiveDays·24 of each; e.g. defaults 24 and 5 give 576-hour periods, so hour
            // 600 falls in period 1 (576 to 696) with 96 hours left, while hour 1000 gets no
            // bonus.
            int  index  = (int)(now / (Bonus.BonusIntervalDays  *  24));
            int  periodStart  = index  *  Bonus.BonusIntervalDays  *  24;
            int  periodEnd  = periodStart  + Bonus.BonusActiveDays  *  24;
            // The start bound always holds by construction, so only the end decides; the end hour
            // itself still counts and gives hoursLeft 0.
            if(now  >= periodStart  &&  now  <= periodEnd)
            {
                factor  = Bonus.BonusFactor;
                hoursLeft  = (int)(periodEnd  -  now);
            }
        }
    }
}
