using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>What a resource of the board is.</summary>
	public enum ETaskResourceType
	{
		Unknown,
		// The board's drag handlers pass 1 for an operator and 2 for a line.
		Operator,
		Line,
		Task,
		TextTask,
		Virtual,
		/// <summary>The operators' squares name the operator kind so.</summary>
		CTaskResourceType_User = Operator,
		ExternalLine = Line,
	}
}
