// Stand-in for Unity IAP (UnityEngine.Purchasing; not rebuilt), a billing stand-in: a store that
// knows the products it was configured with and answers every purchase unpaid, unless a test's own
// call sets UnityPurchasing.ApprovePurchases.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PurchasingUnavailable,
        ExistingPurchasePending,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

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

        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }

        public bool availableToPurchase
        {
            get { return true; }
        }

        public bool hasReceipt
        {
            get { return receipt != null; }
        }

        /// <summary>After an approved purchase: {"Store":"GooglePlay","TransactionID":...,"Payload":"{\"json\":...,\"signature\":...}"}.</summary>
        public string receipt { get; internal set; }

        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Product[] products;

        internal ProductCollection(Product[] products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products; }
        }

        /// <summary>By id or store-specific id; null when there is none.</summary>
        public Product WithID(string id)
        {
            foreach (Product product in products)
            {
                if (product.definition.id == id || product.definition.storeSpecificId == id)
                {
                    return product;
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

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Exists(d => d.id == id))
            {
                definitions.Add(new ProductDefinition(id, id, type));
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// False (the default, and after UnityHost.Reset): every purchase fails with PaymentDeclined.
        /// True, set only by a test's own call: purchases succeed with a receipt.
        /// </summary>
        public static bool ApprovePurchases;

        /// <summary>A test's own hook: gets the purchase data (the receipt's Payload json) of each approved purchase.</summary>
        public static Action<string> ReceiptIssued;

        /// <summary>Answers at once: OnInitialized with the added products, or OnInitializeFailed(NoProductsAvailable) when there are none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.definitions)
            {
                products.Add(new Product(definition));
            }
            Debug.Log("[UnityPurchasing] Initialize with " + products.Count + " product(s)");
            if (products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StoreController controller = new StoreController(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(controller, controller);
        }
    }

    internal sealed class StoreController : IStoreController, IExtensionProvider
    {
        private static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly IStoreListener listener;

        internal StoreController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        /// <summary>Answers at once: OnPurchaseFailed(PaymentDeclined), or ProcessPurchase when purchases are approved.</summary>
        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) != product)
            {
                Debug.Log("[UnityPurchasing] InitiatePurchase: unknown product");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!UnityPurchasing.ApprovePurchases)
            {
                Debug.Log("[UnityPurchasing] InitiatePurchase " + product.definition.storeSpecificId + ": not paid (billing stand-in)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transaction = Guid.NewGuid().ToString();
            string purchaseData = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", "GPA." + transaction },
                { "packageName", Application.bundleIdentifier },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            }, plain);
            byte[] signature = new byte[256];
            System.Random.Shared.NextBytes(signature);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", purchaseData },
                { "signature", Convert.ToBase64String(signature) }
            }, plain);
            product.transactionID = transaction;
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", transaction },
                { "Payload", payload }
            }, plain);
            Debug.Log("[UnityPurchasing] InitiatePurchase " + product.definition.storeSpecificId + ": approved, transaction " + transaction);
            if (UnityPurchasing.ReceiptIssued != null)
            {
                UnityPurchasing.ReceiptIssued(purchaseData);
            }
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
