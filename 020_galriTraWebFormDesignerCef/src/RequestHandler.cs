/*
 * Handles request-level browser callbacks. Navigation and tab-open requests pass through
 * unchanged, certificate errors and storage quota requests are refused, and HTTP or proxy
 * authentication prompts the user through a login dialog. Every resource request gets a new
 * ResourceRequestHandler.
 */
using System;
using CefSharp;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// false lets each navigation proceed with no filtering.
        /// </summary>
        bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        /// <summary>
        /// Forwards to a protected virtual method so a subclass can change the result; the base
        /// returns false, so the request proceeds normally.
        /// </summary>
        bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return OnOpenUrlFromTab(browserControl, browser, frame, targetUrl, targetDisposition, userGesture);
        }

        protected virtual bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }

        bool IRequestHandler.OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // The callback is disposed without Continue and false is returned, which cancels the
            // request, so pages with certificate errors are not loaded.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                }
            }

            return false;

        }

        void IRequestHandler.OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }

        bool IRequestHandler.GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            string username = "";
            string password = "";
            // The dialog receives "host:port" (for example host srv and port 443 give "srv:443")
            // and the realm, and fills both strings through ref.
            System.Windows.Forms.DialogResult result = lanvariaMB.ShowLogin(String.Format("{0}:{1}", host, port), realm, ref username, ref password);

            // OK passes the entered pair to the callback and returns true; any other dialog result
            // returns false, which cancels authentication. true is returned even when the callback
            // is already disposed.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if( !callback.IsDisposed )
                    callback.Continue(username, password);
                return true;
            }

            return false;
        }

        void IRequestHandler.OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status)
        {
        }

        bool IRequestHandler.OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            // Quota requests are refused the same way: the callback is disposed unused and false
            // is returned.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                }
            }

            return false;
        }

        void IRequestHandler.OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }

        IResourceRequestHandler IRequestHandler.GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {

            // A new instance per request; the handler keeps no state, so instances are
            // interchangeable.
            return new ResourceRequestHandler();   
        }

        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, 
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, 
            ISelectClientCertificateCallback callback)
        {
            // false leaves client certificate selection to CEF's default handling.
            return false;
        }
    }
}
