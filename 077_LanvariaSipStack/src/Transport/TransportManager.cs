/*
 * Manages a set of UDP sockets, one per local IPv4 address and port, and carries SIP messages
 * between them and a single ITransportUser. AddTransport binds a socket and hands it to a
 * SocketListener, with up to 64 sockets sharing each listener. The listener calls
 * SocketDataAvailable, which drains the socket, parses each datagram into a SipMessage, stamps
 * timing headers and queues delivery on the thread pool. SendMessage serializes a message and
 * sends it from the socket bound to the message's local endpoint. The transport and listener lists
 * are shared state guarded by m_LockTransports.
 */
using Lanvaria.Common.Logging;
using Lanvaria.Network.IPHelp;
using Lanvaria.Network.Sockets;
using Lanvaria.SipStack.Protocol;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Lanvaria.Common.Timers;
using System.Text;
using System.Threading;

namespace Lanvaria.SipStack.Transport
{
    public class TransportManager : ITransportManager, ISocketUser
    {
        /// <summary>
        /// Binding record for one transport: the endpoint the socket was bound to, the socket
        /// itself, and the listener polling it. The endpoint is the key that add, remove and send
        /// lookups match by address and port.
        /// </summary>
        class TransportInfo
        {
            public IPEndPoint LocalEndPoint;
            public Socket     Socket;
            public SocketListener Listener;
        }

        private Log m_Log = null;
        /// <summary>
        /// Every public method that reads or changes either list takes this lock, and the private
        /// helpers that touch the lists are only called while it is held.
        /// </summary>
        private object m_LockTransports = new object();
        private List<TransportInfo> m_Transports = new List<TransportInfo>();
        private List<SocketListener> m_Listeners = new List<SocketListener>();
        /// <summary>
        /// Received messages are passed to this user on thread-pool threads, one work item per
        /// datagram, so its handler can be running for several messages at once.
        /// </summary>
        private ITransportUser m_TransportUser = null;

        public TransportManager(Log log)
        {
            if (log == null) throw new ArgumentNullException("log");
            m_Log = log;
        }
        /// <summary>
        /// Nothing needs setting up here, so this always reports success; transports are added
        /// afterward through AddTransport.
        /// </summary>
        public bool Init()
        {
            return true;
        }

        public void Dispose()
        {
            // Listeners are stopped before their sockets are closed, and both lists are emptied. A
            // later SendMessage then finds no socket, logs that and returns false.
            lock (m_LockTransports)
            {
                // остановка слушателей
                foreach (SocketListener listener in m_Listeners)
                {
                    listener.Stop();
                }
                m_Listeners.Clear();

                // закрытие сокетов
                foreach (TransportInfo info in m_Transports)
                {
                    info.Socket.Close();
                }
                m_Transports.Clear();
            }
        }

        /// <summary>
        /// Returns true without creating a second socket if a transport for the same address and
        /// port already exists. Otherwise it binds a new socket and attaches it to the least loaded
        /// listener, starting a new listener when none has room.
        /// </summary>
        public bool AddTransport(IPEndPoint localInterface)
        {
            if (localInterface == null) return false;

            bool res = false;

            lock (m_LockTransports)
            {
                // нельзя добавлять транспорт для одного и того же
                if (HasSameTransport(localInterface)) return true;

                // заполняем информацию о сокете
                TransportInfo info = new TransportInfo();
                // Stores a copy, so later changes to the caller's endpoint object cannot change
                // the key used for lookups.
                info.LocalEndPoint = new IPEndPoint(localInterface.Address, localInterface.Port);
                CreateSocket(info);
                if (info.Socket == null) return false;
                m_Transports.Add(info);

                // добавляем сокет в какой-нибудь слушатель
                SocketListener listener = FindFreeListener();
                if (listener == null)
                {
                    // The new listener is started before it is added to the list, and it then
                    // receives the socket created above as its first.
                    listener = new SocketListener();
                    listener.Start();
                    m_Listeners.Add(listener);
                }
                info.Listener = listener;
                if (!listener.AddSocket(info.Socket, this)) return false;

                res = true;
            }

            return res;
        }

        /// <summary>
        /// Removes only the first transport whose address and port match. The socket is detached
        /// from its listener before it is closed. A listener left with no sockets is stopped and
        /// dropped, so FindFreeListener no longer offers it.
        /// </summary>
        public void RemoveTransport(IPEndPoint localInterface)
        {
            lock (m_LockTransports)
            {
                // удаляем сокет
                for (int i = 0; i < m_Transports.Count; i++)
                {
                    TransportInfo info = m_Transports[i];
                    if (info.LocalEndPoint.Address.Equals(localInterface.Address) &&
                        info.LocalEndPoint.Port == localInterface.Port)
                    {
                        m_Transports.RemoveAt(i);
                        info.Listener.RemoveSocket(info.Socket);
                        info.Socket.Close();

                        // если в слушателе больше нет сокетов, то мы его останавливаем
                        if (info.Listener.SocketCount == 0)
                        {
                            m_Listeners.Remove(info.Listener);
                            info.Listener.Stop();
                        }

                        break;
                    }
                }
            }
        }

        public IPAddress[] GetLocalAddresses()
        {
            return IPHelper.GetLocalInterfaces();
        }
        public IPAddress GetBestLocalAddress(IPAddress destination)
        {
            return IPHelper.GetBestInterface(destination);
        }
        /// <summary>
        /// Only the IPv4 loopback address counts as local without checking the interface list. Any
        /// other address, including the IPv6 loopback, must appear among the addresses IPHelper
        /// reports.
        /// </summary>
        public bool IsLocalAddress(IPAddress ipAddr)
        {
            if (ipAddr == null) return false;

            // если loopback
            if (ipAddr.Equals(IPAddress.Loopback)) return true;

            // если есть среди локальных интерфейсов
            IPAddress[] interfaces = IPHelper.GetLocalInterfaces();
            foreach (IPAddress item in interfaces)
            {
                if (item.Equals(ipAddr)) return true;
            }

            return false;
        }
        /// <summary>
        /// Text that does not parse as an IP address, such as a host name, yields false and is not
        /// resolved.
        /// </summary>
        public bool IsLocalAddress(string ipAddr)
        {
            if (ipAddr == null) return false;

            IPAddress addr = null;
            if (!IPAddress.TryParse(ipAddr, out addr)) return false;

            return IsLocalAddress(addr);
        }

        public IPAddress[] Resolve(string host, int timeout = -1)
        {
            return IPHelper.Resolve(host, timeout);
        }

        public ITransportUser TransportUser
        {
            get
            {
                return m_TransportUser;
            }
            set
            {
                m_TransportUser = value;
            }
        }

        /// <summary>
        /// Отправка SIP-сообщения.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SendMessage(SipMessage msg)
        {
            if (msg == null) return false;

            // The send timestamp and a fresh tag are written into the header list before ToString,
            // so they are part of the bytes sent. A message sent twice has these headers
            // overwritten, not duplicated.
            AddHeaderAntirobotSendTimestamp(msg);
            AddHeaderAntirobotSendTag(msg);

            string     msgStr = msg.ToString();
            // Received datagrams are decoded with Encoding.Default as well, so sending and
            // receiving use the same text encoding.
            byte[] msgBytes = Encoding.Default.GetBytes(msgStr);

            double duration = 0;
            bool res = SendMessage(msgBytes, msg.LocalPoint, msg.RemotePoint, out duration);
            // Only successful sends are logged here; the byte overload logs each failure itself.
            if (res)
            {
                m_Log.Write(
                    "TransportManager.SendMessage -- " +
                    "SENT from {0} to {1} (duration = {2} ms):\r\n" +
                    "------------------------------------------------------------------------------------------------------------------------\r\n" +
                    "{3}\r\n",
                    msg.LocalPoint, msg.RemotePoint, duration.ToString("F3"), msg
                    );
            }

            return res;
        }

        /// <summary>
        /// Returns false when no transport is bound to the exact local address and port, when fewer
        /// bytes than the message length are sent, or when the socket throws or has been closed.
        /// duration is the SendTo time in milliseconds and stays 0 if SendTo throws.
        /// </summary>
        public bool SendMessage(byte[] msg, IPEndPoint localEndpoint, IPEndPoint remoteEndpoint, out double duration)
        {
            duration = 0;

            // находим нужный сокет для отправки
            Socket sock = null;
            // m_Transports is read here under m_LockTransports.
            lock (m_LockTransports)
            {
            foreach (TransportInfo info in m_Transports)
            {
                if (info.LocalEndPoint.Address.Equals(localEndpoint.Address) &&
                    info.LocalEndPoint.Port == localEndpoint.Port)
                {
                    sock = info.Socket;
                    break;
                }
            }
            }
            if (sock == null)
            {
                m_Log.Error("TransportManager.SendMessage -- socket not found.");
                return false;
            }

            bool res = false;
            // The send runs outside the lock, so a transport removed at the same moment may close
            // this socket first. That shows up as ObjectDisposedException and is logged as a
            // failed send.
            try
            {
                PerformanceTester timer = new PerformanceTester();
                timer.Start();
                int sendedBytes = sock.SendTo(msg, remoteEndpoint);
                timer.Stop();
                duration = timer.ElapsedMilliseconds;

                if (sendedBytes == msg.Length)
                {
                    res = true;
                }
                else
                {
                    m_Log.Error("TransportManager.SendMessage -- sent {0} bytes, while expected {1}.", sendedBytes, msg.Length);
                }
            }
            catch (SocketException err)
            {
                m_Log.Error("TransportManager.SendMessage -- {0}", err);
            }
            catch (ObjectDisposedException err)
            {
                m_Log.Error("TransportManager.SendMessage -- {0}", err);
            }

            return res;
        }

        /// <summary>
        /// Обработка принятых UDP-пакетов.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="sock"></param>
        public void SocketDataAvailable(SocketListener listener, Socket sock)
        {
            // Runs when the listener reports data on one of this manager's sockets. Each pass of
            // the loop reads one datagram, and the loop ends when Available reports nothing
            // queued, so several packets that arrived together are handled in one call.
            if (sock == null) return;

            try
            {
                // One buffer, at least 2048 bytes and grown to the queued size when needed, is reused
                // for every datagram in this call; each message is decoded into its own string
                // before the next read overwrites the buffer.
                byte[] buff = new byte[2048];
                EndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);

                // обрабатываем все пакеты в сокете, затем заканчиваем
                while (true)
                {
                    // читаем данные из сокета
                    int lenAvail = sock.Available;
                    if (lenAvail <= 0) break;
                    if (buff.Length < lenAvail) buff = new byte[lenAvail];
                    PerformanceTester timer = new PerformanceTester();
                    timer.Start();
                    int lenRead = sock.ReceiveFrom(buff, ref remoteEndpoint);
                    if (lenRead <= 0) break;
                    // The receive time is captured right after ReceiveFrom and is later written
                    // into the Antirobot-Recv-Timestamp header.
                    DateTime dtRecv = DateTime.Now;
                    timer.Stop();
                    double recvDuration = timer.ElapsedMilliseconds;

                    // парсим sip-сообщение
                    timer.Start();
                    SipMessage msg = new SipMessage();
                    string msgStr = Encoding.Default.GetString(buff, 0, lenRead);
                    if (!msg.Parse(msgStr)) return;
                    timer.Stop();
                    double parseDuration = timer.ElapsedMilliseconds;

                    // заполняем заголовки для детектления роботов
                    msg.LocalPoint = (IPEndPoint)sock.LocalEndPoint;
                    msg.RemotePoint = (IPEndPoint)remoteEndpoint;
                    AddHeaderAntirobotRecvTimestamp(msg, ref dtRecv);
                    AddHeaderAntirobotSocketRecvDuration(msg, recvDuration);
                    AddHeaderAntirobotParseDuration(msg, parseDuration);

                    // обрабатываем sip-сообщение
                    ThreadPool.QueueUserWorkItem(delegate(object _)
                    {
                        OnMessageReceived(msg);
                    });
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Поиск наименее загруженного слушателя.
        /// </summary>
        /// <returns></returns>
        private SocketListener FindFreeListener()
        {
            // Skips listeners that already hold 64 sockets and picks the one with the fewest, with
            // ties going to the earliest in the list. With counts 64, 10 and 3 it returns the
            // third. With no listeners, or all of them at 64, it returns null and AddTransport
            // creates a new one.
            const int MAX_SOCKETS_PER_LISTENER = 64;

            SocketListener ret = null;
            int freeSock = int.MaxValue;
            foreach (SocketListener item in m_Listeners)
            {
                if (item.SocketCount == MAX_SOCKETS_PER_LISTENER) continue;
                if (item.SocketCount < freeSock)
                {
                    freeSock = item.SocketCount;
                    ret = item;
                }
            }

            return ret;
        }

        /// <summary>
        /// Создает udp-сокет и привязывает к выбранному IP-адресу.
        /// </summary>
        /// <param name="info"></param>
        private void CreateSocket(TransportInfo info)
        {
            // создаем udp-сокет
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);

            // привязываем к определенному интерфейсу
            sock.Bind(info.LocalEndPoint);

            // размер буфера для приема и отправки данных
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 131072);
            // Both buffers are set to 131072 bytes (128 KiB). The socket is IPv4 only, so an IPv6
            // endpoint fails at Bind. A bind or option failure throws out of AddTransport.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 131072);
            
            // запоминаем сокет
            info.Socket = sock;
        }

        /// <summary>
        /// Сущствует ли уже транспорт для локального интерфейса.
        /// </summary>
        /// <param name="localInterface"></param>
        /// <returns></returns>
        private bool HasSameTransport(IPEndPoint localInterface)
        {
            // Matches on address and port, the same test that RemoveTransport and SendMessage use,
            // so endpoints that differ only in port count as different transports.
            foreach (TransportInfo item in m_Transports)
            {
                if (item.LocalEndPoint.Address.Equals(localInterface.Address) &&
                    item.LocalEndPoint.Port == localInterface.Port)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получено sip-сообщение.
        /// </summary>
        /// <param name="param"></param>
        private void OnMessageReceived(object param)
        {
            // Arrives typed as object; anything other than a SipMessage is ignored.
            SipMessage msg = param as SipMessage;
            if (msg != null)
            {
                m_Log.Write(
                    "TransportManager.OnMessageReceived -- " +
                    "RECEIVED from {0} to {1}:\r\n" +
                    "------------------------------------------------------------------------------------------------------------------------\r\n" +
                    "{2}\r\n",
                    msg.RemotePoint, msg.LocalPoint, msg
                    );

                // The user is read once into a local, so a concurrent change of TransportUser
                // cannot make it null between the check and the call. With no user set, the
                // message is only logged.
                ITransportUser transportUser = m_TransportUser;
                if (transportUser != null)
                {
                    PerformanceTester timer = new PerformanceTester();
                    timer.Start();
                    transportUser.Transport_MessageReceived(msg);
                    timer.Stop();
                    double duration = timer.ElapsedMilliseconds;
                    // The processing time picks the log tag: plain under 100 ms, LONG from 100 to
                    // under 200, VERY LONG from 200 to under 500, and EXTREMELY LONG at 500 and
                    // above. For example, 150.2 ms is logged as LONG.
                    if (duration < 100)
                    {
                        m_Log.Write("TransportManager.OnMessageReceived -- message processing duration: {0}", duration.ToString("F3"));
                    }
                    else if (duration < 200)
                    {
                        m_Log.Write("TransportManager.OnMessageReceived -- message processing duration: {0} (LONG)", duration.ToString("F3"));
                    }
                    else if (duration < 500)
                    {
                        m_Log.Write("TransportManager.OnMessageReceived -- message processing duration: {0} (VERY LONG)", duration.ToString("F3"));
                    }
                    else
                    {
                        m_Log.Write("TransportManager.OnMessageReceived -- message processing duration: {0} (EXTREMELY LONG)", duration.ToString("F3"));
                    }
                }
            }
        }

        private void AddHeaderAntirobotRecvTimestamp(SipMessage message, ref DateTime dt)
        {
            // All five Antirobot helpers follow one pattern. Each finds the first header whose
            // name matches exactly, case included, adds one if none exists, and then overwrites
            // its value, so stamping a message again never duplicates a header.
            string headerName = "Antirobot-Recv-Timestamp";

            // ищем существующий
            SipHeader header = null;
            foreach (SipHeader h in message.OtherHeaderList)
            {
                if (h.HeaderName == headerName)
                {
                    header = h;
                    break;
                }
            }
            if (header == null)
            {
                message.OtherHeaderList.Add(header = new SipHeader() { HeaderName = headerName });
            }

            // Written in local time to the millisecond; dt is passed by ref but is not changed.
            header.HeaderValue = dt.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        private void AddHeaderAntirobotSocketRecvDuration(SipMessage message, double ms)
        {
            string headerName = "Antirobot-Socket-Recv-Duration";

            // ищем существующий
            SipHeader header = null;
            foreach (SipHeader h in message.OtherHeaderList)
            {
                if (h.HeaderName == headerName)
                {
                    header = h;
                    break;
                }
            }
            if (header == null)
            {
                message.OtherHeaderList.Add(header = new SipHeader() { HeaderName = headerName });
            }

            // Milliseconds with three decimals in the current culture, so 0.25 is written as 0.250
            // where the decimal separator is a point.
            header.HeaderValue = ms.ToString("F3");
        }

        private void AddHeaderAntirobotParseDuration(SipMessage message, double ms)
        {
            string headerName = "Antirobot-Parse-Duration";

            // ищем существующий
            SipHeader header = null;
            foreach (SipHeader h in message.OtherHeaderList)
            {
                if (h.HeaderName == headerName)
                {
                    header = h;
                    break;
                }
            }
            if (header == null)
            {
                message.OtherHeaderList.Add(header = new SipHeader() { HeaderName = headerName });
            }

            header.HeaderValue = ms.ToString("F3");
        }

        private void AddHeaderAntirobotSendTimestamp(SipMessage message)
        {
            string headerName = "Antirobot-Send-Timestamp";

            // ищем существующий
            SipHeader header = null;
            foreach (SipHeader h in message.OtherHeaderList)
            {
                if (h.HeaderName == headerName)
                {
                    header = h;
                    break;
                }
            }
            if (header == null)
            {
                message.OtherHeaderList.Add(header = new SipHeader() { HeaderName = headerName });
            }

            // Taken when the message is about to be serialized for sending, in the same format as
            // the receive timestamp.
            header.HeaderValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        private void AddHeaderAntirobotSendTag(SipMessage message)
        {
            string headerName = "Antirobot-Send-Tag";

            // ищем существующий
            SipHeader header = null;
            foreach (SipHeader h in message.OtherHeaderList)
            {
                if (h.HeaderName == headerName)
                {
                    header = h;
                    break;
                }
            }
            if (header == null)
            {
                message.OtherHeaderList.Add(header = new SipHeader() { HeaderName = headerName });
            }

            // A new GUID in N form, 32 hex digits without hyphens, is written on every send, so
            // even a resent message carries a different tag.
            header.HeaderValue = Guid.NewGuid().ToString("N");
        }
    }
}
