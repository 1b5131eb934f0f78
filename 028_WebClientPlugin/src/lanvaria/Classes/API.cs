/*
 * Declares Win32 window, timer, account lookup and terminal session (WTS) calls through P/Invoke,
 * with the constants, enums and structs they marshal. Two parallel sets of session declarations
 * exist: the outer one, used by EnumerateSessions to build a text report, and the nested
 * TermServicesManager copies, used to build typed TerminalSessionData lists and
 * TerminalSessionInfo objects. Both session paths enumerate sessions into one unmanaged array,
 * step through it entry by entry by the marshalled struct size, and free it with WTSFreeMemory
 * once all entries are copied. Per-field queries return separate buffers, each freed after its
 * value is read. TermServicesManager opens a server handle by name and closes it in a finally
 * block, while EnumerateSessions passes IntPtr.Zero as the handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace lanvaria.Classes
{
    public class API
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or replace the window style
        /// mask.
        /// </summary>
        public const int GWL_STYLE = (-16);

        public const int WS_MAXIMIZEBOX = 0x10000;	// Minimize maximize button
        public const int WS_MINIMIZEBOX = 0x20000;	// Minimize minimize button
        public const int WS_THICKFRAME = 0x40000;
        public const int WS_SYSMENU = 0x80000;		// Close window button
        public const int WS_BORDER = 0x00800000;
        /// <summary>
        /// 0xC00000 already contains the WS_BORDER bit 0x800000, so the OR yields 0xC00000.
        /// </summary>
        public const int WS_CAPTION = WS_BORDER | 0xc00000;
        public const int WS_MAXIMIZE = 0x1000000;	// Starts maximized
        public const int WS_MINIMIZE = 0x20000000;	// Starts minimized

        /// <summary>
        /// The SWP flags combine by OR; NOSIZE|NOMOVE|NOZORDER|FRAMECHANGED gives 0x27, which keeps
        /// the position, size and z-order while making SetWindowPos apply a changed frame.
        /// </summary>
        public const int SWP_NOSIZE = 0x1;			// Ignore cx, cy
        public const int SWP_NOMOVE = 0x2;			// Ignore X, Y
        public const int SWP_NOZORDER = 0x4;		// Don't change z-order
        public const int SWP_FRAMECHANGED = 0x20;	// Window changed

        /// <summary>
        /// ShowWindow command that brings a minimized window, as reported by IsIconic, back to its
        /// normal size.
        /// </summary>
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Error codes for the Win32 calls; 122 is the code returned when a supplied buffer is too
        /// small.
        /// </summary>
        public const int NO_ERROR = 0;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// As a session id, -1 stands for the session of the calling process.
        /// </summary>
        public const int WTS_CURRENT_SESSION = -1;

        [DllImport("kernel32.dll")]
        public static extern UInt32 WinExec(String lpCmdLine, UInt32 nCmdShow); // Win32 WinExec

        /// <summary>
        /// Elapsed seconds are counter difference divided by frequency; for example, 3,000,000
        /// ticks at a frequency of 10,000,000 gives 0.3 s.
        /// </summary>
        [DllImport("kernel32.dll")] // Win32 QueryPerformanceFrequency
        public static extern Boolean QueryPerformanceFrequency(ref Int64 lpFrequency);

        [DllImport("kernel32.dll")] // Win32 QueryPerformanceCounter
        public static extern Boolean QueryPerformanceCounter(ref Int64 lpPerformanceCount);

        /**** Borders & Caption Bar  ****/

        [DllImport("user32.dll", EntryPoint = "GetWindowLongA", CharSet = CharSet.Unicode)]
        public static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        /// <summary>
        /// Style values are bit masks, so style &amp; ~WS_MAXIMIZEBOX clears bit 0x10000 and leaves
        /// every other bit as it was.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongA", CharSet = CharSet.Unicode)]
        public static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, Int32 wFlags);

        [DllImport("user32.dll")]
        public static extern Int32 SetWindowText(IntPtr hWnd, StringBuilder lpString);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);


        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why the call failed. cchName and
        /// cchReferencedDomainName pass the buffer sizes in characters and come back holding the
        /// counts the call wrote or needs.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupAccountSid(
            string lpSystemName, 
            [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
            System.Text.StringBuilder lpName,
            ref uint cchName, 
            System.Text.StringBuilder ReferencedDomainName,
            ref uint cchReferencedDomainName, 
            out SID_NAME_USE peUse);

        /// <summary>
        /// Reserved must be 0 and version 1; a nonzero return means success and points pSessionInfo
        /// at an array of iCount WTS_SESSION_INFO entries.
        /// </summary>
        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions")]
        static extern Int32 WTSEnumerateSessions(
            System.IntPtr pServer, 
            [MarshalAs(UnmanagedType.U4)] Int32 iReserved,
            [MarshalAs(UnmanagedType.U4)] Int32 iVersion, 
            ref System.IntPtr pSessionInfo, 
            [MarshalAs(UnmanagedType.U4)] ref Int32 iCount);

        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
        public static extern bool WTSQuerySessionInformation(
            System.IntPtr pServer,
            [MarshalAs(UnmanagedType.U4)] Int32 iSessionID,
            [MarshalAs(UnmanagedType.U4)] WTS_INFO_CLASS oInfoClass, 
            out System.IntPtr pBuffer,
            [MarshalAs(UnmanagedType.U4)] out UInt32 iBytesReturned);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        static extern void WTSFreeMemory(System.IntPtr pMemory);

        /// <summary>
        /// Builds a text report with nine lines per session, the last being a dashed separator;
        /// when enumeration fails, the result is an empty string.
        /// </summary>
        public static string EnumerateSessions()
        {
            IntPtr iServer = IntPtr.Zero;
            string sUser = String.Empty;
            string sDomain = String.Empty;
            string sDir = String.Empty;
            string sIpAddr = String.Empty;
            WTS_CLIENT_ADDRESS oAddress = new WTS_CLIENT_ADDRESS();
            WTS_CLIENT_DISPLAY oResolution = new WTS_CLIENT_DISPLAY();
            IntPtr pInt = IntPtr.Zero;
            StringBuilder oOutput = new StringBuilder();
            Type oAddrType = oAddress.GetType();
            Type oResType = oResolution.GetType();
            int iReturn = 0;
            int iSessionCount = 0;
            int iSessionInfoSize = 0;
            long iIntPtr = 0;

            iReturn = WTSEnumerateSessions(iServer, 0, 1, ref pInt, ref iSessionCount);

            // The step size depends on the process width: an Int32, a pointer and an enum give 12
            // bytes in a 32-bit process and 24 in a 64-bit one, because of padding.
            iSessionInfoSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
            // The pointer is widened to a 64-bit value for stepping through the array.
            iIntPtr = pInt.ToInt64();

            // The array is walked and freed only when enumeration succeeded.
            if (iReturn != 0)
            {
                for (int index = 0; index < iSessionCount; index++)
                {
                    WTS_SESSION_INFO oSessionInfo =
                        (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)iIntPtr, typeof(WTS_SESSION_INFO));
                    // Advancing after each read makes entry i come from pInt + i *
                    // iSessionInfoSize.
                    iIntPtr += iSessionInfoSize;

                    uint bytes = 0;
                    IntPtr oValue = IntPtr.Zero;
                    // Each buffer returned by these queries is passed to WTSFreeMemory once its
                    // value has been copied out.
                    if (WTSQuerySessionInformation(iServer, oSessionInfo.iSessionID, WTS_INFO_CLASS.WTSClientAddress, out oValue, out bytes))
                    {
                        oAddress = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(oValue, oAddrType);
                        sIpAddr = oAddress.bAddress[2] + "." + oAddress.bAddress[3]
                            + "." + oAddress.bAddress[4] + "." + oAddress.bAddress[5];
                        WTSFreeMemory(oValue);
                    }

                    if (WTSQuerySessionInformation(iServer, oSessionInfo.iSessionID, WTS_INFO_CLASS.WTSUserName, out oValue, out bytes))
                    {
                        // The declaration sets no CharSet, so the ANSI entry point is bound, and
                        // string buffers are read with PtrToStringAnsi to match.
                        sUser = Marshal.PtrToStringAnsi(oValue);
                        WTSFreeMemory(oValue);
                    }
                    if (WTSQuerySessionInformation(iServer, oSessionInfo.iSessionID, WTS_INFO_CLASS.WTSDomainName, out oValue, out bytes))
                    {
                        sDomain = Marshal.PtrToStringAnsi(oValue);
                        WTSFreeMemory(oValue);
                    }

                    if (WTSQuerySessionInformation(iServer, oSessionInfo.iSessionID, WTS_INFO_CLASS.WTSClientDisplay,
                        out oValue, out bytes))
                    {
                        oResolution = (WTS_CLIENT_DISPLAY)Marshal.PtrToStructure(oValue, oResType);
                        WTSFreeMemory(oValue);
                    }

                    if (WTSQuerySessionInformation(iServer, oSessionInfo.iSessionID, WTS_INFO_CLASS.WTSClientDirectory, out oValue, out bytes))
                    {
                        sDir = Marshal.PtrToStringAnsi(oValue);
                        WTSFreeMemory(oValue);
                    }

                    oOutput.AppendLine("Session ID : " + oSessionInfo.iSessionID);
                    oOutput.AppendLine("Session State : " + oSessionInfo.oState);
                    oOutput.AppendLine("Workstation Name : " + oSessionInfo.sWinsWorkstationName);
                    oOutput.AppendLine("IP Address : " + sIpAddr);
                    oOutput.AppendLine("User Name : " + sDomain + "\\" + sUser);
                    oOutput.AppendLine("Client Display Resolution: " + oResolution.iHorizontalResolution + " x " + oResolution.iVerticalResolution);
                    oOutput.AppendLine("Client Display Colour Depth: " + oResolution.iColorDepth);
                    oOutput.AppendLine("Client Application Directory: " + sDir);
                    oOutput.AppendLine("-----------------------");
                }

                // Freed once, after the loop, because PtrToStructure has already copied each
                // entry's station name into a managed string.
                WTSFreeMemory(pInt);
            }

            return oOutput.ToString();
        }
        /// <summary>
        /// One enumerated session; ToString gives the id, state name and station name separated by
        /// spaces, e.g. "1 Active Console".
        /// </summary>
        public class TerminalSessionData
        {
            public int SessionId;
            public TermServicesManager.WTS_CONNECTSTATE_CLASS ConnectionState;
            public string StationName;

            public TerminalSessionData(int sessionId, TermServicesManager.WTS_CONNECTSTATE_CLASS connState, string stationName)
            {
                SessionId = sessionId;
                ConnectionState = connState;
                StationName = stationName;
            }

            public override string ToString()
            {
                return String.Format("{0} {1} {2}", SessionId, ConnectionState, StationName);
            }
        }

        /// <summary>
        /// Filled field by field by GetSessionInfo; fields it does not reach keep their defaults:
        /// null strings, 0 numbers, and ConnectState at value 0, which is Active.
        /// </summary>
        public class TerminalSessionInfo
        {
            public string InitialProgram;
            public string ApplicationName;
            public string WorkingDirectory;
            public string OEMId;
            public int SessionId;
            public string UserName;
            public string WinStationName;
            public string DomainName;
            public TermServicesManager.WTS_CONNECTSTATE_CLASS ConnectState;
            public int ClientBuildNumber;
            public string ClientName;
            public string ClientDirectory;
            public int ClientProductId;
            public int ClientHardwareId;
            public TermServicesManager.WTS_CLIENT_ADDRESS ClientAddress;
            public string ClientAddressStr;
            public TermServicesManager.WTS_CLIENT_DISPLAY ClientDisplay;
            public int ClientProtocolType;
        }

        /// <summary>
        /// Nested copies of the session declarations; its two enums keep the outer order without
        /// the WTS prefix, and its info classes stop at ClientProtocolType.
        /// </summary>
        public class TermServicesManager
        {
            [DllImport("wtsapi32.dll", EntryPoint = "WTSOpenServer")]
            static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] string pServerName);
            [DllImport("wtsapi32.dll", EntryPoint = "WTSCloseServer")]
            static extern void WTSCloseServer(IntPtr hServer);

            [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
            public static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out UInt32 pBytesReturned);

            [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions")]
            static extern int WTSEnumerateSessions(
                IntPtr hServer,
                [MarshalAs(UnmanagedType.U4)] int Reserved,
                [MarshalAs(UnmanagedType.U4)] int Version,
                ref IntPtr ppSessionInfo,
                [MarshalAs(UnmanagedType.U4)] ref int pCount);

            [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
            static extern void WTSFreeMemory(IntPtr pMemory);

            static IntPtr OpenServer(string Name)
            {
                IntPtr server = WTSOpenServer(Name);
                return server;
            }

            static void CloseServer(IntPtr ServerHandle)
            {
                WTSCloseServer(ServerHandle);
            }

            /// <summary>
            /// Frees only a nonzero pointer and always resets the variable, so a second call on the
            /// same variable does nothing; this lets the finally block call it again safely.
            /// </summary>
            static void FreeBuffer(ref IntPtr buffer)
            {
                if (buffer != IntPtr.Zero)
                    WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
            }

            /// <summary>
            /// Sequential layout and field order must match the native entry, because ListSessions
            /// reads the array with this layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            struct WTS_SESSION_INFO
            {
                public Int32 SessionID;

                [MarshalAs(UnmanagedType.LPStr)]
                public String pWinStationName;

                public WTS_CONNECTSTATE_CLASS State;
            }

            /// <summary>
            /// Returns one TerminalSessionData per session, or an empty list if enumeration fails;
            /// the server handle is closed in finally even if marshalling throws.
            /// </summary>
            public static List<TerminalSessionData> ListSessions(string ServerName)
            {
                IntPtr server = IntPtr.Zero;
                List<TerminalSessionData> ret = new List<TerminalSessionData>();
                server = OpenServer(ServerName);

                try
                {
                    IntPtr ppSessionInfo = IntPtr.Zero;
                    
                    Int32 Count = 0;
                    Int32 retval = WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref Count);
                    Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                    // The pointer is widened to Int64 in full before the walk.
                    Int64 current = ppSessionInfo.ToInt64();

                    // As in EnumerateSessions, the array is walked and freed only on success.
                    if (retval != 0)
                    {
                        for (int i = 0; i < Count; i++)
                        {
                            WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)current, typeof(WTS_SESSION_INFO));
                            current += dataSize;

                            ret.Add(new TerminalSessionData(
                                si.SessionID,
                                si.State,
                                si.pWinStationName
                                ));
                        }

                        WTSFreeMemory(ppSessionInfo);
                    }
                }
                finally
                {
                    CloseServer(server);
                }

                return ret;
            }

            /// <summary>
            /// Values are positional, from 0 to 16, and are sent as the info class number;
            /// ClientAddress is 14, so reordering members would query different data.
            /// </summary>
            public enum WTS_INFO_CLASS
            {
                InitialProgram,
                ApplicationName,
                WorkingDirectory,
                OEMId,
                SessionId,
                UserName,
                WinStationName,
                DomainName,
                ConnectState,
                ClientBuildNumber,
                ClientName,
                ClientDirectory,
                ClientProductId,
                ClientHardwareId,
                ClientAddress,
                ClientDisplay,
                ClientProtocolType
            }

            /// <summary>
            /// Values run from 0 to 9; GetSessionInfo converts the raw Int32 it reads into this
            /// enum.
            /// </summary>
            public enum WTS_CONNECTSTATE_CLASS
            {
                Active,
                Connected,
                ConnectQuery,
                Shadow,
                Disconnected,
                Idle,
                Listen,
                Reset,
                Down,
                Init
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct WTS_CLIENT_ADDRESS
            {
                /// <summary>
                /// The 20 inline bytes follow the 4-byte family field, so SizeConst must stay 20
                /// for PtrToStructure to read the full native block.
                /// </summary>
                public uint AddressFamily;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
                public byte[] Address;
            };

            [StructLayout(LayoutKind.Sequential)]
            public struct WTS_CLIENT_DISPLAY 
            {
                /// <summary>
                /// Three unsigned 32-bit values, read in this order from the query buffer.
                /// </summary>
                public uint HorizontalResolution;
                public uint VerticalResolution;
                public uint ColorDepth;
            };


            /// <summary>
            /// Queries each field in turn, returning the partly filled object as soon as one of the
            /// queries fails.
            /// </summary>
            public static TerminalSessionInfo GetSessionInfo(string ServerName, int SessionId)
            {
                IntPtr hserver = IntPtr.Zero;
                hserver = OpenServer(ServerName);
                IntPtr dataptr = IntPtr.Zero;
                UInt32 bytesreturned;

                TerminalSessionInfo ret = new TerminalSessionInfo();

                try
                {
                    // The queries run in this order, so a failure at ClientAddress
                    // leaves every later field unset.
                    bool flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ApplicationName, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    string ApplicationName = Marshal.PtrToStringAnsi(dataptr);
                    ret.ApplicationName = ApplicationName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientAddress, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    WTS_CLIENT_ADDRESS ClientAddress = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(dataptr, typeof(WTS_CLIENT_ADDRESS));
                    ret.ClientAddress = ClientAddress;
                    ret.ClientAddressStr = string.Format("{0}.{1}.{2}.{3}",
                        ClientAddress.Address[2],
                        ClientAddress.Address[3],
                        ClientAddress.Address[4],
                        ClientAddress.Address[5]
                    );
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientBuildNumber, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    // The build number is read as four bytes straight from the buffer.
                    int ClientBuildNumber = Marshal.ReadInt32(dataptr);
                    ret.ClientBuildNumber = ClientBuildNumber;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientDirectory, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    string ClientDirectory = Marshal.PtrToStringAnsi(dataptr);
                    ret.ClientDirectory = ClientDirectory;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientDisplay, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    WTS_CLIENT_DISPLAY ClientDisplay = (WTS_CLIENT_DISPLAY)Marshal.PtrToStructure(dataptr, typeof(WTS_CLIENT_DISPLAY));
                    ret.ClientDisplay = ClientDisplay;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientHardwareId, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    int ClientHardwareId = Marshal.ReadInt32(dataptr);
                    ret.ClientHardwareId = ClientHardwareId;
                    FreeBuffer(ref dataptr);

                    // From here onward the flag is checked the same way before each read.
                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientName, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    string ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.ClientName = ClientName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientProductId, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    // The product id buffer is read as two bytes and widened into the int field,
                    // so a stored 1 gives 1.
                    Int16 ClientProductId = Marshal.ReadInt16(dataptr);
                    ret.ClientProductId = ClientProductId;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ClientProtocolType, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    // The protocol type is also read as two bytes, through the same Int16 local as
                    // the product id, before it is stored in ClientProtocolType.
                    ClientProductId = Marshal.ReadInt16(dataptr);
                    ret.ClientProtocolType = ClientProductId;
                    FreeBuffer(ref dataptr);
                    
                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.ConnectState, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientBuildNumber = Marshal.ReadInt32(dataptr);
                    // Enum.ToObject maps the raw number by value, so 4 becomes Disconnected; a
                    // number outside 0 to 9 gives an unnamed value and does not throw.
                    ret.ConnectState = (TermServicesManager.WTS_CONNECTSTATE_CLASS)Enum.ToObject(typeof(TermServicesManager.WTS_CONNECTSTATE_CLASS), ClientBuildNumber);
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.DomainName, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.DomainName = ClientName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.InitialProgram, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.InitialProgram = ClientName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.OEMId, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.OEMId = ClientName;
                    FreeBuffer(ref dataptr);

                    // SessionId is set from this query, not from the parameter, so it stays 0 if
                    // an earlier query fails.
                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.SessionId, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientBuildNumber = Marshal.ReadInt32(dataptr);
                    ret.SessionId = ClientBuildNumber;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.UserName, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.UserName = ClientName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.WinStationName, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.WinStationName = ClientName;
                    FreeBuffer(ref dataptr);

                    flag = WTSQuerySessionInformation(hserver, SessionId, WTS_INFO_CLASS.WorkingDirectory, out dataptr, out bytesreturned);
                    if (!flag) return ret;
                    ClientName = Marshal.PtrToStringAnsi(dataptr);
                    ret.WorkingDirectory = ClientName;
                    FreeBuffer(ref dataptr);
                }
                finally
                {
                    // Any buffer still held when a read throws is freed here.
                    FreeBuffer(ref dataptr);
                    dataptr = IntPtr.Zero;
                    // Reached on every early return as well, so the handle opened at the start is
                    // always closed.
                    CloseServer(hserver);
                }

                return ret;
            }
        }

        /// <summary>
        /// Numbering starts at 1, so the remaining members follow on from it and SidTypeComputer is
        /// 9.
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// The outer list goes past the nested one up to WTSIsRemoteSession at 28; the shared
        /// members have the same numbers, e.g. WTSClientAddress is 14 in both.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }

        /// <summary>
        /// Same order and values as the nested WTS_CONNECTSTATE_CLASS, but the two are separate
        /// types and convert only by cast.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Entry layout used by EnumerateSessions; oState is typed with the outer state enum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WTS_SESSION_INFO
        {
            public Int32 iSessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public String sWinsWorkstationName;
            public WTS_CONNECTSTATE_CLASS oState;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WTS_CLIENT_ADDRESS
        {
            /// <summary>
            /// Declared as Int32 here and uint in the nested copy; both occupy the same four bytes.
            /// </summary>
            public Int32 iAddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] bAddress;
        };

        [StructLayout(LayoutKind.Sequential)]
        struct WTS_CLIENT_DISPLAY
        {
            /// <summary>
            /// Signed here but unsigned in the nested copy, so values above Int32.MaxValue would
            /// show as negative here.
            /// </summary>
            public Int32 iHorizontalResolution;
            public Int32 iVerticalResolution;
            public Int32 iColorDepth;
        };
    }
}
