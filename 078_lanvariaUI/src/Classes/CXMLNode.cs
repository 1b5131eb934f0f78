using System.Collections.Generic;
using System.Xml;

namespace lanvaria.UI.Classes
{
	/// <summary>
	/// An element of an XML file read whole by CStatic.ParseXML: its name, its own text, its
	/// attributes and its child elements in file order.
	/// </summary>
	public class CXMLNode
	{
		public string Name = "";
		public string Value = null;
		public readonly CXMLAttributes Attributes = new CXMLAttributes();
		public readonly List<CXMLNode> Children = new List<CXMLNode>();

		public CXMLNode(XmlElement element)
		{
			Name = element.Name;
			foreach (XmlAttribute attribute in element.Attributes)
				Attributes.Add(new CXMLAttribute(attribute.Name, attribute.Value));
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child is XmlElement)
					Children.Add(new CXMLNode((XmlElement)child));
				else if (child is XmlText || child is XmlCDataSection)
					Value = (Value ?? "") + child.Value;
			}
		}
	}

	public class CXMLAttribute
	{
		public readonly string Name;
		public readonly string Value;

		public CXMLAttribute(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}

	public class CXMLAttributes : List<CXMLAttribute>
	{
		/// <summary>
		/// The first attribute of that name, or null.
		/// </summary>
		public CXMLAttribute GetByName(string name)
		{
			foreach (CXMLAttribute attribute in this)
				if (attribute.Name == name)
					return attribute;
			return null;
		}
	}
}
