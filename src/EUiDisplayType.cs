/// <summary>
/// Four display modes, each pairing a world-placed or overlay variant with a quad or a cylinder
/// shape.
/// </summary>
public enum EUiDisplayType
{
    EUDT_WorldGeoQuad,
    EUDT_OverlayQuad,

    EUDT_WorldGeoCylinder,
    EUDT_OverlayCylinder,
}
