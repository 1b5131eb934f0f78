using System;
using System.Xml;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form
{
	/// <summary>A talk form written to and read from its file (a client form's ClientForms\name.xml, 043).</summary>
	public partial class DataForm
	{
		/// <summary>Writes the form's groups, their elements' identifiers and its queries inside the current element.</summary>
		public void WriteToXml(XmlTextWriter writer, double version)
		{
			foreach (object o in ItemCollection)
			{
				DataGroup g = o as DataGroup;
				if (g == null) continue;
				writer.WriteStartElement("Group");
				writer.WriteAttributeString("Name", g.Name);
				writer.WriteAttributeString("Caption", g.Caption);
				writer.WriteEndElement();
			}
			writer.WriteStartElement("Save");
			writer.WriteAttributeString("LoadQuery", GroupData.LoadQuery);
			writer.WriteAttributeString("SaveQuery", GroupData.SaveQuery);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads a form written by WriteToXml: the reader stands at the file's root element, the form
		/// in its FormProps element; null when the form was written empty (IsNull).
		/// </summary>
		public static DataForm ReadFromXml(XmlTextReader reader, double version, CScriptHandle script)
		{
			while (!(reader.NodeType == XmlNodeType.Element && reader.Name == "FormProps"))
				if (!reader.Read()) return null;
			if (string.Equals(reader.GetAttribute("IsNull"), bool.TrueString, StringComparison.OrdinalIgnoreCase)) return null;
			DataForm form = new DataForm();
			if (reader.IsEmptyElement) return form;
			int depth = reader.Depth;
			DataGroup group = null;
			while (reader.Read() && reader.Depth > depth)
			{
				if (reader.NodeType != XmlNodeType.Element) continue;
				switch (reader.Name)
				{
					case "Group":
						group = new DataGroup() { Name = reader.GetAttribute("Name") ?? "", Caption = reader.GetAttribute("Caption") ?? "" };
						form.ItemCollection.Add(group);
						break;
					case "Save":
						form.GroupData.LoadQuery = reader.GetAttribute("LoadQuery") ?? "";
						form.GroupData.SaveQuery = reader.GetAttribute("SaveQuery") ?? "";
						break;
				}
			}
			return form;
		}
	}
}
