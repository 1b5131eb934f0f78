using System;
using System.Collections.Generic;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>The call tasks the server lists.</summary>
	[Serializable]
	public class TaskItemCollection : List<Task>
	{
		public Task GetById(Guid id)
		{
			return Find(x => x.Id == id);
		}
	}
}
