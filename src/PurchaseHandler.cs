using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Linq;

public class PurchaseHandler : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Assigned in InitializePurchasing, called from Start; until then Instance returns null and
    /// logs an error.
    /// </summary>
    private static PurchaseHandler _instance = null;

    /// <summary>
    /// Static, so once set these are seen by every instance and IsInitialized stays true.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public static readonly string noncons_noads = "noncons_noads";
    /// <summary>
    /// Product id to coins granted. BuyCoins looks ids up by amount, so amounts must be unique:
    /// BuyCoins(5000) buys "cons_coins_tier2".
    /// </summary>
    public static readonly Dictionary<string, int> coins_purchase = new Dictionary<string, int>
    {
        {"cons_coins_tier1", 2000},
        {"cons_coins_tier2", 5000},
        {"cons_coins_tier3", 8000},
        {"cons_coins_tier4", 12000},
    };

    /// <summary>
    /// Product id to character name; names must be unique for the reverse lookup in BuyCharacter.
    /// </summary>
    public static readonly Dictionary<string, string> character_purchase = new Dictionary<string, string>
    {
        {"noncons_character_banana", "BananaPeel"},
    };

    private bool _purchaseInProgress;

    public static PurchaseHandler Instance
    {
        get
        {
            if (_instance == null)
                Debug.LogError("PurchaseHandler is accessed before it has been initialized. Check if there is a PurchaseHandler on your scene or check Script Execution Order menu and make this script first in order.");
            return _instance;
        }
    }

    void Start()
    {
        InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            return;
        }
        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Which dictionary an id is in sets its product type: coins consumable, characters and
        // no-ads non-consumable.
        foreach(string key in  coins_purchase.Keys)
        {
            builder.AddProduct(key, ProductType.Consumable);
        }
        foreach (string key in character_purchase.Keys)
        {
            builder.AddProduct(key, ProductType.NonConsumable);
        }

        builder.AddProduct(noncons_noads, ProductType.NonConsumable);

        // Asynchronous; OnInitialized or OnInitializeFailed follows, and until OnInitialized
        // purchases fail.
        UnityPurchasing.Initialize(this, builder);
        _instance = this;
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public bool IsPurchaseInProgress(){
        return _purchaseInProgress;
    }

    public void BuyCoins(int amount)
    {
        // No match gives the default pair, whose Key is null, e.g. BuyCoins(3000) logs an error.
        string purchaseKey = coins_purchase.FirstOrDefault(x => x.Value == amount).Key;
        if (purchaseKey != null && coins_purchase.ContainsKey(purchaseKey))
        {
            BuyProductID(purchaseKey);
        }else
        {
            Debug.LogError("Can't process the purchase. Coins amount " + amount + "is unknown.");
        }
    }

    public void BuyCharacter(string characterName)
    {
        string purchaseKey = character_purchase.FirstOrDefault(x => x.Value == characterName).Key;
        if (purchaseKey != null && character_purchase.ContainsKey(purchaseKey))
        {
            BuyProductID(purchaseKey);
        }
        else
        {
            Debug.LogError("Can't process the purchase. Unknown character name: " + characterName);
        }
    }

    public void BuyNoAds()
    {
        BuyProductID(noncons_noads);
    }

    private void BuyProductID(string productId)
    {
        // One purchase at a time; ProcessPurchase or OnPurchaseFailed clears the flag.
        if(IsPurchaseInProgress())
        {
            Debug.LogError("Another purchase is currently active.");
            return;
        }


        if (IsInitialized())
        // If Purchasing has been initialized ...
        {
            // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            // Buy the product
            if (product != null && product.availableToPurchase)
            {
                // Set before InitiatePurchase so a second request is refused until the store
                // answers.
                _purchaseInProgress = true;
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                AppsFlyerUtils.SendStats_InitiatedCheckout(productId, product.metadata.isoCurrencyCode, product.metadata.localizedPriceString);

                // ... buy the product. Expect an asynchronous response in ProcessPurchase.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogError("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.LogError("BuyProductID FAIL. Not initialized.");
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            Debug.LogError("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ...
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Only Apple platforms restore here; on others a warning is logged.
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.LogWarning("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Also called for restored transactions, so each call grants its product again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string purchasedProductId = args.purchasedProduct.definition.id;
        AppsFlyerUtils.SendStats_Purchase(purchasedProductId, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.metadata.localizedPriceString);

        // A consumable product has been purchased by this user.
        if (coins_purchase.ContainsKey(purchasedProductId)) 
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameControllerSingletone.Instance.GiveCoins(coins_purchase[purchasedProductId]);
        }
        else if (character_purchase.ContainsKey(purchasedProductId))
        {
            CharacterInfo purchasedCharacter = GameControllerSingletone.Instance.GiveCharacter(character_purchase[purchasedProductId]);
            if(purchasedCharacter == null){
                Debug.LogError("Failed to grant character '" + character_purchase[purchasedProductId] + "' to the player.");
                // Pending keeps the transaction open, so the store delivers it again and the grant
                // is retried.
                return PurchaseProcessingResult.Pending;
            }
                
        } 
        else if (String.Equals(purchasedProductId, noncons_noads, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            GameControllerSingletone.Instance.DisableAds();
        }
        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.LogError(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Unrecognized products still reach here and are completed.
        _purchaseInProgress = false;
        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        GameControllerSingletone.Instance.ShowPurchaseErrorMessage(product, failureReason);
        _purchaseInProgress = false;
        AppsFlyerUtils.SendStats_PurchaseFailed(product.definition.storeSpecificId, failureReason.ToString());
    }
}
