using System;
using CefSharp;

namespace galriTra.WebFormDesignerCef 
{
	public class CefFocusChangedEventArgs : EventArgs
	{
		public CefFocusChangedEventArgs(){}
	}

	/// <summary>
	/// Interface to implement to handle the cef focus change events.
	/// </summary>
	public class CefFocusHandler : IFocusHandler
	{
		/// <summary>
		/// Occurs when the browser component requests focus (except for the very first request).
		/// </summary>
		public event EventHandler<CefFocusChangedEventArgs> CefFocusChanged;

		/// <summary>
		/// Called when the <see cref="IWebBrowser" /> component recieves focus
		/// </summary>
		/// <param name="chromiumWebBrowser">The webbrowser.</param>
		/// <param name="browser">The browser process of the event.</param>
		public void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
		}

		/// <summary>
		/// Called when the browser component is requesting focus.
		/// </summary>
		/// <param name="chromiumWebBrowser">The webbrowser.</param>
		/// <param name="browser">The browser process of the event.</param>
		/// <param name="source">The source of focus.
		/// High-level OS window change (e.g. desktop switching).
		/// Top-level browser window change.
		/// Browser window element change.</param>
		/// <returns>Return true to cancel the focus change or false
		/// to allow the focus change to proceed.</returns>
		private bool m_first = true;
		/// <summary>
		/// Every focus request is cancelled by returning true; only the first one passes without
		/// raising CefFocusChanged, so subscribers hear about the second and later requests.
		/// </summary>
		public bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source)
		{
            // m_first is per handler instance, so a new handler skips its own first request again.
            if (m_first)
            {
                m_first = false;
                return true;
            }

			// The event is raised before true is returned, so subscribers run while the browser's
			// own focus change is being refused.
			if( CefFocusChanged != null )
			{
				CefFocusChanged(this, new CefFocusChangedEventArgs());
			}

			return true;
		}

		/// <summary>
		/// The browser component is requesting focus.
		/// OnTakeFocus will be called
		/// during tab traversal of the <see cref="IWebBrowser"/> object.
		/// </summary>
		/// <param name="chromiumWebBrowser">The webbrowser.</param>
		/// <param name="browser">The browser process of the event.</param>
		/// <param name="next">Indicates whether the focus is moving forwards or backwards.
		/// Value is true if the focus is the form the first component or
		/// false if the focus is from the last component.</param>
		public void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next)
		{
		
		}
	}
}
