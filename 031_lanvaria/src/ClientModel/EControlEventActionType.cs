using System;

namespace lanvaria.Service.ControlEvents
{
	/// <summary>What the server does when a control event fires (flags).</summary>
	[Flags]
	public enum EControlEventActionType
	{
		SupervisorWindow = 1,
		UserNotify = 2,
		ServiceScriptStart = 4
	}
}
