/*
 * Parses dates and numbers from strings using the current culture. Date format lists are built
 * lazily on first use: up to 100 patterns read from configuration, plus fixed general and HTTP
 * lists. ParseDateTime tries the general list, the configured list, the HTTP list and finally
 * DateTime.Parse, returning at the first success. ThreadAbortException is always rethrown, while
 * other parse errors are caught.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace ActivationLib.Objects
{
	internal class Parser
	{
		/// <summary>
		/// Set by LoadFromConfig; both date entry points check it so the lists are built once.
		/// </summary>
		static bool m_IsLoaded = false;

		private static StringCollection m_ConfigParseStringColl;
		private static string[] m_ConfigParseStrings;
		private static string[] m_DefaultParseStrings;
		private static string[] m_HttpParseStrings;

		private Parser()
		{
		}

		#region LoadFromConfig

		//Загрузка формата из конфига
		private static void LoadFromConfig()
		{
			//Реестр Формата
			m_ConfigParseStringColl = new StringCollection();

			//Добавляем за раз не больше 100 форматов из конфигурации
			for( int i=0; i<100; i++ )
			{
				// Keys are numbered 0 to 99 and every index is scanned, so gaps in the numbering
				// are allowed; missing or empty values are skipped.
				string format = Classes.AppConfiguration.AppSettings["Default_DateTime_Format" + i.ToString()];

				if( format != null && format != "" )
				{
					m_ConfigParseStringColl.Add( format );
				}
			}

			//Получили формат из конфигурации
			m_ConfigParseStrings = new string[m_ConfigParseStringColl.Count];
			// The collection is copied to an array because ParseExact takes a string array.
			for( int i=0; i<m_ConfigParseStringColl.Count; i++ )
			{
				m_ConfigParseStrings[i] = m_ConfigParseStringColl[i];
			}

			//Однотипные форматы дополняются новыми
			//DefaultParseStrings - однотипен основной
			m_DefaultParseStrings = new string[]
				{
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
					//---
					"H:m",
					"H:m:s",
					"H:m:s:fff",
					"HH:mm",
					"HH:mm:ss",
					"HH:mm:ss:fff",
					"HH:mm:ss.fff",
					//----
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

			//Http - однотипен ему
			m_HttpParseStrings = new string[]
				{
					"r",
					"ddd, dd MMM yyyy HH:mm:ss GMT",
					"dddd, dd-MMM-yy HH:mm:ss GMT",
					"ddd MMM d HH:mm:ss yyyy"
				};

			m_IsLoaded = true;
		}

		#endregion LoadFromConfig

		#region ParseDateTime

		/// <summary>
		/// On success dt gets the parsed value. On failure dt keeps what the caller passed in, ex
		/// carries the DateTime.Parse error and, when log is true, a message is written.
		/// </summary>
		public static bool ParseDateTime( string s, out Exception ex, ref DateTime dt, bool log )
		{
			if( !m_IsLoaded )
			{
				LoadFromConfig();
			}

			ex = null;
			Exception defaultEx = null;
			Exception configEx = null;

			//Пробуем дефолтный формат
			if( m_DefaultParseStrings.Length > 0 )
			{
				try
				{
					// AllowWhiteSpaces lets padded input still match the fixed patterns.
					dt = DateTime.ParseExact( s, m_DefaultParseStrings, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces );
					return true;
				}
				catch( System.Threading.ThreadAbortException threadEx )
				{
					throw threadEx;
				}
				catch( Exception x )
				{
					configEx = x;
				}
			}

			//Пробуем формат из конфигурации
			if( m_ConfigParseStrings.Length > 0 )
			{
				try
				{
					dt = DateTime.ParseExact( s, m_ConfigParseStrings, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces );
					return true;
				}
				catch( System.Threading.ThreadAbortException threadEx )
				{
					throw threadEx;
				}
				catch
				{
				}
			}

			//Пробуем формат из http
			if( m_HttpParseStrings.Length > 0 )
			{
				try
				{
					dt = DateTime.ParseExact( s, m_HttpParseStrings, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces );
					return true;
				}
				catch( System.Threading.ThreadAbortException threadEx )
				{
					throw threadEx;
				}
				catch
				{
				}
			}

			//Стандартный формат
			try
			{
				// The last attempt uses the culture's own parsing rules with no fixed pattern.
				dt = DateTime.Parse( s );
				return true;
			}
			catch( System.Threading.ThreadAbortException threadEx )
			{
				throw threadEx;
			}
			catch( Exception x )
			{
				defaultEx = x;
			}

			if( log == true )
			{
				ActivationLib.LogServer.Log.Write( "Could not transform object into DateTime 1 ('" + s + "'), config def cnt = " + m_ConfigParseStringColl.Count.ToString() + ". " + configEx.ToString() );
			}
			ex = defaultEx;

			return false;
		}

		public static bool ParseDateTime( string s, out Exception ex, ref DateTime dt )
		{
			// This overload always logs failures.
			return ParseDateTime(s, out ex, ref dt, true);
		}

		#endregion ParseDateTime

		#region ParseDateTimeHttp

		public static bool ParseDateTimeHttp( string s, ref DateTime dt )
		{
			if( !m_IsLoaded )
			{
				LoadFromConfig();
			}

			//Пробуем формат из http
			try
			{
				// Only the HTTP patterns are tried here; "r" is the RFC 1123 pattern.
				dt = DateTime.ParseExact( s, m_HttpParseStrings, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces );
				return true;
			}
			catch( System.Threading.ThreadAbortException threadEx )
			{
				throw threadEx;
			}
			catch{}
			return false;
		}

		#endregion ParseDateTimeHttp

		#region ParseInt

		public static bool ParseInt( string s, out Exception ex, ref int val )
		{
			bool result = false;

			try
			{
				// NumberStyles.Any also accepts currency symbols, thousands separators and
				// parentheses, and a fractional part only if it is zero. On failure ex holds the
				// exception and val is left untouched.
				val = int.Parse( s, System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture );
				ex = null;
				result = true;
			}
			catch(Exception x)
			{
				ex = x;
			}

			return result;
		}

		public static bool ParseInt( string s, ref int val )
		{
			double db = 0;

			// Unlike the other overload, this one goes through double and truncates toward zero,
			// so "3.9" gives 3 and "-2.7" gives -2.
			if( double.TryParse( s, System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out db ) )
			{
				val = (int)db;
				return true;
			}

			return false;
		}

		#endregion ParseInt

		#region ParseDouble

		public static bool ParseDouble( string s, ref double val )
		{
			// On failure TryParse sets val to zero.
			return double.TryParse( s, System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out val );
		}

		#endregion ParseDouble
	}
}
