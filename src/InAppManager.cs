/*
 * Sets up Unity IAP with a fixed list of consumable products when the object wakes, then relays
 * store callbacks to the game. OnInitialized keeps the store controller and sets IsReady, and
 * until then the price lookups return fallback values. PurchaseItem saves the caller's success and
 * failure handlers in shared fields before starting a purchase. ProcessPurchase or
 * OnPurchaseFailed later call whichever handlers were saved last, hide the network loading
 * animation and, on failure, mark the global coin purchase record as failed.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class InAppManager : Singleton<InAppManager>, IStoreListener
{
    //인결제 변수
    public Action<PurchaseEventArgs> OnPurchased;
    public Action<Product, PurchaseFailureReason> purchaseFailedHandler;

    /// <summary>
    /// Stays null until OnInitialized runs; the lookups check it to decide whether to return
    /// fallback values.
    /// </summary>
    IStoreController m_Controller;
    IAppleExtensions m_AppleExtensions;


    /// <summary>
    /// Becomes true after successful initialization and is reset to false if initialization fails.
    /// </summary>
    public bool IsReady = false;

    protected InAppManager()
    {
    }

    public void Awake()
    {
        InitIAP();
    }

    public void InitIAP()
    {
        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        builder.AddProduct("hs_coin_110", ProductType.Consumable);
        builder.AddProduct("hs_coin_1100", ProductType.Consumable);
        builder.AddProduct("hs_coin_2200", ProductType.Consumable);
        builder.AddProduct("hs_coin_230", ProductType.Consumable);
        builder.AddProduct("hs_coin_500", ProductType.Consumable);
        builder.AddProduct("hs_coin_60", ProductType.Consumable);
        builder.AddProduct("giant_bundle_pack", ProductType.Consumable);
        builder.AddProduct("legendary_bundle_pack", ProductType.Consumable);
        builder.AddProduct("mega_bundle_pack", ProductType.Consumable);
        builder.AddProduct("super_bundle_pack", ProductType.Consumable);
        builder.AddProduct("toy_bundle_pack", ProductType.Consumable);
        builder.AddProduct("tp_coin_60_sale", ProductType.Consumable);
        builder.AddProduct("tp_coin_110_sale", ProductType.Consumable);
        builder.AddProduct("tp_coin_230_sale", ProductType.Consumable);
        builder.AddProduct("tp_coin_500_sale", ProductType.Consumable);
        builder.AddProduct("tp_coin_1100_sale", ProductType.Consumable);
        // Initialization is asynchronous: the store answers later through OnInitialized or
        // OnInitializeFailed on this instance.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.LogError("-----------------------------");
        Debug.LogError("상품 초기화");
        Debug.LogError("컨트롤러" + controller);
        Debug.LogError("-----------------------------");
        m_Controller = controller;
        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
        // Deferred purchases reported through the Apple extension are only logged, by OnDeferred.
        m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
        IsReady = true;

        foreach (var product in controller.products.all)
        {
            if (product.availableToPurchase)
            {
            }
        }
    }

    public Product GetProduct(string idString)
    {
        if (m_Controller == null) return null;
        // Looks up by store-specific ID, whereas PurchaseItem looks up by product ID.
        return m_Controller.products.WithStoreSpecificID(idString);
    }

    public string GetProductMoneyString(string idString)
    {
        // Before initialization each price query returns its own fallback: "none" here, 0 for the
        // price and an empty string for the currency code.
        if (m_Controller == null) return "none";
        return m_Controller.products.WithStoreSpecificID(idString).metadata.localizedPriceString;
    }

    public decimal GetProductPrice(string idString)
    {
        if (m_Controller == null) return 0;
        return m_Controller.products.WithStoreSpecificID(idString).metadata.localizedPrice;
    }
    public string GetProductCurrencyCode(string idString)
    {
        if (m_Controller == null) return string.Empty;
        return m_Controller.products.WithStoreSpecificID(idString).metadata.isoCurrencyCode;
    }

    //결제 등록 영수증 확인 콜백함수
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // With no saved handler the purchase reaches no game code, and only the loading animation
        // is turned off.
        if (OnPurchased != null)
        {
            OnPurchased(e);
        }
        else
        {
            Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false);
        }
        // Returning Complete tells Unity IAP the transaction is finished, so the store does not
        // deliver it again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Debug.Log("Purchase failed: " + item.definition.id);
        Debug.Log(r);

        // Marks the pending coin purchase as failed at the store step, then drops the global
        // reference so the record is no longer reachable through GameGlobalData.
        if (GameGlobalData.coinPurchaseInfo != null)
        {
            GameGlobalData.coinPurchaseInfo.purchaseStep = GameConstant.PURCHASE_COIN_STORE_FAIL;
            GameGlobalData.coinPurchaseInfo = null;
        }

        Singleton<NetworkManager>.Instance.SendNetworkLog("9_99_InAppFail : " + r);
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false);
        if (purchaseFailedHandler != null)
        {
            purchaseFailedHandler(item, r);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Billing failed to initialize!");

        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.Log("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.Log("No products available for purchase!");
                break;
        }
        // Callers that check IsReady will not treat the store as usable.
        IsReady = false;
    }

    void OnTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
    }

    void OnDeferred(Product item)
    {
        Debug.Log("Purchase deferred: " + item.definition.id);
    }

    public void PurchaseItem(string id, Action<PurchaseEventArgs> _onPurchased, Action<Product, PurchaseFailureReason> _onFailed = null)
    {
        // Each call replaces both saved handlers, and omitting _onFailed clears any earlier
        // failure handler to null.
        OnPurchased = _onPurchased;
        purchaseFailedHandler = _onFailed;
        // Requires OnInitialized to have set m_Controller first.
        m_Controller.InitiatePurchase(m_Controller.products.WithID(id));
    }
}
