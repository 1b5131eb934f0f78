namespace galriTra.Controls
{
	/// <summary>The kind of values a column's display format is for (OGrid2.FormatInfo).</summary>
	public enum EFormatType
	{
		None,
		Numeric,
		DateTime,
		Custom,
	}
}
