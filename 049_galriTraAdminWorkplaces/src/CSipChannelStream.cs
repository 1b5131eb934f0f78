using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace galriTra.Admin.Workplaces
{
	//---------------------SIP Трунки
	[Serializable]
	public class CSipChannelStream
	{
		private Guid m_Id = Guid.Empty;
		private string m_Name = "";
		private string m_DisplayName = "";
		private string m_UserName = "";
		private string m_Login = "";
		private string m_Password = "";
		private string m_DefaultCallerId = "";
		private bool m_Enabled = true;
		private lanvaria.Objects.ESipStreamLineType m_LineType = 0;
		private int m_TrunkCount = 1;
		private ESipStreamDtmfType m_DtmfType = ESipStreamDtmfType.RFC2833;
		private lanvaria.Objects.ESipStreamDialMode m_DialMode = 0;
		/// <summary>
		/// Holds codec identifiers as boxed ints. WriteToXml casts every item to int.
		/// </summary>
		private ArrayList m_CodecList = null;
		private CObjectWPSipGate m_ParentGate = null;
		private lanvaria.Objects.ExtLineItemCollection m_ExtLines = null;
		private lanvaria.Objects.IntLineItemCollection m_IntLines = null;
		/// <summary>
		/// Null until it is assigned, or until Copy or ReadFromXml (for version 120327 or later)
		/// create it. WriteToXml accepts null and writes an empty list.
		/// </summary>
		private ArrayList m_NumAliases = null;

		public CSipChannelStream()
		{
			// A new stream starts with one codec, 0, in its list.
			m_CodecList = new ArrayList();
			m_CodecList.Add(0);
			m_IntLines = new lanvaria.Objects.IntLineItemCollection();
			m_ExtLines = new lanvaria.Objects.ExtLineItemCollection();
		}

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public string DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}

		public string UserName
		{
			get { return m_UserName; }
			set { m_UserName = value; }
		}

		public string Login
		{
			get { return m_Login; }
			set { m_Login = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		public string DefaultCallerId
		{
			get { return m_DefaultCallerId; }
			set { m_DefaultCallerId = value; }
		}

		public bool Enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public lanvaria.Objects.ESipStreamLineType LineType
		{
			get { return m_LineType; }
			set { m_LineType = value; }
		}

		public int TrunkCount
		{
			get { return m_TrunkCount; }
			set { m_TrunkCount = value; }
		}

		public ESipStreamDtmfType DtmfType
		{
			get { return m_DtmfType; }
			set { m_DtmfType = value; }
		}

		public lanvaria.Objects.ESipStreamDialMode DialMode
		{
			get { return m_DialMode; }
			set { m_DialMode = value; }
		}

		public ArrayList CodecList
		{
			get { return m_CodecList; }
			set { m_CodecList = value; }
		}

		public CObjectWPSipGate ParentGate
		{
			get { return m_ParentGate; }
			set { m_ParentGate = value; }
		}

		public lanvaria.Objects.ExtLineItemCollection ExtLines
		{
			get { return m_ExtLines; }
			set { m_ExtLines = value; }
		}

		public lanvaria.Objects.IntLineItemCollection IntLines
		{
			get { return m_IntLines; }
			set { m_IntLines = value; }
		}

		public ArrayList NumAliases
		{
			get { return m_NumAliases; }
			set { m_NumAliases = value; }
		}
		///<summary>
		///Создает копию объекта
		///</summary>
		///
		public CSipChannelStream Copy()
		{
			// The new instance already has codec 0 from its constructor, which is why CodecList is
			// cleared before the codecs are copied.
			CSipChannelStream p = new CSipChannelStream();
			p.Id = m_Id;
			p.Name = m_Name;
			p.DisplayName = m_DisplayName;
			p.UserName = m_UserName;
			p.Login = m_Login;
			p.Password = m_Password;
			p.DefaultCallerId = m_DefaultCallerId;
			p.LineType = m_LineType;
			p.TrunkCount = m_TrunkCount;
			p.DtmfType = m_DtmfType;
			// ParentGate, and the codec and alias items, are shared references with the source.
			// ExtLines and IntLines are not copied, so the copy keeps the fresh empty collections
			// from its constructor.
			p.ParentGate = m_ParentGate;
			p.Enabled = m_Enabled;
			p.DialMode = m_DialMode;
			p.CodecList.Clear();
			p.CodecList.AddRange(m_CodecList);
			// The copy always gets a non-null NumAliases, even when the source has null.
			p.NumAliases = new ArrayList();
			if (m_NumAliases != null)
			{
				p.NumAliases.AddRange(m_NumAliases);
			}
			return p;
		}

		///<summary>
		///Метод, записывает в объекта XmlWriter данные объекта
		///</summary>
		///<param name="writer">Указатель на записываемый поток XML</param>
		///<param name="stream">Записываемый объект</param>
		///
		public static void WriteToXml(XmlTextWriter writer, CSipChannelStream stream)
		{
			writer.WriteStartElement("group");
			writer.WriteAttributeString("type", "SipChannelStream");
			if (stream == null)
				writer.WriteAttributeString("IsNull", "1");
			else
				writer.WriteAttributeString("IsNull", "0");
			//данные объекта
			if (stream != null)
			{
				writer.WriteElementString("Id", stream.Id.ToString());
				// The "_" prefix keeps the element non-empty even for an empty string. ReadFromXml
				// always strips exactly one leading character.
				writer.WriteElementString("Name", "_" + stream.Name);// используем символ, чтобы пустое значение тэга не считалось null
				writer.WriteElementString("DisplayName", "_" + stream.DisplayName);
				writer.WriteElementString("UserName", "_" + stream.UserName);
				writer.WriteElementString("Login", "_" + stream.Login);
				writer.WriteElementString("Password", "_" + stream.Password);
				writer.WriteElementString("DefaultCallerId", "_" + stream.DefaultCallerId);
				writer.WriteElementString("Enabled", (stream.Enabled == true ? "1" : "0"));
				writer.WriteElementString("LineType", ((int)stream.LineType).ToString());
				writer.WriteElementString("TrunkCount", stream.TrunkCount.ToString());
				writer.WriteElementString("DtmfType", ((int)stream.DtmfType).ToString());
				writer.WriteElementString("DialMode", ((int)stream.DialMode).ToString());
				// This requires ParentGate to be set. A stream with a null ParentGate throws
				// NullReferenceException here.
				writer.WriteElementString("ParentGate", stream.ParentGate.Id.ToString());
				// Each item is followed by ";", for example codecs 0 and 8 are written as "_0;8;".
				// An empty list is written as "_".
				string templist = "_";
				for (int i = 0; i < stream.CodecList.Count; i++)
				{
					// The cast to int throws InvalidCastException if CodecList holds anything
					// other than boxed ints.
					int codecid = (int)stream.CodecList[i];
					templist = templist + codecid.ToString() + ";";
				}
				writer.WriteElementString("CodecList", templist);
				templist = "_";
				if (stream.NumAliases != null)
				{
					for (int i = 0; i < stream.NumAliases.Count; i++)
					{
						string item = (string)stream.NumAliases[i];
						templist = templist + item + ";";
					}
				}
				writer.WriteElementString("NumAliases", templist);
				lanvaria.Objects.ExtLineItemCollection.WriteToXml(writer, stream.ExtLines, "ExtLines");
				lanvaria.Objects.IntLineItemCollection.WriteToXml(writer, stream.IntLines, "IntLines");
			}
			writer.WriteEndElement();
		}
		///<summary>
		///Метод, читает из объекта XmlReader данные объекта 
		///</summary>
		///<param name="reader">Указатель читаемого потока XML</param>
		///<param name="version">Версия сборки</param>
		///
		public static CSipChannelStream ReadFromXml(XmlTextReader reader, double version)
		{
			CSipChannelStream stream = null;
			// The reader is positional: it relies on the exact element order and whitespace that
			// WriteToXml produces, so each Read() steps over one start tag, text node or end tag.
			// Reordering, adding or removing an element in WriteToXml shifts every later field
			// read here.
			reader.Read();
			//смотрим атрибут IsNull (если IsNull=false, создаем объект)
			if (reader.MoveToAttribute("IsNull"))
			{
				// When IsNull is "1", no child data follows and the method returns null. The
				// caller collection skips null results.
				if (reader.Value == "0")
				{
					stream = new CSipChannelStream();
					// This first Read() moves past the group element to the Id start tag. The next
					// one lands on the Id text node.
					reader.Read();// переходим к следующему элементу				
					//---- Данные объекта ---//
					reader.Read();
					stream.Id = new Guid(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					// Every string value is written with a leading "_" so that an empty value
					// still produces a text node. Remove(0, 1) strips that marker again, for
					// example "_trunk1" becomes "trunk1" and "_" becomes "".
					stream.Name = reader.Value.Remove(0, 1);
					reader.Read();
					// DisplayName and UserName exist only in files of version 80615 or later.
					// Older files go straight from Name to Login.
					if (version >= 80615)
					{
						reader.Read();
						reader.Read();
						stream.DisplayName = reader.Value.Remove(0, 1);
						reader.Read();
						reader.Read();
						reader.Read();
						stream.UserName = reader.Value.Remove(0, 1);
						reader.Read();
					}
					reader.Read();
					reader.Read();
					stream.Login = reader.Value.Remove(0, 1);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.Password = reader.Value.Remove(0, 1);
					reader.Read();
					// Files older than 80615 have no DisplayName or UserName, so both are filled
					// from Login to keep them non-empty.
					if (version < 80615)
					{
						stream.DisplayName = stream.Login;
						stream.UserName = stream.Login;
					}
					// DefaultCallerId is present only from version 80616. For older files it keeps
					// its initial empty value.
					if (version >= 80616)
					{
						reader.Read();
						reader.Read();
						stream.DefaultCallerId = reader.Value.Remove(0, 1);
						reader.Read();
					}
					// Enabled is present only from version 80612. For older files it keeps its
					// default of true.
					if (version >= 80612)
					{
						reader.Read();
						reader.Read();
						stream.Enabled = (reader.Value == "1");
						reader.Read();
					}
					reader.Read();
					reader.Read();
					stream.LineType = (lanvaria.Objects.ESipStreamLineType)int.Parse(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.TrunkCount = int.Parse(reader.Value);
					reader.Read();
					reader.Read();
					reader.Read();
					stream.DtmfType = (ESipStreamDtmfType)int.Parse(reader.Value);
					reader.Read();
					// DialMode is present only from version 91224. For older files it stays at 0.
					if (version >= 91224)
					{
						reader.Read();
						reader.Read();
						stream.DialMode = (lanvaria.Objects.ESipStreamDialMode)int.Parse(reader.Value);
						reader.Read();
					}
					reader.Read();
					reader.Read();
					// The ParentGate element is skipped and its stored Id is not resolved here, so
					// a stream read from XML has no gate until the caller assigns one.
					stream.ParentGate = null;
					reader.Read();
					reader.Read();
					reader.Read();
					// CodecList is stored as "_" followed by items that each end in ";", for
					// example "_0;8;" is read back as codecs 0 and 8. An empty segment (";;") is
					// skipped.
					string codeclist = reader.Value.Remove(0, 1);
					stream.CodecList.Clear();
					while (codeclist.Length > 0)
					{
						int currindex = codeclist.IndexOf(";");
						if (currindex > 0)
						{
							int currval = int.Parse(codeclist.Substring(0, currindex));
							stream.CodecList.Add(currval);
						}
						// Text after the last ";" has no terminator, so the loop stops there and
						// that text is dropped.
						if (currindex < 0)
							break;
						codeclist = codeclist.Remove(0, currindex + 1);
					}
					reader.Read();

					// NumAliases are present only from version 120327. For older files the
					// property stays null, because the constructor does not create it.
					if (version >= 120327)
					{
						reader.Read();
						reader.Read();
						string tmp_aliaslist = reader.Value.Remove(0, 1);
						stream.NumAliases = new ArrayList();
						while (tmp_aliaslist.Length > 0)
						{
							int currindex = tmp_aliaslist.IndexOf(";");
							if (currindex > 0)
							{
								// Aliases are trimmed, so "_ 100 ;200;" gives "100" and "200".
								string currval = tmp_aliaslist.Substring(0, currindex).Trim();
								stream.NumAliases.Add(currval);
							}
							if (currindex < 0)
								break;
							tmp_aliaslist = tmp_aliaslist.Remove(0, currindex + 1);
						}
						reader.Read();
					}

					// Both line collections are present only from version 80529. Older files keep
					// the empty collections created by the constructor.
					if (version >= 80529)
					{
						stream.ExtLines = lanvaria.Objects.ExtLineItemCollection.ReadFromXml(reader, version);
						stream.IntLines = lanvaria.Objects.IntLineItemCollection.ReadFromXml(reader, version);
					}

					// Consumes the closing tag of the group element so the next reader call starts
					// at the following sibling.
					reader.Read();// закрываем тэг
				}
			}
			return stream;
		}
	}
}
