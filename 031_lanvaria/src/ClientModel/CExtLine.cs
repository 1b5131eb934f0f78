using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// An external line of the server as the admin screens list and edit it: its number, type,
	/// stream and server, and the flags of what it may be used for.
	/// </summary>
	[Serializable]
	public partial class CExtLine
	{
		public Guid ID;
		public string SystemNumStr = "";
		public ELineType LineType = ELineType.ltNotAvailable;
		public string ServerName = "";
		public CLineStream ParentStream = new CLineStream();
		public string Caption = "";
		public string LineCode = "";
		public string Prefix = "";
		public string ExtNumber = "";
		public bool Enabled;
		public bool CanSimpleOut;
		public bool ConnectedPBX;
		public bool CanTask;
		public bool CanAutoDial;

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
	public partial class ExtLineItemCollection : List<CExtLine>
	{
		public CExtLine GetById(Guid id)
		{
			return Find(delegate(CExtLine l) { return l.ID == id; });
		}
	}
}
