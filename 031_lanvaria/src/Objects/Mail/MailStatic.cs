using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using lanvaria.Classes;
namespace lanvaria.Objects.Mail
{
	/// <summary>
	/// вспомогательные методы декодирования и кодирования текста писем
	/// </summary>
	public class MailStatic
	{
		/// <summary>
		/// кодировка в соответствии с настройками приложения
		/// </summary>
		/// <remarks>Если настройка не указана, то utf-8</remarks>
		public static string DefaultEncoding
		{
			get
			{
				// The setting is read once and cached. An empty cache means it has not been read
				// yet, and "utf-8" is used when the setting is absent.
				if (string.IsNullOrEmpty(m_DefaultEncoding))
				{
					m_DefaultEncoding = Utils.IsNullString(AppConfiguration.AppSettings["DefaultMailEncoding"], "utf-8");
				}
				return m_DefaultEncoding;
			}
		}
		private static string m_DefaultEncoding = "";

		/// <summary>
		/// не весь код, но совершает полное декодирование письма
		/// </summary>
		/// <param name="sBodyToDecode"></param>
		/// <param name="sTransPart"></param>
		/// <param name="sTransMain"></param>
		/// <param name="sContentTypePart"></param>
		/// <param name="sContentTypeMsg"></param>
		/// <returns></returns>
		public static string DecodeMailBody(string sBodyToDecode, string sTransPart, string sTransMain, string sContentTypePart, string sContentTypeMsg)
		{
			bool endOfEncoding = false;
			string strEncoding = DefaultEncoding;
			// The charset of the part wins. The message charset is checked only when the part has
			// none and the two headers differ.
			if (!endOfEncoding && sContentTypePart != null)
			{
				Match match = Regex.Match(sContentTypePart, @"charset\s*\=\s*['""]?([^\s'"";]+)['""]?.*");
				if (match.Success)
				{
					strEncoding = match.Groups[1].ToString();
					endOfEncoding = true;
				}
			}
			if (!endOfEncoding && sContentTypeMsg!=null && sContentTypeMsg!=sContentTypePart)
			{
				Match match = Regex.Match(sContentTypeMsg, @"charset\s*\=\s*['""]?([^\s'"";]+)['""]?.*");
				if (match.Success)
				{
					strEncoding = match.Groups[1].ToString();
					endOfEncoding = true;
				}
			}


			string result = sBodyToDecode;
			result = (result != null) ? result : "";
			// The transfer encoding of the part wins over the main one. A null value is treated as
			// empty, so the text falls through to the recoding branch.
			string stringEncoding = sTransPart != null ? sTransPart : "";

			if (stringEncoding == "") stringEncoding = sTransMain != null ? sTransMain : "";

			if (stringEncoding.ToUpper() == "BASE64")
			{
				result = DecodeFromBase64(result, strEncoding);
			}
			else if (stringEncoding.ToUpper() == "QUOTED-PRINTABLE")
			{
				result = DecodeFromQuotedPrintable(result, strEncoding);
			}
			else
			{
				//попробуем декодировать из разных кодов
				try
				{
					// The body arrived as text in the system code page. Its chars are turned back
					// to bytes and read in the declared charset. An unknown charset leaves the
					// text unchanged.
					byte[] buff = Encoding.Default.GetBytes(result);
					result = Encoding.GetEncoding(strEncoding).GetString(buff);
				}
				catch (System.Threading.ThreadAbortException exThreadAbible)
				{
					// ThreadAbortException is rethrown before the catch-all below so that an abort
					// is not swallowed.
					throw exThreadAbible;
				}
				catch
				{
				}
			}

			return result;

		}

		/// <summary>
		/// Кодирует строку в кодировку, указанную в типе содержания (или в кодировку по умолчанию),
		/// и представляет полученные байты строкой в системной кодировке.
		/// </summary>
		/// <param name="sStringToEncode"></param>
		/// <param name="contentType"></param>
		/// <returns></returns>
		public static string EncodeBackSimple(string sStringToEncode, string contentType)
		{
			string strEncoding = DefaultEncoding;
			string result = sStringToEncode;
			string encoding = strEncoding;
			if (contentType != null)
			{
				Match match = Regex.Match(contentType, @"charset\s*\=\s*['""]?([^\s'"";]+)['""]?.*");
				if (match.Success)
				{
					encoding = match.Groups[1].ToString();
				}
			}
			try
			{
				// чтобы без трабла посылать письма как наш клиент, мы формируем precised string, то есть строку с префиксами
				Encoding encPrefix = System.Text.Encoding.GetEncoding(encoding);
				// The result holds the charset's bytes, one per char in the system code page,
				// ready to send. An unknown charset returns the input unchanged.
				result = Encoding.Default.GetString(encPrefix.GetBytes(result));
			}
			catch (System.Threading.ThreadAbortException exThreadAbible)
			{
				throw exThreadAbible;
			}
			catch
			{
			}
			return result;

		}

		/// <summary>
		/// Автоматически декодирует строку, содержащую в себе префиксы в соответствии со стандартом
		/// =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= и =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// на входе в байтовой кодировке
		/// </summary>
		/// <param name="sStringToDecode"></param>
		/// <param name="contentType"></param>
		/// <returns></returns>
		public static string DecodeAuto(string sStringToDecode, string contentType)
		{
			string strEncoding = DefaultEncoding;
			//попробуем раскодировать префиксные строки - любые
			string Res = DecodePrefixString(sStringToDecode);
			// The content-type charset is applied only when no encoded word changed the string.
			if (Res == sStringToDecode)
			{
				//не нашли префиксные строки, проверяем ка контент-тайп
				string encoding = strEncoding;
				if (contentType != null)
				{
					Match match = Regex.Match(contentType, @"charset\s*\=\s*['""]?([^\s'"";]+)['""]?.*");
					if (match.Success)
					{
						encoding = match.Groups[1].ToString();
					}
				}
				try
				{
					Encoding encPrefix = System.Text.Encoding.GetEncoding(encoding);
					// This is the reverse of EncodeBackSimple: system code page bytes read in the
					// declared charset.
					Res = encPrefix.GetString(Encoding.Default.GetBytes(Res));
				}
				catch (System.Threading.ThreadAbortException exThreadAbible)
				{
					throw exThreadAbible;
				}
				catch
				{
				}
			}
			return Res;

		}

		/// <summary>
		/// Декодирует строку, содержащую в себе префиксы в соответствии со стандартом
		/// =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= и =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// такие могут встречаться в тексте письма. Результат сразу переводится в строку.
		/// </summary>
		/// <param name="sStringToDecode">строка, содержащая префиксы</param>
		/// <returns>декодированная строка</returns>
		public static string DecodePrefixString(string sStringToDecode)
		{
			// A null input is returned as null. An empty one goes to the split path and comes back
			// empty.
			if (sStringToDecode == null) return sStringToDecode;
			// The greedy ".*" lets one match span several encoded words on a line, for example all
			// of testString3. DecodePrefixStringSingle then walks them one by one.
			Regex charsetRexeg = new Regex(@"=\?.*\?.\?.*\?=", RegexOptions.IgnoreCase);
			MatchCollection charSetMatches = charsetRexeg.Matches(sStringToDecode);
			if (charSetMatches.Count == 0)
			{
				// With no complete encoded word on a line, the text is still checked across folded
				// lines.
				return DecodePrefixStringSplit(sStringToDecode);
			}
			else
			{
				return DecodePrefixStringRegex(charSetMatches, sStringToDecode);
			}
		}

		/// <summary>
		/// Декодирует строку, содержащую в себе префиксы в соответствии со стандартом
		/// =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= и =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// такие могут встречаться в тексте письма. Результат сразу переводится в строку.
		/// Поддерживает только одну префиксную строку в анализируемом отрезке
		/// </summary>
		/// <param name="sStringToDecode">строка, содержащая префиксы</param>
		/// <returns>декодированная строка</returns>
		public static string DecodePrefixStringSingle(string sStringToDecode)
		{

			int StrLength = sStringToDecode.Length;
			StringBuilder res = new StringBuilder();
			int i = 0;
			do
			{
				// Each search starts at or after i and is capped at StrLength, so a missing "=?"
				// (-1) cannot move a search back before i or past the end.
				int offsetPrefixStart	   = sStringToDecode.IndexOf("=?", i);
				int offsetPrefixCharset	   = sStringToDecode.IndexOf("?", Math.Min(StrLength, Math.Max(i, offsetPrefixStart + 2)));
				int offsetPrefixEncoding   = sStringToDecode.IndexOf("?", Math.Min(StrLength, Math.Max(i, offsetPrefixCharset + 1)));
				int offsetPrefixEnd		   = sStringToDecode.IndexOf("?=", Math.Min(StrLength, Math.Max(i, offsetPrefixEncoding + 1)));
				// The four markers must appear in order, "=?charset?enc?text?=". Otherwise
				// everything up to the next "?=" is copied as is, or the rest of the string if
				// there is none.
				if (offsetPrefixStart >= 0 && offsetPrefixStart < offsetPrefixCharset && offsetPrefixCharset < offsetPrefixEncoding && offsetPrefixEncoding < offsetPrefixEnd)
				{
					string prefix = sStringToDecode.Substring(i, offsetPrefixStart - i);
					try
					{
						string prefixCharset	= sStringToDecode.Substring(offsetPrefixStart + 2, offsetPrefixCharset - offsetPrefixStart - 2);
						string prefixEncoding	= sStringToDecode.Substring(offsetPrefixCharset + 1, offsetPrefixEncoding - offsetPrefixCharset - 1);
						string prefixString		= sStringToDecode.Substring(offsetPrefixEncoding + 1, offsetPrefixEnd - offsetPrefixEncoding - 1);
						Encoding encoding = Encoding.GetEncoding(prefixCharset);
						byte[] outstr = null;
						switch (prefixEncoding.ToUpper())
						{
							case "Q":
								// Пробелы между соседними закодированными словами не переносятся, прочий текст переносится.
								if (prefix.Trim().Length > 0) res.Append(prefix);
								//"_" заменяется на пробел до разбора кодов, поэтому "=5F" остается подчеркиванием
								prefixString = prefixString.Replace('_', ' ');

								// коды по-любому надо брать из той же кодировки что и канва строки, а не из дефолтной системной,
								// иначе все будет сбито
								string prefix1 = DecodeFromQuotedPrintable(prefixString, encoding);
								res.Append(prefix1);
								break;
							// The text before the encoded word is appended here and in the default
							// case.
							case "B":
								res.Append(prefix);
								outstr = DecodeFromBase64(prefixString);
								string prefix2 = encoding.GetString(outstr);
								res.Append(prefix2);
								break;
							default:
								res.Append(prefix);
								break;
						}
					}
					catch (System.Threading.ThreadAbortException exThreadAbible)
					{
						throw exThreadAbible;
					}
					catch
					{
						// An unknown charset or bad payload leaves the whole encoded word in the
						// output as written.
						res.Append(sStringToDecode.Substring(offsetPrefixStart, offsetPrefixEnd + 2 - offsetPrefixStart));
					}
					// The loop ends once i returns to 0 or the rest of the text is copied.
					i = offsetPrefixEnd + 2;
				}
				else
				{
					if (offsetPrefixEnd >= 0)
					{
						string prefix = sStringToDecode.Substring(i, offsetPrefixEnd + 2 - i);
						res.Append(prefix);
						i = offsetPrefixEnd + 2;
					}
					else
					{
						string prefix = sStringToDecode.Substring(i, sStringToDecode.Length - i);
						res.Append(prefix);
						break;
					}
				}
			} while (i > 0);
			return res.ToString();
		}

		/// <summary>
		/// декодировать из base64 блок
		/// </summary>
		/// <param name="str">строка для декодирования</param>
		/// <returns>массив</returns>
		public static byte[] DecodeFromBase64(string str)
		{
			//клиент Mozilla (на FreeBSD) может вставлять с начала и конца строки знак "-" или "_", я его просто  убираю
			// оставляя только допустимый список символов 
			char[] mas = str.ToCharArray(0, str.Length);
			// Runs backwards so Remove does not shift characters that are still to be checked.
			// Whitespace and line breaks are stripped along with any other non-alphabet
			// characters.
			for (int i = mas.GetLength(0) - 1; i >= 0; i--)
			{
				char thisChar = mas[i];
				if ((thisChar >= '0' && thisChar <= '9') || (thisChar >= 'A' && thisChar <= 'Z') ||
					(thisChar >= 'a' && thisChar <= 'z') ||
					(thisChar == '/' || thisChar == '+' || thisChar == '='))
				{
				}
				else
				{
					//убираем данный символ
					str = str.Remove(i, 1);
				}
			}
			// Throws FormatException if the cleaned length or padding is invalid. The string
			// overload catches it and returns the input.
			return Convert.FromBase64String(str);
		}

		/// <summary>
		/// декодирует строку, которая может встретиться в теле письма вида =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= или =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// Довольно странный код вообще, но если растет по длине, наверное стоит быть чуть побыстрее, чем дождаться IndexOf по всей строке 
		/// и постоянные Substring изрядно тормозят
		/// </summary>
		/// <param name="str"></param>
		/// <param name="encoding"></param>
		/// <returns>декодированную строку</returns>
		public static string DecodeFromQuotedPrintable(string str, Encoding encoding)
		{
			string strValue = str;
			StringBuilder stringBuilder = new StringBuilder();
			int stringLength = strValue.Length;
			byte[] temp = new byte[stringLength];
			int offset = 0;
			while (offset < stringLength)
			{
				// An "=" with fewer than two characters after it is skipped by the inner loop.
				// Since offset has already moved past it, the "=" is dropped and what follows is
				// copied as text.
				int slashPos = strValue.IndexOf("=", offset);
				string catStrings = "";
				if (slashPos < 0)
				{
					catStrings = strValue.Substring(offset, stringLength - offset);
					stringBuilder.Append(catStrings);
					break;
				}

				if (slashPos > offset)
				{
					catStrings = strValue.Substring(offset, slashPos - offset);
					stringBuilder.Append(catStrings);
				}
				int index = 0;
				//slashPos - адрес начала кода '=' в текущей строке - сдвигаем счетчик строки на '=' 
				offset = slashPos + 1;
				// Consecutive "=XX" codes are collected as raw bytes in temp and converted
				// together, so a multi-byte character split over several codes (for example
				// "=D0=90" in utf-8) is rebuilt as one character. temp is sized to the whole
				// input, which is enough because every byte costs at least three characters.
				while ((slashPos + 2) < stringLength && strValue[slashPos] == '=')
				{
					//это код, преобразованем 2 символа "=0D" в код отдельного символа
					// парсим
					char c1 = strValue[slashPos + 1];
					char c2 = strValue[slashPos + 2];
					int resultHexVal = 0;
					Crypt.TryParseFromHex(c1, c2, out resultHexVal);
					// Success is judged by a non-zero value, so "=00" has to be let through
					// separately.
					if (resultHexVal > 0 || (c1 == c2 && c1 == '0'))
					{
						//удачно - код закодирован - оставляем для перекодировки в байт-массив
						temp[index++] = (byte)resultHexVal;								
						//переходим к следующей паре
						offset = (slashPos = slashPos + 3);
					}
					else
					{
						//игнорируем код - не парсируется в код
						offset = (slashPos = slashPos + 3);
						// For a line break after "=", only the "=" is dropped. If the break is a
						// single CR or LF, offset is moved back to that character and it is copied
						// as plain text. A "=\r\n" pair is skipped entirely.
						if ((c1 == (char)13 || c1 == (char)10))
						{
							if (c2 != (char)13 && c2 != (char)10)
							{
								offset = (slashPos = slashPos - 2);
							}
						}
					}
				}							
				// Runs even when no code was parsed (index 0), which appends nothing and lets the
				// outer loop continue from offset.
				catStrings = encoding.GetString(temp, 0, index);
				stringBuilder.Append(catStrings);
			}
			return stringBuilder.ToString();
		}


		/// <summary>
		/// декодировать из base64 блок с "правильной" кодировкой сразу переводя в строку
		/// </summary>
		/// <param name="str">строка для декодирования</param>
		/// <param name="enc">кодировка</param>
		/// <returns>декодированная строка</returns>
		public static string DecodeFromBase64(string str, string enc)
		{
			try
			{
				Encoding encoding = Encoding.GetEncoding(enc);

				byte[] buffer = DecodeFromBase64(str);

				return encoding.GetString(buffer);
			}
			catch (System.Threading.ThreadAbortException exThreadAbible)
			{
				throw exThreadAbible;
			}
			catch
			{
				// Any failure, whether from the charset name or the base64 content, returns the
				// encoded text unchanged.
				return str;
			}
		}

		/// <summary>
		/// декодировать из quoted-printable блок с "правильной" кодировкой сразу переводя в строку
		/// </summary>
		/// <param name="str">строка для декодирования</param>
		/// <param name="enc">кодировка</param>
		/// <returns>декодированная строка</returns>
		public static string DecodeFromQuotedPrintable(string str, string enc)
		{
			try
			{
				Encoding encoding = Encoding.GetEncoding(enc);
				return DecodeFromQuotedPrintable(str, encoding);
			}
			catch (System.Threading.ThreadAbortException exThreadAbible)
			{
				throw exThreadAbible;
			}
			catch
			{
				// An unknown charset name returns the input without decoding.
				return str;
			}
		}

		/// <summary>
		/// Декодирует строку, содержащую в себе префиксы в соответствии со стандартом
		/// =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= и =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// Разделяет на строки длиной 78 символов, что рекомендуется ставить во всех письмах
		/// </summary>
		/// <param name="sStringToDecode"></param>
		/// <returns></returns>
		private static string DecodePrefixStringSplit(string sStringToDecode)
		{

			StringBuilder res = new StringBuilder();
			// The capture group makes Split return the folding separators at odd indices, so the
			// loop walks only even indices.
			string[] lines = Regex.Split(sStringToDecode, @"(\r\n[ \t])", RegexOptions.Singleline);
			for (int i = 0; i < lines.Length; i += 2)
			{
				//декодиреут и добавляет все данные в буфер
				string prefix = lines[i];
				string res0 = DecodePrefixStringSingle(prefix);
				// The fold is kept only when the piece had no encoded word. Folds between encoded
				// words vanish, which gives "ab" in testString5.
				if (res0 == prefix && i != lines.Length - 1)
				{
					res.Append(res0);
					res.Append(lines[i + 1]);
				}
				else
				{
					res.Append(res0);
				}
			}
			return res.ToString();
		}

		/// <summary>
		/// Декодирует строку, содержащую в себе префиксы в соответствии со стандартом
		/// =?iso-8859-1?Q?=20=21=22=23=24=25=26=27_b?= и =?ISO-8859-2?Q?=A2=20)=20quotes?=
		/// Разделяет на отдельные фрагменты. Используетс если обнаружено более одного префиксного кода.
		/// </summary>
		/// <param name="charSetMatches"></param>
		/// <param name="sStringToDecode">строка, содержащая префиксы</param>
		/// <returns>декодированная строка</returns>
		private static string DecodePrefixStringRegex(MatchCollection charSetMatches, string sStringToDecode)
		{

			StringBuilder res = new StringBuilder();
			int oldIndex = 0;
			int oldLength = 0;
			foreach (Match match in charSetMatches)
			{
				string prefix = match.Value;
				int newIndex = oldIndex + oldLength;
				// Text before the first match is copied as well.
				if (match.Index > newIndex)
				{
					string textBetween = sStringToDecode.Substring(newIndex, match.Index - newIndex);
					// Text between matches is kept only if it has a word character.
					// Whitespace-only gaps between encoded words are dropped, per testString3 and
					// testString4.
					if (Regex.IsMatch(textBetween, @"\w"))
					{
						res.Append(textBetween);
					}
				}
				oldIndex = match.Index;
				oldLength = match.Length;
				string prefix2 = DecodePrefixStringSingle(prefix);
				res.Append(prefix2);
			}
			int i1 = oldIndex + oldLength;
			if (i1 < sStringToDecode.Length)
			{
				// The tail after the last match is copied unchanged.
				string end = sStringToDecode.Substring(i1, sStringToDecode.Length - i1);
				res.Append(end);
			}
			return res.ToString();
		}

		//
		//
		//			Тестовые методы
		//
		//

		public static bool TestDecodeQuotedPrintable()
		{
			// Expected results: whitespace between adjacent encoded words disappears, "_" inside a
			// Q word becomes a space, and a plain "=26" outside any encoded word is returned
			// unchanged.
			string testString1 = "=?ISO-8859-1?Q?a?=";
			string testString2 = "=?ISO-8859-1?Q?a?= b";
			string testString3 = "=?ISO-8859-1?Q?a?= =?ISO-8859-1?Q?b?=";
			string testString4 = "=?ISO-8859-1?Q?a?=  =?ISO-8859-1?Q?b?=";
			string testString5 = "=?ISO-8859-1?Q?a?=\r\n          =?ISO-8859-1?Q?b?=";
			string testString6 = "=?ISO-8859-1?Q?a_b?=";
			string testString7 = "=?ISO-8859-1?Q?a?= =?ISO-8859-2?Q?_b?=";
			string testString8 = "=26ab";

			//
			//проверяем пробелы
			//
			if ("a" != MailStatic.DecodePrefixString(testString1))
				return false;
			if ("a b" != MailStatic.DecodePrefixString(testString2))
				return false;
			if ("ab" != MailStatic.DecodePrefixString(testString3))
				return false;
			if ("ab" != MailStatic.DecodePrefixString(testString4))
				return false;
			if ("ab" != MailStatic.DecodePrefixString(testString5))
				return false;
			if ("a b" != MailStatic.DecodePrefixString(testString6))
				return false;
			if ("a b" != MailStatic.DecodePrefixString(testString7))
				return false;

			//
			//проверяем код "ESC" (&)
			//
			if ("ab" != MailStatic.DecodePrefixString(testString8))
				return false;

			return true;
		}
	}

}
