using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using galriTra.Admin.Lines;
using galriTra.Admin.Lines.Sub;
using galriTra.Controls;
using lanvaria.Objects;
using Xunit;
using static galriTra.Controls.OGrid2;

namespace Screens.Tests
{
	/// <summary>Helpers of the administration screens' tests.</summary>
	public abstract class AdminSession : ScreenSession
	{
		/// <summary>Answers the next message box shown (a modal lanvariaMB) with the given button.</summary>
		protected static void Answer(DialogResult result)
		{
			Timer t = new Timer() { Interval = 50 };
			t.Tick += delegate
			{
				lanvariaMB.MsgBox mb = Application.OpenForms.OfType<lanvariaMB.MsgBox>().FirstOrDefault();
				if (mb == null) return;
				t.Stop();
				mb.CanClose = true;
				mb.DialogResult = result;
				mb.Close();
			};
			t.Start();
		}

		/// <summary>Writes a cell as the grid's editor does (the row's value, then RowUpdated).</summary>
		protected static void Edit(OGrid2 grid, string column, object owner, Func<object, bool> row, object value)
		{
			int h = Enumerable.Range(0, grid.RowCount).First(i => row(grid.GetRow(i)));
			grid.SetRowCellValue(h, Field<CDataColumn>(owner, column), value);
		}
	}

	public class LinesTests : AdminSession
	{
		[Fact]
		public void LinesAreSavedAndRoutesAddedEditedDeleted()
		{
			ParentAdminLines scr = (ParentAdminLines)Open(ERoleRights.ViewAdminLines);
			AdminExtLinesControl ext = Field<AdminExtLinesControl>(scr, "adminExtLinesControl");
			OGrid2 grid = Field<OGrid2>(ext, "gridItems");
			Edit(grid, "colPrefix", ext, r => ((CExtLine)r).SystemNumStr == "E1", "9");
			Edit(grid, "colCanAutoDial", ext, r => ((CExtLine)r).SystemNumStr == "E2", true);
			lanvariaTabPanel tab = Field<lanvariaTabPanel>(scr, "Tab");
			tab.ActiveTabIndex = 1;
			AdminIntLinesControl intl = Field<AdminIntLinesControl>(scr, "adminIntLinesControl");
			Edit(Field<OGrid2>(intl, "gridItems"), "colName", intl, r => ((CIntLine)r).SystemNumStr == "103", "Hall");
			Assert.Equal("9", Server.ExtLines.GetById(Server.ExtLines.Find(l => l.SystemNumStr == "E1").ID).Prefix);
			Assert.True(Server.ExtLines.Find(l => l.SystemNumStr == "E2").CanAutoDial);
			Assert.Equal("Hall", Server.IntLines.Find(l => l.SystemNumStr == "103").Caption);

			// A route: added with two lines, edited, deleted.
			tab.ActiveTabIndex = 2;
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			AdminDirectionEditorControl ed = Field<AdminDirectionEditorControl>(scr, "adminDirectionEditorControl");
			Field<lanvariaTextEdit2>(ed, "txtName").Text = "City";
			CheckedListBox lines = Field<CheckedListBox>(ed, "listLines");
			lines.SetItemChecked(0, true);
			lines.SetItemChecked(1, true);
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			CCallRoute saved = Assert.Single(Server.Routes);
			Assert.Equal("City", saved.Name);
			Assert.Equal(2, saved.Lines.Count);

			AdminDirectionsControl dirs = Field<AdminDirectionsControl>(scr, "adminDirectionsControl");
			Field<OGrid2>(dirs, "gridItems").FocusedRowHandle = 0;
			Invoke(scr, "ButtonBar_OnButtonPressed", 2);
			Field<lanvariaTextEdit2>(ed, "txtName").Text = "City lines";
			Invoke(scr, "ButtonBar_OnButtonPressed", 1);
			Assert.Equal("City lines", Assert.Single(Server.Routes).Name);
			Assert.Equal(2, Server.Routes[0].Lines.Count);

			Field<OGrid2>(dirs, "gridItems").FocusedRowHandle = 0;
			Answer(DialogResult.Yes);
			Invoke(scr, "ButtonBar_OnButtonPressed", 3);
			Assert.Empty(Server.Routes);
		}

		[Fact]
		public void ComLineFlagsAreNotEdited()
		{
			ParentAdminLines scr = (ParentAdminLines)Open(ERoleRights.ViewAdminLines);
			AdminExtLinesControl ext = Field<AdminExtLinesControl>(scr, "adminExtLinesControl");
			OGrid2 grid = Field<OGrid2>(ext, "gridItems");
			grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).First(i => ((CExtLine)grid.GetRow(i)).LineType == ELineType.COM);
			grid.FocusedColumn = Field<CDataColumn>(ext, "colCanAutoDial");
			CancelEventArgs e = new CancelEventArgs();
			Invoke(ext, "gridItems_ShowingEditor", grid, e);
			Assert.True(e.Cancel);
		}
	}
}
