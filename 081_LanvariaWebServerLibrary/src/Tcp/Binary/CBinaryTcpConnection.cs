/*
 * Holds the state of one connection in public fields: the socket, remote and local endpoints, a
 * handle, protocol and query counters, and log flags. The SocketClosed event keeps its handler
 * list in m_SocketClosed, and MakeSocketClosed runs that list on a new thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lanvaria.WebServerLibrary.Tcp.Binary
{

	public class CBinaryTcpConnection {
		public ISocketLike sock;
		public IPEndPoint endpointr;
		public IPEndPoint endpointl;
		public int handle;
		private ThreadStart m_SocketClosed = null;
		public event ThreadStart SocketClosed { 
			add {
				ThreadStart initial = this.m_SocketClosed;
				ThreadStart computed;

				// Lock-free update: the combined delegate is stored only if the field still holds
				// the value read. If another thread changed it first, the loop retries with the
				// new value, so no handler is lost.
				do {
					computed = initial;
					ThreadStart newValue = (ThreadStart) Delegate.Combine(computed, value);
					initial = Interlocked.CompareExchange(ref this.m_SocketClosed, newValue, computed);
				} while (initial != computed);

			}
			remove {
				ThreadStart initial = this.m_SocketClosed;
				ThreadStart computed;
				do {
					computed = initial;
					ThreadStart newValue = (ThreadStart) Delegate.Remove(computed, value);
					initial = Interlocked.CompareExchange(ref this.m_SocketClosed, newValue, computed);
				} while (initial != computed);
			}
		}

		/// <summary>
		/// With no handlers this does nothing; otherwise each call starts one new thread that runs
		/// every handler, so the caller never waits for them.
		/// </summary>
		public virtual void MakeSocketClosed () {
			if( m_SocketClosed != null )
				new Thread( m_SocketClosed ).Start();
		}

		public long QueryNum;
		public short OppositeProto;
		public bool IsMyConnection = false;
		public int WaitPacketLen = 0;
		public bool LogPerformExceptions = false;
		public bool LogTransport = false;
        public bool LogTransportErrors = false;
        public bool LogDebug = false;

	    public int internal_CurrentDataLen = 0;
	}



}
