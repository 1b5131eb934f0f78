using System;

namespace lanvaria.HAL.SipClient
{
    /// <summary>
    /// Callbacks handed to the SIP engine. Every delegate stored here must stay referenced for as
    /// long as the engine may call it, or the garbage collector can collect it while native code
    /// still holds the pointer.
    /// </summary>
    internal struct SIP_CallbackInterface
    {
        internal SIP_AccountRegisteredEventHandler AccountRegistered;          // Аккаунт зарегистрирован при удаленном сервере
        internal SIP_AccountUnregisteredEventHandler AccountUnregistered;      // Аккаунт снят с регистрации на удаленном сервере
        internal SIP_AccountIncomingCallEventHandler AccountIncomingCall;      // В аккаунт пришел входящий вызов
        internal SIP_AccountNamedEventHandler AccountNamedEvent;               // Аккаунту пришло именованное событие
        internal SIP_CallRingingEventHandler CallRinging;                      // Абонент позвонил
        internal SIP_CallAnsweredEventHandler CallAnswered;                    // Вызов был принят
        internal SIP_CallRejectedEventHandler CallRejected;                    // Вызов был отклонен
        internal SIP_CallConnectedEventHandler CallConnected;                  // Вызов установлен успешно
        internal SIP_CallDisconnectedEventHandler CallDisconnected;            // Вызов был завершен
        /// <summary>
        /// sipfrag is the fragment carried in the NOTIFY that reports the progress of a transfer.
        /// </summary>
        internal SIP_CallReferNotifyEventHandler CallReferNotify;              // Accepted by remote (Refer-To) new phone call was created 
        internal SIP_CallPlayStoppedEventHandler CallPlayStopped;              // Проигрывание файлов завершилось
        internal SIP_CallVideoSessionStartedEventHandler CallVideoSessionStarted;// Видео сессия начиналась
        internal SIP_CallVideoSessionStoppedEventHandler CallVideoSessionStopped;// Видео  сессия остановилась
        internal SIP_CallVideoFrameReceivedEventHandler CallVideoNextFrameReceived;// Пришел очередной кадр видео потока
        /// <summary>
        /// The engine asks for configuration values through this callback, which writes into a
        /// buffer it supplies.
        /// </summary>
        internal SIP_ReadConfigValueEventHandler ReadConfigValue;              // Запрашивается значения конфигурации
    }

    /// <summary>
    /// States of a SIP trunk, meaning a single call leg. Outgoing calls move from NewCall through
    /// Calling and the Remote states; incoming calls move through IncomingCall and the Answer
    /// states; both end in InCall, then Disconnecting, then Disconnected.
    /// </summary>
    public enum SIP_TrunkState
    {
        NewCall,        // Новый вызов
        Calling,        // Идет набор. Отправлен INVITE
        RemoteRinging,  // Удаленный телефон звонит
        RemoteProgress, // Прогресс отправки вызова на удаленный телефон
        RemoteAnswered, // Удаленный abonent принял вызов
        IncomingCall,   // Входящий вызов
        AnswerRinging,  // Исходящий вызов звонит
        AnswerProgress, // Прогресс принятия входящего вызова
        AnswerConnect,  // Идет установка входящего вызова
        InCall,         // Вызов установлен
        Disconnecting,  // Отбой начат
        Disconnected    // Отбой завершен
    }

    /// <summary>
    /// The values are implicit, so the order matters: DTMF_0 is 5 and DTMF_NumberSign is 20.
    /// </summary>
    public enum MM_PhoneTones
    {
        Busy,        // Long Busy
        Long,        // Long call in progress ~ 1 minute
        DialTone,    // Normal Dial Tone
        PBX,         // PBX recall dial tone
        Click,       // One quick click
        DTMF_0,      // DTMF digit 0
        DTMF_1,      // DTMF digit 1
        DTMF_2,      // DTMF digit 2
        DTMF_3,      // DTMF digit 3
        DTMF_4,      // DTMF digit 4
        DTMF_5,      // DTMF digit 5
        DTMF_6,      // DTMF digit 6
        DTMF_7,      // DTMF digit 7
        DTMF_8,      // DTMF digit 8
        DTMF_9,      // DTMF digit 9
        DTMF_A,      // DTMF letter A
        DTMF_B,      // DTMF letter B
        DTMF_C,      // DTMF letter C
        DTMF_D,      // DTMF letter D
        DTMF_Asterisk,  // DTMF '*' key
        DTMF_NumberSign // DTMF '#' key
    };

    /// <summary>
    /// Holds the multimedia callback. The delegate must stay referenced while the engine is
    /// running.
    /// </summary>
    internal struct MM_CallbackInterface
    {
        internal MM_PlayStoppedEventHandler PlayStopped;
    }

    /// <summary>
    /// The IntPtr parameters are native pointers owned by the engine and are only valid during the
    /// callback, so copy strings out before returning.
    /// </summary>
    internal delegate void SIP_AccountRegisteredEventHandler(IntPtr account_id);
    internal delegate void SIP_AccountUnregisteredEventHandler( IntPtr account_id, bool by_user);
    internal delegate void SIP_AccountIncomingCallEventHandler(IntPtr account_id, IntPtr trunk_id, IntPtr called_id, IntPtr called_name, IntPtr caller_id, IntPtr caller_name);
    internal delegate void SIP_AccountNamedEventHandler(IntPtr account_id, IntPtr event_name, IntPtr event_parameter);
    /// <summary>
    /// code is a SIP status code, which fits in a ushort. reason points to the reason text.
    /// </summary>
    internal delegate void SIP_CallRingingEventHandler(IntPtr trunk_id, ushort code, IntPtr reason, bool with_media);
    internal delegate void SIP_CallAnsweredEventHandler(IntPtr trunk_id);
    internal delegate void SIP_CallRejectedEventHandler(IntPtr trunk_id, ushort code, IntPtr reason);
    internal delegate void SIP_CallConnectedEventHandler(IntPtr trunk_id);

    /// <summary>
    /// The values are implicit. The Send and Recv pairs tell whether this side or the remote side
    /// ended the call.
    /// </summary>
    public enum SIP_CallDisconnectReason
    {
        SendBye,
        RecvBye,
        SendCancel,
        RecvCancel,
        SendReject,
        RecvReject,
        Timeout,
        Unknown
    }

    internal delegate void SIP_CallDisconnectedEventHandler(IntPtr trunk_id, SIP_CallDisconnectReason reason);
    internal delegate void SIP_CallReferNotifyEventHandler(IntPtr trunk_id, IntPtr sipfrag);
    internal delegate void SIP_CallPlayStoppedEventHandler(IntPtr trunk_id);
    internal delegate void SIP_CallVideoSessionStartedEventHandler(IntPtr trunk_id, bool from_remote);
    internal delegate void SIP_CallVideoSessionStoppedEventHandler(IntPtr trunk_id, bool from_remote);
    /// <summary>
    /// frame_bitmap is a native frame owned by the engine, valid only during the callback.
    /// </summary>
    internal delegate void SIP_CallVideoFrameReceivedEventHandler(IntPtr trunk_id, IntPtr frame_bitmap);
    internal delegate void MM_PlayStoppedEventHandler();
    /// <summary>
    /// The engine supplies value_buffer with buffer_size bytes. The return value tells the engine
    /// whether a value was written.
    /// </summary>
    internal delegate bool SIP_ReadConfigValueEventHandler(IntPtr value_key, IntPtr value_buffer, Int32 buffer_size);

    /// <summary>Type of used transport. For example UDP, TCP, TLS. </summary>
    public enum SIP_TransportType
    {
        /// <summary>UDP. Used for non-secure communications</summary>
        UDP,
        /// <summary>TCP. Used for non-secure communications</summary>
        TCP,
        /// <summary>TLS. Used for secure communications</summary>
        TLS
    };
}
