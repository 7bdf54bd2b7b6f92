/*
 * Wraps Unity IAP. After static data loads, it registers consumable products for a fixed list of
 * payment ids and starts purchasing with itself as the store listener. Pay stores one pair of
 * success and failure callbacks on the instance and starts a purchase; Unity IAP later calls
 * ProcessPurchase or OnPurchaseFailed, which run those callbacks. The store controller is static
 * and set only in OnInitialized, so until then Pay fails at once with ProductUnavailable. Because
 * each callback is a single field, a second Pay before the first answer replaces the first call's
 * callbacks.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public class PurchaseService : Service, IStoreListener
{
    public PurchaseService()
    {
        
    }
    static IStoreController m_StoreController;          // The Unity Purchasing system.
    static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    

    /// <summary>
    /// Set to true only in OnInitialized; it stays false if initialization fails.
    /// </summary>
    public static bool init = false;

    /// <summary>
    /// Assigned in OnLaunch, so it points to the launched service instance.
    /// </summary>
    public static PurchaseService instance = null;

    /// <summary>
    /// Overwritten by each Pay call; only the latest callbacks get notified.
    /// </summary>
    private Action<PurchaseEventArgs> onSuccess;
    private Action<PurchaseFailureReason> onFailed;

    public override void OnLaunch()
    {
        instance = this;
    }

    public override void OnStaticDataLoaded()
    {
        // Init reads the payment table from static data, so it runs here rather than in OnLaunch.
        Init();
    }


    public void Init()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        int[] pids =  {
             1001, 1002, 1003, 1004, 1005, 1006, //月卡
                    2001, 2002, //周卡
                    3001, 3002, 3003, 3004, 3005, 3006,//钻石
        };
        foreach (var pid in pids)
        {
            // Each pid is a key into StaticDatar.G.m_payment_dic; a null row is logged and
            // skipped, so that product is never registered.
            JDpayment payment = StaticDatar.G.m_payment_dic[pid];
            if (payment == null)
            {
                Log("payment row: " + pid + " not found.");
                continue;
            }

            string sku = string.Empty;
            // The Android SKU is used on Android and in the Windows and macOS editors, and the iOS
            // SKU on iPhone; other platforms keep an empty sku, so no product is added but the
            // mapping is still logged.
            if (Application.platform == RuntimePlatform.Android)
            {
                sku = payment.android_sku;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                sku = payment.ios_sku;
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                sku = payment.android_sku;
            }
                 
            if (! string.IsNullOrEmpty(sku))
            {
                // Registered as Consumable, so the same SKU can be bought again.
                builder.AddProduct(sku, ProductType.Consumable);
            }

            Log(pid + " -> " + sku);


        }


        // Asynchronous; the result arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    void Log(string msg)
    {
        Debug.Log("[PurchaseService] " + msg);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Log("OnInitialized: PASS");

        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        init = true;
    }


    /// <summary>
    /// Only logs: init stays false and the controller stays null, so every later Pay reports
    /// ProductUnavailable.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public void Pay(string productId, Action<PurchaseEventArgs> onSuccess, Action<PurchaseFailureReason> onFailed)
    {
        // The callbacks are stored before BuyProduct because BuyProduct can call OnPurchaseFailed
        // synchronously.
        this.onSuccess = onSuccess;
        this.onFailed = onFailed;
        BuyProduct(productId);
    }

    void BuyProduct(string productId)
    {
        // Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
        Product product = m_StoreController != null ? m_StoreController.products.WithID(productId) : null;

        // If the look up found a product for this device's store and that product is ready to be sold ... 
        if (product != null && product.availableToPurchase)
        {
            Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
            // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
            m_StoreController.InitiatePurchase(product);
        }
        // Otherwise ...
        else
        {
            // ... report the product look-up failure situation  
            Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

            // The lookup failure goes through the same path as store failures, so onFailed runs
            // synchronously inside Pay with ProductUnavailable; product may be null here.
            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
        }

    }
   

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));


        // The receipt is only logged; it is not checked before onSuccess runs.
        if (args.purchasedProduct.hasReceipt)
        {
            string receipt = args.purchasedProduct.receipt;

            Log("receipt: " + receipt);

            
        }

        if (onSuccess != null)
        {
            onSuccess(args);
        }

        // Complete tells Unity IAP the purchase is finished, so it is not delivered again on a
        // later launch.
        return PurchaseProcessingResult.Complete;

        
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Uses the store-specific id, or "null" when the product lookup found nothing.
        string productID = product != null ? product.definition.storeSpecificId : "null";
        Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
         productID, failureReason));

        if (onFailed != null)
        {
            onFailed(failureReason);
        }
    }
  
}
