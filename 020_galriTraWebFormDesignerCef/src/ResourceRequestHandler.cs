/*
 * Per-request handler whose only active step adds an Accept-Language header before each resource
 * loads. Every other callback returns null or false, so cookies, resource content, responses,
 * redirects and external protocols get CEF's default handling.
 */
using CefSharp;
using System.Collections.Specialized;

namespace galriTra.WebFormDesignerCef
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

            // The header collection is changed and assigned back so the change reaches the
            // request. NameValueCollection.Add appends to an existing key instead of replacing it,
            // so a request that already has Accept-Language ends up with a comma-joined list.
            // Continue lets the load go on at once.
            NameValueCollection headers = request.Headers;
            headers.Add("Accept-Language", "ru-RU"); //sendMyCurrentLanguage
            request.Headers = headers;
            return CefReturnValue.Continue;
        }

        bool IResourceRequestHandler.OnProtocolExecution(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            // false means no external application is launched for URLs with unhandled protocols.
            return false;
        }

        void IResourceRequestHandler.OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }

        void IResourceRequestHandler.OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
            
        }

        bool IResourceRequestHandler.OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }
    }
}
