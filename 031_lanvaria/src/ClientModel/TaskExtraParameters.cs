using System;

namespace lanvaria.Service.TaskManagerSpace
{
	/// <summary>The additional settings of a task: scripts, queue output, records.</summary>
	[Serializable]
	public class TaskExtraParameters
	{
		public int ControlMaxTime = 0;
		public int IvrStopsTask = 0;
		public int AbortWhenStopClicked = 0;
		public int RecordType = 0;
		public int ReserveLineBeforeQuery = 0;
		public int StartDialogOnIncomingCall = 0;
		public int TalkScriptBehaviour = 0;
		public int ScriptCallType = 0;
		public string ScriptCall = "";
		public string ScriptQuery = "";
		public string ScriptResult = "";
		public bool UseScriptQuery = false;
		public bool UseScriptResult = false;
		public string MelodyQueue = "";
		public string MelodyFlash = "";
		public bool QueueUse = false;
		public int QueueMaxCount = 0;
		public int QueueMaxTimeSeconds = 0;
		public int QueueOutputMode = 0;
		public EOperatorQueryType OperatorQueryType = EOperatorQueryType.MaintainSpecifiedFunction;
		public bool ProceedTALKOnlyOperators = false;
		public bool TimeNotSufficientAsBusy = false;
		public bool SkipFax = false;
		public bool ShowConfirm = false;
		public bool UseSkillTags = false;
	}
}
