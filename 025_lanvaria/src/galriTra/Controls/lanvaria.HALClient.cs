/*
 * Routes phone input from three sources (keys passed to the key handler, commands from the device
 * handled by YealinkManager, and headset hook and hold events) into SIP call actions on PhoneSIP,
 * and keeps audio, ring and headset settings in step with registry values. StartAUX wires the
 * Media and YealinkManager events, resolves audio devices, creates the digit queue and the
 * headset, and has to run before the update paths do anything; StopAUX tears this down. All state
 * is static and shared: m_FieldText holds the digits being composed, m_IsHeadset and
 * m_CurrentDeviceName pick which hardware path is live, and lock objects key the busy, auto-hookup
 * and autodial timers in GlobalTimer. UI code takes part through the static events, which read and
 * edit the number field and highlight buttons. A digit either builds a number that the autodial
 * timer or a call key later dials, or is queued to a worker that sends it as DTMF.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using lanvaria.HAL.Client;
using lanvaria.HAL.HeadsetAPI;
using lanvaria.HAL.SipClient;
using lanvaria.HAL.Yealink;
using lanvaria.KeyHook;
using lanvaria.LogServer;
using lanvaria.Service;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;


namespace galriTra.Controls
{
    public class PhoneAUX    {
        /// <summary>
        /// Set at the end of StartAUX and cleared by StopAUX. Each returns early when the flag
        /// already has the value it would set, so a repeated call does nothing.
        /// </summary>
        private static bool m_IsAuxInitialized = false;
        /// <summary>
        /// True from StartAUX until the first pass of UpdateKeyboardAndRingDevices. It forces that
        /// pass to apply the device state and raise OnDeviceChanged and OnInitHookState even when
        /// nothing differs from the stored values.
        /// </summary>
        private static volatile bool m_IsStarting = false;
        /// <summary>
        /// True when no keyboard device is selected, that is when m_CurrentDeviceName is null.
        /// Hooked keys and headset hook-down act only in this mode, while device commands act only
        /// outside it.
        /// </summary>
        private static bool m_IsHeadset = false;
        /// <summary>
        /// Name of the selected device. It is compared with YealinkManager.DeviceName to decide
        /// whether LED text, speaker and ringing commands go to that device.
        /// </summary>
        private static string m_CurrentDeviceName = ""; 
        /// <summary>
        /// True only when Media lists at least two outputs and two inputs; see UpdateAuxDevices.
        /// </summary>
        private static bool m_HasAuxDevices = false; 
        /// <summary>
        /// Local copy of the digits composed so far, kept beside the UI field, which changes
        /// through the field events. It lets the device LED and the autodial check work without
        /// asking the UI.
        /// </summary>
        private static string m_FieldText = ""; 
        private static KeyInterceptor.KeyProc m_KeyProcHandler = null;
        /// <summary>
        /// Passed to YealinkManager.Start each time the device is started.
        /// </summary>
        private static bool m_SeparateProcess = false;
        /// <summary>
        /// Re-entrancy flag for UpdateKeyboardAndRingDevices. A call made while an update runs
        /// returns at once instead of nesting.
        /// </summary>
        private static volatile bool m_IsUpdatingDevice = false;
        /// <summary>
        /// Tick of the last hooked key, used by the 60 ms key filter in ActDigitSymbol_HOOK.
        /// </summary>
        private static uint m_LastKeyDownTick = 0;
        /// <summary>
        /// Key object for the GlobalTimer that ends the busy tone; StopTimerBusy cancels it.
        /// </summary>
        private static object m_TimerObjBusy = new object();
        /// <summary>
        /// Maps a device name to the KeyboardDevice reported when it attached. An entry is removed
        /// on detach and looked up when the registry audio option is "device".
        /// </summary>
        private static Hashtable m_AttachedKeyboards = new Hashtable();
        /// <summary>
        /// Key object for the auto-answer timer that StartAutoHookup starts and SIP_StopRinging
        /// stops.
        /// </summary>
        private static object m_AutoHookupTimerObj = new object();        
        /// <summary>
        /// Number of the last Call(number) attempt, stored even when that attempt is then refused.
        /// Redial reuses it.
        /// </summary>
        private static string m_LastCallNumber = "";
        /// <summary>
        /// Ticks of accepted Call(number) attempts, capped at ten entries with the oldest at the
        /// head. Call peeks the head to refuse repeated calls.
        /// </summary>
        private static ConcurrentQueue<uint> m_LastCallTicks = new ConcurrentQueue<uint>();        
        /// <summary>
        /// Tick of the last DTMF digit sent, used to space digits at least 300 ms apart.
        /// </summary>
        private static uint m_DigitLastSentTick = 0;
        /// <summary>
        /// Key object for the autodial timer that is restarted after each composed digit.
        /// </summary>
        private static object m_TimerObjAutodial = new object();
        /// <summary>
        /// Worker queue created in StartAUX. Each digit registered by Digit is handed to
        /// Queue_DigitToSipChannel, so the waits there do not block the caller of Digit.
        /// </summary>
        private static ThreadedQueue m_DigitQueue;
        public static bool IsHeadset { get { return m_IsHeadset; } }
        public static string CurrentDeviceName { get { return m_CurrentDeviceName; } set { m_CurrentDeviceName = value; } }
        public static bool HasAuxDevices { get { return m_HasAuxDevices; } }
        public static KeyInterceptor.KeyProc KeyProcHandler { get { return m_KeyProcHandler; } }

        /// <summary>
        /// Raised with a button key such as "call", "hookup", "answer", "decline", "flash",
        /// "hookdown" or a single digit, so the UI can highlight the matching button.
        /// </summary>
        public static event Action<string> OnLightenBtn;
        /// <summary>
        /// Reads the UI number field, and callers treat a missing handler as an empty field. When
        /// several handlers are attached, only the last one's return value is used, as with any
        /// multicast Func.
        /// </summary>
        public static event Func<string> OnGetFieldText;
        public static event Action OnClearFieldText;
        public static event Action<string> OnSetFieldText;
        public static event Action<string> OnAddSymbolToFieldText;
        public static event Action OnRemoveSymbolFromFieldText;
        public static event Action<bool, string> OnDeviceChanged;
        public static event Action<bool> OnInitHookState;
        /// <summary>
        /// Lets the UI handle a decline itself. A true result makes DeclineCall stop without
        /// rejecting the trunk.
        /// </summary>
        public static event Func<bool> OnDeclineIncomingCall;

        /// <summary>
        /// Audio endpoints that YealinkManager reports for one attached device. UpdateAuxDevices
        /// uses them when the registry audio option is "device".
        /// </summary>
        private class KeyboardDevice
        {
            public string Device = "";
            public string AudioOutput = "";
            public string AudioInput = "";
            public KeyboardDevice(string device, string audiooutput, string audioinput)
            {
                Device = device;
                AudioOutput = audiooutput;
                AudioInput = audioinput;
            }
        }
        /// <summary>
        /// Detaches every handler from each PhoneAUX event, leaving all events null. StartAUX calls
        /// it first, so handlers must be attached after StartAUX to stay subscribed.
        /// </summary>
        public static void CleanupEvents()
        {
            if (OnLightenBtn != null)
            {
                // GetInvocationList returns a copy, so removing handlers from the event inside the
                // loop does not disturb the array being walked.
                Delegate[] clientList = OnLightenBtn.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnLightenBtn -= (Action<string>)clientList[i];
                }
            }
            if (OnGetFieldText != null)
            {
                Delegate[] clientList = OnGetFieldText.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnGetFieldText -= (Func<string>)clientList[i];
                }
            }
            if (OnClearFieldText != null)
            {
                Delegate[] clientList = OnClearFieldText.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnClearFieldText -= (Action)clientList[i];
                }
            }
            if (OnSetFieldText != null)
            {
                Delegate[] clientList = OnSetFieldText.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnSetFieldText -= (Action<string>)clientList[i];
                }
            }
            if (OnAddSymbolToFieldText != null)
            {
                Delegate[] clientList = OnAddSymbolToFieldText.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnAddSymbolToFieldText -= (Action<string>)clientList[i];
                }
            }
            if (OnRemoveSymbolFromFieldText != null)
            {
                Delegate[] clientList = OnRemoveSymbolFromFieldText.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnRemoveSymbolFromFieldText -= (Action)clientList[i];
                }
            }
            if (OnDeviceChanged != null)
            {
                Delegate[] clientList = OnDeviceChanged.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnDeviceChanged -= (Action<bool, string>)clientList[i];
                }
            }
            if (OnInitHookState != null)
            {
                Delegate[] clientList = OnInitHookState.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnInitHookState -= (Action<bool>)clientList[i];
                }
            }
            if (OnDeclineIncomingCall != null)
            {
                Delegate[] clientList = OnDeclineIncomingCall.GetInvocationList();
                for (int i = clientList.Length - 1; i >= 0; i--)
                {
                    OnDeclineIncomingCall -= (Func<bool>)clientList[i];
                }
            }
        }

        #region HAL
        /// <summary>
        /// Starts the hardware layer once. It clears old subscriptions, wires Media and
        /// YealinkManager events, settles audio and device selection, prepares the key handler and
        /// digit queue, and creates the headset from the registry type.
        /// </summary>
        public static void StartAUX(bool separateProcess)        {
            if (m_IsAuxInitialized) return;
            m_IsStarting = true;
            m_SeparateProcess = separateProcess;
            // Clears this class's own subscribers before any wiring; see CleanupEvents.
            CleanupEvents();
            // Media is created and its events cleared before PlayStopped is attached, so that
            // handler is attached once per start.
            Media.Create();
            Media.CleanupEvents();

            Media.PlayStopped += new Action(media_PlayStopped);
            Media.RingDevice = null;

            // Same pattern for YealinkManager: clear, then attach the attach, detach and command
            // handlers, so repeated starts do not add duplicate handlers.
            YealinkManager.CleanupEvents();
            YealinkManager.DeviceAttached += new Action<string, string, string>(media_PhoneDeviceAttached);
            YealinkManager.DeviceDetached += new Action<string>(media_PhoneDeviceDetached);
            YealinkManager.DeviceCommandReceived += new Action<string, MM_PhoneDeviceCommands>(media_PhoneDeviceCommandReceived);

            // UpdateAuxDevices runs first with the current name. UpdateKeyboardAndRingDevices then
            // runs it again after settling the device name, because m_IsStarting forces its change
            // branch.
            UpdateAuxDevices();
            UpdateKeyboardAndRingDevices();

            // The handler is exposed through KeyProcHandler for the key hook to install, and
            // routes each key to ActDigitSymbol_HOOK.
            m_KeyProcHandler = new KeyInterceptor.KeyProc(OnKeyHook);
            // The digit queue has to exist before Digit can send a digit to a trunk.
            m_DigitQueue = new ThreadedQueue(new Lanvaria.Common.Utils.MethodInvokerObject(Queue_DigitToSipChannel));

            // Headset type comes from the registry, "none" when unset. UpdateHeadsetDevice creates
            // the headset and attaches the hook and hold handlers.
            string typeModel = SipClientStatic.Registry_GetString("HeadsetDevice", "none");
            if (typeModel == "jabra")
            {
                bool isUseJabra = lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["UseJabra"],true);
                if (isUseJabra)
                   typeModel = "jabra";
            }
 
            UpdateHeadsetDevice(typeModel, "");           

            // Set last. Until it is true, UpdateSettingsByRegistry and StopAUX do nothing.
            m_IsAuxInitialized = true;
        }

        /// <summary>
        /// Stops the device manager and media, then detaches this class's four handlers from the
        /// active headset before disposing it. Removing with newly built delegates works because
        /// delegate equality compares method and target.
        /// </summary>
        public static void StopAUX()
        {
            if (!m_IsAuxInitialized) return;

            YealinkManager.Stop();
            Media.CleanupEvents();
            Media.Destroy();
            IHeadset headset = Headset.Active;
            if (headset != null)
            {
                headset.Headset_OnHold -= new Action(Headset_OnHold);
                headset.Headset_OnUnhold -= new Action(Headset_OnUnhold);
                headset.Headset_OnHookup -= new Action(Headset_OnHookup);
                headset.Headset_OnHookdown -= new Action(Headset_OnHookdown);
                headset.Headset_Dispose();
            }

            m_IsAuxInitialized = false;
        }

        /// <summary>
        /// Re-reads the audio and device registry values after settings change. It has no effect
        /// before StartAUX.
        /// </summary>
        public static void UpdateSettingsByRegistry()
        {
            if (!m_IsAuxInitialized) return;

            UpdateAuxDevices();
            UpdateKeyboardAndRingDevices();
        }

        /// <summary>
        /// Resolves the speaker and microphone names from the registry and pushes them to Media and
        /// the SIP engine. Each registry option is "default" (kept), "device" (the attached
        /// device's endpoint) or a concrete name. A name missing from the current Media list falls
        /// back to "default".
        /// </summary>
        private static void UpdateAuxDevices()
        {
            int i = 0;
            int j = 0;
            string[] list;

            list = Media.AudioOutputList;
            // i and j keep the last index of each list for the m_HasAuxDevices test at the end.
            i = list.Length - 1;
            string speaker = SipClientStatic.Registry_GetString("LocalAudioOutput", "device");
            switch (speaker)
            {
                case "default":
                    break;

                case "device":
                    // The Hashtable indexer throws on a null key, so a null device name becomes ""
                    // first; a missing key then reads as null.
                    if (m_CurrentDeviceName == null)
                        m_CurrentDeviceName = "";

                    KeyboardDevice d = m_AttachedKeyboards[m_CurrentDeviceName] as KeyboardDevice;
                    // When no device is attached under this name, which includes headset mode, the
                    // system default is used.
                    if (d == null)
                    {
                        speaker = "default";
                        break;
                    }
                    // Example: the device reports "USB Audio" and Media lists "Speakers" and "USB
                    // Audio", so the loop finds it and the speaker stays "USB Audio". If the name
                    // is gone from the list, the speaker becomes "default".
                    speaker = d.AudioOutput;

                    bool found_output = false;
                    for (int k = 0; k < list.Length; k++)
                    {
                        if (list[k].Equals(speaker))
                        {
                            found_output = true;
                            break;
                        }
                    }
                    if (!found_output)
                        speaker = "default";
                    break;

                default:
                    bool found_output2 = false;
                    for (int k = 0; k < list.Length; k++)
                    {
                        if (list[k].Equals(speaker))
                        {
                            found_output2 = true;
                            break;
                        }
                    }
                    if (!found_output2)
                        speaker = "default";
                    break;
            }
            Media.SpeakerDevice = speaker;

            list = Media.AudioInputList;
            j = list.Length - 1;
            // The microphone follows the same rules as the speaker, checked against
            // Media.AudioInputList and the device's AudioInput.
            string mic = SipClientStatic.Registry_GetString("LocalAudioInput", "device");
            switch (mic)
            {
                case "default":
                    break;

                case "device":
                    if (m_CurrentDeviceName == null)
                        m_CurrentDeviceName = "";

                    KeyboardDevice d = m_AttachedKeyboards[m_CurrentDeviceName] as KeyboardDevice;
                    if (d == null)
                    {
                        mic = "default";
                        break;
                    }
                    mic = d.AudioInput;

                    bool found_input = false;
                    for (int k = 0; k < list.Length; k++)
                    {
                        if (list[k].Equals(mic))
                        {
                            found_input = true;
                            break;
                        }
                    }
                    if (!found_input)
                        mic = "default";
                    break;

                default:
                    bool found_input2 = false;
                    for (int k = 0; k < list.Length; k++)
                    {
                        if (list[k].Equals(mic))
                        {
                            found_input2 = true;
                            break;
                        }
                    }
                    if (!found_input2)
                        mic = "default";
                    break;
            }
            Media.MicrophoneDevice = mic;

            // Any positive LocalAudioDirectX value turns on DirectSound for both Media and the SIP
            // engine.
            bool directx = SipClientStatic.Registry_GetInt("LocalAudioDirectX", 0) > 0;
            Media.DirectSound = directx;

            // The finally block logs the return even if SetAudioDevices throws, pairing each "<-"
            // log entry with a "returned" entry.
            try
            {
               lanvaria.LogServer.CommonLog.Write("SIPengine", string.Format("<- SetAudioDevices"));
                SIP.SetAudioDevices(speaker, mic, directx);
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", string.Format("returned SetAudioDevices"));
            }
            // Needs at least two entries in each list. For example, one output gives i=0, so the
            // flag is false and the counts are logged.
            m_HasAuxDevices = (i > 0 && j > 0);
            if (!m_HasAuxDevices)
                SipClientStatic.LogCommon("AUXengine", string.Format("No AUX devices: out={0}, in={1}", i, j));
        }

        /// <summary>
        /// Decides whether a keyboard device or headset mode is active, starts or stops the device,
        /// and sets the ring options. Only the name returned by YealinkManager.DeviceName is
        /// recognized; any other registry name, "headset" or "" selects headset mode.
        /// </summary>
        private static void UpdateKeyboardAndRingDevices()
        {
            // Device attach and detach handlers also call this method. A call that arrives during
            // an update returns without doing anything, so its change waits for the next call.
            if (m_IsUpdatingDevice) return;

            m_IsUpdatingDevice = true;
            try
            {
                int i = (Media.AudioOutputList.Length - 1);
                int j = (Media.AudioInputList.Length - 1);
                m_HasAuxDevices = (i > 0 && j > 0);
                if (!m_HasAuxDevices)
                    SipClientStatic.LogCommon("AUXengine", string.Format("No AUX devices: out={0}, in={1}", i, j));

                string devicename = SipClientStatic.Registry_GetString("LocalDeviceName", "headset");
                // From here on, a null device name stands for headset mode.
                // internal_StopDeviceLogic stops the device on a separate thread.
                if (devicename == "headset" || devicename == "")
                {
                    devicename = null;
                    internal_StopDeviceLogic();
                }
                else if (devicename == YealinkManager.DeviceName)
                {
                    // A failed start also falls back to headset mode, but without calling
                    // internal_StopDeviceLogic.
                    if (!YealinkManager.Start(m_SeparateProcess))
                        devicename = null;
                }
                else
                {
                    devicename = null;
                    internal_StopDeviceLogic();
                }

                bool ish = (devicename == null);
                // Runs when the mode or name changed, or once after StartAUX. The new state is
                // stored before UpdateAuxDevices so that the "device" audio option reads the new
                // name.
                if (m_IsHeadset != ish || m_CurrentDeviceName != devicename || m_IsStarting)
                {
                    m_IsStarting = false;
                    m_IsHeadset = ish;
                    m_CurrentDeviceName = devicename;

                    UpdateAuxDevices();

                    if (OnDeviceChanged != null)
                        OnDeviceChanged(m_IsHeadset, devicename);

                    if (OnInitHookState != null)
                        OnInitHookState(m_IsHeadset);
                }

                // Ring output is set only in headset mode. With a keyboard device, RingDevice and
                // RingAudioFile are cleared and SIP_AfterIncomingCall rings through YealinkManager
                // instead.
                if (m_IsHeadset)
                {
                    string ring = SipClientStatic.Registry_GetString("LocalRingDevice", "same");
                    switch (ring)
                    {
                        case "same":
                            ring = Media.SpeakerDevice;
                            break;

                        default:
                            // Values that start with "beep" in any letter case, and "default", are
                            // passed through unchecked. Any other name has to appear in
                            // AudioOutputList; for example, a name no longer listed becomes
                            // "default".
                            if ((!ring.ToLower().StartsWith("beep")) && ring != "default")
                            {
                                bool found_ring = false;
                                foreach (string s in Media.AudioOutputList)
                                {
                                    if (s.Equals(ring))
                                    {
                                        found_ring = true;
                                        break;
                                    }
                                }
                                if (!found_ring)
                                    ring = "default";
                            }
                            break;
                    }
                    Media.RingDevice = ring;

                    // An empty ring file is stored as null.
                    string ringfile = SipClientStatic.Registry_GetString("LocalRingFile", "");
                    if (ringfile == "")
                        ringfile = null;
                    Media.RingAudioFile = ringfile;
                }
                else
                {
                    Media.RingDevice = null;
                    Media.RingAudioFile = null;
                }
            }
            finally
            {
                m_IsUpdatingDevice = false;
            }
        }

        /// <summary>
        /// Runs YealinkManager.Stop on a separate thread through ResourceCounter rather than
        /// inline.
        /// </summary>
        private static void internal_StopDeviceLogic()
        {
            ResourceCounter.StartThread(new MethodInvokerSimple(YealinkManager.Stop), null);
        }
        /// <summary>
        /// Maps a hooked key to a phone action, only in headset mode and with HALHeadSetKeyBoard
        /// on. Digit keys and numpad * and / become DTMF through Digit, while numpad + and - act as
        /// call-control keys. OnKeyHook ignores the result.
        /// </summary>
        private static bool ActDigitSymbol_HOOK(Keys keys)
        {
            if (!m_IsHeadset)
                return false;

            if (!SipClientStatic.HALHeadSetKeyBoard)
                return false;

            // The tick is cast to uint so the subtraction stays correct when TickCount wraps. It
            // is stored even for dropped keys: presses at 0, 40 and 90 ms drop the second (40 ms
            // gap) and the third (50 ms gap).
            uint lkt = (uint)Environment.TickCount;
            uint d = lkt - m_LastKeyDownTick;
            m_LastKeyDownTick = lkt;
            if (d < 60)
                return false;

            try
            {
                string dtmf = "";
                bool isDtmf = true;
                switch (keys)
                {
                    case Keys.D1:
                    case Keys.NumPad1:
                        dtmf = "1";
                        break;

                    case Keys.D2:
                    case Keys.NumPad2:
                        dtmf = "2";
                        break;

                    case Keys.D3:
                    case Keys.NumPad3:
                        dtmf = "3";
                        break;

                    case Keys.D4:
                    case Keys.NumPad4:
                        dtmf = "4";
                        break;

                    case Keys.D5:
                    case Keys.NumPad5:
                        dtmf = "5";
                        break;

                    case Keys.D6:
                    case Keys.NumPad6:
                        dtmf = "6";
                        break;

                    case Keys.D7:
                    case Keys.NumPad7:
                        dtmf = "7";
                        break;

                    case Keys.D8:  
                    case Keys.NumPad8:
                        dtmf = "8";
                        break;

                    case Keys.D9:
                    case Keys.NumPad9:
                        dtmf = "9";
                        break;

                    case Keys.D0:
                    case Keys.NumPad0:
                        dtmf = "0";
                        break;



                    // Numpad * and / give the DTMF symbols * and #.
                    case Keys.Multiply: 
                        dtmf = "*";
                        break;

                    case Keys.Divide: 
                        dtmf = "#";
                        break;

                    // + and - are not DTMF. Setting isDtmf to false sends them to the call-control
                    // blocks below.
                    case Keys.Subtract: 
                        dtmf = "-";
                        isDtmf = false;
                        break;

                    case Keys.Add: 
                        dtmf = "+";
                        isDtmf = false;
                        break;

                    default:

                        if (keys == Keys.D8)
                        {
                            dtmf = "*";
                        }
                        else if (keys == Keys.D3)
                        {
                            dtmf = "#";
                        }

                        break;
                }

                // Keys with no mapping leave dtmf empty and do nothing.
                if (dtmf == string.Empty)
                    return false;

                if (isDtmf)
                {
                    return Digit(dtmf[0], true);
                }

                // ----------------------
                if (dtmf[0] == '+')
                {
                    // "+" with no current trunk dials the field text if there is any. Otherwise it
                    // hooks up, and HookupLine dials the field or the hotline.
                    if (PhoneSIP.CurrentSipTrunk == null)
                    {
                        string ft = "";
                        if (OnGetFieldText != null)
                            ft = OnGetFieldText();
                        if (ft != "")
                        {
                            if (OnLightenBtn != null)
                                OnLightenBtn("call");
                            return Call(ft);
                        }

                        // HOOK UP
                        if (OnLightenBtn != null)
                            OnLightenBtn("hookup");
                        return HookupLine();
                    }
                    // "+" during an active held call dials the field text as a new call, or hangs
                    // up when the field is empty.
                    if (PhoneSIP.IsCallActive && PhoneSIP.IsCallHolded)
                    {
                        string ft = "";
                        if (OnGetFieldText != null)
                            ft = OnGetFieldText();
                        if (ft != "")
                        {
                            if (OnLightenBtn != null)
                                OnLightenBtn("call");
                            return Call(ft);
                        }

                        // HOOK DOWN
                        if (OnLightenBtn != null)
                            OnLightenBtn("hookdown");
                        return HookdownLine();
                    }
                    if (PhoneSIP.IsIncomingActive)
                    {
                        if (PhoneSIP.ActiveSipTrunks.Count == 1)
                        {
                            if (OnLightenBtn != null)
                                OnLightenBtn("answer");
                            return AnswerCall();
                        }
                        return false;                        // if we have more then 1 ACTIVE TRUNK we have no info - do not take action
                    }
                    // HOOK DOWN
                    if (OnLightenBtn != null)
                        OnLightenBtn("hookdown");
                    // In any other state with a trunk, "+" hangs up.
                    return HookdownLine();
                }
                // ----------------------
                if (dtmf[0] == '-')
                {
                    // "-" does nothing without a trunk and declines a ringing incoming call.
                    // Otherwise it flashes, which FlashLine turns into hold, unhold or close.
                    if (PhoneSIP.CurrentSipTrunk == null)
                    {
                        return false;
                    }
                    if (PhoneSIP.IsIncomingActive)
                    {
                        if (OnLightenBtn != null)
                            OnLightenBtn("decline");
                        return DeclineCall();
                    }

                    // FLASH
                    if (OnLightenBtn != null)
                        OnLightenBtn("flash");
                    return FlashLine();
                }
                // ----------------------
            }
            catch (Exception e)
            {
                // Exceptions from call actions are logged, and the key reports false instead of
                // passing the exception to the hook.
                SipClientStatic.Log(e);
            }
            return false;
        }

        /// <summary>
        /// Entry point behind KeyProcHandler. It drops the result of ActDigitSymbol_HOOK.
        /// </summary>
        public static void OnKeyHook(Keys keys)
        {
            ActDigitSymbol_HOOK(keys);
        }

        /// <summary>
        /// Called when the current trunk disconnects; it plays a busy tone. remaintrunks says other
        /// trunks remain, and skipgenbusy suppresses the tone. With a keyboard device, nothing
        /// happens unless YealinkManager.IsGeneralActive is true.
        /// </summary>
        internal static void SIP_CurrentTrunkDisconnected(bool remaintrunks, bool skipgenbusy)
        {
            if (m_CurrentDeviceName == YealinkManager.DeviceName)
            {
                if (YealinkManager.IsGeneralActive)
                {
                    if (remaintrunks)
                    {
                        if (!skipgenbusy)
                        {
                            Media.GenerateSignal(MM_PhoneTones.Busy);
                            // The busy tone is cut after 1520 ms by Timer_Busy2sec, which calls
                            // Media.Abort.
                            GlobalTimer.StartTimer(m_TimerObjBusy, 1520, new Action(Timer_Busy2sec));
                        }
                    }
                    else
                    {
                        // When the last trunk is gone on the device, the tone starts with no stop
                        // timer. It runs until something calls Media.Abort, such as HookdownLine
                        // or an incoming call.
                        Media.GenerateSignal(MM_PhoneTones.Busy);
                    }
                }
            }
            else
            {
                // Headset
                if (remaintrunks && !skipgenbusy)
                {
                    Media.GenerateSignal(MM_PhoneTones.Busy);
                    GlobalTimer.StartTimer(m_TimerObjBusy, 1520, new Action(Timer_Busy2sec));
                }
                else
                {
                    // With no trunks left, the PhoneHeadsetGenBusyOnDisconnect setting (default
                    // true) decides whether the tone plays, and skipgenbusy still overrides it.
                    bool genbusy = lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["PhoneHeadsetGenBusyOnDisconnect"], true);
                    if (!skipgenbusy && genbusy)
                    {
                        Media.GenerateSignal(MM_PhoneTones.Busy);
                        GlobalTimer.StartTimer(m_TimerObjBusy, 1520, new Action(Timer_Busy2sec));
                    }
                }
                // The headset is put on-hook in every headset-mode case.
                Headset.Active.Headset_HookDown();
            }
        }
        private static void StopTimerBusy()
        {
            GlobalTimer.StopTimer(m_TimerObjBusy);
        }

        /// <summary>
        /// Ends whatever Media is playing, which includes the busy tone.
        /// </summary>
        private static void Timer_Busy2sec()
        {
            Media.Abort();
        }

        /// <summary>
        /// Headset hook-down is ignored while a keyboard device is selected.
        /// </summary>
        private static void Headset_OnHookdown()
        {
            if (!m_IsHeadset)
                return;

            HookdownLine();
        }

        /// <summary>
        /// Hook-up with no trunk starts a call. With a trunk it only answers an incoming call and
        /// otherwise does nothing.
        /// </summary>
        private static void Headset_OnHookup()
        {
            if (PhoneSIP.CurrentSipTrunk == null)
            {
                HookupLine();
                return;
            }

            if (PhoneSIP.IsIncomingActive)
            {
                AnswerCall();
            }
        }

        /// <summary>
        /// The hold and unhold buttons both call FlashLine, which chooses hold or unhold from the
        /// trunk's state.
        /// </summary>
        private static void Headset_OnUnhold()
        {
            CommonLog.Write("AUX", "---- event ---- Headset_OnUnHold()");
            FlashLine();
        }

        private static void Headset_OnHold()
        {
            CommonLog.Write("AUX", "---- event ---- Headset_OnHold()");
            FlashLine();
        }

        /// <summary>
        /// Names are trimmed because UpdateAuxDevices matches them against the Media lists with
        /// exact Equals. Attaching a known name again replaces its entry.
        /// </summary>
        private static void media_PhoneDeviceAttached(string devicename, string audiooutput, string audioinput)
        {
            m_AttachedKeyboards[devicename] = new KeyboardDevice(devicename, audiooutput.Trim(), audioinput.Trim());
            UpdateKeyboardAndRingDevices();
        }

        /// <summary>
        /// Removing a name that is not present does nothing in a Hashtable.
        /// </summary>
        private static void media_PhoneDeviceDetached(string devicename)
        {
            m_AttachedKeyboards.Remove(devicename); 
            UpdateKeyboardAndRingDevices();
        }

        /// <summary>
        /// Handles commands from a keyboard device. Commands are ignored in headset mode and when
        /// they come from a device other than the selected one.
        /// </summary>
        private static void media_PhoneDeviceCommandReceived(string devicename, MM_PhoneDeviceCommands command)
        {
            if (m_IsHeadset)
                return;

            if (m_CurrentDeviceName != devicename)
                return;

            switch (command)
            {
                default:
                    break;

                case MM_PhoneDeviceCommands.HookUp:
                    // The two checks are separate, so after HookupLine the incoming test is still
                    // evaluated against the new state.
                    if (PhoneSIP.CurrentSipTrunk == null)
                    {
                        if (OnLightenBtn != null)
                            OnLightenBtn("hookup");
                        HookupLine();
                    }
                                                            
                    if (PhoneSIP.IsIncomingActive)
                    {
                        if (OnLightenBtn != null)
                            OnLightenBtn("answer");
                        AnswerCall();
                    }
                    break;

                // HookDown always hangs up through HookdownLine.
                case MM_PhoneDeviceCommands.HookDown:
                    if (OnLightenBtn != null)
                        OnLightenBtn("hookdown");                    

                    HookdownLine();
                    break;

                // The In command is treated like Flash.
                case MM_PhoneDeviceCommands.Flash:
                case MM_PhoneDeviceCommands.In:
                    if (OnLightenBtn != null)
                        OnLightenBtn("flash");

                    FlashLine();
                    break;

                case MM_PhoneDeviceCommands.Mute:
                    Mute();
                    break;

                case MM_PhoneDeviceCommands.Call:
                    Call();
                    break;

                case MM_PhoneDeviceCommands.Redial:
                    Redial();
                    break;

                // Clear erases the last composed digit when there is no trunk, or when the call is
                // active and held; otherwise it is ignored. After erasing, it restarts the
                // autodial countdown.
                case MM_PhoneDeviceCommands.Clear:
                    if (m_FieldText.Length > 0)
                    {
                        if (PhoneSIP.CurrentSipTrunk != null)
                        {
                            if (!PhoneSIP.IsCallActive || !PhoneSIP.IsCallHolded)
                                break; 
                        }
                        if (OnRemoveSymbolFromFieldText != null)
                            OnRemoveSymbolFromFieldText();

                        m_FieldText = m_FieldText.Remove(m_FieldText.Length - 1, 1);
                        SetLcdText(m_FieldText);

                        RestartTimerAutodial();
                    }
                    break;

                case MM_PhoneDeviceCommands.VolumeUp:
                    {
                        // The step is 2 to the power (floor(log2 vol) - 1), at least 1. For
                        // example, 1000 gives log 9, a step of 256 and a result of 1256; from 0,
                        // the Max(1, ..) guard gives a step of 1. The result is capped at 65535.
                        int vol = Media.SpeakerVolume;
                        vol = Math.Min(65535, vol + (int)Math.Pow(2, Math.Max(0, (int)Math.Log(Math.Max(1, vol), 2) - 1)));
                        Media.SpeakerVolume = vol;
                    }
                    break;

                case MM_PhoneDeviceCommands.VolumeDown:
                    {
                        // Same step rule downward: 1000 - 256 = 744, and 3 - 1 = 2. The result is
                        // floored at 0.
                        int vol = Media.SpeakerVolume;
                        vol = Math.Max(0, vol - (int)Math.Pow(2, Math.Max(0, (int)Math.Log(vol, 2) - 1)));
                        Media.SpeakerVolume = vol;
                    }
                    break;

                case MM_PhoneDeviceCommands.DTMF_0:
                case MM_PhoneDeviceCommands.DTMF_1:
                case MM_PhoneDeviceCommands.DTMF_2:
                case MM_PhoneDeviceCommands.DTMF_3:
                case MM_PhoneDeviceCommands.DTMF_4:
                case MM_PhoneDeviceCommands.DTMF_5:
                case MM_PhoneDeviceCommands.DTMF_6:
                case MM_PhoneDeviceCommands.DTMF_7:
                case MM_PhoneDeviceCommands.DTMF_8:
                case MM_PhoneDeviceCommands.DTMF_9:
                case MM_PhoneDeviceCommands.DTMF_A:
                case MM_PhoneDeviceCommands.DTMF_B:
                case MM_PhoneDeviceCommands.DTMF_C:
                case MM_PhoneDeviceCommands.DTMF_D:
                case MM_PhoneDeviceCommands.DTMF_Asterisk:
                case MM_PhoneDeviceCommands.DTMF_NumberSign:
                    {
                        // Each DTMF command maps to its character and goes through Digit, like a
                        // typed digit.
                        char digit = ' ';
                        switch (command)
                        {
                            case MM_PhoneDeviceCommands.DTMF_0: digit = '0'; break;
                            case MM_PhoneDeviceCommands.DTMF_1: digit = '1'; break;
                            case MM_PhoneDeviceCommands.DTMF_2: digit = '2'; break;
                            case MM_PhoneDeviceCommands.DTMF_3: digit = '3'; break;
                            case MM_PhoneDeviceCommands.DTMF_4: digit = '4'; break;
                            case MM_PhoneDeviceCommands.DTMF_5: digit = '5'; break;
                            case MM_PhoneDeviceCommands.DTMF_6: digit = '6'; break;
                            case MM_PhoneDeviceCommands.DTMF_7: digit = '7'; break;
                            case MM_PhoneDeviceCommands.DTMF_8: digit = '8'; break;
                            case MM_PhoneDeviceCommands.DTMF_9: digit = '9'; break;
                            case MM_PhoneDeviceCommands.DTMF_A: digit = 'A'; break;
                            case MM_PhoneDeviceCommands.DTMF_B: digit = 'B'; break;
                            case MM_PhoneDeviceCommands.DTMF_C: digit = 'C'; break;
                            case MM_PhoneDeviceCommands.DTMF_D: digit = 'D'; break;
                            case MM_PhoneDeviceCommands.DTMF_Asterisk: digit = '*'; break;
                            case MM_PhoneDeviceCommands.DTMF_NumberSign: digit = '#'; break;
                        }
                        Digit(digit, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Attached to Media.PlayStopped in StartAUX; it takes no action.
        /// </summary>
        private static void media_PlayStopped()
        {
        }

        /// <summary>
        /// Called for a new incoming call. It stops the busy timer and discards any half-dialed
        /// number. A keyboard device rings with the caller id, after hanging up its open line when
        /// YealinkManager.IsGeneralActive; in headset mode Media and the headset ring, and
        /// auto-answer may start.
        /// </summary>
        public static void SIP_AfterIncomingCall(string callerid)
        {
            GlobalTimer.StopTimer(m_TimerObjBusy);

            AbortTimerAutodial();

            if (!m_IsHeadset)
            {
                if (m_CurrentDeviceName == YealinkManager.DeviceName)
                {
                    Media.Abort();
                    if (YealinkManager.IsGeneralActive)
                        YealinkManager.Command_Hangup();
                    YealinkManager.Command_StartRinging(callerid);
                }
            }
            else
            {
                Media.Abort();
                Media.StartRinging();
                Headset.Active.Headset_StartRinging();
                
                // Auto-answer needs HALHeadSetAutoHookUp and a timeout of zero or more. A negative
                // timeout turns it off, and the settings are logged.
                if (SipClientStatic.HALHeadSetAutoHookUp && SipClientStatic.HALHeadSetAutoHookUpTimeoutSec >= 0)
                {
                    CommonLog.Write("PhoneAUX", string.Format("AutoHookUp {0} s", SipClientStatic.HALHeadSetAutoHookUpTimeoutSec));
                    StartAutoHookup();
                }
                else
                {
                    SipClientStatic.Log(string.Format("No AutoHookUp: {0}, {1} s", SipClientStatic.HALHeadSetAutoHookUp, SipClientStatic.HALHeadSetAutoHookUpTimeoutSec));
                }
            }
        }

        /// <summary>
        /// Stops ringing on both paths and cancels a pending auto-answer, so a timer cannot later
        /// answer a call that was already handled. answered is passed to the device only.
        /// </summary>
        internal static void SIP_StopRinging(bool answered)
        {
            GlobalTimer.StopTimer(m_AutoHookupTimerObj);
            if (m_CurrentDeviceName == YealinkManager.DeviceName)
            {
                YealinkManager.Command_StopRinging(answered);
            }
            Media.Abort();
            Headset.Active.Headset_StopRinging();
        }


        /// <summary>
        /// A 3 s timeout becomes a 3000 ms timer. A timeout of 0 answers at once on a new thread
        /// instead of through the timer.
        /// </summary>
        private static void StartAutoHookup()
        {
            double t = SipClientStatic.HALHeadSetAutoHookUpTimeoutSec * 1000;
            if (t > 0)
            {
                GlobalTimer.StartTimer(m_AutoHookupTimerObj, t, new MethodInvokerSimple(Timer_AutoHookup));
            }
            else
            {
                ResourceCounter.StartThread(new ThreadStart(Timer_AutoHookup));
            }
        }

        private static void Timer_AutoHookup()
        {
            AnswerCall();
        }

        /// <summary>
        /// Answers the current incoming trunk. Each failed precondition returns false, and the
        /// finally block logs the return on every path.
        /// </summary>
        public static bool AnswerCall()
        {
            CommonLog.Write("AUX", "<- AnswerCall");
            try
            {
                if (PhoneSIP.CurrentSipAccount == null)
                    return false;
                if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                    return false;
                if (PhoneSIP.CurrentSipTrunk == null)
                    return false;
                if (!PhoneSIP.IsIncomingActive)
                    return false;

                // Ringing and the busy timer stop before the headset goes off-hook and the trunk
                // is answered.
                SIP_StopRinging(true);
                StopTimerBusy();
                IHeadset hs = Headset.Active;
                CommonLog.Write("AUX", string.Format("call Headset.Active.Headset_StopRinging(hs:{0})", hs));
                CommonLog.Write("AUX", string.Format("call Headset.Active.Headset_HookUp()"));
                hs.Headset_HookUp();
                SIP_Trunk st = PhoneSIP.CurrentSipTrunk;
                CommonLog.Write("AUX", string.Format("call PhoneSIP.CurrentSipTrunk.Answer()"));
                st.Answer();
                return true;

            }
            finally
            {
                CommonLog.Write("AUX", "returned AnswerCall");
            }
        }

        /// <summary>
        /// First offers the decline to OnDeclineIncomingCall, and does nothing more if it returns
        /// true. Otherwise a ringing trunk is rejected with SIP status 486 Busy Here.
        /// </summary>
        public static bool DeclineCall()
        {
            CommonLog.Write("AUX", "<- DeclineCall");
            try
            {
                bool cancancel = false;
                if (OnDeclineIncomingCall != null)
                {
                    cancancel = OnDeclineIncomingCall();
                }
                if (cancancel) return true;
                if (PhoneSIP.CurrentSipTrunk == null)
                    return false;
                if (!PhoneSIP.IsIncomingActive)
                    return false;

                SIP_StopRinging(false);
                StopTimerBusy();
                Headset.Active.Headset_StopRinging();
                SIP_Trunk st = PhoneSIP.CurrentSipTrunk;
                st.Reject(486, "Busy here");
                return true;
            }
            finally
            {
                CommonLog.Write("AUX", "returned DeclineCall");
            }
        }

        /// <summary>
        /// Goes off-hook. It silences media, the busy timer and ringing, and takes the headset
        /// off-hook before any account check, so the headset changes state even when no call can be
        /// made.
        /// </summary>
        public static bool HookupLine()
        {
            CommonLog.Write("AUX", "<- HookupLine");
            Media.Abort();
            StopTimerBusy();
            Headset.Active.Headset_StopRinging();
            Headset.Active.Headset_HookUp();

            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;

            // With an existing trunk, going off-hook only answers a ringing call.
            if (PhoneSIP.CurrentSipTrunk != null)
                return (PhoneSIP.IsIncomingActive ? AnswerCall() : false);

            // create call and send HOOK UP
            PhoneSIP.Command_CreateCall();
            // Command_CreateCall has to leave a new trunk in the NewCall state. Any other state
            // means no new call was made, so nothing is dialed.
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (PhoneSIP.CurrentSipTrunk.TrunkState != SIP_TrunkState.NewCall) // just created
                return false;

            // The field is read, then cleared and the autodial timer stopped, so the timer cannot
            // dial the same digits again.
            string number = "";
            if (OnGetFieldText != null)
                number = OnGetFieldText();

            ClearNumberText();
            StopTimerAutodial();

            // An empty field dials "HOTLINE" unless PhoneAllowHotline is set to false (default
            // true).
            if (number == "")
            {
                if (!lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["PhoneAllowHotline"], true))
                    return false;
                
                PhoneSIP.CurrentSipTrunk.Callto("HOTLINE", "", "");
                return true;
            }
            PhoneSIP.CurrentSipTrunk.Callto(number, "", "");
            return true;
        }

        /// <summary>
        /// Hangs up. It clears the number, silences media and ringing, and puts the headset on-hook
        /// before the account checks. With more than one trunk it calls Command_ReferCall instead
        /// of closing; otherwise all calls close on a separate thread.
        /// </summary>
        public static bool HookdownLine()
        {
            CommonLog.Write("AUX", "<- HookdownLine");
            ClearNumberText();
            Media.Abort();
            StopTimerBusy();
            Headset.Active.Headset_StopRinging();
            Headset.Active.Headset_HookDown();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;

            if (PhoneSIP.ActiveSipTrunks.Count > 1)
            {
                PhoneSIP.Command_ReferCall();
                return true;
            }
            ResourceCounter.StartThread(new MethodInvoker(PhoneSIP.Command_CloseAllCalls), null);
            return true;
        }

        /// <summary>
        /// Holds the current call; the headset hold happens before the checks. A call that is
        /// already active and held is refused.
        /// </summary>
        public static bool HoldLine()
        {
            CommonLog.Write("AUX", "<- HoldLine");
            ClearNumberText();
            Headset.Active.Headset_Hold();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (PhoneSIP.IsCallActive && PhoneSIP.IsCallHolded)
                return false;

            PhoneSIP.Command_Hold();
            return true;
        }

        /// <summary>
        /// Counterpart of HoldLine for unhold; the headset unhold also happens before the checks.
        /// </summary>
        public static bool UnholdLine()
        {
            CommonLog.Write("AUX", "<- UnholdLine");
            ClearNumberText();
            Headset.Active.Headset_Unhold();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (PhoneSIP.IsCallActive && !PhoneSIP.IsCallHolded)
                return false;      // Skip UNHOLD if no call active

            PhoneSIP.Command_Unhold();
            return true;
        }

        /// <summary>
        /// Flash logic in order of priority: an incoming call is declined, several trunks close the
        /// current one, an inactive call returns false, a held call is resumed and a live call is
        /// held. With no trunk the result is true.
        /// </summary>
        public static bool FlashLine()
        {
            CommonLog.Write("AUX", "<- FlashLine");
            ClearNumberText();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return true;

            // при звонке входящему отменяем трубку
            if (PhoneSIP.IsIncomingActive)
            {
                return DeclineCall();
            }

            // при наличии двух TRUNKS вешаем активный TRUNK
            if (PhoneSIP.ActiveSipTrunks.Count > 1)
            {
                CloseCall();
                return true;
            }

            if (!PhoneSIP.IsCallActive)
                return false;

            if (PhoneSIP.CurrentSipTrunk.IsCallHolded)
                return UnholdLine();

            return HoldLine();
        }

        /// <summary>
        /// Closes only the current trunk and puts the headset on-hook. Without a trunk it reports
        /// success.
        /// </summary>
        public static bool CloseCall()
        {
            CommonLog.Write("AUX", "<- CloseCall");
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return true;

            PhoneSIP.Command_CloseCurrentCall();
            Headset.Active.Headset_HookDown();
            return true;
        }

        /// <summary>
        /// Disconnects the current trunk directly, without touching the headset, media or timers.
        /// </summary>
        public static bool FlashBack()
        {
            CommonLog.Write("AUX", "<- FlashBack");
            ClearNumberText();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;

            PhoneSIP.CurrentSipTrunk.Disconnect();
            return true;
        }

        /// <summary>
        /// Refers between trunks and needs at least two active trunks, unlike the overload that
        /// takes a number.
        /// </summary>
        public static bool ReferLine()
        {
            CommonLog.Write("AUX", "<- ReferLine");
            ClearNumberText();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (PhoneSIP.ActiveSipTrunks.Count < 2)
                return false;

            return PhoneSIP.Command_ReferCall();
        }

        /// <summary>
        /// Refers the current call to the given number; only the account and the trunk are checked.
        /// </summary>
        public static bool ReferLine(string number)
        {
            CommonLog.Write("AUX", "<- ReferLine to " + number);
            ClearNumberText();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;

            return PhoneSIP.Command_ReferCall(number);
        }

        /// <summary>
        /// Dials the UI field. An empty or missing field returns false without changing any state.
        /// </summary>
        public static bool Call()
        {
            CommonLog.Write("AUX", "<- Call");
            string number = "";
            if (OnGetFieldText != null)
                number = OnGetFieldText();

            if (number == "")
                return false;

            return Call(number);
        }

        /// <summary>
        /// Places a new outgoing call. A guard first refuses calls too close to earlier ones; then
        /// it clears dialing state, records the number for Redial and creates a trunk. At most one
        /// existing trunk is allowed, so a second line can be dialed while one call stands.
        /// </summary>
        public static bool Call(string number)
        {
            CommonLog.Write("AUX", "<- Call to " + number);
            uint value = 0;
            // The head of the queue is the oldest stored tick. For example, a single entry from
            // 3000 ms ago gives a delta of 3000, below 5000, so the call is refused and the
            // current stack trace is logged. The uint subtraction keeps deltas right across
            // TickCount wrap.
            if (m_LastCallTicks.TryPeek(out value))
            {
                uint delta = (uint)Environment.TickCount - value;
                if (delta < 5000)
                {
                    var stackInfo = ResourceCounter.GetThreadStackTrace(Thread.CurrentThread);
                    CommonLog.Write("AUX", " detected cycled call, thread stack trace:\r\n" + stackInfo);
                    return false;
                }
            }
            // Only accepted attempts are recorded, and an eleventh entry pushes out the oldest.
            m_LastCallTicks.Enqueue((uint)Environment.TickCount);
            if (m_LastCallTicks.Count > 10)
            {
                m_LastCallTicks.TryDequeue(out value);
            }

            ClearNumberText();
            StopTimerAutodial();
            Media.Abort();
            StopTimerBusy();
            // Stored before the account checks, so Redial repeats the number even if this attempt
            // returned false.
            m_LastCallNumber = number;

            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.ActiveSipTrunks.Count >= 2)
                return false;

            // create call and send HOOK UP
            PhoneSIP.Command_CreateCall();
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (PhoneSIP.CurrentSipTrunk.TrunkState != SIP_TrunkState.NewCall) // just created
                return false;
            // Opens the device speaker only when a keyboard device is selected.
            EnableSpeaker();

            PhoneSIP.CurrentSipTrunk.Callto(number, "", "");

            return true;
        }

        /// <summary>
        /// Allowed with no trunk, or while the current call is active and held. It passes
        /// m_LastCallNumber to Call unchanged, so the same repeat guard applies.
        /// </summary>
        public static bool Redial()
        {
            CommonLog.Write("AUX", "<- Redial");
            if (PhoneSIP.CurrentSipTrunk != null)
            {
                if (!PhoneSIP.IsCallActive) return false;
                if (!PhoneSIP.IsCallHolded) return false;
            }

            return Call(m_LastCallNumber);
        }

        /// <summary>
        /// Worker for m_DigitQueue that sends one DTMF digit. It loops 50 times and sleeps 20 ms
        /// only while the trunk is in one of the listed call-setup states, so the wait is at most
        /// about one second. In other states, or with no trunk, the loop ends without waiting.
        /// </summary>
        private static void Queue_DigitToSipChannel(object message)        {
            char value = (char)message;
            int tries = 0;
            while (tries++ < 50)
            {
                if (PhoneSIP.CurrentSipTrunk != null)
                {
                    switch (PhoneSIP.CurrentSipTrunk.TrunkState)
                    {
                        case SIP_TrunkState.NewCall:
                        case SIP_TrunkState.Calling:
                        case SIP_TrunkState.RemoteRinging:
                        case SIP_TrunkState.RemoteProgress:
                        case SIP_TrunkState.RemoteAnswered:
                            Thread.Sleep(20);
                            break;

                        default:
                            break;
                    }
                }
            }
            // Digits are spaced 300 ms apart. If the last one went out 120 ms ago, the worker
            // first sleeps 180 ms.
            uint now = (uint)Environment.TickCount;
            uint delta = now - m_DigitLastSentTick;
            if (delta < 300)
            {
                Thread.Sleep(Math.Max(0, 300 - ((int)delta)));
            }
            PhoneSIP.Command_SendDTMF(value);
            m_DigitLastSentTick = (uint)Environment.TickCount;
        }

        /// <summary>
        /// Handles one digit from any source after the account checks. The digit is always appended
        /// to m_FieldText, passed to the UI and shown on the device LED. It is queued as DTMF when
        /// a trunk exists whose call is not active and held; otherwise it restarts autodial, so the
        /// composed number is dialed after a pause.
        /// </summary>
        public static bool Digit(char digit, bool lighten)
        {
            CommonLog.Write("AUX", "<- Digit " + digit);

            if (PhoneSIP.CurrentSipAccount == null)
                return false;

            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;

            bool canbuildnumber = false;
            bool cansendtotrunk = false;
            // Examples: with no trunk the digit is only composed; with a live call it is sent;
            // with a held call it is composed; on a trunk whose call is not active yet it is sent.
            if (PhoneSIP.CurrentSipTrunk == null)
                canbuildnumber = true;
            else
            {
                if (PhoneSIP.IsCallActive)
                {
                    if (PhoneSIP.CurrentSipTrunk.IsCallHolded)
                        canbuildnumber = true;
                    else
                        cansendtotrunk = true;
                }
                else
                    cansendtotrunk = true;
            }
            canbuildnumber = true; //send always
            bool result = true;

            if (OnLightenBtn != null)
                OnLightenBtn(digit.ToString());

            if (canbuildnumber)
            {
                if (OnAddSymbolToFieldText != null)
                    OnAddSymbolToFieldText(digit.ToString());

                m_FieldText += digit.ToString();

                if (m_CurrentDeviceName == YealinkManager.DeviceName)
                    YealinkManager.Command_SetLedText(m_FieldText);
                
            }

            if (cansendtotrunk)
            {
                m_DigitQueue.RegisterMessage(digit);
            }
            else
            {
                RestartTimerAutodial();
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Starts the autodial countdown from PhoneAutodialTimeout (default 5000 ms). No timer
        /// starts with an empty number or a timeout under 1000 ms, so 500 turns autodial off.
        /// </summary>
        private static void RestartTimerAutodial()        {
            StopTimerAutodial();
            int timout = lanvaria.Objects.Utils.IsNullInt(lanvaria.Classes.AppConfiguration.AppSettings["PhoneAutodialTimeout"], 5000);
            if ((m_FieldText.Length > 0) && (timout >= 1000))
            {
                GlobalTimer.StartTimer(m_TimerObjAutodial, timout, new Action(Timer_AutoDial));
            }
        }

        private static void StopTimerAutodial()        {
            GlobalTimer.StopTimer(m_TimerObjAutodial);
        }

        /// <summary>
        /// When no trunks exist and PhoneAutodialClearInReady (default true) holds, the timed-out
        /// number is cleared instead of dialed. Otherwise the field is dialed through Call().
        /// </summary>
        private static void Timer_AutoDial()        {
            if (PhoneSIP.ActiveSipTrunks.Count == 0 && lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["PhoneAutodialClearInReady"], true))
            {
                ClearNumberText();
                return;
            }
            Call();
        }

        /// <summary>
        /// Used on incoming calls: cancels pending autodial and discards the composed digits.
        /// </summary>
        private static void AbortTimerAutodial() {
            StopTimerAutodial();
            ClearNumberText();
        }

        /// <summary>
        /// Sets mute to the requested value, and unmutes the headset before any check. If the trunk
        /// already has the requested state, it returns true without calls. The device LCD shows
        /// "SILENCE" while muted and the composed number after unmuting.
        /// </summary>
        public static bool Mute(bool mute)        {
            CommonLog.Write("AUX", "<- Mute " + mute);
            if (!mute)
                Headset.Active.Headset_Unmute();
            if (PhoneSIP.CurrentSipAccount == null)
                return false;

            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;
            if (PhoneSIP.CurrentSipTrunk == null)
                return false;
            if (!PhoneSIP.IsCallActive)
                return false;
            if (PhoneSIP.CurrentSipTrunk.IsCallHolded)
                return false;

            if (PhoneSIP.CurrentSipTrunk.IsCallMuted == mute)
                return true;

            if (mute)
            {
                PhoneSIP.CurrentSipTrunk.Mute();
                SetLcdText("SILENCE");
            }
            else
            {
                PhoneSIP.CurrentSipTrunk.Unmute();
                SetLcdText(m_FieldText);
            }

            return true;
        }

        /// <summary>
        /// Toggles mute on a live, unheld call, updating the trunk, the LCD and the headset
        /// together. The device Mute command uses it.
        /// </summary>
        public static void Mute()        {
            CommonLog.Write("AUX", "<- Mute auto");
            if (PhoneSIP.CurrentSipTrunk == null)
                return;
            if (!PhoneSIP.IsCallActive)
                return;
            if (PhoneSIP.CurrentSipTrunk.IsCallHolded)
                return;

            if (PhoneSIP.CurrentSipTrunk.IsCallMuted)
            {
                PhoneSIP.CurrentSipTrunk.Unmute();
                SetLcdText(m_FieldText);
                Headset.Active.Headset_Unmute();
            }
            else
            {
                PhoneSIP.CurrentSipTrunk.Mute();
                SetLcdText("SILENCE");
                Headset.Active.Headset_Mute();
            }
        }

        /// <summary>
        /// Plays a file through Media, but only when the account is registered.
        /// </summary>
        public static bool PlayFile(string path)
        {
            CommonLog.Write("AUX", "<- PlayFile");
            if (PhoneSIP.CurrentSipAccount == null)
                return false;
            if (!PhoneSIP.CurrentSipAccount.IsRegistered)
                return false;

            Media.StartPlayFile(path, false);
            return true;
        }

        public static void EnableSpeaker()        {
            if (m_CurrentDeviceName == YealinkManager.DeviceName)
            {
                YealinkManager.Command_OpenSpeaker();
            }
        }

        public static void DisableSpeaker()        {
            if (m_CurrentDeviceName == YealinkManager.DeviceName)
            {
                YealinkManager.Command_CloseSpeaker();
            }
        }

        /// <summary>
        /// Clears both the UI field, through OnClearFieldText, and the local copy, and blanks the
        /// device LCD.
        /// </summary>
        public static void ClearNumberText()        {
            if (OnClearFieldText != null)
                OnClearFieldText();
            m_FieldText = "";
            SetLcdText("");
        }

        /// <summary>
        /// Text goes only to the keyboard device; in headset mode nothing is shown.
        /// </summary>
        public static void SetLcdText(string text)        {
            if (m_CurrentDeviceName == YealinkManager.DeviceName)
            {
                YealinkManager.Command_SetLedText(text);
            }
        }
        /// <summary>
        /// Puts the headset off-hook when a call connects.
        /// </summary>
        internal static void CallConnected()
        {
            Headset.Active.Headset_HookUp();
        }

        /// <summary>
        /// The setter creates a headset through Headset.Create. Unlike UpdateHeadsetDevice, it
        /// attaches none of this class's hold and hook handlers and detaches none from the previous
        /// headset.
        /// </summary>
        public static string HeadsetType
        {
            get { return Headset.ActiveName;}
            set { 
                Headset.Create(value, "");
            }
        }

        /// <summary>
        /// Switches the active headset type; a name equal to Headset.ActiveName returns at once.
        /// Otherwise the handlers move from the old headset to the new one. The result is the new
        /// active name, or "none" when creation returned null.
        /// </summary>
        public static string UpdateHeadsetDevice(string deviceName, string parameters)
        {
            if (deviceName == Headset.ActiveName)              return deviceName;

            IHeadset headset = Headset.Active;
            if (headset != null)
            {
                headset.Headset_OnHold -= new Action(Headset_OnHold);
                headset.Headset_OnUnhold -= new Action(Headset_OnUnhold);
                headset.Headset_OnHookup -= new Action(Headset_OnHookup);
                headset.Headset_OnHookdown -= new Action(Headset_OnHookdown);
            }
            headset = Headset.Create(deviceName, parameters);

            if (headset != null)
            {
                headset.Headset_OnHold += new Action(Headset_OnHold);
                headset.Headset_OnUnhold += new Action(Headset_OnUnhold);
                headset.Headset_OnHookup += new Action(Headset_OnHookup);
                headset.Headset_OnHookdown += new Action(Headset_OnHookdown);
            }

            if (headset != null)
            {
                return Headset.ActiveName;
            }
            return "none";
        }

        /// <summary>
        /// Appends the fixed headset type choices to the caller's list without clearing it first.
        /// </summary>
        public static void GetHeadsetDevices(ArrayList typeList)
        {
            typeList.Add("none");
            typeList.Add("Jabra");
            typeList.Add("Plantronics");
        }
    }
}
