// Stand-in for Plugin.InAppBilling: a store that never sells; purchases exist only when a test records one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased
    }

    public enum PurchaseError
    {
        BillingUnavailable
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = "") : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingImplementation
    {
        internal readonly List<InAppBillingPurchase> Recorded = new List<InAppBillingPurchase>();

        /// <summary>
        /// Always reports a connection and ignores enablePendingPurchases, whereas the real plugin
        /// connects to the store's billing client and can return false.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        // Every purchase is refused.
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType,
            string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            return Task.FromException<InAppBillingPurchase>(
                new InAppBillingPurchaseException(PurchaseError.BillingUnavailable, "Billing is not available"));
        }

        /// <summary>
        /// Ignores itemType and returns a copy of the test-recorded list, not purchases queried
        /// from the store.
        /// </summary>
        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (Recorded) return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Recorded.ToList());
        }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();

        // Test-only (no such call in the real plugin): a purchase the store then reports.
        public static void RecordPurchaseForTest(string productId)
        {
            lock (Current.Recorded)
                Current.Recorded.Add(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
        }
    }
}
