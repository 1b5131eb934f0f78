/*
 * Wraps the native ylusbtel.dll USB-phone interface in static methods and events. OpenDevice first
 * starts a hidden form on a background thread that runs its own message loop. It then registers
 * CallbackHandler with the DLL through the open-device control code. After that, most device
 * commands use Invoke to run one YL_DeviceIoControl call on that form's thread. Device
 * notifications arrive in CallbackHandler, which raises a dedicated event if one is subscribed and
 * otherwise passes the event id and a text form of its payload to PhoneEvent. The shared
 * _initialized flag gates every command, so calls made before a successful OpenDevice or after
 * CloseDevice only log and return defaults. GetModelName and the IS_ helpers sort a version number
 * into a model family by numeric range.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using lanvaria.LogServer;
using System.Windows.Forms;
using System.Threading;

namespace lanvaria.HAL.Yealink
{
    internal static class Yealink
    {
        /// <summary>
        /// Control codes passed as the first argument of YL_DeviceIoControl; each public command
        /// below sends exactly one of them.
        /// </summary>
        private const uint YL_OPENDEVICE = 0x0000;
        private const uint YL_CLOSEDEVICE = 0xFFFF;
        private const uint YL_SHOWLCD = 0x0004;
        private const uint YL_SETLCD = 0x0104;
        private const uint YL_OPENLED = 0x0106;
        private const uint YL_OPENSPEAKER = 0x0109;
        private const uint YL_CLOSELED = 0x0206;
        private const uint YL_CLOSESPEAKER = 0x0209;
        private const uint YL_READY = 0x1001;
        private const uint YL_CALLINSHOW = 0x1003;
        private const uint YL_CALLOUTSHOW = 0x1004;
        private const uint YL_RINGBACKSHOW = 0x1005;
        private const uint YL_TALKSHOW = 0x1006;
        private const uint YL_OUTTALKSHOW = 0x1007;
        private const uint YL_GEN_SET_RING = 0x1008;
        private const uint YL_GEN_GET_RING = 0x1009;
        private const uint YL_GEN_GOTO_USB = 0x1010;
        private const uint YL_GEN_GOTO_PSTN = 0x1011;
        private const uint YL_GEN_DEFAULT_PSTN = 0x1012;
        private const uint YL_GEN_DEFAULT_USB = 0x1013;
        private const uint YL_GETVERSION = 0x2001;
        private const uint YL_GETSERIALNUMBER = 0x2002;
        private const uint YL_GETSPEAKERNAME = 0x2003;
        private const uint YL_GETMICROPHONENAME = 0x2004;
        private const uint YL_GETSPEAKERVOLUME = 0x2005;
        private const uint YL_GETMICROPHONEVOLUME = 0x2006;
        private const uint YL_SETSPEAKERVOLUME = 0x2007;
        private const uint YL_SETMICROPHONEVOLUME = 0x2008;
        private const uint YL_SETRING = 0x2009;
        private const uint YL_SETTONE = 0x200A;
        private const uint YL_SETP1KLCDTEXT = 0x200B;
        private const uint YL_SETP4KLCDTEXT = 0x200C;
        private const uint YL_OPENP4KSPEAKER = 0x200D;
        private const uint YL_SETP4KLED = 0x200E;
        private const uint YL_SETP8DLED = 0x2010;
        private const uint YL_SETB2KLED = 0x201B;
        private const uint YL_SETB3GLED = 0x2022;
        private const uint YL_DOING = 0x2027;
        private const uint YL_CALLFAILED = 0x2028;
        private const uint YL_HOLD = 0x2029;

        /// <summary>
        /// All overloads bind to the same native entry point and differ only in how the first
        /// argument is marshalled. This one carries plain integers and is used by commands that
        /// send just a code, or a code plus numeric values; unspecified arguments default to 0.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, int lParam1 = 0,
            int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        /// <summary>
        /// Used only by OpenDevice: the delegate is marshalled as a native function pointer, and
        /// the byte count comes back through a ref argument instead of being passed by value.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, callback_ylusbtel lParam1, int lParam2,
            int lParam3,
            int lParam4,
            ref uint lpBytesReturned);

        /// <summary>
        /// Used by GetVersion; the native side writes the version into the caller's variable.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, ref uint lParam1, int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        /// <summary>
        /// Used by the name and serial-number getters. The builder's capacity is the buffer the DLL
        /// fills, and CharSet.Unicode makes it a UTF-16 buffer.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, System.Text.StringBuilder lParam1, int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        /// <summary>
        /// Used by the display and call-state commands. With CharSet.Unicode the text is passed as
        /// a UTF-16 string.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, string lParam1, int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        /// <summary>
        /// Used both to send a ring number and to read one back, so the byte is passed by reference
        /// in both directions.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, ref byte lParam1, int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        /// <summary>
        /// Used by the volume getters, which preinitialise the int to -1 so an unset value is
        /// recognisable.
        /// </summary>
        [DllImport("ylusbtel.dll", EntryPoint = "YL_DeviceIoControl", CharSet = CharSet.Unicode)]
        internal static extern bool YL_DeviceIoControl(uint dwIoControlCode, ref int lParam1, int lParam2 = 0,
            int lParam3 = 0,
            int lParam4 = 0,
            int lpBytesReturned = 0);

        //'↑DLL函数定义↑
        private static bool _initialized = false;
        /// <summary>
        /// Keeping the delegate in a static field gives it a GC root for the life of the process.
        /// Without it the collector could reclaim the delegate while the DLL still holds its
        /// function pointer, and the next callback would call freed memory.
        /// </summary>
        private static callback_ylusbtel _callback = new callback_ylusbtel(CallbackHandler);

        /// <summary>
        /// Runs for each device notification. p2 is either a pointer to UTF-16 text or an integer
        /// carried in the pointer itself, depending on event_id.
        /// </summary>
        private static void CallbackHandler(YL_CALLBACK event_id, IntPtr p2, uint ptr_app)
        {
            // Cleared whenever a dedicated event handles the notification, so PhoneEvent is
            // skipped for it. If no handler is subscribed, the flag stays true and the
            // notification falls through to PhoneEvent.
            var bWillCallAgain = true;
            // Default payload text is the raw pointer value in decimal, used for every event id
            // not decoded below.
            string strResult = p2.ToString();
            // Integer view of the pointer, used when the payload is a number rather than an
            // address.
            uint nResult = (uint)p2.ToInt32();
            DebugLog.Write(string.Format("Yealink event: {0}", event_id));

            switch (event_id)
            {
                // Device error. It goes to PhoneLost if anyone listens, otherwise to PhoneEvent
                // with the raw value.
                case YL_CALLBACK.MSG_ERROR:
                    if (PhoneLost != null)
                    {
                        PhoneLost();
                        bWillCallAgain = false;
                    }
                    else DebugLog.Write("Yealink PhoneLost event not handled!");
                    break;
                // Here the pointer value itself is the version number; it is turned into a label
                // such as "P4K.565" before reaching PhoneEvent.
                case YL_CALLBACK.MSG_USBPHONE_VERSION:
                    strResult = GetModelName(nResult);
                    break;
                // For the serial-number and key-buffer events, p2 points to a UTF-16 string that
                // is copied into managed text.
                case YL_CALLBACK.MSG_USBPHONE_SERIALNO:
                    strResult = Marshal.PtrToStringUni(p2);
                    break;
                case YL_CALLBACK.MSG_KEYBUF_CHANGED:
                    strResult = Marshal.PtrToStringUni(p2);
                    break;
                case YL_CALLBACK.GEN_KEYBUF_CHANGED:
                    strResult = Marshal.PtrToStringUni(p2);
                    break;
                // The key code is the pointer value cast straight to YL_KEY; no memory is read.
                case YL_CALLBACK.GEN_KEYDOWN:
                    if (PhoneKeyDown != null)
                    {
                        PhoneKeyDown((YL_KEY)p2.ToInt32());
                        bWillCallAgain = false;
                    }
                    else DebugLog.Write("Yealink PhoneKeyDown event not handled!");
                    break;
                case YL_CALLBACK.MSG_KEYUP:
                    if (PhoneKeyUp != null)
                    {
                        PhoneKeyUp((YL_KEY)p2.ToInt32());
                        bWillCallAgain = false;
                    }
                    else DebugLog.Write("Yealink PhoneKeyUp event not handled!");
                    break;
                // Off-hook and on-hook carry no payload to the dedicated events; only the generic
                // path passes the value on.
                case YL_CALLBACK.GEN_OFFHOOK:
                    if (PhoneHookup != null)
                    {
                        PhoneHookup();
                        bWillCallAgain = false;
                    }
                    else DebugLog.Write("Yealink PhoneHookUp event not handled!");
                    break;
                case YL_CALLBACK.GEN_HANGUP:
                    if (PhoneHookdown != null)
                    {                        
                        PhoneHookdown();
                        bWillCallAgain = false;
                    }
                    else DebugLog.Write("Yealink PhoneHookDown event not handled!");
                    break;
            }


            // Reached for every event id without a dedicated event, and for ones whose dedicated
            // event has no subscriber.
            if (bWillCallAgain)
            {
                if (PhoneEvent != null)
                {
                    // If a decoded string comes back empty, the raw pointer value is sent instead,
                    // so subscribers always get some text.
                    if (strResult == string.Empty)
                    {
                        strResult = p2.ToString();
                    }
                    PhoneEvent(event_id, strResult);
                }
                else DebugLog.Write("Yealink PhoneEvent event not handled!");
            }
        }

        /// <summary>
        /// Raised on the callback's thread, which is whatever thread the DLL calls CallbackHandler
        /// from. Handlers that touch UI must marshal for themselves.
        /// </summary>
        public static event Action PhoneLost;
        public static event Action<YL_KEY> PhoneKeyDown;
        public static event Action<YL_KEY> PhoneKeyUp;
        public static event Action PhoneHookup;
        public static event Action PhoneHookdown;
        /// <summary>
        /// Catch-all notification carrying the event id and its payload text.
        /// </summary>
        public static event Action<YL_CALLBACK, string> PhoneEvent;

        /// <summary>
        /// Body of the message thread: builds an invisible form and blocks in Application.Run until
        /// the form closes. The form's handle gives Invoke a target, and the loop pumps messages on
        /// the thread that makes every native call.
        /// </summary>
        private static void MsgThreadFunc()
        {
            m_AppForm = new Form();
            // Zero opacity, no taskbar entry and an off-screen position keep the form out of the
            // user's sight.
            m_AppForm.Opacity = 0;
            m_AppForm.ControlBox = false;
            m_AppForm.ShowInTaskbar = false;
            m_AppForm.Text = "";
            m_AppForm.Top = -10000;
            m_AppForm.Left = -10000;
            m_AppForm.Width = 50;
            m_AppForm.Height = 50;
            // The Load handler signals StartMsgWindow that the form exists and its handle has been
            // created.
            m_AppForm.Load += new EventHandler(m_AppForm_Load);
            m_AppForm.FormClosing += new FormClosingEventHandler(m_AppForm_FormClosing);
            // Blocks this background thread for as long as the form is alive.
            Application.Run(m_AppForm);
        }

        /// <summary>
        /// Volatile because it is read and written by whichever threads call OpenDevice.
        /// </summary>
        private static volatile bool m_bFirstStart = true;

        static void m_AppForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Setting the event releases StartMsgWindow. Load runs after the handle exists, so Invoke
        /// on m_AppForm is valid from then on.
        /// </summary>
        static void m_AppForm_Load(object sender, EventArgs e)
        {
            m_AppFormLoadedEvent.Set();
        }

        /// <summary>
        /// Assigned on the message thread inside MsgThreadFunc, and read by every caller before it
        /// invokes onto that thread.
        /// </summary>
        private static Form m_AppForm = null;

        /// <summary>
        /// Manual-reset and never reset, so once the form has loaded, any later wait returns at
        /// once.
        /// </summary>
        private static ManualResetEvent m_AppFormLoadedEvent = new ManualResetEvent(false);

        private static void StartMsgThread()
        {
            if (m_AppForm != null) return;
            Thread thrd = new Thread(new ThreadStart(MsgThreadFunc));
            // A background thread does not keep the process alive when the application exits.
            thrd.IsBackground = true;
            thrd.Start();
            // Without this wait, m_AppForm could still be null or have no handle, and Invoke would
            // fail.
            m_AppFormLoadedEvent.WaitOne();
        }

        /// <summary>
        /// Starts the message thread and waits until its form has loaded, so the caller can use
        /// Invoke right away. The null check makes repeat calls return early once the form exists.
        /// </summary>
        private static void StartMsgWindow()
        {
            if (m_AppForm != null) return;
            Thread thrd = new Thread(new ThreadStart(MsgThreadFunc));
            thrd.IsBackground = true;
            thrd.Start();
            m_AppFormLoadedEvent.WaitOne();
        }

        #region YL_Interface

        /// <summary>
        /// Opens the phone and registers CallbackHandler. Only the first call in the process
        /// reaches the DLL: m_bFirstStart is never set back to true, so every later call returns
        /// false, even after CloseDevice.
        /// </summary>
        public static bool OpenDevice()
        {
            StartMsgWindow();
            if (!m_bFirstStart) return false;
            if (m_bFirstStart) m_bFirstStart = false;

            DebugLog.Write("-> Yealink.OpenDevice");
            uint tmp = 0;
            // Invoke is synchronous, so _initialized and tmp are set before the log line and
            // return below. The value 123 is passed to the DLL unchanged.
            m_AppForm.Invoke(new Action(() => { _initialized = YL_DeviceIoControl(YL_OPENDEVICE, _callback, 123, 0, 0, ref tmp); }));
            DebugLog.Write(string.Format("<- {0}", _initialized));
            return _initialized;
        }

        /// <summary>
        /// Sends the close code only if the device is open and then clears _initialized, so
        /// repeated calls do nothing after the first.
        /// </summary>
        public static void CloseDevice()
        {
            DebugLog.Write(string.Format("-> Yealink.CloseDevice, {0}", _initialized));
            // _initialized can only be true after OpenDevice has started the form, so m_AppForm is
            // never null when Invoke is reached here or in any guarded command.
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CLOSEDEVICE); }));
                _initialized = false;
            }
            DebugLog.Write("<- ");
        }

        /// <summary>
        /// Each Gen_ command follows the same pattern: log, skip if the device is not open, else
        /// send one code on the message thread. The string variants pass their text as the first
        /// argument.
        /// </summary>
        public static void Gen_Ready()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_Ready, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_READY); }));
            }
        }

        public static void Gen_CallIn(string caller_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_CallIn, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CALLINSHOW, caller_name); }));
            }
        }

        public static void Gen_CallOut(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_CallOut, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CALLOUTSHOW, partner_name); }));
            }
        }

        public static void Gen_RingBack(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_RingBack, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_RINGBACKSHOW, partner_name); }));
            }
        }

        public static void Gen_Talking(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_Talking, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_TALKSHOW, partner_name); }));
            }
        }

        public static void Gen_OutTalk(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_OutTalk, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_OUTTALKSHOW, partner_name); }));
            }
        }

        public static void Gen_Dialing(string dial_number)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_Dialing, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_DOING, dial_number); }));
            }
        }

        public static void Gen_CallFailed(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_CallFailed, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CALLFAILED, partner_name); }));
            }
        }

        public static void Gen_Hold(string partner_name)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_Hold, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_HOLD, partner_name); }));
            }
        }

        /// <summary>
        /// The byte is passed by reference, so the native call could change ringType, but that
        /// change is not returned to the caller.
        /// </summary>
        public static void Gen_RingSelect(byte ringType)
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_RingSelect, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_SET_RING, ref ringType); }));
            }
        }

        /// <summary>
        /// Returns 0 when the device is not open, as well as when the DLL leaves the value
        /// unchanged.
        /// </summary>
        public static byte Gen_GetRingNo()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_GetRingNo, {0}", _initialized));
            byte ringNo = 0;
            if (_initialized)
            {
                // ringNo is captured by the lambda, so the native write lands in the same variable
                // that is read after the synchronous Invoke.
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_GET_RING, ref ringNo); }));
            }

            return ringNo;
        }

        public static void Gen_GotoUSB()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_GotoUSB, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_GOTO_USB); }));
            }
        }

        public static void Gen_GotoPSTN()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_GotoPSTN, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_GOTO_PSTN); }));
            }
        }

        public static void Gen_DefaultPSTN()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_DefaultPSTN, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_DEFAULT_PSTN); }));
            }
        }

        public static void Gen_DefaultUSB()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_DefaultUSB, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GEN_DEFAULT_USB); }));
            }
        }

        public static void ShowLCD(string text)
        {
            DebugLog.Write(string.Format("-> Yealink.ShowLCD, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SHOWLCD, text); }));
            }
        }

        public static void SetLCD(string text)
        {
            DebugLog.Write(string.Format("-> Yealink.SetLCD, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETLCD, text); }));
            }
        }

        public static void DrawTextP8D(string text)
        {
            DebugLog.Write(string.Format("-> Yealink.DrawTextP8D, {0}", _initialized));
        }

        public static void Gen_OpenLED()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_OpenLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_OPENLED); }));
            }
        }

        public static void Gen_CloseLED()
        {
            DebugLog.Write(string.Format("-> Yealink.Gen_CloseLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CLOSELED); }));
            }
        }

        public static void OpenSpeaker()
        {
            DebugLog.Write(string.Format("-> Yealink.OpenSpeaker, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_OPENSPEAKER); }));
            }
        }

        public static void CloseSpeaker()
        {
            DebugLog.Write(string.Format("-> Yealink.CloseSpeaker, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_CLOSESPEAKER); }));
            }
        }

        /// <summary>
        /// Returns 0 when the device is not open. The number can be passed to GetModelName.
        /// </summary>
        public static uint GetVersion()
        {
            DebugLog.Write(string.Format("-> Yealink.GetVersion, {0}", _initialized));
            uint version = 0;
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETVERSION, ref version); }));
            }
            return version;

        }

        /// <summary>
        /// Returns an empty string when the device is not open. Otherwise it returns whatever the
        /// DLL wrote into a 128-character buffer.
        /// </summary>
        public static string GetSerialNumber()
        {
            DebugLog.Write(string.Format("-> Yealink.GetSerialNumber, {0}", _initialized));
            string sn = string.Empty;
            if (_initialized)
            {
                // The 128 passed with the builder matches its capacity, which lets the native side
                // know how much it may write. The speaker and microphone name getters work the
                // same way.
                StringBuilder sb = new StringBuilder(128);
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETSERIALNUMBER, sb, 128); }));
                sn = sb.ToString();
            }
            return sn;
        }

        public static string GetSpeakerName()
        {
            DebugLog.Write(string.Format("-> Yealink.GetSpeakerName, {0}", _initialized));
            string n = string.Empty;
            if (_initialized)
            {
                StringBuilder sb = new StringBuilder(128);
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETSPEAKERNAME, sb, 128); }));
                n = sb.ToString();
            }
            return n;
        }

        public static string GetMicrophoneName()
        {
            DebugLog.Write(string.Format("-> Yealink.GetMicrophoneName, {0}", _initialized));
            string n = string.Empty;
            if (_initialized)
            {
                StringBuilder sb = new StringBuilder(128);
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETMICROPHONENAME, sb, 128); }));
                n = sb.ToString();
            }
            return n;
        }

        /// <summary>
        /// Returns -1 when the device is not open, and also when the DLL leaves the value
        /// unchanged.
        /// </summary>
        public static int GetSpeakerVolume()
        {
            DebugLog.Write(string.Format("-> Yealink.GetSpeakerVolume, {0}", _initialized));
            int volume = -1;
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETSPEAKERVOLUME, ref volume); }));
            }
            return volume;
        }

        public static int GetMicrophoneVolume()
        {
            DebugLog.Write(string.Format("-> Yealink.GetMicrophoneVolume, {0}", _initialized));
            int volume = -1;
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_GETMICROPHONEVOLUME, ref volume); }));
            }
            return volume;
        }

        public static void SetSpeakerVolume(int volume)
        {
            DebugLog.Write(string.Format("-> Yealink.SetSpeakerVolume, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETSPEAKERVOLUME, volume); }));
            }
        }

        public static void SetMicrophoneVolume(int volume)
        {
            DebugLog.Write(string.Format("-> Yealink.SetMicrophoneVolume, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETMICROPHONEVOLUME, volume); }));
            }
        }

        /// <summary>
        /// The flag goes as 1 or 0 in the first argument and the ring index in the second. The
        /// other arguments stay 0.
        /// </summary>
        public static void SetRing(bool ring, int ringIndex)
        {
            DebugLog.Write(string.Format("-> Yealink.SetRing, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETRING, ring ? 1 : 0, ringIndex); }));
            }
        }

        /// <summary>
        /// The enum's numeric value is sent as the first argument.
        /// </summary>
        public static void SetTone(PHONE_TONE_TYPE eTone)
        {
            DebugLog.Write(string.Format("-> Yealink.SetTone, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETTONE, (int)eTone); }));
            }
        }

        public static void SetP1KLCDText(string text)
        {
            DebugLog.Write(string.Format("-> Yealink.SetP1KLCDText, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETP1KLCDTEXT, text); }));
            }
        }

        public static void SetP4KLCDText(string text)
        {
            DebugLog.Write(string.Format("-> Yealink.SetP4KLCDText, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETP4KLCDTEXT, text); }));
            }
        }

        /// <summary>
        /// The bool is sent as 1 or 0. The P4K and P8D LED setters use the same encoding.
        /// </summary>
        public static void OpenP4KSpeaker(bool open)
        {
            DebugLog.Write(string.Format("-> Yealink.OpenP4KSpeaker, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_OPENP4KSPEAKER, open ? 1 : 0); }));
            }
        }

        public static void SetP4KLED(bool light)
        {
            DebugLog.Write(string.Format("-> Yealink.SetP4KLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETP4KLED, light ? 1 : 0); }));
            }
        }

        public static void SetP8DLED(bool light)
        {
            DebugLog.Write(string.Format("-> Yealink.SetP8DLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETP8DLED, light ? 1 : 0); }));
            }
        }

        /// <summary>
        /// Unlike the 1/0 setters, the B2K and B3G LED commands send 3 for on and 2 for off.
        /// </summary>
        public static void SetB2KLED(bool light)
        {
            DebugLog.Write(string.Format("-> Yealink.SetB2KLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETB2KLED, light ? 3 : 2); }));
            }
        }

        public static void SetB3GLED(bool light)
        {
            DebugLog.Write(string.Format("-> Yealink.SetB3GLED, {0}", _initialized));
            if (_initialized)
            {
                m_AppForm.Invoke(new Action(() => { YL_DeviceIoControl(YL_SETB3GLED, light ? 3 : 2); }));
            }
        }

        #endregion YL_Interface

        #region ModelTester

        /// <summary>
        /// Tests the families in a fixed order and returns at the first match, formatting the
        /// version in decimal. For example, 0x235 (565) fails every earlier range, falls in P4K's
        /// 0x230 to 0x300 range, and gives "P4K.565". A value that matches no family in the list,
        /// such as 0x600, gives "Unknown.1536".
        /// </summary>
        public static string GetModelName(uint version)
        {
            if (IS_P1K(version))
                return string.Format("P1K.{0}", version);
            if (IS_P1KH(version))
                return string.Format("P1KH.{0}", version);
            if (IS_P6SH(version))
                return string.Format("P6SH.{0}", version);
            if (IS_P6K(version))
                return string.Format("P6K.{0}", version);
            if (IS_P6S(version))
                return string.Format("P6S.{0}", version);
            if (IS_P9R(version))
                return string.Format("P9R.{0}", version);
            if (IS_P11B(version))
                return string.Format("P11B.{0}", version);
            if (IS_M2K(version))
                return string.Format("M2K.{0}", version);
            if (IS_P5D(version))
                return string.Format("P5D.{0}", version);
            if (IS_P8D(version))
                return string.Format("P8D.{0}", version);
            if (IS_W1D(version))
                return string.Format("W1D.{0}", version);
            if (IS_P8DH(version))
                return string.Format("P8DH.{0}", version);
            if (IS_P2K(version))
                return string.Format("P2K.{0}", version);
            if (IS_P4K(version))
                return string.Format("P4K.{0}", version);
            if (IS_P9K(version))
                return string.Format("P9K.{0}", version);
            if (IS_P4V(version))
                return string.Format("P4V.{0}", version);
            if (IS_B1K(version))
                return string.Format("B1K.{0}", version);
            if (IS_B2K(version))
                return string.Format("B2K.{0}", version);
            if (IS_B3K(version))
                return string.Format("B3K.{0}", version);
            if (IS_W2D(version))
                return string.Format("W2D.{0}", version);
            if (IS_T4K(version))
                return string.Format("T4K.{0}", version);

            // Also reached for values that fall only in ranges this list does not test, such as
            // the CTI and ACR ranges.
            return string.Format("Unknown.{0}", version);
        }

        /// <summary>
        /// Each IS_ range test includes its lower bound and excludes its upper bound. For example,
        /// 0x100 counts as P1K, but 0x190 is P6K.
        /// </summary>
        public static bool IS_P1K(uint wVer)
        {
            return (wVer >= 0x100 && wVer < 0x190);
        }

        public static bool IS_P1KH(uint wVer)
        {
            return (wVer >= 0x1000 && wVer < 0x1100);
        }

        public static bool IS_P6SH(uint wVer)
        {
            return (wVer >= 0x1100 && wVer < 0x1120);
        }

        public static bool IS_P6K(uint wVer)
        {
            return (wVer >= 0x190 && wVer < 0x1A0);
        }

        public static bool IS_P6S(uint wVer)
        {
            return (wVer >= 0x1A0 && wVer < 0x1B0);
        }

        public static bool IS_P9R(uint wVer)
        {
            return (wVer >= 0x1C0 && wVer < 0x1D0);
        }

        public static bool IS_P11B(uint wVer)
        {
            return (wVer >= 0x1240 && wVer < 0x1260);
        }

        /// <summary>
        /// Group test that combines single ranges, including the whole P1KHs group. A version
        /// counts if it falls in any of them.
        /// </summary>
        public static bool IS_P1Ks(uint wVer)
        {
            return IS_P1K(wVer) || IS_P6K(wVer) ||
                IS_P6S(wVer) || IS_P9R(wVer) || IS_P1KHs(wVer);
        }

        public static bool IS_P1KHs(uint wVer)
        {
            return IS_P1KH(wVer) || IS_P6SH(wVer) || IS_P11B(wVer);
        }

        public static bool IS_M2K(uint wVer)
        {
            return (wVer >= 0x1B0 && wVer < 0x1C0);
        }

        public static bool IS_P5D(uint wVer)
        {
            return (wVer >= 0xA00 && wVer < 0xA80);
        }

        public static bool IS_P8D(uint wVer)
        {
            return (wVer >= 0xA80 && wVer < 0xAB0);
        }

        public static bool IS_W1D(uint wVer)
        {
            return (wVer >= 0xAB0 && wVer < 0xB00);
        }

        public static bool IS_P8DH(uint wVer)
        {
            return (wVer >= 0x1120 && wVer < 0x1140);
        }

        public static bool IS_P8Ds(uint wVer)
        {
            return IS_P5D(wVer) || IS_P8D(wVer) || IS_P8DH(wVer);
        }

        public static bool IS_P2K(uint wVer)
        {
            return (wVer >= 0x200 && wVer < 0x230);
        }

        public static bool IS_P3K(uint wVer)
        {
            return (wVer >= 0x200 && wVer < 0x230);
        }

        public static bool IS_P4K(uint wVer)
        {
            return (wVer >= 0x230 && wVer < 0x300);
        }

        public static bool IS_P9K(uint wVer)
        {
            return (wVer >= 0x300 && wVer < 0x330);
        }

        public static bool IS_P4V(uint wVer)
        {
            return (wVer >= 0x330 && wVer < 0x500);
        }

        /// <summary>
        /// The member ranges join up into one span from 0x200 up to but not including 0x500.
        /// </summary>
        public static bool IS_P3Ks(uint wVer)
        {
            return IS_P2K(wVer) || IS_P3K(wVer) ||
                IS_P4K(wVer) || IS_P4V(wVer) || IS_P9K(wVer);
        }

        public static bool IS_B1K(uint wVer)
        {
            return (wVer >= 0x500 && wVer < 0x520);
        }

        /// <summary>
        /// Two separate ranges count as B2K. For example, 0x575 falls in the second range and is
        /// B2K, and it also falls in IS_B3G_test's range.
        /// </summary>
        public static bool IS_B2K(uint wVer)
        {
            return (wVer >= 0x520 && wVer < 0x540) ||
                (wVer >= 0x570 && wVer < 0x590);
        }

        public static bool IS_B3K(uint wVer)
        {
            return (wVer >= 0x540 && wVer < 0x570);
        }

        /// <summary>
        /// True for any version from 0x500 up to but not including 0x590, the span covered by the
        /// three B families.
        /// </summary>
        public static bool IS_BXK(uint wVer)
        {
            return IS_B1K(wVer) || IS_B2K(wVer) || IS_B3K(wVer);
        }

        public static bool IS_B3G_test(uint wVer)
        {
            return (wVer >= 0x570 && wVer < 0x600);
        }

        public static bool IS_CTI_T1(uint wVer)
        {
            return (wVer >= 0x600 && wVer < 0x60A);
        }

        public static bool IS_CTI_T2(uint wVer)
        {
            return (wVer >= 0x60A && wVer < 0x700);
        }

        public static bool IS_CTI_B1(uint wVer)
        {
            return (wVer >= 0x700 && wVer < 0x800);
        }

        public static bool IS_ACR_T1(uint wVer)
        {
            return (wVer >= 0x800 && wVer < 0x900);
        }

        public static bool IS_GTW_T1(uint wVer)
        {
            return (wVer >= 0x800 && wVer < 0x900);
        }

        public static bool IS_W2D(uint wVer)
        {
            return (wVer >= 0xAD0 && wVer < 0xB00);
        }

        public static bool IS_T4K(uint wVer)
        {
            return (wVer >= 0x1200 && wVer < 0x1240);
        }

        /// <summary>
        /// True for a version in either the W2D or the T4K range.
        /// </summary>
        public static bool IS_DUALPhones(uint wVer)
        {
            return IS_W2D(wVer) || IS_T4K(wVer);
        }

        #endregion ModelTester
    }
}
