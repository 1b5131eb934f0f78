/*
 * Shows a report's DataTable in a grid. A caller sets Report and Table and then calls RefreshView,
 * which builds the grid columns from the report type and view type and binds the table. For a
 * cross table, RefreshView records the value columns in m_ModifiedColumns, and the grid's
 * cell-draw handler uses that map to replace each value cell's text with a string built from the
 * report's ValueStrings. Export writes the current grid to an Excel file.
 */
using System;
using System.Collections;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.MappingElements;
using System.Data;

namespace galriTra.CallCenter.Statistics.ViewControls
{
    /// <summary>
    /// Контрол-отображатель таблицы данных cчетчиков
    /// </summary>
    public class CtrlTable : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
    {
        private CCubeReport m_Report = null;
        private DataTable m_DataTable = null;
        private EColorGroup m_ColorGroup = EColorGroup.cgrWallet;
        /// <summary>
        /// Maps a value field name to its position in ValueFields, which is also the index into
        /// ValueStrings. Only the cross-table branch fills it, and every refresh clears it first,
        /// so in every other view the draw handler leaves cells unchanged.
        /// </summary>
        Hashtable m_ModifiedColumns = new Hashtable();

        private galriTra.Controls.lanvariaGridUI Grid;

        private System.ComponentModel.Container components = null;

        private string m_LangPref = "cli.modules.cc.stat.";
        public CtrlTable(EColorGroup cg)
        {
            this.InitializeComponent();
            this.InitializeGridControl();
            this.SetLanguage();
            // InitializeComponent has already set the grid to cgrWallet, so the constructor's
            // group must be applied after it.
            m_ColorGroup = cg; 
            Grid.ColorGroup=m_ColorGroup;
            
        }

        void InitializeGridControl()
        {
            this.Grid.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(Grid_CustomDrawCell);
        }
        

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }


        private void InitializeComponent()
        {
            this.Grid = new galriTra.Controls.lanvariaGridUI();
            this.SuspendLayout();
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.cgrWallet;
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(0, 0);
            this.Grid.Name = "Grid";
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.Grid.Size = new System.Drawing.Size(376, 248);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.Grid.TabIndex = 19;
            this.Grid.Text = "oGrid1";
            this.Controls.Add(this.Grid);
            this.Name = "CtrlTable";
            this.Size = new System.Drawing.Size(376, 248);
            this.ResumeLayout(false);
        }
        #region Перевод

        private void SetLanguage()
        {
        }

        #endregion
        #region ILanvariaCallCenterViewCtrl Members

        public lanvaria.Objects.CCubeReport Report
        {
            get
            {
                return m_Report;
            }
            set
            {
                m_Report = value;
            }
        }

        public DataTable Table
        {
            get
            {
                return m_DataTable;
            }
            set
            {
                m_DataTable = value;
            }
        }

        public System.Windows.Forms.Control Ctrl
        {
            get
            {
                // Always null here, so callers get no control through this property.
                return null;
            }
        }

        public void RefreshView()
        {
            // The try/finally ends the update even on the early returns below. Those returns also
            // skip the DataSource assignment, so the grid keeps its previous data.
            Grid.BeginUpdate();
            try
            {
                m_ModifiedColumns.Clear();
                if (m_Report != null)
                {
                    if (m_Report.Type == ECubeReportType.cart_Dynamic
                        || m_Report.Type == ECubeReportType.cart_Log)
                    {//Случай, когда мы геренат в настройках ССД
                        if (m_Report.ViewType == EReportViewType.cartvt_SpecCrossTableByGroups)
                        {
                            //Инициализация кроссы 
                            CCubeReportSQL sql_rep = m_Report.Parameters as CCubeReportSQL;
                            if (sql_rep == null)
                                return;
                            if (sql_rep.ValueFields.Count == 0)
                                return;

                            // Set of group (axis) field names, used below to tell axis columns
                            // from value columns.
                            Hashtable hAxises = new Hashtable();
                            for (int j = 0; j < sql_rep.GroupFields1.Count; j++)
                            {
                                hAxises[sql_rep.GroupFields1[j]] = 1;
                            }
                            // Holds the display description for every group and value field. Value
                            // descriptions are written second, so they win when the same name
                            // appears in both lists.
                            Hashtable h = new Hashtable();
                            for (int i = 0; i < sql_rep.GroupFields1.Count; i++)
                            {
                                h[sql_rep.GroupFields1[i]] = sql_rep.GroupDescriptions1[i];
                            }
                            for (int i = 0; i < sql_rep.ValueFields.Count; i++)
                            {
                                h[sql_rep.ValueFields[i]] = sql_rep.ValueDescriptions[i];
                            }
                            m_ModifiedColumns.Clear();
                            for (int i = 0; i < sql_rep.ValueFields.Count; i++)
                            {
                                m_ModifiedColumns[sql_rep.ValueFields[i]] = i;
                            }

                            // Separate counters number the columns that have empty descriptions,
                            // in DataTable column order. For example, two axis columns and one
                            // value column with no descriptions get captions "Ось 1", "Ось 2" and
                            // "Значение 1" (or their translations).
                            int k = 1;
                            int l = 1;
                            System.Collections.ArrayList columns = new System.Collections.ArrayList();
                            for (int i = 0; i < m_DataTable.Columns.Count; i++)
                            {
                                string columnInName = m_DataTable.Columns[i].ColumnName;
                                string columnOutName = h[columnInName] as string;
                                // Table columns with no entry in h, or whose entry is not a
                                // string, are not added, so the grid hides them.
                                if (columnOutName != null)
                                {
                                    OGrid2.CDataColumn o_c = new OGrid2.CDataColumn();
                                    o_c.FieldName = columnInName;
                                    columns.Add(o_c);
                                    // Axis columns are highlighted and drawn wider (150) than
                                    // value columns (50).
                                    if (hAxises.Contains(o_c.FieldName))
                                    {
                                        string axises = lanvaria.Objects.Lang.Get(m_LangPref + "legendaxis", "Ось");
                                        o_c.Caption = (columnOutName != string.Empty) ? columnOutName : axises + " " + (l++);
                                        o_c.HighLighted = true;
                                        o_c.Width = 150;
                                    }
                                    else
                                    {
                                        string values = lanvaria.Objects.Lang.Get(m_LangPref + "legendvalue", "Значение");
                                        o_c.Caption = (columnOutName != string.Empty) ? columnOutName : values + " " + (k++);
                                        o_c.Tag = 0;
                                        o_c.Width = 50;
                                    }
                                }


                            }
                            Grid.Columns = columns.ToArray(typeof(OGrid2.CDataColumn)) as OGrid2.CDataColumn[];

                        }
                        else if (m_Report.ViewType == EReportViewType.cartvt_Table)
                        {
                            // The plain table needs only to know that the parameters are
                            // SQL-based. Every column is shown with its own name as the caption,
                            // except names that start with an underscore.
                            CCubeReportSQL sql_rep = m_Report.Parameters as CCubeReportSQL;
                            if (sql_rep == null)
                                return;

                            System.Collections.ArrayList columns = new System.Collections.ArrayList();
                            for (int i = 0;i<m_DataTable.Columns.Count;i++ )
                            {
                                OGrid2.CDataColumn o_c = new OGrid2.CDataColumn();
                                o_c.FieldName = m_DataTable.Columns[i].ColumnName;
                                o_c.Caption = o_c.FieldName;
                                o_c.Width = 50;
                                if (!CheckColumnNameForSysSymbols(o_c.FieldName))
                                    columns.Add(o_c);
                            }
                            Grid.Columns = columns.ToArray(typeof(OGrid2.CDataColumn)) as OGrid2.CDataColumn[];
                        }
                    }
                }

                // For any other report type or view type, the grid keeps whatever Columns it
                // already had.
                Grid.DataSource = m_DataTable;
            }
            finally
            {
                Grid.EndUpdate();
            }

        }

        private bool CheckColumnNameForSysSymbols(string sColumnName)
        {
            return sColumnName.StartsWith("_");
        }

        void Grid_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
        {
            // Only value columns of a cross table are rewritten. Every other cell keeps its
            // default text.
            if (m_ModifiedColumns.Contains(e.Column.FieldName))
            {
                object v = e.CellValue;
                // m_Report and its SQL parameters are not null-checked here, because the map is
                // only non-empty after the cross-table branch succeeded with these parameters.
                CCubeReportSQL sql_rep = m_Report.Parameters as CCubeReportSQL;
                int index = (int)m_ModifiedColumns[e.Column.FieldName];
                string sRes = "";
                // The value string is read in one of three ways. If it names a column in the
                // table, that column's value from the same row is shown. If it contains "{0", it
                // is used as a format string for the cell value. Otherwise it is appended as a
                // suffix, so 42 with "%" becomes "42%".
                string sColumn = sql_rep.ValueStrings[index];
                if (m_DataTable.Columns.Contains(sColumn))
                {
                    DataRow dr = Grid.GetDataRow(e.RowHandle);
                    sRes = dr[sColumn].ToString();
                }
                else if (sColumn.IndexOf("{0") >= 0)
                {
                    // A value string such as "{0} sec" turns 42 into "42 sec".
                    sRes = string.Format(sColumn, v);
                }
                else
                {
                    sRes = string.Format("{0}{1}", v, sColumn);
                }
                e.DisplayText = sRes;
            }
        }


        public void Export(string fileName)
        {
            // The export writes out the grid itself, so it uses the columns and captions built by
            // the last RefreshView.
            Grid.ExportToExcel(fileName);
        }

        #endregion
    }
}
