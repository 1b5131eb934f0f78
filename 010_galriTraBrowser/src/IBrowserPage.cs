namespace galriTra.Browser
{
	/// <summary>
	/// A browser page of the client, whatever engine draws it (IE ActiveX, the .NET WebBrowser,
	/// Awesomium, CEF): what the screens that embed one ask of it. BrowserPage.CreateControl makes
	/// the one of the configured engine; each is also a Control.
	/// </summary>
	public interface IBrowserPage
	{
		bool NavigationSilent { get; set; }
		bool NavigationOffline { get; set; }
		/// <summary>Goes to about:blank when the page is hidden.</summary>
		bool NavigateBlankOnClientHide { get; set; }
		string LastUrlNavigated { get; }
		/// <summary>Links followed from the page open in the user's default browser.</summary>
		bool NavigateToExtDefaultBrowser { get; set; }
		string LocationURL { get; }
		bool HideContextMenu { get; set; }

		void NavigateHome();
		void NavigateAsync(string sURL, int pause);
		void NavigateAsync(string sURL, int pause, object headers);
		void NavigatePause(string sURL, int pause, object headers);
		void Navigate(string sURL);
		/// <summary>Navigates with the extra request headers given (text, "Name: value\r\n" each).</summary>
		void Navigate(string sURL, ref object oHeaders);
	}
}
