namespace lanvaria.Service.ControlEvents
{
	/// <summary>Where a control event's condition comes from: one of the server's predefined checks, or an SQL query.</summary>
	public enum EControlEventType
	{
		CCEPredefined,
		CCESQL
	}
}
