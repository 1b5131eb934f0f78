/*
 * Shows one report's rows as a grouped histogram. Each data row becomes one item with one bar per
 * value field, and each value field gets one legend entry. The caller sets Report and Table, then
 * calls RefreshView to rebuild items and legend, and Export to save the drawn picture. Type and
 * JoinedScale are passed on to the inner histogram. RefreshView then sets JoinedScale again from
 * the report's ViewTag. The constructor replaces the designer's five identical bar colours with
 * five distinct ones and takes the border colours from the colour group.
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
    /// View control for a report; it hosts a single docked histogram that is created in
    /// InitializeComponent.
    /// </summary>
    public class CtrlHistogramm : System.Windows.Forms.UserControl, ILanvariaCallCenterViewCtrl
    {
        private CCubeReport m_Report = null;
        private DataTable m_DataTable = null;
        private EColorGroup m_ColorGroup;
        private lanvariaHistogramm Histo;
        /// <summary>
        /// Mirrors Histo.Type; the Type setter writes both, so they stay equal as long as
        /// Histo.Type is only set through it.
        /// </summary>
        private EHistogrammType m_Type = EHistogrammType.Grouped;

        private System.ComponentModel.Container components = null;

        private string m_LangPref = "cli.modules.cc.stat.";

        #region Initialization ===========================================================

        public CtrlHistogramm(EColorGroup cg)
        {
            // Must run first, because it creates Histo, which the colour assignments below use.
            InitializeComponent();
            SetLanguage();

            m_ColorGroup = cg;

            Histo.ColorBorder = Color.Empty;
            // The colour group's integer value selects the border and axis colour in
            // ClientColors.c_MainColor.
            Histo.ColorBoxBorder = ClientColors.c_MainColor[(int)m_ColorGroup];
            Histo.ColorCoordinatesLine = ClientColors.c_MainColor[(int)m_ColorGroup];
            // Five fixed bar colours, one per value series slot, replacing the identical designer
            // defaults.
            Histo.ColorMain = Color.FromArgb(196, 221, 146);
            Histo.ColorMain2 = Color.FromArgb(250, 249, 135);
            Histo.ColorMain3 = Color.FromArgb(152, 194, 225);
            Histo.ColorMain4 = Color.FromArgb(230, 127, 122);
            Histo.ColorMain5 = Color.FromArgb(209, 227, 222);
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
            this.Histo = new galriTra.Controls.lanvariaHistogramm();
            this.SuspendLayout();
            // 
            // Histo
            //
            this.Histo.BackColor = System.Drawing.Color.White;
            this.Histo.BottomOffset = 60F;
            this.Histo.CaptionText = "";
            this.Histo.ColorBorder = System.Drawing.Color.Black;
            this.Histo.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.Histo.ColorCoordinatesLine = System.Drawing.Color.Green;
            this.Histo.ColorGrid = System.Drawing.Color.LightGray;
            this.Histo.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Histo.ColorMain2 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Histo.ColorMain3 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Histo.ColorMain4 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Histo.ColorMain5 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.Histo.ColorText = System.Drawing.Color.Gray;
            this.Histo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Histo.LeftRightFieldCoef = 2F;
            this.Histo.LighterPercent = 20;
            this.Histo.Location = new System.Drawing.Point(0, 0);
            this.Histo.Name = "Histo";
            this.Histo.Size = new System.Drawing.Size(336, 232);
            this.Histo.TabIndex = 0;
            this.Histo.Type = galriTra.Controls.EHistogrammType.Grouped;
            this.Histo.WidthEmptyToBoxCoef = 1.3F;
            // 
            // CtrlHistogramm
            //
            this.Controls.Add(this.Histo);
            this.Name = "CtrlHistogramm";
            this.Size = new System.Drawing.Size(336, 232);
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
        public EHistogrammType Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                Histo.Type = m_Type;
            }
        }
        /// <summary>
        /// Not stored here. Whenever a report is set, the next RefreshView overwrites it with
        /// ViewTag == 1.
        /// </summary>
        public bool JoinedScale
        {
            get { return Histo.JoinedScale; }
            set { Histo.JoinedScale = value; }
        }
        public System.Windows.Forms.Control Ctrl
        {
            get { return this.Histo; }
        }
        public galriTra.Controls.lanvariaHistogramm Histogramm
        {
            get { return Histo; }
        }
        #endregion ===============================================================[Props]
        #region ILanvariaCallCenterViewCtrl Members

        /// <summary>
        /// Clears items and legend first, so a refresh with no usable report leaves an empty chart.
        /// </summary>
        public void RefreshView()
        {
            Histo.Items.Clear();
            Histo.Legend.Clear();

            if (m_Report != null)
            {
                switch (m_Report.Type)
                {
                    case ECubeReportType.table:
                    case ECubeReportType.sql:
                        CCubeReportSQL par = m_Report.Parameters as CCubeReportSQL;
                        if (par == null) return;
                        if (par.ValueFields.Count == 0) return;

                        // The axis description is the first group's first description, or empty
                        // when there is none.
                        Histo.Description = (par.GroupDescriptions1 != null &&
                            par.GroupDescriptions1.Count > 0) ? par.GroupDescriptions1[0] : "";

                        // Counts only unnamed indicators. Descriptions "Calls", "", "" give
                        // "Calls", then the localized indicator label with 1, then with 2.
                        int valInd = 1; // Индекс показателя
                        for (int v = 0; v < par.ValueDescriptions.Count; v++)
                        {
                            string desc = par.ValueDescriptions[v];
                            string indStr = lanvaria.Objects.Lang.Get(m_LangPref + "legendindicator", "Показатель");
                            Histo.Legend.Add(desc == String.Empty ? indStr + " " + valInd++ : desc);
                        }


                        // Table must already hold the report's result here; each row becomes one
                        // histogram item.
                        for (int i = 0; i < m_DataTable.Rows.Count; i++)
                        {
                            DataRow r = m_DataTable.Rows[i];
                            string name = "";
                            // Group values are joined with "/" into the item name, e.g. "Mon" and
                            // "10" give "Mon/10".
                            for (int j = 0; j < par.GroupFields1.Count; j++)
                            {
                                object o = r[par.GroupFields1[j]];
                                name += (j == 0 ? "" : "/") + o.ToString();
                            }

                            lanvariaHistogrammItem hi = new lanvariaHistogrammItem(name);

                            

                            // Each value field adds one bar value and one caption, so Values and
                            // ViewCaptions stay index-aligned. Every value cell must convert to
                            // double, because this loop has no DBNull check. ValueStrings needs at
                            // least as many entries as ValueFields.
                            for (int j = 0; j < par.ValueFields.Count; j++)
                            {
                                float value = (float)Convert.ToDouble(r[par.ValueFields[j]]);
                                hi.Values.Add(value);
                                
                                string viewCaption = "";
                                // Same caption rules as the circle diagram, without a catch. A
                                // column name takes that column's text; a "{0" format such as "{0}
                                // s" with 3 gives "3 s"; any other tag is appended, so 3 and "%"
                                // give "3%".
                                string tag = par.ValueStrings[j];
                                if(m_DataTable.Columns.Contains(tag))
                                    viewCaption = r[tag].ToString();
                                else if (tag.IndexOf("{0") >= 0)
                                    viewCaption = String.Format(tag, value);
                                else
                                    viewCaption = String.Format("{0}{1}", value, tag);

                                hi.ViewCaptions.Add(viewCaption);
                            }
                            Histo.Items.Add(hi);
                        }

                        break;
                }

                // ViewTag 1 selects a single shared scale for all series; any other value turns it
                // off.
                Histo.JoinedScale = m_Report.ViewTag == 1;

                Histo.CaptionText = m_Report.Name;
            }

            Histo.RefreshControl();
        }

        /// <summary>
        /// Builds a bitmap 20 px taller than Histo.Image, draws the chart on white and writes the
        /// grey footer in the bottom strip. It saves the result as JPEG.
        /// </summary>
        public void Export(string fileName)
        {
            Image imgExport = new Bitmap(Histo.Image.Width, Histo.Image.Height + 20);
            Graphics g = Graphics.FromImage(imgExport);
            g.FillRectangle(Brushes.White, 0, 0, imgExport.Width, imgExport.Height);
            g.DrawImage(Histo.Image, 0, 0);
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
