using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An internal line of the server (a phone's line) as the admin screens list and edit it.
	/// </summary>
	[Serializable]
	public partial class CIntLine
	{
		public Guid ID;
		public string SystemNumStr = "";
		public ELineType LineType = ELineType.ltNotAvailable;
		public string ServerName = "";
		public CLineStream ParentStream = new CLineStream();
		public string Caption = "";
		public string LineCode = "";
		public bool Enabled;
		public bool CityStraight;

		/// <summary>The type as the line lists sort it (external kinds before internal ones).</summary>
		public ELineTypeSorted LineTypeSorted
		{
			get { return CLineTypeConverter.ConvertLineType(LineType); }
		}

		public override string ToString()
		{
			return SystemNumStr;
		}
	}

	[Serializable]
	public partial class IntLineItemCollection : List<CIntLine>
	{
		public CIntLine GetById(Guid id)
		{
			return Find(delegate(CIntLine l) { return l.ID == id; });
		}
	}
}
