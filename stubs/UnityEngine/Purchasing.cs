// Stand-in for Unity IAP (not rebuilt): a store that knows the products it was configured with and
// answers every purchase unpaid, unless a test's own call sets UnityPurchasing.ApprovePurchases.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        UserCancelled,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseProcessingResult
    {
        Complete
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
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }

        /// <summary>
        /// This stub always returns the plain product id, unlike Unity IAP, where a product set up
        /// with per-store ids returns the id for the current store.
        /// </summary>
        public string storeSpecificId
        {
            get { return id; }
        }
    }

    public class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
        }

        public ProductDefinition definition { get; }

        public bool availableToPurchase
        {
            // This stub always returns true, unlike Unity IAP, where the value comes from what the
            // store says about the product.
            get { return true; }
        }

        public bool hasReceipt
        {
            get { return receipt != null; }
        }

        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> products = new List<Product>();

        public Product WithID(string id)
        {
            return products.Find(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();

        /// <summary>
        /// The module argument is ignored in this stub.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The product type is ignored in this stub, and its ProductType enum has only Consumable,
        /// unlike Unity IAP, which also has NonConsumable and Subscription.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.WithID(id) == null)
            {
                products.products.Add(new Product(id));
            }
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Only a test's own call may set it; UnityHost.Reset clears it.
        public static bool ApprovePurchases;

        // A test's own hook: gets the purchase data (the receipt's Payload json) of each approved purchase.
        public static Action<string> ReceiptIssued;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StoreController controller = new StoreController { listener = listener, products = builder.products };
            listener.OnInitialized(controller, controller);
        }
    }

    internal sealed class StoreController : IStoreController, IExtensionProvider
    {
        private static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        internal IStoreListener listener;

        public ProductCollection products { get; internal set; }

        public void InitiatePurchase(Product product)
        {
            if (!UnityPurchasing.ApprovePurchases)
            {
                Debug.Log("[UnityPurchasing] InitiatePurchase " + product.definition.id + ": not paid (billing stand-in)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transaction = Guid.NewGuid().ToString();
            string purchaseData = JsonSerializer.Serialize(new
            {
                orderId = "GPA." + transaction,
                packageName = Application.bundleIdentifier,
                productId = product.definition.id,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseState = 0,
                purchaseToken = Guid.NewGuid().ToString("N")
            }, plain);
            byte[] signature = new byte[256];
            System.Random.Shared.NextBytes(signature);
            string payload = JsonSerializer.Serialize(new { json = purchaseData, signature = Convert.ToBase64String(signature) }, plain);
            product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = transaction, Payload = payload }, plain);
            Debug.Log("[UnityPurchasing] InitiatePurchase " + product.definition.id + ": approved, transaction " + transaction);
            UnityPurchasing.ReceiptIssued?.Invoke(purchaseData);
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
