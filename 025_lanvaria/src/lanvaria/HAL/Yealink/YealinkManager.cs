using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;
using lanvaria.Objects.Static;
using lanvaria.LogServer;
using lanvaria.Classes;


namespace lanvaria.HAL.Yealink
{
    /// <summary>
	/// Класс для вызова средствами HAL
	/// </summary>
    public class YealinkManager
    {
        /// <summary>
        /// Набор вызовов для рассылки всем подключениям
        /// </summary>
        static TcpSocketProtocol m_TcpManager = null;

        /// <summary>
        /// Текущий хандл подключения
        /// </summary>
        static volatile int m_TcpConnHandle = 0;

        /// <summary>
        /// One handler instance serves both modes: Start subscribes it to YealinkLogic events, and
        /// CreateProxyAndStart passes it to ConnectToServer.
        /// </summary>
        static YealinkEventHandler m_EventHandler = new YealinkEventHandler();

        /// <summary>
        /// Key object for every GlobalTimer call in this class, so the ping timer and the rebuild
        /// timers share it and StopTimer(m_TimerObj) stops whichever is pending.
        /// </summary>
        private static Object m_TimerObj = new Object();
        /// <summary>
        /// Serializes connection creation, Stop and the remote command calls, so a command is not
        /// sent while m_TcpManager is being replaced.
        /// </summary>
        private static Object m_LockConnect = new Object();
        /// <summary>
        /// Default host port; Start overwrites it from the PhoneHostPort setting, with 4085 as the
        /// fallback, before the first connection.
        /// </summary>
        private static Int32 m_Port = 4085;
        /// <summary>
        /// When true, KillProcess kills every running host instead of keeping one; KillProcess
        /// resets it to false after a pass that does not throw.
        /// </summary>
        private static volatile bool m_KillProcessNextTime = false;
        /// <summary>
        /// Re-entry guard for CreateProxyAndStart; a call made while another is in progress returns
        /// true without doing anything.
        /// </summary>
        private static volatile bool m_ThreadCreateInside = false;
      
        /// <summary>
        /// Set by each Start call; false sends every call straight to YealinkLogic and bypasses all
        /// TCP state.
        /// </summary>
        private static bool m_SeparateProcess = false;
        /// <summary>
        /// True from a separate-process Start until Stop; conn_SocketClosed rebuilds the host only
        /// while it is true.
        /// </summary>
        private static volatile bool m_IsProxyStarted = false;
        /// <summary>
        /// Id of the last attached device, reported through DeviceDetached when the host connection
        /// drops.
        /// </summary>
        private static string m_CurrentDevice = "";

        /// <summary>
        /// Its method names match the message names that YealinkRemoteProxy sends, and it re-raises
        /// each callback through the outer static events.
        /// </summary>
        public class YealinkEventHandler
        {
            public void YealinkLogic_DeviceAttached(string arg1, string arg2, string arg3)
            {
                // Exceptions from subscribers are swallowed so a failing listener never reaches
                // YealinkLogic or the TCP layer.
                try 
                {
                    // Stored before raising, so conn_SocketClosed can report this device if the
                    // connection drops later.
                    m_CurrentDevice = arg1;
                    if(DeviceAttached != null) DeviceAttached(arg1,arg2,arg3);
                }
                catch{}
            }

            public void YealinkLogic_DeviceDetached(string obj)
            {
                try
                {
                    if (DeviceDetached != null) DeviceDetached(obj);
                    // Skipped if a DeviceDetached subscriber throws, in which case the stale id
                    // stays stored.
                    m_CurrentDevice = "";
                }
                catch { }
            }

            public void YealinkLogic_DeviceCommandReceived(string arg1, lanvaria.HAL.Client.MM_PhoneDeviceCommands arg2)
            {
                try { if (DeviceCommandReceived != null)DeviceCommandReceived(arg1, arg2); }
                catch { }
            }
        }

        /// <summary>
        /// Убить процесс phonehost
        /// </summary>
        private static Process KillProcess()
        {
            // Returns the first live host when the flag is false, otherwise null. Example with two
            // live hosts: flag false keeps and returns the first and kills the second; flag true
            // kills both and returns null.
            Process RetProcess = null;
            try
            {
                Process[] _prc = Process.GetProcessesByName("lanvaria.phonehost");
                if (_prc != null && _prc.Length > 0)
                {
                    for (int i = 0; i < _prc.Length; i++)
                    {
                        Process prc = _prc[i];
                        if (!prc.HasExited)
                        {
                            // Once one host has been kept, every later live host is killed even
                            // when the flag is false.
                            if (!m_KillProcessNextTime && RetProcess==null)
                            {
                                RetProcess = prc;
                            }
                            else
                            {
                                prc.Kill();
                            }
                        }
                    }
                }
                // Not reached if an exception is thrown, so the flag then stays set for the next
                // pass.
                m_KillProcessNextTime = false;
            }
            catch { }
            return RetProcess;
        }

        /// <summary>
        /// Returns the remote Start result. It returns false when the exe is missing, when startup
        /// fails (a rebuild is then scheduled in 2 s) or when an exception occurs (no rebuild is
        /// scheduled then).
        /// </summary>
        private static bool CreateProxyAndStart()
        {
            // Check and set are two separate steps on a volatile field; the finally block clears
            // the guard on every exit path.
            if (m_ThreadCreateInside) return true;
            m_ThreadCreateInside = true;
            try
            {
                lock (m_LockConnect)
                {            
                    string path = Path.Combine(LanvariaApp.AssemblyDirectory, "lanvaria.phonehost.exe");
                    // A missing host exe returns false without scheduling a retry.
                    if (!File.Exists(path)) return false;

                    // With the flag set, KillProcess kills every running host and returns null, so
                    // a new host is normally launched below.
                    m_KillProcessNextTime = true;
                    var procs = KillProcess();

                    if (procs==null)
                    {
                        procs = Process.Start(new ProcessStartInfo
                        {
                            Arguments = string.Format("-application port={0}", m_Port),
                            FileName = path,                          
                        });
                        // Process.Start can return null when no new process is started; a null
                        // result or an immediate exit schedules another attempt in 2 s.
                        if (procs == null || procs.HasExited )
                        {
                            GlobalTimer.StartTimer(m_TimerObj, 2000, new Func<bool>(CreateProxyAndStart));
                            return false;
                        }
                    }
                    // A 200 ms grace period catches a host that crashes right after launch, before
                    // any connect attempts are made.
                    Thread.Sleep(200);
                    if (procs.HasExited)
                    {
                        GlobalTimer.StartTimer(m_TimerObj, 2000/* Случился таймаут*/, new Func<bool>(CreateProxyAndStart));
                        return false;
                    }

                    var info = new CHttpConnectionInfo();

                    info.HostDomain = "127.0.0.1";
                    info.HostPort = (UInt16)m_Port;
                    info.Timeout = 3000;
                    // A new protocol object replaces any previous one, so later commands go
                    // through the new connection.
                    m_TcpManager = new TcpSocketProtocol();

                    EHttpConnectionResult result = EHttpConnectionResult.SockConnectError;
                    COkTcpConnection conn = null;

                    // The event is only waited on, giving about 50 ms between connect attempts.
                    var eventobj = ResourceCounter.CreateEvent(false);
                    int i = 0;
                    try
                    {
                        while (true)
                        {
                            try
                            {
                                conn = m_TcpManager.ConnectToServer(info, m_EventHandler, ref result);
                                break;
                            }
                            catch(Exception exc)
                            {
                                i++;
                                ApiEvent.WaitForEventCtrl(eventobj, 50);
                                // On the 101st failure the exception is rethrown, which lands in
                                // the outer catch: it is logged, false is returned and no retry is
                                // scheduled.
                                if(i>100) throw exc;
                            }
                        }
                    }
                    finally
                    {
                        // The event is disposed whether the loop breaks or throws.
                        ResourceCounter.DisposeEvent(ref eventobj);
                    }

                    // ConnectToServer can also return null without throwing; result then holds the
                    // reason.
                    if (conn == null)
                    {
                        // Если не запустилось убить процесс, перезапустить
                        m_KillProcessNextTime = true;
                        m_TcpManager = null;
                        GlobalTimer.StartTimer(m_TimerObj, 2000/* Случился таймаут*/, new Func<bool>(CreateProxyAndStart));
                        return false;
                    }
                    // The stored handle lets conn_SocketClosed ignore the closing of any other
                    // connection.
                    m_TcpConnHandle = conn.handle;
                    conn.SocketClosed += new Action<CBinaryTcpConnection>(conn_SocketClosed);
                    // The first ping runs 5 s after connecting; Ping re-arms itself after each
                    // successful call.
                    GlobalTimer.StartTimer(m_TimerObj, 5000, new Action(Ping));

                    var pms = GetParameter("Start", new object[] { false }, EQueryType.ExecForSingleConnection);

                    var res = m_TcpManager.ExecRemoteMethod(pms);
                    // A non-bool reply (such as an error or a timeout) stops the ping and
                    // schedules a full rebuild in 2 s; that attempt kills the running host first.
                    if (!(res is bool)) 
                    {
                        // Если ошибка, то перезапустить все
                        GlobalTimer.StopTimer(m_TimerObj);
                        GlobalTimer.StartTimer(m_TimerObj, 2000/* Случился таймаут*/, new Func<bool>(CreateProxyAndStart));
                        return false;
                    }
                    return (bool)res;
                }
            }
            catch (Exception exc) 
            { 
                Log.Write(exc.ToString());
                // Про ошибку сообщить выше, чтобы перезапустилось все
                return false; 
            }
            finally
            {
                m_ThreadCreateInside = false;
            }
        }

        static void conn_SocketClosed(CBinaryTcpConnection conn)
        {
            // Only the connection recorded in m_TcpConnHandle is handled; other handles are
            // ignored.
            if (conn.handle == m_TcpConnHandle)
            {
                // Наше подключение закрыли
                m_TcpConnHandle = 0;
                m_TcpManager = null;
                // After Stop the flag is false, so the close that follows Exit is not turned into
                // a restart.
                if (m_IsProxyStarted)
                {
                    if (DeviceDetached != null) DeviceDetached(m_CurrentDevice);
                    m_CurrentDevice = "";
                    // Если, при закрытии не убить процесс, то новый не запуститься
                    m_KillProcessNextTime = true;
                    KillProcess();
                    // The pending ping is stopped before the rebuild is scheduled on the same
                    // timer key.
                    GlobalTimer.StopTimer(m_TimerObj);
                    // Пытаться пересоздать прокси через 3 секунды
                    GlobalTimer.StartTimer(m_TimerObj, 3000/* Случился таймаут*/, new Func<bool>(CreateProxyAndStart));
                }
            }
        }

        private static void Ping()
        {
            try
            {
                // Reflection yields "Ping", the remote method name that is called.
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                var pms = GetParameter(method, null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(pms);
                // The timer is re-armed only after a call that does not throw. A failure,
                // including a NullReferenceException after the socket closed, ends pinging until
                // CreateProxyAndStart arms it again.
                GlobalTimer.StartTimer(m_TimerObj, 5000, new Action(Ping));
            }
            catch (Exception exc)
            {
                Log.Write(exc.ToString());
            }
        }

        /// <summary>
        /// Builds a blocking request on the first connection of m_TcpManager, with a response
        /// timeout of 10000. It throws NullReferenceException when m_TcpManager is null, so callers
        /// check it first or catch.
        /// </summary>
        private static CRemoteExecParam GetParameter(string methodname, object[] parameters, EQueryType type)
        {
            return new CRemoteExecParam()
            {
                conn = m_TcpManager.GetFirstConnection(),
                method = methodname,
                methodparams = parameters,
                msgtype = ETcpMsgType.RemoteMethodExec,
                oneway = false,
                querytype = type,
                seriaziled = null,
                timeoutwaitresponse = 10000,
                tqueue = null,
                waitresponse = true
            };            
        }

        /// <summary>
        /// Есть ли хоть одна гарнитура, с активным устройством
        /// </summary>
        public static bool IsGeneralActive
        {
            get
            {
                if (!m_SeparateProcess) return YealinkLogic.IsGeneralActive;
                if (m_TcpManager == null) return false;
                // Asked on all connections; any non-bool reply is read as false.
                var param = GetParameter("IsGeneralActive", null, EQueryType.ExecForAllConnections);
                var res = m_TcpManager.ExecRemoteMethod(param);

                return res is bool && (bool)res;
            }
        }

        /// <summary>
        /// Вызывается, если устройство успешно подключено 
        /// </summary>
        public static event Action<string, string, string> DeviceAttached;

        /// <summary>
        /// Вызывается, если произошла ошибка с устройством 
        /// </summary>
        public static event Action<string> DeviceDetached;

        /// <summary>
        /// Вызывается, при получении всех команд управления
        /// </summary>
        public static event Action<string, lanvaria.HAL.Client.MM_PhoneDeviceCommands> DeviceCommandReceived;

        /// <summary>
        /// Название устройства в системе
        /// </summary>
        public static string DeviceName
        {
            get { return "Yealink"; }
        }

        /// <summary>
        /// Попытаться запустить логику устройства
        /// </summary>
        /// <returns>Успешность установления соединения с устройством</returns>
        public static bool Start(bool separateprocess)
        {
            // The mode stored here decides how later Stop, command and IsGeneralActive calls are
            // routed.
            m_SeparateProcess = separateprocess;
            if (!m_SeparateProcess)
            {
                // Clearing first prevents duplicate handlers when Start is called repeatedly.
                YealinkLogic.CleanupEvents();
                YealinkLogic.DeviceAttached += m_EventHandler.YealinkLogic_DeviceAttached;
                YealinkLogic.DeviceDetached += m_EventHandler.YealinkLogic_DeviceDetached;
                YealinkLogic.DeviceCommandReceived += m_EventHandler.YealinkLogic_DeviceCommandReceived;
                return YealinkLogic.Start(false);
            }
            // Set before connecting, so a socket close during startup also triggers a rebuild.
            m_IsProxyStarted = true;
            // With a live connection, only the remote Start is re-issued; a non-bool reply
            // schedules a rebuild in 2 s and returns false.
            if (m_TcpManager != null && m_TcpConnHandle > 0)
            {
                var param = GetParameter("Start", new object[] { false }, EQueryType.ExecForSingleConnection);
                var res = m_TcpManager.ExecRemoteMethod(param);
                if (!(res is bool))
                {
                    GlobalTimer.StartTimer(m_TimerObj, 2000/* Случился таймаут*/, new Func<bool>(CreateProxyAndStart));
                    return false;
                }

                return (bool)res;
            }
            var appset = AppConfiguration.AppSettings;
            // The port is read only when no connection exists, so changing the setting takes
            // effect on the next rebuild.
            m_Port = Utils.IsNullInt(appset["PhoneHostPort"], 4085);

            return CreateProxyAndStart();
        }

        /// <summary>
        /// Закрыть логику устройства
        /// </summary>
        public static void Stop()
        {            
            if (!m_SeparateProcess)
            {
                YealinkLogic.Stop();
                return;
            }
            CRemoteExecParam param=null;

            lock (m_LockConnect)
            {
                // The pending ping or rebuild is cancelled and the flag is cleared before Exit, so
                // a later connection close is not restarted.
                GlobalTimer.StopTimer(m_TimerObj);
                m_IsProxyStarted = false;
                // The lock is released on this early return; the flag remains cleared even without
                // a connection.
                if (m_TcpManager == null) return;
                // Остановить логику
                param = null;
                // Stop is sent before Exit so the device logic shuts down while the host is still
                // running; both replies are ignored.
                param = GetParameter("Stop", null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
                // Закрыть запущенный процесс 
                param = GetParameter("Exit", null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Выключить звук на устройстве
        /// </summary>
        public static void Command_CloseSpeaker()
        {
            // In-process mode calls YealinkLogic directly and takes no lock.
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_CloseSpeaker();
                return;
            }
            lock (m_LockConnect)
            {
                // Without a connection the command is silently dropped.
                if (m_TcpManager == null) return;
                // The remote method name is taken from this method's own name, so renaming the
                // method changes what the host is asked to run.
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                var param = GetParameter(method, null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Сброс вызова на устройстве
        /// </summary>
        public static void Command_Hangup()
        {
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_Hangup();
                return;
            }
            lock (m_LockConnect)
            {
                if (m_TcpManager == null) return;
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                var param = GetParameter(method, null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }

        }

        /// <summary>
        /// Включить звук на устройстве, если выключен
        /// </summary>
        public static void Command_OpenSpeaker()
        {
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_OpenSpeaker();
                return;
            }
            lock (m_LockConnect)
            {
                if (m_TcpManager == null) return;
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                var param = GetParameter(method, null, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Установить текст, отображаемый на панели устройства
        /// </summary>
        public static void Command_SetLedText(string text)
        {
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_SetLedText(text);
                return;
            }
            lock (m_LockConnect)
            {
                if (m_TcpManager == null) return;
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                // The text goes as the single remote argument; the reply is ignored.
                var param = GetParameter(method, new object[] { text }, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Перейти в состояние рингинга
        /// </summary>
        public static void Command_StartRinging(string text)
        {
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_StartRinging(text);
                return;
            }
            lock (m_LockConnect)
            {
                if (m_TcpManager == null) return;
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                var param = GetParameter(method, new object[] { text }, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Перейти в состояние звонка/разговора, если answered==false - Ringing прерван до поднятия трубки оператором
        /// </summary>
        public static void Command_StopRinging(bool answered)
        {
            if (!m_SeparateProcess)
            {
                YealinkLogic.Command_StopRinging(answered);
                return;
            }
            lock (m_LockConnect)
            {
                if (m_TcpManager == null) return;
                var method = System.Reflection.MethodBase.GetCurrentMethod().Name;
                // answered is boxed as the single remote argument.
                var param = GetParameter(method, new object[] { answered }, EQueryType.ExecForSingleConnection);
                m_TcpManager.ExecRemoteMethod(param);
            }
        }

        /// <summary>
        /// Удаление всей подписки на события класса
        /// </summary>
        public static void CleanupEvents()
        {
            // Each static event is emptied by removing every delegate in a snapshot of its
            // invocation list.
            if (DeviceAttached != null) foreach (Action<string, string, string> value in DeviceAttached.GetInvocationList()) DeviceAttached -= value;
            if (DeviceDetached != null) foreach (Action<string> value in DeviceDetached.GetInvocationList()) DeviceDetached -= value;
            if (DeviceCommandReceived != null) foreach (Action<string, lanvaria.HAL.Client.MM_PhoneDeviceCommands> value in DeviceCommandReceived.GetInvocationList()) DeviceCommandReceived -= value;
        }
    }
}
