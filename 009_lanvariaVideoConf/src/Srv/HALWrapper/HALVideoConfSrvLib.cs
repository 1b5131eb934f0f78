using System;
using System.Net;
using System.Security;
using System.Runtime.InteropServices;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Class implements wrapper over videoconf_srv.dll.
	/// </summary>
	/// <remarks>
	/// NOTE: All methods of this class MUST support exceptions outside of hal. No 
	/// exceptions are disired in this calss.
	/// </remarks>
	public class HALVideoConfSrvLib
	{
        /// <summary>
        /// Lock object used for prevent multythreading access to dll
        /// </summary>
        private static object m_lock = new object();

        #region Call to native HAL interface

        /// <summary>
        /// Function implements initialization of HAL library. You need to call this funsction
        /// before any other videoconf_srv.dll call (HAL library uses singleton pattern)
        /// </summary>
        /// <param name="logPath">path for log files</param>
        /// <returns>true on success</returns>
        [DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", 
             EntryPoint = "init_lib", CharSet = CharSet.Unicode)]
        private static extern bool init_lib(string logPath);

		/// <summary>
		/// Function implements clean-up of HAL videoconference library.
		/// </summary>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", 
			EntryPoint = "free_lib", CharSet = CharSet.Unicode)]
		private static extern void free_lib();

		/// <summary>
		/// Set trace flags for HAL library
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="copytohal"></param>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll",
			 EntryPoint = "set_trace_flags", CharSet = CharSet.Unicode)]
		private static extern void set_trace_flags(uint flags, bool copytohal);

		/// <summary>
		/// Set trace flags for HAL library using string
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="copytohal"></param>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll",
			EntryPoint = "set_trace_string", CharSet = CharSet.Unicode)]
		private static extern void set_trace_string(string flags, bool copytohal);

		/// <summary>
		/// Create conference.
		/// </summary>
		/// <returns></returns>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "create_conference", CharSet = CharSet.Unicode)]
		private static extern IntPtr create_conference();

		/// <summary>
		/// Destroy conference
		/// </summary>
		/// <param name="conference_handle"></param>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "destroy_conference", CharSet = CharSet.Unicode)]
		private static extern void destroy_conference(IntPtr conference_handle);


		/// <summary>
		/// Add member to conference
		/// </summary>
		/// <param name="conference_handle"></param>
		/// <param name="local_address"></param>
		/// <returns></returns>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "add_member", CharSet = CharSet.Unicode)]
		private static extern IntPtr add_member(IntPtr conference_handle, uint local_address);


		/// <summary>
		/// Remove member
		/// </summary>
		/// <param name="conference_handle"></param>
		/// <param name="member_handle"></param>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "remove_member", CharSet = CharSet.Unicode)]
		private static extern void remove_member(IntPtr conference_handle, IntPtr member_handle);

		/// <summary>
		/// Set visible
		/// </summary>
		/// <param name="conference_handle"></param>
		/// <param name="member1_handle"></param>
		/// <param name="member2_handle"></param>
		/// <param name="visible"></param>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "set_visible", CharSet = CharSet.Unicode)]
		private static extern void set_visible(IntPtr conference_handle, IntPtr member1_handle, IntPtr member2_handle, bool visible);


		/// <summary>
		/// Get input channel address
		/// </summary>
		/// <param name="member_handle"></param>
		/// <param name="addr"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "get_input_channel_address", CharSet = CharSet.Unicode)]
		private static extern bool get_input_channel_address(IntPtr member_handle, ref uint addr, ref ushort port);


		/// <summary>
		/// Get output channel count.
		/// </summary>
		/// <param name="member_handle"></param>
		/// <returns></returns>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "get_output_channel_count", CharSet = CharSet.Unicode)]
		private static extern uint get_output_channel_count(IntPtr member_handle);


		/// <summary>
		/// Get output channel address
		/// </summary>
		/// <param name="member_handle"></param>
		/// <param name="chan_index"></param>
		/// <param name="addr"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		[DllImportAttribute("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint = "get_output_channel_address", CharSet = CharSet.Unicode)]
		private static extern bool get_output_channel_address(IntPtr member_handle, uint chan_index, ref uint addr, ref ushort port);
		#endregion

		/// <summary>
		/// Wrapper over init_lib
		/// </summary>
		/// <param name="logPath">path for log files</param>
		/// <returns></returns>
		public static bool InitLib(string logPath)
		{
			lock (m_lock)
			{
				// Any exception, such as a missing DLL, is reported as false like a native
				// failure.
				try
				{
					return init_lib(logPath);
				}
                catch { }
				return false;
			}
		}

		/// <summary>
		/// Wrapper over free_lib
		/// </summary>
		public static void FreeLib()
		{
			lock (m_lock)
			{
				try
				{
				free_lib();
			}
			catch {}
		}
		}

		/// <summary>
		/// Wrapper over set_trace_flags
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="copytohal"></param>
		public static void SetTraceFlags(uint flags, bool copytohal)
		{
			lock (m_lock)
			{
				try
				{
					set_trace_flags(flags, copytohal);
				}
				catch { }
			}
		}

		/// <summary>
		/// Wrapper over set_trace_string
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="copytohal"></param>
		public static void SetTraceFlags(string flags, bool copytohal)
		{
			lock (m_lock)
			{
				try
				{
					set_trace_string(flags, copytohal);
				}
				catch { }
			}
		}

		/// <summary>
		/// Wrapper over create_conference
		/// </summary>
		/// <returns>HALConference on success, null on fail</returns>
		public static HALConference CreateConference()
		{
			// Only the native call is locked; wrapping the handle needs no lock.
			try
			{
				IntPtr handle = IntPtr.Zero;
				lock (m_lock)
				{
					handle = create_conference();
				}
				// A zero handle from the library means creation failed.
				if (handle == IntPtr.Zero)
				{
					return null;
				}
				ConferenceImpl confimpl = new ConferenceImpl();
				confimpl.SetHandle(handle);
				return confimpl;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Wrapper over destroy_conference
		/// </summary>
		/// <param name="conference"></param>
		public static void DestroyConference(HALConference conference)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero)
				{
					lock (m_lock)
					{
						destroy_conference(conference.Handle);
					}
					(conference as ConferenceImpl).SetHandle(IntPtr.Zero);
				}
			}
			catch { }
		}

		/// <summary>
		/// Wrapper over add_member
		/// </summary>
		/// <param name="conference"></param>
		/// <param name="iface">IP address of interface where to send received packets</param>
		/// <returns></returns>
		internal static HALMember Conference_AddMember(HALConference conference, IPAddress iface)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero)
				{
					uint ifaceAddr = BitConverter.ToUInt32(iface.GetAddressBytes(), 0);

					// call native function
					IntPtr mhandle = IntPtr.Zero;
					lock (m_lock)
					{
						mhandle = add_member(conference.Handle, ifaceAddr);
					}
					if (mhandle == IntPtr.Zero)
					{
						return null;
					}

					HALMemberImpl m = new HALMemberImpl();
					m.SetHandle(mhandle);
					m.SetConference(conference);

					return m;
				}
			}
			catch { }
			return null;
		}


		/// <summary>
		/// Wrapper over remove_member
		/// </summary>
		/// <param name="conference"></param>
		/// <param name="member"></param>
		internal static void Conference_RemoveMember(HALConference conference, HALMember member)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero
					&& member.Handle != IntPtr.Zero)
				{
					// call native function

					lock (m_lock)
					{
						remove_member(conference.Handle, member.Handle);
					}
					(member as HALMemberImpl).SetHandle(IntPtr.Zero);
				}
			} catch { }
		}

		internal static bool Member_GetInputChannelAddress(HALMember member, ref IPAddress address, ref ushort port)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					// call native function
					uint outAddress = 0;
					lock (m_lock)
					{
						// Port is written through even when the call fails, so callers reset it
						// before each call.
						if (!get_input_channel_address(member.Handle, ref outAddress, ref port))
						{
							return false;
						}
					}
					// IPAddress(long) takes the value in network byte order layout, the reverse of
					// the conversion in Conference_AddMember.
					address = new IPAddress(outAddress);
					return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Zero both for no channels and for any error or missing handle.
		/// </summary>
		internal static uint Member_GetOutputChannelCount(HALMember member)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					// call native function
					lock (m_lock)
					{
						return get_output_channel_count(member.Handle);
					}
				}
			}
			catch { }
			return 0;
		}

		internal static bool Member_GetOutputChannelAddress(HALMember member, uint channelIndex, ref IPAddress address, ref ushort port)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					// call native function
					uint outAddress = 0;
					lock (m_lock)
					{
						if (!get_output_channel_address(member.Handle, channelIndex, ref outAddress, ref port))
						{
							return false;
						}
					}
					address = new IPAddress(outAddress);
					return true;
				}
			}
			catch { }
			return false;
		}

		internal static void Member_SetVisible(HALConference conference, HALMember member1, HALMember member2, bool visibe)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero
					&& member1.Handle != IntPtr.Zero
					&& member2.Handle != IntPtr.Zero)
				{
					// Like the other wrappers, this native call is made under m_lock.
					lock (m_lock)
					{
						set_visible(conference.Handle, member1.Handle, member2.Handle, visibe);
					}
				}
			}
			catch { }
		}
	}
}
