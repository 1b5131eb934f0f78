using System;
using System.Collections;
using System.IO;
using System.Xml;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The client's settings that last from one run to the next, kept in the work folder
	/// (LastSettings.xml): read at the start, written when the client ends.
	/// </summary>
	public static class LastSettings
	{
		private static readonly Hashtable m_Values = Hashtable.Synchronized(new Hashtable());

		private static string FilePath
		{
			get { return Path.Combine(LanvariaApp.WorkDirectory, "LastSettings.xml"); }
		}

		public static void InitAtStartUp()
		{
			m_Values.Clear();
			try
			{
				if (!File.Exists(FilePath)) return;
				XmlDocument doc = new XmlDocument();
				doc.Load(FilePath);
				foreach (XmlElement e in doc.DocumentElement.SelectNodes("item"))
					m_Values[e.GetAttribute("key")] = e.GetAttribute("value");
			}
			catch (Exception ex)
			{
				ClientStatic.Log("LastSettings were not read", ex);
			}
		}

		public static void Save()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("settings");
				doc.AppendChild(root);
				foreach (DictionaryEntry de in new Hashtable(m_Values))
				{
					XmlElement e = doc.CreateElement("item");
					e.SetAttribute("key", (string)de.Key);
					e.SetAttribute("value", (string)de.Value);
					root.AppendChild(e);
				}
				doc.Save(FilePath);
			}
			catch (Exception ex)
			{
				ClientStatic.Log("LastSettings were not saved", ex);
			}
		}

		public static string Get(string key, string def)
		{
			return m_Values.ContainsKey(key) ? (string)m_Values[key] : def;
		}

		public static void Set(string key, string value)
		{
			m_Values[key] = value;
		}
	}
}
