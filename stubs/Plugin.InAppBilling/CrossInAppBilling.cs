// Stand-in for the Plugin.InAppBilling package (not served here). The store is not rebuilt:
// it connects, knows no product and holds no purchase, so every user is unpaid. Only a test's
// own call to MarkPurchased can record a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled,
        Unknown
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null);
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        readonly List<InAppBillingPurchase> _purchases = new List<InAppBillingPurchase>();

        /// <summary>
        /// For tests only: the app never calls this, so a running app stays unpaid.
        /// </summary>
        public void MarkPurchased(string productId)
        {
            lock (_purchases)
                _purchases.Add(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased });
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(Enumerable.Empty<InAppBillingProduct>());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            lock (_purchases)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.ToList());
        }

        /// <summary>
        /// No payment can be made here: the purchase returns nothing.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
            => Task.FromResult<InAppBillingPurchase>(null);
    }
}
