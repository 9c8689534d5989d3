/*
 * Sells and restores the purchase that turns ads off, through Unity IAP and the IStoreListener
 * callbacks. InitializePurchasing registers one non-consumable product and starts the store.
 * OnInitialized keeps the controller and extension provider in static fields, and IsInitialized
 * checks for them before any purchase or restore. Purchases start in BuyProductID and finish
 * asynchronously in ProcessPurchase or OnPurchaseFailed, which close the loading screen and either
 * clear Var.adsEnabled and save, or show an error popup. The restoring flag decides whether a
 * successful delivery shows a confirmation.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// True after RestorePurchases starts, so ProcessPurchase skips the success popup; BuyRemoveAds
    /// sets it back to false.
    /// </summary>
    private bool restoring = false;

    public static string kProductIdNonConsumable = "com.telbetor.pope.noads";
    public static string iOSNonConsumable = "com.telbetor.pope.noads";
    public static string androidConsumable = "com.telbetor.pope.noads";

    public static string kProductIDSubscription = "subscription";

    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";
    private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";

    /// <summary>
    /// Static so the initialized store is kept beyond this instance; both stay null until
    /// OnInitialized runs.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    void Awake()
    {
        // Registers this instance so other code can reach it as The.purchaser.
        The.purchaser = this;
        InitializePurchasing();
    }

    void Start()
    {
        InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        // Once OnInitialized has stored the controller, later calls do nothing; before that, each
        // call builds and starts a new initialization.
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // From here on, the id used for purchases and for matching in ProcessPurchase is the value
        // of androidConsumable.
        kProductIdNonConsumable = androidConsumable;

        builder.AddProduct(kProductIdNonConsumable, ProductType.NonConsumable);

        // Initialization is asynchronous; its result arrives in OnInitialized or
        // OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyConsumable()
    {
        // Buy the product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIdNonConsumable);
    }

    public void BuyRemoveAds()
    {
        // Without a connection only a message is shown in the loading screen and no purchase
        // starts.
        if (GameLogic.IsConnectedToInternet())
        {
            The.gameUI.ShowIntegrationLoading("Contacting Store...");
            // A purchase started here is treated as new, so ProcessPurchase may show its success
            // popup.
            restoring = false;
            if (!IsInitialized())
            {
                ShowError();
            }
            // Buy the remove-ads product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIdNonConsumable);
        }
        else
        {
            The.gameUI.ShowIntegrationLoading("No internet connection");
        }
    }

    public void BuySubscription()
    {
        // Buy the subscription product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDSubscription);
    }

    void ShowError(string errorMessage = "Could not contact store")
    {
        // Any exception while showing the popup, for example from a missing UI reference, is
        // swallowed so the purchase flow carries on.
        try
        {
            The.gameUI.errorText.text = errorMessage;
            MenuScreen.Open("ErrorPopup", true);
        }
        catch {}
    }

    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
                // This loading message stays up until ProcessPurchase or OnPurchaseFailed closes
                // it.
                The.gameUI.ShowIntegrationLoading("Contacting store");
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                ShowError("Purchase not completed");
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet.
            ShowError("Could not contact store");
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying  a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring.
            ShowError();
            return;
        }

        // Set before the platform check, so any ProcessPurchase call that follows counts as a
        // restore and shows no success popup.
        restoring = true;

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // When ads are already off the store is not asked again and the confirmation is shown
            // directly.
            if (Var.adsEnabled)
            {
                if (GameLogic.IsConnectedToInternet())
                {
                    // ... begin restoring purchases
                    The.gameUI.ShowIntegrationLoading("Contacting store");
                    var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                    // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                    // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                    apple.RestoreTransactions((result) => {
                        if (result)
                        {
                            MenuScreen.Close("IntegrationLoading", false, true);
                            The.gameUI.ShowIntegrationLoading("Restoring purchases");
                            // The confirmation appears 1.5 seconds later; setUseEstimatedTime
                            // makes the delay run on real time, so it still fires while
                            // Time.timeScale is 0.
                            LeanTween.delayedCall(1.5f, () => {
                                ShowError("Purchases restored");
                            }).setUseEstimatedTime(true);
                        }
                    });
                }
                else
                {
                    The.gameUI.ShowIntegrationLoading("No internet connection");
                }
            } else
            {
                ShowError("Purchases restored");
            }
        }
        // Otherwise ...
        else
        {
            // On other platforms no store request is made here and only the confirmation is shown.
            ShowError("Purchases restored");
        }
    }


    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        try
        {
            // Closes any loading screen left from the store startup; errors from the menu system
            // are ignored.
            MenuScreen.Close("IntegrationLoading", false, true);
        }
        catch {
        }

        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

        // Every reason is only logged, so IsInitialized stays false and later purchases and
        // restores show the store error popup.
        switch (error)
        {
            case InitializationFailureReason.PurchasingUnavailable:
                {
                    break;
                }
            case InitializationFailureReason.NoProductsAvailable:
                {
                    break;
                }
            case InitializationFailureReason.AppNotKnown:
                {
                    break;
                }
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        try
        {
            MenuScreen.Close("IntegrationLoading", false, true);
        }
        catch { }

        // The remove-ads product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIdNonConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // Turn off ads and save.
            if (!restoring && Var.adsEnabled)
            {
                NativePopups.ShowMessagePopup("Ads removed", "Transaction successful");
            }
            // Set for every matching delivery, so both purchases and restores turn ads off.
            Var.adsEnabled = false;
            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Undefined, "IAP", "Remove ads");
            try
            {
                // The three steps share one try, so an exception in one skips the steps after it.
                Heyzap.HZBannerAd.Destroy();
                The.optionsMenu.Refresh();
                Var.Save();
            }
            catch { }
        }
        // Or ... a subscription product has been purchased by this user.
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch.
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // Duplicate, cancelled and unknown failures only close the loading screen; any other
        // reason shows the error popup.
        if (failureReason != PurchaseFailureReason.DuplicateTransaction && failureReason != PurchaseFailureReason.UserCancelled && failureReason != PurchaseFailureReason.Unknown)
        {
            ShowError("Purchase not completed");
        }
        else
        {
            MenuScreen.Close("IntegrationLoading", false, true);
        }
    }

    /// <summary>
    /// Closes both screens, so it works whether the error appeared during loading or after it.
    /// </summary>
    public void CloseErrorPopup()
    {
        MenuScreen.Close("IntegrationLoading", false, true);
        MenuScreen.Close("ErrorPopup", false, true);
    }
}
