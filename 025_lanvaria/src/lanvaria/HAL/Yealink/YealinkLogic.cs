/*
 * Runs a Yealink USB handset as a static state machine. The static constructor subscribes to the
 * device callbacks, and hook, handsfree and key events become MM_PhoneDeviceCommands raised
 * through DeviceCommandReceived. The same paths drive the handset's LED, LCD and
 * ready/ringing/talking display. Start opens the device under the m_TimerObj lock and hands
 * GlobalTimer a 3000 ms retry until the open succeeds or Stop clears m_IsServiceStarted; a lost
 * device re-enters that retry. The hook flags are shared by device callbacks and the server-side
 * Command_ methods, and Command_StartRinging re-arms itself every 4 s until Command_StopRinging.
 */
using System;

using lanvaria.HAL.Client;
using lanvaria.Service;
using Log = lanvaria.LogServer.Log;
using DebugLog = lanvaria.LogServer.DebugLog;
using lanvaria.Classes;
using lanvaria.Objects;

namespace lanvaria.HAL.Yealink
{
    public class YealinkLogic
    {
        #region Инициализация

        /// <summary>
        /// Lock for Start, Stop and internal_TryOpen, and also the key under which the open-retry
        /// timer is started and stopped.
        /// </summary>
        static object m_TimerObj = new object();
        /// <summary>
        /// True between Start and Stop; internal_TryOpen checks it under the lock, so a retry that
        /// fires after Stop returns false instead of reopening the device.
        /// </summary>
        static volatile bool m_IsServiceStarted = false;
        static volatile bool m_IsOpened = false;

        /// <summary>
        /// Device details read once per successful open and cleared when the phone is lost;
        /// m_Version picks the model-specific speaker, LED and LCD calls.
        /// </summary>
        static uint m_Version = 0;
        static string m_Serial = "";
        static string m_SpeakerName = "";
        static string m_MicrophoneName = "";
        static int m_SpeakerVolume = 0;
        static int m_MicrophoneVolume = 0;

        /// <summary>
        /// m_IsGeneralActive means a call is active on handset or speaker, m_IsHookup that the
        /// handset is lifted, m_IsSpeaker that handsfree is on; m_LastState holds the last string
        /// accepted by internal_SetState.
        /// </summary>
        static volatile bool m_IsGeneralActive = false;
        static volatile bool m_IsHookup = false;
        static volatile bool m_IsSpeaker = false;
        static string m_LastState = "";

        /// <summary>
        /// Separate lock and timer key so ringing refreshes never stop or replace the open-retry
        /// timer.
        /// </summary>
        static object m_TimerObjRinging = new object();

        /// <summary>
        /// Runs once before the first use of any static member, so the device handlers are attached
        /// before Start; the shown code never detaches them.
        /// </summary>
        static YealinkLogic()
        {
            Yealink.PhoneHookdown += new Action(Yealink_PhoneHookdown);
            Yealink.PhoneHookup += new Action(Yealink_PhoneHookup);
            Yealink.PhoneKeyDown += new Action<YL_KEY>(Yealink_PhoneKeyDown);
            Yealink.PhoneKeyUp += new Action<YL_KEY>(Yealink_PhoneKeyUp);
            Yealink.PhoneLost += new Action(Yealink_PhoneLost);
            Yealink.PhoneEvent += new Action<YL_CALLBACK, string>(Yealink_PhoneEvent);
        }

        #endregion

        #region События устройства

        /// <summary>
        /// Arguments are the device name, the speaker name and the microphone name read at open
        /// time.
        /// </summary>
        public static event Action<string, string, string> DeviceAttached;
        public static event Action<string> DeviceDetached;
        public static event Action<string, MM_PhoneDeviceCommands> DeviceCommandReceived;

        #endregion

        #region Информация

        /// <summary>
        /// Имя устройства
        /// </summary> 
        public static string DeviceName
        {
            get { return "Yealink"; }
        }

        #endregion

        #region Отчистка событий

        /// <summary>
        /// Почистить события
        /// </summary>
        public static void CleanupEvents()
        {
            // GetInvocationList returns a snapshot, so removing entries while looping is sound; a
            // handler subscribed twice appears twice and is removed twice, leaving each event null
            // afterwards.
            if (DeviceAttached != null)
            {
                Delegate[] dels = DeviceAttached.GetInvocationList();
                for (int i = dels.Length - 1; i >= 0; i--)
                    DeviceAttached -= (Action<string, string, string>)dels[i];
            }

            if (DeviceDetached != null)
            {
                Delegate[] dels = DeviceDetached.GetInvocationList();
                for (int i = dels.Length - 1; i >= 0; i--)
                    DeviceDetached -= (Action<string>)dels[i];
            }
            
            if (DeviceCommandReceived != null)
            {
                Delegate[] dels = DeviceCommandReceived.GetInvocationList();
                for (int i = dels.Length - 1; i >= 0; i--)
                    DeviceCommandReceived -= (Action<string, MM_PhoneDeviceCommands>)dels[i];
            }
        }

        #endregion

        #region Запуск/остановка обработки устройства

        /// <summary>
        /// Marks the service started before trying, so internal_TryOpen proceeds; an open device
        /// returns true at once. Otherwise any pending retry is stopped and one synchronous attempt
        /// is made. Monitor locks are reentrant, so the nested lock in internal_TryOpen does not
        /// deadlock.
        /// </summary>
        public static bool Start(bool separateProcess)
        {
            lock (m_TimerObj)
            {
                m_IsServiceStarted = true;

                if (m_IsOpened)
                    return true;

                m_IsOpened = false;
                GlobalTimer.StopTimer(m_TimerObj);

                return internal_TryOpen();
            }
        }

        /// <summary>
        /// Does nothing unless started. The retry timer is stopped before the device closes; any
        /// exception is logged and both flags are still cleared, so a later Start can open again.
        /// </summary>
        public static void Stop()
        {
            lock (m_TimerObj)
            {
                if (!m_IsServiceStarted)
                    return;

                try
                {
                    GlobalTimer.StopTimer(m_TimerObj);

                    if (m_IsOpened)
                        Yealink.CloseDevice();
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                }

                m_IsOpened = false;
                m_IsServiceStarted = false;
            }
        }

        /// <summary>
        /// Попытка привязаться к устройству
        /// </summary>
        /// <returns>Результат успешен ли</returns>
        static bool internal_TryOpen()
        {
            // Returns bool so GlobalTimer can call it as a Func<bool>. Only the started check and
            // OpenDevice run under the lock; a failed open schedules another attempt 3000 ms
            // later. The device details and the DeviceAttached notification come after the lock.
            try
            {
                lock (m_TimerObj)
                {
                    if (!m_IsServiceStarted)
                        return false;

                    if (!Yealink.OpenDevice())
                    {
                        GlobalTimer.StartTimer(m_TimerObj, 3000, new Func<bool>(internal_TryOpen));
                        return false;
                    }
                }

                m_Version = Yealink.GetVersion();

                m_Serial = Yealink.GetSerialNumber();
                m_SpeakerName = Yealink.GetSpeakerName();
                m_MicrophoneName = Yealink.GetMicrophoneName();
                m_SpeakerVolume = Yealink.GetSpeakerVolume();
                m_MicrophoneVolume = Yealink.GetMicrophoneVolume();
                
                m_IsOpened = true;

                // A freshly opened device always starts idle, whatever hook state was recorded
                // before it was lost.
                m_IsGeneralActive = false;
                m_IsHookup = false;
                m_IsSpeaker = false;
                internal_SetState("ready", "");

                // The handler runs synchronously. If it throws, the catch logs the error, but
                // m_IsOpened is already true, so no retry is scheduled and the method returns
                // false for an open device.
                if (DeviceAttached != null)
                    DeviceAttached(DeviceName, m_SpeakerName, m_MicrophoneName);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());

                // An exception before m_IsOpened was set, for example while reading device
                // details, is treated like a failed open and retried.
                if (!m_IsOpened)
                    GlobalTimer.StartTimer(m_TimerObj, 3000, new Func<bool>(internal_TryOpen));

                return false;
            }
        }

        /// <summary>
        /// Clears the cached details, raises DeviceDetached and tries to reopen straight away; if
        /// that fails, the 3000 ms retry takes over. Hook flags are left as they were until a
        /// successful open resets them.
        /// </summary>
        static void Yealink_PhoneLost()
        {
            m_IsOpened = false;

            m_Version = 0;
            m_Serial = "";
            m_SpeakerName = "";
            m_MicrophoneName = "";
            m_SpeakerVolume = 0;
            m_MicrophoneVolume = 0;

            if (DeviceDetached != null)
                DeviceDetached(DeviceName);

            internal_TryOpen();
        }

        #endregion

        /// <summary>
        /// Активен ли телефон для разговора
        /// </summary>
        public static bool IsGeneralActive
        {
            get { return m_IsGeneralActive; }
        }

        static void Yealink_PhoneHookup()
        {
            internal_OnHookup();
        }
        static void Yealink_PhoneHookdown()
        {
            internal_OnHookdown();
        }
        /// <summary>
        /// Generic and model-specific hook codes go to the same handlers as PhoneHookup and
        /// PhoneHookdown; the m_IsHookup guard turns a second report of the same transition into a
        /// no-op. Only the serial number code updates state; the other listed codes are ignored.
        /// </summary>
        static void Yealink_PhoneEvent(YL_CALLBACK arg1, string arg2)
        {
            switch (arg1)
            {
                case YL_CALLBACK.MSG_OFFHOOK:
                case YL_CALLBACK.MSG_HANDSET_OFFHOOK:
                case YL_CALLBACK.GEN_OFFHOOK:
                    internal_OnHookup();
                    break;
                case YL_CALLBACK.MSG_HANGUP:
                case YL_CALLBACK.MSG_HANDSET_HANGUP:
                case YL_CALLBACK.GEN_HANGUP:
                    internal_OnHookdown();
                    break;
                                               
                case YL_CALLBACK.MSG_USBPHONE_SERIALNO: m_Serial = arg2; break;
                case YL_CALLBACK.MSG_USBPHONE_VERSION: break;
                case YL_CALLBACK.MSG_DIGIT_PRESSED: break;
                case YL_CALLBACK.MSG_KEYBUF_CHANGED: break;
                case YL_CALLBACK.MSG_KEYDOWN: break;
                case YL_CALLBACK.MSG_KEYUP: break;
                case YL_CALLBACK.GEN_KEYBUF_CHANGED: break;
                case YL_CALLBACK.GEN_KEYDOWN: break;
                                        
            }
        }

        /// <summary>
        /// Both members of each digit pair, KEY1_x and KEY_x, map to the same DTMF command.
        /// Handsfree is handled locally without a command. Keys without a case leave command false,
        /// so the Call value set beforehand is raised only when a case chooses it.
        /// </summary>
        static void Yealink_PhoneKeyDown(YL_KEY obj)
        {
            DebugLog.Write(string.Format("Yealink KeyDown: {0}", obj));

            bool command = false;
            MM_PhoneDeviceCommands xcommand = MM_PhoneDeviceCommands.Call;

            switch (obj)
            {
                case YL_KEY.KEY_HANDFREE:
                    internal_OnHandsFree();
                    break;

                case YL_KEY.KEY1_0:
                case YL_KEY.KEY_0:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_0;
                    break;
                case YL_KEY.KEY1_1:
                case YL_KEY.KEY_1:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_1;
                    break;
                case YL_KEY.KEY1_2:
                case YL_KEY.KEY_2:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_2;
                    break;
                case YL_KEY.KEY1_3:
                case YL_KEY.KEY_3:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_3;
                    break;
                case YL_KEY.KEY1_4:
                case YL_KEY.KEY_4:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_4;
                    break;
                case YL_KEY.KEY1_5:
                case YL_KEY.KEY_5:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_5;
                    break;
                case YL_KEY.KEY1_6:
                case YL_KEY.KEY_6:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_6;
                    break;
                case YL_KEY.KEY1_7:
                case YL_KEY.KEY_7:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_7;
                    break;
                case YL_KEY.KEY1_8:
                case YL_KEY.KEY_8:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_8;
                    break;
                case YL_KEY.KEY1_9:
                case YL_KEY.KEY_9:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_9;
                    break;
                case YL_KEY.KEY1_STAR:
                case YL_KEY.KEY_STAR:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_Asterisk;
                    break;
                case YL_KEY.KEY1_POUND:
                case YL_KEY.KEY_POUND:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.DTMF_NumberSign;
                    break;
                case YL_KEY.KEY1_SEND:
                case YL_KEY.KEY_CALLS:
                case YL_KEY.KEY_SEND:
                    // When the setting is true, or missing with true as the fallback, a forced
                    // hookdown then hookup precedes Call. With the handset lifted this raises
                    // HookDown, shows ready, then raises HookUp and shows talking. With the
                    // handset down, hookdown returns early and hookup then marks the handset
                    // lifted and raises HookUp.
                    if (Utils.IsNullBool(AppConfiguration.AppSettings["YealinkUseAutoHookdown"], true))
                    {
                        internal_OnHookdown();
                        internal_OnHookup();
                    }

                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Call;
                    break;
                case YL_KEY.KEY_FLASH:
                case YL_KEY.KEY_HOLD:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Flash;
                    break;
                case YL_KEY.KEY1_OUT:
                case YL_KEY.KEY_OUT:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Mute;
                    break;
                case YL_KEY.KEY1_IN:
                case YL_KEY.KEY_IN:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.In;
                    break;
                case YL_KEY.KEY1_CLEAR:
                case YL_KEY.KEY_CLEAR:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Clear;
                    break;
                case YL_KEY.KEY_REDIAL:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Redial;
                    break;
                case YL_KEY.KEY_HELP:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Help;
                    break;
                case YL_KEY.KEY_VUP:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.VolumeUp;
                    break;
                case YL_KEY.KEY_VDOWN:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.VolumeDown;
                    break;
                case YL_KEY.KEY1_UP:
                case YL_KEY.KEY_UP:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Up;
                    break;
                case YL_KEY.KEY1_DOWN:
                case YL_KEY.KEY_DOWN:
                    command = true;
                    xcommand = MM_PhoneDeviceCommands.Down;
                    break;
            }

            if (command && DeviceCommandReceived != null)
                DeviceCommandReceived(DeviceName, xcommand);
        }

        static void Yealink_PhoneKeyUp(YL_KEY obj)
        {
            DebugLog.Write(string.Format("Yealink KeyUp: {0}", obj));
        }
        
        /// <summary>
        /// Repeated hookup reports are ignored. If the speaker already carries the call, lifting
        /// the handset only switches the speaker off: no HookUp is raised and the display stays as
        /// it was.
        /// </summary>
        static void internal_OnHookup()
        {
            if (m_IsHookup)
                return;
            m_IsHookup = true;
            
            // подняли трубку, если была активна громкая связь, то она должна успешно стать неактивной
            if (m_IsSpeaker)
            {
                internal_SetSpeaker(false);
                return;
            }

            // если у телефона перед этим был состояние входящего звонка, то мы должны перестать
            // слушать микрофон - т.к. отвечать он будет из трубки
            if (m_LastState == "ringing")
                internal_SetSpeaker(false);

            m_IsGeneralActive = true;

            internal_SetState("talking", "");

            if (DeviceCommandReceived != null)
                DeviceCommandReceived(DeviceName, MM_PhoneDeviceCommands.HookUp);

            internal_SetLedState(true);            
        }

        /// <summary>
        /// The call ends only when the speaker is not carrying it; then HookDown is raised, the LED
        /// goes off and the LCD text is cleared.
        /// </summary>
        static void internal_OnHookdown()
        {
            // положили трубку, переключаемся в состояние готовности
            if (!m_IsHookup)
                return;
            m_IsHookup = false;
            // если громкая связь была активна - все подвисает
            if (m_IsSpeaker)
                return;
            // иначе - выходим из состояния разговора
            m_IsGeneralActive = false;

            internal_SetState("ready", "");

            if (DeviceCommandReceived != null)
                DeviceCommandReceived(DeviceName, MM_PhoneDeviceCommands.HookDown);

            internal_SetLedState(false);
            internal_SetLedText("");
        }

        /// <summary>
        /// Toggles handsfree. When switching off while the handset is lifted, the call continues on
        /// the handset. When switching on while the handset is lifted, only the speaker changes.
        /// Otherwise the call ends with HookDown or starts with HookUp and a talking display.
        /// </summary>
        static void internal_OnHandsFree()
        {
            if (m_IsSpeaker)
            {
                internal_SetSpeaker(false);
                if (m_IsHookup)
                    return;
                m_IsGeneralActive = false;

                internal_SetState("ready", "");

                if (DeviceCommandReceived != null)
                    DeviceCommandReceived(DeviceName, MM_PhoneDeviceCommands.HookDown);

                internal_SetLedState(false);
                internal_SetLedText("");
            } else {
                internal_SetSpeaker(true);
                if (m_IsHookup)
                    return;

                m_IsGeneralActive = true;
                internal_SetState("talking", "");

                if (DeviceCommandReceived != null)
                    DeviceCommandReceived(DeviceName, MM_PhoneDeviceCommands.HookUp);

                internal_SetLedState(true);      
            }
        }

        /// <summary>
        /// The flag is set before the device call, so it changes even if the device throws; the
        /// exception is only logged. P4K models use one call taking the flag, others separate open
        /// and close calls.
        /// </summary>
        static void internal_SetSpeaker(bool on)
        {
            try
            {
                m_IsSpeaker = on;
                if (Yealink.IS_P4K(m_Version))
                    Yealink.OpenP4KSpeaker(on);
                else if (on)
                    Yealink.OpenSpeaker();
                else
                    Yealink.CloseSpeaker();
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// The first model check that matches m_Version wins; an unrecognised version falls back to
        /// the generic LED calls.
        /// </summary>
        static void internal_SetLedState(bool on)
        {
            try
            {
                if (Yealink.IS_P4K(m_Version))
                    Yealink.SetP4KLED(on);
                else if (Yealink.IS_P8D(m_Version))
                    Yealink.SetP8DLED(on);
                else if (Yealink.IS_B2K(m_Version)) 
                    Yealink.SetB2KLED(on);
                else if (Yealink.IS_B3G_test(m_Version))
                    Yealink.SetB3GLED(on);
                else
                if (on)
                    Yealink.Gen_OpenLED();
                else
                    Yealink.Gen_CloseLED();
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// An empty string is how the hookdown paths clear the display; the generic fallback sends
        /// the same text through both ShowLCD and SetLCD.
        /// </summary>
        static void internal_SetLedText(string text)
        {
            try
            {
                if (Yealink.IS_P4K(m_Version))
                    Yealink.SetP4KLCDText(text);
                else if (Yealink.IS_P1K(m_Version))
                    Yealink.SetP1KLCDText(text);
                else if (Yealink.IS_P8D(m_Version) || Yealink.IS_P8DH(m_Version) || Yealink.IS_P8Ds(m_Version))
                    Yealink.DrawTextP8D(text);
                else
                {
                    Yealink.ShowLCD(text);
                    Yealink.SetLCD(text);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Only "ready", "ringing" and "talking" reach the device and update m_LastState; any other
        /// string does nothing. m_LastState feeds the ringing checks in internal_OnHookup and
        /// Command_StopRinging.
        /// </summary>
        static void internal_SetState(string state, string text)
        {
            switch (state)
            {
                case "ready":
                    Yealink.Gen_Ready();
                    m_LastState = state;
                    break;
                case "ringing":
                    Yealink.Gen_CallIn(text);
                    m_LastState = state;
                    break;
                case "talking":
                    Yealink.Gen_Talking(text);
                    m_LastState = state;
                    break;
            }
        }


        #region Команды с сервера управления SetLedStatus и Т.Д.

        public static void Command_SetLedText(string text)
        {
            internal_SetLedText(text);
        }

        /// <summary>
        /// Acts only when no call is active. From idle, the handsfree toggle turns the speaker on,
        /// shows talking and raises HookUp.
        /// </summary>
        public static void Command_OpenSpeaker()
        {
            if (m_IsGeneralActive)
                return;
            internal_OnHandsFree();
        }

        /// <summary>
        /// Acts only during a call, and the handsfree toggle follows m_IsSpeaker. With the speaker
        /// on and the handset down, the call ends with HookDown. With the call on the handset and
        /// the speaker off, the toggle switches the speaker on.
        /// </summary>
        public static void Command_CloseSpeaker()
        {
            if (!m_IsGeneralActive)
                return;
            internal_OnHandsFree();
        }

        /// <summary>
        /// Resets the flags and display only: speaker hardware, LED and LCD text are untouched and
        /// no HookDown is raised. With m_IsHookup now false, a later physical hookdown is ignored
        /// and the next lift raises HookUp.
        /// </summary>
        public static void Command_Hangup()
        {
            m_IsGeneralActive = false;
            m_IsHookup = false;
            m_IsSpeaker = false;
            internal_SetState("ready", "");
        }

        /// <summary>
        /// Each call schedules itself again after 4000 ms with the same text, so the ringing
        /// display is refreshed until Command_StopRinging stops the timer; the lock keeps a refresh
        /// from interleaving with a stop.
        /// </summary>
        public static void Command_StartRinging(string text)
        {
            lock (m_TimerObjRinging)
            {
                GlobalTimer.StartTimer(m_TimerObjRinging, 4 * 1000, new Action<string>(Command_StartRinging), new object[] { text });
                internal_SetState("ringing", text);
            }
        }

        /// <summary>
        /// An answered call keeps its current display, normally talking from the hookup path. An
        /// unanswered one returns to ready only if ringing is still shown, so a display that has
        /// already moved on is left alone.
        /// </summary>
        public static void Command_StopRinging(bool answered)
        {
            lock (m_TimerObjRinging)
            {
                GlobalTimer.StopTimer(m_TimerObjRinging);
                if (!answered && m_LastState == "ringing")
                    internal_SetState("ready", "");
            }
        }

        #endregion
    }
}
