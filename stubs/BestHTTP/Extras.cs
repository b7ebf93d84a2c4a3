// Small working replacement for BestHTTP's Credentials (Basic auth) and Json.Encode, the latter over Newtonsoft.Json.
namespace BestHTTP.Authentication
{
	public class Credentials
	{
		public string UserName { get; }
		public string Password { get; }
		public Credentials(string userName, string password) { UserName = userName; Password = password; }
	}
}

namespace BestHTTP.JSON
{
	public static class Json
	{
		public static string Encode(object obj) { return Newtonsoft.Json.JsonConvert.SerializeObject(obj); }
	}
}
