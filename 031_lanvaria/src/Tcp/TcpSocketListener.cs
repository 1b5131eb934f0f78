/*
 * Accepts TCP connections on a configured interface and port and hands each accepted socket,
 * wrapped as a plain or TLS stream, to a caller-supplied handler. Start sets the running flag and
 * launches a worker that steps through a small state machine: bind the socket, put it into
 * listening mode, then post one asynchronous accept at a time. Each completed accept re-enters the
 * same dispatcher to post the next one. Stop clears the running flag, marks the stage as stopping,
 * waits up to ten seconds on the start event and, if it was signalled, closes the listening
 * socket. Socket failures close the socket and schedule a new bind after five seconds through a
 * shared timer, and connections from banned addresses are closed right after accept.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using lanvaria.LogServer;
using lanvaria.Service;
using lanvaria.Objects;
using lanvaria.Objects.Static;

namespace lanvaria.Tcp
{
  // -----------------------------------------------
  /// <summary>
  /// Класс предоставляет возможность "слушать" TCP порт. Создается экземпляр класса и вызывается метод Start,можно указать 
  /// адаптер, особое имя (потоку выполнения) и т.п. по готовности можно вызывать метод Stop.
  /// Есть возможность подключить обработчик событий открытия клиетского соединений, который может отказаться от дальнейшего
  /// обслуживания данного соединения, если это требуется.
  /// </summary>
  // ===============================================
  public class TcpSocketListener
  {
    /// <summary>
    /// Stage read by internal_Process: None leads to binding, Binded to listening, Ready to posting
    /// an accept, and Stopping to re-checking every 100 ms.
    /// </summary>
    public enum EListenerStage
    {
      None,
      Binded,
      Ready,
      Accepted,
      Stopping
    }

    /// <summary>
    /// Volatile because worker threads and timer callbacks read it while Start and Stop write it
    /// under m_StartStopLock.
    /// </summary>
    private volatile bool m_Running = false;
    private Socket m_ListenerSocket = null;
    /// <summary>
    /// Set once the socket is listening and briefly set again when the worker sees a stop; Stop
    /// waits on it before closing the socket, and Start resets it for each run.
    /// </summary>
    private ManualResetEvent m_StartEvent = null;
    private IPAddress m_IpInterface = IPAddress.Any;
    private volatile int m_LocalPort = 0;
    private string m_Name = "";
    private HandleClientTcpConnectionInvoker m_HandleClientConnInvoker = null;
    private volatile EListenerStage m_Stage = EListenerStage.None;
    /// <summary>
    /// When false, the handler runs on the accept callback thread, so the next accept is posted
    /// only after the handler returns.
    /// </summary>
    private bool m_HandleAsync = true;

    /// <summary>
    /// Serialises Start and Stop, so a second Start throws instead of launching a second worker.
    /// </summary>
    private object m_StartStopLock = new object();
    /// <summary>
    /// Taken by Start and by the worker's stop branch while they reset the stage.
    /// </summary>
    private object m_FinishLock = new object();

    /// <summary>
    /// Keyed by remote address; the value is the tick count at ban time, while accept only checks
    /// whether the key exists.
    /// </summary>
    private ConcurrentDictionary<IPAddress, uint> m_Banned = new ConcurrentDictionary<IPAddress, uint>();

    // -------------------------------------------
    // -------------------------------------------
    public TcpSocketListener()
    {
      m_StartEvent = ResourceCounter.CreateEvent(false);
      this.UseTls = false;
    }

    // -------------------------------------------
    /// <summary>
    /// TCP port of listener.
    /// </summary>
    // -------------------------------------------
    public int LocalPort
    {
      get => m_LocalPort;
      set => m_LocalPort = value;
    }

    // -------------------------------------------
    /// <summary>
    /// IP adapter interface of listening.
    /// </summary>
    // -------------------------------------------
    public IPAddress IpInterface
    {
      get => m_IpInterface;
      set => m_IpInterface = value;
    }

    // -------------------------------------------
    /// <summary>
    /// Name of listener.
    /// </summary>
    // -------------------------------------------
    public string Name
    {
      get => m_Name;
      set => m_Name = value;
    }

    // -------------------------------------------
    /// <summary>
    /// Set secure TLS mode.
    /// </summary>
    // -------------------------------------------
    [DefaultValue(false)]
    public bool UseTls
    {
      set;
      get;
    }

    // -------------------------------------------
    /// <summary>
    /// Handler of TCP connection.
    /// </summary>
    // -------------------------------------------
    public HandleClientTcpConnectionInvoker HandleClientConnInvoker
    {
      get => m_HandleClientConnInvoker;
      set => m_HandleClientConnInvoker = value;
    }

    // -------------------------------------------
    /// <summary>
    /// Asynchronous mode of handling of TCP connection.
    /// </summary>
    // -------------------------------------------
    public bool HandleAsync
    {
      get => m_HandleAsync;
      set => m_HandleAsync = value;
    }

    // -------------------------------------------
    /// <summary>
    /// Running state.
    /// </summary>
    // -------------------------------------------
    public bool IsRunning
    {
      get => m_Running;
    }

    // -------------------------------------------
    /// <summary>
    /// Accepting state.
    /// </summary>
    // -------------------------------------------
    public bool IsAccepting
    {
      // True only between the switch to listening mode and the moment Stop sets the Stopping
      // stage.
      get => m_Stage == EListenerStage.Ready;
    }

    // -------------------------------------------
    /// <summary>
    /// Start listener.
    /// </summary>
    // -------------------------------------------
    public void Start()
    {
      lock (m_StartStopLock)
      {
        if (m_Running)
          throw new InvalidOperationException("Listener is already started");

        // The flag is set under the lock before any worker starts, so a concurrent Start sees it
        // and throws.
        m_Running = true;
        m_StartEvent.Reset();
      }

      lock (m_FinishLock)
      {
        if (m_Stage == EListenerStage.Stopping)
        {
          m_Stage = EListenerStage.None;
          return;
        }

        // Runs the dispatcher on a new thread so Start returns without waiting for bind or listen.
        internal_ProcessAsync();
      }
    }

    // -------------------------------------------
    /// <summary>
    /// Stop listener.
    /// </summary>
    // -------------------------------------------
    public void Stop()
    {
      lock (m_StartStopLock)
      {
        if (!m_Running)
        {
          return;
        }

        // Clearing the flag makes the dispatcher stop posting accepts; the accept still pending
        // fails once the socket is closed below, and its callback re-enters the dispatcher, which
        // then sees the cleared flag.
        m_Running = false;
        m_Stage = EListenerStage.Stopping;

        // The zero-timeout check only decides whether to log that Stop has to wait.
        if (!ApiEvent.WaitForEventCtrl(m_StartEvent, 0))
        {
          TcpLog.Write(string.Format("TCP {0}. Wait for can stop...", m_Name));
        }
        // Waits up to 10 seconds for the listener to reach listening mode; if the event is not
        // signalled in time, the close below is skipped.
        if (ApiEvent.WaitForEventCtrl(m_StartEvent, 10000))
        {
          TcpLog.Write(string.Format("TCP {0}. Stopping...", m_Name));

          try
          {
            if (m_ListenerSocket != null)
            {
              m_ListenerSocket.Close();
              m_ListenerSocket = null;
            }
          }
          catch (Exception ex)
          {
            TcpLog.Write(ex.ToString());
          }
        }
        TcpLog.Write(string.Format("TCP {0}. Listener {1}:{2} exited!", m_Name, m_IpInterface, m_LocalPort));
      }
    }

    /// <summary>
    /// Server certificate for TLS mode; when it is null, each accepted TLS connection is closed
    /// before any handshake.
    /// </summary>
    public System.Security.Cryptography.X509Certificates.X509Certificate Certificate { get; set; }
  
  // -------------------------------------------
  /// <summary>
  /// Обработчик, Всегда возвращает true, так как сертификат может быть создан самим приложением, и не обязан быть подтверждённым.
  /// При этом, строго говоря, безопаснее отключать обработчик соединения, если данный метод возвращает false.
  /// </summary>
  // -------------------------------------------
  private static bool IgnoreCertificateErrorsCallback(object sender, X509Certificate certificate,
                                                        X509Chain chain, SslPolicyErrors sslPolicyErrors)
  {
      // Only logs the policy errors, plus each chain status when chain errors are present; the
      // return value below does not depend on them.
      if (sslPolicyErrors != SslPolicyErrors.None)
      {
          TcpLog.Write(String.Format("IgnoreCertificateErrorsCallback: {0}", sslPolicyErrors));
          if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
          {
              foreach (var chainStatus in chain.ChainStatus)
              {
                  TcpLog.Write("\t" + chainStatus.Status);
              }
          }
      }

    return true; // disable all error checks
  }

    // Ban the remote IP address.
    public bool Ban(IPAddress remote)
    {
      // Banning an address that is already banned just overwrites its tick count. Open connections
      // are not touched; the ban applies from the next accept.
      m_Banned[remote] = (uint)Environment.TickCount;
      return true;
    }

    // Unban the remote IP address.
    public bool Unban(IPAddress remote)
    {
      uint tmp;
      // Returns false when the address was not banned.
      return m_Banned.TryRemove(remote, out tmp);
    }

    // -------------------------------------------
    // -------------------------------------------
    private void internal_ProcessAsync()
    {
      // Each dispatcher step that is started this way runs on a thread obtained from
      // ResourceCounter.StartThread.
      ResourceCounter.StartThread(new ThreadStart(internal_Process));
    }

    // -------------------------------------------
    // -------------------------------------------
    private void internal_Process()
    {
      try
      {
        // A requested stop ends the chain: the stage goes back to None, the start event is set and
        // reset so a waiting Stop can go on, and nothing further is scheduled.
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
          case EListenerStage.None:
            internal_Bind();
            break;

          case EListenerStage.Binded:
            internal_Prepare();
            break;

          case EListenerStage.Ready:
            internal_Accept();
            break;

          case EListenerStage.Stopping:
            // Still running but in the Stopping stage: the dispatcher re-checks after 100 ms
            // through the shared timer.
            GlobalTimer.StartTimer(m_TimerObj, 100, new MethodInvokerSimple(internal_Process));
            break;
        }
      }
      catch (SocketException ex)
      {
        // A socket failure during listen or accept closes the listening socket. While the listener
        // is still running, the stage returns to None so a new bind is attempted after 5 seconds.
        TcpLog.Write(string.Format("TCP {0}. SocketException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
        try
        {
          if (m_ListenerSocket != null)
          {
            m_ListenerSocket.Close();
            m_ListenerSocket = null;
          }
        }
        catch(Exception ex1)
        {
          TcpLog.Write(ex1.ToString());
        }
        if (m_Running)
        {
          m_Stage = EListenerStage.None;
          GlobalTimer.StartTimer(m_TimerObj, 5000, new MethodInvokerSimple(internal_Process));
        }
      }
    }

    /// <summary>
    /// Key object passed to GlobalTimer for every delayed re-entry of the dispatcher.
    /// </summary>
    private object m_TimerObj = new object();

    // -------------------------------------------
    /// <summary>
    /// Bind listener port.
    /// </summary>
    // -------------------------------------------
    private void internal_Bind()
    {
      Socket tmpsock = null;
      try
      {
        // InterNetwork makes the socket IPv4 only, so IpInterface must be an IPv4 address or Bind
        // throws.
        tmpsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPEndPoint ipPoint = new IPEndPoint(m_IpInterface, m_LocalPort);
        tmpsock.Bind(ipPoint);

        TcpLog.Write(string.Format("TCP {0}. Listener started on {1}:{2}!", m_Name, m_IpInterface, m_LocalPort));

        // The socket is published in the field only after Bind succeeds.
        m_ListenerSocket = tmpsock;
        m_Stage = EListenerStage.Binded;

        internal_ProcessAsync();
      }
      catch (Exception ex)
      {
        TcpLog.Write(string.Format("TCP {0}. Listener bind exception on {1}:{2}! {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
        tmpsock.Close();
        tmpsock = null;

        // The stage stays None, so the retry 5 seconds later attempts the bind again.
        GlobalTimer.StartTimer(m_TimerObj, 5000, new MethodInvokerSimple(internal_Process));
      }
    }

    // -------------------------------------------
    /// <summary>
    /// Prepare.
    /// </summary>
    // -------------------------------------------
    private void internal_Prepare()
    {
      if (m_ListenerSocket != null)
        m_ListenerSocket.Listen(100);

      // Lets a waiting Stop proceed to close the socket.
      m_StartEvent.Set();

      // The check keeps a Stopping stage that Stop set in the meantime from being overwritten with
      // Ready.
      if (m_Stage == EListenerStage.Binded)
        m_Stage = EListenerStage.Ready;

      // Continues on this thread into the dispatcher, which posts the first accept.
      internal_Process();
    }

    // -------------------------------------------
    /// <summary>
    /// Startup accept clients
    /// </summary>
    // -------------------------------------------
    private void internal_Accept()
    {
      AsyncCallback calbback = new AsyncCallback(internal_OnAccepted);
      // The socket is passed as async state, so the callback ends the accept on the same socket
      // object even if the field has been cleared.
      object obj = m_ListenerSocket;
      m_ListenerSocket.BeginAccept(calbback, obj);
    }

    // -------------------------------------------
    // -------------------------------------------
    private void internal_OnAccepted(IAsyncResult result)
    {
      try
      {
        Socket listener = result.AsyncState as Socket;
        Socket sock = listener.EndAccept(result);
        // In synchronous mode the whole connection handler runs inside this call.
        internal_SockConnected(sock);
      }
      catch (SocketException ex)
      {
        TcpLog.Write(string.Format("TCP {0}. SocketException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
      }
      catch (Exception ex)
      {
        TcpLog.Write(string.Format("TCP {0}. {1}", m_Name, ex.ToString()));
      }

      // After every accept, whether it succeeded or failed, the dispatcher is re-entered to post
      // the next accept or to finish a stop.
      internal_Process();
    }

    // -------------------------------------------
    // -------------------------------------------
    private void internal_SockConnected(Socket sock)
    {
      IPEndPoint endPoint = (IPEndPoint)sock.RemoteEndPoint;
      // Banned peers are closed before the handler or any TLS handshake sees them.
      if (m_Banned.ContainsKey(endPoint.Address))
      {
        TcpLog.Write(string.Format("TCP {0}. Banned {1}", m_Name, endPoint.ToString()));
        internal_CloseSocket(sock);
        return;
      }

      TcpLog.Write(string.Format("TCP {0}. Connected {1}", m_Name, endPoint.ToString()));

      try
      {
        if (UseTls)
        {
          if(m_HandleAsync)
          {
            HandleClientConnectionTLSAsync(sock);
          }
          else
          {
            HandleClientConnectionTLSSync(this, sock);
          }
        }
        else 
        {
          if (m_HandleAsync)
          {
            HandleClientConnectionAsync(sock);
          }
          else
          {
            HandleClientConnectionSync(this, sock);
          }
        }
      }
      catch (System.IO.IOException ex)
      {
        TcpLog.Write(
          string.Format("TCP {0}. IOException on {1}:{2}. {3}", m_Name, m_IpInterface, m_LocalPort, ex.ToString()));
      }
    }

    private void internal_CloseSocket(Socket sock)
    {
      try
      {
        sock.Close();
      }
      catch (Exception e)
      {
        TcpLog.Write(e.Message);
      }
    }

    private void HandleClientConnectionTLSAsync(Socket sock)
    {
      // The listener and socket are packed as the two arguments of HandleClientConnectionTLSSync
      // on the new thread.
      ResourceCounter.StartThread(new SockInvoker(HandleClientConnectionTLSSync), new object[] { this, sock });
    }

    private void HandleClientConnectionTLSSync(TcpSocketListener sender, Socket sock)
    {
      ISocketLike sockLike = null;

      try
      {
        if(this.Certificate == null)
        {
          TcpLog.Write("ERROR. TLS authentication failed. Certificate X509 was not found.");
          internal_CloseSocket(sock);
          return;
        }

        var netStream = new NetworkStream(sock);
        // leaveInnerStreamOpen is false, so disposing the SslStream also disposes the
        // NetworkStream.
        var sslStream = new SslStream(netStream, false, IgnoreCertificateErrorsCallback);
        var result =
          sslStream.BeginAuthenticateAsServer(this.Certificate, false, SslProtocols.Tls11 | SslProtocols.Tls12, false, null, null);
        // The handshake is bounded to 10 seconds; on timeout the socket is closed and no handler
        // is called.
        bool b = result.AsyncWaitHandle.WaitOne(10000);

          if (!b)
          {
              internal_CloseSocket(sock);
              return;
          }
          else
          {
              // EndAuthenticateAsServer rethrows any handshake failure, which the catch below logs
              // before closing the socket.
              sslStream.EndAuthenticateAsServer(result);
              sockLike = new SSLStreamWrapper(sock, sslStream);
          }
      }
      catch (Exception e)
      {
        TcpLog.Write("Authentication error. " + e.Message);
        internal_CloseSocket(sock);
        return;
      }

      if (m_HandleClientConnInvoker != null)
      {
        // The handler receives the SslStream wrapped together with the raw socket.
        m_HandleClientConnInvoker.Invoke(sender, sockLike);
      }
    }

    private void HandleClientConnectionAsync(Socket sock)
    {
      ResourceCounter.StartThread(new SockInvoker(HandleClientConnectionSync), 
          new object[] { this, sock });
    }

    private void HandleClientConnectionSync(TcpSocketListener sender, Socket sock)
    {
      // Plain mode wraps the accepted socket directly, with no handshake.
      ISocketLike sockLike = new SocketWrapper(sock);
      if (m_HandleClientConnInvoker != null)
      {
        m_HandleClientConnInvoker.Invoke(sender, sockLike);
      }
    }

  }
}
