using System;

namespace lanvaria.Service.TaskManagerSpace.SVC
{
	/// <summary>
	/// A service task of the server's scheduler: a service script run from a start time, again
	/// every period (minutes; 0 once), while it is on.
	/// </summary>
	[Serializable]
	public class SvcTask
	{
		public Guid Id;
		public string Name = "";
		/// <summary>The service script the task runs.</summary>
		public string ScriptName = "";
		public bool Enabled = true;
		public DateTime StartTime = DateTime.Today;
		public int PeriodMinutes;
		public string Description = "";

		public SvcTask Clone()
		{
			return (SvcTask)MemberwiseClone();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
