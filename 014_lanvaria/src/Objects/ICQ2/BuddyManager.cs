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
