/*
 * Wraps an ArrayList and locks on its SyncRoot for mutations and lookups. It can switch into a
 * sorted mode that keeps elements ordered by internal_Compare. In sorted mode, Add, Insert,
 * AddRange and the indexer setter use binary insertion, and equal elements go after the existing
 * run of equals. Remove and IndexOf/Contains use binary search only when RemoveModeSorted or
 * IndexOfModeSorted is also set; each search finds the run of compare-equal items, then matches
 * the exact item with Equals. Null values are rejected on every insert path, so lookups for null
 * return -1 or false at once.
 */
using System;
using System.Collections;

namespace Lanvaria.WebServerLibrary.Objects
{
	/// <summary>
	/// Synchronized list with a switchable sorted mode.
	/// </summary>
	[Serializable]
	public class SortSwitchCollection: IList
	{
		private System.Collections.ArrayList m_List = null;

		private volatile bool m_Sorted = false;
		public bool Sorted
		{
			get
			{
				return (m_Sorted);
			}
			// Turning the mode on sorts the current contents once with internal_Compare. Turning
			// it off keeps the current order, and later adds simply append.
			set
			{
				lock(m_List.SyncRoot)
				{
					if(m_Sorted == value)
						return;

					if(value)
						m_List.Sort(new InternalComparer(this));

					m_Sorted = value;
				}
			}
		}

		/// <summary>
		/// When true and Sorted is on, IndexOf and Contains use binary search; otherwise they scan
		/// linearly with ArrayList's own search.
		/// </summary>
		private volatile bool m_IndexOfModeSorted = false;
		public bool IndexOfModeSorted
		{
			get
			{
				return(m_IndexOfModeSorted);
			}
			set
			{
				m_IndexOfModeSorted = value;
			}
		}

		/// <summary>
		/// Defaults to true, so Remove in sorted mode uses binary search unless this is switched
		/// off.
		/// </summary>
		private volatile bool m_RemoveModeSorted = true;
		public bool RemoveModeSorted
		{
			get
			{
				return(m_RemoveModeSorted);
			}
			set
			{
				m_RemoveModeSorted = value;
			}
		}

		public SortSwitchCollection()
		{
			m_List = new ArrayList();
		}

		~SortSwitchCollection()
		{
			if(m_List != null)
				m_List.Clear();
		}

		/// <returns>position</returns>
		private int Add_Sorted(object val)
		{
			int x0, xm, xl;

			xl = m_List.Count;

			if(xl == 0)
			{
				m_List.Add(val);
				return 0;
			}

			object first = m_List[0];
			int compareFirst = this.internal_Compare(first, val);

			// Checking both ends first handles new minimums, new maximums and equal boundaries, so
			// the loop only runs when the first item is less than val and the last is greater.
			if(compareFirst > 0)
			{
				m_List.Insert(0, val);
				return 0;
			}
			else if(compareFirst == 0)
			{
				// An item equal to the first one goes in after the whole run of equals, not at
				// index 0.
				return this.internal_Add_Sorted(0, val);
			}

			object last = m_List[xl - 1];

			if(this.internal_Compare(last, val) < 0)
			{
				m_List.Add(val);
				return xl;
			}

			x0 = 0;
			xm = xl - 1;

			while(true)
			{
				int xc = (x0 + xm) / 2;

				if(xc == x0) // if x1 == x0 + 1
				{
					m_List.Insert(xm, val);
					return xm;
				}

				object cc = m_List[xc];
				int compc = this.internal_Compare(cc, val);

				if(compc == 0)
				{
					return this.internal_Add_Sorted(xc, val);
				}
				else if(compc < 0)
				{
					x0 = xc;
				}
				else
				{
					xm = xc;
				}
			}
		}

		/// <returns>position | -1 (not found)</returns>
		private int Remove_Sorted(object val)
		{
			int x0, xm, xl;

			xl = m_List.Count;

			if(xl == 0)
				return -1;

			object first = m_List[0];
			int compareFirst = this.internal_Compare(first, val);

			if(compareFirst > 0)
				return -1;

			if(compareFirst == 0)
				return this.internal_RemoveEqual_Sorted(0, val);

			object last = m_List[xl - 1];
			int compareLast = this.internal_Compare(last, val);

			if(compareLast < 0)
				return -1;

			if(compareLast == 0)
				return this.internal_RemoveEqual_Sorted(xl - 1, val);

			x0 = 0;
			xm = xl - 1;

			while(true)
			{
				int xc = (x0 + xm) / 2;

				if(xc == x0) // if x1 == x0 + 1
				{
					return -1;
				}

				object cc = m_List[xc];
				int compc = this.internal_Compare(cc, val);

				if(compc == 0)
				{
					return this.internal_RemoveEqual_Sorted(xc, val);
				}
				else if(compc < 0)
				{
					x0 = xc;
				}
				else
				{
					xm = xc;
				}
			}
		}

		private int IndexOf_Sorted(object val)
		{
			return this.IndexOf_Sorted(val, 0, m_List.Count);
		}

		private int IndexOf_Sorted(object val, int startIndex)
		{
			return this.IndexOf_Sorted(val, startIndex, m_List.Count - startIndex);
		}

		/// <summary>
		/// Clamps the window first: startIndex -2 with count 5 becomes startIndex 0 with count 3,
		/// and a count that runs past the end is cut down to Count - startIndex.
		/// </summary>
		private int IndexOf_Sorted(object val, int startIndex, int count)
		{
			int x0, xm, xl;

			xl = m_List.Count;

			if(startIndex < 0)
			{
				count += startIndex;
				startIndex = 0;
			}
			if(count + startIndex > xl)
			{
				count = xl - startIndex;
			}

			if(xl <= startIndex)
				return -1;

			if(count <= 0)
				return -1;

			int xe = startIndex + count - 1;

			object first = m_List[startIndex];
			int compareFirst = this.internal_Compare(first, val);

			if(compareFirst > 0)
				return -1;

			if(compareFirst == 0)
				return this.internal_IndexOfEqual_Sorted(startIndex, val, startIndex, count);

			object last = m_List[xe];
			int compareLast = this.internal_Compare(last, val);

			if(compareLast < 0)
				return -1;

			if(compareLast == 0)
				return this.internal_IndexOfEqual_Sorted(xe, val, startIndex, count);

			x0 = startIndex;
			xm = xe;

			while(true)
			{
				int xc = (x0 + xm) / 2;

				if(xc == x0) // if x1 == x0 + 1
				{
					return -1;
				}

				object cc = m_List[xc];
				int compc = this.internal_Compare(cc, val);

				if(compc == 0)
				{
					return this.internal_IndexOfEqual_Sorted(xc, val, startIndex, count);
				}
				else if(compc < 0)
				{
					x0 = xc;
				}
				else
				{
					xm = xc;
				}
			}
		}

		/// <summary>
		/// Null sorts before everything. Otherwise it uses the first operand's IComparable, or the
		/// second's with the sign flipped, and falls back to comparing the ToString texts.
		/// </summary>
		private int internal_Compare(object a, object b)
		{
			if(a == null)
				return -1;
			if(b == null)
				return 1;

			IComparable ca = a as IComparable;
			IComparable cb = b as IComparable;

			if(ca != null)
			{
				return (ca.CompareTo(b));
			}
			else if(cb != null)
			{
				return (-cb.CompareTo(a));
			}

			return (a.ToString().CompareTo(b.ToString()));
		}

		private class InternalComparer : IComparer
		{
			private SortSwitchCollection m_Owner;
			public InternalComparer(SortSwitchCollection owner){ m_Owner = owner; }
			public int Compare(object a, object b){ return m_Owner.internal_Compare(a, b); }
		}

		/// <summary>
		/// Walks forward from pos over items that compare equal to val and inserts right after the
		/// last of them. For [2,2,2,5] with pos 0 it stops at index 2 and inserts at 3.
		/// </summary>
		private int internal_Add_Sorted(int pos, object val)
		{
			int x = pos;

			while(x < m_List.Count - 1)
			{
				x++;

				object c = m_List[x];
				int comp = internal_Compare(c, val);

				if(comp != 0)
				{
					x--;
					break;
				}
			}

			m_List.Insert(x + 1, val);

			return x + 1;
		}

		/// <summary>
		/// Steps back to the first item of the equal run, then walks forward and removes the first
		/// item that is Equals to val. It returns that index, or -1 once it reaches an item that
		/// compares differently.
		/// </summary>
		private int internal_RemoveEqual_Sorted(int pos, object val)
		{
			int x;

			x = pos;

			while(x > 0)
			{
				x--;

				object c = m_List[x];
				int comp = internal_Compare(c, val);

				if(comp != 0)
				{
					x++;
					break;
				}
			}

			for(; x < m_List.Count; x++)
			{
				object c = m_List[x];

				// Items before pos are known to be equal from the backward walk, so only the ones
				// after it need a compare check.
				if(x > pos)
				{
					int comp = internal_Compare(c, val);
					if(comp != 0)
						return -1;
				}

				// Compare-equal is not enough for removal; it must also be the same item by
				// Equals, so distinct items that sort equal are kept.
				if(c.Equals(val))
				{
					m_List.RemoveAt(x);
					return x;
				}
			}

			return (-1);
		}

		/// <summary>
		/// Same run scan as internal_RemoveEqual_Sorted, but the backward walk stops at startIndex,
		/// the forward walk stops at the end of the window, and nothing is removed.
		/// </summary>
		private int internal_IndexOfEqual_Sorted(int pos, object val, int startIndex, int count)
		{
			int x;

			x = pos;

			while(x > startIndex)
			{
				x--;

				object c = m_List[x];
				int comp = internal_Compare(c, val);

				if(comp != 0)
				{
					x++;
					break;
				}
			}

			for(int countx = Math.Min(startIndex + count, m_List.Count); x < countx; x++)
			{
				object c = m_List[x];

				if(x > pos)
				{
					int comp = internal_Compare(c, val);
					if(comp != 0)
						return -1;
				}

				if(c.Equals(val))
				{
					return x;
				}
			}

			return (-1);
		}

		#region IList Members

		public virtual int Add(object value)
		{
			if(value == null)
				throw new ArgumentNullException();

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					return(this.Add_Sorted(value));
				}
				else
				{
					return m_List.Add(value);
				}
			}
		}

		public virtual void AddRange(System.Collections.ICollection c)
		{
			if(c == null)
				throw new ArgumentNullException();

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					IEnumerator ie;

					ie = c.GetEnumerator();
					while(ie.MoveNext())
					{
						this.Add_Sorted(ie.Current);
					}
				}
				else
				{
					IEnumerator ie;

					ie = c.GetEnumerator();
					while(ie.MoveNext())
					{
						m_List.Add(ie.Current);
					}
				}
			}
		}

		/// <summary>
		/// In sorted mode the index argument is ignored, and the returned value is the position
		/// where the item actually went.
		/// </summary>
		public virtual int Insert(int index, object value)
		{
			if(value == null)
				throw new ArgumentNullException();

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					return(this.Add_Sorted(value));
				}
				else
				{
					m_List.Insert(index, value);
					return (index);
				}
			}
		}

		public virtual int Remove(object value)
		{
			if(value == null)
				throw new ArgumentNullException();

			// synch
			lock(m_List.SyncRoot)
			{
				int index;

				// Binary removal runs only when both flags are set; otherwise the list is scanned
				// and the first Equals match is removed.
				if(m_Sorted && m_RemoveModeSorted)
				{
					return(this.Remove_Sorted(value));
				}
				else
				{
					index = m_List.IndexOf(value);
					if(index >= 0)
						m_List.RemoveAt(index);
					return (index);
				}
			}
		}

		public virtual void RemoveAt(int index)
		{
			// synch
			lock(m_List.SyncRoot)
			{
				m_List.RemoveAt(index);
			}
		}

		public virtual bool Contains(object value)
		{
			if(value == null)
				return false;

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				{
					return(this.IndexOf_Sorted(value) >= 0);
				}
				else
				{
					return this.m_List.Contains(value);
				}
			}
		}

		/// <summary>
		/// Does nothing while Sorted is on, so the order kept by sorted mode cannot be replaced by
		/// another comparer.
		/// </summary>
		public virtual void Sort(System.Collections.IComparer comparer)
		{
			if(m_Sorted)
				return;

			// synch
			lock(m_List.SyncRoot)
			{
				m_List.Sort(comparer);
			}
		}

		public virtual void Sort()
		{
			if(m_Sorted)
				return;

			// Synch
			lock(m_List.SyncRoot)
			{
				m_List.Sort();
			}
		}

		public virtual void Clear()
		{
			// synch
			lock(m_List.SyncRoot)
			{
				m_List.Clear();
			}
		}

		public virtual int IndexOf(object value)
		{
			if(value == null)
				return -1;

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
					return(this.IndexOf_Sorted(value));
				else
					return this.m_List.IndexOf(value);
			}
		}

		public virtual int IndexOf(object value, int startIndex)
		{
			if(value == null)
				return -1;

			// synch
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				    return(this.IndexOf_Sorted(value, startIndex));
				else
					return this.m_List.IndexOf(value, startIndex);
			}
		}

		public virtual int IndexOf(object value, int startIndex, int count)
		{
			if(value == null)
				return -1;

			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
					return(this.IndexOf_Sorted(value, startIndex, count));
				else
					return this.m_List.IndexOf(value, startIndex, count);
			}
		}

		public virtual object this[int index] 
		{
			get
			{
				object t;

				lock(m_List.SyncRoot)
				{
					t = m_List[index];
				}

				return t;
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException();

				// synch
				lock(m_List.SyncRoot)
				{
					// In sorted mode, setting a value removes the item at index and inserts the
					// new value in order, so it may end up at a different index.
					if(m_Sorted)
					{
						m_List.RemoveAt(index);
						this.Add_Sorted(value);
					}
					else
					{
						m_List[index] = value;
					}
				}
			}
		}
		#endregion

		#region ICollection Members

		public int Count
		{
			get
			{
				return m_List.Count;
			}
		}

		public void CopyTo(System.Array array, int index)
		{
			lock(m_List.SyncRoot)
			{
				m_List.CopyTo(array, index);
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return m_List.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return m_List.SyncRoot;
			}
		}
		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		#endregion

		#region IList implement to IEnumerable

		public bool IsReadOnly
		{
			get
			{
				return(false);
			}
		}

		/// <summary>
		/// Explicit IList members hand off to the public ones; Insert and Remove drop the int those
		/// return.
		/// </summary>
		object IList.this [int index] 
		{
			get
			{
				return this[index];
			}
			set
			{
				if(value == null)
					throw new ArgumentNullException();

				this[index] = value;
			}
		}


		
		void IList.Insert (int index, object value)
		{
			if(value == null)
				throw new ArgumentNullException();

			this.Insert(index, value);
			return;
		}

		void IList.Remove (object value)
		{
			if(value == null)
				throw new ArgumentNullException();

			this.Remove(value);
			return;
		}

		bool IList.Contains (object value)
		{
			if(value == null)
				return false;

			return (this.Contains(value));
		}

		int IList.IndexOf (object value)
		{
			if(value == null)
				return -1;

			return (this.IndexOf(value));
		}

		int IList.Add (object value)
		{
			return this.Add(value);
		}

		public bool IsFixedSize
		{
			get
			{
				return (false);
			}
		}

		#endregion
	}
}
