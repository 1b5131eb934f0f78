using System;
using System.Collections.Generic;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>The call tasks as the server lists them.</summary>
	[Serializable]
	public class TaskItemCollection : List<Task>
	{
		public Task GetById(Guid id)
		{
			return Find(t => t.Id == id);
		}
	}
}
