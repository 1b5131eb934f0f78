using System;

namespace lanvaria.Service.TaskManagerSpace.SVC
{
	/// <summary>What runs a service script (the monitoring draws each kind's icon).</summary>
	public enum ESVCScriptOwner
	{
		Unknown = 0,
		Content,
		ImageControl,
		ReadOnlyTTask,
		WriteTTask,
		Timer,
		ControlEvent,
		ContentScript,
		DialerV1,
		DialerV2,
		DialerProductV1,
		DialerV3Process,
		DialerV3Predictive,
		DialerV3Trigger,
		DialerManualV3Call,
		QueueV1,
		ProductionControl,
		KLC,
		ClientServiceApp,
		TTaskVar,
		TTaskField,
		CompilerTest,
	}

	/// <summary>
	/// A service script the server is running: which script and where in it, who started it
	/// (the server, a task, a user) and for how long.
	/// </summary>
	[Serializable]
	public class CSVCScriptRunningInfo
	{
		public Guid LogicId;
		public int ScriptSessionIdx;
		public string ScriptName = "";
		public string ScriptCurrentComponentName = "";
		public string OwnerName = "";
		public ESVCScriptOwner OwnerType;
		public DateTime StartTime;

		/// <summary>The owner as the list shows it: its kind and name.</summary>
		public string OwnerNameCustom
		{
			get { return OwnerName.Length == 0 ? OwnerType.ToString() : OwnerName; }
		}

		public string RunningTimeFormatted
		{
			get
			{
				TimeSpan t = DateTime.Now - StartTime;
				return String.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
			}
		}
	}
}
