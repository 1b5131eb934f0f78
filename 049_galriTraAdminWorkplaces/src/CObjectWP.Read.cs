using System;
using System.Collections;
using System.Xml;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
	/// <summary>
	/// The readers of the map's objects 049 keeps, the counterparts of their WriteToXml: each
	/// reads its elements in the order written, node by node as the other objects do (the
	/// reader stays on the object's end element).
	/// </summary>
	internal static class WPXml
	{
		/// <summary>The text of the next element (start, text, end).</summary>
		public static string Text(XmlTextReader reader)
		{
			reader.Read();
			reader.Read();
			string v = reader.Value;
			reader.Read();
			return v;
		}

		/// <summary>A string written with its leading underscore.</summary>
		public static string Str(XmlTextReader reader)
		{
			string v = Text(reader);
			return v.Length > 0 ? v.Substring(1) : v;
		}

		/// <summary>A user written by id, "-1" for none (its name comes with the map's user links).</summary>
		public static CGuidString User(XmlTextReader reader)
		{
			string v = Text(reader);
			return v == "-1" ? null : new CGuidString(new Guid(v), "");
		}
	}

	public partial class CObjectWPIpPhone
	{
		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
			m_ParentLogic = ReadObjectCodeFromXml(reader, version);
			m_ParentLAN = (IWPParentLAN)ReadObjectCodeFromXml(EObjectWPType.wptypeServer, reader, version);
			m_LineGuid = new Guid(WPXml.Text(reader));
			m_Enabled = WPXml.Text(reader) == "1";
			m_UseRegistration = WPXml.Text(reader) == "1";
			m_AccountName = WPXml.Str(reader);
			m_AccountPass = WPXml.Str(reader);
			m_Address = WPXml.Str(reader);
			m_DefaultUser = WPXml.User(reader);
			m_WebsockUser = WPXml.User(reader);
			m_CodecList = new ArrayList();
			foreach (string c in WPXml.Str(reader).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				m_CodecList.Add(int.Parse(c));
			reader.Read();
		}
	}

	public partial class CObjectWPAnalogPhone
	{
		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
			m_ParentLogic = ReadObjectCodeFromXml(reader, version);
			m_ParentFXS = ReadObjectCodeFromXml(reader, version);
			m_LineGuid = new Guid(WPXml.Text(reader));
			m_DefaultUser = WPXml.User(reader);
			m_WebsockUser = WPXml.User(reader);
			reader.Read();
		}
	}

	public partial class CObjectWPUSBPhone
	{
		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
			m_ParentLogic = ReadObjectCodeFromXml(reader, version);
			m_LineGuid = new Guid(WPXml.Text(reader));
			reader.Read();
		}
	}

	public partial class CObjectWPSipGate
	{
		public override void ReadFromXml(XmlTextReader reader, double version, CWPScript script)
		{
			base.ReadFromXml(reader, version, script);
			m_GUID = new Guid(WPXml.Text(reader));
			m_ParentRoom = (CObjectWPRoom)ReadObjectCodeFromXml(EObjectWPType.wptypeRoom, reader, version);
			m_ParentLAN = (IWPParentLAN)ReadObjectCodeFromXml(EObjectWPType.wptypeServer, reader, version);
			m_Address = WPXml.Str(reader);
			m_RegType = (ESipGateRegType)int.Parse(WPXml.Text(reader));
			m_HandleUnknownIncoming = WPXml.Text(reader) == "1";
			m_RegistrationExpireTimeout = int.Parse(WPXml.Text(reader));
			m_SipProxyAddress = WPXml.Str(reader);
			m_SipProxyLogin = WPXml.Str(reader);
			m_SipProxyPassword = WPXml.Str(reader);
			m_Aliases = new ArrayList();
			reader.Read();
			reader.MoveToNextAttribute();
			int count = int.Parse(reader.Value);
			for (int i = 0; i < count; i++)
			{
				reader.Read();
				reader.MoveToNextAttribute();
				m_Aliases.Add(reader.Value);
			}
			if (count > 0) reader.Read();
			m_SipStreams = CSipChannelStreamCollection.ReadFromXml(reader, version);
			m_TCPColl = ObjectWPItemCollection.ReadFromXml(reader, version);
			reader.Read();
		}
	}
}
