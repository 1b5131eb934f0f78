using System;
using System.Collections.Generic;

namespace lanvaria.Objects
{
	/// <summary>
	/// A stream of lines (a SIP trunk or a gate's channels) with the internal lines in it.
	/// </summary>
	[Serializable]
	public partial class CLineStream
	{
		public Guid Id;
		public string Name = "";
		public IntLineItemCollection IntLines = new IntLineItemCollection();

		public override string ToString()
		{
			return Name;
		}
	}

	[Serializable]
	public class LineStreamCollection : List<CLineStream>
	{
		public CLineStream GetById(Guid id)
		{
			return Find(delegate(CLineStream s) { return s.Id == id; });
		}
	}
}
