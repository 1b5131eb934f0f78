using System;
using System.Collections;
using lanvaria.Objects;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>How a script object sends e-mail: through an SMTP server or the built-in mail client.</summary>
	public enum EEmailSendType
	{
		None = 0,
		SMTP = 1,
		MailClient = 2,
	}

	/// <summary>How a script object receives e-mail: from a POP3 or IMAP4 server, or through the built-in mail client.</summary>
	public enum EEmailReceiveType
	{
		None = 0,
		POP3 = 1,
		IMAP4 = 2,
		MailClient = 3,
	}

	/// <summary>
	/// Whose server a script object's connection (SMTP, proxy, messenger) goes through: the
	/// operator's own (0), the common one of the general settings (1), or one of its own (2).
	/// </summary>
	public enum EProxyType
	{
		None = 0,
		Common = 1,
		Separate = 2,
		Special = Separate,
		SpecialConnectionSettings = Separate,
		special = Separate,
		Custom = Separate,
		PROXY_ICQ = Separate,
	}

	/// <summary>The SMTP server a script object sends e-mail through.</summary>
	[Serializable]
	public class CEMailSMTPSettings
	{
		public EEmailSendType EmailSendType { get; set; } = EEmailSendType.SMTP;
		/// <summary>Whose SMTP server: the common one or one of its own (SMTPAddress, SMTPPort…).</summary>
		public EProxyType SMTPType { get; set; } = EProxyType.Common;
		public string SMTPAddress { get; set; } = "";
		public int SMTPPort { get; set; } = 25;
		public CArgument SMTPLogin { get; set; } = new CArgument();
		public CArgument SMTPPassword { get; set; } = new CArgument();
		public bool UseAuthorization { get; set; }
		public bool UseSSLAuthorization { get; set; }

		public override string ToString()
		{
			return SMTPType == EProxyType.Separate ? SMTPAddress + ":" + SMTPPort : "-";
		}
	}

	/// <summary>The mail server a script object receives e-mail from.</summary>
	[Serializable]
	public class CEMailReceiveSettings
	{
		public EEmailReceiveType EmailReceiveType { get; set; } = EEmailReceiveType.POP3;
		/// <summary>Whose mail server: the common one or one of its own (Address, Port…).</summary>
		public EProxyType ServerSettingsType { get; set; } = EProxyType.Common;
		public string Address { get; set; } = "";
		public int Port { get; set; } = 110;
		public bool UseAuthorization { get; set; }
		public bool UseSSLAuthorization { get; set; }
		public string Login { get; set; } = "";
		public string Password { get; set; } = "";

		public override string ToString()
		{
			return ServerSettingsType == EProxyType.Separate ? Address + ":" + Port : "-";
		}
	}

	/// <summary>The proxy a script object's connection goes through: none, the common one, or one of its own.</summary>
	[Serializable]
	public class CProxySettings
	{
		public EProxyType ServerSettingsType { get; set; } = EProxyType.None;
		public string ProxyServer { get; set; } = "";
		public string ProxyPort { get; set; } = "";
		public bool UseAuthorization { get; set; }
		public string ProxyLogin { get; set; } = "";
		public string ProxyPassword { get; set; } = "";
		public EIMProxyProtocol ProxyProtocol { get; set; }

		public override string ToString()
		{
			return ServerSettingsType == EProxyType.Separate ? ProxyServer + ":" + ProxyPort : "-";
		}
	}

	/// <summary>The ICQ account a script object sends messages from.</summary>
	[Serializable]
	public class CICQUserSettings
	{
		public string UIN { get; set; } = "";
		public string UINPassword { get; set; } = "";
		public EProxyType UINType { get; set; } = EProxyType.Common;
		public CProxySettings Proxy { get; set; } = new CProxySettings();

		public override string ToString()
		{
			return UIN;
		}
	}

	/// <summary>The Jabber account a script object sends messages from.</summary>
	[Serializable]
	public class CJabberUserSettings
	{
		public string JID { get; set; } = "";
		public string JIDPassword { get; set; } = "";
		public EProxyType JIDType { get; set; } = EProxyType.Common;
		public string ServerAddress { get; set; } = "";
		public int ServerPort { get; set; } = 5222;

		public override string ToString()
		{
			return JID;
		}
	}

	/// <summary>The HTTP server an XML query of a script goes to: its address, the proxy on the way, the basic authorisation.</summary>
	[Serializable]
	public class CXMLConnection
	{
		public CArgument Address { get; set; } = new CArgument();
		/// <summary>No proxy, the common one, or its own (ProxyAddress, ProxyPort…).</summary>
		public EProxyType ProxyType { get; set; } = EProxyType.None;
		public string ProxyAddress { get; set; } = "";
		public int ProxyPort { get; set; }
		/// <summary>Whether the proxy asks for ProxyLogin and ProxyPassword.</summary>
		public bool Authorization { get; set; }
		public string ProxyLogin { get; set; } = "";
		public string ProxyPassword { get; set; } = "";
		/// <summary>Whether the server asks for basic HTTP authorisation (BaseAuthLogin, BaseAuthPass).</summary>
		public bool UseBaseAuthority { get; set; }
		public CArgument BaseAuthLogin { get; set; } = new CArgument();
		public CArgument BaseAuthPass { get; set; } = new CArgument();

		public override string ToString()
		{
			return Address == null ? "" : Address.ToString();
		}
	}

	/// <summary>The addressees of a message: addresses, users, departments and internal numbers (CUserIVR, CGroupIVR, CNumberIVR in Addresses).</summary>
	[Serializable]
	public class CMailBox
	{
		public ArrayList Addresses { get; set; } = new ArrayList();
		public ArrayList User { get; set; } = new ArrayList();
		public ArrayList Group { get; set; } = new ArrayList();

		public override string ToString()
		{
			ArrayList names = new ArrayList();
			foreach (object a in Addresses) names.Add(Convert.ToString(a));
			return string.Join("; ", (string[])names.ToArray(typeof(string)));
		}
	}

	/// <summary>A module of a plugin and the form of it a script object runs.</summary>
	[Serializable]
	public class CPluginModuleForm
	{
		/// <summary>The module id that stands for the WebCRM the server is joined to (its forms and methods are the forms).</summary>
		public static readonly Guid WebCrmGuid = new Guid("5e1c0a7d-3b1f-4c6e-9a52-0c6f1b2d7e41");

		/// <summary>The plugin module (its id and name).</summary>
		public CGuidString Module { get; set; } = new CGuidString();
		/// <summary>The module's form (its key and name).</summary>
		public CTypeKeyValue Form { get; set; } = new CTypeKeyValue();

		public override string ToString()
		{
			return Module == null ? "" : Module.ToString() + (Form == null || Form.Key == "" ? "" : ": " + Form.ToString());
		}
	}

	/// <summary>A parameter a script object hands to a plugin module or takes back: its key, kind and value (an argument, a query, a variable).</summary>
	[Serializable]
	public class CPluginModuleParam
	{
		public string Key { get; set; } = "";
		public int Type { get; set; }
		/// <summary>0 into the module, 1 back from it.</summary>
		public int Direction { get; set; }
		public string ExtraDefinition { get; set; } = "";
		public object Value { get; set; }
		/// <summary>Whether the parameter is handed in (an input the dialog checks).</summary>
		public bool Applied { get; set; } = true;
	}

	/// <summary>Whether a parameter goes into a module or comes back from it (CPluginModuleParam.Direction).</summary>
	public enum EPluginParamDirection
	{
		Input = 0,
		Output = 1,
	}

	/// <summary>Parameters by their keys.</summary>
	[Serializable]
	public class CPluginModuleParamCollection
	{
		private ArrayList m_Items = new ArrayList();

		public ArrayList Items { get { return m_Items; } set { m_Items = value ?? new ArrayList(); } }
		public int Count { get { return m_Items.Count; } }
		public CPluginModuleParam this[int index] { get { return (CPluginModuleParam)m_Items[index]; } }

		public void Add(CPluginModuleParam p)
		{
			m_Items.Add(p);
		}

		public void RemoveAt(int index)
		{
			m_Items.RemoveAt(index);
		}

		public CPluginModuleParam GetByKey(string key)
		{
			foreach (CPluginModuleParam p in m_Items)
				if (p.Key == key) return p;
			return null;
		}

		public void RemoveByKey(string key)
		{
			CPluginModuleParam p = GetByKey(key);
			if (p != null) m_Items.Remove(p);
		}
	}

	/// <summary>The parameters of a plugin module a script object runs: those handed in and those taken back.</summary>
	[Serializable]
	public class CPluginModuleParamData
	{
		public CPluginModuleParamCollection Input { get; set; } = new CPluginModuleParamCollection();
		public CPluginModuleParamCollection Output { get; set; } = new CPluginModuleParamCollection();

		public override string ToString()
		{
			return "(" + Input.Count + "/" + Output.Count + ")";
		}
	}

	/// <summary>The parameters a script object hands to a module (Input) and takes back (Output).</summary>
	[Serializable]
	public class CDynamicProperties
	{
		public CPluginModuleParamCollection Input { get; set; } = new CPluginModuleParamCollection();
		public CPluginModuleParamCollection Output { get; set; } = new CPluginModuleParamCollection();

		public override string ToString()
		{
			return "(" + Input.Count + "/" + Output.Count + ")";
		}
	}
}

namespace lanvaria.Service.ScriptLogicSpace.IVR
{
	/// <summary>How the name of a file of an IVR object is given.</summary>
	public enum EFileNameType
	{
		Const,
		Arg,
		Generate,
		constant = Const,
		from_var = Arg,
		generate = Generate,
	}

	/// <summary>How the folder of a file of an IVR object is given.</summary>
	public enum EPathNameType
	{
		global_category,
		local_category,
		absolute_link,
		filename_path,
		Absolute = absolute_link,
		InFile = filename_path,
	}

	/// <summary>Where a file an IVR object plays is.</summary>
	public enum EFileAddressType
	{
		AttachedToScript,
		Folder,
		Static,
	}
}

namespace lanvaria.Service.ScriptLogicSpace
{
	using lanvaria.Service.ScriptLogicSpace.IVR;

	/// <summary>A file an IVR object plays: where it is and how its name is given.</summary>
	[Serializable]
	public class CAttachedFile
	{
		public EFileAddressType AddressType { get; set; } = EFileAddressType.AttachedToScript;
		public EPathNameType PathNameType { get; set; } = EPathNameType.local_category;
		public EFileNameType FileNameType { get; set; } = EFileNameType.Const;
		public string FilePath { get; set; } = "";
		public string FileNameConst { get; set; } = "";
		public CArgument FolderArg { get; set; } = new CArgument();
		public CArgument FileNameArg { get; set; } = new CArgument();
		/// <summary>The name of the file kept in the script's own folder.</summary>
		public string SelfOwnedFileName { get; set; } = "";

		public override string ToString()
		{
			return FileNameType == EFileNameType.Const ? (FileNameConst != "" ? FileNameConst : FilePath) : FileNameArg.ToString();
		}
	}

	/// <summary>A file an IVR object records into: its folder and name.</summary>
	[Serializable]
	public class CRecordedFile
	{
		public EPathNameType PathNameType { get; set; } = EPathNameType.local_category;
		public EFileNameType FileNameType { get; set; } = EFileNameType.Generate;
		public string FilePath { get; set; } = "";
		public string FileNameConst { get; set; } = "";
		public CArgument FileNameArg { get; set; } = new CArgument();

		public override string ToString()
		{
			if (FileNameType == EFileNameType.Const) return FileNameConst;
			return FileNameArg == null ? "" : FileNameArg.ToString();
		}
	}
}
