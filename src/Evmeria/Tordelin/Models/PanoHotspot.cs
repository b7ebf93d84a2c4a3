/*
 * Describes a hotspot placed on a source pano that leads to a destination pano and view direction.
 * The id is not read from JSON; TagLinkDataEntry.Hotspot sets it.
 */
using Newtonsoft.Json;

namespace Evmeria.Tordelin.Models
{
	public class PanoHotspot
	{
		public string title;
		public string desc;

		public string srcPanoId;
		public float srcYaw;
		public float srcPitch;
		public float srcDepth;
		public float srcScale;

		public string destPanoId;
		public float destPitch;
		public float destYaw;

		public string style;
		public string styleRes;

		[JsonIgnore]
		public string id;
	}
}
