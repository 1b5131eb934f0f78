using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Mobile calls of the journal.</summary>
	[Serializable]
	public class MobileJournalRecordCollection : List<CMobileJournalRecord>
	{
	}
}
