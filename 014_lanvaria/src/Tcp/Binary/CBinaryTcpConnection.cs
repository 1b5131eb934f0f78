/*
 * Holds the socket, the endpoints and the per-connection flags of a binary TCP link, and raises
 * SocketClosed on a separate thread when MakeSocketClosed is called.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using lanvaria.Service;

namespace lanvaria.Tcp.Binary
{
	public class CBinaryTcpConnection
	{
		public Socket		sock;
		public IPEndPoint	endpointr;
		public IPEndPoint	endpointl;
		public int			handle;

		private ThreadStart	ax;
		/// <summary>
		/// Add and remove retry with Interlocked.CompareExchange until no other thread has changed
		/// the handler list between the read and the swap, so subscribing takes no lock.
		/// </summary>
		public		event ThreadStart SocketClosed
		{
			add
			{
				ThreadStart old;
				ThreadStart locSocketClosed;
				do
				{
					old = this.ax;
					locSocketClosed = (ThreadStart)System.Delegate.Combine(old, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.ax, locSocketClosed, old) != old);
			}
			remove
			{
				ThreadStart old;
				ThreadStart locSocketClosed;
				do
				{
					old = this.ax;
					locSocketClosed = (ThreadStart)System.Delegate.Remove(old, value);
				} while (System.Threading.Interlocked.CompareExchange(ref this.ax, locSocketClosed, old) != old);
			}
		}
		public virtual void MakeSocketClosed()
		{
			// Does nothing when there are no subscribers; otherwise the combined delegate is
			// handed to ResourceCounter.StartThread instead of being invoked inline.
			if(ax != null)
				ResourceCounter.StartThread(ax);
		}

		public long QueryNum;
		public short OppositeProto;
		public bool IsMyConnection;
		public int WaitPacketLen;
		public bool LogPerformExceptions;
		public bool LogTransport;
		public bool LogTransportErrors;
		public bool LogDebug;
		public int  internal_CurrentDataLen; // длина пакета с заголовком; у первого всегда 0
	}
}
