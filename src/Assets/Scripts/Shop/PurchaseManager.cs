/*
 * Sells in-app products through Unity Purchasing and turns each purchase into game effects. Each
 * Item_IAP child carries command strings such as "name=arg1,arg2"; NotifyPurchase counts the
 * purchase and runs them through Execute, which changes game stats, grants currency, spawns towers
 * or records a timed production bonus. Production bonuses live in prodBonuses, keyed by item id:
 * GetProductionFactor multiplies the live ones and drops expired ones. Serialize stores purchase
 * counts and the bonus list, and when reading it replays persistent items' commands with firstTime
 * false to restore their lasting effects. The store controller is static, so Start initializes
 * purchasing only while no instance has done so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public partial class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static, so once OnInitialized has run, later instances skip InitializePurchasing in Start.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public Item_IAP[] Items;
    public Game Game;

    public UISTowers TowerShop;
    public UIShop UpgradesUI;

    /// <summary>
    /// One production multiplier per item id. ExpireDate is DateTime.MaxValue for a bonus that
    /// never expires.
    /// </summary>
    struct ProdBonusEntry
    {
        public string ProductId;
        public float Amount;
        public DateTime ExpireDate;
    }

    private List<ProdBonusEntry> prodBonuses = new List<ProdBonusEntry>();

    /// <summary>
    /// Multiplies the amounts of all unexpired bonuses and removes expired ones in place; the i--
    /// keeps the index on the next entry. An empty list gives 1. For example, bonuses of 2 and 1.5
    /// give 3.
    /// </summary>
    public float GetProductionFactor()
    {
        var prodFactor = 1f;

        for (var i = 0; i < prodBonuses.Count; i++)
        {
            var prodBonus = prodBonuses[i];

            if (DateTime.Now > prodBonus.ExpireDate)
            {
                prodBonuses.RemoveAt(i--);
            }
            else
            {
                prodFactor *= prodBonus.Amount;
            }
        }

        return prodFactor;
    }

    /// <summary>
    /// Returns the first item in Items order whose Codes contain an exact, case-sensitive match. A
    /// null or empty text gives null.
    /// </summary>
    public Item_IAP GetCodeItem(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            for (var i = 0; i < Items.Length; i++)
            {
                var item = Items[i];

                for (var j = 0; j < item.Codes.Length; j++)
                {
                    if (item.Codes[j] == text)
                    {
                        return item;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Earliest expiry in the list, including expired entries not yet pruned. Gives MaxValue when
    /// the list is empty or holds only permanent bonuses.
    /// </summary>
    public DateTime GetNextProductionFactorTimeout()
    {
        var best = DateTime.MaxValue;

        for (var i = 0; i < prodBonuses.Count; i++)
        {
            if (prodBonuses[i].ExpireDate < best)
            {
                best = prodBonuses[i].ExpireDate;
            }
        }

        return best;
    }

    public void Awake()
    {
        // Replaces whatever was assigned to Items with the Item_IAP components under this object.
        Items = GetComponentsInChildren<Item_IAP>();
    }

    void Start()
    {
        if (m_StoreController == null)
        {
            this.InitializePurchasing();
        }
    }

    /// <summary>
    /// FileId, falling back to ProductId. This id keys prodBonuses and names the analytics event.
    /// </summary>
    string GetItemId(Item_IAP value)
    {
        var id = value.FileId;

        if (string.IsNullOrEmpty(id))
        {
            id = value.ProductId;
        }

        return id;
    }

    public void NotifyPurchase(Item_IAP item, string currency = "$")
    {
        var firstTime = true;

        // Only a non-consumable that was already bought counts as a repeat. A repeat keeps its
        // count, factor 1 and duration 0, and runs its commands with firstTime false, so one-off
        // grants are skipped while settings are reapplied.
        if (item.ProductType != ProductType.Consumable && item.PurchaseCount > 0)
        {
            firstTime = false;
        }

        if (firstTime)
        {
            item.PurchaseCount += 1;
        }

        var factor = 1f;
        var duration = 0;

        if (firstTime)
        {
            item.GetBonusData(out factor, out duration);
        }

        ActivateItem(item, factor, firstTime);
        Game.GameStats.NotifyUpgradePurchase(item, currency);
        Game.UpdateGifts();

        Analytics.CustomEvent("buy", new Dictionary<string, object>
        {
            { "name", GetItemId(item) },
            { "currency", currency },
            { "factor", factor },
        });
    }

    /// <summary>
    /// True only while a bonus for this item's id expires after now. An item without a bonus gets
    /// MinValue and is inactive; a permanent bonus stays active.
    /// </summary>
    public bool IsItemActive(Item_IAP value)
    {
        var time = this.GetItemEndTime(value);

        return time > DateTime.Now;
    }

    public DateTime GetItemEndTime(Item_IAP value)
    {
        var id = this.GetItemId(value);

        for (var i = 0; i < prodBonuses.Count; i++)
        {
            if (prodBonuses[i].ProductId == id)
            {
                return prodBonuses[i].ExpireDate;
            }
        }

        return DateTime.MinValue;
    }

    public void ActivateItem(Item_IAP item, float bonusFactor, bool firstTime = true)
    {
        var id = this.GetItemId(item);

        for (var i = 0; i < item.Commands.Length; i++)
        {
            Execute(id, item.Commands[i], bonusFactor, firstTime);
        }
    }

    /// <summary>
    /// Splits "name=a,b" at the first '='. For example, "prodbonus=2,24" gives name "prodbonus" and
    /// args ["2","24"]; with no '=' the args are empty. Unmatched names do nothing. Commands that
    /// read args[0] need at least one argument, and bad numbers make Parse throw.
    /// </summary>
    public void Execute(string id, string command, float bonusFactor, bool firstTime = true)
    {
        var index = command.IndexOf('=');
        if (index < 0)
        {
            index = command.Length;
        }

        var name = command.Substring(0, index);
        var args = index < command.Length ? command.Substring(index + 1).Split(',') : new string[0];

        switch (name)
        {
            case "dropinterval":
                {
                    var interval = int.Parse(args[0]);
                    var dropper = this.Game.Stages[0].BoxDropper;
                    // A zero or negative interval disables drops on the first stage. A positive
                    // one enables them and sets the interval.
                    dropper.AllowDrop = interval > 0;

                    if (interval > 0)
                    {
                        dropper.Drop.Interval = interval;
                    }
                }
                break;

            case "away":
                {
                    var hours = float.Parse(args[0]);
                    // Hours to whole seconds, for example 1.5 hours to 5400.
                    this.Game.GameStats.MaxCollectionTime = Mathf.RoundToInt(hours * 60 * 60);

                    if (firstTime)
                    {
                        Notifications.RequestPermission();
                    }
                }
                break;

            case "dropquality":
                {
                    var type = int.Parse(args[0]);
                    var dropper = this.Game.Stages[0].BoxDropper;
                    dropper.MaxTowerType = type;
                }
                break;

            // The amount is scaled by bonusFactor. Any earlier entry for the same id is removed,
            // so buying again refreshes the bonus instead of stacking it. A duration of zero or no
            // second argument means it never expires.
            case "prodbonus":
                {
                    var amount = bonusFactor * float.Parse(args[0]);
                    var time = args.Length >= 2 ? float.Parse(args[1]) : 0;

                    for (var i = 0; i < prodBonuses.Count; i++)
                    {
                        if (prodBonuses[i].ProductId == id)
                        {
                            prodBonuses.RemoveAt(i--);
                        }
                    }

                    prodBonuses.Add(new ProdBonusEntry
                    {
                        ProductId = id,
                        Amount = amount,
                        ExpireDate = time > 0 ? DateTime.Now + TimeSpan.FromHours(time) : DateTime.MaxValue,
                    });

                    // Only a timed bonus from a real purchase opens the upgrades screen.
                    if (time > 0 && UpgradesUI != null && firstTime)
                    {
                        UpgradesUI.NavigateToSelf();
                    }
                }
                break;

            case "dailycoins":
                {
                    var coins = int.Parse(args[0]);
                    this.Game.GameStats.DailyCoins = coins;
                }
                break;

            case "dragopen":
                {
                    var enabled = Boolean.Parse(args[0]);
                    this.Game.GameStats.EnableDragOpenGesture = enabled;
                }
                break;

            case "combotower":
                {
                    var combo = int.Parse(args[0]);
                    this.Game.GameStats.ComboTower = combo;
                }
                break;


            case "tower":
                {
                    if (firstTime)
                    {
                        // Spawns count copies, default 1, of the tower type at
                        // TowerShop.UnlockedTowersId.
                        var count = args.Length > 0 ? int.Parse(args[0]) : 1;
                        var tower = this.TowerShop.AllTowerTypes[this.TowerShop.UnlockedTowersId];

                        if (tower != null)
                        {
                            for(int i = 0; i < count; i++)
                                this.Game.SpawnTower(tower, true);
                        }
                    }
                }
                break;

            case "biomaas":
                {
                    if (firstTime)
                    {
                        this.Game.NotifyBioMassIncome(bonusFactor * int.Parse(args[0]));
                    }
                }
                break;

            case "coins":
                {
                    if (firstTime)
                    {
                        this.Game.NotifyCoinIncome(Math.Ceiling(bonusFactor * int.Parse(args[0])));
                    }
                }
                break;

            case "biomassX":
                {
                    if (firstTime)
                    {
                        // Grants (multiplier - 1) times the current amount so the total becomes
                        // the multiplier times the old one. For example, 100 biomass with
                        // "biomassX=2" and factor 1 adds 100.
                        this.Game.NotifyBioMassIncome(this.Game.BioMass * bonusFactor * (float.Parse(args[0]) - 1));
                    }
                }
                break;

            case "coinsX":
                {
                    if (firstTime)
                    {
                        // The same rule as biomassX, rounded up to whole coins.
                        this.Game.NotifyCoinIncome(Math.Ceiling(this.Game.Coins * bonusFactor * (float.Parse(args[0]) - 1)));
                    }
                }
                break;
        }
    }

    public void Serialize(Serializer serializer)
    {
        // Versions 2 and 3 carry one legacy value, bool or int, that is still read or written so
        // later fields stay aligned.
        if (serializer.Version == 2)
        {
            // No longer used
            serializer.SerializeInline(false);
        }
        else if (serializer.Version == 3)
        {
            serializer.SerializeInline(0);
        }

        // Writes only items with a FileId, each as a FileId and PurchaseCount pair after the
        // count.
        if (serializer.IsWriting)
        {
            var ids = new List<Item_IAP>();
            for (var i = 0; i < this.Items.Length; i++)
            {
                if (string.IsNullOrEmpty(this.Items[i].FileId)) continue;
                ids.Add(this.Items[i]);
            }

            serializer.SerializeInline(ids.Count);

            for (var i = 0; i < ids.Count; i++)
            {
                var item = ids[i];

                serializer.SerializeInline(item.FileId);
                serializer.SerializeInline(item.PurchaseCount);
            }
        }
        else
        {
            var idCount = serializer.SerializeInline(0);
            for (var i = 0; i < idCount; i++)
            {
                var id = serializer.SerializeInline(string.Empty);
                var purchaseCount = serializer.SerializeInline(0);

                var item = (Item_IAP)null;

                for (var j = 0; j < this.Items.Length; j++)
                {
                    // Matches a saved id against FileId or the item's GameObject name.
                    if (Items[j].FileId == id || Items[j].name == id)
                    {
                        item = Items[j];
                        break;
                    }
                }

                if (item == null)
                {
                    // Both values of an unknown entry have already been read, so skipping it keeps
                    // the stream aligned.
                    Debug.LogError("Unable to find item " + id);
                    continue;
                }

                if (item.IsPremium)
                {
                    // Premium items keep the larger of the saved and the in-memory count.
                    purchaseCount = Mathf.Max(purchaseCount, item.PurchaseCount);
                }

                item.PurchaseCount = purchaseCount;

                try
                {
                    if (item.IsPersistent)
                    {
                        // Replays a persistent item's commands once per saved purchase, with
                        // factor 1 and firstTime false, so only lasting settings are reapplied. An
                        // exception is logged, and the remaining items are still restored.
                        for (var j = 0; j < purchaseCount; j++)
                        {
                            this.ActivateItem(item, 1, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Error with purchase restore: " + e);
                }
            }
        }

        var bonusCount = this.prodBonuses.Count;

        // When Serialize reports true the list is cleared. The saved entries then replace any
        // bonus that the replayed commands above just added, keeping the saved expiry dates.
        if (serializer.Serialize(ref bonusCount))
        {
            this.prodBonuses.Clear();
        }

        for (var i = 0; i < bonusCount; i++)
        {
            var bonus = i < this.prodBonuses.Count
                      ? this.prodBonuses[i]
                      : new ProdBonusEntry();

            serializer.Serialize(ref bonus.ProductId);
            serializer.Serialize(ref bonus.Amount);

            // The expiry date is stored as ticks.
            bonus.ExpireDate = new DateTime(serializer.SerializeInline(bonus.ExpireDate.Ticks));

            if (i < this.prodBonuses.Count)
            {
                this.prodBonuses[i] = bonus;
            }
            else
            {
                this.prodBonuses.Add(bonus);
            }
        }
    }
}

// Deal with initializing and using purchasing
public partial class PurchaseManager : MonoBehaviour
{
    /// <summary>
    /// Registers each item that has a ProductId, adding a store-specific id for each store whose id
    /// field is set. Initialize later answers through OnInitialized or OnInitializeFailed.
    /// </summary>
    void InitializePurchasing()
    {
        if (this.IsPurchasingInitialised())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (var i = 0; i < this.Items.Length; i++)
        {
            var item = this.Items[i];
            if (string.IsNullOrEmpty(item.ProductId)) continue;

            var ids = new IDs();
            if (!string.IsNullOrEmpty(item.ProductIdApple)) ids.Add(item.ProductIdApple, new[] { AppleAppStore.Name });
            if (!string.IsNullOrEmpty(item.ProductIdGoogle)) ids.Add(item.ProductIdGoogle, new[] { GooglePlay.Name });
            if (!string.IsNullOrEmpty(item.ProductIdMicrosoft)) ids.Add(item.ProductIdMicrosoft, new[] { WinRT.Name });

            builder.AddProduct(item.ProductId, item.ProductType, ids);
        }

        UnityPurchasing.Initialize(this, builder);
    }


    public bool IsPurchasingInitialised()
    {
        // Both are set only in OnInitialized.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Only starts the purchase. The outcome arrives in ProcessPurchase or OnPurchaseFailed, and
    /// any exception here is logged.
    /// </summary>
    public void PurchaseProductID(string productId)
    {
        try
        {
            if (IsPurchasingInitialised())
            {
                var product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    /// <summary>
    /// Returns true only when a restore was started, which happens only on iPhone and OSX players.
    /// Restored transactions come back through ProcessPurchase.
    /// </summary>
    public bool RestorePurchases()
    {
        if (!IsPurchasingInitialised())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return false;
        }

        // If we are running on an Apple device ... 
        if (PlatformSupportsRestore(Application.platform))
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions(result =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });

            return true;
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            return false;
        }
    }

    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug2.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Copies the store's localized title and description (when non-empty), price string and
        // type into each matching item and marks it purchasable. Products with no item of that
        // ProductId are logged.
        foreach (var product in controller.products.all)
        {
            var metadata = product.metadata;
            var item = this.GetItemById(product.definition.id);

            if (item == null)
            {
                Debug.LogError("Unable to find product " + product.definition.id + ": " + product.metadata.localizedTitle);
            }
            else
            {
                if (!string.IsNullOrEmpty(metadata.localizedTitle))
                {
                    item.Data.Name = metadata.localizedTitle;
                }
                if (!string.IsNullOrEmpty(metadata.localizedDescription))
                {
                    item.Data.Description = metadata.localizedDescription;
                }

                item.Data.CostStr = metadata.localizedPriceString;
                item.Data.Type = product.definition.type;
                item.Data.IAPPurchasable = true;
            }
        }


    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Returns Complete right away, so the store treats the transaction as finished, including for
    /// unrecognized ids.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        var item = this.GetItemById(args.purchasedProduct.definition.id);

        if (item != null)
        {
            this.NotifyPurchase(item, "$");
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Matches ProductId only, not FileId.
    /// </summary>
    Item_IAP GetItemById(string id)
    {
        for (var i = 0; i < this.Items.Length; i++)
        {
            if (this.Items[i].ProductId == id)
            {
                return this.Items[i];
            }
        }

        return null;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    public static bool PlatformSupportsRestore(RuntimePlatform platform)
    {
        return platform == RuntimePlatform.IPhonePlayer
            || platform == RuntimePlatform.OSXPlayer;
    }
}
