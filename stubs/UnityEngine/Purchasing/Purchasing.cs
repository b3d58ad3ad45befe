// Stand-in for the in-app purchasing API (UnityEngine.Purchasing) and the app store behind it: a billing stand-in.
// It answers unpaid (OnPurchaseFailed, and prints that it declined) unless a test's own call has set
// StoreStandIn.Pays; then it answers ProcessPurchase with a Google-Play-shaped receipt. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    /// <summary>The store's switch: false (the default) declines every purchase. Only tests set it.</summary>
    public static class StoreStandIn
    {
        public static bool Pays;

        public static void Reset() => Pays = false;
    }

    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        readonly List<Product> all = new List<Product>();
        internal ProductCollection(IEnumerable<ProductDefinition> definitions) { foreach (var d in definitions) all.Add(new Product(d)); }
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers on a later frame: OnInitialized with a controller over the builder's products, or
        /// OnInitializeFailed(NoProductsAvailable) when it has none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new ProductCollection(builder.products);
            StoreAnswer.Later(listener, () =>
            {
                if (builder.products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(new StoreController(listener, products), new ExtensionProvider());
            });
        }
    }

    class ExtensionProvider : IExtensionProvider { }

    class StoreController : IStoreController
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly IStoreListener listener;

        public ProductCollection products { get; }

        internal StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

        /// <summary>On a later frame: declined (OnPurchaseFailed) unless StoreStandIn.Pays, else paid (ProcessPurchase).</summary>
        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            StoreAnswer.Later(listener, () =>
            {
                if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                if (!StoreStandIn.Pays)
                {
                    Console.WriteLine("Store: declined " + productId + " (unpaid)");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                Pay(product);
                Console.WriteLine("Store: paid " + productId + " (" + product.transactionID + ")");
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        /// <summary>A Google Play receipt: {Store, TransactionID, Payload}, Payload = {json, signature} as JSON text,
        /// json = the order {orderId, packageName, productId, purchaseTime, purchaseState, purchaseToken} as JSON text.</summary>
        void Pay(Product product)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            var digits = RandomNumberGenerator.GetInt32(int.MaxValue).ToString("D10") + RandomNumberGenerator.GetInt32(int.MaxValue).ToString("D10");
            string order = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["orderId"] = "GPA." + digits.Substring(0, 4) + "-" + digits.Substring(4, 4) + "-" + digits.Substring(8, 4) + "-" + digits.Substring(12, 5),
                ["packageName"] = "app." + Application.productName.Replace(" ", "").ToLowerInvariant(),
                ["productId"] = product.definition.id,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = token,
            }, Json);
            string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(order)));
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> { ["json"] = order, ["signature"] = signature }, Json);
            product.transactionID = token;
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["Store"] = "GooglePlay", ["TransactionID"] = token, ["Payload"] = payload,
            }, Json);
        }
    }

    /// <summary>A store answer, run on the main loop two polls after it is made (so always on a later frame than
    /// the call), and dropped if its listener was a destroyed object by then.</summary>
    class StoreAnswer : AsyncOperation
    {
        readonly IStoreListener listener;
        readonly Action answer;
        int polls;

        StoreAnswer(IStoreListener listener, Action answer) { this.listener = listener; this.answer = answer; }

        internal static void Later(IStoreListener listener, Action answer) => new StoreAnswer(listener, answer);

        protected internal override void Poll()
        {
            if (++polls < 2) return;
            isDone = true;
            if (!(listener is Object o) || o != null) answer();
        }
    }
}
