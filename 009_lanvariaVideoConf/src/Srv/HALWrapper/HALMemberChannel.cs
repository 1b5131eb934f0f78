using System;
using System.Net;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Channel of video member
	/// </summary>
	public abstract class HALMemberChannel
	{
		/// <summary>
		/// Defaults to IPAddress.Any and port 0 until the native values are copied in.
		/// </summary>
		protected IntPtr m_handle = IntPtr.Zero;
		protected IPAddress m_localAddress = IPAddress.Any;
        protected ushort m_localPort = 0;

		protected HALMemberChannel()
		{
		}

		/// <summary>
		/// Get handle. DO NOT USE! For internal use only!
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return m_handle;
			}
		}
		/// <summary>
		/// Get local address
		/// </summary>
		public IPAddress LocalAddress
		{
			get 
			{
				return m_localAddress;
			}
		}
		/// <summary>
		/// Get local port
		/// </summary>
		public uint LocalPort
		{
			get
			{
				return m_localPort;
			}
		}
    }
}
