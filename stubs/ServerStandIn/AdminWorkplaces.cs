// Stand-in for the product's telephony server: the office network map (013 Workplaces). The map
// is kept as the client saves it (its XML) and given back; one session at a time holds the map's
// edit lock, and a save from another session is refused. No telephony stands behind it: a test
// ring is not supported.
using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.ServerStandIn
{
	public partial class ClientHandler
	{
		public bool Admin_SetMonopoly(string what)
		{
			return Server.TakeMonopoly(what, Current) == m_Session;
		}

		public void Admin_ClearMonopoly(string what)
		{
			Server.ReleaseMonopoly(what, Current);
		}

		public byte[] Admin_LoadWPStreamArray()
		{
			RequireLogin();
			lock (Server.AdminLock) return Server.Map;
		}

		/// <summary>Keeps the map; refused (as an error of storing it) while another session edits the map.</summary>
		public Exception[] Admin_SaveWPStreamArray(byte[] data)
		{
			Session holder = Server.TakeMonopoly("WP", Current);
			if (holder != m_Session)
				return new Exception[] { new InvalidOperationException("The office map is being edited by " + holder.User.NonEmptyName), null, null };
			lock (Server.AdminLock) Server.Map = data;
			return null;
		}

		/// <summary>This server keeps no IP settings apart from the map.</summary>
		public string Admin_WP_GetIPStreamConfig()
		{
			RequireLogin();
			return "";
		}

		/// <summary>A value of the settings of the data file and the admin, or null.</summary>
		public object System_GetServerConfigurationValue(string name)
		{
			RequireLogin();
			lock (Server.AdminLock) return Server.Settings[name];
		}

		public GuidStringItemCollection Info_GetAllGroupsGS_DB()
		{
			return Admin_UserGroup_GetGroupsDBInGS();
		}

		/// <summary>The lines of the server of this name; serverNotFound when it has none.</summary>
		public EReturnCode Admin_Lines_Update(ref ExtLineItemCollection extlines, ref IntLineItemCollection intlines, Guid idserver, string name, int number, string address)
		{
			RequireLogin();
			lock (Server.AdminLock)
			{
				extlines = new ExtLineItemCollection();
				intlines = new IntLineItemCollection();
				extlines.AddRange(Server.ExtLines.FindAll(l => String.Equals(l.ServerName, name, StringComparison.OrdinalIgnoreCase)));
				intlines.AddRange(Server.IntLines.FindAll(l => String.Equals(l.ServerName, name, StringComparison.OrdinalIgnoreCase)));
			}
			return extlines.Count + intlines.Count == 0 ? EReturnCode.serverNotFound : EReturnCode.Ok;
		}

		/// <summary>No telephony stands behind this server.</summary>
		public ETestModeResult Admin_OfficeMap_TestMode_Start(Guid idline, object channel, int seconds)
		{
			RequireLogin();
			return ETestModeResult.NotSupported;
		}

		public void Admin_OfficeMap_TestMode_Ring(Guid idline, object channel)
		{
			RequireLogin();
		}
	}

	public partial class StandInServer
	{
		private readonly Hashtable m_Monopolies = new Hashtable();

		/// <summary>The office map as last saved (its XML), or null.</summary>
		public byte[] Map;

		/// <summary>Gives the lock of what to s if it is free (or its holder has left); returns the session that holds it.</summary>
		public Session TakeMonopoly(string what, Session s)
		{
			lock (m_Lock)
			{
				Session holder = m_Monopolies[what] as Session;
				if (holder == null || !m_Sessions.Contains(holder)) m_Monopolies[what] = holder = s;
				return holder;
			}
		}

		public void ReleaseMonopoly(string what, Session s)
		{
			lock (m_Lock)
				if (m_Monopolies[what] == s) m_Monopolies.Remove(what);
		}
	}
}
