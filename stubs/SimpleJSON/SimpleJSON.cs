// Small working replacement for the SimpleJSON parser (JSON.Parse, JSONNode, JSONArray), over Newtonsoft.Json's JToken.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Wrap(JToken.Parse(aJSON)); }
	}

	// A missing key gives a node that compares equal to null and reads as "", 0 or false.
	public class JSONNode
	{
		internal JToken t;

		internal static JSONNode Wrap(JToken t) { return t is JArray ? new JSONArray { t = t } : new JSONNode { t = t }; }
		bool Missing => t == null || t.Type == JTokenType.Null;

		public JSONNode this[string aKey] => Wrap((t as JObject)?[aKey]);
		public string Value => Missing ? "" : t is JValue v ? (v.Type == JTokenType.Boolean ? ((bool)v ? "true" : "false") : System.Convert.ToString(v.Value, CultureInfo.InvariantCulture)) : t.ToString(Formatting.None);
		public double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
		public int AsInt => (int)AsDouble;
		/// <summary>
		/// A string value such as "yes" or "0" is neither true nor false, so here it falls back to
		/// the number and reads as false; SimpleJSON reads any such non-empty value as true.
		/// </summary>
		public bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;

		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static bool operator ==(JSONNode a, object b) { return b == null ? ReferenceEquals(a, null) || a.Missing : ReferenceEquals(a, b); }
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public class JSONArray : JSONNode
	{
		public IEnumerator<JSONNode> GetEnumerator() { foreach (var c in t.Children()) yield return Wrap(c); }
	}
}
