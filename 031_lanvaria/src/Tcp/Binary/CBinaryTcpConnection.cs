/*
 * Defines the per-connection record used by the binary TCP protocol layer, an exception that keeps
 * another exception's details as plain strings through serialization, and a holder for read
 * counters. The connection's socket, endpoints, protocol flags, logging switches and
 * receive-progress fields are public and set by the protocol classes that own the connection.
 * Closing is signalled through the SocketClosed event, raised by MakeSocketClosed.
 */
using System;
using System.Net;
using lanvaria.Service;

/// <summary>
/// Tcp Coder-Decoder
/// </summary>
namespace lanvaria.Tcp.Binary
{
	#region TCP - специфичные объекты
	/// <summary> Параметры соединения Ok-Tcp </summary>
	public class CBinaryTcpConnection : IDisposable
	{
		public ISocketLike  UnderlyingSocket;                        
		public  IPEndPoint  endpointr;            // Кто удаленный конец соединения (Кто меня видит)  удаленный IP-адрес и Port
		public  IPEndPoint  endpointl;
		public  int         handle;				  // если соединение установлено - хэндл TcpClient 

		public event Action<CBinaryTcpConnection> SocketClosed;

		public virtual void MakeSocketClosed()
		{
			// The event is copied to a local, so a subscriber removing itself between the null
			// check and the call cannot leave a null delegate to invoke.
			Action<CBinaryTcpConnection> handler = SocketClosed;
			if (handler != null)
			{
				// The handler is not invoked inline; it and this connection are handed to
				// ResourceCounter.StartThread.
				ResourceCounter.StartThread(handler, this);
			}
		}

		public long         QueryNum;                     // Номер запроса
		public short        OppositeProto;
		public bool         IsMyConnection;

		public int          WaitPacketLen;

		public bool		    LogPerformExceptions;
		public bool		    LogTransport;
		public bool		    LogTransportErrors;
		public bool		    LogDebug;

		public int          internal_CurrentDataLen;

		/// <summary>
		/// Empty in this class; derived connections may override it.
		/// </summary>
		public virtual void Dispose()
		{
		}
	}
	#endregion

	#region Exception for binary protocol
	[Serializable]
	public  class BinaryTcpException : Exception 
	{
		private string m_StackTrace     = "";
		private string m_Message        = "";
		private string m_Source         = "";
		private string m_HelpLink       = "";
		private string m_ExType         = "";

		public BinaryTcpException()
		{
		}
		public BinaryTcpException(string message)
		{
			m_Message = message;
		}
		/// <summary>
		/// Copies the source exception's fields into strings instead of keeping it as
		/// InnerException, and the base Exception gets no message, so the overridden properties
		/// below report only these copies.
		/// </summary>
		public BinaryTcpException(Exception ex) : this ()
		{
			m_StackTrace= ex.StackTrace;
			m_Message   = ex.Message;
			m_Source    = ex.Source;
			m_HelpLink  = ex.HelpLink;
			m_ExType    = ex.GetType().ToString();
		}

		/// <summary>
		/// Reads the same five keys GetObjectData writes, so key names must stay identical in both
		/// methods.
		/// </summary>
		protected BinaryTcpException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			m_Message       = info.GetString("m_Message");
			m_StackTrace    = info.GetString("m_StackTrace");
			m_Source        = info.GetString("m_Source");
			m_HelpLink      = info.GetString("m_HelpLink");
			m_ExType        = info.GetString("m_ExType");
		}

		public override string Message
		{
			get {return m_Message;}
		}
		/// <summary>
		/// Returns only the stored string, which is empty unless built from another exception, even
		/// after this instance is thrown.
		/// </summary>
		public override string StackTrace
		{
			get {return m_StackTrace;}
		}
		public override string Source
		{
			get {return m_Source;}
			set {m_Source = value;}
		}
		public override string HelpLink
		{
			get {return m_HelpLink;}
			set {m_HelpLink = value; }
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("m_Message", m_Message);
			info.AddValue("m_StackTrace", m_StackTrace);
			info.AddValue("m_Source", m_Source);
			info.AddValue("m_HelpLink", m_HelpLink);
			info.AddValue("m_ExType", m_ExType);
		}

		public override string ToString()
		{
			// Example: ExType "System.IO.IOException" and message "x" give "ExType:
			// System.IO.IOException; x", followed by a newline and the stack trace only when that
			// is non-empty.
			return (m_ExType != "" ? "ExType: "+m_ExType+"; " : "") + m_Message + (m_StackTrace!="" ? "\n"+m_StackTrace : "");
		}
	}
	#endregion

	#region Performance counters

	/// <summary>
	/// Fields only; nothing in this file updates them.
	/// </summary>
	public class CReadStat
	{
		public uint         lastcleartick;
		public uint         lasttick;
		public uint         logtick;

		public uint         lastsockcnt;
		public uint         lastbytes;
		public uint         lastparts;
		public uint         lastpackets;
		public uint         lastlog;
		public uint         readbytes;
		public uint         readpackets;

		public CReadStat()
		{}
	}
	#endregion
}
