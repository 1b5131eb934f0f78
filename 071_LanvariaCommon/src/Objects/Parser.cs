using System;

using System.Diagnostics;

using System.Globalization;
using System.Collections.Specialized;

namespace Lanvaria.Common.Objects
{
	/// <summary>
	/// Class for parsing data types from strings.
	/// </summary>
	public class Parser
	{
		private Parser() { }

		private static void LoadFromConfig()
		{
			// The config collection is always created empty, so the config format list has no
			// entries and that parse step is always skipped.
			m_ConfigParseStringColl = new StringCollection();
			m_ConfigParseStrings = new string[m_ConfigParseStringColl.Count];

			for (int i = 0; i < m_ConfigParseStringColl.Count; i++ )
			{
				m_ConfigParseStrings[i] = m_ConfigParseStringColl[i];
			}

			// Formats are tried in one ParseExact call that accepts the first format that matches,
			// so the order among them does not matter.
			m_DefaultParseStrings = new string[]{
				"yyyy-MM-dd",
				"yyyy-MM-dd HH:mm",
				"yyyy-MM-dd HH:mm:ss",
				"yyyy-MM-dd HH:mm:ss.fff",

				"dd.MM.yyyy",
				"dd.MM.yyyy HH:mm",
				"dd.MM.yyyy HH:mm:ss",
				"dd.MM.yyyy HH:mm:ss:fff",
				"dd.MM.yyyy HH:mm:ss:fff",

				"dd.MM.yy",
				"dd.MM.yy HH:mm",
				"dd.MM.yy HH:mm:ss",
				"dd.MM.yy HH:mm:ss:fff",
				"dd.MM.yy HH:mm:ss:fff",

				"H:m",
				"H:m:s",
				"H:m:s:fff",
				"HH:mm",
				"HH:mm:ss",
				"HH:mm:ss:fff",
				"HH:mm:ss.fff",

				"d.M.yyyy H:m:s:f",
				"d.M.yyyy H:m:s",
				"d.M.yyyy H:m:s:f",
				"d.M.yy H:m:s",
				"d.M.yyyy H:m",
				"d.M.yy H:m",
				"d.M.yyyy",
				"d.M.yy",
				"G",
				"g"
			};
			
			m_HttpParseStrings = new string[] {
				"r",
				"ddd, dd MMM yyyy HH:mm:ss GMT",
				"dddd, dd-MMM-yy HH:mm:ss GMT",
				"ddd MMM d HH:mm:ss yyyy"
			};

			m_IsLoaded = true;
		}

		// Try to parse date & time from string.
		// Return true on success.
		// Return false otherwise.
		public static bool ParseDateTime(string s, out Exception ex, ref DateTime dt, bool log)
		{
			// Loading is lazy and not locked, so concurrent first calls may each load; the result
			// is the same either way.
			if (!m_IsLoaded)
			{
				LoadFromConfig();
			}

			// Set null exception value
			ex = null;
			
			Exception cultureParseError = null;
			Exception exp = null;

			// parse against default formats
			if (m_DefaultParseStrings.Length > 0)
			{
				try
				{
					// A null string makes ParseExact throw, which sends parsing on to the later
					// steps.
					dt = System.DateTime.ParseExact(s, m_DefaultParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				}
				catch (System.Threading.ThreadAbortException te)
				{
					throw te;

				}
				catch (Exception e)
				{
					exp = e;
				}
			}
			
			// parse against config file supplied strings
			if (m_ConfigParseStrings.Length > 0)
			{
				try
				{
					dt = System.DateTime.ParseExact(s, m_ConfigParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				}
				catch (System.Threading.ThreadAbortException te)
				{
					throw te;
				}
				catch
				{
				}
			}
			
			// parse agains http formats
			if (m_HttpParseStrings.Length > 0)
			{
				try
				{
					dt = System.DateTime.ParseExact(s, m_HttpParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				}
				catch (System.Threading.ThreadAbortException te)
				{
					throw te;
				}
				catch
				{
				}
			}
			
			// parse agains current culture info
			try
			{
				// The last fallback uses the current culture, so the same string can parse
				// differently on other machines.
				dt = System.DateTime.Parse(s);
				return true;
			}
			catch (System.Threading.ThreadAbortException te)
			{
				throw te;
			}
			catch (Exception e) 
			{
				cultureParseError = e;
			}

			if (log)
			{
				// exp is set whenever this point is reached, since the default list is never empty
				// and every failed step before this is recorded.
				logger.TraceInformation("Could not transform object into DateTime 1 ('{0}'), config def cnt = {1}. {2}", s, m_ConfigParseStringColl.Count.ToString(), exp.ToString());
			}
			// On failure only the exception from the culture parse is returned.
			ex = cultureParseError;
			return false;
		}

		// Try to parse date & time from string.
		// Return true on success.
		// Return false otherwise.
		public static bool ParseDateTime(string s, out Exception ex, ref DateTime dt)
		{
			return ParseDateTime(s, out ex, ref dt, true);
		}


		// Try parse DateTime from string value according to HTTP specification.
		// HTTP date/time format:
		// <rfc>
		// RFC 822, updated by RFC 1123
		// Example date formats:
		//	Sun, 06 Nov 1994 08:49:37 GMT ; RFC 822, updated by RFC 1123
		//	Sunday, 06 - Nov - 94 08:49:37 GMT ; RFC 850, obsoleted by RFC 1036
		//	Sun Nov 6 08:49:37 1994 ; ANSI C's asctime() format 
		// </rfc>
		public static bool ParseDateTimeHttp(string s, ref DateTime dt)
		{
			if (!m_IsLoaded)
			{
				LoadFromConfig();
			}

			try
			{
				if (m_HttpParseStrings != null)
				{
					dt = DateTime.ParseExact(s, m_HttpParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				}
			}
			catch (System.Threading.ThreadAbortException te)
			{
				throw te;
			}
			catch{}

			return false;
		}

		// Parse integer & double values from string.
		public static bool ParseInt(string s, out Exception ex, ref int val)
		{
			try
			{
				// Unlike the overload below, a decimal fraction that is not zero or a value out of
				// range fails here, with the exception passed back.
				val = Int32.Parse(s, System.Globalization.NumberStyles.Any, null);
				ex = null;
				return true;
			}
			catch(Exception e)
			{
				ex = e;
			}

			return false;
		}

		public static bool ParseInt(string s, ref int val)
		{
			double tmp = 0.0;
			// The text is parsed as a double and truncated toward zero, so "3.9" gives 3, and
			// values outside the int range do not throw.
			if (double.TryParse(s, NumberStyles.Any, null, out tmp))
			{
				val = (int)tmp;
				return true;
			}
			return false;
		}

		public static bool ParseDouble(string s, ref double val)
		{
			// The current culture decides the decimal separator, because the provider is null.
			return double.TryParse(s, NumberStyles.Any, null, out val);
		}

		/// <summary>
		/// Reads a number written with either '.' or ',' as the decimal separator, whatever the
		/// current culture; throws FormatException on other text.
		/// </summary>
		public static double ParseDouble(string s)
		{
			return double.Parse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static decimal ParseDecimal(string s)
		{
			return decimal.Parse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static TraceSource logger = new TraceSource("log");

		private static bool m_IsLoaded = false;

		private static StringCollection m_ConfigParseStringColl = null;
		private static string[] m_ConfigParseStrings = null;
		private static string[] m_DefaultParseStrings = null;
		private static string[] m_HttpParseStrings = null;
	}
}
