/*
 * Runs the purchase flow. Initialize registers each pack id as a consumable, and BuyProductID
 * starts a purchase once the store has initialized. ProcessPurchase records the product as pending
 * and sends its receipt to the server, returning Pending so the store keeps the transaction open.
 * When the server answers, OnInappPurchased grants the pack and then confirms the pending
 * purchase, which closes it. The UI spinner is hidden when a purchase fails and when it is
 * granted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

// In-app purchases of the config's "iap" packs through the store; the server verifies each
// purchase ("iap" -> "iapVerified") before the pack is granted.
public class InappController : IStoreListener
{
    /// <summary>
    /// The OSX editor counts as ios, and the Windows and Linux editors count as android.
    /// </summary>
    public static readonly Dictionary<RuntimePlatform, string> CONFIG_PLATFORM_NAME = new Dictionary<RuntimePlatform, string>
    {
        { RuntimePlatform.Android, "android" },
        { RuntimePlatform.IPhonePlayer, "ios" },
        { RuntimePlatform.OSXEditor, "ios" },
        { RuntimePlatform.WindowsEditor, "android" },
        { RuntimePlatform.LinuxEditor, "android" }
    };

    /// <summary>
    /// Null until OnInitialized runs, so GetProduct returns null and BuyProductID refuses every
    /// purchase before then.
    /// </summary>
    private IStoreController store;
    /// <summary>
    /// Keyed by product id; a later ProcessPurchase for the same id overwrites the entry.
    /// </summary>
    private readonly Dictionary<string, Product> pending = new Dictionary<string, Product>();

    // Registers the config's packs with the store; called when the config arrives.
    public void Initialize()
    {
        JSONObject packs = Singleton<GameContext>.Instance.Config.GetInappConfig();
        // Without a packs array nothing is registered and UnityPurchasing is never initialized, so
        // store stays null.
        if (packs == null || !packs.IsArray)
        {
            return;
        }
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (JSONObject pack in packs.list)
        {
            builder.AddProduct(pack["id"].str, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public Product GetProduct(string productId)
    {
        return store != null ? store.products.WithID(productId) : null;
    }

    public void BuyProductID(string productId)
    {
        Product product = GetProduct(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.LogError("IAP: product not available: " + productId);
            HideSpinner();
            return;
        }
        store.InitiatePurchase(product);
    }

    // The server verified the purchase: the pack's chips, and the godfather's 5 percent gift.
    public void OnInappPurchased(string productId)
    {
        JSONObject pack = FindPack(productId);
        if (pack == null)
        {
            Debug.LogError("IAP: no pack for " + productId);
            return;
        }
        // The pack's amount is stored as a string, and int.Parse throws if it is not an integer.
        // For example, a pack of 1000 chips also sets a gift of 50.
        int amount = int.Parse(pack["amount"].str);
        Player player = Singleton<GameContext>.Instance.Player;
        player.AddChips(amount);
        player.gf.SetUnsentChipsGift(Mathf.RoundToInt(amount * 0.05f));
        // The grant is saved before the store transaction is confirmed.
        player.SaveState();

        Product product;
        // The chips are granted whether or not a pending entry exists. Only a purchase that this
        // instance recorded in ProcessPurchase is confirmed to the store.
        if (pending.TryGetValue(productId, out product))
        {
            pending.Remove(productId);
            store.ConfirmPendingPurchase(product);
        }

        HideSpinner();
        // This checks the Unity object; with no UI present, the refresh and popup steps are
        // skipped.
        if (Singleton<GameContext>.Instance.ui)
        {
            Singleton<GameContext>.Instance.ui.Refresh();
            PopupController.main.Pop();
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        store = controller;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        pending[product.definition.id] = product;
        Singleton<GameContext>.Instance.Network.VerifyIAP(product.transactionID, product.receipt, product.definition.id);
        // Pending holds the transaction open until ConfirmPendingPurchase; Unity IAP delivers
        // unconfirmed purchases again on a later launch.
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("IAP: purchase of " + product.definition.id + " failed: " + reason);
        HideSpinner();
    }

    private static JSONObject FindPack(string productId)
    {
        JSONObject packs = Singleton<GameContext>.Instance.Config.GetInappConfig();
        if (packs != null && packs.IsArray)
        {
            foreach (JSONObject pack in packs.list)
            {
                // The first pack whose id matches is returned.
                if (pack["id"].str == productId) return pack;
            }
        }
        return null;
    }

    private static void HideSpinner()
    {
        if (Singleton<GameContext>.Instance.ui)
        {
            Singleton<GameContext>.Instance.ui.HideSpinner();
        }
    }
}
