/*
 * Holds one purchase record. Success is true only when purchaseStatus equals "NewPurchase" or
 * "Good", ignoring case. The default status, "Unknown", therefore counts as not successful.
 */
namespace Evmeria.Tordelin.Models
{
	using Newtonsoft.Json;

	public class PurchaseResult : BaseDataEntry
	{
		public string purchaseStatus = "Unknown";
		public string itemStore;
		public string itemSku;
		public string receiptId;
		public string buyerId;
		public long boughtAt;
		public string payerId;
		public long paidAt;
		public long validatedAt;
		public string extraMeta;

		[JsonIgnore]
		public bool Success {
			get {
				return purchaseStatus.Equals("NewPurchase", System.StringComparison.OrdinalIgnoreCase)
					|| purchaseStatus.Equals("Good", System.StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
