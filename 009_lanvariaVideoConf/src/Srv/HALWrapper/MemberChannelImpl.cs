/*
 * Lets this assembly fill in a channel's handle, address and port; HALConference creates these
 * from the native channel queries.
 */
using System;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Implement channel of video member
	/// </summary>
	internal class MemberChannelImpl : HALMemberChannel
	{
		public void SetHandle(IntPtr handle)
		{
			m_handle = handle;
		}

		public void SetLocalAddress(System.Net.IPAddress address)
		{
			m_localAddress = address;
		}

		public void SetLocalPort(ushort port)
		{
			m_localPort = port;
		}
	}
}
