using System.Windows.Forms;

namespace galriTra.Browser
{
	/// <summary>
	/// The factory of the client's browser pages: CreateControl makes the page of the engine the
	/// client is set to (ClientStatic.GetBrowserType: 1 the IE ActiveX, 2 the .NET WebBrowser,
	/// 3 Awesomium, 4 CEF). Its type also names the pages' designer resources.
	/// </summary>
	public class BrowserPage : UserControl
	{
		/// <summary>
		/// A new browser page of the configured engine. Only the .NET WebBrowser's page is built
		/// so far (the other engines need their outside runtimes), so every type gets it.
		/// </summary>
		public static IBrowserPage CreateControl()
		{
			switch (ClientStatic.GetBrowserType())
			{
				case 2:
				default:
					return new BrowserPageNET();
			}
		}
	}
}
