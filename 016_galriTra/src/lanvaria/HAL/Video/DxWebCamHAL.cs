/*
 * Wraps a native video-capture library as a static facade: callers list devices, initialise one,
 * read its formats, start capture with a format index and receive frames through the FrameReady
 * event. State lives in static fields: the cached format list (cleared on init and dispose), the
 * format chosen by Start and the started flag. Native frames arrive in OnFrame, which wraps the
 * buffer in a 24-bit bitmap and gives each subscriber its own bitmap. GetBestFormatIndex scores
 * formats against a target size, 24 bpp and a frame-rate limit. Exceptions from native calls are
 * swallowed and reported as empty arrays or false.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

namespace lanvaria.HAL.Video
{
	public class DxWebCamHAL
	{
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern uint HAL_VCapDeviceGetCount();
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern bool HAL_VCapDeviceGetDescription(uint index, StringBuilder name, uint nameSize, StringBuilder path, uint pathSize);
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern bool HAL_VCapDeviceInit(string name, string path);
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern void HAL_VCapDeviceFree();

		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern uint HAL_VCapDeviceGetFormatCount();
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern bool HAL_VCapDeviceGetFormat(uint index, ref uint width, ref uint height, ref uint bits, ref float fps);

		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern bool HAL_VCapDeviceStart(uint formatIdx, DxVCapFrameHandler callback);
		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern bool HAL_VCapDeviceStop();

		[DllImport("lanvaria.HALClientSvc.dll", CharSet = CharSet.Unicode)]
		private static extern void HAL_VCapMemCpy(IntPtr dst, IntPtr src, uint len);


		public class DeviceDescription
		{
			public string Name = "";
			public string Path = "";
			public override string ToString()
			{
				return Name;
			}

			/// <summary>
			/// Joins Name and Path so that two devices with the same display name still differ;
			/// GetDeviceByName compares against this string.
			/// </summary>
			public string GetUniqueName()
			{
				return Name + " // " + Path;
			}
		}

		public class VideoFormat
		{
			public uint Width;
			public uint Height;
			public uint BitCount;
			public float FPS;
			public override string ToString()
			{
				return Width.ToString() + " x " + Height.ToString() + " x " + BitCount.ToString() + " x " + FPS.ToString("F2") + "fps";
			}

		}

		/// <summary>
		/// Queries each index below the native count with 1024-character buffers; indexes whose
		/// description call returns false are skipped, so the array can be shorter than the count.
		/// Any exception yields an empty array.
		/// </summary>
		public static DeviceDescription[] GetAvailableDevices()
		{
			try
			{
				uint count = HAL_VCapDeviceGetCount();
				ArrayList devices = new ArrayList();
				for (uint i = 0; i < count; i++)
				{
					StringBuilder lst_name = new StringBuilder(1024);
					StringBuilder lst_path = new StringBuilder(1024);
					if (HAL_VCapDeviceGetDescription(i, lst_name, (uint)lst_name.Capacity, lst_path, (uint)lst_path.Capacity))
					{
						DeviceDescription newDevice = new DeviceDescription();
						newDevice.Name = lst_name.ToString();
						newDevice.Path = lst_path.ToString();
						devices.Add(newDevice);
					}
				}
				DeviceDescription[] retVal = new DeviceDescription[devices.Count];
				for (int i = 0; i < devices.Count; i++)
				{
					retVal[i] = (DeviceDescription)devices[i];
				}
				return retVal;
			}
			catch (Exception)
			{
			}
			return new DeviceDescription[0];
		}

		/// <summary>
		/// Enumerates the devices again on every call and returns null when no unique name matches.
		/// </summary>
		public static DeviceDescription GetDeviceByName(string uniquename)
		{
			foreach (DeviceDescription desc in GetAvailableDevices())
			{
				if (desc.GetUniqueName() == uniquename)
					return desc;
			}
			return null;
		}

		public static bool InitDevice(DeviceDescription device)
		{
			try
			{
				// Dropping the cached formats makes the next read of VideoFormats query the newly
				// opened device.
				m_VideoFormats = null;

				return HAL_VCapDeviceInit(device.Name, device.Path);
			}
			catch
			{
			}
			return false;
		}

		public static void DisposeDevice()
		{
			try
			{
				m_VideoFormats = null;

				HAL_VCapDeviceFree();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Filled lazily on first read; an empty array from a failed query is non-null, so it stays
		/// cached until the next InitDevice or DisposeDevice.
		/// </summary>
		public static VideoFormat[] VideoFormats
		{
			get
			{
				if (m_VideoFormats == null)
					m_VideoFormats = getAvailableFormats();
				return m_VideoFormats;
			}
		}

		static VideoFormat[] m_VideoFormats = null;

		private static VideoFormat[] getAvailableFormats()
		{
			try
			{
				uint count = HAL_VCapDeviceGetFormatCount();
				ArrayList formats = new ArrayList();
				for (uint i = 0; i < count; i++)
				{
					uint lst_width = 0;
					uint lst_height = 0;
					uint lst_bits = 0;
					Single lst_fps = 0;

					if (HAL_VCapDeviceGetFormat(i, ref lst_width, ref lst_height, ref lst_bits, ref lst_fps))
					{
						VideoFormat newFormat = new VideoFormat();
						newFormat.Width = lst_width;
						newFormat.Height = lst_height;
						newFormat.BitCount = lst_bits;
						newFormat.FPS = lst_fps;
						formats.Add(newFormat);
					}
				}

				VideoFormat[] retVal = new VideoFormat[formats.Count];
				for (int i = 0; i < formats.Count; i++)
				{
					retVal[i] = formats[i] as VideoFormat;
				}
				return retVal;
			}
			catch
			{
			}
			return new VideoFormat[0];
		}

		private delegate void DxVCapFrameHandler(IntPtr data, Int32 len);

		/// <summary>
		/// Held in a static field so the delegate stays reachable while native code keeps the
		/// callback pointer; a delegate created only for the call could be garbage-collected.
		/// </summary>
		private static DxVCapFrameHandler m_callback = new DxVCapFrameHandler(OnFrame);

		/// <summary>
		/// Frames arriving before Start has set a format are dropped, because the bitmap size comes
		/// from that format. Rows are taken as Width * 3 bytes, e.g. 640 wide gives a stride of
		/// 1920.
		/// </summary>
		private static void OnFrame(IntPtr data, Int32 len)
		{
			if (m_CurrentFormat == null)
				return;

			if (m_FrameReady != null)
			{
				try
				{
					Bitmap bm = new Bitmap(
						(int)m_CurrentFormat.Width,
						(int)m_CurrentFormat.Height,
						(int)(m_CurrentFormat.Width * 3),
						System.Drawing.Imaging.PixelFormat.Format24bppRgb,
						data
						);
					// Rotating 180 degrees and then mirroring horizontally equals a vertical flip,
					// turning the image upside down.
					bm.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);

					Delegate[] invocationList = m_FrameReady.GetInvocationList();
					// Walks subscribers from last to first: with three handlers, indexes 2 and 1
					// get clones and index 0 gets the original last, so every clone is taken
					// before any handler receives the original.
					for (int i = invocationList.Length - 1; i >= 0; --i)
					{
						FrameReadyHandler del = invocationList[i] as FrameReadyHandler;
						if (i == 0)
							del(bm);
						else
							del(galriTra.Controls.CGraphic.CloneBitmap(bm));
					}
				}
				catch
				{
				}
			}
		}

		private static FrameReadyHandler m_FrameReady;

		/// <summary>
		/// Lock-free update: Combine is retried on a fresh snapshot until CompareExchange confirms
		/// no other thread changed the field in between; remove works the same way.
		/// </summary>
		public static event FrameReadyHandler FrameReady
		{
			add
			{
				FrameReadyHandler original;
				FrameReadyHandler exchanged;
				do
				{
					original = m_FrameReady;
					exchanged = (FrameReadyHandler)System.Delegate.Combine(original, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref m_FrameReady, exchanged, original) != original);
			}
			remove
			{
				FrameReadyHandler original;
				FrameReadyHandler exchanged;
				do
				{
					original = m_FrameReady;
					exchanged = (FrameReadyHandler)System.Delegate.Remove(original, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref m_FrameReady, exchanged, original) != original);
			}
		}

		static DxWebCamHAL.VideoFormat m_CurrentFormat = null;

		public static bool Start(uint formatIdx)
		{
			try
			{
				// An out-of-range index returns false without touching the current format or the
				// started flag.
				if (VideoFormats.Length <= formatIdx)
					return false;

				// Set before the native start so that the first callback can already size its
				// bitmap.
				m_CurrentFormat = VideoFormats[formatIdx];
				m_IsStarted = HAL_VCapDeviceStart(formatIdx, m_callback);
			}
			catch
			{
				m_IsStarted = false;
			}

			return m_IsStarted;
		}

		static bool m_IsStarted = false;

		public static bool IsStarted
		{
			get
			{
				return DxWebCamHAL.m_IsStarted;
			}
		}

		public static VideoFormat CurrentFormat
		{
			get
			{
				return DxWebCamHAL.m_CurrentFormat;
			}
		}

		public static bool Stop()
		{
			// Cleared before the native call, so IsStarted reads false even when stopping fails or
			// throws; CurrentFormat keeps its value.
			m_IsStarted = false;
			try
			{
				return HAL_VCapDeviceStop();
			}
			catch
			{

			}
			return false;
		}

		/// <summary>
		/// Returns -1 for an empty array or when no score is above 0; the strict comparison keeps
		/// the earliest of tied formats. FPS is truncated to an integer before scoring.
		/// </summary>
		public static int GetBestFormatIndex(VideoFormat[] formats, Size destSize, int frameratelimit)
		{
			double maxFormatRaiting = 0;
			int bestFormatIndex = -1;
			for (int i = 0; i < formats.Length; ++i)
			{
				VideoFormat format = formats[i];
				double priority = Priority(destSize, new Size((int)format.Width, (int)format.Height), (int)format.BitCount, (int)format.FPS, frameratelimit);
				if (maxFormatRaiting < priority)
				{
					maxFormatRaiting = priority;
					bestFormatIndex = i;
				}
			}
			return bestFormatIndex;
		}

		private static double PriorityLineSize(double curSize, int etalon)
		{
			// Below the target the score is 1 - cos(pi*c/2), rising from 0 to 1; c = 0.5 gives
			// about 0.293. Above it the score stays just under 1, e.g. c = 2 gives 1 - 0.02 - 0 =
			// 0.98.
			double c = (double)((double)curSize / etalon);
			if (curSize > etalon)
				return 1 - c / 100 - (Math.Abs(Math.Cos((System.Math.PI * (c - 0.5))) / 35)) * Math.Exp(-c);
			return (1 - Math.Cos(System.Math.PI * c / 2));
		}

		private static double PriorityBPP(int curBpp, int etalon)
		{
			// Below 24 bits the score is proportional (16 gives 0.667); at or above, only a tiny
			// penalty applies (32 gives about 0.99967).
			double c = (double)curBpp / etalon;
			if (curBpp >= etalon)
			{
				return 1 - ((c - 1) / 1000);
			}
			return c;
		}

		private static double PriorityFPS(int curFPS, int etalon)
		{
			// Same shape as PriorityBPP; an exact match gives 1 from either branch.
			double c = (double)curFPS / etalon;
			if (curFPS > etalon)
			{
				return 1 - ((c - 1) / 1000);
			}
			return c;
		}

		/// <summary>
		/// The weights 0.5 + 1 + 1 + 1 sum to 3.5, so dividing by 3.5 gives a perfect format a
		/// score of 1.
		/// </summary>
		private static double Priority(Size etalonSize, Size size, int bpp, int fps, int frameratelimit)
		{
			// Largest scale at which the target's aspect ratio fits inside the format; target
			// 640x480 and format 1280x720 give min(2, 1.5) = 1.5.
			double coef = Math.Min((double)size.Width / etalonSize.Width, (double)size.Height / etalonSize.Height);

			// Area of the format not covered by the scaled target: scaled 960x720 leaves (1280 -
			// 960) * 720 = 230400, so c becomes 1 - 230400 / 921600 = 0.75.
			double c = (size.Width - etalonSize.Width * coef) * size.Height + (size.Height - etalonSize.Height * coef) * size.Width;

			c = 1 - c / (size.Width * size.Height);

			return (
						0.5 * c +
						1.0 * PriorityLineSize(etalonSize.Width * coef, etalonSize.Width) +
						1.0 * PriorityBPP(bpp, 24) +
						1.0 * PriorityFPS(fps, frameratelimit)
					) / 3.5;
		}
	}
}
