using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>What an operator of an outgoing task is given by the service.</summary>
	public enum EOperatorQueryType
	{
		MaintainSpecifiedFunction,
		OutputQuery_PersonalCarusels,
		Search,
		BaseSearch,
		OutboundCallAbonentSearch,
	}
}
