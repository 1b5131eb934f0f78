using System;
using System.Drawing;
using galriTra.Controls;

namespace galriTra.Office.Stat.StatFrames
{
	public partial class StatTimeScaleControl
	{
		/// <summary>
		/// Colours an hour's cell by its count between the least and the greatest of the query
		/// (mainColor to maxColor); an empty hour stays white. The dates head the records.
		/// </summary>
		private void gridScale_CustomDrawCell(object sender, OVerticalGrid.CustomDrawEventArgs e)
		{
			if (e.IsHeaderRowCell || e.IsHeaderColumnCell || !(e.CellValue is int)) return;
			int v = (int)e.CellValue;
			if (v <= 0)
			{
				e.DisplayText = "";
				return;
			}
			float k = max_value > min_value ? (float)(v - min_value) / (max_value - min_value) : 1;
			e.BackColor = Color.FromArgb(
				(int)(mainColor.R + (maxColor.R - mainColor.R) * k),
				(int)(mainColor.G + (maxColor.G - mainColor.G) * k),
				(int)(mainColor.B + (maxColor.B - mainColor.B) * k));
			e.ForeColor = Color.White;
			e.StringFormat.Alignment = StringAlignment.Center;
		}
	}
}
