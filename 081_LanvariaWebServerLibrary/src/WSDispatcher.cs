using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using WSEngine = lanvaria.Tcp.WSEngine;
using lanvaria.Tcp;
using lanvaria.Tcp.WebSocket;

namespace Lanvaria.WebServerLibrary
{
    /// <summary>
    /// Вспомогательный класс для работы с сервером вэб-соединений.
    /// Можно использовать в качестве статического экземпляра с типовой логикой.
    /// </summary>
    public class WSDispatcher
    {
        /// <summary>
        /// Источник диагностических сообщений
        /// </summary>
        private static TraceSource log = new TraceSource("log");

        /// <summary>
        /// Делегат для внутреннего использования. Перенаправляет выполнение в делегат, заданный извне
        /// </summary>
        private static WSEngine.WebRequestMultiInvoker m_RequestInvoker = WS_OnRequest;

        /// <summary>
        /// Делегат для внутреннего использования. Перенаправляет выполнение в делегат, заданный извне
        /// </summary>
        private static WSEngine.WebConnectionFilter m_ConnectionFilterInvoker = WS_OnFilter;

        /// <summary>
        /// Делегат для внутреннего использования. Перенаправляет выполнение в делегат, заданный извне
        /// </summary>
        private static IncomingWebSockMessageInvoker m_WebsocketMessageInvoker = WS_OnWebsocketMessage;

        /// <summary>
        /// Служебный флаг, определяющий подключение вэб-сервера к обработчкам событий
        /// </summary>
        private static bool m_Initialized = false;

        /// <summary>
        /// Порт, на котором вэб-сервер слушает входящие соединения
        /// </summary>
        private static int m_ListenerPort = -1;

        /// <summary>
        /// Таблица зарегистрированных обрабатываемых страниц и их обработчиков.
        /// Ключ - регулярное выражение, задающее адреса для обработки,
        /// Значение - делегат, который обработает соответствующий запрос.
        /// </summary>
        private static IList<Tuple<Regex, WebRequestHandler>> m_HandlersTable = null;

        /// <summary>
        /// Действит только после инициализации!
        /// Возвращает true, если обработчики событий вэб-сервера уже установлены.
        /// </summary>
        public static bool IsInitialized { get { return m_Initialized; } }
        /// <summary>
        /// Возвращает True, если сервер вэб-соединений запущен и слушает входящие соединения.
        /// </summary>
        public static bool IsStarted { get { return WSEngine.WebServerEngine.WS.IsStarted; } }

        /// <summary>
        /// Default port that Start passes to the engine as the WebSocket port. Unlike ListenerPort
        /// it has no unset value that gets replaced.
        /// </summary>
        private static int m_websocketPort = 4066;

        /// <summary>
        /// Reading this property fills in the default. -1 means unset and becomes 4055 on the first
        /// read. Setting -1 again brings that default back on the next read. Setting 0 makes Start
        /// return without starting the server.
        /// </summary>
        public static int ListenerPort
        {
            get
            {
                if (m_ListenerPort == -1) m_ListenerPort = 4055;
                return m_ListenerPort;
            }
            set
            {
                m_ListenerPort = value;
            }
        }

        #region "Необходимые установки подключения"

        public static int WebsocketPort
        {
            get
            {
                return m_websocketPort;
            }
            set
            {
                m_websocketPort = value;
            }
        }

        /// <summary>
        /// Сертификат, необходимый при использовании соединения TLS
        /// </summary>
        public static X509Certificate Certificate { get; set; }
        #endregion
        /// <summary>
        /// Инициализирует дилегатами подключения к объекту вэб-сервера.
        /// Должен быть вызыван внутри единственного потока
        /// </summary>
        /// <param name="handlersTable">Таблица зарегистрированных обрабатываемых страниц</param>
        public static void Init(IList<Tuple<Regex, WebRequestHandler>> handlersTable, bool useTLS = false, bool useWebsocket = false)
        {
            // The table is kept by reference and stored before the engine is touched, so it stays
            // set even if the engine setup below throws. Later changes to the caller's list are
            // seen during dispatch.
            m_HandlersTable = handlersTable;

            // Any failure here is only traced and not rethrown. m_Initialized then stays false, so
            // check IsInitialized rather than waiting for an exception.
            try
            {
                //Обеспечиваем существование объекта-источника событий
                WSEngine.WebServerEngine.Init();
                //Удаляем обработчики установленные по умолчанию
                WSEngine.WebServerEngine.WS.CleanupEvents();
                //Подключаем нашы обработчики
                WSEngine.WebServerEngine.WS.OnRequestMulti += m_RequestInvoker;
                WSEngine.WebServerEngine.WS.OnConnectRemoteEP += m_ConnectionFilterInvoker;
                WSEngine.WebServerEngine.WS.WebsocketOnMessage = m_WebsocketMessageInvoker;
                // Certificate is copied to the engine only here, so assign Certificate before
                // calling Init. An assignment made afterwards does not reach the engine.
                WSEngine.WebServerEngine.WS.Certificate = Certificate;
                WSEngine.WebServerEngine.WS.UseTls = useTLS;
                WSEngine.WebServerEngine.WS.UseWebsocket = useWebsocket;
                // Set last, so it becomes true only when every step above has succeeded.
                m_Initialized = true;
            }
            catch (Exception Ex)
            {
                log.TraceInformation(Ex.ToString());
            }
        }

        /// <summary>
        /// Стартует вэб-сервер
        /// </summary>
        public static void Start()
        {
            try
            {
                // Reading ListenerPort applies the 4055 default when no port was set.
                int port = ListenerPort;
                // Zero means the server is switched off. Start returns quietly and nothing is
                // logged.
                if (port == 0)
                {
                    return;
                }
                // Listens on all local interfaces.
                WSEngine.WebServerEngine.WS.Start(IPAddress.Any, port, m_websocketPort);
            }
            catch (Exception Ex)
            {
                // Start failures are traced, not rethrown. Check IsStarted to learn whether the
                // server is running.
                log.TraceInformation(Ex.ToString());
            }
        }

        /// <summary>
        /// Останавливает вэб-сервер
        /// </summary>
        public static void Stop()
        {
            try
            {
                WSEngine.WebServerEngine.WS.Stop();
            }
            catch (Exception Ex)
            {
                log.TraceInformation(Ex.ToString());
            }
        }

        static bool WS_OnFilter(IPEndPoint remoteep)
        {
            //return false - разрешить подключение, true - запрет
            return false;
        }

        /// <summary>
        /// Handlers are tried in table order and the first matching pattern wins, so put specific
        /// patterns before broad ones. IsMatch is not anchored: "api" also matches "myapi/x" unless
        /// the pattern uses ^ and $.
        /// </summary>
        static string WS_OnRequest(WSEngine.WebRequestParam wrparam)
        {
            //Локальное имя страницы
            string page = wrparam.page;

            //Поиск по таблице команд
            //В таблице команд хранится регулярное выражение по которому описана команда
            //и делегат, обьявленный по типу WebRequestHandler
            foreach (var currentEntry in m_HandlersTable)
            {
                Regex regexFilter = currentEntry.Item1;

                if (regexFilter.IsMatch(page))
                {
                    //делегат для make_html имеет входные параметры
                    //(WebRequestParam param)
                    return currentEntry.Item2(wrparam);
                }
            }
            //в случае не найдена команда возвращаем http_500InternalError
            return TcpConnection.http_500InternalError;
        }

        static void WS_OnWebsocketMessage(Object obj, string message, CWebSockConnection conn)
        {
        }
    }
}
