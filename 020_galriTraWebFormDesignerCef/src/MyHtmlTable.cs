/*
 * Wraps a table element and edits its rows and cells through scripts addressed by the table's id
 * and by row and cell positions.
 */
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    public class MyHtmlTable : MyHtmlElement
    {
        /// <summary>
        /// Returns the cell count of the given row; an unreadable result becomes 0 through
        /// Utils.IsNullInt.
        /// </summary>
        public int GetColumnCount(int row)
        {
            string cmd = JSQuery.ElementById_GetCellsLength(m_Id, row);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            return Utils.IsNullInt(res, 0);
        }
        public int GetRowCount()
        {
            string cmd = JSQuery.ElementById_GetRowsLength(m_Id);
            var res = m_BrowserControl.ExecuteJavascript(cmd);
            // Uses the same default of 0, so a table the script cannot read reports no rows.
            return Utils.IsNullInt(res, 0);
        }
        public void SetCellInnerText(int row, int col, string innerText)
        {
            string cmd = JSQuery.ElementById_SetCellInnerText(m_Id, row,col, innerText);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        /// <summary>
        /// InsertRow passes a position to the script, while AddRow passes none.
        /// </summary>
        public void InsertRow(int pos)
        {
            string cmd = JSQuery.ElementById_InsertRow( m_Id, pos);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public void AddRow()
        {
            string cmd = JSQuery.ElementById_AddRow( m_Id);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public void InsertCell(int row, int cellpos)
        {
            string cmd = JSQuery.ElementById_InsertCell( m_Id, row, cellpos);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        public void AddCell(int row)
        {
            string cmd = JSQuery.ElementById_AddCell( m_Id, row);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
        /// <summary>
        /// Copies attributes from one cell to another in a single script, with both cells addressed
        /// by row and cell index.
        /// </summary>
        public void CopyAttributesFromCellToCell(int fromrow, int fromcell, int torow, int tocell)
        {
            string cmd = JSQuery.ElementById_CopyCellAttributes( m_Id, fromrow, fromcell, torow, tocell);
            m_BrowserControl.ExecuteJavascript(cmd);
        }
    }
}
