namespace Evmeria.Tordelin.Models
{
	/// <summary>
	/// Base of the backend's records: every entry is known by its id.
	/// </summary>
	public class BaseDataEntry
	{
		public string id;
	}
}
