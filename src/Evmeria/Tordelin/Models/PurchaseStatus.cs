/*
 * Holds an account's purchase records and premium flag. The start and end times are stored as
 * longs and read as DateTime through EpocTimeUtil.FromUnixTime.
 */
using Evmeria.Tordelin.Util;

namespace Evmeria.Tordelin.Models
{
	using System.Collections.Generic;

	public class PurchaseStatus
	{
		public string userAccount;
		public List<PurchaseResult> purchaseRecords;
		public bool premium;
		public long startFrom;
		public long endTo;

		/**
		 * start date.
		 */
		public System.DateTime StartFrom {
			get {
				return EpocTimeUtil.FromUnixTime(this.startFrom);
			}
		}

		/**
	 * end date.
	 */
		public System.DateTime EndTo {
			get {
				return EpocTimeUtil.FromUnixTime(this.endTo);
			}
		}
	}
}
