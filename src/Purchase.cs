/*
 * Registers four non-consumable products with Unity IAP when Start runs and passes store outcomes
 * on to the GameController on the same object and to AdManager. OnInitialized gives each paid
 * theme its receipt state and localized price. ProcessPurchase unlocks a bought theme and switches
 * to it, or turns ads off. Start looks up gc, so the GameController must sit on this object,
 * because every store callback calls it. A purchase asked for before initialization succeeds is
 * logged and dropped.
 */
using UnityEngine;
using UnityEngine.Purchasing;

// In-app store: themes 4-6 and no-ads, all non-consumable. Sits on the GameController object.
public class Purchase : MonoBehaviour, IStoreListener
{
    public string theme4Id = "theme4";
    public string theme5Id = "theme5";
    public string theme6Id = "theme6";
    public string noAdsId = "noads";

    /// <summary>
    /// Assigned only in OnInitialized; while it is null, Buy refuses, so it also serves as the
    /// initialized flag.
    /// </summary>
    IStoreController controller;
    GameController gc;

    void Start()
    {
        gc = GetComponent<GameController>();

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(theme4Id, ProductType.NonConsumable);
        builder.AddProduct(theme5Id, ProductType.NonConsumable);
        builder.AddProduct(theme6Id, ProductType.NonConsumable);
        builder.AddProduct(noAdsId, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;

        // Receipts tell what was bought before; the others show their store price.
        Product p4 = controller.products.WithID(theme4Id);
        Product p5 = controller.products.WithID(theme5Id);
        Product p6 = controller.products.WithID(theme6Id);
        gc.UpdateTheme4(p4.hasReceipt, p4.metadata.localizedPriceString);
        gc.UpdateTheme5(p5.hasReceipt, p5.metadata.localizedPriceString);
        gc.UpdateTheme6(p6.hasReceipt, p6.metadata.localizedPriceString);

        // The no-ads product has no price label to update; only its receipt matters.
        if (controller.products.WithID(noAdsId).hasReceipt)
        {
            AdManager.NoAd();
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Store init failed: " + error);
        // Store out of reach: the paid themes show "LOCKED".
        gc.UpdateTheme4(false, "", false);
        gc.UpdateTheme5(false, "", false);
        gc.UpdateTheme6(false, "", false);
    }

    public void BuyTheme4() { Buy(theme4Id); }
    public void BuyTheme5() { Buy(theme5Id); }
    public void BuyTheme6() { Buy(theme6Id); }
    public void BuyNoAds() { Buy(noAdsId); }

    void Buy(string id)
    {
        if (controller == null)
        {
            Debug.Log("Store not initialized, cannot buy " + id);
            return;
        }
        // The outcome does not come back from this call: it arrives later through ProcessPurchase
        // or OnPurchaseFailed.
        controller.InitiatePurchase(id);
    }

    // A recorded purchase unlocks the theme and switches to it, or turns ads off.
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string id = e.purchasedProduct.definition.id;
        string price = e.purchasedProduct.metadata.localizedPriceString;

        // An id that matches none of the four products changes nothing but is still reported as
        // Complete.
        if (id == theme4Id)
        {
            gc.UpdateTheme4(true, price);
            gc.ChangeToFarm();
        }
        else if (id == theme5Id)
        {
            gc.UpdateTheme5(true, price);
            gc.ChangeTo21st();
        }
        else if (id == theme6Id)
        {
            gc.UpdateTheme6(true, price);
            gc.ChangeToAOE();
        }
        else if (id == noAdsId)
        {
            AdManager.NoAd();
        }

        // Complete tells the store the purchase has been handled, so it is not delivered again;
        // all the game updates above have already run by this point.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase failed: " + product.definition.id + " " + reason);
    }
}
