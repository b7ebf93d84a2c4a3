/// <summary>
/// Single-method receiver that is notified through OnTap when a touchpad tap occurs.
/// </summary>
public interface ITouchpadTapHandler
{
    void OnTap ();
}
