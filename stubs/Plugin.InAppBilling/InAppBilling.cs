// Stand-in for the Plugin.InAppBilling package, which NuGet does not serve here: a store that takes no payment, so nothing is ever bought; nothing calls the network.
namespace Plugin.InAppBilling;

public enum ItemType { InAppPurchase, Subscription }

public enum PurchaseState { Purchased, Pending, Failed }

public enum PurchaseError { PaymentDeclined, ItemUnavailable }

public class InAppBillingPurchase
{
    public string ProductId { get; set; }
    public PurchaseState State { get; set; }
}

public class InAppBillingPurchaseException : Exception
{
    public PurchaseError PurchaseError { get; }

    public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
    {
        PurchaseError = error;
    }
}

public interface IInAppBilling
{
    Task<bool> ConnectAsync(bool enablePendingPurchases = true);
    Task DisconnectAsync();
    Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
}

public static class CrossInAppBilling
{
    // Owned only through a test's own call, in memory
    static readonly HashSet<string> owned_products = new HashSet<string>();

    public static IInAppBilling Current { get; } = new InAppBilling();

    public static void GiveOwnedProductForTest(string productId)
    {
        lock (owned_products) owned_products.Add(productId);
    }

    public static void ClearOwnedProductsForTest()
    {
        lock (owned_products) owned_products.Clear();
    }

    class InAppBilling : IInAppBilling
    {
        /// <summary>
        /// Always true here, with no store to reach. The plugin returns false when the billing
        /// service cannot be connected.
        /// </summary>
        public async Task<bool> ConnectAsync(bool enablePendingPurchases = true) => true;

        public async Task DisconnectAsync() { }

        // Restore: only what a test gave
        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            // itemType is ignored here, so subscriptions and in-app products come back alike. The
            // plugin returns only purchases of the type asked for.
            lock (owned_products)
                return owned_products.Select(id => new InAppBillingPurchase { ProductId = id, State = PurchaseState.Purchased }).ToList();
        }

        // Never paid
        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            if (string.IsNullOrEmpty(productId))
                throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, "No product was named.");
            throw new InAppBillingPurchaseException(PurchaseError.PaymentDeclined, "Payment declined: the store stand-in takes no payment.");
        }
    }
}
