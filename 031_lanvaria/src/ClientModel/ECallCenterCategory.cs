namespace lanvaria.Objects
{
	/// <summary>The lists of call-centre objects the filters and graphs offer (CallCenter_Category_GetCollection).</summary>
	public enum ECallCenterCategory
	{
		Tasks,
		Projects,
		Operators,
		OperatorStates,
		TaskResults,

		Task = Tasks,
		Project = Projects,
		Operator = Operators,
		OperatorState = OperatorStates,
		TaskResult = TaskResults
	}
}
