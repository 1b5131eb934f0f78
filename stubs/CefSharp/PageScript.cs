// Part of the CefSharp stand-in (see ChromiumWebBrowser.cs): no script engine, but the page's elements as the
// fetched HTML gives them (tag, attributes, text, a select's options) and the answers to the plainest scripts a
// host runs in a page: statements `document.getElementById('id').member` and `... .member = value` (a string,
// number, true or false), one a line or separated by ';'. The members: tagName, id, name, type, value,
// title, className, innerText, src, href, disabled, checked, defaultChecked, selectedIndex, options.length,
// style.<name>, getAttribute('a'), setAttribute('a', 'v'), focus(). A script's answer is its last statement's
// value; an element that is not there is null; a script of any other shape (var, if, for, functions…) runs
// nothing and answers undefined (null). What a script sets is kept on the element and read back; the page's
// text is not rewritten.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace CefSharp.WinForms
{
	internal class PageDocument
	{
		private class Element
		{
			public string Tag;
			public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
			public readonly Dictionary<string, string> Style = new Dictionary<string, string>();
			public string Text = "";
			public readonly List<string[]> Options = new List<string[]>();
			public int SelectedIndex = -1;
		}

		private readonly List<Element> m_Elements = new List<Element>();
		private static readonly Regex s_Tag = new Regex("<(/?)([a-zA-Z][\\w-]*)((?:\"[^\"]*\"|'[^']*'|[^'\">])*)>", RegexOptions.Singleline);
		private static readonly Regex s_Attr = new Regex("([^\\s=/]+)(?:\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+)))?", RegexOptions.Singleline);
		private static readonly Regex s_Statement = new Regex(
			"^document\\.getElementById\\('((?:[^'\\\\]|\\\\.)*)'\\)((?:\\.[A-Za-z]+)+)(?:\\('((?:[^'\\\\]|\\\\.)*)'(?:\\s*,\\s*'((?:[^'\\\\]|\\\\.)*)')?\\)|\\(\\))?(?:\\s*=\\s*(.+))?$",
			RegexOptions.Singleline);

		public PageDocument(string html)
		{
			html = html ?? "";
			Element select = null;
			foreach (Match m in s_Tag.Matches(html))
			{
				string tag = m.Groups[2].Value.ToLowerInvariant();
				if (m.Groups[1].Value == "/")
				{
					if (tag == "select") select = null;
					continue;
				}
				Element e = new Element { Tag = tag };
				foreach (Match a in s_Attr.Matches(m.Groups[3].Value))
				{
					string value = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Success ? a.Groups[4].Value : "";
					e.Attributes[a.Groups[1].Value] = WebUtility.HtmlDecode(value);
				}
				int end = html.IndexOf("</" + tag, m.Index + m.Length, StringComparison.OrdinalIgnoreCase);
				if (end >= 0) e.Text = WebUtility.HtmlDecode(Regex.Replace(html.Substring(m.Index + m.Length, end - m.Index - m.Length), "<[^>]*>", "")).Trim();
				if (tag == "select") select = e;
				else if (tag == "option" && select != null)
				{
					string v;
					select.Options.Add(new string[] { e.Attributes.TryGetValue("value", out v) ? v : e.Text, e.Text });
					if (e.Attributes.ContainsKey("selected") || select.SelectedIndex < 0) select.SelectedIndex = select.Options.Count - 1;
				}
				m_Elements.Add(e);
			}
		}

		/// <summary>The script's answer (null: undefined), or false when the script is of a shape not run here.</summary>
		public bool Evaluate(string script, out object result)
		{
			result = null;
			List<string> statements = Statements(script ?? "");
			List<Match> matches = new List<Match>();
			foreach (string s in statements)
			{
				Match m = s_Statement.Match(s);
				if (!m.Success) return false;
				matches.Add(m);
			}
			lock (m_Elements)
				foreach (Match m in matches) result = Run(m);
			return true;
		}

		/// <summary>The script's statements: split at line ends and at ';' outside quoted strings.</summary>
		private static List<string> Statements(string script)
		{
			List<string> list = new List<string>();
			int start = 0;
			char quote = '\0';
			for (int i = 0; i <= script.Length; i++)
			{
				char c = i < script.Length ? script[i] : '\n';
				if (quote != '\0')
				{
					if (c == '\\') i++;
					else if (c == quote) quote = '\0';
					continue;
				}
				if (c == '\'' || c == '"') quote = c;
				else if (c == ';' || c == '\r' || c == '\n')
				{
					string st = script.Substring(start, i - start).Trim();
					if (st != "") list.Add(st);
					start = i + 1;
				}
			}
			return list;
		}

		private object Run(Match m)
		{
			Element e = ById(Unescape(m.Groups[1].Value));
			string[] path = m.Groups[2].Value.TrimStart('.').Split('.');
			bool call = m.Groups[3].Success || m.Value.Contains("()");
			bool set = m.Groups[5].Success;
			if (e == null)
			{
				if (path.Length == 0 || path[0] == "") return null;
				throw new InvalidOperationException("Cannot read properties of null");
			}
			string member = path[path.Length - 1];
			if (call)
			{
				switch (member)
				{
					case "getAttribute":
						string v;
						return e.Attributes.TryGetValue(Unescape(m.Groups[3].Value), out v) ? v : null;
					case "setAttribute":
						e.Attributes[Unescape(m.Groups[3].Value)] = Unescape(m.Groups[4].Value);
						return null;
					default:
						return null;
				}
			}
			object value = set ? Literal(m.Groups[5].Value.Trim()) : null;
			if (path.Length == 2 && path[0] == "style")
			{
				if (set) e.Style[member] = Convert.ToString(value, CultureInfo.InvariantCulture);
				string s;
				return e.Style.TryGetValue(member, out s) ? s : "";
			}
			if (path.Length == 2 && path[0] == "options" && member == "length")
			{
				if (set)
				{
					int n = Convert.ToInt32(value, CultureInfo.InvariantCulture);
					while (e.Options.Count > n) e.Options.RemoveAt(e.Options.Count - 1);
					while (e.Options.Count < n) e.Options.Add(new string[] { "", "" });
					if (e.SelectedIndex >= n) e.SelectedIndex = n - 1;
				}
				return e.Options.Count;
			}
			if (path.Length != 1) return null;
			if (set)
			{
				if (member == "selectedIndex") e.SelectedIndex = Convert.ToInt32(value, CultureInfo.InvariantCulture);
				else if (member == "value" && e.Tag == "select") e.SelectedIndex = e.Options.FindIndex(o => o[0] == Convert.ToString(value));
				else e.Properties[member] = value;
				return value;
			}
			object p;
			if (e.Properties.TryGetValue(member, out p)) return p;
			return Property(e, member);
		}

		private static object Property(Element e, string member)
		{
			string a;
			switch (member)
			{
				case "tagName": return e.Tag.ToUpperInvariant();
				case "id": case "name": case "title": case "src": case "href":
					return e.Attributes.TryGetValue(member, out a) ? a : "";
				case "className": return e.Attributes.TryGetValue("class", out a) ? a : "";
				case "innerText": return e.Text;
				case "type":
					if (e.Tag == "input") return e.Attributes.TryGetValue("type", out a) ? a.ToLowerInvariant() : "text";
					if (e.Tag == "select") return e.Attributes.ContainsKey("multiple") ? "select-multiple" : "select-one";
					if (e.Tag == "textarea") return "textarea";
					if (e.Tag == "button") return e.Attributes.TryGetValue("type", out a) ? a.ToLowerInvariant() : "submit";
					return null;
				case "value":
					if (e.Tag == "textarea") return e.Text;
					if (e.Tag == "select") return e.SelectedIndex >= 0 && e.SelectedIndex < e.Options.Count ? e.Options[e.SelectedIndex][0] : "";
					if (e.Tag == "input" || e.Tag == "option" || e.Tag == "button")
						return e.Attributes.TryGetValue("value", out a) ? a : (e.Tag == "option" ? e.Text : "");
					return null;
				case "disabled": return e.Attributes.ContainsKey("disabled");
				case "checked": case "defaultChecked": return e.Attributes.ContainsKey("checked");
				case "selectedIndex": return e.SelectedIndex;
				default: return null;
			}
		}

		private Element ById(string id)
		{
			foreach (Element e in m_Elements)
			{
				object p;
				string a;
				string eid = e.Properties.TryGetValue("id", out p) ? Convert.ToString(p) : e.Attributes.TryGetValue("id", out a) ? a : null;
				if (eid == id) return e;
			}
			return null;
		}

		private static object Literal(string text)
		{
			if (text == "true") return true;
			if (text == "false") return false;
			if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'') return Unescape(text.Substring(1, text.Length - 2));
			double d;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d == Math.Floor(d) && Math.Abs(d) < int.MaxValue ? (object)(int)d : d;
			return null;
		}

		private static string Unescape(string s)
		{
			return Regex.Replace(s ?? "", "\\\\(u[0-9a-fA-F]{4}|.)", m =>
			{
				string c = m.Groups[1].Value;
				if (c.Length == 5) return ((char)Convert.ToInt32(c.Substring(1), 16)).ToString();
				switch (c) { case "r": return "\r"; case "n": return "\n"; default: return c; }
			});
		}
	}
}
