/*
 * Exposes a native phone, audio-device, ringing and video client library to managed code through
 * static wrappers and events. The static constructor fills one shared HAL_CLIENT_PARAMS with
 * delegates to the private On* callbacks. StartClient or CapLibInit hands that struct to the
 * native side, which then calls back. Each callback turns native pointers or bitmap handles into
 * managed strings or Bitmaps and raises the matching public static event, logging any exception.
 * The public wrappers call the exports and write enter/leave trace lines only when the trace flag,
 * read from the "TraceHALService" setting during start, is on.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using lanvaria.LogServer;
using lanvaria.Classes;
using System.Text;

namespace lanvaria.HAL
{
    /// <summary>
    /// Everything here is static, so all callers in the process share one set of native callbacks,
    /// one parameter block, one trace flag and one set of event subscribers.
    /// </summary>
    public class HALClientSvc
    {
        //-----------------------------------------------------------------------//
        // constants
        //-----------------------------------------------------------------------//
        public const uint HAL_VERSION_MAJOR = 2;

        /// <summary>
        /// The minor part of the version reported to the native side. It is combined with the major
        /// part into HAL_VERSION and also printed in the start log line.
        /// </summary>
        public const uint HAL_VERSION_MINOR = 16;

        /// <summary>
        /// Packs the major number into the upper 16 bits and the minor number into the lower 16.
        /// Shift binds tighter than OR, so 2 &lt;&lt; 16 | 16 gives 131072 + 16 = 131088
        /// (0x00020010).
        /// </summary>
        public const uint HAL_VERSION = HAL_VERSION_MAJOR << 16 | HAL_VERSION_MINOR;

        
        //-----------------------------------------------------------------------//
        // strucures
        //-----------------------------------------------------------------------//
        internal struct HAL_CLIENT_PARAMS
        {
            /// <summary>
            /// The fields are marshaled in declaration order, which is the default sequential
            /// layout for a struct. Reordering, adding or removing a field changes the layout the
            /// native side reads. The static constructor sets this one to HAL_VERSION.
            /// </summary>
            public uint dwVersion;

            /// <summary>
            /// Each delegate field is marshaled as a native function pointer. The instances are
            /// stored in the static _hal_params, so they stay reachable for the life of the type
            /// while the native side holds the pointers.
            /// </summary>
            public HAL_ReadProfileHandler pfnReadProfile;

            /// <summary>
            /// Wired to OnWriteProfile, which accepts the name and value pointers and does nothing
            /// with them.
            /// </summary>
            public HAL_WriteProfileHandler pfnWriteProfile;

            /// <summary>
            /// Wired to OnPhoneConnect, which receives a pointer to a device-name string that may
            /// be zero.
            /// </summary>
            public HAL_PhoneConnectHandler pfnPhoneConnect;

            /// <summary>
            /// Wired to OnPhoneLost, which takes no arguments and raises PhoneLost.
            /// </summary>
            public HAL_PhoneLostHandler pfnPhoneLost;

            /// <summary>
            /// Wired to OnPhoneEvent, which forwards the hook and ringing flags unchanged to
            /// PhoneEvent.
            /// </summary>
            public HAL_PhoneEventHandler pfnPhoneEvent;

            /// <summary>
            /// Wired to OnPhoneBusy. This is the only phone callback that returns a value to native
            /// code, an int taken from the PhoneBusy subscriber.
            /// </summary>
            public HAL_PhoneBusyHandler pfnPhoneBusy;

            /// <summary>
            /// Wired to OnRegFailed. Native code calls it without arguments, and it raises
            /// RegFailed.
            /// </summary>
            public HAL_RegFailedHandler pfnRegFailed;

            /// <summary>
            /// Wired to OnRegSuccess. The field type name is used exactly as declared elsewhere.
            /// </summary>
            public HAL_RegSucceessHandler pfnRegSuccess;

            /// <summary>
            /// Wired to OnGetLocalString, which fills a native buffer with text supplied by the
            /// GetLocalString event.
            /// </summary>
            public HAL_GetLocalStringHandler pfnGetLocalString;

            /// <summary>
            /// Frames arriving from the network come back through this pointer as bitmap handles.
            /// Camera frames instead go through the separate delegate passed to
            /// HAL_StartCaptureVideo and HAL_InitWebCamera.
            /// </summary>
            public HAL_VideoFrameReady pfnNetFrameReady;

            /// <summary>
            /// The start and stop notifications share one delegate type. They differ only in which
            /// callback each field points to.
            /// </summary>
            public HAL_VideoEvent pfnVideoStart;
            public HAL_VideoEvent pfnVideoStop;

            /// <summary>
            /// ByValTStr gives the account an inline fixed buffer of 260 characters, so the struct
            /// keeps a fixed size. A longer account is cut short when marshaled to fit that buffer
            /// together with its terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string wzAccount;
        };


        //-----------------------------------------------------------------------//
        // unmanaged definitions
        //-----------------------------------------------------------------------//		
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern Result HAL_StartClient(ref HAL_CLIENT_PARAMS pParams);
        
        /// <summary>
        /// StopClient, Reregister and the other exports without a CharSet pass no strings, so the
        /// default character set does not matter for them.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern Result HAL_StopClient();

        /// <summary>
        /// The managed Reregister wrapper discards the Result this returns.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Result HAL_Reregister();

        /// <summary>
        /// Both flags are passed by reference, so the native side can overwrite them. The caller's
        /// values go in, and whatever the call leaves comes back out.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern Result HAL_GetPhoneState(ref bool hookUp, ref bool ringing);

        /// <summary>
        /// This overload passes the parameter as the HALStdSignal enum value.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Result HAL_SoftPhoneCommand(HALSoftCommand cmd, HALStdSignal param);

        /// <summary>
        /// A same-named overload passes a Unicode string instead. C# overload resolution picks this
        /// one or the enum version by the type of the second argument.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result HAL_SoftPhoneCommand(HALSoftCommand cmd, string param);

        /// <summary>
        /// Public, unlike the other imports, so code outside this class can read the device count
        /// directly and bypass the tracing GetDeviceCount wrapper.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern uint HAL_GetDeviceCount();

        /// <summary>
        /// This pattern recurs in the imports: the StringBuilder is marshaled as a writable Unicode
        /// buffer, and size gives its capacity in characters. A false return means the buffer
        /// content is not used.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetDeviceName(uint index, StringBuilder buffer, uint size);

        /// <summary>
        /// The managed wrapper calls this with a 128-character buffer.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetRingWaveOut(StringBuilder buffer, uint size);

        /// <summary>
        /// The device name is passed as a Unicode string. The wrapper returns the bool result
        /// unchanged.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HAL_SetRingWaveOut(string ringDevice);

        /// <summary>
        /// Called with a 260-character buffer, the classic Windows path length, because the result
        /// is a file path.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetRingFile(StringBuilder buffer, uint size);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HAL_SetRingFile(string ringFile);

        /// <summary>
        /// Both the device and the ring file are passed per call, so a test ring can use values
        /// other than the stored ring settings.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HAL_RingTestStart(string deviceName, string ringFile);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool HAL_RingTestStop();

        /// <summary>
        /// Returns a signed count. Codec indexes passed to HAL_GetCodecName and HAL_SelectDevice
        /// are int to match it.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern int HAL_GetCodecCount();

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetCodecName(int index, StringBuilder buffer, uint size);

        /// <summary>
        /// Takes the device, output and input names, a codec index and the DirectSound choice in
        /// one call. The useDS bool is marshaled with the default bool marshaling.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_SelectDevice(string szDeviceName, string szWaveOutName, string szWaveInName, int codecIndex, bool useDS);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetCurrentDeviceName(StringBuilder pBuffer, uint uSize);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetCurrentWaveOutName(StringBuilder pBuffer, uint uSize);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetCurrentWaveInName(StringBuilder pBuffer, uint uSize);

        /// <summary>
        /// Returns the codec selection as an int index, the same kind of index HAL_SelectDevice
        /// takes.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern int HAL_GetCurrentCodec();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern uint HAL_GetWaveOutDeviceCount();

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetWaveOutDeviceName(uint uIndex, StringBuilder pBuffer, uint uSize);

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern uint HAL_GetWaveInDeviceCount();

        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetWaveInDeviceName(uint uIndex, StringBuilder pBuffer, uint uSize);

        /// <summary>
        /// Returns a pointer to a native Unicode string rather than filling a buffer. GetResultText
        /// copies it into a managed string and does not free it.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr HAL_GetResultText(Result res);

        /// <summary>
        /// The getter and setter below read and write a DirectSound preference inside the native
        /// library.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_GetDirectSoundFlag();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_SetDirectSoundFlag(bool bUse);

        /// <summary>
        /// Called from Mute with the caller's flag; nothing on the managed side records the mute
        /// state.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_Mute(bool bMute);

        /// <summary>
        /// The frame callback is passed on every call. StartCaptureVideo always passes the cached
        /// _hal_camVideoReady, so the pointer refers to a delegate that stays alive.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_StartCaptureVideo(bool directShow, HAL_VideoFrameReady pfnCamFrameReady);

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_StopCaptureVideo();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_ShowCameraSettings();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_StartVideoSession();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_StopVideoSession();

        /// <summary>
        /// Takes a GDI bitmap handle plus a flag that tells the native side whether it should
        /// delete the handle after use.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_SendNextFrame(IntPtr hBitmap, bool bDelete);

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_ShowCodecSettings();

        /// <summary>
        /// The camera frame callback is handed over here as well, and InitWebCamera passes the same
        /// cached delegate.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_InitWebCamera(HAL_VideoFrameReady pfnCamFrameReady);

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern void HAL_CloseWebCamera();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_IsWebCameraInited();

        [DllImport("lanvaria.HALClientSvc.dll", CallingConvention=CallingConvention.Cdecl)]
        private static extern bool HAL_IsWebCameraCapturing();

        /// <summary>
        /// Takes the same parameter block as HAL_StartClient, so both entry points register the
        /// same callbacks and version.
        /// </summary>
        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result HAL_VCapLibInit(ref HAL_CLIENT_PARAMS pParams);

        [DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern Result HAL_VCapLibFree();

        //-----------------------------------------------------------------------//
        // constructor
        //-----------------------------------------------------------------------//		
        static HALClientSvc()
        {
            //
            // initialize parameters
            //
            _hal_params = new HAL_CLIENT_PARAMS();
            // This runs once, before the first use of the class. Every callback delegate is
            // created here and stored in static fields before any native call can receive a
            // pointer to it.
            _hal_params.dwVersion = HAL_VERSION;
            _hal_params.pfnReadProfile = new HAL_ReadProfileHandler(OnReadProfile);
            _hal_params.pfnWriteProfile = new HAL_WriteProfileHandler(OnWriteProfile);
            _hal_params.pfnPhoneConnect = new HAL_PhoneConnectHandler(OnPhoneConnect);
            _hal_params.pfnPhoneLost = new HAL_PhoneLostHandler(OnPhoneLost);
            _hal_params.pfnPhoneEvent = new HAL_PhoneEventHandler(OnPhoneEvent);
            _hal_params.pfnPhoneBusy = new HAL_PhoneBusyHandler(OnPhoneBusy);
            _hal_params.pfnRegFailed = new HAL_RegFailedHandler(OnRegFailed);
            _hal_params.pfnRegSuccess = new HAL_RegSucceessHandler(OnRegSuccess);
            _hal_params.pfnGetLocalString = new HAL_GetLocalStringHandler(OnGetLocalString);
            _hal_params.pfnNetFrameReady = new HAL_VideoFrameReady(OnNetFrameReady);
            _hal_params.pfnVideoStart = new HAL_VideoEvent(OnVideoStart);
            _hal_params.pfnVideoStop = new HAL_VideoEvent(OnVideoStop);
            // Kept outside the params struct because it is passed separately to the camera start
            // and init calls. A static field keeps this one instance alive.
            _hal_camVideoReady = new HAL_VideoFrameReady(OnCamFrameReady);
            // Starts the account as empty so that CapLibInit before any StartClient sends an empty
            // account rather than null.
            _hal_params.wzAccount = String.Empty;
        }
        
		/// <summary>
		/// Detaches every subscriber from all twelve public events, which leaves each of them null.
		/// Native callbacks that arrive afterwards find no subscriber, so they skip the event and,
		/// for ReadProfile, fall back to configuration.
		/// </summary>
		[MethodName("CleanupEvents")]
		public static void CleanupEvents()
		{
			if (PhoneLost!=null)
			{
				// GetInvocationList returns a snapshot array, so removing handlers from the event
				// while the loop runs does not change the array being walked.
				Delegate[] handlers = PhoneLost.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					// Removal walks the list from the end. Subtracting a single delegate removes
					// its last occurrence, so a handler subscribed twice is removed twice, once
					// per array entry.
					PhoneLost-=(PhoneLostHandler)handlers[i];
				}
			}

            if (PhoneConnect != null)
            {
                Delegate[] handlers = PhoneConnect.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                {
                    PhoneConnect -= (PhoneConnectHandler)handlers[i];
                }
            }

            if (PhoneEvent != null)
			{
				Delegate[] handlers = PhoneEvent.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					PhoneEvent-=(PhoneEventHandler)handlers[i];
				}
			}

			if (PhoneBusy!=null)
			{
				Delegate[] handlers = PhoneBusy.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					PhoneBusy-=(PhoneBusyHandler)handlers[i];
				}
			}

			if (RegFailed!=null)
			{
				Delegate[] handlers = RegFailed.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					RegFailed-=(RegFailedHandler)handlers[i];
				}
			}

			if (RegSuccess!=null)
			{
				Delegate[] handlers = RegSuccess.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					RegSuccess-=(RegSuccessHandler)handlers[i];
				}
			}

			if (GetLocalString!=null)
			{
				Delegate[] handlers = GetLocalString.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					GetLocalString-=(GetLocalStringHandler)handlers[i];
				}
			}

			if (ReadProfile!=null)
			{
				Delegate[] handlers = ReadProfile.GetInvocationList();
				for (int i=handlers.Length-1;i>=0;i--)
				{
					ReadProfile-=(ReadProfileHandler)handlers[i];
				}
			}

            // The camera and network frame events share VideoFrameReadyHandler, so both use the
            // same cast.
            if (CamFrameReady != null)
            {
                Delegate[] handlers = CamFrameReady.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                {
                    CamFrameReady -= (VideoFrameReadyHandler)handlers[i];
                }
            }

            if (NetFrameReady != null)
            {
                Delegate[] handlers = NetFrameReady.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                {
                    NetFrameReady -= (VideoFrameReadyHandler)handlers[i];
                }
            }

            // VideoStart and VideoStop also share one handler type and are cleared the same way.
            if (VideoStart != null)
            {
                Delegate[] handlers = VideoStart.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                {
                    VideoStart -= (VideoEventHandler)handlers[i];
                }
            }

            if (VideoStop != null)
            {
                Delegate[] handlers = VideoStop.GetInvocationList();
                for (int i = handlers.Length - 1; i >= 0; i--)
                {
                    VideoStop -= (VideoEventHandler)handlers[i];
                }
            }
        }

        [MethodName("OnWriteProfile")]
        private static void OnWriteProfile(IntPtr varName, IntPtr varValue)
        {
        }

        /// <summary>
        /// Native callback that fills a caller-owned UTF-16 buffer of count characters with a
        /// setting value. If ReadProfile has subscribers, they supply the value; for a multicast
        /// event, only the last handler's return is used. Otherwise the value comes from
        /// application settings. It returns true only when a non-empty value was copied.
        /// </summary>
        [MethodName("OnReadProfile")]
        private static bool OnReadProfile(IntPtr varName, IntPtr buffer, uint count)
        {
            string valueName = Marshal.PtrToStringUni(varName);
            string valueLData = string.Empty;

            // Any subscriber takes priority. A subscriber that returns null or empty yields false
            // even if a configuration value exists, because there is no second lookup.
            if (ReadProfile != null)
            {
                valueLData = ReadProfile(valueName);
            }
            else
            {
                // With no subscriber, the same name is looked up in the application settings. A
                // missing key gives null, which the check below treats as empty.
                valueLData = AppConfiguration.AppSettings.Get(valueName);
            }

            bool result = false;

            // Null and empty values take the same path: an empty string in the buffer and a false
            // return.
            if (valueLData != null && valueLData.Length > 0)
            {
                char[] charArray = valueLData.ToCharArray();
                // Clamps the copy to the size the native caller reported, so a long setting is cut
                // short and the copy plus the terminator fit within the buffer.
                int length = count <= charArray.Length ? (int)count - 1 : charArray.Length;

                // count is a character count and Marshal.Copy writes UTF-16 chars, so length is at
                // most count-1. The terminator then goes at byte offset length*2. If the value has
                // count or more characters, the zero is written at char index count-1, the last char
                // of the native buffer. For example, count 4 and "abcdef" copy "abc"
                // and write the zero at byte 6.
                Marshal.Copy(charArray, 0, buffer, length);
                Marshal.WriteInt16(buffer, length * 2, 0);
                result = true;
            }
            else
            {
                // Writes a single zero char at the start, so the native side sees an empty string
                // rather than leftover bytes.
                Marshal.WriteInt16(buffer, 0);
            }
            return result;
        }

        /// <summary>
        /// Read local string
        /// </summary>
        [MethodName("OnGetLocalString")]
        private static bool OnGetLocalString(IntPtr wzKey, IntPtr buffer, int count)
        {
            // Same contract as OnReadProfile, except that count arrives as int and there is no
            // configuration fallback. With no GetLocalString subscriber, str stays empty, the
            // buffer gets an empty string and the result is false.
            string key = Marshal.PtrToStringUni(wzKey);
            string str = string.Empty;

            // With several subscribers, the multicast call returns only the last handler's string.
            if (GetLocalString!=null)
            {
                str=GetLocalString(key);
            }

            bool result = false;

            // If the handler returns null, the null check keeps ToCharArray from being called on
            // it.
            if (str != null && str.Length > 0)
            {
                char[] charArray = str.ToCharArray();

                // Same clamping rule as OnReadProfile: the copy is at most count-1 chars, plus a
                // zero written at char index length.
                int length = count <= charArray.Length ? count - 1 : charArray.Length;

                Marshal.Copy(charArray, 0, buffer, length);
                Marshal.WriteInt16(buffer, length * 2, 0);
                result = true;
            }
            else
            {
                // Empties the buffer so the native caller gets a terminated string on every false
                // return.
                Marshal.WriteInt16(buffer, 0);
            }
            return result;
        }


        /// <summary>
        /// Callback raised when a device connects. The native name pointer is read only when
        /// someone has subscribed. A zero pointer yields an empty device name rather than a null
        /// one.
        /// </summary>
        [MethodName("OnPhoneConnect")]
        private static void OnPhoneConnect(IntPtr deviceName)
        {
            try
            {
                // The "---e---->" and "<---e----" markers bracket each native event in the HAL
                // log. The exception variant shows a callback that left early.
                if (_hal_trace_enties)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> PhoneConnect");
                }

                string devName = string.Empty;
                if (PhoneConnect != null)
                {
                    // Checks for a zero pointer before reading, since reading a string from zero
                    // would fail. Subscribers then always receive a non-null string.
                    if (deviceName != IntPtr.Zero)
                    {
                        devName = Marshal.PtrToStringUni(deviceName);
                    }

                    PhoneConnect(devName);
                }

                if (_hal_trace_enties)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- PhoneConnect");
                }
            }
            catch (Exception exc)
            {
                // Every callback catches and logs subscriber exceptions here, so an exception is
                // not propagated out of the managed callback into the native code that invoked it.
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Callback for a lost device. It raises PhoneLost inside the same trace and exception
        /// wrapper used by the other phone callbacks.
        /// </summary>
        [MethodName("OnPhoneLost")]
        private static void OnPhoneLost()
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> PhoneLost");
                }
                if (PhoneLost != null)
                {
                    PhoneLost();
                }

                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- PhoneLost");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Passes the native hook and ringing flags straight to subscribers, with no state kept on
        /// the managed side.
        /// </summary>
        [MethodName("OnPhoneEvent")]
        private static void OnPhoneEvent(bool hookUp, bool ringing)
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> PhoneEvent");
                }
                if (PhoneEvent != null)
                {
                    PhoneEvent(hookUp, ringing);
                }

                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- PhoneEvent");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// The one phone callback whose value goes back to native code. It returns the last
        /// PhoneBusy handler's int, or 0 when there is no subscriber or a subscriber threw.
        /// </summary>
        [MethodName("OnPhoneBusy")]
        private static int OnPhoneBusy()
        {
            // Stays 0 when an exception skips the assignment, so the native side still gets a
            // defined value.
            int result=0;

            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> PhoneBusy");
                }

                if (PhoneBusy != null)
                {
                    result=PhoneBusy();
                }

                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- PhoneBusy");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }

            return result;
        }

        /// <summary>
        /// Registration-failure callback. It carries no data and only raises RegFailed.
        /// </summary>
        [MethodName("OnRegFailed")]
        private static void OnRegFailed()
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> RegFailed");
                }

                if (RegFailed != null)
                {
                    RegFailed();
                }

                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- RegFailed");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Registration-success callback, the counterpart of OnRegFailed with the same trace and
        /// catch pattern.
        /// </summary>
        [MethodName("OnRegSuccess")]
        private static void OnRegSuccess()
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> RegSuccess");
                }

                if (RegSuccess != null)
                {
                    RegSuccess();
                }
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- RegSuccess");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Receives each captured camera frame as a GDI bitmap handle. It writes no enter/leave
        /// trace lines, only the exception line. It is reached through _hal_camVideoReady from both
        /// StartCaptureVideo and InitWebCamera.
        /// </summary>
        [MethodName("OnCameraFrameReady")]
        private static void OnCamFrameReady(IntPtr hBitmap)
        {
            try
            {
                // The handle is turned into a Bitmap only when someone listens, so frames with no
                // subscriber cost no conversion.
                if (CamFrameReady != null)
                {
                    // Image.FromHbitmap builds a new managed Bitmap from the handle. Subscribers
                    // receive it, and this method neither disposes the Bitmap nor deletes the
                    // handle.
                    Bitmap bitmap = Image.FromHbitmap(hBitmap);
                    CamFrameReady(bitmap);
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Same conversion for frames from the network. It is registered through pfnNetFrameReady
        /// in the parameter block instead of being passed per call.
        /// </summary>
        [MethodName("OnNetFrameReady")]
        private static void OnNetFrameReady(IntPtr hBitmap)
        {
            try
            {
                if (NetFrameReady != null)
                {
                    Bitmap bitmap = Image.FromHbitmap(hBitmap);
                    NetFrameReady(bitmap);
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Forwards the native video-start notification to VideoStart inside the usual trace and
        /// exception wrapper.
        /// </summary>
        [MethodName("OnVideoStart")]
        private static void OnVideoStart()
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> VideoStart");
                }

                if (VideoStart != null)
                {
                    VideoStart();
                }
                
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- VideoStart");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <summary>
        /// Forwards the native video-stop notification. It shares the HAL_VideoEvent delegate type
        /// with OnVideoStart.
        /// </summary>
        [MethodName("OnVideoStop")]
        private static void OnVideoStop()
        {
            try
            {
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "---e----> VideoStop");
                }

                if (VideoStop != null)
                {
                    VideoStop();
                }

                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- VideoStop");
                }
            }
            catch (Exception exc)
            {
                Log.Write(ELogType.Exception, "HALService.dll", exc.ToString());
                if (_hal_trace_enties == true)
                {
                    CommonLog.Write(LogCategory.HAL, "<---e---- Exception");
                }
            }
        }

        /// <exception cref="HALException"></exception>
        [MethodName("StartClient")]
        public static void StartClient()
        {
            // Starting without an account passes an empty string, which the log line shows as
            // "(empty)".
            StartClient(String.Empty);
        }

        /// <exception cref="HALException"></exception>
        [MethodName("StartClient")]
        public static void StartClient(string account)
        {
            // On a first start the flag is still false here, so this enter line is written only if
            // an earlier StartClient or CapLibInit turned tracing on.
            if(_hal_trace_enties==true)
            {
                CommonLog.Write(LogCategory.HAL, "Start client.....enter");
            }

            Result _result=Result.Success;

            // Only for the log line: null becomes "(null)" and empty becomes "(empty)". The
            // account actually sent to native code is the unchanged argument.
            string _account = (account != null ? (account != string.Empty ? account : "(empty)") : "(null)");
            // With no account, for example, the line reads "version 2.16 (empty)".
            string message = string.Format("version {0}.{1} {2}", HAL_VERSION_MAJOR, HAL_VERSION_MINOR, _account);
            Log.Write(ELogType.Information, "HALService", message);

            // The account is stored in the shared params struct, so a later CapLibInit sends this
            // same account.
            _hal_params.wzAccount = account;
            // Passed by reference so the native side receives the struct with its delegate
            // pointers and account.
            _result=HAL_StartClient(ref _hal_params);

            // Result codes with numeric value 256 or above count as failures and throw. Lower
            // values, including Success, let start continue. A throw here skips the trace-flag
            // refresh below.
            if ((int)_result >= 256)
            {
                throw new HALException(UIntPtr.Zero, 0, _result);
            }

            //чтение конфига
            string s = AppConfiguration.AppSettings.Get("TraceHALService");

            // Exactly "0" or "1" sets the flag directly.
            if(s=="0" || s=="1")
            {
                _hal_trace_enties=(s=="1")? true: false;
            }
            else
            {
                // Any other text turns tracing on only if it equals "true" ignoring case. A
                // missing setting is null, and comparing null with "true" is non-zero, so tracing
                // ends up off; "yes" also gives off.
                _hal_trace_enties=(string.Compare(s, "true", true)==0)? true: false;
            }

            if(_hal_trace_enties==true)
            {
                CommonLog.Write(LogCategory.HAL, "Start client.....leave");
            }
        }

        /// <summary>
        /// Stops the native client started by StartClient. The tracing wrapper is the only
        /// managed-side work.
        /// </summary>
        [MethodName("StopService")]
        public static void StopService()
        {
            if(_hal_trace_enties==true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop client.....enter");
            }

            // The Result from the native stop is not examined, so this method returns normally
            // whatever the native side reports.
            HAL_StopClient();
            
            if(_hal_trace_enties==true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop client.....leave");
            }
        }

        /// <summary>
        /// Asks the native client to register again. Success or failure is reported later through
        /// the RegSuccess and RegFailed events rather than by this call.
        /// </summary>
        [MethodName("Reregister")]
        public static void Reregister()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get device name.....enter");
            }

            HAL_Reregister();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get device name.....leave");
            }
        }

        /// <summary>
        /// Reads the current hook and ringing state synchronously. The same two values otherwise
        /// arrive asynchronously through PhoneEvent.
        /// </summary>
        [MethodName("GetPhoneState")]
        public static void GetPhoneState(ref bool hookUp, ref bool ringing)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get phone state.....enter");
            }
            // The caller's variables are overwritten through ref. The Result is not checked, so
            // their values after a failed call depend only on what the native side wrote.
            HAL_GetPhoneState(ref hookUp, ref ringing);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get phone state.....leave hook:" + hookUp.ToString() + " ringing:" + ringing.ToString());
            }
        }

        /// <summary>
        /// Sends a soft-phone command with an enum parameter. The C# overload is chosen by the
        /// second argument's type, and each overload calls the matching native overload.
        /// </summary>
        [MethodName("SoftPhoneCommand")]
        public static void SoftPhoneCommand(HALSoftCommand cmd, HALStdSignal param)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Soft phone command.....enter cmd:" + cmd.ToString() + " param:" + param.ToString());
            }
            HAL_SoftPhoneCommand(cmd, param);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Soft phone command.....leave");
            }
        }

        /// <summary>
        /// String-parameter variant of SoftPhoneCommand. The string is marshaled as Unicode.
        /// </summary>
        [MethodName("SoftPhoneCommand")]
        public static void SoftPhoneCommand(HALSoftCommand cmd, string param)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Soft phone command.....enter cmd:" + cmd.ToString() + " param:" + param);
            }
            HAL_SoftPhoneCommand(cmd, param);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Soft phone command.....leave");
            }
        }

        /// <summary>
        /// Traced wrapper around the public HAL_GetDeviceCount import.
        /// </summary>
        [MethodName("GetDeviceCount")]
        public static uint GetDeviceCount()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get device ount.....enter");
            }

            uint n = HAL_GetDeviceCount();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Soft phone command.....leave");
            }
            return n;
        }

        /// <summary>
        /// Returns the name at the given index, or an empty string when the native call returns
        /// false.
        /// </summary>
        [MethodName("GetDeviceName")]
        public static string GetDeviceName(uint index)
        {
            string result = string.Empty;
            // The capacity and the size passed below are both 128, so the native side is told the
            // true buffer size in characters. The two numbers must be changed together.
            StringBuilder buffer = new StringBuilder(128);
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get device name.....enter index " + index.ToString());
            }

            // The buffer is read only on success. A failed call therefore yields string.Empty,
            // never partial buffer content.
            if (HAL_GetDeviceName(index, buffer, 128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get device name.....leave : " + result);
            }
            return result;
        }

        /// <summary>
        /// Returns the output device used for ringing, or an empty string if the native call fails.
        /// </summary>
        [MethodName("GetRingWaveOut")]
        public static string GetRingWaveOut()
        {
            string result = string.Empty;
            StringBuilder buffer = new StringBuilder(128);
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get ring wave out.....enter");
            }

            if (HAL_GetRingWaveOut(buffer, 128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get ring wave out.....leave : " + result);
            }
            return result;
        }

        /// <summary>
        /// Sets the ring output device and returns the native bool unchanged. Unlike SetRingFile,
        /// native exceptions are not caught here.
        /// </summary>
        [MethodName("SetRingWaveOut")]
        public static bool SetRingWaveOut(string device)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set ring wave out.....enter : " + device.ToString());
            }

            bool result = HAL_SetRingWaveOut(device);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set ring wave out.....leave");
            }
            return result;
        }

        /// <summary>
        /// Reads the ring file path into a buffer sized for a full Windows path.
        /// </summary>
        [MethodName("GetRingFile")]
        public static string GetRingFile()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get ring file.....enter");
            }

            string result = string.Empty;
            // 260 matches the size passed below. Both must stay equal.
            StringBuilder buffer = new StringBuilder(260);

            if (HAL_GetRingFile(buffer, 260U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get ring file.....leave : " + result);
            }
            return result;
        }

        /// <summary>
        /// Sets the ring sound file and returns false when the native call fails or throws.
        /// </summary>
        [MethodName("SetRingFile")]
        public static bool SetRingFile(string filepath)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set ring file.....enter : " + filepath.ToString());
            }

            bool result = false;
            // Exceptions from the interop call are logged and swallowed, so the caller sees only a
            // false result.
            try
            {
                result = HAL_SetRingFile(filepath);
            }
            catch (Exception ex)
            {
                Log.Write(ELogType.Exception, "HALService.dll", "SetRingFile() failed.", ex.ToString());
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set ring file.....leave");
            }
            return result;
        }

        /// <summary>
        /// Plays a test ring on the given device with the given file, independent of the stored
        /// ring settings. Exceptions are logged, and the method then returns false.
        /// </summary>
        [MethodName("RingTestStart")]
        public static bool RingTestStart(string device, string filepath)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Ring test start.....enter");
            }

            bool result = false;
            try
            {
                result = HAL_RingTestStart(device, filepath);
            }
            catch (Exception ex)
            {
                Log.Write(ELogType.Exception, "HALService.dll", "RingTestStart() failed.", ex.ToString());
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Ring test start.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Ends a test ring. It uses the same catch-and-return-false pattern as RingTestStart.
        /// </summary>
        [MethodName("RingTestStop")]
        public static bool RingTestStop()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Ring test stop.....enter");
            }

            bool result = false;
            try
            {
                result = HAL_RingTestStop();
            }
            catch (Exception ex)
            {
                Log.Write(ELogType.Exception, "HALService.dll", "RingTestStop() failed.", ex.ToString());
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Ring test stop.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the native codec count. Valid indexes for GetCodecName are presumably 0 to
        /// count-1; this wrapper enforces no range.
        /// </summary>
        [MethodName("GetCodecCount")]
        public static int GetCodecCount()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get codec count.....enter");
            }

            int result = HAL_GetCodecCount();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get codec count.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the codec name at the index, or an empty string when the native call fails, for
        /// example for an index outside the codec list.
        /// </summary>
        [MethodName("GetCodecName")]
        public static string GetCodecName(int index)
        {
            string result = string.Empty;
            StringBuilder buffer = new StringBuilder(128);
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get codec name.....enter");
            }

            if (HAL_GetCodecName(index, buffer, 128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get codec name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Applies device, wave output, wave input, codec and DirectSound choice in one call. The
        /// useDirectX argument is what reaches the native useDS parameter.
        /// </summary>
        [MethodName("SelectDevice")]
        public static bool SelectDevice(string deviceName, string waveOutName, string waveInName, int codecIndex, bool useDirectX)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Select device.....enter");
            }

            bool result = false;
            // Failures inside the interop call are logged and turned into a false return rather
            // than thrown.
            try
            {
                result = HAL_SelectDevice(deviceName, waveOutName, waveInName, codecIndex, useDirectX);
            }
            catch (Exception ex)
            {
                Log.Write(ELogType.Exception, "HALService.dll", "SelectDevice() failed.", ex.ToString());
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Select device.....leave");
            }
            return result;
        }

        /// <summary>
        /// Reads the currently selected device name into a 128-character buffer. It returns an
        /// empty string on failure.
        /// </summary>
        [MethodName("CurrentDeviceName")]
        public static string CurrentDeviceName()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current device name.....enter");
            }
            StringBuilder buffer = new StringBuilder(128);
            string result = string.Empty;
            if (HAL_GetCurrentDeviceName(buffer,128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current device name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Current wave output name, using the same 128-character buffer pattern.
        /// </summary>
        [MethodName("CurrentWaveOutName")]
        public static string CurrentWaveOutName()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current wave out name.....enter");
            }
            StringBuilder buffer = new StringBuilder(128);
            string result = string.Empty;
            if (HAL_GetCurrentWaveOutName(buffer,128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current wave out name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Current wave input name, using the same 128-character buffer pattern.
        /// </summary>
        [MethodName("CurrentWaveInName")]
        public static string CurrentWaveInName()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current wave in name.....enter");
            }
            StringBuilder buffer = new StringBuilder(128);
            string result = string.Empty;
            if (HAL_GetCurrentWaveInName(buffer, 128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current wave in name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Returns the index of the selected codec, in the same numbering used by GetCodecName and
        /// SelectDevice.
        /// </summary>
        [MethodName("CurrentCodec")]
        public static int CurrentCodec()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current codec.....enter");
            }

            int result = HAL_GetCurrentCodec();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Current codec.....leave");
            }
            return result;
        }

        /// <summary>
        /// Number of wave output devices. Valid names come from GetWaveOutDeviceName with indexes
        /// below this count.
        /// </summary>
        [MethodName("GetWaveOutDeviceCount")]
        public static uint GetWaveOutDeviceCount()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave out device count.....enter");
            }

            uint result = HAL_GetWaveOutDeviceCount();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave out device count.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Output device name by index. It yields an empty string when the native call returns
        /// false.
        /// </summary>
        [MethodName("GetWaveOutDeviceName")]
        public static string GetWaveOutDeviceName(uint index)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave out device name.....enter");
            }
            StringBuilder buffer = new StringBuilder(128);
            string result = string.Empty;
            if (HAL_GetWaveOutDeviceName(index,buffer,128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave out device name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Number of wave input devices, the counterpart of GetWaveOutDeviceCount.
        /// </summary>
        [MethodName("GetWaveInDeviceCount")]
        public static uint GetWaveInDeviceCount()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave in device count.....enter");
            }

            uint result = HAL_GetWaveInDeviceCount();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave in device count.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Input device name by index, using the same buffer rule as the output variant.
        /// </summary>
        [MethodName("GetWaveInDeviceName")]
        public static string GetWaveInDeviceName(uint index)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave in device name.....enter");
            }
            StringBuilder buffer = new StringBuilder(128);
            string result = string.Empty;
            if (HAL_GetWaveInDeviceName(index, buffer, 128U))
            {
                result = buffer.ToString();
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get wave in device name.....leave");
            }
            return result;
        }

        /// <summary>
        /// Turns a Result code into native-provided text, for example for a failure that caused
        /// StartClient or CapLibInit to throw.
        /// </summary>
        [MethodName("GetResultText")]
        public static string GetResultText(Result result)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get result text.....enter");
            }

            string str = string.Empty;
            // The returned memory belongs to the native library, so the text is only copied and
            // nothing is freed.
            IntPtr ptr = HAL_GetResultText(result);
            // A zero pointer gives an empty string instead of null.
            if (ptr != IntPtr.Zero)
            {
                str = Marshal.PtrToStringUni(ptr);
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Init web camera.....leave");
            }
            return str;
        }

        /// <summary>
        /// Reads the native DirectSound preference. SelectDevice can also set it through its
        /// useDirectX argument.
        /// </summary>
        [MethodName("GetDirectSoundFlag")]
        public static bool GetDirectSoundFlag()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get direct X flag.....enter");
            }

            bool result = HAL_GetDirectSoundFlag();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Get direct X flag.....leave");
            }
            return result; 
        }

        /// <summary>
        /// Sets the DirectSound preference on its own, without reselecting devices.
        /// </summary>
        [MethodName("SetDirectSoundFlag")]
        public static void SetDirectSoundFlag(bool bUse)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set direct X flag.....enter");
            }

            HAL_SetDirectSoundFlag(bUse);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Set direct X flag.....leave");
            }
        }

        /// <summary>
        /// Passes the mute flag through. Nothing on the managed side stores it, so callers cannot
        /// read the mute state back from this class.
        /// </summary>
        [MethodName("Mute")]
        public static void Mute(bool bMute)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Mute.....enter");
            }

            HAL_Mute(bMute);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Mute.....leave");
            }
        }

        /// <summary>
        /// Starts camera capture. Frames then arrive through OnCamFrameReady and the CamFrameReady
        /// event.
        /// </summary>
        [MethodName("StartCaptureVideo")]
        public static void StartCaptureVideo(bool directSend)
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Start capture video(default).....enter");
            }

            // Passes the delegate cached in the static constructor rather than a new one, so the
            // function pointer stays valid for as long as capture runs.
            HAL_StartCaptureVideo(directSend, _hal_camVideoReady);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Start capture video(default).....leave");
            }
        }

        /// <summary>
        /// Stops capture started by StartCaptureVideo.
        /// </summary>
        [MethodName("StopCaptureVideo")]
        public static void StopCaptureVideo()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop capture video.....enter");
            }
            HAL_StopCaptureVideo();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop capture video.....leave");
            }
        }

        /// <summary>
        /// Asks the native library to show its camera settings. The call and any UI are handled
        /// entirely on the native side.
        /// </summary>
        [MethodName("ShowCameraSettings")]
        public static void ShowCameraSettings()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Show camera settings.....enter");
            }

            HAL_ShowCameraSettings();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Show camera settings.....leave");
            }
        }

        /// <summary>
        /// Starts a video session. The native side reports through OnVideoStart and
        /// OnNetFrameReady.
        /// </summary>
        [MethodName("StartVideoSession")]
        public static void StartVideoSession()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Start video session.....enter");
            }

            HAL_StartVideoSession();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Start video session.....leave");
            }
        }

        /// <summary>
        /// Ends the video session. The matching notification arrives through OnVideoStop.
        /// </summary>
        [MethodName("StopVideoSession")]
        public static void StopVideoSession()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop video session.....enter");
            }

            HAL_StopVideoSession();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Stop video session.....leave");
            }
        }

        /// <summary>
        /// Per-frame path with no trace logging, so sending frames does not flood the HAL log.
        /// </summary>
        [MethodName("SendNextFrame")]
        public static void SendNextFrame(Bitmap bmp)
        {
            // GetHbitmap creates a new GDI bitmap handle on each call. The caller's Bitmap stays
            // owned by the caller.
            IntPtr hBitmap = bmp.GetHbitmap();
            // Passes true as the delete flag for the handle. This method does not delete the
            // handle itself.
            HAL_SendNextFrame(hBitmap, true);
        }

        /// <summary>
        /// Asks the native library to show its codec settings.
        /// </summary>
        [MethodName("ShowCodecSettings")]
        public static void ShowCodecSettings()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Show codec session.....enter");
            }

            HAL_ShowCodecSettings();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Show codec settings.....leave");
            }
        }

        /// <summary>
        /// Initialises the camera with the same cached frame callback used by StartCaptureVideo. It
        /// returns the native success flag.
        /// </summary>
        [MethodName("InitWebCamera")]
        public static bool InitWebCamera()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Init web camera.....enter");
            }

            // Both camera entry points share _hal_camVideoReady, so camera frames from either path
            // go to the CamFrameReady event.
            bool result = HAL_InitWebCamera(_hal_camVideoReady);

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Init web camera.....leave : " + result.ToString());
            }
            return result;
        }

        /// <summary>
        /// Closes the camera opened by InitWebCamera.
        /// </summary>
        [MethodName("CloseWebCamera")]
        public static void CloseWebCamera()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Close web camera.....enter");
            }

            HAL_CloseWebCamera();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Close web camera.....leave");
            }
        }

        /// <summary>
        /// Asks the native side whether the camera is initialised. The managed class keeps no copy
        /// of this state.
        /// </summary>
        [MethodName("IsWebCameraInited")]
        public static bool IsWebCameraInited()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Is web camera initialized.....enter");
            }

            bool result = HAL_IsWebCameraInited();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Is web camera initialized.....leave");
            }
            return result;
        }

        /// <summary>
        /// Asks the native side whether capture is running. Like IsWebCameraInited, no state is
        /// kept here.
        /// </summary>
        [MethodName("IsWebCameraCapturing")]
        public static bool IsWebCameraCapturing()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Is web camera capturing.....enter");
            }

            bool result = HAL_IsWebCameraCapturing();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Is web camera capturing.....leave");
            }
            return result;
        }

        /// <summary>
        /// Alternative to StartClient that gives the same parameter block to the video-capture
        /// library's init. It applies the same failure threshold and trace-flag reading.
        /// </summary>
        [MethodName("CapLibInit")]
        public static void CapLibInit()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Init caplib.....enter");
            }

            Result result = Result.Success;
            // Sends the shared params, including whatever account the last StartClient stored, or
            // the empty account set by the static constructor.
            result = HAL_VCapLibInit(ref _hal_params);
            // The same rule as StartClient: a Result of 256 or above throws before the trace flag
            // is refreshed.
            if ((int)result >= 256)
            {
                throw new HALException(UIntPtr.Zero, 0, result);
            }

            // The same parsing as in StartClient: "1" or a case-insensitive "true" turns tracing
            // on, and anything else, including a missing key, turns it off.
            string s = AppConfiguration.AppSettings.Get("TraceHALService");

            if (s == "0" || s == "1")
            {
                _hal_trace_enties = (s == "1") ? true : false;
            }
            else
            {
                _hal_trace_enties = (string.Compare(s, "true", true) == 0) ? true : false;
            }

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Init cablib.....leave");
            }
        }

        /// <summary>
        /// Releases what CapLibInit set up. The native Result is not checked.
        /// </summary>
        [MethodName("CapLibFree")]
        public static void CapLibFree()
        {
            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Free caplib.....enter");
            }

            HAL_VCapLibFree();

            if (_hal_trace_enties == true)
            {
                CommonLog.Write(LogCategory.HAL, "Free caplib.....leave");
            }
        }

        /// <summary>
        /// The one shared parameter block. Its delegate fields keep the callback objects alive, and
        /// StartClient updates its account before each start.
        /// </summary>
        private static HAL_CLIENT_PARAMS _hal_params;
        /// <summary>
        /// The events are static, so subscribers stay attached until they unsubscribe or
        /// CleanupEvents detaches them all.
        /// </summary>
        public static event PhoneLostHandler PhoneLost;
        public static event PhoneConnectHandler PhoneConnect;
        public static event PhoneEventHandler PhoneEvent;
        /// <summary>
        /// The event's return value is what OnPhoneBusy sends back to native code.
        /// </summary>
        public static event PhoneBusyHandler PhoneBusy;
        public static event RegFailedHandler RegFailed;
        public static event RegSuccessHandler RegSuccess;
        /// <summary>
        /// Subscribers override the configuration lookup in OnReadProfile. With several
        /// subscribers, only the last handler's string counts.
        /// </summary>
        public static event ReadProfileHandler ReadProfile;
        /// <summary>
        /// OnGetLocalString's only source of text. With no subscriber, the native side always gets
        /// an empty string.
        /// </summary>
        public static event GetLocalStringHandler GetLocalString;
        /// <summary>
        /// Raised with a new Bitmap per camera frame.
        /// </summary>
        public static event VideoFrameReadyHandler CamFrameReady;
        /// <summary>
        /// Raised with a new Bitmap per network frame.
        /// </summary>
        public static event VideoFrameReadyHandler NetFrameReady;
        public static event VideoEventHandler VideoStart;
        public static event VideoEventHandler VideoStop;

        /// <summary>
        /// Created in the static constructor and passed to both camera calls. A static field keeps
        /// it reachable while native code may call it.
        /// </summary>
        private static HAL_VideoFrameReady _hal_camVideoReady;

        /// <summary>
        /// Initialised to false before the static constructor runs and set only by StartClient and
        /// CapLibInit, so wrappers called before either of them write no trace lines.
        /// </summary>
        private static bool _hal_trace_enties=false;
    }
}
