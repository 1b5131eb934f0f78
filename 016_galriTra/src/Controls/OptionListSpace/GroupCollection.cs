/*
 * Keeps GroupItem objects in an ordered list alongside a caption-keyed Hashtable, like the chapter
 * collection except on removal and replacement. When the group holding a caption key leaves the
 * list, Unindex scans the remaining list from the end and hands the key to the last group still
 * carrying that caption, so GetByCaption keeps finding a listed group while one exists. Adds,
 * inserts and indexer writes always point the key at the newest item. The explicit IList members
 * type-check and forward to the typed ones.
 */
using System;
using System.Collections;

namespace galriTra.Controls.OptionListSpace
{
    public class GroupCollection : IList
    {
        protected ArrayList list;
        protected Hashtable hash;

        #region [-- Constructors --]
        public GroupCollection()
        {
            list = ArrayList.Synchronized(new ArrayList(100));
            hash = Hashtable.Synchronized(new Hashtable(100));
        }
        #endregion

        /// <summary>
        /// Overwrites any existing key for the caption, so the newest group with a repeated caption
        /// wins lookups while the older one stays listed.
        /// </summary>
        public int Add(GroupItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;
            return list.Add(value);
        }
        public GroupItem Add(string caption)
        {
            GroupItem o = new GroupItem(caption);
            hash[o.Caption] = o;
            list.Add(o);

            return o;
        }

        public void Insert(int index, GroupItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;
            list.Insert(index, value);
        }

        public void Remove(GroupItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // The list must change before Unindex runs, so that its scan cannot pick the group
            // being removed.
            list.Remove(value);
            Unindex(value);
        }

        public void RemoveAt(int index)
        {
            GroupItem o = (GroupItem)list[index];

            // Removing from the list first matters for the same reason: Unindex rescans the list
            // and must not find this group again.
            list.RemoveAt(index);
            Unindex(o);
        }

        /// <summary>
        /// Example: list holds A("x"), B("x"), C("y") with key x on B; removing B scans C then A
        /// and sets key x to A. Removing A instead leaves key x on B, because the first check
        /// returns early.
        /// </summary>
        private void Unindex(GroupItem o)
        {
            if (hash[o.Caption] != o) return;
            hash.Remove(o.Caption);
            // Scanning from the end means the match nearest the end of the list takes the key; the
            // break stops at the first one found.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                GroupItem g = (GroupItem)list[i];
                if (object.Equals(g.Caption, o.Caption)) { hash[g.Caption] = g; break; }
            }
        }

        public bool Contains(GroupItem value)
        {
            if (value == null) return false;
            return list.Contains(value);
        }
        public bool Contains(string caption)
        {
            return hash.Contains(caption);
        }

        /// <summary>
        /// Returns null for an unknown caption, since the Hashtable yields null for a missing key.
        /// </summary>
        public GroupItem GetByCaption(string caption)
        {
            return (GroupItem)hash[caption];
        }

        public int IndexOf(GroupItem value)
        {
            if (value == null) return -1;
            return list.IndexOf(value);
        }

        public GroupItem this[int index]
        {
            get { return (GroupItem)list[index]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                GroupItem old = (GroupItem)list[index];
                // The new group is already in the list when Unindex runs, so if it shares the old
                // caption the scan may pick it; the next line sets the key to it either way.
                list[index] = value;
                // The old group's caption key is dropped or moved to another group with that caption.
                Unindex(old);
                hash[value.Caption] = value;
            }
        }

        #region [-- ICollection/IList Members --]

        /// <summary>
        /// Clears both stores together so no caption key outlives its group.
        /// </summary>
        public void Clear() { list.Clear(); hash.Clear(); }
        public bool IsSynchronized { get { return list.IsSynchronized; } }
        public int Count { get { return list.Count; } }

        public void CopyTo(Array array, int index) { list.CopyTo(array, index); }
        public object SyncRoot { get { return list.SyncRoot; } }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public bool IsReadOnly { get { return false; } }

        #endregion

        #region [-- IList --]

        object IList.this[int index]
        {
            get { return this[index]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                if (!(value is GroupItem))
                    throw new ArgumentException();

                this[index] = (GroupItem)value;
            }
        }

        void IList.Insert(int index, object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is GroupItem))
                throw new ArgumentException();

            Insert(index, (GroupItem)value);
        }

        void IList.Remove(object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is GroupItem))
                throw new ArgumentException();

            Remove((GroupItem)value);
        }

        /// <summary>
        /// A value that is not a GroupItem throws rather than returning false.
        /// </summary>
        bool IList.Contains(object value)
        {
            if (value == null) return false;
            if (!(value is GroupItem))
                throw new ArgumentException();

            return Contains((GroupItem)value);
        }

        int IList.IndexOf(object value)
        {
            if (value == null) return -1;
            if (!(value is GroupItem))
                throw new ArgumentException();

            return IndexOf((GroupItem)value);
        }

        /// <summary>
        /// A null value fails the is test and throws ArgumentException, not ArgumentNullException.
        /// </summary>
        int IList.Add(object value)
        {
            if (!(value is GroupItem))
                throw new ArgumentException();

            return Add((GroupItem)value);
        }
        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
