using UnityEngine.UI;

/// <summary>
/// Graphic raycaster of a canvas bent on a cylinder; InfoCanvas switches it with its visibility.
/// </summary>
public class CylinderGraphicRaycaster : GraphicRaycaster
{
}
