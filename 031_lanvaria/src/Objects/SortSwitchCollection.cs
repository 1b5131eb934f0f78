/*
 * Wraps an ArrayList behind IList, taking its SyncRoot lock in each mutating and searching member.
 * With Sorted on, Add, Insert and the indexer setter place items in ascending internal_Compare
 * order by binary search, so the returned index may differ from the one asked for. Remove (while
 * RemoveModeSorted, the default) binary-searches for an item that compares equal, then scans that
 * run for one that Equals the value. IndexOf and Contains do the same when IndexOfModeSorted is
 * also on. With Sorted off it acts as the plain ArrayList.
 */
using System;
using System.Collections;

namespace lanvaria.Objects
{
	[Serializable]
	public class SortSwitchCollection: IList
	{
		private ArrayList m_List;

		private volatile bool m_Sorted = false;
		public bool Sorted
		{
			get{ return m_Sorted; }

			// Switching on sorts existing items with internal_Compare so the binary searches see
			// an ordered list; switching off keeps the current order.
			set
			{
				lock(m_List.SyncRoot)
				{
					if(m_Sorted == value) return;
					if(value) m_List.Sort(new InternalComparer(this));
					m_Sorted = value;
				}
			}
		}

		/// <summary>
		/// Off by default, so IndexOf and Contains search linearly with Equals even when Sorted;
		/// when on, they find an item only if it also compares equal.
		/// </summary>
		private volatile bool m_IndexOfModeSorted = false;
		public bool IndexOfModeSorted
		{
			get{ return m_IndexOfModeSorted; }
			set{ m_IndexOfModeSorted = value; }
		}
		

		private volatile bool m_RemoveModeSorted = true;
		public bool RemoveModeSorted
		{
			get{ return m_RemoveModeSorted; }
			set{ m_RemoveModeSorted = value;}
		}

		public SortSwitchCollection()
		{
			m_List = new ArrayList();
		}

		~SortSwitchCollection()
		{
			if(m_List != null)
			{
				m_List.Clear();
			}
		}

		#region Sorted

		/// <summary>
		/// Returns the insertion index. Values below the first item go to 0 and values above the
		/// last go to the end. Example: adding 4 to [1,3,5,7] probes index 1 (3 &lt; 4, start = 1)
		/// and then index 2 (5 &gt; 4, end = 2); the midpoint then equals start, so 4 is inserted
		/// at 2.
		/// </summary>
		private int Add_Sorted(object val)
		{
			int num = m_List.Count;
			if(num == 0)
			{
				m_List.Add(val);
				return 0;
			}

			object firstitem = m_List[0];
			int comrel = internal_Compare(firstitem, val);
			if(comrel > 0)
			{
				m_List.Insert(0, val);
				return 0;
			}
			else if(comrel == 0)
			{
				return internal_Add_Sorted(0, val);
			}

			object lastitem = m_List[num - 1];
			comrel = internal_Compare(lastitem, val);
			if(comrel < 0)
			{
				m_List.Add(val);
				return num;
			}

			int index_start = 0;
			int index_end = num - 1;

			int index_desired;
			// Keeps m_List[index_start] below val and m_List[index_end] at or above it; once they
			// are adjacent, val belongs at index_end.
			while(true)
			{
				index_desired = (index_start + index_end) / 2;
				if(index_desired == index_start)
				{
					m_List.Insert(index_end, val);
					return index_end;
				}
				else
				{
					object item = m_List[index_desired];
					comrel = internal_Compare(item, val);
					if(comrel == 0)
					{
						return internal_Add_Sorted(index_desired, val);
					}
					else if(comrel < 0)
					{
						index_start = index_desired;
					}
					else
					{
						index_end = index_desired;
					}
				}
			}
		}

		/// <summary>
		/// Returns the removed index or -1. A value outside the first..last range can't be present;
		/// otherwise the search ends with -1 if the range closes without an equal hit.
		/// </summary>
		private int Remove_Sorted(object val)
		{
			int numall = m_List.Count;
			if(numall == 0)
			{
				return -1;
			}

			object firstitem = m_List[0];
			int comrel = internal_Compare(firstitem, val);
			if(comrel > 0)
			{
				return -1;
			}
			else if(comrel == 0)
			{
				return internal_RemoveEqual_Sorted(0, val);
			}

			object lastitem = m_List[numall - 1];
			comrel = internal_Compare(lastitem, val);
			if(comrel < 0)
			{
				return -1;
			}
			else if(comrel == 0)
			{
				return internal_RemoveEqual_Sorted(numall - 1, val);
			}

			int index_start = 0;
			int index_end = numall - 1;

			int index_desired;
			while(true)
			{
				index_desired = (index_start + index_end) / 2;
				if(index_desired == index_start)
				{
					return -1;
				}
				else
				{
					object item = m_List[index_desired];
					comrel = internal_Compare(item, val);
					if(comrel == 0)
					{
						return internal_RemoveEqual_Sorted(index_desired, val);
					}
					else if(comrel < 0)
					{
						index_start = index_desired;
					}
					else
					{
						index_end = index_desired;
					}
				}
			}
		}

		private int IndexOf_Sorted(object val)
		{
			return IndexOf_Sorted(val, 0, m_List.Count);
		}

		private int IndexOf_Sorted(object val, int startIndex)
		{
			return IndexOf_Sorted(val, startIndex, m_List.Count - startIndex);
		}

		/// <summary>
		/// Clamps the range first: a negative startIndex shrinks count by the same amount, and
		/// count is cut at the list end. Example: startIndex -2 and count 5 on 10 items become
		/// startIndex 0 and count 3.
		/// </summary>
		private int IndexOf_Sorted(object val, int startIndex, int count)
		{
			int numall = m_List.Count;

			if(startIndex < 0)
			{
				count += startIndex;
				startIndex = 0;
			}
			if(count + startIndex > numall)
			{
				count = numall - startIndex;
			}


			if(numall <= startIndex || count <= 0)
			{
				return -1;
			}

			object firstitem = m_List[startIndex];
			int comrel = internal_Compare(firstitem, val);
			if(comrel > 0)
			{
				return -1;
			}
			else if(comrel == 0)
			{
				return internal_IndexOfEqual_Sorted(startIndex, val, startIndex, count);
			}

			object lastitem = m_List[startIndex + count - 1];
			comrel = internal_Compare(lastitem, val);
			if(comrel < 0)
			{
				return -1;
			}
			else if(comrel == 0)
			{
				return internal_IndexOfEqual_Sorted(startIndex + count - 1, val, startIndex, count);
			}

			int index_start = startIndex;
			int index_end = startIndex + count - 1;

			int index_desired;
			while(true)
			{
				index_desired = (index_start + index_end) / 2;
				if(index_desired == index_start)
				{
					return -1;
				}
				else
				{
					object item = m_List[index_desired];
					comrel = internal_Compare(item, val);
					if(comrel == 0)
					{
						return internal_IndexOfEqual_Sorted(index_desired, val, startIndex, count);
					}
					else if(comrel < 0)
					{
						index_start = index_desired;
					}
					else
					{
						index_end = index_desired;
					}
				}
			}
		}

		#endregion Sorted

		/// <summary>
		/// A null sorts first, and a null first argument gives -1 even if both are null. Otherwise
		/// a's IComparable is used, then b's with the sign flipped, and otherwise the ToString()
		/// texts are compared.
		/// </summary>
		private int internal_Compare(object a, object b)
		{
			if(a == null)
			{
				return -1;
			}
			else if(b == null)
			{
				return +1;
			}
			IComparable com1 = a as IComparable;
			IComparable com2 = b as IComparable;

			if(com1 != null)
			{
				return com1.CompareTo(b);
			}
			else if(com2 != null)
			{
				return -com2.CompareTo(a);
			}
			else
			{
				return a.ToString().CompareTo(b.ToString());
			}
		}

		private class InternalComparer : IComparer
		{
			private SortSwitchCollection m_Owner;
			public InternalComparer(SortSwitchCollection owner){ m_Owner = owner; }
			public int Compare(object a, object b){ return m_Owner.internal_Compare(a, b); }
		}

		/// <summary>
		/// Steps forward past items that compare equal to val and inserts after the last of them.
		/// Example: in [1,2,2,3] from pos 1 it passes index 2, stops at the 3, and inserts at 3.
		/// </summary>
		private int internal_Add_Sorted(int pos, object val)
		{
			int curr = pos;
			while(curr < m_List.Count - 1)
			{
				++curr;
				object tocompare = m_List[curr];
				int comrel = internal_Compare(tocompare, val);
				if(comrel != 0)
				{
					--curr;
					break;
				}
			}
			m_List.Insert(curr + 1, val);
			return curr + 1;
		}

		/// <summary>
		/// Comparing equal doesn't imply Equals, so it steps back to the start of the equal run and
		/// scans forward, removing the first item that Equals val. An item past pos that no longer
		/// compares equal ends the scan with -1.
		/// </summary>
		private int internal_RemoveEqual_Sorted(int pos, object val)
		{
			int curr = pos;
			while(curr > 0)
			{
				--curr;
				object tocompare = m_List[curr];
				int comrel = internal_Compare(tocompare, val);
				if(comrel != 0)
				{
					++curr;
					break;
				}
			}
			int len = m_List.Count;
			for(int i = curr; i < len; ++i)
			{
				object tocompare = m_List[i];
				if(i>pos)
				{
					int comrel = internal_Compare(tocompare, val);
					if(comrel != 0)
						return -1;
				}
				if(tocompare.Equals(val))
				{
					m_List.RemoveAt(i);
					return i;
				}
			}
			return -1;

		}

		/// <summary>
		/// The same run scan without removal, kept between startIndex and startIndex + count.
		/// </summary>
		private int internal_IndexOfEqual_Sorted(int pos, object val, int startIndex, int count)
		{
			int curr = pos;
			while(curr > startIndex)
			{
				--curr;
				object tocompare = m_List[curr];
				int comrel = internal_Compare(tocompare, val);
				if(comrel != 0)
				{
					++curr;
					break;
				}
			}
			int numendindex = Math.Min(startIndex + count, m_List.Count);
			for(int i = curr; i < numendindex; ++i)
			{
				object tocompare = m_List[i];
				if(i>pos)
				{
					int comrel = internal_Compare(tocompare, val);
					if(comrel != 0)
						return -1;
				}
				if(tocompare.Equals(val))
				{
					return i;
				}
			}
			return -1;

		}
		#region IList Members

		public virtual int Add(object value)
		{
			if(value == null) throw new ArgumentNullException();
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					return Add_Sorted(value);
				}
				else
				{
					return m_List.Add(value);
				}
			}
		}

		/// <summary>
		/// Elements go in one at a time in enumeration order, each through Add_Sorted when sorted;
		/// they aren't checked for null here.
		/// </summary>
		public virtual void AddRange(ICollection c)
		{
			if(c == null) throw new ArgumentNullException();
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					IEnumerator e1 = c.GetEnumerator();
					while(e1.MoveNext())
					{
						Add_Sorted(e1.Current);
					}
				}
				else
				{
					IEnumerator e2 = c.GetEnumerator();
					while(e2.MoveNext())
					{
						m_List.Add(e2.Current);
					}
				}
			}
		}

		/// <summary>
		/// In sorted mode the index argument is ignored, and the position actually used is
		/// returned.
		/// </summary>
		public virtual int Insert(int index, object value)
		{
			if(value == null) throw new ArgumentNullException();
			lock(m_List.SyncRoot)
			{
				if(m_Sorted)
				{
					return Add_Sorted(value);
				}
				else
				{
					m_List.Insert(index, value);
					return index;
				}
			}
		}

		public virtual int Remove(object value)
		{
			if(value == null) throw new ArgumentNullException();

			int index;
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_RemoveModeSorted)
				{
					return Remove_Sorted(value);
				}
				else
				{
					index = m_List.IndexOf(value);
					if(index >= 0) m_List.RemoveAt(index);
					return index;
				}
			}
		}

		public virtual void RemoveAt(int index)
		{
			lock(m_List.SyncRoot)
			{
				m_List.RemoveAt(index);
			}
		}

		public virtual bool Contains(object value)
		{
			if(value == null) return false;
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				{
					return IndexOf_Sorted(value) >= 0;
				}
				else
				{
					return m_List.Contains(value);
				}
			}
		}

		/// <summary>
		/// Returns at once while Sorted is on, because another order would break the one the binary
		/// searches rely on.
		/// </summary>
		public virtual void Sort(IComparer comparer)
		{
			if(m_Sorted) return;
			lock(m_List.SyncRoot)
			{
				m_List.Sort(comparer);
			}
		}

		/// <summary>
		/// Uses ArrayList's default comparer, which relies on IComparable rather than
		/// internal_Compare's ToString fallback.
		/// </summary>
		public virtual void Sort()
		{
			if(m_Sorted) return;
			lock(m_List.SyncRoot)
			{
				m_List.Sort();
			}
		}

		public virtual void Clear()
		{
			lock(m_List.SyncRoot)
			{
				m_List.Clear();
			}

		}

		public virtual int IndexOf(object value)
		{
			if(value == null) return -1;
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				{
					return IndexOf_Sorted(value);
				}
				else
				{
					return m_List.IndexOf(value);
				}
			}
		}

		public virtual int IndexOf(object value, int startIndex)
		{
			if(value == null) return -1;
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				{
					return IndexOf_Sorted(value, startIndex);
				}
				else
				{
					return m_List.IndexOf(value, startIndex);
				}
			}
		}

		public virtual int IndexOf(object value, int startIndex, int count)
		{
			if(value == null) return -1;
			lock(m_List.SyncRoot)
			{
				if(m_Sorted && m_IndexOfModeSorted)
				{
					return IndexOf_Sorted(value, startIndex, count);
				}
				else
				{
					return m_List.IndexOf(value, startIndex, count);
				}
			}
		}

		public virtual object this[int index]
		{
			get 
			{ 
				object val;
				lock(m_List.SyncRoot)
				{
					val = m_List[index];
				}
				return val;
			}

			// In sorted mode the item is removed and the new value re-inserted in order. Example:
			// setting index 0 of [1,3,5] to 4 gives [3,4,5].
			set 
			{ 
				if(value == null) throw new ArgumentNullException();
				lock(m_List.SyncRoot)
				{
					if(m_Sorted)
					{
						m_List.RemoveAt(index);
						Add_Sorted(value);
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
			get{ return m_List.Count; }
		}

		public void CopyTo(Array array, int index)
		{
			lock(m_List.SyncRoot)
			{
				m_List.CopyTo(array, index);
			}
		}

		public bool IsSynchronized
		{
			get{ return m_List.IsSynchronized; }
		}

		/// <summary>
		/// The object every locking member uses, so callers can lock it to group several calls or
		/// to enumerate.
		/// </summary>
		public object SyncRoot
		{
			get{ return m_List.SyncRoot; }
		}
		
		#endregion
		
		#region IEnumerable Members

		/// <summary>
		/// Returned without the lock; ArrayList's enumerator throws InvalidOperationException if
		/// the list changes while it is in use.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
		
		#endregion

		#region IList Members

		public bool IsReadOnly
		{
			get { return false; }
		}

		object IList.this[int index]
		{
			get
			{
				return this[ index ];
			}
			set
			{
				if(value == null) throw new ArgumentNullException();
				this[ index ] = value;
			}
		}

		void IList.Insert(int index, object value)
		{
			if(value == null) throw new ArgumentNullException();
			Insert( index, value );
		}

		void IList.Remove(object value)
		{
			if(value == null) throw new ArgumentNullException();
			Remove( value );
		}

		bool IList.Contains(object value)
		{
			if(value == null) return false;
			return Contains( value );
		}

		int IList.IndexOf(object value)
		{
			if(value == null) return -1;
			return IndexOf( value );
		}

		int IList.Add(object value)
		{
			return Add( value );
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		#endregion
	}
}
