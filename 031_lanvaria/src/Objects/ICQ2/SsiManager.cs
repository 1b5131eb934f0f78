using System;
using System.Collections;

namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Holds the server-stored contact list (SSI items) of a connection, as received by
	/// <see cref="RequestSsiDataSequence"/>, for the <see cref="BuddyManager"/>.
	/// </summary>
	public sealed class SsiManager : IEnumerable
	{
		ArrayList items = new ArrayList();
		DateTime lastModification;

		/// <summary>
		/// The connection the list belongs to; SSI edits are sent on it.
		/// </summary>
		internal ISnacConnection Connection;

		public int ItemCount
		{
			get { return this.items.Count; }
		}

		/// <summary>
		/// When the held list was last set or changed.
		/// </summary>
		public DateTime LastModification
		{
			get { return this.lastModification; }
		}

		public void SetList(ICollection items)
		{
			this.items = new ArrayList(items);
			this.lastModification = DateTime.Now;
		}

		internal void Add(SsiItem item)
		{
			this.items.Add(item);
			this.lastModification = DateTime.Now;
		}

		internal void Remove(SsiItem item)
		{
			this.items.Remove(item);
			this.lastModification = DateTime.Now;
		}

		internal SsiItem Find(ushort groupID, ushort buddyID)
		{
			foreach (SsiItem item in this.items)
				if (item.GroupID == groupID && item.BuddyID == buddyID)
					return item;
			return null;
		}

		/// <summary>
		/// An ID one above the highest in use: a group ID for groups, a buddy ID otherwise.
		/// </summary>
		internal ushort NewID(bool group)
		{
			ushort max = 0;
			foreach (SsiItem item in this.items)
			{
				ushort id = group ? item.GroupID : item.BuddyID;
				if (id > max)
					max = id;
			}
			return (ushort)(max + 1);
		}

		public IEnumerator GetEnumerator()
		{
			return this.items.GetEnumerator();
		}
	}
}
