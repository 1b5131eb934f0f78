using System;

namespace lanvaria.Service.TaskManagerSpace.SVC
{
	/// <summary>
	/// A scheduled task of the server's service scripts, as the administration's scheduler edits it
	/// (the scheduler's list and editor, which would use its members, are not in the sources).
	/// </summary>
	[Serializable]
	public class SvcTask
	{
	}
}
