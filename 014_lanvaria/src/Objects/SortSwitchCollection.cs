/*
 * Keeps objects in an ArrayList that can switch into a sorted mode. In that mode every addition,
 * insertion and indexed assignment is placed at a position found by binary search with
 * internal_Compare; otherwise the collection behaves like a plain list. In sorted mode, Remove
 * uses binary search unless RemoveModeSorted is cleared, while IndexOf and Contains use it only
 * when IndexOfModeSorted is also set; otherwise they fall back to the ArrayList's linear search. A
 * binary lookup first finds a position that compares equal, then scans the neighbouring run of
 * compare-equal elements for one whose Equals matches. Mutating and searching members lock the
 * list's SyncRoot. Add, Insert, Remove and the indexer setter reject null.
 */
using System;
using System.Collections;

namespace lanvaria.Objects
{
	[System.Serializable]
	public class SortSwitchCollection : IList
	{
        // --- members ------------------
		private ArrayList m_List;
		
		/// <summary>
		/// Changed only through the Sorted setter, which sorts the list when switching on, so the
		/// list is in internal_Compare order whenever this flag is true.
		/// </summary>
		private volatile bool m_Sorted = false;
        /// <summary>
        /// Off by default, so IndexOf and Contains search linearly unless this flag and Sorted are
        /// both set.
        /// </summary>
        private volatile bool m_IndexOfModeSorted = false;
        // включить-выключить режим быстрого удаления
        public bool Sorted
        {
            set
            {
                lock (m_List.SyncRoot)
                {
                    // Setting the value it already has does nothing, so setting true twice does
                    // not sort again.
                    if (m_Sorted != value)
                    {
                        if (value == true)
                        {
                            // Uses internal_Compare, the order the binary searches below expect.
                            m_List.Sort(new InternalComparer(this));
                        }
                        // Switching off keeps the current order; later Adds then append at the
                        // end.
                        m_Sorted = value;
                    }
                }
            }
            get
            {
                return m_Sorted;
            }
        }

        /// <summary>
        /// Takes effect only while Sorted is true.
        /// </summary>
        public bool IndexOfModeSorted
        {
            get
            {
                return m_IndexOfModeSorted;
            }

            set
            {
                m_IndexOfModeSorted = value;
            }

        }

        /// <summary>
        /// Defaults to true, so Remove uses binary search whenever Sorted is on, unless this is
        /// cleared.
        /// </summary>
        public bool RemoveModeSorted
        {
            get { return m_RemoveModeSorted; }
            set { m_RemoveModeSorted = value; }
        }
        private volatile bool m_RemoveModeSorted = true;
        // --- construction && destruction -
		public SortSwitchCollection()
		{
            m_List = new ArrayList();
		}

		~SortSwitchCollection()
		{
			if (m_List != null)
				m_List.Clear();
		}
		// --- implementation ------------
		
		// add objects for sorted array
		private int Add_Sorted(object val)
		{
			// Returns the index where val was inserted. The first and last elements are checked
			// before any search, so a value below the first element goes to index 0 and a value
			// above the last is appended without a search.
			int count=m_List.Count;

			// 0
			if (count == 0)
			{
				m_List.Add(val);
				return 0;
			}

			// start
			object old = m_List[0];
            int intcmp = internal_Compare(old, val);
			if (intcmp > 0)
			{
				m_List.Insert(0,val);
				return 0;
			}

			// equal start
			if (intcmp == 0)
			{
                // A value equal to the first element goes after the whole run of equal elements at
                // the front.
                return internal_Add_Sorted(0,val);
			}

			// end
			old = m_List[count-1];
			if (internal_Compare(old,val) < 0)
			{
				m_List.Add(val);
				return count;
			}

			// other
			int index_start = 0;
			int index_end = count-1;
			// The loop keeps m_List[index_start] < val <= m_List[index_end] and inserts at
			// index_end once the two bounds are adjacent. Example: adding 4 to [1,3,5,7] moves
			// start to 1 and end to 2, then inserts at 2.
			while(true)
			{
				int center = (index_start+index_end)/2;
				if (center == index_start)
				{
					m_List.Insert(index_end,val);
					return index_end;
				}
				old = m_List[center];
				int cmp = internal_Compare(old,val);
				if (cmp == 0)
				{
                    // A compare-equal hit in the middle also inserts after the run of equal
                    // elements.
                    return internal_Add_Sorted(center, val);
				}
				if (cmp<0)
					index_start = center;
				else
					index_end = center;
			}
		}

		// Remove objects from sorted array
		private int Remove_Sorted(object val)
		{
			// Finds a compare-equal position with the same edge checks and binary search as
			// Add_Sorted. It then removes the first element in that equal run whose Equals matches
			// val, and returns its former index, or -1.
			int count = m_List.Count;
			// 0
			if (count==0) 
				return -1;

			// start
			object old = m_List[0];
			int intcmp = internal_Compare(old, val);
			if (intcmp > 0)
				return -1;
			if (intcmp == 0)
			{
                return internal_RemoveEqual_Sorted(0,val);
			}

			// end
			old = m_List[count-1];
			int cmp = internal_Compare(old,val);
			if (cmp<0)
				return -1;
			if (cmp == 0)
			{
                return internal_RemoveEqual_Sorted(count - 1, val);
			}

			// other
			int index_start = 0;
			int index_end = count-1;
			while(true)			
			{
				int center = (index_start+index_end)/2;
				if (center == index_start)
				{
					// The bounds are adjacent and nothing between them compared equal, so val is
					// not in the list.
					return -1;
				}
				old = m_List[center];
				int new_cmp = internal_Compare(old,val);
				if (new_cmp == 0)
				{
                    return internal_RemoveEqual_Sorted(center, val);
				}
				if (new_cmp<0)
					index_start = center;
				else
					index_end = center;
			}
		}
		// readonly indexof object in sorted array
		private int IndexOf_Sorted(object val)
		{
            // Searches the whole list.
            return IndexOf_Sorted(val, 0, m_List.Count);
		}
        private int IndexOf_Sorted(object val, int startIndex)
        {
            // Searches from startIndex to the end of the list.
            return IndexOf_Sorted(val, startIndex, m_List.Count - startIndex);
        }
		private int IndexOf_Sorted(object val, int startIndex, int count)
		{
            int listcount = m_List.Count;

            { // check params
                // Example: startIndex -2 with count 5 becomes startIndex 0 with count 3. A range
                // that runs past the end is cut at the last element.
                if (startIndex < 0)
                {
                    count += startIndex;
                    startIndex = 0;
                }
                if ((count + startIndex) > listcount)
                {
                    count = listcount - startIndex;
                }

                // An empty or out-of-range window finds nothing.
                if (listcount <= startIndex || count <= 0)
                {
                    return -1;
                }
            }

            // Uses the same first, last and binary-search steps as Remove_Sorted, limited to the
            // window.
            object old = m_List[startIndex];
			int intcmp = internal_Compare(old, val);
			if (intcmp > 0)
				return -1;
			if (intcmp == 0)
			{
                return internal_IndexOfEqual_Sorted(startIndex, val, startIndex, count);
			}

            old = m_List[startIndex + count - 1];
			int cmp = internal_Compare(old,val);
			if (cmp<0)
				return -1;
			if (cmp == 0)
			{
                return internal_IndexOfEqual_Sorted(startIndex + count - 1, val, startIndex, count);
			}

            int index_start = startIndex;
            int index_end = startIndex + count - 1;
			while(true)			
			{
				int center = (index_start+index_end)/2;
                if (center == index_start)
				{
					return -1;
				}
				old = m_List[center];
				int new_cmp = internal_Compare(old, val);
				if (new_cmp == 0)
				{
                    return internal_IndexOfEqual_Sorted(center, val, startIndex, count);
				}
				if (new_cmp<0)
					index_start = center;
				else
					index_end = center;
			}
		}
        // --- service --------------------
        private int internal_Compare(object a, object b)
        {
            // Puts null before everything; two nulls also give -1. Otherwise it uses a's
            // IComparable, or else the negated result of b's IComparable, or else a
            // culture-sensitive comparison of the two ToString results.
            if (a == null)
            {
                return -1;
            }
            if (b == null)
            {
                return 1;
            }

            IComparable ca = a as IComparable;
            IComparable cb = b as IComparable;
            if (ca != null)
            {
                return ca.CompareTo(b);
            }
            if (cb != null)
            {
                return -1 * cb.CompareTo(a);
            }

            return a.ToString().CompareTo(b.ToString());
        }

        /// <summary>
        /// Lets ArrayList.Sort use internal_Compare, so the full sort in the Sorted setter gives
        /// the order the binary searches assume.
        /// </summary>
        private class InternalComparer : IComparer
        {
            private SortSwitchCollection m_Owner;
            public InternalComparer(SortSwitchCollection owner) { m_Owner = owner; }
            public int Compare(object a, object b) { return m_Owner.internal_Compare(a, b); }
        }
        /// <summary>
        /// Walks forward from pos, a compare-equal index, to the last element that still compares
        /// equal, and inserts after it. Example: [2,5,5,5,8] with pos 1 and val 5 stops at index 3
        /// and inserts at 4.
        /// </summary>
        private int internal_Add_Sorted(int pos, object val)
        {
            int add_pos = pos;
            // If the run reaches the last element, add_pos ends at Count-1 and the value is
            // appended.
            while (add_pos < m_List.Count - 1)
            {
                add_pos++;
                object add_old = m_List[add_pos];
                int add_cmp = internal_Compare(add_old, val);
                if (add_cmp != 0)
                {
                    add_pos--;
                    break;
                }
            }
            m_List.Insert(add_pos + 1, val);
            return add_pos + 1;
        }
        /// <summary>
        /// Moves back from pos to the start of the equal run, then scans forward and removes the
        /// first element whose Equals matches val; several distinct objects can compare equal.
        /// Example: [1,4,4,4,9] with pos 2 moves back to 1, checks indices 1 to 3, and returns -1
        /// on reaching 9 if none matched.
        /// </summary>
        private int internal_RemoveEqual_Sorted(int pos, object val)
        {
            // посмотреть назад
            int cur_pos = pos;
            while (cur_pos > 0)
            {
                cur_pos--;
                object cur_old = m_List[cur_pos];
                int new_cmpE = internal_Compare(cur_old, val);
                if (new_cmpE != 0)
                {
                    cur_pos++;
                    break;
                }    
            }
            // посмотреть вперед
            for (int i = cur_pos; i < m_List.Count; i++)
            {
                object next_old = m_List[i];
                // Positions up to pos are already known to compare equal. Past pos, the scan stops
                // at the first element that does not.
                if (i > pos)
                {
                    int new_cmpE = internal_Compare(next_old, val);
                    if (new_cmpE != 0)
                    {
                        return -1;
                    }
                }
                if (next_old.Equals(val))
                {
                    m_List.RemoveAt(i);
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Runs the same scan as internal_RemoveEqual_Sorted without removing anything, with both
        /// directions limited to the caller's window, startIndex up to startIndex+count.
        /// </summary>
        private int internal_IndexOfEqual_Sorted(int pos, object val, int startIndex, int count)
        {
            // посмотреть назад
            int cur_pos = pos;
            while (cur_pos > startIndex)
            {
                cur_pos--;
                object cur_old = m_List[cur_pos];
                int new_cmpE = internal_Compare(cur_old, val);
                if (new_cmpE != 0)
                {
                    cur_pos++;
                    break;
                }
            }
            // посмотреть вперед
            int endIndex = Math.Min(startIndex + count, m_List.Count);
            for (int i = cur_pos; i < endIndex; i++)
            {
                object next_old = m_List[i];
                if (i > pos)
                {
                    int new_cmpE = internal_Compare(next_old, val);
                    if (new_cmpE != 0)
                    {
                        return -1;
                    }
                }
                if (next_old.Equals(val))
                {
                    return i;
                }
            }
            return -1;
        }

        // --- public interface -----------
        public virtual int Add(object value)
        {
            // In sorted mode, returns the index Add_Sorted chose; otherwise the value is appended
            // and its index returned.
            if (value == null)
                throw new ArgumentNullException();
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true)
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
        /// Only the collection argument is checked for null; its elements are added as they are. In
        /// sorted mode each element is placed separately by Add_Sorted.
        /// </summary>
        public virtual void AddRange(ICollection c)
        {
            if (c == null)
                throw new ArgumentNullException();

            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true)
                {
                    IEnumerator e = c.GetEnumerator();
                    while (e.MoveNext())
                    {
                        Add_Sorted(e.Current);
                    }
                }
                else
                {
                    IEnumerator e = c.GetEnumerator();
                    while (e.MoveNext())
                    {
                        m_List.Add(e.Current);
                    }
                }
            }
        }

        /// <summary>
        /// In sorted mode index is ignored, and the return value is where the value actually went.
        /// </summary>
        public virtual int Insert(int index, object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true)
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

        /// <summary>
        /// Returns the index the value was removed from, or -1. The linear branch also matches by
        /// Equals, through ArrayList.IndexOf.
        /// </summary>
        public virtual int Remove(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true && m_RemoveModeSorted)
                {
                    return Remove_Sorted(value);
                }
                else
                {
                    int pos = m_List.IndexOf(value);
                    if (pos >= 0)
                        m_List.RemoveAt(pos);
                    return pos;
                }
            }
        }

        /// <summary>
        /// Removing by index keeps the rest of the list in order, so sorted mode needs no special
        /// case.
        /// </summary>
        public virtual void RemoveAt(int index)
        {
            lock (m_List.SyncRoot)
            {
                m_List.RemoveAt(index);
            }
        }

        public virtual bool Contains(object value)
        {
            if (value == null)
                return false;
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true && m_IndexOfModeSorted == true)
                {
                    return (IndexOf_Sorted(value) >= 0);
                }
                else
                {
                    return m_List.Contains(value);
                }
            }
        }
        /// <summary>
        /// Ignored while Sorted is on, because reordering would break the order the binary searches
        /// depend on.
        /// </summary>
        public virtual void Sort(System.Collections.IComparer comparer)
        {
            if (m_Sorted == true)
            {
                return;
            }
            lock (m_List.SyncRoot)
            {
                m_List.Sort(comparer);
            }
        }
        /// <summary>
        /// Sorts by each element's IComparable through ArrayList, and is skipped in sorted mode for
        /// the same reason.
        /// </summary>
        public virtual void Sort()
        {
            if (m_Sorted == true)
            {
                return;
            }
            lock (m_List.SyncRoot)
            {
                m_List.Sort();
            }
        }

        public virtual void Clear()
        {
            lock (m_List.SyncRoot)
            {
                m_List.Clear();
            }
        }

        public virtual int IndexOf(object value)
        {
            if (value == null)
            {
                return -1;
            }
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true && m_IndexOfModeSorted == true)
                {
                    return IndexOf_Sorted(value);
                }
                else
                {
                    return m_List.IndexOf(value);
                }
            }
        }

        /// <summary>
        /// The sorted branch clamps startIndex as IndexOf_Sorted does, while ArrayList.IndexOf in
        /// the linear branch throws for out-of-range arguments.
        /// </summary>
        public virtual int IndexOf(object value, int startIndex)
        {
            if (value == null)
            {
                return -1;
            }
            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true && m_IndexOfModeSorted == true)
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
            if (value == null)
            {
                return -1;
            }

            lock (m_List.SyncRoot)
            {
                if (m_Sorted == true && m_IndexOfModeSorted == true)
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
                lock (m_List.SyncRoot)
                {
                    return m_List[index];
                }
            }

            // In sorted mode the old element is removed and the new one is put back at its sorted
            // place, so it may end up at a different index from the one assigned.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                lock (m_List.SyncRoot)
                {
                    if (m_Sorted == true)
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
        #region ICollection Members

        public int Count
        {
            get { return m_List.Count; }
        }
        public void CopyTo(Array array, int index)
        {
            lock (m_List.SyncRoot)
            {
                m_List.CopyTo(array, index);
            }
        }
        public bool IsSynchronized
        {
            get { return m_List.IsSynchronized; }
        }
        public object SyncRoot
        {
            get { return m_List.SyncRoot; }
        }
        #endregion
        #region IEnumerable Members

        /// <summary>
        /// Enumerates the inner ArrayList directly, in its current order.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        #endregion

        #region IList Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                this[index] = value;
            }
        }

        /// <summary>
        /// The explicit IList members forward to the public ones; for Insert and Remove they adapt
        /// the public int-returning methods to the interface's void signatures.
        /// </summary>
        void System.Collections.IList.Insert(int index, object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            Insert(index, value);
        }

        void System.Collections.IList.Remove(object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            Remove(value);
        }


        #endregion
        #region IList Members


        bool System.Collections.IList.Contains(object value)
        {
            if (value == null)
                return false;
            return Contains(value);
        }


        #endregion
        #region IList Members


        int System.Collections.IList.IndexOf(object value)
        {
            if (value == null)
                return -1;
            return IndexOf(value);
        }


        #endregion
        #region IList Members
        

        int System.Collections.IList.Add(object value)
        {
            return Add(value);
        }

        #endregion
        #region IList Members


        public bool IsFixedSize
        {
            get { return false; }
        }


        #endregion

    }
}
