using System;
using System.Collections.Specialized;
using SocketLike = Lanvaria.WebServerLibrary.Tcp.ISocketLike;

namespace lanvaria.Tcp
{
	public partial class TcpConnection
	{
		/// <summary>
		/// Sends an HTTP request on the socket: its first line and headers (headers[0] the request
		/// line), then the body (Content-Length added unless given).
		/// </summary>
		public EHttpConnectionResult Sock_WriteHttpDataAsync(SocketLike sock, StringCollection headers, CHttpContent content, int timeout)
		{
			if (sock == null || headers == null || headers.Count == 0) return EHttpConnectionResult.SendError;
			StringCollection rest = new StringCollection();
			for (int i = 1; i < headers.Count; i++) rest.Add(headers[i]);
			return Sock_HttpSendResponse(sock, headers[0], rest, content) ? EHttpConnectionResult.Success : EHttpConnectionResult.SendError;
		}

		/// <summary>Whether the response's status line has the status of the expected one (its code, any HTTP version).</summary>
		public bool CheckResultHttp(StringCollection headers, string expected)
		{
			if (headers == null || headers.Count == 0) return false;
			string[] got = headers[0].Split(new char[] { ' ' }, 3);
			string[] want = expected.Split(new char[] { ' ' }, 3);
			return got.Length >= 2 && got[0].StartsWith(http_) && got[1] == want[1];
		}
	}
}
