using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace lanvaria.Service.ScriptLogicSpace.Talk.Form
{
	/// <summary>
	/// A talk form written to and read from its file (a client form's ClientForms\name.xml, 043):
	/// the form's public read-write properties, and so its groups, lines, cells and elements with
	/// theirs, one V element a value (Name the property, Type the class of an object or a list,
	/// Value a plain value; a variable by its name).
	/// </summary>
	public partial class DataForm
	{
		/// <summary>Writes the form's layout and queries inside the current element.</summary>
		public void WriteToXml(XmlTextWriter writer, double version)
		{
			WriteProperties(writer, this);
		}

		/// <summary>
		/// Reads a form written by WriteToXml: the reader stands at the file's root element, the form
		/// in its FormProps element; null when the form was written empty (IsNull). A variable is the
		/// script's of that name (a new one when there is no script or no such variable).
		/// </summary>
		public static DataForm ReadFromXml(XmlTextReader reader, double version, CScriptHandle script)
		{
			while (!(reader.NodeType == XmlNodeType.Element && reader.Name == "FormProps"))
				if (!reader.Read()) return null;
			if (string.Equals(reader.GetAttribute("IsNull"), bool.TrueString, StringComparison.OrdinalIgnoreCase)) return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(reader.ReadSubtree());
			DataForm form = new DataForm();
			ReadProperties(doc.DocumentElement, form, script);
			return form;
		}

		private static void WriteProperties(XmlWriter writer, object o)
		{
			foreach (PropertyInfo pi in o.GetType().GetProperties())
			{
				if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0) continue;
				WriteValue(writer, pi.Name, pi.GetValue(o, null));
			}
		}

		private static void WriteValue(XmlWriter writer, string name, object v)
		{
			writer.WriteStartElement("V");
			if (name != null) writer.WriteAttributeString("Name", name);
			if (v == null)
				writer.WriteAttributeString("Null", "true");
			else if (v is CVariable)
			{
				writer.WriteAttributeString("Variable", ((CVariable)v).Name);
				writer.WriteAttributeString("VarType", ((int)((CVariable)v).VarType).ToString(CultureInfo.InvariantCulture));
			}
			else if (v is System.Drawing.Color)
				writer.WriteAttributeString("Argb", ((System.Drawing.Color)v).ToArgb().ToString(CultureInfo.InvariantCulture));
			else if (v is string || v is Enum || v.GetType().IsPrimitive || v is decimal || v is Guid || v is DateTime)
			{
				writer.WriteAttributeString("Type", v.GetType().FullName);
				writer.WriteAttributeString("Value", v is DateTime ? ((DateTime)v).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteAttributeString("Type", v.GetType().FullName);
				if (v is IList)
					foreach (object i in (IList)v) WriteValue(writer, null, i);
				else
					WriteProperties(writer, v);
			}
			writer.WriteEndElement();
		}

		private static void ReadProperties(XmlElement e, object o, CScriptHandle script)
		{
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement c = n as XmlElement;
				if (c == null) continue;
				PropertyInfo pi = o.GetType().GetProperty(c.GetAttribute("Name"));
				if (pi == null || !pi.CanWrite) continue;
				pi.SetValue(o, ReadValue(c, script), null);
			}
		}

		private static object ReadValue(XmlElement e, CScriptHandle script)
		{
			if (e.GetAttribute("Null") == "true") return null;
			if (e.HasAttribute("Variable"))
			{
				string name = e.GetAttribute("Variable");
				if (script != null)
					foreach (CVariable cv in script.Variables)
						if (cv.Name == name) return cv;
				return new CVariable(name, (EVarType)int.Parse(e.GetAttribute("VarType"), CultureInfo.InvariantCulture));
			}
			if (e.HasAttribute("Argb")) return System.Drawing.Color.FromArgb(int.Parse(e.GetAttribute("Argb"), CultureInfo.InvariantCulture));
			Type t = FindType(e.GetAttribute("Type"));
			if (t == null) return null;
			if (e.HasAttribute("Value"))
			{
				string s = e.GetAttribute("Value");
				if (t == typeof(string)) return s;
				if (t.IsEnum) return Enum.Parse(t, s);
				if (t == typeof(Guid)) return new Guid(s);
				if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
			}
			object v = Activator.CreateInstance(t, true);
			if (v is IList)
			{
				foreach (XmlNode n in e.ChildNodes)
					if (n is XmlElement) ((IList)v).Add(ReadValue((XmlElement)n, script));
			}
			else
				ReadProperties(e, v, script);
			return v;
		}

		private static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type t = typeof(DataForm).Assembly.GetType(name) ?? Type.GetType(name);
			if (t != null) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(name);
				if (t != null) return t;
			}
			return null;
		}
	}
}
