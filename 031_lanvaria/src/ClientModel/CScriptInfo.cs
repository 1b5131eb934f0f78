using System;

namespace lanvaria.Objects
{
	/// <summary>Where a script of the list is: only here, only on the server, or both.</summary>
	public enum EScriptPlaceType
	{
		Local,
		Server,
		Both,
	}

	/// <summary>
	/// A script of the scripts list: its name and kind, where its root file is locally and on the
	/// server, when each was changed, and whether it is the main IVR script.
	/// </summary>
	[Serializable]
	public class CScriptInfo
	{
		private string m_Name = "";
		private lanvaria.Service.ScriptLogicSpace.EScriptType m_Type;
		private string m_LocalPath = "";
		private string m_ServerPath = "";
		private string m_ServerMD5 = "";
		private DateTime m_LocalModified = DateTime.MinValue;
		private DateTime m_ServerModified = DateTime.MinValue;
		private bool m_IsMain;
		private Guid m_ProjectId = Guid.Empty;

		public string Name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public lanvaria.Service.ScriptLogicSpace.EScriptType Type { get { return m_Type; } set { m_Type = value; } }
		/// <summary>The root file of the script here ("" when it is only on the server).</summary>
		public string LocalPath { get { return m_LocalPath; } set { m_LocalPath = value ?? ""; } }
		/// <summary>The root file on the server, relative to the work directory ("" when it is only here).</summary>
		public string ServerPath { get { return m_ServerPath; } set { m_ServerPath = value ?? ""; } }
		public string ServerMD5 { get { return m_ServerMD5; } set { m_ServerMD5 = value ?? ""; } }
		public DateTime LocalModified { get { return m_LocalModified; } set { m_LocalModified = value; } }
		public DateTime ServerModified { get { return m_ServerModified; } set { m_ServerModified = value; } }
		public bool IsMain { get { return m_IsMain; } set { m_IsMain = value; } }
		public Guid ProjectId { get { return m_ProjectId; } set { m_ProjectId = value; } }

		/// <summary>Whether the PBX uses the script (its dial plan names it).</summary>
		public bool IsPBX { get; set; }
		/// <summary>Whether a flash (call transfer) setting uses the script.</summary>
		public bool IsFlash { get; set; }
		/// <summary>Whether the exchange with another server uses the script.</summary>
		public bool IsExchange { get; set; }
		/// <summary>Whether the server itself uses the script (a system script).</summary>
		public bool IsSystemUsed { get; set; }

		public EScriptPlaceType PlaceType
		{
			get
			{
				if (m_LocalPath != "" && m_ServerPath != "") return EScriptPlaceType.Both;
				return m_ServerPath != "" ? EScriptPlaceType.Server : EScriptPlaceType.Local;
			}
		}

		public override string ToString()
		{
			return m_Name;
		}
	}
}
