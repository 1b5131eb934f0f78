using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>Notices of the notifications log.</summary>
	[Serializable]
	public class CNotifyLogRecordItemCollection : List<CNotifyLogRecord>
	{
	}
}
