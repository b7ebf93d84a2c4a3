using System;
using Newtonsoft.Json;

namespace Evmeria.Tordelin.Models {
	/// <summary>
	/// Object tags table for defining how you want to group/separate/categorize to objects.
	/// </summary>
	public enum KnownObjectTags {
		/// <summary>
		/// Values are implicit, counting from 0, so inserting a member renumbers the ones after it.
		/// </summary>
		avatar,
		album_cover,
		media
	}

	/// <summary>
	/// The tag resource type is use to categorize the media resource asset type.
	/// </summary>

	public enum TagLinkObjectType {

		/// <summary>
		/// Numbers are explicit. Give new kinds new numbers instead of reusing these.
		/// </summary>
		Unknown = 0,

		Binary_Audio = 1,

		Binary_Video = 2,

		Binary_Posture_Stream = 3,

		Link_YouTube_Video = 4,

		Link_YouTube_Audio = 5,

		Link_Soundcloud_Audio = 6,

		Pano_Hotspot = 7
	}

}
