using System;

namespace lanvaria.Service.TaskManagerSpace.Text
{
	/// <summary>A text (SMS) task.</summary>
	[Serializable]
	public class TextTask : CommonTask
	{
		public TextTask()
		{
			TaskContactType = ETaskContactType.SMS;
		}
	}
}
