/*
 * Runs a TCP accept loop on its own thread and hands each connected client, as an ISocketLike, to
 * a caller-supplied invoker. Start sets the running flag and launches ListenerThreadFunc, which
 * retries binding every five seconds until it succeeds or Stop is called, then listens and signals
 * m_StartEvent. Each accepted socket is either wrapped plainly or taken through a TLS server
 * handshake. HandleAsync decides whether the invoker runs on a new background thread per client or
 * inline on the accept thread. Stop clears the flag and waits up to ten seconds for the start
 * signal before closing the listening socket, which breaks the blocked Accept and ends the loop.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Lanvaria.Common.ResourceManagement;

namespace Lanvaria.WebServerLibrary.Tcp
{
    public class TcpSocketListener
    {
        /// <summary>
        /// One TraceSource named "tcplog" is shared by all instances; every diagnostic here goes
        /// through TraceInformation.
        /// </summary>
        private static TraceSource tcpLog = new TraceSource("tcplog");

        /// <summary>
        /// Volatile because Start and Stop write it on the caller's thread while the listener
        /// thread polls it in both of its loops.
        /// </summary>
        private volatile bool m_Running;
        private Socket m_ListenerSocket;
        /// <summary>
        /// Set only once the socket is listening; Stop waits on it, and the bind retry loop uses it
        /// as a five-second pause because it is still unset then.
        /// </summary>
        private ManualResetEvent m_StartEvent;
        private volatile int m_LocalPort;
        private IPAddress m_IpInterface = IPAddress.Any;
        private bool m_useTLS;
        private string m_Name = "";
        private HandleClientTcpConnectionInvoker m_HandleClientConnInvoker;
        /// <summary>
        /// Defaults to true, so without a change every client is served on its own thread.
        /// </summary>
        private bool m_HandleAsync = true;

        public TcpSocketListener()
        {
            m_StartEvent = new ManualResetEvent(false);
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

        [System.ComponentModel.DefaultValue(false)]
        public bool UseTls
        {
            get { return m_useTLS; }
            set { m_useTLS = value; }
        }

        /// <summary>
        /// Server certificate presented in the handshake; read only when UseTls is true, by
        /// AuthenticateTls.
        /// </summary>
        public X509Certificate Certificate { get; set; }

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

        public void Start()
        {
            // The flag and event are set before the thread starts, so the thread sees m_Running
            // true and Stop cannot observe a signal left from an earlier run.
            m_Running = true;
            m_StartEvent.Reset();
            ResourceCounter.StartThread(new ThreadStart(ListenerThreadFunc));
        }

        public void Stop()
        {
            if (!m_Running)
                return;

            m_Running = false;
            tcpLog.TraceInformation("TCP {0}. Wait for can stop...", m_Name);

            // If binding never succeeded the event stays unset, so Stop returns after ten seconds
            // without closing anything; the retry loop then exits by itself because m_Running is
            // now false.
            if (m_StartEvent.WaitOne(10000))
            {
                tcpLog.TraceInformation("TCP {0}. Stopping...", m_Name);

                if (m_ListenerSocket != null)
                {
                    m_ListenerSocket.Close();
                }
            }
        }
        private static Boolean IgnoreCertificateErrorsCallback(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
           if (sslPolicyErrors != SslPolicyErrors.None)
            {
                tcpLog.TraceInformation("IgnoreCertificateErrorsCallback: {0}", sslPolicyErrors);
                // Only chain errors get detailed logging, one line per entry of chain.ChainStatus.
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    foreach (var chainStatus in chain.ChainStatus)
	                {
                        tcpLog.TraceInformation("\t"+chainStatus.Status);
	                }
                }
            }
           
            return true;
        }

        public void ListenerThreadFunc()
        {

            Socket listener = null;

            try
            {
                bool isListenerBinded = false;
                while (!isListenerBinded && m_Running)
                {
                    try
                    {
                        // Create a TCP/IP socket.
                        listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // The socket is IPv4 only, so IpInterface must be an IPv4 address; with
                        // any other address Bind fails and the loop keeps retrying until Stop.
                        IPEndPoint ipEndPoint = new IPEndPoint(m_IpInterface, m_LocalPort);
                        listener.Bind(ipEndPoint);
                        isListenerBinded = true;
                    }
                    catch (Exception ex)
                    {
                        tcpLog.TraceInformation("TCP {0}. Listener bind exception on {1}:{2}! {3}",
                            m_Name, m_IpInterface, m_LocalPort, ex.ToString());
                        listener.Close();
                        listener = null;
                        // The start event is unset here, so this waits the full five seconds;
                        // m_Running is checked again at the loop head, which lets Stop end the
                        // retries.
                        m_StartEvent.WaitOne(5000, false);
                    }
                }

                if (listener != null)
                    m_ListenerSocket = listener;

                tcpLog.TraceInformation("TCP {0}. Listener started on {1}:{2}!", m_Name, m_IpInterface, m_LocalPort);

                // isListenerBinded is false here only when Stop cleared m_Running during the
                // retries, and listener is then null.
                if (!m_Running || !isListenerBinded)
                    return;

                // Start listening for connections.
                if (listener != null) listener.Listen(100);
                // Listen above allows a backlog of 100 pending connections; setting the event now
                // tells Stop that m_ListenerSocket exists and may be closed.
                m_StartEvent.Set();

                // m_Running is checked only between accepts; a blocked Accept is broken by Stop
                // closing the socket, which throws the SocketException handled at the end.
                while (m_Running)
                {
                    // Program is suspended while waiting for an incoming connection.
                    Socket handler = listener.Accept();
                    tcpLog.TraceInformation("TCP {0}. Connected {1}", m_Name, handler.RemoteEndPoint.ToString());

                    try
                    {
                        ISocketLike sock = null;
                        if (UseTls)
                        {
                            // the handshake runs on the client's own thread, so a slow client does not hold up accepting
                            if (m_HandleAsync)
                            {
                                HandleTlsClientAsync(handler);
                                continue;
                            }
                            // With HandleAsync false the handshake blocks the accept thread;
                            // failures surface as AuthenticationException or IOException, caught
                            // below.
                            sock = AuthenticateTls(handler);
                        }
                        else
                        {
                            sock = new SocketWrapper(handler);
                        }

                        if (m_HandleAsync)
                            HandleClientConnectionAsync(sock);
                        else
                            HandleClientConnectionSync(sock);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // After either caught exception the loop goes back to Accept, so one bad
                        // client does not stop the listener.
                        tcpLog.TraceInformation("TCP {0}. IOException on {1}:{2}. {3}",
                            m_Name, m_IpInterface, m_LocalPort, ex.ToString());
                    }
                    catch (AuthenticationException ex)
                    {
                        tcpLog.TraceInformation("TCP {0}. AuthenticationException on {1}:{2}. {3}",
                            m_Name, m_IpInterface, m_LocalPort, ex.ToString());
                        handler.Close();
                    }
                }
            }
            catch (SocketException ex)
            {
                // Reached when Stop closes the listening socket under Accept, or when Listen or
                // Accept fail otherwise; either way the thread goes on to exit.
                tcpLog.TraceInformation("TCP {0}. SocketException on {1}:{2}. {3}",
                    m_Name, m_IpInterface, m_LocalPort, ex.ToString());
            }

            tcpLog.TraceInformation("TCP {0}. Listener {1}:{2} exited!", m_Name, m_IpInterface, m_LocalPort);

            // Final close of the listening socket once the loop ends; an exception from Close is
            // only logged.
            try
            {
                if (listener != null)
                    listener.Close();
            }

            catch (Exception e)
            {
                tcpLog.TraceInformation(e.ToString());
            }
        }

        /// <summary>
        /// One background thread per client, named after the port; as background threads they do
        /// not keep the process alive.
        /// </summary>
        private void HandleClientConnectionAsync(ISocketLike sockclient)
        {
            Thread parseThread =
                new Thread(delegate(object o) { HandleClientConnectionSync(o as ISocketLike); });
            parseThread.Name = "TcpServerThread_" + m_LocalPort;
            parseThread.IsBackground = true;
            parseThread.Start(sockclient);
        }

        /// <summary>
        /// The NetworkStream does not own the socket. The SslStream is created with
        /// leaveInnerStreamOpen false, and the handshake requests no client certificate, allows
        /// only TLS 1.2 and skips revocation checks. Handshake failures throw out of this method.
        /// </summary>
        private ISocketLike AuthenticateTls(Socket handler)
        {
            // create ssl stream wrapper
            var netStream = new NetworkStream(handler);

            var sslStream = new SslStream(netStream, 
                false, new RemoteCertificateValidationCallback(IgnoreCertificateErrorsCallback));
            sslStream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);

            return new SSLStreamWrapper(handler, sslStream);
        }

        /// <summary>
        /// The handshake and then the invoker both run on one new background thread; a failed
        /// handshake is logged and the raw socket closed, so the invoker never sees that client.
        /// </summary>
        private void HandleTlsClientAsync(Socket handler)
        {
            Thread tlsThread = new Thread(delegate(object o)
            {
                ISocketLike sock;
                try
                {
                    sock = AuthenticateTls(handler);
                }
                catch (Exception ex)
                {
                    tcpLog.TraceInformation("TCP {0}. TLS handshake failed on {1}:{2}. {3}",
                        m_Name, m_IpInterface, m_LocalPort, ex.ToString());
                    handler.Close();
                    return;
                }
                HandleClientConnectionSync(sock);
            });
            tlsThread.Name = "TcpServerThread_" + m_LocalPort;
            tlsThread.IsBackground = true;
            tlsThread.Start(handler);
        }

        /// <summary>
        /// With no invoker set, the accepted connection is simply passed over.
        /// </summary>
        private void HandleClientConnectionSync(ISocketLike sockclient)
        {
            if (m_HandleClientConnInvoker != null)
                m_HandleClientConnInvoker(sockclient);
        }
    }
}
