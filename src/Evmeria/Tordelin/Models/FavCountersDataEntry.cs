/*
 * Favorite totals for one album, with recent favorites and counts keyed by string.
 */
using System.Collections.Generic;

namespace Evmeria.Tordelin.Models {
    public class FavCountersDataEntry : BaseDataEntry {
		public string albumId;
		public int total;
		public Dictionary<string, List<FavDataEntry>> recentFavs;
		public Dictionary<string, int> favCounters;
    }


}
