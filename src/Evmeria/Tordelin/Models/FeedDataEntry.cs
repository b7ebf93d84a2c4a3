namespace Evmeria.Tordelin.Models
{
	using Newtonsoft.Json;

	/// <summary>
	/// One page of a feed with the feed's own record. addedAt is epoch seconds (EpocTimeUtil), and
	/// cacheTs is the server's stamp that the next reload sends back.
	/// </summary>
	public class FeedDataEntry : PagedAlbumData
	{
		public string id;
		public string title;
		[JsonProperty("privacy")]
		public PrivacyPolicy Privacy;
		public AccountDataEntry createdBy;
		public long addedAt;
		public long cacheTs;
	}
}
