namespace Lanvaria.WebServerLibrary.Tcp
{
    /// <summary>
    /// Набор значений, описывающий последний результат соединения с удаленным клиентом
    /// </summary>
    public enum EHttpConnectionResult
    {
        /// <summary>
        /// Нет ошибки (последняя операция была выполнено успешно)
        /// </summary>
        Success = 0,

        /// <summary>
        /// Обнаружен обрыв соединения
        /// </summary>
        Aborted = 10,

        /// <summary>
        /// Невозможно определить IP адрес по домену
        /// </summary>
        ResolveDomainError = 11,

        /// <summary>
        /// Время ожидания определения IP адреса по домену вышло
        /// </summary>
        ResolveDomainTimeout = 12,

        /// <summary>
        /// Время ожидания соединения с удаленным клиентом вышло
        /// </summary>
        SockConnectTimeout = 14,

        /// <summary>
        /// Ошибка соединения с удаленным клиентом
        /// </summary>
        SockConnectError = 15,

        /// <summary>
        /// Время ожидания отправки данных удаленному клиенту вышло
        /// </summary>
        SendTimeout = 21,

        /// <summary>
        /// Ошибка отправки данных удаленному клиенту
        /// </summary>
        SendError = 22,

        /// <summary>
        /// Время ожидания получения данных от удаленного клиента вышло
        /// </summary>
        ReceiveTimeout = 23,

        /// <summary>
        /// Ошибка получения данных от удаленного клиента
        /// </summary>
        ReceiveError = 24,

        /// <summary>
        /// Закрытие сокета удаленным клиентом
        /// </summary>
        SockWasClosed = 25,

        /// <summary>
        /// Ошибка соединения с удаленным фрейм сервером. Полезно использовать при наследовании для определения ошибок соединения с сервером на прикладном уровне.
        /// </summary>
        HostConnectionError = 26,

        /// <summary>
        /// Ошибка соединения с прокси-сервером
        /// </summary>
        ProxyConnectionError = 31,

        /// <summary>
        /// Ошибка авторизации на прокси-сервере
        /// </summary>
        ProxyAuthError = 32,

        /// <summary>
        /// Время ожидания данных от прокси-сервера вышло
        /// </summary>
        ProxySendTimeout = 33,

        /// <summary>
        /// Ошибка отправки данных прокси-серверу
        /// </summary>
        ProxySendError = 34,

        /// <summary>
        /// Время ожидания получения данных от прокси-сервера вышло
        /// </summary>
        ProxyReceiveTimeout = 35,

        /// <summary>
        /// Ошибка получения данных от прокси-сервера
        /// </summary>
        ProxyReceiveError = 36,

        /// <summary>
        /// Прокси-сервер не соответствует формату SOCKS5
        /// </summary>
        ProxySocks_NonSocks5 = 40,

        /// <summary>
        /// Прокси-сервер не поддерживает необходимый механизм безопасности
        /// </summary>
        ProxySocks_NotSupportMethods = 41,
        /// <summary>
        /// SOCKS5 reply errors take codes 42 to 50. Keep new codes inside their group (10s connect,
        /// 20s transfer, 30s proxy, 40s SOCKS, 100s host) so the ranges stay distinct.
        /// </summary>
        ProxySocks5_ErrorProxy = 42,
        ProxySocks5_ErrorRulesRestricted = 43,
        ProxySocks5_ErrorNetNotAvailable = 44,
        ProxySocks5_ErrorHostNotAvailable = 45,
        ProxySocks5_ErrorConnectionRestricted = 46,
        ProxySocks5_ErrorTTLTimeout = 47,
        ProxySocks5_ErrorCommandNotAvailable = 48,
        ProxySocks5_ErrorAddressTypeNotAvailable = 49,
        /// <summary>
        /// Catch-all for SOCKS5 errors not listed above.
        /// </summary>
        ProxySocks5_ErrorOther = 50,

        /// <summary>
        /// Ошибка в header или payload полученных данных (не завершился и не выполнился) 
        /// </summary>
        HostResponseError = 101,

        /// <summary>
        /// Ошибка в formed статусе после выполнения query или  request
        /// </summary>
        HostContentError = 102

    }
}
