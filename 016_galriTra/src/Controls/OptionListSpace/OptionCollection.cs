/*
 * Stores IOptionItem entries in an ordered list with a caption-keyed Hashtable for lookup, and
 * offers shortcut Add overloads that build the two concrete label kinds: a caption with a value
 * becomes an OptionItemLabel, a caption alone an OptionItemLabelWhole. Writes always point the
 * caption key at the newest item, and removals drop the key only when it still refers to the item
 * being removed. The explicit IList members check for IOptionItem and delegate to the typed ones.
 */
using System;
using System.Collections;

namespace galriTra.Controls.OptionListSpace
{
    public class OptionCollection : IList
    {
        protected ArrayList list;
        /// <summary>
        /// Maps caption to item; Hashtable throws on a null key, so an item with a null caption
        /// cannot be added.
        /// </summary>
        protected Hashtable hash;

        #region [-- Constructors --]
        public OptionCollection()
        {
            list = ArrayList.Synchronized(new ArrayList(100));
            hash = Hashtable.Synchronized(new Hashtable(100));
        }
        #endregion

        /// <summary>
        /// Returns the new index; a repeated caption points the key at this item while the earlier
        /// one stays listed.
        /// </summary>
        public int Add(IOptionItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;

            return list.Add(value);
        }
        /// <summary>
        /// With two string arguments this overload is chosen; the result is a two-part label whose
        /// Value holds val.
        /// </summary>
        public IOptionItem Add(string caption, string val)
        {
            OptionItemLabel o = new OptionItemLabel(caption, val);
            hash[o.Caption] = o;

            list.Add(o);

            return o;
        }
        /// <summary>
        /// A caption alone produces a single-part label whose SelectedValue always reads as empty.
        /// </summary>
        public IOptionItem Add(string caption)
        {
            OptionItemLabelWhole o = new OptionItemLabelWhole(caption);
            hash[o.Caption] = o;
            list.Add(o);

            return o;
        }

        public void Insert(int index, IOptionItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;
            list.Insert(index, value);
        }

        public void Remove(IOptionItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            list.Remove(value);
            // Checking identity keeps the removal of an older duplicate from stripping the key off
            // the newer item that holds it.
            if (hash[value.Caption] == value)
                hash.Remove(value.Caption);
        }

        public void RemoveAt(int index)
        {
            // Fetching by index first throws for a bad index before anything changes, and gives
            // the caption needed before the list entry is gone.
            IOptionItem o = (IOptionItem)list[index];
            if (hash[o.Caption] == o)
                hash.Remove(o.Caption);

            list.RemoveAt(index);
        }

        public bool Contains(IOptionItem value)
        {
            if (value == null) return false;
            return list.Contains(value);
        }
        /// <summary>
        /// True for any keyed caption, whichever item holds it.
        /// </summary>
        public bool Contains(string caption)
        {
            return hash.Contains(caption);
        }

        /// <summary>
        /// Returns null for a caption that is not keyed.
        /// </summary>
        public IOptionItem GetByCaption(string caption)
        {
            return (IOptionItem)hash[caption];
        }

        public int IndexOf(IOptionItem value)
        {
            if (value == null) return -1;
            return list.IndexOf(value);
        }

        public IOptionItem this[int index]
        {
            get { return (IOptionItem)list[index]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                IOptionItem old = (IOptionItem)list[index];
                list[index] = value;
                // The replaced item leaves the index when it is the one held for its caption;
                // the new caption is then written.
                if (hash[old.Caption] == old)
                    hash.Remove(old.Caption);
                hash[value.Caption] = value;
            }
        }

        #region [-- ICollection/IList Members --]

        public void Clear() { list.Clear(); hash.Clear(); }
        public bool IsSynchronized { get { return list.IsSynchronized; } }
        public int Count { get { return list.Count; } }

        public void CopyTo(Array array, int index) { list.CopyTo(array, index); }
        public object SyncRoot { get { return list.SyncRoot; } }

        /// <summary>
        /// Enumeration follows list order, including duplicates that the caption map does not point
        /// to.
        /// </summary>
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
                if (!(value is IOptionItem))
                    throw new ArgumentException();

                this[index] = (IOptionItem)value;
            }
        }

        void IList.Insert(int index, object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is IOptionItem))
                throw new ArgumentException();

            Insert(index, (IOptionItem)value);
        }

        void IList.Remove(object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is IOptionItem))
                throw new ArgumentException();

            Remove((IOptionItem)value);
        }

        /// <summary>
        /// A value that is not an IOptionItem throws rather than returning false.
        /// </summary>
        bool IList.Contains(object value)
        {
            if (value == null) return false;
            if (!(value is IOptionItem))
                throw new ArgumentException();

            return Contains((IOptionItem)value);
        }

        int IList.IndexOf(object value)
        {
            if (value == null) return -1;
            if (!(value is IOptionItem))
                throw new ArgumentException();

            return IndexOf((IOptionItem)value);
        }

        /// <summary>
        /// A null value fails the type test and throws ArgumentException.
        /// </summary>
        int IList.Add(object value)
        {
            if (!(value is IOptionItem))
                throw new ArgumentException();

            return Add((IOptionItem)value);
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
