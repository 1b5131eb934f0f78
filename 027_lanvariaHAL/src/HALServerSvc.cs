using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using lanvaria.Classes;
using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Objects.Static;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.HAL
{
    /// <summary>
    /// Every HAL member is static, so m_StartParams, m_Connections, the counters and the mixer
    /// fields are shared by all callers in the process and must tolerate calls from several
    /// threads.
    /// </summary>
    public class HALServerSvc
    {
        #region Wrapper

        /// <summary>
        /// Raised from OnRegister when the native side registers a point. Its bool result becomes
        /// OnRegister's return value, and with several handlers the value of the last handler
        /// invoked is the one returned.
        /// </summary>
        public static event LoginHandler Login
        {
            add
            {
                // Lock-free add: read the current list, build a combined list, and publish it only
                // if the field still holds the list that was read.
                LoginHandler snapshot;
                LoginHandler loginHandler = m_Login;
                do
                {
                    snapshot = loginHandler;
                    // Delegate.Combine with a null snapshot returns value itself, so the first
                    // subscriber becomes the whole list.
                    LoginHandler updated = (LoginHandler)Delegate.Combine(snapshot, value);
                    // CompareExchange returns the value the field held before the call. If another
                    // thread replaced the list in between, that newer list comes back, differs
                    // from snapshot, and the loop retries on it, so no concurrent subscription is
                    // lost.
                    loginHandler = Interlocked.CompareExchange(ref m_Login, updated, snapshot);
                }
                while (loginHandler != snapshot);
            }
            remove
            {
                LoginHandler snapshot;
                LoginHandler loginHandler = m_Login;
                do
                {
                    snapshot = loginHandler;
                    // Delegate.Remove takes out the last occurrence of value. If value is not
                    // subscribed, the same list comes back and the exchange succeeds unchanged.
                    // Removing the only handler leaves null, which is what the callbacks test
                    // before they invoke.
                    LoginHandler updated = (LoginHandler)Delegate.Remove(snapshot, value);
                    loginHandler = Interlocked.CompareExchange(ref m_Login, updated, snapshot);
                }
                while (loginHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnLogoff with only the point handle, before Logoff2 for the same logoff. It
        /// uses the same compare-and-swap loop as Login.
        /// </summary>
        public static event LogoffHandler Logoff
        {
            add
            {
                LogoffHandler snapshot;
                LogoffHandler logoffHandler = m_Logoff;
                do
                {
                    snapshot = logoffHandler;
                    LogoffHandler updated = (LogoffHandler)Delegate.Combine(snapshot, value);
                    logoffHandler = Interlocked.CompareExchange(ref m_Logoff, updated, snapshot);
                }
                while (logoffHandler != snapshot);
            }
            remove
            {
                LogoffHandler snapshot;
                LogoffHandler logoffHandler = m_Logoff;
                do
                {
                    snapshot = logoffHandler;
                    LogoffHandler updated = (LogoffHandler)Delegate.Remove(snapshot, value);
                    logoffHandler = Interlocked.CompareExchange(ref m_Logoff, updated, snapshot);
                }
                while (logoffHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnLogoff right after Logoff, adding the native LogoffReason. The two events
        /// are independent, so a subscriber to both sees each logoff twice.
        /// </summary>
        public static event Logoff2Handler Logoff2
        {
            add
            {
                Logoff2Handler snapshot;
                Logoff2Handler logoffHandler = m_Logoff2;
                do
                {
                    snapshot = logoffHandler;
                    Logoff2Handler updated = (Logoff2Handler)Delegate.Combine(snapshot, value);
                    logoffHandler = Interlocked.CompareExchange(ref m_Logoff2, updated, snapshot);
                }
                while (logoffHandler != snapshot);
            }
            remove
            {
                Logoff2Handler snapshot;
                Logoff2Handler logoffHandler = m_Logoff2;
                do
                {
                    snapshot = logoffHandler;
                    Logoff2Handler updated = (Logoff2Handler)Delegate.Remove(snapshot, value);
                    logoffHandler = Interlocked.CompareExchange(ref m_Logoff2, updated, snapshot);
                }
                while (logoffHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnEvent for channel events that arrive without a parameter pointer and are
        /// neither test, exception nor fax events.
        /// </summary>
        public static event ActionHandler Action
        {
            add
            {
                ActionHandler snapshot;
                ActionHandler actionHandler = m_Action;
                do
                {
                    snapshot = actionHandler;
                    ActionHandler updated = (ActionHandler)Delegate.Combine(snapshot, value);
                    actionHandler = Interlocked.CompareExchange(ref m_Action, updated, snapshot);
                }
                while (actionHandler != snapshot);
            }
            remove
            {
                ActionHandler snapshot;
                ActionHandler actionHandler = m_Action;
                do
                {
                    snapshot = actionHandler;
                    ActionHandler updated = (ActionHandler)Delegate.Remove(snapshot, value);
                    actionHandler = Interlocked.CompareExchange(ref m_Action, updated, snapshot);
                }
                while (actionHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnEvent for events with a UTF-16 string parameter. It also receives fax
        /// events, with the fax code as decimal text, when nobody listens to FaxAction.
        /// </summary>
        public static event ActionParamHandler ActionParam
        {
            add
            {
                ActionParamHandler snapshot;
                ActionParamHandler actionParamHandler = m_ActionParam;
                do
                {
                    snapshot = actionParamHandler;
                    ActionParamHandler updated = (ActionParamHandler)Delegate.Combine(snapshot, value);
                    actionParamHandler = Interlocked.CompareExchange(ref m_ActionParam, updated, snapshot);
                }
                while (actionParamHandler != snapshot);
            }
            remove
            {
                ActionParamHandler snapshot;
                ActionParamHandler actionParamHandler = m_ActionParam;
                do
                {
                    snapshot = actionParamHandler;
                    ActionParamHandler updated = (ActionParamHandler)Delegate.Remove(snapshot, value);
                    actionParamHandler = Interlocked.CompareExchange(ref m_ActionParam, updated, snapshot);
                }
                while (actionParamHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnEvent when the event carries ChannelEvent.TestFlag. The handler receives
        /// the event with that flag bit cleared.
        /// </summary>
        public static event ActionParamHandler TestAction
        {
            add
            {
                ActionParamHandler snapshot;
                ActionParamHandler actionParamHandler = m_TestAction;
                do
                {
                    snapshot = actionParamHandler;
                    ActionParamHandler updated = (ActionParamHandler)Delegate.Combine(snapshot, value);
                    actionParamHandler = Interlocked.CompareExchange(ref m_TestAction, updated, snapshot);
                }
                while (actionParamHandler != snapshot);
            }
            remove
            {
                ActionParamHandler snapshot;
                ActionParamHandler actionParamHandler = m_TestAction;
                do
                {
                    snapshot = actionParamHandler;
                    ActionParamHandler updated = (ActionParamHandler)Delegate.Remove(snapshot, value);
                    actionParamHandler = Interlocked.CompareExchange(ref m_TestAction, updated, snapshot);
                }
                while (actionParamHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnEvent for events between FaxRecvDone and FaxSendError. There the native
        /// parameter is not a string pointer but a FaxError code carried in the pointer value.
        /// </summary>
        public static event FaxActionHandler FaxAction
        {
            add
            {
                FaxActionHandler snapshot;
                FaxActionHandler faxActionHandler = m_FaxAction;
                do
                {
                    snapshot = faxActionHandler;
                    FaxActionHandler updated = (FaxActionHandler)Delegate.Combine(snapshot, value);
                    faxActionHandler = Interlocked.CompareExchange(ref m_FaxAction, updated, snapshot);
                }
                while (faxActionHandler != snapshot);
            }
            remove
            {
                FaxActionHandler snapshot;
                FaxActionHandler faxActionHandler = m_FaxAction;
                do
                {
                    snapshot = faxActionHandler;
                    FaxActionHandler updated = (FaxActionHandler)Delegate.Remove(snapshot, value);
                    faxActionHandler = Interlocked.CompareExchange(ref m_FaxAction, updated, snapshot);
                }
                while (faxActionHandler != snapshot);
            }
        }

        /// <summary>
        /// Consulted by OnReadProfile to answer native configuration reads. Without a subscriber,
        /// OnReadProfile falls back to AppConfiguration.AppSettings.
        /// </summary>
        public static event ReadProfileHandler ReadProfile
        {
            add
            {
                ReadProfileHandler snapshot;
                ReadProfileHandler readProfileHandler = m_ReadProfile;
                do
                {
                    snapshot = readProfileHandler;
                    ReadProfileHandler updated = (ReadProfileHandler)Delegate.Combine(snapshot, value);
                    readProfileHandler = Interlocked.CompareExchange(ref m_ReadProfile, updated, snapshot);
                }
                while (readProfileHandler != snapshot);
            }
            remove
            {
                ReadProfileHandler snapshot;
                ReadProfileHandler readProfileHandler = m_ReadProfile;
                do
                {
                    snapshot = readProfileHandler;
                    ReadProfileHandler updated = (ReadProfileHandler)Delegate.Remove(snapshot, value);
                    readProfileHandler = Interlocked.CompareExchange(ref m_ReadProfile, updated, snapshot);
                }
                while (readProfileHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnWriteProfile with the key and value the native side wants stored. Without a
        /// subscriber the write is dropped.
        /// </summary>
        public static event WriteProfileHandler WriteProfile
        {
            add
            {
                WriteProfileHandler snapshot;
                WriteProfileHandler writeProfileHandler = m_WriteProfile;
                do
                {
                    snapshot = writeProfileHandler;
                    WriteProfileHandler updated = (WriteProfileHandler)Delegate.Combine(snapshot, value);
                    writeProfileHandler = Interlocked.CompareExchange(ref m_WriteProfile, updated, snapshot);
                }
                while (writeProfileHandler != snapshot);
            }
            remove
            {
                WriteProfileHandler snapshot;
                WriteProfileHandler writeProfileHandler = m_WriteProfile;
                do
                {
                    snapshot = writeProfileHandler;
                    WriteProfileHandler updated = (WriteProfileHandler)Delegate.Remove(snapshot, value);
                    writeProfileHandler = Interlocked.CompareExchange(ref m_WriteProfile, updated, snapshot);
                }
                while (writeProfileHandler != snapshot);
            }
        }

        /// <summary>
        /// Consulted by OnGetLocalString for localized text. Unlike ReadProfile it has no fallback,
        /// so without a subscriber the native side receives an empty string.
        /// </summary>
        public static event GetLocalStringHandler GetLocalString
        {
            add
            {
                GetLocalStringHandler snapshot;
                GetLocalStringHandler getLocalStringHandler = m_GetLocalString;
                do
                {
                    snapshot = getLocalStringHandler;
                    GetLocalStringHandler updated = (GetLocalStringHandler)Delegate.Combine(snapshot, value);
                    getLocalStringHandler = Interlocked.CompareExchange(ref m_GetLocalString, updated, snapshot);
                }
                while (getLocalStringHandler != snapshot);
            }
            remove
            {
                GetLocalStringHandler snapshot;
                GetLocalStringHandler getLocalStringHandler = m_GetLocalString;
                do
                {
                    snapshot = getLocalStringHandler;
                    GetLocalStringHandler updated = (GetLocalStringHandler)Delegate.Remove(snapshot, value);
                    getLocalStringHandler = Interlocked.CompareExchange(ref m_GetLocalString, updated, snapshot);
                }
                while (getLocalStringHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised from OnEvent for ChannelEvent.ExceptionCatched. The native text is split at the
        /// first ":e:" marker into message and stack text.
        /// </summary>
        public static event ExceptionCatchedHandler ExceptionCatched
        {
            add
            {
                ExceptionCatchedHandler snapshot;
                ExceptionCatchedHandler exceptionCatchedHandler = m_ExceptionCatched;
                do
                {
                    snapshot = exceptionCatchedHandler;
                    ExceptionCatchedHandler updated = (ExceptionCatchedHandler)Delegate.Combine(snapshot, value);
                    exceptionCatchedHandler = Interlocked.CompareExchange(ref m_ExceptionCatched, updated, snapshot);
                }
                while (exceptionCatchedHandler != snapshot);
            }
            remove
            {
                ExceptionCatchedHandler snapshot;
                ExceptionCatchedHandler exceptionCatchedHandler = m_ExceptionCatched;
                do
                {
                    snapshot = exceptionCatchedHandler;
                    ExceptionCatchedHandler updated = (ExceptionCatchedHandler)Delegate.Remove(snapshot, value);
                    exceptionCatchedHandler = Interlocked.CompareExchange(ref m_ExceptionCatched, updated, snapshot);
                }
                while (exceptionCatchedHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnSystemEvent with a key and a value string, both converted from native UTF-16
        /// pointers.
        /// </summary>
        public static event SystemEventHandler SystemEvent
        {
            add
            {
                SystemEventHandler snapshot;
                SystemEventHandler systemEventHandler = m_SystemEvent;
                do
                {
                    snapshot = systemEventHandler;
                    SystemEventHandler updated = (SystemEventHandler)Delegate.Combine(snapshot, value);
                    systemEventHandler = Interlocked.CompareExchange(ref m_SystemEvent, updated, snapshot);
                }
                while (systemEventHandler != snapshot);
            }
            remove
            {
                SystemEventHandler snapshot;
                SystemEventHandler systemEventHandler = m_SystemEvent;
                do
                {
                    snapshot = systemEventHandler;
                    SystemEventHandler updated = (SystemEventHandler)Delegate.Remove(snapshot, value);
                    systemEventHandler = Interlocked.CompareExchange(ref m_SystemEvent, updated, snapshot);
                }
                while (systemEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnStreamDetect when a SIP stream appears. It passes the stream Guid, channel
        /// ids built from native handles, the contact URI and a registration count.
        /// </summary>
        public static event StreamDetectHandler StreamDetect
        {
            add
            {
                StreamDetectHandler snapshot;
                StreamDetectHandler streamDetectHandler = m_StreamDetect;
                do
                {
                    snapshot = streamDetectHandler;
                    StreamDetectHandler updated = (StreamDetectHandler)Delegate.Combine(snapshot, value);
                    streamDetectHandler = Interlocked.CompareExchange(ref m_StreamDetect, updated, snapshot);
                }
                while (streamDetectHandler != snapshot);
            }
            remove
            {
                StreamDetectHandler snapshot;
                StreamDetectHandler streamDetectHandler = m_StreamDetect;
                do
                {
                    snapshot = streamDetectHandler;
                    StreamDetectHandler updated = (StreamDetectHandler)Delegate.Remove(snapshot, value);
                    streamDetectHandler = Interlocked.CompareExchange(ref m_StreamDetect, updated, snapshot);
                }
                while (streamDetectHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnStreamLost with the stream Guid, a numeric reason code, reason text, contact
        /// URI and registration count.
        /// </summary>
        public static event StreamLostHandler StreamLost
        {
            add
            {
                StreamLostHandler snapshot;
                StreamLostHandler streamLostHandler = m_StreamLost;
                do
                {
                    snapshot = streamLostHandler;
                    StreamLostHandler updated = (StreamLostHandler)Delegate.Combine(snapshot, value);
                    streamLostHandler = Interlocked.CompareExchange(ref m_StreamLost, updated, snapshot);
                }
                while (streamLostHandler != snapshot);
            }
            remove
            {
                StreamLostHandler snapshot;
                StreamLostHandler streamLostHandler = m_StreamLost;
                do
                {
                    snapshot = streamLostHandler;
                    StreamLostHandler updated = (StreamLostHandler)Delegate.Remove(snapshot, value);
                    streamLostHandler = Interlocked.CompareExchange(ref m_StreamLost, updated, snapshot);
                }
                while (streamLostHandler != snapshot);
            }
        }

        /// <summary>
        /// Consulted by OnStreamIncomingCall. A true result together with the ref channel the
        /// handler sets decides which trunk handle goes back to the native side.
        /// </summary>
        public static event StreamIncomingCallHandler StreamIncomingCall
        {
            add
            {
                StreamIncomingCallHandler snapshot;
                StreamIncomingCallHandler streamIncomingCallHandler = m_StreamIncomingCall;
                do
                {
                    snapshot = streamIncomingCallHandler;
                    StreamIncomingCallHandler updated = (StreamIncomingCallHandler)Delegate.Combine(snapshot, value);
                    streamIncomingCallHandler = Interlocked.CompareExchange(ref m_StreamIncomingCall, updated, snapshot);
                }
                while (streamIncomingCallHandler != snapshot);
            }
            remove
            {
                StreamIncomingCallHandler snapshot;
                StreamIncomingCallHandler streamIncomingCallHandler = m_StreamIncomingCall;
                do
                {
                    snapshot = streamIncomingCallHandler;
                    StreamIncomingCallHandler updated = (StreamIncomingCallHandler)Delegate.Remove(snapshot, value);
                    streamIncomingCallHandler = Interlocked.CompareExchange(ref m_StreamIncomingCall, updated, snapshot);
                }
                while (streamIncomingCallHandler != snapshot);
            }
        }

        /// <summary>
        /// This and the next three events share StreamSubscribeEventHandler. OnStreamSubscribe
        /// picks one by SubscribeEvent and writes back any changes the handler makes to the info.
        /// </summary>
        public static event StreamSubscribeEventHandler StreamSubscribe
        {
            add
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamSubscribe;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Combine(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamSubscribe, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
            remove
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamSubscribe;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Remove(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamSubscribe, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Chosen by OnStreamSubscribe for SubscribeEvent.SubscribeReply.
        /// </summary>
        public static event StreamSubscribeEventHandler StreamSubscribeReply
        {
            add
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamSubscribeReply;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Combine(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamSubscribeReply, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
            remove
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamSubscribeReply;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Remove(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamSubscribeReply, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Chosen by OnStreamSubscribe for SubscribeEvent.Notify.
        /// </summary>
        public static event StreamSubscribeEventHandler StreamNotify
        {
            add
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamNotify;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Combine(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamNotify, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
            remove
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamNotify;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Remove(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamNotify, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Chosen by OnStreamSubscribe for SubscribeEvent.NotifyReply.
        /// </summary>
        public static event StreamSubscribeEventHandler StreamNotifyReply
        {
            add
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamNotifyReply;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Combine(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamNotifyReply, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
            remove
            {
                StreamSubscribeEventHandler snapshot;
                StreamSubscribeEventHandler streamSubscribeEventHandler = m_StreamNotifyReply;
                do
                {
                    snapshot = streamSubscribeEventHandler;
                    StreamSubscribeEventHandler updated = (StreamSubscribeEventHandler)Delegate.Remove(snapshot, value);
                    streamSubscribeEventHandler = Interlocked.CompareExchange(ref m_StreamNotifyReply, updated, snapshot);
                }
                while (streamSubscribeEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnConferenceEvent with the session handle, the session event and the channel
        /// involved.
        /// </summary>
        public static event ConferenceEventHandler ConferenceEvent
        {
            add
            {
                ConferenceEventHandler snapshot;
                ConferenceEventHandler conferenceEventHandler = m_ConferenceEvent;
                do
                {
                    snapshot = conferenceEventHandler;
                    ConferenceEventHandler updated = (ConferenceEventHandler)Delegate.Combine(snapshot, value);
                    conferenceEventHandler = Interlocked.CompareExchange(ref m_ConferenceEvent, updated, snapshot);
                }
                while (conferenceEventHandler != snapshot);
            }
            remove
            {
                ConferenceEventHandler snapshot;
                ConferenceEventHandler conferenceEventHandler = m_ConferenceEvent;
                do
                {
                    snapshot = conferenceEventHandler;
                    ConferenceEventHandler updated = (ConferenceEventHandler)Delegate.Remove(snapshot, value);
                    conferenceEventHandler = Interlocked.CompareExchange(ref m_ConferenceEvent, updated, snapshot);
                }
                while (conferenceEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnDataEvent when a chunk arrives with both a tag and data. Its bool result is
        /// returned to the native side.
        /// </summary>
        public static event DataIncomeEventHandler DataIncome
        {
            add
            {
                DataIncomeEventHandler snapshot;
                DataIncomeEventHandler dataIncomeEventHandler = m_DataIncome;
                do
                {
                    snapshot = dataIncomeEventHandler;
                    DataIncomeEventHandler updated = (DataIncomeEventHandler)Delegate.Combine(snapshot, value);
                    dataIncomeEventHandler = Interlocked.CompareExchange(ref m_DataIncome, updated, snapshot);
                }
                while (dataIncomeEventHandler != snapshot);
            }
            remove
            {
                DataIncomeEventHandler snapshot;
                DataIncomeEventHandler dataIncomeEventHandler = m_DataIncome;
                do
                {
                    snapshot = dataIncomeEventHandler;
                    DataIncomeEventHandler updated = (DataIncomeEventHandler)Delegate.Remove(snapshot, value);
                    dataIncomeEventHandler = Interlocked.CompareExchange(ref m_DataIncome, updated, snapshot);
                }
                while (dataIncomeEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnDataEvent for a chunk with data but no tag, which continues an existing
        /// stream handle.
        /// </summary>
        public static event DataNextEventHandler DataNext
        {
            add
            {
                DataNextEventHandler snapshot;
                DataNextEventHandler dataNextEventHandler = m_DataNext;
                do
                {
                    snapshot = dataNextEventHandler;
                    DataNextEventHandler updated = (DataNextEventHandler)Delegate.Combine(snapshot, value);
                    dataNextEventHandler = Interlocked.CompareExchange(ref m_DataNext, updated, snapshot);
                }
                while (dataNextEventHandler != snapshot);
            }
            remove
            {
                DataNextEventHandler snapshot;
                DataNextEventHandler dataNextEventHandler = m_DataNext;
                do
                {
                    snapshot = dataNextEventHandler;
                    DataNextEventHandler updated = (DataNextEventHandler)Delegate.Remove(snapshot, value);
                    dataNextEventHandler = Interlocked.CompareExchange(ref m_DataNext, updated, snapshot);
                }
                while (dataNextEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnDataEvent when the data pointer is null, which signals that the stream was
        /// aborted.
        /// </summary>
        public static event DataAbortedEventHandler DataAborted
        {
            add
            {
                DataAbortedEventHandler snapshot;
                DataAbortedEventHandler dataAbortedEventHandler = m_DataAborted;
                do
                {
                    snapshot = dataAbortedEventHandler;
                    DataAbortedEventHandler updated = (DataAbortedEventHandler)Delegate.Combine(snapshot, value);
                    dataAbortedEventHandler = Interlocked.CompareExchange(ref m_DataAborted, updated, snapshot);
                }
                while (dataAbortedEventHandler != snapshot);
            }
            remove
            {
                DataAbortedEventHandler snapshot;
                DataAbortedEventHandler dataAbortedEventHandler = m_DataAborted;
                do
                {
                    snapshot = dataAbortedEventHandler;
                    DataAbortedEventHandler updated = (DataAbortedEventHandler)Delegate.Remove(snapshot, value);
                    dataAbortedEventHandler = Interlocked.CompareExchange(ref m_DataAborted, updated, snapshot);
                }
                while (dataAbortedEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Raised by OnTransportError with the remote address parsed from ANSI text, the port, the
        /// user and domain strings, and the error kind.
        /// </summary>
        public static event TransportErrorEventHandler TransportError
        {
            add
            {
                TransportErrorEventHandler snapshot;
                TransportErrorEventHandler transportErrorEventHandler = m_TransportError;
                do
                {
                    snapshot = transportErrorEventHandler;
                    TransportErrorEventHandler updated = (TransportErrorEventHandler)Delegate.Combine(snapshot, value);
                    transportErrorEventHandler = Interlocked.CompareExchange(ref m_TransportError, updated, snapshot);
                }
                while (transportErrorEventHandler != snapshot);
            }
            remove
            {
                TransportErrorEventHandler snapshot;
                TransportErrorEventHandler transportErrorEventHandler = m_TransportError;
                do
                {
                    snapshot = transportErrorEventHandler;
                    TransportErrorEventHandler updated = (TransportErrorEventHandler)Delegate.Remove(snapshot, value);
                    transportErrorEventHandler = Interlocked.CompareExchange(ref m_TransportError, updated, snapshot);
                }
                while (transportErrorEventHandler != snapshot);
            }
        }

        /// <summary>
        /// Detaches the handlers of each event listed below through the events' own remove
        /// accessors, so the compare-and-swap loops still guard against concurrent subscriptions.
        /// GetInvocationList returns a fresh array, so unsubscribing while looping does not disturb
        /// the walk.
        /// </summary>
        public static void CleanupEvents()
        {
            Delegate[] array;
            int num;
            if (m_Login != null)
            {
                array = m_Login.GetInvocationList();
                // Walks the invocation list from its last entry down to index 0. For a list of
                // three handlers it removes entries 2, 1 and 0, and after the last removal the
                // backing field is null.
                for (num = array.Length - 1; num >= 0; num--)
                {
                    Login -= (LoginHandler)(object)array[num];
                }
            }
            if (m_Logoff != null)
            {
                array = m_Logoff.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    Logoff -= (LogoffHandler)(object)array[num];
                }
            }
            if (m_Logoff2 != null)
            {
                array = m_Logoff2.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    Logoff2 -= (Logoff2Handler)(object)array[num];
                }
            }
            if (m_Action != null)
            {
                array = m_Action.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    Action -= (ActionHandler)(object)array[num];
                }
            }
            if (m_ActionParam != null)
            {
                array = m_ActionParam.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    ActionParam -= (ActionParamHandler)(object)array[num];
                }
            }
            if (m_TestAction != null)
            {
                array = m_TestAction.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    TestAction -= (ActionParamHandler)(object)array[num];
                }
            }
            if (m_FaxAction != null)
            {
                array = m_FaxAction.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    FaxAction -= (FaxActionHandler)(object)array[num];
                }
            }
            if (m_ReadProfile != null)
            {
                array = m_ReadProfile.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    ReadProfile -= (ReadProfileHandler)(object)array[num];
                }
            }
            if (m_WriteProfile != null)
            {
                array = m_WriteProfile.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    WriteProfile -= (WriteProfileHandler)(object)array[num];
                }
            }
            if (m_GetLocalString != null)
            {
                array = m_GetLocalString.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    GetLocalString -= (GetLocalStringHandler)(object)array[num];
                }
            }
            if (m_SystemEvent != null)
            {
                array = m_SystemEvent.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    SystemEvent -= (SystemEventHandler)(object)array[num];
                }
            }
            if (m_StreamDetect != null)
            {
                array = m_StreamDetect.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamDetect -= (StreamDetectHandler)(object)array[num];
                }
            }
            if (m_StreamLost != null)
            {
                array = m_StreamLost.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamLost -= (StreamLostHandler)(object)array[num];
                }
            }
            if (m_StreamIncomingCall != null)
            {
                array = m_StreamIncomingCall.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamIncomingCall -= (StreamIncomingCallHandler)(object)array[num];
                }
            }
            if (m_StreamSubscribe != null)
            {
                array = m_StreamSubscribe.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamSubscribe -= (StreamSubscribeEventHandler)(object)array[num];
                }
            }
            if (m_StreamSubscribeReply != null)
            {
                array = m_StreamSubscribeReply.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamSubscribeReply -= (StreamSubscribeEventHandler)(object)array[num];
                }
            }
            if (m_StreamNotify != null)
            {
                array = m_StreamNotify.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamNotify -= (StreamSubscribeEventHandler)(object)array[num];
                }
            }
            if (m_StreamNotifyReply != null)
            {
                array = m_StreamNotifyReply.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    StreamNotifyReply -= (StreamSubscribeEventHandler)(object)array[num];
                }
            }
            if (m_ConferenceEvent != null)
            {
                array = m_ConferenceEvent.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    ConferenceEvent -= (ConferenceEventHandler)(object)array[num];
                }
            }
            if (m_DataIncome != null)
            {
                array = m_DataIncome.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    DataIncome -= (DataIncomeEventHandler)(object)array[num];
                }
            }
            if (m_DataNext != null)
            {
                array = m_DataNext.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    DataNext -= (DataNextEventHandler)(object)array[num];
                }
            }
            if (m_DataAborted != null)
            {
                array = m_DataAborted.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    DataAborted -= (DataAbortedEventHandler)(object)array[num];
                }
            }
            if (m_TransportError != null)
            {
                array = m_TransportError.GetInvocationList();
                for (num = array.Length - 1; num >= 0; num--)
                {
                    TransportError -= (TransportErrorEventHandler)(object)array[num];
                }
            }
        }
        #endregion

        /// <summary>
        /// Applies only to the three section-engine imports from the second native library. The
        /// other imports keep the platform invoke default.
        /// </summary>
        private const CallingConvention SECTIONSRV_CALLING_CONVENTION = CallingConvention.Cdecl;

        /// <summary>
        /// Held in a static field, so the callback delegates stored in it stay reachable for as
        /// long as the class is loaded. Native code calls back through them after StartService
        /// returns, and the garbage collector must not reclaim them.
        /// </summary>
        private static HALStartParams m_StartParams;
        public const uint HAL_VERSION_MINOR = 16;
        public const uint HAL_VERSION_MAJOR = 2;
        public const uint HAL_VERSION = 131088; // (2 << 16) + 16

        private static UIntPtr m_Id = UIntPtr.Zero;
        /// <summary>
        /// The synchronized wrapper serializes Add and Remove from different threads. Keys are the
        /// int numbers that ConnectChannels returns, and values are HALCommutationInfo records.
        /// </summary>
        private static Hashtable m_Connections = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Zero until StartService is called with a positive srvMagic, which sets it to srvMagic *
        /// 1000000. ConnectChannels adds it to every commutation number it hands out.
        /// </summary>
        private static int m_ServerMagic = 0;
        /// <summary>
        /// Seeded in the static constructor from the current millisecond and advanced by
        /// ConnectChannels with Interlocked. It is reset to 1 once it reaches 1000000000.
        /// </summary>
        private static int m_CommutateCounter = 0;
        #region Delegate refs
        /// <summary>
        /// Backing fields of the events above. Each is null while it has no subscriber, and the
        /// callbacks test for that before invoking.
        /// </summary>
        private static LoginHandler m_Login = null;
        private static LogoffHandler m_Logoff = null;
        private static Logoff2Handler m_Logoff2 = null;
        private static ActionHandler m_Action = null;
        private static ActionParamHandler m_ActionParam = null;
        private static ActionParamHandler m_TestAction = null;
        private static FaxActionHandler m_FaxAction = null;
        private static ReadProfileHandler m_ReadProfile = null;
        private static WriteProfileHandler m_WriteProfile = null;
        private static GetLocalStringHandler m_GetLocalString = null;
        private static ExceptionCatchedHandler m_ExceptionCatched = null;
        private static SystemEventHandler m_SystemEvent = null;
        private static StreamDetectHandler m_StreamDetect = null;
        private static StreamLostHandler m_StreamLost = null;
        private static StreamIncomingCallHandler m_StreamIncomingCall = null;
        private static StreamSubscribeEventHandler m_StreamSubscribe = null;
        private static StreamSubscribeEventHandler m_StreamSubscribeReply = null;
        private static StreamSubscribeEventHandler m_StreamNotify = null;
        private static StreamSubscribeEventHandler m_StreamNotifyReply = null;
        private static ConferenceEventHandler m_ConferenceEvent = null;
        private static DataIncomeEventHandler m_DataIncome = null;
        private static DataNextEventHandler m_DataNext = null;
        private static DataAbortedEventHandler m_DataAborted = null;
        private static TransportErrorEventHandler m_TransportError = null;
        #endregion

        /// <summary>
        /// Current connection to the mixer helper process. ExecMixProcess creates or replaces it
        /// under m_MixerLock, and StopMixer uses it to ask the helper to exit.
        /// </summary>
        private static MixerTcpWrapper m_Mixer = null;
        /// <summary>
        /// Guards creation and replacement of m_Mixer, the periodic memory check in ExecMixProcess,
        /// and StopMixer.
        /// </summary>
        private static object m_MixerLock = new object();
        /// <summary>
        /// Set when the memory check finds the helper above its limit. The next TCP request waits
        /// out the rest of 10 seconds since the check, then drops m_Mixer so a new wrapper kills
        /// and restarts the helper.
        /// </summary>
        private static volatile bool m_MixerPause = false;
        /// <summary>
        /// Environment.TickCount, cast to uint, taken when the memory check runs. ExecMixProcess
        /// later subtracts it to get the elapsed milliseconds.
        /// </summary>
        private static volatile uint m_MixerLastCheckTick = 0;
        /// <summary>
        /// Counts TCP mixer requests since the last memory check. A count above 1000 triggers the
        /// next check.
        /// </summary>
        private static volatile int m_MixerCounter = 0;
        /// <summary>
        /// Set by StopService and StopCTI. While it is true, ExecMixProcess creates no new
        /// MixerTcpWrapper.
        /// </summary>
        private static volatile bool m_IsStopped = false;

        /// <summary>
        /// Runs once before the first use of any static member. It binds each callback slot of the
        /// native start parameters to the matching On* method, so the table is complete before
        /// StartService can pass it on.
        /// </summary>
        static HALServerSvc()
        {
            m_StartParams.dwVersion = HAL_VERSION;
            m_StartParams.pfnEvent = OnEvent;
            m_StartParams.pfnRegister = OnRegister;
            m_StartParams.pfnLogoff = OnLogoff;
            m_StartParams.pfnWriteProfile = OnWriteProfile;
            m_StartParams.pfnReadProfile = OnReadProfile;
            m_StartParams.pfnGetLocalString = OnGetLocalString;
            m_StartParams.pfnSystemEvent = OnSystemEvent;
            m_StartParams.pfnStreamDetect = OnStreamDetect;
            m_StartParams.pfnStreamLost = OnStreamLost;
            m_StartParams.pfnStreamIncomingCall = OnStreamIncomingCall;
            m_StartParams.pfnStreamSubscribeEvent = OnStreamSubscribe;
            m_StartParams.pfnConferenceEvent = OnConferenceEvent;
            m_StartParams.pfnDataEvent = OnDataEvent;
            m_StartParams.pfnTransportError = OnTransportError;
            // DateTime.Millisecond is 0 to 999, so the counter starts between 0 and 999000000. At
            // millisecond 250 it starts at 250000000, and the first ConnectChannels gets
            // 250000001.
            m_CommutateCounter = DateTime.Now.Millisecond * 1000000;
        }

        public static UIntPtr Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// m_IsStopped is set first, so a concurrent ExecMixProcess will not build a new mixer
        /// wrapper after StopMixer has asked the helper to exit. Only then is the native service
        /// stopped. Any exception is logged and not rethrown.
        /// </summary>
        public static void StopService()
        {
            try
            {
                m_IsStopped = true;
                StopMixer();
                HAL_StopService();
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService", "StopService()", exc.ToString());
            }
        }

        // ReSharper disable InconsistentNaming
        #region lanvaria.HALServerSvc.dll import

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartService(ref HALStartParams pParams);

        /// <summary>
        /// The native functions below report status through Result. The public wrappers compare
        /// that value against Result.ErrorBase.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopService();

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_RestartCTIServers();

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopCTIServers();

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_BeginWork();

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_EndWork();

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_SetThreadAffinity();

        /// <summary>
        /// EntryPoint binds the managed name GetMemoryUsage to the native export
        /// HAL_GetMemoryUsage.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", EntryPoint = "HAL_GetMemoryUsage")]
        private extern static long GetMemoryUsage();

        /// <summary>
        /// The native side writes the channel count through the ref argument.
        /// GetChannelDescription() then asks for each index below that count.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetChannelCount(ref uint pResult);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetChannelDescription(uint uIndex, ref ChannelDescription pDescr);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetChannelDescriptionByHandle(UIntPtr hChannel, ref ChannelDescription pDescr);

        /// <summary>
        /// CharSet.Unicode marshals the string argument as a UTF-16 pointer. Other imports marked
        /// this way pass their strings the same way.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_SetConfiguration(string wzConfig);

        /// <summary>
        /// The out handle is a global memory block holding UTF-16 text. The caller must lock, read,
        /// unlock and free it, as GetConfiguration does.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetConfiguration(out IntPtr phAppliedConfig);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_SetMapConfig(string wzNewConfig);

        /// <summary>
        /// Sends IP configuration text and receives a hardware configuration handle that must be
        /// read and freed in the same way as HAL_GetConfiguration's.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_UpdateMapConfig(string ip_config, out IntPtr hw_config);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetMapConfig(out IntPtr phAppliedConfig);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static void HAL_StartChannel(ref HALChannelId pAddress, string szName);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static void HAL_StopChannel(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static int HAL_GetCodecCount();

        /// <summary>
        /// Writes the codec code through ref and its name into the StringBuilder, whose capacity in
        /// characters is passed as dwSize.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static int HAL_GetCodecInfo(int codecIndex, ref int code, StringBuilder pBuf, uint dwSize);

        /// <summary>
        /// SizeParamIndex names the zero-based position of the count parameter for each array:
        /// dwKeyCount for pKeys and dwValCount for pValues.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static void HAL_CheckChannels(
            [
                MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)
            ]
                string[] pKeys,
            int dwKeyCount,
            [
                MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)
            ]
                string[] pValues,
            int dwValCount);

        /// <summary>
        /// bSpyMode is passed straight to the native library. ConnectChannels uses
        /// HAL_CommutateChannels, not this one.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_CommutateChannelTo(ref HALChannelId pAddressDst, ref HALChannelId pAddressSrc, bool bSpyMode);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_BreakChannelFrom(ref HALChannelId pAddressDst, ref HALChannelId pAddressSrc);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_CommutateChannels(ref HALChannelId pAddress1, ref HALChannelId pAddress2);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_BreakChannels(ref HALChannelId pAddress1, ref HALChannelId pAddress2);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StartTest(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopTest(ref HALChannelId pAddress);

        /// <summary>
        /// Fills the StringBuilder with up to dwSize characters. GetDTMFData passes 64.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_GetDTMFData(ref HALChannelId pAddress, StringBuilder pBuf, uint dwSize);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetChannelType(ref HALChannelId pAddress, ref ChannelType pResult);

        /// <summary>
        /// Returns two flags through refs. IsE1Channel reads pType and GetE1ChannelMode reads
        /// pMode.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsE1Channel(ref HALChannelId pAddress, ref bool pType, ref bool pMode);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsSynchronized(ref HALChannelId pAddress, ref bool pResult);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsHookUp(ref HALChannelId pAddress, ref bool pResult);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_GetCallerId(ref HALChannelId pAddress, StringBuilder pBuf, uint dwSize);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_GetUserId(ref HALChannelId pAddress, StringBuilder pBuf, uint dwSize);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_SetUserId(ref HALChannelId pAddress, string wzNumber);
		
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsCommutated(ref HALChannelId pAddress, ref bool pResult);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsCommutatedTo(ref HALChannelId pAddressDst, ref HALChannelId pAddressSrc, ref bool pResult);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ResetChannel(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_Flash(ref HALChannelId pAddress, uint duration);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_Abort(ref HALChannelId pAddress, bool bHookDown);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_HookUp(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_HookDown(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_Dial(ref HALChannelId pAddress, string szNumber, string szCallerId, bool bTone);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GenerateSignal(ref HALChannelId pAddress, ChannelSignal signalType);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_Ring(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartPlayFromFile(ref HALChannelId pAddress, string szFilePath, FilePlayMode mode);

        /// <summary>
        /// SizeParamIndex 2 points at dwSize, the count of file names in pFiles.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartPlayFromFiles(ref HALChannelId pAddress, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pFiles, uint dwSize);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopPlayFile(ref HALChannelId pAddress);

        /// <summary>
        /// Each element is marshaled as a UTF-16 string pointer. The count travels separately as
        /// dwCount.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_PlayQueueInfo(ref HALChannelId pAddress, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pFiles, uint dwCount);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_InitVADDetector(ref HALChannelId pAddress, string param);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartVADDetector(ref HALChannelId pAddress, string param);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopVADDetector(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartRecToFile(ref HALChannelId pAddress, string szFilePath);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopRecFile(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartRecSilence(ref HALChannelId pAddress, string param);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StopRecSilence(ref HALChannelId pAddress);

        /// <summary>
        /// SizeParamIndex 2 points at nCount, the number of source paths.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_MixFiles(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pSources, int nCount);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_JoinFiles2(string szFirst, string szSecond);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_JoinFiles3(string szTargetFile, string szFirst, string szSecond);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_MixFiles2(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pSources, int nCount, int rtpMode, int codec, bool align);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_JoinFiles2(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pSources, int nCount, int rtpMode, int codec, bool align);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ComputeVoices([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pSources, int nCount, out int avms, out int bvms);

        /// <summary>
        /// Declared with an explicit StdCall convention. input_files and output_files are parallel
        /// arrays of count paths.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private extern static Result HAL_CreateVoiceMap([MarshalAs(UnmanagedType.LPArray)] string[] input_files, int count, [MarshalAs(UnmanagedType.LPArray)] string[] output_files);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IsReadyForFax(ref HALChannelId pAddress, ref bool ready);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_GetFaxCapabilities(ref HALChannelId pAddress, ref FaxCapabilities caps);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartFaxReceiver(ref HALChannelId pAddress, string wzFileName);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopFaxReceiver(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_StartFaxTransmitter(ref HALChannelId pAddress, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] pFileNames, uint dwSize);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_StopFaxTransmitter(ref HALChannelId pAddress);

        /// <summary>
        /// GlobalLock, GlobalUnlock and GlobalFree read and release the global memory handles that
        /// the configuration functions return.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private extern static IntPtr GlobalLock(IntPtr hMem);

        [DllImport("Kernel32.dll")]
        private extern static bool GlobalUnlock(IntPtr hMem);

        [DllImport("Kernel32.dll")]
        private extern static IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// EntryPoint binds WriteLog to the native HAL_WriteLog. It logs a line tagged with the
        /// channel address.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", EntryPoint = "HAL_WriteLog", CharSet = CharSet.Unicode)]
        private extern static void WriteLog(ref HALChannelId pAddress, string szString);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_MakeCall(ref HALChannelId pAddress, string szNumber, string szCallerId, string szCallerName);

        /// <summary>
        /// SizeParamIndex 5 points at hdrCount, the number of extra header strings.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_MakeCallEx(ref HALChannelId pAddress, string szNumber, string szCallerId, string szCallerName,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)]
            string[] headers,
            uint hdrCount);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_IntercomCall(ref HALChannelId pAddress, string szNumber, string szCallerId, string szCallerName);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_IntercomCallEx(ref HALChannelId pAddress, string szNumber, string szCallerId, string szCallerName,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)]
            string[] headers,
            uint hdrCount);

        /// <summary>
        /// Internal rather than private, so other code in this assembly can call HAL_IP_ReferTo
        /// directly.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        internal extern static Result HAL_IP_ReferTo(ref HALChannelId pAddress, string szNumber, ref HALChannelId replace_to);

        /// <summary>
        /// hold is an int; IP_Hold passes 1 or 0 for its bool.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        internal extern static Result HAL_IP_Hold(ref HALChannelId pAddress, int hold);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_UpdateRegistrar(string xml);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_AllocateDynamicTrunk(ref Guid pStreamGuid, ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_FreeDynamicTrunk(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_SendDtmf(ref HALChannelId pAddress, char chTone);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_AnswerCall(ref HALChannelId pAddress);

        /// <summary>
        /// SizeParamIndex 2 points at hdrCount. The ProgressCallEx and BackringCallEx imports below
        /// use the same layout.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_AnswerCallEx(ref HALChannelId pAddress,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            string[] headers, 
            uint hdrCount);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_GetExtHeader(ref HALChannelId pAddress, string headerName, StringBuilder buffer, uint size);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_ProgressCall(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_ProgressCallEx(ref HALChannelId pAddress,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            string[] headers, 
            uint hdrCount);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_BackringCall(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_BackringCallEx(ref HALChannelId pAddress,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
            string[] headers, 
            uint hdrCount);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_DisconnectCall(ref HALChannelId pAddress);

        /// <summary>
        /// SizeParamIndex 4 points at hdrCount, which follows code and reason.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_DisconnectCallEx(ref HALChannelId pAddress, UInt16 code, string reason,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)]
            string[] headers, 
            uint hdrCount);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_RedirectCall(ref HALChannelId pAddress, UInt16 code3xx, string contact_uri, Int32 expires);

        /// <summary>
        /// SizeParamIndex 5 points at hdrCount, which follows code3xx, contact_uri and expires.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_RedirectCallEx(ref HALChannelId pAddress, UInt16 code3xx, string contact_uri, Int32 expires,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)]
            string[] headers, 
            uint hdrCount);
		
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_GetCallId(ref HALChannelId pAddress, StringBuilder sb, uint size);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_GetTrunkState(ref HALChannelId pAddress, ref IP_TrunkState state);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_RegStream(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_ReregisterStream(ref Guid streamGuid);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_RegisterStream(ref Guid streamGuid, string szLogin, string szPassword, bool autounreg);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_IP_UnregisterStream(ref Guid pStreamGuid);

        /// <summary>
        /// SUBSCRIBE_INFO is passed by reference. IP_SendSubscribe and IP_SendNotify fill it from a
        /// SubscribeInfo before the call.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_SendSubscribe(ref Guid pStreamGuid, ref SUBSCRIBE_INFO info);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_SendNotify(ref Guid pStreamGuid, ref SUBSCRIBE_INFO info);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_DestroySubscribe(ref Guid pStreamGuid, string szCallId);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_SendTextMessageToTrunk(ref HALChannelId pAddress, string szMessageText);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_IP_SendTextMessageToStream(ref Guid streamId, string callerid, string callername, string contenttype, string szMessageText);

        /// <summary>
        /// The remote address arrives as a UInt32 written through the ref argument.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_GetStreamRemoteAddress(ref Guid guid, ref UInt32 ipAddress);

        /// <summary>
        /// The new session handle is written through the ref argument. ConfCreateSession returns it
        /// to the caller.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfCreateSession(ref UIntPtr hRetSession);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfDestroySession(UIntPtr hSession);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfSetSessionMode(UIntPtr hSession, bool bActive);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfStartPlayFile(UIntPtr hSession, string szFileName, bool bLoop, int playMode);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfStartPlayFile2(UIntPtr hSession, string szFileName, bool bLoop, int playMode, int volumedivider);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfStopPlayFile(UIntPtr hSession);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfStartRecToFile(UIntPtr hSession, string szFileName);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfStopRecToFile(UIntPtr hSession);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfAddChannel(UIntPtr hSession, ref HALChannelId pAddress, ConfMode mode);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfDeleteChannel(UIntPtr hSession, ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfChannelSetActive(ref HALChannelId pAddress, bool bActive);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfSession_ChannelSetActive(UIntPtr hSession, ref HALChannelId pAddress, bool bActive);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfChannelSetLink(ref HALChannelId listener, ref HALChannelId source, bool link);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfSession_ChannelSetLink(UIntPtr hSession, ref HALChannelId listener, ref HALChannelId source, bool link);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfChannelGetLink(ref HALChannelId listener, ref HALChannelId source, ref bool link);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfSession_ChannelGetLink(UIntPtr hSession, ref HALChannelId listener, ref HALChannelId source, ref bool link);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfChannelStartPlayFile(ref HALChannelId pAddress, string szFileName, bool bLoop);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfSession_ChannelStartPlayFile(UIntPtr hSession, ref HALChannelId pAddress, string szFileName, bool bLoop);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfChannelStartPlayFileMode(ref HALChannelId pAddress, string szFileName, bool bLoop, int mode);

        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static Result HAL_ConfSession_ChannelStartPlayFileMode(UIntPtr hSession, ref HALChannelId pAddress, string szFileName, bool bLoop, int mode);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfChannelStopPlayFile(ref HALChannelId pAddress);

        [DllImport("lanvaria.HALServerSvc.dll")]
        private extern static Result HAL_ConfSession_ChannelStopPlayFile(UIntPtr hSession, ref HALChannelId pAddress);

        /// <summary>
        /// CharSet.Ansi marshals the address text as a narrow string, unlike most imports here.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet=CharSet.Ansi)]
        private extern static void HAL_BanAddress(string address, bool ban);

        /// <summary>
        /// The native side writes a text dump into buf, bounded by size characters.
        /// </summary>
        [DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
        private extern static void HAL_PrintMemoryMap(StringBuilder buf, int size);

        /// <summary>
        /// Section-engine functions come from a second native library and use the Cdecl convention
        /// set by SECTIONSRV_CALLING_CONVENTION.
        /// </summary>
        [DllImport("lanvaria.HALSectionSrv.dll", CharSet = CharSet.Unicode, CallingConvention = SECTIONSRV_CALLING_CONVENTION)]
        private extern static bool HAL_InitSectionEngine();

        [DllImport("lanvaria.HALSectionSrv.dll", CharSet = CharSet.Unicode, CallingConvention = SECTIONSRV_CALLING_CONVENTION)]
        private extern static void HAL_FreeSectionEngine();

        /// <summary>
        /// Each byte array travels with its own length, and the strings are marshaled as ANSI.
        /// </summary>
        [DllImport("lanvaria.HALSectionSrv.dll", CharSet = CharSet.Ansi, CallingConvention = SECTIONSRV_CALLING_CONVENTION)]
        private extern static bool HAL_RunSectionEngine(string g,
                                                        [MarshalAs(UnmanagedType.LPArray)] byte[] data1, uint size1,
                                                        [MarshalAs(UnmanagedType.LPArray)] byte[] data2, uint size2,
                                                        [MarshalAs(UnmanagedType.LPArray)] byte[] data3, uint size3,
                                                        string g2,
                                                        string g3);

        #endregion

        // ReSharper restore InconsistentNaming

        public static void SetThreadAffinity()
        {
            // The Result from the native call is discarded.
            HAL_SetThreadAffinity();
        }

        public static void StartService(string ipconfig, string settingsconfig)
        {
            // Passes srvMagic 0, which leaves m_ServerMagic at its current value.
            StartService(0, ipconfig, settingsconfig);
        }

        public static void StartService(int srvMagic, string ipconfig, string settingsconfig)
        {
            Result rslt = Result.Success;
            // The configuration strings go into the shared m_StartParams before the call.
            // RestartCTI later resends the same struct with these same strings.
            m_StartParams.wzIpConfig = ipconfig;
            m_StartParams.wzConfig = settingsconfig;
            rslt = HAL_StartService(ref m_StartParams);

            string ver = string.Format("version {0}.{1}", HAL_VERSION_MAJOR, HAL_VERSION_MINOR);
            Log.Write(ELogType.Information, "HALService", ver);

            // Tested before the ErrorBase check, so an already running service is only logged and
            // never throws. srvMagic is not applied in that case either.
            if (rslt == Result.AlreadyExist)
            {
                Log.Write(ELogType.HWError, "HALService", "Service Already started.");
                return;
            }

            // For srvMagic 7, m_ServerMagic becomes 7000000. Zero or a negative value keeps the
            // previous magic.
            if (srvMagic > 0)
            {
                m_ServerMagic = srvMagic*1000000;
            }

            // Codes at or above ErrorBase are failures. Any other code that is not Success is a
            // warning and is only logged below.
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            if (rslt != Result.Success)
            {
                Log.Write(ELogType.HWError, "HALService", "Service started with code " + rslt);
            }
        }

        public static void BeginWork()
        {
            // BeginWork and EndWork discard the native Result.
            HAL_BeginWork();
        }

        public static void EndWork()
        {
            HAL_EndWork();
        }

        /// <summary>
        /// Reads the channel count, then asks for each description by index 0 to count - 1. If the
        /// count stays 0, the method returns null rather than an empty array, so callers must check
        /// for null.
        /// </summary>
        public static ChannelDescription[] GetChannelDescription()
        {
            var uSize = (uint)0;
            var uRslt = HAL_GetChannelCount(ref uSize);

            if (uSize > 0)
            {
                var cdArr = new ChannelDescription[uSize];
                for (uint k = 0; k < uSize; k++)
                {
                    // Each description starts as a default value before the native call fills it.
                    var cd = new ChannelDescription();
                    HAL_GetChannelDescription(k, ref cd);
                    cdArr[k] = cd;
                }
                return cdArr;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string on success and throws a HALException for error results.
        /// </summary>
        public static string SetConfiguration(string config)
        {
            var rslt = HAL_SetConfiguration(config);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when the native side hands back a zero handle. Otherwise the
        /// method copies the text and frees the handle itself.
        /// </summary>
        public static string GetConfiguration()
        {
            var strConfig = string.Empty;
            var hAppliedConfig = IntPtr.Zero;

            var rslt = HAL_GetConfiguration(out hAppliedConfig);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            if (hAppliedConfig != IntPtr.Zero)
            {
                var dwAddr = GlobalLock(hAppliedConfig);
                // PtrToStringUni copies the UTF-16 text into a managed string before the block is
                // unlocked and freed, so the returned string stays valid.
                strConfig = Marshal.PtrToStringUni(dwAddr);
                GlobalUnlock(hAppliedConfig);
                GlobalFree(hAppliedConfig);
            }
            return strConfig;
        }

        public static void SetMapConfig(string config)
        {
            // Throws for results at or above ErrorBase, and ignores warnings.
            var rslt = HAL_SetMapConfig(config);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        /// <summary>
        /// Sends the IP configuration and returns the hardware configuration the native side
        /// produces. It uses the same lock, copy, unlock and free sequence as GetConfiguration.
        /// </summary>
        public static string UpdateMapConfig(string ip_config)
        {
            string strConfig = string.Empty;
            IntPtr hw_config = IntPtr.Zero;

            Result rslt = HAL_UpdateMapConfig(ip_config, out hw_config);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            if (hw_config != IntPtr.Zero)
            {
                IntPtr dwAddr = GlobalLock(hw_config);
                strConfig = Marshal.PtrToStringUni(dwAddr);
                GlobalUnlock(hw_config);
                GlobalFree(hw_config);
            }

            return strConfig;
        }

        /// <summary>
        /// Same handle handling as GetConfiguration, but for the map configuration.
        /// </summary>
        public static string GetMapConfig()
        {
            var strConfig = string.Empty;
            var hAppliedConfig = IntPtr.Zero;

            var rslt = HAL_GetMapConfig(out hAppliedConfig);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            if (hAppliedConfig != IntPtr.Zero)
            {
                var dwAddr = GlobalLock(hAppliedConfig);
                strConfig = Marshal.PtrToStringUni(dwAddr);
                GlobalUnlock(hAppliedConfig);
                GlobalFree(hAppliedConfig);
            }
            return strConfig;
        }

        public static void StartChannel(HALChannelId channel, string name)
        {
            // StartChannel and StopChannel return nothing because their native functions return
            // void.
            HAL_StartChannel(ref channel, name);
        }

        public static void StopChannel(HALChannelId channel)
        {
            HAL_StopChannel(ref channel);
        }

        /// <summary>
        /// Returns null when the native count is 0 or less.
        /// </summary>
        public static HALCodecInfo[] GetCodecs()
        {
            var iCount = HAL_GetCodecCount();
            var buf = new StringBuilder(128);
            if (iCount > 0)
            {
                var infos = new HALCodecInfo[iCount];
                for (int k = 0; k < iCount; k++)
                {
                    // The 128-character buffer is reused for every codec. ToString copies the name
                    // before the next call overwrites it. The code is written through ref straight
                    // into the array element.
                    HAL_GetCodecInfo(k, ref infos[k].code, buf, 128);
                    infos[k].name = buf.ToString();
                }
                return infos;
            }
            return null;
        }

        public static void CheckChannels(string[] keys, string[] values)
        {
            // keys and values are passed with their own lengths. A null array throws at .Length
            // before the native call.
            HAL_CheckChannels(keys, keys.Length, values, values.Length);
        }

        public static bool GetChannelDescription(UIntPtr pointId, ref ChannelDescription cd)
        {
            // Any result other than exact Success, including a warning, returns false. On success
            // a log line is written through the native logger, tagged with the channel's address.
            if (HAL_GetChannelDescriptionByHandle(pointId, ref cd) == Result.Success)
            {
                WriteLog(ref cd.Address, "HAL Wrapper Started.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs exactly two channels, which are joined in both directions. Returns a number that
        /// later identifies the pair to ReconnectChannels.
        /// </summary>
        public static int ConnectChannels(HALChannelId[] channels)
        {
            if (channels.Length != 2)
            {
                // For a count other than two, the error names channels[0]. An empty array throws
                // IndexOutOfRangeException at that index instead.
                throw new HALException(channels[0].PointId, channels[0].Index, Result.ErrBadParameters);
            }
            var ci = new HALCommutationInfo();
            ci.ChannelSrc = channels[0];
            ci.ChannelDst = channels[1];
            ci.Duplex = true;
            // The native commutation happens before a number is drawn, so a failed call records
            // nothing and leaves the counter untouched.
            var rslt = HAL_CommutateChannels(ref channels[0], ref channels[1]);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channels[0].PointId, channels[0].Index, rslt);
            }
            // Increment returns the new value, which is used even when it equals 1000000000. After
            // that the counter is set to 1, so the next call gets 2.
            var iHash = Interlocked.Increment(ref m_CommutateCounter);
            if (iHash == 1000000000)
            {
                Interlocked.Exchange(ref m_CommutateCounter, 1);
            }
            // Example: with m_ServerMagic 7000000 and iHash 250000001, the hash is 257000001.
            ci.Hash = m_ServerMagic + iHash;
            // Hashtable.Add throws ArgumentException if the key is already present, after the
            // channels have been joined.
            m_Connections.Add(ci.Hash, ci);
            return ci.Hash;
        }

        /// <summary>
        /// Breaks a commutation recorded by ConnectChannels. An unknown call leaves rslt at
        /// ErrorBase, so it throws a HALException with a zero PointId and index 0.
        /// </summary>
        public static void ReconnectChannels(int call, HALChannelId[] channels)
        {
            var ci = m_Connections[call] as HALCommutationInfo;
            var rslt = Result.ErrorBase;
            var pointId = UIntPtr.Zero;
            uint index = 0;

            if (ci != null)
            {
                // The record is removed before the break is attempted, so the call number is
                // forgotten even if the break fails.
                m_Connections.Remove(ci.Hash);
                // Without explicit channels, the recorded pair is broken with its destination
                // first. Otherwise channels[0] and channels[1] are used, so the array needs at
                // least two elements.
                if (channels == null || channels.Length == 0)
                {
                    pointId = ci.ChannelDst.PointId;
                    index = ci.ChannelDst.Index;
                    rslt = HAL_BreakChannels(ref ci.ChannelDst, ref ci.ChannelSrc);
                }
                else
                {
                    pointId = channels[0].PointId;
                    index = channels[0].Index;
                    rslt = HAL_BreakChannels(ref channels[0], ref channels[1]);
                }
            }
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(pointId, index, rslt);
            }
        }

        public static void StartTest(HALChannelId channel)
        {
            var rslt = HAL_StartTest(ref channel);
            if (rslt > Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopTest(HALChannelId channel)
        {
            var rslt = HAL_StopTest(ref channel);
            if (rslt > Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void TestDriver()
        {

        }

        public static string GetDTMFData(HALChannelId channel)
        {
            // Up to 64 characters of collected digits are read. Error results throw with the
            // channel's address.
            var buf = new StringBuilder(64);
            var rslt = HAL_GetDTMFData(ref channel, buf, 64);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return buf.ToString();
        }

        public static ChannelType GetChannelType(HALChannelId channel)
        {
            // Undefined is returned if the native side succeeds without writing a type.
            var result = ChannelType.Undefined;
            var rslt = HAL_GetChannelType(ref channel, ref result);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result;
        }

        /// <summary>
        /// Returns only the type flag and drops the mode. The overload below and GetE1ChannelMode
        /// expose the mode.
        /// </summary>
        public static bool IsE1Channel(HALChannelId channel)
        {
            var type = false;
            var mode = false;
            var rslt = HAL_IsE1Channel(ref channel, ref type, ref mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return type;
        }

        public static bool IsE1Channel(HALChannelId channel, out bool mode)
        {
            var type = false;
            mode = false;
            var rslt = HAL_IsE1Channel(ref channel, ref type, ref mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return type;
        }

        public static bool GetE1ChannelMode(HALChannelId channel)
        { 
            var type = false;
            var mode = false;
            var rslt = HAL_IsE1Channel(ref channel, ref type, ref mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return mode;
        }

        public static bool IsSynchronized(HALChannelId channel)
        {
            var result = false;
            var rslt = HAL_IsSynchronized(ref channel, ref result);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result;
        }

        public static bool IsHookUp(HALChannelId channel)
        {
            var result = false;
            var rslt = HAL_IsHookUp(ref channel, ref result);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result;
        }

        public static string GetCallerId(HALChannelId channel)
        {
            // Caller id is read into a 2048-character buffer.
            var buf = new StringBuilder(2048);
            var rslt = HAL_GetCallerId(ref channel, buf, 2048);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return buf.ToString();
        }

        public static string GetE1UserId(HALChannelId channel)
        {
            // The user id is read into a 1024-character buffer.
            var buf = new StringBuilder(1024);
            var rslt = HAL_GetUserId(ref channel, buf, 1024);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return buf.ToString();
        }

        public static void ResetChannel(HALChannelId channel)
        {
            var rslt = HAL_ResetChannel(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void Flash(HALChannelId channel, uint duration)
        {
            var rslt = HAL_Flash(ref channel, duration);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void Abort(HALChannelId channel, bool HookDown)
        {
            // HookDown is passed unchanged as the native bHookDown flag.
            var rslt = HAL_Abort(ref channel, HookDown);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void HookUp(HALChannelId channel)
        {
            var rslt = HAL_HookUp(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void HookDown(HALChannelId channel)
        {
            var rslt = HAL_HookDown(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartRecToFile(HALChannelId channel, string filePath)
        {
            var rslt = HAL_StartRecToFile(ref channel, filePath);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartPlayFromFile(HALChannelId channel, string filePath)
        {
            // Plays with FilePlayMode.Signal unless a mode is given.
            StartPlayFromFile(channel, filePath, FilePlayMode.Signal);
        }

        public static void StartPlayFromFile(HALChannelId channel, string filePath, FilePlayMode mode)
        {
            var rslt = HAL_StartPlayFromFile(ref channel, filePath, mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartPlayFromFiles(HALChannelId channel, string[] files)
        {
            // The file count comes from files.Length, so a null array throws before the native
            // call.
            var rslt = HAL_StartPlayFromFiles(ref channel, files, (uint)files.Length);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void PlayQueueInfo(HALChannelId channel, string[] files)
        {
            // The queue's file names are passed with their count.
            var rslt = HAL_PlayQueueInfo(ref channel, files, (uint)files.Length);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopRecFile(HALChannelId channel)
        {
            var rslt = HAL_StopRecFile(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopPlayFile(HALChannelId channel)
        {
            var rslt = HAL_StopPlayFile(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartRecSilence(HALChannelId channel)
        {
            // Passes a null parameter string to the native silence recorder.
            var rslt = HAL_StartRecSilence(ref channel, null);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopRecSilence(HALChannelId channel)
        {
            var rslt = HAL_StopRecSilence(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void InitVADDetector(HALChannelId channel, string param)
        {
            // The parameter string is passed to the native detector unchanged.
            var rslt = HAL_InitVADDetector(ref channel, param);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartVADDetector(HALChannelId channel, string param)
        {
            var rslt = HAL_StartVADDetector(ref channel, param);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopVADDetector(HALChannelId channel)
        {
            var rslt = HAL_StopVADDetector(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void Dial(HALChannelId channel, string number, bool tone)
        {
            // Dials without a caller id by passing null.
            var rslt = HAL_Dial(ref channel, number, null, tone);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void Dial(HALChannelId channel, string number, string callerId, bool tone)
        {
            var rslt = HAL_Dial(ref channel, number, callerId, tone);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void GenerateSignal(HALChannelId channel, ChannelSignal signalType)
        {
            var rslt = HAL_GenerateSignal(ref channel, signalType);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void Ring(HALChannelId channel)
        {
            var rslt = HAL_Ring(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        /// <summary>
        /// Client for the separate lanvaria.HALMixerApp process. Mixing and analysis requests are
        /// forwarded over TCP, and the helper is restarted when it cannot be reached.
        /// </summary>
        public class MixerTcpWrapper
        {
            /// <summary>
            /// Created in CreateServerObject and used for every remote call the wrapper makes.
            /// </summary>
            private TcpSocketProtocol m_TcpManager;
            /// <summary>
            /// Connection handle returned by ConnectToServer. IsConnectionEstablished inspects its
            /// socket.
            /// </summary>
            private COkTcpConnection m_Conn;

            /// <summary>
            /// Used in this class only as a timed wait, between retries and after killing or
            /// starting the helper.
            /// </summary>
            private static ManualResetEvent m_StopEvent = ResourceCounter.CreateEvent(false);

            /// <summary>
            /// Loops until the helper is running and reachable, with no upper bound on tries, so a
            /// caller can block here for a long time. ExecMixProcess calls it while holding
            /// m_MixerLock, so other mixer requests wait as well.
            /// </summary>
            public MixerTcpWrapper(bool killproc)
            {
                var iTryCount = 0;
                var finish = false;
                while (!finish)
                {
                    try
                    {
                        CheckStartProcess(killproc);
                        CreateServerObject();
                        finish = true;
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc.ToString());

                        finish = false;
                        iTryCount++;
                        // The running helper is killed after every third failure, so after tries
                        // 3, 6, 9 and so on, giving the next try a fresh process. Each failure is
                        // followed by a 5000 ms wait.
                        if (iTryCount % 3 == 0 && CheckProcess())
                        {
                            KillProcess();
                        }
                        m_StopEvent.WaitOne(5000, false);
                    }
                }
            }

            private bool CheckProcess()
            {
                var result = false;
                // True when any process with the helper's name exists, whoever started it.
                var procl = Process.GetProcessesByName("lanvaria.HALMixerApp");
                if (procl != null && procl.Length > 0)
                {
                    result = true;
                }
                return result;
            }

            /// <summary>
            /// Kills every process named lanvaria.HALMixerApp. Because checkname is false the name
            /// is not checked again.
            /// </summary>
            public void KillProcess()
            {
                // Each kill is followed by a 200 ms wait in TryEndProcess, and a failure to kill
                // one process does not stop the loop.
                Log.Write("Searching process HALMixer...");
                var procl = Process.GetProcessesByName("lanvaria.HALMixerApp");
                if (procl != null)
                {
                    foreach (var pr in procl)
                    {
                        TryEndProcess(pr, false);
                    }
                }
            }

            /// <summary>
            /// When checkname is true, only processes whose lowercased name contains the helper's
            /// name are killed. The outer empty catch swallows errors such as reading the name of a
            /// process that has already exited.
            /// </summary>
            private void TryEndProcess(Process pr, bool checkname)
            {
                try
                {
                    if (!checkname || pr.ProcessName.ToLower().IndexOf("lanvaria.halmixerapp") >= 0)
                    {
                        try
                        {
                            Log.Write("Process HALMixer found active. Closing...");
                            pr.Kill();
                            m_StopEvent.WaitOne(200, false);
                        }
                        catch (Exception exc)
                        {
                            Log.Write(exc.ToString());
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Returns true if the helper was already running or was started and found afterwards.
            /// Returns false if the executable is missing or no helper exists after the start. The
            /// constructor still goes on to CreateServerObject in either case.
            /// </summary>
            private bool CheckStartProcess(bool killproc)
            {
                if (killproc)
                {
                    KillProcess();
                }

                if (!CheckProcess())
                {
                    var sAppPath = Path.Combine(Application.StartupPath, "lanvaria.HALMixerApp.exe");
                    if (File.Exists(sAppPath))
                    {
                        var exeAppConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                        if (exeAppConfig == null || exeAppConfig == "")
                        {
                            exeAppConfig = Application.ExecutablePath + ".config";
                        }
                        exeAppConfig = Path.GetFileName(exeAppConfig);

                        // Both this and CreateServerObject read MixerTcpPort with the default
                        // 4051, so the helper listens on the port the wrapper connects to.
                        var iTcpPort = Utils.IsNullInt(AppConfiguration.AppSettings["MixerTcpPort"], 4051);
                        var iPrLevel = Utils.IsNullInt(AppConfiguration.AppSettings["MixerProcessPriority"], -2);

                        Log.Write("Starting new process HALRemoteMixer...");
                        var processStartInfo = new ProcessStartInfo();

                        processStartInfo.Arguments = string.Format("-oktellmixerservice port={0}", iTcpPort);
                        processStartInfo.FileName = sAppPath;

                        processStartInfo.CreateNoWindow = true;
                        processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        var prMixer = Process.Start(processStartInfo);
                        ProcessPriorityClass pr = ProcessPriorityClass.Normal;
                        // Maps the configured level to a priority class: -2 Idle, -1 BelowNormal,
                        // 0 Normal, 1 AboveNormal, 2 High, 3 RealTime. Any other value keeps
                        // Normal.
                        switch (iPrLevel)
                        {
                            case -2:
                                {
                                    pr = ProcessPriorityClass.Idle;
                                }
                                break;
                            case -1:
                                {
                                    pr = ProcessPriorityClass.BelowNormal;
                                }
                                break;
                            case 0:
                                {
                                    pr = ProcessPriorityClass.Normal;
                                }
                                break;
                            case 1:
                                {
                                    pr = ProcessPriorityClass.AboveNormal;
                                }
                                break;
                            case 2:
                                {
                                    pr = ProcessPriorityClass.High;
                                }
                                break;
                            case 3:
                                {
                                    pr = ProcessPriorityClass.RealTime;
                                }
                                break;
                        }
                        // Setting the priority throws if the process has already exited. The
                        // exception reaches the constructor's retry loop.
                        prMixer.PriorityClass = pr;
                        Log.Write("Process HALMixer started");
                        // Waits TcpWaitBeforeConnection milliseconds, 1000 by default, to give the
                        // helper time to open its port.
                        var iSleep = Utils.IsNullInt(AppConfiguration.AppSettings["TcpWaitBeforeConnection"], 1000);
                        m_StopEvent.WaitOne(iSleep, false);
                    }
                    else
                    {
                        Log.Write("Executable file (lanvaria.HALMixerApp.exe) not found");
                        return false;
                    }

                    // Confirms the helper is still alive after the wait, so a process that exits
                    // at once is reported here.
                    if (!CheckProcess())
                    {
                        Log.Write("Can not obtain process HALMixer after start ");
                        return false;
                    }
                }
                else
                {
                    Log.Write("Process HALMixer found active");
                }

                return true;
            }

            /// <summary>
            /// Connects to the helper with MixerTcpAddress and MixerTcpPort, defaulting to
            /// localhost and 4051. It then pings and starts a 5-second keep-alive chain. Any
            /// exception leaves the constructor to retry.
            /// </summary>
            private void CreateServerObject()
            {
                var sPort = AppConfiguration.AppSettings["MixerTcpPort"];
                if (sPort == null || sPort == string.Empty)
                {
                    sPort = "4051";
                }

                var sServer = AppConfiguration.AppSettings["MixerTcpAddress"];
                if (sServer == null || sServer == string.Empty)
                {
                    sServer = "localhost";
                }

                Log.Write("Connecting HALMixer-TCP (" + "tcp://" + sServer + ":" + sPort + ")...");
                m_TcpManager = new TcpSocketProtocol();
                m_TcpManager.DefaultTimeout = 0;
                m_TcpManager.TimeoutMaxQueryWaitSync = 127500;
                m_TcpManager.FilterTargetInvocationException = true;
                m_TcpManager.AsyncThreadLimitEnable = true;
                m_TcpManager.AsyncThreadLimitName = "HALMixer";
                m_TcpManager.AsyncThreadLimitCount = 100;
                m_TcpManager.AsyncThreadX1LimitCount = 1;
                m_TcpManager.AsyncThreadX2LimitCount = 1;
                m_TcpManager.AsyncThreadX3LimitCount = 1;
                m_TcpManager.AsyncThreadX4LimitCount = 1;
                m_TcpManager.AsyncThreadX5LimitCount = 1;
                // A wait handle used only for the 50 ms pause between connection attempts. The
                // finally block disposes it even when the last attempt throws.
                var hEvent = ResourceCounter.CreateEvent(false);
                var count = 0;
                try
                {
                    while (true)
                    {
                        try
                        {
                            // ushort.Parse is inside the retry block, so a port setting that is
                            // not a number fails every attempt and is rethrown like a connection
                            // error.
                            m_Conn = m_TcpManager.ConnectToServer(sServer, ushort.Parse(sPort), this);
                            break;
                        }
                        catch (Exception exc)
                        {
                            count++;
                            ApiEvent.WaitForEventCtrl(hEvent, 50);
                            // Rethrows on the 101st failure, after about 100 pauses of 50 ms.
                            if (count > 100)
                            {
                                throw exc;
                            }
                        }
                    }
                }
                finally
                {
                    ResourceCounter.DisposeEvent(ref hEvent);
                }
                Log.Write("HALMixer-TCP connected");
                try
                {
                    // A first ping failure gets one retry after 1000 ms. A second failure is
                    // wrapped as "Ping error" for the constructor to catch.
                    Ping();
                }
                catch
                {
                    try
                    {
                        m_StopEvent.WaitOne(1000, false);
                        Ping();
                    }
                    catch (Exception exc)
                    {
                        Log.Write("HAL-TCP Ping Error");
                        throw new Exception("Ping error", exc);
                    }
                }
                // Schedules PingTimer after 5000 ms.
                GlobalTimer.StartTimer(this, 5000.0, new MethodInvoker(this.PingTimer), true);
                Log.Write("HALMixer-TCP manager called successfully");
            }

            public void PingTimer()
            {
                // Pings and reschedules itself only while connected, so the chain ends once the
                // connection drops.
                if (IsConnectionEstablished)
                {
                    Ping();
                    GlobalTimer.StartTimer(this, 5000.0, new MethodInvoker(this.PingTimer), true);
                }
            }

            public bool IsConnectionEstablished
            {
                get
                {
                    // Needs a connection object, a socket and a Connected flag. ExecMixProcess
                    // uses this to decide whether to rebuild the wrapper.
                    return m_Conn != null && m_Conn.UnderlyingSocket != null && m_Conn.UnderlyingSocket.Connected;
                }
            }

            public bool IsPingTimeout
            {
                get
                {
                    // Reads the remote property. The cast to bool throws if the helper returns
                    // null.
                    return (bool)(m_TcpManager.ExecRemotePropertyGet("IsPingTimeout", m_Conn));
                }
            }

            public void Ping()
            {
                // A one-way binary call with no response awaited, so only errors raised while
                // sending reach the caller.
                var pRpcCall = new CRemoteExecParam();
                pRpcCall.querytype = EQueryType.TOW;
                pRpcCall.conn = m_Conn;
                pRpcCall.method = "Ping";
                pRpcCall.methodparams = null;
                pRpcCall.waitresponse = false;
                pRpcCall.oneway = true;
                pRpcCall.msgtype = ETcpMsgType.Binary;
                pRpcCall.seriaziled = null;
                m_TcpManager.ExecRemoteMethod(pRpcCall);
            }

            public void Exit()
            {
                // Asks the helper to run its Exit method. StopMixer sends it only while connected.
                m_TcpManager.ExecRemoteMethod("Exit", null, m_Conn, true);
            }

            public object ExecMethod(string arguments)
            {
                // The whole request text travels as a single parameter. The helper's reply, a bool
                // or an object array, is returned unchanged for the callers to interpret.
                var p = new object[] { arguments };
                return m_TcpManager.ExecRemoteMethod("ExecMethod", p, m_Conn, true);
            }

            public int GetVirtualMemory()
            {
                object[] p = null;

                // The reply is unboxed to int. ExecMixProcess compares it with 1024 to decide on a
                // restart.
                return (int)(m_TcpManager.ExecRemoteMethod("GetVirtualMemory", p, m_Conn, true));
            }
        }

        /// <summary>
        /// Monitor.Enter with a ref flag lets the finally block release the lock only if it was
        /// actually taken. m_Mixer itself is left in place.
        /// </summary>
        private static void StopMixer()
        {
            var objLock = false;
            try
            {
                Monitor.Enter(m_MixerLock, ref objLock);
                try
                {
                    if (m_Mixer != null && m_Mixer.IsConnectionEstablished)
                    {
                        m_Mixer.Exit();
                    }
                }
                catch (Exception exc)
                {
                    Log.Write(exc.ToString());
                }
            }
            finally
            {
                if (objLock)
                {
                    Monitor.Exit(m_MixerLock);
                }
            }
        }

        /// <summary>
        /// Mode 1 starts the helper as a console process for this one request. Any other mode sends
        /// the request to the long-lived helper over TCP. Failures give false, and otherwise the
        /// helper's reply is returned.
        /// </summary>
        private static object ExecMixProcess(int mode, string arg)
        {
            object result = false;

            if (mode == 1)
            {
                try
                {
                    string path = Application.StartupPath;
                    string exeNamef = "lanvaria.HALMixerApp.exe";
                    string execExePath = Path.Combine(path, exeNamef);
                    var start = new CStartProcessInfo();
                    start.Arguments = "-oktellmixerconsole";
                    start.Asynchronously = false;
                    start.CheckExec = true;
                    // The console input is an 8-digit, zero-padded length followed by the text
                    // itself. For example, "abc" becomes "00000003abc".
                    start.ConsoleInput = arg.Length.ToString("00000000") + arg;
                    start.ConsoleIO = CStartProcessInfo.EConsoleIO.InputOutput;
                    start.FilePath = execExePath;
                    start.IsRelativePath = false;
                    start.Mode = CStartProcessInfo.EMode.NormalWindow;
                    start.ProcessPriority = ProcessPriorityClass.Idle;
                    start.WaitExec = true;

                    var info = new CProcessWaitInfo();
                    var axAdd = ConsoleProcess.ExecProcess(start, info);
                    if (!axAdd)
                    {
                        return false;
                    }
                    // The request counts as done when the helper's console output starts with "1".
                    result = info.OutputString.StartsWith("1");
                }
                catch (Exception exc)
                {
                    Log.Write(exc.ToString());
                    result = false;
                }
            }
            else
            {
                try
                {
                    // Fast path: a connected, unpaused mixer skips the lock. The conditions are
                    // read again inside the lock because another thread may already have rebuilt
                    // the wrapper.
                    if (m_Mixer == null || !m_Mixer.IsConnectionEstablished || m_MixerPause)
                    {
                        lock (m_MixerLock)
                        {
                            if (m_MixerPause)
                            {
                                // Unsigned subtraction gives the elapsed milliseconds even across
                                // a TickCount wrap. Checked at 1000 and now 4000, it gives 3000,
                                // so the sleep is 7000 ms. After more than 10 seconds Math.Max
                                // makes it 0.
                                var pauseTime = ((uint)(Environment.TickCount)) - m_MixerLastCheckTick;
                                m_MixerPause = false;
                                Thread.Sleep(Math.Max(0, 10000 - (int)pauseTime));
                                // Dropping the wrapper makes the next block build a new one with
                                // killproc true, which kills the old helper and starts a fresh
                                // one.
                                m_Mixer = null;
                            }
                            if (m_Mixer == null || !m_Mixer.IsConnectionEstablished)
                            {
                                try
                                {
                                    // Once m_IsStopped is set, no wrapper is created and the check
                                    // that follows returns false.
                                    if (!m_IsStopped)
                                    {
                                        m_Mixer = new MixerTcpWrapper(true);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Log.Write(exc.ToString());
                                    // Returning inside lock still releases m_MixerLock, because
                                    // the lock statement exits through a finally.
                                    return false;
                                }
                            }
                        }
                    }
                    if (m_Mixer == null || !m_Mixer.IsConnectionEstablished)
                    {
                        return false;
                    }

                    var mixResult = m_Mixer.ExecMethod(arg);
                    m_MixerCounter++;

                    // The counter is checked again under the lock, so only one thread resets it
                    // and queries the helper's memory. A value above 1024 sets the pause, which
                    // takes effect on the next request.
                    if (m_MixerCounter > 1000)
                    {
                        bool objLock = false;
                        try
                        {
                            Monitor.Enter(m_MixerLock, ref objLock);
                            if (m_MixerCounter > 1000)
                            {
                                m_MixerCounter = 0;
                                m_MixerLastCheckTick = ((uint)(Environment.TickCount));
                                var memoryUsed = m_Mixer.GetVirtualMemory();
                                if (memoryUsed > 1024)
                                {
                                    m_MixerPause = true;
                                }
                            }
                        }
                        finally
                        {
                            if (objLock)
                            {
                                Monitor.Exit(m_MixerLock);
                            }
                        }
                    }
                    result = mixResult;
                }
                catch (Exception exc)
                {
                    Log.Write(exc.ToString());
                    result = false;
                }
            }

            return result;
        }

        public static bool MixFiles(string target, string sourceA, string sourceB)
        {
            string[] sources = new string[2];
            sources[0] = sourceA;
            sources[1] = sourceB;

            // MixerModeMP3 defaults to 2. Zero keeps work in the native library, 1 routes helper
            // requests through a console process, and other values route them over TCP.
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;
            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                // Helper requests are CRLF-separated key=value lines with sources numbered from 0,
                // for example "method=MixFiles", "target=out.wav", "source0=a.wav",
                // "source1=b.wav".
                args.Append("method=MixFiles\r\n");
                args.Append(string.Format("target={0}\r\n", target));
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                object error = ExecMixProcess(iModeMP3, args.ToString());
                // Only a boxed bool true counts as success. Null, an object array or any other
                // reply gives false.
                return (error is bool && (bool)error);
            }
            else
            {
                // Success means exactly Result.Success here, so a native warning also returns
                // false.
                return (HAL_MixFiles(target, sources, sources.Length) == Result.Success);
            }
        }

        public static bool MixFiles(string target, string[] sources)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;
            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                // Uses the method name MixFiles_FullHAL for an arbitrary number of sources.
                args.Append("method=MixFiles_FullHAL\r\n");
                args.Append(string.Format("target={0}\r\n", target));
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                return (HAL_MixFiles(target, sources, sources.Length) == Result.Success);
            }
        }

        public static bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec, bool align)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;

            // Each of the seven MP3 codecs listed selects the helper path when MixerModeMP3 is not
            // zero. For example, MIX_CODEC_MP3_64KB with MixerModeMP3 = 1 goes to the console
            // helper, and with 0 to HAL_MixFiles2.
            switch (codec)
            {
                case HALMixCodec.MIX_CODEC_MP3_8KB:
                case HALMixCodec.MIX_CODEC_MP3_16KB:
                case HALMixCodec.MIX_CODEC_MP3_24KB:
                case HALMixCodec.MIX_CODEC_MP3_32KB:
                case HALMixCodec.MIX_CODEC_MP3_48KB:
                case HALMixCodec.MIX_CODEC_MP3_64KB:
                case HALMixCodec.MIX_CODEC_MP3_128KB:
                    formatMP3 = true;
                    break;
            }

            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                args.Append("method=MixFiles\r\n");
                args.Append(string.Format("target={0}\r\n", target));
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                // mode, codec and align are sent as integers, with align as 1 or 0.
                args.Append(string.Format("mode={0}\r\n", (int)mode));
                args.Append(string.Format("codec={0}\r\n ", (int)codec));
                args.Append(string.Format("align={0}\r\n", (align ? 1 : 0)));

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                // Non-MP3 codecs, or MixerModeMP3 = 0, mix natively with the given mode, codec and
                // align flag.
                return (HAL_MixFiles2(target, sources, sources.Length, (int)mode, (int)codec, align) == Result.Success);
            }
        }

        public static bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;

            switch (codec)
            {
                case HALMixCodec.MIX_CODEC_MP3_8KB:
                case HALMixCodec.MIX_CODEC_MP3_16KB:
                case HALMixCodec.MIX_CODEC_MP3_24KB:
                case HALMixCodec.MIX_CODEC_MP3_32KB:
                case HALMixCodec.MIX_CODEC_MP3_48KB:
                case HALMixCodec.MIX_CODEC_MP3_64KB:
                case HALMixCodec.MIX_CODEC_MP3_128KB:
                    formatMP3 = true;
                    break;
            }

            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                args.Append("method=MixFiles\r\n");
                args.Append(string.Format("target={0}\r\n", target));
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                args.Append(string.Format("mode={0}\r\n", (int)mode));
                args.Append(string.Format("codec={0}\r\n ", (int)codec));

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                // Same as the overload above, but the native call always gets align false and the
                // helper request carries no align line.
                return (HAL_MixFiles2(target, sources, sources.Length, (int)mode, (int)codec, false) == Result.Success);
            }
        }

        public static bool JoinFiles(string targetFile, string firstFile, string secondFile)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;
            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                // The two files become source0 and source1 of a helper join request written to
                // targetFile.
                args.Append("method=JoinFiles\r\n");
                args.Append(string.Format("target={0}\r\n", targetFile));
                args.Append(string.Format("source0={0}\r\n", firstFile));
                args.Append(string.Format("source1={0}\r\n", secondFile));

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                // The native path writes the joined audio into targetFile.
                return (HAL_JoinFiles3(targetFile, firstFile, secondFile) == Result.Success);
            }
        }

        public static bool JoinFiles(string firstFile, string secondFile)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;
            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                args.Append("method=JoinFiles\r\n");
                // firstFile is named as both target and source0, so the helper's request asks for
                // the result in the first file.
                args.Append(string.Format("target={0}\r\n", firstFile));
                args.Append(string.Format("source0={0}\r\n", firstFile));
                args.Append(string.Format("source1={0}\r\n", secondFile));

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                // Calls the two-string native join. The file that receives the result is not
                // visible here.
                return (HAL_JoinFiles2(firstFile, secondFile) == Result.Success);
            }
        }

        public static bool JoinFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec)
        {
            int iModeMP3 = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeMP3"], 2);
            bool execMixer = (iModeMP3 != 0);
            bool formatMP3 = false;

            switch (codec)
            {
                case HALMixCodec.MIX_CODEC_MP3_8KB:
                case HALMixCodec.MIX_CODEC_MP3_16KB:
                case HALMixCodec.MIX_CODEC_MP3_24KB:
                case HALMixCodec.MIX_CODEC_MP3_32KB:
                case HALMixCodec.MIX_CODEC_MP3_48KB:
                case HALMixCodec.MIX_CODEC_MP3_64KB:
                case HALMixCodec.MIX_CODEC_MP3_128KB:
                    formatMP3 = true;
                    break;
            }

            // MP3 codecs with a non-zero MixerModeMP3 go to the helper with mode and codec. Other
            // codecs use the native join with align false.
            if (execMixer && formatMP3)
            {
                var args = new StringBuilder();
                args.Append("method=JoinFiles\r\n");
                args.Append(string.Format("target={0}\r\n", target));
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                args.Append(string.Format("mode={0}\r\n", (int)mode));
                args.Append(string.Format("codec={0}\r\n ", (int)codec));

                object error = ExecMixProcess(iModeMP3, args.ToString());
                return (error is bool && (bool)error);
            }
            else
            {
                return (HAL_JoinFiles2(target, sources, sources.Length, (int)mode, (int)codec, false) == Result.Success);
            }
        }

        public static bool ComputeVoices(string[] sources, out int avms, out int bvms)
        {
            // MixerModeCompute defaults to 2. Zero computes natively, and any other value sends
            // the work to the TCP helper, because mode 2 is passed whatever the setting is.
            int iModeComputing = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeCompute"], 2);
            bool execMixer = (iModeComputing != 0);

            if (!execMixer)
            {
                return (HAL_ComputeVoices(sources, sources.Length, out avms, out bvms) == Result.Success);
            }
            else
            {
                // The outputs are zeroed first, so every false return below leaves them defined.
                avms = 0;
                bvms = 0;

                var args = new StringBuilder();
                args.Append("method=ComputeVoices\r\n");
                int k;
                for (k = 0; k < sources.Length; k++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", k, sources[k]));
                }

                object error = ExecMixProcess(2, args.ToString());
                if (error == null)
                {
                    return false;
                }
                else if (error is object[])
                {
                    var arr = error as object[];
                    // The helper reply must be an object array of at least three items: [0] a bool
                    // success flag, [1] avms and [2] bvms. Elements of other types throw
                    // InvalidCastException to the caller.
                    if (arr.Length < 3)
                    {
                        return false;
                    }
                    else
                    {
                        avms = (int)arr[1];
                        bvms = (int)arr[2];
                        return ((bool)(arr[0]));
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Produces a binary voice map for all sources in target. Native code or the helper first
        /// writes one text file of '0' and '1' characters per source, and those files are then
        /// packed into bytes and deleted.
        /// </summary>
        public static bool CreateVoiceMap(string[] sources, string target)
        {
            string[] target_voice = new string[sources.Length];
            int k;
            for (k = 0; k < sources.Length; k++)
            {
                // Each intermediate file sits next to its source with the extension changed, for
                // example "rec\a.wav" becomes "rec\a.voicemap".
                target_voice[k] = Path.ChangeExtension(sources[k], ".voicemap");
            }

            bool result = false;

            int iModeComputing = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeCompute"], 2);
            bool execMixer = (iModeComputing != 0);
            if (!execMixer)
            {
                result = (HAL_CreateVoiceMap(sources, sources.Length, target_voice) == Result.Success);
            }
            else
            {
                var args = new StringBuilder();
                args.Append("method=CreateVoiceMap\r\n");
                int n;
                for (n = 0; n < sources.Length; n++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", n, sources[n]));
                }
                int t;
                for (t = 0; t < target_voice.Length; t++)
                {
                    args.Append(string.Format("target{0}={1}\r\n", t, target_voice[t]));
                }

                object error = ExecMixProcess(2, args.ToString());
                if (error == null)
                {
                    return false;
                }
                else if (error is bool)
                {
                    result = (bool)error;
                }
                else
                {
                    return false;
                }
            }
            if (result)
            {
                var amapl = new byte[target_voice.Length][];
                var amapll = new int[target_voice.Length];
                for (k = 0; k < target_voice.Length; k++)
                {
                    string file = target_voice[k];
                    if (File.Exists(file))
                    {
                        // The reader detects a byte-order mark, and the file is closed before it
                        // is deleted so the delete is not blocked by an open handle.
                        var sr = new StreamReader(file, Encoding.UTF8, true);
                        var stream = sr.ReadToEnd();
                        sr.Close();
                        File.Delete(file);
                        int length = stream.Length;

                        // One byte per 8 characters, rounded up. For length 10 that gives (10 - 1)
                        // / 8 + 1 = 2. For an empty file, integer division of -1 by 8 gives 0, so
                        // one zero byte is allocated and the loop does not run.
                        int bytecount = (length - 1) / 8 + 1;
                        var amap = new byte[bytecount];

                        int si = 0;
                        int ai = 0;

                        while (length > si)
                        {
                            int blockLength = Math.Min(8, length - si);
                            string blockstring = stream.Substring(si, blockLength);
                            si += blockLength;
                            if (blockstring.Length < 8)
                            {
                                // A short last block is padded with '0' on the right, so its
                                // characters become the byte's high bits. For example,
                                // "1011000011" packs to "10110000" = 176 and "11000000" = 192.
                                blockstring = blockstring.Insert(blockstring.Length, new string('0', 8 - blockstring.Length));
                            }
                            // Parses the 8 characters as base 2, first character as the most
                            // significant bit. Any character other than '0' or '1' throws
                            // FormatException.
                            amap[ai++] = Convert.ToByte(blockstring, 2);
                        }

                        amapl[k] = amap;
                        amapll[k] = length;
                    }
                }

                FileStream fs = null;
                bool written = false;
                try
                {
                    // FileMode.Create truncates an existing target. For each source the file gets
                    // the packed byte count, then the character count, each as a 4-byte
                    // BitConverter int, then the packed bytes.
                    fs = new FileStream(target, FileMode.Create);
                    for (int k2 = 0; k2 < amapl.Length; k2++)
                    {
                        var amap = amapl[k2];
                        int len = amap.Length;
                        var bytelen = BitConverter.GetBytes(len);
                        fs.Write(bytelen, 0, bytelen.Length);

                        var bitlen = BitConverter.GetBytes(amapll[k2]);
                        fs.Write(bitlen, 0, bitlen.Length);
                    
                        fs.Write(amap, 0, amap.Length);
                    }
                    fs.Flush();
                    written = true;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    // If writing did not finish, the partial target is deleted and the exception
                    // continues to the caller.
                    if (!written)
                    {
                        File.Delete(target);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same conversion as the overload above, but returns the packed maps of the first two
        /// sources through the refs and writes no file. It needs at least two sources. alen and
        /// blen receive the character counts, that is the number of bits before padding. The refs
        /// are left untouched when result is false.
        /// </summary>
        public static bool CreateVoiceMap(string[] sources, ref byte[] amap, ref byte[] bmap, ref int alen, ref int blen)
        {
            string[] target_voice = new string[sources.Length];
            int k;
            for (k = 0; k < sources.Length; k++)
            {
                target_voice[k] = Path.ChangeExtension(sources[k], ".voicemap");
            }

            bool result = false;

            int iModeComputing = Utils.IsNullInt(AppConfiguration.AppSettings["MixerModeCompute"], 2);
            bool execMixer = (iModeComputing != 0);
            if (!execMixer)
            {
                result = (HAL_CreateVoiceMap(sources, sources.Length, target_voice) == Result.Success);
            }
            else
            {
                var args = new StringBuilder();
                args.Append("method=CreateVoiceMap\r\n");
                int n;
                for (n = 0; n < sources.Length; n++)
                {
                    args.Append(string.Format("source{0}={1}\r\n", n, sources[n]));
                }
                int t;
                for (t = 0; t < target_voice.Length; t++)
                {
                    args.Append(string.Format("target{0}={1}\r\n", t, target_voice[t]));
                }

                object error = ExecMixProcess(2, args.ToString());
                if (error == null)
                {
                    return false;
                }
                else if (error is bool)
                {
                    result = (bool)error;
                }
                else
                {
                    return false;
                }
            }
            if (result)
            {
                var amapl = new byte[target_voice.Length][];
                var amapll = new int[target_voice.Length];
                for (int k2 = 0; k2 < target_voice.Length; k2++)
                {
                    string file = target_voice[k2];
                    if (File.Exists(file))
                    {
                        var sr = new StreamReader(file, Encoding.UTF8, true);
                        var stream = sr.ReadToEnd();
                        sr.Close();
                        File.Delete(file);
                        int length = stream.Length;

                        int bytecount = (length - 1) / 8 + 1;
                        var tmpmap = new byte[bytecount];

                        int si = 0;
                        int ai = 0;

                        while (length > si)
                        {
                            int blockLength = Math.Min(8, length - si);
                            string blockstring = stream.Substring(si, blockLength);
                            si += blockLength;
                            if (blockstring.Length < 8)
                            {
                                blockstring = blockstring.Insert(blockstring.Length, new string('0', 8 - blockstring.Length));
                            }
                            tmpmap[ai++] = Convert.ToByte(blockstring, 2);
                        }

                        amapl[k2] = tmpmap;
                        amapll[k2] = length;
                    }
                }

                amap = amapl[0];
                bmap = amapl[1];
                alen = amapll[0];
                blen = amapll[1];
            }
            return result;
        }

        /// <summary>
        /// Runs the same sequence as StopService, including the mixer exit and stopping the native
        /// service, but logs under the StopCTI label.
        /// </summary>
        public static void StopCTI()
        {
            try
            {
                m_IsStopped = true;
                StopMixer();
                HAL_StopService();
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService", "StopCTI()", exc.ToString());
            }
        }

        public static void RestartCTI()
        {
            Result rslt = Result.Success;
            // Resends the m_StartParams last filled by StartService, with the same callbacks and
            // configuration strings.
            rslt = HAL_StartService(ref m_StartParams);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            // Non-error results other than Success are logged as warnings instead of thrown.
            if (rslt != Result.Success)
            {
                Log.Write(ELogType.HWError, "HALService", "CTI Servers restarted with code " + rslt);
            }
        }

        public static void IP_MakeCall(HALChannelId channel, string number, string callerId, string callerName)
        {
            var rslt = HAL_IP_MakeCall(ref channel, number, callerId, callerName);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_MakeCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers)
        {
            // The header count comes from headers.Length, so a null array throws
            // NullReferenceException before the native call. The same applies to every *Ex method
            // below.
            var rslt = HAL_IP_MakeCallEx(ref channel, number, callerId, callerName, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_IntercomCall(HALChannelId channel, string number, string callerId, string callerName)
        {
            var rslt = HAL_IP_IntercomCall(ref channel, number, callerId, callerName);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_IntercomCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers)
        {
            var rslt = HAL_IP_IntercomCallEx(ref channel, number, callerId, callerName, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_ReferTo(HALChannelId channel, string number, HALChannelId replace_to)
        {
            var rslt = HAL_IP_ReferTo(ref channel, number, ref replace_to);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_Hold(HALChannelId channel, bool hold)
        {
            // The native function takes an int flag, so true becomes 1 and false becomes 0.
            var rslt = HAL_IP_Hold(ref channel, hold ? 1 : 0);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_UpdateRegistrar(string xml)
        {
            // Unlike the other IP methods, errors here are logged but not thrown.
            var rslt = HAL_IP_UpdateRegistrar(xml);

            if (rslt >= Result.ErrorBase)
            {
                Log.Write(ELogType.HWError, "HALService", "Error on update registrar.");
            }
        }

        public static HALChannelId IP_AllocateDynamicTrunk(Guid streamId)
        {
            // Starts as a default id. On error, the exception reports whatever PointId and Index
            // the native side left in it.
            var id = new HALChannelId();
            var rslt = HAL_IP_AllocateDynamicTrunk(ref streamId, ref id);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(id.PointId, id.Index, rslt);
            }
            return id;
        }

        public static void IP_FreeDynamicTrunk(HALChannelId channel)
        {
            var rslt = HAL_IP_FreeDynamicTrunk(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_SendDtmf(HALChannelId channel, char tone)
        {
            var rslt = HAL_IP_SendDtmf(ref channel, tone);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_AnswerCall(HALChannelId channel)
        {
            var rslt = HAL_IP_AnswerCall(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_AnswerCallEx(HALChannelId channel, string[] headers)
        {
            var rslt = HAL_IP_AnswerCallEx(ref channel, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static string IP_GetCustomHeader(HALChannelId channel, string header_name)
        {
            // The buffer holds 4097 characters while the native side is told 4096, leaving one
            // spare slot.
            var result = new StringBuilder(4097);
            var rslt = HAL_IP_GetExtHeader(ref channel, header_name, result, 4096);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result.ToString();
        }

        public static void IP_BackringCall(HALChannelId channel)
        {
            var rslt = HAL_IP_BackringCall(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_BackringCallEx(HALChannelId channel, string[] headers)
        {
            var rslt = HAL_IP_BackringCallEx(ref channel, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_ProgressCall(HALChannelId channel)
        {
            var rslt = HAL_IP_ProgressCall(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_ProgressCallEx(HALChannelId channel, string[] headers)
        {
            var rslt = HAL_IP_ProgressCallEx(ref channel, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_DisconnectCall(HALChannelId channel)
        {
            var rslt = HAL_IP_DisconnectCall(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_DisconnectCallEx(HALChannelId channel, UInt16 code, string reason, string[] headers)
        {
            var rslt = HAL_IP_DisconnectCallEx(ref channel, code, reason, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_RedirectCall(HALChannelId channel, UInt16 code3xx, string contact_uri, Int32 expires)
        {
            var rslt = HAL_IP_RedirectCall(ref channel, code3xx, contact_uri, expires);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_RedirectCallEx(HALChannelId channel, UInt16 code3xx, string contact_uri, Int32 expires, string[] headers)
        {
            var rslt = HAL_IP_RedirectCallEx(ref channel, code3xx, contact_uri, expires, headers, (uint)headers.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static string IP_GetCallId(HALChannelId channel)
        {
            // The call id is read into a 256-character buffer.
            var result = new StringBuilder(256);
            var rslt = HAL_IP_GetCallId(ref channel, result, 256);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result.ToString();
        }

        public static IP_TrunkState IP_GetTrunkState(HALChannelId channel)
        {
            // NotAvailable is returned if the native side succeeds without writing a state.
            IP_TrunkState state = IP_TrunkState.NotAvailable;
            var rslt = HAL_IP_GetTrunkState(ref channel, ref state);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return state;
        }

        public static void IP_RegStream(HALChannelId channel)
        {
            var rslt = HAL_IP_RegStream(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_RegStream(Guid streamGuid)
        {
            // The Guid overload re-registers an existing stream through HAL_IP_ReregisterStream.
            // The channel overload uses HAL_IP_RegStream.
            var rslt = HAL_IP_ReregisterStream(ref streamGuid);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_RegisterStream(Guid streamGuid, string szLogin, string szPassword, bool autounreg)
        {
            var rslt = HAL_IP_RegisterStream(ref streamGuid, szLogin, szPassword, autounreg);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_UnregisterStream(Guid streamGuid)
        {
            var rslt = HAL_IP_UnregisterStream(ref streamGuid);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_SendSubscribe(Guid streamGuid, SubscribeInfo info)
        {
            SUBSCRIBE_INFO subinfo = new SUBSCRIBE_INFO();
            // SubscribeInfo.Write copies the managed fields into the native struct before sending.
            info.Write(ref subinfo);
            var rslt = HAL_IP_SendSubscribe(ref streamGuid, ref subinfo);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_SendNotify(Guid streamGuid, SubscribeInfo info)
        {
            SUBSCRIBE_INFO subinfo = new SUBSCRIBE_INFO();
            // Allocates 2048 bytes from the COM task allocator for the body, which info.Write
            // fills while setting dwContentLength.
            subinfo.pContent = Marshal.AllocCoTaskMem(2048);
            subinfo.dwContentSize = 2048;
            subinfo.dwContentLength = 0;
            info.Write(ref subinfo);
            // When no content was written, the buffer is freed at once and the pointer cleared, so
            // the native side sees no body.
            if (subinfo.dwContentLength == 0)
            {
                Marshal.FreeCoTaskMem(subinfo.pContent);
                subinfo.pContent = IntPtr.Zero;
            }
            var rslt = HAL_IP_SendNotify(ref streamGuid, ref subinfo);
            // Otherwise the buffer is freed after the native call returns, so native code must not
            // keep the pointer beyond the call.
            if (subinfo.pContent != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(subinfo.pContent);
            }
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_DestroySubscribe(Guid streamGuid, string callId)
        {
            var rslt = HAL_IP_DestroySubscribe(ref streamGuid, callId);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void IP_SendTextMessageToTrunk(HALChannelId channel, string messageText)
        {
            var rslt = HAL_IP_SendTextMessageToTrunk(ref channel, messageText);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void IP_SendTextMessageToStream(Guid streamId, string callerid, string callername, string contenttype, string messageText)
        {
            var rslt = HAL_IP_SendTextMessageToStream(ref streamId, callerid, callername, contenttype, messageText);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static UInt32 GetStreamRemoteAddress(Guid streamId)
        {
            UInt32 intAddress = 0;
            var rslt = HAL_GetStreamRemoteAddress(ref streamId, ref intAddress);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            return intAddress;
        }

        public static void IP_BanAddress(System.Net.IPAddress address)
        {
            // The address is sent as its ToString text and banned. The overloads below can also
            // lift the ban. No result is reported.
            HAL_BanAddress(address.ToString(), true);
        }

        public static void IP_BanAddress(System.Net.IPAddress address, bool ban)
        {
            HAL_BanAddress(address.ToString(), ban);
        }

        public static void IP_BanAddress(string address, bool ban)
        {
            HAL_BanAddress(address, ban);
        }

        public static string PrintMemoryMap()
        {
            // Gives the native side a buffer of 1024 * 512 = 524288 characters for the dump.
            int size = 1024 * 512;
            var str = new StringBuilder(size);
            HAL_PrintMemoryMap(str, size);
            return str.ToString();
        }

        public static bool IsReadyForFax(HALChannelId channel)
        {
            var result = false;
            var rslt = HAL_IsReadyForFax(ref channel, ref result);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
            return result;
        }

        public static void GetFaxCapabilities(HALChannelId channel, ref FaxCapabilities caps)
        {
            var rslt = HAL_GetFaxCapabilities(ref channel, ref caps);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartFaxReceiver(HALChannelId channel, string fileName)
        {
            var rslt = HAL_StartFaxReceiver(ref channel, fileName);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopFaxReceiver(HALChannelId channel)
        {
            var rslt = HAL_StopFaxReceiver(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StartFaxTransmitter(HALChannelId channel, string[] fileNames)
        {
            var rslt = HAL_StartFaxTransmitter(ref channel, fileNames, (uint)fileNames.Length);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static void StopFaxTransmitter(HALChannelId channel)
        {
            var rslt = HAL_StopFaxTransmitter(ref channel);

            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(channel.PointId, channel.Index, rslt);
            }
        }

        public static bool HasFax(HALChannelId channel)
        {
            FaxCapabilities caps = new FaxCapabilities();
            // GetFaxCapabilities throws on native errors, so HasFax throws rather than returning
            // false. Otherwise fax is present when the format is anything other than FaxType.None.
            GetFaxCapabilities(channel, ref caps);
            return (caps.Format != FaxType.None);
        }

        // ================== Conference methods =====================
        public static UIntPtr ConfCreateSession()
        {
            // The conference wrappers report errors with a zero PointId and index 0, even when a
            // channel is involved.
            var hRetSession = UIntPtr.Zero;
            var rslt = HAL_ConfCreateSession(ref hRetSession);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            return hRetSession;
        }

        public static void ConfDestroySession(UIntPtr iSession)
        {
            var rslt = HAL_ConfDestroySession(iSession);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfSetSessionMode(UIntPtr iSession, bool active)
        {
            var rslt = HAL_ConfSetSessionMode(iSession, active);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfStartPlayFile(UIntPtr iSession, string fileName, bool loop, ConfPlayMode playMode)
        {
            var rslt = HAL_ConfStartPlayFile(iSession, fileName, loop, (int)playMode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfStartPlayFile2(UIntPtr iSession, string fileName, bool loop, ConfPlayMode playMode, int volumedivider)
        {
            var rslt = HAL_ConfStartPlayFile2(iSession, fileName, loop, (int)playMode, volumedivider);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfStopPlayFile(UIntPtr iSession)
        {
            var rslt = HAL_ConfStopPlayFile(iSession);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfStartRecToFile(UIntPtr iSession, string fileName)
        {
            var rslt = HAL_ConfStartRecToFile(iSession, fileName);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfStopRecToFile(UIntPtr iSession)
        {
            var rslt = HAL_ConfStopRecToFile(iSession);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfAddChannel(UIntPtr iSession, HALChannelId channel, bool active)
        {
            // The bool becomes ConfMode 1 for active and 0 for inactive. The overload below takes
            // the mode directly.
            var rslt = HAL_ConfAddChannel(iSession, ref channel, (ConfMode)(active ? 1 : 0));
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfAddChannel(UIntPtr iSession, HALChannelId channel, ConfMode mode)
        {
            var rslt = HAL_ConfAddChannel(iSession, ref channel, mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfDeleteChannel(UIntPtr iSession, HALChannelId channel)
        {
            var rslt = HAL_ConfDeleteChannel(iSession, ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelSetActive(HALChannelId channel, bool active)
        {
            var rslt = HAL_ConfChannelSetActive(ref channel, active);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelSetActive(UIntPtr iSession, HALChannelId channel, bool active)
        {
            // Overloads with a session handle call the HAL_ConfSession_* variant. Those without
            // one call the channel-only variant.
            var rslt = HAL_ConfSession_ChannelSetActive(iSession, ref channel, active);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelSetLink(HALChannelId listener, HALChannelId source, bool link)
        {
            // listener and source are passed in that order, and link chooses between setting and
            // clearing the link between them.
            var rslt = HAL_ConfChannelSetLink(ref listener, ref source, link);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelSetLink(UIntPtr iSession, HALChannelId listener, HALChannelId source, bool link)
        {
            var rslt = HAL_ConfSession_ChannelSetLink(iSession, ref listener, ref source, link);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static bool ConfChannelGetLink(HALChannelId listener, HALChannelId source)
        {
            var result = false;
            // The link state is written through the ref flag, which stays false if the native side
            // does not set it.
            var rslt = HAL_ConfChannelGetLink(ref listener, ref source, ref result);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            return result;
        }

        public static bool ConfChannelGetLink(UIntPtr iSession, HALChannelId listener, HALChannelId source)
        {
            var result = false;
            var rslt = HAL_ConfSession_ChannelGetLink(iSession, ref listener, ref source, ref result);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
            return result;
        }

        public static void ConfChannelStartPlayFile(HALChannelId channel, string fileName, bool loop)
        {
            var rslt = HAL_ConfChannelStartPlayFile(ref channel, fileName, loop);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelStartPlayFileMode(HALChannelId channel, string fileName, bool loop, ConfPlayMode mode)
        {
            var rslt = HAL_ConfChannelStartPlayFileMode(ref channel, fileName, loop, (int)mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelStartPlayFile(UIntPtr iSession, HALChannelId channel, string fileName, bool loop)
        {
            var rslt = HAL_ConfSession_ChannelStartPlayFile(iSession, ref channel, fileName, loop);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelStartPlayFileMode(UIntPtr iSession, HALChannelId channel, string fileName, bool loop, ConfPlayMode mode)
        {
            var rslt = HAL_ConfSession_ChannelStartPlayFileMode(iSession, ref channel, fileName, loop, (int)mode);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelStopPlayFile(HALChannelId channel)
        {
            var rslt = HAL_ConfChannelStopPlayFile(ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        public static void ConfChannelStopPlayFile(UIntPtr iSession, HALChannelId channel)
        {
            var rslt = HAL_ConfSession_ChannelStopPlayFile(iSession, ref channel);
            if (rslt >= Result.ErrorBase)
            {
                throw new HALException(UIntPtr.Zero, 0, rslt);
            }
        }

        // ============================================================
        public static void SEInit()
        {
            // The bool from the native initializer is discarded.
            HAL_InitSectionEngine();
        }

        public static void SEFree()
        {
            HAL_FreeSectionEngine();
        }

        public static void SERun(string g, byte[] b1, byte[] b2, byte[] b3, string g2, string g3)
        {
            // ReSharper disable UnusedVariable
            bool result = HAL_RunSectionEngine(g, b1, (uint)b1.Length, b2, (uint)b2.Length, b3, (uint)b3.Length, g2, g3);
            // ReSharper restore UnusedVariable
        }

        // ------------- callbacks

        private static bool OnRegister(ref HALPointInfo pPoint)
        {
            // Converts the native point record and asks the Login handlers whether to accept it.
            // Without a handler the point is refused with false.
            var point = new PointInfo();
            // HostName arrives as a UTF-16 pointer and is copied into a managed string.
            point.HostName = Marshal.PtrToStringUni(pPoint.HostName);
            point.Address.PointId = pPoint.Id;
            point.Address.Index = pPoint.Index;
            point.Type = pPoint.Type;
            return m_Login != null && m_Login(point);
        }

        private static void OnLogoff(ref HALChannelId pAddress, LogoffReason reason)
        {
            // Both events fire for one logoff when both have subscribers, Logoff first.
            if (m_Logoff != null)
            {
                m_Logoff(pAddress.PointId);
            }
            if (m_Logoff2 != null)
            {
                m_Logoff2(pAddress.PointId, reason);
            }
        }

        /// <summary>
        /// Branches are tested in order: test flag, exception report, fax range, then events
        /// without and with a parameter. Exceptions from handlers are logged here and never
        /// propagate back into native code.
        /// </summary>
        private static void OnEvent(ref HALChannelId pAddress, ChannelEvent halEvent, IntPtr wzParam)
        {
            try
            {
                if ((halEvent & ChannelEvent.TestFlag) != 0)
                {
                    // The flag bit is masked off, so a test event for X reaches TestAction as X. A
                    // null parameter becomes an empty string.
                    m_TestAction(pAddress, (halEvent & ~ChannelEvent.TestFlag), wzParam == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(wzParam));
                }
                else if (halEvent == ChannelEvent.ExceptionCatched)
                {
                    // ReSharper disable AssignNullToNotNullAttribute
                    if (m_ExceptionCatched != null)
                    {
                        var excStr = Marshal.PtrToStringUni(wzParam);
                        var exc = string.Empty;
                        var st = string.Empty;
                        if (excStr != null)
                        {
                            // Splits at the first ":e:". For example, "Timeout:e:at Run" yields
                            // "Timeout" and "at Run". Without the marker, both parts stay empty.
                            var pos = excStr.IndexOf(":e:");
                            if (pos != -1)
                            {
                                exc = excStr.Substring(0, pos);
                                st = excStr.Substring(pos + 3);
                            }
                        }
                        m_ExceptionCatched(pAddress, exc, st);
                    }
                    // ReSharper restore AssignNullToNotNullAttribute
                }
                else if (halEvent >= ChannelEvent.FaxRecvDone && halEvent <= ChannelEvent.FaxSendError)
                {
                    if (m_FaxAction != null)
                    {
                        // Here the pointer value itself holds the FaxError code.
                        var faxErr = (FaxError)wzParam.ToInt32();
                        m_FaxAction(pAddress, halEvent, faxErr);
                    }
                    else
                    {
                        // Without a fax subscriber the same code is passed as its decimal text,
                        // so a zero code is passed as "0".
                        var info = wzParam.ToInt32().ToString();
                        if (m_ActionParam != null) m_ActionParam(pAddress, halEvent, info);
                    }
                }
                else if (m_Action != null && wzParam == IntPtr.Zero)
                {
                    m_Action(pAddress, halEvent);
                }
                else if (m_ActionParam != null && wzParam != IntPtr.Zero)
                {
                    var s_param = Marshal.PtrToStringUni(wzParam);
                    m_ActionParam(pAddress, halEvent, s_param);

                }
                else
                {
                    var msg = "Unhandled event: " + halEvent;
                    if (wzParam != IntPtr.Zero)
                    {
                        msg = msg + " with param '" + Marshal.PtrToStringUni(wzParam) + '\'';
                    }
                    Log.Write(ELogType.HWError, "HALService.dll", msg);
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", "OnEvent handler failed with exception " + exc.ToString());
            }
        }

        private static void OnWriteProfile(IntPtr szKey, IntPtr szValue)
        {
            if (m_WriteProfile != null)
            {
                // Both strings are copied out of native memory before the handler runs.
                var key = Marshal.PtrToStringUni(szKey);
                var val = Marshal.PtrToStringUni(szValue);
                m_WriteProfile(key, val);
            }
        }

        private static bool OnReadProfile(IntPtr szKey, IntPtr szValue, uint dwSize)
        {
            // The key is converted first, because both the handler and the configuration fallback
            // need it.
            var key = Marshal.PtrToStringUni(szKey);
            var val = "";
            if (m_ReadProfile != null)
            {
                val = m_ReadProfile(key);
            }
            else
            {
                // Without a ReadProfile handler, the value comes from the application settings. A
                // missing key gives null and therefore an empty answer.
                val = AppConfiguration.AppSettings.Get(key);
            }

            var result = false;

            if (val != null && val.Length > 0)
            {
                // dwSize is a capacity in characters, since each char is written as 2 bytes. With
                // dwSize 4 and "hello", 4 <= 5 gives count 3, so "hel" plus a terminator is
                // written.
                var chars = val.ToCharArray();
                // The value is cut to dwSize - 1 characters, leaving room for the terminator.
                var count = dwSize <= chars.Length ? (int)dwSize - 1 : chars.Length;
                Marshal.Copy(chars, 0, szValue, count);
                // The terminator is written at byte offset count * 2, just after the copied
                // characters. For example, "abc" copies 6 bytes and writes the null at offset 6.
                // The copy and the terminator fit in a buffer of dwSize characters.
                Marshal.WriteInt16(szValue, count * sizeof(short), 0);
                result = true;
            }
            else
            {
                // A null or empty value writes only a terminator and returns false.
                Marshal.WriteInt16(szValue, 0);
            }

            return result;
        }

        private static bool OnGetLocalString(IntPtr szKey, IntPtr szValue, int dwSize)
        {
            var key = Marshal.PtrToStringUni(szKey);
            var val = "";
            if (m_GetLocalString != null)
            {
                val = m_GetLocalString(key);
            }
            var result = false;

            if (val != null && val.Length > 0)
            {
                var chars = val.ToCharArray();
                // Same limit as OnReadProfile, with an int size. With dwSize 10 and "hello", count
                // is 5 and the terminator lands at byte offset 10.
                var count = dwSize <= chars.Length ? dwSize - 1 : chars.Length;
                Marshal.Copy(chars, 0, szValue, count);
                Marshal.WriteInt16(szValue, count * sizeof(short), 0);
                result = true;
            }
            else
            {
                // With no handler or an empty value, an empty string is written and false is
                // returned.
                Marshal.WriteInt16(szValue, 0);
            }

            return result;
        }

        private static void OnSystemEvent(IntPtr key, IntPtr value)
        {
            if (m_SystemEvent != null)
            {
                // Both strings are converted from UTF-16 pointers and passed to the handlers
                // together.
                m_SystemEvent(Marshal.PtrToStringUni(key), Marshal.PtrToStringUni(value));
            }
        }

        private static void OnStreamDetect(ref Guid streamId, IntPtr pHandlers, uint uCount, IntPtr contactUri, int registeredCount)
        {
            if (m_StreamDetect != null)
            {
                // pHandlers points to uCount native pointer-sized handles. Each one becomes a
                // channel id with index 0.
                var channels = new HALChannelId[uCount];
                for (uint i = 0; i < uCount; i++)
                {
                    // Reads the handle at byte offset i * UIntPtr.Size, so on a 64-bit process i =
                    // 2 reads at offset 16. The ToInt64 and ulong conversion keeps the bits
                    // unchanged.
                    channels[i].PointId = new UIntPtr((ulong)Marshal.ReadIntPtr(pHandlers, (int)i * UIntPtr.Size).ToInt64());
                    channels[i].Index = 0;
                }
                m_StreamDetect(streamId, channels, Marshal.PtrToStringUni(contactUri), registeredCount);
            }
        }

        private static void OnStreamLost(ref Guid streamId, UInt16 reasonCode, IntPtr reasonText, IntPtr contactUri, int registeredCount)
        {
            if (m_StreamLost != null)
            {
                // Reason text and contact URI are copied from UTF-16 pointers before the handlers
                // run.
                m_StreamLost(streamId, reasonCode, Marshal.PtrToStringUni(reasonText), Marshal.PtrToStringUni(contactUri), registeredCount);
            }
        }

        private static bool OnStreamIncomingCall(ref Guid streamId, IntPtr callerId, IntPtr calledId, IntPtr contactUri, ref UIntPtr receiverTrunk)
        {
            // Cleared first, so the native side sees a zero trunk when there is no handler or the
            // handler declines.
            receiverTrunk = UIntPtr.Zero;
            if (m_StreamIncomingCall != null)
            {
                var ch = new HALChannelId(UIntPtr.Zero, 0);
                var result = m_StreamIncomingCall(streamId, Marshal.PtrToStringUni(callerId), Marshal.PtrToStringUni(calledId), Marshal.PtrToStringUni(contactUri), ref ch);
                // Only an accepted call passes the handler's chosen channel PointId back; the
                // Index the handler sets is not returned.
                receiverTrunk = result ? ch.PointId : UIntPtr.Zero;
                return result;

            }
            return false;
        }

        private static void OnStreamSubscribe(ref Guid streamGuid, SubscribeEvent eventType, IntPtr infoPtr)
        {
            // Wraps the native subscription data so handlers can read and change it through the
            // ref argument.
            var info = new SubscribeInfo(infoPtr);
            switch (eventType)
            {
                case SubscribeEvent.Subscribe:
                    if (m_StreamSubscribe != null) m_StreamSubscribe(streamGuid, ref info);
                    break;
                case SubscribeEvent.SubscribeReply:
                    if (m_StreamSubscribeReply != null) m_StreamSubscribeReply(streamGuid, ref info);
                    break;
                case SubscribeEvent.Notify:
                    if (m_StreamNotify != null) m_StreamNotify(streamGuid, ref info);
                    break;
                case SubscribeEvent.NotifyReply:
                    if (m_StreamNotifyReply != null) m_StreamNotifyReply(streamGuid, ref info);
                    break;
            }
            // Written back to the same native pointer after every dispatch, even for an event type
            // that matched no case or had no handler.
            info.Write(infoPtr);
        }

        private static void OnConferenceEvent(UIntPtr hSession, ConfSessionEvent sessionEvent, ref HALChannelId channel)
        {
            if (m_ConferenceEvent != null)
            {
                // The channel is passed to the handlers as received from the native side.
                m_ConferenceEvent(hSession, sessionEvent, channel);
            }
        }

        private static bool OnDataEvent(ref HALChannelId pAddress, IntPtr szTag, IntPtr hStream, IntPtr pData, Int32 len, bool bEOS)
        {
            var result = false;
            try
            {
                // A null tag with data continues an existing stream, and a null data pointer means
                // abort. A tagged chunk with no DataIncome handler matches no branch and returns
                // false.
                var tagNotNULL = (szTag != IntPtr.Zero);
                var dataEmpty = (pData == IntPtr.Zero);
                if (tagNotNULL && !dataEmpty && m_DataIncome != null)
                {
                    var tag = Marshal.PtrToStringUni(szTag);
                    // The len bytes are copied into a managed array first, so handlers never touch
                    // native memory. A negative len throws, which the catch turns into false.
                    var data = new byte[len];
                    Marshal.Copy(pData, data, 0, len);
                    result = m_DataIncome(pAddress, tag, hStream, data, bEOS);
                }
                else if (!tagNotNULL && !dataEmpty && m_DataNext != null)
                {
                    var data = new byte[len];
                    Marshal.Copy(pData, data, 0, len);
                    result = m_DataNext(pAddress, hStream, data, bEOS);
                }
                else if (dataEmpty && m_DataAborted != null)
                {
                    // Aborts always return false to the native side.
                    m_DataAborted(pAddress, hStream);
                }
            }
            catch (Exception exc)
            {
                Log.Write("HALService", "OnDataEvent", exc.ToString());
                result = false;
            }
            return result;
        }

        private static void OnTransportError(IntPtr addr, UInt16 port, IntPtr user, IntPtr domain, int errorType)
        {
            if (m_TransportError != null)
            {
                // The int error code from the native side is cast to the TransportError enum.
                var et = (TransportError)errorType;
                // The address arrives as ANSI text. IPAddress.Parse throws on text that is not a
                // valid address, and this method does not catch it.
                var ip = System.Net.IPAddress.Parse(Marshal.PtrToStringAnsi(addr));
                m_TransportError(ip, port, Marshal.PtrToStringAnsi(user), Marshal.PtrToStringAnsi(domain), et);
            }
        }
    }
}
