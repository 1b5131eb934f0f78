using System;
using System.Collections;
using System.Net;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Video conference.
	/// </summary>
	public abstract class HALConference
	{
        /// <summary>
        /// Zero means no native conference or already destroyed; the wrapper skips native calls
        /// then.
        /// </summary>
        protected IntPtr m_handle = IntPtr.Zero;
        private ArrayList m_members = new ArrayList(16);

		protected HALConference()
		{
		}

		/// <summary>
		/// Add member to conference
		/// </summary>
		/// <param name="iface"></param>
		/// <returns></returns>
		public HALMember AddMember(IPAddress iface)
		{
			HALMember rc =
				HALVideoConfSrvLib.Conference_AddMember(this, iface);
			if (rc != null)
			{
				m_members.Add(rc);
                updateChannels();
			}
			return rc;
		}

		/// <summary>
		/// Remove member from conference.
		/// </summary>
		/// <param name="member"></param>
		public void RemoveMember(HALMember member)
		{
			// Removed from the list and channels refreshed even if the native call was skipped or
			// failed, as the wrapper swallows errors.
			HALVideoConfSrvLib.Conference_RemoveMember(this, member);
			m_members.Remove(member);
            updateChannels();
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
		/// Get list of <see cref="lanvaria.VideoConf.Srv.HALWrapper.HALMember"/> objects.
		/// You can change only list contents. DO NOT CHANGE LIST ITSELF!
		/// </summary>
		public ArrayList HALMembers
		{
			get
			{
				return m_members;
			}
		}

        /// <summary>
        /// Copy channels from dll's structure to managed classes
        /// </summary>
        private void updateChannels()
        {
            // for each member
            foreach (HALMember imem in m_members)
            {
                HALMemberImpl mem = imem as HALMemberImpl;

                // reset input channel
                mem.SetInputChannel(null);

                IPAddress addr = IPAddress.Any;
                ushort port = 0;
                // Left null when the native side reports no input channel.
                if (HALVideoConfSrvLib.Member_GetInputChannelAddress(mem, ref addr, ref port))
                {
                    // get input channel
                    MemberChannelImpl ich = new MemberChannelImpl();
                    ich.SetLocalAddress(addr);
                    ich.SetLocalPort(port);
                    mem.SetInputChannel(ich);
                }

                // collect output channels
                HALMemberChannel[] outs = new HALMemberChannel[0];
                // Cleared before querying so a failure leaves no stale channels from a previous
                // refresh.
                mem.SetOutputChannels(outs);
                uint outCount =    HALVideoConfSrvLib.Member_GetOutputChannelCount(mem);
                outs = new HALMemberChannel[outCount];
                for (uint inch = 0; inch < outCount; inch++)
                {
                    addr = IPAddress.Any;
                    port = 0;
                    // A failed lookup leaves that slot null, so callers must check each entry.
                    if (HALVideoConfSrvLib.Member_GetOutputChannelAddress(mem, inch, ref addr, ref port))
                    {
                        // create output channel
                        MemberChannelImpl och = new MemberChannelImpl();
                        och.SetLocalAddress(addr);
                        och.SetLocalPort(port);
                        outs[inch] = och;
                    }
                }
                mem.SetOutputChannels(outs);
            }
        }
    }
}
