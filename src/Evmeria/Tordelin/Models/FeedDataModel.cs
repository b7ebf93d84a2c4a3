namespace Evmeria.Tordelin.Models
{
	using JobType = Evmeria.vTube.Api.JobType;

	/// <summary>
	/// One entry of the feed menu. RemoteId is the backend feed id of Remote entries and empty for
	/// the others; albumOwnerApi makes the feed list an owner's created albums.
	/// </summary>
	public class FeedData
	{
		public enum eSourceType {
			Empty,
			Remote,
			Local,
			Youtube,
			Hire,
			Debug,
			Events,
			Action
		}

		public eSourceType SourceType;
		public string Text;
		public string RemoteId;
		public bool albumOwnerApi;

		public FeedData(eSourceType type, string text, string remoteId, bool aoApi = false)
		{
			SourceType = type;
			Text = text;
			RemoteId = remoteId;
			albumOwnerApi = aoApi;
		}
	}

	/// <summary>
	/// A video channel category: which video-feed job to run (trending feed, playlist or channel
	/// videos) on which id. Id is null for the trending feed.
	/// </summary>
	public class YoutubeFeedData : FeedData
	{
		public string Id;
		public JobType jobType;

		public YoutubeFeedData(string text, string id, JobType type) : base(eSourceType.Youtube, text, string.Empty)
		{
			Id = id;
			jobType = type;
		}

		public bool IsTrending {
			get { return jobType == JobType.FEED; }
		}
	}
}
