// Small working replacement for the css2xpath library: converts a CSS selector to an XPath 1.0 expression.
using System;
using System.Text;

namespace css2xpath
{
	// Supports what the scripts here select with: a tag (or *) with .classes, such parts joined by descendant spaces.
	public static class Converter
	{
		public static string CSSToXPath(string css, string prefix)
		{
			var sb = new StringBuilder(prefix);
			foreach (var part in css.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				if (sb.Length > prefix.Length) sb.Append("//");
				var c = part.Split('.');
				sb.Append(c[0] == "" ? "*" : c[0].ToLowerInvariant());
				for (int i = 1; i < c.Length; i++) sb.Append("[contains(concat(' ',normalize-space(@class),' '),' ").Append(c[i]).Append(" ')]");
			}
			return sb.ToString();
		}
	}
}
