using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>How a task reaches its abonents.</summary>
	public enum ETaskContactType
	{
		Voice,
		SMS,
		Call = Voice,
		Sms = SMS,
	}
}
