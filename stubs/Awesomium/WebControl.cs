// Stand-in for Awesomium (Awesomium.Core and Awesomium.Windows.Forms: a Chromium-based web view for Windows,
// not served by the package registry here). A renderer: the WebControl keeps its Source and its history,
// fetches the page text itself (http(s)://, file:// or a local path; about:blank is empty) and raises the
// events the client waits for on a worker thread, as the engine raises them: loading frame, address, frame
// complete or failed, document ready. It draws nothing; other events (login, crash, certificate, popups,
// context menu) are declared for the client's handlers and not raised, as no page asks for them here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Awesomium.Core
{
	public delegate void UrlEventHandler(object sender, UrlEventArgs e);
	public delegate void FrameEventHandler(object sender, FrameEventArgs e);
	public delegate void LoadingFrameEventHandler(object sender, LoadingFrameEventArgs e);
	public delegate void LoadingFrameFailedEventHandler(object sender, LoadingFrameFailedEventArgs e);
	public delegate void LoginRequestEventHandler(object sender, LoginRequestEventArgs e);
	public delegate void CrashedEventHandler(object sender, CrashedEventArgs e);
	public delegate void CertificateErrorEventHandler(object sender, CertificateErrorEventArgs e);
	public delegate void WindowCloseEventHandler(object sender, WindowCloseEventArgs e);
	public delegate void ShowCreatedWebViewEventHandler(object sender, ShowCreatedWebViewEventArgs e);
	public delegate void ShowContextMenuEventHandler(object sender, ContextMenuEventArgs e);

	public class UrlEventArgs : EventArgs
	{
		public UrlEventArgs(Uri url) { Url = url; }
		public Uri Url { get; private set; }
	}

	public class FrameEventArgs : UrlEventArgs
	{
		public FrameEventArgs(Uri url, bool isMainFrame) : base(url) { IsMainFrame = isMainFrame; }
		public bool IsMainFrame { get; private set; }
	}

	public class LoadingFrameEventArgs : FrameEventArgs
	{
		public LoadingFrameEventArgs(Uri url, bool isMainFrame) : base(url, isMainFrame) { }
	}

	public class LoadingFrameFailedEventArgs : FrameEventArgs
	{
		public LoadingFrameFailedEventArgs(Uri url, bool isMainFrame, int errorCode, string errorDescription) : base(url, isMainFrame)
		{
			ErrorCode = errorCode;
			ErrorDescription = errorDescription;
		}
		public int ErrorCode { get; private set; }
		public string ErrorDescription { get; private set; }
	}

	public enum EventHandling
	{
		Default,
		Manual,
		Modal,
	}

	public class AuthInfo
	{
		public string Host { get; set; }
		public int Port { get; set; }
		public string Realm { get; set; }
	}

	public class LoginRequestEventArgs : EventArgs
	{
		public AuthInfo Info { get; set; }
		public EventHandling Handled { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool Cancel { get; set; }
	}

	public class CrashedEventArgs : EventArgs
	{
	}

	public class CertificateErrorEventArgs : EventArgs
	{
	}

	public class WindowCloseEventArgs : EventArgs
	{
	}

	public class ShowCreatedWebViewEventArgs : EventArgs
	{
		public Uri OpenerURL { get; set; }
		public Uri TargetURL { get; set; }
		public bool Cancel { get; set; }
	}

	public class ContextMenuEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}
}

namespace Awesomium.Windows.Forms
{
	using Awesomium.Core;

	public class WebControl : Control
	{
		private readonly object m_Lock = new object();
		private readonly List<Uri> m_History = new List<Uri>();
		private int m_HistoryIndex = -1;
		private int m_Generation;
		private Uri m_Source = new Uri("about:blank");

		public WebControl()
		{
		}

		public WebControl(IContainer container) : this()
		{
			if (container != null) container.Add(this);
		}

		public BorderStyle BorderStyle { get; set; }
		public int Zoom { get; set; } = 100;
		public bool IsLoading { get; private set; }
		public bool IsNavigating { get; private set; }
		/// <summary>The link under the mouse: none, as nothing is drawn.</summary>
		public Uri TargetURL { get; private set; } = new Uri("about:blank");
		public bool HasTargetURL { get { return false; } }
		/// <summary>The text of the page shown (what the engine fetched).</summary>
		public string PageText { get; private set; }

		public event UrlEventHandler AddressChanged;
		public event UrlEventHandler TargetURLChanged;
		public event UrlEventHandler DocumentReady;
		public event LoadingFrameEventHandler LoadingFrame;
		public event FrameEventHandler LoadingFrameComplete;
		public event LoadingFrameFailedEventHandler LoadingFrameFailed;
		public event LoginRequestEventHandler LoginRequest;
		public event CrashedEventHandler Crashed;
		public event CertificateErrorEventHandler CertificateError;
		public event WindowCloseEventHandler WindowClose;
		public event ShowCreatedWebViewEventHandler ShowCreatedWebView;
		public event ShowContextMenuEventHandler ShowContextMenu;

		/// <summary>The address shown; setting it loads it.</summary>
		public Uri Source
		{
			get { return m_Source; }
			set
			{
				m_Source = value;
				ThreadPool.QueueUserWorkItem(delegate { Go(value, true); });
			}
		}

		public bool CanGoBack() { lock (m_Lock) return m_HistoryIndex > 0; }
		public bool CanGoForward() { lock (m_Lock) return m_HistoryIndex >= 0 && m_HistoryIndex < m_History.Count - 1; }
		public void GoBack() { Move(-1); }
		public void GoForward() { Move(1); }
		public void Reload(bool ignoreCache) { Uri u = m_Source; ThreadPool.QueueUserWorkItem(delegate { Go(u, false); }); }
		public void Stop() { Interlocked.Increment(ref m_Generation); IsLoading = false; IsNavigating = false; }
		public void CopyLinkAddress() { if (HasTargetURL) Clipboard.SetText(TargetURL.ToString()); }

		private void Move(int step)
		{
			Uri u;
			lock (m_Lock)
			{
				int i = m_HistoryIndex + step;
				if (i < 0 || i >= m_History.Count) return;
				m_HistoryIndex = i;
				u = m_History[i];
			}
			ThreadPool.QueueUserWorkItem(delegate { Go(u, false); });
		}

		private void Go(Uri url, bool newEntry)
		{
			int gen = Interlocked.Increment(ref m_Generation);
			lock (m_Lock)
			{
				if (newEntry)
				{
					if (m_HistoryIndex < m_History.Count - 1) m_History.RemoveRange(m_HistoryIndex + 1, m_History.Count - m_HistoryIndex - 1);
					m_History.Add(url);
					m_HistoryIndex = m_History.Count - 1;
				}
			}
			m_Source = url;
			IsNavigating = IsLoading = true;
			LoadingFrame?.Invoke(this, new LoadingFrameEventArgs(url, true));
			if (gen != m_Generation) return;
			AddressChanged?.Invoke(this, new UrlEventArgs(url));
			string text;
			try
			{
				text = Fetch(url);
			}
			catch (Exception ex)
			{
				if (gen != m_Generation) return;
				IsNavigating = IsLoading = false;
				LoadingFrameFailed?.Invoke(this, new LoadingFrameFailedEventArgs(url, true, -2, ex.Message));
				return;
			}
			if (gen != m_Generation) return;
			PageText = text;
			IsNavigating = IsLoading = false;
			DocumentReady?.Invoke(this, new UrlEventArgs(url));
			LoadingFrameComplete?.Invoke(this, new FrameEventArgs(url, true));
		}

		private static string Fetch(Uri url)
		{
			if (url.Scheme == "about") return "";
			if (url.IsFile) return File.ReadAllText(url.LocalPath);
			if (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps) throw new NotSupportedException("unknown scheme " + url.Scheme);
			using (WebClient wc = new WebClient())
			{
				wc.Encoding = Encoding.UTF8;
				return wc.DownloadString(url);
			}
		}
	}
}
