/*
 * Caches, per host name, the resolved addresses paired with the local interface used to reach each
 * one. Resolve serves hits from a dictionary guarded by one lock. On a miss it resolves outside
 * the lock through IPHelper and stores only successful results. Update re-resolves every cached
 * name the same way. Failures are logged through the required Log and never enter the cache.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using Lanvaria.Common.Logging;

namespace Lanvaria.Network.IPHelp
{
	public class ResolveCache
	{
        Log m_Log = null;
        /// <summary>
        /// Milliseconds passed to IPHelper.Resolve, so one DNS lookup waits at most 10 seconds.
        /// </summary>
        int RESOLVE_TIMEOUT = 10 * 1000;	// 10 seconds

        object m_Lock = new object();
        Dictionary<string,ResolvedHost> m_Dictionary = new Dictionary<string,ResolvedHost>();
        
        public ResolveCache(Log log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            m_Log = log;
        }

        public ResolvedHost Resolve(string host)
        {
            ResolvedHost result = null;

            // The lock covers only dictionary access and resolution runs unlocked. Two threads
            // missing on the same host may both resolve it, and the later write replaces the
            // earlier.
            lock (m_Lock)
            {
                m_Dictionary.TryGetValue(host,out result);
            }
            
            if (result != null)
            {
                return result;
            }

            result = ResolveInternal(host);
            if (result == null)
            {
                return null;	// don't cache fails
            }

            lock (m_Lock)
            {
                m_Dictionary[host] = result;
            }

            return result;
        }

        /// <summary>
        /// Snapshots the keys, resolves them without holding the lock, then writes the results back
        /// in one locked pass. A host that now fails keeps its previous entry, and hosts that
        /// Resolve added during the refresh are left untouched.
        /// </summary>
        public void Update()
        {
            List<string> hosts = null;

            lock (m_Lock)
            {
                hosts = new List<string>(m_Dictionary.Keys);
            }

            Dictionary<string, ResolvedHost> rh = new Dictionary<string, ResolvedHost>();

            foreach (string host in hosts)
            {
                ResolvedHost resHost = ResolveInternal(host);
                if (resHost != null)
                {
                    rh[host] = resHost;
                }
            }

            lock (m_Lock)
            {
                foreach (KeyValuePair<string, ResolvedHost> kv in rh)
                {
                    m_Dictionary[kv.Key] = kv.Value;
                }
            }
        }

        private ResolvedHost ResolveInternal(string host)
        {
            try
            {
                IPAddress[] addressList = IPHelper.Resolve(host, RESOLVE_TIMEOUT);
                if (addressList == null || addressList.Length == 0)
                {
                    m_Log.Error("ResolveCache.Resolve -- IPHelper.Resolve('{0}') failed", host);
                    return null;
                }
                ResolvedHost result = null;
                List<ResolvedHost.ReachInfo> addrs = null;

                // An address with no usable local interface is logged and skipped, and the result
                // object is created only on the first usable one, so if none qualify the method
                // returns null. For [A, B] where only B has a route, ReachInfos holds just B.
                foreach (IPAddress addr in addressList)
                {
                    IPAddress local = IPHelper.GetBestInterface(addr);
                    if (local == null)
                    {
                        m_Log.Error("ResolveCache.Resolve -- IPHelper.GetBestInterface({0}) failed (empty)", addr);
                        continue;
                    }
                    if (result == null)
                    {
                        result = new ResolvedHost();
                        result.Host = host;
                        addrs = new List<ResolvedHost.ReachInfo>();
                    }
                    ResolvedHost.ReachInfo r = new ResolvedHost.ReachInfo();
                    r.Destination = addr;
                    r.LocalInterface = local;
                    addrs.Add(r);
                }
                if (result != null)
                {
                    result.ReachInfos = addrs.ToArray();
                }
                
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including one from GetBestInterface, is logged and becomes a null
                // result.
                m_Log.Error("ResolveCache.Resolve -- {0}", ex);
            }
            return null;
        }
	}

    /// <summary>
    /// Holds a host name and its reachable addresses; ReachInfos is null until set, and Host starts
    /// as an empty string.
    /// </summary>
    public class ResolvedHost 
    {
        private ReachInfo[] m_Addresses = null;
        private string m_Host = "";

        public ResolvedHost()	{}

        public string Host
        { 
            get
            { 
                return m_Host;
            }
            set
            { 
                m_Host = value;
            }
        }

        public ReachInfo[] ReachInfos
        {
            get
            {
                return m_Addresses;
            }
            set
            {
                m_Addresses = value;
            }
        }

        /// <summary>
        /// Pairs one destination address with the local address chosen to reach it.
        /// </summary>
        public class ReachInfo
        {
            public IPAddress Destination;
            public IPAddress LocalInterface;
        }
    }
}
