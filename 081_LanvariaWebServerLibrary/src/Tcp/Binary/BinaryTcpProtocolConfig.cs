/*
 * Holds settings for the binary TCP protocol as public read-write properties, each backed by a
 * field with a default. Every log flag starts off. Connections per thread default to 64, both
 * buffer sizes to 65536 (64 × 1024), and ClearTimeout to 10000. The setters accept any value,
 * including zero or negative numbers, with no checks, so any limits must be applied by the code
 * that reads them.
 */
using System.Xml.Serialization;


namespace Lanvaria.WebServerLibrary.Tcp.Binary {
	public class BinaryTcpProtocolConfig {
		private bool m_LogDebug = false;
		private bool m_LogTransport = false;
	    private bool m_LogListener = false;
	    private bool m_LogPackets = false;

	    /// <summary>
	    /// The default protocol number is 0 unless it is set.
	    /// </summary>
	    private short m_DefaultProto = 0;

	    private int m_MaxConnectionsOnThread = 64;
	    private int m_RecvBufferSize = 65536;
	    private int m_SendBufferSize = 65536;
	    /// <summary>
	    /// Two separate writer modes are kept: SyncWriterMode1 defaults to WriterThread and
	    /// SyncWriterModeN to Async.
	    /// </summary>
	    private Lanvaria.WebServerLibrary.ESendSyncThreadMode m_SyncWriterMode1 = Lanvaria.WebServerLibrary.ESendSyncThreadMode.WriterThread;
	    private Lanvaria.WebServerLibrary.ESendSyncThreadMode m_SyncWriterModeN = Lanvaria.WebServerLibrary.ESendSyncThreadMode.Async;
        private int  m_ClearTimeout = 10000;

        private bool m_LogPerformExceptions = false;
        private bool m_LogTransportErrors = false;

		public bool LogDebug { get { return m_LogDebug; } set { m_LogDebug = value; } }
		public bool LogTransport { get { return m_LogTransport; } set { m_LogTransport = value; } }
	    public bool LogListener { get { return m_LogListener; } set { m_LogListener = value; } }
	    public bool LogPackets { get { return m_LogPackets; } set { m_LogPackets = value; } }

		public short DefaultProto { get { return m_DefaultProto; } set { m_DefaultProto = value; } }

		public int MaxConnectionsOnThread { get { return m_MaxConnectionsOnThread; } set { m_MaxConnectionsOnThread = value; } }

		public int RecvBufferSize { get { return m_RecvBufferSize; } set { m_RecvBufferSize = value; } }
		public int SendBufferSize { get { return m_SendBufferSize; } set { m_SendBufferSize = value; } }

		public Lanvaria.WebServerLibrary.ESendSyncThreadMode SyncWriterMode1 { get { return m_SyncWriterMode1; } set { m_SyncWriterMode1 = value; } }
		public Lanvaria.WebServerLibrary.ESendSyncThreadMode SyncWriterModeN { get { return m_SyncWriterModeN; } set { m_SyncWriterModeN = value; } }

        public int ClearTimeout { get { return m_ClearTimeout; } set { m_ClearTimeout = value; } }

        public bool LogPerformExceptions { get { return m_LogPerformExceptions; } set { m_LogPerformExceptions = value; } }
        public bool LogTransportErrors { get { return m_LogTransportErrors; } set { m_LogTransportErrors = value; } }



	}


}
