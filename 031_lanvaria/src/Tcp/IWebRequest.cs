/*
 * Defines a web request contract: start from a Hashtable, optionally with a MethodInvokerHash
 * callback, abort, and stream chunked output portions before finalizing.
 */
namespace lanvaria.Tcp
{
    using System.Collections;

    using lanvaria.Objects;
    using lanvaria.Tcp.WebSocket;

    public interface IWebRequest
    {
        bool Start(Hashtable data);
        bool Start(Hashtable data, MethodInvokerHash invoker);
        void Abort();

        bool Chunked_IsReady();
        void Chunked_WritePortion(string str);
        void Chunked_WritePortion(byte[] bytes);
        void Chunked_FinalizeStream();
    }
}
