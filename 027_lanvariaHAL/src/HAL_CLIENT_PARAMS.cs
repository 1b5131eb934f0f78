/*
 * Client-side counterpart of HALStartParams with the same sequential Unicode layout. It holds
 * profile, phone, registration, local-string and video callbacks, a ring file, an auto-answer flag
 * and an account string.
 */
using System;
using System.Runtime.InteropServices;

namespace lanvaria.HAL
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct HAL_CLIENT_PARAMS {
		internal UInt32 dwVersion;

		internal HAL_WriteProfileHandler	pfnWriteProfile;
		internal HAL_ReadProfileHandler		pfnReadProfile;
		
		internal HAL_PhoneConnectHandler	pfnPhoneConnect;
		internal HAL_PhoneLostHandler		pfnPhoneLost;
		internal HAL_PhoneEventHandler		pfnPhoneEvent;
		internal HAL_PhoneBusyHandler		pfnPhoneBusy;
		internal HAL_RegFailedHandler       pfnRegFailed; //неудачная попытка старта клиента
        internal HAL_RegSucceessHandler		pfnRegSuccess;//удачный старт клиента
		internal HAL_GetLocalStringHandler  pfnGetLocalString;

		[MarshalAs(UnmanagedType.LPWStr)] 
		internal string	wzRingFile;
		/// <summary>
		/// A bool in a marshaled struct becomes a 4-byte Win32 BOOL by default.
		/// </summary>
		internal bool	bAutoAnswer;

		internal HAL_VideoEvent	    pfnVideoStart;
		internal HAL_VideoEvent	    pfnVideoStop;
        internal HAL_VideoFrameReady pfnNetFrameReady;

        /// <summary>
        /// CharSet.Unicode makes this string LPWStr even without MarshalAs.
        /// </summary>
        internal string              wzAccount; //номер пользователя клиента
	};
}
