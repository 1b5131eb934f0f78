// Stand-in for CefSharp.WinForms (the Chromium browser control the client embeds; not served by the package
// registry here). A renderer: it keeps the address and the history, fetches the page text itself (http(s)://
// with the request handlers' headers, file:// or a local path, a data: URL's own text; about:blank is empty), and raises the events
// the client waits for on a worker thread, as Chromium raises them on its own: initialized, loading state,
// frame load start and end, address, title, load error. It draws nothing and runs no script engine: the
// plainest scripts a host runs in the page are answered from the page's elements (PageScript.cs), any other
// answers undefined. Objects bound for scripts are only kept (a host may call them as the page would).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control, IWebBrowser
	{
		private readonly object m_Lock = new object();
		private readonly List<string> m_History = new List<string>();
		private readonly Dictionary<string, object> m_Bound = new Dictionary<string, object>();
		private int m_HistoryIndex = -1;
		private int m_Generation;
		private readonly Engine m_Engine;
		private PageDocument m_Page;

		public ChromiumWebBrowser(string address)
		{
			Address = address;
			m_Engine = new Engine(this);
		}

		public string Address { get; private set; }
		public string Title { get; private set; }
		public bool IsLoading { get; private set; }
		public bool IsBrowserInitialized { get; private set; }
		public bool CanGoBack { get { lock (m_Lock) return m_HistoryIndex > 0; } }
		public bool CanGoForward { get { lock (m_Lock) return m_HistoryIndex >= 0 && m_HistoryIndex < m_History.Count - 1; } }
		/// <summary>The text of the page shown (what the engine fetched).</summary>
		public string PageText { get; private set; }
		public double ZoomLevel { get; private set; }

		public IDownloadHandler DownloadHandler { get; set; }
		public IContextMenuHandler MenuHandler { get; set; }
		public ILifeSpanHandler LifeSpanHandler { get; set; }
		public IRequestHandler RequestHandler { get; set; }
		public IFocusHandler FocusHandler { get; set; }

		public event EventHandler IsBrowserInitializedChanged;
		public event EventHandler<AddressChangedEventArgs> AddressChanged;
		public event EventHandler<TitleChangedEventArgs> TitleChanged;
		public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
		public event EventHandler<LoadErrorEventArgs> LoadError;
		public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

		public IBrowser GetBrowser()
		{
			return m_Engine;
		}

		/// <summary>Keeps an object bound for the page's scripts (no script runs here).</summary>
		public void RegisterJsObject(string name, object objectToBind, object options = null)
		{
			m_Bound[name] = objectToBind;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (IsBrowserInitialized) return;
			ThreadPool.QueueUserWorkItem(delegate
			{
				// The address it was made with loads first; a Load on the event comes after it.
				IsBrowserInitialized = true;
				LifeSpanHandler?.OnAfterCreated(this, m_Engine);
				Go(Address, true);
				IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		/// <summary>Before the browser is made, the address it starts with; after, a load (the address changes as it starts).</summary>
		public void Load(string url)
		{
			if (!IsBrowserInitialized) { Address = url; return; }
			ThreadPool.QueueUserWorkItem(delegate { Go(url, true); });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && IsBrowserInitialized && LifeSpanHandler != null) LifeSpanHandler.OnBeforeClose(this, m_Engine);
			Interlocked.Increment(ref m_Generation);
			base.Dispose(disposing);
		}

		/// <summary>Loads the address on this (worker) thread, raising the events as Chromium does.</summary>
		private void Go(string url, bool newEntry)
		{
			int gen = Interlocked.Increment(ref m_Generation);
			Request request = new Request { Url = url, Method = "GET" };
			if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, m_Engine, m_Engine, request, false, false)) return;
			lock (m_Lock)
			{
				if (newEntry)
				{
					if (m_HistoryIndex < m_History.Count - 1) m_History.RemoveRange(m_HistoryIndex + 1, m_History.Count - m_HistoryIndex - 1);
					m_History.Add(url);
					m_HistoryIndex = m_History.Count - 1;
				}
			}
			IsLoading = true;
			Address = url;
			LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(m_Engine, CanGoBack, CanGoForward, true));
			AddressChanged?.Invoke(this, new AddressChangedEventArgs(m_Engine, url));
			FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(m_Engine, m_Engine));
			string text = null;
			CefErrorCode error = CefErrorCode.None;
			string errorText = "";
			int status = 200;
			try
			{
				text = Fetch(request, ref status);
				if (text == null) { error = CefErrorCode.UnknownUrlScheme; errorText = "ERR_UNKNOWN_URL_SCHEME"; }
			}
			catch (WebException ex)
			{
				error = ex.Status == WebExceptionStatus.NameResolutionFailure ? CefErrorCode.NameNotResolved : CefErrorCode.ConnectionRefused;
				errorText = ex.Message;
				if (ex.Response is HttpWebResponse)
				{
					HttpWebResponse r = (HttpWebResponse)ex.Response;
					status = (int)r.StatusCode;
					using (StreamReader sr = new StreamReader(r.GetResponseStream())) text = sr.ReadToEnd();
					error = CefErrorCode.None;
				}
			}
			catch (Exception ex)
			{
				error = ex is FileNotFoundException || ex is DirectoryNotFoundException ? CefErrorCode.FileNotFound : CefErrorCode.Failed;
				errorText = ex.Message;
			}
			if (gen != m_Generation) return;
			if (error != CefErrorCode.None)
			{
				IsLoading = false;
				LoadError?.Invoke(this, new LoadErrorEventArgs(m_Engine, m_Engine, error, errorText, url));
			}
			else
			{
				PageText = text;
				m_Page = new PageDocument(text);
				Match m = Regex.Match(text, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				Title = m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : url;
				TitleChanged?.Invoke(this, new TitleChangedEventArgs(Title));
				IsLoading = false;
				FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(m_Engine, m_Engine, status));
			}
			LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(m_Engine, CanGoBack, CanGoForward, false));
		}

		/// <summary>The page's text: null for a scheme the engine does not load itself (mailto: and the like).</summary>
		private string Fetch(Request request, ref int status)
		{
			string url = request.Url ?? "";
			if (url == "" || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return "";
			if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
			{
				// The page is the URL's own text after the comma, base64 or %-escaped (read as UTF-8).
				int comma = url.IndexOf(',');
				string body = url.Substring(comma + 1);
				return url.Substring(0, comma).EndsWith(";base64", StringComparison.OrdinalIgnoreCase) ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : Uri.UnescapeDataString(body);
			}
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return File.ReadAllText(new Uri(url).LocalPath);
			if (Path.IsPathRooted(url) && File.Exists(url)) return File.ReadAllText(url);
			if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
			if (RequestHandler != null)
			{
				bool disable = false;
				IResourceRequestHandler rh = RequestHandler.GetResourceRequestHandler(this, m_Engine, m_Engine, request, true, false, "", ref disable);
				if (rh != null && rh.OnBeforeResourceLoad(this, m_Engine, m_Engine, request, null) == CefReturnValue.Cancel) return "";
			}
			HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
			web.Method = request.Method;
			foreach (string name in request.Headers.AllKeys)
			{
				if (string.Equals(name, "User-Agent", StringComparison.OrdinalIgnoreCase)) web.UserAgent = request.Headers[name];
				else web.Headers[name] = request.Headers[name];
			}
			using (HttpWebResponse r = (HttpWebResponse)web.GetResponse())
			using (StreamReader sr = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
			{
				status = (int)r.StatusCode;
				return sr.ReadToEnd();
			}
		}

		private void Move(int step)
		{
			string url;
			lock (m_Lock)
			{
				int i = m_HistoryIndex + step;
				if (i < 0 || i >= m_History.Count) return;
				m_HistoryIndex = i;
				url = m_History[i];
			}
			ThreadPool.QueueUserWorkItem(delegate { Go(url, false); });
		}

		private class Request : IRequest
		{
			public string Url { get; set; }
			public string Method { get; set; }
			public NameValueCollection Headers { get; set; } = new NameValueCollection();
			public string GetHeaderByName(string name) { return Headers[name]; }
			public void SetHeaderByName(string name, string value, bool overwrite) { if (overwrite || Headers[name] == null) Headers[name] = value; }
		}

		/// <summary>The browser, its host and its one (main) frame.</summary>
		private class Engine : IBrowser, IBrowserHost, IFrame
		{
			private readonly ChromiumWebBrowser m_Control;

			public Engine(ChromiumWebBrowser control) { m_Control = control; }

			public bool IsLoading { get { return m_Control.IsLoading; } }
			public bool CanGoBack { get { return m_Control.CanGoBack; } }
			public bool CanGoForward { get { return m_Control.CanGoForward; } }
			public IFrame MainFrame { get { return this; } }
			public IFrame FocusedFrame { get { return this; } }
			public bool HasDocument { get { return m_Control.PageText != null; } }
			public void GoBack() { m_Control.Move(-1); }
			public void GoForward() { m_Control.Move(1); }
			public void Reload(bool ignoreCache) { string url = m_Control.Address; ThreadPool.QueueUserWorkItem(delegate { m_Control.Go(url, false); }); }
			public void StopLoad() { Interlocked.Increment(ref m_Control.m_Generation); m_Control.IsLoading = false; }
			public IBrowserHost GetHost() { return this; }
			public void SetZoomLevel(double zoomLevel) { m_Control.ZoomLevel = zoomLevel; }

			public bool IsMain { get { return true; } }
			public string Url { get { return m_Control.Address; } }
			public IBrowser Browser { get { return this; } }
			public void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine) { EvaluateScriptAsync(code, scriptUrl, startLine, null); }
			public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl, int startLine, TimeSpan? timeout)
			{
				PageDocument page = m_Control.m_Page;
				object result;
				try
				{
					if (page == null || !page.Evaluate(script, out result))
						return Task.FromResult(new JavascriptResponse { Success = true, Result = null });
				}
				catch (Exception ex)
				{
					return Task.FromResult(new JavascriptResponse { Success = false, Message = "Uncaught TypeError: " + ex.Message });
				}
				return Task.FromResult(new JavascriptResponse { Success = true, Result = result });
			}
			public Task<string> GetSourceAsync() { return Task.FromResult(m_Control.PageText ?? string.Empty); }
		}
	}
}
