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
		/// <summary>The operators' squares name the operator kind so.</summary>
		CTaskResourceType_User = Operator,
		ExternalLine = Line,
	}
}
