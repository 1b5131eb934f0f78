using System;
using System.Collections;


namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a collection of buddy groups.
	/// </summary>
	public sealed class BuddyGroupCollection : ICollection
	{
		BuddyManager manager;
		ArrayList groups = new ArrayList();

		/// <summary>
		/// Existing groups come from SSI items of type BuddyGroup, taken once at construction;
		/// later SSI changes do not show here unless they pass through Add or Remove.
		/// </summary>
		internal BuddyGroupCollection(BuddyManager manager)
		{
			this.manager = manager;

			foreach (SsiItem item in manager.Ssi)
			{
				if (item.Type == SsiItemType.BuddyGroup)
				{
					groups.Add(new BuddyGroup(manager, item));
				}
			}
		}

		/// <summary>
		/// Adds a buddy group to the collection.
		/// </summary>
		/// <param name="group">The group to add.</param>
		/// <param name="callback">The method to be called when group was successfully added.</param>
		public void Add(BuddyGroup group, EventHandler callback)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}

			// A group belongs to at most one manager; a group that is already attached must be
			// removed before it can be added again.
			if (group.manager != null)
			{
				throw new ArgumentException("The group is already added to a manager!");
			}

			// Local state is updated before the SSI request, so the group appears in the
			// collection before the server confirms it, and the callback fires only on
			// confirmation.
			group.manager = manager;
			groups.Add(group);
			manager.AddToSsi(group, callback);
		}

		/// <summary>
		/// Removes a buddy group from the collection.
		/// </summary>
		/// <param name="group">The group to remove.</param>
		/// <param name="callback">The method to be called when group was successfully removed.</param>
		public void Remove(BuddyGroup group, EventHandler callback)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}

			if (group.manager != manager)
			{
				throw new ArgumentException("The group is not added to this manager!");
			}

			// The group is detached locally before the SSI removal is requested.
			group.manager = null;
			groups.Remove(group);
			manager.RemoveFromSsi(group, callback);
		}

		#region ICollection Members

		/// <summary>
		/// Returns the number of buddy groups in the collection.
		/// </summary>
		/// <value></value>
		public int Count
		{
			get
			{
				return groups.Count;
			}
		}

		/// <summary>
		/// Returns an object that can be used to synchronize access to the collection.
		/// </summary>
		/// <value></value>
		public object SyncRoot
		{
			get
			{
				return groups.SyncRoot;
			}
		}

		/// <summary>
		/// Returns <b>false</b> because thread safety is not guaranteed.
		/// </summary>
		/// <value></value>
		public bool IsSynchronized
		{
			get
			{
				return groups.IsSynchronized;
			}
		}

		/// <summary>
		/// Copies items from the collection to an <see cref="System.Array"/>.
		/// </summary>
		/// <param name="array">The array to copy the elements to.</param>
		/// <param name="index">The index where copying will be started.</param>
		public void CopyTo(Array array, int index)
		{
			groups.CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator for iteration through collection elements.
		/// </summary>
		/// <returns>Returns an enumerator.</returns>
		public IEnumerator GetEnumerator()
		{
			return groups.GetEnumerator();
		}

		#endregion

	}
}
