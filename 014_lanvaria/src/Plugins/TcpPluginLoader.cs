/*
 * Forwards plugin-loader operations to a remote plugin host as named calls over a TCP connection,
 * and defines a serializable query record with routing fields. Connect must run before any other
 * instance method: it reads the address and port from AppConfiguration, creates the socket
 * protocol with this object as its query handler, pings the host and only then hooks the
 * connection's close notification. Each later method packs its arguments into an object array,
 * sends it through m_TcpManager on m_Conn and narrows the untyped reply, falling back to a default
 * when the reply has another type. mapper_OnQuery hands an XML query to OnQuery subscribers, and
 * the connection's close is relayed to SocketClosed subscribers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Tcp;
using lanvaria.Classes;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace lanvaria.Plugins
{
    public class TcpPluginLoader: IRemotePluginLoader
    {
        /// <summary>
        /// Static, so every loader instance shares it; only CheckTcpPort uses it, to test whether a
        /// port can be bound.
        /// </summary>
        private static TcpConnection tcp = new TcpConnection();

        private TcpSocketProtocol m_TcpManager;
        private COkTcpConnection m_Conn;

        /// <summary>
        /// Returns whether the port can be bound on the configured address, or on loopback when no
        /// address is configured.
        /// </summary>
        public static bool CheckTcpPort(int port)
        {
            string address = AppConfiguration.AppSettings["PLUGTCPAddress"];

            if (address == null || address == string.Empty)
            {
                address = "localhost";
                return tcp.CheckCanBindPortLoopback(port);
            }
            else
            {
                // Dns.GetHostEntry throws when the name cannot be resolved, so this method can
                // throw rather than return false.
                IPHostEntry he = Dns.GetHostEntry(address);
                IPAddress a = Utils.GetHostAddress(he);
                if (a == null)
                    return false;

                return tcp.CheckCanBindPort(a, port);
            }
        }

        /// <summary>
        /// Never returns false; a failed connection or ping surfaces as an exception instead.
        /// </summary>
        public bool Connect(int port)
        {
            // The port argument is used only when the PLUGTCPPort setting is missing or empty, so
            // a configured port wins.
            string sport = AppConfiguration.AppSettings["PLUGTCPPort"];
            if (sport == null || sport == string.Empty)
            {
                sport = port.ToString();
            }

            string address = AppConfiguration.AppSettings["PLUGTCPAddress"];
            if (address == null || address == string.Empty)
            {
                address = "localhost";
            }

            LogPlugin.Write("Создается подключение PLUG-TCP (tcp://" + address + ":" + sport + ")...");
            m_TcpManager = new TcpSocketProtocol();
            m_TcpManager.QueryHandlerObject = this;
            m_TcpManager.DefaultTimeout = 0;
            // 127500 ms is 127.5 seconds.
            m_TcpManager.TimeoutMaxQueryWaitSync = 127500; // > 2 min 

            m_TcpManager.FilterTargetInvocationException = true;

            // ushort.Parse throws when the port text is not a number in 0..65535, for example
            // "70000".
            m_Conn = m_TcpManager.ConnectToServer(
                address, ushort.Parse(sport),
                this);
            LogPlugin.Write("Подключение PLUG-TCP создано");

            // The ping proves the remote side answers before the close handler is attached; any
            // failure is replaced by a generic exception, so the original error is not passed on.
            try
            {
                m_TcpManager.ExecRemoteMethod("Ping", null, m_Conn, true);
            }
            catch
            {
                throw new Exception("PLUG-TCP Ping Error");
            }

            m_Conn.SocketClosed += new ThreadStart(Conn_SocketClosed);
            LogPlugin.Write("Объект управления PLUG-TCP успешно вызван");

            return true;
        }

        /// <summary>
        /// Best effort: sends Exit only while a connection and socket exist, and ignores every
        /// exception so shutdown cannot fail here.
        /// </summary>
        public void Exit()
        {
            try
            {
                if (m_Conn != null && m_Conn.sock != null)
                {
                    object [] parameters = null;
                    m_TcpManager.ExecRemoteMethod("Exit", parameters, m_Conn, true);
                }
            }
            catch
            {
            }
        }

        public void SetAssemblyPath(string asmpath)
        {
            object[] parameters = new object[] { asmpath };
            m_TcpManager.ExecRemoteMethod("SetAssemblyPath", parameters, m_Conn, true);
        }

        public void SetDomainFlag()
        {
            object[] parameters = null;
            m_TcpManager.ExecRemoteMethod("SetDomainFlag", parameters, m_Conn, true);
        }

        public void HandleExceptions(bool onlyresolve)
        {
            object[] parameters = new object[] { onlyresolve };
            m_TcpManager.ExecRemoteMethod("HandleExceptions", parameters, m_Conn, true);
        }

        public void Unhandle()
        {
            object[] parameters = null;
            m_TcpManager.ExecRemoteMethod("Unhandle", parameters, m_Conn, true);
        }

        public string GetDescription()
        {
            object []parameters = null;
            object res = m_TcpManager.ExecRemoteMethod("GetDescription", parameters, m_Conn, true);
            // The remote text names its own loader, so the name is replaced to describe this TCP
            // loader; a reply that is not a string gives "".
            if (res is string)
                return (res as string).Replace("RemotePluginLoader", "TcpPluginLoader");
            return "";
        }


        public bool LoadAssembly(string assemblyname)
        {
            object [] parameters = new object[]
            {
                assemblyname
            };

            object res = m_TcpManager.ExecRemoteMethod("LoadAssembly", parameters, m_Conn, true);
            // A null or non-bool reply counts as false.
            return (res is bool && (bool)res);
        }

        public object InvokeMethod(string methodname, object[] parameters)
        {
            // The method name and its arguments travel as a two-element array, the arguments
            // nested as one object in the second slot.
            object [] iparameters = new object[]
            {
                methodname ,
                parameters
            };

            return m_TcpManager.ExecRemoteMethod("InvokeMethod", iparameters, m_Conn, true);
        }

        public void Ping()
        {
            object[] parameters = null;
            m_TcpManager.ExecRemoteMethod("Ping", parameters, m_Conn, true);
        }

        public bool CheckAssembly()
        {
            object[] parameters = null;
            object res = m_TcpManager.ExecRemoteMethod("CheckAssembly", parameters, m_Conn, true);
            return (res is bool && (bool)res);
        }

        /// <summary>
        /// Emulates a ref parameter: map goes out in parameters[0] and is read back from that slot
        /// after the call, so it changes only if the call replaced that element. Returns -1 when
        /// the reply is not an int.
        /// </summary>
        public int CheckAssemblyState(ref string map)
        {
            object[] parameters = new object[]
            {
                map
            };

            object res = m_TcpManager.ExecRemoteMethod("CheckAssemblyState", parameters, m_Conn, true);
            // The cast throws if the slot now holds a non-string object; a null slot sets map to
            // null.
            map = (string)parameters[0];
            if (res is int)
                return (int)res;
            
            return -1;

        }

        PluginQueryInvoker es;
        /// <summary>
        /// Add and remove use a compare-and-swap loop: read the current delegate, build the
        /// combined or reduced one, and store it only if the field still holds what was read,
        /// otherwise retry, so concurrent subscriptions are not lost.
        /// </summary>
        public event PluginQueryInvoker OnQuery
        {
            add
            {
                PluginQueryInvoker ie;
                PluginQueryInvoker one;
                do
                {
                    ie = es;
                    one = (PluginQueryInvoker)System.Delegate.Combine(ie, value);
                    
                }
                while(System.Threading.Interlocked.CompareExchange(ref es, one, ie) != ie);
            }
            remove
            {

                PluginQueryInvoker ie;
                PluginQueryInvoker one;
                do
                {
                    ie = es;
                    one = (PluginQueryInvoker)System.Delegate.Remove(ie, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref es, one, ie) != ie);
            }
        }

        /// <summary>
        /// Passes the XML to the OnQuery subscribers; with several handlers the multicast call
        /// returns the last handler's string, and with none it returns null. The finally block logs
        /// the exit even when a handler throws.
        /// </summary>
        public string mapper_OnQuery(string xml)
        {
            try
            {
                LogPlugin.Write("<----------- ev OnQuery");
                if (es != null)
                    return es(xml);
            }
            finally
            {
                LogPlugin.Write("-----------> ev OnQuery");
            }
            return null;
        }

        public IntPtr ShowFormWithControl(string xmlparam)
        {
            object[] parameters = new object[]
            {
                xmlparam
            };
            object res = m_TcpManager.ExecRemoteMethod("ShowFormWithControl", parameters, m_Conn, true);
            // A reply that is not an IntPtr yields IntPtr.Zero, which callers can treat as no form
            // shown.
            if (res is IntPtr)
                return (IntPtr)res;
            return IntPtr.Zero;
        }

        public void CloseFormWithControl(IntPtr handle)
        {
            object[] parameters = new object[]
            {
                handle
            };
            m_TcpManager.ExecRemoteMethod("CloseFormWithControl", parameters, m_Conn, true);
        }


        /// <summary>
        /// The bounds go out as five positional values after the handle: left, top, width, height.
        /// </summary>
        public void SetInnerFormBounds(IntPtr handle, int l, int t, int w, int h)
        {
            object[] parameters = new object[]
            {
                handle, l, t, w, h
            };
            m_TcpManager.ExecRemoteMethod("SetInnerFormBounds", parameters, m_Conn, true);
        }

        public bool CheckWindowHandleRegistered(IntPtr handle)
        {
            object[] parameters = new object[]
            {
                handle
            };
            object res = m_TcpManager.ExecRemoteMethod("CheckWindowHandleRegistered", parameters, m_Conn, true);
            return (res is bool && (bool)res);
        }
        
        public void CloseAllForms()
        {
            object[] parameters = null;
            m_TcpManager.ExecRemoteMethod("CloseAllForms", parameters, m_Conn, true);
        }

        /// <summary>
        /// Always throws; this loader offers no local control object and works with remote forms
        /// only through their window handles.
        /// </summary>
        public Control CreateControl(string xmlparam)
        {
            throw new ArgumentException("Cannot create a control parented to another thread control");
        }

        ThreadStart et;
        /// <summary>
        /// Same lock-free add/remove pattern as OnQuery, on the et field.
        /// </summary>
        public event ThreadStart SocketClosed
        {
            add
            {
                ThreadStart ie;
                ThreadStart one;
                do
                {
                    ie = et;
                    one = (ThreadStart)System.Delegate.Combine(ie, value);

                }
                while (System.Threading.Interlocked.CompareExchange(ref et, one, ie) != ie);
            }
            remove
            {

                ThreadStart ie;
                ThreadStart one;
                do
                {
                    ie = et;
                    one = (ThreadStart)System.Delegate.Remove(ie, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref et, one, ie) != ie);
            }
        }

        /// <summary>
        /// Attached to m_Conn.SocketClosed in Connect; raises this class's SocketClosed so
        /// subscribers learn that the link dropped.
        /// </summary>
        private void Conn_SocketClosed()
        {
            if (et != null)
                et();
        }

    }








    /// <summary>
    /// Marked Serializable so an instance can be passed through .NET serialization; the Guid.Empty
    /// defaults on IdWP, IdUser and IdPlugin mean the query targets all, per their own comments.
    /// </summary>
    [Serializable]
    public class CPluginInteractionQuery
    {
        /// <summary>Указывает, ждет ли плагин ответ на сообщение</summary>
        public bool WaitForReceiveReport = false;
        /// <summary>Идентификатор плагина, являющегося отправителем запроса</summary>
        public Guid SelfPlugin = Guid.Empty;
        /// <summary>Идентификатор пользователя, являющегося отправителем запроса</summary>
        public Guid SenderUser = Guid.Empty;
        /// <summary>ID сервера OkServer</summary>
        public string Host = "";
        /// <summary>ID рабочего места. Guid.Emety - всем</summary>
        public Guid IdWP = Guid.Empty;
        /// <summary>ID пользователя. Guid.Emety - всем</summary>
        public Guid IdUser = Guid.Empty;
        /// <summary>ID плагина. Guid.Emety - всем</summary>
        public Guid IdPlugin = Guid.Empty;
        /// <summary>Таймаут ожидания ответа в миллисекундах. 0 - бесконечность</summary>
        public int Timeout = 0;
        /// <summary>Данные запроса. Стандартный способ - XMLParams</summary>
        public string Data = "";
        public int WaitObjectHandle = 0;
    }
}
