// Stand-in for the MSHTML interop (Microsoft.mshtml.dll, Internet Explorer's document object model,
// which no package registry serves and which Mono lacks): only the types and members the client's
// browser code and the IE web form designer (030) name. The .NET browser page's document event sink
// (010 BrowserPage.cs) implements the event interface. A document (HTMLDocumentClass) is the tree of a
// page's elements as its written HTML gives them (HTMLDocument.cs): nothing is drawn, no script runs,
// an element's click() raises the document's onclick for it and does nothing else. Its COM connection
// point of HTMLDocumentEvents2 calls the sinks advised on it on a click and on a right-click.
namespace mshtml
{
	/// <summary>An event of an HTML document (IE's event object).</summary>
	public interface IHTMLEventObj
	{
		IHTMLElement srcElement { get; }
		bool cancelBubble { get; set; }
	}

	/// <summary>The sink interface of an HTML document's events (those the stand-in raises: a click, a right-click).</summary>
	public interface HTMLDocumentEvents2
	{
		bool onclick(IHTMLEventObj pEvtObj);
		bool oncontextmenu(IHTMLEventObj pEvtObj);
	}

	/// <summary>The document's events as .NET events (the interop's event interface).</summary>
	public delegate bool HTMLDocumentEvents2_onclickEventHandler(IHTMLEventObj pEvtObj);

	public interface HTMLDocumentEvents2_Event
	{
		event HTMLDocumentEvents2_onclickEventHandler onclick;
	}

	/// <summary>The sink interface of a page window's events.</summary>
	public interface HTMLWindowEvents2
	{
		void onload(IHTMLEventObj pEvtObj);
		void onunload(IHTMLEventObj pEvtObj);
		bool onhelp(IHTMLEventObj pEvtObj);
		void onfocus(IHTMLEventObj pEvtObj);
		void onblur(IHTMLEventObj pEvtObj);
		void onerror(string description, string url, int line);
		void onresize(IHTMLEventObj pEvtObj);
		void onscroll(IHTMLEventObj pEvtObj);
		void onbeforeunload(IHTMLEventObj pEvtObj);
		void onbeforeprint(IHTMLEventObj pEvtObj);
		void onafterprint(IHTMLEventObj pEvtObj);
	}

	public interface IHTMLDocument2
	{
		void write(params object[] psarray);
		void close();
	}

	public interface IHTMLDocument3
	{
		IHTMLElement getElementById(string v);
	}

	public interface IHTMLElement
	{
		string id { get; set; }
		string tagName { get; }
		IHTMLElement parentElement { get; }
		string innerText { get; set; }
		IHTMLStyle style { get; }
		void click();
	}

	public interface IHTMLStyle
	{
		string borderStyle { get; set; }
		string borderWidth { get; set; }
		string borderColor { get; set; }
		object backgroundColor { get; set; }
	}

	public interface IHTMLInputElement
	{
		string type { get; set; }
		string value { get; set; }
		bool @checked { get; set; }
	}

	public interface IHTMLTextAreaElement
	{
		string value { get; set; }
	}

	public interface IHTMLAnchorElement
	{
		string href { get; set; }
	}

	public interface IHTMLSelectElement
	{
	}

	public interface IHTMLElementCollection : System.Collections.IEnumerable
	{
	}

	public interface IHTMLTable
	{
		IHTMLElementCollection rows { get; }
	}

	public interface IHTMLTableRow
	{
		IHTMLElementCollection cells { get; }
	}

	public interface IHTMLTableCell
	{
	}
}
