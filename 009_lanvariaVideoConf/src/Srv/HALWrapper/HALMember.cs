using System;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Member of video conference.
	/// </summary>
	public abstract class HALMember
	{
        /// <summary>
        /// Zero after removal; SetVisible then does nothing for this member.
        /// </summary>
        protected IntPtr m_handle = IntPtr.Zero;
        protected HALConference m_conference;
        protected HALMemberChannel m_inputChannel = null;
        /// <summary>
        /// Empty until the conference refreshes channels; entries may be null.
        /// </summary>
        protected HALMemberChannel[] m_outputChannels = new HALMemberChannel[0];

		protected HALMember()
		{
		}

		/// <summary>
		/// Set visibe/invisible.
		/// </summary>
		/// <param name="member"></param>
		/// <param name="visible"></param>
		public void SetVisible(HALMember member, bool visible)
		{
			HALVideoConfSrvLib.Member_SetVisible(m_conference, this, member, visible);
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
		/// Get parent conference
		/// </summary>
		public HALConference HALConference
		{
			get
			{
				return m_conference;
			}
		}

		/// <summary>
		/// Get input channel's address and port
		/// </summary>
		public HALMemberChannel InputChannel
		{
			get
			{
				return m_inputChannel;
			}
		}

        /// <summary>
        /// Get array of output channels.
        /// </summary>
        public HALMemberChannel[] OutputChannels
        {
            get
            {
                return m_outputChannels;
            }
        }
	}
}
