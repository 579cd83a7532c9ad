// Stand-in for Unity IAP (billing service stand-in): it lists the products asked for with a price, and every purchase answers unpaid unless a test pays it.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    /// <summary>
    /// Only Complete is defined here; Unity IAP also has Pending, for purchases the game confirms
    /// later.
    /// </summary>
    public enum PurchaseProcessingResult
    {
        Complete,
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable,
    }

    /// <summary>
    /// A small set of reasons; Unity IAP's enum has more, such as UserCancelled and Unknown.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        ProductUnavailable,
        ExistingPurchasePending,
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class WinRT
    {
        public const string Name = "WinRT";
    }

    // Store-specific product ids, keyed by store name.
    public class IDs
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            for (int i = 0; i < stores.Length; i++)
            {
                byStore[stores[i]] = id;
            }
        }

        internal string ForStore(string store)
        {
            string id;
            return byStore.TryGetValue(store, out id) ? id : null;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored and no store is chosen from them; StoreName decides by
            // platform instead.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = storeIDs != null ? storeIDs.ForStore(StandInStore.StoreName) : null;
            var definition = new ProductDefinition(id, string.IsNullOrEmpty(storeSpecificId) ? id : storeSpecificId, type);

            Products.RemoveAll(p => p.id == id);
            Products.Add(definition);
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString, string localizedTitle, string localizedDescription)
        {
            this.localizedPriceString = localizedPriceString;
            this.localizedTitle = localizedTitle;
            this.localizedDescription = localizedDescription;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
    }

    public class ProductCollection
    {
        readonly Product[] products;

        internal ProductCollection(Product[] products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products; }
        }

        public Product WithID(string id)
        {
            for (int i = 0; i < products.Length; i++)
            {
                if (products[i].definition.id == id)
                {
                    return products[i];
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Open(listener, builder.Products);
        }
    }

    // The one way to let a purchase through: a test's own call. Nothing else switches it.
    public static class StandInBilling
    {
        // The next InitiatePurchase is paid: the store answers ProcessPurchase instead of OnPurchaseFailed.
        public static void PayNextPurchase()
        {
            StandInStore.PayNext = true;
            Debug.Log("UnityPurchasing: the next purchase will be paid");
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    // The store behind the controller: one per Initialize; a new Initialize closes the previous one.
    internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        // Game time the store takes to answer a purchase.
        const float AnswerSeconds = 0.5f;

        static StandInStore current;
        internal static bool PayNext;

        readonly IStoreListener listener;
        readonly ProductCollection collection;
        Product pending;
        int pendingId;
        float pendingSince;

        internal static string StoreName
        {
            get
            {
                var platform = Application.platform;
                // The store is picked from the running platform alone: iPhone and macOS players
                // get the Apple ids, all others Google Play's, so WinRT ids are never used.
                return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer
                    ? AppleAppStore.Name
                    : GooglePlay.Name;
            }
        }

        StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            var products = new Product[definitions.Count];
            for (int i = 0; i < products.Length; i++)
            {
                var definition = definitions[i];
                // The catalogue holds no titles of its own, so the game keeps its own texts.
                products[i] = new Product(definition, new ProductMetadata(PriceString(definition.type), "", ""), true);
            }
            collection = new ProductCollection(products);
        }

        internal static void Open(IStoreListener listener, List<ProductDefinition> definitions)
        {
            if (current != null)
            {
                current.pending = null;
            }
            PayNext = false;

            var store = new StandInStore(listener, definitions);
            current = store;
            Debug.Log("UnityPurchasing: initialising " + StoreName + " with " + definitions.Count + " products");

            // Initialization answers on the next frame without contacting any store; here failure
            // comes only when no products were added.
            Engine.After(0f, () =>
            {
                if (current != store)
                {
                    return;
                }
                if (store.collection.all.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                }
                else
                {
                    listener.OnInitialized(store, store);
                }
            });
        }

        // Price table by kind of product.
        static string PriceString(ProductType type)
        {
            // Prices are fixed US dollar amounts by product type; Unity IAP takes each product's
            // localized price from the store.
            decimal price;
            switch (type)
            {
                case ProductType.NonConsumable:
                    price = 2.99m;
                    break;
                case ProductType.Subscription:
                    price = 4.99m;
                    break;
                default:
                    price = 0.99m;
                    break;
            }
            return "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public ProductCollection products
        {
            get { return collection; }
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.Log("UnityPurchasing: InitiatePurchase with no product ignored");
                return;
            }

            // A purchase whose answer an engine reset dropped (time went back, or its time passed unanswered) is forgotten.
            if (pending != null && (Time.time < pendingSince || Time.time >= pendingSince + AnswerSeconds))
            {
                pending = null;
            }

            // The listener went with its scene (Engine.Reset): nobody is left to answer.
            var listenerObject = listener as UnityEngine.Object;
            if (!ReferenceEquals(listenerObject, null) && listenerObject == null)
            {
                pending = null;
                Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " not answered: the store's listener was destroyed; a new UnityPurchasing.Initialize opens the store again");
                return;
            }

            if (current != this || collection.WithID(product.definition.id) != product || !product.availableToPurchase)
            {
                Answer(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (pending != null)
            {
                Answer(product, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }

            // Nothing is charged: unless StandInBilling.PayNextPurchase was called since the last
            // accepted purchase or Initialize, the purchase answers PaymentDeclined after half a
            // second of game time, where Unity IAP shows the store's payment dialog.
            bool paid = PayNext;
            PayNext = false;
            pending = product;
            pendingSince = Time.time;
            int id = ++pendingId;
            Debug.Log("UnityPurchasing: purchase of " + product.definition.storeSpecificId + " for " + product.metadata.localizedPriceString
                + (paid ? " (paid)" : " (unpaid)"));

            Engine.After(AnswerSeconds, () =>
            {
                if (pending != product || pendingId != id || current != this)
                {
                    return;
                }
                pending = null;
                if (paid)
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }

        void Answer(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " refused: " + reason);
            Engine.After(0f, () => listener.OnPurchaseFailed(product, reason));
        }

        public T GetExtension<T>()
        {
            return this is T ? (T)(object)this : default(T);
        }

        // The game restores only on Apple platforms, which this store never runs on: there is nothing to re-deliver.
        public void RestoreTransactions(Action<bool> callback)
        {
            // Reports success at once without contacting any store, and no ProcessPurchase
            // follows; on Apple platforms Unity IAP queries the App Store and re-delivers earlier
            // purchases.
            callback(true);
        }
    }
}
