/*
 * Connects WebServerListener objects to the binary TCP framework. A listener that has already read
 * a request's header calls wsl_OnWebHttpConnection, which starts handling the socket with that
 * header as state. CreateConnection then builds a CHttpConnection primed with the header. Later
 * bytes arrive through Read, which drains the socket into the connection's ReadHelper. Requests
 * are answered by the OnRequestMulti subscribers via Conn_RequestMulti, and websocket upgrades go
 * back to the listener. Both subscriber lists are replaced lock-free using compare-and-exchange.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Classes;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.WSEngine
{
	public class HttpProtocol : BinaryTcpProtocol
	{
		/// <summary>
		/// ConfigS is the prefix for configuration keys, so HTTP gives HTTP_LogDebug and the other
		/// flags read in CreateConnection.
		/// </summary>
		public class InitInfo
		{
			public string LoggedProto = "";
			public string ConfigS = "";
		}

		#region Events
		
		/// <summary>
		/// Given to every connection as its OnRequestMulti. It wraps Conn_RequestMulti, which reads
		/// ck at call time, so handlers added after a connection exists still receive that
		/// connection's requests.
		/// </summary>
		private WebRequestMultiInvoker m_RequestMulti_Invoker = null;
		public event WebRequestMultiInvoker OnRequestMulti
		{
			// Lock-free add: read the current list, build the combined delegate, and publish it
			// only if ck still holds the value read. If another thread changed ck in between,
			// CompareExchange returns the newer value and the loop retries.
			add
			{
				WebRequestMultiInvoker wrmi;
				WebRequestMultiInvoker csCombine;
				
				do
				{
					wrmi = this.ck;
					csCombine = (WebRequestMultiInvoker)Delegate.Combine(wrmi, value);
				}
				while(!ReferenceEquals(Interlocked.CompareExchange(ref this.ck, csCombine, wrmi), wrmi));
			}
			
			// Same retry loop as add, using Delegate.Remove. Removing a handler that is not
			// subscribed leaves the list unchanged.
			remove
			{
				WebRequestMultiInvoker wrmi;
				WebRequestMultiInvoker csCombine;
				
				do
				{
					wrmi = this.ck;
					csCombine = (WebRequestMultiInvoker)Delegate.Remove(wrmi, value);
				}
				while(!ReferenceEquals(Interlocked.CompareExchange(ref this.ck, csCombine, wrmi), wrmi));
			}
		}
		private WebRequestMultiInvoker ck = null;
		
		public event WebConnectionFilter OnConnectRemoteEP
		{
			add
			{
				WebConnectionFilter wrmi;
				WebConnectionFilter csCombine;
				
				do
				{
					wrmi = this.cl;
					csCombine = (WebConnectionFilter)Delegate.Combine(wrmi, value);
				}
				while(!ReferenceEquals(Interlocked.CompareExchange(ref this.cl, csCombine, wrmi), wrmi));
			}
			
			remove
			{
				WebConnectionFilter wrmi;
				WebConnectionFilter csCombine;
				
				do
				{
					wrmi = this.cl;
					csCombine = (WebConnectionFilter)Delegate.Remove(wrmi, value);
				}
				while(!ReferenceEquals(Interlocked.CompareExchange(ref this.cl, csCombine, wrmi), wrmi));
			}
		}
		private WebConnectionFilter cl = null;
		
		/// <summary>
		/// Takes a snapshot of each invocation list and removes its entries last first through the
		/// lock-free remove. Handlers added during the loop are not in the snapshot and stay
		/// subscribed.
		/// </summary>
		public void CleanupEvents()
		{
			if(ck != null)
			{
				Delegate[] store = ck.GetInvocationList();
				for(int n = store.Length-1; n >= 0; n--)
				{
					this.OnRequestMulti -= (WebRequestMultiInvoker)store[n];
				}
			}

			if(cl != null)
			{
				Delegate[] store = cl.GetInvocationList();
				for(int n = store.Length-1; n >= 0; n--)
				{
					this.OnConnectRemoteEP -= (WebConnectionFilter)store[n];
				}
			}
		}
		
		#endregion

		/// <summary>
		/// The defaults are LoggedProto (http) and ConfigS HTTP.
		/// </summary>
		public HttpProtocol()
		{
			InitInfo init = new InitInfo();
			FillInitInfo(init);
			
			Init(init);
		}
		
		/// <summary>
		/// Uses initinfo as given; empty fields are not defaulted on this path.
		/// </summary>
		public HttpProtocol(InitInfo initinfo)
		{
			Init(initinfo);
		}
		
		private void FillInitInfo(InitInfo initinfo)
		{
			if(String.IsNullOrEmpty(initinfo.LoggedProto))
				initinfo.LoggedProto = "(http)";
			
			if(String.IsNullOrEmpty(initinfo.ConfigS))
				initinfo.ConfigS = "HTTP";
		}
		
		/// <summary>
		/// Both constructors end here. h_Query is the callback registered with linked listeners,
		/// and Timer_Tick is registered with GlobalTimer at 10000.
		/// </summary>
		private void Init(InitInfo init)
		{
			m_TCP = new TcpConnection();
			m_RequestMulti_Invoker = new WebRequestMultiInvoker(Conn_RequestMulti);
			
			m_LoggedProto = init.LoggedProto;
			m_ConfigS = init.ConfigS;
			UseTls = false;
			
			h_Query = new WebConnectionQueryInvoker(wsl_OnWebHttpConnection);
			m_Listeners = new List<WebServerListener>();
			
			MethodInvokerSimple miss = new MethodInvokerSimple(Timer_Tick);
			
			GlobalTimer.StartTimer(this, 10000, miss, false);
		}
		
		private WebConnectionQueryInvoker h_Query = null;
		private List<WebServerListener> m_Listeners = null;

		/// <summary>
		/// A listener already in the list is not linked again, so h_Query is registered with it at
		/// most once from here.
		/// </summary>
		public void LinkToWebServerListener(WebServerListener wsl)
		{
			if(m_Listeners.Contains(wsl))
				return;
			
			wsl.LinkHttp(h_Query);
			m_Listeners.Add(wsl);
		}
		
		public void UnlinkWebServerListener(WebServerListener wsl)
		{
			// Walks backwards so that RemoveAt does not shift entries still to be visited. Every
			// occurrence of the listener is unlinked.
			for(int i = m_Listeners.Count - 1; i >= 0; i--)
			{
				if(m_Listeners[i] == wsl)
				{
					m_Listeners[i].UnlinkHttp(h_Query);
					m_Listeners.RemoveAt(i);
				}
			}
		}
		
		public void UnlinkAllWebServerListeners()
		{
			for(int i = 0; i < m_Listeners.Count; i++)
			{
				m_Listeners[i].UnlinkHttp(h_Query);
			}
			m_Listeners.Clear();
		}
		
		/// <summary>
		/// Returns the live list rather than a copy, so changing it bypasses LinkHttp and
		/// UnlinkHttp.
		/// </summary>
		public List<WebServerListener> GetCurrentWebServerListeners()
		{
			return m_Listeners;
		}
		
		public bool Ban(IPAddress remote)
		{
			bool changed = false;

			for(int i = 0; i < m_Listeners.Count; i++)
			{
				// |= does not short-circuit, so every listener is asked. The result is true if any
				// of them returned true.
				changed |= m_Listeners[i].Ban(remote);
			}
			
			return changed;
		}

		public bool Unban(IPAddress remote)
		{
			bool changed = false;

			for(int i = 0; i < m_Listeners.Count; i++)
			{
				changed |= m_Listeners[i].Unban(remote);
			}
			
			return changed;
		}
		
		/// <summary>
		/// With several subscribers, all of them run and only the last one's result is returned.
		/// With no subscribers the result is false.
		/// </summary>
		private bool FilterRemoteEP(IPEndPoint remoteep)
		{
			if(cl != null)
				return cl(remoteep);

			return false;
		}

		protected override void TcpConnectionFunc(TcpSocketListener sender, ISocketLike isock)
		{
			m_TCP.SocketClosing(isock);
		}
		
		private void wsl_OnWebHttpConnection(WebServerListener sender, ISocketLike isock, TcpHeaderInfo hinfo1, CHttpContent rcvcontent1, TcpConnection tcp)
		{
			// The listener, plus the header and body it already read, travel as the state object
			// that CreateConnection unpacks.
			Tuple<WebServerListener, TcpHeaderInfo, CHttpContent> stateobj = new Tuple<WebServerListener, TcpHeaderInfo, CHttpContent>(sender, hinfo1, rcvcontent1);
			
			CBinaryTcpConnection conn1 = StartHandleConnection(isock, false, null, null, stateobj);
		}
		
		private void Timer_Tick()
		{
		}
		
		protected override CBinaryTcpConnection CreateConnection(ISocketLike isock, bool myconnection, CHttpConnectionInfo hconn, object queryhandler, object stateobj)
		{
			CHttpConnection conn = new CHttpConnection();
			conn.ProtoManager = this;
			conn.RemoteEP = isock.RemoteEndPoint as IPEndPoint;
			conn.LastMessageTick = (uint)Environment.TickCount;
			conn.UnderlyingSocket = isock;
			
			conn.endpointr = isock.RemoteEndPoint as IPEndPoint;
			conn.endpointl = isock.LocalEndPoint as IPEndPoint;
			conn.handle = isock.Handle.ToInt32();
			
			conn.IsMyConnection = myconnection;
			// Each flag is on only when the protocol is not silent and the ConfigS-prefixed key,
			// such as HTTP_LogTransport, is exactly 1.
			conn.LogPerformExceptions = !m_Silent && AppConfiguration.AppSettings[m_ConfigS + "_LogPerformExceptions"] == "1";
			conn.LogTransport = !m_Silent && AppConfiguration.AppSettings[m_ConfigS + "_LogTransport"] == "1";
			conn.LogTransportErrors = !m_Silent && AppConfiguration.AppSettings[m_ConfigS + "_LogTransportErrors"] == "1";
			conn.LogDebug = !m_Silent && AppConfiguration.AppSettings[m_ConfigS + "_LogDebug"] == "1";
			
				// The state is expected to be the tuple built in wsl_OnWebHttpConnection.
				Tuple<WebServerListener, TcpHeaderInfo, CHttpContent> stateobj1 = stateobj as Tuple<WebServerListener, TcpHeaderInfo, CHttpContent>;
				
				WebServerListener extwsl = stateobj1.Item1;
				TcpHeaderInfo extheaderinfo = stateobj1.Item2;
				CHttpContent extrcvcontent = stateobj1.Item3;
				
				conn.Listener = extwsl;
				// Set before PushQuery hands the first request to the queue that invokes it.
				conn.OnRequestMulti = m_RequestMulti_Invoker;
				// When the listener already parsed a header, the fresh reader takes it and is
				// marked BeforeHandle. PushQuery then queues it, so the first request is answered
				// without waiting for more socket bytes.
				if(extheaderinfo != null)
				{
					conn.Reader.Header = extheaderinfo;
					conn.Reader.Content = extrcvcontent;
					conn.Reader.Stage = ReadHelper.HttpReadStage.BeforeHandle;
					conn.PushQuery();
				}
			
			return conn;
		}
		
		/// <summary>
		/// Returns a 500 status when nothing is subscribed. With several subscribers, all run and
		/// the last one's status is used.
		/// </summary>
		private string Conn_RequestMulti(WebRequestParam param)
		{
			if(this.ck == null)
				return TcpConnection.http_500InternalError;
			
			return this.ck(param);
		}
		
		internal void PushConnectionToWebsocket(CHttpConnection conn, TcpHeaderInfo header, CHttpContent content, TcpConnection tcp)
		{
			// Detaching comes first. The socket is then taken from the connection before Dispose,
			// so the listener receives it open, together with the already parsed header and body.
			DetachConnection(conn);
			
			conn.Started = false;
			
			ISocketLike ilike = conn.UnderlyingSocket;
			conn.UnderlyingSocket = null; // for avoiding disconnecting in conn.Dispose()
			
			conn.Listener.PushFromHttpToWebsocket(ilike, header, content, tcp);
			conn.Dispose(); // no need anymore
		}
		
		protected override void SockFinal(ISocketLike isock, CBinaryTcpConnection conn, TcpConnection tcp, ArrayList socksXX, Hashtable connsXX, Hashtable datasXX)
		{
			CHttpConnection httpconn = conn as CHttpConnection;
			// Started is cleared before the base cleanup. Dispose afterwards also unsubscribes the
			// connection from the shared request queue.
			httpconn.Started = false;

			base.SockFinal(isock, conn, tcp, socksXX, connsXX, datasXX);
			
			TcpLog.Write(String.Format("TCP sock closed ({0})", conn.endpointr));
			
			conn.Dispose();
		}
		
		protected override void SockSingleReaderThreadFinal(CBinaryTcpConnection conn, object threadinfo)
		{
			CHttpConnection httpconn = conn as CHttpConnection;
			httpconn.Started = false;
			
			base.SockSingleReaderThreadFinal(conn, threadinfo);
		}
		
		private void OnFinal(object[] param)
		{
			ISocketLike isock = param[0] as ISocketLike;
		}
		
		protected override EReadResult ReadSockFuncSingle(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue)
		{
			CReadStat stat = new CReadStat();
			
			return Read(isock, conn, threadinfo, dqueue, stat);
		}
		
		protected override EReadResult ReadSockFuncMulti(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
		{
			return Read(isock, conn, threadinfo, dqueue, stat);
		}
		
		/// <summary>
		/// HTTP bytes do not use the binary header and packet path: CheckHeader reports false and
		/// both packet callbacks are empty. Data reaches ReadHelper through Read.
		/// </summary>
		protected override bool CheckHeader(CBinaryTcpConnection conn, byte[] headerbytes, ref int bodysize)
		{
			return false;
		}
		
		protected override void SockSingleReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
		}
		
		protected override void SockMultiReaderGotPacket(CBinaryTcpConnection conn, object threadinfo, byte[] header, byte[] body)
		{
		}
		
		protected EReadResult Read(ISocketLike isock, CBinaryTcpConnection conn, object threadinfo, Queue dqueue, CReadStat stat)
		{
			int cntavailableafterrecv = isock.Available;

			int cntavailable = cntavailableafterrecv;
			// For an SSLStreamWrapper the buffer is raised to at least 64 KB, so an Available of
			// 300 gives a 65536-byte buffer. Other sockets use Available as the size.
			if(isock is SSLStreamWrapper && cntavailable < 64 * 1024)
				cntavailable = 64 * 1024;
			
			byte[] bytefin = new byte[cntavailable];
			int cntorg = isock.Receive(ref bytefin, 0, cntavailable, SocketFlags.Partial);
			stat.readbytes += (uint)cntorg;
			
			// A zero-byte receive returns EReadResult.Return without touching the reader.
			if(cntorg == 0)
			{
				if(m_LogDebug)
				{
					TcpLog.Write("@<--- 0 received");
				}
				return EReadResult.Return;
			}
			
			// The post-read Available is only logged; -1 marks that it could not be read.
			int availablenow = 0;
			try
			{
				availablenow = isock.Available;
			}
			catch
			{
				availablenow = -1;
			}
			
			if(m_LogDebug)
			{
				TcpLog.Write(String.Format("## read {0} bytes, was available {1}, remain available {2}", cntorg, cntavailableafterrecv, availablenow));
			}
			
			byte[] byte1;
			
			// A short read is copied into an array of exactly the received length, such as 1200
			// bytes out of 65536, so the reader never sees unused trailing bytes.
			if(cntorg < bytefin.Length)
			{
				byte1 = new byte[cntorg];
				Array.Copy(bytefin, 0, byte1, 0, cntorg);
				bytefin = byte1;
			}
			
			CHttpConnection hconn = conn as CHttpConnection;
			// The connection's current Reader parses the bytes, and its result goes back to the
			// framework.
			return hconn.Reader.PushIncomingBytes(bytefin);
		}
	}
}
