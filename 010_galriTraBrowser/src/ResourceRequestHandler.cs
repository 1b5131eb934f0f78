/*
 * Supplies CefSharp with a per-request handler that leaves every resource request to Chromium's
 * default behaviour. Each member is implemented explicitly, so it can be reached only through
 * IResourceRequestHandler. The getters return null: no cookie filter, no custom resource handler
 * and no response filter. OnBeforeResourceLoad returns Continue, so each request goes ahead at
 * once. OnProtocolExecution and OnResourceResponse return false, and the completion and redirect
 * callbacks do nothing, so URLs and responses pass through unchanged.
 */
using CefSharp;
using System.Windows.Forms;

namespace galriTra.Browser
{
    public class ResourceRequestHandler : IResourceRequestHandler
    {
        ICookieAccessFilter IResourceRequestHandler.GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return null;
        }

        IResourceHandler IResourceRequestHandler.GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return null;
        }

        IResponseFilter IResourceRequestHandler.GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }

        CefReturnValue IResourceRequestHandler.OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }

        bool IResourceRequestHandler.OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return false;
        }

        void IResourceRequestHandler.OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {            
        }

        /// <summary>
        /// newUrl is left untouched, so the redirect goes to the target the server gave.
        /// </summary>
        void IResourceRequestHandler.OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {            
        }

        bool IResourceRequestHandler.OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }
    }
}
