using System.Collections.Specialized;
using lanvaria.Tcp;

namespace ActivationLib.Tcp
{
	/// <summary>
	/// The client-side HTTP calls ActivationManager makes on lanvaria.Tcp.TcpConnection, which has
	/// the server side only: send a request, check the status line of the answer, release.
	/// </summary>
	internal static class TcpConnectionHttp
	{
		/// <summary>
		/// Sends the request: its first header line is the request line.
		/// </summary>
		public static bool Sock_WriteHttpDataAsync(this TcpConnection tcp, ISocketLike sock, StringCollection headers, CHttpContent content, int timeout)
		{
			sock.GetRealSocket().SendTimeout = timeout;
			StringCollection rest = new StringCollection();
			for (int i = 1; i < headers.Count; i++)
				rest.Add(headers[i]);
			return tcp.Sock_HttpSendResponse(sock, headers[0], rest, content);
		}

		/// <summary>
		/// True when the answer's status (after the HTTP version) is the one of status.
		/// </summary>
		public static bool CheckResultHttp(this TcpConnection tcp, StringCollection headers, string status)
		{
			if (headers == null || headers.Count == 0)
				return false;
			string first = headers[0];
			return first.Substring(first.IndexOf(' ') + 1) == status.Substring(status.IndexOf(' ') + 1);
		}

		public static void Dispose(this TcpConnection tcp)
		{
			tcp.StopEvent.Close();
		}
	}
}
