using System;
using System.Net;
using System.Text;
using System.Threading;
using CommonUtils = Lanvaria.Common.Objects.Utils;

namespace lanvaria.Objects
{
	/// <summary>
	/// Value conversions with a default (settings, hashtables, DB values), thread and handle
	/// helpers. The thread, handle and address helpers are those of Lanvaria.Common.
	/// </summary>
	public static partial class Utils
	{
		public static int IsNullInt(object val, int def)
		{
			if (val == null || val is DBNull) return def;
			if (val is int) return (int)val;
			try
			{
				if (val is string)
				{
					int res;
					return int.TryParse(((string)val).Trim(), out res) ? res : def;
				}
				return Convert.ToInt32(val);
			}
			catch
			{
				return def;
			}
		}

		public static bool IsNullBool(object val, bool def)
		{
			if (val == null || val is DBNull) return def;
			if (val is bool) return (bool)val;
			string s = val.ToString().Trim().ToLower();
			if (s == "1" || s == "true" || s == "yes") return true;
			if (s == "0" || s == "false" || s == "no") return false;
			return def;
		}

		public static double IsNullDouble(object val, double def)
		{
			if (val == null || val is DBNull) return def;
			if (val is double) return (double)val;
			double res;
			if (val is string)
				return double.TryParse(((string)val).Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out res) ? res : def;
			try { return Convert.ToDouble(val); }
			catch { return def; }
		}

		public static Guid IsNullGuid(object val, Guid def)
		{
			if (val == null || val is DBNull) return def;
			if (val is Guid) return (Guid)val;
			try { return new Guid(val.ToString()); }
			catch { return def; }
		}

		/// <summary>
		/// The value's text, or def for null and DBNull.
		/// </summary>
		public static string IsNullString(object val, string def)
		{
			if (val == null || val is DBNull) return def;
			return val.ToString();
		}

		/// <summary>
		/// The value only when it is a string; anything else gives def.
		/// </summary>
		public static string IsNullStringStrict(object val, string def)
		{
			string s = val as string;
			return s ?? def;
		}

		/// <summary>
		/// Registers this library's COM types (setting RegisterCOM of the client's updater).
		/// </summary>
		public static void RegisterComLib()
		{
			new System.Runtime.InteropServices.RegistrationServices().RegisterAssembly(typeof(Utils).Assembly, System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase);
		}

		public static IntPtr GetWaitHandle(WaitHandle wh)
		{
			return CommonUtils.GetWaitHandle(wh);
		}

		public static int GetCurrentThreadId()
		{
			return CommonUtils.GetCurrentThreadId();
		}

		/// <summary>
		/// The operating system's id of the current thread, as ProcessThread.Id shows it.
		/// </summary>
		public static int GetCurrentThreadId_Native()
		{
#pragma warning disable 618
			return AppDomain.GetCurrentThreadId();
#pragma warning restore 618
		}

		public static IPAddress GetHostAddress(IPHostEntry he)
		{
			return CommonUtils.GetHostAddress(he);
		}

		public static ThreadPriority UpdateThreadPriority_Basic(ThreadPriority basic)
		{
			return CommonUtils.UpdateThreadPriority_Basic(basic);
		}

		public static void RestoreThreadPriority_Basic(ThreadPriority old, ThreadPriority basic)
		{
			CommonUtils.RestoreThreadPriority_Basic(old, basic);
		}

		/// <summary>
		/// Raises the current thread to normal priority while it does queued work.
		/// </summary>
		public static ThreadPriority UpdateThreadPriority()
		{
			return UpdateThreadPriority_Basic(ThreadPriority.Normal);
		}

		public static void RestoreThreadPriority(ThreadPriority old)
		{
			RestoreThreadPriority_Basic(old, ThreadPriority.Normal);
		}

		/// <summary>
		/// The encoding named by a charset, or def when it is empty or unknown.
		/// </summary>
		public static Encoding DefineCharset(string charset, Encoding def)
		{
			if (string.IsNullOrEmpty(charset)) return def;
			try { return Encoding.GetEncoding(charset.Trim().Trim('"', '\'')); }
			catch { return def; }
		}

		/// <summary>
		/// The encoding of a Content-Type header whose "charset=" starts at charsetindex.
		/// </summary>
		public static Encoding DefineCharset(string contenttype, int charsetindex, Encoding def)
		{
			if (contenttype == null || charsetindex < 0 || charsetindex >= contenttype.Length) return def;
			string charset = contenttype.Substring(charsetindex);
			int eq = charset.IndexOf('=');
			if (eq >= 0) charset = charset.Substring(eq + 1);
			int end = charset.IndexOf(';');
			if (end >= 0) charset = charset.Substring(0, end);
			return DefineCharset(charset, def);
		}
		/// <summary>
		/// The value when it is an int already (no parsing), else def.
		/// </summary>
		public static int IsNullIntStrict(object val, int def)
		{
			return val is int ? (int)val : def;
		}

		public static DateTime IsNullDateTime(object val, DateTime def)
		{
			if (val == null || val is DBNull) return def;
			if (val is DateTime) return (DateTime)val;
			DateTime res;
			return DateTime.TryParse(val.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out res) ? res : def;
		}

		/// <summary>
		/// A random 12-character password of upper- and lower-case letters and digits.
		/// </summary>
		public static string GenerageStrongPassword()
		{
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
			byte[] rnd = new byte[12];
			using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(rnd);
			StringBuilder sb = new StringBuilder();
			foreach (byte b in rnd) sb.Append(chars[b % chars.Length]);
			return sb.ToString();
		}
	}
}
