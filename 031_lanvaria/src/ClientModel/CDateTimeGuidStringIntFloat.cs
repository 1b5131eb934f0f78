using System;

namespace lanvaria.Objects
{
	/// <summary>An object of a category list: its Guid or int id, its name, a date and a number as the list needs.</summary>
	[Serializable]
	public partial class CDateTimeGuidStringIntFloat
	{
		public DateTime DateTimeParam { get; set; }
		public Guid GuidParam { get; set; }
		public string StringParam { get; set; } = "";
		public int IntParam { get; set; }
		public float FloatParam { get; set; }

		public override string ToString()
		{
			return StringParam;
		}
	}
}
