namespace galriTra.Controls
{
	/// <summary>How lanvariaHistogramm draws its values: vertical bars, bars, lines, spots, or horizontal bars.</summary>
	public enum EHistogrammType
	{
		Vertical,
		Bars,
		Lines,
		Spots,
		BarsHorizontal
	}
}
