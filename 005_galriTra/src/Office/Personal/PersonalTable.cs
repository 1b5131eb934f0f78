using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	/// <summary>The staff as a table (PersonalDepartmentList's table view): the list's columns with the department.</summary>
	public class PersonalTable : PersonalList
	{
		protected override OGrid2.CDataColumn[] CreateColumns()
		{
			OGrid2.CDataColumn[] c = base.CreateColumns();
			return new OGrid2.CDataColumn[]
			{
				c[0], c[1],
				new OGrid2.CDataColumn(Lang.Get("cli.modules.office.personal.columns.department", "Отдел"), "Department") { Width = 150 },
				c[2],
			};
		}
	}
}
