namespace lanvaria.Objects
{
	/// <summary>
	/// What an indicator's values are broken down by: a graph for each task, project, operator,
	/// operator state or task result, or one for the whole call centre.
	/// </summary>
	public enum EIndicatorFilter
	{
		None,
		Tasks,
		Projects,
		Operators,
		OperatorStates,
		TaskResults,
		CallCenter,
		/// <summary>Users and user groups: their graphs are told apart by an int id.</summary>
		User,
		UserGroup,
		/// <summary>Groups of objects told apart by a Guid.</summary>
		Group,
		All,
		TimeTable,
		TimeTableOutboundNumber,
		TimeTableCampaign,
		SlaveNumbers
	}
}
