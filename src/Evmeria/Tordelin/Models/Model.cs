using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Evmeria.Tordelin.Models {
	/// <summary>
	/// Media type indicate what the producing pipeline will generate
	/// </summary>
	public enum MediaType {
		/// <summary>
		/// Zero is the unknown kind, which is also the value of an unset field.
		/// </summary>
		PanoMediaTypeUnknown = 0,
		CardboardCameraPano = 1,
		EquiRectangularPano = 2,
		EquiRectangularPanoWithGMeta = 3,
		Stereo_TLBR_EquiRectangularPano = 4,
		Stereo_TRBL_EquiRectangularPano = 5,
	}

	public enum MediaAudioType {
		Unknown = 0,
		Narration = 1,
		BackgroundMusic = 2
	}

	/// <summary>
	/// Media resource component type defines how the media is render and how the component is being use.
	/// </summary>
	public enum MediaComponentType {
		/// <summary>
		/// Codes 0 to 21 are explicit. Keep them fixed and add new kinds at the end.
		/// </summary>
		UNKNOWN = 0,
		VR_JPG = 1,
		VR_THUMBNAIL = 2,
		AUDIO_TRACK = 3,
		LEFT_EYE = 4,
		RIGHT_EYE = 5,
		VR_STACKED = 6,
		VR_STACKED_THUMB = 7,
		VR_PAN360 = 8,
		VR_PAN = 9,
		OPT_COVER = 10,
		OPT_AUDIO_TRACK = 11,
		CUBE_VSTRIP = 12,
		LEFT_EYE_CUBE_VSTRIP = 13,
		RIGHT_EYE_CUBE_VSTRIP = 14,
		VR_BLUR_BG = 15,
		CUBE_LFRBUD = 16,
		LEFT_EYE_CUBE_LFRBUD = 17,
		RIGHT_EYE_CUBE_LFRBUD = 18,
		EO_CUBE_VSTRIP = 19,
		STEREO_CUBE_LFRBUD = 20,
		STEREO_CUBE_VSTRIP = 21,
	}

	/// <summary>
	/// The number in a name is not its value: original is 1, w_2048 is 2 and w_16384 is 8.
	/// </summary>
	public enum MediaResourceSubType {
		unknown = 0,
		original,
		w_2048,
		w_4096,
		w_6144,
		w_8192,
		w_10240,
		w_12288,
		w_16384,
	}
}
