using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>What a resource of the board is.</summary>
	public enum ETaskResourceType
	{
		Unknown,
		Task,
		TextTask,
		Operator,
		Line,
		Virtual,
		CTaskResourceType_User,
		ExternalLine = Line,
	}
}
