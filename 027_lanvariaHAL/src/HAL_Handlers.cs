/*
 * Internal delegate types that give the native callback signatures. The server callbacks are
 * stored in HALStartParams and the client ones in HAL_CLIENT_PARAMS; receive and ping handlers get
 * the sender's IPEndPoint. String arguments arrive as raw IntPtr values that each handler must
 * read itself. Channel ids and stream Guids are passed by reference, and bool results are
 * marshaled as 4-byte BOOLs.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;

namespace lanvaria.HAL {
    // приёмник сообщений
    // pData - указатель на буфер данных, получаемых из канала
    // dwSize - размер принимаемых данных, в байтах
    internal delegate void HAL_OnReceive(IntPtr pData, UInt32 dwSize, IPEndPoint addr);

    // приёмник сообщений
    internal delegate void HAL_OnPing(string hostName, UInt32 dwTag, IPEndPoint addr);

    // (формат вызова ф-ии - __stdcall = compiler -Gz)
    internal delegate bool HAL_RegisterHandler([In] ref HALPointInfo pPoint);
    internal delegate void HAL_LogoffHandler([In] ref HALChannelId pAddress, LogoffReason reason);
    // wzParam:
    // - если event == ExceptionCatched, в этой строке будет содержаться отловленный стек с исключением. ЧАРЫ
    internal delegate void HAL_EventHandler([In] ref HALChannelId pAddress, ChannelEvent halEvent, IntPtr wzParam);
    internal delegate void HAL_WriteProfileHandler(IntPtr szName, IntPtr szValue);
    internal delegate bool HAL_ReadProfileHandler(IntPtr szName, IntPtr szValue, uint dwSize);
    internal delegate bool HAL_GetLocalStringHandler(IntPtr wzKey, IntPtr wzBuf, int size);

    internal delegate void HAL_SystemEventHandler(IntPtr key, IntPtr value);

    internal delegate void HAL_StreamDetect(ref Guid streamId, IntPtr pHandlers, uint uCount, IntPtr contactUri, int registeredCount);
    internal delegate void HAL_StreamLost(ref Guid streamId, UInt16 reasonCode, IntPtr reasonText, IntPtr contactUri, int registeredCount);
    /// <summary>
    /// hTrunk is ref, so a value the handler assigns goes back to the native caller.
    /// </summary>
    internal delegate bool HAL_StreamIncomingCall(ref Guid streamId, IntPtr callerId, IntPtr calledId, IntPtr contactUri, ref UIntPtr hTrunk);

    internal delegate void HAL_StreamSubscribeEvent( ref Guid streamGuid, SubscribeEvent eventType, IntPtr sipEventInfo);


    /// <summary>
    /// Takes the address by ref, while the public ConferenceEventHandler takes it by value.
    /// </summary>
    internal delegate void HAL_ConferenceEventHandler( UIntPtr hSession , ConfSessionEvent sessionEvent, ref HALChannelId address);

    /// <summary>
    /// Data arrives as a pointer plus len. The public DataIncomeEventHandler takes a byte[] in
    /// place of that pair.
    /// </summary>
    internal delegate bool HAL_DataEventHandler( ref HALChannelId pAddress, IntPtr szTag, IntPtr hStream, IntPtr pData, int len, bool bEOS);


    //////////////////client////////////////////////////////
    internal delegate void HAL_PhoneConnectHandler(IntPtr deviceName);
    internal delegate void HAL_PhoneLostHandler();
    internal delegate void HAL_PhoneEventHandler(bool hookUp, bool ringing);
    internal delegate int  HAL_PhoneBusyHandler(); //возвращает 0, если сервер свободен или 1 когда он занят
    internal delegate void HAL_RegFailedHandler();
    internal delegate void HAL_RegSucceessHandler();

    internal delegate void HAL_VideoEvent();
    internal delegate void HAL_VideoFrameReady(IntPtr hBitmap);

    internal delegate void HAL_TransportError(IntPtr addr_string, ushort port, IntPtr user, IntPtr domain, int errorType);
}
