using System;
using System.Collections;
using System.Threading;

namespace lanvaria.Objects
{
	/// <summary>
	/// An item kept in a TemporarilyStorage: its id, the tick it was stored at and how long it may
	/// stay (ms).
	/// </summary>
	public interface IStorageItem
	{
		string StoreId { get; }
		uint StoreTick { get; }
		uint StoreInterval { get; }
	}

	/// <summary>
	/// Called when an item leaves the store, bytimeout telling whether its time ran out.
	/// </summary>
	public delegate void StorageDeleteInvoker(IStorageItem item, bool bytimeout);

	/// <summary>
	/// Keeps items by id; every checkinterval ms the items whose StoreInterval has passed are
	/// removed, and each removal is passed to the delete handler.
	/// </summary>
	public class TemporarilyStorage
	{
		private readonly Hashtable m_Items = new Hashtable();
		private readonly StorageDeleteInvoker m_DeleteInvoker;
		private readonly Timer m_Timer;

		public TemporarilyStorage(int checkinterval, StorageDeleteInvoker deleteinvoker)
		{
			m_DeleteInvoker = deleteinvoker;
			m_Timer = new Timer(new TimerCallback(OnTimer), null, checkinterval, checkinterval);
		}

		public void AddItem(IStorageItem item)
		{
			lock (m_Items.SyncRoot)
			{
				m_Items[item.StoreId] = item;
			}
		}

		public void DeleteItem(string storeid)
		{
			IStorageItem item;
			lock (m_Items.SyncRoot)
			{
				item = m_Items[storeid] as IStorageItem;
				if (item == null)
					return;
				m_Items.Remove(storeid);
			}
			OnDelete(item, false);
		}

		public void DeleteItem(IStorageItem item)
		{
			DeleteItem(item.StoreId);
		}

		private void OnTimer(object state)
		{
			uint now = (uint)Environment.TickCount;
			ArrayList expired = new ArrayList();
			lock (m_Items.SyncRoot)
			{
				foreach (IStorageItem item in m_Items.Values)
				{
					if (unchecked(now - item.StoreTick) > item.StoreInterval)
						expired.Add(item);
				}
				foreach (IStorageItem item in expired)
					m_Items.Remove(item.StoreId);
			}
			foreach (IStorageItem item in expired)
				OnDelete(item, true);
		}

		private void OnDelete(IStorageItem item, bool bytimeout)
		{
			if (m_DeleteInvoker != null)
				m_DeleteInvoker(item, bytimeout);
		}
	}
}
