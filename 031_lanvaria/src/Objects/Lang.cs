/*
 * Loads localized texts from XML language files into one shared table and answers lookups by
 * dotted lowercase key. On first use, Get calls Load, which reads the "Language" setting and calls
 * Reload. Reload maps the code to an ELanguage and picks a file, falling back to English and then
 * Russian names. ReloadFromFile decodes that file, decrypting it if needed, stores its header
 * attributes as pseudo-keys and walks the nested node and item elements through ReadNode and
 * ReadItem. LoadFiltered uses the same parser to fill a separate table limited to key prefixes.
 * m_Lock serializes loading, clearing and replacing, while lookups read the table directly.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Collections;
using lanvaria.Classes;

namespace lanvaria.Objects
{
/// <summary>
/// Класс, предназначенный для работы с языковыми файлами
/// </summary>
public class Lang
{
	#region declarations
	/// <summary>
	/// The numeric values match the digit codes GetLanguageByCode accepts, "1" to "5". Custom
	/// covers any other non-empty code, and its file name is built from the code itself.
	/// </summary>
	public enum ELanguage
	{
		Undefined = 0,
		Rus = 1,
		Eng = 2,
		Cz = 3,
		Ua = 4,
		Pl = 5,
		Custom = 100
	}
	/// <summary>
	/// Reload counts Exception as a successful load as well; only FileNotFound makes it return
	/// false.
	/// </summary>
	public enum ELoadResult
	{
		Success = 1,
		Exception = 2,
		FileNotFound = 3
	}
	private static ELanguage m_CurrentLanguage = ELanguage.Rus;
	/// <summary>
	/// Holds the code passed to the last Reload that found a file; a Reload that finds no file
	/// leaves it unchanged.
	/// </summary>
	private static string m_CurrentLanguageCode = "";
	/// <summary>
	/// Environment.TickCount at the last file load, cast to uint, so a negative tick reads as a
	/// large value; Reload(slang, data) does not update it.
	/// </summary>
	private static uint m_LoadedTick = 0;

	// основная токовая хешлизта
	// в ней храняться все языки под ключами-номерами
	private static Hashtable m_CurrentText = Hashtable.Synchronized(new Hashtable());

	// список текущих ключей, не найденных в языковом файле
	private static Hashtable m_CurrentAbsents = Hashtable.Synchronized(new Hashtable());

	/// <summary>
	/// Set by ReloadFromFile or from the languagefileiscrypted pseudo-key; while it is true,
	/// ReadItem does not log item values.
	/// </summary>
	private static bool m_IsCryptedFile = false;
	private static string m_OwnerCompany = "";
	/// <summary>
	/// Get calls Load while this is false. Clear sets it to true, so later lookups return defaults
	/// instead of loading a file.
	/// </summary>
	private static bool m_IsLoaded = false;

	/// <summary>
	/// Serializes Reload, Load and Clear. Load calls Reload while holding it, which works because
	/// Monitor locks are reentrant.
	/// </summary>
	private static object m_Lock = new Object();
	#endregion

	#region constructor
	private Lang()
	{
	}
	#endregion

	#region properties
	/// <summary>
	/// Получить текущий языковый файл
	/// </summary>
	public static ELanguage CurrentLanguage
	{ get { return m_CurrentLanguage; } }

	public static string CurrentLanguageCode
	{ get { return m_CurrentLanguageCode; } }

	/// <summary>
	/// Returns the GetFileMD5 result that ReloadFromFile stored under language_md5, or null when no
	/// file has been loaded.
	/// </summary>
	public static string GetCurrentHashcode
	{ get { return m_CurrentText["language_md5"] as string; } }

	public static uint LoadedTick
	{ get { return m_LoadedTick; } }

	public static bool IsCryptedFile
	{ get { return m_IsCryptedFile; } }
	
	public static string OwnerCompany
	{ get { return m_OwnerCompany; } }
	#endregion

	#region public methods
	/// <summary>
	/// Returns the live table, so its contents change with every reload.
	/// </summary>
	public static Hashtable GetCurrentData()
	{ return m_CurrentText; }
	
	/// <summary>
	/// Returns a shallow snapshot that survives later reloads and can be passed back to
	/// Reload(slang, data).
	/// </summary>
	public static Hashtable GetCurrentDataCloned()
	{ return m_CurrentText.Clone() as Hashtable; }

	private static ELanguage GetLanguageByCode(string slang)
	{
		ELanguage lang = ELanguage.Undefined;

		if(slang == null || slang == string.Empty)
		{
			slang = "rus";
			lang = ELanguage.Rus;
		}
		else
		{
			// Matching ignores case: "EN" becomes "en" and maps to Eng, "3" maps to Cz, and an
			// unknown code such as "de" yields Custom. Null or empty input yields Rus before this
			// switch.
			switch(slang.ToLower())
			{
				case "1":
				case "rus":
				case "ru":
				case "":
					lang = ELanguage.Rus;
					break;
				case "2":
				case "eng":
				case "en":
					lang = ELanguage.Eng;
					break;
				case "3":
				case "chz":
				case "cz":
					lang = ELanguage.Cz;
					break;
				case "4":
				case "ukr":
				case "ua":
					lang = ELanguage.Ua;
					break;
				case "5":
				case "pol":
				case "pl":
					lang = ELanguage.Pl;
					break;
				default:
					lang = ELanguage.Custom;
					break;
			}
		}

		return lang;
	}
	/// <summary>
	/// Очистить загруженные тексты
	/// </summary>
	public static void Clear()
	{
		// Resets to Russian with an empty table and marks the texts as loaded.
		lock(m_Lock)
		{
			m_IsLoaded = true;
			m_IsCryptedFile = false;
			m_OwnerCompany = "";
			ELanguage lang = ELanguage.Rus;

			m_CurrentLanguage = lang;
			m_CurrentLanguageCode = "rus";

			lock(m_CurrentText.SyncRoot)
			{
				m_CurrentText.Clear();
				m_CurrentAbsents.Clear();
			}
		}
	}

	public static bool Reload(string slang)
	{
		lock(m_Lock)
		{
			m_IsLoaded = false;
			// определить тип языка по имени
			ELanguage lang = GetLanguageByCode(slang);

			// формирование имени языкового файла
			string  filepath = "";
			// For a Custom code the file name uses the code as given, e.g. "de" gives Langde.xml
			// in the startup directory; other languages use the enum name, e.g. LangEng.xml.
			if(lang == ELanguage.Custom)
			{
				filepath = Path.Combine(LanvariaApp.StartupDirectory, "Lang" + slang.ToString() + ".xml");
			}
			else
			{
				filepath = Path.Combine(LanvariaApp.StartupDirectory, "Lang" + lang.ToString() + ".xml");
			}

			// если файл не найден - загружается LangEn.xml
			if(!File.Exists(filepath) && lang != ELanguage.Rus)
			{
				// A non-Russian language without its own file tries English file names first. Rus
				// skips this step and goes straight to the Russian names below.
				filepath = Path.Combine(LanvariaApp.StartupDirectory, "Lang" + ELanguage.Eng.ToString() + ".xml");
				if(!File.Exists(filepath))
					filepath = Path.Combine(LanvariaApp.StartupDirectory, "LangEn.xml");

				if(!File.Exists(filepath))
					filepath = Path.Combine(LanvariaApp.StartupDirectory, "LangEng.xml");
			}

			if(!File.Exists(filepath))
			{
				// Any file still missing falls back to Russian names. If none of them exist,
				// ReloadFromFile returns FileNotFound and the previous texts stay in place.
				filepath = Path.Combine(LanvariaApp.StartupDirectory, "Lang" + ELanguage.Rus.ToString() + ".xml");
				if(!File.Exists(filepath))
					filepath = Path.Combine(LanvariaApp.StartupDirectory, "LangRu.xml");

				if(!File.Exists(filepath))
					filepath = Path.Combine(LanvariaApp.StartupDirectory, "LangRus.xml");
			}

			ELoadResult result = ReloadFromFile(lang, slang, filepath);

			// Exception also counts as success, so the code is recorded even when the file was too
			// short or failed to parse.
			bool res = (result == Lang.ELoadResult.Success || result == Lang.ELoadResult.Exception);
			if(res)
				m_CurrentLanguageCode = slang;

			// Set even when no file was found, so Get does not call Load again on every lookup.
			m_IsLoaded = true;

			return res;
		}
	}

	/// <summary>
	/// Replaces the table with the supplied entries instead of reading a file, for example with a
	/// GetCurrentDataCloned snapshot. The crypted flag and owner come from the pseudo-keys
	/// ReloadFromFile stores. Always returns true.
	/// </summary>
	public static bool Reload(string slang, Hashtable data)
	{
		lock(m_Lock)
		{
			m_IsLoaded = false;
			// определить тип языка по имени
			ELanguage lang = GetLanguageByCode(slang);

			lock(m_CurrentText.SyncRoot)
			{
				m_CurrentText.Clear();
				m_CurrentAbsents.Clear();

				foreach(DictionaryEntry entry in data)
					m_CurrentText[entry.Key] = entry.Value;
			}

			m_CurrentLanguage = lang;
			m_CurrentLanguageCode = slang;

			// Only a stored value equal to the string "1" marks the texts as crypted.
			object oCrypted = m_CurrentText["languagefileiscrypted"];
			if(oCrypted == null)
				m_IsCryptedFile = false;
			else
				m_IsCryptedFile = oCrypted.Equals("1");

			string  owner = m_CurrentText["languageownercompany"] as string;
			if(owner == null) owner = "";
			m_OwnerCompany = owner;

			string  sver = m_CurrentText["version"] as string;
			if(sver == null) sver = "";
			string  slanguageindex = m_CurrentText["lang"] as string;
			if(slanguageindex == null) slanguageindex = "";
			string  slanguagename = m_CurrentText["language"] as string;
			if(slanguagename == null) slanguagename = "";

			string  hdrlog = "Version: {0}. LanguageIndex: {1}. LanguageName: {2}. Owner: {3}";
			lanvaria.LogServer.CommonLog.Write("lang", string.Format(hdrlog, sver, slanguageindex, slanguagename, owner));
			lanvaria.LogServer.CommonLog.Write("lang", "TOTAL LOADED " + m_CurrentText.Count.ToString() + " ITEMS");

			m_IsLoaded = true;

			return true;
		}
	}

	/// <summary>
	/// Writes an encrypted copy of the loaded language file next to it. This happens only when
	/// AutoCryptLanguage is "1" and both owner and language code are non-empty; returns true once
	/// the copy is written.
	/// </summary>
	private static bool CreateCrypted(string filepath, string slang, string owner, byte[] bytes)
	{
		if(AppConfiguration.AppSettings["AutoCryptLanguage"] != "1")
			return false;

		if(owner == "")
		{
			lanvaria.LogServer.Log.Write("Lang owner undefined");
			return false;
		}

		if(slang == "")
		{
			lanvaria.LogServer.Log.Write("Lang prefix undefined");
			return false;
		}

		FileStream st = null;
		try
		{
			string  path = System.IO.Path.GetDirectoryName(filepath);
			string  filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
			string  extension = System.IO.Path.GetExtension(filepath);
			
			// For example, LangEng.xml gives LangEng_crypt.xml in the same directory; an existing
			// file of that name is overwritten.
			string  crypted = System.IO.Path.Combine(path, filename + "_crypt" + extension);
			lanvaria.LogServer.CommonLog.Write("lang", "CREATING CRYPTED EXAMPLE " + System.IO.Path.GetFileName(crypted));

			st = new FileStream(crypted, System.IO.FileMode.Create, System.IO.FileAccess.Write);

			// Layout that ReloadFromFile reads back: a 20-byte header whose first two bytes mark
			// the file and whose offset 6 holds the text length as an Int32, followed by the
			// encrypted text from offset 20.
			byte[] head = new byte[20];
			head[0] = 0x1F;
			head[1] = 0x75;

			string  smsg = System.Text.Encoding.Default.GetString(bytes);

			// The length is counted in characters of the text, and DecryptBFAnsi receives it back
			// as its length argument.
			byte[] lenbytes = System.BitConverter.GetBytes(smsg.Length);
			System.Array.Copy(lenbytes, 0, head, 6, lenbytes.Length);

			st.Write(head, 0, head.Length);

			// The key is the lowercase language code, so the copy can only be read back by loading
			// it under the same code.
			string  scrypt = Crypt.EncryptBFAnsi(smsg, slang.ToLower());
			byte[] cryptbytes = System.Text.Encoding.Default.GetBytes(scrypt);

			st.Write(cryptbytes, 0, cryptbytes.Length);
			
			st.Close();

			lanvaria.LogServer.CommonLog.Write("lang", "DONE");

			return true;
		}
		catch(Exception e)
		{
			lanvaria.LogServer.CommonLog.Write("lang", "ERROR");
			lanvaria.LogServer.Log.Write("Error occured while creating crypted language file. " + e.ToString());
			return false;
		}
		finally
		{
			if(st != null) st.Close();
		}
	}

	/// <summary>
	/// Перезагрузить языковый файл
	/// </summary>
	/// <param name="lang">Язык\</param>
	private static ELoadResult ReloadFromFile(ELanguage lang, string slang, string filepath)
	{
		// Returns FileNotFound when the path does not exist, Exception for a file under 10 bytes
		// or any failure, and Success otherwise.
		if(File.Exists(filepath))
		{
			string  md5hash = lanvaria.Objects.FileOperator.GetFileMD5(filepath);
			// прооверка на шифрованность
			m_IsCryptedFile = false;

			XmlTextReader reader = null;
			byte[] bytes = null;

			try
			{
				using(FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
				{
					bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);
				}

				// A file this short is rejected before the table is touched, so the old texts
				// stay.
				if(bytes.Length < 10)
					return ELoadResult.Exception;

				// A file that starts with the two bytes CreateCrypted writes is decrypted first:
				// the Int32 at offset 6 gives the text length, and the bytes from offset 20 are
				// decrypted with the lowercase language code.
				if(bytes[0] == 0x1F && bytes[1] == 0x75)
				{// заголовок зашифрованного файла
					BitConverter.ToInt32(bytes, 2);
					int len = BitConverter.ToInt32(bytes, 6);

					byte[] newb = new byte[bytes.Length - 20];
					System.Array.Copy(bytes, 20, newb, 0, newb.Length);
					string  scrypted = System.Text.Encoding.Default.GetString(newb);

					string  sdecrypted = Crypt.DecryptBFAnsi(scrypted, slang.ToLower(), len);

					bytes = System.Text.Encoding.Default.GetBytes(sdecrypted);

					m_IsCryptedFile = true;
				}

				MemoryStream st = new MemoryStream(bytes);
				reader = new XmlTextReader(st);

				// The table is cleared and refilled under its SyncRoot, which keeps other writers
				// out. From here on the old texts are gone, even if parsing then fails.
				lock(m_CurrentText.SyncRoot)
				{
					m_CurrentLanguage = lang;
					m_LoadedTick = (uint)Environment.TickCount;

					m_CurrentText.Clear();
					m_CurrentAbsents.Clear();

					// установить настройки 
					reader.WhitespaceHandling = WhitespaceHandling.None;

					// читаем начальный узел
					reader.Read();

					bool languagefound = false;	// найден ли начальный элемент файла

					// Scans top-level elements until the first node or item. The languagefile
					// attributes become pseudo-keys, which GetCurrentHashcode and Reload(slang,
					// data) read; other elements are stepped over.
					while(!reader.EOF)
					{
						// поиск начального узла
						while(!reader.EOF && reader.NodeType != XmlNodeType.Element)
							reader.Read();

						// конец
						if(reader.EOF)
							break;

						// обработка начального узла, если найден
						switch(reader.Name.ToLower())
						{
							// конец начала языкового файла. найден первый необходимый узел
							case "languagefile":

								// читаем аттрибуты 
								string  attrver = reader.GetAttribute("version");
								string  attrlang = reader.GetAttribute("lang");
								string  attrlangname = reader.GetAttribute("language");
								string  attrowner = reader.GetAttribute("owner");
								if(attrowner == null) attrowner = "";
								m_OwnerCompany = attrowner;

								m_CurrentText["version"] = attrver;
								m_CurrentText["lang"] = attrlang;
								m_CurrentText["language"] = attrlangname;
								m_CurrentText["languageownercompany"] = attrowner;
								m_CurrentText["languagefileiscrypted"] = m_IsCryptedFile?"1":"0";
								m_CurrentText["language_md5"] = md5hash;

								lanvaria.LogServer.CommonLog.Write("lang", "");
								lanvaria.LogServer.CommonLog.Write("lang", string.Format("Loading {0} from {1}", lang, filepath));

								string  hdrlog = "Version: {0}. LanguageIndex: {1}. LanguageName: {2}. Owner: {3}";
								lanvaria.LogServer.CommonLog.Write("lang", string.Format(hdrlog, attrver, attrlang, attrlangname, attrowner));

								// At this point, bytes holds the decoded XML text, whether or not
								// the source file was encrypted.
								CreateCrypted(filepath, slang, attrowner, bytes);

								reader.Read();

								break;

							// The reader stays on this element so that ReadNode starts with it.
							case "node":
							case "item":
								languagefound = true;	
								break;
							default:
								reader.Read();

								break;
						}

						// после завершения чтения начальной информации цикл прекращается
						if(languagefound) break;
					}

					lanvaria.LogServer.CommonLog.Write("lang", "LANGUAGE HASH READING");
					// Walks the rest of the document with skipMode 0, so every item is stored.
					ReadNode(reader, "", m_CurrentText, true, 0, null);
					
					lanvaria.LogServer.CommonLog.Write("lang", "TOTAL READ " + m_CurrentText.Count.ToString() + " ITEMS");
				}

				return ELoadResult.Success;
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				lanvaria.LogServer.CommonLog.Write("lang", "EXCEPTION ON READING. " + e.ToString());
				lanvaria.LogServer.CommonLog.Write("lang", string.Format("bytes.len: {0}. crypted: {1}. bytes: {2}", bytes == null ? 0 : bytes.Length, m_IsCryptedFile, bytes == null ? "" : System.Text.Encoding.Default.GetString(bytes)));

				return ELoadResult.Exception;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}

		return ELoadResult.FileNotFound;
	}

	/// <summary>
	/// Создать отфильтрованную по префиксному списку хештаблицу
	/// </summary>
	/// <param name="slang">Язык чтения файла</param>
	/// <param name="filepath">Имя файла загрузки</param>
	/// <param name="filterPrefix">Список префиксов для включения</param>
	/// <returns>Загруженная хештаблица или null при неудаче</returns>
	public static Hashtable LoadFiltered(string  slang, string filepath, string[] filterPrefix)
	{
		// Parses into a new table and leaves the shared texts and flags untouched. Returns null
		// when the file is missing, shorter than 10 bytes or fails to parse. Filters are compared
		// with lowercase paths, so they only match when given in lowercase.
		Hashtable hash = new Hashtable();

		if(File.Exists(filepath))
		{
			lanvaria.Objects.FileOperator.GetFileMD5(filepath);

			XmlTextReader reader = null;
			byte[] bytes = null;

			try
			{
				using(FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
				{
					bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);
				}
				
				if(bytes.Length < 10)
					return null;

				if(bytes[0] == 0x1F && bytes[1] == 0x75)
				{// заголовок зашифрованного файла
					BitConverter.ToInt32(bytes, 2);
					int len = BitConverter.ToInt32(bytes, 6);

					byte[] newb = new byte[bytes.Length - 20];
					System.Array.Copy(bytes, 20, newb, 0, newb.Length);
					string  scrypted = System.Text.Encoding.Default.GetString(newb);

					string  sdecrypted = Crypt.DecryptBFAnsi(scrypted, slang.ToLower(), len);

					bytes = System.Text.Encoding.Default.GetBytes(sdecrypted);
				}

				MemoryStream st = new MemoryStream(bytes);
				reader = new XmlTextReader(st);

				// установить настройки 
				reader.WhitespaceHandling = WhitespaceHandling.None;

				// читаем начальный узел
				reader.Read();

				bool languagefound = false;	// найден ли начальный элемент файла

				while(!reader.EOF)
				{
					// поиск начального узла
					while(!reader.EOF && reader.NodeType != XmlNodeType.Element)
						reader.Read();

					// конец
					if(reader.EOF)
						break;

					// обработка начального узла, если найден
					switch(reader.Name.ToLower())
					{
						// конец начала языкового файла. найден первый необходимый узел
						case "languagefile":
							reader.Read();
							break;

						case "node":
						case "item":
							languagefound = true;	
							break;
						default:
							reader.Read();

							break;
					}

					// skipMode 0 stores every item when no filter is given; -1 lets ReadNode
					// decide node by node from filterPrefix.
					ReadNode(reader, "", hash, false, filterPrefix == null || filterPrefix.Length <= 0? 0: -1, filterPrefix);

					// после завершения чтения начальной информации цикл прекращается
					if(languagefound) break;
				}

				return hash;
			}
			catch(Exception e)
			{
				lanvaria.LogServer.Log.Write(e.ToString());
				return null;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
		}

		return null;
	}
	/// <summary>
	/// Читает содержимое узла
	/// </summary>
	/// <param name="reader"></param>
	/// <param name="prefix"></param>
	/// <param name="hashDestination"></param>
	/// <param name="skipMode"></param>
	/// <param name="filterPrefix"></param>
	private static void ReadNode(XmlTextReader reader, string  prefix, Hashtable hashDestination, bool log, int skipMode, string[] filterPrefix)
	{
		// Recursive walk: each node element extends the dotted prefix and recurses, and each item
		// goes to ReadItem. A closing node tag returns to the caller. skipMode 0 stores items, 1
		// skips them, and -1 means the path may still lead into a filtered prefix.
		while(!reader.EOF)
		{
			// поиск узла или содержимого
			while
				(
				!reader.EOF &&
				(reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
				)
				reader.Read();

			// конец
			if(reader.EOF)
				break;

			// если найден конец узла
			switch(reader.NodeType)
			{
				case XmlNodeType.Element:// обработка начального узла, если найден
				{
					switch(reader.Name.ToLower())
					{
						case "node":
							string  attrname = reader.GetAttribute("name");
							if(attrname == null) attrname = "";
							// For example, prefix "menu" and name "File" give "menu.File"; case is
							// lowered only when comparing or storing.
							string subprefix = attrname;
							if(prefix != string.Empty) subprefix = prefix + "." + attrname;

							int nextSkipMode = skipMode;
							// With filters {"menu.file"}: node "menu" stays at -1, its child
							// "file" (path "menu.file") matches and gets 0, and the sibling
							// "menu.edit" gets 1. The match is a plain string prefix, so
							// "menu.filex" also matches.
							if(skipMode == -1 && filterPrefix != null && filterPrefix.Length > 0)
							{// разрешен промежуточный этап в обработке выборки

								string  lower = subprefix.ToLower();

								for(int nfilter = 0; nfilter < filterPrefix.Length; nfilter++)
								{
									if(lower.StartsWith(filterPrefix[nfilter]))
									{
										nextSkipMode = 0;
										break;
									}
								}

								if(nextSkipMode != 0)
								{// обработка выборки не завершена. проверка на уровень вложенности
									// определить - пропускать внутренности данного узла или нет

									for(int nfilter2 = 0; nfilter2 < filterPrefix.Length; nfilter2++)
									{// префикс текущего узла меньше какого либо префикса выборки. значит обработка не завершена
										// A filter that extends the current path keeps -1 so that
										// deeper nodes are checked. If no filter does, the subtree
										// gets 1 and is skipped.
										if(filterPrefix[nfilter2].StartsWith(lower))
										{
											nextSkipMode = -1;
											break;
										}

										nextSkipMode = 1;
									}
								}
							}

							// Moves past the opening tag so the recursive call does not see this
							// element again.
							reader.Read();
							ReadNode(reader, subprefix, hashDestination, log, nextSkipMode, filterPrefix);

							break;
						
						case "item":
							// Only skipMode 0 stores, so items directly under a node still at -1
							// are skipped too.
							ReadItem(reader, prefix, hashDestination, log, skipMode != 0);
							break;

						default:
							reader.Read();
							break;
					}

					break;
				}
				case XmlNodeType.EndElement:// обработка конечного узла, если найден
				{
					switch(reader.Name.ToLower())
					{
						// The closing tag ends this level; the reader moves past it so the caller
						// continues with the next sibling.
						case "node":
							reader.Read();
							return;

						case "item":
							reader.Read();
							break;
						default:
							reader.Read();
							break;
					}

					break;
				}
			}
		}
	}

	/// <summary>
	/// Считывает элемент данных, добавляет его в переданную хештаблицу
	/// </summary>
	/// <param name="prefix">Префикс</param>
	/// <param name="hashDestination">Хештаблица, в которую добавить элемент</param>
	/// <param name="skip">Флаг пропуска элемента</param>
	private static void ReadItem(XmlTextReader reader, string  prefix, Hashtable hashDestination, bool log, bool skip)
	{
		// читаем аттрибуты
		string  key = reader.GetAttribute("key");
		// Items without a key are skipped entirely.
		if(key == null || key == string.Empty)
		{
			reader.Read();
			return;
		}

		// The value attribute is the default; a CDATA section inside a non-empty item replaces it.
		string  val = reader.GetAttribute("value");
		if(!reader.IsEmptyElement)
		{
			XmlNodeType ntype = reader.MoveToContent();

			// когда нет атрибута CDATA сразу идет, когда атрибут есть читается
			// перевести поиск на узел CDATA
			if(ntype == XmlNodeType.CDATA)
			{
				val = reader.Value;
			}
			else if(ntype == XmlNodeType.Element)
			{
				// Reads forward to the first CDATA section or the item's closing tag; if there is
				// no CDATA, the attribute value stays.
				while(reader.NodeType != XmlNodeType.CDATA && reader.NodeType != XmlNodeType.EndElement)
					reader.Read();

				// если был найден данный тег - 
				if(reader.NodeType == XmlNodeType.CDATA)
					val = reader.Value;
			}
		}

		// читание значения
		if(!skip && val != null)
		{
			// если пропуск не разрешен - сохранить в таблице

			string  fullkey = prefix + "." + key;
		
			// Escapes written as text become control characters: "A#\n#B" (hash, backslash, n,
			// hash) becomes A, a newline, B.
			val = val.Replace("#\\n#", "\n");
			val = val.Replace("#\\r#", "\r");
			val = val.Replace("#\\r\\n#", "\r\n");
			val = val.Replace("#\\t#", "\t");
			
			// Keys are stored lowercase with their full path: key "Title" under node "main"
			// becomes "main.title", and an item outside any node becomes ".title". A later
			// duplicate key overwrites the earlier one.
			hashDestination[fullkey.ToLower()] = val;

			// Skipped for encrypted files, so their texts are not written to the log.
			if(log && !m_IsCryptedFile)
				lanvaria.LogServer.CommonLog.Write("lang", "'" + fullkey.ToLower() + "' ---> '" + val + "'");
		}

		// Moves past the empty item, the CDATA section or the closing tag, whichever the reader is
		// on.
		reader.Read();
	}
	/// <summary>
	/// Reads the Language setting, using "rus" when it is missing or empty, and reloads. The flag
	/// is checked under the lock, so concurrent first calls load only once.
	/// </summary>
	private static void Load()
	{
		lock(m_Lock)
		{
			if(m_IsLoaded) return;

			string langid = AppConfiguration.AppSettings["Language"];
			if(langid == null || langid == "") langid = "rus";

			Reload(langid);
			m_IsLoaded = true;
		}
	}

	/// <summary>
	/// Looks in the caller's table first and falls back to the shared texts when the table is null
	/// or lacks the key.
	/// </summary>
	public static string Get(Hashtable hash, string key, string  def)
	{
		if(hash == null) return Get(key, def);

		string item = hash[key.ToLower()] as string;
		if(item == null)
			return Get(key, def);
		return item;
	}

	public static string Get(string  key, string  def)
	{
		if(!m_IsLoaded) Load();

		string  item = m_CurrentText[key.ToLower()] as string;

		if(item == null)
		{
			// A miss is logged once per key as passed, and only when more than 10 entries are
			// loaded and def is not "#". Each reload clears m_CurrentAbsents, so misses are
			// reported again afterwards.
			if(m_CurrentText.Count > 10 && def != "#" && !m_CurrentAbsents.Contains(key))
			{
				lanvaria.LogServer.Log.Write("Lang text '" + key.ToLower() + "' not found");
				m_CurrentAbsents[key] = true;
			}

			return def;
		}

		return item;
	}
	#endregion
}
}
