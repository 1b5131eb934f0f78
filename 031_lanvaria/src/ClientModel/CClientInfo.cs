using System;

namespace lanvaria.Objects
{
	/// <summary>A client of the office (Clients screen): name, contacts, groups and whose it is.</summary>
	[Serializable]
	public class CClientInfo : IComparable
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public string Name { get; set; } = "";
		/// <summary>The user whose own client it is; empty for a common client.</summary>
		public Guid OwnerUserId { get; set; }
		public ClientContactCollection Contacts { get; set; } = new ClientContactCollection();
		public ClientGroupCollection Groups { get; set; } = new ClientGroupCollection();

		/// <summary>Clients sort by name.</summary>
		public int CompareTo(object obj)
		{
			CClientInfo c = obj as CClientInfo;
			return String.Compare(Name, c == null ? null : c.Name, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
