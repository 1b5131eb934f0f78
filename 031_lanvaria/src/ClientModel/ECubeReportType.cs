namespace lanvaria.Objects
{
	/// <summary>
	/// How a statistics report is formed: by its SQL query, by a stored procedure, or by the
	/// server's own statistics. The screens' files name the SQL kind also Table, FreeSQL and
	/// ReportSQL, and the procedure StoredProcedure and Proc: those names are the same values.
	/// </summary>
	public enum ECubeReportType
	{
		SQL,
		StoredProc,
		Statistic,

		Table = SQL,
		FreeSQL = SQL,
		ReportSQL = Statistic,
		StoredProcedure = StoredProc,
		Proc = StoredProc
	}
}
