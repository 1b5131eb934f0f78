namespace lanvaria.Service.ControlEvents
{
	/// <summary>The server's predefined control events (CCEBase.Type2 of a predefined event).</summary>
	public enum ECEPredefined
	{
		CCEPredefined_MaxTMLTimeExceed,
		CCEPredefined_CallMissed,
		CCEPredefined_OperatorTaskStateExceed,
		CCEPredefined_OperatorTaskStateExceed_Pred,
		CCEPredefined_OperatorTaskStateExceed_Back,
		CCEPredefined_OperatorTaskStateExceed_Post,
		CCEPredefined_OperatorLunchExceed,
		CCEPredefined_OperatorExit,
		CCEPredefined_OperatorCallNotTask,
		CCEPredefined_OperatorFirstHangoff,
		CCEPredefined_OperatorSkipCall,
		CCEPredefined_OperatorSkipTML,
		CCEPredefined_OperatorRemovedAbonentFromList,
		CCEPredefined_TaskActiveOperatorsLess,
		CCEPredefined_TaskActiveOperatorsLessPerc,
		CCEPredefined_TaskQueueCountMore,
		CCEPredefined_TaskQueueTimeSecMore,
		CCEPredefined_OperatorDlgStopClicked
	}
}
