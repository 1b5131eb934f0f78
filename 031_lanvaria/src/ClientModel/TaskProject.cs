using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using lanvaria.Objects;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>
	/// A call-centre project: it groups the tasks, abonent lists and scripts of one campaign.
	/// </summary>
	[Serializable]
	public class TaskProject : IComparable
	{
		/// <summary>Where the user results of the project's talks come from.</summary>
		public enum EUserResultMode
		{
			CommonOnly,
			ProjectOnly,
			ProjectWithCommon
		}

		public Guid Id = Guid.Empty;
		public string Name = "";
		public string Description = "";
		public DateTime CreationDT = DateTime.MinValue;
		public EUserResultMode UserResultMode = EUserResultMode.CommonOnly;
		/// <summary>The project's call and text tasks (id and name).</summary>
		public List<CGuidString> Tasks = new List<CGuidString>();
		/// <summary>Ids of the project's abonent lists.</summary>
		public List<Guid> Lists = new List<Guid>();
		/// <summary>Names of the project's scripts, by kind.</summary>
		public List<string> DialogScripts = new List<string>();
		public List<string> IvrScripts = new List<string>();
		public List<string> ServiceScripts = new List<string>();
		/// <summary>The project's user results (a DataSet's XML) while it travels in an export file.</summary>
		public string ExportString = "";
		/// <summary>Set on a project made on the client and not yet saved.</summary>
		[XmlIgnore]
		public bool IsJustCreated = false;

		public MemoryStream ToXml()
		{
			return XmlCopy.Write(this);
		}

		public void FromXml(Stream stream)
		{
			XmlCopy.Read(this, stream);
		}

		/// <summary>Projects sort by name.</summary>
		public int CompareTo(object obj)
		{
			TaskProject other = obj as TaskProject;
			return string.Compare(Name, other == null ? null : other.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
