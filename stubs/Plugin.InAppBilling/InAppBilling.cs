// Stands in for the Plugin.InAppBilling package (Google Play billing). Nothing is ever paid here:
// every asked product is listed, but a purchase succeeds only for a product that a test's own call
// has put into InAppBillingImplementation.Purchases; otherwise the store answers unpaid (null).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
	public enum ItemType { InAppPurchase, Subscription }

	[Flags]
	public enum PurchaseState { Purchased = 0, Canceled = 1, Refunded = 2, Purchasing = 4, Failed = 8, Restored = 16, Deferred = 32, FreeTrial = 64, PaymentPending = 128, Unknown = 256 }

	public class InAppBillingProduct
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string ProductId { get; set; }
		public string LocalizedPrice { get; set; }
		public string LocalizedIntroductoryPrice { get; set; }
		public bool HasIntroductoryPrice { get; set; }
	}

	public class InAppBillingPurchase
	{
		public string Id { get; set; }
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
		public string Payload { get; set; }
		public bool AutoRenewing { get; set; }
		public PurchaseState State { get; set; }
		public DateTime TransactionDateUtc { get; set; }
	}
}

namespace Plugin.InAppBilling
{
	public interface IInAppBilling
	{
		Task<bool> ConnectAsync();
		Task DisconnectAsync();
		Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
		Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload);
	}

	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; } = new InAppBillingImplementation();
	}

	public class InAppBillingImplementation : IInAppBilling
	{
		/// <summary>The purchases this device's store account holds; only tests add to it.</summary>
		public static List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

		public Task<bool> ConnectAsync() => Task.FromResult(true);

		public Task DisconnectAsync() => Task.CompletedTask;

		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
			Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, Name = id.Replace('_', ' '), Description = "Subscription " + id, LocalizedPrice = "(store price)" }));

		/// <summary>
		/// The itemType is ignored, so purchases of every type are returned.
		/// </summary>
		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
		{
			lock (Purchases)
				return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToList());
		}

		/// <summary>
		/// Unlike Plugin.InAppBilling, this opens no purchase flow and ignores itemType; it gives
		/// the stored purchase with the same product id and payload, or null.
		/// </summary>
		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
		{
			lock (Purchases)
				return Task.FromResult(Purchases.FirstOrDefault(p => p.ProductId == productId && p.Payload == payload));
		}

		/// <summary>
		/// This is empty here, so no store result is processed.
		/// </summary>
		public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}
	}
}
