// Stand-in for CefSharp (CefSharp.dll: the contracts of the Chromium browser engine; not served by the
// package registry here): the interfaces, enums and event arguments the client's browser pages and the web
// form designer name, with only the members they call. The engine behind them is ChromiumWebBrowser.cs.
using System;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CefSharp
{
	/// <summary>A browser control as the handlers see it.</summary>
	public interface IWebBrowser : IDisposable
	{
		string Address { get; }
		bool IsLoading { get; }
		bool CanGoBack { get; }
		bool CanGoForward { get; }
		bool IsBrowserInitialized { get; }
		IDownloadHandler DownloadHandler { get; set; }
		IContextMenuHandler MenuHandler { get; set; }
		ILifeSpanHandler LifeSpanHandler { get; set; }
		IRequestHandler RequestHandler { get; set; }
		IFocusHandler FocusHandler { get; set; }
		void Load(string url);
		IBrowser GetBrowser();
	}

	/// <summary>The engine's browser behind a control.</summary>
	public interface IBrowser
	{
		bool IsLoading { get; }
		bool CanGoBack { get; }
		bool CanGoForward { get; }
		IFrame MainFrame { get; }
		IFrame FocusedFrame { get; }
		/// <summary>Whether a page (a document) is loaded.</summary>
		bool HasDocument { get; }
		void GoBack();
		void GoForward();
		void Reload(bool ignoreCache);
		void StopLoad();
		IBrowserHost GetHost();
	}

	public interface IBrowserHost
	{
		void SetZoomLevel(double zoomLevel);
	}

	/// <summary>A frame of a page.</summary>
	public interface IFrame
	{
		bool IsMain { get; }
		string Url { get; }
		IBrowser Browser { get; }
		void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine);
		Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl, int startLine, TimeSpan? timeout);
		Task<string> GetSourceAsync();
	}

	/// <summary>What a script run in a page gave back.</summary>
	public class JavascriptResponse
	{
		public bool Success { get; set; }
		public string Message { get; set; }
		public object Result { get; set; }
	}

	public interface IRequest
	{
		string Url { get; set; }
		string Method { get; set; }
		NameValueCollection Headers { get; set; }
		string GetHeaderByName(string name);
		void SetHeaderByName(string name, string value, bool overwrite);
	}

	public interface IResponse
	{
		int StatusCode { get; set; }
	}

	public interface IContextMenuHandler
	{
		void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
		bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
		void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
		bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
	}

	public interface IContextMenuParams
	{
		string LinkUrl { get; }
		string UnfilteredLinkUrl { get; }
	}

	public interface IMenuModel
	{
		bool Clear();
		bool AddItem(CefMenuCommand commandId, string label);
		bool AddSeparator();
		IMenuModel AddSubMenu(CefMenuCommand commandId, string label);
	}

	public interface IRunContextMenuCallback : IDisposable
	{
		void Cancel();
	}

	public enum CefMenuCommand
	{
		NotFound = -1,
	}

	[Flags]
	public enum CefEventFlags
	{
		None = 0,
	}

	public interface ILifeSpanHandler
	{
		bool DoClose(IWebBrowser browserControl, IBrowser browser);
		void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
		bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
			WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo,
			IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
		void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
	}

	public interface IPopupFeatures
	{
	}

	public interface IWindowInfo
	{
	}

	public interface IBrowserSettings
	{
	}

	public enum WindowOpenDisposition
	{
		Unknown = 0,
		CurrentTab = 1,
		NewForegroundTab = 3,
		NewBackgroundTab = 4,
		NewPopup = 5,
		NewWindow = 6,
	}

	public interface IRequestHandler
	{
		bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
		bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
		bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
		void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath);
		bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
		void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);
		bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
		void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser);
		IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
		bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
	}

	public interface IResourceRequestHandler
	{
		ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
		CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
		bool OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request);
		void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
		void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);
		bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
	}

	public interface ICookieAccessFilter
	{
	}

	public interface IResourceHandler
	{
	}

	public interface IResponseFilter
	{
	}

	public interface ISslInfo
	{
	}

	public interface ICallback : IDisposable
	{
		bool IsDisposed { get; }
	}

	public interface IRequestCallback : ICallback
	{
		void Continue(bool allow);
	}

	public interface IAuthCallback : ICallback
	{
		void Continue(string username, string password);
	}

	public interface ISelectClientCertificateCallback : ICallback
	{
	}

	public enum CefReturnValue
	{
		Cancel = 0,
		Continue = 1,
		ContinueAsync = 2,
	}

	public enum UrlRequestStatus
	{
		Unknown = 0,
		Success = 1,
		IoPending = 2,
		Canceled = 3,
		Failed = 4,
	}

	public enum CefTerminationStatus
	{
		AbnormalTermination = 0,
		ProcessWasKilled = 1,
		ProcessCrashed = 2,
	}

	public enum CefErrorCode
	{
		None = 0,
		Failed = -2,
		Aborted = -3,
		FileNotFound = -6,
		NameNotResolved = -105,
		ConnectionRefused = -102,
		InvalidUrl = -300,
		UnknownUrlScheme = -302,
	}

	public interface IDownloadHandler
	{
		void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
		void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
	}

	public class DownloadItem
	{
		public string Url { get; set; }
		public string SuggestedFileName { get; set; }
	}

	public interface IBeforeDownloadCallback : ICallback
	{
		void Continue(string downloadPath, bool showDialog);
	}

	public interface IDownloadItemCallback : ICallback
	{
	}

	public interface IFocusHandler
	{
		void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser);
		bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source);
		void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next);
	}

	public enum CefFocusSource
	{
		FocusSourceNavigation = 0,
		FocusSourceSystem = 1,
	}

	public class AddressChangedEventArgs : EventArgs
	{
		public AddressChangedEventArgs(IBrowser browser, string address) { Browser = browser; Address = address; }
		public IBrowser Browser { get; private set; }
		public string Address { get; private set; }
	}

	public class TitleChangedEventArgs : EventArgs
	{
		public TitleChangedEventArgs(string title) { Title = title; }
		public string Title { get; private set; }
	}

	public class FrameLoadStartEventArgs : EventArgs
	{
		public FrameLoadStartEventArgs(IBrowser browser, IFrame frame) { Browser = browser; Frame = frame; Url = frame.Url; }
		public IBrowser Browser { get; private set; }
		public IFrame Frame { get; private set; }
		public string Url { get; private set; }
	}

	public class FrameLoadEndEventArgs : EventArgs
	{
		public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode) { Browser = browser; Frame = frame; Url = frame.Url; HttpStatusCode = httpStatusCode; }
		public IBrowser Browser { get; private set; }
		public IFrame Frame { get; private set; }
		public string Url { get; private set; }
		public int HttpStatusCode { get; private set; }
	}

	public class LoadErrorEventArgs : EventArgs
	{
		public LoadErrorEventArgs(IBrowser browser, IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
		{
			Browser = browser; Frame = frame; ErrorCode = errorCode; ErrorText = errorText; FailedUrl = failedUrl;
		}
		public IBrowser Browser { get; private set; }
		public IFrame Frame { get; private set; }
		public CefErrorCode ErrorCode { get; private set; }
		public string ErrorText { get; private set; }
		public string FailedUrl { get; private set; }
	}

	public class LoadingStateChangedEventArgs : EventArgs
	{
		public LoadingStateChangedEventArgs(IBrowser browser, bool canGoBack, bool canGoForward, bool isLoading)
		{
			Browser = browser; CanGoBack = canGoBack; CanGoForward = canGoForward; IsLoading = isLoading;
		}
		public IBrowser Browser { get; private set; }
		public bool CanGoBack { get; private set; }
		public bool CanGoForward { get; private set; }
		public bool IsLoading { get; private set; }
	}

	/// <summary>The control's commands that go to its browser (CefSharp's extension methods).</summary>
	public static class WebBrowserExtensions
	{
		public static IFrame GetMainFrame(this IWebBrowser browser) { return browser.GetBrowser().MainFrame; }
		public static IFrame GetFocusedFrame(this IWebBrowser browser) { return browser.GetBrowser().FocusedFrame; }
		public static void Back(this IWebBrowser browser) { browser.GetBrowser().GoBack(); }
		public static void Forward(this IWebBrowser browser) { browser.GetBrowser().GoForward(); }
		public static void Stop(this IWebBrowser browser) { browser.GetBrowser().StopLoad(); }
		public static void Reload(this IWebBrowser browser) { browser.GetBrowser().Reload(false); }
		public static void Reload(this IWebBrowser browser, bool ignoreCache) { browser.GetBrowser().Reload(ignoreCache); }
		public static void SetZoomLevel(this IWebBrowser browser, double zoomLevel) { browser.GetBrowser().GetHost().SetZoomLevel(zoomLevel); }
		public static void ExecuteScriptAsync(this IWebBrowser browser, string script) { browser.GetMainFrame().ExecuteJavaScriptAsync(script, "about:blank", 1); }
		public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
		{
			return browser.GetMainFrame().EvaluateScriptAsync(script, "about:blank", 1, timeout);
		}
	}
}
