using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>
	/// A call-centre project: it groups the tasks, abonent lists and scripts of one campaign.
	/// </summary>
	[Serializable]
	public class TaskProject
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
		/// <summary>Ids of the project's call and text tasks.</summary>
		public List<Guid> Tasks = new List<Guid>();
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

		public override string ToString()
		{
			return Name;
		}
	}
}
