using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An indicator of the call centre: a figure the server computes again and again (by its SQL
	/// query, Parameters), broken down by Filter, with a low and a high alarm value.
	/// </summary>
	[Serializable]
	public class CCubeIndicator
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public string Description { get; set; } = "";
		public ECubeIndicatorType Type { get; set; }
		public EIndicatorFilter Filter { get; set; }
		/// <summary>The parameters of its type: a CCubeIndicatorSQL for an SQL indicator.</summary>
		public object Parameters { get; set; }
		public double LowValue { get; set; }
		public double HighValue { get; set; }
		/// <summary>Not yet saved on the server.</summary>
		public bool IsJustCreated { get; set; }
		/// <summary>The privileges the user holds on it (PolicyConstants.PrivilegeId_*).</summary>
		public List<Guid> UserPrivileges { get; set; } = new List<Guid>();

		/// <summary>Puts the name in the user's language: a name that is a language key ("#key") is looked up.</summary>
		public void Localize()
		{
			if (Name != null && Name.StartsWith("#")) Name = Lang.Get(Name.Substring(1), Name.Substring(1));
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
