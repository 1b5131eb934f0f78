using System;
using System.Xml;

namespace galriTra.CallCenter.Indicators
{
	public partial class IndicatorSettings
	{
		/// <summary>
		/// Reads the settings WriteToXml writes (the view mode, and for each indicator its id, whether
		/// it is active and open, its interval and its selected objects, Guid or int ids) and closes
		/// the reader. Returns null when the XML cannot be read, which is logged.
		/// </summary>
		private static IndicatorSettings ReadFromXml(XmlTextReader reader)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(reader);
				IndicatorSettings res = new IndicatorSettings();
				XmlNode settings = doc.SelectSingleNode("IndicatorModuleSettings/Settings");
				res.ViewMode = (EIndicatorPage)int.Parse(settings.SelectSingleNode("ViewMode").InnerText);
				XmlElement coll = (XmlElement)settings.SelectSingleNode("Collection");
				if (coll.GetAttribute("IsNull") == "1")
				{
					res.Collection = null;
					return res;
				}
				foreach (XmlNode n in coll.ChildNodes)
				{
					if (!(n is XmlElement)) continue;
					IndicatorSetting item = new IndicatorSetting();
					item.Id = new Guid(n.SelectSingleNode("Id").InnerText);
					item.Active = n.SelectSingleNode("Active").InnerText == "1";
					item.Opened = n.SelectSingleNode("Opened").InnerText == "1";
					item.Interval = int.Parse(n.SelectSingleNode("Interval").InnerText);
					XmlElement objs = (XmlElement)n.SelectSingleNode("SelectedObjects");
					if (objs.GetAttribute("IsNull") == "1")
						item.SelectedObjects = null;
					else
						foreach (XmlNode o in objs.ChildNodes)
						{
							if (!(o is XmlElement)) continue;
							if (objs.GetAttribute("Type") == ((int)EIdType.Guid).ToString()) item.SelectedObjects.Add(new Guid(o.InnerText));
							else item.SelectedObjects.Add(int.Parse(o.InnerText));
						}
					res.Collection.Add(item);
				}
				return res;
			}
			catch (Exception exc)
			{
				ClientStatic.Log(exc);
				return null;
			}
			finally
			{
				reader.Close();
			}
		}
	}
}
