using System;

namespace lanvaria.Service.TaskManagerSpace
{
	public partial class TaskParameters
	{
		/// <summary>The name of the talk (dialogue) script of the task's project the operators follow ("" for none).</summary>
		public string TalkScript = "";
	}
}
