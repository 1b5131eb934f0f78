/*
 * Wraps one native SIP call handle as a trunk object and keeps a managed copy of the call's state,
 * parties, status and flags. Public methods write a log line, update that local state and then
 * forward the request to the static SIP wrapper with the handle. The internal Process methods take
 * results coming back, record them and raise the matching events. Dispose clears all subscribers
 * before releasing the handle. AccountInformation holds account settings and, through its Enabled
 * setter, creates and registers an account with SIP or unregisters and destroys it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using lanvaria.LogServer;

namespace lanvaria.HAL.SipClient
{
    /// <summary>Неуправляемый транк</summary>
    public class SIP_Trunk
    {
        /// <summary>
        /// Flags are volatile because their setters and the property getters may run on different
        /// threads; a read always sees the latest write.
        /// </summary>
        private volatile bool m_incoming_call = false; //входящий
        private volatile bool m_call_holded = false; //вызов на удержании
        private volatile bool m_mute_state = false; //заглушенный
        private volatile bool m_isvideoon; //идет видеосессия

        private SIP_Account m_owner = null;

        /// <summary>
        /// Native call handle. IntPtr.Zero means the trunk has been disposed, and every public
        /// method below then does nothing (Callto returns false).
        /// </summary>
        private IntPtr m_trunk_id = IntPtr.Zero;


        private string m_called_id, m_called_name;
        private string m_caller_id, m_caller_name;

        /// <summary>
        /// Set locally both by outgoing requests (Calling, Disconnecting, AnswerRinging, ...) and
        /// by the incoming Process events, so it shows whichever happened last.
        /// </summary>
        private SIP_TrunkState m_state;
        /// <summary>
        /// Starts at construction time and is reset by SetIncomingInformation and by Callto, so it
        /// marks when the call started rather than when the object was created.
        /// </summary>
        private DateTime m_start_time = DateTime.Now;
        /// <summary>
        /// Filled from ringing, answered (always 200/"OK") and rejected events, and cleared to
        /// 0/empty by Disconnect.
        /// </summary>
        private ushort m_status_code;
        private string m_status_text = string.Empty;

        //для хранения причины отключения, если это связано библиотекой, например при неверной подписи
        private SIP_CallDisconnectReason m_disconnedct_reason = SIP_CallDisconnectReason.Unknown;

        /// <summary>
        /// Opaque user data; the trunk only stores it and never reads it.
        /// </summary>
        private object m_tag; //вспомогательный объект

        /// <summary>
        /// Internal, so trunks are created only inside this assembly around an existing native
        /// handle and owning account.
        /// </summary>
        internal SIP_Trunk(IntPtr handle, SIP_Account owner)
        {
            m_trunk_id = handle;
            m_owner = owner;
        }

        /// <summary>
        /// Order matters: subscribers are removed first so no event can reach a handler once
        /// teardown starts, then the trunk is removed and the native call destroyed. The handle is
        /// zeroed only if both calls return normally; if one throws, the finally still logs but the
        /// handle keeps its old value.
        /// </summary>
        public void Dispose()
        {
            CleanupEvents();
            try
            {
                CommonLog.Write("SIPengine", string.Format("<- RemoveTrunk and DestroyCall"));
                SIP.RemoveTrunk(this);
                SIP.SIP_AccountDestroyCall(m_trunk_id);
            }
            finally
            {
                CommonLog.Write("SIPengine", string.Format("returned RemoveTrunk and DestroyCall"));
            }

            m_trunk_id = IntPtr.Zero;
        }
        /// <summary>
        /// Detaches every subscriber from every event so that handlers holding references to this
        /// trunk are released. Each loop takes a snapshot of the invocation list and removes its
        /// entries one by one from the end; afterwards the event field is null.
        /// </summary>
        public void CleanupEvents()
        {
            if (CallRinging != null)
            {
                var handlers = CallRinging.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallRinging -= (Action<SIP_Trunk>)handlers[i];
            }
            if (CallAnswered != null)
            {
                var handlers = CallAnswered.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallAnswered -= (Action<SIP_Trunk>)handlers[i];
            }
            if (CallRejected != null)
            {
                var handlers = CallRejected.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallRejected -= (Action<SIP_Trunk>)handlers[i];
            }
            if (CallConnected != null)
            {
                var handlers = CallConnected.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallConnected -= (Action<SIP_Trunk>)handlers[i];
            }
            if (CallDisconnected != null)
            {
                var handlers = CallDisconnected.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallDisconnected -= (Action<SIP_Trunk>)handlers[i];
            }
            if (CallReferNotify != null)
            {
                var handlers = CallReferNotify.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    CallReferNotify -= (Action<SIP_Trunk, string>)handlers[i];
            }
            if (PlayStopped != null)
            {
                var handlers = PlayStopped.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    PlayStopped -= (Action<SIP_Trunk>)handlers[i];
            }
            if (VideoSessionStarted != null)
            {
                var handlers = VideoSessionStarted.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    VideoSessionStarted -= (Action<SIP_Trunk, bool>)handlers[i];
            }
            if (VideoSessionStopped != null)
            {
                var handlers = VideoSessionStopped.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    VideoSessionStopped -= (Action<SIP_Trunk, bool>)handlers[i];
            }
            if (VideoFrameReceived != null)
            {
                var handlers = VideoFrameReceived.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                    VideoFrameReceived -= (Action<SIP_Trunk, Bitmap>)handlers[i];
            }
        }

        #region internal - дергают аккаунт, для информирования траков

        /// <summary>
        /// Exposes the native handle, used for example as the replacement target when another trunk
        /// calls ReferTo.
        /// </summary>
        public IntPtr Id { get { return m_trunk_id; } }

        /// <summary>
        /// State and status are updated only when CallRinging has at least one subscriber; with
        /// none, TrunkState and StatusCode keep their earlier values. The with_media argument is
        /// accepted but not used here.
        /// </summary>
        internal void ProcessCallRingingEvent(ushort code, string reason, bool with_media)
        {
            if (CallRinging != null)
            {
                m_state = SIP_TrunkState.RemoteRinging;

                m_status_code = code;
                m_status_text = reason;

                CallRinging(this);
            }
        }

        /// <summary>
        /// Same subscriber rule as ringing; on success it fixes the status to 200 "OK" instead of
        /// taking a code from the caller.
        /// </summary>
        internal void ProcessCallAnsweredEvent()
        {
            if (CallAnswered != null)
            {
                m_state = SIP_TrunkState.RemoteAnswered;

                m_status_code = 200;
                m_status_text = "OK";

                CallAnswered(this);
            }
        }

        /// <summary>
        /// A rejection moves the trunk to Disconnecting, not Disconnected; only the disconnected
        /// event sets the final state.
        /// </summary>
        internal void ProcessCallRejectedEvent(ushort code, string reason)
        {
            if (CallRejected != null)
            {
                m_state = SIP_TrunkState.Disconnecting;

                m_status_code = code;
                m_status_text = reason;

                CallRejected(this);
            }
        }

        /// <summary>
        /// Switches to InCall without touching the status code, so StatusCode keeps the value from
        /// the last ringing or answer.
        /// </summary>
        internal void ProcessCallConnectedEvent()
        {
            if (CallConnected != null)
            {
                m_state = SIP_TrunkState.InCall;

                CallConnected(this);
            }
        }

        /// <summary>
        /// The only place that changes DisconnectReason from its Unknown default, and it does so
        /// only when CallDisconnected has subscribers.
        /// </summary>
        internal void ProcessCallDisconnectedEvent(SIP_CallDisconnectReason reason)
        {
            if (CallDisconnected != null)
            {
                m_state = SIP_TrunkState.Disconnected;
                m_disconnedct_reason = reason;

                CallDisconnected(this);
            }
        }

        /// <summary>
        /// Only forwards the sipfrag text; it changes no trunk state.
        /// </summary>
        internal void Process_ReferNotify(string sipfrag)
        {
            if (CallReferNotify != null)
            {
                CallReferNotify(this, sipfrag);
            }
        }

        internal void Process_PlayStopped()
        {
            if (PlayStopped != null)
            {
                PlayStopped(this);
            }
        }

        /// <summary>
        /// IsVideoOn is set only when VideoSessionStarted has subscribers, just like the call
        /// state.
        /// </summary>
        internal void ProcessCallVideoSessionStarted(bool from_remote)
        {
            if (VideoSessionStarted != null)
            {
                m_isvideoon = true;
                VideoSessionStarted(this, from_remote);
            }
        }

        internal void ProcessCallVideoSessionStopped(bool from_remote)
        {
            if (VideoSessionStopped != null)
            {
                m_isvideoon = false;
                VideoSessionStopped(this, from_remote);
            }
        }

        /// <summary>
        /// The bitmap goes straight to handlers; the trunk keeps no reference to it.
        /// </summary>
        internal void ProcessCallVideoFrameReceived(Bitmap frame_bitmap)
        {
            if (VideoFrameReceived != null)
            {
                VideoFrameReceived(this, frame_bitmap);
            }
        }

        /// <summary>
        /// Unlike the Process methods, this sets the parties, incoming flag, IncomingCall state and
        /// start time whether or not anyone subscribes to any event.
        /// </summary>
        internal void SetIncomingInformation(string called_id, string called_name, string caller_id, string caller_name)
        {
            m_called_id = called_id;
            m_called_name = called_name;
            m_caller_id = caller_id;
            m_caller_name = caller_name;

            m_incoming_call = true;
            m_state = SIP_TrunkState.IncomingCall;

            m_start_time = DateTime.Now;
        }

        #endregion

        #region свойства

        public SIP_Account Account
        {
            get { return m_owner; }
        }

        /// <summary>Идентификатор вызывающей стороны</summary>
        public string CallerId
        {
            get { return m_caller_id; }
        }

        /// <summary>Имя вызывающей стороны</summary>
        public string CallerName
        {
            get { return m_caller_name; }
        }

        /// <summary>Идентификатор вызываемой стороны</summary>
        public string CalledId
        {
            get { return m_called_id; }
        }

        /// <summary>Имя вызываемой стороны</summary>
        public string CalledName
        {
            get { return m_called_name; }
        }

        /// <summary>Дополнительная информация, хранимая в Call-Info</summary>
        public string CallInfo
        {
            // Not cached: each read goes to the native library through GetHeader and writes two
            // log lines, and it returns empty when the handle is zero.
            get { return GetHeader("Call-Info", 0); }
        }

        /// <summary>Текущий статус вызова</summary>
        public SIP_TrunkState TrunkState
        {
            get { return m_state; }
        }

        /// <summary>Время начала вызова</summary>
        public DateTime StartTime
        {
            get { return m_start_time; }
        }

        /// <summary>Код SIP-ответа транка</summary>
        public ushort StatusCode
        {
            get { return m_status_code; }
        }

        /// <summary>Текст SIP-ответа транка</summary>
        public string StatusText
        {
            get { return m_status_text; }
        }

        /// <summary>Причина отключения из библиотеки, если это связано библиотекой, например при неверной подписи</summary>
        public SIP_CallDisconnectReason DisconnectReason
        {
            get { return m_disconnedct_reason; }
        }


        /// <summary>Вспомогательный объект</summary>
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>Входящий вызов</summary>
        public bool IsIncomingCall
        {
            get { return m_incoming_call; }
        }

        /// <summary>Вызов на удержании</summary>
        public bool IsCallHolded
        {
            get { return m_call_holded; }
        }

        /// <summary>Своя сторона заглушена</summary>
        public bool IsCallMuted
        {
            get { return m_mute_state; }
        }

        /// <summary>Видеосессия установлена (на любой стороне)</summary>
        public bool IsVideoOn { get { return m_isvideoon; } }

        #endregion

        #region публичные методы

        /// <summary>
        /// Records the parties and Calling state before the native call, so they are in place even
        /// if the native call fails. The called name comes from the owning account's UserName, not
        /// from the arguments. Returns false right away when the trunk is disposed, otherwise
        /// whatever SIP_CallTo returns.
        /// </summary>
        public bool Callto(string number, string caller_id, string caller_name)
        {
            if (m_trunk_id == IntPtr.Zero)
                return false;
            else
            {
                CommonLog.Write("SIPengine", string.Format("<- CallTo. trunk={0}, number={1}, callerid={2}, callername={3}", m_trunk_id, number, caller_id, caller_name));
                try
                {
                    m_called_id = number;
                    m_called_name = m_owner.UserName;
                    m_caller_id = caller_id;
                    m_caller_name = caller_name;
                    m_state = SIP_TrunkState.Calling;
                    m_start_time = DateTime.Now;

                    return SIP.SIP_CallTo(m_trunk_id, number, caller_id, caller_name);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallTo"));
                }
            }
        }

        /// <summary>
        /// Clears the status to 0/empty so that a later rejected event can fill it with its own
        /// code and text.
        /// </summary>
        public void Disconnect()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallDisconnect. trunk={0}", m_trunk_id));
                try
                {
                    m_state = SIP_TrunkState.Disconnecting;
                    m_status_code = 0;
                    m_status_text = string.Empty;

                    SIP.SIP_CallDisconnect(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallDisconnect"));
                }
            }
        }

        /// <summary>
        /// Passes true to SIP_CallAnswer and marks the state AnswerRinging; Answer passes false and
        /// marks AnswerConnect. The two differ only in this flag and state.
        /// </summary>
        public void AnswerRinging()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- AnswerRinging. trunk={0}", m_trunk_id));
                try
                {
                    m_state = SIP_TrunkState.AnswerRinging;

                    SIP.SIP_CallAnswer(m_trunk_id, true);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned AnswerRinging"));
                }
            }
        }

        public void Answer()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- Answer200. trunk={0}", m_trunk_id));
                try
                {
                    m_state = SIP_TrunkState.AnswerConnect;

                    SIP.SIP_CallAnswer(m_trunk_id, false);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned Answer200"));
                }
            }
        }

        /// <summary>
        /// State becomes Disconnecting at once; the code and reason go to the native library only,
        /// and StatusCode/StatusText are not changed here.
        /// </summary>
        public void Reject(ushort code, string reason)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallReject. trunk={0}, code={1}, reason={2}", m_trunk_id, code, reason));
                try
                {
                    m_state = SIP_TrunkState.Disconnecting;

                    SIP.SIP_CallReject(m_trunk_id, code, reason);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallReject"));
                }
            }
        }

        /// <summary>
        /// Reads header number index with the given name into a 256-character buffer and returns
        /// its text. A disposed trunk returns an empty string without any native call. For example
        /// GetHeader("Call-Info", 0) is what CallInfo uses.
        /// </summary>
        public string GetHeader(string sip_header_name, int index)
        {
            string header = string.Empty;
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallGetHeader. trunk={0}, name={1}, index={2}", m_trunk_id, sip_header_name, index));
                try
                {
                    System.Text.StringBuilder str = new System.Text.StringBuilder(256);
                    SIP.SIP_CallGetHeader(m_trunk_id, sip_header_name, index, str, 256);

                    header = str.ToString();
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned {0}", header.Length == 0 ? "empty" : header));
                }
            }

            return header;
        }


        /// <summary>
        /// The holded flag is set before the native call and nothing else in this class resets it,
        /// so IsCallHolded shows the last Hold/Unhold request, not a confirmation.
        /// </summary>
        public void Hold()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallHold. trunk={0}", m_trunk_id));
                try
                {
                    m_call_holded = true;
                    SIP.SIP_CallHold(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallHold"));
                }
            }
        }

        public void Unhold()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallUnhold. trunk={0}", m_trunk_id));
                try
                {
                    m_call_holded = false;
                    SIP.SIP_CallUnhold(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallUnhold"));
                }
            }
        }

        /// <summary>
        /// A null replace_to is sent as IntPtr.Zero, which makes this call the same as the
        /// one-argument overload below.
        /// </summary>
        public void ReferTo(string number, SIP_Trunk replace_to)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- ReferTo. trunk={0}, num={1}, replacetotrunk={2}", m_trunk_id, number, replace_to != null ? replace_to.Id : IntPtr.Zero));
                try
                {
                    SIP.SIP_ReferTo(m_trunk_id, number, replace_to != null ? replace_to.Id : IntPtr.Zero);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned ReferTo"));
                }
            }
        }

        public void ReferTo(string number)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- ReferTo. trunk={0}, num={1}", m_trunk_id, number));
                try
                {
                    SIP.SIP_ReferTo(m_trunk_id, number, IntPtr.Zero);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned ReferTo"));
                }
            }
        }

        /// <summary>
        /// Like Hold, IsCallMuted follows the last Mute/Unmute request rather than a reported
        /// result.
        /// </summary>
        public void Mute()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallMute. trunk={0}", m_trunk_id));
                try
                {
                    m_mute_state = true;
                    SIP.SIP_CallMute(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallMute"));
                }
            }
        }

        public void Unmute()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallUnmute. trunk={0}", m_trunk_id));
                try
                {
                    m_mute_state = false;
                    SIP.SIP_CallUnmute(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallUnmute"));
                }
            }
        }

        /// <summary>
        /// Sends one DTMF character as given; no check on which characters are allowed is done
        /// here.
        /// </summary>
        public void SendDtmf(char dtmf)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallSendDtmf. trunk={0}, dtmf={1}", m_trunk_id, dtmf));
                try
                {
                    SIP.SIP_CallSentDtmf(m_trunk_id, dtmf);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallSendDtmf"));
                }
            }
        }

        /// <summary>
        /// Only asks for the video session; IsVideoOn becomes true later in
        /// ProcessCallVideoSessionStarted, and only if that event has subscribers.
        /// </summary>
        public void StartVideoSession(int width, int height)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallStartVideoSession. trunk={0}, size={1}x{2}", m_trunk_id, width, height));
                try
                {
                    SIP.SIP_CallStartVideoSession(m_trunk_id, width, height);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallStartVideoSession"));
                }
            }
        }

        public void StopVideoSession()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallStopVideoSession. trunk={0}", m_trunk_id));
                try
                {
                    SIP.SIP_CallStopVideoSession(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallStopVideoSession"));
                }
            }
        }

        /// <summary>
        /// The only native call in this class without log lines around it; the frame pointer is
        /// passed through unchanged.
        /// </summary>
        public void SendVideoFrame(IntPtr frame_bitmap)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                SIP.SIP_CallSendVideoFrame(m_trunk_id, frame_bitmap);
            }
        }

        /// <summary>
        /// in_cycle defaults to false; the PlayStopped event is raised through Process_PlayStopped.
        /// </summary>
        public void StartPlaying(string file_path, bool in_cycle = false)
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallStartPlaying. trunk={0}, path={1}, cycle={2}", m_trunk_id, file_path, in_cycle));
                try
                {
                    SIP.SIP_CallStartPlaying(m_trunk_id, file_path, in_cycle);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallStartPlaying"));
                }
            }
        }

        public void StopPlaying()
        {
            if (m_trunk_id != IntPtr.Zero)
            {
                CommonLog.Write("SIPengine", string.Format("<- CallStopPlaying. trunk={0}", m_trunk_id));
                try
                {
                    SIP.SIP_CallStopPlaying(m_trunk_id);
                }
                finally
                {
                    CommonLog.Write("SIPengine", string.Format("returned CallStopPlaying"));
                }
            }
        }
        #endregion

        #region события

        /// <summary>
        /// All events pass the trunk itself as first argument so one handler can serve several
        /// trunks; Dispose and CleanupEvents remove every subscriber.
        /// </summary>
        public event Action<SIP_Trunk> CallRinging;
        public event Action<SIP_Trunk> CallAnswered;
        public event Action<SIP_Trunk> CallRejected;
        public event Action<SIP_Trunk> CallConnected;
        public event Action<SIP_Trunk> CallDisconnected;
        public event Action<SIP_Trunk, string/*sipfrag*/> CallReferNotify;
        public event Action<SIP_Trunk> PlayStopped;

        /// <summary>
        /// The bool argument is the from_remote value given to the matching Process method.
        /// </summary>
        public event Action<SIP_Trunk, bool /*from_remote*/> VideoSessionStarted;
        public event Action<SIP_Trunk, bool /*from_remote*/> VideoSessionStopped;
        public event Action<SIP_Trunk, Bitmap> VideoFrameReceived;

        #endregion
    }

    /// <summary>Информация об учетке</summary>
    public class AccountInformation
    {
        /// <summary>
        /// Settings are plain fields; changing them does not affect an already created account
        /// until Enabled is set to false and then true again.
        /// </summary>
        private string m_username = string.Empty;
        private string m_domain = string.Empty;

        private string m_proxy_address = string.Empty;
        /// <summary>
        /// Defaults: proxy port 5060 and a registration lifetime (Expires) of 3600.
        /// </summary>
        private ushort m_proxy_port = 5060;
        private SIP_TransportType m_proxy_transport;

        private string m_authentication_id = string.Empty;
        private string m_authentication_password = string.Empty;

        private List<string> m_audiocodec_set = new List<string>();
        private List<string> m_videocodec_set = new List<string>();

        private int m_expires = 3600;

        private bool m_enabled = false;

        /// <summary>
        /// Set only by EnableAccount and cleared by DisableAccount; null while disabled or after a
        /// failed enable.
        /// </summary>
        private SIP_Account m_account = null;

        #region свойства

        /// <summary>
        /// Assigning the current value does nothing. Setting true stores the result of
        /// EnableAccount, so Enabled stays false when the username is empty or CreateAccount
        /// returns null; if EnableAccount throws, m_enabled is not changed. Setting false always
        /// ends disabled.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;

                if (value)
                    m_enabled = EnableAccount();
                else
                {
                    DisableAccount();
                    m_enabled = false;
                }
            }
        }

        public string UserName
        {
            get { return m_username; }
            set { m_username = value; }
        }

        public string Domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }

        public string ProxyAddress
        {
            get { return m_proxy_address; }
            set { m_proxy_address = value; }
        }

        public ushort ProxyPort
        {
            get { return m_proxy_port; }
            set { m_proxy_port = value; }
        }

        public SIP_TransportType ProxyTransport
        {
            get { return m_proxy_transport; }
            set { m_proxy_transport = value; }
        }

        public string AuthenticationId
        {
            get { return m_authentication_id; }
            set { m_authentication_id = value; }
        }

        public string AuthenticationPassword
        {
            get { return m_authentication_password; }
            set { m_authentication_password = value; }
        }

        public int Expires
        {
            get { return m_expires; }
            set { m_expires = value; }
        }

        /// <summary>
        /// The list is returned live so callers can fill it before enabling; EnableAccount copies
        /// it to an array, so later edits are not seen by the account.
        /// </summary>
        public List<string> AudioCodecSet
        {
            get { return m_audiocodec_set; }
        }

        public List<string> VideoCodecSet
        {
            get { return m_videocodec_set; }
        }

        public SIP_Account Account
        {
            get { return m_account; }
        }
        #endregion

        #region регистрация/удаление учетки

        /// <summary>
        /// Needs a non-empty username. Proxy and authentication are applied only when their address
        /// or id is non-empty, so an empty proxy address leaves the port and transport unused.
        /// Expires and both codec sets are always copied. Returning true means the account was
        /// created and Register was called.
        /// </summary>
        private bool EnableAccount()
        {
            if (m_username == null || m_username == string.Empty)
                return false;  //не можем создать учетку без имени

            try
            {
                CommonLog.Write("SIPengine", string.Format("<- CreateAccount"));
                m_account = SIP.CreateAccount(m_username, m_domain);
            }
            finally
            {
                CommonLog.Write("SIPengine", string.Format("returned CallStopPlaying"));
            }
            if (m_account == null)
                return false;

            if (m_proxy_address != null && m_proxy_address != string.Empty)
                m_account.SetProxyAddress(m_proxy_address, m_proxy_port, m_proxy_transport);

            if (m_authentication_id != null && m_authentication_id != string.Empty)
                m_account.SetAuthentication(m_authentication_id, m_authentication_password);

            m_account.Expires = m_expires;
            m_account.AudioCodecSet = m_audiocodec_set.ToArray();
            m_account.VideoCodecSet = m_videocodec_set.ToArray();

            m_account.Register();

            return true;
        }
        /// <summary>
        /// Unregisters only a registered account, then always destroys it and drops the reference,
        /// so a later enable builds a new account from the current settings.
        /// </summary>
        private void DisableAccount()
        {
            if (m_account != null)
            {
                if (m_account.IsRegistered)
                    m_account.Unregister();
                m_account.Destroy();
                m_account = null;
            }
        }
        #endregion
    }
}
