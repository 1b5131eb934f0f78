using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>A project of the call centre: a folder of tasks (the least the statistics screens use).</summary>
	[Serializable]
	public class TaskProject
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
	}
}
