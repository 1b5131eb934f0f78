using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace galriTra.Admin.Workplaces.Xml
{
	/// <summary>
	/// The server's IP configuration of the map's gates, streams and phones:
	/// &lt;ipconfig&gt;&lt;item id="..."&gt;&lt;param name="..." value="..."/&gt;…&lt;/item&gt;…&lt;/ipconfig&gt;,
	/// read into a table of id to a table of parameter name to value; a parameter sets the
	/// object's property or field of its name.
	/// </summary>
	public static class XmlIpConfigParser
	{
		public static Hashtable FromXmlString(string xml)
		{
			Hashtable res = new Hashtable();
			if (String.IsNullOrEmpty(xml)) return res;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			foreach (XmlElement item in doc.DocumentElement.SelectNodes("item"))
			{
				Hashtable p = new Hashtable();
				foreach (XmlElement param in item.SelectNodes("param"))
					p[param.GetAttribute("name")] = param.GetAttribute("value");
				res[new Guid(item.GetAttribute("id"))] = p;
			}
			return res;
		}

		public static void UpdateGateByHashparams(CObjectWPSipGate gate, Hashtable hashparams)
		{
			Apply(gate, hashparams);
		}

		public static void UpdateStreamByHashparams(CSipChannelStream stream, Hashtable hashparams)
		{
			Apply(stream, hashparams);
		}

		public static void UpdateIpPhoneByHashparams(CObjectWPIpPhone phone, Hashtable hashparams)
		{
			Apply(phone, hashparams);
		}

		private static void Apply(object target, Hashtable hashparams)
		{
			foreach (DictionaryEntry e in hashparams)
			{
				string name = e.Key as string;
				PropertyInfo p = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.CanWrite)
				{
					p.SetValue(target, Convert(e.Value as string, p.PropertyType), null);
					continue;
				}
				FieldInfo f = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
				if (f != null) f.SetValue(target, Convert(e.Value as string, f.FieldType));
			}
		}

		private static object Convert(string value, Type type)
		{
			if (type == typeof(string)) return value;
			if (type == typeof(bool)) return value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
			if (type.IsEnum) return Enum.Parse(type, value);
			if (type == typeof(Guid)) return new Guid(value);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
