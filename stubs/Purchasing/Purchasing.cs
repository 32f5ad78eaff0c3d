// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that lists the registered products with prices and answers every purchase unpaid
// (PaymentDeclined); only a test's own StandardPurchasingModule.PayNextPurchaseForTest() lets the next purchase pay. Callbacks run on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }
    public interface IStoreConfiguration { }
    public interface IStoreExtension { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }
    public interface IAppleConfiguration : IStoreConfiguration { }
    public interface IAppleExtensions : IStoreExtension
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        void RestoreTransactions(Action<bool> callback);
    }
    public interface IGooglePlayStoreExtensions : IStoreExtension { }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(string productId, string payload);
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        internal static int paidPurchasesForTest;

        public static StandardPurchasingModule Instance() { return instance; }

        /// <summary>TEST ONLY: the next purchase pays (ProcessPurchase with a receipt) instead of answering PaymentDeclined.
        /// No game or host code calls this.</summary>
        public static void PayNextPurchaseForTest() { paidPurchasesForTest++; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) byStore[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        readonly StoreConfig config = new StoreConfig();
        internal readonly List<ProductDefinition> ordered = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed in are ignored in this stub, whereas Unity IAP uses them to choose
        /// and set up the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public HashSet<ProductDefinition> products => new HashSet<ProductDefinition>(ordered);

        public T Configure<T>() where T : IStoreConfiguration { return (T)(object)config; }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (ordered.All(p => p.id != id))
                ordered.Add(new ProductDefinition(id, storeIDs?.Select(s => s.Value).FirstOrDefault() ?? id, type));
            return this;
        }

        sealed class StoreConfig : IGooglePlayConfiguration, IAppleConfiguration
        {
            public string PublicKey;
            public void SetPublicKey(string key) { PublicKey = key; }
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public bool enabled => true;
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub, whereas Unity IAP reports whether the store offers the
        /// product.
        /// </summary>
        public bool availableToPurchase => true;
        public string transactionID { get; internal set; }
        /// <summary>Unity's unified receipt: {"Store", "TransactionID", "Payload"} with Payload = {"json", "signature"} as text.</summary>
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> products) { list = products; }
        public Product[] all => list.ToArray();
        public HashSet<Product> set => new HashSet<Product>(list);
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return list.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.ordered);
            EngineLoop.Post(() =>
            {
                if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(store, store);
            });
        }

        // Prices: each product costs what the game server's catalog (coin, coin sale and package lists) sells it for, in cents.
        internal static List<Product> PriceList(List<ProductDefinition> defs)
        {
            var catalog = GameServerStandIn.GameServer.Resource("catalog.json");
            var cents = new[] { "coin_list", "coin_sale_list", "package_list" }.SelectMany(l => catalog[l])
                .Where(p => p["product_id"] != null).ToDictionary(p => (string)p["product_id"], p => (int)p["price"]);
            return defs.Select(d =>
            {
                // Metadata here is built locally instead of coming from the store. A product
                // missing from the catalog gets 0 and shows as "$0.00", every price is in USD, and
                // the title and description are both the ID with underscores turned to spaces, so
                // "coin_pack" reads "coin pack".
                decimal price = cents.GetValueOrDefault(d.id) / 100m;
                string title = d.id.Replace('_', ' ');
                return new Product(d, new ProductMetadata("$" + price.ToString("0.00", CultureInfo.InvariantCulture), title, title, "USD", price));
            }).ToList();
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
        {
            readonly IStoreListener listener;
            readonly HashSet<Product> pending = new HashSet<Product>();
            Action<Product> deferred;
            static int nextOrder = 1;

            public Store(IStoreListener listener, List<ProductDefinition> defs)
            {
                this.listener = listener;
                products = new ProductCollection(PriceList(defs));
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product) { InitiatePurchase(product, ""); }
            public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId), ""); }
            public void InitiatePurchase(string productId, string payload) { InitiatePurchase(products.WithID(productId), payload); }

            public void InitiatePurchase(Product product, string payload)
            {
                if (product == null) { Debug.LogError("Unable to purchase unknown product"); return; }
                bool pays = StandardPurchasingModule.paidPurchasesForTest > 0;
                if (pays) StandardPurchasingModule.paidPurchasesForTest--;
                EngineLoop.Post(() =>
                {
                    if (pending.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                    if (!pays)
                    {
                        ServiceLog.Write("billing", "purchase " + product.definition.id + " declined (unpaid)");
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    Pay(product);
                    ServiceLog.Write("billing", "purchase " + product.definition.id + " paid (test) " + product.transactionID);
                    if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
                });
            }

            public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }

            /// <summary>
            /// Any requested extension is this same object, Apple and Google alike, on any
            /// platform, and asking for a type it does not implement throws InvalidCastException;
            /// Unity IAP returns the extension of the active store.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
            /// <summary>
            /// Deferred purchases never happen in this stub, so the callback is kept but never
            /// called.
            /// </summary>
            public void RegisterPurchaseDeferredListener(Action<Product> callback) { deferred = callback; }
            /// <summary>
            /// Always reports success without replaying any earlier purchase through
            /// ProcessPurchase, unlike Unity IAP, which restores owned purchases that way.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { if (callback != null) EngineLoop.Post(() => callback(true)); }

            static void Pay(Product product)
            {
                int order = nextOrder++;
                string token = "test-token-" + order.ToString(CultureInfo.InvariantCulture);
                product.transactionID = "GPA.0000-0000-0000-" + order.ToString("00000", CultureInfo.InvariantCulture);
                string json = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "orderId", product.transactionID }, { "packageName", "local.app" }, { "productId", product.definition.storeSpecificId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "purchaseToken", token },
                });
                string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", json }, { "signature", "test-signature" } });
                product.receipt = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload },
                });
            }
        }
    }
}
