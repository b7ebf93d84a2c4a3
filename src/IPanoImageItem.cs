/// <summary>
/// A panorama image item exposing a title and a local file path.
/// </summary>
public interface IPanoImageItem
{
    string Title ();

    string LocalPath ();
}
