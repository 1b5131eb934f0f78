using System;

namespace lanvaria.Objects
{
	/// <summary>A mobile call of the journal: when, by whom, to which number, how long (a fraction of a day), its record.</summary>
	[Serializable]
	public class CMobileJournalRecord
	{
		public Guid Id { get; set; }
		public DateTime Start { get; set; }
		public Guid UserId { get; set; }
		public string UserName { get; set; } = "";
		public string OutNumber { get; set; } = "";
		/// <summary>The length as a fraction of a day (0.0625 is 90 minutes).</summary>
		public double Length { get; set; }
		public bool IsRecorded { get; set; }
		public string ALineNum { get; set; } = "";
		public string BLineNum { get; set; } = "";
		public int IdRecDir { get; set; }
	}
}
