/*
 * Contract for a panorama display: texture input, show and hide, rotation and a mono focus flag.
 */
using UnityEngine;


public interface IPanoRenderer
{
    void SetTextureData (PanoTextureData ptd);
    void Show ();
    void Hide ();
    void SetRotation (float value);
    void SetFocusMono (bool f);
}
