/*
 * A third-party social account; SnsPlatform is read from the JSON key "snsPlatform".
 */
namespace Evmeria.Tordelin.Models
{
	using Newtonsoft.Json;


	public class SnsAccount : BaseDataEntry
	{
		public string snsUserId;
		public string snsUserName;
		[JsonProperty("snsPlatform")]
		public ThirdPartySns SnsPlatform;
	}
}
