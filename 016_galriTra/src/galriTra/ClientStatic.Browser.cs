using System;
using System.Diagnostics;
using lanvaria.Classes;
using lanvaria.Objects;

namespace galriTra
{
	public static partial class ClientStatic
	{
		/// <summary>
		/// The engine of the client's browser pages, from the client's config (BrowserType):
		/// 1 the IE ActiveX, 2 the .NET WebBrowser (the default), 3 Awesomium, 4 CEF.
		/// </summary>
		public static int GetBrowserType()
		{
			return Utils.IsNullInt(AppConfiguration.AppSettings["BrowserType"], 2);
		}

		/// <summary>The number of CEF browser controls alive (each page counts itself in and out).</summary>
		public static int BrowserCount { get; set; }

		/// <summary>Opens the address in the user's default web browser.</summary>
		public static void BrowseWeb(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception ex)
			{
				Log(ex);
			}
		}
	}
}
