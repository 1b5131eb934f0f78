using System;
using System.Collections.Generic;
using System.Xml;

namespace lanvaria.Objects
{
	/// <summary>The GSM lines of a server on the office network map.</summary>
	[Serializable]
	public class GSMLineItemCollection : List<CExtLine>
	{
		public static void WriteToXml(XmlTextWriter writer, GSMLineItemCollection coll, string name)
		{
			LineListXml.Write(writer, coll == null ? null : coll.ConvertAll(l => l.ID), name);
		}

		public static GSMLineItemCollection ReadFromXml(XmlTextReader reader, double version)
		{
			GSMLineItemCollection res = new GSMLineItemCollection();
			foreach (Guid id in LineListXml.Read(reader)) res.Add(new CExtLine() { ID = id });
			return res;
		}
	}

	/// <summary>The external lines of a server on the office network map, kept in its file by id.</summary>
	public partial class ExtLineItemCollection
	{
		public static void WriteToXml(XmlTextWriter writer, ExtLineItemCollection coll, string name)
		{
			LineListXml.Write(writer, coll == null ? null : coll.ConvertAll(l => l.ID), name);
		}

		/// <summary>The lines of the element by id (the server's lines give the rest).</summary>
		public static ExtLineItemCollection ReadFromXml(XmlTextReader reader, double version)
		{
			ExtLineItemCollection res = new ExtLineItemCollection();
			foreach (Guid id in LineListXml.Read(reader)) res.Add(new CExtLine() { ID = id });
			return res;
		}
	}

	/// <summary>The internal lines of a server on the office network map, kept in its file by id.</summary>
	public partial class IntLineItemCollection
	{
		public static void WriteToXml(XmlTextWriter writer, IntLineItemCollection coll, string name)
		{
			LineListXml.Write(writer, coll == null ? null : coll.ConvertAll(l => l.ID), name);
		}

		public static IntLineItemCollection ReadFromXml(XmlTextReader reader, double version)
		{
			IntLineItemCollection res = new IntLineItemCollection();
			foreach (Guid id in LineListXml.Read(reader)) res.Add(new CIntLine() { ID = id });
			return res;
		}
	}

	/// <summary>
	/// A list of lines in the map's file: &lt;name Quantity="n"&gt; with a &lt;Line&gt; id each, read
	/// node by node as the map's other lists are (the reader sits just before the element).
	/// </summary>
	internal static class LineListXml
	{
		public static void Write(XmlTextWriter writer, List<Guid> ids, string name)
		{
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Quantity", (ids == null ? 0 : ids.Count).ToString());
			if (ids != null)
				foreach (Guid id in ids) writer.WriteElementString("Line", id.ToString());
			writer.WriteEndElement();
		}

		public static List<Guid> Read(XmlTextReader reader)
		{
			List<Guid> res = new List<Guid>();
			reader.Read();
			reader.MoveToNextAttribute();
			int count = int.Parse(reader.Value);
			for (int i = 0; i < count; i++)
			{
				reader.Read();
				reader.Read();
				res.Add(new Guid(reader.Value));
				reader.Read();
			}
			if (count > 0) reader.Read();
			return res;
		}
	}
}
