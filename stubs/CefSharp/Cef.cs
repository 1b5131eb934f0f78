// Stand-in for CefSharp (CefSharp.Core: the Chromium browser engine the client embeds; not served by the
// package registry here): the engine's start, its settings and its shutdown, as the client's browser pages
// call them. No Chromium runs: the pages' ChromiumWebBrowser (ChromiumWebBrowser.cs) fetches the page text
// itself and draws nothing.
using System.Collections.Generic;

namespace CefSharp
{
	public static class Cef
	{
		/// <summary>Whether Initialize has run (the engine starts once a process).</summary>
		public static bool IsInitialized { get; private set; }

		/// <summary>The settings the engine was started with.</summary>
		public static CefSettings Settings { get; private set; }

		public static bool Initialize(CefSettings settings)
		{
			if (IsInitialized) return false;
			Settings = settings;
			IsInitialized = true;
			return true;
		}

		/// <summary>Shuts the browser engine down when the client ends.</summary>
		public static void Shutdown()
		{
			IsInitialized = false;
		}
	}

	/// <summary>The engine's start settings.</summary>
	public class CefSettings
	{
		public string Locale { get; set; }
		public string LocalesDirPath { get; set; }
		public string CachePath { get; set; }
		public string LogFile { get; set; }
		public LogSeverity LogSeverity { get; set; }
		public bool PersistSessionCookies { get; set; }
		public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
	}

	/// <summary>The switches handed to the engine's processes.</summary>
	public class CommandLineArgDictionary : Dictionary<string, string>
	{
		public void Add(KeyValuePair<string, string> item)
		{
			Add(item.Key, item.Value);
		}
	}

	public enum LogSeverity
	{
		Default = 0,
		Verbose = 1,
		Info = 2,
		Warning = 3,
		Error = 4,
		Fatal = 5,
		Disable = 99,
	}

	/// <summary>Process-wide switches of the library.</summary>
	public static class CefSharpSettings
	{
		/// <summary>Whether .NET objects may be bound to pages the old way (RegisterJsObject).</summary>
		public static bool LegacyJavascriptBindingEnabled { get; set; }
	}
}
