using System;
using System.Collections.Generic;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>The main settings of a task: direction, operators, queue and dialling.</summary>
	[Serializable]
	public partial class TaskParameters
	{
		public bool IsOutputTask = false;
		public ETaskType TaskType = ETaskType.Operator;
		public List<Guid> Operators = new List<Guid>();
		public List<Guid> Supervisors = new List<Guid>();
		public List<Guid> AvailableExtLines = new List<Guid>();
		public EChoiceOperator ChoiceOperator = EChoiceOperator.Directly;
		public EDirectDBOperatorSearchMethod DirectDBSearchMethod = EDirectDBOperatorSearchMethod.Service;
		public bool OperatorShowQuery = false;
		public bool IsMultiThread = false;
		public int ThreadMaxCount = 1;
		public bool ProgressCall = false;
		public bool ProgressCallKeepQueue = false;
		public int ProgressCallMaxCount = 0;
		public bool PredictCall = false;
		public int PredictCallErrProbability = 0;
		public int PredictCallOffsetSec = 0;
		public bool QueueUse = false;
		public int QueueMaxCount = 0;
		public int QueueMaxTimeMinutes = 0;
		public string QueueMusic = "";
		public string QueueRandomFromPath = "";
		public int MaxEffortCountBusy = 0;
		public int MaxEffortCountNotRespond = 0;
		/// <summary>Seconds to wait before calling a busy abonent again.</summary>
		public int PauseWhenBusy = 0;
		/// <summary>Seconds to wait before calling an abonent who did not answer again.</summary>
		public int PauseWhenNotRespond = 0;
		public int TryConnectTime = 0;
		public int MinTimeToCheckDone = 0;
		public string DialCallerId = "";
		public bool DeleteAfterSuccess = false;
		public bool IncomingUpdateExisting = false;
		/// <summary>The abonent list the task calls (CTaskListInfo.Id).</summary>
		public Guid IdList = Guid.Empty;
	}
}
