/*
 * Keeps the program's localized texts in a static, process-wide synchronized table whose keys are
 * lowercased dotted paths. The first Get call runs Load, which reads the language code from
 * configuration and calls Reload. Reload picks a Lang*.xml file in the startup directory and hands
 * it to ReloadFromFile, which decodes the file first when its header marks it as encrypted.
 * ReadNode and ReadItem then walk the XML and join nested node names into key prefixes. The second
 * Reload overload fills the table from a ready Hashtable instead; m_Lock serializes all loading,
 * and the table's SyncRoot guards its bulk rewrites.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using lanvaria.Classes;
using lanvaria.LogServer;

namespace lanvaria.Objects
{
	public class Lang
	{
        /// <summary>
        /// Reload maps codes to these values through GetLanguageByCode; Custom covers any code not
        /// listed there and makes the raw code part of the file name.
        /// </summary>
        public enum ELanguage { Undefined = 0, Rus = 1, Eng = 2, Cz = 3, Ua = 4, Pl = 5, Custom = 100 }
        public enum ELoadResult { Success = 1, Exception = 2, FileNotFound = 3 }

        private Lang() { }

        /// <summary>
        /// Stays Rus until a load or Clear sets it.
        /// </summary>
        private static ELanguage m_CurrentLanguage = ELanguage.Rus;
        private static string m_CurrentLanguageCode = "";
        public static ELanguage CurrentLanguage { get { return m_CurrentLanguage; } }
        public static string CurrentLanguageCode { get { return m_CurrentLanguageCode; } }

        /// <summary>
        /// Environment.TickCount taken when a file is parsed, cast to uint; the Hashtable overload
        /// of Reload leaves it unchanged.
        /// </summary>
        private static uint m_LoadedTick = 0;
        public static string GetCurrentHashcode
        {
            // Null until a file load has stored the MD5 of the file, or when the table came from a
            // Hashtable without this key.
            get { return m_CurrentText["language_md5"] as string; }
        }

        public static uint LoadedTick { get { return m_LoadedTick; } }

        private static Hashtable m_CurrentText = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Keys that Get has already reported as missing, so each one is logged once until the next
        /// load or Clear.
        /// </summary>
        private static Hashtable m_CurrentAbsents = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Returns the live table, so changes made by the caller show up in every later Get.
        /// </summary>
        public static Hashtable GetCurrentData() { return m_CurrentText; }
        /// <summary>
        /// Shallow copy: the keys and string values are shared, but later loads do not change it.
        /// </summary>
        public static Hashtable GetCurrentDataCloned() { return m_CurrentText.Clone() as Hashtable; }

        #region -- IS CRYPTED LANGUAGE FILE --

        private static bool m_IsCryptedFile = false;
        public static bool IsCryptedFile
        {
            get { return m_IsCryptedFile; }
        }

        #endregion

        #region -- LANGUAGE OWNER --

        private static string m_OwnerCompany = "";
        public static string OwnerCompany
        {
            get { return m_OwnerCompany; }
        }

        #endregion

        /// <summary>
        /// Matching ignores case and accepts a digit or a short code; null or empty gives Rus, and
        /// any other text, such as "de", gives Custom.
        /// </summary>
        private static ELanguage GetLanguageByCode(string slang)
        {
            ELanguage result = ELanguage.Undefined;
            if (slang == null || slang == string.Empty)
            {
                slang = "rus";
                result = ELanguage.Rus;
            }
            else
            {
                switch(slang.ToLower())
                {
                    case "2":
                    case "eng":
                        result = ELanguage.Eng;
                        break;

                    case "1":
                    case "rus":
                    case "ru":
                        result = ELanguage.Rus;
                        break;

                    case "3":
                    case "chz":
                    case "cz":
                        result = ELanguage.Cz;
                        break;

                    case "4":
                    case "ukr":
                    case "ua":
                        result = ELanguage.Ua;
                        break;

                    case "5":
                    case "pol":
                    case "pl":
                        result = ELanguage.Pl;
                        break;
                    
                    default:
                        result = ELanguage.Custom;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves an empty Russian state marked as loaded, so Get never triggers Load and returns
        /// the caller's default for every key.
        /// </summary>
        public static void Clear()
        {
            lock (m_Lock)
            {
                m_IsLoaded = true;
                m_IsCryptedFile = false;
                m_OwnerCompany = "";
                m_CurrentLanguage = ELanguage.Rus;
                m_CurrentLanguageCode = "rus";
                lock (m_CurrentText.SyncRoot)
                {
                    m_CurrentText.Clear();
                    m_CurrentAbsents.Clear();
                }
            }
        }

		/// <summary>
		/// m_IsLoaded is false only while this runs; a concurrent Get then calls Load, which waits
		/// on m_Lock and returns once it sees the flag set again. The result is false only when no
		/// file was found; a file that fails to parse still returns true and stores the code.
		/// </summary>
		public static bool Reload( string slang )
		{
			lock(m_Lock)
			{
                m_IsLoaded = false;

                #region -- GET LANG FILE NAME --

                ELanguage correctLanguage = GetLanguageByCode(slang);
                string filepath = "";

                if(correctLanguage == ELanguage.Custom)
                {
                    // A custom code goes in as written, so "de" looks for Langde.xml.
                    filepath = LanvariaApp.StartupDirectory + @"\Lang" + slang.ToString() + ".xml";
                }
                else
                {
                    // Known languages use the enum name, so "ru" and "1" both look for
                    // LangRus.xml.
                    filepath = LanvariaApp.StartupDirectory + @"\Lang" + correctLanguage.ToString() + ".xml";
                }

                if(!File.Exists(filepath))
                {
                    // Fallback order is the requested file, then LangEng.xml, then LangRus.xml.
                    filepath = LanvariaApp.StartupDirectory + @"\Lang" + ELanguage.Eng.ToString() + ".xml";
                }

                if (!File.Exists(filepath))
                {
                    filepath = LanvariaApp.StartupDirectory + @"\Lang" + ELanguage.Rus.ToString() + ".xml";
                }

                #endregion

                // correctLanguage is still the requested language even when a fallback file was
                // picked.
                ELoadResult result = ReloadFromFile(correctLanguage, slang, filepath);
                bool res = result == ELoadResult.Success || result == ELoadResult.Exception;

                if(res) m_CurrentLanguageCode = slang;

                m_IsLoaded = true;
                
                return res;
			}
		}

        /// <summary>
        /// Replaces the whole table with the given entries and rebuilds the state fields from the
        /// same metadata keys that ReloadFromFile stores, so a table from GetCurrentDataCloned can
        /// be put back.
        /// </summary>
        public static bool Reload(string slang, Hashtable data)
        {
            lock (m_Lock)
            {
                m_IsLoaded = false;

                ELanguage correctLanguage = GetLanguageByCode(slang);

                lock (m_CurrentText.SyncRoot)
                {
                    m_CurrentText.Clear();
                    m_CurrentAbsents.Clear();
                    foreach (DictionaryEntry entry in data)
                    {
                        m_CurrentText[entry.Key] = entry.Value;
                    }
                }

                m_CurrentLanguage = correctLanguage;
                m_CurrentLanguageCode = slang;

                object val = m_CurrentText["languagefileiscrypted"];
                // The flag is set only when the stored value equals the string "1".
                if (val == null) m_IsCryptedFile = false; else m_IsCryptedFile = val.Equals("1");

                String s = (m_CurrentText["languageownercompany"] as string);
                if (s == null) s = "";
                m_OwnerCompany = s;
                String s1 = (m_CurrentText["version"] as string);
                if (s1 == null) s1 = "";
                String s2 = (m_CurrentText["lang"] as string);
                if (s2 == null) s2 = "";
                String s3 = (m_CurrentText["language"] as string);
                if (s3 == null) s3 = "";
                CommonLog.Write("lang", string.Format("Version: {0}. LanguageIndex: {1}. LanguageName: {2}. Owner: {3}", s1, s2, s3, s));
                
                CommonLog.Write("lang", "TOTAL LOADED " + m_CurrentText.Count.ToString() + " ITEMS");

                m_IsLoaded = true;
                return true;
            }
        }

        /// <summary>
        /// Writes an encrypted copy next to the source, e.g. LangEng.xml gives LangEng_crypt.xml.
        /// It does so only when the AutoCryptLanguage setting is "1" and both owner and slang are
        /// non-empty. The key is the lowercased language code, the same key ReloadFromFile uses to
        /// decrypt. Returns false, after logging, on any failure.
        /// </summary>
        private static bool CreateCrypted(string filepath, string slang, string owner, byte[] bytes)
        {
            if (AppConfiguration.AppSettings["AutoCryptLanguage"] != "1")
            {
                return false;
            }
            if (owner == "")
            {
                Log.Write("Lang owner undefined");
                return false;
            }
            if (slang == "")
            {
                Log.Write("Lang prefix undefined");
                return false;
            }
            FileStream stream = null;
            try
            {
                string dir = Path.GetDirectoryName(filepath);
                string fname = Path.GetFileNameWithoutExtension(filepath);
                string ext = Path.GetExtension(filepath);

                string cryptedname = Path.Combine(dir, fname + "_crypt" + ext);
                CommonLog.Write("lang", "CREATING CRYPTED EXAMPLE " + Path.GetFileName(cryptedname));

                stream = new FileStream(cryptedname, FileMode.Create, FileAccess.Write);

                // Fixed 20-byte header: bytes 0 and 1 are the marker ReloadFromFile tests for, and
                // bytes 6 to 9 hold the plain text length in characters; the other bytes stay
                // zero.
                byte[] header = new byte[20];
                header[0] = (byte)31;
                header[1] = (byte)117;

                // Text goes through Encoding.Default both ways, matching the decoding path in
                // ReloadFromFile.
                string content = Encoding.Default.GetString(bytes);
                Array.Copy(BitConverter.GetBytes(content.Length), 0, header, 6, 4);
                stream.Write(header, 0, header.Length);

                string s = Crypt.EncryptBFAnsi(content, slang.ToLower());
                byte[] temp = Encoding.Default.GetBytes(s);
                stream.Write(temp, 0, temp.Length);

                stream.Close();

                CommonLog.Write("lang", "DONE");

                return true;
            }
            catch (Exception ex)
            {
                CommonLog.Write("lang", "ERROR");
                Log.Write("Error occured while creating crypted language file. " + ex.ToString());
                return false;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

		/// <summary>
		/// Returns FileNotFound when the path is absent, Exception for a file under 10 bytes or any
		/// read or parse error, and Success otherwise. The MD5 is taken from the file as stored on
		/// disk, so for an encrypted file it is the hash of the encrypted bytes. The table is
		/// cleared before parsing, so an exception keeps only the entries read up to that point.
		/// </summary>
		private static ELoadResult ReloadFromFile(ELanguage lang, string slang, string filepath)
		{
			if(File.Exists(filepath))
			{
                string md5 = FileOperator.GetFileMD5(filepath);

				m_IsCryptedFile = false;
                
				XmlTextReader reader = null;

				byte[] bytes = null;
				try
				{
                    using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
					{
						bytes = new byte[stream.Length];
						stream.Read(bytes, 0, bytes.Length);
					}

                    if (bytes.Length < 10)
                    {
                        return ELoadResult.Exception;
                    }

                    // The two marker bytes written by CreateCrypted mark an encrypted file;
                    // anything else is parsed as plain XML.
                    if ((bytes[0] == 31) && (bytes[1] == 117))
                    {
                        // file crypted
                        int lenCrypted = BitConverter.ToInt32(bytes, 2);
                        // The plain length from header bytes 6 to 9 is passed to the decryptor
                        // along with the lowercased language code as key.
                        int lenUncrypted = BitConverter.ToInt32(bytes, 6);

                        // CUT FIRST 20 CHARS

                        // COPY ALL EXCEPT HEADER TO WORK ARRAY
                        byte[] cryptBytes = new byte[bytes.Length - 20];
                        // The payload starts right after the 20-byte header.
                        Array.Copy(bytes, 20, cryptBytes, 0, cryptBytes.Length);

                        // CRYPT DECODE WORK ARRAY
                        string source = Encoding.Default.GetString(cryptBytes);
                        string dest = Crypt.DecryptBFAnsi(source, slang.ToLower(), lenUncrypted);
                        bytes = Encoding.Default.GetBytes(dest);

                        m_IsCryptedFile = true;
                    }

                    using (MemoryStream stream = new MemoryStream(bytes))
                    {
                        reader = new XmlTextReader(stream);
                        // With no resolver, external entities and DTDs referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        lock (m_CurrentText.SyncRoot)
                        {
                            m_CurrentLanguage = lang;
                            m_LoadedTick = (uint)Environment.TickCount;
                            m_CurrentText.Clear();
                            m_CurrentAbsents.Clear();
                            reader.WhitespaceHandling = WhitespaceHandling.None;
                            reader.Read();
                            bool foundItems = false;
                            // Scans top-level elements until the first node or item, taking file
                            // metadata from a languagefile element on the way.
                            while ((!reader.EOF) && (!foundItems))
                            {
                                while ((!reader.EOF) && (reader.NodeType != XmlNodeType.Element))
                                {
                                    reader.Read();
                                }
                                if (!reader.EOF)
                                {
                                    switch (reader.Name.ToLower())
                                    {
                                        case "languagefile":
                                            string version = reader.GetAttribute("version");
                                            string langi = reader.GetAttribute("lang");
                                            string langname = reader.GetAttribute("language");
                                            string owner = reader.GetAttribute("owner");
                                            if (owner == null) owner = "";
                                            m_OwnerCompany = owner;

                                            // These metadata keys are what the Hashtable overload
                                            // of Reload reads back.
                                            m_CurrentText["version"] = version;
                                            m_CurrentText["lang"] = langi;
                                            m_CurrentText["language"] = langname;
                                            m_CurrentText["languageownercompany"] = owner;
                                            m_CurrentText["languagefileiscrypted"] = m_IsCryptedFile ? "1" : "0";

                                            m_CurrentText["language_md5"] = md5;

                                            CommonLog.Write("lang", "");
                                            CommonLog.Write("lang", string.Format("Loading {0} from {1}", lang, filepath));
                                            CommonLog.Write("lang", string.Format("Version: {0}. LanguageIndex: {1}. LanguageName: {2}. Owner: {3}",
                                                                                  version, langi, langname, owner));
                                            // CREATE CRYPTED EXAMPLE
                                            CreateCrypted(filepath, slang, owner, bytes);
                                            reader.Read();
                                            break;
                                        case "node":
                                        case "item":
                                            // Stops without reading further, so ReadNode starts on
                                            // this node or item element.
                                            foundItems = true; 
                                            break;
                                        default:
                                            reader.Read();
                                            break;
                                    }
                                }
                            }
                            CommonLog.Write("lang", "LANGUAGE HASH READING");
                            // An empty prefix at the top level means top-level items get keys
                            // starting with a dot.
                            ReadNode(reader, "");
                            CommonLog.Write("lang", "TOTAL READ " + m_CurrentText.Count.ToString() + " ITEMS");
                        }
                    }

					return ELoadResult.Success;
				}
				catch(Exception ex)
				{
                    Log.Write(ex.ToString());
                    CommonLog.Write("lang", "EXCEPTION ON READING. " + ex.ToString());
                    CommonLog.Write("lang", string.Format("bytes.len: {0}. crypted: {1}. bytes: {2}", 
                        bytes == null ? 0 : bytes.Length, m_IsCryptedFile, bytes == null ? "" : Encoding.Default.GetString(bytes)));
					return ELoadResult.Exception;
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}
				}
			}
			return ELoadResult.FileNotFound;
		}

		/// <summary>
		/// Recursive walk: each node element opens a nested call with its name appended to the
		/// prefix, and that call returns after the node's end tag. For &lt;node
		/// name="menu"&gt;&lt;node name="file"&gt;&lt;item key="Save"/&gt; the item is stored as
		/// "menu.file.save". The top-level call runs until end of file.
		/// </summary>
		private static void ReadNode(XmlTextReader reader, string prefix)
		{
			do
			{
				while((!reader.EOF) && ((reader.NodeType != XmlNodeType.Element) && (reader.NodeType != XmlNodeType.EndElement)))
				{
					reader.Read();
				}
				if(!reader.EOF)
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.EndElement:
							switch(reader.Name.ToLower())
							{
								case "node":
									reader.Read();
									return;

								default:
									reader.Read();
									break;

								case "item":
									reader.Read();
									break;
							}
							break;

						case XmlNodeType.Element:
							switch(reader.Name.ToLower())
							{
								case "node":
									string name = reader.GetAttribute("name");
									if(name == null)
									{
										name = "";
									}
									string nodename = name;
									if(prefix != string.Empty)
									{
										nodename = prefix + "." + name;
									}
									// Moves past the node's start tag first, so the nested call
									// does not see it and recurse again.
									reader.Read();
									ReadNode(reader, nodename);
									break;

								case "item":
									ReadItem(reader, prefix);
									break;

								default:
									reader.Read();
									break;
							}
							break;
					}
				}
			}
			while(!reader.EOF);
		}

		/// <summary>
		/// Takes the text from the value attribute, and a CDATA section inside the item replaces
		/// it; plain text content is not used. Items without a key or without any text are skipped,
		/// and the reader always moves on past the current element.
		/// </summary>
		private static void ReadItem(XmlTextReader reader, string prefix)
		{
			string key = reader.GetAttribute("key");
			if((key == null) || (key == string.Empty))
			{
				reader.Read();
				return;
			}
			
			string textVal = reader.GetAttribute("value");
			if(!reader.IsEmptyElement)
			{
				// On an item element MoveToContent stays on the element, so the Element branch
				// reads forward to the first CDATA or end tag.
				XmlNodeType type = reader.MoveToContent();
				if(type == XmlNodeType.CDATA)
				{
					textVal = reader.Value;
				}
				else if(type == XmlNodeType.Element)
				{
					while((reader.NodeType != XmlNodeType.CDATA) && (reader.NodeType != XmlNodeType.EndElement))
					{
						reader.Read();
					}
					if(reader.NodeType == XmlNodeType.CDATA)
					{
						textVal = reader.Value;
					}
				}
			}

			if(textVal == null)
			{
				reader.Read();
				return;
			}

			// Prefix "menu" and key "Save" give "menu.save"; the key is lowercased before storing,
			// matching the lowercased lookup in Get.
			string hashkey = prefix + "." + key;
            // Literal markers such as #\n# in the file turn into real control characters.
            textVal = textVal.Replace("#\\n#", "\n");
            textVal = textVal.Replace("#\\r#", "\r");
            textVal = textVal.Replace("#\\r\\n#", "\r\n");
            textVal = textVal.Replace("#\\t#", "\t");
			m_CurrentText[hashkey.ToLower()] = textVal;
            // Text from encrypted files is kept out of the log.
            if (!m_IsCryptedFile)
            {
                CommonLog.Write("lang", "'" + hashkey.ToLower() + "' ---> '" + textVal + "'");
            }

			reader.Read();
		}

        #region -- LANGUAGE INITIALIZING --

        /// <summary>
        /// m_IsLoaded tells Get whether a load has run; m_Lock serializes Load, both Reload
        /// overloads and Clear.
        /// </summary>
        private static bool m_IsLoaded = false;
        private static object m_Lock = new object();
        private static void Load()
        {
            lock (m_Lock)
            {
                // Checked again inside the lock, so threads that called Load together load only
                // once.
                if (m_IsLoaded) return;

                // A missing or empty Language setting falls back to "rus".
                string slang = AppConfiguration.AppSettings["Language"];
                if (slang == null || slang == "") slang = "rus";
                Reload(slang);

                m_IsLoaded = true;
            }
        }

        #endregion

        #region -- METHODS --

		/// <summary>
		/// Lookup ignores case. A missing key returns def, and it is logged once per key only when
		/// more than 10 entries are loaded and def is not "#".
		/// </summary>
		public static string Get( string key, string def )
		{
            if (!m_IsLoaded) Load();
			string val = m_CurrentText[key.ToLower()] as string;
			if(val == null)
			{
                if (m_CurrentText.Count > 10 && def != "#" && !m_CurrentAbsents.Contains(key))
                {
				    Log.Write("Lang text '" + key.ToLower() + "' not found");
                    m_CurrentAbsents[key] = true;
                }
				return def;
			}
			return val;
		}

        #endregion
	}
}
