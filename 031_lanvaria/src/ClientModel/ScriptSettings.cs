using System;
using System.Collections;

namespace lanvaria.Service.ScriptLogicSpace
{
	/// <summary>How a script object sends e-mail: through the server's general settings or its own SMTP server.</summary>
	public enum EEmailSendType
	{
		Common,
		Custom,
	}

	/// <summary>How a script object receives e-mail: through the server's general settings, its own server, or the mail client.</summary>
	public enum EEmailReceiveType
	{
		Common,
		Custom,
		MailClient,
	}

	/// <summary>Which proxy a script object's connection goes through.</summary>
	public enum EProxyType
	{
		None,
		Common,
		Custom,
		Separate,
		Special,
		SpecialConnectionSettings = Special,
		special = Special,
		PROXY_ICQ = Separate,
	}

	/// <summary>Where a web form comes from.</summary>
	public enum EWebFormSrcType
	{
		Local,
		Link,
	}

	/// <summary>The SMTP server a script object sends e-mail through.</summary>
	[Serializable]
	public class CEMailSMTPSettings
	{
		public EEmailSendType EmailSendType { get; set; } = EEmailSendType.Common;
		public string SMTPAddress { get; set; } = "";
		public int SMTPPort { get; set; } = 25;
		public string SMTPLogin { get; set; } = "";
		public string SMTPPassword { get; set; } = "";
		public bool UseAuthorization { get; set; }
		public bool UseSSLAuthorization { get; set; }

		public override string ToString()
		{
			return EmailSendType == EEmailSendType.Common ? "-" : SMTPAddress + ":" + SMTPPort;
		}
	}

	/// <summary>The mail server a script object receives e-mail from.</summary>
	[Serializable]
	public class CEMailReceiveSettings
	{
		public EEmailReceiveType EmailReceiveType { get; set; } = EEmailReceiveType.Common;
		public string ServerAddress { get; set; } = "";
		public int ServerPort { get; set; } = 110;
		public string Login { get; set; } = "";
		public string Password { get; set; } = "";
		public bool UseSSLAuthorization { get; set; }

		public override string ToString()
		{
			return EmailReceiveType == EEmailReceiveType.Custom ? ServerAddress + ":" + ServerPort : "-";
		}
	}

	/// <summary>The proxy a script object's connection goes through.</summary>
	[Serializable]
	public class CProxySettings
	{
		public EProxyType ProxyType { get; set; } = EProxyType.None;
		public string ProxyAddress { get; set; } = "";
		public int ProxyPort { get; set; }
		public string ProxyLogin { get; set; } = "";
		public string ProxyPassword { get; set; } = "";
		public string ProxyProtocol { get; set; } = "";

		public override string ToString()
		{
			return ProxyType == EProxyType.None ? "-" : ProxyAddress + ":" + ProxyPort;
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

	/// <summary>The HTTP server an XML query of a script goes to.</summary>
	[Serializable]
	public class CXMLConnection
	{
		public string Address { get; set; } = "";
		public EProxyType ProxyType { get; set; } = EProxyType.None;
		public CProxySettings Proxy { get; set; } = new CProxySettings();
		public bool Authorization { get; set; }
		public string BaseAuthLogin { get; set; } = "";
		public string BaseAuthPassword { get; set; } = "";

		public override string ToString()
		{
			return Address;
		}
	}

	/// <summary>Where a web form of a talk script comes from.</summary>
	[Serializable]
	public class CWebFormSource
	{
		public EWebFormSrcType SourceType { get; set; } = EWebFormSrcType.Local;
		public string Link { get; set; } = "";
		public string FileName { get; set; } = "";
		public bool UseProxy { get; set; }
		public string ProxyServer { get; set; } = "";
		public int ProxyPort { get; set; }
		public string ProxyLogin { get; set; } = "";
		public string ProxyPassword { get; set; } = "";

		public override string ToString()
		{
			return SourceType == EWebFormSrcType.Local ? FileName : Link;
		}
	}

	/// <summary>The addressees of an e-mail or a message: addresses, users and groups.</summary>
	[Serializable]
	public class CMailBox
	{
		public ArrayList Addresses { get; set; } = new ArrayList();
		public ArrayList User { get; set; } = new ArrayList();
		public ArrayList Group { get; set; } = new ArrayList();

		public override string ToString()
		{
			return string.Join("; ", (string[])Addresses.ToArray(typeof(string)));
		}
	}

	/// <summary>A module (form) of a plugin a script object runs, with its parameters.</summary>
	[Serializable]
	public class CPluginModuleForm
	{
		public Guid Module { get; set; } = Guid.Empty;
		public string Form { get; set; } = "";
		public string Name { get; set; } = "";
		/// <summary>The parameters (CPluginModuleParamData).</summary>
		public ArrayList Params { get; set; } = new ArrayList();

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A parameter of a plugin module and its value.</summary>
	[Serializable]
	public class CPluginModuleParamData
	{
		public string Name { get; set; } = "";
		public CArgument Value { get; set; } = new CArgument();
	}

	/// <summary>The parameters a script object hands to a module (Input) and takes back (Output).</summary>
	[Serializable]
	public class CDynamicProperties
	{
		public ArrayList Input { get; set; } = new ArrayList();
		public ArrayList Output { get; set; } = new ArrayList();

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
			return FileNameType == EFileNameType.Const ? FileNameConst : FileNameArg.ToString();
		}
	}
}
