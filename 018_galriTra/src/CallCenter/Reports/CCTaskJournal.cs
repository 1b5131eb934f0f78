/*
 * Shows the call journal of one task in a grid, and lets the user export it to CSV or play a
 * call's recording. The host sets TaskID, CardData and the filter, then calls ApplyFilter (or
 * ClientShow), which both run RefreshData. RefreshData shows the task name in the caption and
 * refills dsJournal from the server, then binds its first table to the grid. Grid events then draw
 * the grid. Rows in the same chain as the focused row are tinted, recorded calls get a red dot,
 * and talk time is shown as text. A double-click on a recorded row plays it through ClientPlayer.
 * The Close button or Esc raises CancelClick.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;
using galriTra;
using galriTra.Controls;
using galriTra.CallCenter.Reports;

namespace galriTra.CallCenter.Reports
{
    /// <summary>
    /// Журнал звонков по задаче
    /// </summary>
    public class CCTaskJournal : System.Windows.Forms.UserControl, IClientKeyDown, ICCTaskFilter, IClientControl
    {
        /// <summary>
        /// Guid.Empty makes RefreshData clear the caption and return without loading anything.
        /// </summary>
        private Guid m_TaskID = Guid.Empty;
        /// <summary>
        /// The AbonentNumber setter ignores null and empty values, so the last non-empty number is
        /// kept.
        /// </summary>
        private string m_AbonentNumber = "";
        private System.Windows.Forms.Panel pnlFill;
        private galriTra.Controls.lanvariaLabel lblTableCaption;
        /// <summary>
        /// These initial instances are replaced in InitializeGridControl, and the handlers compare
        /// e.Column against the replacements by reference.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn gridColumnNumber = new galriTra.Controls.OGrid2.CDataColumn("", "Number");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnOperator = new galriTra.Controls.OGrid2.CDataColumn("", "FullName");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "CallTime");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnTalkTime = new galriTra.Controls.OGrid2.CDataColumn("", "Length");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnComment = new galriTra.Controls.OGrid2.CDataColumn("", "Info");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnIsRecorded = new galriTra.Controls.OGrid2.CDataColumn("", "IsRecorded");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnALineNum = new galriTra.Controls.OGrid2.CDataColumn("", "ALineNum");
        private galriTra.Controls.OGrid2.CDataColumn gridColumnBLineNum = new galriTra.Controls.OGrid2.CDataColumn("", "BLineNum");
        /// <summary>
        /// Hidden column holding the chain id, which is read by the row tinting and the
        /// focus-change scan.
        /// </summary>
        private galriTra.Controls.OGrid2.CDataColumn colIdChain = new galriTra.Controls.OGrid2.CDataColumn("", "IdChain");
        private galriTra.Controls.OGrid2.CDataColumn colIdRecDir = new galriTra.Controls.OGrid2.CDataColumn("", "IdRecDir");
        /// <summary>
        /// When false, FloatToTime returns the "00:00 (n sec.)" text; when true, it returns only
        /// the number.
        /// </summary>
        private bool m_NeedToFormat;
        private string m_LangPref = "cli.modules.cc.reports.";

        private System.ComponentModel.Container components = null;
        private galriTra.Controls.lanvariaButtonBar lanvariaButtons;
        private System.Data.DataSet dsJournal;
        public static CalendarForm m_Calendar = null;
        public static CalendarTimeForm m_TimeCalendar = null;
        /// <summary>
        /// While this is null, RefreshData never queries the server and the grid stays unbound.
        /// </summary>
        private CDetailCardData m_CardData;
        private lanvaria.Objects.CTaskStatData m_Filter;
        private galriTra.Controls.lanvariaGridUI grdJournal;
        /// <summary>
        /// Chain id of the focused row, or Guid.Empty when that row's IdChain is DBNull; rows with
        /// an equal value get m_ChainColor.
        /// </summary>
        private Guid IdChain = Guid.Empty;
        /// <summary>
        /// A lightened version of the focused-row colour of the current colour group, so chain rows
        /// stand out without looking selected.
        /// </summary>
        private System.Drawing.Color m_ChainColor;
        /// <summary>
        /// Row handles tinted for the current chain. On each focus change they move to m_ClearRows,
        /// and every handle in both lists is invalidated.
        /// </summary>
        private ArrayList m_ChainRows = new ArrayList();
        private ArrayList m_ClearRows = new ArrayList();
        public Guid TaskID
        {
            get { return m_TaskID; }
            set { m_TaskID = value; }
        }
        public string AbonentNumber
        {
            get { return m_AbonentNumber; }
            set
            {
                if (value != null && value != string.Empty)
                {
                    m_AbonentNumber = value;
                }
            }
        }
        /// <summary>
        /// Raised with null sender and null args, so handlers must not rely on either.
        /// </summary>
        public event EventHandler CancelClick;

        public CDetailCardData CardData
        {
            get { return m_CardData; }
            set
            {
                m_CardData = value;
            }
        }

        /// <summary>
        /// Supplies dates, times, user, number and the efforts flag to the query; it must be
        /// non-null whenever RefreshData runs with CardData set.
        /// </summary>
        public lanvaria.Objects.CTaskStatData TaskStatFilter
        {
            get
            {
                return m_Filter;
            }
            set
            {
                m_Filter = value;
            }
        }

        /// <summary>
        /// The order matters: InitializeComponent creates grdJournal, InitializeGridControl gives
        /// it columns, and SetLanguage captions those columns.
        /// </summary>
        public CCTaskJournal()
        {
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            string strResult = "";

            strResult = lanvaria.Objects.Lang.Get("cli.buttons.export", "Экспорт");
            // The last argument is the button tag. Tags 1 and 2 must match the cases in
            // lanvariaButtons_OnButtonPressed.
            lanvariaButtons.RightButtons.Add(new galriTra.Controls.ButtonProperty(strResult, "F10", Keys.F10, 1));
            strResult = lanvaria.Objects.Lang.Get("cli.buttons.close", "Закрыть");
            lanvariaButtons.RightButtons.Add(new galriTra.Controls.ButtonProperty(strResult, "Esc", Keys.Escape, 2));

            // The single DataSet that RefreshData clears and passes by ref to be refilled.
            dsJournal = new System.Data.DataSet();
            lanvariaButtons.ColorGroup = BaseReportControl.ColorGroup;
            // The colour array is indexed by the colour-group enum value.
            m_ChainColor = ControlPaint.LightLight(ClientColors.c_GridFocusedRowBackColor[(int)BaseReportControl.ColorGroup]);
            grdJournal.ColorGroup = BaseReportControl.ColorGroup;
            
        }

        /// <summary>
        /// Builds the columns and hooks the grid events. The hidden columns are still bound, so the
        /// double-click handler can read line numbers and the record direction from the row.
        /// </summary>
        private void InitializeGridControl()
        {
            gridColumnNumber = new galriTra.Controls.OGrid2.CDataColumn("", "Number");
            gridColumnNumber.Width = 90;
            gridColumnOperator = new galriTra.Controls.OGrid2.CDataColumn("", "FullName");
            gridColumnOperator.Width = 130;
            gridColumnDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "CallTime");
            // "G" gives the short date followed by the long time.
            gridColumnDateTime.DisplayFormat = "{0:G}";
            gridColumnDateTime.Width = 90;
            gridColumnTalkTime = new galriTra.Controls.OGrid2.CDataColumn("", "Length");
            // The CustomColumnDisplayText handler overwrites this text with FloatToTime's output.
            gridColumnTalkTime.DisplayFormat = "{0:HH:mm:ss}";
            gridColumnTalkTime.Width = 90;
            gridColumnComment = new galriTra.Controls.OGrid2.CDataColumn("", "Info");
            gridColumnComment.Width = 130;
            gridColumnIsRecorded = new galriTra.Controls.OGrid2.CDataColumn("", "IsRecorded");
            gridColumnIsRecorded.Width = 40;
            gridColumnALineNum = new galriTra.Controls.OGrid2.CDataColumn("", "ALineNum");
            gridColumnALineNum.Visible = false;
            gridColumnBLineNum = new galriTra.Controls.OGrid2.CDataColumn("", "BLineNum");
            gridColumnBLineNum.Visible = false;
            colIdChain = new galriTra.Controls.OGrid2.CDataColumn("", "IdChain");
            colIdChain.Visible = false;
            colIdRecDir = new galriTra.Controls.OGrid2.CDataColumn("", "IdRecDir");
            colIdRecDir.Visible = false;
            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[]
                {
                    colIdChain,
                    gridColumnNumber,
                    gridColumnOperator,
                    gridColumnDateTime,
                    gridColumnTalkTime,
                    gridColumnComment,
                    gridColumnIsRecorded,
                    gridColumnALineNum,
                    gridColumnBLineNum,
                    colIdRecDir
                };
            this.grdJournal.SortColumn(gridColumnDateTime, false);
            // These handlers do all the custom drawing, text and chain logic; without them the
            // grid shows raw values.
            this.grdJournal.CustomRowBackColor += new galriTra.Controls.OGrid2.CustomRowBackColorEventHandler(this.grdJournal_CustomRowBackColor);
            this.grdJournal.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.grdJournal_CustomDrawCell);
            this.grdJournal.CustomColumnDisplayText += new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler(this.grdJournal_CustomColumnDisplayText);
            this.grdJournal.DoubleClick += new EventHandler(grdJournal_DoubleClick);
            this.grdJournal.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(grdJournal_SelectedIndexChanged);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout: the button bar is docked at the bottom, and a panel fills the rest with
        /// the caption label above the grid. The grid starts with no columns until
        /// InitializeGridControl runs.
        /// </summary>
        private void InitializeComponent()
        {
			this.lanvariaButtons = new galriTra.Controls.lanvariaButtonBar();
			this.pnlFill = new System.Windows.Forms.Panel();
			this.lblTableCaption = new galriTra.Controls.lanvariaLabel();
			this.grdJournal = new galriTra.Controls.lanvariaGridUI();
			this.pnlFill.SuspendLayout();
			this.SuspendLayout();
			this.lanvariaButtons.BackColor = System.Drawing.Color.White;
			this.lanvariaButtons.ButtonHeight = 24;
			this.lanvariaButtons.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.lanvariaButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lanvariaButtons.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaButtons.Location = new System.Drawing.Point(0, 421);
			this.lanvariaButtons.MaxWidth = 110;
			this.lanvariaButtons.Name = "lanvariaButtons";
			this.lanvariaButtons.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaButtons.Size = new System.Drawing.Size(640, 59);
			this.lanvariaButtons.TabIndex = 1;
			this.lanvariaButtons.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtons_OnButtonPressed);
			this.pnlFill.Controls.Add(this.grdJournal);
			this.pnlFill.Controls.Add(this.lblTableCaption);
			this.pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlFill.Location = new System.Drawing.Point(0, 0);
			this.pnlFill.Name = "pnlFill";
			this.pnlFill.Size = new System.Drawing.Size(640, 421);
			this.pnlFill.TabIndex = 2;
			this.lblTableCaption.AutoSize = true;
			this.lblTableCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblTableCaption.Location = new System.Drawing.Point(16, 8);
			this.lblTableCaption.Name = "lblTableCaption";
			this.lblTableCaption.Size = new System.Drawing.Size(168, 13);
			this.lblTableCaption.TabIndex = 0;
			this.lblTableCaption.Text = "#Журнал звонков по задаче \"\":";
			this.grdJournal.AllowColumnResize = true;
			this.grdJournal.AllowSort = true;
			this.grdJournal.AllowToolTip = false;
			this.grdJournal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grdJournal.BackColor = System.Drawing.Color.White;
			this.grdJournal.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdJournal.BorderWidth = 1;
			this.grdJournal.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.grdJournal.DataSource = null;
			this.grdJournal.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grdJournal.DisabledForeColor = System.Drawing.Color.Gray;
			this.grdJournal.DrawLines = false;
			this.grdJournal.FocusedColumn = null;
			this.grdJournal.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdJournal.HeaderHeight = 22;
			this.grdJournal.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.grdJournal.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdJournal.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.grdJournal.LoadColumnWidthFromRegistry = true;
			this.grdJournal.Location = new System.Drawing.Point(16, 24);
			this.grdJournal.MultiSelect = false;
			this.grdJournal.Name = "grdJournal";
			this.grdJournal.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.grdJournal.Size = new System.Drawing.Size(608, 389);
			this.grdJournal.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdJournal.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdJournal.TabIndex = 8;
			this.grdJournal.Text = "oGrid1";
			this.grdJournal.TopPixel = 0;
			this.grdJournal.TopRowIndex = 0;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlFill);
			this.Controls.Add(this.lanvariaButtons);
			this.Name = "CCTaskJournal";
			this.Size = new System.Drawing.Size(640, 480);
			this.pnlFill.ResumeLayout(false);
			this.pnlFill.PerformLayout();
			this.ResumeLayout(false);
        }

        /// <summary>
        /// The journal caption is formatted with an empty task name until RefreshData fills in the
        /// real one.
        /// </summary>
        private void SetLanguage()
        {
            gridColumnNumber.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.number", "Номер");
            gridColumnOperator.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.operator", "Оператор");
            gridColumnDateTime.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.datetime", "Дата\\Время");
            gridColumnTalkTime.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.talktime", "В разговоре");
            gridColumnComment.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.comment", "Пометки");
            gridColumnIsRecorded.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.record", "Запись");
            gridColumnALineNum.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.linea", "Линия А");
            gridColumnBLineNum.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.lineb", "Линия Б");
            string strCaption = lanvaria.Objects.Lang.Get(m_LangPref + "label.journaloftask", "Журнал звонков по задаче «{0}»:");
            lblTableCaption.Text = string.Format(strCaption, "");
        }

        private void pnlFilter_Resize(object sender, System.EventArgs e)
        {
        }

        private void RefreshData()
        {
            // Cleared first, so it stays empty when there is no task id, in design mode, or when
            // the task is not found.
            lblTableCaption.Text = "";
            if (m_TaskID == Guid.Empty || DesignMode)
                return;
            try
            {
                // When the task is null, nothing below runs and the grid keeps whatever it showed
                // before.
                CommonTask task = ClientStatic.CP.CallTask_Get(m_TaskID);
                if (task != null)
                {
                    string Caption = lanvaria.Objects.Lang.Get(m_LangPref + "label.journaloftask", "Журнал звонков по задаче «{0}»:");
                    lblTableCaption.Text = string.Format(Caption, task.Name);

                    // Paired with EndDataUpdate in the finally block, so the grid leaves update
                    // mode even when the query throws.
                    grdJournal.BeginDataUpdate();
                    try
                    {
                        // Removes the rows and then the tables, so a query that returns nothing
                        // leaves the table count at zero and the grid unbound.
                        dsJournal.Clear();
                        dsJournal.Tables.Clear();

                        // Unbinds the grid before the old table is replaced.
                        grdJournal.DataSource = null;

                        if (m_CardData != null)
                        {
                            // m_Filter is dereferenced here without a check; if it is null, the
                            // exception is caught below and logged.
                            ClientStatic.CP.CallCenter_TalkResultsFilterJournal(ref dsJournal, m_TaskID, m_Filter.StartDate, m_Filter.StopDate, m_Filter.StartTime, m_Filter.StopTime, m_Filter.UserId.Id, m_Filter.Number, m_Filter.ShowEfforts, m_CardData.CardId, m_CardData.Index, m_CardData.Type);
                        }

                        // Only the first returned table is shown.
                        if (dsJournal.Tables.Count > 0)
                        {
                            grdJournal.DataSource = dsJournal.Tables[0];
                        }
                    }
                    catch (Exception ex)
                    {
                        // Query errors are logged, and the grid is left unbound.
                        ClientStatic.Log("lanvariaCallCenter", ex);
                    }
                    finally
                    {

                        grdJournal.EndDataUpdate();
                    }
                }
            }
            catch (Exception err)
            {
                ClientStatic.Log("lanvariaCallCenter", err);
            }
        }

        /// <summary>
        /// x is a fraction of a day. h is the count of whole minutes, m the leftover seconds, and s
        /// the total seconds. For 90 seconds, x*24*60 is 1.5, so h is 1, m is 30 and s is 90. The
        /// result is "01:30 (90 " plus the localized seconds word and ")".
        /// </summary>
        private string FloatToTime(double x)
        {
            int h = Convert.ToInt32(Math.Floor(x * 24 * 60));
            int m = Convert.ToInt32(Math.Floor((((x * 24 * 60) - h) * 60)));
            int s = h * 60 + m;
            if (!m_NeedToFormat)
            {
                string sek = lanvaria.Objects.Lang.Get(m_LangPref + "sec", "сек.");
                return h.ToString("00") + ":" + m.ToString("00") + " " + "(" + s.ToString() + " " + sek + ")";
            }
            else
            {
                return s.ToString();
            }
        }
        /// <summary>
        /// The tags come from the constructor: 1 exports and 2 closes; any other tag is ignored.
        /// </summary>
        private void lanvariaButtons_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case 1:
                    this.Export();
                    break;
                case 2:
                    if (CancelClick != null)
                    {
                        CancelClick(null, null);
                    }

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Forwards keys from the main form so F10 and Esc trigger the matching buttons.
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            lanvariaButtons.KeyDownFromMainForm(e);
        }

        private void grvJournal_DoubleClick(object sender, EventArgs e)
        {
        }
        #region ICCTaskFilter Members

        /// <summary>
        /// Stores the filter and reloads at once, so each call to ApplyFilter means a server query.
        /// </summary>
        void ICCTaskFilter.ApplyFilter(CTaskStatData filter)
        {
            m_Filter = filter;
            RefreshData();
        }

        #endregion
        #region Экспорт в csv
        /// <summary>
        /// Asks the user for a target file, then writes the grid to it as CSV.
        /// </summary>
        private void Export()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = lanvaria.Objects.LanvariaApp.Root;
            string strCaption = lanvaria.Objects.Lang.Get("cli.inside.exporttocsv", "Экспорт в файл данных (csv)");
            string strFileFilterCaption = 
                lanvaria.Objects.Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
            string strFileExt = ".csv";
            dlg.Title = strCaption;
            dlg.Filter = strFileFilterCaption + " (*" + strFileExt + ")|*" + strFileExt;
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            // Substring(1, 3) drops the dot, giving "csv".
            dlg.DefaultExt = strFileExt.Substring(1, 3);

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string strFileName = dlg.FileName;
                // The check ignores case, so "calls" becomes "calls.csv" while "Calls.CSV" is kept
                // as is.
                if (!dlg.FileName.ToLower().EndsWith(strFileExt))
                {
                    strFileName += strFileExt;
                }
                grdJournal.ExportToCsv(strFileName);
            }
        }
        #endregion
        #region IClientControl Members
        /// <summary>
        /// The journal reloads every time it is shown, using the current task id, card data and
        /// filter.
        /// </summary>
        public void ClientShow()
        {
            RefreshData();
        }

        /// <summary>
        /// Closes any recording left playing when the journal is hidden.
        /// </summary>
        public void ClientHide()
        {
            ClientPlayer.HidePlayer();
        }
        #endregion

        #region Grid code
        /// <summary>
        /// Only the Unselected and RowHovered states are changed, so selected rows keep the grid's
        /// own colours. Hovered chain rows are darkened by 0.04.
        /// </summary>
        private void grdJournal_CustomRowBackColor(object sender, galriTra.Controls.OGrid2.CustomRowBackColorEventArgs e)
        {
            object o = grdJournal.GetRowCellValue(e.RowHandle, colIdChain);
            if (o != null && o.Equals(IdChain))
            {
                switch (e.RowState)
                {
                    case galriTra.Controls.OGrid2.RowState.Unselected:
                        e.BackColor = m_ChainColor;
                        break;
                    case galriTra.Controls.OGrid2.RowState.RowHovered:
                        e.BackColor = galriTra.Controls.CGraphic.GetDarkerColor(m_ChainColor, 0.04f);
                        break;
                }
            }
        }

        #region Отрисовка точки
        /// <summary>
        /// Handles only the IsRecorded column. A null value returns before Handled is set, so the
        /// grid draws it normally. Any other value sets Handled, so the raw value is never drawn as
        /// text, and only the value 1 gets a dot.
        /// </summary>
        void grdJournal_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            try
            {
                if (e.Column == gridColumnIsRecorded)
                {
                    if (e.CellValue == null)
                    {
                        return;
                    }

                    // This compares against a boxed int, so a 1 stored as another numeric type
                    // does not match.
                    if (e.CellValue.Equals(1))
                    {
                        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                        // A 12x12 square centred in the cell. The brush is built on it before it
                        // shrinks by 2 pixels on each side to 8x8, so the dot shows only the
                        // middle of the white-to-red gradient.
                        Rectangle r = new Rectangle(e.Bounds.Left + e.Bounds.Width / 2 - 6, e.Bounds.Top + e.Bounds.Height / 2 - 6, 12, 12);
                        using (Brush br = new System.Drawing.Drawing2D.LinearGradientBrush(r, Color.White, Color.Red, System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal))
                        {
                            r.Width -= 4;
                            r.Height -= 4;
                            r.X += 2;
                            r.Y += 2;
                            e.Graphics.FillEllipse(br, r);
                        }
                        // Restores the default mode so later cells are not drawn anti-aliased.
                        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        #endregion

        private void grdJournal_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e)
        {
            try
            {
                // The value must be a DateTime; only its time of day is used, as a fraction of a
                // day. A failed cast is logged and the default text stays.
                if (e.Column == this.gridColumnTalkTime && e.Value != null)
                {
                    e.DisplayText = FloatToTime(((DateTime)e.Value).TimeOfDay.TotalDays);
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log("lanvariaCallCenter", ex);
            }
        }
        #endregion
        #region Аудиовставка
        /// <summary>
        /// A left double-click on a row, or on its record cell, plays that call's recording. It
        /// does nothing when the player is already visible and attached to this control.
        /// </summary>
        void grdJournal_DoubleClick(object sender, EventArgs e)
        {
            if ((e as System.Windows.Forms.MouseEventArgs).Button == MouseButtons.Left)
            {
                Point p = this.grdJournal.PointToClient(Control.MousePosition);
                galriTra.Controls.OGrid2.GridHitInfo hit = this.grdJournal.CalcHitInfo(p);
                if (hit.InRow || ( (hit.InRowCell && hit.Column == gridColumnIsRecorded) ) )
                {
                    if (ClientPlayer.Visible && ClientPlayer.CheckPlayerParent(this) )
                    {
                        return;
                    }
                    DataRow dr = grdJournal.GetDataRow(hit.RowHandle);
                    // These direct casts need every one of these columns to hold a non-null value
                    // of the cast type, or they throw.
                    int rec = (int)dr[this.gridColumnIsRecorded.ColumnHandle];
                    if (rec == 1)
                    {
                        Guid id = (Guid)dr["Id"];
                        string aline = (string)dr[this.gridColumnALineNum.ColumnHandle];
                        string bline = (string)dr[this.gridColumnBLineNum.ColumnHandle];
                        int recdir = (int)dr[this.colIdRecDir.ColumnHandle];
                        string intNum = (string)dr[this.gridColumnNumber.ColumnHandle];
                        string extNum = (string)dr[this.gridColumnOperator.ColumnHandle];
                        DateTime dt = (DateTime)dr[this.gridColumnDateTime.ColumnHandle];
                        ClientPlayer.CPlayerSetup cpSetup = new ClientPlayer.CPlayerSetup(false, true, false, 0, Guid.Empty, "", false, galriTra.Controls.EColorGroup.Gray);
                        ClientPlayer.Setup(cpSetup);
                        // The data row's Id, time, record direction, both line numbers and the
                        // Number and FullName values are passed to the player.
                        ClientPlayer.PlayFilesCombined(this, id, dt, recdir, aline, bline, intNum, extNum);
                    }
                }
            }
        }
        #endregion

        #region Обработка цепочек
        /// <summary>
        /// On a focus change, hides the player and takes the focused row's chain id. It then
        /// collects the handles of the other visible rows in the same chain and invalidates the old
        /// and new sets, so CustomRowBackColor repaints them.
        /// </summary>
        void grdJournal_SelectedIndexChanged(object sender, galriTra.Controls.OGrid2.FocusedRowChangedEventArgs e)
        {
            ClientPlayer.HidePlayer();
            // A negative handle means no row has focus, so the tint state is left as it was.
            if (e.FocusedRowHandle > -1)
            {
                // The data table is indexed by the data-source row index, not by the visual
                // handle, because sorting reorders handles.
                int currentRow = grdJournal.GetDataSourceRowIndex(e.FocusedRowHandle);
                if (dsJournal.Tables.Count > 0)
                {
                    DataRow dr = dsJournal.Tables[0].Rows[currentRow];
                    IdChain = dr["IdChain"] == DBNull.Value ? Guid.Empty : (Guid)dr["IdChain"]; ;

                    // Handles tinted for the previous chain are kept so they get repainted without
                    // the tint.
                    m_ClearRows.AddRange(m_ChainRows);
                    m_ChainRows.Clear();
                    for (int curRow = 0; curRow < grdJournal.RowCount; curRow++)
                    {
                        int rowHandle = grdJournal.GetVisibleRowHandle(curRow);
                        object chainValue = grdJournal.GetRowCellValue(rowHandle, colIdChain);
                        // Rows whose chain value is DBNull or not a Guid are never part of a
                        // chain.
                        if (!(chainValue is Guid))
                        {
                            continue;
                        }
                        Guid idChain = (Guid)chainValue;
                        // The row whose handle equals currentRow is skipped.
                        if (rowHandle != currentRow)
                        {
                            if (idChain == IdChain)
                            {
                                m_ChainRows.Add(rowHandle);
                            }
                        }
                    }
                    foreach (int rowHandle in m_ClearRows)
                    {
                        this.grdJournal.InvalidateRow(rowHandle);
                    }
                    foreach (int rowHandle in m_ChainRows)
                    {
                        this.grdJournal.InvalidateRow(rowHandle);
                    }
                }
            }
        }

        #endregion
    }
}
