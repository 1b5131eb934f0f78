using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>How the operator of a call is chosen.</summary>
	public enum EChoiceOperator
	{
		Directly,
		Random,
		Turn,
		Custom,
	}
}
