/*
 * Runs a WebSocket proxy: it accepts "sip" subprotocol clients on a local port, using TLS when a
 * certificate is configured, and for each client opens an outgoing WebSocket to the configured
 * remote URL, pairing the two in a ProxySession. StartAsync, StopAsync and every connection event
 * post their work to m_Actor, so the server reference, settings and both dictionaries are only
 * read or changed inside the Actor_ methods. StartAsync must come first: it may hook process-wide
 * exception handlers and swap the dummy logs for file logs, then the actor builds and starts the
 * server. Events are routed by connection ID: each ID maps to its connection in m_Connections and
 * to the session it shares with its partner in m_ConnectionToProxySessionDictionary. A close on
 * either side removes both IDs and closes both connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using WebSocketSharp.Server;
using System.Text;
using Lanvaria.Common.Threading;
using Lanvaria.Common.Logging;
using System.Security.Cryptography.X509Certificates;

namespace Lanvaria.WssSipProxy.Core
{
    internal class WssSipProxyCore : IWsConnectionEventHandler
    {        
        /// <summary>
        /// A null settings argument throws on the caller's thread before anything is posted. The
        /// log swap also happens here, before the post, so Actor_Start already writes to the file
        /// logs.
        /// </summary>
        public Task<bool> StartAsync(WssSipProxySettings settings)
        {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }

            if (settings.CatchUnhandledExceptions) {
                System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            }

            // With an empty or null LogDirectory both logs stay as the DummyLog instances set in
            // the field initializers.
            if (!String.IsNullOrEmpty(settings.LogDirectory)) {
                var log = new FileLog();
                log.Create(settings.LogDirectory, "wsproxy");
                m_Log = log;

                var trnLog = new FileLog();
                trnLog.Create(settings.LogDirectory, "wstrn");
                m_TrnLog = trnLog;
            }

            return m_Actor.Post(() => Actor_Start(settings));
        }

        public Task<bool> StopAsync()
        {
            return m_Actor.Post(() => Actor_Stop());
        }

        /// <summary>
        /// None of the three event handlers waits on the task returned by Post; each only hands the
        /// event to the actor.
        /// </summary>
        void IWsConnectionEventHandler.OnOpen(IWsConnection connection)
        {
            m_Actor.Post(() => Actor_IWSConnectionEventHandler_OnOpen(connection));
        }

        void IWsConnectionEventHandler.OnMessage(IWsConnection connection, string message)
        {
            m_Actor.Post(() => Actor_IWSConnectionEventHandler_OnMessage(connection, message));
        }

        void IWsConnectionEventHandler.OnClose(IWsConnection connection)
        {
            m_Actor.Post(() => Actor_IWSConnectionEventHandler_OnClose(connection));
        }

        /// <summary>
        /// If a server already exists, the new settings are ignored and the call still returns
        /// true. A certificate failure returns false before m_WebSocketServer is set, so a later
        /// start can try again.
        /// </summary>
        private bool Actor_Start(WssSipProxySettings settings)
        {
            try
            {
                m_Log.Write("WssSipProxyCore.Actor_Start -- starting ...");
                m_Log.Write("WssSipProxyCore.Actor_Start -- Version: {0} ({1})", "1.0.0.0", "14.10.2014");

                if (m_WebSocketServer == null)
                {
                    m_Settings = settings;

                    PrintSettings();

                    X509Certificate2 cert = null;
                    if (!String.IsNullOrEmpty(m_Settings.CertificatePath)) {
                        cert = LoadCertificate(m_Settings.CertificatePath, m_Settings.CertificatePassword);
                        if (cert==null) {
                            m_Log.Error("WssSipProxyCore.Actor_Start -- LoadCertificate() failed.");
                            return false;
                        }
                    }

                    // IPAddress.Any listens on every IPv4 interface; the third argument turns on
                    // secure (wss) listening only when a certificate was loaded.
                    m_WebSocketServer = new WebSocketSharp.Server.WebSocketServer(IPAddress.Any, settings.LocalPort, (cert != null));
                    // websocket-sharp's default (SslProtocols.Default) is TLS 1.0, which current clients refuse.
                    if (cert != null) {
                        m_WebSocketServer.SslConfiguration.ServerCertificate = cert;
                        m_WebSocketServer.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                    }
                    // The factory runs once per accepted WebSocket, on the server's thread rather
                    // than the actor. Each behavior gets the "sip" protocol and a fresh
                    // IncomingWsConnection with a new ID and this core as its event handler, so
                    // its events come back through the interface methods above.
                    m_WebSocketServer.AddWebSocketService<WebSocketBehaviorImplementation>("/", () => {
                        var ws = new WebSocketBehaviorImplementation();
                        ws.Protocol = "sip";
                        ws.IncomingWsConnection = new IncomingWsConnection(GenerateID(), this, m_Log, ws);
                        return ws;
                    });                               
                    m_WebSocketServer.Start();
                }

                m_Log.Write("WssSipProxyCore.Actor_Start -- ok.");
                return true;
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.Actor_Start -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// The server is stopped and set to null first, so events still queued after this see the
        /// "service stopped" branch and close their connection. The dictionaries are cleared
        /// without waiting for the CloseAsync calls to finish, and the logs are closed last.
        /// </summary>
        private bool Actor_Stop()
        {
            try
            {
                m_Log.Write("WssSipProxyCore.Actor_Stop -- stopping ...");

                if (m_WebSocketServer!=null)
                {
                    m_WebSocketServer.Stop();
                    m_WebSocketServer = null;
                }

                foreach (var connection in m_Connections.Values)
                {
                    connection.CloseAsync();
                }

                m_Connections.Clear();
                m_ConnectionToProxySessionDictionary.Clear();

                m_Log.Write("WssSipProxyCore.Actor_Stop -- ok.");
                m_Log.Close();
                m_TrnLog.Close();
                return true;
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.Actor_Stop -- {0}", e);
            }

            return false;
        }

        /// <summary>
        /// The runtime type decides the branch: an incoming connection creates a new session and
        /// its outgoing partner, while an outgoing connection must be one this method registered
        /// earlier.
        /// </summary>
        private void Actor_IWSConnectionEventHandler_OnOpen(IWsConnection connection)
        {
            try
            {
                var incomingConnection = connection as IncomingWsConnection;
                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- connection: '{0}', incoming: {1} ...", connection.ID, incomingConnection != null);

                if (m_WebSocketServer == null)
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- service stopped.");
                    connection.CloseAsync();
                    return;
                }

                ProxySession proxySession = null;
                if (incomingConnection != null)
                {
                    //incoming

                    if (m_Connections.ContainsKey(incomingConnection.ID))
                    {
                        m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- incoming connection already exists.");
                        incomingConnection.CloseAsync();
                        return;
                    }

                    if (m_ConnectionToProxySessionDictionary.ContainsKey(incomingConnection.ID))
                    {
                        m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- session for this incoming connection already exists.");
                        incomingConnection.CloseAsync();
                        return;
                    }

                    var remoteUrl = m_Settings.RemoteUrl;
                    var outgoingID = this.GenerateID();
                    // For an incoming ID "a1" and an outgoing ID "b2" the session ID is "a1-b2",
                    // so both sides can be read from the session ID in the logs.
                    var sessionID = incomingConnection.ID + "-" + outgoingID;

                    m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- creating outgoing connection '{0}' to '{1}' ...", outgoingID, remoteUrl);
                    var outgoingConnection = new OutgoingWsConnection(outgoingID, this, m_Log);
                    // The outgoing connection's open event comes back through OnOpen and is looked
                    // up by outgoingID in the else branch, so both registrations below must be in
                    // place by the time it is handled.
                    outgoingConnection.ConnectAsync(remoteUrl, new string[] { "sip" });

                    m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- creating new session '{0}' ...", sessionID);
                    proxySession = new ProxySession(sessionID, m_Log, m_TrnLog, incomingConnection, outgoingConnection);

                    m_Connections.Add(incomingConnection.ID, incomingConnection);
                    m_Connections.Add(outgoingID, outgoingConnection);

                    // Both IDs point to the same session, so messages and closes from either side
                    // reach it.
                    m_ConnectionToProxySessionDictionary.Add(incomingConnection.ID, proxySession);
                    m_ConnectionToProxySessionDictionary.Add(outgoingID, proxySession);
                }
                else
                {
                    //outgoing

                    var outgoingConnection = connection as OutgoingWsConnection;

                    if (!m_Connections.ContainsKey(outgoingConnection.ID))
                    {
                        m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- outgoing connection doesn't exist.");
                        outgoingConnection.CloseAsync();
                        return;
                    }

                    if (!m_ConnectionToProxySessionDictionary.TryGetValue(outgoingConnection.ID, out proxySession))
                    {
                        m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- session for this outgoing connection doesn't exist.");
                        outgoingConnection.CloseAsync();
                        return;
                    }
                }

                // Both branches arrive here holding the session, which is told which of its two
                // connections opened.
                proxySession.OnConnectionOpen(connection);

                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- ok.");
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnOpen -- {0}", e);
            }
        }

        /// <summary>
        /// A message is passed on only if its connection is registered and has a session; otherwise
        /// the connection is closed. A null message throws at the first log line and ends up in the
        /// catch below.
        /// </summary>
        private void Actor_IWSConnectionEventHandler_OnMessage(IWsConnection connection, string message)
        {
            try
            {
                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- connection: '{0}', length: {1} ...", connection.ID, message.Length);

                if (m_WebSocketServer == null)
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- service stopped.");
                    connection.CloseAsync();
                    return;
                }

                if (!m_Connections.ContainsKey(connection.ID))
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- unknown connection.");
                    connection.CloseAsync();
                    return;
                }

                ProxySession proxySession = null;
                if (!m_ConnectionToProxySessionDictionary.TryGetValue(connection.ID, out proxySession))
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- session not found.");
                    connection.CloseAsync();
                    return;
                }

                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- found session: '{0}'.", proxySession.ID);
                proxySession.OnConnectionMessage(connection, message);

                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- ok.");
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnMessage -- {0}", e);
            }
        }

        /// <summary>
        /// One close tears down the whole pair. Because the closing ID is removed from
        /// m_Connections first, a later close event from the partner finds its ID already gone,
        /// logs "unknown connection" and returns early.
        /// </summary>
        private void Actor_IWSConnectionEventHandler_OnClose(IWsConnection connection)
        {
            try
            {
                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- connection: '{0}' ...", connection.ID);

                if (m_WebSocketServer == null)
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- service stopped.");
                    connection.CloseAsync();
                    return;
                }

                // Removal doubles as the lookup: false means the ID was never registered or was
                // already removed as part of a partner's close.
                if (!m_Connections.Remove(connection.ID))
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- unknown connection.");
                    return;
                }

                ProxySession proxySession = null;
                if (!m_ConnectionToProxySessionDictionary.TryGetValue(connection.ID, out proxySession))
                {
                    m_Log.Warning("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- session not found.");
                    return;
                }

                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- found session: '{0}'.", proxySession.ID);

                // The closing connection's ID is removed again here; Dictionary.Remove just
                // returns false for a key it no longer holds. CloseAsync is also called on the
                // connection that is already closing.
                if (proxySession.IncomingConnection!=null)
                {
                    m_ConnectionToProxySessionDictionary.Remove(proxySession.IncomingConnection.ID);
                    m_Connections.Remove(proxySession.IncomingConnection.ID);
                    proxySession.IncomingConnection.CloseAsync();
                }

                if (proxySession.OutgoingConnection != null)
                {
                    m_ConnectionToProxySessionDictionary.Remove(proxySession.OutgoingConnection.ID);
                    m_Connections.Remove(proxySession.OutgoingConnection.ID);
                    proxySession.OutgoingConnection.CloseAsync();
                }

                // The session is notified only after both of its IDs have been removed from the
                // maps.
                proxySession.OnConnectionClose(connection);

                m_Log.Write("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- ok.");
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.Actor_IWSConnectionEventHandler_OnClose -- {0}", e);
            }
        }

        private string GenerateID()
        {
            // The "N" format gives 32 hex digits with no hyphens, so IDs contain no "-" and the
            // joined session ID has exactly one.
            return Guid.NewGuid().ToString("N");
        }

        private void PrintSettings()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("CertificatePath: '{0}'\n", m_Settings.CertificatePath);
            // Only the password length is logged; a null CertificatePassword is logged as
            // length 0.
            sb.AppendFormat("CertificatePassword: {0} (length)\n", (m_Settings.CertificatePassword ?? String.Empty).Length);
            sb.AppendFormat("LocalPort: {0}\n", m_Settings.LocalPort);
            sb.AppendFormat("LogDirectory: '{0}'\n", m_Settings.LogDirectory);
            sb.AppendFormat("RemoteUrl: '{0}'\n", m_Settings.RemoteUrl);

            m_Log.Write("WssSipProxyCore.PrintSettings --\n{0}", sb.ToString());
        }

        private X509Certificate2 LoadCertificate(string path, string password)
        {
            try
            {
                // Only whether a password is present is logged, not the password itself.
                m_Log.Write("WssSipProxyCore.LoadCertificate -- path: '{0}', password: {1} ...", path, !string.IsNullOrEmpty(password));

                X509Certificate2 certificate = null;
                // A null or empty password uses the path-only constructor. Any load error is
                // logged and turned into null, which Actor_Start treats as a failed start.
                if (!String.IsNullOrEmpty(password)) {
                    certificate = new X509Certificate2(path, password);
                } else {
                    certificate = new X509Certificate2(path);
                }

                m_Log.Write("WssSipProxyCore.LoadCertificate -- ok.");
                return certificate;
            }
            catch (Exception e)
            {
                m_Log.Error("WssSipProxyCore.LoadCertificate -- {0}", e);
            }

            return null;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; if it is not an Exception, ex is null and a null
            // is logged. This handler only logs and does not stop the process from terminating.
            var ex = e.ExceptionObject as Exception;
            m_Log.Error("WssSipProxyCore.CurrentDomain_UnhandledException -- {0}", ex);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception as observed keeps the runtime from escalating it under its
            // unobserved task exception policy; it is then only logged.
            e.SetObserved();

            var ex = e.Exception;
            m_Log.Error("WssSipProxyCore.TaskScheduler_UnobservedTaskException -- {0}", ex);
        }

        private IActor m_Actor = new Actor();
        /// <summary>
        /// The DummyLog defaults let every Write, Error and Close call work when no log directory
        /// is configured.
        /// </summary>
        private ILog m_Log = new DummyLog();
        private ILog m_TrnLog = new DummyLog();

        private WssSipProxySettings m_Settings = null;
        private WebSocketServer m_WebSocketServer = null;
                
        /// <summary>
        /// Keyed by connection ID; holds both the incoming and the outgoing connection of each live
        /// session.
        /// </summary>
        private Dictionary<string, IWsConnection> m_Connections = new Dictionary<string, IWsConnection>();
        private Dictionary<string, ProxySession> m_ConnectionToProxySessionDictionary = new Dictionary<string, ProxySession>();
    }
}
