using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A statistics report of the call centre: how it is formed (Type, its query in Parameters, a
	/// CCubeReportSQL), how it is shown (ViewType, ViewTag 1 for a joined scale), how often it is
	/// refreshed and the groups (folders) it is listed in. Two are equal when their ids are.
	/// </summary>
	[Serializable]
	public class CCubeReport
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public ECubeReportType Type { get; set; }
		public EReportViewType ViewType { get; set; }
		public int ViewTag { get; set; }
		public object Parameters { get; set; }
		/// <summary>The refresh period, seconds; 0 none.</summary>
		public int TimerSec { get; set; }
		/// <summary>The groups it is listed in, "; "-separated.</summary>
		public string GroupName { get; set; } = "";
		public bool IsJustCreated { get; set; }
		public List<Guid> UserPrivileges { get; set; } = new List<Guid>();

		/// <summary>The groups of GroupName.</summary>
		public string[] Groups
		{
			get { return (GroupName ?? "").Split(new string[] { "; " }, StringSplitOptions.RemoveEmptyEntries); }
		}

		/// <summary>Puts the name in the user's language: a name that is a language key ("#key") is looked up.</summary>
		public void Localize()
		{
			if (Name != null && Name.StartsWith("#")) Name = Lang.Get(Name.Substring(1), Name.Substring(1));
		}

		public override bool Equals(object obj)
		{
			CCubeReport r = obj as CCubeReport;
			return r != null && r.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
