namespace lanvaria.Objects
{
	/// <summary>The kinds of the items of a statistics report's filter: what the user enters and what the query gets.</summary>
	public enum EFilterType
	{
		/// <summary>A date (DateTime).</summary>
		DateStart,
		/// <summary>The start and stop of a period of dates (DateTime each; the stop item shares the start's input).</summary>
		DateTimeStart,
		DateTimeStop,
		/// <summary>A time of day, and the start and stop of a period of times (DateTime).</summary>
		Time,
		TimeStart,
		TimeStop,
		/// <summary>A whole number, a text, a number.</summary>
		IntNumber,
		StringText,
		DoubleNumber,
		/// <summary>A check box (bool), a three-state check box (int).</summary>
		CheckBoxCounter,
		BoolCounter,
		/// <summary>An operator, task, project (Guid), or a set of them (Guid[]).</summary>
		Operator,
		OperatorSet,
		Task,
		TaskSet,
		Project,
		ProjectSet,
		/// <summary>An operator state, a task result (int), or a set of them (int[]).</summary>
		OperatorState,
		OperatorStateSet,
		TaskResult,
		TaskResultSet,
		/// <summary>A value of the list a query of the user gives (SqlQueryObtain), or a set of them (object[]).</summary>
		UserFilterSql,
		UserFilterSqlSet
	}
}
