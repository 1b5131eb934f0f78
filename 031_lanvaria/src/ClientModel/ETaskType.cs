using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>Who handles the calls of a task: operators or an IVR script.</summary>
	public enum ETaskType
	{
		Operator,
		Ivr,
	}
}
