using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An object's id with its display name, as the server lists users, groups and other objects.
	/// Two of them are equal when their ids are; they sort by name.
	/// </summary>
	[Serializable]
	public partial class CGuidString : IComparable
	{
		private Guid m_Id;
		private string m_Name;

		public CGuidString()
		{
			m_Name = "";
		}

		public CGuidString(Guid id, string name)
		{
			m_Id = id;
			m_Name = name;
		}

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public override string ToString()
		{
			return m_Name;
		}

		public override bool Equals(object obj)
		{
			CGuidString gs = obj as CGuidString;
			return gs != null && gs.m_Id == m_Id;
		}

		public override int GetHashCode()
		{
			return m_Id.GetHashCode();
		}

		public int CompareTo(object obj)
		{
			CGuidString gs = obj as CGuidString;
			return String.Compare(m_Name, gs == null ? null : gs.m_Name, StringComparison.CurrentCultureIgnoreCase);
		}
	}

	/// <summary>
	/// A list of CGuidString as the server returns it (Info_GetAllUsersGS).
	/// </summary>
	[Serializable]
	public partial class GuidStringItemCollection : List<CGuidString>
	{
	}
}
