/// <summary>
/// Integer fields named after the GPano XMP panorama properties: the cropped area's offset and
/// size, the full panorama's size and the initial view heading.
/// </summary>
public struct GPanoMeta
{
    public int GPano_CroppedAreaLeftPixels;
    public int GPano_CroppedAreaTopPixels;
    public int GPano_CroppedAreaImageWidthPixels;
    public int GPano_CroppedAreaImageHeightPixels;
    public int GPano_FullPanoHeightPixels;
    public int GPano_FullPanoWidthPixels;
    public int GPano_InitialViewHeadingDegrees;
}
