// Part of the MSHTML stand-in (see mshtml.cs): a document is the tree of the elements of the HTML written
// into it (tags, their id, class, type, value, href, checked attributes, their text); what is set on an
// element is kept on it and read back, the page's text is not rewritten. It is COM's connection point
// container of its events (the UCOMI* interfaces the browser pages cast it to): the sinks advised on
// HTMLDocumentEvents2 are called on a click and a right-click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace mshtml
{
	public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3, HTMLDocumentEvents2_Event, UCOMIConnectionPointContainer
	{
		private static readonly Regex s_Tag = new Regex("<(/?)([a-zA-Z][\\w-]*)((?:\"[^\"]*\"|'[^']*'|[^'\">])*)>|([^<]+)", RegexOptions.Singleline);
		private static readonly Regex s_Attr = new Regex("([^\\s=/]+)(?:\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+)))?", RegexOptions.Singleline);
		private static readonly string[] s_Empty = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "wbr" };
		private readonly StringBuilder m_Text = new StringBuilder();
		private readonly List<HTMLElement> m_All = new List<HTMLElement>();
		private readonly EventsPoint m_Events;

		public HTMLDocumentClass() { m_Events = new EventsPoint(this); }

		public event HTMLDocumentEvents2_onclickEventHandler onclick;

		public void write(params object[] psarray)
		{
			foreach (object o in psarray) m_Text.Append(o);
		}

		/// <summary>Ends the writing: the written text becomes the document's elements.</summary>
		public void close()
		{
			m_All.Clear();
			List<HTMLElement> open = new List<HTMLElement>();
			foreach (Match m in s_Tag.Matches(m_Text.ToString()))
			{
				HTMLElement parent = open.Count > 0 ? open[open.Count - 1] : null;
				if (m.Groups[4].Success)
				{
					if (parent != null) parent.Nodes.Add(WebUtility.HtmlDecode(m.Value));
					continue;
				}
				string tag = m.Groups[2].Value.ToLowerInvariant();
				if (m.Groups[1].Value == "/")
				{
					int i = open.FindLastIndex(e => e.Tag == tag);
					if (i >= 0) open.RemoveRange(i, open.Count - i);
					continue;
				}
				HTMLElement el = HTMLElement.Create(this, tag, parent);
				foreach (Match a in s_Attr.Matches(m.Groups[3].Value))
				{
					string value = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
					el.Attributes[a.Groups[1].Value.ToLowerInvariant()] = WebUtility.HtmlDecode(value);
				}
				if (parent != null) parent.Nodes.Add(el);
				m_All.Add(el);
				if (Array.IndexOf(s_Empty, tag) < 0 && !m.Groups[3].Value.TrimEnd().EndsWith("/")) open.Add(el);
			}
		}

		public IHTMLElement getElementById(string v)
		{
			return m_All.Find(e => e.id == v);
		}

		internal void Click(HTMLElement el)
		{
			EventObj e = new EventObj { srcElement = el };
			if (onclick != null) onclick(e);
			foreach (HTMLDocumentEvents2 sink in new List<HTMLDocumentEvents2>(m_Events.Sinks.Values)) sink.onclick(e);
		}

		/// <summary>A right-click in the page (on its body: nothing is drawn): false when a sink's oncontextmenu refuses the menu.</summary>
		public bool ContextMenu()
		{
			EventObj e = new EventObj { srcElement = m_All.Find(x => x.Tag == "body") };
			bool show = true;
			foreach (HTMLDocumentEvents2 sink in new List<HTMLDocumentEvents2>(m_Events.Sinks.Values)) show &= sink.oncontextmenu(e);
			return show;
		}

		/// <summary>The document's one connection point, of HTMLDocumentEvents2 (another gives COM's CONNECT_E_NOCONNECTION).</summary>
		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
		{
			if (riid != typeof(HTMLDocumentEvents2).GUID) Marshal.ThrowExceptionForHR(unchecked((int)0x80040200));
			ppCP = m_Events;
		}

		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }

		/// <summary>The sinks of the document's events, by the cookies Advise gives.</summary>
		private class EventsPoint : UCOMIConnectionPoint
		{
			public readonly Dictionary<int, HTMLDocumentEvents2> Sinks = new Dictionary<int, HTMLDocumentEvents2>();
			private readonly HTMLDocumentClass m_Doc;
			private int m_Cookie;

			public EventsPoint(HTMLDocumentClass doc) { m_Doc = doc; }
			public void GetConnectionInterface(out Guid pIID) { pIID = typeof(HTMLDocumentEvents2).GUID; }
			public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = m_Doc; }
			public void Advise(object pUnkSink, out int pdwCookie) { Sinks[pdwCookie = ++m_Cookie] = (HTMLDocumentEvents2)pUnkSink; }
			public void Unadvise(int dwCookie) { Sinks.Remove(dwCookie); }
			public void EnumConnections(out UCOMIEnumConnections ppEnum) { throw new NotImplementedException(); }
		}

		private class EventObj : IHTMLEventObj
		{
			public IHTMLElement srcElement { get; set; }
			public bool cancelBubble { get; set; }
		}
	}

	internal class HTMLElement : IHTMLElement, IHTMLStyle, IHTMLElementCollection
	{
		public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
		/// <summary>The element's content in order: texts (strings) and elements.</summary>
		public readonly List<object> Nodes = new List<object>();
		public string Tag;
		private HTMLDocumentClass m_Doc;
		private HTMLElement m_Parent;

		public static HTMLElement Create(HTMLDocumentClass doc, string tag, HTMLElement parent)
		{
			HTMLElement e;
			switch (tag)
			{
				case "input": e = new Input(); break;
				case "textarea": e = new TextArea(); break;
				case "a": e = new Anchor(); break;
				case "select": e = new Select(); break;
				case "table": e = new Table(); break;
				case "tr": e = new Row(); break;
				case "td": case "th": e = new Cell(); break;
				default: e = new HTMLElement(); break;
			}
			e.Tag = tag;
			e.m_Doc = doc;
			e.m_Parent = parent;
			return e;
		}

		protected string Attr(string name, string value)
		{
			if (value != null) Attributes[name] = value;
			string v;
			return Attributes.TryGetValue(name, out v) ? v : "";
		}

		public string id { get { return Attr("id", null); } set { Attr("id", value); } }
		public string tagName { get { return Tag.ToUpperInvariant(); } }
		public IHTMLElement parentElement { get { return m_Parent; } }
		public IHTMLStyle style { get { return this; } }
		public void click() { m_Doc.Click(this); }

		public string innerText
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (object n in Nodes) sb.Append(n is HTMLElement ? ((HTMLElement)n).innerText : n);
				return sb.ToString();
			}
			set
			{
				Nodes.Clear();
				Nodes.Add(value ?? "");
			}
		}

		public string borderStyle { get; set; }
		public string borderWidth { get; set; }
		public string borderColor { get; set; }
		public object backgroundColor { get; set; }

		/// <summary>The elements of a tag under this one (a table's rows, a row's cells).</summary>
		protected IHTMLElementCollection Descendants(params string[] tags)
		{
			HTMLElement c = new HTMLElement();
			foreach (object n in Nodes)
			{
				HTMLElement e = n as HTMLElement;
				if (e == null || e is Table) continue;
				if (Array.IndexOf(tags, e.Tag) >= 0) c.Nodes.Add(e);
				else foreach (object d in (HTMLElement)e.Descendants(tags)) c.Nodes.Add(d);
			}
			return c;
		}

		public IEnumerator GetEnumerator() { return Nodes.GetEnumerator(); }

		private class Input : HTMLElement, IHTMLInputElement
		{
			private string m_Value;
			private bool? m_Checked;
			public string type { get { string t = Attr("type", null).ToLowerInvariant(); return t == "" ? "text" : t; } set { Attr("type", value); } }
			public string value { get { return m_Value ?? Attr("value", null); } set { m_Value = value; } }
			public bool @checked { get { return m_Checked ?? Attributes.ContainsKey("checked"); } set { m_Checked = value; } }
		}

		private class TextArea : HTMLElement, IHTMLTextAreaElement
		{
			public string value { get { return innerText; } set { innerText = value; } }
		}

		private class Anchor : HTMLElement, IHTMLAnchorElement
		{
			public string href { get { return Attr("href", null); } set { Attr("href", value); } }
		}

		private class Select : HTMLElement, IHTMLSelectElement { }
		private class Table : HTMLElement, IHTMLTable { public IHTMLElementCollection rows { get { return Descendants("tr"); } } }
		private class Row : HTMLElement, IHTMLTableRow { public IHTMLElementCollection cells { get { return Descendants("td", "th"); } } }
		private class Cell : HTMLElement, IHTMLTableCell { }
	}
}
