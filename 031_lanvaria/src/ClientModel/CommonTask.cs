using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>What a task and a text task share: its id, name, contact type, privileges and parameters.</summary>
	[Serializable]
	public class CommonTask
	{
		public Guid Id = Guid.Empty;
		public Guid IdProject = Guid.Empty;
		public string Name = "";
		/// <summary>Whether the task runs.</summary>
		public bool Active = false;
		public ETaskContactType TaskContactType = ETaskContactType.Voice;
		public TaskParameters Parameters = new TaskParameters();
		public TaskExtraParameters ExtraParameters = new TaskExtraParameters();
		/// <summary>Set on a task made on the client and not yet saved.</summary>
		[XmlIgnore]
		public bool IsJustCreated = false;
		/// <summary>The privileges of the current user on the task (privilege id → value).</summary>
		[XmlIgnore]
		public Hashtable UserPrivileges = new Hashtable();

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
