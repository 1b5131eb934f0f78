/*
 * Watches up to 64 sockets on one high-priority thread and calls each socket's registered
 * ISocketUser when data can be read. Registrations live in two parallel lists that hold a socket
 * and its user at the same index, guarded by one lock. The thread copies the sockets, waits on
 * Socket.Select with a timeout, maps the ready ones back to their users and notifies them outside
 * the lock. While nothing is registered, the thread sleeps on an event that AddSocket and Stop
 * signal.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace Lanvaria.Network.Sockets
{
    public interface ISocketUser
    {
        /// <summary>
        /// Called on the listener thread, so a slow implementation delays every other socket;
        /// exceptions it throws are discarded.
        /// </summary>
        void SocketDataAvailable(SocketListener listener, Socket socket);
    }

    /// <summary>
    /// This class monitors sockets for incoming data.
    /// </summary>
    public class SocketListener
    {
        public const int MAX_SOCKET_COUNT = 64;

        /// <summary>
        /// Calling it while the thread already runs does nothing, and it always returns true.
        /// </summary>
        public bool Start()
        {
            if (m_threadListener == null)
            {
                m_threadListener = new Thread(new ThreadStart(ListenProc));
                m_stopWork = false;
                m_threadListener.Priority = ThreadPriority.Highest;
                m_threadListener.Start();
            }

            return true;
        }

        public void Stop()
        {
            if (m_threadListener != null)
            {
                // The flag ends the loop, and the event wakes a thread parked in WaitForSockets. A
                // thread inside Select leaves after at most one timeout, and Join waits for that
                // before the lists are cleared.
                m_stopWork = true;
                m_notify.Set();
                m_threadListener.Join();
                m_threadListener = null;
                m_sockets.Clear();
                m_users.Clear();
            }
        }

        public bool AddSocket(Socket socket, ISocketUser user)
        {
            if (socket == null || user == null)
            {
                return false;
            }
            // Returns false once 64 sockets are registered.
            if (SocketCount >= MAX_SOCKET_COUNT)
            {
                return false;
            }

            lock (m_lockSockets)
            {
                // Re-adding a registered socket returns true but keeps its original user.
                if (m_sockets.Contains(socket))
                {
                    return true;    // already in list
                }

                m_sockets.Add(socket);
                // The listener thread parks only when the list is empty, so adding the first
                // socket is what must wake it.
                if (m_sockets.Count == 1)
                {
                    m_notify.Set();
                }
                m_users.Add(user);
            }
            

            return true;
        }

        public bool RemoveSocket(Socket socket)
        {
            if (socket == null)
            {
                return false;
            }

            bool found = false;
            int index = 0;

            lock (m_lockSockets)
            {
                index = 0;
                // The matching index is removed from both lists, which keeps each socket aligned
                // with its user.
                foreach (Socket sock in m_sockets)
                {
                    if (sock == socket)
                    {
                        m_sockets.RemoveAt(index);
                        m_users.RemoveAt(index);
                        found = true;
                        break;
                    }

                    index++;
                }
            }

            if (!found)
            {
                return false;
            }

            return true;
        }

        private int m_selectTimeout = 50;	// timeout in milliseconds
        /// <summary>
        /// The timeout to wait while sockets are ready for receive operations.
        /// </summary>
        public int SelectTimeout
        {
            get
            { 
                return m_selectTimeout;
            }
            set 
            {
                // A zero or negative value becomes 10 ms.
                if (value <= 0)
                {
                    value = 10;
                }
                m_selectTimeout = value;
            }
        }

        object m_lockSockets = new object();
        List<Socket> m_sockets = new List<Socket>();
        List<ISocketUser> m_users = new List<ISocketUser>();

        /// <summary>
        /// Manual reset, so it stays signalled until WaitForSockets resets it.
        /// </summary>
        ManualResetEvent m_notify = new ManualResetEvent(false);

        /// <summary>
        /// The number of sockets monitored for incoming data.
        /// </summary>
        public int SocketCount
        {
            get
            {
                // Read without the lock, so the value is only a snapshot.
                return m_sockets.Count;
            }
        }
        #region Listener
        private Thread m_threadListener = null;
        private volatile bool m_stopWork = false;

        private void ListenProc()	// thread
        {
            List<Socket> selectList = new List<Socket>();
            List<ISocketUser> selectUsers = new List<ISocketUser>();

            while (!m_stopWork)
            {
                PrepareSelectList(selectList);
                if (selectList.Count == 0)
                {
                    WaitForSockets();
                    continue;
                }

                try
                {

                    // Select takes microseconds, so the millisecond setting is multiplied by 1000,
                    // turning 50 ms into 50000. On return the list holds only the readable
                    // sockets. A SocketException is ignored, and the loop continues with whatever
                    // the list holds.
                    Socket.Select(selectList, null, null, m_selectTimeout*1000);
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                    // A disposed socket in the set empties the list, so no user is notified this
                    // round.
                    selectList.Clear();
                }

                if (selectList.Count > 0)
                {
                    PrepareUserList(selectList,selectUsers);
                    NotifyUsers(selectList,selectUsers);
                }
            }// main loop
        }

        private void WaitForSockets()
        { 
            // just wait here until more sockets arrive
            m_notify.WaitOne();
            // Resets after waking so that a later empty list blocks again instead of spinning.
            m_notify.Reset();
        }

        private void PrepareSelectList(List<Socket> selectList)
        {
            lock (m_lockSockets)
            {
                selectList.Clear();

                foreach (Socket socket in m_sockets)
                {
                    selectList.Add(socket);
                }
            }
        }

        /// <summary>
        /// Finds each ready socket's user by reference under the lock. A socket removed since the
        /// copy gets a null entry, so the indexes stay matched with readySockets.
        /// </summary>
        private void PrepareUserList(List<Socket> readySockets, List<ISocketUser> users)
        {
            users.Clear();
            lock (m_lockSockets)
            {
                foreach (Socket socket in readySockets)
                {
                    bool found = false;
                    for (int s = 0; s < m_sockets.Count; s++)
                    {
                        if (m_sockets[s] == socket)
                        {
                            users.Add(m_users[s]);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    { 
                        users.Add(null);
                    }
                }
            }
        }

        /// <summary>
        /// Runs without the lock, so a callback may add or remove sockets. Null users are skipped,
        /// and an exception from one callback is swallowed so the others are still called.
        /// </summary>
        private void NotifyUsers(List<Socket> readySockets, List<ISocketUser> users)
        { 
            for (int s = 0; s < readySockets.Count; s++)
            {
                Socket socket = readySockets[s];
                ISocketUser user = users[s];
                try
                {
                    if (socket != null && user != null)
                    {
                        user.SocketDataAvailable(this, socket);
                    }
                }
                catch
                { 
                }
            }
        }
        #endregion Listener
	}
}
