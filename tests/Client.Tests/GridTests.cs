using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using Xunit;

namespace Client.Tests
{
	public class GridTests
	{
		public class Person
		{
			public string Name { get; set; }
			public int Age { get; set; }
		}

		[Fact]
		public void GridShowsSortsFocusesAndEditsRows()
		{
			var grid = new lanvariaGridUI { Size = new Size(300, 200), HeaderHeight = 22, RowHeight = 18, BorderWidth = 0 };
			var name = new OGrid2.CDataColumn("Name", "Name") { Width = 150, ColumnEdit = new ORepositoryItemTextBox() };
			var age = new OGrid2.CDataColumn("Age", "Age") { Width = 100 };
			grid.Columns = new[] { name, age };
			var rows = new ArrayList { new Person { Name = "Ivan", Age = 40 }, new Person { Name = "Anna", Age = 30 } };
			grid.DataSource = rows;
			var form = new Form();
			form.Controls.Add(grid);
			form.Show();

			Assert.Equal(2, grid.RowCount);
			Assert.Equal("Ivan", grid.GetDisplayText(0, name));

			Kit.Click(grid, 10, 10);                              // header of Name: sorted ascending
			Assert.Same(rows[1], grid.GetRow(0));

			int focused = -2; object focusedRow = null;
			grid.FocusedRowChanged += (s, e) => { focused = e.FocusedRowHandle; focusedRow = e.RowValue; };
			Kit.Click(grid, 10, 22 + 18 + 5);                     // second row, Name cell
			Assert.Equal(1, focused);
			Assert.Same(rows[0], focusedRow);

			OGrid2.CellValueChangedEventArgs changed = null;
			grid.CellValueChanged += (s, e) => changed = e;
			Kit.Click(grid, 10, 22 + 18 + 5);                     // a click on the focused cell opens its editor
			Assert.True(grid.IsEditing);
			name.ColumnEdit.Value = "Boris";                      // the editor commits its value
			Assert.False(grid.IsEditing);
			Assert.Equal("Boris", ((Person)rows[0]).Name);
			Assert.Equal("Boris", changed.CellValue);
			Assert.Same(rows[0], changed.RowValue);
			form.Close();
		}

		[Fact]
		public void InspectorGridEditsAProperty()
		{
			var inspector = new InspectorGrid { Size = new Size(300, 200) };
			var row = new InspectorGrid.CEditorRow { Caption = "Host", Value = "old", ColumnEdit = new ORepositoryItemTextBox() };
			inspector.DataSource.Add(row);
			var form = new Form();
			form.Controls.Add(inspector);
			form.Show();
			object changedValue = null;
			inspector.CellValueChanged += (s, e) => changedValue = e.CellValue;

			var grid = (OGrid2)inspector.Controls[0];
			Kit.Click(grid, grid.Width - 20, 5);                  // focus the value cell
			Kit.Click(grid, grid.Width - 20, 5);                  // and open its editor
			row.ColumnEdit.Value = "new";
			Assert.Equal("new", row.Value);
			Assert.Equal("new", changedValue);
			form.Close();
		}
	}
}
