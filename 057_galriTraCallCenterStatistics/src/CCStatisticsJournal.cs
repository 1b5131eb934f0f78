/*
 * Shows a filterable journal of call-center connections in a grid and lets the user play a row's
 * recording, edit its comment, download recording files to a folder and export the grid to a file.
 * The filter panel's editors are read by RefreshData, which builds a CCallCenterFilter, runs
 * CallCenterQuery.GetCallCenterJournal and binds the returned DataTable to grdJournal.
 * CustomDrawCell paints record and comment icons into the IsRecorded cell and stores their hit
 * rectangles in LinksRecord and LinksComment, which the mouse handlers read to show a hand cursor
 * and to turn clicks into PlayFiles calls. Focusing a row stores its chain id in IdChain, and
 * CustomRowBackColor tints the rows of that chain. The player reports comment changes back through
 * OnSetComment, which updates the grid's comment flag.
 */
namespace galriTra.CallCenter.Statistics {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Windows.Forms;

    using lanvaria.Objects;
    using galriTra;
    using galriTra.Controls;

    public partial class CCStatisticsJournal : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl {
        private galriTra.Controls.lanvariaCalendarComboBox lanvariaCalendarComboBox1;
        private galriTra.Controls.lanvariaButtonBar buttonBar;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.Panel pnlLeft;
        private galriTra.Controls.lanvariaComboBox2 cbxAbonent;
        private galriTra.Controls.lanvariaComboBox2 cbxType;
        private galriTra.Controls.lanvariaTimeComboBox cbxTime;
        private galriTra.Controls.lanvariaCalendarComboBox cbxDate;
        private galriTra.Controls.lanvariaButton btnShow;
        private galriTra.Controls.lanvariaTimeEdit tmeLength;
        private galriTra.Controls.lanvariaComboCheckSet cbxTask;
        private galriTra.Controls.lanvariaComboCheckSet cbxOperator;
        private galriTra.Controls.lanvariaComboCheckSet cbxLine;
        private System.Windows.Forms.Panel MainPanel;
        private galriTra.Controls.lanvariaLabel lblRecCount;
        private System.Windows.Forms.ContextMenu ContextM;
        private System.Windows.Forms.MenuItem BtnUpload;
        private System.Windows.Forms.MenuItem BtnUploadClient;
        private System.Windows.Forms.MenuItem BtnExport;
        private System.Windows.Forms.MenuItem BtnExportExcel;
        private System.Windows.Forms.MenuItem BtnExportHtml;
        private System.Windows.Forms.MenuItem BtnExportText;
        private System.Windows.Forms.MenuItem BtnUploadSelected;
        private System.Windows.Forms.Panel pnlTopFilter;
        private galriTra.Controls.lanvariaUpDownButton btnShowHide;
        private System.Windows.Forms.Panel pnlShowHide;
        private System.Windows.Forms.Panel pnlVert2;
        private System.Windows.Forms.Panel pnlVert1;
        private System.Windows.Forms.Panel pnlFilter;
        private galriTra.Controls.lanvariaLabel lblFilter;
        private galriTra.Controls.lanvariaLabel lblFilter8;
        private galriTra.Controls.lanvariaLabel lblFilter7;
        private galriTra.Controls.lanvariaLabel lblFilter6;
        private galriTra.Controls.lanvariaLabel lblFilter5;
        private galriTra.Controls.lanvariaLabel lblFilter4;
        private galriTra.Controls.lanvariaLabel lblFilter3;
        private galriTra.Controls.lanvariaLabel lblFilter2;
        private galriTra.Controls.lanvariaLabel lblFilter1;
        private galriTra.Controls.lanvariaTextEdit2 txtComment;
        private galriTra.Controls.lanvariaLabel lblFilter9;
        private galriTra.Controls.lanvariaGridUI grdJournal;
        private galriTra.Controls.OGrid2.CDataColumn colId;
        private galriTra.Controls.OGrid2.CDataColumn colDateTime;
        private galriTra.Controls.OGrid2.CDataColumn colType;
        private galriTra.Controls.OGrid2.CDataColumn colNumber;
        private galriTra.Controls.OGrid2.CDataColumn colTask;
        private galriTra.Controls.OGrid2.CDataColumn colOperator;
        private galriTra.Controls.OGrid2.CDataColumn colLength;
        private galriTra.Controls.OGrid2.CDataColumn colIsRecorded;
        private galriTra.Controls.OGrid2.CDataColumn colComment;
        private galriTra.Controls.OGrid2.CDataColumn colIdChain;
        private galriTra.Controls.OGrid2.CDataColumn colALineNum;
        private galriTra.Controls.OGrid2.CDataColumn colBLineNum;
        private galriTra.Controls.OGrid2.CDataColumn colIdRecDir;
        private System.Drawing.Rectangle DownRectangle;
        private System.Windows.Forms.MenuItem BtnPlay;
        private System.Windows.Forms.MenuItem BtnComment;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Colour group for the filter panel and its editors; the grid itself takes
        /// CallCenterStatistics.ColorGroup in the constructor instead.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Yellow;

        /// <summary>
        /// Background for rows sharing the focused row's chain id, computed once in the constructor
        /// and read by grdJournal_CustomRowBackColor.
        /// </summary>
        private Color m_ChainColor;

        /// <summary>
        /// The order of the first three calls matters: InitializeComponent creates grdJournal,
        /// InitializeGridControl creates the column objects on it, and SetLanguage writes captions
        /// into those same column objects, so it would fail if run earlier.
        /// </summary>
        public CCStatisticsJournal() {
            this.InitializeComponent();
            this.InitializeGridControl();
            this.SetLanguage();

            // These three handlers work as a set over LinksRecord and LinksComment: down remembers
            // which icon was hit, up plays only if the pointer is still on that icon, and move
            // switches to a hand cursor over either icon.
            this.grdJournal.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grdJournal_MouseMove);
            this.grdJournal.MouseDown += new System.Windows.Forms.MouseEventHandler(this.grdJournal_MouseDown);
            this.grdJournal.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grdJournal_MouseUp);

            // Created once and handed to the player in every PlayFiles setup, so the player can
            // report a saved or removed comment back to this grid.
            m_setComment = new ClientPlayer.SetCommentHandler(OnSetComment);

            string exportString = Lang.Get("cli.buttons.export", "Экспорт");
            // The tag 1 is the value buttonBar_OnButtonPressed checks to start a spreadsheet
            // export; the F10 key reaches the bar through KeyDownFromMainForm.
            this.buttonBar.RightButtons.Add(new ButtonProperty(exportString, "F10", Keys.F10, 1));

            // Sets today's date range and fills the task, operator and line lists from the server,
            // keeping any checks already made.
            this.LoadFilterData();

            //Colors
            this.grdJournal.ColorGroup = CallCenterStatistics.ColorGroup;
            // ControlPaint.LightLight makes a much lighter tint of the grid's focused-row colour,
            // so chain rows are marked without looking focused.
            this.m_ChainColor = ControlPaint.LightLight(ClientColors.c_GridFocusedRowBackColor[(int)CallCenterStatistics.ColorGroup]);

            // Each ClientColors array is indexed by the colour group's enum value, so the filter
            // controls below all share the m_ColorGroup palette.
            this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)this.m_ColorGroup];
            this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            this.btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            this.btnShow.UseColorGroup = false;
            this.btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            this.btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

            this.pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            this.pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            // The filter labels are grey so the editor values read as the main content.
            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor = this.lblFilter4.ForeColor =
                this.lblFilter5.ForeColor = this.lblFilter6.ForeColor = this.lblFilter7.ForeColor = this.lblFilter8.ForeColor = this.lblFilter9.ForeColor = Color.Gray;

            this.cbxAbonent.UseColorGroup = true;
            this.cbxAbonent.ColorGroup = this.m_ColorGroup;
            this.cbxDate.UseColorGroup = true;
            this.cbxDate.ColorGroup = this.m_ColorGroup;
            this.cbxLine.ColorGroup = this.m_ColorGroup;
            this.cbxOperator.ColorGroup = this.m_ColorGroup;
            this.cbxTask.ColorGroup = this.m_ColorGroup;
            this.cbxTime.UseColorGroup = true;
            this.cbxTime.ColorGroup = this.m_ColorGroup;
            this.cbxType.UseColorGroup = true;
            this.cbxType.ColorGroup = this.m_ColorGroup;
            this.tmeLength.UseColorGroup = true;
            this.tmeLength.ColorGroup = this.m_ColorGroup;
            this.txtComment.UseColorGroup = true;
            this.txtComment.ColorGroup = this.m_ColorGroup;

            // SetLanguage left a placeholder count here; the label stays blank until the first
            // RefreshData writes the real count.
            this.lblRecCount.Text = "";
        }

        /// <summary>
        /// Each CDataColumn binds by its second argument to a column name in the DataTable from the
        /// journal query. The hidden columns carry ids that focus handling, chain tinting, the
        /// context menu and uploads read back with GetRowCellValue, so they must stay in the array
        /// even though the user never sees them.
        /// </summary>
        private void InitializeGridControl() {
            this.colId = new galriTra.Controls.OGrid2.CDataColumn("", "Id");
            this.colId.Visible = false;
            this.colDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "DateTimeStart");
            this.colDateTime.DisplayFormat = "{0:g}";
            this.colDateTime.Width = (int)100.0f;
            this.colType = new galriTra.Controls.OGrid2.CDataColumn("", "ConnType");
            this.colType.Width = (int)80.0f;
            this.colNumber = new galriTra.Controls.OGrid2.CDataColumn("", "AbonentNumber");
            this.colNumber.Width = (int)80.0f;
            this.colTask = new galriTra.Controls.OGrid2.CDataColumn("", "Task");
            this.colTask.Width = 203;
            this.colOperator = new galriTra.Controls.OGrid2.CDataColumn("", "Operator");
            this.colOperator.Width = (int)92.0f;
            this.colLength = new galriTra.Controls.OGrid2.CDataColumn("", "LenTime");
            this.colLength.Width = (int)80.0f;
            this.colIsRecorded = new galriTra.Controls.OGrid2.CDataColumn("", "IsRecorded");
            this.colIsRecorded.Width = (int)45.0f;
            this.colComment = new galriTra.Controls.OGrid2.CDataColumn("", "HasComment");
            this.colComment.Visible = false;
            
            this.colIdChain = new galriTra.Controls.OGrid2.CDataColumn("", "IdChain");
            this.colIdChain.Visible = false;
            this.colALineNum = new galriTra.Controls.OGrid2.CDataColumn("", "ALineNum");
            this.colALineNum.Visible = false;
            this.colBLineNum = new galriTra.Controls.OGrid2.CDataColumn("", "BLineNum");
            this.colBLineNum.Visible = false;
            this.colIdRecDir = new galriTra.Controls.OGrid2.CDataColumn("", "IdRecDir");
            this.colIdRecDir.Visible = false;
            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
          this.colId,
          this.colDateTime,
          this.colType,
          this.colNumber,
          this.colTask,
          this.colOperator,
          this.colLength,
          this.colIsRecorded,
          this.colIdChain,
          this.colALineNum,
          this.colBLineNum
                                                                  };
            // Sets the grid's starting sort on the connection start time; the user can re-sort
            // because AllowSort is set in the designer.
            this.grdJournal.SortColumn(this.colDateTime, false);
            this.grdJournal.DoubleClick += new System.EventHandler(this.grdJournal_DoubleClick);
            // Focus changes drive the chain tint: the handler recomputes IdChain and the rows to
            // repaint.
            this.grdJournal.FocusedRowChanged += new galriTra.Controls.OGrid2.FocusedRowChangedEventHandler(this.grdJournal_SelectedIndexChanged);
            // Display text replaces the numeric call type with its language text and, while
            // exporting, writes IsRecorded as 1 or 0.
            this.grdJournal.CustomColumnDisplayText += new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler(this.grdJournal_CustomColumnDisplayText);
            // Custom drawing paints the icons, the duration and the task column, and records the
            // clickable icon rectangles.
            this.grdJournal.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.grdJournal_CustomDrawCell);
            this.grdJournal.CustomRowBackColor += new galriTra.Controls.OGrid2.CustomRowBackColorEventHandler(this.grdJournal_CustomRowBackColor);
            // The menu's Play and Comment items are shown or hidden per focused row in
            // ContextM_Popup before it opens.
            this.grdJournal.ContextMenu = this.ContextM;

        }

        /// <summary>
        /// imgtr is disposed outside the disposing check, so the cached transparent bitmap is
        /// released on either dispose path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) {
                    components.Dispose();
                }
            }

            if (imgtr != null) {
                imgtr.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Designer

        /// <summary>
        /// Builds the control tree: the filter header and the collapsible filter body on top, the
        /// grid with its count label in the middle, the button bar at the bottom. Texts starting
        /// with # are replaced by SetLanguage, and the grid's empty column array is filled by
        /// InitializeGridControl.
        /// </summary>
        private void InitializeComponent() {
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.txtComment = new galriTra.Controls.lanvariaTextEdit2();
            this.cbxLine = new galriTra.Controls.lanvariaComboCheckSet();
            this.cbxOperator = new galriTra.Controls.lanvariaComboCheckSet();
            this.cbxTask = new galriTra.Controls.lanvariaComboCheckSet();
            this.pnlVert2 = new System.Windows.Forms.Panel();
            this.cbxAbonent = new galriTra.Controls.lanvariaComboBox2();
            this.lblFilter7 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter8 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter9 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter6 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter5 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.tmeLength = new galriTra.Controls.lanvariaTimeEdit();
            this.pnlVert1 = new System.Windows.Forms.Panel();
            this.cbxType = new galriTra.Controls.lanvariaComboBox2();
            this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
            this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
            this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
            this.lanvariaCalendarComboBox1 = new galriTra.Controls.lanvariaCalendarComboBox();
            this.ContextM = new System.Windows.Forms.ContextMenu();
            this.BtnPlay = new System.Windows.Forms.MenuItem();
            this.BtnComment = new System.Windows.Forms.MenuItem();
            this.BtnUpload = new System.Windows.Forms.MenuItem();
            this.BtnUploadClient = new System.Windows.Forms.MenuItem();
            this.BtnUploadSelected = new System.Windows.Forms.MenuItem();
            this.BtnExport = new System.Windows.Forms.MenuItem();
            this.BtnExportExcel = new System.Windows.Forms.MenuItem();
            this.BtnExportHtml = new System.Windows.Forms.MenuItem();
            this.BtnExportText = new System.Windows.Forms.MenuItem();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.lblRecCount = new galriTra.Controls.lanvariaLabel();
            this.grdJournal = new galriTra.Controls.lanvariaGridUI();
            this.pnlTopFilter.SuspendLayout();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.pnlFilter.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(235)), ((System.Byte)(220)));
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 0;
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(58, 17);
            this.lblFilter.TabIndex = 1;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnShowHide.Location = new System.Drawing.Point(588, 9);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(14, 8);
            this.btnShowHide.TabIndex = 0;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(235)), ((System.Byte)(220)));
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(608, 104);
            this.pnlShowHide.TabIndex = 1;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlShowHide_Resize);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(228)), ((System.Byte)(231)), ((System.Byte)(210)));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(241)), ((System.Byte)(241)), ((System.Byte)(230)));
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(504, 75);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(88, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.txtComment);
            this.pnlRight.Controls.Add(this.cbxLine);
            this.pnlRight.Controls.Add(this.cbxOperator);
            this.pnlRight.Controls.Add(this.cbxTask);
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.cbxAbonent);
            this.pnlRight.Controls.Add(this.lblFilter7);
            this.pnlRight.Controls.Add(this.lblFilter8);
            this.pnlRight.Controls.Add(this.lblFilter9);
            this.pnlRight.Controls.Add(this.lblFilter6);
            this.pnlRight.Controls.Add(this.lblFilter5);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 104);
            this.pnlRight.TabIndex = 1;
            // 
            // txtComment
            // 
            this.txtComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtComment.AutoSize = false;
            this.txtComment.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.txtComment.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.txtComment.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtComment.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtComment.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtComment.EditValue = "";
            this.txtComment.ForeColor = System.Drawing.Color.Black;
            this.txtComment.Location = new System.Drawing.Point(124, 56);
            this.txtComment.MainColor = System.Drawing.Color.Empty;
            this.txtComment.Name = "txtComment";
            this.txtComment.SelectionLength = 0;
            this.txtComment.SelectionStart = 0;
            this.txtComment.Size = new System.Drawing.Size(108, 19);
            this.txtComment.TabIndex = 14;
            this.txtComment.UseColorGroup = true;
            // 
            // cbxLine
            // 
            this.cbxLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxLine.AutoHeight = true;
            this.cbxLine.AutoHeightMinS2 = false;
            this.cbxLine.AutoSize = false;
            this.cbxLine.AutoWidth = true;
            this.cbxLine.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxLine.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxLine.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxLine.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxLine.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxLine.EditValue = "";
            this.cbxLine.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbxLine.ForeColor = System.Drawing.Color.Black;
            this.cbxLine.Location = new System.Drawing.Point(88, 24);
            this.cbxLine.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxLine.Name = "cbxLine";
            this.cbxLine.PopupWindowHeight = 300;
            this.cbxLine.ReadOnly = true;
            this.cbxLine.SelectionLength = 0;
            this.cbxLine.SelectionStart = 0;
            this.cbxLine.ShouldUpdateText = true;
            this.cbxLine.Size = new System.Drawing.Size(20, 19);
            this.cbxLine.TabIndex = 14;
            this.cbxLine.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxLine.ViewOnly = true;
            this.cbxLine.Visible = false;
            this.cbxLine.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxLine_QueryDisplayText);
            // 
            // cbxOperator
            // 
            this.cbxOperator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxOperator.AutoHeight = true;
            this.cbxOperator.AutoHeightMinS2 = false;
            this.cbxOperator.AutoSize = false;
            this.cbxOperator.AutoWidth = true;
            this.cbxOperator.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxOperator.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxOperator.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxOperator.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxOperator.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxOperator.EditValue = "";
            this.cbxOperator.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbxOperator.ForeColor = System.Drawing.Color.Black;
            this.cbxOperator.Location = new System.Drawing.Point(124, 32);
            this.cbxOperator.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxOperator.Name = "cbxOperator";
            this.cbxOperator.PopupWindowHeight = 300;
            this.cbxOperator.ReadOnly = true;
            this.cbxOperator.SelectionLength = 0;
            this.cbxOperator.SelectionStart = 0;
            this.cbxOperator.ShouldUpdateText = true;
            this.cbxOperator.Size = new System.Drawing.Size(108, 19);
            this.cbxOperator.TabIndex = 13;
            this.cbxOperator.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxOperator.ViewOnly = true;
            this.cbxOperator.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxOperator_QueryDisplayText);
            // 
            // cbxTask
            // 
            this.cbxTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTask.AutoHeight = true;
            this.cbxTask.AutoHeightMinS2 = false;
            this.cbxTask.AutoSize = false;
            this.cbxTask.AutoWidth = true;
            this.cbxTask.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxTask.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxTask.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxTask.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxTask.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxTask.EditValue = "";
            this.cbxTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.cbxTask.ForeColor = System.Drawing.Color.Black;
            this.cbxTask.Location = new System.Drawing.Point(124, 8);
            this.cbxTask.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxTask.Name = "cbxTask";
            this.cbxTask.PopupWindowHeight = 300;
            this.cbxTask.ReadOnly = true;
            this.cbxTask.SelectionLength = 0;
            this.cbxTask.SelectionStart = 0;
            this.cbxTask.ShouldUpdateText = true;
            this.cbxTask.Size = new System.Drawing.Size(108, 19);
            this.cbxTask.TabIndex = 12;
            this.cbxTask.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxTask.ViewOnly = true;
            this.cbxTask.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxTask_QueryDisplayText);
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 92);
            this.pnlVert2.TabIndex = 11;
            // 
            // cbxAbonent
            // 
            this.cbxAbonent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxAbonent.AutoSize = false;
            this.cbxAbonent.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxAbonent.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxAbonent.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxAbonent.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxAbonent.EditValue = null;
            this.cbxAbonent.ForeColor = System.Drawing.Color.Black;
            this.cbxAbonent.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
            this.cbxAbonent.Location = new System.Drawing.Point(124, 80);
            this.cbxAbonent.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxAbonent.Name = "cbxAbonent";
            this.cbxAbonent.SelectedIndex = -1;
            this.cbxAbonent.SelectedItem = null;
            this.cbxAbonent.SelectedText = "";
            this.cbxAbonent.SelectionLength = 0;
            this.cbxAbonent.SelectionStart = 0;
            this.cbxAbonent.Size = new System.Drawing.Size(108, 19);
            this.cbxAbonent.TabIndex = 10;
            this.cbxAbonent.UseLeftDots = false;
            this.cbxAbonent.QueryPopUp += new CancelEventHandler(this.cbxAbonent_QueryPopUp);
            // 
            // lblFilter7
            // 
            this.lblFilter7.AutoSize = true;
            this.lblFilter7.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter7.Location = new System.Drawing.Point(40, 24);
            this.lblFilter7.Name = "lblFilter7";
            this.lblFilter7.Size = new System.Drawing.Size(47, 16);
            this.lblFilter7.TabIndex = 3;
            this.lblFilter7.Text = "#Линия:";
            this.lblFilter7.Visible = false;
            // 
            // lblFilter8
            // 
            this.lblFilter8.AutoSize = true;
            this.lblFilter8.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter8.Location = new System.Drawing.Point(8, 83);
            this.lblFilter8.Name = "lblFilter8";
            this.lblFilter8.Size = new System.Drawing.Size(101, 16);
            this.lblFilter8.TabIndex = 4;
            this.lblFilter8.Text = "#Номер абонента:";
            // 
            // lblFilter9
            // 
            this.lblFilter9.AutoSize = true;
            this.lblFilter9.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter9.Location = new System.Drawing.Point(8, 59);
            this.lblFilter9.Name = "lblFilter9";
            this.lblFilter9.Size = new System.Drawing.Size(104, 16);
            this.lblFilter9.TabIndex = 16;
            this.lblFilter9.Text = "#С комментарием:";
            // 
            // lblFilter6
            // 
            this.lblFilter6.AutoSize = true;
            this.lblFilter6.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter6.Location = new System.Drawing.Point(8, 35);
            this.lblFilter6.Name = "lblFilter6";
            this.lblFilter6.Size = new System.Drawing.Size(65, 16);
            this.lblFilter6.TabIndex = 2;
            this.lblFilter6.Text = "#Оператор:";
            // 
            // lblFilter5
            // 
            this.lblFilter5.AutoSize = true;
            this.lblFilter5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter5.Location = new System.Drawing.Point(8, 11);
            this.lblFilter5.Name = "lblFilter5";
            this.lblFilter5.Size = new System.Drawing.Size(52, 16);
            this.lblFilter5.TabIndex = 1;
            this.lblFilter5.Text = "#Задача:";
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.tmeLength);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.cbxType);
            this.pnlLeft.Controls.Add(this.cbxTime);
            this.pnlLeft.Controls.Add(this.cbxDate);
            this.pnlLeft.Controls.Add(this.lblFilter4);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.lblFilter2);
            this.pnlLeft.Controls.Add(this.lblFilter3);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 104);
            this.pnlLeft.TabIndex = 0;
            // 
            // tmeLength
            // 
            this.tmeLength.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tmeLength.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.tmeLength.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.tmeLength.DisabledBackColor = System.Drawing.Color.Empty;
            this.tmeLength.DisabledBorderColor = System.Drawing.Color.Empty;
            this.tmeLength.DisabledForeColor = System.Drawing.Color.Empty;
            this.tmeLength.EditValue = new System.DateTime(2007, 2, 27, 0, 0, 0, 0);
            this.tmeLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.tmeLength.Location = new System.Drawing.Point(124, 80);
            this.tmeLength.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.tmeLength.Name = "tmeLength";
            this.tmeLength.SelectionLength = 0;
            this.tmeLength.SelectionStart = 0;
            this.tmeLength.Size = new System.Drawing.Size(108, 20);
            this.tmeLength.TabIndex = 9;
            this.tmeLength.Text = "00:00:00";
            this.tmeLength.Time = new System.DateTime(((System.Int64)(0)));
            this.tmeLength.UseColorGroup = true;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 92);
            this.pnlVert1.TabIndex = 8;
            // 
            // cbxType
            // 
            this.cbxType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxType.AutoSize = false;
            this.cbxType.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxType.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxType.EditValue = "#Любой";
            this.cbxType.ForeColor = System.Drawing.Color.Black;
            this.cbxType.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
            this.cbxType.Location = new System.Drawing.Point(124, 56);
            this.cbxType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxType.Name = "cbxType";
            this.cbxType.ReadOnly = true;
            this.cbxType.SelectedIndex = -1;
            this.cbxType.SelectedItem = "#Любой";
            this.cbxType.SelectedText = "";
            this.cbxType.SelectionLength = 0;
            this.cbxType.SelectionStart = 0;
            this.cbxType.Size = new System.Drawing.Size(108, 19);
            this.cbxType.TabIndex = 6;
            this.cbxType.Text = "#Любой";
            this.cbxType.UseLeftDots = false;
            this.cbxType.ViewOnly = true;
            // 
            // cbxTime
            // 
            this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTime.AutoSize = false;
            this.cbxTime.AutoUpdateEditValue = false;
            this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxTime.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxTime.EditValue = "8:00 - 20:00";
            this.cbxTime.ForeColor = System.Drawing.Color.Black;
            this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
            this.cbxTime.Location = new System.Drawing.Point(124, 32);
            this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.SelectedIndex = -1;
            this.cbxTime.SelectedItem = "8:00 - 20:00";
            this.cbxTime.SelectedText = "";
            this.cbxTime.SelectionLength = 0;
            this.cbxTime.SelectionStart = 0;
            this.cbxTime.Size = new System.Drawing.Size(108, 19);
            this.cbxTime.TabIndex = 5;
            this.cbxTime.Text = "8:00 - 20:00";
            this.cbxTime.TimeStart = new System.DateTime(2007, 3, 9, 8, 0, 0, 0);
            this.cbxTime.TimeStop = new System.DateTime(2007, 3, 9, 20, 0, 0, 0);
            this.cbxTime.UseLeftDots = false;
            // 
            // cbxDate
            // 
            this.cbxDate.AllowEdit = true;
            this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDate.AutoSize = false;
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxDate.DateStart = new System.DateTime(2007, 3, 9, 0, 0, 0, 0);
            this.cbxDate.DateStop = new System.DateTime(2007, 3, 9, 23, 59, 59, 964);
            this.cbxDate.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxDate.EditValue = "09.03.2007 - 09.03.2007";
            this.cbxDate.ForeColor = System.Drawing.Color.Black;
            this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(220)), ((System.Byte)(183)));
            this.cbxDate.Location = new System.Drawing.Point(124, 8);
            this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(186)), ((System.Byte)(111)));
            this.cbxDate.Mask = "00.00.0000 - 00.00.0000";
            this.cbxDate.Name = "cbxDate";
            this.cbxDate.SelectedIndex = -1;
            this.cbxDate.SelectedItem = "09.03.2007 - 09.03.2007";
            this.cbxDate.SelectedText = "";
            this.cbxDate.SelectionLength = 0;
            this.cbxDate.SelectionStart = 0;
            this.cbxDate.Size = new System.Drawing.Size(108, 19);
            this.cbxDate.TabIndex = 4;
            this.cbxDate.Text = "09.03.2007 - 09.03.2007";
            this.cbxDate.UseLeftDots = false;
            // 
            // lblFilter4
            // 
            this.lblFilter4.AutoSize = true;
            this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter4.Location = new System.Drawing.Point(8, 83);
            this.lblFilter4.Name = "lblFilter4";
            this.lblFilter4.Size = new System.Drawing.Size(121, 16);
            this.lblFilter4.TabIndex = 3;
            this.lblFilter4.Text = "#Продолжительность:";
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(40, 16);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Дата:";
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter2.Location = new System.Drawing.Point(8, 35);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(48, 16);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Время:";
            // 
            // lblFilter3
            // 
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter3.Location = new System.Drawing.Point(8, 59);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(33, 16);
            this.lblFilter3.TabIndex = 2;
            this.lblFilter3.Text = "#Тип:";
            //
            // lanvariaCalendarComboBox1
            //
            this.lanvariaCalendarComboBox1.AllowEdit = false;
            this.lanvariaCalendarComboBox1.AutoSize = false;
            this.lanvariaCalendarComboBox1.AutoUpdateEditValue = false;
            this.lanvariaCalendarComboBox1.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(191)),
                                                                                     ((System.Byte)(186)),
                                                                                     ((System.Byte)(111)));
            this.lanvariaCalendarComboBox1.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.lanvariaCalendarComboBox1.DateStart = new System.DateTime(2007,
                                                                         3,
                                                                         9,
                                                                         0,
                                                                         0,
                                                                         0,
                                                                         0);
            this.lanvariaCalendarComboBox1.DateStop = new System.DateTime(2007,
                                                                        3,
                                                                        9,
                                                                        23,
                                                                        59,
                                                                        59,
                                                                        964);
            this.lanvariaCalendarComboBox1.DisabledBackColor = System.Drawing.Color.Empty;
            this.lanvariaCalendarComboBox1.DisabledBorderColor = System.Drawing.Color.Empty;
            this.lanvariaCalendarComboBox1.DisabledForeColor = System.Drawing.Color.Empty;
            this.lanvariaCalendarComboBox1.EditValue = null;
            this.lanvariaCalendarComboBox1.ForeColor = System.Drawing.Color.Black;
            this.lanvariaCalendarComboBox1.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(223)),
                                                                                         ((System.Byte)(220)),
                                                                                         ((System.Byte)(183)));
            this.lanvariaCalendarComboBox1.Location = new System.Drawing.Point(0,
                                                                             0);
            this.lanvariaCalendarComboBox1.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(191)),
                                                                                  ((System.Byte)(186)),
                                                                                  ((System.Byte)(111)));
            this.lanvariaCalendarComboBox1.Mask = "00.00.0000 - 00.00.0000";
            this.lanvariaCalendarComboBox1.Name = "lanvariaCalendarComboBox1";
            this.lanvariaCalendarComboBox1.ReadOnly = true;
            this.lanvariaCalendarComboBox1.SelectedIndex = -1;
            this.lanvariaCalendarComboBox1.SelectedItem = null;
            this.lanvariaCalendarComboBox1.SelectedText = "";
            this.lanvariaCalendarComboBox1.SelectionLength = 0;
            this.lanvariaCalendarComboBox1.SelectionStart = 0;
            this.lanvariaCalendarComboBox1.Size = new System.Drawing.Size(100,
                                                                        19);
            this.lanvariaCalendarComboBox1.TabIndex = 0;
            this.lanvariaCalendarComboBox1.Text = "09.03.2007 - 09.03.2007";
            this.lanvariaCalendarComboBox1.UseLeftDots = false;
            this.lanvariaCalendarComboBox1.ViewOnly = true;
            // 
            // ContextM
            // 
            this.ContextM.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                             this.BtnPlay,
                                                                                                             this.BtnComment,
                                                                                                             this.BtnUpload,
                                                                                                             this.BtnExport});
            this.ContextM.Popup += new System.EventHandler(this.ContextM_Popup);
            // 
            // BtnPlay
            // 
            this.BtnPlay.DefaultItem = true;
            this.BtnPlay.Index = 0;
            this.BtnPlay.Text = "#Воспроизвести";
            this.BtnPlay.Click += new System.EventHandler(this.BtnPlay_Click);
            // 
            // BtnComment
            // 
            this.BtnComment.DefaultItem = true;
            this.BtnComment.Index = 1;
            this.BtnComment.Text = "#Добавить комментарий";
            this.BtnComment.Click += new System.EventHandler(this.BtnComment_Click);
            // 
            // BtnUpload
            // 
            this.BtnUpload.Index = 2;
            this.BtnUpload.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                               this.BtnUploadClient,
                                                                                                               this.BtnUploadSelected});
            this.BtnUpload.Text = "#Выгрузить звук";
            // 
            // BtnUploadClient
            // 
            this.BtnUploadClient.Index = 0;
            this.BtnUploadClient.Text = "#Все записи по фильтру";
            this.BtnUploadClient.Click += new System.EventHandler(this.BtnUploadClient_Click);
            // 
            // BtnUploadSelected
            // 
            this.BtnUploadSelected.Index = 1;
            this.BtnUploadSelected.Text = "#Выделенные записи";
            this.BtnUploadSelected.Click += new System.EventHandler(this.BtnUploadClient_Click);
            //
            // BtnExport
            //
            this.BtnExport.Index = 3;
            this.BtnExport.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                               this.BtnExportExcel,
                                                                                                               this.BtnExportHtml,
                                                                                                               this.BtnExportText});
            this.BtnExport.Text = "#Экспорт";
            // 
            // BtnExportExcel
            // 
            this.BtnExportExcel.Index = 0;
            this.BtnExportExcel.Text = "#Microsoft Excel";
            this.BtnExportExcel.Click += new System.EventHandler(this.BtnExportExcel_Click);
            // 
            // BtnExportHtml
            // 
            this.BtnExportHtml.Index = 1;
            this.BtnExportHtml.Text = "#HTML";
            this.BtnExportHtml.Click += new System.EventHandler(this.BtnExportHtml_Click);
            // 
            // BtnExportText
            // 
            this.BtnExportText.Index = 2;
            this.BtnExportText.Text = "#Text";
            this.BtnExportText.Click += new System.EventHandler(this.BtnExportText_Click);
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 4;
            this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(640, 144);
            this.pnlFilter.TabIndex = 5;
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.lblRecCount);
            this.MainPanel.Controls.Add(this.grdJournal);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 144);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(640, 277);
            this.MainPanel.TabIndex = 6;
            // 
            // lblRecCount
            // 
            this.lblRecCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblRecCount.AutoSize = true;
            this.lblRecCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblRecCount.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblRecCount.Location = new System.Drawing.Point(13, 259);
            this.lblRecCount.Name = "lblRecCount";
            this.lblRecCount.Size = new System.Drawing.Size(131, 16);
            this.lblRecCount.TabIndex = 5;
            this.lblRecCount.Text = "#Найдено 1000 записей";
            this.lblRecCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grdJournal
            // 
            this.grdJournal.AllowColumnResize = true;
            this.grdJournal.AllowSort = true;
            this.grdJournal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.grdJournal.BackColor = System.Drawing.Color.White;
            this.grdJournal.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdJournal.BorderWidth = 1;
            this.grdJournal.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdJournal.DataSource = null;
            this.grdJournal.DrawLines = false;
            this.grdJournal.FocusedColumn = null;
            this.grdJournal.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdJournal.HeaderHeight = 22;
            this.grdJournal.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.grdJournal.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.grdJournal.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.grdJournal.LoadColumnWidthFromRegistry = true;
            this.grdJournal.Location = new System.Drawing.Point(16, 8);
            this.grdJournal.MultiSelect = false;
            this.grdJournal.Name = "grdJournal";
            this.grdJournal.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.grdJournal.Size = new System.Drawing.Size(608, 248);
            this.grdJournal.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.grdJournal.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.grdJournal.TabIndex = 18;
            this.grdJournal.Text = "oGrid1";
            this.grdJournal.TopPixel = 0;
            this.grdJournal.TopRowIndex = 0;
            // 
            // CCStatisticsJournal
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.pnlFilter);
            this.Controls.Add(this.buttonBar);
            this.Name = "CCStatisticsJournal";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlTopFilter.ResumeLayout(false);
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlLeft.ResumeLayout(false);
            this.pnlFilter.ResumeLayout(false);
            this.MainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Language

        /// <summary>
        /// Prefix for this module's language keys; every Lang.Get call that concatenates it looks
        /// up a key under this branch, with the second argument as fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.cc.stat.";

        /// <summary>
        /// Runs once from the constructor after the grid columns exist; each Lang.Get call returns
        /// the stored translation or the given fallback.
        /// </summary>
        private void SetLanguage()
        {

            lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
            btnShow.Text = Lang.Get("cli.buttons.show", "Показать");

            lblFilter1.Text = Lang.Get("cli.filter.date", "Дата:");
            lblFilter2.Text = Lang.Get("cli.filter.time", "Время:");
            lblFilter3.Text = Lang.Get("cli.filter.type", "Тип:");
            lblFilter4.Text = Lang.Get("cli.filter.duration", "Продолжительность:");
            lblFilter5.Text = Lang.Get("cli.filter.task", "Задача:");
            lblFilter6.Text = Lang.Get("cli.filter.operator", "Оператор:");
            lblFilter7.Text = Lang.Get("cli.filter.line", "Линия:");
            lblFilter8.Text = Lang.Get("cli.filter.abonentnumber", "Номер абонента:");
            lblFilter9.Text = Lang.Get("cli.filter.withcomment", "С комментарием:");

            // 0 #Любой
            // 1 #Входящий
            // 2 #Исходящий
            // 3 #Внутренний

            this.cbxType.Properties.Items.Clear();

            // The item order matters: RefreshData sends the selected index as ConnectionType, and
            // grdJournal_CustomColumnDisplayText maps the values 1, 2 and 3 back to these same
            // texts, so index 0 stands for no restriction.
            this.cbxType.Properties.Items.AddRange(new object[] 
				{
		  Lang.Get("cli.filter.sets.calltype.any", "Любой"),
		  Lang.Get("cli.filter.sets.calltype.incoming", "Входящий"),
		  Lang.Get("cli.filter.sets.calltype.outcoming", "Исходящий"),
		  Lang.Get("cli.filter.sets.calltype.internal", "Внутренний")
				});

            // Starts the type filter on the first item so an untouched filter does not restrict
            // the call type.
            this.cbxType.EditValue = Lang.Get("cli.filter.sets.calltype.any", "Любой");



            colDateTime.Caption = Lang.Get(m_LangPref + "table.datetime", "Дата\\Время");
            colType.Caption = Lang.Get(m_LangPref + "table.calltype", "Тип");
            colNumber.Caption = Lang.Get(m_LangPref + "table.number", "Номер");
            colTask.Caption = Lang.Get(m_LangPref + "table.projecttask", "Проект. Задача");
            colOperator.Caption = Lang.Get(m_LangPref + "table.operator", "Оператор");
            colLength.Caption = Lang.Get(m_LangPref + "table.duration", "В разговоре");
            // The IsRecorded column has no caption because its cells are drawn as icons rather
            // than text.
            colIsRecorded.Caption = "";

            // Placeholder only; the constructor clears it and RefreshData overwrites it through
            // GetLabelText.
            lblRecCount.Text = "#Найдено 0 записей";

            BtnPlay.Text = Lang.Get(m_LangPref + "commands.playfile", "Воспроизвести");

            BtnComment.Text = Lang.Get(m_LangPref + "commands.addcomment", "Добавить комментарий");

            BtnUpload.Text = Lang.Get(m_LangPref + "commands.uploadrecords", "Выгрузить звук");

            BtnUploadClient.Text = Lang.Get(m_LangPref + "commands.uploadbyfilter", "Все записи по фильтру");

            BtnUploadSelected.Text = Lang.Get(m_LangPref + "commands.uploadselected", "Выделенные записи");

            BtnExport.Text = Lang.Get(m_LangPref + "commands.export", "Экспорт");

            // The three export items use fixed format names rather than language keys.
            BtnExportExcel.Text = "Microsoft Excel";

            BtnExportHtml.Text = "HTML";

            BtnExportText.Text = "Text";

        }

        #endregion

        /// <summary>
        /// Called only from btnShow_Click. It copies every filter editor into a new
        /// CCallCenterFilter, runs the journal query, swaps the grid's data source between
        /// BeginDataUpdate and EndDataUpdate, and shows the row count.
        /// </summary>
        private void RefreshData()
        {
            CCallCenterFilter f = new CCallCenterFilter();

            f.DateStart = this.cbxDate.DateStart;
            f.DateStop = this.cbxDate.DateStop;
            f.TimeStart = this.cbxTime.TimeStart;
            f.TimeStop = this.cbxTime.TimeStop;
            // Only the time-of-day part of the editor's DateTime is used as the length limit; for
            // example 00:01:30 becomes a TimeSpan of 90 seconds.
            f.Length = this.tmeLength.Time.TimeOfDay;

            f.Comment = this.txtComment.Text;

            // The filter's task list gets the GuidParam of each checked task; with nothing checked
            // it stays empty.
            f.Task.Clear();
            foreach (TreeSimpleItemInfo ti in this.cbxTask.GetCheckedItems()) {
                f.Task.Add((ti.Tag as CDateTimeGuidStringIntFloat).GuidParam);
            }

            // Operators are collected the same way, so the extra entry LoadFilterData inserts
            // passes its fixed Guid when checked.
            f.Operator.Clear();
            foreach (TreeSimpleItemInfo ti in this.cbxOperator.GetCheckedItems()) {
                f.Operator.Add((ti.Tag as CDateTimeGuidStringIntFloat).GuidParam);
            }

            // The line list is sent empty on every query; cbxLine and its label are hidden in the
            // designer.
            f.Line.Clear();

            // The typed abonent text is passed unchanged, including an empty string when nothing
            // was typed.
            f.AbonentNumber = this.cbxAbonent.Text;

            // The selected index of cbxType becomes the connection type, using the item order set
            // in SetLanguage.
            f.ConnectionType = cbxType.SelectedIndex;

            DataTable dt = CallCenterQuery.GetCallCenterJournal(f);

            this.grdJournal.BeginDataUpdate();
            try
            {
                // The previous table is emptied before the new one is bound, so it no longer holds
                // the old rows.
                DataTable olddt = this.grdJournal.DataSource as DataTable;
                if (olddt != null)
                    olddt.Clear();

                this.grdJournal.DataSource = dt;

                int x = dt.Rows.Count;

                // GetLabelText turns the row count into the status text, with special wording for
                // 0 and for 1000 or more.
                this.lblRecCount.Text = GetLabelText(x);
            }
            finally
            {
                // In finally so the grid leaves data-update mode even if binding or counting
                // throws.
                this.grdJournal.EndDataUpdate();
            }
        }

        /// <summary>
        /// Each of the three list sections follows the same steps: remember the ids of checked
        /// items, clear the list, rebuild it from a fresh server collection, re-check items whose
        /// id was remembered, sort by name, redraw and refresh the display text.
        /// </summary>
        private void LoadFilterData()
        {
            cbxDate.DateStart = DateTime.Today;
            // AddHours(23.9999) ends the range at 23:59:59.640 of the same day, so the whole
            // current day is covered.
            cbxDate.DateStop = DateTime.Today.AddHours(23.9999);
            // SetText refreshes the combo's visible text after the period is set in code.
            cbxDate.SetText();

            #region Задачи

            ArrayList arCategory = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Task);

            // Checks are remembered by Guid because the item objects are about to be replaced.
            ArrayList checkedTask = this.cbxTask.GetCheckedItems();
            ArrayList checkedTaskIds = new ArrayList(checkedTask.Count);
            foreach (TreeSimpleItemInfo ti in checkedTask) {
                checkedTaskIds.Add((ti.Tag as CDateTimeGuidStringIntFloat).GuidParam);
            }

            // The list is cleared and redrawn before refilling so no stale items are shown.
            this.cbxTask.Items.Clear();
            this.cbxTask.Redraw();
            foreach (CDateTimeGuidStringIntFloat cat in arCategory)
            {
                TreeSimpleItemInfo info = new TreeSimpleItemInfo();
                info.Text = cat.StringParam;
                info.Tag = cat;
                // Matching by Guid value keeps a task checked across reloads as long as the server
                // still returns it.
                info.Checked = checkedTaskIds.Contains(cat.GuidParam);

                this.cbxTask.Items.Add(info);
            }
            // Sorting by display text follows the fill, so the server's order does not matter.
            this.cbxTask.SortByName();
            this.cbxTask.Redraw();
            this.cbxTask.UpdateText();

            #endregion

            #region Операторы

            ArrayList arlstOperator = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operator);

            // An extra operator entry with a fixed text and a fixed Guid is added to the server
            // list; Insert at 0 only places it first before SortByName reorders the list.
            CDateTimeGuidStringIntFloat ivrObj = new CDateTimeGuidStringIntFloat();
            ivrObj.StringParam = "IVR";
            ivrObj.GuidParam = new Guid("AB000000-0000-0000-0000-000000000000");
            arlstOperator.Insert(0, ivrObj);


            ArrayList checkedOper = this.cbxOperator.GetCheckedItems();
            ArrayList checkedOperIds = new ArrayList(checkedOper.Count);
            foreach (TreeSimpleItemInfo ti in checkedOper) {
                checkedOperIds.Add((ti.Tag as CDateTimeGuidStringIntFloat).GuidParam);
            }

            this.cbxOperator.Items.Clear();
            this.cbxOperator.Redraw();
            foreach (CDateTimeGuidStringIntFloat cat in arlstOperator)
            {
                TreeSimpleItemInfo info = new TreeSimpleItemInfo();
                info.Text = cat.StringParam;
                info.Tag = cat;
                info.Checked = checkedOperIds.Contains(cat.GuidParam);

                this.cbxOperator.Items.Add(info);
            }
            this.cbxOperator.SortByName();
            this.cbxOperator.Redraw();
            this.cbxOperator.UpdateText();

            #endregion

            #region Линии

            // Lines come from a different server call and are keyed by CGuidString.Id and shown by
            // Name rather than by GuidParam and StringParam.
            GuidStringItemCollection allline = ClientStatic.CP.GetAllExtLines();

            ArrayList checkedLines = this.cbxLine.GetCheckedItems();
            ArrayList checkedLinesIds = new ArrayList(checkedLines.Count);
            foreach (TreeSimpleItemInfo curline in checkedLines) {
                checkedLinesIds.Add((curline.Tag as CGuidString).Id);
            }

            this.cbxLine.Items.Clear();
            this.cbxLine.Redraw();
            foreach (CGuidString curline in allline)
            {
                TreeSimpleItemInfo info = new TreeSimpleItemInfo();
                info.Text = curline.Name;
                info.Tag = curline;
                info.Checked = checkedLinesIds.Contains(curline.Id);

                this.cbxLine.Items.Add(info);
            }
            this.cbxLine.SortByName();
            this.cbxLine.Redraw();
            this.cbxLine.UpdateText();

            #endregion
        }

        /// <summary>
        /// Part of IClientKeyDown: the main form passes key presses here so the button bar can
        /// react to its F10 shortcut.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            this.buttonBar.KeyDownFromMainForm(e);
        }

        #region  Воспроизведение

        /// <summary>
        /// Part of IClientControl; nothing needs doing when the module is shown.
        /// </summary>
        public void ClientShow() {
        }

        /// <summary>
        /// Hides the shared player when the module is hidden, so it does not stay open over another
        /// module.
        /// </summary>
        public void ClientHide() {
            galriTra.ClientPlayer.HidePlayer();
        }

        /// <summary>
        /// Holds the OnSetComment delegate built in the constructor; PlayFiles passes it to each
        /// player setup.
        /// </summary>
        private ClientPlayer.SetCommentHandler m_setComment = null;

        /// <summary>
        /// Writes 1 or 0 into the row's comment cell and refreshes the grid; CustomDrawCell reads
        /// that value as 1 to draw the full note icon and register its click area. Any exception is
        /// swallowed, so a failed update leaves the grid as it was.
        /// </summary>
        private void OnSetComment(int RowHandle, bool Comment)
        {
            try {
                this.grdJournal.SetRowCellValue(RowHandle, colComment, (Comment ? 1 : 0));
                this.grdJournal.Refresh();
            }
            catch { }
        }

        /// <summary>
        /// Opens the player for one row. ClickComment is true when the call came from the comment
        /// icon or the comment menu item, and then playback is not started.
        /// </summary>
        private void PlayFiles(int rowHandle, bool ClickComment)
        {
            try {
                // An invalid handle, such as -1 when no row is focused, returns without opening
                // anything.
                if (!this.grdJournal.IsValidRowHandle(rowHandle)) {
                    return;
                }

                // Fields are read by position in the query's DataTable, so the code depends on
                // that table's column order; IsRec and hc must hold ints.
                DataRow drow = this.grdJournal.GetDataRow(rowHandle);
                int IsRec = (int)drow[7];
                int hc = (int) drow[12];
                Guid idconn = (Guid) drow[0];
                string comment = "";
                // The comment text is fetched from the server only when the row's comment flag is
                // above 0; otherwise the player gets an empty string.
                if (hc > 0) {
                    comment = ClientStatic.CP.OfficeStat_GetComment(idconn);
                }

                galriTra.ClientPlayer.CPlayerSetup setup = new galriTra.ClientPlayer.CPlayerSetup();
                setup.RowHandle = rowHandle;
                setup.OnSetComment = m_setComment;

                // The recording part is enabled only when the row is recorded and the user holds
                // the play right; both must be true.
                setup.AbonentsVisible = (IsRec == 1) && ClientStatic.User.RightIsSet("CCStat_JournalPlay");
                setup.CommentVisible = true;

                // ItemIndex 1 is chosen only when the recording part is enabled and the call came
                // from a comment click; every other case uses 0.
                if (setup.AbonentsVisible && (ClickComment != false))
                    setup.ItemIndex = 1;
                else
                    setup.ItemIndex = 0;

                setup.CommentID = idconn;
                setup.Comment = comment;
                // Without the comment right the player shows the comment read-only.
                setup.CommentReadOnly = !ClientStatic.User.RightIsSet("CCStat_JournalComment");
                setup.ColorGroup = EColorGroup.Yellow;
                // The player is configured before any files are loaded, so the row handle and
                // comment callback are in place when playback starts.
                galriTra.ClientPlayer.Setup(setup);

                if (setup.AbonentsVisible) {
                    try {
					     int idChain = (int)drow[8];
					     string aline  = (string)drow[10];
					     string bline  = (string)drow[11];
                         string ExtOperator  = (string)drow[5];
					     string abonentNumber  = (string)drow[3];
                         DateTime ConnStart = (DateTime)drow[2];
                         // Passes the row's start time, chain, both line numbers, operator and
                         // abonent number to the player, which combines the row's recorded files.
                         bool res = ClientPlayer.PlayFilesCombined(this, idconn, ConnStart, idChain, aline, bline, ExtOperator, abonentNumber);

					     // On success, playback starts at once only for a play request; a comment
					     // request leaves the files loaded but stopped. On failure the player is
					     // cleared.
					     if (res) {
						   if (ClickComment == false)
							  ClientPlayer.StartPlay();
					     }
					     else {
						    ClientPlayer.ClearPlay();
					    }
					    // Returns here, so ClientPlayer.Show below runs only for rows whose
					    // recording part is disabled.
					    return;
                    }
                    catch (Exception e2) {
                        // A failure while loading files is logged under its own tag and ends the
                        // call without showing the player.
                        ClientStatic.Log("CCStatJournal", e2);
                        return;
                    }
                }

                ClientPlayer.Show(this);
            }
            catch (Exception e1) {
                ClientStatic.Log(e1);
            }
        }

        /// <summary>The row whose link (the record or the comment icon) the mouse went down on, -1 none.</summary>
        private int m_LinkDownRow = -1;
        /// <summary>
        /// Tells grdJournal_MouseUp which of the two link tables to check again for m_LinkDownRow.
        /// </summary>
        private bool m_LinkDownComment;

        /// <summary>
        /// The record link is tested first, then the comment link; a press outside both, or with
        /// any other button, leaves m_LinkDownRow at -1 so the next mouse up does nothing.
        /// </summary>
        private void grdJournal_MouseDown(object sender, MouseEventArgs e)
        {
            m_LinkDownRow = -1;
            if (e.Button != MouseButtons.Left) return;
            galriTra.Controls.OGrid2.GridHitInfo hi = this.grdJournal.CalcHitInfo(new Point(e.X, e.Y));
            if (this.LinksRecord.Contains(hi.RowHandle) && ((Rectangle)this.LinksRecord[hi.RowHandle]).Contains(e.X, e.Y))
            {
                m_LinkDownRow = hi.RowHandle;
                m_LinkDownComment = false;
            }
            else if (this.LinksComment.Contains(hi.RowHandle) && ((Rectangle)this.LinksComment[hi.RowHandle]).Contains(e.X, e.Y))
            {
                m_LinkDownRow = hi.RowHandle;
                m_LinkDownComment = true;
            }
        }

        /// <summary>A click on a row's record icon plays it, on its comment icon opens the comment.</summary>
        private void grdJournal_MouseUp(object sender, MouseEventArgs e)
        {
            // The pending row is read and reset before the checks, so one press triggers at most
            // one PlayFiles call.
            int row = m_LinkDownRow;
            m_LinkDownRow = -1;
            if (row < 0 || e.Button != MouseButtons.Left) return;
            Hashtable links = m_LinkDownComment ? this.LinksComment : this.LinksRecord;
            // The release must land inside the same link rectangle the press hit; moving off the
            // icon before releasing cancels the click.
            if (links.Contains(row) && ((Rectangle)links[row]).Contains(e.X, e.Y))
                this.PlayFiles(row, m_LinkDownComment);
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over a drawn record or comment icon and
        /// restores the default cursor elsewhere, using the rectangles stored by CustomDrawCell.
        /// </summary>
        private void grdJournal_MouseMove(object sender, MouseEventArgs e)
        {
            galriTra.Controls.OGrid2.GridHitInfo hi = this.grdJournal.CalcHitInfo(new Point(e.X, e.Y));
            bool hand = false;

            if (!hand)
            {
                if (this.LinksRecord.Contains(hi.RowHandle))
                {
                    Rectangle r = (Rectangle)this.LinksRecord[hi.RowHandle];
                    if (r.Contains(e.X, e.Y))
                        hand = true;
                }
            }

            if (!hand)
            {
                if (this.LinksComment.Contains(hi.RowHandle))
                {
                    if (((Rectangle)this.LinksComment[hi.RowHandle]).Contains(e.X, e.Y))
                        hand = true;
                }
            }

            if (hand)
            {
                galriTra.ClientStatic.CursorSetToControl(System.Windows.Forms.Cursors.Hand, this.grdJournal);
            }
            else
            {
                galriTra.ClientStatic.CursorClearToControl(this.grdJournal);
            }

        }

        #endregion

        #region Обработчики событий

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// The only path shown that runs a query: filters take effect only when this button is
        /// pressed.
        /// </summary>
        private void btnShow_Click(object sender, System.EventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Runs before the abonent dropdown opens, so the typed number is already at the top of the
        /// list.
        /// </summary>
        private void cbxAbonent_QueryPopUp(object sender, CancelEventArgs e)
        {
            NumberInList();
        }

        /// <summary>
        /// Moves the typed number to the front of the dropdown list without duplicates. For items
        /// 111, 222: typing 222 gives 222, 111; typing 333 gives 333, 111, 222. Empty text changes
        /// nothing.
        /// </summary>
        private void NumberInList()
        {
            if (!this.cbxAbonent.Text.Equals(string.Empty))
            {
                this.cbxAbonent.Properties.Items.BeginUpdate();
                try {
                    string txt = this.cbxAbonent.Text;
                    if (this.cbxAbonent.Properties.Items.IndexOf(txt) > -1)
                    {
                        this.cbxAbonent.Properties.Items.Remove(txt);
                    }
                    this.cbxAbonent.Properties.Items.Insert(0, txt);
                }
                finally
                {
                    this.cbxAbonent.Properties.Items.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Tag 1, added in the constructor, starts a spreadsheet export; other tags are ignored.
        /// The tag must be a boxed int or the cast throws.
        /// </summary>
        private void buttonBar_OnButtonPressed(object Tag)
        {
            int n = (int)Tag;
            if (n == 1)
                this.Export(EExportType.Excel);
        }

        /// <summary>
        /// Text shown in the task combo: a "not selected" text for none, the item's own text for
        /// one, and a counted phrase from TextRuler for two or more, for example three checked
        /// tasks give a count text for 3.
        /// </summary>
        private void cbxTask_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
        {
            ArrayList checkedItems = this.cbxTask.GetCheckedItems();
            if (checkedItems.Count == 0)
            {
                e.DisplayText = Lang.Get(m_LangPref + "tasknotselected", "Не выбрана");
                return;
            }
            else if (checkedItems.Count == 1)
            {
                e.DisplayText = (checkedItems[0] as TreeSimpleItemInfo).Text;
                return;
            }

            string s = "";
            int n = checkedItems.Count;
            s = TextRuler.GetLangNumber(n, true, lanvaria.Objects.ENumberText.Tasks);

            e.DisplayText = s;
        }

        /// <summary>
        /// Same three cases as the task combo, with the operator wording and the operator count
        /// phrase.
        /// </summary>
        private void cbxOperator_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
        {
            ArrayList checkedItems = this.cbxOperator.GetCheckedItems();
            if (checkedItems.Count == 0)
            {
                e.DisplayText = Lang.Get(m_LangPref + "operatornotselected", "Не выбран");
                return;
            }
            else if (checkedItems.Count == 1)
            {
                e.DisplayText = (checkedItems[0] as TreeSimpleItemInfo).Text;
                return;
            }

            string s = "";
            int n = checkedItems.Count;
            s = TextRuler.GetLangNumber(n, true, lanvaria.Objects.ENumberText.Operators);
            e.DisplayText = s;
        }

        /// <summary>
        /// Same three cases again for lines; the combo is hidden, so this text only shows if it is
        /// made visible.
        /// </summary>
        private void cbxLine_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
        {

            ArrayList checkedItems = this.cbxLine.GetCheckedItems();
            if (checkedItems.Count == 0)
            {
                e.DisplayText = Lang.Get(m_LangPref + "linenotselected", "Не выбрана");
                return;
            }
            else if (checkedItems.Count == 1)
            {
                e.DisplayText = (checkedItems[0] as TreeSimpleItemInfo).Text;
                return;
            }

            string s = "";
            int n = checkedItems.Count;
            s = TextRuler.GetLangNumber(n, true, lanvaria.Objects.ENumberText.Lines);
            e.DisplayText = s;
        }

        #endregion

        #region Выгрузка

        /// <summary>
        /// Per-row data for downloading recordings. GetUploadInfo fills idconn, isrec, lineA,
        /// lineB, abonentA, numberdialed, idrecdir and dtstart; idchain, abonentB and isconf keep
        /// their defaults.
        /// </summary>
        class RowUploadInfo {
            public Guid idconn = Guid.Empty;
            public Guid idchain = Guid.Empty;
            public int isrec = 0;
            public string lineA = "";
            public string lineB = "";
            public string abonentA = "";
            public string abonentB = "";
            public string numberdialed = "";
            public int idrecdir = 0;
            public DateTime dtstart = DateTime.MinValue;
            public bool isconf = false;
        }

        /// <summary>
        /// Reads by column name, so it does not depend on column order, but each value must be
        /// non-null and of the cast type; abonentA takes the Operator column.
        /// </summary>
        private RowUploadInfo GetUploadInfo(DataRow dr) {
            RowUploadInfo ri = new RowUploadInfo();
            ri.idconn = (Guid) dr["Id"];
            ri.isrec = (int) dr["IsRecorded"];
            ri.lineA = (string) dr["ALineNum"];
            ri.lineB = (string) dr["BLineNum"];
            ri.abonentA = (string) dr["Operator"];

            //Номер клиента
            ri.numberdialed = (string) dr["AbonentNumber"];
            ri.idrecdir = (int) dr["IdRecDir"];
            ri.dtstart = (DateTime) dr["DateTimeStart"];
            return ri;
        }

        /// <summary>
        /// Shared by both upload menu items; the sender decides whether every row of the bound
        /// table or only the selected rows are downloaded. After the loop, a summary shows the row,
        /// recorded-row and file counts, even if an exception stopped the loop early.
        /// </summary>
        private void BtnUploadClient_Click(object sender, EventArgs e) {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // The folder dialog starts in the application's root directory.
            fbd.SelectedPath = lanvaria.Objects.LanvariaApp.Root;
            fbd.ShowNewFolderButton = true;
            fbd.Description = Lang.Get(m_LangPref + "fbduploadheader", "Выберите папку для выгрузки звуковых файлов");
            if (fbd.ShowDialog() == DialogResult.OK) {
                string strDestinationFolder = fbd.SelectedPath;

                //Create Destination Folder
                if (!Directory.Exists(strDestinationFolder)) {
                    Directory.CreateDirectory(strDestinationFolder);
                }

                // files_cpy counts downloaded files, calls_cnt recorded rows tried, calls_cnty all
                // rows gathered.
                int files_cpy = 0;
                int calls_cnt = 0;
                int calls_cnty = 0;

                try {
                    ArrayList arrinfo = new ArrayList();
                    if (sender == this.BtnUploadClient) {
                        DataTable dt = this.grdJournal.DataSource as DataTable;
                        if (dt != null) {
                            // Rows are taken in the DataTable's own order, not the grid's sort
                            // order.
                            for (int row = 0; row < dt.Rows.Count; row++) {
                                System.Data.DataRow dr = dt.Rows[row];
                                RowUploadInfo ri = this.GetUploadInfo(dr);
                                arrinfo.Add(ri);
                            }
                        }
                    }
                    else if (sender == this.BtnUploadSelected) {
                        int[] selectedRows = this.grdJournal.GetSelectedRows();
                        // With no selection the focused row is used; with no focused row either,
                        // nothing is downloaded.
                        if ((selectedRows == null) || (selectedRows.Length <= 0)) {
                            int focusedRowHandle = this.grdJournal.FocusedRowHandle;
                            if (focusedRowHandle >= 0) {
                                selectedRows = new int[] 
					{
						focusedRowHandle
					};
                            }
                        }
                        if (selectedRows != null) {
                            for (int row = 0; row < selectedRows.Length; row++)
                            {
                                System.Data.DataRow dr = this.grdJournal.GetDataRow(selectedRows[row]);
                                RowUploadInfo ri = this.GetUploadInfo(dr);
                                arrinfo.Add(ri);
                            }
                        }
                    }
                    
                    bool UseOriginalFileName = false;
                    if (arrinfo.Count > 0)
                    {
                        // The setting is read once per upload and only when there is at least one
                        // row; a value of exactly "1" adds number and operator to file names.
                        UseOriginalFileName = (lanvaria.Classes.AppConfiguration.AppSettings["RecordDownloadNameAddInfo"] == "1");
                    }

                    calls_cnty = arrinfo.Count;
                    for (int row = 0; row < arrinfo.Count; row++) {

                        RowUploadInfo ri = arrinfo[row] as RowUploadInfo;
                        // Rows without a recording are counted in calls_cnty but never sent to the
                        // downloader.
                        if (ri.isrec > 0)
                        {
                            calls_cnt++;
                            galriTra.ClientPlayer.CDownloadConnectionRecordInfo info = new galriTra.ClientPlayer.CDownloadConnectionRecordInfo();
                            // The trailing backslash lets the downloader append file names
                            // directly to the folder path.
                            info.absolutepath = strDestinationFolder + "\\";
                            info.idconn = ri.idconn;
                            info.dtstart = ri.dtstart;
                            info.idrecdir = ri.idrecdir;
                            info.lineA = ri.lineA;
                            info.lineB = ri.lineB;
                            // Per-file notifications are off because one summary message follows
                            // the whole loop.
                            info.shownotify = false;
                            info.logaddress = "Stat Downloader";
                            if (UseOriginalFileName) {
								// For example dialed number 101 and operator Op give the format
								// text __[101-Op].
								info.filenameformat = string.Format("__[{0}-{1}]", ri.numberdialed, ri.abonentA);
                            }

                            int res = ClientPlayer.DownloadFiles(info);
                            // Results 10, 1 and 3 add one file; 6 and 2 add two; any other result
                            // adds nothing to the count.
                            if ((res == 10) || (res == 1) || (res == 3)) {
                                files_cpy ++;
                            }
                            else if ((res == 6) || (res == 2)) {
                                files_cpy += 2;
                            }                            
                        }
                    }
                }
                catch (Exception ex) {
                    // A failure is logged and the summary still shows the counts reached so far.
                    ClientStatic.Log(ex);
                }


                string notifyInfo = "Всего разговоров: {0}\nВсего записанных разговоров: {1}\nФайлов выгружено: {2}";
                notifyInfo = Lang.Get(m_LangPref + "notify.totaluploaded", notifyInfo);
                // For example 5 rows, 3 of them recorded and 4 files saved give the counts 5, 3
                // and 4 in the message.
                notifyInfo = string.Format(notifyInfo, calls_cnty.ToString(), calls_cnt.ToString(), files_cpy.ToString());
                lanvariaMB.ShowInfo(notifyInfo);
            }

        }

        #endregion

        #region Экспорт в файлы

        /// <summary>
        /// Read only by grdJournal_CustomColumnDisplayText; Export sets it around the export call.
        /// </summary>
        private bool m_NeedToFormat = false;

        private void BtnExportExcel_Click(object sender, EventArgs e)
        {
            this.Export(EExportType.Excel);
        }

        private void BtnExportHtml_Click(object sender, EventArgs e)
        {
            this.Export(EExportType.HTML);
        }

        private void BtnExportText_Click(object sender, EventArgs e)
        {
            Export(EExportType.Text);
        }

        /// <summary>
        /// Asks for a target file with a title, filter and extension chosen by export type, then
        /// writes the grid's current contents in that format.
        /// </summary>
        private void Export(EExportType type)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.InitialDirectory = lanvaria.Objects.LanvariaApp.Root;

            string sTitle = "";
            string sFilter = "";
            string sExt = "";
            // The spreadsheet choice writes a .csv file, HTML a .htm file and text a .txt file.
            switch (type)
            {
                case EExportType.Excel:
                    sTitle = Lang.Get("cli.inside.exporttoexcel", "Экспорт в файл Microsoft Excel");
                    sFilter = Lang.Get("cli.inside.exportfiles", "Файлы экспорта данных");
                    sExt = ".csv";

                    break;
                case EExportType.HTML:
                    sTitle = Lang.Get("cli.inside.exporttohtml", "Экспорт в документ HTML");
                    sFilter = Lang.Get("cli.inside.htmlfiles", "HTML документы");
                    sExt = ".htm";
                    break;
                case EExportType.Text:
                    sTitle = Lang.Get("cli.inside.exporttotext", "Экспорт в текстовый файл");
                    sFilter = Lang.Get("cli.inside.textfiles", "Текстовые файлы");
                    sExt = ".txt";
                    break;
            }

            sfd.Title = sTitle;
            // For the text type this gives a filter such as "Text files (*.txt)|*.txt", using the
            // translated name.
            sfd.Filter = sFilter + " (*" + sExt + ")|*" + sExt;
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;
            sfd.CheckFileExists = false;
            sfd.CheckPathExists = true;
            // Substring(1, 3) drops the dot, for example ".csv" becomes "csv".
            sfd.DefaultExt = sExt.Substring(1, 3);

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string s = sfd.FileName;

                // The extension is compared in lower case and appended when missing, so "report"
                // becomes "report.csv" while "REPORT.CSV" is kept.
                if (!sfd.FileName.ToLower().EndsWith(sExt))
                    s += sExt;

                this.grdJournal.BeginUpdate();
                // While this flag is set, CustomColumnDisplayText writes IsRecorded as "1" or "0"
                // so exported files get a value instead of an empty drawn cell. It is cleared
                // after the export, and the grid leaves BeginUpdate, even if the export fails.
                this.m_NeedToFormat = true;
                try
                {
                    switch (type)
                    {
                        case EExportType.Excel:
                            this.grdJournal.ExportToExcel(s);
                            break;
                        case EExportType.HTML:
                            this.grdJournal.ExportToHtml(s);
                            break;
                        case EExportType.Text:
                            this.grdJournal.ExportToText(s);
                            break;
                    }
                }
                finally
                {
                    this.m_NeedToFormat = false;
                    this.grdJournal.EndUpdate();
                }
            }
        }
        #endregion

        #region ShowHide

        /// <summary>
        /// The button's current arrow type decides the action: Down hides the filter body, any
        /// other type shows it again.
        /// </summary>
        private void btnShowHide_Click(object sender, System.EventArgs e)
        {
            if (this.btnShowHide.ButtonType == galriTra.Controls.EUpDownButtonType.Down)
            {
                this.pnlFilter.SuspendLayout();
                try {
                    //Прячем
                    this.pnlShowHide.Hide();

                    // 40 pixels leaves room only for the header bar, which sits at y 16 with a
                    // height of 24.
                    this.pnlFilter.Height = 40;
                }
                finally {
                    this.pnlFilter.ResumeLayout();
                }
            }
            else
            {
                this.pnlFilter.SuspendLayout();
                try {
                    //Показываем
                    this.pnlFilter.Height = 144;

                    this.pnlShowHide.Show();
                }
                finally {
                    this.pnlFilter.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Keeps both buttons pinned to the right edge and splits the remaining width evenly
        /// between the two filter columns.
        /// </summary>
        private void pnlShowHide_Resize(object sender, System.EventArgs e)
        {
            this.pnlFilter.SuspendLayout();
            this.SuspendLayout();


            int Padding = 10;

            this.btnShow.Width = 96;
            this.btnShow.Left = this.pnlShowHide.Width - this.btnShow.Width - Padding;
            this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - Padding;

            // With a panel width of 608, btnShow.Left is 608 - 96 - 10 = 502 and each column gets
            // (608 - 96 - 20 + 2) / 2 = 247 pixels.
            int w = (this.pnlShowHide.Size.Width - this.btnShow.Width - Padding * 2 + 2) / 2;


            try {
                this.pnlLeft.Width = w;
                this.pnlRight.Width = w;
            }
            finally {
                this.pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }


        #endregion

        #region Текст

        /// <summary>
        /// Returns the count text for the status label: 0 gives the "not found" text, 5 gives the
        /// format text with 5, and 1000 or more, including exactly 1000, gives the "first 1000
        /// shown" text.
        /// </summary>
        private string GetLabelText(int x)
        {
            string res = "Найдено записей: {0}";
            res = Lang.Get(m_LangPref + "notify.recordsfoundcount", res);
            string s = string.Format(res, x);
            if (x == 0) {
                s = Lang.Get(m_LangPref + "notify.recordsnotfound", "Записи не найдены");
            }
            else if (x >= 1000) {
                s = Lang.Get(m_LangPref + "notify.more1000", "Найдено более 1000 записей. Отображена первая 1000");
            }
            return s;
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// Shows Play only for a focused recorded row and makes it the default item; unrecorded
        /// rows get only Comment as default; with no focused row both are hidden. Upload and Export
        /// are never hidden.
        /// </summary>
        private void ContextM_Popup(object sender, System.EventArgs e)
        {
            if (this.grdJournal.FocusedRowHandle >= 0)
            {
                // The cell value is cast straight to int, so the focused row's IsRecorded must
                // hold an int.
                int IsRec = (int)this.grdJournal.GetRowCellValue(this.grdJournal.FocusedRowHandle, this.colIsRecorded);

                //Если одна запись
                if (IsRec == 1)
                {
                    this.BtnPlay.Visible = true;
                    this.BtnPlay.DefaultItem = true;
                    this.BtnComment.Visible = true;
                    this.BtnComment.DefaultItem = false;
                }
                else //Если пусто, комментарий
                {
                    this.BtnPlay.Visible = false;
                    this.BtnComment.Visible = true;
                    this.BtnComment.DefaultItem = true;
                }
            }
            else
            {
                this.BtnPlay.Visible = false;
                this.BtnComment.Visible = false;
            }
        }

        /// <summary>
        /// If the player is already open, it switches to the play tab and restarts playback;
        /// otherwise PlayFiles opens it for the focused row and starts playing.
        /// </summary>
        private void BtnPlay_Click(object sender, System.EventArgs e)
        {
            if (galriTra.ClientPlayer.Visible)
            {
                galriTra.ClientPlayer.OpenTab(galriTra.Controls.CRecordsPlayer.ETabType.Play);
                galriTra.ClientPlayer.StartPlay();
            }
            else
            {
                this.PlayFiles(this.grdJournal.FocusedRowHandle, false);
            }
        }

        /// <summary>
        /// If the player is already open, only the comment tab is selected; otherwise PlayFiles
        /// opens the focused row in comment mode without starting playback.
        /// </summary>
        private void BtnComment_Click(object sender, System.EventArgs e)
        {
            if (ClientPlayer.Visible)
            {
                ClientPlayer.OpenTab(galriTra.Controls.CRecordsPlayer.ETabType.Comment);
            } 
            else {
                PlayFiles(grdJournal.FocusedRowHandle, true);
            }
        }

        #endregion

        #region Grid

        #region Events

        /// <summary>
        /// A left double click on a row opens and plays it unless the player is already visible.
        /// </summary>
        private void grdJournal_DoubleClick(object sender, EventArgs e) {
            //Попробовать воспроизвести
            if (((e as MouseEventArgs).Button == System.Windows.Forms.MouseButtons.Left)) {
                // The hit test uses the current pointer position converted to grid coordinates,
                // not coordinates from the event.
                Point p = this.grdJournal.PointToClient(Control.MousePosition);
                galriTra.Controls.OGrid2.GridHitInfo gh = this.grdJournal.CalcHitInfo(p); 

                // Because && binds tighter than ||, this is true for any hit in a row, for a hit
                // in a recorded-column cell, or for any hit whose column is colComment.
                if (gh.InRow || (gh.InRowCell && (gh.Column == this.colIsRecorded) || (gh.Column == this.colComment))) {
                    if (!galriTra.ClientPlayer.Visible) {
                        this.PlayFiles(gh.RowHandle, false);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the chain of the focused row and repaints the rows whose tint changes. The
        /// rows marked before are added to m_ClearRows so they are repainted without the tint.
        /// </summary>
        private void grdJournal_SelectedIndexChanged(object sender, galriTra.Controls.OGrid2.FocusedRowChangedEventArgs e) {
            //Прячем плеер, чтобы не было вылетов
            galriTra.ClientPlayer.HidePlayer();
            if (e.FocusedRowHandle > -1) {

                // The row handle is mapped to an index in the bound DataTable; an index past the
                // table's end returns without changes.
                int rowIndex = this.grdJournal.GetDataSourceRowIndex(e.FocusedRowHandle);
                DataTable dt = this.grdJournal.DataSource as DataTable;

                if (dt != null) {
                    if (rowIndex >= dt.Rows.Count) {
                        return;
                    }

                    DataRow dr = dt.Rows[rowIndex];

                    // A DBNull chain becomes Guid.Empty, and CustomRowBackColor then tints only
                    // rows whose chain value is exactly Guid.Empty.
                    this.IdChain = (dr["IdChain"] == System.DBNull.Value ? Guid.Empty : (Guid)dr["IdChain"]);

                    this.m_ClearRows.AddRange(this.m_ChainRows);
                    this.m_ChainRows.Clear();
                    // Each visible row is checked and those with the same chain id are collected
                    // in m_ChainRows for repainting.
                    for (int i = 0; i < this.grdJournal.RowCount; i++) {
                        int rhandle = this.grdJournal.GetVisibleRowHandle(i);
                        object obj = this.grdJournal.GetRowCellValue(rhandle, this.colIdChain);
                        if (obj is Guid) {
                            Guid chid = (Guid)obj;
                            if ((rhandle != rowIndex) && (chid == this.IdChain)) {
                                this.m_ChainRows.Add(rhandle);
                            }
                        }
                    }

                    // InvalidateRow makes the grid repaint each row, which runs CustomRowBackColor
                    // with the new IdChain.
                    foreach (int rhandle in m_ClearRows) {
                        this.grdJournal.InvalidateRow(rhandle);
                    }

                    foreach (int rhandle in m_ChainRows) {
                        this.grdJournal.InvalidateRow(rhandle);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces cell text in two cases: the IsRecorded column during an export, and the
        /// call-type column, where 1, 2 and 3 become their language texts and any other int becomes
        /// an empty string.
        /// </summary>
        private void grdJournal_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e) {
            if ((e.Column == colIsRecorded) && this.m_NeedToFormat) {
                // A bool or the int the draw code reads is written as "1" or "0"; any other value as "0".
                if ((e.Value != null) && (e.Value is bool)) {
                    e.DisplayText = ((bool)e.Value ? "1" : "0");
                }
                else if ((e.Value != null) && (e.Value is int)) {
                    e.DisplayText = ((int)e.Value == 1 ? "1" : "0");
                }
                else {
                    e.DisplayText = "0";
                }
            }
            else if (e.Column == this.colType && e.Value != null &&
                     e.Value is int) {
                int intVal = (int)e.Value;
                if (intVal == 1) {
                    e.DisplayText = Lang.Get("cli.filter.sets.calltype.incoming", "Входящий");
                }
                else if (intVal == 2) {
                    e.DisplayText = Lang.Get("cli.filter.sets.calltype.outcoming", "Исходящий");
                }
                else if (intVal == 3) {
                    e.DisplayText = Lang.Get("cli.filter.sets.calltype.internal", "Внутренний");
                }
                else {
                    e.DisplayText = "";
                }
            }
        }

        /// <summary>
        /// Rows whose chain value equals IdChain get m_ChainColor when unselected and a 4 percent
        /// darker shade when hovered; other row states keep the grid's colours.
        /// </summary>
        private void grdJournal_CustomRowBackColor(object sender, galriTra.Controls.OGrid2.CustomRowBackColorEventArgs e) {
            #region Цветовое выделение

            object obj = this.grdJournal.GetRowCellValue(e.RowHandle, this.colIdChain);

            // obj.Equals compares boxed Guid values, so a DBNull chain cell never matches.
            if (obj != null && obj.Equals(this.IdChain)) {
                switch (e.RowState) {
                    case galriTra.Controls.OGrid2.RowState.Unselected:
                        e.BackColor = this.m_ChainColor;
                        break;
                    case galriTra.Controls.OGrid2.RowState.RowHovered:
                        e.BackColor = galriTra.Controls.CGraphic.GetDarkerColor(this.m_ChainColor, 0.04f);
                        break;
                }
            }
            #endregion
        }


        /// <summary>
        /// Chain id of the focused row, set in grdJournal_SelectedIndexChanged and compared in
        /// grdJournal_CustomRowBackColor.
        /// </summary>
        private Guid IdChain = Guid.Empty;
        /// <summary>
        /// Handles of rows sharing the current chain, collected on each focus change for
        /// repainting.
        /// </summary>
        private ArrayList m_ChainRows = new ArrayList();
        /// <summary>
        /// Handles that were chain rows before a focus change and need repainting without the tint.
        /// </summary>
        private ArrayList m_ClearRows = new ArrayList();

        #endregion

        #region DrawCell

        /// <summary>
        /// Maps a row handle to the clickable rectangle of its record icon; an entry exists only
        /// while the row is drawn as recorded.
        /// </summary>
        Hashtable LinksRecord = new Hashtable();

        /// <summary>
        /// Maps a row handle to the clickable rectangle of its note icon; an entry exists only
        /// while the row is drawn with a comment.
        /// </summary>
        Hashtable LinksComment = new Hashtable();

        /// <summary>
        /// Faded copy of the note icon, made on first use and reused for rows without a comment;
        /// disposed in Dispose.
        /// </summary>
        private Bitmap imgtr = null;

        /// <summary>
        /// Draws four columns itself and sets e.Handled for each: the record and note icons in
        /// IsRecorded, the note alone in the comment column, the duration as minutes and seconds,
        /// and the task split at its first ". ". An exception is logged without setting e.Handled.
        /// </summary>
        private void grdJournal_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
        {
            #region Рисование звукозаписей и комментариев

            try
            {
                object o = null;
                string imgr = "";

                Rectangle brounds = e.Bounds;
                brounds.Inflate(1, 1);

                #region Звукозаписи

                // Both link entries for the row are removed before drawing and added back only
                // when the flags hold, so a row that lost its recording or comment stops being
                // clickable on its next paint.
                if (e.Column == this.colIsRecorded)
                {


                    o = this.grdJournal.GetRowCellValue(e.RowHandle, this.colIsRecorded);
                    bool IsRec = ((o != null) && ((int)o == 1));
                    o = this.grdJournal.GetRowCellValue(e.RowHandle, this.colComment);
                    bool Comm = ((o != null) && ((int)o == 1));

                    if (this.LinksRecord.Contains(e.RowHandle))
                    {
                        this.LinksRecord.Remove(e.RowHandle);
                    }

                    if (this.LinksComment.Contains(e.RowHandle))
                    {
                        this.LinksComment.Remove(e.RowHandle);
                    }

                    //перерисовывать запись - красный кружок
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    int dw = 12;
                    int dh = 12;
                    // The 12 by 12 circle is centred, moved 7 pixels left and shrunk by 2 per
                    // side. For a cell at x 100, y 20, 45 by 20, it ends at x 111, y 26, 8 by 8.
                    Rectangle rp = new Rectangle(e.Bounds.Left + (e.Bounds.Width - dw) / 2, e.Bounds.Top + (e.Bounds.Height - dh) / 2, dw, dh);
                    rp.Offset(-7, 0);
                    rp.Inflate(-2, -2);
                    System.Drawing.Brush brr;

                    if (IsRec)
                    {
                        // Recorded rows get a strong red gradient; unrecorded rows get a nearly
                        // transparent one, so the column keeps its spacing.
                        brr = new System.Drawing.Drawing2D.LinearGradientBrush(rp, Color.FromArgb(40, 255, 30, 60), Color.FromArgb(255, 255, 30, 60), LinearGradientMode.ForwardDiagonal);
                    }
                    else
                    {
                        brr = new System.Drawing.Drawing2D.LinearGradientBrush(rp, Color.FromArgb(4, 255, 30, 60), Color.FromArgb(26, 255, 30, 60), LinearGradientMode.ForwardDiagonal);
                    }

                    e.Graphics.FillEllipse(brr, rp);
                    brr.Dispose();
                    if (IsRec)
                    {

                        Rectangle tagr = rp;
                        // The hit area is grown to about 10 by 10, so the 8 by 8 circle above
                        // becomes x 110, y 25, 10 by 10. A larger shape would shrink because the
                        // inflate amount turns negative.
                        tagr.Inflate((10 - tagr.Width) / 2, (10 - tagr.Height) / 2);
                        this.LinksRecord[e.RowHandle] = tagr;
                    }

                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

                    //перерисовываем записочку
                    imgr = "ICON_stickynote_small";

                    Bitmap img = lanvaria.Objects.XmlResource.GetImageByName(imgr);

                    // The faded copy is built once from the first loaded image and kept for later
                    // cells.
                    if (this.imgtr == null)
                        lock (img) this.imgtr = galriTra.Controls.CGraphic.SetTransparent(img, 0.16f);

                    int iw = 0;
                    int ih = 0;
                    lock (img)
                    {
                        ih = img.Height;
                        iw = img.Width;
                    }

                    Rectangle dr = new Rectangle(e.Bounds.Left + (e.Bounds.Width - iw) / 2, e.Bounds.Top + (e.Bounds.Height - ih) / 2, iw, ih);
                    // The note icon sits 7 pixels right of centre, mirroring the circle's 7 pixels
                    // left.
                    dr.Offset(7, 0);
                    if (Comm)
                        galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, img, dr);
                    else
                        galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, this.imgtr, dr);

                    if (Comm)
                    {
                        Rectangle tagr = dr;
                        // Same 10-pixel sizing as the record link; for an icon wider than 10 the
                        // integer division shrinks the rectangle toward 10.
                        tagr.Inflate((10 - tagr.Width) / 2, (10 - tagr.Height) / 2);
                        this.LinksComment[e.RowHandle] = tagr;
                    }

                    e.Handled = true;

                }

                #endregion

                #region Комментарии
                else if (e.Column == this.colComment)
                {
                    // Draws the note icon centred only when the comment flag is 1, but marks the
                    // cell handled either way so no default text is drawn.
                    o = this.grdJournal.GetRowCellValue(e.RowHandle, this.colComment);
                    bool Comm = ((o != null) && ((int)o == 1));
                    if (Comm)
                    {
                        imgr = "ICON_stickynote_small";

                        Bitmap img = lanvaria.Objects.XmlResource.GetImageByName(imgr);
                        int iw = 0;
                        int ih = 0;

                        lock (img)
                        {
                            ih = img.Height;
                            iw = img.Width;
                        }

                        Rectangle dr = new Rectangle(e.Bounds.Left + (e.Bounds.Width - iw) / 2, e.Bounds.Top + (e.Bounds.Height - ih) / 2, iw, ih);
                        galriTra.Controls.CGraphic.DrawResourceImage(e.Graphics, img, dr);
                    }
                    e.Handled = true;
                }
                #endregion

                #region Продолжительность

                else if (e.Column == this.colLength)
                {
                    // The value is taken as seconds. For 125 this draws 02:05 and then (125) in
                    // grey.
                    int seconds = Convert.ToInt32(e.CellValue);

                    string s = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);

                    e.Graphics.DrawString(s, e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), e.Bounds.X + 2, e.Bounds.Y + 4);

                    // Measuring with a trailing space leaves a gap between the two parts.
                    SizeF size = e.Graphics.MeasureString(s + " ", e.Appearance.Font);

                    string s2 = string.Format("({0})", seconds);

                    e.Graphics.DrawString(s2, e.Appearance.Font, e.Cache.GetSolidBrush(Color.DimGray), e.Bounds.X + (int)size.Width + 2, e.Bounds.Y + 4);

                    e.Handled = true;
                }
                #endregion

                #region Выравнивание задач

                else if (e.Column == this.colTask)
                {
                    // The text is shortened to the cell width first. For "3. Sales" the part "3. "
                    // is drawn in the foreground colour and "Sales" in grey after it.
                    string str = galriTra.TextFunctions.GetTextInWidth(e.Graphics, e.CellValue as string, e.Appearance.Font, e.Bounds.Width - 4);

                    // Only a separator found after position 0 splits the text; otherwise the whole
                    // text is drawn in one colour.
                    int n = str.IndexOf(". ");

                    string strNum = str;
                    if (n > 0)
                    {
                        strNum = str.Substring(0, n) + ". ";
                        str = str.Remove(0, n + 2);
                    }

                    if (n > 0)
                    {
                        SizeF size = e.Graphics.MeasureString(strNum, e.Appearance.Font);

                        e.Graphics.DrawString(strNum, e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), e.Bounds.X + 2, e.Bounds.Y + 4);
                        e.Graphics.DrawString(str, e.Appearance.Font, e.Cache.GetSolidBrush(Color.DimGray), e.Bounds.X + (int)size.Width + 2, e.Bounds.Y + 4);
                    }
                    else
                    {
                        e.Graphics.DrawString(strNum, e.Appearance.Font, e.Cache.GetSolidBrush(e.Appearance.ForeColor), e.Bounds.X + 2, e.Bounds.Y + 4);
                    }

                    e.Handled = true;
                }
                #endregion


            }

            catch (Exception ex)
            {
                // Drawing errors are logged so one bad cell does not break painting of the rest.
                galriTra.ClientStatic.Log(ex);
            }

            #endregion
        }
        #endregion
        #endregion
    }
}
