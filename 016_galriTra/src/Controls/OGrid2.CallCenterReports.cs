namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>The handle of the row shown at this place (the rows are shown in their handles' order).</summary>
		public int GetVisibleRowHandle(int index)
		{
			return index;
		}

		/// <summary>The shown rows as a file Excel opens: text separated by semicolons.</summary>
		public void ExportToExcel(string fileName)
		{
			ExportToCsv(fileName);
		}
	}
}
