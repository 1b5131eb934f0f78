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
		/// <summary>A new browser page of the configured engine.</summary>
		public static IBrowserPage CreateControl()
		{
			switch (ClientStatic.GetBrowserType())
			{
				case 1:
					return new BrowserPageAx();
				case 3:
					return new BrowserPageAwe();
				case 4:
					return new BrowserPageCef();
				case 2:
				default:
					return new BrowserPageNET();
			}
		}

		/// <summary>A new browser tab (a page with its caption bar) of the configured engine.</summary>
		public static IBackBrowserControl CreateBackControl()
		{
			switch (ClientStatic.GetBrowserType())
			{
				case 1:
					return new BackBrowserControlAx();
				case 3:
					return new BackBrowserControlAwe();
				case 4:
					return new BackBrowserControlCef();
				case 2:
				default:
					return new BackBrowserControlNET();
			}
		}
	}
}
