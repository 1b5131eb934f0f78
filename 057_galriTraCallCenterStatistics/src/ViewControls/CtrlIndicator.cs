/*
 * Report view control that holds the same Report and Table pair as the other views, but owns no
 * child control, so Ctrl returns null. RefreshView returns at once unless the report is of table
 * or sql type and has SQL parameters with at least one value field. For each data row it builds
 * the group name by joining the first group's values with "/". It then reads each value field as a
 * double, with DBNull read as 0.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Statistics.ViewControls
{
    /// <summary>
    /// View control with no child controls of its own; InitializeComponent only sets the name and
    /// size.
    /// </summary>
    public class CtrlIndicator : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
    {
        private CCubeReport m_Report = null;
        private DataTable m_DataTable = null;
        private EColorGroup m_ColorGroup;
        private System.ComponentModel.Container components = null;

        private string m_LangPref = "cli.modules.cc.stat.";

        #region Initialization ===========================================================

        /// <summary>
        /// Stores the colour group; nothing else in this control reads it.
        /// </summary>
        public CtrlIndicator(EColorGroup cg)
        {
            InitializeComponent();
            SetLanguage();

            m_ColorGroup = cg;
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
            this.Name = "CtrlIndicator";
            this.Size = new System.Drawing.Size(392, 264);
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
        /// <summary>
        /// Null tells callers there is no inner control to host or reach.
        /// </summary>
        public System.Windows.Forms.Control Ctrl
        {
            get { return null; }
        }
        #endregion ===============================================================[Props]
        #region ILanvariaCallCenterViewCtrl Members

        /// <summary>
        /// Only table and sql report types get past the switch; any other type, or a null report,
        /// returns at once.
        /// </summary>
        public void RefreshView()
        {
            if (m_Report != null)
            {
                switch (m_Report.Type)
                {
                    case ECubeReportType.table:
                    case ECubeReportType.sql:
                        break;
                    default: return;
                }

                // Получаем поля для работы
                CCubeReportSQL par = m_Report.Parameters as CCubeReportSQL;
                // Parameters must be the SQL form with at least one value field, or the refresh
                // stops here.
                if (par == null) return;
                if (par.ValueFields.Count == 0) return;

                // Заполняем
                for (int i = 0; i < m_DataTable.Rows.Count; i++)
                {
                    DataRow r = m_DataTable.Rows[i];
                    string name = "";
                    // The row name joins the first group's values with "/", e.g. "Mon" and "10"
                    // give "Mon/10".
                    for (int j = 0; j < par.GroupFields1.Count; j++)
                    {
                        object o = r[par.GroupFields1[j]];
                        name += (j == 0 ? "" : "/") + o.ToString();
                    }

                    double value = r[par.ValueFields[0]] is DBNull ? 0 : Convert.ToDouble(r[par.ValueFields[0]]);
                    // The remaining value fields, from index 1 on, are read with the same
                    // DBNull-as-0 rule.
                    for (int v = 1; v < par.ValueFields.Count; v++)
                    {
                        double vd = r[par.ValueFields[v]] is DBNull ? 0 : Convert.ToDouble(r[par.ValueFields[v]]);
                    }
                }
            }
        }

        public void Export(string fileName)
        {
        }

        #endregion
    }
}
