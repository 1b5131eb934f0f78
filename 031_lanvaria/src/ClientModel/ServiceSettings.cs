using System;
using System.Collections;
using System.Reflection;
using lanvaria.Objects;

namespace lanvaria.Service
{
	/// <summary>
	/// The server's settings as the client uses them: static fields named as the settings are
	/// (i_TcpListenerPort, s_SMTPAddress …). An instance carries the server's values of them over
	/// the link (GetSettings); Apply takes them into the fields.
	/// </summary>
	[Serializable]
	public partial class ServiceSettings
	{
		/// <summary>The office's working time: periods on days of the week.</summary>
		public static CTimePeriods o_WorkTime = new CTimePeriods();
		/// <summary>The price of a minute of a mobile call (the mobile calls summary).</summary>
		public static double d_PriceMobile;
		/// <summary>Seconds between two refreshes of the resources board.</summary>
		public static int i_ResourceRefreshIntervalSec = 5;
		/// <summary>Whether the resources board shows the lines.</summary>
		public static bool b_ResourceModuleShowLines = true;
		/// <summary>Whether the client may drag virtual lines onto tasks on the resources board.</summary>
		public static bool b_ClientResourcesCanDragVirtualLines = false;
		public static int i_TcpListenerPort = 4080;
		public static string s_WebClientAddressFormat = "";
		public static bool b_CheckUpdateKeyVersions;
		public static string s_SMTPAddress = "";
		public static int i_SMTPPort = 25;
		public static string s_SMTPLogin = "";
		public static string s_SMTPPassword = "";
		public static string s_SMTPFrom = "";
		public static bool b_SMTPUseAuthorization;
		public static bool b_SMTPUseSSLAuthorization;
		/// <summary>Passwords must be strong (Utils.CheckStrongPassword); the user card clears a weak one.</summary>
		public static bool b_UseStrongPasswords;
		/// <summary>The network map asks whether to save an object's properties when its page is left.</summary>
		public static bool b_AskSavePropsWhenTabChange;

		/// <summary>The server's values by setting name.</summary>
		public Hashtable Values = new Hashtable();

		public ServiceSettings()
		{
		}

		public ServiceSettings(Hashtable values)
		{
			Values = new Hashtable(values);
		}

		/// <summary>
		/// Sets each static field that has a value of its name; the server keeps flags as 0/1,
		/// which a bool field takes as false/true, and the working time as its XML (CTimePeriods.ToXml).
		/// </summary>
		public void Apply()
		{
			foreach (DictionaryEntry e in Values)
			{
				FieldInfo f = typeof(ServiceSettings).GetField(e.Key as string ?? "", BindingFlags.Public | BindingFlags.Static);
				if (f == null || e.Value == null) continue;
				object v = e.Value;
				if (f.FieldType == typeof(bool) && v is int) v = (int)v != 0;
				if (f.FieldType == typeof(CTimePeriods) && v is string) { CTimePeriods p = new CTimePeriods(); p.FromXml((string)v); v = p; }
				if (f.FieldType.IsInstanceOfType(v)) f.SetValue(null, v);
			}
		}
	}
}
