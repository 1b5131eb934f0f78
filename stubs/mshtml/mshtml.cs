// Stand-in for the MSHTML interop (Microsoft.mshtml.dll, Internet Explorer's document object model,
// which no package registry serves and which Mono lacks): only the types the client's browser code
// names. The .NET browser page's document event sink (010 BrowserPage.cs) implements the event
// interface; nothing raises its events here, as no IE document exists.
namespace mshtml
{
	/// <summary>An event of an HTML document (IE's event object).</summary>
	public interface IHTMLEventObj
	{
	}

	/// <summary>The sink interface of an HTML document's events.</summary>
	public interface HTMLDocumentEvents2
	{
	}
}
