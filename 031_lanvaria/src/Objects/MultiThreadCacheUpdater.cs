/*
 * Caches the result of an invoker call and refreshes it at most once per UpdateSpan milliseconds,
 * however many threads ask. One caller claims the refresh under m_UpdateCheckLock and runs the
 * invoker under m_UpdateLock. Other callers get the old data while it is younger than
 * ForceUpdateSpan, or else wait for the refresh to end. With UseParametrizedCaches on, each
 * distinct parameter gets its own child updater in a Hashtable. The number of children is capped
 * near ParametrizedCachesMaxCount, and FilterParametrizedCaches sweeps out stale ones.
 */
using System;
using System.Collections.Generic;
using lanvaria.LogServer;
using lanvaria.Service;

namespace lanvaria.Objects
{
    public class MultiThreadCacheUpdater
    {
        /// <summary>
        /// Held for the whole invoker call; waiting threads take it briefly to block until that
        /// call returns.
        /// </summary>
        object m_UpdateLock = new object();
        /// <summary>
        /// Guards checking and claiming m_IsUpdatingNow together with m_LastUpdateTick, so only one
        /// thread starts a refresh at a time.
        /// </summary>
        object m_UpdateCheckLock = new object();
        DateTime m_CreateTime = DateTime.MinValue;
        DateTime m_LastUpdateTime = DateTime.MinValue;
        int m_UpdateSpan = 5000;
        /// <summary>
        /// uint.MaxValue by default makes every `wait &lt;= m_ForceUpdateSpan` test pass, so once
        /// data exists readers get stale data during a refresh instead of waiting.
        /// </summary>
        uint m_ForceUpdateSpan = uint.MaxValue;
        MethodInvokerObjectEx m_Invoker;
        volatile uint m_CreateTick;
        /// <summary>
        /// TickCount of the last successful refresh, with 0 meaning no data yet; elapsed time is
        /// computed in uint, so it stays right when TickCount wraps.
        /// </summary>
        volatile uint m_LastUpdateTick;
        volatile bool m_IsUpdatingNow;
        object m_CachedData;
        public int UpdateSpan
        {
            get { return m_UpdateSpan; }
            set { m_UpdateSpan = value; }
        }
        public uint ForceUpdateSpan
        {
            get { return m_ForceUpdateSpan; }
            set { m_ForceUpdateSpan = value; }
        }
        /// <summary>
        /// Age after which the sweep drops a child. Example: with UpdateSpan 5000 and the default
        /// ForceUpdateSpan this gives 5000 + 300000 = 305000 ms; with ForceUpdateSpan 60000 it
        /// gives 60000.
        /// </summary>
        private int MaxUpdateSpan
        {
            get
            {
                if (m_ForceUpdateSpan >= int.MaxValue || m_ForceUpdateSpan < m_UpdateSpan)
                {
                    return m_UpdateSpan + 300000;
                }
                else
                {
                    return (int)m_ForceUpdateSpan;
                }
            }
        }
        private System.Collections.Hashtable m_CachedHash;        
        private uint m_LastParametrizedCacheClearTick;
        volatile bool m_UseParametrizedCaches;
        public bool UseParametrizedCaches
        {
            get { return m_UseParametrizedCaches; }
            // Ignored once a Hashtable or cached data exists, so it must be set before the first
            // GetData, and switching it on can't be undone.
            set
            {
                if(m_CachedHash != null || m_CachedData != null) return;
                m_UseParametrizedCaches = value;
                if(value)
                {
                    m_CachedHash = new System.Collections.Hashtable();
                }
            }
        }
        MethodInvokerString m_LogUpdateInvoker;
        public MethodInvokerString LogUpdateInvoker
        {
            get { return m_LogUpdateInvoker; }
            set { m_LogUpdateInvoker = value; }
        }
        private int m_ParametrizedCachesMaxCount = 10;
        public int ParametrizedCachesMaxCount
        {
            get { return m_ParametrizedCachesMaxCount; }
            set { m_ParametrizedCachesMaxCount = value; }
        }
        public MultiThreadCacheUpdater(MethodInvokerObjectEx invoker, int updatespan)
        {
            m_Invoker = invoker;
            m_UpdateSpan = updatespan;
            m_CreateTick = (uint)Environment.TickCount;
            m_CreateTime = DateTime.Now;
            m_LastUpdateTick = 0;
            m_LastUpdateTime = DateTime.MinValue;
        }
        public object GetData(object param)
        {
            return GetData(param, false);
        }
        public object GetDataForce(object param)
        {
            return GetData(param, true);
        }
        /// <summary>
        /// Returns the cached object, refreshing it first when it is older than UpdateSpan or when
        /// force is set; if the refresh throws, the previous data (null if none) is returned.
        /// </summary>
        private object GetData(object param, bool force)
        {
            if(m_UseParametrizedCaches)
            {
                // Hashtable can't take a null key, so every null parameter maps to one fixed Guid
                // key and shares one child.
                object paramkey = param != null ? param : new Guid("331755C1-DC14-45F6-BA94-93CA4185BFA6");

                MultiThreadCacheUpdater computer = null;
                lock(m_CachedHash.SyncRoot)
                {
                    computer = m_CachedHash[paramkey] as MultiThreadCacheUpdater;
                    if(computer == null)
                    {
                        #region clear by Max Count
                        // Eviction starts only when Count exceeds the limit, so up to limit + 1
                        // children exist: with 10, adding a 12th first drops one. The oldest
                        // m_LastUpdateTime goes, and a never-refreshed child (DateTime.MinValue)
                        // goes first.
                        if(m_CachedHash.Count > m_ParametrizedCachesMaxCount)
                        {
                            DateTime minlast = DateTime.MaxValue;
                            object minlastkey = null;
                            foreach(System.Collections.DictionaryEntry entry in m_CachedHash)
                            {
                                MultiThreadCacheUpdater computer_item = entry.Value as MultiThreadCacheUpdater;
                                if(minlast.CompareTo(computer_item.m_LastUpdateTime) > 0)
                                {
                                    minlast = computer_item.m_LastUpdateTime;
                                    minlastkey = entry.Key;
                                }
                            }
                            if(minlastkey != null)
                            {
                                m_CachedHash.Remove(minlastkey);
                            }
                        }
                        #endregion CLEAR by Max count
                        // The child shares the invoker and spans; its own UseParametrizedCaches
                        // stays off, so its GetData takes the plain path.
                        computer = new MultiThreadCacheUpdater(m_Invoker, m_UpdateSpan);
                        computer.ForceUpdateSpan = this.m_ForceUpdateSpan;
                        computer.LogUpdateInvoker = this.m_LogUpdateInvoker;
                        m_CachedHash[paramkey] = computer;
                    }
                }

                // The child is called after the Hashtable lock is released, so a slow refresh for
                // one key doesn't block lookups for others.
                GlobalTimer.StartTimerSilent(this, this.MaxUpdateSpan, new Action(this.FilterParametrizedCaches));
                return computer.GetData(param, force);
            }
            else
            {
                uint wait = 0;

                bool islockupdatingnow = false;
                string paramstring = null;
                if(m_LogUpdateInvoker != null)
                {
                    paramstring = Convert.ToString(param);
                }


                if(!force)
                {
                    wait = (uint)Environment.TickCount - this.m_LastUpdateTick;
                    if(wait <= m_UpdateSpan && m_LastUpdateTick != 0)
                    {
                        return this.m_CachedData;
                    }

                    // Example with UpdateSpan 5000 and ForceUpdateSpan 20000: at 3000 ms the cache
                    // is served; at 8000 ms the old data comes back if a refresh is running. At
                    // 25000 ms with a refresh running, the caller waits.
                    if(wait <= m_ForceUpdateSpan && m_IsUpdatingNow && m_LastUpdateTick != 0)
                    {
                        
                        if(m_LogUpdateInvoker != null) m_LogUpdateInvoker("--- Return cached data while updating (" + paramstring + ")");
                        return this.m_CachedData;
                    }

                    // The checks are repeated under the lock because another thread may have
                    // refreshed or claimed the refresh since the unlocked reads. A caller that
                    // finds a refresh running and no usable data falls through to the wait loop.
                    lock(m_UpdateCheckLock)
                    {
                        wait = (uint)Environment.TickCount - this.m_LastUpdateTick;
                        if(m_IsUpdatingNow)
                        {
                            if(wait <= m_ForceUpdateSpan && m_LastUpdateTick != 0)
                            {
                                return this.m_CachedData;
                            }
                        }
                        else
                        {
                            if(wait <= m_UpdateSpan && m_LastUpdateTick != 0)
                            {
                                return this.m_CachedData;
                            }
                            m_IsUpdatingNow = islockupdatingnow = true;
                        }
                    }

                }
                else
                {
                    // A forced call refreshes unless a refresh is already running, in which case
                    // it waits for that refresh rather than starting a second one.
                    lock(m_UpdateCheckLock)
                    {
                        if(m_IsUpdatingNow == false)
                        {
                            m_IsUpdatingNow = islockupdatingnow = true;
                        }
                    }
                }

                if(islockupdatingnow)
                {
                    try
                    {
                        object cachedata = null;
                        if(m_LogUpdateInvoker != null) m_LogUpdateInvoker("--> Update cache started (" + paramstring + ")");

                        // The new data is stored before the tick changes, so a fresh tick is not
                        // published ahead of its data.
                        lock(m_UpdateLock)
                        {
                            cachedata = m_Invoker(param);
                            lock(this)
                            {
                                m_CachedData = cachedata;
                            }
                        }

                        if(m_LogUpdateInvoker != null)  m_LogUpdateInvoker("<-- Update cache complete (" + paramstring + ")");

                        lock(m_UpdateCheckLock)
                        {
                            m_LastUpdateTick = (uint)Environment.TickCount;
                            m_LastUpdateTime = DateTime.Now;
                            m_IsUpdatingNow = false;
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Write(ex.ToString());
                        if(m_LogUpdateInvoker != null) m_LogUpdateInvoker("<-- Update cache exception (" + paramstring + "): " + ex.ToString());

                        lock(m_UpdateCheckLock)
                        {
                            m_IsUpdatingNow = false;
                        }
                    }
                }
                else
                {
                    if(m_LogUpdateInvoker != null) m_LogUpdateInvoker("--> Wait forcely for cache being updated (" + paramstring + ")");
                    // Taking m_UpdateLock blocks until the running invoker call returns; the 10 ms
                    // sleep covers the gap before the updater clears the flag.
                    while(m_IsUpdatingNow)
                    {
                        int lockcount = 0;
                        lock(m_UpdateLock) { ++lockcount; }
                        System.Threading.Thread.Sleep(10);
                    }
                    if(m_LogUpdateInvoker != null) m_LogUpdateInvoker("<-- Wait finished (" + paramstring + ")");
                }
                return this.m_CachedData;
            }
        }

        /// <summary>
        /// Drops children that are not refreshing and are older than their MaxUpdateSpan; a
        /// never-refreshed child is aged from tick 0. Keys are collected first because a Hashtable
        /// can't be changed while it is being enumerated.
        /// </summary>
        private void FilterParametrizedCaches()
        {
            lock(m_CachedHash.SyncRoot)
            {
                List<object> deletekeys = null; ;
                uint nowtick = (uint)Environment.TickCount;
                foreach(System.Collections.DictionaryEntry pair in m_CachedHash)
                {
                    MultiThreadCacheUpdater computer = pair.Value as MultiThreadCacheUpdater;
                    if(!computer.m_IsUpdatingNow)
                    {
                        var diff = nowtick - computer.m_LastUpdateTick;
                        if(diff > computer.MaxUpdateSpan)
                        {
                            if(deletekeys == null) deletekeys = new List<object>();
                            deletekeys.Add(pair.Key);
                        }
                    }
                }

                if(deletekeys != null)
                {
                    for(int i = 0; i < deletekeys.Count; ++i)
                    {
                        m_CachedHash.Remove(deletekeys[i]);
                    }
                }
            }
        }
    }
}
