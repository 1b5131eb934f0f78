/*
 * Represents a named buddy group. Groups built from a stored item carry a manager and group ID.
 * Groups built from a name alone have neither, so renaming them does nothing.
 */
using System;

namespace lanvaria.Objects.ICQ2
{
	public sealed class BuddyGroup
	{
		public BuddyGroup(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			this.name = name;
		}

		internal BuddyGroup(BuddyManager manager, SsiItem item)
		{
			this.manager = manager;
			this.name = item.Name;
			this.groupID = item.GroupID;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public void ChangeName(string newName, EventHandler callback)
		{
			if (newName == null)
			{
				throw new ArgumentNullException("newName");
			}
			// Without a manager the method returns before touching the name, so a standalone group
			// keeps its old name and the callback is never passed on.
			if (this.manager == null)
			{
				return;
			}
			// The local name is set before the manager call, so Name shows the new value at once.
			this.name = newName;
			this.manager.ChangeName(this.groupID, 0, newName, callback);
		}

		public ushort GroupID
		{
			get
			{
				return this.groupID;
			}
		}

		public BuddyCollection Buddies
		{
			get
			{
				// The collection is created on first access, constructed with this group, and
				// reused afterwards.
				if (this.buddies == null)
				{
					this.buddies = new BuddyCollection(this);
				}
				return this.buddies;
			}
		}

		public override string ToString()
		{
			return string.Format("[BuddyGroup: ID = {0}, Name = {1}]", this.groupID, this.name);
		}

		internal BuddyManager manager;

		internal ushort groupID;

		private string name;

		private BuddyCollection buddies;
	}
}
