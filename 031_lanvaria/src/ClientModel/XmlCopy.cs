using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>Writes the public fields of a data object as XML and reads them back into one.</summary>
	internal static class XmlCopy
	{
		public static MemoryStream Write(object o)
		{
			MemoryStream ms = new MemoryStream();
			new XmlSerializer(o.GetType()).Serialize(ms, o);
			ms.Position = 0;
			return ms;
		}

		public static void Read(object target, Stream stream)
		{
			object o = new XmlSerializer(target.GetType()).Deserialize(stream);
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!f.IsDefined(typeof(XmlIgnoreAttribute), true)) f.SetValue(target, f.GetValue(o));
			}
		}
	}
}
