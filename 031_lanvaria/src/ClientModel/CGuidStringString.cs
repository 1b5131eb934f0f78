using System;

namespace lanvaria.Objects
{
	/// <summary>An object's id and name with a line describing it (a route or an external line as the script editor lists them).</summary>
	[Serializable]
	public class CGuidStringString : CGuidString
	{
		private string m_Description = "";

		public CGuidStringString()
		{
		}

		public CGuidStringString(Guid id, string name, string description) : base(id, name)
		{
			Description = description;
		}

		public string Description { get { return m_Description; } set { m_Description = value ?? ""; } }
	}
}
