namespace lanvaria.Objects
{
	/// <summary>
	/// How an indicator's values are formed: by its SQL query (the type with the data page: the
	/// files name it SQL, SQLQueryResult and Static) or otherwise.
	/// </summary>
	public enum ECubeIndicatorType
	{
		SQL,
		Other,

		SQLQueryResult = SQL,
		Static = SQL
	}
}
