/*
 * Adds two helpers. One rescales a GPanoMeta's crop and full-panorama pixel fields in place. The
 * other converts an AvgColor's 0–255 channels to a Unity Color.
 */
using UnityEngine;

public static class GPanoMetaExtensions {
    /// <summary>
    /// Works through ref, so the caller's struct is changed. Each product is truncated toward zero:
    /// 1001 × 0.5 = 500.5 becomes 500.
    /// </summary>
    public static void ScaleBy(this ref GPanoMeta meta, float scale) {
        meta.GPano_CroppedAreaLeftPixels = (int)(meta.GPano_CroppedAreaLeftPixels * scale);
        meta.GPano_CroppedAreaTopPixels = (int)(meta.GPano_CroppedAreaTopPixels * scale);
        meta.GPano_CroppedAreaImageWidthPixels = (int)(meta.GPano_CroppedAreaImageWidthPixels * scale);
        meta.GPano_CroppedAreaImageHeightPixels = (int)(meta.GPano_CroppedAreaImageHeightPixels * scale);
        meta.GPano_FullPanoHeightPixels = (int)(meta.GPano_FullPanoHeightPixels * scale);
        meta.GPano_FullPanoWidthPixels = (int)(meta.GPano_FullPanoWidthPixels * scale);
    }

    public static Color Color(this AvgColor c) {
        // Each channel is mapped onto 0–1; for example, 128 becomes about 0.502.
        return new Color(
                c.r / 255.0f,
                c.g / 255.0f,
                c.b / 255.0f,
                c.a / 255.0f
                 );
    }
}
