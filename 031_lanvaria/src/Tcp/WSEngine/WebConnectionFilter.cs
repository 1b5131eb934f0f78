/*
 * Web server delegates: a yes/no filter on a remote endpoint, a query callback with socket,
 * header, content and connection, and string-returning request handlers.
 */
using System.Net;

namespace lanvaria.Tcp.WSEngine
{
    public delegate bool WebConnectionFilter(IPEndPoint remoteep);

    public delegate void WebConnectionQueryInvoker(WebServerListener sender, ISocketLike isock, TcpHeaderInfo hinfo, CHttpContent rcvcontent, TcpConnection tcp);

    public delegate string WebRequestContentInvoker(string page, string pagefull, byte[] utf8bytes, ref byte[] content);

    public delegate string WebRequestMultiInvoker(WebRequestParam param);
}
