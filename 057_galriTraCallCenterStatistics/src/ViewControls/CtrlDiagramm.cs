/*
 * Shows one report's rows as a circle diagram: the caller sets Report and Table, then calls
 * RefreshView to rebuild the diagram items, and Export to save the drawn picture. The constructor
 * replaces the designer's border and main colours with colours picked by the colour group.
 * RefreshView turns each data row into one item. The item's name is built from the first group's
 * fields, its size comes from the first value field, and its caption comes from the first value
 * string. Export needs the diagram to have drawn its Image first. It copies that image onto a
 * slightly taller white bitmap with a footer line.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Statistics.ViewControls
{
    /// <summary>
    /// View control for a report; it hosts a single docked circle diagram that is created in
    /// InitializeComponent.
    /// </summary>
    public class CtrlDiagramm : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
    {
        private CCubeReport m_Report = null;
        private DataTable m_DataTable = null;
        private EColorGroup m_ColorGroup;
        private lanvariaCircleDiagramm Dia;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Prefix for language keys; Export adds "FormedByLanvaria" to it to look up the footer
        /// text.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.stat.";

        #region Initialization ===========================================================

        public CtrlDiagramm(EColorGroup cg)
        {
            // Must run first, because it creates Dia; the colour assignments below would hit a
            // null field otherwise.
            InitializeComponent();
            SetLanguage();

            m_ColorGroup = cg;

            // An empty colour overrides the designer's black border.
            Dia.ColorBorder = Color.Empty;
            // The colour group's integer value selects the entry in ClientColors.c_MainColor, so
            // every colour group must have an entry there.
            Dia.ColorBoxBorder = ClientColors.c_MainColor[(int)m_ColorGroup];
            Dia.ColorMain = ClientColors.c_MainColor[(int)m_ColorGroup];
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
            this.Dia = new galriTra.Controls.lanvariaCircleDiagramm();
            this.SuspendLayout();
            // 
            // Dia
            //
            this.Dia.BackColor = System.Drawing.Color.White;
            this.Dia.CaptionText = "";
            this.Dia.ColorBorder = System.Drawing.Color.Black;
            this.Dia.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.Dia.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Dia.ColorText = System.Drawing.Color.Gray;
            this.Dia.DiscWidthCoef = 0.06F;
            this.Dia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Dia.Location = new System.Drawing.Point(0, 0);
            this.Dia.Name = "Dia";
            this.Dia.RadiusCoef = 0.6F;
            this.Dia.Size = new System.Drawing.Size(360, 248);
            this.Dia.StartAngle = 20F;
            this.Dia.TabIndex = 0;
            this.Dia.Z_Angle = 55F;
            // 
            // CtrlDiagramm
            //
            this.Controls.Add(this.Dia);
            this.Name = "CtrlDiagramm";
            this.Size = new System.Drawing.Size(360, 248);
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
        /// <summary>
        /// Returns the inner diagram, not this wrapper control.
        /// </summary>
        public System.Windows.Forms.Control Ctrl
        {
            get { return this.Dia; }
        }
        public galriTra.Controls.lanvariaCircleDiagramm Diagramm
        {
            get { return Dia; }
        }
        #endregion ===============================================================[Props]
        #region ILanvariaCallCenterViewCtrl Members

        /// <summary>
        /// Clears the items on every call, so repeated refreshes do not pile up slices. Only table
        /// and sql reports add items. The early returns below leave the list cleared and skip both
        /// the caption and RefreshControl.
        /// </summary>
        public void RefreshView()
        {
            Dia.Items.Clear();
            Dia.ShowLegend = true;
            if (m_Report != null)
            {
                switch (m_Report.Type)
                {
                    case ECubeReportType.table:
                    case ECubeReportType.sql:
                        CCubeReportSQL par = m_Report.Parameters as CCubeReportSQL;
                        if (par == null) return;
                        if (par.ValueFields.Count == 0) return;

                        // Table must already hold the report's result here; each row becomes at
                        // most one item.
                        for (int i = 0; i < m_DataTable.Rows.Count; i++)
                        {
                            DataRow r = m_DataTable.Rows[i];
                            string name = "";
                            // Group values are joined with "/", e.g. "Mon" and "10" give the name
                            // "Mon/10".
                            for (int j = 0; j < par.GroupFields1.Count; j++)
                            {
                                object o = r[par.GroupFields1[j]];
                                name += (j == 0 ? "" : "/") + o.ToString();
                            }

                            // A row whose first value is DBNull is skipped, so it gets no slice at
                            // all.
                            if (Convert.IsDBNull(r[par.ValueFields[0]])) continue;
                            float value = (float)Convert.ToDouble(r[par.ValueFields[0]]);
                            string viewCaption = "";
                            string tag;
                            try
                            {
                                // If the value string names a column, that column's text is used.
                                // If it holds "{0", it is a format: "{0} calls" with 12 gives "12
                                // calls". Otherwise the value is followed by the tag: 12 and "%"
                                // give "12%". Any exception, such as an empty ValueStrings list,
                                // leaves the caption empty.
                                tag = par.ValueStrings[0];
                                if(m_DataTable.Columns.Contains(tag))
                                    viewCaption = r[tag].ToString();
                                else if (tag.IndexOf("{0") >= 0)
                                    viewCaption = String.Format(tag, value);
                                else
                                    viewCaption = String.Format("{0}{1}", value, tag);
                            }
                            catch { }

                            lanvariaCircleDiagrammItem item = new lanvariaCircleDiagrammItem(name, value, viewCaption);
                            Dia.Items.Add(item);
                        }

                        break;
                }

                // The report name becomes the caption even when the report type added no items.
                Dia.CaptionText = m_Report.Name;
            }

            Dia.RefreshControl();
        }

        /// <summary>
        /// Builds a bitmap 20 px taller than Dia.Image. It fills it white, draws the diagram at the
        /// top and writes the grey footer in the bottom 20 px strip from x = 10. The file is saved
        /// as JPEG whatever its extension.
        /// </summary>
        public void Export(string fileName)
        {
            Image imgExport = new Bitmap(Dia.Image.Width, Dia.Image.Height + 20);
            Graphics g = Graphics.FromImage(imgExport);
            g.FillRectangle(Brushes.White, 0, 0, imgExport.Width, imgExport.Height);
            g.DrawImage(Dia.Image, 0, 0);
            g.TextRenderingHint = CGraphic.TextRenderingHint;
            string formedByString = Lang.Get(m_LangPref + "FormedByLanvaria", "Сформировано системой LANVARIA");
            Rectangle rc = new Rectangle(10, imgExport.Height - 20, imgExport.Width, 20);
            g.DrawString(formedByString, this.Font, Brushes.Gray, rc);
            g.Dispose();
            imgExport.Save(fileName, ImageFormat.Jpeg);
        }

        #endregion
    }
}
