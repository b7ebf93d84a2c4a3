// Small working replacement for the css2xpath library: converts a CSS selector to an XPath 1.0 expression.
using System;
using System.Collections.Generic;
using System.Text;

namespace css2xpath
{
	// Supports: tag, *, #id, .class, [attr], [attr=v], [attr^=v], [attr$=v], [attr*=v], [attr~=v], descendant ' ', child '>',
	// groups ',', :first-child, :last-child, :nth-child(n).
	public static class Converter
	{
		public static string CSSToXPath(string css, string prefix = "descendant-or-self::")
		{
			var parts = new List<string>();
			int depth = 0, start = 0;
			for (int i = 0; i <= css.Length; i++)
			{
				char c = i < css.Length ? css[i] : ',';
				if (c == '[' || c == '(') depth++;
				else if (c == ']' || c == ')') depth--;
				else if (c == ',' && depth <= 0) { var s = css.Substring(start, i - start).Trim(); if (s.Length > 0) parts.Add(prefix + One(s)); start = i + 1; }
			}
			return string.Join(" | ", parts);
		}

		static string One(string s)
		{
			var sb = new StringBuilder();
			int i = 0;
			while (i < s.Length)
			{
				bool ws = false;
				while (i < s.Length && char.IsWhiteSpace(s[i])) { i++; ws = true; }
				if (i < s.Length && s[i] == '>') { i++; while (i < s.Length && char.IsWhiteSpace(s[i])) i++; sb.Append('/'); }
				else if (ws && sb.Length > 0) sb.Append("//");
				if (i >= s.Length) break;
				int at = i;
				string tag = "*";
				if (s[i] == '*') i++; else if (Ident(s, ref i) is var t && t.Length > 0) tag = t.ToLowerInvariant();
				sb.Append(tag);
				while (i < s.Length && "#.[:".IndexOf(s[i]) >= 0)
				{
					char k = s[i++];
					if (k == '#') sb.Append("[@id=").Append(Lit(Ident(s, ref i))).Append(']');
					else if (k == '.') sb.Append("[contains(concat(' ',normalize-space(@class),' '),").Append(Lit(" " + Ident(s, ref i) + " ")).Append(")]");
					else if (k == '[') sb.Append('[').Append(Attr(s, ref i)).Append(']');
					else
					{
						var p = Ident(s, ref i);
						string arg = null;
						if (i < s.Length && s[i] == '(') { int e = s.IndexOf(')', i); arg = s.Substring(i + 1, e - i - 1).Trim(); i = e + 1; }
						sb.Append(p == "first-child" ? "[not(preceding-sibling::*)]" : p == "last-child" ? "[not(following-sibling::*)]"
							: p == "nth-child" ? "[count(preceding-sibling::*)=" + (int.Parse(arg) - 1) + "]" : throw new NotSupportedException(":" + p));
					}
				}
				if (i == at) throw new NotSupportedException("CSS selector: " + s);
			}
			return sb.ToString();
		}

		static string Attr(string s, ref int i)
		{
			int e = s.IndexOf(']', i);
			var body = s.Substring(i, e - i);
			i = e + 1;
			int eq = body.IndexOf('=');
			if (eq < 0) return "@" + body.Trim();
			char op = eq > 0 && "^$*~".IndexOf(body[eq - 1]) >= 0 ? body[eq - 1] : '=';
			var name = "@" + body.Substring(0, op == '=' ? eq : eq - 1).Trim();
			var v = body.Substring(eq + 1).Trim();
			if (v.Length > 1 && (v[0] == '"' || v[0] == '\'') && v[v.Length - 1] == v[0]) v = v.Substring(1, v.Length - 2);
			switch (op)
			{
				case '^': return "starts-with(" + name + "," + Lit(v) + ")";
				case '$': return "substring(" + name + ",string-length(" + name + ")-" + (v.Length - 1) + ")=" + Lit(v);
				case '*': return "contains(" + name + "," + Lit(v) + ")";
				case '~': return "contains(concat(' ',normalize-space(" + name + "),' ')," + Lit(" " + v + " ") + ")";
				default: return name + "=" + Lit(v);
			}
		}

		static string Ident(string s, ref int i)
		{
			int b = i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '_')) i++;
			return s.Substring(b, i - b);
		}

		static string Lit(string v) { return v.IndexOf('\'') < 0 ? "'" + v + "'" : "\"" + v + "\""; }
	}
}
