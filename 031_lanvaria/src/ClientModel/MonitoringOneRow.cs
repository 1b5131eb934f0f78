using System;

namespace lanvaria.Objects
{
	/// <summary>Which lines the monitoring asks the server for.</summary>
	public enum EMonitoringType
	{
		All = 0,
		/// <summary>Only the lines that are switched on.</summary>
		EnabledOnly = 1,
	}

	/// <summary>Whether a line records or plays a record now.</summary>
	public enum ERecType
	{
		None = 0,
		Rec = 1,
		Play = 2,
	}

	/// <summary>
	/// The live state of one line as the monitoring shows it: its number, type and stream, its
	/// state flags, the call on it (talk and conference, the lines it rings or holds) and the
	/// numbers of the call.
	/// </summary>
	[Serializable]
	public class MonitoringOneRow
	{
		public Guid id;
		public string linenumber = "";
		public string linecode = "";
		public ELineType ctype = ELineType.ltNotAvailable;
		public string StreamName = "";
		public ELineStateExt state;
		public ERecType rec;
		/// <summary>Since when the line is in its state.</summary>
		public string activetime = "";
		public string dtmf = "";
		public string calledid = "";
		public string callerid = "";
		public string Description = "";
		/// <summary>The talk the line is in (-1 none); lines of one talk are drawn linked.</summary>
		public int talkid = -1;
		public Guid confid;
		public Guid ringbyline;
		public Guid flashingline;
		public Guid reservedby;

		public ELineTypeSorted LineTypeSorted
		{
			get { return CLineTypeConverter.ConvertLineType(ctype); }
		}

		/// <summary>The state and the record mode as numbers, for sorting.</summary>
		public int stateint
		{
			get { return (int)state; }
		}

		public int recint
		{
			get { return (int)rec; }
		}
	}
}
