using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.Controls;
using Xunit;

namespace Client.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsListRowsEditTheirValues()
		{
			var list = new SettingsList { Size = new Size(600, 300) };
			var folder = new SettingsFolder("PBX", true, 25) { ParentControl = list };
			list.Folders.Add(folder);
			var text = new SettingsItem();
			text.InitText(list, "Server", "", "", false, false, "pbx1", false, 150, 200);
			var check = new SettingsItem();
			check.InitCheck(list, "", "Block line", "", true, false, -1);
			var combo = new SettingsItem();
			combo.InitCombo(list, "Mode", "", "", false, false, "b", false, 150, 200, new ArrayList { "a", "b", "c" }, false);
			folder.Items.Add(text);
			folder.Items.Add(check);
			folder.Items.Add(combo);
			var form = new Form();
			form.Controls.Add(list);
			form.Show();
			int modified = 0;
			foreach (SettingsItem i in new[] { text, check, combo }) i.OnModified += delegate { modified++; };

			Assert.Equal("pbx1", text.Ctrl.Value);
			Assert.Equal("b", combo.Ctrl.Value);
			text.Ctrl.Value = "pbx2";
			check.Ctrl.Checked = false;
			combo.Ctrl.Value = "c";
			Assert.Equal("pbx2", text.Ctrl.Value);
			Assert.False(check.Ctrl.Checked);
			Assert.Equal("c", combo.Ctrl.Value);
			Assert.True(modified >= 3);
			form.Close();
		}

		[Fact]
		public void ChartDrawsItsItems()
		{
			var chart = new lanvariaCircleDiagramm { Size = new Size(300, 200), ShowLegend = false, ShowCaption = false };
			chart.Items.Add(new lanvariaCircleDiagrammItem(new lanvaria.Objects.CGuidString(System.Guid.Empty, "In"), 3, Color.FromArgb(200, 0, 0)));
			chart.Items.Add(new lanvariaCircleDiagrammItem(new lanvaria.Objects.CGuidString(System.Guid.Empty, "Out"), 1, Color.FromArgb(0, 0, 200)));
			var form = new Form();
			form.Controls.Add(chart);
			form.Show();
			chart.RefreshControl();
			var bmp = (Bitmap)chart.Image;                        // what the chart paints
			{
				var pixels = Enumerable.Range(0, bmp.Width * bmp.Height).Select(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width)).ToList();
				Assert.Contains(pixels, p => p.R > p.G + 60 && p.R > p.B + 60);
				Assert.Contains(pixels, p => p.B > p.R + 60 && p.B > p.G + 60);
			}
			form.Close();
		}

		[Fact]
		public void VerticalChartDrawsRowsOfEqualValues()
		{
			var chart = new CVerticalChart { Size = new Size(500, 300), LoadColumnWidthFromRegistry = false };
			var graphic = new CVerticalChart.Graphic();
			graphic.Add(new CVerticalChart.GraphicItem(5));
			graphic.Add(new CVerticalChart.GraphicItem(5));
			chart.Graphics.Add(graphic);
			chart.Legend.Add("Mon");
			chart.Legend.Add("Tue");
			var bar = ((SolidBrush)typeof(CVerticalChart).GetMethod("GetBrush", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { 0 })).Color.ToArgb();
			var bmp = (Bitmap)chart.GetImage();
			int barPixels = Enumerable.Range(0, bmp.Width * bmp.Height).Count(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() == bar);
			Assert.True(barPixels > 1000, "bar pixels: " + barPixels);
		}

		[Fact]
		public void ClientColorsLoadAndSaveTheColourFile()
		{
			string file = Path.GetTempFileName();
			Color old = ClientColors.c_HeaderBack;
			try
			{
				ClientColors.c_HeaderBack = Color.FromArgb(1, 2, 3);
				ClientColors.Save(file);
				ClientColors.c_HeaderBack = Color.White;
				ClientColors.LoadOnStart(file);
				Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), ClientColors.c_HeaderBack.ToArgb());
				Assert.Contains("name=\"c_HeaderBack\" color=\"010203\"", File.ReadAllText(file));
			}
			finally
			{
				ClientColors.c_HeaderBack = old;
				File.Delete(file);
			}
		}
	}
}
