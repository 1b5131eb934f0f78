namespace lanvaria.Service.TaskManagerSpace.SVC
{
	/// <summary>What started a running service script, as the monitoring of service scripts shows it.</summary>
	public enum ESVCScriptOwner
	{
		Content,
		ContentScript,
		ImageControl,
		ReadOnlyTTask,
		WriteTTask,
		TTaskField,
		TTaskVar,
		Timer,
		ControlEvent,
		DialerV1,
		DialerV2,
		DialerProductV1,
		DialerV3Process,
		DialerV3Predictive,
		DialerV3Trigger,
		DialerManualV3Call,
		QueueV1,
		KLC,
		ProductionControl,
		ClientServiceApp,
		CompilerTest,
	}
}
