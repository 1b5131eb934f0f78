using System;
using System.Collections;

namespace lanvaria.Objects.ICQ2
{
    /// <summary>
    /// Manages <see cref="Buddy"/> objects and their assignments to <see cref="BuddyGroup"/> objects.
    /// </summary>
    public sealed class BuddyManager : IDisposable
    {
        private SsiManager ssi;
        private BuddyGroupCollection groups;
        private BuddyCollection grouplessBuddies;
        
        /// <summary>
        /// Instantiates a new instance of the <b>BuddyManager</b> class, bound to
        /// a given <see cref="SsiManager"/>.
        /// </summary>
        /// <param name="ssi">Reference to the <b>SsiManager</b> whose buddies will be managed by the new.
        /// <b>BuddyManager</b> object.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="ssi"/> is a null reference.</exception>
        public BuddyManager(SsiManager ssi)
        {
            if (ssi == null)
                throw new ArgumentNullException("ssi");

            this.ssi = ssi;
        }

        /// <summary>
        /// Implements the <see cref="IDisposable"/> interface.
        /// </summary>
        public void Dispose()
        {
            this.ssi = null;
            this.groups = null;
            this.grouplessBuddies = null;
        }

        internal SsiManager Ssi
        {
            get
            {
                if (this.ssi == null)
                    throw new ObjectDisposedException("BuddyManager");

                return this.ssi;
            }
        }        

        /// <summary>
        /// Returns the <see cref="BuddyGroupCollection"/> containing all <see cref="BuddyGroup"/> objects
        /// whose buddies are managed by the given <b>BuddyManager</b>.
        /// </summary>
        public BuddyGroupCollection Groups
        {
            get
            {
                if (this.groups == null)
                    this.groups = new BuddyGroupCollection(this);
                
                return this.groups;
            }
        }

        /// <summary>
        /// Returns the <see cref="BuddyCollection"/> representing a special group containing
        /// all <see cref="Buddy"/> objects that are not assigned to any <see cref="BuddyGroup"/>.
        /// </summary>
        public BuddyCollection GrouplessBuddies
        {
            get
            {
                if (this.grouplessBuddies == null)
                    this.grouplessBuddies = new BuddyCollection(this);

                return this.grouplessBuddies;
            }
        }
        
        // The SSI edits behind the collections: the list held by the SsiManager changes at once, and
        // the server is sent the matching SSI SNAC on the manager's connection; the callback runs on
        // its acknowledgement (at once when no connection is attached).
        internal void AddToSsi(Buddy buddy, EventHandler callback)
        {
            if (buddy.item != null)
                Ssi.Remove(buddy.item);
            ushort groupID = buddy.group == null ? (ushort)0 : buddy.group.GroupID;
            buddy.item = new SsiItem(buddy.Name, groupID, Ssi.NewID(false), SsiItemType.Buddy);
            Ssi.Add(buddy.item);
            SendToSsi(new SsiCreateItemsSnac(new SsiItem[] { buddy.item }), callback);
        }

        internal void AddToSsi(BuddyGroup group, EventHandler callback)
        {
            group.groupID = Ssi.NewID(true);
            SsiItem item = new SsiItem(group.Name, group.groupID, 0, SsiItemType.BuddyGroup);
            Ssi.Add(item);
            SendToSsi(new SsiCreateItemsSnac(new SsiItem[] { item }), callback);
        }

        internal void RemoveFromSsi(Buddy buddy, BuddyGroup group, EventHandler callback)
        {
            Ssi.Remove(buddy.item);
            SendToSsi(new SsiDeleteItemsSnac(new SsiItem[] { buddy.item }), callback);
        }

        internal void RemoveFromSsi(BuddyGroup group, EventHandler callback)
        {
            // The group item goes with the buddy items that stand in it.
            ArrayList removed = new ArrayList();
            foreach (SsiItem item in Ssi)
                if (item.GroupID == group.GroupID)
                    removed.Add(item);
            foreach (SsiItem item in removed)
                Ssi.Remove(item);
            SendToSsi(new SsiDeleteItemsSnac((SsiItem[])removed.ToArray(typeof(SsiItem))), callback);
        }

        internal void ChangeName(ushort groupID, ushort buddyID, string newName, EventHandler callback)
        {
            SsiItem item = Ssi.Find(groupID, buddyID);
            item.Name = newName;
            SendToSsi(new SsiModifyItemsSnac(new SsiItem[] { item }), callback);
        }

        private void SendToSsi(Snac snac, EventHandler callback)
        {
            if (Ssi.Connection != null)
                SendSnacSequence.SendSnac(Ssi.Connection, snac, null,
                    delegate(object sender, SnacEventArgs e) { if (callback != null) callback(this, e); });
            else if (callback != null)
                callback(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets an enumerable collection of every <see cref="Buddy"/> managed by the given <see cref="SsiManager"/>.
        /// </summary>
        public IEnumerable AllBuddies
        {
            get
            {
                return new FullBuddyList(this);
            }
        }

        // GetEnumerator implementation returning an enumerator for the
        //  entire contact list
        private class FullBuddyList : IEnumerable
        {
            private BuddyManager m;

            public FullBuddyList(BuddyManager m) { this.m = m; }

            public IEnumerator GetEnumerator()
            { return new FullBuddyListEnumerator(m); }
        }

        // Enumerator to be iterated over FullBuddyList
        private class FullBuddyListEnumerator : IEnumerator
        {
            private BuddyManager m;
            private IEnumerator groupEnumerator;
            private IEnumerator buddyEnumerator;

            public FullBuddyListEnumerator(BuddyManager m)
            { this.m = m; Reset(); }

            public object Current
            { get { return buddyEnumerator.Current; } }

            public void Reset()
            { groupEnumerator = m.Groups.GetEnumerator(); buddyEnumerator = null; }

            /// <summary>
            /// Walks each group's buddies in turn, then the groupless buddies last. Empty groups
            /// are skipped by the loop. Once all are exhausted, groupEnumerator is null and the
            /// method keeps returning false.
            /// </summary>
            public bool MoveNext()
            {
                while (buddyEnumerator == null || !buddyEnumerator.MoveNext())
                {
                    buddyEnumerator = null;

                    // At this point we know that buddyEnumerator == null

                    // Loop through every enumerator until either we find an element or
                    //  we run out of elements to fetch
                    if (groupEnumerator == null) return false;

                    if (groupEnumerator.MoveNext())
                        buddyEnumerator = ((IEnumerable)groupEnumerator.Current).GetEnumerator();
                    else
                    {
                        groupEnumerator = null;
                        buddyEnumerator = m.GrouplessBuddies.GetEnumerator();
                    }
                }

                return true;
            }
        }
    }
}
