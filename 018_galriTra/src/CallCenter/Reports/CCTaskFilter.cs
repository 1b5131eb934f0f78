/*
 * A report screen with a filter strip on top (task, number, operator, date and time) and one of
 * two report views below, a task journal or task statistics, both hosted in the same fill panel.
 * SetFrame copies the current filter controls into one CTaskStatData, creates the requested view
 * on first use and swaps it in as m_ActiveControl. The Show button refreshes the filter object and
 * hands it to the active view through ICCTaskFilter. Key, mouse-wheel, show and hide calls from
 * the main form are forwarded to whichever view is active. Double-clicking a statistics diagram
 * opens the journal with that detail, and the journal's cancel event returns to statistics.
 */
namespace galriTra.CallCenter.Reports {
    using System.ComponentModel;
    using lanvaria;
    using lanvaria.Objects;
    using lanvaria.Service.TaskManagerSpace;
    using galriTra.Controls;
    using static galriTra.Controls.CProperties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public class CCTaskFilter : UserControl, IClientKeyDown, IClientControl, IoktellMouseWheel {
        private lanvariaButton btnShow;
        private Panel pnlRight;
        private Panel pnlLeft;
        private lanvariaComboBox2 cbxOperator;
        private lanvariaComboBox2 cbxNumber;
        private Container components;
        private Panel pnl;
        private CCTaskJournal taskJournal;
        private CCTaskStat taskStat;
        /// <summary>
        /// The view currently placed in pnl, either taskJournal or taskStat or null; every
        /// forwarded call and ApplyFilter go to it.
        /// </summary>
        private UserControl m_ActiveControl;
        /// <summary>
        /// Filled from the filter controls in SetFrame and btnShow_Click and passed to both views
        /// as their TaskStatFilter.
        /// </summary>
        private CTaskStatData m_Filter = new CTaskStatData();
        /// <summary>
        /// Non-null only during taskStat_DiagramDblClick, so that the journal receives it exactly
        /// once through SetFrame(0, ...).
        /// </summary>
        private CDetailCardData m_CardData;
        private lanvariaTimeComboBox cbxTime;
        private lanvariaCalendarComboBox cbxDate;
        private lanvariaLabel lblTask;
        private lanvariaComboBox2 cbxTasks;
        private Panel pnlFilter;
        private Panel pnlShowHide;
        private Panel pnlTopFilter;
        private lanvariaLabel lblFilter;
        private lanvariaLabel lblFilter4;
        private lanvariaLabel lblFilter3;
        private lanvariaLabel lblFilter2;
        private lanvariaLabel lblFilter1;
        private lanvariaUpDownButton btnShowHide;
        private lanvariaLabel pnlVert2;
        private lanvariaLabel pnlVert1;
        private Guid m_TaskId = Guid.Empty;
        private string m_AbonentNumber = "";
        /// <summary>
        /// Used as an index into the ClientColors arrays to tint the panels, buttons and combo
        /// boxes.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Yellow;
        private string m_LangPref = "cli.modules.cc.reports.";
        /// <summary>
        /// Selected task index recorded when the task list opens; -1 until the first popup.
        /// </summary>
        private int oldSelectedIndex = -1;

        public CCTaskFilter() {
            this.InitializeComponent();
            this.SetLanguage();
            this.cbxDate.DateStart = DateTime.Today;
            // Adding 23.9999 hours gives about 23:59:59.64 today, so the period covers the whole
            // current day.
            this.cbxDate.DateStop = DateTime.Today.AddHours(23.999900817871094);
            this.cbxDate.SetText();
            // Must follow the date setup, because SetFrame copies cbxDate and cbxTime into the
            // filter; frame 1 makes the statistics view the initial view, with no task.
            this.SetFrame(1, Guid.Empty, "");
            this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)this.m_ColorGroup];
            this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)this.m_ColorGroup];
            this.btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.btnShow.UseColorGroup = true;
            this.btnShow.ColorGroup = this.m_ColorGroup;
            this.pnlVert1.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.pnlVert2.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            // Overrides the DimGray set in InitializeComponent for all four filter captions.
            this.lblFilter1.ForeColor = (this.lblFilter2.ForeColor = (this.lblFilter3.ForeColor = (this.lblFilter4.ForeColor = Color.Gray)));
            this.cbxTasks.UseColorGroup = true;
            this.cbxTasks.ColorGroup = this.m_ColorGroup;
            this.cbxDate.UseColorGroup = true;
            this.cbxDate.ColorGroup = this.m_ColorGroup;
            this.cbxTime.UseColorGroup = true;
            this.cbxTime.ColorGroup = this.m_ColorGroup;
            this.cbxNumber.UseColorGroup = true;
            this.cbxNumber.ColorGroup = this.m_ColorGroup;
            this.cbxOperator.UseColorGroup = true;
            this.cbxOperator.ColorGroup = this.m_ColorGroup;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: pnlFilter is docked on top, 123 pixels high, and holds the task
        /// combo, the header row with the collapse button and pnlShowHide, split into pnlLeft
        /// (number, operator) and pnlRight (date, time). pnl fills the rest and later hosts the
        /// views. The "#" captions are replaced by SetLanguage, and the design-time dates by the
        /// constructor.
        /// </summary>
        private void InitializeComponent() {
            this.pnlFilter = new Panel();
            this.cbxTasks = new lanvariaComboBox2();
            this.lblTask = new lanvariaLabel();
            this.pnlShowHide = new Panel();
            this.btnShow = new lanvariaButton();
            this.pnlRight = new Panel();
            this.cbxTime = new lanvariaTimeComboBox();
            this.cbxDate = new lanvariaCalendarComboBox();
            this.pnlVert2 = new lanvariaLabel();
            this.lblFilter4 = new lanvariaLabel();
            this.lblFilter3 = new lanvariaLabel();
            this.pnlLeft = new Panel();
            this.cbxOperator = new lanvariaComboBox2();
            this.cbxNumber = new lanvariaComboBox2();
            this.pnlVert1 = new lanvariaLabel();
            this.lblFilter2 = new lanvariaLabel();
            this.lblFilter1 = new lanvariaLabel();
            this.pnlTopFilter = new Panel();
            this.lblFilter = new lanvariaLabel();
            this.btnShowHide = new lanvariaUpDownButton();
            this.pnl = new Panel();
            this.pnlFilter.SuspendLayout();
            this.cbxTasks.Properties.BeginInit();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.cbxTime.Properties.BeginInit();
            this.cbxDate.Properties.BeginInit();
            this.pnlLeft.SuspendLayout();
            this.cbxOperator.Properties.BeginInit();
            this.cbxNumber.Properties.BeginInit();
            this.pnlTopFilter.SuspendLayout();
            base.SuspendLayout();
            this.pnlFilter.Controls.Add(this.cbxTasks);
            this.pnlFilter.Controls.Add(this.lblTask);
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Dock = DockStyle.Top;
            this.pnlFilter.Location = new Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new Size(640, 0x7b);
            this.pnlFilter.TabIndex = 1;
            this.cbxTasks.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxTasks.EditValue = "";
            this.cbxTasks.HighLightColor = Color.FromArgb(0xdf, 220, 0xb7);
            this.cbxTasks.Location = new Point(0x58, 13);
            this.cbxTasks.MainColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTasks.Name = "cbxTasks";
            this.cbxTasks.Properties.AllowFocused = false;
            this.cbxTasks.Properties.Appearance.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTasks.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxTasks.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxTasks.Properties.Appearance.Options.UseFont = true;
            this.cbxTasks.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxTasks.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTasks.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxTasks.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxTasks.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTasks.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxTasks.Properties.AutoHeight = false;
            this.cbxTasks.Properties.DropDownRows = 20;
            this.cbxTasks.Properties.ShowPopupShadow = false;
            this.cbxTasks.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbxTasks.Size = new Size(0x198, 0x13);
            this.cbxTasks.TabIndex = 3;
            this.cbxTasks.UseLeftDots = false;
            this.cbxTasks.SelectedIndexChanged += new EventHandler(this.cbxTasks_SelectedIndexChanged);
            this.cbxTasks.QueryPopUp += new CancelEventHandler(this.cbxTasks_QueryPopUp);
            this.lblTask.AutoSize = true;
            this.lblTask.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblTask.Location = new Point(0x10, 0x10);
            this.lblTask.Name = "lblTask";
            this.lblTask.Size = new Size(0x34, 0x10);
            this.lblTask.TabIndex = 2;
            this.lblTask.Text = "#Задача:";
            this.pnlShowHide.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlShowHide.BackColor = Color.FromArgb(0xf2, 0xf2, 0xe4);
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Location = new Point(0x10, 0x40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new Size(0x260, 0x3b);
            this.pnlShowHide.TabIndex = 1;
            this.pnlShowHide.Resize += new EventHandler(this.pnlFilter_Resize);
            this.btnShow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnShow.BackColor = Color.FromArgb(0xf1, 0xf1, 220);
            this.btnShow.BackColor2 = Color.White;
            this.btnShow.BackColor3 = Color.White;
            this.btnShow.BackColorPressedBorder = Color.Empty;
            this.btnShow.BackColorPressedBottom = Color.Empty;
            this.btnShow.BackColorPressedTop = Color.Empty;
            this.btnShow.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.btnShow.ColorGroup = EColorGroup.Gray;
            this.btnShow.DialogResult = DialogResult.None;
            this.btnShow.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            this.btnShow.Image = null;
            this.btnShow.Location = new Point(0x1e9, 0x1b);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new Size(110, 0x18);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new EventHandler(this.btnShow_Click);
            this.pnlRight.Controls.Add(this.cbxTime);
            this.pnlRight.Controls.Add(this.cbxDate);
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.lblFilter3);
            this.pnlRight.Controls.Add(this.lblFilter4);
            this.pnlRight.Dock = DockStyle.Left;
            this.pnlRight.Location = new Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new Size(240, 0x3b);
            this.pnlRight.TabIndex = 1;
            this.cbxTime.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxTime.AutoUpdateEditValue = false;
            this.cbxTime.CalendarType = ECalendarType.ctPeriod;
            this.cbxTime.EditValue = "8:00 - 20:00";
            this.cbxTime.HighLightColor = Color.FromArgb(0xdf, 220, 0xb7);
            this.cbxTime.Location = new Point(0x48, 0x20);
            this.cbxTime.MainColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.Properties.AllowFocused = false;
            this.cbxTime.Properties.Appearance.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTime.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxTime.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxTime.Properties.Appearance.Options.UseFont = true;
            this.cbxTime.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxTime.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTime.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxTime.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxTime.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxTime.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxTime.Properties.AutoHeight = false;
            this.cbxTime.Properties.DropDownRows = 20;
            this.cbxTime.Properties.ShowPopupShadow = false;
            this.cbxTime.Size = new Size(160, 0x13);
            this.cbxTime.TabIndex = 5;
            this.cbxTime.TimeStart = new DateTime(0x7d7, 4, 10, 8, 0, 0, 0);
            this.cbxTime.TimeStop = new DateTime(0x7d7, 4, 10, 20, 0, 0, 0);
            this.cbxTime.UseLeftDots = false;
            this.cbxDate.AllowEdit = true;
            this.cbxDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.CalendarType = ECalendarType.ctPeriod;
            this.cbxDate.DateStart = new DateTime(0x7d7, 4, 10, 0, 0, 0, 0);
            this.cbxDate.DateStop = new DateTime(0x7d7, 4, 10, 0x17, 0x3b, 0x3b, 0x3cc);
            this.cbxDate.EditValue = "10.04.2007 - 10.04.2007";
            this.cbxDate.HighLightColor = Color.FromArgb(0xdf, 220, 0xb7);
            this.cbxDate.Location = new Point(0x48, 8);
            this.cbxDate.MainColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxDate.Name = "cbxDate";
            this.cbxDate.Properties.AllowFocused = false;
            this.cbxDate.Properties.Appearance.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxDate.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxDate.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxDate.Properties.Appearance.Options.UseFont = true;
            this.cbxDate.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxDate.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxDate.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxDate.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxDate.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxDate.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxDate.Properties.AutoHeight = false;
            this.cbxDate.Properties.DropDownRows = 20;
            this.cbxDate.Properties.Mask.EditMask = "99.99.0000 - 99.99.0000";
            this.cbxDate.Properties.Mask.MaskType = EMaskType.Simple;
            this.cbxDate.Properties.Mask.PlaceHolder = ' ';
            this.cbxDate.Properties.ShowPopupShadow = false;
            this.cbxDate.Size = new Size(160, 0x13);
            this.cbxDate.TabIndex = 4;
            this.cbxDate.UseLeftDots = false;
            this.pnlVert2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.pnlVert2.BackColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.pnlVert2.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.pnlVert2.Location = new Point(0xee, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new Size(3, 0x30);
            this.pnlVert2.TabIndex = 2;
            this.lblFilter4.AutoSize = true;
            this.lblFilter4.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            this.lblFilter4.ForeColor = Color.DimGray;
            this.lblFilter4.Location = new Point(8, 0x23);
            this.lblFilter4.Name = "lblFilter4";
            this.lblFilter4.Size = new Size(0x30, 0x10);
            this.lblFilter4.TabIndex = 1;
            this.lblFilter4.Text = "#Время:";
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            this.lblFilter3.ForeColor = Color.DimGray;
            this.lblFilter3.Location = new Point(8, 11);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new Size(40, 0x10);
            this.lblFilter3.TabIndex = 0;
            this.lblFilter3.Text = "#Дата:";
            this.pnlLeft.Controls.Add(this.cbxOperator);
            this.pnlLeft.Controls.Add(this.cbxNumber);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.lblFilter2);
            this.pnlLeft.Dock = DockStyle.Left;
            this.pnlLeft.Location = new Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new Size(240, 0x3b);
            this.pnlLeft.TabIndex = 0;
            this.cbxOperator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxOperator.EditValue = "";
            this.cbxOperator.HighLightColor = Color.FromArgb(0xdf, 220, 0xb7);
            this.cbxOperator.Location = new Point(0x48, 0x20);
            this.cbxOperator.MainColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxOperator.Name = "cbxOperator";
            this.cbxOperator.Properties.AllowFocused = false;
            this.cbxOperator.Properties.Appearance.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxOperator.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxOperator.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxOperator.Properties.Appearance.Options.UseFont = true;
            this.cbxOperator.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxOperator.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxOperator.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxOperator.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxOperator.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxOperator.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxOperator.Properties.AutoHeight = false;
            this.cbxOperator.Properties.DropDownRows = 20;
            this.cbxOperator.Properties.ShowPopupShadow = false;
            this.cbxOperator.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbxOperator.Size = new Size(160, 0x13);
            this.cbxOperator.TabIndex = 4;
            this.cbxOperator.UseLeftDots = false;
            this.cbxOperator.QueryPopUp += new CancelEventHandler(this.cbxOperator_QueryPopUp);
            this.cbxNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbxNumber.EditValue = "";
            this.cbxNumber.HighLightColor = Color.FromArgb(0xdf, 220, 0xb7);
            this.cbxNumber.Location = new Point(0x48, 8);
            this.cbxNumber.MainColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxNumber.Name = "cbxNumber";
            this.cbxNumber.Properties.AllowFocused = false;
            this.cbxNumber.Properties.Appearance.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxNumber.Properties.Appearance.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.cbxNumber.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxNumber.Properties.Appearance.Options.UseFont = true;
            this.cbxNumber.Properties.AppearanceDisabled.BackColor = Color.FromArgb(0xeb, 240, 220);
            this.cbxNumber.Properties.AppearanceDisabled.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxNumber.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxNumber.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxNumber.Properties.AppearanceDropDown.BorderColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.cbxNumber.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxNumber.Properties.AutoHeight = false;
            this.cbxNumber.Properties.DropDownRows = 20;
            this.cbxNumber.Properties.ShowPopupShadow = false;
            this.cbxNumber.Size = new Size(160, 0x13);
            this.cbxNumber.TabIndex = 3;
            this.cbxNumber.UseLeftDots = false;
            this.cbxNumber.QueryPopUp += new CancelEventHandler(this.cbxNumber_QueryPopUp);
            this.pnlVert1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.pnlVert1.BackColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.pnlVert1.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.pnlVert1.Location = new Point(0xee, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new Size(2, 0x30);
            this.pnlVert1.TabIndex = 2;
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            this.lblFilter2.ForeColor = Color.DimGray;
            this.lblFilter2.Location = new Point(8, 0x23);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new Size(0x41, 0x10);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Оператор:";
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel, 0xcc);
            this.lblFilter1.ForeColor = Color.DimGray;
            this.lblFilter1.Location = new Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new Size(0x31, 0x10);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Номер:";
            this.pnlTopFilter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlTopFilter.BackColor = Color.FromArgb(0xf2, 0xf2, 0xe4);
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Location = new Point(0x10, 40);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new Size(0x260, 0x18);
            this.pnlTopFilter.TabIndex = 0;
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.lblFilter.Location = new Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new Size(0x3a, 0x11);
            this.lblFilter.TabIndex = 3;
            this.lblFilter.Text = "#Фильтр:";
            this.btnShowHide.ButtonColor = Color.FromArgb(0xbf, 0xba, 0x6f);
            this.btnShowHide.ButtonType = EUpDownButtonType.Up;
            this.btnShowHide.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.btnShowHide.Location = new Point(0x24c, 6);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new Size(12, 12);
            this.btnShowHide.TabIndex = 2;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new EventHandler(this.btnShowHide_Click);
            this.pnl.Dock = DockStyle.Fill;
            this.pnl.Location = new Point(0, 0x7b);
            this.pnl.Name = "pnl";
            this.pnl.Size = new Size(640, 0x165);
            this.pnl.TabIndex = 2;
            base.BackColor = Color.White;
            base.Controls.Add(this.pnl);
            base.Controls.Add(this.pnlFilter);
            base.Name = "CCTaskFilter";
            base.Size = new Size(640, 480);
            base.Load += new EventHandler(this.CCTaskFilter_Load);
            this.pnlFilter.ResumeLayout(false);
            this.cbxTasks.Properties.EndInit();
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.cbxTime.Properties.EndInit();
            this.cbxDate.Properties.EndInit();
            this.pnlLeft.ResumeLayout(false);
            this.cbxOperator.Properties.EndInit();
            this.cbxNumber.Properties.EndInit();
            this.pnlTopFilter.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Each caption is looked up by key, with the text passed as the second argument; only the
        /// task label and the "not set" operator use the m_LangPref prefix.
        /// </summary>
        private void SetLanguage() {
            this.lblTask.Text = Lang.Get(this.m_LangPref + "label.task", "Задача:");
            this.lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
            this.lblFilter1.Text = Lang.Get("cli.filter.number", "Номер:");
            this.lblFilter2.Text = Lang.Get("cli.filter.operator", "Оператор:");
            this.lblFilter3.Text = Lang.Get("cli.filter.date", "Дата:");
            this.lblFilter4.Text = Lang.Get("cli.filter.time", "Время:");
            this.btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
        }

        /// <summary>
        /// Runs on pnlShowHide.Resize and keeps the Show and collapse buttons 10 pixels from the
        /// right edge while splitting the remaining width between the two filter halves.
        /// </summary>
        private void pnlFilter_Resize(object sender, EventArgs e) {
            this.pnlFilter.SuspendLayout();
            base.SuspendLayout();
            int margin = 10;
            this.btnShow.Width = 0x60;
            this.btnShow.Left = (this.pnlShowHide.Width - this.btnShow.Width) - margin;
            this.btnShowHide.Left = (this.pnlShowHide.Width - this.btnShowHide.Width) - margin;
            // Example: at a width of 608 the Show button goes to 608 - 96 - 10 = 502, halfWidth is
            // (608 - 96 - 20 + 2) / 2 = 247 and the collapse button goes to 608 - 12 - 10 = 586.
            int halfWidth = (((this.pnlShowHide.Size.Width - this.btnShow.Width) - (margin * 2)) + 2) / 2;
            try {
                this.pnlLeft.Width = halfWidth;
                this.pnlRight.Width = halfWidth;
                // The task combo ends where the two halves end; with halfWidth 247 and Left 88 its
                // width is 494 - 88 = 406.
                this.cbxTasks.Width = (halfWidth * 2) - this.cbxTasks.Left;
            }
            finally {
                this.pnlFilter.ResumeLayout();
                base.ResumeLayout();
            }
        }

        /// <summary>
        /// Reads the button's current direction: Down collapses the filter and any other value
        /// expands it.
        /// </summary>
        private void btnShowHide_Click(object sender, EventArgs e) {
            if (this.btnShowHide.ButtonType == EUpDownButtonType.Down) {
                this.pnlFilter.SuspendLayout();
                try {
                    this.pnlShowHide.Hide();
                    // 64 pixels keeps only the task row and the header strip, which sits at y 40
                    // and is 24 high.
                    this.pnlFilter.Height = 0x40;
                }
                finally {
                    this.pnlFilter.ResumeLayout();
                }
            }
            else {
                this.pnlFilter.SuspendLayout();
                try {
                    // 123 is the designed height: pnlShowHide starts at y 64 and is 59 high.
                    this.pnlFilter.Height = 0x7b;
                    this.pnlShowHide.Show();
                }
                finally {
                    this.pnlFilter.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Frame 0 selects the journal and any other value selects statistics. The filter and the
        /// view's properties are refreshed even when the requested view is already active, but show
        /// and hide calls happen only when the view changes.
        /// </summary>
        public void SetFrame(int frame, Guid taskId, string abonentNumber) {
            this.m_TaskId = taskId;
            this.m_AbonentNumber = abonentNumber;
            // An empty number leaves whatever the user typed in cbxNumber untouched.
            if (this.m_AbonentNumber != string.Empty) {
                this.cbxNumber.Text = this.m_AbonentNumber;
            }
            this.m_Filter.StartDate = this.cbxDate.DateStart;
            this.m_Filter.StopDate = this.cbxDate.DateStop;
            this.m_Filter.StartTime = this.cbxTime.TimeStart;
            this.m_Filter.StopTime = this.cbxTime.TimeStop;
            // Both branches give the same text once the number has been copied into cbxNumber
            // above.
            this.m_Filter.Number = (this.m_AbonentNumber == string.Empty) ? this.cbxNumber.Text : this.m_AbonentNumber;
            this.m_Filter.ShowEfforts = true;
            // Null when nothing is selected; after Load this is the Guid.Empty "not set" item.
            this.m_Filter.UserId = this.cbxOperator.SelectedItem as CGuidString;
            UserControl control = this.m_ActiveControl;
            this.m_ActiveControl = null;
            // Views are created lazily and kept, so switching back reuses the same instance and
            // its event subscription.
            if (frame == 0) {
                if (this.taskJournal == null) {
                    this.taskJournal = new CCTaskJournal();
                    this.taskJournal.Parent = this.pnl;
                    this.taskJournal.Dock = DockStyle.Fill;
                    this.taskJournal.CancelClick += new EventHandler(this.taskJournal_CancelClick);
                }
                this.m_ActiveControl = this.taskJournal;
                this.taskJournal.AbonentNumber = this.m_AbonentNumber;
                this.taskJournal.CardData = this.m_CardData;
                this.taskJournal.TaskStatFilter = this.m_Filter;
                this.taskJournal.TaskID = this.m_TaskId;
            }
            else {
                if (this.taskStat == null) {
                    this.taskStat = new CCTaskStat();
                    this.taskStat.Parent = this.pnl;
                    this.taskStat.Dock = DockStyle.Fill;
                    this.taskStat.DiagramDblClick += new TaskStatDetailEventHandler(this.taskStat_DiagramDblClick);
                }
                this.m_ActiveControl = this.taskStat;
                this.taskStat.TaskStatFilter = this.m_Filter;
                this.taskStat.TaskID = this.m_TaskId;
            }
            // The new view is shown and notified before the old one is hidden, and ClientHide
            // reaches the old view before its Hide.
            if (control != this.m_ActiveControl) {
                if ((control as IClientControl) != null) {
                    (control as IClientControl).ClientHide();
                }
                if (this.m_ActiveControl != null) {
                    this.m_ActiveControl.Show();
                }
                if ((this.m_ActiveControl as IClientControl) != null) {
                    (this.m_ActiveControl as IClientControl).ClientShow();
                }
                if (control != null) {
                    control.Hide();
                }
            }
        }

        /// <summary>
        /// Returns to statistics for the same task; passing an empty number means the filter's
        /// number comes from cbxNumber.Text.
        /// </summary>
        private void taskJournal_CancelClick(object sender, EventArgs e) {
            this.SetFrame(1, this.m_TaskId, "");
        }

        /// <summary>
        /// Unlike SetFrame, the number here is always taken from cbxNumber.Text, so a number the
        /// user edited wins over m_AbonentNumber.
        /// </summary>
        private void btnShow_Click(object sender, EventArgs e) {
            this.m_Filter.StartDate = this.cbxDate.DateStart;
            this.m_Filter.StopDate = this.cbxDate.DateStop;
            this.m_Filter.StartTime = this.cbxTime.TimeStart;
            this.m_Filter.StopTime = this.cbxTime.TimeStop;
            this.m_Filter.Number = this.cbxNumber.Text;
            this.m_Filter.ShowEfforts = true;
            this.m_Filter.UserId = this.cbxOperator.SelectedItem as CGuidString;
            // A view that does not implement ICCTaskFilter receives nothing, although m_Filter is
            // still updated.
            if ((this.m_ActiveControl as ICCTaskFilter) != null) {
                (this.m_ActiveControl as ICCTaskFilter).ApplyFilter(this.m_Filter);
            }
        }

        private void cbxOperator_QueryPopUp(object sender, CancelEventArgs e) {
            this.RefreshOperators();
        }

        /// <summary>
        /// Rebuilds the operator list with the "not set" item first, followed only by users listed
        /// in the current task's Operators. If there is no connection or the task is not found,
        /// only the placeholder remains. Any exception is logged and the items added so far stay in
        /// place.
        /// </summary>
        private void RefreshOperators() {
            this.cbxOperator.Properties.Items.BeginUpdate();
            try {
                try {
                    string str = Lang.Get(this.m_LangPref + "operatornotset", "<не задан>");
                    this.cbxOperator.Properties.Items.Clear();
                    this.cbxOperator.Properties.Items.Add(new CGuidString(Guid.Empty, str));
                    if (ClientStatic.CP != null) {
                        GuidStringItemCollection initiators = ClientStatic.CP.Info_GetAllUsersGS();
                        lanvaria.Service.TaskManagerSpace.Task currentTask = ClientStatic.CP.CallTask_Get(this.m_TaskId);
                        if (currentTask != null) {
                            foreach (CGuidString gs in initiators) {
                                if (currentTask.Parameters.Operators.Contains(gs.Id)) {
                                    this.cbxOperator.Properties.Items.Add(gs);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc) {
                    ClientStatic.Log("lanvariaCallCenter", exc);
                }
            }
            finally {
                this.cbxOperator.Properties.Items.EndUpdate();
            }
        }

        /// <summary>
        /// Index 0 is the "not set" placeholder added by RefreshOperators.
        /// </summary>
        private void CCTaskFilter_Load(object sender, EventArgs e) {
            this.RefreshOperators();
            if (this.cbxOperator.Properties.Items.Count > 0) {
                this.cbxOperator.SelectedIndex = 0;
            }
        }

        private void cbxNumber_QueryPopUp(object sender, CancelEventArgs e) {
            this.NumberInList();
        }

        /// <summary>
        /// Keeps typed numbers as a history with the current one first. Example: items [A, B] with
        /// text B become [B, A], and an empty text changes nothing.
        /// </summary>
        private void NumberInList() {
            if (this.cbxNumber.Text != string.Empty) {
                this.cbxNumber.Properties.Items.BeginUpdate();
                try {
                    string editValue = this.cbxNumber.Text;
                    // Removing any existing copy first means each number appears only once.
                    if (this.cbxNumber.Properties.Items.IndexOf(editValue) > -1) {
                        this.cbxNumber.Properties.Items.Remove(this.cbxNumber.Text);
                    }
                    this.cbxNumber.Properties.Items.Insert(0, this.cbxNumber.Text);
                }
                finally {
                    this.cbxNumber.Properties.Items.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Forwards the main form's key press to the active view if it accepts keys.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e) {
            if ((this.m_ActiveControl as IClientKeyDown) != null) {
                (this.m_ActiveControl as IClientKeyDown).KeyDownFromMainForm(e);
            }
        }

        /// <summary>
        /// The card data is cleared again right after the journal has read it, so later SetFrame
        /// calls do not pass it on again.
        /// </summary>
        private void taskStat_DiagramDblClick(CDetailCardData cardData) {
            this.m_CardData = cardData;
            this.SetFrame(0, this.m_TaskId, this.m_AbonentNumber);
            this.m_CardData = null;
        }

        public void ClientShow() {
            if ((this.m_ActiveControl as IClientControl) != null) {
                (this.m_ActiveControl as IClientControl).ClientShow();
            }
        }

        public void ClientHide() {
            if ((this.m_ActiveControl as IClientControl) != null) {
                (this.m_ActiveControl as IClientControl).ClientHide();
            }
        }

        /// <summary>
        /// Reloads the viewed tasks each time the list opens and reselects the item with the same
        /// Id. If that task is gone the selection becomes -1, and if an Id appears twice the last
        /// match wins.
        /// </summary>
        private void cbxTasks_QueryPopUp(object sender, CancelEventArgs e) {
            int index = -1;
            Guid selectedItemGuid = Guid.Empty;
            // Recorded before the reload so that cbxTasks_SelectedIndexChanged can ignore a
            // selection at the same index as before.
            this.oldSelectedIndex = this.cbxTasks.SelectedIndex;
            if (this.oldSelectedIndex >= 0) {
                selectedItemGuid = (this.cbxTasks.SelectedItem as CGuidString).Id;
            }
            int itemIndex = -1;
            this.cbxTasks.Properties.Items.BeginUpdate();
            try {
                List<CGuidString> itemsGS = ClientStatic.CP.CallTask_GetViewedGS(true);
                this.cbxTasks.Properties.Items.Clear();
                foreach (CGuidString str in itemsGS) {
                    itemIndex++;
                    if (str.Id == selectedItemGuid) {
                        index = itemIndex;
                    }
                    this.cbxTasks.Properties.Items.Add(str);
                }
                this.cbxTasks.SelectedIndex = index;
            }
            finally {
                this.cbxTasks.Properties.Items.EndUpdate();
            }
        }

        /// <summary>
        /// Acts only on a new index; a task the service no longer returns hides the active view
        /// rather than showing stale data.
        /// </summary>
        private void cbxTasks_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.cbxTasks.SelectedIndex >= 0) {
                if (this.oldSelectedIndex != this.cbxTasks.SelectedIndex) {
                    CGuidString selectedItemGS = this.cbxTasks.SelectedItem as CGuidString;
                    lanvaria.Service.TaskManagerSpace.Task task = ClientStatic.CP.CallTask_Get(selectedItemGS.Id);
                    if (task == null) {
                        if (this.m_ActiveControl != null) {
                            this.m_ActiveControl.Hide();
                        }
                    }
                    else {
                        this.m_TaskId = task.Id;
                        // Captured before SetFrame changes m_ActiveControl. When the statistics
                        // view was already active, SetFrame does not call Show or ClientShow, and
                        // an earlier empty or unknown choice may have hidden it, so both are
                        // called here.
                        bool wasTaskStat = this.m_ActiveControl is CCTaskStat;
                        this.SetFrame(1, this.m_TaskId, "");
                        if (wasTaskStat) {
                            this.taskStat.Show();
                            this.taskStat.ClientShow();
                        }
                    }
                }
            }
            else if (this.m_ActiveControl != null) {
                // An empty selection also hides the active view.
                this.m_ActiveControl.Hide();
            }
        }

        /// <summary>
        /// Forwards mouse-wheel input to the active view when it supports it.
        /// </summary>
        public void MouseWheelFromMainForm(MouseEventArgs e) {
            if ((this.m_ActiveControl as IoktellMouseWheel) != null) {
                (this.m_ActiveControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
            }
        }
    }
}
