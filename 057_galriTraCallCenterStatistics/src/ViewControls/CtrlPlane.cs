/*
 * Pivots report rows into a cross table and shows it in a vertical grid with each cell shaded by
 * its value. Group-1 keys become table rows, group-2 keys become table columns, and the first
 * column holds the row labels. Each cell stores its number and caption together as
 * "#value&caption". RefreshView builds this table and records min_value and max_value. The
 * CustomDrawCell handler later reads both to pick each cell's alpha over MaxColor, and splits the
 * stored string back apart. Export copies the same DataSource into a temporary OGrid2. A
 * display-text handler there removes the encoding before the Excel export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Statistics.ViewControls
{
    /// <summary>
    /// View control that turns report rows into a shaded cross table; the grid is created in
    /// InitializeComponent and wired up in InitializeGridControl.
    /// </summary>
    public class CtrlPlane : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
    {
        private CCubeReport m_Report = null;
        private DataTable m_DataTable = null;
        private EColorGroup m_ColorGroup;
        private OVerticalGrid gridTable;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Reset to 0 on each refresh, so the range always includes 0. Values 5 to 20 give min 0
        /// and max 20.
        /// </summary>
        float min_value = 0.0f;
        float max_value = 0.0f;
        /// <summary>
        /// Base colour for cell shading; only its RGB is used, with the alpha chosen per cell.
        /// While it is Color.Empty, whose RGB is 0, cells shade toward black.
        /// </summary>
        private Color maxColor = Color.Empty;

        private string m_LangPref = "cli.modules.cc.stat.";

        #region Initialization ===========================================================

        public CtrlPlane(EColorGroup cg)
        {
            // Must run before InitializeGridControl, because it creates gridTable.
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            m_ColorGroup = cg;
            gridTable.ColorGroup = m_ColorGroup;
        }
        /// <summary>
        /// Sets the header sizes and attaches the border-painting and cell-drawing handlers; it
        /// runs once from the constructor.
        /// </summary>
        private void InitializeGridControl()
        {
            gridTable.HeaderColumnWidth = 120;
            gridTable.HeaderRowHeight = 40;
            gridTable.Paint += new PaintEventHandler(gridTable_Paint);
            gridTable.CustomDrawCell += new OVerticalGrid.CustomDrawHandler(gridTable_CustomDrawCell);
        }
        #endregion =====================================================[Initialization]
        #region ObjectOverrides ==========================================================

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion ================================================[ObjectOverrides]
        #region InitializeComponent ======================================================

        private void InitializeComponent()
        {
            this.gridTable = new galriTra.Controls.OVerticalGrid();
            this.SuspendLayout();
            // 
            // gridTable
            // 
            this.gridTable.DrawBorder = false;
            this.gridTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTable.Location = new System.Drawing.Point(0, 0);
            this.gridTable.Name = "gridTable";
            this.gridTable.ColumnWidth = 80;
            this.gridTable.Size = new System.Drawing.Size(368, 264);
            this.gridTable.TabIndex = 6;
            // 
            // CtrlPlane
            //
            this.Controls.Add(this.gridTable);
            this.Name = "CtrlPlane";
            this.Size = new System.Drawing.Size(368, 264);
            this.ResumeLayout(false);
        }

        #endregion ==============================================[InitializeComponent]
        #region SetLanguage ==============================================================

        private void SetLanguage()
        {
        }
        #endregion =============================================================[SetLanguage]

        #region Props ====================================================================
        public lanvaria.Objects.CCubeReport Report
        {
            get { return m_Report; }
            set { m_Report = value; }
        }
        public System.Data.DataTable Table
        {
            get { return m_DataTable; }
            set { m_DataTable = value; }
        }
        public System.Windows.Forms.Control Ctrl
        {
            get { return null; }
        }
        public Color MaxColor
        {
            get { return maxColor; }
            set { maxColor = value; }
        }
        #endregion ===============================================================[Props]
        #region ILanvariaCallCenterViewCtrl Members

        /// <summary>
        /// BeginUpdate is paired with EndUpdate in finally, so the early returns below still end
        /// the update.
        /// </summary>
        public void RefreshView()
        {
            gridTable.BeginUpdate();
            try
            {
                // Clears the old layout and data and resets the value range before anything is
                // rebuilt.
                gridTable.Columns = null;
                gridTable.DataSource = null;
                min_value = 0.0f;
                max_value = 0.0f;
                if (m_Report != null &&
                    (m_Report.Type == ECubeReportType.table || m_Report.Type == ECubeReportType.sql))
                {
                    // Получаем поля для работы
                    CCubeReportSQL par = m_Report.Parameters as CCubeReportSQL;
                    if (par == null) return;
                    if (par.ValueFields.Count == 0) return;

                    // Рассчитаем подписи
                    // Углом будет Первая группа / первая группа
                    StringBuilder sbAngle = new StringBuilder();
                    for (int j = 0; j < par.GroupDescriptions2.Count; j++)
                    {
                        if (j != 0)
                            sbAngle.Append("/");
                        sbAngle.Append(par.GroupDescriptions2[j]);
                    }
                    sbAngle.Append(" \\ ");
                    for (int j = 0; j < par.GroupDescriptions1.Count; j++)
                    {
                        if (j != 0)
                            sbAngle.Append("/");
                        sbAngle.Append(par.GroupDescriptions1[j]);
                    }
                    string angleCaption = sbAngle.ToString();


                    // Для упаковки
                    DataTable dt = new DataTable();
                    // The first column holds the group-1 row labels and is named with the corner
                    // caption.
                    DataColumn dc = dt.Columns.Add(angleCaption, typeof(string));
                    // htb2 maps a group-2 key to its column index, and htb1 maps a group-1 key to
                    // its row index. Each key therefore gets exactly one row or column.
                    Hashtable htb2 = new Hashtable();
                    Hashtable htb1 = new Hashtable();

                    // Заполняем
                    for (int i = 0; i < m_DataTable.Rows.Count; i++)
                    {
                        DataRow r = m_DataTable.Rows[i];

                        // Собираем имя poh 1-a группа
                        StringBuilder sbr1 = new StringBuilder();
                        for (int j = 0; j < par.GroupFields1.Count; j++)
                        {
                            object o = r[par.GroupFields1[j]];
                            if (j != 0)
                                sbr1.Append("/");
                            sbr1.Append(o.ToString());
                        }
                        string name1 = sbr1.ToString();

                        // Собираем имя poh 2-я группа
                        StringBuilder sbr2 = new StringBuilder();
                        for (int j = 0; j < par.GroupFields2.Count; j++)
                        {
                            object o = r[par.GroupFields2[j]];
                            if (j != 0)
                                sbr2.Append("/");
                            sbr2.Append(o.ToString());
                        }
                        string name2 = sbr2.ToString();

                        // Значение
                        float value = 0.0f;
                        // If the value cannot be converted, such as DBNull, it stays 0 and does
                        // not change min_value or max_value.
                        object valueObj = r[par.ValueFields[0]];
                        try
                        {
                            value = (float)Convert.ToDouble(valueObj);
                            if (min_value > value) min_value = value;
                            if (max_value < value) max_value = value;
                        }
                        catch { }


                        // Добавим их в структуру
                        if (!htb1.Contains(name1))
                        {
                            DataRow newRow = dt.NewRow();
                            newRow[dc] = name1;
                            dt.Rows.Add(newRow);
                            htb1.Add(name1, dt.Rows.Count - 1);
                        }
                        if (!htb2.Contains(name2))
                        {
                            // The index is read before Add, so it equals the new column's
                            // position.
                            int ind = dt.Columns.Count;
                            dt.Columns.Add(name2);
                            htb2.Add(name2, ind);
                        }

                        // слздадим ячейку
                        int row = (int)htb1[name1];
                        int col = (int)htb2[name2];
                        string viewCaption = "";

                        // Разберемся с подписью для отображения
                        try
                        {
                            string tag = par.ValueStrings[0];
                            if (m_DataTable.Columns.Contains(tag))
                                viewCaption = r[tag].ToString();
                            else if (tag.IndexOf("{0") >= 0)
                                viewCaption = String.Format(tag, value);
                            else
                                viewCaption = String.Format("{0}{1}", value, tag);
                        }
                        catch { }

                        // The cell is stored as "#" + value + "&" + caption, e.g. "#12&12 calls".
                        // A later row with the same key pair overwrites the earlier cell.
                        dt.Rows[row][col] = "#" + value + "&" + viewCaption;
                    }


                    //
                    // Загрузим в грид
                    //

                    gridTable.DataSource = dt;
                    // PopulateColumns builds grid columns from dt; the first one, the row labels,
                    // becomes the header column and supplies the corner caption.
                    gridTable.PopulateColumns();
                    if (gridTable.Columns.Length > 0)
                    {
                        gridTable.HeaderColumn = gridTable.Columns[0];
                        if (dt.Columns.Count > 0)
                            gridTable.Caption = dt.Columns[0].Caption;
                    }
                    gridTable.RefreshDataSource();
                }

                // The grid height is divided by the number of grid columns. At height 264 with 6
                // columns that gives 44. It is used only when above the recommended height, and is
                // then clamped to 18 to 40, giving 40 here.
                if (gridTable.Columns.Length > 0)
                {
                    int tableH = gridTable.Height;
                    int recomendH = gridTable.Columns[0].RowHeight;
                    int tCols = gridTable.Columns.Length;
                    int tableFreeH = tableH / tCols;

                    if (tableFreeH > recomendH)
                    {
                        tableFreeH = Math.Max(Math.Min(tableFreeH, 40), 18);
                        for (int i = 0; i < gridTable.Columns.Length; i++)
                        {
                            OVerticalGrid.CDataColumn col = gridTable.Columns[i];
                            col.RowHeight = tableFreeH;
                        }
                    }
                }
            }
            finally
            {
                gridTable.EndUpdate();
            }
        }

        /// <summary>
        /// Builds a temporary OGrid2 over the same DataSource so the Excel export shows plain
        /// values, then disposes it.
        /// </summary>
        public void Export(string fileName)
        {
            OGrid2 grdExport = new OGrid2();
            grdExport.CustomColumnDisplayText +=
                new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler(grdExport_CustomColumnDisplayText);
            grdExport.DataSource = gridTable.DataSource;
            grdExport.PopulateColumns();

            grdExport.ExportToExcel(fileName);
            grdExport.Dispose();
        }
        /// <summary>
        /// "#12&amp;12 calls" becomes "12". Values that do not start with "#", such as row labels,
        /// pass through unchanged.
        /// </summary>
        private void grdExport_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
        {
            if (e.Value != null)
            {
                string s = e.Value.ToString();
                if (s.StartsWith("#"))
                {
                    s = s.TrimStart(new char[] { '#' });
                    int ampersand = s.IndexOf("&");
                    s = s.Substring(0, ampersand);
                }
                e.DisplayText = s;
            }
        }

        #endregion

        /// <summary>
        /// Draws a one-pixel frame around the grid in the colour group's main colour; errors are
        /// logged instead of thrown during painting.
        /// </summary>
        private void gridTable_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Pen borderPen = gridTable.Cache.GetPen(ClientColors.c_MainColor[(int)m_ColorGroup], 1);
                e.Graphics.DrawRectangle(borderPen, 0, 0, gridTable.Width - 1, gridTable.Height - 1);
            }
            catch (Exception x)
            {
                ClientStatic.Log(x);
            }
        }

        /// <summary>
        /// Header-row cells keep the default look. Header-column cells get an underlined font, and
        /// their text box loses 8 px on the left while the right edge stays put.
        /// </summary>
        private void gridTable_CustomDrawCell(object sender, OVerticalGrid.CustomDrawEventArgs e)
        {
            if (e.IsHeaderRowCell)
                return;

            if (e.IsHeaderColumnCell)
            {
                e.Font = gridTable.Cache.GetFont(gridTable.Font, FontStyle.Underline);
                e.TextBounds.Inflate(-4, 0);
                e.TextBounds.Offset(4, 0);
                return;
            }

            if (e != null && e.CellValue != null)
            {
                // Zero or empty cells are shown blank on white, without shading.
                if (e.DisplayText == "0" || e.DisplayText == "")
                {
                    e.DisplayText = "";
                    e.BackColor = Color.White;
                    return;
                }

                string val = e.CellValue.ToString();
                string disp = e.DisplayText;
                byte brightness = 0;
                // When all values are equal the range is zero, so full opacity is used, which also
                // avoids dividing by zero.
                if (min_value == max_value)
                {
                    brightness = 255;
                }
                else
                {
                    try
                    {
                        // Splits the stored "#value&caption" into the number for shading and the
                        // caption for display.
                        if (val.StartsWith("#"))
                        {
                            val = val.TrimStart(new char[] { '#' });
                            int ampersand = val.IndexOf("&");

                            disp = val.Remove(0, ampersand + 1);
                            val = val.Substring(0, ampersand);

                        }

                        double value = Convert.ToDouble(val.ToString());
                        if (value < 0.0) { value = 0.0; }
                        // Maps the value linearly onto 20 to 255. With min 0, max 20 and value 5,
                        // 0.25 × 235 + 20 = 78.75, which rounds to 79.
                        brightness = Convert.ToByte((((value - min_value) * 1.0) /
                            (max_value - min_value)) * 235 + 20);
                    }
                    catch
                    {
                        // Any parse or range failure gives alpha 0, so the cell colour is fully
                        // transparent.
                        brightness = 0;
                    }
                }

                e.DisplayText = disp;
                // The computed brightness is the alpha of MaxColor, so larger values paint more
                // opaque cells.
                e.BackColor = Color.FromArgb((int)brightness, maxColor);

                e.StringFormat = ClientStatic.SF_CenterCenter_dots;
            }
        }
    }
}
