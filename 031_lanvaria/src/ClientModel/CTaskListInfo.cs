using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace lanvaria.Objects
{
	/// <summary>
	/// An abonent list (abonent table) of a project: where its data is (its table or query) and
	/// the roles of its columns.
	/// </summary>
	[Serializable]
	public class CTaskListInfo
	{
		public Guid Id = Guid.Empty;
		public string Name = "";
		public ETaskListType Type = ETaskListType.Local;
		/// <summary>The table that holds the list's rows, and the one it had when loaded.</summary>
		public string JoinedTable = "";
		public string JoinedTableOld = "";
		public string Query = "";
		/// <summary>The columns holding the abonent's id, name, operator and skill tags.</summary>
		public string ColumnId = "";
		public string ColumnName = "";
		public string ColumnOperator = "";
		public string ColumnSkillTags = "";
		public List<string> ColumnsPhone = new List<string>();
		public List<string> ColumnsViewed = new List<string>();
		public List<string> ColumnsViewedDescription = new List<string>();
		public List<string> ColumnsLanvariaType = new List<string>();
		public List<string> ColumnsSqlType = new List<string>();
		public List<string> ColumnsSqlTypeSize = new List<string>();
		/// <summary>Set on a list made on the client and not yet saved.</summary>
		[XmlIgnore]
		public bool IsJustCreated = false;
		/// <summary>The privileges of the current user on the list (privilege id → value).</summary>
		[XmlIgnore]
		public Hashtable UserPrivileges = new Hashtable();

		public MemoryStream ToXml()
		{
			return lanvaria.Service.TaskManagerSpace.XmlCopy.Write(this);
		}

		public void FromXml(Stream stream)
		{
			lanvaria.Service.TaskManagerSpace.XmlCopy.Read(this, stream);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
