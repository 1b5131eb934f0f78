/*
 * Holds an ordered list of ChapterItem objects plus a caption-keyed Hashtable for lookup by name,
 * and exposes both through typed members and an explicit non-generic IList implementation. Every
 * add, insert and indexer write puts the item in the list and points its caption key at it, so
 * with repeated captions the last one written is what GetByCaption returns. Removals drop the
 * caption key only when it still refers to the removed item. The explicit IList members check the
 * type and delegate to the typed ones.
 */
using System;
using System.Collections;

namespace galriTra.Controls.OptionListSpace
{
    public class ChapterCollection : IList
    {
        /// <summary>
        /// Ordered storage that positions, Count and enumeration all come from; the Synchronized
        /// wrapper locks each call on its own, and callers needing several calls to act together
        /// can lock SyncRoot.
        /// </summary>
        protected ArrayList list;
        /// <summary>
        /// Maps caption to ChapterItem, keyed by the caption as it was when the item was indexed;
        /// Hashtable rejects a null key, so adding an item whose caption is null throws.
        /// </summary>
        protected Hashtable hash;

        #region [-- Constructors --]
        public ChapterCollection()
        {
            list = ArrayList.Synchronized(new ArrayList(100));
            hash = Hashtable.Synchronized(new Hashtable(100));
        }
        #endregion

        /// <summary>
        /// Returns the new list position. Example: with two items held, adding one whose caption
        /// matches the first returns 2, and GetByCaption for that caption now yields the new item
        /// while both stay in the list.
        /// </summary>
        public int Add(ChapterItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;
            return list.Add(value);
        }
        /// <summary>
        /// Builds a ChapterItem that already has an empty GroupCollection and returns it, so groups
        /// can be added to it straight away.
        /// </summary>
        public ChapterItem Add(string caption)
        {
            ChapterItem o = new ChapterItem(caption);
            hash[o.Caption] = o;
            list.Add(o);

            return o;
        }

        public void Insert(int index, ChapterItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            hash[value.Caption] = value;
            list.Insert(index, value);
        }

        /// <summary>
        /// list.Remove drops only the first matching entry and does nothing if the item is absent;
        /// the caption key goes only when it maps to this very item, so removing an older duplicate
        /// leaves the key on the newer one.
        /// </summary>
        public void Remove(ChapterItem value)
        {
            if (value == null)
                throw new ArgumentNullException();

            list.Remove(value);
            if (hash[value.Caption] == value)
                hash.Remove(value.Caption);
        }

        public void RemoveAt(int index)
        {
            // Reading by index first throws on an out-of-range index before either store is
            // touched.
            ChapterItem o = (ChapterItem)list[index];
            if (hash[o.Caption] == o)
                hash.Remove(o.Caption);

            list.RemoveAt(index);
        }

        public bool Contains(ChapterItem value)
        {
            if (value == null) return false;
            return list.Contains(value);
        }
        /// <summary>
        /// Looks only in the caption map, so this is true for any keyed caption, whereas
        /// Contains(ChapterItem) searches the list itself.
        /// </summary>
        public bool Contains(string caption)
        {
            return hash.Contains(caption);
        }

        /// <summary>
        /// Returns null when the caption is not keyed, since a missing Hashtable key reads as null.
        /// </summary>
        public ChapterItem GetByCaption(string caption)
        {
            return (ChapterItem)hash[caption];
        }

        public int IndexOf(ChapterItem value)
        {
            if (value == null) return -1;
            return list.IndexOf(value);
        }

        public ChapterItem this[int index]
        {
            get { return (ChapterItem)list[index]; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                ChapterItem old = (ChapterItem)list[index];
                list[index] = value;
                // The replaced section leaves the index when it is the one held for its caption;
                // the incoming caption is then indexed.
                if (hash[old.Caption] == old)
                    hash.Remove(old.Caption);
                hash[value.Caption] = value;
            }
        }

        #region [-- ICollection/IList Members --]

        /// <summary>
        /// Empties both stores together so the map keeps no caption for an item that is no longer
        /// listed.
        /// </summary>
        public void Clear() { list.Clear(); hash.Clear(); }
        public bool IsSynchronized { get { return list.IsSynchronized; } }
        public int Count { get { return list.Count; } }

        public void CopyTo(Array array, int index) { list.CopyTo(array, index); }
        /// <summary>
        /// The same lock object the synchronized list uses, for callers that must hold several
        /// operations together.
        /// </summary>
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
                if (!(value is ChapterItem))
                    throw new ArgumentException();

                this[index] = (ChapterItem)value;
            }
        }

        void IList.Insert(int index, object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is ChapterItem))
                throw new ArgumentException();

            Insert(index, (ChapterItem)value);
        }

        void IList.Remove(object value)
        {
            if (value == null)
                throw new ArgumentNullException();
            if (!(value is ChapterItem))
                throw new ArgumentException();

            Remove((ChapterItem)value);
        }

        /// <summary>
        /// Unlike the typed Contains, a value that is not a ChapterItem throws instead of returning
        /// false; null still returns false.
        /// </summary>
        bool IList.Contains(object value)
        {
            if (value == null) return false;
            if (!(value is ChapterItem))
                throw new ArgumentException();

            return Contains((ChapterItem)value);
        }

        int IList.IndexOf(object value)
        {
            if (value == null) return -1;
            if (!(value is ChapterItem))
                throw new ArgumentException();

            return IndexOf((ChapterItem)value);
        }

        /// <summary>
        /// A null value fails the type test, so it throws ArgumentException here rather than the
        /// ArgumentNullException the typed Add gives.
        /// </summary>
        int IList.Add(object value)
        {
            if (!(value is ChapterItem))
                throw new ArgumentException();

            return Add((ChapterItem)value);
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
