using System;
using System.Collections.Generic;

namespace lanvaria.Service.TaskManagerSpace.Text
{
	/// <summary>The text tasks as the server lists them.</summary>
	[Serializable]
	public class TextTaskItemCollection : List<TextTask>
	{
		public TextTask GetById(Guid id)
		{
			return Find(t => t.Id == id);
		}
	}
}
