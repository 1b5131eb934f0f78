/*
 * Runs a TCP listener as a small state machine on background threads. internal_Process reads the
 * stage and moves from binding, to listening, to accepting, with each step scheduling the next.
 * Start launches that chain and Stop ends it; they coordinate through the running flag, the stage,
 * and a start event that is set once the socket listens. While running, socket failures close the
 * socket and retry after five seconds. Each accepted connection, optionally after a server-side
 * TLS 1.2 handshake, is wrapped and handed to the configured invoker.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ActivationLib.Objects;
using ActivationLib.Service;
using ActivationLib.Objects.Invokers;
using ActivationLib.LogServer;
using ActivationLib.Objects.Static;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Threading;
using System.ComponentModel;

namespace ActivationLib.Tcp
{
    /// <summary>
    /// Простенький TCP-сокет-сервер
    /// </summary>
    internal class TcpSocketListener
    {
        /// <summary>
        /// Read by the worker threads to decide whether to continue; cleared by Stop.
        /// </summary>
        private volatile bool m_Running = false;
        private IPAddress m_IpInterface = IPAddress.Any;
        private System.Net.Sockets.Socket m_ListenerSocket = null;
        /// <summary>
        /// Set once the socket listens, or pulsed when the chain notices it has stopped. Stop waits
        /// on it before closing the socket.
        /// </summary>
        private ManualResetEvent m_StartEvent;
        private volatile int m_LocalPort = 0;
        private HandleClientTcpConnectionInvoker m_HandleClientConnInvoker = null;
        /// <summary>
        /// Position in the bind, listen, accept sequence, written both by Start or Stop callers and
        /// by the worker threads.
        /// </summary>
        private volatile EListenerStage m_Stage = EListenerStage.None;
        private string m_Name = string.Empty;
        /// <summary>
        /// When true, each handler runs on its own thread. When false it runs on the accept thread,
        /// so no new connection is accepted until the handler returns.
        /// </summary>
        private bool m_HandleAsync = true;

        public TcpSocketListener()
        {
            m_StartEvent = ResourceCounter.CreateEvent(false);
            UseTls = false;
        }

        public int LocalPort
        {
            get { return m_LocalPort; }
            set { m_LocalPort = value; }
        }

        public IPAddress IpInterface
        {
            get { return m_IpInterface; }
            set { m_IpInterface = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Перевод входящего соединения в режим шифрования TLS
        /// </summary>
        [DefaultValue(false)]
        public bool UseTls { get; set; }

        public HandleClientTcpConnectionInvoker HandleClientConnInvoker
        {
            get { return m_HandleClientConnInvoker; }
            set { m_HandleClientConnInvoker = value; }
        }

        public bool HandleAsync
        {
            get { return m_HandleAsync; }
            set { m_HandleAsync = value; }
        }

        public bool IsRunning
        {
            get { return m_Running; }
        }

        public bool IsAccepting
        {
            get { return m_Stage == EListenerStage.Ready; }
        }

        private object m_StartStopLock = new object();

        public void Start()
        {
            lock (m_StartStopLock)
            {
                if (m_Running)
                    throw new InvalidOperationException("Listener is already started");

                m_Running = true;
                // Cleared so that a later Stop waits for this run to reach listening.
                m_StartEvent.Reset();
            }

            lock (m_FinishLock)
            {
                // Stopping means the previous chain has not yet seen the stop and is still
                // scheduled. Setting None lets that chain rebind when it next runs instead of
                // starting a second thread.
                if (m_Stage == EListenerStage.Stopping) { m_Stage = EListenerStage.None; }
                else
                {
                    internal_ProcessAsync();
                }
            }
        }
        
        /// <summary>
        /// Shared by Start and the chain's exit path, so Start sees either a live chain or a
        /// finished one.
        /// </summary>
        private object m_FinishLock = new object();

        public void Stop()
        {
            lock (m_StartStopLock)
            {
                if (!m_Running)
                    return;

                m_Running = false;
                m_Stage = EListenerStage.Stopping;

                // This zero-timeout check only decides whether to log that Stop is waiting.
                if (!ApiEvent.WaitForEventCtrl(m_StartEvent, 0))
                {
                    TcpLog.Write(string.Format("TCP {0}. Wait for can stop...", m_Name));
                }

                // Waits up to ten seconds for listening or for the chain's exit signal. If neither
                // comes, the socket is not closed here, and the chain ends on its next pass
                // because m_Running is now false.
                if (ApiEvent.WaitForEventCtrl(m_StartEvent, 10000))
                {
                    TcpLog.Write(string.Format("TCP {0}. Stopping...", m_Name));
                    
                    try 
                    { 
                        if (m_ListenerSocket != null) 
                        { 
                            // Closing the listening socket ends the pending BeginAccept; its
                            // callback then runs internal_Process and finds m_Running false.
                            m_ListenerSocket.Close(); 
                            m_ListenerSocket = null; 
                        } 
                    }
                    catch (Exception ex) { TcpLog.Write(ex.ToString()); }
                }

                TcpLog.Write(string.Format("TCP {0}. Listener {1}:{2} exited!", m_Name, m_IpInterface, m_LocalPort));
            }
        }

        /// <summary>
        /// Key under which GlobalTimer schedules every retry and poll of this listener.
        /// </summary>
        private object m_TimerObj = new object();

        /// <summary>
        /// Сертификат X509 для использования на сервере при шифровании
        /// </summary>
        public X509Certificate Certificate { get; set; }

        /// <summary>
        /// Logs any certificate problem, and for chain errors also each chain status, then returns
        /// true so the handshake continues.
        /// </summary>
        private static bool IgnoreCertificateErrorsCallback(
                    object sender,
                    X509Certificate certificate,
                    X509Chain chain,
                    SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                ActivationLib.LogServer.TcpLog.Write(string.Format("IgnoreCertificateErrorsCallback: {0}", sslPolicyErrors));
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus) { ActivationLib.LogServer.TcpLog.Write("\t" + status.Status.ToString()); }
                }
            }
             
            return true; 
        }

        private void internal_ProcessAsync()
        {
            ResourceCounter.StartThread(new ThreadStart(internal_Process));
        }

        private void internal_Process()
        {
            try
            {
                // Exit path of the chain: the stage returns to None, and the start event is set
                // and reset to release a waiting Stop.
                if (!m_Running)
                {
                    lock (m_FinishLock)
                    {
                        m_Stage = EListenerStage.None;
                        m_StartEvent.Set();
                        m_StartEvent.Reset();
                    }
                    return;
                }

                switch (m_Stage)
                {
                    case EListenerStage.None:   internal_Bind();    break;
                    case EListenerStage.Binded: internal_Prepare(); break;
                    case EListenerStage.Ready:  internal_Accept();  break;
                    // Still running but marked Stopping: poll again every 100 ms until Start
                    // resets the stage.
                    case EListenerStage.Stopping:   GlobalTimer.StartTimer(m_TimerObj, 100, new MethodInvokerSimple(internal_Process));    break;
                }
            }
            catch (SocketException ex)
            {
                TcpLog.Write(string.Format("TCP {0}. SocketException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
                try { if (m_ListenerSocket != null) { m_ListenerSocket.Close(); m_ListenerSocket = null; } }
                catch (Exception ex2) { TcpLog.Write(ex2.ToString()); }

                // Restarts from binding after five seconds unless Stop was called meanwhile.
                if (m_Running)
                {
                    m_Stage = EListenerStage.None;
                    GlobalTimer.StartTimer(m_TimerObj, 5000, new MethodInvokerSimple(internal_Process));
                }
            }
        }

        private void internal_Bind()
        {
            Socket sock = null;

            try 
            {
                // IPv4 only, bound to IpInterface (default IPAddress.Any) and LocalPort.
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IPEndPoint lep = new IPEndPoint(m_IpInterface, m_LocalPort);

                sock.Bind(lep);
                TcpLog.Write(string.Format("TCP {0}. Listener started on {1}:{2}!", m_Name, m_IpInterface, m_LocalPort));
                m_ListenerSocket = sock;
                m_Stage = EListenerStage.Binded;
                // The bind succeeded, so the next pass, on a new thread, moves to listening.
                internal_ProcessAsync();
            } 
            catch (Exception ex) 
            { 
                TcpLog.Write(string.Format("TCP {0}. Listener bind exception on {1}:{2}! {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
                sock.Close();
                sock = null;

                // A failed bind, such as a port already in use, retries through the same chain
                // every five seconds.
                GlobalTimer.StartTimer(m_TimerObj, 5000, new MethodInvokerSimple(internal_Process));
            }
        }

        private void internal_Prepare()
        {
            if (m_ListenerSocket != null) 
            { 
                m_ListenerSocket.Listen(100); 
            }

            // From this point Stop may close the socket.
            m_StartEvent.Set();

            // Checked because Stop may have set Stopping meanwhile; in that case the stage stays,
            // and the next pass either exits or polls.
            if (m_Stage == EListenerStage.Binded) { m_Stage = EListenerStage.Ready; }

            internal_Process();
        }

        private void internal_Accept()
        {
            AsyncCallback tcb = internal_OnAccepted;
            Object state = m_ListenerSocket;

            // Only one accept is outstanding at a time; its callback issues the next one through
            // internal_Process.
            m_ListenerSocket.BeginAccept(tcb, state);
        }

        private void internal_OnAccepted(IAsyncResult result)
        {
            try
            {
                Socket sock = result.AsyncState as System.Net.Sockets.Socket;
                Socket workerSocket = sock.EndAccept(result);

                internal_SockConnected(workerSocket);
            }
            catch (SocketException ex)
            {
                TcpLog.Write(string.Format("TCP {0}. SocketException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
            }
            catch (Exception ex)
            {
                TcpLog.Write(string.Format("TCP {0}. {1}", m_Name, ex.ToString()));
            }

            // Runs whatever the outcome, so accepting resumes, or the chain exits if Stop closed
            // the socket.
            internal_Process();
        }

        private void internal_SockConnected(Socket sock)
        {
            TcpLog.Write(string.Format("TCP {0}. Connected {1}", m_Name, sock.RemoteEndPoint.ToString()));

            try
            {
                // Only IOException is caught here; other exceptions reach the catch in
                // internal_OnAccepted.
                if (UseTls)
                {
                    if (m_HandleAsync) { HandleClientConnectionTLSAsync(sock); }
                    else               { HandleClientConnectionTLSSync(this, sock); }
                }
                else
                {
                    if (m_HandleAsync) { HandleClientConnectionAsync(sock); }
                    else               { HandleClientConnectionSync(this, sock); }
                }  
            } 
            catch (IOException ex) 
            { 
                TcpLog.Write(string.Format("TCP {0}. IOException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
            }
        }

        private void internal_CloseSocket(Socket sock)
        {
            try             { sock.Close(); }
            catch (Exception ex) { Log.Write(ex.ToString()); }
        }



        private void HandleClientConnectionTLSAsync(Socket sock)
        {
            SockInvoker iv = HandleClientConnectionTLSSync;
            object[] args = new object[2] { 
                this,
                sock
            };

            // The argument array matches the handler's parameters: sender, then socket.
            ResourceCounter.StartThread(iv, args);
        }

        private void HandleClientConnectionTLSSync(TcpSocketListener sender, Socket sock)
        {

            ISocketLike socket = null;

            //authenticate

            try
            {
                // Without a server certificate, the connection is dropped by closing it.
                if (Certificate == null) { Log.Write("ERROR. TLS authentication failed. Certificate X509 was not found."); internal_CloseSocket(sock); return; }
                NetworkStream nStream = new NetworkStream(sock);
                SslStream ssl = new SslStream(nStream, false, IgnoreCertificateErrorsCallback);
                // Accepts TLS 1.2 only, requires no client certificate and skips revocation
                // checking. Passing false to SslStream means closing it also closes the
                // NetworkStream.
                IAsyncResult hres = ssl.BeginAuthenticateAsServer(Certificate, false, System.Security.Authentication.SslProtocols.Tls12, false, null, null);

                // A handshake that does not finish within ten seconds drops the connection.
                if (!hres.AsyncWaitHandle.WaitOne(10000)) { internal_CloseSocket(sock); return; }
                
                ssl.EndAuthenticateAsServer(hres);

                // The invoker receives the socket and the authenticated stream wrapped together as
                // one ISocketLike.
                socket = new SSLStreamWrapper(sock, ssl);
            }
            catch (Exception ex) 
            {
                Log.Write("Authentication error. " + ex.ToString());
                internal_CloseSocket(sock);
                return;
            }

            if (m_HandleClientConnInvoker != null)
            {
                m_HandleClientConnInvoker(sender, socket);
            }
        }

        private void HandleClientConnectionAsync(Socket sock)
        {
            SockInvoker iv = HandleClientConnectionSync;
            object[] args = new object[2] { 
                this,  
                sock 
            };

            ResourceCounter.StartThread(iv, args);
        }

        private void HandleClientConnectionSync(TcpSocketListener sender, Socket sock)
        {
            // Plain connections get the same ISocketLike shape as TLS ones, so the invoker can
            // treat both modes the same way.
            ISocketLike socket = new SocketWrapper(sock);

            if (m_HandleClientConnInvoker != null)
            {
                m_HandleClientConnInvoker(sender, socket);
            }
        }

        /// <summary>
        /// internal_Process walks None, Binded and Ready in order; Stop sets Stopping.
        /// </summary>
        public enum EListenerStage { None = 0, Binded, Ready, Accepted, Stopping }
    }
}
