using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lanvaria.Common.Objects
{
	/// <summary>
	/// Small thread, handle and address helpers shared by the libraries.
	/// </summary>
	public static class Utils
	{
		public static int GetCurrentThreadId()
		{
			return Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Raises the current thread to the basic priority when it runs below it, and returns the
		/// priority to restore afterwards.
		/// </summary>
		public static ThreadPriority UpdateThreadPriority_Basic(ThreadPriority basic)
		{
			ThreadPriority old = Thread.CurrentThread.Priority;
			if (old < basic)
				Thread.CurrentThread.Priority = basic;
			return old;
		}

		public static void RestoreThreadPriority_Basic(ThreadPriority old, ThreadPriority basic)
		{
			if (old < basic)
				Thread.CurrentThread.Priority = old;
		}

		/// <summary>
		/// The value as an integer, or defaultvalue when it is null or not an integer.
		/// </summary>
		public static int IsNullInt(object value, int defaultvalue)
		{
			int res;
			if (value == null || !int.TryParse(value.ToString().Trim(), out res))
				return defaultvalue;
			return res;
		}

		/// <summary>
		/// MIME type for a file extension such as ".wav"; application/octet-stream when unknown.
		/// </summary>
		public static string GetContentTypeByExtension(string extension)
		{
			return System.Web.MimeMapping.GetMimeMapping("file" + extension);
		}

		public static IntPtr GetWaitHandle(WaitHandle wh)
		{
			return wh.SafeWaitHandle.DangerousGetHandle();
		}

		/// <summary>
		/// The first IPv4 address of the entry, else its first address, else null.
		/// </summary>
		public static IPAddress GetHostAddress(IPHostEntry he)
		{
			if (he == null || he.AddressList.Length == 0)
				return null;
			foreach (IPAddress a in he.AddressList)
			{
				if (a.AddressFamily == AddressFamily.InterNetwork)
					return a;
			}
			return he.AddressList[0];
		}
	}
}
