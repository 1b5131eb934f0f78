/*
 * Wraps native audio mixing, joining and voice-analysis calls behind public static methods that
 * take and return plain .NET types. There are two paths. The plain static_* methods call the HALC_
 * exports of lanvaria.HAL.dll, which return bool. The *_FullHal methods call
 * lanvaria.HALServerSvc.dll, whose exports return a Result code that is reduced to bool by
 * comparing it with Success. Init starts that service and must run before the FullHal path is
 * used. Every wrapper passes sources.Length as the count, so a null sources array throws before
 * any native call.
 */
using System.Runtime.InteropServices;

namespace lanvaria.HAL
{
	public class HALMixerSvc
	{
		/// <summary>
		/// Status codes from the service library, kept as int. Codes up to MaxCode are non-error
		/// statuses and errors start above ErrorBase. The wrappers accept only Success, so
		/// AlreadyExist or CommandAlreadyStarted also make them return false.
		/// </summary>
		internal enum Result : int
		{
			Success								= 0,
			AlreadyExist,
			ServiceAlreadyStarted,
			ChannelAlreadyCommutated,
			CommandAlreadyStarted,
			SelectDevice,
			MaxCode								= SelectDevice,
			
			/// <summary>
			/// Errors count up from 0x0100: ErrServiceNotStarted is 0x0101, ErrBadParameters
			/// 0x0102, ErrorIO 0x0103, and so on in declaration order.
			/// </summary>
			ErrorBase							= 0x0100,
			ErrServiceNotStarted				= ErrorBase + 1,
			ErrBadParameters,
			ErrorIO,
			ErrTimeOut,
			ErrDeviceNotFound,
			ErrChannelBadHandle,
			ErrFileNotFound,
			ErrServiceStopped,
			ErrSmallBuffer,
			/// <summary>
			/// Запрашиваемый функционал не поддерживается интерфейсом, 
			/// или полный объем "метапараметра" не может быть передан с помощью длинных беззнаковых чисел 
			/// </summary>
			ErrNotSupported,
			ErrorNet,
			ErrBadCommand,
			ErrChannelNotReady,
			ErrChannelDstBusy,
			ErrChannelSrcBusy,
			ErrChannel,
			ErrDevice,
			ErrInternal,
			ErrAccessDenied,
			ErrRequiredKeyNotDefined,
			ErrVersionMissmatch,
			MaxError,
		}

		// Параметры кодирования выходных файлов (и декодировании входных)...
		internal enum MIX_CODEC : int
		{
			/// <summary>
			/// Callers supply the codec as an int that is cast to this enum without a range check,
			/// so a value outside 0–6 still reaches the native call. GSM610 (0) is the default used
			/// by Program.
			/// </summary>
			MIX_CODEC_GSM610 = 0,
			MIX_CODEC_PCMA = 1,
			MIX_CODEC_PCMU = 2,
			MIX_CODEC_PCM = 3,
			MIX_CODEC_MP3_8KB = 4,
			MIX_CODEC_MP3_16KB = 5,
			MIX_CODEC_MP3_24KB = 6
		} 


		/// <summary>
		/// Mode argument of HALC_MixFiles2; it is the only difference between static_MixFiles and
		/// static_JoinFiles.
		/// </summary>
		private const int MIX_MODE_MIXTO = 0;
		private const int MIX_MODE_JOINTO = 1;

		/// <summary>
		/// Callers do not use these names; they pass rtpmode through as a raw int.
		/// </summary>
		private const int MIX_RTP_ASHEAR = 0;
		private const int MIX_RTP_TIMESTAMP = 1;

		/// <summary>
		/// SizeParamIndex = 2 points the marshaller at nCount, the third parameter, for the length
		/// of pSources.
		/// </summary>
		[DllImport("lanvaria.HAL.dll", CharSet = CharSet.Unicode)]
		private static extern bool HALC_MixFiles2(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, int nCount, int mixMode, int rtpMode, MIX_CODEC codec, bool align);

		[DllImport("lanvaria.HAL.dll", CharSet = CharSet.Unicode)]
		private static extern bool HALC_ComputeVoices([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, int nCount, out int avms, out int bvms);

		/// <summary>
		/// This import and HAL_CreateVoiceMap give the StdCall convention explicitly. Their
		/// output_files array has no length parameter, so only the input count reaches native code.
		/// </summary>
		[DllImport("lanvaria.HAL.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
		private static extern bool HALC_CreateVoiceMap([MarshalAs(UnmanagedType.LPArray)]string[] input_files, int count, [MarshalAs(UnmanagedType.LPArray)] string[] output_files);

		// ---- HAL via Service

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_MixFiles(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, int nCount);

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_JoinFiles2(string szFirst, string szSecond);

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_JoinFiles3(string szTargetFile, string szFirst, string szSecond);

		/// <summary>
		/// Unlike HALC_MixFiles2, this export takes no mode argument; mixing and joining are
		/// separate exports here.
		/// </summary>
		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_MixFiles2(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, int nCount, int rtpMode, int codec, bool align);

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_JoinFiles2(string szTargetFile, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, int nCount, int rtpMode, int codec, bool align);

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode)]
		private static extern Result HAL_ComputeVoices(
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]string[] pSources, 
			int nCount,
			out int avms,
			out int bvms);

		[DllImport("lanvaria.HALServerSvc.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
		private static extern Result HAL_CreateVoiceMap([MarshalAs(UnmanagedType.LPArray)]string[] input_files, int count, [MarshalAs(UnmanagedType.LPArray)] string[] output_files);
		

		/// <summary>
		/// Mixes all sources into target with MIX_MODE_MIXTO and returns the native bool unchanged.
		/// </summary>
		public static bool static_MixFiles(string target, string[] sources, int rtpmode, int codec, bool align)
		{
			return HALC_MixFiles2(target, sources, sources.Length, MIX_MODE_MIXTO, rtpmode, (MIX_CODEC)codec, align);
		}

		/// <summary>
		/// Calls the same export as static_MixFiles, only with MIX_MODE_JOINTO.
		/// </summary>
		public static bool static_JoinFiles(string target, string[] sources, int rtpmode, int codec, bool align)
		{
			return HALC_MixFiles2(target, sources, sources.Length, MIX_MODE_JOINTO, rtpmode, (MIX_CODEC)codec, align);
		}

		/// <summary>
		/// avms and bvms are whatever the native call writes; this layer does not interpret them.
		/// </summary>
		public static bool static_ComputeVoices(string[] sources, out int avms, out int bvms)
		{
			return HALC_ComputeVoices(sources, sources.Length, out avms, out bvms);
		}

		public static bool static_CreateVoiceMap(string[] sources, string[] targets)
		{
			return HALC_CreateVoiceMap(sources, sources.Length, targets);
		}

		/// <summary>
		/// Starts the HAL server service with two empty arguments; Program calls this once at
		/// startup when -fullhal is given.
		/// </summary>
		public static void Init()
		{
			HALServerSvc.StartService("", "");
		}

		public static bool static_MixFiles_FullHal(string target, string[] sources, int rtpmode, int codec, bool align)
		{
			// Any code other than Success, including the non-error statuses below ErrorBase,
			// becomes false.
			Result res = HAL_MixFiles2(target, sources, sources.Length, rtpmode, codec, align);
			return res == Result.Success;
		}

		public static bool static_JoinFiles_FullHal(string target, string[] sources, int rtpmode, int codec, bool align)
		{
			Result res = HAL_JoinFiles2(target, sources, sources.Length, rtpmode, codec, align);
			return res == Result.Success;
		}

		public static bool static_ComputeVoices_FullHal(string[] sources, out int avms, out int bvms)
		{
			Result res = HAL_ComputeVoices(sources, sources.Length, out avms, out bvms);
			return res == Result.Success;
		}

		public static bool static_CreateVoiceMap_FullHal(string[] sources, string[] targets)
		{
			Result res = HAL_CreateVoiceMap(sources, sources.Length, targets);
			return res == Result.Success;
		}
	}
}
