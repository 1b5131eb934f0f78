/*
 * Raises NetworkChanged whenever the network configuration may have changed. The constructor hooks
 * the framework's address and availability events. Off Windows it also starts a background thread
 * that compares the local IPv4 address list with its previous state every second and raises the
 * event on any difference. Handlers receive no arguments, and exceptions they throw are swallowed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Net.NetworkInformation;

using Lanvaria.Network.IPHelp;
using Lanvaria.Common.Utils;
using Lanvaria.Common.ResourceManagement;

namespace Lanvaria.Network.NetHelp
{
	public class NetMonitor
	{
        private static NetMonitor m_Instance = null;
        private static object m_Lock = new object();

        /// <summary>
        /// Singleton
        /// </summary>
        public static NetMonitor Instance
        {
            // Double-checked: the outer test avoids locking once the instance exists, and the
            // inner test keeps two racing threads from both constructing.
            get
            {
                if (m_Instance == null)
                {
                    lock (m_Lock)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new NetMonitor();
                        }
                    }
                }
                return m_Instance;
            }
        }

        public NetMonitor()
        {        
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            // The polling thread is started only when the platform is not Win32NT.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                ThreadStartInfo info = new ThreadStartInfo();
                info.Name = "NetMonitor";
                info.Invoker = new System.Threading.ThreadStart(ThreadProc);
                ResourcePool.Instance.ThreadPool.StartThread(info);
            }
        }

        /// <summary>
        /// Diffs the current list against a fresh read and updates all three lists in place. With
        /// current [A, B] and a new read of [B, C], added becomes [C], lost becomes [A] and current
        /// becomes [B, C]. Matching uses IPAddress equality through List.Contains.
        /// </summary>
        public void CheckInterfaces(List<IPAddress> current, List<IPAddress> added, List<IPAddress> lost)
        { 
            List<IPAddress> next = new List<IPAddress>(IPHelper.GetLocalInterfaces());

            added.Clear();
            foreach (IPAddress addr in next)
            {
                if (!current.Contains(addr))
                {
                    added.Add(addr);
                }
            }

            lost.Clear();
            foreach (IPAddress addr in current)
            {
                if (!next.Contains(addr))
                {
                    lost.Add(addr);
                }
            }

            current.Clear();
            current.AddRange(next);
        }

        public event MethodInvokerSimple NetworkChanged;

        #region Network Monitor events
        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            FireNetworkChanged();
        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            FireNetworkChanged();
        }

        /// <summary>
        /// Does nothing when no handler is subscribed. An exception from one handler stops the
        /// remaining handlers for that call and is discarded.
        /// </summary>
        private void FireNetworkChanged()
        { 
            try
            {
                if (NetworkChanged != null)
                {
                    NetworkChanged();
                }
            }
            catch
            { 
            }
        }
        #endregion Network Monitor events

        private void ThreadProc()
        {
            // Marked as a background thread so this endless loop does not keep the process alive.
            System.Threading.Thread.CurrentThread.IsBackground = true;
            IPAddress[] address = IPHelper.GetLocalInterfaces();
            List<IPAddress> current = new List<IPAddress>();
            if (address != null && address.Length > 0)
            {
                current.AddRange(address);

            }
            List<IPAddress> added = new List<IPAddress>();
            List<IPAddress> lost = new List<IPAddress>();

            // The first pass compares against the snapshot taken just above, so any change made
            // before the thread started is not reported.
            while(true)
            {
                CheckInterfaces(current, added, lost);
                if (added.Count > 0 || lost.Count > 0)
                { 
                    FireNetworkChanged();
                }
                System.Threading.Thread.Sleep(1000);
            }
        }
	}
}
