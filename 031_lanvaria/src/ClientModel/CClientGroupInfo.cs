using System;

namespace lanvaria.Objects
{
	/// <summary>A group of clients; a user's own, or common (empty owner).</summary>
	[Serializable]
	public class CClientGroupInfo : IComparable
	{
		public Guid Id { get; set; } = Guid.NewGuid();
		public string Name { get; set; } = "";
		public Guid OwnerUserId { get; set; }
		/// <summary>The clients in the group, as the server lists them with the group.</summary>
		public ClientCollection Clients { get; set; } = new ClientCollection();

		/// <summary>Groups sort by name.</summary>
		public int CompareTo(object obj)
		{
			CClientGroupInfo g = obj as CClientGroupInfo;
			return String.Compare(Name, g == null ? null : g.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
