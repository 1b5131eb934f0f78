using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// A user or a group of users: the id and name they share.
	/// </summary>
	[Serializable]
	public class CUserGroup
	{
		private Guid m_ID;
		private string m_Name = "";

		public Guid ID
		{
			get { return m_ID; }
			set { m_ID = value; }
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
	}
}
