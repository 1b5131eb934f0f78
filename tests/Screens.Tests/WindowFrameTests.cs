using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using galriTra;
using galriTra.CallCenter.Indicators;
using galriTra.Controls;
using galriTra.Controls.SqlTextEditor;
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>Windows moved and resized by their own frames: a header dragged with the mouse (016 PictureBoxMovingForm), a resizable dialog's corner (016 lanvariaResizableFormByFrame).</summary>
	public class WindowFrameTests : ScreenSession
	{
		/// <summary>Presses the left button at a point of a control, moves by each step and releases, with xdotool (the X server's mouse) run alongside the windows' messages: a header's drag runs its own loop until the button is released.</summary>
		private static void Drag(Control c, Point from, params Size[] moves)
		{
			Point p = c.PointToScreen(from);
			string what = "mousemove " + p.X + " " + p.Y + " mousedown 1";
			foreach (Size m in moves) what += " sleep 0.3 mousemove " + (p.X += m.Width) + " " + (p.Y += m.Height);
			using (Process x = Process.Start(new ProcessStartInfo("xdotool", what + " sleep 0.3 mouseup 1") { UseShellExecute = false }))
				Pump(() => x.HasExited, 10000);
			Pump(() => false, 300);
		}

		[Fact]
		public void LoginWindow_DraggedByItsHeader_MovesByTheDrag_WithoutANotice()
		{
			ClientStatic.Notify.Start();
			using (LoginForm lf = new LoginForm())
			{
				lf.Show();
				Control header = Field<Control>(lf, "TabPB");
				Pump(() => false, 300);
				Point before = header.PointToScreen(Point.Empty);
				int notices = ClientStatic.Notify.Records.Length;
				// The drag starts with the first move over the header; the window then follows the pointer.
				Drag(header, new Point(100, 20), new Size(1, 1), new Size(120, 80));
				// Where the X server has the header now.
				Assert.Equal(new Point(before.X + 120, before.Y + 80), header.PointToScreen(Point.Empty));
				Assert.Equal(notices, ClientStatic.Notify.Records.Length);
			}
		}

		[Fact]
		public void SqlLargeForm_DraggedByItsBottomRightCorner_GrowsByTheDrag()
		{
			ParentCallcenterIndicators screen = (ParentCallcenterIndicators)Open(ERoleRights.ViewCallCenterIndicators);
			Invoke(Field<SIndicatorsSettings>(screen, "m_IndicatorsSettings"), "ButtonBar_OnButtonPressed", 1);
			Invoke(Field<IndicatorSettingsMain>(screen, "m_IndicatorSettingsMain"), "buttonBar_OnButtonPressed", 1);
			lanvariaSqlTextEditor sql = Field<lanvariaSqlTextEditor>(Field<IndicatorsSettingsEdit>(screen, "m_IndicatorsSettingsEdit"), "mmeSQL");
			Size before = Size.Empty, after = Size.Empty;
			Timer t = NewTimer();
			t.Tick += delegate
			{
				SqlLargeForm f = Application.OpenForms.OfType<SqlLargeForm>().FirstOrDefault(x => x.Visible);
				if (f == null) return;
				t.Stop();
				before = f.Size;
				Drag(f, new Point(f.Width - 2, f.Height - 2), new Size(100, 60));
				after = f.Size;
				f.Close();
			};
			t.Start();
			ScriptEditorTests.Xdo(sql, new Point(40, 10), "click --repeat 2 1");
			Assert.NotEqual(Size.Empty, before);
			Assert.Equal(before + new Size(100, 60), after);
		}
	}
}
