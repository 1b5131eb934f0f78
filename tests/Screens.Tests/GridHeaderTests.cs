using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using galriTra.CallCenter.Reports;
using galriTra.Controls;
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>The client's grid (016 OGrid2) as the user sees its headers.</summary>
	public class GridHeaderTests : ScreenSession
	{
		[Fact]
		public void Header_WiderThanColumn_ShowsCaptionStart()
		{
			BaseReportControl screen = (BaseReportControl)Open(ERoleRights.ViewCallCenterReports);
			CCCounterList list = Field<CCCounterList>(Field<CountersControl>(screen, "counters"), "ccCounterList");
			lanvariaGridUI grid = Field<lanvariaGridUI>(list, "grdCounters");
			// In a small main window the counters' start value column is narrower than its header (drawn aligned right).
			MainForm.WindowState = FormWindowState.Normal;
			MainForm.Size = new Size(800, 600);
			Application.DoEvents();
			OGrid2.CDataColumn col = Field<OGrid2.CDataColumn>(list, "gridColumnInitValue");
			Rectangle cell = (Rectangle)Invoke(grid, "ColumnBounds", col);
			Assert.True(TextRenderer.MeasureText(col.Caption, grid.Font).Width > cell.Width);
			using (Bitmap shown = new Bitmap(grid.Width, grid.Height))
			using (Bitmap start = new Bitmap(40, grid.HeaderHeight))
			{
				grid.DrawToBitmap(shown, new Rectangle(Point.Empty, grid.Size));
				using (Graphics g = Graphics.FromImage(start))
				{
					g.Clear(Color.White);
					g.DrawString(col.Caption.Substring(0, 3), grid.Font, Brushes.Black, 0, 0);
				}
				// The caption's first letters, as they are drawn alone, show in its header cell.
				System.Func<Bitmap, int, int, bool> dark = (b, x, y) => b.GetPixel(x, y).R < 128;
				Point[] ink = (from x in Enumerable.Range(0, start.Width) from y in Enumerable.Range(0, start.Height) where dark(start, x, y) select new Point(x, y)).ToArray();
				int left = ink.Min(p => p.X), top = ink.Min(p => p.Y), w = ink.Max(p => p.X) + 1 - left, h = ink.Max(p => p.Y) + 1 - top;
				Assert.Contains(true, from dx in Enumerable.Range(cell.X, cell.Width - w) from dy in Enumerable.Range(cell.Y, grid.HeaderHeight - h)
					select Enumerable.Range(0, w * h).All(i => dark(shown, dx + i % w, dy + i / w) == dark(start, left + i % w, top + i / w)));
			}
		}
	}
}
