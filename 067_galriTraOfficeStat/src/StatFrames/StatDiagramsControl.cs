/*
 * Shows call statistics for a filter as a histogram or a pie diagram, chosen by the view mode in
 * the top panel. ApplyFilter stores the filter, then either calls RefreshData directly or starts
 * one background query through shared state in ClientStatic, guarded by a lock and tagged with an
 * owner id. Either way, RefreshData turns the fetched rows into chart items and a caption. Load
 * must fill both combo boxes with StatViewMode and StatViewValue objects first, because every
 * later step casts their SelectedItem to those types. Double-clicking a chart item narrows a copy
 * of the filter and raises DiagramDblClick, and the context menu saves the visible chart as a
 * JPEG.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Office.Stat.StatFrames
{
    /// <summary>
    /// Implements IStatControl, so the host drives it through ApplyFilter, ApplyFilterIfEmpty and
    /// CancelRefresh and listens to the three events below.
    /// </summary>
    public class StatDiagramsControl : UserControl, IStatControl
    {
        #region Designer generated

        private Panel pnlTop;
        private Panel pnlClient;
        private Panel pnlLeft;
        private Panel pnlRight;
        /// <summary>
        /// The histogram; RefreshData uses it for the first three view modes.
        /// </summary>
        private lanvariaHistogramm ahgInfo;
        /// <summary>
        /// The pie diagram; RefreshData uses it for view modes from the fourth on.
        /// </summary>
        private lanvariaCircleDiagramm acdInfo;
        /// <summary>
        /// View mode picker; its selected index decides which chart is used and how axis labels are
        /// built.
        /// </summary>
        private lanvariaComboBox2 cbxView;
        /// <summary>
        /// Value picker; its ViewValue decides whether values are divided by 60 before display.
        /// </summary>
        private lanvariaComboBox2 cbxShowing;
        private System.ComponentModel.Container components = null;
        private lanvariaButton btnShow;
        private ContextMenu contextMenu1;
        private MenuItem mniExport;
        private lanvariaLabel lblFilter2;
        private lanvariaLabel lblFilter1;

        #region Component Designer generated code

        /// <summary>
        /// Frees the designer component container only when called from Dispose(true), then lets
        /// the base class release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlVert2 = new System.Windows.Forms.Panel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.cbxView = new galriTra.Controls.lanvariaComboBox2();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxShowing = new galriTra.Controls.lanvariaComboBox2();
            this.pnlVert1 = new System.Windows.Forms.Panel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mniExport = new System.Windows.Forms.MenuItem();
            this.acdInfo = new galriTra.Controls.lanvariaCircleDiagramm();
            this.ahgInfo = new galriTra.Controls.lanvariaHistogramm();
            this.pnlTop.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).BeginInit();
            this.pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxShowing.Properties)).BeginInit();
            this.pnlClient.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(247)), ((System.Byte)(236)));
            this.pnlTop.Controls.Add(this.pnlRight);
            this.pnlTop.Controls.Add(this.pnlLeft);
            this.pnlTop.Controls.Add(this.btnShow);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(640, 36);
            this.pnlTop.TabIndex = 0;
            this.pnlTop.Resize += new System.EventHandler(this.pnlTop_Resize);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.cbxView);
            this.pnlRight.Controls.Add(this.lblFilter2);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 36);
            this.pnlRight.TabIndex = 1;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 24);
            this.pnlVert2.TabIndex = 4;
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter2.Location = new System.Drawing.Point(8, 11);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(34, 16);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Вид:";
            // 
            // cbxView
            // 
            this.cbxView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxView.EditValue = "";
            this.cbxView.HighLightColor = System.Drawing.Color.Empty;
            this.cbxView.Location = new System.Drawing.Point(124, 8);
            this.cbxView.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxView.Name = "cbxView";
            this.cbxView.Properties.AllowFocused = false;
            this.cbxView.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxView.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxView.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxView.Properties.Appearance.Options.UseFont = true;
            this.cbxView.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.cbxView.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxView.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxView.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxView.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxView.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxView.Properties.AutoHeight = false;
            this.cbxView.Properties.DropDownRows = 20;
            this.cbxView.Properties.Items.AddRange(new object[] {
            "#По дням",
            "#По часам",
            "#По номерам",
            "#По сотрудникам"});
            this.cbxView.Properties.ShowPopupShadow = false;
            this.cbxView.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxView.Size = new System.Drawing.Size(108, 19);
            this.cbxView.TabIndex = 4;
            this.cbxView.UseLeftDots = false;
            this.cbxView.SelectedIndexChanged += new System.EventHandler(this.cbxView_SelectedIndexChanged);
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.cbxShowing);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 36);
            this.pnlLeft.TabIndex = 0;
            // 
            // cbxShowing
            // 
            this.cbxShowing.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxShowing.EditValue = "#Общее число звонков";
            this.cbxShowing.HighLightColor = System.Drawing.Color.Empty;
            this.cbxShowing.Location = new System.Drawing.Point(124, 8);
            this.cbxShowing.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxShowing.Name = "cbxShowing";
            this.cbxShowing.Properties.AllowFocused = false;
            this.cbxShowing.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxShowing.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxShowing.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxShowing.Properties.Appearance.Options.UseFont = true;
            this.cbxShowing.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.cbxShowing.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxShowing.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxShowing.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxShowing.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbxShowing.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxShowing.Properties.AutoHeight = false;
            this.cbxShowing.Properties.DropDownRows = 10;
            this.cbxShowing.Properties.Items.AddRange(new object[] {
            "#Общее число звонков",
            "#Число обслуженных вызовов",
            "#Число пропущенных вызовов",
            "#Число переведенных вызовов",
            "#Запрос помощи супервизора",
            "#Время на перерывы",
            "#Время поствызывной обработки",
            "#Общая продолжительность",
            "#Средняя продолжительность",
            "#Степень загрузки"});
            this.cbxShowing.Properties.ShowPopupShadow = false;
            this.cbxShowing.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.HideTextEditor;
            this.cbxShowing.Size = new System.Drawing.Size(108, 19);
            this.cbxShowing.TabIndex = 5;
            this.cbxShowing.UseLeftDots = false;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 24);
            this.pnlVert1.TabIndex = 3;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(76, 16);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Показатель:";
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.LightGreen;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(512, 6);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 0;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlClient
            // 
            this.pnlClient.BackColor = System.Drawing.Color.White;
            this.pnlClient.ContextMenu = this.contextMenu1;
            this.pnlClient.Controls.Add(this.acdInfo);
            this.pnlClient.Controls.Add(this.ahgInfo);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 36);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(640, 364);
            this.pnlClient.TabIndex = 1;
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mniExport});
            // 
            // mniExport
            // 
            this.mniExport.Index = 0;
            this.mniExport.Text = "#Экспортировать";
            this.mniExport.Click += new System.EventHandler(this.mniExport_Click);
            // 
            // acdInfo
            // 
            this.acdInfo.BackColor = System.Drawing.Color.White;
            this.acdInfo.CaptionText = "";
            this.acdInfo.ColorBorder = System.Drawing.Color.White;
            this.acdInfo.ColorBoxBorder = System.Drawing.Color.DimGray;
            this.acdInfo.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.acdInfo.ColorText = System.Drawing.Color.Gray;
            this.acdInfo.DiscWidthCoef = 0.06F;
            this.acdInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.FontText = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.acdInfo.Location = new System.Drawing.Point(376, 56);
            this.acdInfo.Name = "acdInfo";
            this.acdInfo.RadiusCoef = 0.7F;
            this.acdInfo.ShowCaption = true;
            this.acdInfo.ShowLegend = true;
            this.acdInfo.ShowSignatures = true;
            this.acdInfo.Size = new System.Drawing.Size(200, 176);
            this.acdInfo.StartAngle = 20F;
            this.acdInfo.TabIndex = 1;
            this.acdInfo.Visible = false;
            this.acdInfo.Z_Angle = 65F;
            this.acdInfo.OnItemDblClicked += new galriTra.Controls.ItemSelected_handler(this.acdInfo_OnItemDblClicked);
            // 
            // ahgInfo
            // 
            this.ahgInfo.BackColor = System.Drawing.Color.White;
            this.ahgInfo.BottomOffset = 30F;
            this.ahgInfo.CaptionText = "";
            this.ahgInfo.ColorBorder = System.Drawing.Color.White;
            this.ahgInfo.ColorBoxBorder = System.Drawing.Color.DimGray;
            this.ahgInfo.ColorCoordinatesLine = System.Drawing.Color.Green;
            this.ahgInfo.ColorGrid = System.Drawing.Color.LightGray;
            this.ahgInfo.ColorMain = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.ahgInfo.ColorMain2 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.ahgInfo.ColorMain3 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.ahgInfo.ColorMain4 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.ahgInfo.ColorMain5 = System.Drawing.Color.FromArgb(((System.Byte)(175)), ((System.Byte)(206)), ((System.Byte)(143)));
            this.ahgInfo.ColorText = System.Drawing.Color.Gray;
            this.ahgInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontCoord = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontText = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ahgInfo.JoinedScale = true;
            this.ahgInfo.LeftRightFieldCoef = 2F;
            this.ahgInfo.LighterPercent = 20;
            this.ahgInfo.Location = new System.Drawing.Point(40, 56);
            this.ahgInfo.Name = "ahgInfo";
            this.ahgInfo.ShowCaption = true;
            this.ahgInfo.Size = new System.Drawing.Size(224, 176);
            this.ahgInfo.TabIndex = 0;
            this.ahgInfo.Type = galriTra.Controls.EHistogrammType.NormalJoinArea;
            this.ahgInfo.Visible = false;
            this.ahgInfo.WidthEmptyToBoxCoef = 1.3F;
            this.ahgInfo.OnItemDblClicked += new galriTra.Controls.ItemSelectedHistogramm_handler(this.ahgInfo_OnItemDblClicked);
            // 
            // StatDiagramsControl
            // 
            this.Controls.Add(this.pnlClient);
            this.Controls.Add(this.pnlTop);
            this.Name = "StatDiagramsControl";
            this.Size = new System.Drawing.Size(640, 400);
            this.VisibleChanged += new System.EventHandler(this.StatDiagramsControl_VisibleChanged);
            this.Load += new System.EventHandler(this.StatDiagramsControl_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxView.Properties)).EndInit();
            this.pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxShowing.Properties)).EndInit();
            this.pnlClient.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        #endregion

        #endregion Designer generated

        #region Events

        /// <summary>
        /// Raised with a copy of the current filter narrowed to the double-clicked item; the
        /// original filter is left unchanged.
        /// </summary>
        public event FilterDetailEventHandler DiagramDblClick;
        /// <summary>
        /// Forwarded from the show button with the button as sender; this control does not refresh
        /// on its own when it is clicked.
        /// </summary>
        public event EventHandler ShowDiagram;
        /// <summary>
        /// Raised with cbxView as sender when the view mode changes and whenever the control
        /// becomes visible.
        /// </summary>
        public event EventHandler ChangeViewMode;

        #endregion Events

        #region LOCALIZATION PART (Начало)

        /// <summary>
        /// Установка языка
        /// </summary>
        void SetLanguage()
        {
            // Панель верхняя
            lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.view", "Вид:");
            // Each Lang.Get call takes a key and a fallback text, so a missing translation still
            // yields a readable label.
            lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.indicator", "Показатель:");
            btnShow.Text = lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");

            // Экспорт
            mniExport.Text = lanvaria.Objects.Lang.Get("cli.modules.office.stat.commands.export", "Экспортировать");

            //cbxView 
            cbxView.Properties.Items.Clear();
            // These plain strings are replaced by StatViewMode objects in Load; if this runs after
            // Load, the casts of SelectedItem elsewhere would fail.
            cbxView.Properties.Items.AddRange(new object[] { 
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.bydays","По дням"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.byhours","По часам"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.bynumbers","По номерам"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dmode.byusers","По сотрудникам")
            });


            //cbxShowing
            cbxShowing.EditValue = lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.totalcallcount", "Общее число звонков");
            // The edit value is set before the list is cleared, so the box shows the default text
            // even though the item list is rebuilt.
            cbxShowing.Properties.Items.Clear();
            cbxShowing.Properties.Items.AddRange(new object[] { 
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.totalcallcount", "Общее число звонков"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.handledcallcount", "Число обслуженных вызовов"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.missedcallcount", "Число пропущенных вызовов"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.flashedcallcount", "Число переведенных вызовов"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.spvhelpcount", "Запрос помощи супервизора"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.lunchtime", "Время на перерывы"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.posttime", "Время поствызывной обработки"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.commonlength", "Общая продолжительность"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.averagelength", "Средняя продолжительность"),
              lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.dvalue.loadlevel", "Степень загрузки")
            });
        }

        #endregion LOCALIZATION PART (Конец)


        /// <summary>
        /// The filter used by the next query and as the base for double-click narrowing;
        /// RefreshData reads its dates to build the caption.
        /// </summary>
        private StatFilter m_Filter;
        #region IStatControl Members

        /// <summary>
        /// Setting this only stores the filter; nothing is redrawn until ApplyFilter or RefreshData
        /// runs.
        /// </summary>
        public StatFilter Filter { get { return m_Filter; } set { m_Filter = value; } }

        private Panel pnlVert2;
        private Panel pnlVert1;

        private EColorGroup m_ColorGroup;

        /** Указывает, нужно ли запускать запрос статистики в фоновом режиме */
        private bool m_ApplyAsync = false;

        /** Указывает Id окна (контрола), которое использует данный контрол.
         * Это гарантия того, что запущенный запрос принадлежит данному контролу */
        private Guid m_QueryOwnerId;

        /// <summary>
        /// Применить указанный фильтр статистики
        ///   но только в том случае если данные еще не были отображены
        /// </summary>
        /// <param name="filter">указанный фильтр</param>
        public void ApplyFilterIfEmpty(StatFilter filter)
        {
            // m_ShownData becomes true on the first RefreshData, even if that fetch failed, so
            // later calls here do nothing.
            if (!this.m_ShownData)
            {
                this.ApplyFilter(filter);
            }
        }
        /// <summary>
        /// Применить указанный фильтр статистики
        /// </summary>
        /// <param name="filter">указанный фильтр</param>
        public void ApplyFilter(StatFilter filter)
        {
            // The asynchronous branch starts a worker thread; otherwise the filter is applied on
            // the calling thread.
            if (this.m_ApplyAsync)
            {
                string notification;
                // The lock makes the check of the shared thread and the start of a new one a
                // single step, because only one background statistics query exists for all
                // controls at a time.
                lock (ClientStatic.StatDbAsync_LockObject)
                {
                    if (ClientStatic.StatDbAsync_Thread != null)
                    {
                        // Дополнительный запрос данных при выполнении предыдущего
                        string warning = "";
                        // The same owner asking again only gets a warning; the running query is
                        // neither restarted nor aborted.
                        if (ClientStatic.StatDbAsync_QueryOwner == this.m_QueryOwnerId)
                        {
                            // Вывод предупреждения, никаких ответов не требуется
                            notification = "Расчет уже запущен. Дождитесь завершения или остановите операцию.";
                            warning = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notify.queryalreadyrunning", notification);
                            // The previous notification is hidden by its stored id before a new
                            // one is shown, so only one stays on screen.
                            ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                            ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(warning);
                            return;
                        }
                        notification = "Расчет уже запущен в фоновом режиме. Прервать?";
                        notification = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notify.queryabortrequest", notification);
                        // Another control's query is running, so the user must confirm an abort;
                        // any answer other than Yes leaves that query running and returns.
                        if (lanvariaMB.ShowQuestion(notification) != DialogResult.Yes)
                        {
                            ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                            ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowWarning(warning);
                            return; // Отмена
                        }
                        // Процесс прерван
                        ClientStatic.StatDbAsync_AbortThread();
                    }

                    {
                        // Собственно сохранение

                        this.m_Filter = filter;

                        MakeDisableControl();

                        // Reset before the start so that the Set done as the thread's first step
                        // belongs to this run.
                        ClientStatic.StatDbAsync_ThreadStartEvent.Reset();
                        ClientStatic.StatDbAsync_Thread = new Thread(RefreshThreadFunc);
                        // A background thread does not keep the process alive if the application
                        // exits during a query.
                        ClientStatic.StatDbAsync_Thread.IsBackground = true;
                        ClientStatic.StatDbAsync_Thread.Start();
                        // Records which control owns the running query; the owner check above
                        // compares this value with m_QueryOwnerId.
                        ClientStatic.StatDbAsync_QueryOwner = this.m_QueryOwnerId;

                        notification = "Производится выборка данных";
                        notification = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notify.querystarted", notification);

                        ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                        ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(notification);
                    }
                }
            }
            else
            {
                // Synchronous path: a null argument makes RefreshData fetch the data itself.
                this.m_Filter = filter;
                this.RefreshData(null);
            }
        }

        /// <summary>
        /// Прервать выполнение запроса и освободить интерфейс
        /// </summary>
        /// <returns>true - если выполнение прервано</returns>
        public bool CancelRefresh()
        {
            // Only the asynchronous mode has a thread to abort, so in the other mode this always
            // returns false.
            if (this.m_ApplyAsync)
            {
                // The UI is re-enabled and the abort notice shown only when the shared abort
                // helper reports success.
                if (ClientStatic.StatDbAsync_AbortThread())
                {
                    // BeginInvoke queues the re-enable on the control's UI thread instead of
                    // running it here.
                    this.BeginInvoke((MethodInvoker)UndoDisableControl);

                    string exitnotify = "Выборка данных прервана";
                    exitnotify = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notify.queryaborted", exitnotify);

                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(exitnotify);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Worker body: fetches the data, hands it to RefreshData on the UI thread and updates the
        /// notification.
        /// </summary>
        public void RefreshThreadFunc()
        {
            try
            {
                try
                {
                    // Поток запущен, можно ставить событие старта
                    ClientStatic.StatDbAsync_ThreadStartEvent.Set();

                    // The view mode and value are read from the combo boxes' selected StatViewMode
                    // and StatViewValue objects.
                    ArrayList newdata = ClientStatic.CP.OfficeStat_GetData(this.m_Filter, ((StatViewMode)this.cbxView.SelectedItem).ViewMode, ((StatViewValue)this.cbxShowing.SelectedItem).ViewValue);
                    // The rows are passed as an argument, so RefreshData skips its own fetch and
                    // works on the UI thread.
                    this.BeginInvoke(new RefreshDataInvokerAL(this.RefreshData), new object[] { newdata });
                    string notification = "Выборка данных завершена";
                    notification = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notify.queryfinished", notification);

                    ClientStatic.Notify.Hide(ClientStatic.StatDbAsync_NotifyId);
                    ClientStatic.StatDbAsync_NotifyId = ClientStatic.Notify.ShowInfo(notification);
                }
                catch (ThreadAbortException) { }
                catch (Exception excThr) { ClientStatic.Log(excThr); }
                finally
                {
                    // The finally block clears the shared thread reference and queues the UI
                    // re-enable after success, failure or abort, so a new query can start.
                    ClientStatic.StatDbAsync_Thread = null;
                    this.BeginInvoke((MethodInvoker)UndoDisableControl);
                }
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }
        }

        private void MakeDisableControl()
        {
        }

        private void UndoDisableControl()
        {
        }

        /// <summary>
        /// Set by RefreshData and read by ApplyFilterIfEmpty.
        /// </summary>
        private bool m_ShownData = false;
        #endregion IStatControl Members


        /// <summary>
        /// Вызывает проверку на состояние после загрузки данных
        /// </summary>
        /// <param name="newdata">Загруженные данные</param>
        private void RefreshData(ArrayList newdata)
        {
            // Indexes 0 to 2 (days, hours and the third mode) use the histogram; higher indexes
            // use the pie diagram, and the unused chart is hidden.
            if (this.cbxView.SelectedIndex < 3)
            {
                this.ahgInfo.Dock = DockStyle.Fill;
                this.ahgInfo.Show();
                this.acdInfo.Hide();
            }
            else
            {
                this.acdInfo.Dock = DockStyle.Fill;
                this.acdInfo.Show();
                this.ahgInfo.Hide();
            }

            // Set before the fetch, so a failed fetch still counts as data shown.
            this.m_ShownData = true;

            ArrayList data = null;
            try
            {
                // A null argument means the synchronous path, so the data is fetched here; a fetch
                // exception is logged and leaves data null, which clears the chart.
                if (newdata == null)
                    data = ClientStatic.CP.OfficeStat_GetData(this.m_Filter, ((StatViewMode)this.cbxView.SelectedItem).ViewMode, ((StatViewValue)this.cbxShowing.SelectedItem).ViewValue);
                else
                    data = newdata;
            }
            catch (Exception exc)
            {
                ClientStatic.Log(exc);
            }

            string axis = "";
            float val = 0;
            string cap = "";

            // Only the date parts are compared; for the same day the caption shows one date,
            // otherwise a "from - to" range.
            if ((this.m_Filter.StartDate.Date.Equals(this.m_Filter.StopDate.Date)) == true)
            {
                string fCap = lanvaria.Objects.Lang.Get("cli.modules.office.stat.ondate", "за {0}");
                // Caption is the value text, the view text in lower case and the date phrase,
                // joined by single spaces.
                cap = this.cbxShowing.Text + " " + this.cbxView.Text.ToLower() + " " + string.Format(fCap, this.m_Filter.StartDate.ToShortDateString());
            }
            else
            {
                string fCap2 = lanvaria.Objects.Lang.Get("cli.modules.office.stat.onperiod", "с {0} по {1}");

                cap = this.cbxShowing.Text + " " + this.cbxView.Text.ToLower() + " " + string.Format(fCap2, this.m_Filter.StartDate.ToShortDateString(), this.m_Filter.StopDate.ToShortDateString());
            }

            if (this.cbxView.SelectedIndex < 3)  // Гистограмма
            {
                // Items are cleared first so a failed or empty fetch leaves an empty chart rather
                // than old data.
                this.ahgInfo.Items.Clear();
                if (data != null)
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        CDateTimeGuidStringIntFloat s = (CDateTimeGuidStringIntFloat)data[i];
                        // For the third view mode, IntParam is taken as a weekday number 0 to 6
                        // and the list is padded with zero rows for missing numbers.
                        if (this.cbxView.SelectedIndex == 2)
                        {

                            // A row whose number is ahead of its index means a gap, so a zero row
                            // with number i is inserted before it and labelled instead. Example:
                            // numbers [0, 2]; at i = 1, 2 > 1, so a zero row numbered 1 is
                            // inserted and the 2 moves to index 2.
                            if (s.IntParam > i)
                            {
                                s = new CDateTimeGuidStringIntFloat(DateTime.MinValue, Guid.Empty, "", i, 0);
                                // Inserting into the list being looped over is deliberate: Count
                                // grows, so the shifted row is reached on the next pass.
                                data.Insert(i, s);
                            }
                            else
                                if ((i < 6) && (i == data.Count - 1))
                                data.Add(new CDateTimeGuidStringIntFloat(DateTime.MinValue, Guid.Empty, "", i + 1, 0));

                            // Numbers outside 0 to 6 match no case and keep the previous row's
                            // label.
                            switch (s.IntParam)
                            {
                                case 0: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.mon", "Понедельник"); break;
                                case 1: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.tue", "Вторник"); break;
                                case 2: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.wed", "Среда"); break;
                                case 3: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.thu", "Четверг"); break;
                                case 4: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.fri", "Пятница"); break;
                                case 5: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.sat", "Суббота"); break;
                                case 6: axis = lanvaria.Objects.Lang.Get("cli.enums.dayofweekh.sun", "Воскресенье"); break;
                            }


                        }
                        else
                        {
                            // Day mode labels bars with the date as dd.MM.yy; the histogram
                            // double-click handler parses labels with that same pattern.
                            if (((StatViewMode)this.cbxView.SelectedItem).ViewMode == EStatisticsViewMode.Bydays)
                            {
                                axis = (s.DateTimeParam).ToString("dd.MM.yy");
                            }
                            else
                            {
                                // The other histogram modes use the row's string as the label, and
                                // the hour double-click handler parses it as HH:mm.
                                axis = s.StringParam;
                            }
                        }
                        val = s.FloatParam;

                        string log_Additional = s.Object == null ? "" : s.Object.ToString();

                        // For the average and total length values the number is divided by 60; for
                        // example 150 becomes 2.5.
                        if (((StatViewValue)this.cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.Avglen || ((StatViewValue)this.cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.Sumlen)
                        {
                            val = val / 60;
                        }
                        // With no attached object, the hint text is the value rounded to two
                        // decimals; for example 1.23456 gives round(123.456) = 123, so 1.23.
                        if (log_Additional == "" || log_Additional == null)
                            log_Additional = (Math.Round(val * 100) / 100).ToString();
                        // The value after division is what the bar shows and what the double-click
                        // handler compares with zero.
                        this.ahgInfo.Items.Add(new lanvariaHistogrammItem(axis, val, log_Additional));
                    }
                }

                this.ahgInfo.CaptionText = cap;
                this.ahgInfo.Show();
                // Items are added first, then the caption and visibility are set, and
                // RefreshControl redraws once at the end.
                this.ahgInfo.RefreshControl();
            }
            else // Диаграмма
            {
                this.acdInfo.Items.Clear();
                if (data != null)
                {
                    for (int k = 0; k < data.Count; k++)
                    {
                        CDateTimeGuidStringIntFloat s = (CDateTimeGuidStringIntFloat)data[k];

                        val = s.FloatParam;

                        string log_Additional = s.Object == null ? "" : s.Object.ToString();

                        if (((StatViewValue)this.cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.Avglen || ((StatViewValue)this.cbxShowing.SelectedItem).ViewValue == EStatisticsViewValue.Sumlen)
                        {
                            val = val / 60;
                        }
                        if (log_Additional == "" || log_Additional == null)
                            log_Additional = (Math.Round(val * 100) / 100).ToString();
                        // Pie items get a guid-and-string caption; the double-click handler reads
                        // its Name for the inner phone or passes it whole as the operator.
                        this.acdInfo.Items.Add(new lanvariaCircleDiagrammItem(new CGuidString(s.GuidParam, s.StringParam), val, log_Additional));
                    }
                }

                this.acdInfo.CaptionText = cap;
                this.acdInfo.Show();
                // Same caption and redraw order as the histogram branch.
                this.acdInfo.RefreshControl();
            }
        }

        /// <summary>
        /// Keeps the button at the right edge and splits the remaining width equally between the
        /// two filter panels.
        /// </summary>
        private void pnlTop_Resize(object sender, EventArgs e)
        {
            this.pnlTop.SuspendLayout();
            {
                int margin = 10;
                this.btnShow.Width = 96;
                // With a 640-pixel panel the button is placed at 640 - 96 - 10 = 534.
                this.btnShow.Left = this.pnlTop.Width - this.btnShow.Width - margin;

                // Each filter panel gets (640 - 96 - 20 + 2) / 2 = 263 pixels for a 640-pixel
                // panel; integer division drops any half pixel.
                int width = (this.pnlTop.Size.Width - this.btnShow.Width - margin * 2 + 2) / 2;
                try
                {
                    this.pnlLeft.Width = width;
                    this.pnlRight.Width = width;
                }
                finally
                {
                    // ResumeLayout runs in finally, so layout is resumed even if setting a width
                    // throws.
                    this.pnlTop.ResumeLayout();
                }
            }
        }

        private void cbxView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only notifies listeners; the chart is not redrawn until the filter is applied again.
            if (this.ChangeViewMode != null)
                this.ChangeViewMode(this.cbxView, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the designer's strings with view-mode and view-value objects, whose types the
        /// rest of the code casts SelectedItem to.
        /// </summary>
        private void StatDiagramsControl_Load(object sender, EventArgs e)
        {
            // BeginUpdate and EndUpdate group the clear and the adds into one list update.
            this.cbxView.Properties.Items.BeginUpdate();
            this.cbxView.Properties.Items.Clear();
            try
            {
                // The order of these adds defines the indexes: 0 to 2 go to the histogram, 3 to 5
                // to the pie diagram, and index 2 gets the weekday padding.
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Bydays));
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Byhours));
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Bydtmfs));
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Byinnerophone));
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Byoperators));
                this.cbxView.Properties.Items.Add(new StatViewMode(EStatisticsViewMode.Bydepartments));
            }
            finally
            {
                this.cbxView.Properties.Items.EndUpdate();
            }
            this.cbxShowing.Properties.Items.BeginUpdate();
            try
            {
                // Only four values are offered here, in this order, while the designer list had
                // ten strings.
                this.cbxShowing.Properties.Items.Clear();
                this.cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.Callcount));
                this.cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.Avglen));
                this.cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.Sumlen));
                this.cbxShowing.Properties.Items.Add(new StatViewValue(EStatisticsViewValue.Tbreak));
            }
            finally
            {
                this.cbxShowing.Properties.Items.EndUpdate();
                // Selecting index 0 in both boxes in finally ensures the casts of SelectedItem
                // always have an item to work with after Load.
                this.cbxShowing.SelectedIndex = 0;
                this.cbxView.SelectedIndex = 0;
            }
        }

        private void btnShow_Click(object sender, EventArgs e)
        {
            if (this.ShowDiagram != null)
                this.ShowDiagram(sender, e);
        }

        private void StatDiagramsControl_VisibleChanged(object sender, EventArgs e)
        {
            // Each time the control is shown, listeners are told the current view mode so they can
            // sync with it.
            if (Visible == true)
            {
                if (this.ChangeViewMode != null)
                    this.ChangeViewMode(this.cbxView, EventArgs.Empty);
            }
        }

        private void acdInfo_OnItemDblClicked(lanvariaCircleDiagrammItem ACDI, int index)
        {
            // Zero-value items are ignored, so no narrowed filter is raised for empty slices.
            if (ACDI.Value == 0)
                return;
            // A copy is narrowed so the control's own filter keeps the full query.
            StatFilter bool_filter = this.m_Filter.Copy();
            bool _searched = false;
            EStatisticsViewMode _mode = (this.cbxView.SelectedItem as StatViewMode).ViewMode;
            // Only the inner-phone and operator modes narrow the filter; other pie modes raise
            // nothing.
            if (_mode == EStatisticsViewMode.Byinnerophone)
            {
                bool_filter.Inner = ACDI.Caption.Name;
                _searched = true;
            }
            else
                if (_mode == EStatisticsViewMode.Byoperators)
                {
                    bool_filter.Operator = ACDI.Caption;
                    _searched = true;
                }

            if (_searched == true)
                if (this.DiagramDblClick != null)
                    this.DiagramDblClick(bool_filter);
        }

        private void ahgInfo_OnItemDblClicked(lanvariaHistogrammItem hi, int index)
        {
            // Zero-value bars are ignored as in the pie handler.
            if (hi.Value == 0)
                return;
            StatFilter bool_filter = this.m_Filter.Copy();
            bool _searched = false;
            EStatisticsViewMode _mode = (this.cbxView.SelectedItem as StatViewMode).ViewMode;
            if (_mode == EStatisticsViewMode.Bydays)
            {
                // The bar label is parsed back with the same dd.MM.yy pattern used to build it; a
                // label in another format makes ParseExact throw.
                bool_filter.StartDate = DateTime.ParseExact(hi.Caption.Name, "dd.MM.yy", null);
                // Adding 23.99999 hours ends the range about 0.036 seconds before the next
                // midnight.
                bool_filter.StopDate = bool_filter.StartDate.AddHours(23.99999);
                _searched = true;
            }
            else
                if (_mode == EStatisticsViewMode.Byhours)
                {
                    // Hour labels are parsed as HH:mm into the filter's start time.
                    bool_filter.StartTime = DateTime.ParseExact(hi.Caption.Name, "HH:mm", null);
                    // Adding 59.9983 minutes ends the range 0.1 seconds before the next hour.
                    bool_filter.StopTime = bool_filter.StartTime.AddMinutes(59.998333333333335);
                    _searched = true;
                }


            // The days and hours cases set the flag; other histogram modes raise no event.
            if (_searched == true)
                if (this.DiagramDblClick != null)
                    this.DiagramDblClick(bool_filter);

        }

        private void mniExport_Click(object sender, EventArgs e)
        {
            Image img;
            // Exports whichever chart is visible; if the histogram is hidden, the pie diagram is
            // used.
            if (this.ahgInfo.Visible == true)
            {
                // An empty chart exits before the dialog is shown.
                if (this.ahgInfo.Items.Count == 0)
                    return;
                img = this.ahgInfo.Image;
            }
            else
            {
                if (this.acdInfo.Items.Count == 0)
                    return;
                img = this.acdInfo.Image;
            }
            System.Windows.Forms.SaveFileDialog save = new SaveFileDialog();
            save.Title = lanvaria.Objects.Lang.Get("cli.buttons.saveas", "Сохранить как");
            string fileImgType = "JPEG";
            string ext = ".jpg";
            // Builds the single filter "JPEG (*.jpg)|*.jpg".
            save.Filter = fileImgType + " (*" + ext + ")|*" + ext;
            save.FilterIndex = 1;
            save.RestoreDirectory = false;
            save.CheckFileExists = false;
            save.CheckPathExists = true;
            // Substring(1, 3) of ".jpg" gives "jpg", the extension without its dot.
            save.DefaultExt = ext.Substring(1, 3);

            if (save.ShowDialog() == DialogResult.OK)
            {
                // The image is written as JPEG whatever name the user typed.
                img.Save(save.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            // The dialog is disposed after use whether or not the user saved.
            save.Dispose();
            save = null;
        }
    }
}
