/*
 * Serializable set of licensed limits and flags: user, line and operator counts, feature switches
 * and a validity period. LLicense reads Periodical and PeriodStart from it to pick its sort date.
 */
namespace lanvaria.Objects {
	/// <summary>
	/// Summary description for LLicensedParams.
	/// </summary>
	[System.Serializable()]
	public class LLicensedParams {
		public int UserCount = 0;
		public int LinesExtCount = 0;
		public int LinesIntCount = 0;
		public bool CallCenter = false;
		public int OperatorCount = 0;
		public bool Integration = false;
		public bool Periodical = false;
		public int ConfirmPeriodYears = 0;
		/// <summary>
		/// All three dates default to DateTime.MinValue until assigned.
		/// </summary>
		public System.DateTime PeriodStart = System.DateTime.MinValue;
		public System.DateTime PeriodStop = System.DateTime.MinValue;
		public System.DateTime UpdateLimit = System.DateTime.MinValue;
		public string LangOwner = "";
		public System.Collections.Hashtable LangOwners = new System.Collections.Hashtable();
		public bool _SuccessFilled = false;
	}
}
