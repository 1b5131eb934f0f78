using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Net.Sockets;
using System.Net;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Tcp;

namespace lanvaria.Plugins
{
    public class TcpPluginLoader : IRemotePluginLoader
    {
        /// <summary>
        /// Shared by all instances, and used here only for port bind checks.
        /// </summary>
        static TcpConnection tcp = new TcpConnection();
        private TcpSocketProtocol m_TcpManager;
        private COkTcpConnection m_Conn;

        /// <summary>
        /// With no PLUGTCPAddress set, only loopback binding is checked. Otherwise the name is
        /// resolved through DNS, and a host with no usable address gives false. A resolution
        /// failure throws.
        /// </summary>
        public static bool CheckTcpPort(int port)
        {
            string addr = lanvaria.Classes.AppConfiguration.AppSettings["PLUGTCPAddress"];
            if (addr == null || addr == string.Empty)
            {
                addr = "localhost";
                return tcp.CheckCanBindPortLoopback(port);
            }
            IPHostEntry hostEntry = Dns.GetHostEntry(addr);
            IPAddress ip = Utils.GetHostAddress(hostEntry);
            if (ip == null) return false;
            return tcp.CheckCanBindPort(ip, port);
        }

        public bool Connect(int port)
        {
            // A configured PLUGTCPPort overrides the port argument. ushort.Parse throws on text
            // that is not a number from 0 to 65535.
            string portText = lanvaria.Classes.AppConfiguration.AppSettings["PLUGTCPPort"];
            if (portText == null || portText == string.Empty) portText = port.ToString();

            string host = lanvaria.Classes.AppConfiguration.AppSettings["PLUGTCPAddress"];
            if (host == null || host == string.Empty) host = "localhost";

            LogPlugin.Write("Создается подключение PLUG-TCP (tcp://" + host + ":" + portText + ")...");

            m_TcpManager = new lanvaria.Tcp.TcpSocketProtocol();
            m_TcpManager.QueryHandlerObject = this;

            m_TcpManager.DefaultTimeout = 0;
            m_TcpManager.TimeoutMaxQueryWaitSync = 127500;
            m_TcpManager.FilterTargetInvocationException = true;

            ManualResetEvent ev = Service.ResourceCounter.CreateEvent(false);
            int trycount = 0;
            try
            {
                // Waits 50 after each failed attempt. The exception is rethrown on the 101st
                // failure, when trycount reaches 101. The wait event is disposed in finally on
                // every path.
                while (true)
                {
                    try
                    {
                        m_Conn = m_TcpManager.ConnectToServer(host, ushort.Parse(portText), this);
                        break;
                    }
                    catch(Exception ex)
                    {
                        trycount++;
                        lanvaria.Objects.Static.ApiEvent.WaitForEventCtrl(ev, 50);
                        if (trycount > 100) throw ex;
                    }
                }
            }
            finally
            {
                lanvaria.Service.ResourceCounter.DisposeEvent(ref ev);
            }

            LogPlugin.Write("Подключение PLUG-TCP создано");
            try
            {
                // Any Ping failure is replaced by a generic exception, and the original error is
                // discarded. SocketClosed is hooked only after the ping succeeds.
                m_TcpManager.ExecRemoteMethod("Ping", null, m_Conn, true);
            }
            catch
            {
                throw new Exception("PLUG-TCP Ping Error");
            }
            m_Conn.SocketClosed += new Action<Tcp.Binary.CBinaryTcpConnection>(Conn_SocketClosed);
            LogPlugin.Write("Объект управления PLUG-TCP успешно вызван");
            return true;
        }

        /// <summary>
        /// Sends Exit only while a socket exists, and ignores every error, so it can be called
        /// during teardown.
        /// </summary>
        public void Exit()
        {
            try
            {
                if (m_Conn != null && m_Conn.UnderlyingSocket != null)
                {
                    object[] args = null;
                    m_TcpManager.ExecRemoteMethod("Exit", args, m_Conn, true);
                }
            }
            catch
            {
            }
        }

        public void SetAssemblyPath(string asmpath)
        {
            object[] args = new object[] { asmpath };
            m_TcpManager.ExecRemoteMethod("SetAssemblyPath", args, m_Conn, true); 
        }

        public void SetDomainFlag()
        {
            object[] args = null;
            m_TcpManager.ExecRemoteMethod("SetDomainFlag", args, m_Conn , true);
        }

        public void HandleExceptions(bool onlyresolve)
        {
            object[] args = new object[] { onlyresolve };
            m_TcpManager.ExecRemoteMethod("HandleExceptions", args, m_Conn, true);
        }

        public void Unhandle()
        {
            object[] args = null;
            m_TcpManager.ExecRemoteMethod("Unhandle", args, m_Conn, true);
        }

        /// <summary>
        /// Renames the remote class name in the text. A non-string reply gives "".
        /// </summary>
        public string GetDescription()
        {
            object[] args = null;
            object rslt = m_TcpManager.ExecRemoteMethod("GetDescription", args, m_Conn, true);
            if (rslt is string) return (rslt as string).Replace("RemotePluginLoader", "TcpPluginLoader");
            return "";
        }

        public bool LoadAssembly(string assemblyname)
        {
            object[] args = new object[] { assemblyname };
            object rslt = m_TcpManager.ExecRemoteMethod("LoadAssembly", args, m_Conn, true);
            // Anything other than a boxed true, null included, counts as failure.
            if (rslt is bool && (bool)rslt) return true; else return false;
        }

        public object InvokeMethod(string methodname, object[] parameters)
        {
            object[] args = new object[] { methodname, parameters };
            return m_TcpManager.ExecRemoteMethod("InvokeMethod", args, m_Conn, true);
        }

        public void Ping()
        {
            object[] args = null;
            m_TcpManager.ExecRemoteMethod("Ping", args, m_Conn, true);
        }

        public bool CheckAssembly()
        {
            object[] args = null;
            object rslt = m_TcpManager.ExecRemoteMethod("CheckAssembly", args, m_Conn, true);
            if (rslt is bool && (bool)rslt) return true; else return false;
        }

        public int CheckAssemblyState(ref string map)
        {
            // map travels in args and is read back from args[0] after the call, so a value placed
            // there by the call reaches the caller. A non-int result gives -1.
            object[] args = new object[] { map };
            object rslt = m_TcpManager.ExecRemoteMethod("CheckAssemblyState", args, m_Conn, true);
            map = (string)args[0];
            if (rslt is int) return (int)rslt;
            return -1;
        }

        private PluginQueryInvoker m_OnQuery;
        public event PluginQueryInvoker OnQuery
        {
            add
            {
                PluginQueryInvoker current;
                PluginQueryInvoker combined;
                do
                {
                    current = m_OnQuery;
                    combined = (PluginQueryInvoker)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref m_OnQuery, combined, current) != current);
            }
            remove
            {
                PluginQueryInvoker current;
                PluginQueryInvoker combined;
                do
                {
                    current = m_OnQuery;
                    combined = (PluginQueryInvoker)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref m_OnQuery, combined, current) != current);
            }
        }

        /// <summary>
        /// Log markers bracket the call even if a handler throws. With no subscribers it returns
        /// null.
        /// </summary>
        public string mapper_OnQuery(string xml)
        {
            try
            {
                LogPlugin.Write("<----------- ev OnQuery");
                if (m_OnQuery != null) return m_OnQuery(xml);
                return null;
            }
            finally
            {
                LogPlugin.Write("-----------> ev OnQuery");
            }
        }

        public IntPtr ShowFormWithControl(string xmlparam)
        {
            object[] args = new object[] { xmlparam };
            object rslt = m_TcpManager.ExecRemoteMethod("ShowFormWithControl", args, m_Conn, true);
            // A non-IntPtr reply gives IntPtr.Zero.
            if (rslt is IntPtr) return (IntPtr)rslt;
            return IntPtr.Zero;
        }

        public void CloseFormWithControl(IntPtr handle)
        {
            object[] args = new object[] { handle };
            m_TcpManager.ExecRemoteMethod("CloseFormWithControl", args, m_Conn, true);
        }

        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            object[] args = new object[] { handle, l, t, w, h };
            m_TcpManager.ExecRemoteMethod("SetInnerFormBounds", args, m_Conn, true);
        }

        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            object[] args = new object[] { handle };
            object rslt = m_TcpManager.ExecRemoteMethod("CheckWindowHandleRegistered", args, m_Conn, true);
            return rslt is bool && (bool)rslt;
        }

        public void CloseAllForms()
        {
            object[] args = null;
            m_TcpManager.ExecRemoteMethod("CloseAllForms", args, m_Conn, true);
        }

        /// <summary>
        /// Always throws, whatever xmlparam holds.
        /// </summary>
        public System.Windows.Forms.Control CreateControl(string xmlparam)
        {
            throw new ArgumentException("Cannot create a control parented to another thread control");
        }

        private ThreadStart m_SocketClosed;
        /// <summary>
        /// Uses the same lock-free add and remove pattern as OnQuery.
        /// </summary>
        public event ThreadStart SocketClosed
        {
            add
            {
                ThreadStart current;
                ThreadStart combined;
                do
                {
                    current = m_SocketClosed;
                    combined = (ThreadStart)Delegate.Combine(current, value);
                }
                while (Interlocked.CompareExchange(ref m_SocketClosed, combined, current) != current);
            }
            remove
            {
                ThreadStart current;
                ThreadStart combined;
                do
                {
                    current = m_SocketClosed;
                    combined = (ThreadStart)Delegate.Remove(current, value);
                }
                while (Interlocked.CompareExchange(ref m_SocketClosed, combined, current) != current);
            }
        }
        /// <summary>
        /// Ignores which connection closed and just raises SocketClosed.
        /// </summary>
        private void Conn_SocketClosed(Tcp.Binary.CBinaryTcpConnection conn)
        {
            if(m_SocketClosed!=null) m_SocketClosed();
        }
    }
}
