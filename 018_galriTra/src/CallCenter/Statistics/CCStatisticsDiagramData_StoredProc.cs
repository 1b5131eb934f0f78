using System;
using System.Data;
using lanvaria.Objects;

namespace galriTra.CallCenter.Statistics
{
	/// <summary>
	/// The data page of a report formed by a stored procedure: the procedure's name (kept as the
	/// report's SQLText), its filter items (its parameters) and the roles of its result columns.
	/// </summary>
	public class CCStatisticsDiagramData_StoredProc : CCStatisticsDiagramData
	{
		public CCStatisticsDiagramData_StoredProc()
		{
			lblSQL.Text = Lang.Get(m_LangPref + "label.storedprocedure", "Хранимая процедура:");
			mmeSQL.Height = 22;
		}

		protected override DataTable Run(CCubeReportSQL sql, ref Exception ex)
		{
			DataTable dt = null;
			ClientStatic.CP.CallCenter_ReportStoredProc_Exec(sql, ref dt, ref ex);
			return dt;
		}
	}
}
