/*
 * Persists a table of lowercase string keys and string values as an encrypted XML file, where
 * dotted keys such as a.b.c become nested node elements that hold an item element. SaveFile sorts
 * the entries, rebuilds the node tree from the key prefixes, pads the text and encrypts it with a
 * key made from a fixed prefix and the hard-disk properties returned by HddSerial. LoadFile
 * reverses this, so a file reads back only where the same properties are reported. SetValue and
 * Get work on the in-memory table, which LoadFile refills and SaveFile writes out.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using lanvaria.LogServer;
using CabLib;

namespace lanvaria.Objects
{
	/// <summary>
	/// Summary description for PackedXml.
	/// </summary>
	public class PackedXml {
		/// <summary>
		/// Key/value table shared by all members. Keys are stored lowercased, which makes lookups
		/// case-insensitive.
		/// </summary>
		private Hashtable m_ParamHash;
		/// <summary>
		/// Orders the key/value pairs in SaveFile so that keys sharing a prefix end up next to each
		/// other.
		/// </summary>
		private IComparer m_Comparer;

		/// <summary> путь к файлу с базой ключей лицензий </summary>
		public string FilePath
		{
			get {return m_FilePath;}
			set {m_FilePath = value;}
		}
		private string m_FilePath = "";

		// =========================================================================
		//   Конструктор
		// =========================================================================
		public PackedXml() {
			m_ParamHash = new Hashtable();
			m_Comparer = new KeyComparer();
		}
		// =========================================================================
		//   Версия формата файла
		// =========================================================================
		private int GetVersion() {
			// Written as the version attribute of the root element. LoadFile keeps whatever
			// version it reads under the key version.
			return 90527;
		}
		// =========================================================================
		//   Чтение зашифрованного XML-файла в параметры
		// =========================================================================
		public void LoadFile() {
			// A missing file is not an error: the table keeps its current contents.
			if (!File.Exists(m_FilePath))
				return;

			// Чтение файла
			string strText = "";
			StreamReader reader = null;
			try {
				// Reads at most one buffer of 50000 characters in a single call, narrows each
				// character to a byte and decodes those bytes as UTF-8 to get the encrypted text.
				char[] buf = new char[50000];
				reader = new StreamReader (m_FilePath, Encoding.UTF8);
				int byteCount = reader.Read (buf, 0, buf.Length);
				byte[] b = new byte[byteCount];
				for (int k=0; k<b.Length;k++)
					b[k] = (byte)buf[k];
				strText = Encoding.UTF8.GetString(b, 0, byteCount);
			} finally {
				if (reader != null)
					reader.Close();
			}

			// The decryption key joins a fixed prefix and each hard-disk property with separators,
			// built the same way as in SaveFile. Any change in that list gives a different key.
			ArrayList strings = HddSerial.GetListOfHDDProperties();
			string strPass = "8191";
			for (int k=0; k<strings.Count; k++)
				strPass += "#####" + strings[k];
			string strDecrypt = Crypt.DecryptBFcbc(strText, strPass);
			// Valid output starts with the XML declaration, so the text xml must appear within the
			// first eleven characters. Otherwise decryption counts as failed, and the method
			// returns before the table is cleared, leaving the old values in place.
			int posXml = strDecrypt.IndexOf("xml");
			if (posXml < 0 || posXml > 10) {
				return;
			}
			
			byte[] bt = System.Text.Encoding.UTF8.GetBytes(strDecrypt);
			MemoryStream mmStr = new MemoryStream(bt);

			m_ParamHash.Clear();
			try
			{
				XmlTextReader xmlreader = new XmlTextReader(mmStr);
				// With no resolver, external references in the decrypted text are not fetched.
				xmlreader.XmlResolver = null;
				xmlreader.WhitespaceHandling = WhitespaceHandling.None;
				xmlreader.Read();
				// Ищем первый элемент
				bool foundNodeMember = false;
				// Skips ahead to the first node or item element, recording the version attribute
				// of a packedfile root on the way. Other elements are stepped over.
				while (!xmlreader.EOF && !foundNodeMember)
				{
					while (!xmlreader.EOF && xmlreader.NodeType != XmlNodeType.Element)
						xmlreader.Read();
					if (xmlreader.EOF)
						break;
					switch (xmlreader.Name.ToLower())
					{
							// Это значит, что данный файл - намного новее предыдущей версии - и он записывается другой версией кода
						case "packedfile":
							string ver = xmlreader.GetAttribute("version");
							m_ParamHash["version"] = ver;
							xmlreader.Read();
							break;
						case "node":
						case "item":
							foundNodeMember = true;
							break;
						default:
							xmlreader.Read();
							break;
					}
				}
				ReadNode(xmlreader, "");
				xmlreader.Close();
			}
			catch(Exception ex) {
				// Malformed XML is logged rather than thrown, and the table keeps the entries read
				// before the error.
				Log.Write(ex.ToString());
			}
		}
		// =========================================================================
		//   Чтение одной ветви
		// =========================================================================
		private void ReadNode(XmlTextReader reader, string prefix)
		{
			// Handles the current element first and then loops over its siblings. A closing node
			// returns to the caller, so each recursion level covers one node element. For example,
			// node a containing node b containing item c yields the key a.b.c.
			while (!reader.EOF && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
				reader.Read();
			if (reader.EOF)
				return;
			switch (reader.NodeType) {
				// Начало узла или начало записи
				case XmlNodeType.Element:
					switch (reader.Name.ToLower()) {
						case "node":
							// Вложенный элемент - узел
							string s_nodename = reader.GetAttribute("name");
							if (s_nodename == null) s_nodename = "";
							// A node without a name adds an empty segment: under prefix a its
							// items get keys like a..c, while at top level the prefix stays empty.
							string ext_prefix = s_nodename;
							if (prefix != String.Empty)
								ext_prefix = prefix + "." + s_nodename;
							reader.Read();
							ReadNode(reader, ext_prefix);
							break;
						case "item":
							ReadItem(reader, prefix);
							break;
					}
					break;
				// Конец узла или записи
				case XmlNodeType.EndElement:
					switch (reader.Name.ToLower())	{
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
			while (!reader.EOF)	{
				switch (reader.NodeType) {
					// Начало узла или начало записи
					case XmlNodeType.Element:
						switch (reader.Name.ToLower()) {
							case "node":
								// Вложенный элемент - узел
								string sz_nodename = reader.GetAttribute("name");
								if (sz_nodename == null) sz_nodename = "";
								string ext_prefix = sz_nodename;
								if (prefix != String.Empty)
									ext_prefix = prefix + "." + sz_nodename;
								reader.Read();
								ReadNode(reader, ext_prefix);
								break;
							case "item":
								ReadItem(reader, prefix);
								break;
							default:	if (!reader.EOF) reader.Read(); break;
						}
						break;
					// Конец узла или записи
					case XmlNodeType.EndElement:
						switch (reader.Name.ToLower())
						{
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
					default:
						if (!reader.EOF)
							reader.Read();
						break;
				}
			}
		}
		// =========================================================================
		//   Чтение отдельной записи
		// =========================================================================
		private void ReadItem(XmlTextReader reader, string prefix)
		{
			// Items with a missing or empty key attribute are skipped entirely.
			string name = reader.GetAttribute("key");
			if (name == null || (name == String.Empty))
			{
				reader.Read();
				return;
			}
			string val = reader.GetAttribute("value");
			// The value comes from the value attribute unless the element has CDATA content.
			// SaveFile always writes CDATA, and CDATA then takes precedence.
			if (!reader.IsEmptyElement)
			{
				XmlNodeType nType = reader.MoveToContent();
				if (nType == XmlNodeType.CDATA)
					val = reader.Value;
				else if (nType == XmlNodeType.Element)
				{
					while (reader.NodeType != XmlNodeType.CDATA && reader.NodeType != XmlNodeType.EndElement)
						reader.Read();
					if (reader.NodeType == XmlNodeType.CDATA)
						val = reader.Value;
				}				
			}
			// Joins the node path and the item key, so prefix a.b and key c give a.b.c, and stores
			// the result lowercased, overwriting any earlier value.
			string key = prefix == "" ? name : prefix + "." + name;
			m_ParamHash[key.ToLower()] = val;
			reader.Read();
		}
		// =========================================================================
		//   Запись зашифрованного XML-файла с параметрами
		// =========================================================================
		public void SaveFile()
		{
			// Copies the entries into key/value pairs and sorts them case-insensitively, so items
			// sharing a prefix are written one after another under one set of open node elements.
			ArrayList a = new ArrayList();
			foreach (DictionaryEntry e in m_ParamHash)
			{
				string key = e.Key as string;
				string val = e.Value as string;
				a.Add(new string[]{key,val});
			}
			a.Sort(m_Comparer);
			
			MemoryStream mms = new MemoryStream();
			XmlTextWriter xmlwriter = new XmlTextWriter(mms,System.Text.Encoding.UTF8);
			xmlwriter.Formatting = Formatting.Indented;
			
			xmlwriter.WriteStartDocument();
			xmlwriter.WriteStartElement("packedfile");
			xmlwriter.WriteAttributeString("version", GetVersion().ToString());
			string prevprefix = "";
			// Counts the node elements currently open, so the loop after the items can close any
			// that are left before the root closes.
			int nodequantity =0;
			for (int z=0; z<a.Count; z++)
			{
				string key = (a[z] as string[])[0];
				string val = (a[z] as string[])[1];
				string skey=key;
				int pointpos = key.LastIndexOf(".");
				// A key without a dot belongs at the root, so every node opened for the previous
				// prefix is closed.
				if (pointpos<0)
				{
					if (prevprefix!="")
					{
						string[] sa = prevprefix.Split('.');
						for (int z2=0; z2<sa.Length; z2++)
						{
							xmlwriter.WriteEndElement();
							nodequantity--;
						}
					}
					prevprefix="";
				}else
				{
					string prefix = key.Substring(0,pointpos);
					skey = key.Remove(0,pointpos+1);


					if (prefix.ToLower()!=prevprefix.ToLower())
					{
						// Deeper prefix: opens only the extra segments. For example, going from a
						// to a.b.c opens nodes b and c.
						if (prevprefix == "" || prefix.StartsWith(prevprefix + "."))
						{
							string morenodes = prefix.Remove(0,prevprefix.Length).TrimStart('.');
							string[] newsubnodes = morenodes.Split('.');
							for (int z2=0; z2<newsubnodes.Length; z2++)
							{
								xmlwriter.WriteStartElement("node");
								xmlwriter.WriteAttributeString("name",newsubnodes[z2]);
								nodequantity++;
							}
							prevprefix = prefix;
						}
						else if (prefix == "" || prevprefix.StartsWith(prefix + "."))
						{
							// Shallower prefix: closes one node for each segment being left. For
							// example, going from a.b.c to a closes two nodes.
							string appendnodes = prevprefix.Remove(0,prefix.Length).TrimStart('.');
							if (prevprefix!="")
							{
								string[] subs = appendnodes.Split('.');
								for (int qq=0; qq<subs.Length; qq++)
								{
									xmlwriter.WriteEndElement();
									nodequantity--;
								}
							}
							prevprefix = prefix;
						}
						else
						{
							// Diverging prefixes: counts the leading segments that match ignoring
							// case, closes the rest of the previous path and opens the rest of the
							// new one. Going from a.b to a.c closes b and opens c.
							string[] prevsubnodes = prevprefix.Split('.');
							string[] nextsubnodes = prefix.Split('.');
							int commonpos=0;
							while ((prevsubnodes.Length>commonpos) && (nextsubnodes.Length>commonpos) && (prevsubnodes[commonpos].ToLower()==nextsubnodes[commonpos].ToLower()))
								commonpos++;
							if (prevprefix!="")
							{
								for (int kxx=commonpos; kxx<prevsubnodes.Length; kxx++)
								{
									xmlwriter.WriteEndElement();
									nodequantity--;
								}
							}
							if (prefix!="")
								for (int qq=commonpos; qq<nextsubnodes.Length; qq++)
								{
									xmlwriter.WriteStartElement("node");
									xmlwriter.WriteAttributeString("name",nextsubnodes[qq]);
									nodequantity++;
								}
							prevprefix = prefix;
						}
					}
				}
				// Each value is written as CDATA, with only the last segment of the key as the key
				// attribute.
				xmlwriter.WriteStartElement("item");
				xmlwriter.WriteAttributeString("key",skey);
				xmlwriter.WriteCData(val);
				xmlwriter.WriteEndElement();
			}
			for (;nodequantity>0; nodequantity--)
				xmlwriter.WriteEndElement();
			xmlwriter.WriteEndElement();
			xmlwriter.WriteEndDocument();
			xmlwriter.Close();
			byte[] result = mms.ToArray();

			string sres = System.Text.Encoding.UTF8.GetString(result);
			// The XML is padded with '@' to exactly 20000 characters so every file has the same
			// size. Output longer than 20000 characters is left unpadded.
			sres = sres + new string('@', Math.Max(0, 20000-sres.Length));

			// Формируем пароль
			ArrayList strings = HddSerial.GetListOfHDDProperties();
			string strPass = "8191";
			for (int k=0; k<strings.Count; k++)
				strPass += "#####" + strings[k];
			string strEncrypt = Crypt.EncryptBFcbc(sres, strPass);
			
			// Запись в файл
			StreamWriter writer = null;
			try {
				writer = new StreamWriter(m_FilePath, false, Encoding.UTF8);
				writer.Write (strEncrypt);
				writer.Flush();
			} finally {
				if (writer != null)
					writer.Close();
			}
		}
		// =========================================================================
		//   Сетеры/гетеры
		// =========================================================================
		public void SetValue(string key, string val) {
			// A null key is ignored and a null value removes the entry, so afterwards Get returns
			// null or the default for that key.
			if (key == null) return;
			if (val != null)
				m_ParamHash[key.ToLower()] = val;
			else
				m_ParamHash.Remove(key.ToLower());
		}
		public string Get(string key, string def) {
			// A missing key, or a stored value that is not a string, yields the given default.
			string v = m_ParamHash[key.ToLower()] as string;
			if (v == null) v = def;
			return v;
		}
		public string Get(string key) {
			return m_ParamHash[key.ToLower()] as string;
		}
		// =========================================================================
		//   Класс сравнения двух записей по ключу
		// =========================================================================
		public class KeyComparer : IComparer {
			int IComparer.Compare(object x, object y) {
				string a = (x as string[])[0];
				string b = (y as string[])[0];
				// Compares only the first element of each pair, the key, ignoring case according
				// to the current culture.
				return new CaseInsensitiveComparer().Compare(a,b);
			}
		}
	}

} // namespace
