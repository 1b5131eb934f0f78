using System.Data;
using lanvaria.Objects;

namespace galriTra.CallCenter.Statistics
{
	/// <summary>The call centre's queries the statistics screens make of the server.</summary>
	public static class CallCenterQuery
	{
		/// <summary>
		/// The calls of the filter, a row each: Id, ConnType, DateTimeStart, AbonentNumber, Task,
		/// Operator, LenTime, IsRecorded, IdRecDir, IdChain, ALineNum, BLineNum, HasComment (in that
		/// order, which the journal reads by index).
		/// </summary>
		public static DataTable GetCallCenterJournal(CCallCenterFilter f)
		{
			return ClientStatic.CP.CallCenter_GetJournal(f);
		}
	}
}
