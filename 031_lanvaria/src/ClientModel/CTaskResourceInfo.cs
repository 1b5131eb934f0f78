using System;
using System.Collections;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>
	/// A resource of the resources board: a task, an operator or a line with its load (Val, a
	/// double, or the object[] of its figures), its state (Tag) and the tasks it serves.
	/// </summary>
	[Serializable]
	public class CTaskResourceInfo
	{
		public Guid Id = Guid.Empty;
		public string Name = "";
		public ETaskResourceType Type = ETaskResourceType.Unknown;
		public object Val = 0.0;
		public object Tag = null;
		/// <summary>The id and name of what the resource belongs to (a task's project).</summary>
		public Guid ExtId = Guid.Empty;
		public string ExtName = "";
		/// <summary>Ids of the tasks the operator or line serves.</summary>
		public ArrayList Tasks = new ArrayList();
		public bool CanEdit = true;

		/// <summary>The resource's id and name.</summary>
		public lanvaria.Objects.CGuidString IdName
		{
			get { return new lanvaria.Objects.CGuidString(Id, Name); }
		}
	}
}
