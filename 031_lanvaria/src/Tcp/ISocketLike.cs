using System;
using System.Collections;
using System.Net.Sockets;

namespace lanvaria.Tcp
{
	/// <summary>
	/// A socket as the transport sees it: a plain Socket (SocketWrapper) or a socket behind TLS
	/// (SSLStreamWrapper). The basic socket members are those of Lanvaria.WebServerLibrary's
	/// ISocketLike; these are the ones the base library uses besides.
	/// </summary>
	public interface ISocketLike : Lanvaria.WebServerLibrary.Tcp.ISocketLike
	{
		Hashtable CustomCache { get; set; }
		int Receive(byte[] buffer, int size, SocketFlags flags);
		int Receive(ref byte[] buffer);
		int Receive(ref byte[] buffer, int size, SocketFlags flags);
		int Receive(ref byte[] buffer, int offset, int size, SocketFlags socketFlags);
		IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
		int EndReceive(IAsyncResult asyncResult);
		IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
		int EndSend(IAsyncResult asyncResult);
		bool IsTls { get; }
		long Length { get; }
	}

	/// <summary>
	/// Called by TcpSocketListener with each accepted client, plain or wrapped in TLS.
	/// </summary>
	public delegate void HandleClientTcpConnectionInvoker(TcpSocketListener sender, ISocketLike sock);
}
