using System;
using System.Collections;


namespace lanvaria.Objects.ICQ2
{
	/// <summary>
	/// Represents a collection of buddies.
	/// </summary>
	public sealed class BuddyCollection : ICollection
	{
		BuddyGroup group;
		BuddyManager manager;
		ArrayList buddies = new ArrayList();

		/// <summary>
		/// A group's list holds the SSI buddies whose GroupID matches; it stays empty if the group
		/// has no manager yet.
		/// </summary>
		internal BuddyCollection(BuddyGroup group)
		{
			this.group = group;

			if ( group.manager != null)
			{
				foreach (SsiItem item in group.manager.Ssi)
				{
					if ( item.Type != SsiItemType.Buddy)
					{
						continue;
					}

					if ( item.GroupID != group.GroupID)
					{
						continue;
					}

					buddies.Add(new Buddy(group, item));
				}
			}
		}

		/// <summary>
		/// The manager-level list holds only buddies whose GroupID matches no known group. It reads
		/// manager.Groups, so that must be built first.
		/// </summary>
		internal BuddyCollection(BuddyManager manager)
		{
			this.manager = manager;

			foreach (SsiItem item in manager.Ssi)
			{
				if (item.Type != SsiItemType.Buddy)
				{
					continue;
				}

				bool found = false;
				foreach (BuddyGroup group in manager.Groups)
				{
					if (item.GroupID == group.GroupID)
					{
						found = true;
						break;
					}
					
				}
					
				if (found)
				{
					continue;
				}

				buddies.Add(new Buddy(null, item));
			}
		}

		/// <summary>
		/// Adds a buddy to the collection.
		/// </summary>
		/// <param name="buddy">The buddy to add.</param>
		/// <param name="callback">The method to be called when buddy was successfully added.</param>
		public void Add(Buddy buddy, EventHandler callback)
		{
			if (buddy == null)
			{
				throw new ArgumentNullException("buddy");
			}

			if (buddy.group != null)
			{
				throw new ArgumentException("The buddy is already added to a group!");
			}

			// In the manager-level list the group field is null, so buddies added here stay
			// ungrouped.
			buddy.group = group;
			buddies.Add(buddy);

			// SSI is updated through the collection's manager or the group's manager. With
			// neither, the callback runs at once because there is nothing to send.
			if (manager != null)
			{
				manager.AddToSsi(buddy, callback);
			}
			else if (group.manager != null)
			{
				group.manager.AddToSsi(buddy, callback);
			} 
			else if (callback != null)
			{
				callback(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Removes a buddy from the collection.
		/// </summary>
		/// <param name="buddy">The buddy to remove.</param>
		/// <param name="callback">The method to be called when buddy was successfully removed.</param>
		public void Remove(Buddy buddy, EventHandler callback)
		{
			if (buddy == null)
			{
				throw new ArgumentNullException("buddy");
			}

			// For the manager-level list this requires buddy.group to be null, so only ungrouped
			// buddies can be removed here.
			if (buddy.group != group)
			{
				throw new ArgumentException("The buddy is not in this group!");
			}

			buddy.group = null;
			buddies.Remove(buddy);

			if (manager != null)
			{
				manager.RemoveFromSsi(buddy, null, callback);
			}
			else if (group.manager != null)
			{
				group.manager.RemoveFromSsi(buddy, group, callback);
			}
			else if (callback != null)
			{
				callback(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determines if the buddy is in a collection.
		/// </summary>
		/// <param name="buddy">The buddy to seek in the collection.</param>
		/// <returns>Returns <b>true</b> if buddy is in the collection; otherwise, <b>false</b>.</returns>
		public bool Contains(Buddy buddy)
		{
			if (buddy == null)
			{
				throw new ArgumentNullException("buddy");
			}

			return buddies.Contains(buddy);
		}

		#region ICollection Members

		/// <summary>
		/// Returns the number of items in the collection.
		/// </summary>
		/// <value></value>
		public int Count
		{
			get
			{
				return buddies.Count;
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
				return buddies.SyncRoot;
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
				return buddies.IsSynchronized;
			}
		}

		/// <summary>
		/// Copies items from the collection to the <see cref="System.Array"/>.
		/// </summary>
		/// <param name="array">The array to copy the elements to.</param>
		/// <param name="index">The index to start copying from.</param>
		public void CopyTo(Array array, int index)
		{
			buddies.CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator for iteration through collection elements.
		/// </summary>
		/// <returns>Returns an enumerator.</returns>
		public IEnumerator GetEnumerator()
		{
			return buddies.GetEnumerator();
		}

		#endregion
	}
}
