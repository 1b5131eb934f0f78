using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace lanvaria.Objects
{
	public partial class CTimePeriods
	{
		/// <summary>The periods as XML (the work week as the system settings keep it).</summary>
		public string ToXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("periods");
			doc.AppendChild(root);
			if (PeriodArray != null)
				foreach (TimePeriod p in PeriodArray)
				{
					XmlElement e = doc.CreateElement("period");
					e.SetAttribute("day", ((int)p.WeekDay).ToString(CultureInfo.InvariantCulture));
					e.SetAttribute("start", p.StartTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
					e.SetAttribute("finish", p.FinishTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
					root.AppendChild(e);
				}
			return doc.OuterXml;
		}

		/// <summary>Takes the periods of ToXml's text (none for an empty one).</summary>
		public void FromXml(string xml)
		{
			PeriodArray = new ArrayList();
			if (String.IsNullOrEmpty(xml)) return;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("period"))
			{
				DateTime start = DateTime.ParseExact(e.GetAttribute("start"), "HH:mm:ss", CultureInfo.InvariantCulture);
				DateTime finish = DateTime.ParseExact(e.GetAttribute("finish"), "HH:mm:ss", CultureInfo.InvariantCulture);
				PeriodAdd(new TimePeriod((DayOfWeek)int.Parse(e.GetAttribute("day"), CultureInfo.InvariantCulture), start, finish));
			}
		}
	}
}
