using System;

namespace lanvaria.Objects
{
	public partial class CDateTimeGuidStringIntFloat
	{
		public CDateTimeGuidStringIntFloat()
		{
		}

		public CDateTimeGuidStringIntFloat(DateTime datetime, Guid id, string text, int number, float value)
		{
			DateTimeParam = datetime;
			GuidParam = id;
			StringParam = text ?? "";
			IntParam = number;
			FloatParam = value;
		}

		/// <summary>What a chart shows as the value's label (the value itself when null).</summary>
		public object Object { get; set; }
	}
}
