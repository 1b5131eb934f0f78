using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	/// <summary>
	/// Класс обработки строк
	/// </summary>
	public class Parser
	{
		#region Members
        /// <summary>
        /// Флаг загрузки
        /// </summary>
        private static bool m_IsLoaded = false;
		/// <summary>
		/// DateTime Parse Strings collection from string.config
		/// </summary>
		private static StringCollection m_ConfigParseStringColl;
		/// <summary>
		/// DateTime Parse Strings from string.config
		/// </summary>
		private static string[] m_ConfigParseStrings;
		/// <summary>
		/// Default DateTime Parse Strings
		/// </summary>
		private static string[] m_DefaultParseStrings;
		/// <summary>
		/// DateTime http strings
		/// </summary>
		private static string[] m_HttpParseStrings;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		private Parser()
		{
		}

		/// <summary>
		/// Builds the three format lists used by the date parsers. The defaults are fixed; the
		/// config list comes from app settings.
		/// </summary>
		private static void LoadFromConfig()
		{
			//Конфигрурация загрузки строк из конфига
			m_ConfigParseStringColl = new StringCollection();
			// Reads keys Default_DateTime_Format0 to Default_DateTime_Format99. Null or empty
			// values are skipped, so the numbering may have gaps.
			for(int i=0; i<100; i++) {
				string frmt = AppConfiguration.AppSettings["Default_DateTime_Format"+i.ToString()];
				if(frmt!=null && frmt!="") {
					 m_ConfigParseStringColl.Add(frmt);
				}
			}
			// Copied to an array because ParseExact takes string[].
			m_ConfigParseStrings = new string[m_ConfigParseStringColl.Count];
			for(int i=0; i<m_ConfigParseStringColl.Count; i++) {
				m_ConfigParseStrings[i] = m_ConfigParseStringColl[i];
			}


			//Дефолтные строки обработки даты-времени
			m_DefaultParseStrings = new string[] {
													 "yyyy-MM-dd",
													 "yyyy-MM-dd HH:mm","yyyy-MM-dd HH:mm:ss","yyyy-MM-dd HH:mm:ss.fff",
													 "dd.MM.yyyy",
													 "dd.MM.yyyy HH:mm","dd.MM.yyyy HH:mm:ss","dd.MM.yyyy HH:mm:ss:fff",
													 "dd.MM.yyyy HH:mm:ss:fff",
													 "dd.MM.yy",
													 "dd.MM.yy HH:mm","dd.MM.yy HH:mm:ss","dd.MM.yy HH:mm:ss:fff",
													 "dd.MM.yy HH:mm:ss:fff",
													 "H:m","H:m:s","H:m:s:fff", "HH:mm","HH:mm:ss","HH:mm:ss:fff",
													 "HH:mm:ss.fff",
													 "d.M.yyyy H:m:s:f","d.M.yyyy H:m:s","d.M.yyyy H:m:s:f",
													 "d.M.yy H:m:s","d.M.yyyy H:m","d.M.yy H:m",
													 "d.M.yyyy","d.M.yy",
													 "G","g"
												 };
			m_HttpParseStrings = new string[] {
												  "r",
												  "ddd, dd MMM yyyy HH:mm:ss GMT",
												  "dddd, dd-MMM-yy HH:mm:ss GMT",
												  "ddd MMM d HH:mm:ss yyyy"
											  };
            // Set last, so if reading the config throws, the flag stays false and the next call
            // loads again.
            m_IsLoaded = true;			
		}
		#endregion

		#region Parse DateTime
		/// <summary>
		/// Method Try Parse String into DateTime
		/// </summary>
		/// <param name="s">source String</param>
		/// <param name="ex">Out Exception if Parse error</param>
		/// <param name="dt">Out DateTime ( if parse successfull )</param>
		/// <param name="log">Логировать в том числе и как ошибка формат неподходящей строки</param>
		public static bool ParseDateTime(string s, out Exception ex, ref DateTime dt, bool log)
		{
            if (!m_IsLoaded)
            {
                LoadFromConfig();
            }
            
			ex = null;
			Exception ex2=null;
			Exception ex3=null;
			//Пытаемся распарсить, перым основным способом
			if(m_DefaultParseStrings.Length>0) {
				try {
					dt = DateTime.ParseExact(s, m_DefaultParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				} catch(ThreadAbortException exc) {
					// Thread aborts are passed on instead of counting as a parse failure.
					throw exc;
				} catch(Exception exc) {
					ex3=exc;
				}
			}
			
			//Пытаемся распарсить с помощью конфигурационных строк
			if(m_ConfigParseStrings.Length>0) {
				try {
					dt = DateTime.ParseExact(s, m_ConfigParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				} catch(ThreadAbortException exc) {
					throw exc;
				} catch { }
			}

			//Пытаемся распарсить по ключам HTTP-протокола
			if(m_HttpParseStrings.Length>0) {
				try {
					dt = DateTime.ParseExact(s, m_HttpParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				} catch(ThreadAbortException exc) {
					throw exc;
				} catch { }
			}

			//Последний метод парсинга
			try {
				// Last resort. A null s fails every step and ends in false with ex set. dt changes
				// only on success.
				dt = DateTime.Parse(s);
				return true;
			} catch(ThreadAbortException exc) {
				throw exc;
			} catch(Exception exc) {
				ex2=exc;
			}

			// The log shows the exception from the built-in formats, while ex returns the one from
			// the final Parse.
			if(log) Log.Write("Could not transform object into DateTime 1 ('"+s+"'), config def cnt = "+m_ConfigParseStringColl.Count.ToString()+". "+ex3.ToString());
			ex = ex2;
			return false;
		}

        //---
        public static bool ParseDateTime(string s, out Exception ex, ref DateTime dt)
        {
            // Failures are logged by default.
            return ParseDateTime(s, out ex, ref dt, true);
        }

		/// <summary>
		/// Parse Http DateTime
		/// </summary>
		/// <param name="s">Date string</param>
		/// <param name="dt">DateTIme result</param>
		/// <returns>bool</returns>
		public static bool ParseDateTimeHttp(string s, ref DateTime dt)
		{
            if (!m_IsLoaded)
            {
                LoadFromConfig();
            }
			//Пытаемся распарсить по ключам HTTP-протокола
			if(m_HttpParseStrings!=null) {
				try {
					dt = DateTime.ParseExact(s, m_HttpParseStrings, null, DateTimeStyles.AllowWhiteSpaces);
					return true;
				} catch(ThreadAbortException exc) {
					throw exc;
				} catch { }
			}
			return false;
		}
		#endregion
	
		#region Parse Int
		/// <summary>
		/// Parse string into Integer
		/// </summary>
		/// <param name="s">Source String</param>
		/// <param name="ex">Out Exception if parse error</param>
		/// <param name="val">Out Value if parse success</param>
		/// <returns>Bool if parse seccess</returns>
		public static bool ParseInt(string s, out Exception ex, ref int val)
		{
			try {
				// Input out of range or with a nonzero fraction throws, and the exception is
				// returned in ex.
				val = Int32.Parse(s,NumberStyles.Any,null);
				ex = null;
				return true;
			} catch(Exception exc) {
				ex = exc;
			}
			return false;
		}
		//---
		public static bool ParseInt(string s, ref int val)
		{
			double v;
             // Goes through double and truncates toward zero: "12.9" gives 12 and "-3.7" gives -3.
             if(double.TryParse(s,NumberStyles.Any,null,out v)) {
                 val = (int)v;
                 return true;
             }
			return false;
		}
		#endregion

		#region Parse Double
		/// <summary>
		/// Parse string into Double
		/// </summary>
		/// <param name="s">Source String</param>
		/// <param name="val">Value</param>
		/// <returns>Bool if parse seccess</returns>
		public static bool ParseDouble(string s, ref double val)
		{
			// On failure TryParse sets val to 0, unlike the other parsers, which leave the ref
			// value unchanged.
			return double.TryParse(s,NumberStyles.Any,null,out val);
		}
		/// <summary>
		/// Parses a number written with a dot separator (as the XML writer writes it); throws when
		/// the text is not a number.
		/// </summary>
		public static double ParseDouble(string s)
		{
			return double.Parse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static decimal ParseDecimal(string s)
		{
			return decimal.Parse(s.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
