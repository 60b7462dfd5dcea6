// Stands in for Plugin.InAppBilling: the app store. It answers unpaid (a purchase comes back
// canceled) unless a test's own code sets CrossInAppBilling.PayF; nothing else sets it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    /// <summary>
    /// Imitates the billing plugin in memory: ConnectAsync sets a flag that PurchaseAsync needs,
    /// and a paid purchase gets a new token that ConsumePurchaseAsync accepts once, only with the
    /// same product id. No store dialog is ever shown, unlike the real plugin, which goes through
    /// the platform store.
    /// </summary>
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string Payload { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(ItemType ItemType);
        Task<InAppBillingPurchase> PurchaseAsync(string ProductId, ItemType ItemType, string Payload);
        Task<InAppBillingPurchase> ConsumePurchaseAsync(string ProductId, string PurchaseToken);
        Task DisconnectAsync();
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        /// <summary>Set only by a test's own code: purchases are paid.</summary>
        public static bool PayF;

        public static IInAppBilling Current { get; } = new DeviceStore();
    }

    class DeviceStore : IInAppBilling
    {
        bool ConnectF;
        readonly Dictionary<string, string> Unconsumed = new Dictionary<string, string>();

        public Task<bool> ConnectAsync(ItemType ItemType)
        {
            ConnectF = true;
            return Task.FromResult(true);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string ProductId, ItemType ItemType, string Payload)
        {
            if (!ConnectF)
                throw new InvalidOperationException("Not connected to the store");

            var Purchase0 = new InAppBillingPurchase
            {
                ProductId = ProductId,
                Payload = Payload,
                State = CrossInAppBilling.PayF ? PurchaseState.Purchased : PurchaseState.Canceled
            };
            if (Purchase0.State == PurchaseState.Purchased)
            {
                Purchase0.PurchaseToken = Guid.NewGuid().ToString("N");
                lock (Unconsumed)
                    Unconsumed[Purchase0.PurchaseToken] = ProductId;
            }
            return Task.FromResult(Purchase0);
        }

        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string ProductId, string PurchaseToken)
        {
            lock (Unconsumed)
            {
                if (PurchaseToken == null || !Unconsumed.TryGetValue(PurchaseToken, out string ProductId0) || ProductId0 != ProductId)
                    return Task.FromResult<InAppBillingPurchase>(null);
                Unconsumed.Remove(PurchaseToken);
            }
            return Task.FromResult(new InAppBillingPurchase { ProductId = ProductId, PurchaseToken = PurchaseToken, State = PurchaseState.Purchased });
        }

        public Task DisconnectAsync()
        {
            ConnectF = false;
            return Task.CompletedTask;
        }
    }
}
