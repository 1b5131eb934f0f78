/*
 * Wraps a native video conference library: native conference and member handles become managed
 * objects, and their channel addresses become managed data. Callers create a conference through
 * HALVideoConfSrvLib, then add and remove members on that conference, and each change re-reads
 * every member's input and output channel addresses from the library. Every native call is made
 * under one shared lock. Native failures and thrown exceptions are swallowed and come back as
 * null, false or zero. Each conference, member and channel keeps the native handle it was given,
 * and destroy or remove calls set that handle back to zero.
 */
using System;
using System.Net;
using System.Collections;
using System.Runtime.InteropServices;

namespace lanvaria.VideoConf.Srv.HALWrapper
{
	/// <summary>
	/// Public view of one native conference, holding its handle and the members added to it.
	/// </summary>
	public abstract class HALConference
	{
		/// <summary>
		/// Returns null and leaves the member list unchanged when the library gives no member
		/// handle. On success it adds the member, then refreshes channels for all members, since
		/// the library may change every member's channels when one joins.
		/// </summary>
		public HALMember AddMember
				( IPAddress iface
				)
		{
			HALMember member = HALVideoConfSrvLib.Conference_AddMember(this,iface);
			if (member != null)
			{
				m_members.Add(member);
				updateChannels();
			}
			return member;
		}
		/// <summary>
		/// The member's handle is zeroed inside Conference_RemoveMember, and the member is then
		/// dropped from the list. Channels are refreshed only for the members that remain.
		/// </summary>
		public void RemoveMember
				( HALMember member
				)
		{
			HALVideoConfSrvLib.Conference_RemoveMember(this,member);
			m_members.Remove(member);
			updateChannels();
		}

		/// <summary>
		/// Zero means no native conference: it was never created or has been destroyed, and the
		/// library calls that check it are skipped.
		/// </summary>
		protected IntPtr m_handle = IntPtr.Zero;
		public IntPtr Handle
		{
			get
			{
				return m_handle;
			}
		}

		/// <summary>
		/// Exposed directly through HALMembers, so callers can see the list change.
		/// </summary>
		private ArrayList m_members = new ArrayList(16);
		public ArrayList HALMembers
		{
			get
			{
				return m_members;
			}
		}

		/// <summary>
		/// Rebuilds each member's channel objects from fresh library queries instead of patching
		/// them. A failed input query leaves the input channel null.
		/// </summary>
		private void updateChannels()
		{
			foreach ( HALMember member in m_members )
			{
				HALMemberImpl mem = member as HALMemberImpl;

				// input
				mem.SetInputChannel(null);
				// Any and 0 are the defaults passed by ref, and they are only used when the query
				// succeeds.
				IPAddress inAddr = IPAddress.Any;
				ushort inPort = 0;
				if (HALVideoConfSrvLib.Member_GetInputChannelAddress(mem,ref inAddr,ref inPort))
				{
					MemberChannelImpl inChan = new MemberChannelImpl();
					inChan.SetLocalAddress(inAddr);
					inChan.SetLocalPort(inPort);
					mem.SetInputChannel(inChan);
				}

				// outputs
				HALMemberChannel[] outChans = new HALMemberChannel[0];
				// The member is cleared to an empty array before the count is read, so it never
				// keeps stale channels from an earlier refresh.
				mem.SetOutputChannels(outChans);
				uint channelCount = HALVideoConfSrvLib.Member_GetOutputChannelCount(mem);
				// A count of zero, which the wrapper also returns on failure, gives an empty
				// array.
				outChans = new HALMemberChannel[channelCount];
				for (uint i=0; i < channelCount; i++)
				{
					IPAddress outAddr = IPAddress.Any;
					ushort outPort = 0;
					// Indexes whose query fails keep a null entry, so the array length matches the
					// reported count but it can contain nulls.
					if (HALVideoConfSrvLib.Member_GetOutputChannelAddress(mem,i,ref outAddr,ref outPort))
					{
						MemberChannelImpl outChan = new MemberChannelImpl();
						outChan.SetLocalAddress(outAddr);
						outChan.SetLocalPort(outPort);
						outChans[i] = outChan;
					}
				}
				mem.SetOutputChannels(outChans);
			}
		}
	}
	/// <summary>
	/// Only this wrapper sets the handle, which keeps the handle read-only for callers of
	/// HALConference.
	/// </summary>
	class ConferenceImpl : HALConference
	{
		public void SetHandle(IntPtr handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// One participant in a conference, with the native handle and the channels read at the last
	/// refresh.
	/// </summary>
	public abstract class HALMember
	{
		/// <summary>
		/// Makes a single library call with this member's conference, this member and the other
		/// member, in that order. Nothing is sent if any of the three handles is zero.
		/// </summary>
		public void SetVisible
				( HALMember member
				, bool visible
				)
		{
			HALVideoConfSrvLib.Member_SetVisible(m_conference,this,member,visible);
		}

		protected IntPtr m_handle = IntPtr.Zero;
		public IntPtr Handle
		{
			get
			{
				return m_handle;
			}
		}

		/// <summary>
		/// Set once when the member is created, so it still points at the conference after removal.
		/// </summary>
		protected HALConference m_conference = null;
		public HALConference HALConference
		{
			get
			{
				return m_conference;
			}
		}

		protected HALMemberChannel m_inputChannel = null;
		public HALMemberChannel InputChannel
		{
			get
			{
				return m_inputChannel;
			}
		}

		/// <summary>
		/// Starts empty rather than null, so callers can enumerate it before any refresh.
		/// </summary>
		protected HALMemberChannel[] m_outputChannels = new HALMemberChannel[0];
		public HALMemberChannel[] OutputChannels
		{
			get
			{
				return m_outputChannels;
			}
		}
	}
	class HALMemberImpl : HALMember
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

	/// <summary>
	/// One network endpoint of a member: an address and port reported by the library. The handle is
	/// never set by code here and stays zero.
	/// </summary>
	public abstract class HALMemberChannel
	{
		protected IntPtr m_handle = IntPtr.Zero;
		public IntPtr Handle
		{
			get
			{
				return m_handle;
			}
		}

		protected IPAddress m_localAddress = IPAddress.Any;
		public IPAddress LocalAddress
		{
			get
			{
				return m_localAddress;
			}
		}

		/// <summary>
		/// Stored as ushort but exposed widened to uint.
		/// </summary>
		protected ushort m_localPort = 0;
		public uint LocalPort
		{
			get
			{
				return m_localPort;
			}
		}
	}
	class MemberChannelImpl : HALMemberChannel
	{
		public void SetHandle(IntPtr handle)
		{
			m_handle = handle;
		}
		public void SetLocalAddress(IPAddress address)
		{
			m_localAddress = address;
		}
		public void SetLocalPort(ushort port)
		{
			m_localPort = port;
		}
	}

	/// <summary>
	/// Static gateway to the native DLL. The private externs are only reached through these
	/// wrappers, and each wrapper takes m_lock and turns exceptions into neutral results.
	/// </summary>
	public class HALVideoConfSrvLib
	{
		// Function declarations from lanvaria.VideoConf.Srv.HAL.dll
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="init_lib", CharSet=CharSet.Unicode)]
		private static extern bool init_lib(string logPath);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="free_lib", CharSet=CharSet.Unicode)]
		private static extern void free_lib();
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="set_trace_flags", CharSet=CharSet.Unicode)]
		private static extern void set_trace_flags(uint flags,bool copytohal);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="set_trace_string", CharSet=CharSet.Unicode)]
		private static extern void set_trace_string(string flags,bool copytohal);

		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="create_conference", CharSet=CharSet.Unicode)]
		private static extern IntPtr create_conference();
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="destroy_conference", CharSet=CharSet.Unicode)]
		private static extern void destroy_conference(IntPtr conference_handle);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="add_member", CharSet=CharSet.Unicode)]
		private static extern IntPtr add_member(IntPtr conference_handle
				, uint local_address);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="remove_member", CharSet=CharSet.Unicode)]
		private static extern void remove_member(IntPtr conference_handle
				,IntPtr member_handle);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="set_visible", CharSet=CharSet.Unicode)]
		private static extern void set_visible(IntPtr conference_handle
				,IntPtr member1_handle
				,IntPtr member2_handle
				,bool visible);

		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="get_input_channel_address", CharSet=CharSet.Unicode)]
		private static extern bool get_input_channel_address(IntPtr member_handle
				, ref uint addr
				, ref ushort port
				);

		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="get_output_channel_count", CharSet=CharSet.Unicode)]
		private static extern uint get_output_channel_count(IntPtr member_handle);
		[DllImport("lanvaria.VideoConf.Srv.HAL.dll", EntryPoint="get_output_channel_address", CharSet=CharSet.Unicode)]
		private static extern bool get_output_channel_address(IntPtr member_handle
				, uint	chan_index
				, ref uint addr
				, ref ushort port
				);

		/// <summary>
		/// All native calls go through this one lock, so the library is entered by one thread at a
		/// time.
		/// </summary>
		private static object m_lock = new Object();
		/// <summary>
		/// Returns false when the library reports failure or when the call throws, for example if
		/// the DLL cannot be loaded.
		/// </summary>
		public static bool InitLib(string logPath)
		{
			try
			{
				lock(m_lock)
				{
					return init_lib(logPath);
				}
			}
			catch(Exception)
			{
				return false;
			}
		}
		public static void FreeLib()
		{
			try
			{
				lock(m_lock)
				{
					free_lib();
				}
			}
			catch
			{
			}
		}
		public static void SetTraceFlags
				( uint flags
				, bool copytohal
				)
		{
			try
			{
				lock(m_lock)
				{
					set_trace_flags(flags,copytohal);
				}
			}
			catch
			{
			}
		}
		public static void SetTraceFlags
				( string flags
				, bool copytohal
				)
		{
			try
			{
				lock(m_lock)
				{
					set_trace_string(flags,copytohal);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// A zero handle or an exception both give null, so callers see one failure value.
		/// </summary>
		public static HALConference CreateConference()
		{
			try
			{
				IntPtr handle = IntPtr.Zero;
				lock(m_lock)
				{
					handle = create_conference();
				}
				if (handle == IntPtr.Zero)
				{
					return null;
				}
				ConferenceImpl conference = new ConferenceImpl();
				conference.SetHandle(handle);
				return conference;
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// Zeroing the handle afterwards makes a second destroy, and any later member call on this
		/// conference, skip the library.
		/// </summary>
		public static void DestroyConference(HALConference conference)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero)
				{
					lock(m_lock)
					{
						destroy_conference(conference.Handle);
					}
					(conference as ConferenceImpl).SetHandle(IntPtr.Zero);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only the library call sits inside the lock. Creating the wrapper object happens outside
		/// it.
		/// </summary>
		internal static HALMember Conference_AddMember
				( HALConference conference
				, IPAddress iface
				)
		{
			try
			{
				if (conference.Handle != IntPtr.Zero)
				{
					uint local_address = BitConverter.ToUInt32(iface.GetAddressBytes(),0);
					IntPtr handle = IntPtr.Zero;
					lock(m_lock)
					{
						handle = add_member(conference.Handle, local_address);
					}
					if (handle == IntPtr.Zero)
					{
						return null;
					}
					HALMemberImpl member = new HALMemberImpl();
					member.SetHandle(handle);
					member.SetConference(conference);
					return member;
				}
			}
			catch
			{
			}
			return null;
		}
		internal static void Conference_RemoveMember
				( HALConference conference
				, HALMember member
				)
		{
			try
			{
				if ((conference.Handle != IntPtr.Zero) && (member.Handle != IntPtr.Zero))
				{
					lock(m_lock)
					{
						remove_member(conference.Handle, member.Handle);
					}
					(member as HALMemberImpl).SetHandle(IntPtr.Zero);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The port goes straight to the library by ref, so a failed query can still have changed
		/// it. The address is only replaced on success.
		/// </summary>
		internal static bool Member_GetInputChannelAddress
				( HALMember member
				, ref IPAddress address
				, ref ushort port
				)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					uint addr = 0;
					lock(m_lock)
					{
						if (!get_input_channel_address(member.Handle, ref addr, ref port))
						{
							return false;
						}
					}
					// This is the reverse of the packing in Conference_AddMember, so the bytes
					// come back in the same order.
					address = new IPAddress(addr);
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Zero covers three cases: the handle is zero, the library reports zero channels, or the
		/// call throws.
		/// </summary>
		internal static uint Member_GetOutputChannelCount
				( HALMember member
				)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					lock(m_lock)
					{
						return get_output_channel_count(member.Handle);
					}
				}
			}
			catch
			{
			}
			return 0;
		}
		/// <summary>
		/// channelIndex is passed to the library as given. updateChannels keeps it below the count
		/// it read just before.
		/// </summary>
		internal static bool Member_GetOutputChannelAddress
				( HALMember	member
				, uint channelIndex
				, ref IPAddress address
				, ref ushort port
				)
		{
			try
			{
				if (member.Handle != IntPtr.Zero)
				{
					uint addr = 0;
					lock(m_lock)
					{
						if (!get_output_channel_address(member.Handle, channelIndex, ref addr, ref port))
						{
							return false;
						}
					}
					address = new IPAddress(addr);
					return true;
				}
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// The conference handle is checked along with both members, so a destroyed conference
		/// turns the call into a no-op.
		/// </summary>
		internal static void Member_SetVisible
				( HALConference conference
				, HALMember member1
				, HALMember member2
				, bool visibe
				)
		{
			try
			{
				if ((conference.Handle != IntPtr.Zero)
					&& (member1.Handle != IntPtr.Zero)
					&& (member2.Handle != IntPtr.Zero)
				   )
				{
					lock(m_lock)
					{
						set_visible(conference.Handle, member1.Handle, member2.Handle, visibe);
					}
				}
			}
			catch
			{
			}
		}
	}
}
