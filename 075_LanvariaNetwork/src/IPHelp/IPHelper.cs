/*
 * Finds this machine's IPv4 addresses, picks the local address the system would use to reach a
 * given destination, and resolves host names with an optional timeout. Route selection branches on
 * a platform flag set once in the static constructor. On Windows it asks iphlpapi for the best
 * interface index and then finds that index in the IP address table. Elsewhere it lets a connected
 * UDP socket reveal the chosen local address. Lookup failures mostly come back as null, and
 * Resolve turns any exception into null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Lanvaria.Network.IPHelp
{
	public static class IPHelper
	{
        private const int NO_ERROR = 0;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_INVALID_PARAMETER = 87;
        private const int ERROR_NOT_SUPPORTED = 50;

        /// <summary>
        /// Set once by the static constructor and true only on Win32NT platforms; it decides which
        /// GetBestInterface path runs.
        /// </summary>
        private static bool m_IsWindows = false;

        /// <summary>
        /// Takes the destination as a packed four-byte IPv4 struct and writes the chosen interface
        /// index into ifaceIndex; a return of zero means success.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetBestInterface(IPAddrWin32 dstAddr, ref uint ifaceIndex);

        /// <summary>
        /// Called first with a null buffer to learn the needed size in tableSize, then again with a
        /// buffer of that size to fill it.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetIpAddrTable(IntPtr ipTable, ref uint tableSize, bool sort);

        static IPHelper()
        {
            m_IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public static IPAddress[] GetLocalInterfaces()
        {
            // An empty host name asks DNS for the local machine's own addresses.
            IPAddress[] addresses = Dns.GetHostAddresses("");
            if (addresses == null)
            { 
                return new IPAddress[0];
            }

            // An empty result is returned as is, so the loopback address is not appended in this
            // case.
            if (addresses.Length == 0)
            {
                return addresses;
            }

            bool hasLoopback = false;
            List<IPAddress> result = new List<IPAddress>(addresses.Length);
            for (int i = 0; i < addresses.Length; i++)
            {
                if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    if (IPAddress.Loopback.Equals(addresses[i]))
                    { 
                        hasLoopback = true;
                    }

                    result.Add(addresses[i]);
                }
            }

            if (!hasLoopback)
            {
                result.Add(IPAddress.Loopback);
            }

            return result.ToArray();
        }

        public static IPAddress GetBestInterface(IPAddress dstAddr)
        {
            if (m_IsWindows)
            {
                return GetBestInterfaceWin32(dstAddr);
            }

            return GetBestInterfaceUnix(dstAddr);
        }

        /// <summary>
        /// timeout is in milliseconds, and the default of -1 makes WaitOne wait without limit.
        /// </summary>
        public static IPAddress[] Resolve(string host, int timeout = -1)
        {
            try
            { 
                IPAddress address = null;
                // A literal address skips DNS entirely and comes back as a one-element array.
                if (IPAddress.TryParse(host, out address))
                {
                    return new IPAddress[]{address};
                }
                IAsyncResult ar = Dns.BeginGetHostEntry(host, null, null);
                // On timeout the lookup is abandoned and null is returned without calling
                // EndGetHostEntry.
                if (!ar.AsyncWaitHandle.WaitOne(timeout))
                {
                    return null;
                }
                IPHostEntry hostEntry =Dns.EndGetHostEntry(ar);

                if (hostEntry != null)
                {
                    return hostEntry.AddressList;
                }
            }
            catch
            { 
            }

            // Reached when the host entry is null or when the catch above swallowed an exception.
            return null;
        }
        #region Win32
        /// <summary>
        /// Four address bytes in network order, laid out like the native IPv4 address struct so it
        /// can be passed by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct IPAddrWin32
        {
            public byte s_b1;
            public byte s_b2;
            public byte s_b3;
            public byte s_b4;
        }

        /// <summary>
        /// Mirrors one native row of five 32-bit and two 16-bit fields, 24 bytes in all, which sets
        /// the stride used when walking the table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPADDRROW
        {
            public uint dwAddr;
            public uint dwIndex;        
            public uint dwMask;   
            public uint dwBCastAddr;   
            public uint dwReasmSize;  
            public ushort unused1;  
            public ushort wType;   
        }
        private static IPAddress GetBestInterfaceWin32(IPAddress dstAddr)
        {
            byte[] bytes = dstAddr.GetAddressBytes();

            // Only IPv4 destinations are handled; an IPv6 address yields 16 bytes and returns
            // null.
            if (bytes == null || bytes.Length != 4)
            {
                return null;
            }

            IPAddrWin32 ipA;
            ipA.s_b1 = bytes[0];
            ipA.s_b2 = bytes[1];
            ipA.s_b3 = bytes[2];
            ipA.s_b4 = bytes[3];

            uint ifaceIndex = 0;

            uint result = GetBestInterface(ipA, ref ifaceIndex);
            if (result != NO_ERROR)
            {
                return null;
            }

            IntPtr iptable = IntPtr.Zero;

            try
            {
                uint bytesNeeded = 0;
                // The return code of this sizing call is not checked; only bytesNeeded matters,
                // and zero means no table can be fetched.
                result = GetIpAddrTable(IntPtr.Zero, ref bytesNeeded, false);

                if (bytesNeeded == 0)
                {
                    return null;
                }

                iptable = Marshal.AllocHGlobal((int)bytesNeeded);
                if (iptable == IntPtr.Zero)
                {
                    return null;
                }

                result = GetIpAddrTable(iptable, ref bytesNeeded, false);
                if (result != NO_ERROR)
                {
                    return null;
                }

                // The buffer starts with a 32-bit row count, and the rows follow from byte 4.
                uint entries = (uint)Marshal.ReadInt32(iptable);

                if (entries == 0)
                {
                    return null;
                }

                IntPtr rows = new IntPtr(iptable.ToInt64() + 4);

                for (uint i = 0; i < entries; i++)
                { 
                    // Rows are fixed size, so row i starts at byte 4 + i * 24; the third row (i =
                    // 2) begins at byte 52.
                    int offset = (int)i * Marshal.SizeOf(typeof(MIB_IPADDRROW));
                    IntPtr entry = new IntPtr(rows.ToInt64() + offset);                
                    MIB_IPADDRROW row = (MIB_IPADDRROW)Marshal.PtrToStructure(entry, typeof(MIB_IPADDRROW));

                    // The first row with a matching interface index wins, so with several
                    // addresses on one interface only the first listed is returned.
                    if (row.dwIndex == ifaceIndex)
                    {
                        return new IPAddress(row.dwAddr);
                    }
                }
            }
            finally
            {
                // Frees the native buffer on every exit after allocation, including the early
                // returns inside the try.
                if (iptable != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(iptable);
                }
            }
         
            return null;
        }
        #endregion Win32
        #region Unix
        private static IPAddress GetBestInterfaceUnix(IPAddress dstAddr)
        {
            // Connecting a UDP socket sends no packet but makes the OS choose a route and bind a
            // local address, which LocalEndPoint then exposes.
            using (Socket skUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // this is UDP so it just binds
                skUdp.Connect(dstAddr, 10000);

                IPEndPoint bound = (IPEndPoint)skUdp.LocalEndPoint;

                return bound.Address;
            }
        }
        #endregion Unix
	}
}
