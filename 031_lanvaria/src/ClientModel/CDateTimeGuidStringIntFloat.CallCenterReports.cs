using System;

namespace lanvaria.Objects
{
	public partial class CDateTimeGuidStringIntFloat
	{
		/// <summary>The object's id and name (an operator of a list, as a report's filter takes it).</summary>
		public CGuidString ToGuidString()
		{
			return new CGuidString(GuidParam, StringParam);
		}
	}
}
