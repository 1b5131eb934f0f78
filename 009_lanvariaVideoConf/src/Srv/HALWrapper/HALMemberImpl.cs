/*
 * Exposes setters for HALMember's protected state to this assembly only; HALVideoConfSrvLib
 * assigns handle and conference, and HALConference refreshes the channels after membership
 * changes.
 */
using System;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Implement member of video conference.
	/// </summary>
	internal class HALMemberImpl : HALMember
	{
		public void SetHandle(IntPtr handle)
		{
			m_handle = handle;
		}

		public void SetConference(HALConference conference)
		{
			m_conference = conference;
		}

		public void SetInputChannel(HALMemberChannel channel)
		{
			m_inputChannel = channel;
		}

		public void SetOutputChannels(HALMemberChannel[] channels)
		{
			m_outputChannels = channels;
		}
	}
}
