/*
 * Sorts media and component enum values by stereo, cubemap and eye, and maps a left-eye component
 * type to its right-eye counterpart.
 */
namespace Evmeria.Tordelin.Models
{
    public static class ApiEnumExtension
    {
        /// <summary>
        /// Only the three listed stereo pano types give true; the two plain equirectangular types
        /// and any other value give false.
        /// </summary>
        public static bool isStereo(this MediaType t)
        {
            switch (t)
            {
                case MediaType.CardboardCameraPano:
                case MediaType.Stereo_TLBR_EquiRectangularPano:
                case MediaType.Stereo_TRBL_EquiRectangularPano:
                    return true;
                case MediaType.EquiRectangularPano:
                case MediaType.EquiRectangularPanoWithGMeta:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Both the combined stereo cubes and the per-eye cubes count as cubemaps; plain LEFT_EYE
        /// or RIGHT_EYE do not.
        /// </summary>
        public static bool IsCubemap(this MediaComponentType t)
        {
            switch (t)
            {
                case MediaComponentType.CUBE_VSTRIP:
                case MediaComponentType.LEFT_EYE_CUBE_VSTRIP:
                case MediaComponentType.RIGHT_EYE_CUBE_VSTRIP:
                case MediaComponentType.LEFT_EYE_CUBE_LFRBUD:
                case MediaComponentType.RIGHT_EYE_CUBE_LFRBUD:
                case MediaComponentType.STEREO_CUBE_LFRBUD:
                case MediaComponentType.STEREO_CUBE_VSTRIP:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the two combined stereo cubes count here. Per-eye types such as
        /// LEFT_EYE_CUBE_VSTRIP give false, so eye pairs go through IsLeftEye and RightEyeType.
        /// </summary>
        public static bool IsStereo(this MediaComponentType t)
        {
            switch (t)
            {
                case MediaComponentType.STEREO_CUBE_VSTRIP:
                case MediaComponentType.STEREO_CUBE_LFRBUD:
                    return true;
                default:
                    return false;
            }

        }

        public static bool IsLeftEye(this MediaComponentType t)
        {
            switch (t)
            {

                case MediaComponentType.LEFT_EYE:
                case MediaComponentType.LEFT_EYE_CUBE_VSTRIP:
                case MediaComponentType.LEFT_EYE_CUBE_LFRBUD:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only left-eye types map. LEFT_EYE_CUBE_VSTRIP gives RIGHT_EYE_CUBE_VSTRIP, while a
        /// right-eye or stereo input gives UNKNOWN.
        /// </summary>
        public static MediaComponentType RightEyeType(this MediaComponentType t)
        {
            switch (t)
            {
                case MediaComponentType.LEFT_EYE:
                    return MediaComponentType.RIGHT_EYE;
                case MediaComponentType.LEFT_EYE_CUBE_LFRBUD:
                    return MediaComponentType.RIGHT_EYE_CUBE_LFRBUD;
                case MediaComponentType.LEFT_EYE_CUBE_VSTRIP:
                    return MediaComponentType.RIGHT_EYE_CUBE_VSTRIP;
                default:
                    return MediaComponentType.UNKNOWN;
            }
        }
    }

}
