/// <summary>
/// An Oculus event announced in the feed menu (FeedListDataSource.AddEvent keeps them); nothing
/// reads an event's contents.
/// </summary>
public class OculusEvent
{
}
