namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>The width of the column splitters of the header (the designer sets it; the grid draws one-pixel lines).</summary>
		public int SplitterWidth = 1;
	}
}
