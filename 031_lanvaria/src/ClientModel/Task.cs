using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>A call task.</summary>
	[Serializable]
	public class Task : CommonTask
	{
		public Task()
		{
			TaskContactType = ETaskContactType.Voice;
		}
	}
}
