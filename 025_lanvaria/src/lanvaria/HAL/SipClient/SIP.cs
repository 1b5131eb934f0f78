/*
 * Wraps the native SIP client library behind a static facade: P/Invoke declarations reach the
 * engine, and managed SIP_Account and SIP_Trunk objects are tracked in two lists matched against
 * native handles. Each engine callback is packaged as an Action and pushed onto a ThreadedQueue,
 * whose consumer OnEvent runs it later; the queued handler looks up the account or trunk by handle
 * and forwards the event, dropping it when nothing matches. The callback table is handed to the
 * engine only in Initialize, and Release empties both lists before freeing the library.
 * Configuration reads from the engine are answered on the spot through the ReadConfigValue
 * delegate, while the codec lists are fetched once and cached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using lanvaria.LogServer;
using lanvaria.Service;
using System.Drawing;
using System.Text;

namespace lanvaria.HAL.SipClient
{
    public static class SIP
    {
        /// <summary>
        /// Table of delegates given to the engine by reference in Initialize; it is kept in a
        /// static field so the delegates stay reachable for as long as native code may call through
        /// them.
        /// </summary>
        static SIP_CallbackInterface m_callback_set;
        /// <summary>
        /// Accounts created through CreateAccount; events are routed to them by comparing
        /// account.Id with the handle the engine reports.
        /// </summary>
        static List<SIP_Account> m_account_list = new List<SIP_Account>();
        /// <summary>
        /// Live calls, matched by trunk.Id; entries are added by CreateTrunk and removed by
        /// RemoveTrunk or all at once by Release.
        /// </summary>
        static List<SIP_Trunk> m_trunk_list = new List<SIP_Trunk>();
        /// <summary>
        /// Single lock shared by both lists and by Initialize and Release, so lookups never see a
        /// list that is being changed.
        /// </summary>
        static object m_sync = new object();
        /// <summary>
        /// Name of the native library that every DllImport below binds to.
        /// </summary>
        const string DLL_EXPORT = "lanvaria.sipclientsvc.dll";

        /// <summary>
        /// The engine receives the callback table by reference; Initialize calls this under m_sync.
        /// </summary>
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern bool SIP_InitLib(ref SIP_CallbackInterface callback_info);
        [DllImport(DLL_EXPORT)]
        static extern void SIP_FreeLib();

        /// <summary>
        /// Returns an opaque native handle; the other SIP_Account* imports take such a handle as
        /// their first argument.
        /// </summary>
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern IntPtr SIP_AccountCreate(string username, string domain);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountDestroy(IntPtr account_id);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_AccountSetProxy(IntPtr account_id, string address, ushort port, SIP_TransportType type);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_AccountSetLocalPort(IntPtr account_id, ushort localport);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_AccountSetAuthentication(IntPtr account_id, string auth_id, string password);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountSetExpires(IntPtr account_id, int expires);
        /// <summary>
        /// The strings cross as an array of UTF-16 pointers, and count tells the engine how many
        /// entries to read.
        /// </summary>
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountSetCodecSet(IntPtr account_id, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] codec_set, int count);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountSetVideoCodecSet(IntPtr account_id, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] payload_set, int count);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountSetKeepAlive(IntPtr account_id, bool use_keepalive, int interval);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountTest(IntPtr account_id);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountRegister(IntPtr account_id);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountUnregister(IntPtr account_id);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_AccountSendTextMessage(IntPtr account_id, string to_username, string to_displayname, string content_type, string message_text);

        /// <summary>
        /// Returns a call handle of the kind the SIP_Call* imports below take as trunk_id.
        /// </summary>
        [DllImport(DLL_EXPORT)]
        internal static extern IntPtr SIP_AccountCreateCall(IntPtr account_id);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_AccountDestroyCall(IntPtr trunk_id);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern bool SIP_CallTo(IntPtr trunk_id, string number, string caller_id, string caller_name);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallDisconnect(IntPtr trunk_id);
        [DllImport(DLL_EXPORT)]
        internal static extern bool SIP_CallAnswer(IntPtr trunk_id, bool ringing);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_CallReject(IntPtr trunk_id, ushort code, string reason);
        /// <summary>
        /// The caller owns buffer and passes its capacity as size; the engine writes the header
        /// value into it.
        /// </summary>
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_CallGetHeader(IntPtr trunk_id, string sip_header_name, int index, StringBuilder buffer, int size);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallHold(IntPtr trunk_id);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallUnhold(IntPtr trunk_id);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_ReferTo(IntPtr trunk_id, string number, IntPtr replace_to);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallMute(IntPtr trunk_id);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallUnmute(IntPtr trunk_id);
        [DllImport(DLL_EXPORT)]
        static extern void SIP_AudioMuteInput(bool mute);
        /// <summary>
        /// With CharSet.Unicode the tone character crosses as a single UTF-16 code unit.
        /// </summary>
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_CallSentDtmf(IntPtr trunk_id, char tone);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallStartVideoSession(IntPtr trunk_id, int width, int height);
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallStopVideoSession(IntPtr trunk_id);
        /// <summary>
        /// The frame crosses as a raw bitmap handle, not as a managed Bitmap.
        /// </summary>
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallSendVideoFrame(IntPtr trunk_id, IntPtr frame_bitmap);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        internal static extern void SIP_CallStartPlaying(IntPtr trunk_id, string file_path, bool in_cycle); // начать проиграть аудиофайл в вызов
        [DllImport(DLL_EXPORT)]
        internal static extern void SIP_CallStopPlaying(IntPtr trunk_id); // прекратить проигрывание аудиофайла

        /// <summary>
        /// Stays null until AudioCodecSet is first read; after that the cached array is returned.
        /// </summary>
        static AudioCodecInformation[] m_audiocodec_set = null;
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern void SIP_AudioSetDevices(string deviceOut, string deviceIn, bool directX);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern void SIP_AudioGetOutput(StringBuilder buffer, int size);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern void SIP_AudioSetOutput(string deviceOutputName);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern void SIP_AudioGetInput(StringBuilder buffer, int size);
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern void SIP_AudioSetInput(string deviceInputName);
        [DllImport(DLL_EXPORT)]
        static extern bool SIP_AudioGetDirectSoundFlag();
        [DllImport(DLL_EXPORT)]
        static extern void SIP_AudioSetDirectSoundFlag(bool enable);

        [DllImport(DLL_EXPORT)]
        static extern int SIP_AudioGetCodecCount();
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern bool SIP_AudioGetCodecInfo(int index, StringBuilder payload_name, StringBuilder payload_description);

        /// <summary>
        /// Cache for VideoCodecSet, filled on first read in the same way as the audio list.
        /// </summary>
        static VideoCodecInformation[] m_videocodec_set = null;
        [DllImport(DLL_EXPORT)]
        static extern int SIP_VideoGetCodecCount();
        [DllImport(DLL_EXPORT, CharSet = CharSet.Unicode)]
        static extern bool SIP_VideoGetCodecInfo(int index, StringBuilder payload_name, StringBuilder payload_description);
        /// <summary>
        /// Reached from outside only through SetupVideoEncoder, which forwards all six arguments
        /// unchanged.
        /// </summary>
        [DllImport(DLL_EXPORT)]
        static extern void SIP_VideoSetupEncoder(int width, int height, int framerate, int bitrate, int quality, bool multithreading);

        /// <summary>
        /// Binds each callback slot to its Event_* method and builds the event queue; as a static
        /// constructor it runs before any member of SIP is used, so both exist before Initialize
        /// passes the table on.
        /// </summary>
        static SIP()
        {
            m_callback_set = new SIP_CallbackInterface();
            m_callback_set.AccountRegistered = new SIP_AccountRegisteredEventHandler(Event_AccountRegistered);
            m_callback_set.AccountUnregistered = new SIP_AccountUnregisteredEventHandler(Event_AccountUnregistered);
            m_callback_set.AccountIncomingCall = new SIP_AccountIncomingCallEventHandler(Event_AccountIncomingCall);
            m_callback_set.AccountNamedEvent = new SIP_AccountNamedEventHandler(Event_AccountNamedEvent);

            m_callback_set.CallRinging = new SIP_CallRingingEventHandler(Event_CallRinging);
            m_callback_set.CallAnswered = new SIP_CallAnsweredEventHandler(Event_CallAnswered);
            m_callback_set.CallRejected = new SIP_CallRejectedEventHandler(Event_CallRejected);
            m_callback_set.CallConnected = new SIP_CallConnectedEventHandler(Event_CallConnected);
            m_callback_set.CallDisconnected = new SIP_CallDisconnectedEventHandler(Event_CallDisconnected);
            m_callback_set.CallReferNotify = new SIP_CallReferNotifyEventHandler(Event_CallReferNotify);
            m_callback_set.CallPlayStopped = new SIP_CallPlayStoppedEventHandler(Event_CallPlayStopped);
            m_callback_set.CallVideoSessionStarted = new SIP_CallVideoSessionStartedEventHandler(Event_CallVideoSessionStarted);
            m_callback_set.CallVideoSessionStopped = new SIP_CallVideoSessionStoppedEventHandler(Event_CallVideoSessionStopped);
            m_callback_set.CallVideoNextFrameReceived = new SIP_CallVideoFrameReceivedEventHandler(Event_CallVideoFrameReceived);

            m_callback_set.ReadConfigValue = new SIP_ReadConfigValueEventHandler(Event_ReadConfigValue);

            // Every Event_* method enqueues here, and each queued Action is later run by OnEvent.
            m_EventQueue = new ThreadedQueue(new MethodInvokerObject(OnEvent));
        }

        #region обработчики событий
        /// <summary>
        /// Only the handle value is captured; the account lookup happens when the queued action
        /// runs.
        /// </summary>
        static void Event_AccountRegistered(IntPtr account_id)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_AccountRegistered(account_id);
            }));

        }

        static void Event_AccountUnregistered(IntPtr account_id, bool by_user)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_AccountUnregistered(account_id, by_user);
            }));
        }

        /// <summary>
        /// All four strings are turned into managed strings before queuing, so the queued action
        /// never reads the native pointers.
        /// </summary>
        static void Event_AccountIncomingCall(IntPtr account_id, IntPtr trunk_id, IntPtr called_id_Ptr, IntPtr called_name_Ptr, IntPtr caller_id_Ptr, IntPtr caller_name_Ptr)
        {
            string called_id = Marshal.PtrToStringUni(called_id_Ptr);
            string called_name = Marshal.PtrToStringUni(called_name_Ptr);
            string caller_id = Marshal.PtrToStringUni(caller_id_Ptr);
            string caller_name = Marshal.PtrToStringUni(caller_name_Ptr);
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_AccountIncomingCall(account_id, trunk_id, called_id, called_name, caller_id, caller_name);
            }));
        }

        /// <summary>
        /// Both strings are copied into unmanaged memory owned here; the queued action reads the
        /// copies and frees them in its finally block.
        /// </summary>
        static void Event_AccountNamedEvent(IntPtr account_id, IntPtr event_name, IntPtr event_text)
        {
            IntPtr nameCopy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(event_name));
            IntPtr textCopy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(event_text));
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                try { Q_Event_AccountNamedEvent(account_id, nameCopy, textCopy); }
                finally { Marshal.FreeHGlobal(nameCopy); Marshal.FreeHGlobal(textCopy); }
            }));
        }

        /// <summary>
        /// The reason text is copied into memory owned here before queuing, and turned into a string
        /// only once the trunk is found on the worker thread.
        /// </summary>
        static void Event_CallRinging(IntPtr trunk_id, ushort code, IntPtr reasonPtr, bool with_media)
        {
            IntPtr reasonCopy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(reasonPtr));
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                // The finally frees the copy even when the handler throws, so the buffer does not
                // outlive the queued action.
                try { Q_Event_CallRinging(trunk_id, code, reasonCopy, with_media); }
                finally { Marshal.FreeHGlobal(reasonCopy); }
            }));

        }

        static void Event_CallAnswered(IntPtr trunk_id)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallAnswered(trunk_id);
            }));

        }

        /// <summary>
        /// Same copy-then-free pattern as Event_CallRinging: the reason text is duplicated before
        /// queuing and released after the handler returns.
        /// </summary>
        static void Event_CallRejected(IntPtr trunk_id, ushort code, IntPtr reasonPtr)
        {
            IntPtr reasonCopy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(reasonPtr));
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                try { Q_Event_CallRejected(trunk_id, code, reasonCopy); }
                finally { Marshal.FreeHGlobal(reasonCopy); }
            }));
        }

        static void Event_CallConnected(IntPtr trunk_id)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallConnected(trunk_id);
            }));
        }
        /// <summary>
        /// The disconnect reason is an enum passed by value, so nothing needs copying before
        /// queuing.
        /// </summary>
        static void Event_CallDisconnected(IntPtr trunk_id, SIP_CallDisconnectReason reason)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallDisconnected(trunk_id, reason);
            }));

        }

        /// <summary>
        /// The sipfrag text is copied into memory owned here and freed after
        /// Q_Event_CallReferNotify runs, whether or not a trunk was found.
        /// </summary>
        static void Event_CallReferNotify(IntPtr trunk_id, IntPtr sipfragPtr)
        {
            IntPtr sipfragCopy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(sipfragPtr));
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                try { Q_Event_CallReferNotify(trunk_id, sipfragCopy); }
                finally { Marshal.FreeHGlobal(sipfragCopy); }
            }));
        }

        static void Event_CallPlayStopped(IntPtr trunk_id)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallPlayStopped(trunk_id);
            }));
        }

        static void Event_CallVideoSessionStarted(IntPtr trunk_id, bool from_remote)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallVideoSessionStarted(trunk_id, from_remote);
            }));
        }
        static void Event_CallVideoSessionStopped(IntPtr trunk_id, bool from_remote)
        {
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallVideoSessionStopped(trunk_id, from_remote);
            }));
        }

        /// <summary>
        /// Unlike the other callbacks, this one does work before queuing: it writes a log line and
        /// builds a managed Bitmap for every frame.
        /// </summary>
        static void Event_CallVideoFrameReceived(IntPtr trunk_id, IntPtr frame_bitmap)
        {
            CommonLog.Write("NetFrame", $"Recv: {frame_bitmap}");
            // The Bitmap is made from the handle here, on the calling thread, and the queued
            // action carries the managed object instead of the handle.
            Bitmap frame = Image.FromHbitmap(frame_bitmap);
            m_EventQueue.RegisterMessage(new Action(() =>
            {
                Q_Event_CallVideoFrameReceived(trunk_id, frame);
            }));
        }

        #region методы обработки событий в очереди событий
        /// <summary>
        /// Consumer of the event queue; messages that are not an Action are ignored.
        /// </summary>
        static void OnEvent(object message)
        {
            if (message is Action act)
                act();
        }

        /// <summary>
        /// Every Q_Event_* handler follows this shape: log on entry, look up the target by handle,
        /// forward if found, and log the return in finally so each entry line is paired with a
        /// return line even when the handler throws.
        /// </summary>
        static void Q_Event_AccountRegistered(IntPtr account_id)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event AccountRegistered");
                var oAccount = FindAccount(account_id);
                if (oAccount != null)
                {
                    oAccount.ProcessRegisteredEvent();
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// by_user is passed through to the account unchanged; an unknown account handle drops the
        /// event.
        /// </summary>
        static void Q_Event_AccountUnregistered(IntPtr account_id, bool by_user)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event AccountUnregistered");
                var oAccount = FindAccount(account_id);
                if (oAccount != null)
                {
                    oAccount.ProcessUnregisteredEvent(by_user);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }

        }


        /// <summary>
        /// Incoming calls are the only events that create a trunk: the account must already be
        /// known, and the new trunk is registered in m_trunk_list before the account is told about
        /// it.
        /// </summary>
        static void Q_Event_AccountIncomingCall(IntPtr account_id, IntPtr trunk_id, string called_id, string called_name, string caller_id, string caller_name)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event IncomingCall");
                SIP_Account account = FindAccount(account_id);
                if (account != null)
                {
                    // CreateTrunk returns null when the handle is already registered, so a
                    // repeated incoming-call event for the same handle is dropped, as is one for
                    // an unknown account.
                    SIP_Trunk trunk = CreateTrunk(trunk_id, account);
                    if (trunk != null)
                    {
                        // The caller and called details are set on the trunk before
                        // ProcessIncomingCall, so the account sees a complete trunk.
                        trunk.SetIncomingInformation(called_id, called_name, caller_id, caller_name);
                        account.ProcessIncomingCall(trunk);
                        // Returning inside try still runs the finally, so the return line is
                        // logged on this path too.
                        return;
                    }
                }

            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// The name and text pointers here are the copies made in Event_AccountNamedEvent; they are
        /// read only when the account exists.
        /// </summary>
        static void Q_Event_AccountNamedEvent(IntPtr account_id, IntPtr event_name, IntPtr event_text)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event AccountNamedEvent");
                var oAccount = FindAccount(account_id);
                if (oAccount != null)
                {
                    var name = Marshal.PtrToStringUni(event_name);
                    var text = Marshal.PtrToStringUni(event_text);
                    oAccount.ProcessNamedEvent(name, text);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// The reason string is built from the copy only after the trunk is found; the copy itself
        /// is freed by the enqueuing lambda.
        /// </summary>
        static void Q_Event_CallRinging(IntPtr trunk_id, ushort code, IntPtr reasonPtr, bool with_media)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallRinging"); 
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    string reason = Marshal.PtrToStringUni(reasonPtr);
                    trunk.ProcessCallRingingEvent(code, reason, with_media);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }
        static void Q_Event_CallAnswered(IntPtr trunk_id)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallAnswered");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.ProcessCallAnsweredEvent();
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }
        /// <summary>
        /// Same lookup-then-forward flow as ringing; code and reason go to the trunk unchanged.
        /// </summary>
        static void Q_Event_CallRejected(IntPtr trunk_id, ushort code, IntPtr reasonPtr)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallRejected");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    string reason = Marshal.PtrToStringUni(reasonPtr);
                    trunk.ProcessCallRejectedEvent(code, reason);
                }

            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        static void Q_Event_CallConnected(IntPtr trunk_id)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallConnected");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.ProcessCallConnectedEvent();
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// The trunk is only notified here; removing it from m_trunk_list is done through
        /// RemoveTrunk, not by this handler.
        /// </summary>
        static void Q_Event_CallDisconnected(IntPtr trunk_id, SIP_CallDisconnectReason reason)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallDisconnected");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.ProcessCallDisconnectedEvent(reason);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// The sipfrag text reaches the trunk as a managed string built from the copy.
        /// </summary>
        static void Q_Event_CallReferNotify(IntPtr trunk_id, IntPtr sipfragPtr)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallReferNotify");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    string sipfrag = Marshal.PtrToStringUni(sipfragPtr);
                    trunk.Process_ReferNotify(sipfrag);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }

        /// <summary>
        /// Forwards the end of audio file playback to the trunk; an unknown handle drops the event.
        /// </summary>
        static void Q_Event_CallPlayStopped(IntPtr trunk_id)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event CallPlayStopped");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.Process_PlayStopped();
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }
        /// <summary>
        /// from_remote is passed through to the trunk unchanged; the stopped handler below has the
        /// same shape.
        /// </summary>
        static void Q_Event_CallVideoSessionStarted(IntPtr trunk_id, bool from_remote)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event VideoSessionStarted");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.ProcessCallVideoSessionStarted(from_remote);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }
        static void Q_Event_CallVideoSessionStopped(IntPtr trunk_id, bool from_remote)
        {
            try
            {
                CommonLog.Write("SIPengine", $"---> Event VideoSessionStopped");
                SIP_Trunk trunk = FindTrunk(trunk_id);
                if (trunk != null)
                {
                    trunk.ProcessCallVideoSessionStopped(from_remote);
                }
            }
            finally
            {
                CommonLog.Write("SIPengine", $"<--- Event return");
            }
        }
        /// <summary>
        /// Frame delivery skips the entry and return logging used by the other handlers; a frame
        /// for an unknown trunk is dropped.
        /// </summary>
        static void Q_Event_CallVideoFrameReceived(IntPtr trunk_id, Bitmap frame_bitmap)
        {
            SIP_Trunk trunk = FindTrunk(trunk_id);
            if (trunk != null)
            {
                trunk.ProcessCallVideoFrameReceived(frame_bitmap);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Host-supplied lookup the engine uses through Event_ReadConfigValue; while it is null
        /// every key read by the engine fails.
        /// </summary>
        public static MethodInvokerStringByString ReadConfigValue
        {
            get => m_ReadConfigValue;
            set => m_ReadConfigValue = value;
        }

        /// <summary>
        /// Runs on the engine's call, not through the queue, because the engine waits for the value
        /// to be written into its buffer before this returns.
        /// </summary>
        static bool Event_ReadConfigValue(IntPtr value_keyPtr, IntPtr value_bufferPtr, int buffer_size)
        {
            var key = Marshal.PtrToStringUni(value_keyPtr);
            object ret = null;
            // Without a delegate ret stays null and the method returns false below.
            if (m_ReadConfigValue != null)
            {
                ret = m_ReadConfigValue(key);
            }
            if (ret == null)
                return false;
            // The delegate type returns string, so this check and the null check above both reject
            // a null result.
            if (!(ret is string))
                return false;
            string strRet = (string)ret;
            // An empty value counts as not found: false is returned and the buffer is left
            // untouched.
            if (strRet.Length < 1)
                return false;
            char[] ret_val = strRet.ToCharArray();

            // At most buffer_size - 1 characters are copied, leaving room for the terminator, so a
            // longer value reaches the engine cut short.
            int len = buffer_size - 1 < ret_val.Length ? buffer_size - 1 : ret_val.Length;

            // Marshal.Copy of a char array writes two bytes per character, so len characters fill
            // len * 2 bytes.
            Marshal.Copy(ret_val, 0, value_bufferPtr, len);
            // The terminator goes at byte offset len * 2, right after the copied text; with len 7
            // it occupies bytes 14 and 15.
            Marshal.WriteInt16(value_bufferPtr, len * 2, 0);// в PtrToStringUni читает до символа 0000, так что строку надо закончить нулем 

            return true;
        }


        /// <summary>
        /// Linear scan under m_sync; returns null when no trunk has this handle, which every queued
        /// call handler treats as drop the event.
        /// </summary>
        static SIP_Trunk FindTrunk(IntPtr trunk_id)
        {
            lock (m_sync)
            {
                foreach (SIP_Trunk trunk in m_trunk_list)
                {
                    if (trunk.Id == trunk_id)
                        return trunk;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null instead of a second object when the handle is already registered; otherwise
        /// builds the trunk for this account and adds it under m_sync.
        /// </summary>
        internal static SIP_Trunk CreateTrunk(IntPtr trunk_id, SIP_Account account)
        {
            if (FindTrunk(trunk_id) != null)
                return null;
            SIP_Trunk result = new SIP_Trunk(trunk_id, account);
            lock (m_sync)
            {
                m_trunk_list.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Removing a trunk that is not in the list leaves the list unchanged.
        /// </summary>
        internal static void RemoveTrunk(SIP_Trunk trunk)
        {
            lock (m_sync)
            {
                m_trunk_list.Remove(trunk);
            }
        }

        /// <summary>
        /// Scan by native handle; null when no account matches, which the queued account handlers
        /// treat as drop the event.
        /// </summary>
        static SIP_Account FindAccount(IntPtr account_id)
        {
            lock (m_sync)
            {
                foreach (var account in m_account_list)
                {
                    if (account.Id == account_id)
                        return account;
                }

                return null;
            }
        }

        /// <summary>
        /// Both name and domain must match, compared with string ==, which is ordinal and
        /// case-sensitive; CreateAccount uses this to reject duplicates.
        /// </summary>
        static SIP_Account FindAccount(string username, string domain)
        {
            lock (m_sync)
            {
                foreach (var account in m_account_list)
                {
                    if (account.UserName == username && account.Domain == domain)
                        return account;
                }
                return null;
            }

        }

        static void AddAccount(SIP_Account account)
        {
            lock (m_sync)
            {
                m_account_list.Add(account);
            }
        }

        /// <summary>
        /// After removal, events carrying this account's handle find no match and are dropped.
        /// </summary>
        public static void RemoveAccount(SIP_Account account)
        {
            lock (m_sync)
            {
                m_account_list.Remove(account);
            }
        }


        /// <summary>
        /// Hands the callback table to the engine under m_sync, so the call cannot overlap Release.
        /// </summary>
        public static void Initialize()
        {
            lock (m_sync)
            {
                // The property is read only for its side effects; the value is discarded.
                _ = lanvaria.Objects.LanvariaApp.StartupDirectory;
                SIP_InitLib(ref m_callback_set);
            }
        }

        /// <summary>
        /// Both lists are cleared under the same lock as the library shutdown, so any event still
        /// queued afterwards finds no account or trunk and is dropped.
        /// </summary>
        public static void Release()
        {
            lock (m_sync)
            {
                m_trunk_list.Clear();
                m_account_list.Clear();

                SIP_FreeLib();
            }
        }

        /// <summary>
        /// Создать аккаунт. Возвращает null, если аккаунт с таким пользователем и доменом уже есть, или в случае ошибки (библиотека SIP не загружена, нет транспортного протокола, нет сокета).
        /// </summary>
        public static SIP_Account CreateAccount(string username, string domain)
        {
            // A second account for the same user and domain is refused with null instead of being
            // returned.
            SIP_Account result = FindAccount(username, domain);
            if (result != null)
                return null;//уже есть аккаунт с таким юзером и доменом

            result = new SIP_Account(username, domain);
            // A zero handle means the account could not be created, and such an account is never
            // added to m_account_list.
            if (result.Id == IntPtr.Zero)
                return null;//не получилось создать аккаунт (нет активного транспортного протокола)
            AddAccount(result);
            return result;
        }

        /// <summary>
        /// Вернет текстовый эквивалент состояния вызова.
        /// </summary>
        public static string GetStateName(SIP_TrunkState state)
        {
            // Values not listed below fall through the switch and keep this default text.
            string str = "unknown state";
            switch (state)
            {
                case (SIP_TrunkState.NewCall):
                    str = "new call";
                    break;
                case (SIP_TrunkState.Calling):
                    str = "calling";
                    break;
                case (SIP_TrunkState.RemoteAnswered):
                    str = "remote answered";
                    break;
                case (SIP_TrunkState.RemoteProgress):
                    str = "remote progress";
                    break;
                case (SIP_TrunkState.RemoteRinging):
                    str = "remote ringing";
                    break;
                case (SIP_TrunkState.IncomingCall):
                    str = "incoming call";
                    break;
                case (SIP_TrunkState.AnswerRinging):
                    str = "answer ringing";
                    break;
                case (SIP_TrunkState.AnswerProgress):
                    str = "answer progress";
                    break;
                case (SIP_TrunkState.AnswerConnect):
                    str = "answer connect";
                    break;
                case (SIP_TrunkState.InCall):
                    str = "in call";
                    break;
                case (SIP_TrunkState.Disconnecting):
                    str = "disconnecting";
                    break;
                case (SIP_TrunkState.Disconnected):
                    str = "disconnected";
                    break;
            }
            return str;
        }
        /// <summary>
        /// Thin forwarder to the native encoder setup; arguments are not checked here.
        /// </summary>
        public static void SetupVideoEncoder(int width, int height, int framerate, int bitrate, int quality, bool multithreading)
        {
            SIP_VideoSetupEncoder(width, height, framerate, bitrate, quality, multithreading);
        }

        /// <summary>
        /// Выбрать аудио-устройства по именам
        /// </summary>
        public static void SetAudioDevices(string deviceOut, string deviceIn, bool directX)
        {
            // Device names go to the engine as given; directX is passed through as a plain flag.
            SIP_AudioSetDevices(deviceOut, deviceIn, directX);
        }

        /// <summary>
        /// Выбранное звуковое устройство для вывода звука.
        /// </summary>
        public static string AudioOutput
        {
            get
            {
                // A 128-character buffer is handed over with its capacity, so the engine can write
                // at most that much of the device name.
                var buf = new StringBuilder(128);
                SIP_AudioGetOutput(buf, 128);
                return buf.ToString();
            }
            set
            {
                SIP_AudioSetOutput(value);
            }
        }
        /// <summary>
        /// Выбранное звуковое устройство для ввода звука.
        /// </summary>
        public static string AudioInput
        {
            get
            {
                // Same 128-character buffer scheme as AudioOutput, for the input device.
                var buf = new StringBuilder(128);
                SIP_AudioGetInput(buf, 128);
                return buf.ToString();
            }
            set
            {
                SIP_AudioSetInput(value);
            }
        }

        /// <summary>
        /// Включает директ-звук
        /// </summary>
        public static bool DirectSound
        {
            get { return SIP_AudioGetDirectSoundFlag(); }
            set { SIP_AudioSetDirectSoundFlag(value); }
        }

        /// <summary>
        /// Возвращает набор поддерживаемых аудиокодеков в том же порядке, который нужно использовать при вводе в SIP_Account.AudioCodecSet
        /// </summary>
        public static AudioCodecInformation[] AudioCodecSet
        {
            get
            {
                // The list is built once; the engine is not queried again even if it reported zero
                // codecs, since an empty array is not null.
                if (m_audiocodec_set == null)
                {
                    // The engine's count sets the array size, and index i here is the position the
                    // engine uses, which keeps the order needed by SIP_Account.AudioCodecSet.
                    int count = SIP_AudioGetCodecCount();
                    m_audiocodec_set = new AudioCodecInformation[count];
                    for (int i = 0; i < count; ++i)
                    {
                        // Fresh builders for each index, with capacities of 32 for the name and 64
                        // for the description.
                        var name_builder = new StringBuilder(32);
                        var description_builder = new StringBuilder(64);
                        SIP_AudioGetCodecInfo(i, name_builder, description_builder);

                        m_audiocodec_set[i] = new AudioCodecInformation(name_builder.ToString(), description_builder.ToString());

                    }
                }
                return m_audiocodec_set;
            }
        }

        /// <summary>
        /// Возвращает набор поддерживаемых видеокодеков в том же порядке, который нужно использовать при вводе в SIP_Account.VideoCodecSet
        /// </summary>
        public static VideoCodecInformation[] VideoCodecSet
        {
            get
            {
                // Same one-time build as AudioCodecSet, using the engine's video codec count and
                // info calls.
                if (m_videocodec_set == null)
                {
                    int count = SIP_VideoGetCodecCount();
                    m_videocodec_set = new VideoCodecInformation[count];
                    for (int i = 0; i < count; ++i)
                    {
                        var name_builder = new StringBuilder(32);
                        var description_builder = new StringBuilder(64);
                        SIP_VideoGetCodecInfo(i, name_builder, description_builder);

                        m_videocodec_set[i] = new VideoCodecInformation(name_builder.ToString(), description_builder.ToString());

                    }
                }
                return m_videocodec_set;
            }
        }

        /// <summary>
        /// Created in the static constructor with OnEvent as its consumer; all Event_* callbacks
        /// post their Actions here.
        /// </summary>
        static ThreadedQueue m_EventQueue;

        /// <summary>
        /// Signature the host implements to answer engine configuration lookups by key.
        /// </summary>
        public delegate string MethodInvokerStringByString(string key);
        /// <summary>
        /// Backing field for ReadConfigValue; read on each Event_ReadConfigValue call, so replacing
        /// it takes effect from the next lookup.
        /// </summary>
        static MethodInvokerStringByString m_ReadConfigValue;
    }

}
