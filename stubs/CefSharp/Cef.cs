// Stand-in for CefSharp (the Chromium browser engine the client embeds; not served by the package
// registry here): the call the client's start makes. No browser engine runs in this build, so there
// is nothing to shut down.
namespace CefSharp
{
	public static class Cef
	{
		/// <summary>Shuts the browser engine down when the client ends.</summary>
		public static void Shutdown()
		{
		}
	}
}
