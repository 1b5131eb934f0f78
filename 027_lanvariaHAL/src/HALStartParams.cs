/*
 * Sequential, Unicode-layout struct holding a version number, the callback delegates of
 * HAL_Handlers and two configuration strings for native code. Its field order and types must match
 * the native structure. Each delegate field is marshaled as a function pointer, so the delegate
 * instances stored here must stay referenced while native code can call them.
 */
using System;
using System.Runtime.InteropServices;

namespace lanvaria.HAL
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct HALStartParams
    {
        internal UInt32 dwVersion;

        internal HAL_RegisterHandler	pfnRegister;
        internal HAL_LogoffHandler		pfnLogoff;
        internal HAL_EventHandler		pfnEvent;
        internal HAL_WriteProfileHandler pfnWriteProfile;
        internal HAL_ReadProfileHandler  pfnReadProfile;
        internal HAL_GetLocalStringHandler pfnGetLocalString;

        internal HAL_SystemEventHandler    pfnSystemEvent;
        internal HAL_StreamDetect          pfnStreamDetect;   // анонс, что сервис запустился
        internal HAL_StreamLost            pfnStreamLost;     // анонс, что сервис ушёл
        internal HAL_StreamIncomingCall    pfnStreamIncomingCall; // запрос для установки входного звонка
        internal HAL_StreamSubscribeEvent  pfnStreamSubscribeEvent; //получение sip subscribe событий

        internal HAL_ConferenceEventHandler pfnConferenceEvent;

        internal HAL_DataEventHandler    pfnDataEvent;

        internal HAL_TransportError pfnTransportError;


        /// <summary>
        /// LPWStr passes a pointer to a null-terminated UTF-16 copy of the string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] 
        internal string	wzConfig; // config-string пользователя

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string	wzIpConfig; // config-string пользователя
    }

}
