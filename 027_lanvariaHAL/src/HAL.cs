using System;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
namespace lanvaria.HAL
{
    public interface IHALServer
    {

        ///////////////////////////////////////////////////////////////////////////////////
        //// Общие функции
        ///////////////////////////////////////////////////////////////////////////////////

        // Хартбит от системы
        bool IsPingTimeout { get; }
        /// <summary>
        /// Ping and IsPingTimeout form the heartbeat pair: Ping resets the watch, and IsPingTimeout
        /// reports when pings have stopped arriving.
        /// </summary>
        void Ping();

        void Exit();
        bool IsStarted { get; }


        ///////////////////////////////////////////////////////////////////////////////////
        //// Обработчики событий
        ///////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Запрос регистрации клиента
        /// </summary>
        event LoginHandler Login;

        /// <summary>
        /// Отключение клиента
        /// </summary>
        event LogoffHandlerInt Logoff;

        /// <summary>
        /// Отключение клиента с передачей параметра
        /// </summary>
        event Logoff2HandlerInt Logoff2;

        /// <summary>
        /// Запрос выполнения команды
        /// </summary>
        event ActionHandler Action;
        event ActionParamHandler ActionParam;
        event ActionParamHandler TestAction;
        event FaxActionHandler FaxAction;

        /// <summary>
        /// чтение записи из профиля
        /// </summary>
        event ReadProfileHandler ReadProfile;

        /// <summary>
        /// Запись в профиль
        /// </summary>
        event WriteProfileHandler WriteDB;

        /// <summary>
        /// Обработчик запроса локального ключа
        /// </summary>
        event GetLocalStringHandler GetLocalString;

        /// <summary>
        /// Отлов исключений нижнего уровня
        /// </summary>
        event ExceptionCatchedHandler ExceptionCatched;

        /// <summary>
        /// Проброс системных событий сервиса (прослушка)
        /// </summary>
        event SystemEventHandler SystemEvent;

        /// <summary>
        /// Детектирование удаленного оборудования (Internet)
        /// </summary>
        event StreamDetectHandler StreamDetect;

        /// <summary>
        /// Потеря удаленного оборудования (Internet)
        /// </summary>
        event StreamLostHandler StreamLost;

        /// <summary>
        /// Запрос на установку входящего соединения (Internet)
        /// </summary>
        event StreamIncomingCallHandler StreamIncomingCall;

        /// <summary>
        /// Запрос на подписку (SIP SUBSCRIBE)
        /// </summary>
        event StreamSubscribeEventHandler StreamSubscribe;

        /// <summary>
        /// Запрос на подписку (SIP SUBSCRIBE / UDP с TCP)
        /// </summary>
        event StreamSubscribeEventHandler StreamSubscribeReply;

        /// <summary>
        /// Запрос о состоянии подписки (SIP NOTIFY)
        /// </summary>
        event StreamSubscribeEventHandler StreamNotify;

        /// <summary>
        /// Запрос о состоянии подписки (SIP NOTIFY / UDP с TCP)
        /// </summary>
        event StreamSubscribeEventHandler StreamNotifyReply;

        /// <summary>
        /// Обработчик событий конференц-связи
        /// </summary>
        event ConferenceEventHandlerInt ConferenceEvent;


        /// <summary>
        /// Обработчики для передачи данных
        /// </summary>
        event DataIncomeEventHandler DataIncome;
        event DataNextEventHandler DataNext;
        event DataAbortedEventHandler DataAborted;

        /// <summary>
        /// Обработчик ошибок при логине на транках
        /// </summary>
        event TransportErrorEventHandler TransportError;

        /// <summary>
        /// Освобождение делегатов
        /// </summary>
        void CleanupEvents();

        /// <summary>
        /// Установка привязки к ядру процессора (следует выполнить после запуска сервиса)
        /// </summary>
        void SetThreadAffinity();


        ///////////////////////////////////////////////////////////////////////////////////
        //// Работа с задачами HAL
        ///////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Id сервиса
        /// </summary>
        nuint Id { get; }

        /// <summary>
        /// Выключить CTI для всех устройств
        /// </summary>
        void StopCTI();

        /// <summary>
        /// Перезапустить CTI для всех устройств
        /// </summary>
        void RestartCTI();


        ///////////////////////////////////////////////////////////////////////////////////
        //// Работа с сервисом HAL
        ///////////////////////////////////////////////////////////////////////////////////
        string PrintMemoryMap();

        /// <summary>
        /// Запуск сервиса c указанием строки для запуска транков
        /// <param name="ipconfig">произвольная строка для инициализации (memoryMap)</param>
        /// </summary>
        void StartService(string ipconfig, string settingsconfig);

        /// <summary>
        /// This overload adds srvMagic before the two configuration strings that the shorter
        /// overload also takes.
        /// </summary>
        void StartService(int srvMagic, string ipconfig, string settingsconfig);
        void StopService();


        ///////////////////////////////////////////////////////////////////////////////////
        //// Работа с сервисом AVAYA TSP
        ///////////////////////////////////////////////////////////////////////////////////
        void BeginWork();
        void EndWork();

        /// <summary>
        /// Описания каналов
        /// </summary>
        ChannelDescription[] GetChannelDescription();


        ///////////////////////////////////////////////////////////////////////////////////
        //// Конфигурирование
        ///////////////////////////////////////////////////////////////////////////////////
        string SetConfiguration(string config);
        string GetConfiguration();



        /// <summary>
        /// Работа в транках с конфигурацией распознавания номера
        /// </summary>
        void SetMapConfig(string config);

        string UpdateMapConfig(string config);

        string GetMapConfig();

        /// <summary>
        /// Запуск канала
        /// </summary>
        /// <param name="channel">Номер канала</param>
        void StartChannel(HALChannelId channel, string name);

        /// <summary>
        /// Остановка канала
        /// </summary>
        /// <param name="channel">Номер канала</param>
        void StopChannel(HALChannelId channel);

        /// <summary>
        /// Получить параметры кодеков
        /// </summary>
        /// <returns></returns>
        HALCodecInfo[] GetCodecs();


        ///////////////////////////////////////////////////////////////////////////////////
        //// Управление каналами
        ///////////////////////////////////////////////////////////////////////////////////

        void StartTest(HALChannelId channel);
        void StopTest(HALChannelId channel);


        ///////////////////////////////////////////////////////////////////////////////////
        //// Функции драйверов
        ///////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Проверка драйверов
        /// </summary>
        void TestDriver();

        void CheckChannels(string[] keys, string[] values);

        /// <summary>
        /// Информация о канале по его Point  Id
        /// </summary>
        /// <param name="pointId"></param>
        /// <param name="cd"></param>
        /// <returns>true - если такой есть, иначе - false</returns>
        bool GetChannelDescription(nuint pointId, ref ChannelDescription cd);

        /// <summary>
        /// Соединение каналов и реконфигурирование уже установленного соединения
        /// </summary>
        /// <param name="call"></param>
        /// <param name="channels"></param>
        /// <returns></returns>
        int ConnectChannels(HALChannelId[] channels);
        /// <summary>
        /// call is the value that ConnectChannels returned for the connection being reconfigured.
        /// </summary>
        void ReconnectChannels(int call, HALChannelId[] channels);

        /// <summary>
        /// Получение DTMF для форварда DTMF
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        string GetDTMFData(HALChannelId channel);

        /// <summary>
        /// вернуть свойства канала
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        ChannelType GetChannelType(HALChannelId channel);

        /// <summary>
        /// Информация о том, является ли канал E1/Internet
        /// <returns> true - если E1/Internet, иначе false</returns>
        /// </summary>
        bool IsE1Channel(HALChannelId channel);

        /// <summary>
        /// Является ли канал E1/Internet
        /// <param name="channel"></param>
        /// <param name="mode"> true - если канал является E1, иначе false</param>
        /// <returns></returns>
        bool IsE1Channel(HALChannelId channel, out bool mode);

        /// <summary>
        /// возвращает true, если транк E1 и в режиме ISDN, как для АТС
        /// false, если транк - IP или E1 в режиме TE
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        bool GetE1ChannelMode(HALChannelId channel);

        /// <summary>
        /// Получить состояние синхронизации для канала
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        bool IsSynchronized(HALChannelId channel);

        /// <summary>
        /// Получить состояние трубки
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        bool IsHookUp(HALChannelId channel);

        /// <summary>
        /// Получить номер вызывающего абонента
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        string GetCallerId(HALChannelId channel);

        /// <summary>
        /// Получить идентификатор пользователя E1
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        string GetE1UserId(HALChannelId channel);

        /// <summary>
        /// Сбросить канал (сброс состаяния ошибки)
        /// </summary>
        /// <param name="channel"></param>
        void ResetChannel(HALChannelId channel);

        /// <summary>
        /// Выполнить флеш
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="duration"></param>
        void Flash(HALChannelId channel, uint duration);

        /// <summary>
        /// HookDown selects whether the channel is also put on hook as part of the abort.
        /// </summary>
        void Abort(HALChannelId channel, bool HookDown);


        /// <summary>
        /// Выполнить HookUp
        /// </summary>
        /// <param name="channel"></param>
        void HookUp(HALChannelId channel);

        /// <summary>
        /// Выполнить HookDown
        /// </summary>
        /// <param name="channel"></param>
        void HookDown(HALChannelId channel);

        /// <summary>
        /// Выполнить запись файла
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="filePath"></param>
        void StartRecToFile(HALChannelId channel, string filePath);

        /// <summary>
        /// Закончить запись файла
        /// </summary>
        /// <param name="channel"></param>
        void StopRecFile(HALChannelId channel);

        /// <summary>
        /// Выполнить воспроизведение файла
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="filePath"></param>
        void StartPlayFromFile(HALChannelId channel, string filePath);
        /// <summary>
        /// mode selects how the file is played. The overload without it uses the default behavior.
        /// </summary>
        void StartPlayFromFile(HALChannelId channel, string filePath, FilePlayMode mode);

        /// <summary>
        /// files are given as an array, in the order they are to be played.
        /// </summary>
        void StartPlayFromFiles(HALChannelId channel, string[] files);

        /// <summary>
        /// Закончить воспроизведение файла
        /// </summary>
        /// <param name="channel"></param>
        void StopPlayFile(HALChannelId channel);

        /// <summary>
        /// Выполнить запись без реальной интеграции
        /// </summary>
        /// <param name="channel"></param>
        void StartRecSilence(HALChannelId channel);

        /// <summary>
        /// Закончить запись без реальной интеграции
        /// </summary>
        /// <param name="channel"></param>
        void StopRecSilence(HALChannelId channel);

        void PlayQueueInfo(HALChannelId channel, string[] files);

        /// <summary>
        /// выполнить инициализацию детектора голосовой активности (при наличии)
        /// </summary>
        void InitVADDetector(HALChannelId channel, string dparam);

        /// <summary>
        /// запуск детектора голосовой активности для канала
        /// </summary>
        void StartVADDetector(HALChannelId channel, string dparam);

        void StopVADDetector(HALChannelId channel);

        /// <summary>
        /// Выполнить набор номера
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="number"></param>
        void Dial(HALChannelId channel, string number, bool tone);

        /// <summary>
        /// Выполнить набор номера с учетом CallerId (для TRUNK)
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="number"></param>
        void Dial(HALChannelId channel, string number, string callerId, bool tone);

        /// <summary>
        /// Выполнить генерацию конкретного сигнала
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="signalType"></param>
        void GenerateSignal(HALChannelId channel, ChannelSignal signalType);

        void Ring(HALChannelId channel);

        /// <summary>
        /// Выполнить микширование/конвертацию файлов
        /// </summary>
        /// <param name="target"></param>
        /// <param name="sources"></param>
        bool MixFiles(string target, string[] sources);
        /// <summary>
        /// The shorter MixFiles overload omits the mode and codec. The longest overload adds align
        /// on top of them.
        /// </summary>
        bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec);
        bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec, bool align);

        bool JoinFiles(string target, string file1, string file2);
        /// <summary>
        /// Without a target, the result is written back in place rather than to a new file.
        /// </summary>
        bool JoinFiles(string file1, string file2);//in-place

        bool JoinFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec);


        /// <summary>
        /// Определить длительность в мс. голосов с файлов sources выдать в avms, bvms
        /// <param name="sources">файлы с двумя голосами</param>
        /// <param name="avms">длительность первого голоса в мс.</param>
        /// <param name="bvms">вторгого голоса в мс.</param>
        /// </summary>
        bool ComputeVoices(string[] sources, out int avms, out int bvms);
        bool CreateVoiceMap(string[] sources, string target);

        /// <summary>
        /// amap and bmap are passed by ref and may be replaced, with alen and blen receiving the
        /// length of each map.
        /// </summary>
        bool CreateVoiceMap(string[] sources, ref byte[] amap, ref byte[] bmap, ref int alen, ref int blen);


        /// <summary>
        /// Выполнить соединение
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="number"></param>
        /// <param name="callerId"></param>
        /// <param name="callerName"></param>
        void IP_MakeCall(HALChannelId channel, string number, string callerId, string callerName);
        void IP_IntercomCall(HALChannelId channel, string number, string callerId, string callerName);

        /// <summary>
        /// Выполнить соединение с полным пакетом заголовков (NULL-terminated string set of custom headers)
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="number"></param>
        /// <param name="callerId"></param>
        /// <param name="callerName"></param>
        /// <param name="headers"></param>
        void IP_MakeCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers);
        void IP_IntercomCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers);


        /// <summary>
        /// replace_to names a second channel whose call the transfer targets, in addition to the
        /// destination number.
        /// </summary>
        void IP_ReferTo(HALChannelId channel, string number, HALChannelId replace_to);


        /// <summary>
        /// Перевод в холд
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="hold"></param>
        void IP_Hold(HALChannelId channel, bool hold);


        /// <summary>
        /// Дополнительная информация о регистрация по REGISTER. Разбор и отсылка
        /// </summary>
        /// <param name="xml"></param>
        void IP_UpdateRegistrar(string xml);

        /// <summary>
        /// A dynamic trunk is tied to the stream given by streamId. Each trunk allocated here is
        /// released with IP_FreeDynamicTrunk.
        /// </summary>
        HALChannelId IP_AllocateDynamicTrunk(Guid streamId);

        void IP_FreeDynamicTrunk(HALChannelId channel);


        void IP_SendDtmf(HALChannelId channel, char tone);

        void IP_AnswerCall(HALChannelId channel);
        void IP_AnswerCallEx(HALChannelId channel, String[] headers);

        string IP_GetCustomHeader(HALChannelId channel, string header_name);

        void IP_BackringCall(HALChannelId channel);
        void IP_BackringCallEx(HALChannelId channel, String[] headers);
        void IP_ProgressCall(HALChannelId channel);
        void IP_ProgressCallEx(HALChannelId channel, String[] headers);

        void IP_DisconnectCall(HALChannelId channel);
        /// <summary>
        /// code, reason and headers are the parts that the plain IP_DisconnectCall leaves to
        /// defaults.
        /// </summary>
        void IP_DisconnectCallEx(HALChannelId channel, ushort code, String reason, String[] headers);

        /// <summary>
        /// code3xx is the redirect response code, and expires applies to contact_uri.
        /// </summary>
        void IP_RedirectCall(HALChannelId channel, ushort code3xx, string contact_uri, int expires);
        void IP_RedirectCallEx(HALChannelId channel, ushort code3xx, string contact_uri, int expires, String[] headers);


        string IP_GetCallId(HALChannelId channel);
        /// <summary>
        /// Получить состояние транка
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        IP_TrunkState IP_GetTrunkState(HALChannelId channel);

        /// <summary>
        /// Выполнить регистрацию стрима SIP (по хосту)
        /// </summary>
        /// <param name="channel"></param>
        void IP_RegStream(HALChannelId channel);

        /// <summary>
        /// Выполнить регистрацию стрима SIP (по хосту)
        /// </summary>
        /// <param name="streamGuid"></param>
        void IP_RegStream(Guid streamGuid);

        /// <summary>
        /// With autounreg set, unregistering is done automatically instead of needing an explicit
        /// IP_UnregisterStream.
        /// </summary>
        void IP_RegisterStream(Guid streamGuid, string login, string pswd, bool autounreg);
        void IP_UnregisterStream(Guid streamGuid);

        void IP_SendSubscribe(Guid streamGuid, SubscribeInfo info);
        void IP_SendNotify(Guid streamGuid, SubscribeInfo info);

        /// <summary>
        /// callId identifies which subscription on the stream is removed.
        /// </summary>
        void IP_DestroySubscribe(Guid streamGuid, string callId);

        /// <summary>
        /// Отправить сообщение пользователю, сидящему с устройства
        /// </summary>
        /// <param name="channel">Id транка</param>
        /// <param name="messageText">текст, обрезается до 65535</param>
        void IP_SendTextMessageToTrunk(HALChannelId channel, string messageText);

        /// <summary>
        /// Отправить служебное сообщение на стрим
        /// </summary>
        /// <param name="streamId">Идентификатор стрима</param>
        /// <param name="callerid">текущий аккаунт</param>
        /// <param name="callername">текущий аккаунт</param>
        /// <param name="contenttype">тип сообщения (текст/джсон)</param>
        /// <param name="messageText">текст, обрезается до 65535</param>
        void IP_SendTextMessageToStream(Guid streamId, String callerid, String callername, String contenttype, string messageText);

        /// <summary>
        /// Получить IPv4 адрес стрима (хоста) для формирования подсети
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        UInt32 GetStreamRemoteAddress(Guid streamId);

        /// <summary>
        /// Защита. Бан указанного адреса на транках
        /// </summary>
        /// <param name="address"></param>
        void IP_BanAddress(IPAddress address);

        /// <summary>
        /// Защита. Бан указанного адреса на транках
        /// </summary>
        /// <param name="address"></param>
        void IP_BanAddress(IPAddress address, bool ban);

        /// <summary>
        /// This overload takes the address as text instead of an IPAddress and otherwise matches
        /// the IPAddress overload with ban.
        /// </summary>
        void IP_BanAddress(string address, bool ban);

        /// <summary>
        /// Готов ли канал к работе с факсом
        /// </summary>
        /// <param name="channel"> Id канала </param>
        /// <returns></returns>
        bool IsReadyForFax(HALChannelId channel);

        /// <summary>
        /// Получить возможности транка по выполнению факсимильной передачи
        /// </summary>
        /// <param name="caps"></param>
        void GetFaxCapabilities(HALChannelId channel, ref FaxCapabilities caps);

        /// <summary>
        /// Выполнить запуск факсимильного приема
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="fileName"></param>
        void StartFaxReceiver(HALChannelId channel, string fileName);


        /// <summary>
        /// закончить факсимильный прием
        /// </summary>
        void StopFaxReceiver(HALChannelId channel);

        /// <summary>
        /// Выполнить запуск факсимильной передачи
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="fileNames"></param>
        void StartFaxTransmitter(HALChannelId channel, string[] fileNames);

        /// <summary>
        /// закончить факсимильную передачу
        /// </summary>
        void StopFaxTransmitter(HALChannelId channel);

        /// <summary>
        /// проверить наличие функций обработки факсов у канала
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        bool HasFax(HALChannelId channel);

        /// <summary>
        /// Создать сессию саммирования
        /// </summary>
        /// <returns></returns>
        nuint ConfCreateSession();

        /// <summary>
        /// Удалить сессию
        /// </summary>
        /// <param name="hSession"></param>
        void ConfDestroySession(nuint hSession);


        /// <summary>
        /// active switches the whole session on or off, as opposed to per-channel activity set by
        /// ConfChannelSetActive.
        /// </summary>
        void ConfSetSessionMode(nuint hSession, bool active);
        void ConfStartPlayFile(nuint hSession, string fileName, bool loop, ConfPlayMode playMode);
        /// <summary>
        /// Same as ConfStartPlayFile plus volumedivider, which scales the playback volume down.
        /// </summary>
        void ConfStartPlayFile2(nuint hSession, string fileName, bool loop, ConfPlayMode playMode, int volumedivider);
        void ConfStopPlayFile(nuint hSession);

        void ConfStartRecToFile(nuint hSession, string fileName);
        void ConfStopRecToFile(nuint hSession);


        /// <summary>
        /// Добавить канал в сессию саммирования
        /// </summary>
        /// <param name="hSession"></param>
        /// <param name="channel"></param>
        /// <param name="active"></param>
        void ConfAddChannel(nuint hSession, HALChannelId channel, bool active);
        /// <summary>
        /// ConfMode gives finer control than the bool active of the other overload.
        /// </summary>
        void ConfAddChannel(nuint hSession, HALChannelId channel, ConfMode mode);

        /// <summary>
        /// Удалить канал из сессии саммирования
        /// </summary>
        /// <param name="hSession"></param>
        /// <param name="channel"></param>
        void ConfDeleteChannel(nuint hSession, HALChannelId channel);


        /// <summary>
        /// Управление активностью (вход в эфир)
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="active"></param>
        void ConfChannelSetActive(HALChannelId channel, bool active);
        /// <summary>
        /// The overloads with an hSession address a specific session. The ones without it identify
        /// the participant by channel alone.
        /// </summary>
        void ConfChannelSetActive(nuint hSession, HALChannelId channel, bool active);

        /// <summary>
        /// Связь/Разрыв связи между двумя участниками
        /// </summary>
        /// <param name="listener">Слушатель</param>
        /// <param name="source">Источник</param>
        /// <param name="link">Флаг связи/разрыва связи</param>
        void ConfChannelSetLink(HALChannelId listener, HALChannelId source, bool link);
        void ConfChannelSetLink(nuint hSession, HALChannelId listener, HALChannelId source, bool link);

        /// <summary>
        /// Returns the current state of the link set by ConfChannelSetLink for the same listener
        /// and source.
        /// </summary>
        bool ConfChannelGetLink(HALChannelId listener, HALChannelId source);
        bool ConfChannelGetLink(nuint hSession, HALChannelId listener, HALChannelId source);


        /// <summary>
        /// Воспроизведение файла для канала
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="fileName"></param>
        void ConfChannelStartPlayFile(HALChannelId channel, string fileName, bool loop);
        void ConfChannelStartPlayFile(nuint hSession, HALChannelId channel, string fileName, bool loop);

        void ConfChannelStartPlayFileMode(HALChannelId channel, string fileName, bool loop, ConfPlayMode playMode);
        void ConfChannelStartPlayFileMode(nuint hSession, HALChannelId channel, string fileName, bool loop, ConfPlayMode playMode);

        void ConfChannelStopPlayFile(HALChannelId channel);
        void ConfChannelStopPlayFile(nuint hSession, HALChannelId channel);

        void SEInit();
        void SEFree();
        void SERun(string g, byte[] b1, byte[] b2, byte[] b3, string g2, string g3);
    }//interface

    /// <summary>
    /// Every member has an explicit int value, so the numbers stay fixed if members are reordered.
    /// </summary>
    public enum LogoffReason : int
    {
        // Выключение сервера
        None = 0,
        /// <summary>
        /// Each comment in this enum sits above the member that follows it.
        /// </summary>
        ServerShutdown = 1,
        // Отключение клиента
        ClientLogoff = 2,
        // Отключение по внутренней ошибке клиента
        ClientError = 3,
        // Отключение по внутренней ошибке сервера
        ServerError = 4,
        // Закрытие канала
        ChannelClosed = 5
    }
    /// <summary>
    /// Состояния транка
    /// </summary>
    public enum IP_TrunkState
    {
        /// <summary>
        /// Бездействие
        /// </summary>
        Idle,
        /// <summary>
        /// Вызов
        /// </summary>
        Calling,
        /// <summary>
        /// Выполняется соединение
        /// </summary>
        InProgress,
        /// <summary>
        /// Вызываемый телефон звонит
        /// </summary>
        Ringing,
        /// <summary>
        /// Входящий вызов
        /// </summary>
        IncomingCall,
        /// <summary>
        /// Ответ абонента
        /// </summary>
        Answering,
        /// <summary>
        /// Установлен вызов
        /// </summary>
        InCall,
        /// <summary>
        /// Нет связи
        /// </summary>
        NotAvailable
    };//enum

    /// <summary>
    /// Сообщение резутьтата выполнения команды
    /// </summary>
    public enum Result : int
    {
        Success,
        AlreadyExist,

        // Попытка дублированного запуска, когда команда уже работает
        ServiceAlreadyStarted,		// сервис уже запущен
        ChannelAlreadyCommutated,	// попытка коммутации соединения, когда уже есть коммутация
        CommandAlreadyStarted,
        SelectDevice,
        /// <summary>
        /// MaxCode is an alias of SelectDevice (5), the highest non-error code, and not a separate
        /// result. A new non-error code added after SelectDevice must also move MaxCode to stay the
        /// upper bound.
        /// </summary>
        MaxCode = SelectDevice,

        // Ошибки
        ErrorBase = 0x100,

        /// <summary>
        /// Counting up from ErrorBase gives ErrServiceNotStarted = 0x101 through ErrNotSupported =
        /// 0x10A.
        /// </summary>
        ErrServiceNotStarted,		// сервис не запущен
        ErrBadParameters,			// Недопустимые параметры
        ErrorIO,						// Общая внутренняя ошибка
        ErrTimeOut,					// Таймаут
        ErrDeviceNotFound,
        ErrChannelBadHandle,		// Неверный идентификатор канала
        ErrFileNotFound,			// Файл не найден
        ErrServiceStopped,			// Сервис остановлен
        ErrSmallBuffer,				// Нехватает буфера для передачи данных
        ErrNotSupported,			// Команда не поддерживается
        /// <summary>
        /// The explicit 0x10B equals what counting would already give after ErrNotSupported
        /// (0x10A). Adding a member between them makes two names share 0x10B.
        /// </summary>
        ErrorNet = 0x10B,			// Ошибка сети

        /// <summary>
        /// Counting continues from 0x10B, so ErrBadCommand = 0x10C and ErrVersionMissmatch = 0x115.
        /// </summary>
        ErrBadCommand,				// Неверная команда
        ErrChannelNotReady,		// Канал не готов для выполнения операции
        ErrChannelDstBusy,		// Ошибка при занятом канале
        ErrChannelSrcBusy,		// Ошибка при занятом канале
        ErrChannel,					// Ошибка по каналу в общем виде
        ErrDevice,					// ошибка со стороны библиотеки
        ErrInternal,				// ошибка, неустранимая внутри системы
        ErrAccessDenied,
        ErrRequiredKeyNotDefined,
        ErrVersionMissmatch,
        /// <summary>
        /// MaxError (0x116) is one past the last error code and is meant as a bound, not a real
        /// result.
        /// </summary>
        MaxError
    };

    /// <summary>
    ///  сообщения в обработчике пользовательских событий
    /// </summary>
    internal enum SubscribeEvent
    {
        Subscribe,
        Notify,
        SubscribeReply,
        NotifyReply
    };

    /// <summary>
    /// Содержимое SIP
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode, Pack = 8)]
    public struct SUBSCRIBE_INFO
    {
        /// <summary>
        /// ByValTStr with SizeConst = 256 puts a fixed 256-character buffer inline, which is 512
        /// bytes in Unicode. Longer strings are cut to 255 characters plus the terminator when
        /// marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szCallId;

        /// <summary>
        /// dwExpires and dwMinExpires are 32-bit signed values placed straight after the fixed-size
        /// szCallId buffer.
        /// </summary>
        public Int32 dwExpires;

        public Int32 dwMinExpires;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szToURI;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szFromURI;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szAccept;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szAcceptEncoding;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szAcceptLanguage;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szAlertInfo;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szRetryAfter;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szEvent;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szAllowEvents;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szSubscriptionState;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szContentDisposition;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szContentEncoding;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szContentLanguage;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szContentType;

        /// <summary>
        /// pContent is a raw pointer, and its size changes with the process bitness (4 or 8 bytes).
        /// Together with Pack = 8, this means the struct size differs between 32-bit and 64-bit
        /// processes.
        /// </summary>
        public IntPtr pContent;

        /// <summary>
        /// dwContentSize and dwContentLength are separate fields with no conversion between them
        /// here. Each must be set on its own.
        /// </summary>
        public Int32 dwContentSize;

        public Int32 dwContentLength;

        public Int32 dwResponseCode;

        /// <summary>
        /// szResponseText has the same 255-character limit as the other fixed string fields.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szResponseText;
    };

    /// <summary>
    /// The bool result is the handler's verdict on the login request for the given point.
    /// </summary>
    public delegate bool LoginHandler(PointInfo point);
    public delegate void VideoFrameReadyHandler(Bitmap hBitmap);
    /// <summary>
    /// LogoffHandler/LogoffHandlerInt and Logoff2Handler/Logoff2HandlerInt have identical
    /// signatures but are distinct delegate types. The events here use only the Int variants, and
    /// one type cannot be assigned to the other without wrapping.
    /// </summary>
    public delegate void LogoffHandler(nuint pointId);
    public delegate void LogoffHandlerInt(nuint pointId);
    public delegate void Logoff2Handler(nuint pointId, LogoffReason reason);
    public delegate void Logoff2HandlerInt(nuint pointId, LogoffReason reason);
    public delegate void VideoEventHandler();
    public delegate void PhoneEventHandler(bool hookUp, bool ringing);
    public delegate void PhoneLostHandler();
    public delegate void PhoneConnectHandler(string deviceName);
    public delegate int PhoneBusyHandler();
    public delegate string ReadProfileHandler(string key);
    public delegate void WriteProfileHandler(string key, string value);
    public delegate void RegSuccessHandler();
    public delegate void RegFailedHandler();

    /// <summary>
    /// info is passed by ref, so a handler can change the subscription data that the raising code
    /// then sees.
    /// </summary>
    public delegate void StreamSubscribeEventHandler(Guid streamGuid, ref SubscribeInfo info);
    /// <summary>
    /// registeredCount arrives with both the detect and the lost notifications, so a subscriber can
    /// follow the count without keeping its own tally.
    /// </summary>
    public delegate void StreamDetectHandler(Guid streamGuid, HALChannelId[] points, string uri, int registeredCount);
    /// <summary>
    /// The bool return and the ref receiverTrunk together carry the handler's answer to an incoming
    /// call. A handler that wants to pick the trunk writes it into receiverTrunk.
    /// </summary>
    public delegate bool StreamIncomingCallHandler(Guid streamGuid, String callerId, String calledId, string uri, ref HALChannelId receiverTrunk);
    public delegate void StreamLostHandler(Guid streamGuid, ushort reasonCode, string reasonText, string uri, int registeredCount);

    public delegate void SystemEventHandler(String key, String value);

    /// <summary>
    /// Values are implicit, 0 (Address) through 3 (Password). A new error kind added in the middle
    /// renumbers the ones after it.
    /// </summary>
    public enum TransportError
    {
        Address, //транку не удается определить адрес Proxy для отправки запросов (DNS отсутствует либо недоступен)
        User,	//ошибка в имени пользователя
        Domain, //ошибка в имени домена
        Password //ошибка в пароле
    }


    /// <summary>
    /// The handler gets the address, port, user and domain of the failed login, plus which part
    /// failed.
    /// </summary>
    public delegate void TransportErrorEventHandler(IPAddress addr, ushort port, string user, string domain, TransportError errorType);

}
