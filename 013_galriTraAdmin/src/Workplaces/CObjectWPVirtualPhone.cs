/*
 * Models a virtual phone on the workplace plan. It links to a parent room and two other parent
 * objects, and holds a line guid, an account number, default and websocket user references and a
 * list of stream line guids. WriteToXml always writes all of these after the base fields.
 * ReadFromXml reads them back in the same order and skips the fields that files below a given
 * version number lack. Parent links are read from id codes, and UpdateRelationObjects later swaps
 * each one for the script's object with that id.
 */
using System;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Xml;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
	[Serializable]
	public class CObjectWPVirtualPhone : CObjectWP, IWP, IWPPhone, IWPDefaultUser, IWPWebsockUser
	{
		private CObjectWPRoom m_ParentRoom;

		private Guid m_LineGuid = Guid.Empty;

		private CIntLine m_IntLine;

		private CObjectWP m_ParentLogic;

		private CObjectWP m_ParentVirtual;

		private string m_AccountNumber = "";

		private CGuidString m_Department;

		private CGuidString m_DefaultUser;

		private CGuidString m_WebsockUser;

		private ArrayList m_StreamLines;

		public CObjectWPRoom ParentRoom
		{
			get
			{
				return m_ParentRoom;
			}
			set
			{
				m_ParentRoom = value;
			}
		}

		public Guid LineGuid
		{
			get
			{
				return m_LineGuid;
			}
			set
			{
				m_LineGuid = value;
			}
		}

		public CIntLine IntLine
		{
			get
			{
				return m_IntLine;
			}
			set
			{
				m_IntLine = value;
			}
		}

		public CObjectWP ParentLogic
		{
			get
			{
				return m_ParentLogic;
			}
			set
			{
				m_ParentLogic = value;
			}
		}

		public CObjectWP ParentVirtual
		{
			get
			{
				return m_ParentVirtual;
			}
			set
			{
				m_ParentVirtual = value;
			}
		}

		public string AccountNumber
		{
			get
			{
				return m_AccountNumber;
			}
			set
			{
				m_AccountNumber = value;
			}
		}

		public CGuidString Department
		{
			get
			{
				return m_Department;
			}
			set
			{
				m_Department = value;
			}
		}

		public CGuidString DefaultUser
		{
			get
			{
				return m_DefaultUser;
			}
			set
			{
				m_DefaultUser = value;
			}
		}

		public CGuidString WebsockUser
		{
			get
			{
				return m_WebsockUser;
			}
			set
			{
				m_WebsockUser = value;
			}
		}

		public ArrayList StreamLines
		{
			get
			{
				return m_StreamLines;
			}
			set
			{
				m_StreamLines = value;
			}
		}

		public CObjectWPVirtualPhone()
			: base()
		{
			m_Type = EObjectWPType.wptypeVirtualPhone;
			m_Width = StaticWP.m_SizeVirtualPhoneX;
			m_Height = StaticWP.m_SizeVirtualPhoneY;
			m_ParentRoom = null;
			m_ParentLogic = null;
			m_ParentVirtual = null;
			m_StreamLines = new ArrayList();
		}

		public CObjectWPVirtualPhone(int id, string name, int top, int left, int layer)
			: base(id, name, top, left, layer)
		{
			m_Type = EObjectWPType.wptypeVirtualPhone;
			// Width and height come from the shared virtual phone size and are not taken from the
			// constructor arguments.
			m_Width = StaticWP.m_SizeVirtualPhoneX;
			m_Height = StaticWP.m_SizeVirtualPhoneY;
			m_ParentRoom = null;
			m_ParentLogic = null;
			m_ParentVirtual = null;
			m_StreamLines = new ArrayList();
		}

		/// <summary>
		/// The copy keeps the base fields and the account number but none of the links. Parents and
		/// users are null, and the copy gets a new empty stream line list, so the two objects never
		/// share that list. LineGuid, IntLine and Department are not set here.
		/// </summary>
		public void CopyTo(ref CObjectWPVirtualPhone obj)
		{
			CObjectWP obj2 = obj;
			base.CopyTo(ref obj2);
			obj.ParentRoom = null;
			obj.ParentLogic = null;
			obj.ParentVirtual = null;
			obj.DefaultUser = null;
			obj.WebsockUser = null;
			obj.StreamLines = new ArrayList();
			obj.AccountNumber = m_AccountNumber;
		}

		public override void WriteToXml(XmlTextWriter writer, double version)
		{
			base.WriteToXml(writer, version);
			writer.WriteElementString("Room", GetIdCode(m_ParentRoom));
			writer.WriteElementString("ParentLogic", GetIdCode(m_ParentLogic));
			writer.WriteElementString("ParentVirtual", GetIdCode(m_ParentVirtual));
			writer.WriteElementString("LineGuid", m_LineGuid.ToString());
			// The value is prefixed with an underscore, which ReadFromXml strips with Remove(0,
			// 1). An empty account number is written as a lone underscore.
			writer.WriteElementString("AccountNumber", "_" + m_AccountNumber);
			// A user is written as its Id text, or -1 when absent; ReadFromXml parses anything
			// other than -1 back as a Guid.
			writer.WriteElementString("DefaultUser", (m_DefaultUser == null) ? "-1" : m_DefaultUser.Id.ToString());
			writer.WriteElementString("WebsockUser", (m_WebsockUser == null) ? "-1" : m_WebsockUser.Id.ToString());
			writer.WriteStartElement("StreamLines");
			writer.WriteAttributeString("Quantity", m_StreamLines.Count.ToString());
			for (int i = 0; i < m_StreamLines.Count; i++)
			{
				Guid guid = (Guid)m_StreamLines[i];
				// Child names carry a three-digit index, so the third guid is written as id002.
				writer.WriteElementString("id" + i.ToString("000"), guid.ToString());
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
			m_ParentLogic = ReadObjectCodeFromXml(reader, version);
			m_ParentVirtual = ReadObjectCodeFromXml(reader, version);
			reader.Read();
			reader.Read();
			m_LineGuid = new Guid(reader.Value);
			reader.Read();
			// Files below 80604 have no account number or default user. The websocket user needs
			// 110322, and the stream lines need 80605. A file of version 80604.5, for example,
			// holds the account number and default user but neither the websocket user nor the
			// stream lines.
			if (version >= 80604.0)
			{
				reader.Read();
				reader.Read();
				m_AccountNumber = reader.Value.Remove(0, 1);
				reader.Read();
			}
			if (version >= 80604.0)
			{
				reader.Read();
				reader.Read();
				string value = reader.Value;
				// -1 marks no user; any other text becomes a CGuidString with that guid and an
				// empty string.
				if (value == "-1")
				{
					m_DefaultUser = null;
				}
				else
				{
					m_DefaultUser = new CGuidString(new Guid(value), "");
				}
				reader.Read();
			}
			if (version >= 110322.0)
			{
				reader.Read();
				reader.Read();
				string websockUserId = reader.Value;
				if (websockUserId == "-1")
				{
					m_WebsockUser = null;
				}
				else
				{
					m_WebsockUser = new CGuidString(new Guid(websockUserId), "");
				}
				reader.Read();
			}
			if (version >= 80605.0)
			{
				reader.Read();
				// Quantity says how many guid children follow; each one takes three reads: start
				// tag, text and end tag.
				string attribute = reader.GetAttribute("Quantity");
				int num = int.Parse(attribute);
				// With a Quantity of 0 the writer leaves the element empty and self-closing, with
				// no end tag, so the read past the end tag is made only when guids were read.
				if (num > 0)
				{
					for (int i = 0; i < num; i++)
					{
						reader.Read();
						reader.Read();
						Guid item = new Guid(reader.Value);
						reader.Read();
						m_StreamLines.Add(item);
					}
					reader.Read();
				}
			}
			reader.Read();
		}

		public override void UpdateRelationObjects(CWPScript script)
		{
			base.UpdateRelationObjects(script);
			// Each link becomes the script's object with the same id, or null if none is found.
			// The room cast throws if the object found is not a CObjectWPRoom.
			if (m_ParentRoom != null)
			{
				m_ParentRoom = (CObjectWPRoom)script.FindObjectById(m_ParentRoom.Id);
			}
			if (m_ParentLogic != null)
			{
				m_ParentLogic = script.FindObjectById(m_ParentLogic.Id);
			}
			if (m_ParentVirtual != null)
			{
				m_ParentVirtual = script.FindObjectById(m_ParentVirtual.Id);
			}
		}
	}
}
