using System;

namespace lanvaria.Objects
{
	/// <summary>A query of a database a script runs: where it connects and its text.</summary>
	[Serializable]
	public class CSQL
	{
		public ESQLDirection ConnectionType { get; set; } = ESQLDirection.SQLServerSelf;
		public string ConnectionString { get; set; } = "";
		public string SQLText { get; set; } = "";

		public override string ToString()
		{
			return SQLText;
		}
	}
}
