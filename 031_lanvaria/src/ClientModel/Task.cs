using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>A call task of the call centre (the least the statistics screens use).</summary>
	[Serializable]
	public class Task
	{
		public Guid Id { get; set; }
		public Guid IdProject { get; set; }
		public string Name { get; set; } = "";
	}
}
