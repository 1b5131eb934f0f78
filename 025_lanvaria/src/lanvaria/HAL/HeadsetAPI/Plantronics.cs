/*
 * Wraps a headset SDK session, reached through COM interop types, as a static facade for the rest
 * of the program. Public call-control methods turn requests into call commands on `_session` and
 * move a small call state in `_state`: Idle, Incoming, Outgoing, InCall and OnHold. State changes
 * happen under `m_lock`. SDK callbacks mostly log. Button and call-ended callbacks raise
 * `OnHookup` or `OnHookdown`, and device added or removed callbacks re-attach or drop `_device`.
 * `_session` must be set before `AttachToDevice` or any call command can succeed.
 */
using System;
using System.Text;
using lanvaria.LogServer;
using Interop.Plantronics;

namespace lanvaria.HAL.HeadsetAPI
{
    static partial class Plantronics
    {
        /// <summary>
        /// Serializes state transitions and SDK call commands. Monitor locks are reentrant, so an
        /// `OnHookup` subscriber that calls back into `HookUp` on the same thread does not
        /// deadlock.
        /// </summary>
        static Object m_lock = new object();
        /// <summary>
        /// When false, every public call-control method returns at once without touching the SDK or
        /// the state.
        /// </summary>
        static bool m_enabled = true;

        static COMSessionManager _session_manager = null;
        static COMSession _session = null;
        static COMDevice _device = null;

        static ICOMDeviceEvents_Event _deviceEvents = null;
        static ICOMDeviceListenerEvents_Event _deviceListenerEvents = null;

        static COMCall _call = null;
        static COMContact _contact = null;

        /// <summary>
        /// Current call phase. Every public command checks it before acting, and `WriteLog` appends
        /// it to every message.
        /// </summary>
        static PState _state = PState.Idle;

        #region Events
        public static event Action OnHookup;
        public static event Action OnHookdown;
        public static event Action OnHold;
        public static event Action OnUnhold;
        public static event Action OnMute;
        public static event Action OnUnmute;
        #endregion

        /// <summary>
        /// Renders bytes as lowercase hex with two digits per byte. For example, { 0x0A, 0xFF }
        /// gives "0aff". Both null and an empty array give "".
        /// </summary>
        static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
            {
                return "";
            }
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// Tags each message with the current state, so `Hold` logs "Hold. : state(OnHold)" because
        /// the state is set before the log call.
        /// </summary>
        static void WriteLog(string Text)
        {
            CommonLog.Write("Plantr", String.Format("{0} : state({1})", Text, _state));
        }

        static COMCall GetCall()
        {
            return _call;
        }

        #region Session handlers

        /// <summary>
        /// A call that ends on the SDK side raises `OnHookdown` but does not reset `_state`. Only
        /// `HookDown` returns it to Idle.
        /// </summary>
        static void _session_onCallStateChanged(COMCallEventArgs callEventArgs)
        {
            if (callEventArgs.CallState == CallState.CallState_CallEnded)
            {
                if(OnHookdown != null) OnHookdown();
            }
            WriteLog("Call state changed: " + callEventArgs.CallState);
        }

        static void _session_onCallRequested(COMCallRequestEventArgs callRequestedEventArgs)
        {
            WriteLog("Received call request from: " +
                     callRequestedEventArgs.contact.Name +
                     " id: " +
                     callRequestedEventArgs.contact.Id);
        }

        /// <summary>
        /// On Added, the current device is released first so its event hooks are removed before the
        /// new active device is attached and hooked. On Removed, the device is only released. Other
        /// device states are only logged.
        /// </summary>
        static void _session_manager_onDeviceStateChanged(COMStateDeviceEventArgs deviceEventArgs)
        {
            WriteLog("Session Manager event: device state changed: " + deviceEventArgs.DeviceState);
            switch (deviceEventArgs.DeviceState)
            {
                // headset added
                case DeviceChangeState.DeviceState_Added:
                    ReleaseDevice();
                    AttachToDevice();
                    break;
                case DeviceChangeState.DeviceState_Removed:
                    ReleaseDevice();
                    break;
                default:
                    break;
            }
        }

        static void _session_manager_onCallStateChanged(COMCallEventArgs callEventArgs)
        {
            WriteLog("Session Manager event: call state changed: " + callEventArgs.CallState);
        }
        
        #endregion

        #region Device attaching

        /// <summary>
        /// Returns true only when a session exists, it reports an active device, and that object is
        /// a `COMDevice`. A null result, a failed cast or an SDK exception each return false. In
        /// the exception case `_device` is also cleared.
        /// </summary>
        static bool AttachToDevice()
        {
            if (_session == null)
            {
                return false;
            }
            COMSession s = _session;
            WriteLog(String.Format("AttachToDevice {0} {1} {2} {3}", _session, s, _session.SessionId, _session.PluginName));
            try
            {
                Object o = _session.GetActiveDevice();
                if (o == null)
                {
                    return false;
                }
                // `as` yields null for a non-`COMDevice` object, which the check below turns into
                // a false result.
                _device = o as COMDevice; 

            }
            catch
            {
                WriteLog("AttachToDevice : no attached device");
                _device = null;
                return false;
            }

            if (_device != null)
            {
                WriteLog(String.Format("AttachToDevice : device attached {0} {1}", _device.InternalName, _device.ManufacturerName));
                HookToDeviceEvents();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when no device is attached. Otherwise it unhooks events before dropping the
        /// references, so no handler stays attached to a stale device.
        /// </summary>
        static void ReleaseDevice()
        {
            if (_device == null)
            {
                return;
            }
            UnhookDeviceEvents();
            _device = null;
            _deviceEvents = null;
        }

        #endregion

        #region Device events

        /// <summary>
        /// Only logs. Headset button presses and headset state changes share one branch, and
        /// dial-pad presses also log the dialed key.
        /// </summary>
        static void deviceListenerEventHandler(COMDeviceListenerEventArgs args)
        {
            switch (args.DeviceEventType)
            {
                case COMDeviceEventType.DeviceEventType_ATDStateChanged:
                    CommonLog.Write("Plantr", "DeviceListener: ATD state changed: " + args.ATDStateChange);
                    break;
                case COMDeviceEventType.DeviceEventType_BaseButtonPressed:
                    switch (args.BaseButton)
                    {
                        case DeviceBaseButton.BaseButton_DialPad:
                            CommonLog.Write("Plantr", "DeviceListener: base button: " + args.BaseButton + ", dialed key: " + args.DialedKey);
                            break;
                        default:
                            CommonLog.Write("Plantr", "DeviceListener: base button: " + args.BaseButton);
                            break;
                    };
                    break;
                case COMDeviceEventType.DeviceEventType_BaseStateChanged:
                    CommonLog.Write("Plantr", "DeviceListener: base button: " + args.BaseButton + ", base state: " + args.BaseStateChange);
                    break;
                case COMDeviceEventType.DeviceEventType_HeadsetButtonPressed:
                case COMDeviceEventType.DeviceEventType_HeadsetStateChanged:
                    CommonLog.Write("Plantr", "DeviceListener: headset button: " + args.HeadsetButton + ", headset state: " + args.HeadsetStateChange);
                    break;
                default:
                    CommonLog.Write("Plantr", "DeviceListener: unhandled event " + args.DeviceEventType);
                    break;
            }
        }

        static void mobilePresenceEvents_onPresenceChanged(COMMobilePresenceEventArgs args)
        {
            CommonLog.Write("Plantr", "MobilePresenceEvents: presence changed: " + args.MobileCallState);
        }

        static void baseEvents_onBaseEventReceived(COMBaseEventArgs args)
        {
            CommonLog.Write("Plantr", "BaseEvent: base event: " + args.EventType);
        }

        static void deviceEventsExt_onHeadsetStateChanged(COMHeadsetStateEventArgs args)
        {
            WriteLog("DeviceEventsExt: headset state changed: " + args.HeadsetState);
        }

        static void deviceEventsExt_onBatteryLevelChanged(COMBatteryLevelEventArgs args)
        {
            WriteLog("DeviceEventsExt: battery level changed: " + args.BatteryLevel);
        }

        static void _device_onTalkButtonPressed(COMDeviceEventArgs args)
        {
            WriteLog("DeviceEvents: talk button pressed");
        }

        static void _device_onSmartButtonPressed(COMDeviceEventArgs args)
        {
            WriteLog("DeviceEvents: smart button pressed");
        }

        static void _device_onMuteStateChanged(COMDeviceEventArgs args)
        {
            WriteLog("DeviceEvents: mute state changed: " + args.mute);
        }

        static void _device_onFlashButtonPressed(COMDeviceEventArgs args)
        {
            WriteLog(String.Format("DeviceEvents: flash button pressed b:{0} a:{1}", args.ButtonPressed, args.AudioState));
        }

        /// <summary>
        /// The SDK hands the report as an object. A non-byte-array report logs as an empty string,
        /// because `as` yields null.
        /// </summary>
        static void _device_onDataReceived(ref object report)
        {
            WriteLog("DeviceEvents: buffer received " + (ByteArrayToString(report as byte[])));
        }

        /// <summary>
        /// Talk and OffHook both go through `raise_hook_up`, so they share its state rules. OnHook
        /// raises `OnHookdown` directly without changing `_state`. Other buttons are only logged.
        /// </summary>
        static void _device_onButtonPressed(COMDeviceEventArgs args)
        {
            WriteLog(String.Format("-----> DeviceEvents: button pressed : {0} : state", args.ButtonPressed));
            switch (args.ButtonPressed)
            {
                case DeviceHeadsetButton.HeadsetButton_Talk:
                case DeviceHeadsetButton.HeadsetButton_OffHook:
                    raise_hook_up();
                    break;
                case DeviceHeadsetButton.HeadsetButton_OnHook:
                    if(OnHookdown != null) OnHookdown();
                    break;
                default: break;
            }
        }

        static void _device_onAudioStateChanged(COMDeviceEventArgs args)
        {
            WriteLog("DeviceEvents: audio state changed: " + args.AudioState);
        }

        #endregion

        /// <summary>
        /// A headset pick-up during an Outgoing call moves the state to InCall without raising any
        /// event. In Idle or Incoming it raises `OnHookup` and leaves the state unchanged. In
        /// InCall or OnHold it does nothing. The event is raised while `m_lock` is held.
        /// </summary>
        static void raise_hook_up()
        {
            lock (m_lock)
            {
                if (_state == PState.Outgoing)
                {
                    _state = PState.InCall;
                }
                else if (_state == PState.Incoming || _state == PState.Idle)
                {
                    if (OnHookup != null) OnHookup();
                }
            }
        }

        /// <summary>
        /// Read without taking `m_lock`.
        /// </summary>
        public static bool HasDevice
        {
            get { return _device != null; }
        }

        /// <summary>
        /// Allowed only from Idle. The state becomes Incoming only after `IncomingCall` returns, so
        /// an SDK exception, including a null `_session`, leaves the state Idle and is only logged.
        /// </summary>
        public static void StartRinging()
        {
            if (!m_enabled) return;
            if (_state != PState.Idle)
            {
                return;
            }

            WriteLog("--> StartRinging.");
            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.IncomingCall(_call,
                                               _contact,
                                               CallRingTone.RingTone_Unknown,
                                               CallAudioRoute.AudioRoute_ToHeadset);
                    _state = PState.Incoming;
                    WriteLog("StartRinging");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: StartRinging. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// Only logs. It neither changes `_state` nor sends a command to the SDK.
        /// </summary>
        public static void StopRinging()
        {
            if (!m_enabled) return;
            WriteLog("--> StopRinging");
        }

        /// <summary>
        /// Its outcome depends on the state. From Incoming it answers the call and moves to InCall.
        /// From Idle it starts an outgoing call and moves to Outgoing. In any other state it only
        /// fetches the call command object and logs. On an exception the state is left as it was.
        /// </summary>
        public static void HookUp()
        {
            if (!m_enabled) return;
            WriteLog("--> Hookup");

            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    if (_state == PState.Incoming)
                    {
                        call_commands.AnsweredCall(_call);
                        _state = PState.InCall;
                    }
                    else if (_state == PState.Idle)
                    {
                        call_commands.OutgoingCall(_call,
                                                   _contact,
                                                   CallAudioRoute.AudioRoute_ToHeadset);
                        _state = PState.Outgoing;
                    }
                    WriteLog("<-- Hookup");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Hookup. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// Terminates the call from any non-Idle state and then returns to Idle. The Idle check is
        /// made before the lock is taken. If `TerminateCall` throws, the state stays where it was.
        /// </summary>
        public static void HookDown()
        {
            if (!m_enabled) return;
            if (_state == PState.Idle)
                return;

            WriteLog("--> Hookdown.");
            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.TerminateCall(GetCall());
                    _state = PState.Idle;
                    WriteLog("Hookdown.");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Hookdown. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// Valid only from InCall, moving to OnHold once `HoldCall` succeeds. Calls in any other
        /// state are ignored.
        /// </summary>
        public static void Hold()
        {
            if (!m_enabled) return;
            if (_state != PState.InCall)
            {
                return;
            }
            WriteLog("--> Hold.");
            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.HoldCall(GetCall());
                    _state = PState.OnHold;
                    WriteLog("Hold.");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Hold. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// The reverse of `Hold`: valid only from OnHold, it returns to InCall after `ResumeCall`
        /// succeeds. Unlike the other commands, success is not logged.
        /// </summary>
        public static void Unhold()
        {
            if (!m_enabled) return;
            if (_state != PState.OnHold)
            {
                return;
            }
            WriteLog("--> Unhold.");

            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.ResumeCall(GetCall());
                    _state = PState.InCall;
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Unhold. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// No state check: the mute request is sent in any state, and `_state` is not changed.
        /// </summary>
        public static void Mute()
        {
            if (!m_enabled) return;
            WriteLog("--> Mute.");

            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.MuteCall(GetCall(), true);
                    WriteLog("Mute.");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Mute. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// Same as `Mute` with the flag cleared. No state check is made, and the state is left
        /// unchanged.
        /// </summary>
        public static void Unmute()
        {
            if (!m_enabled) return;
            WriteLog("--> Unmute.");

            lock (m_lock)
            {
                try
                {
                    COMCallCommand call_commands = _session.GetCallCommand();
                    call_commands.MuteCall(GetCall(), false);
                    WriteLog("Unmute.");
                }
                catch (Exception err)
                {
                    WriteLog("ERROR: Unmute. failed with exception " + err.Message);
                }
            }
        }

        /// <summary>
        /// The device's product name, or an empty string when no device is attached. It is read
        /// under the lock so it cannot race `ReleaseDevice`.
        /// </summary>
        public static string AudioOutput
        {
            get
            {
                lock (m_lock)
                {
                    return _device != null
                        ? _device.ProductName
                        : String.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the same product name as `AudioOutput`, since one headset device serves both
        /// directions.
        /// </summary>
        public static string AudioInput
        {
            get
            {
                lock (m_lock)
                {
                    return _device != null
                        ? _device.ProductName
                        : String.Empty;
                }
            }
        }
    }
}
