using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>A column for each field of the data source (a DataTable): its name as caption and field.</summary>
		public void PopulateColumns()
		{
			DataTable t = DataSource as DataTable;
			if (t == null && DataSource is DataView) t = ((DataView)DataSource).Table;
			if (t == null) return;
			List<CDataColumn> cols = new List<CDataColumn>();
			foreach (DataColumn c in t.Columns) cols.Add(new CDataColumn(c.Caption, c.ColumnName) { Name = c.ColumnName });
			Columns = cols.ToArray();
		}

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

		/// <summary>The shown rows and columns as an HTML table.</summary>
		public void ExportToHtml(string fileName)
		{
			CDataColumn[] cols = VisibleColumns;
			StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\"><tr>");
			foreach (CDataColumn c in cols) sb.Append("<th>").Append(WebUtility.HtmlEncode(c.Caption)).Append("</th>");
			sb.Append("</tr>");
			for (int h = 0; h < m_View.Count; h++)
			{
				sb.Append("<tr>");
				foreach (CDataColumn c in cols) sb.Append("<td>").Append(WebUtility.HtmlEncode(GetDisplayText(h, c))).Append("</td>");
				sb.Append("</tr>");
			}
			sb.Append("</table></body></html>");
			File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
		}

		/// <summary>The shown rows and columns as text, the cells separated by tabs.</summary>
		public void ExportToText(string fileName)
		{
			CDataColumn[] cols = VisibleColumns;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < cols.Length; i++) sb.Append(i > 0 ? "\t" : "").Append(cols[i].Caption);
			sb.AppendLine();
			for (int h = 0; h < m_View.Count; h++)
			{
				for (int i = 0; i < cols.Length; i++) sb.Append(i > 0 ? "\t" : "").Append(GetDisplayText(h, cols[i]));
				sb.AppendLine();
			}
			File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
		}
	}
}
