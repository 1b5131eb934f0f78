using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>The width of the column splitters of the header (the designer sets it; the grid draws one-pixel lines).</summary>
		public int SplitterWidth = 1;

		/// <summary>The editor open on the focused cell, or null.</summary>
		public object ActiveEditor
		{
			get { return m_Editor; }
		}

		/// <summary>Makes a column for each column of the DataTable shown (or each public property of the rows).</summary>
		public void PopulateColumns()
		{
			List<CDataColumn> cols = new List<CDataColumn>();
			DataTable table = m_DataSource as DataTable ?? (m_DataSource is DataView ? ((DataView)m_DataSource).Table : null);
			if (table != null)
			{
				foreach (DataColumn c in table.Columns) cols.Add(new CDataColumn(c.Caption, c.ColumnName));
			}
			else if (m_List.Count > 0 && m_List[0] != null)
			{
				foreach (PropertyInfo p in m_List[0].GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
					cols.Add(new CDataColumn(p.Name, p.Name));
			}
			Columns = cols.ToArray();
		}

		/// <summary>Writes the rows shown as an HTML table, with the captions as its header.</summary>
		public void ExportToHtml(string fileName)
		{
			CDataColumn[] cols = VisibleColumns;
			StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">\r\n<tr>");
			foreach (CDataColumn c in cols) sb.Append("<th>").Append(WebUtility.HtmlEncode(c.Caption)).Append("</th>");
			sb.Append("</tr>\r\n");
			for (int h = 0; h < m_View.Count; h++)
			{
				sb.Append("<tr>");
				foreach (CDataColumn c in cols) sb.Append("<td>").Append(WebUtility.HtmlEncode(GetDisplayText(h, c))).Append("</td>");
				sb.Append("</tr>\r\n");
			}
			sb.Append("</table></body></html>");
			File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
		}

		/// <summary>Writes the rows shown as text, a line a row, the cells separated by tabs.</summary>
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
