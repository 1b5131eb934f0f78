/*
 * Shows call statistics behind a filter panel and three views (journal, diagrams, time scale)
 * picked by a tab panel. The filter controls are copied into one shared StatFilter when Find is
 * pressed, and that filter goes to whichever view is active through IStatControl. On Load the
 * subscriber tree and the filter fields are filled first, and only then is the first tab selected.
 * A double-click on the diagrams or time scale view stores a narrower filter and switches to the
 * journal tab. The tab handler gives that filter to the journal instead of the shared one.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;
using System.Drawing;
using galriTra.Controls;
using galriTra.Office.Stat.StatFrames;
using System.ComponentModel;

namespace galriTra.Office.Stat
{
	public class lanvariaStatControl : UserControl, IClientControl
	{
		#region Components

		#region components
		private lanvariaTabPanel atpTop;
		private IContainer components;
		/// <summary>
		/// Shared filter: ApplyFilter writes it, LoadFilterData reads it back into the controls,
		/// and Cancel replaces it with a fresh default instance.
		/// </summary>
		private StatFilter m_Filter = null;
		private StatDiagramsControl m_StatDiagrams = null;
		private StatJournalControl m_StatJournal = null;
		private StatTimeScaleControl m_StatTimeScale = null;
		/// <summary>
		/// View currently docked in pnlContainer; null until the first tab change and for any tab
		/// index other than 0, 1 or 2.
		/// </summary>
		private UserControl m_ActiveControl = null;
		/// <summary>
		/// The active view seen as IStatControl. The tab handler resets it to null each time, so
		/// ApplyFilter and Cancel recover it from m_ActiveControl when needed.
		/// </summary>
		private IStatControl ifilter = null;
		/// <summary>
		/// Filter from a diagram or time scale double-click, kept until the journal tab is
		/// activated. Any other view's activation drops it.
		/// </summary>
		StatFilter m_TSFilter = null;
		private Panel pnlFilter;
		private Panel pnlTopFilter;
		private lanvariaUpDownButton btnShowHide;
		private Panel pnlShowHide;
		private lanvariaButton btnCancel;
		private lanvariaButton btnFind;
		private Panel pnlRight;
		private lanvariaTextEdit2 txeOuter;
		private Panel pnlLeft;
		private lanvariaComboBox2 cbxConnType;
		private lanvariaTimeEdit tmeLength;
		private Panel pnlBottom;
		private Panel pnlContainer;
		private lanvariaLabel lblFilter;
		private lanvariaLabel lblFilter7;
		private lanvariaLabel lblFilter5;
		private lanvariaLabel lblFilter3;
		private lanvariaLabel lblFilter2;
		private lanvariaLabel lblFilter1;
		private lanvariaLabel lblFilter4;
		private lanvariaLabel pnlVert2;
		private lanvariaLabel pnlVert1;
		private lanvariaCalendarComboBox cbxDate;
		private lanvariaTimeComboBox cbxTime;
		private lanvariaCheckBox chkShowTaskData;
		private lanvariaComboCheckSet cbxAbonents;
		private lanvariaTextEdit2 txtComment;
		private lanvariaLabel lblFilter8;
		#endregion

		#endregion

		public lanvariaStatControl()
		{
			InitializeComponent();
			SetLanguage();
			// These handlers are attached after InitializeComponent because cbxAbonents and its
			// BoxTree exist only from that point.
			this.cbxAbonents.QueryDisplayText += new QueryDisplayTextEventHandler(cbxAbonents_QueryDisplayText);
			this.cbxAbonents.BoxTree.NodeSelected += new DoOnNodeSelectedTreeSimple(BoxTree_NodeSelected);
			this.cbxAbonents.BoxTree.NodeDblClicked += new DoOnNodeDblClickedTreeSimple(BoxTree_NodeDblClicked);
			this.m_Filter = new StatFilter();

			string caption = "";

			caption = Lang.Get("cli.modules.office.stat.tab.journal", "Журнал");
			this.atpTop.AddTab(caption);
			caption = Lang.Get("cli.modules.office.stat.tab.diagrams", "Диаграммы");
			this.atpTop.AddTab(caption);
			caption = Lang.Get("cli.modules.office.stat.tab.timescale", "Шкала времени");
			this.atpTop.AddTab(caption);
			caption = Lang.Get("cli.modules.office.stat.tab.performance", "Производительность");

			// Replaces the designer's fixed date with today as both start and stop, and sets the
			// time range to 08:00–20:00 today.
			this.cbxDate.DateStart = DateTime.Today;
			this.cbxDate.DateStop = DateTime.Today;
			this.cbxDate.SetText();

			this.cbxTime.TimeStart = DateTime.Today.AddHours(8);
			this.cbxTime.TimeStop = DateTime.Today.AddHours(20);
			this.cbxTime.SetText();
			// Цвета стандартные синий
			this.atpTop.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			this.btnShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];

			this.btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.btnFind.UseColorGroup = true;
			this.btnFind.ColorGroup = m_ColorGroup;
			this.btnCancel.UseColorGroup = true;
			this.btnCancel.ColorGroup = m_ColorGroup;

			this.pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			this.lblFilter1.ForeColor = lblFilter2.ForeColor = this.lblFilter3.ForeColor =
				this.lblFilter4.ForeColor = this.lblFilter5.ForeColor = this.lblFilter8.ForeColor =
				this.lblFilter7.ForeColor = Color.Gray;
			this.chkShowTaskData.ColorGroup = m_ColorGroup;
			this.chkShowTaskData.ForeColor = Color.Gray;
			this.cbxConnType.UseColorGroup = true;
			this.cbxConnType.ColorGroup = m_ColorGroup;
			this.cbxDate.UseColorGroup = true;
			this.cbxDate.ColorGroup = m_ColorGroup;
			this.cbxTime.UseColorGroup = true;
			this.cbxTime.ColorGroup = m_ColorGroup;
			this.tmeLength.UseColorGroup = true;
			this.tmeLength.ColorGroup = m_ColorGroup;
			this.txeOuter.UseColorGroup = true;
			this.txeOuter.ColorGroup = m_ColorGroup;
			this.cbxAbonents.ColorGroup = m_ColorGroup;
			this.txtComment.UseColorGroup = true;
			this.txtComment.ColorGroup = m_ColorGroup;
		}

		private string emptyvaluestring = "#< не задано >";

		/// <summary>
		/// Назначает цветовую группу элементам управления
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.BlueGray;


		/// <summary>
		/// Releases the designer's component container only when disposing explicitly, then lets
		/// the base class release the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.atpTop = new galriTra.Controls.lanvariaTabPanel();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlTopFilter = new System.Windows.Forms.Panel();
			this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.pnlShowHide = new System.Windows.Forms.Panel();
			this.btnCancel = new galriTra.Controls.lanvariaButton();
			this.btnFind = new galriTra.Controls.lanvariaButton();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.cbxAbonents = new galriTra.Controls.lanvariaComboCheckSet();
			this.lblFilter8 = new galriTra.Controls.lanvariaLabel();
			this.txtComment = new galriTra.Controls.lanvariaTextEdit2();
			this.txeOuter = new galriTra.Controls.lanvariaTextEdit2();
			this.chkShowTaskData = new galriTra.Controls.lanvariaCheckBox();
			this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter7 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter5 = new galriTra.Controls.lanvariaLabel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
			this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
			this.tmeLength = new galriTra.Controls.lanvariaTimeEdit();
			this.cbxConnType = new galriTra.Controls.lanvariaComboBox2();
			this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.pnlFilter.SuspendLayout();
			this.pnlTopFilter.SuspendLayout();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxAbonents.Properties)).BeginInit();
			this.pnlLeft.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxTime.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxDate.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxConnType.Properties)).BeginInit();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// atpTop
			// 
			this.atpTop.ActiveTabIndex = -1;
			this.atpTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.atpTop.Caption = "#Статистика АТС";
			this.atpTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.atpTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.atpTop.Location = new System.Drawing.Point(0, 0);
			this.atpTop.Name = "atpTop";
			this.atpTop.Size = new System.Drawing.Size(640, 84);
			this.atpTop.TabIndex = 0;
			this.atpTop.TabChange += new System.EventHandler(this.atpTop_TabChange);
			// 
			// pnlFilter
			// 
			this.pnlFilter.BackColor = System.Drawing.Color.White;
			this.pnlFilter.Controls.Add(this.pnlTopFilter);
			this.pnlFilter.Controls.Add(this.pnlShowHide);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 84);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(640, 144);
			this.pnlFilter.TabIndex = 2;
			// 
			// pnlTopFilter
			// 
			this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.pnlTopFilter.Controls.Add(this.btnShowHide);
			this.pnlTopFilter.Controls.Add(this.lblFilter);
			this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
			this.pnlTopFilter.Name = "pnlTopFilter";
			this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
			this.pnlTopFilter.TabIndex = 3;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.btnShowHide.Location = new System.Drawing.Point(586, 6);
			this.btnShowHide.Name = "btnShowHide";
			this.btnShowHide.Size = new System.Drawing.Size(12, 12);
			this.btnShowHide.TabIndex = 5;
			this.btnShowHide.TabStop = false;
			this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
			// 
			// lblFilter
			// 
			this.lblFilter.AutoSize = true;
			this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblFilter.Location = new System.Drawing.Point(8, 4);
			this.lblFilter.Name = "lblFilter";
			this.lblFilter.Size = new System.Drawing.Size(58, 17);
			this.lblFilter.TabIndex = 4;
			this.lblFilter.Text = "#Фильтр:";
			// 
			// pnlShowHide
			// 
			this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.pnlShowHide.Controls.Add(this.btnCancel);
			this.pnlShowHide.Controls.Add(this.btnFind);
			this.pnlShowHide.Controls.Add(this.pnlRight);
			this.pnlShowHide.Controls.Add(this.pnlLeft);
			this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
			this.pnlShowHide.Name = "pnlShowHide";
			this.pnlShowHide.Size = new System.Drawing.Size(608, 104);
			this.pnlShowHide.TabIndex = 6;
			this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilterData_Resize);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(244)))), ((int)(((byte)(233)))));
			this.btnCancel.BackColor2 = System.Drawing.Color.White;
			this.btnCancel.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnCancel.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.btnCancel.Image = null;
			this.btnCancel.Location = new System.Drawing.Point(488, 74);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ShowFocusRect = true;
			this.btnCancel.Size = new System.Drawing.Size(110, 24);
			this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnCancel.TabIndex = 102;
			this.btnCancel.Text = "#Отменить";
			this.btnCancel.UseColorGroup = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnFind
			// 
			this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnFind.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(244)))), ((int)(((byte)(233)))));
			this.btnFind.BackColor2 = System.Drawing.Color.White;
			this.btnFind.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btnFind.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnFind.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnFind.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnFind.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btnFind.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.btnFind.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnFind.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.btnFind.Image = null;
			this.btnFind.Location = new System.Drawing.Point(488, 42);
			this.btnFind.Name = "btnFind";
			this.btnFind.ShowFocusRect = true;
			this.btnFind.Size = new System.Drawing.Size(110, 24);
			this.btnFind.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnFind.TabIndex = 101;
			this.btnFind.Text = "#Найти";
			this.btnFind.UseColorGroup = false;
			this.btnFind.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.cbxAbonents);
			this.pnlRight.Controls.Add(this.lblFilter8);
			this.pnlRight.Controls.Add(this.txtComment);
			this.pnlRight.Controls.Add(this.txeOuter);
			this.pnlRight.Controls.Add(this.chkShowTaskData);
			this.pnlRight.Controls.Add(this.pnlVert2);
			this.pnlRight.Controls.Add(this.lblFilter7);
			this.pnlRight.Controls.Add(this.lblFilter5);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlRight.Location = new System.Drawing.Point(248, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(232, 104);
			this.pnlRight.TabIndex = 10;
			// 
			// cbxAbonents
			// 
			this.cbxAbonents.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxAbonents.AutoHeight = true;
			this.cbxAbonents.AutoHeightMinS2 = false;
			this.cbxAbonents.AutoWidth = true;
			this.cbxAbonents.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.cbxAbonents.EditValue = "";
			this.cbxAbonents.Location = new System.Drawing.Point(128, 8);
			this.cbxAbonents.Name = "cbxAbonents";
			this.cbxAbonents.PopupWindowHeight = 150;
			this.cbxAbonents.Properties.AllowFocused = false;
			this.cbxAbonents.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxAbonents.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbxAbonents.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxAbonents.Properties.Appearance.Options.UseFont = true;
			this.cbxAbonents.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxAbonents.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxAbonents.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxAbonents.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxAbonents.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxAbonents.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxAbonents.Properties.AutoHeight = false;
			this.cbxAbonents.Properties.PopupFormWidth = 200;
			this.cbxAbonents.Properties.PopupSizeable = false;
			this.cbxAbonents.Properties.ShowPopupCloseButton = false;
			this.cbxAbonents.Properties.ShowPopupShadow = false;
			this.cbxAbonents.ShouldUpdateText = false;
			this.cbxAbonents.Size = new System.Drawing.Size(96, 19);
			this.cbxAbonents.TabIndex = 21;
			this.cbxAbonents.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			// 
			// lblFilter8
			// 
			this.lblFilter8.AutoSize = true;
			this.lblFilter8.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter8.Location = new System.Drawing.Point(8, 59);
			this.lblFilter8.Name = "lblFilter8";
			this.lblFilter8.Size = new System.Drawing.Size(104, 16);
			this.lblFilter8.TabIndex = 23;
			this.lblFilter8.Text = "#C комментарием:";
			// 
			// txtComment
			// 
			this.txtComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtComment.AutoSize = false;
			this.txtComment.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.txtComment.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.txtComment.EditValue = "";
			this.txtComment.Location = new System.Drawing.Point(128, 56);
			this.txtComment.MainColor = System.Drawing.Color.Empty;
			this.txtComment.Name = "txtComment";
			this.txtComment.SelectionLength = 0;
			this.txtComment.SelectionStart = 0;
			this.txtComment.Size = new System.Drawing.Size(96, 19);
			this.txtComment.TabIndex = 23;
			this.txtComment.UseColorGroup = false;
			// 
			// txeOuter
			// 
			this.txeOuter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeOuter.AutoSize = false;
			this.txeOuter.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.txeOuter.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.txeOuter.EditValue = "";
			this.txeOuter.Location = new System.Drawing.Point(128, 32);
			this.txeOuter.MainColor = System.Drawing.Color.Empty;
			this.txeOuter.Name = "txeOuter";
			this.txeOuter.SelectionLength = 0;
			this.txeOuter.SelectionStart = 0;
			this.txeOuter.Size = new System.Drawing.Size(96, 19);
			this.txeOuter.TabIndex = 22;
			this.txeOuter.UseColorGroup = false;
			// 
			// chkShowTaskData
			// 
			this.chkShowTaskData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.chkShowTaskData.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.chkShowTaskData.BlockCheckBoxes = false;
			this.chkShowTaskData.CheckByRow = true;
			this.chkShowTaskData.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkShowTaskData.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkShowTaskData.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.chkShowTaskData.Gray = false;
			this.chkShowTaskData.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.chkShowTaskData.GrayText = "";
			this.chkShowTaskData.LeftMargin = 3;
			this.chkShowTaskData.Location = new System.Drawing.Point(8, 80);
			this.chkShowTaskData.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.chkShowTaskData.Name = "chkShowTaskData";
			this.chkShowTaskData.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.chkShowTaskData.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.chkShowTaskData.RectSize = 13;
			this.chkShowTaskData.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.chkShowTaskData.Selected = false;
			this.chkShowTaskData.ShowUpDown = false;
			this.chkShowTaskData.Size = new System.Drawing.Size(216, 21);
			this.chkShowTaskData.TabIndex = 24;
			this.chkShowTaskData.Text = "#Показывать данные  по задачам";
			this.chkShowTaskData.TopMargin = 3;
			this.chkShowTaskData.WordWrap = false;
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
			this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.pnlVert2.Location = new System.Drawing.Point(230, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 92);
			this.pnlVert2.TabIndex = 30;
			// 
			// lblFilter7
			// 
			this.lblFilter7.AutoSize = true;
			this.lblFilter7.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter7.Location = new System.Drawing.Point(8, 35);
			this.lblFilter7.Name = "lblFilter7";
			this.lblFilter7.Size = new System.Drawing.Size(98, 16);
			this.lblFilter7.TabIndex = 22;
			this.lblFilter7.Text = "#Внешний номер:";
			// 
			// lblFilter5
			// 
			this.lblFilter5.AutoSize = true;
			this.lblFilter5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter5.Location = new System.Drawing.Point(8, 11);
			this.lblFilter5.Name = "lblFilter5";
			this.lblFilter5.Size = new System.Drawing.Size(122, 16);
			this.lblFilter5.TabIndex = 21;
			this.lblFilter5.Text = "#Внутренний абонент:";
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.cbxTime);
			this.pnlLeft.Controls.Add(this.cbxDate);
			this.pnlLeft.Controls.Add(this.tmeLength);
			this.pnlLeft.Controls.Add(this.cbxConnType);
			this.pnlLeft.Controls.Add(this.pnlVert1);
			this.pnlLeft.Controls.Add(this.lblFilter3);
			this.pnlLeft.Controls.Add(this.lblFilter2);
			this.pnlLeft.Controls.Add(this.lblFilter1);
			this.pnlLeft.Controls.Add(this.lblFilter4);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(248, 104);
			this.pnlLeft.TabIndex = 10;
			// 
			// cbxTime
			// 
			this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxTime.AutoUpdateEditValue = false;
			this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.IntervalCombo;
			this.cbxTime.EditValue = "8:00 - 20:00";
			this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
			this.cbxTime.Location = new System.Drawing.Point(124, 32);
			this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxTime.Name = "cbxTime";
			this.cbxTime.Properties.AllowFocused = false;
			this.cbxTime.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxTime.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbxTime.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxTime.Properties.Appearance.Options.UseFont = true;
			this.cbxTime.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxTime.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxTime.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxTime.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxTime.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxTime.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxTime.Properties.AutoHeight = false;
			this.cbxTime.Properties.DropDownRows = 20;
			this.cbxTime.Properties.ShowPopupShadow = false;
			this.cbxTime.Size = new System.Drawing.Size(116, 19);
			this.cbxTime.TabIndex = 12;
			this.cbxTime.TimeStart = new System.DateTime(2008, 12, 23, 8, 0, 0, 0);
			this.cbxTime.TimeStop = new System.DateTime(2008, 12, 23, 20, 0, 0, 0);
			this.cbxTime.UseLeftDots = false;
			// 
			// cbxDate
			// 
            this.cbxDate.AllowEdit = true;
			this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxDate.AutoUpdateEditValue = false;
			this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.IntervalCombo;
			this.cbxDate.DateStart = new System.DateTime(2008, 12, 23, 0, 0, 0, 0);
			this.cbxDate.DateStop = new System.DateTime(2008, 12, 23, 23, 59, 59, 964);
			this.cbxDate.EditValue = "23.12.2008 - 23.12.2008";
			this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
			this.cbxDate.Location = new System.Drawing.Point(124, 8);
			this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxDate.Name = "cbxDate";
			this.cbxDate.Properties.AllowFocused = false;
			this.cbxDate.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxDate.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbxDate.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxDate.Properties.Appearance.Options.UseFont = true;
			this.cbxDate.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxDate.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxDate.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxDate.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxDate.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxDate.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxDate.Properties.AutoHeight = false;
			this.cbxDate.Properties.DropDownRows = 20;
			this.cbxDate.Properties.Mask.EditMask = "99.99.0000 - 99.99.0000";
			this.cbxDate.Properties.Mask.MaskType = galriTra.Controls.EMaskType.RegEx;
			this.cbxDate.Properties.Mask.PlaceHolder = '\0';
			this.cbxDate.Properties.ShowPopupShadow = false;
			this.cbxDate.Size = new System.Drawing.Size(116, 19);
			this.cbxDate.TabIndex = 11;
			this.cbxDate.UseLeftDots = false;
			// 
			// tmeLength
			// 
			this.tmeLength.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tmeLength.ColorGroup = galriTra.Controls.EColorGroup.BlueGray;
			this.tmeLength.EditValue = new System.DateTime(2006, 3, 28, 0, 0, 0, 0);
			this.tmeLength.Location = new System.Drawing.Point(124, 80);
			this.tmeLength.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.tmeLength.Name = "tmeLength";
			this.tmeLength.Size = new System.Drawing.Size(116, 19);
			this.tmeLength.TabIndex = 14;
			this.tmeLength.UseColorGroup = false;
			// 
			// cbxConnType
			// 
			this.cbxConnType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxConnType.EditValue = "#Все";
			this.cbxConnType.HighLightColor = System.Drawing.Color.Empty;
			this.cbxConnType.Location = new System.Drawing.Point(124, 56);
			this.cbxConnType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxConnType.Name = "cbxConnType";
			this.cbxConnType.Properties.AllowFocused = false;
			this.cbxConnType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxConnType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbxConnType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxConnType.Properties.Appearance.Options.UseFont = true;
			this.cbxConnType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxConnType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxConnType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxConnType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxConnType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxConnType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxConnType.Properties.AutoHeight = false;
			this.cbxConnType.Properties.DropDownRows = 20;
			this.cbxConnType.Properties.Items.AddRange(new object[] {
            "#Все",
            "#Входящие",
            "#Исходящие",
            "#Внутренние",
            "#Конференции"});
			this.cbxConnType.Properties.ShowPopupShadow = false;
			this.cbxConnType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			this.cbxConnType.Size = new System.Drawing.Size(116, 19);
			this.cbxConnType.TabIndex = 13;
			this.cbxConnType.UseLeftDots = false;
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
			this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.pnlVert1.Location = new System.Drawing.Point(246, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(2, 92);
			this.pnlVert1.TabIndex = 30;
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter3.Location = new System.Drawing.Point(8, 59);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(33, 16);
			this.lblFilter3.TabIndex = 13;
			this.lblFilter3.Text = "#Тип:";
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter2.Location = new System.Drawing.Point(8, 35);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(48, 16);
			this.lblFilter2.TabIndex = 12;
			this.lblFilter2.Text = "#Время:";
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(40, 16);
			this.lblFilter1.TabIndex = 11;
			this.lblFilter1.Text = "#Дата:";
			// 
			// lblFilter4
			// 
			this.lblFilter4.AutoSize = true;
			this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblFilter4.Location = new System.Drawing.Point(8, 83);
			this.lblFilter4.Name = "lblFilter4";
			this.lblFilter4.Size = new System.Drawing.Size(114, 16);
			this.lblFilter4.TabIndex = 14;
			this.lblFilter4.Text = "#Время в разговоре:";
			// 
			// pnlBottom
			// 
			this.pnlBottom.BackColor = System.Drawing.Color.White;
			this.pnlBottom.Controls.Add(this.pnlContainer);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottom.Location = new System.Drawing.Point(0, 228);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(640, 252);
			this.pnlBottom.TabIndex = 150;
			// 
			// pnlContainer
			// 
			this.pnlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlContainer.BackColor = System.Drawing.Color.White;
			this.pnlContainer.Location = new System.Drawing.Point(16, 8);
			this.pnlContainer.Name = "pnlContainer";
			this.pnlContainer.Size = new System.Drawing.Size(608, 231);
			this.pnlContainer.TabIndex = 160;
			// 
			// lanvariaStatControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.pnlFilter);
			this.Controls.Add(this.atpTop);
			this.Name = "lanvariaStatControl";
			this.Size = new System.Drawing.Size(640, 480);
			this.Load += new System.EventHandler(this.lanvariaStatControl_Load);
			this.pnlFilter.ResumeLayout(false);
			this.pnlTopFilter.ResumeLayout(false);
			this.pnlShowHide.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxAbonents.Properties)).EndInit();
			this.pnlLeft.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxTime.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxDate.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxConnType.Properties)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		#region Локализация
		/// <summary>
		/// Присваивает текстовым компонентам соответствующий перевод.
		/// </summary>
		private void SetLanguage()
		{
			// Replaces the designer's '#'-prefixed placeholder texts with localized strings; the
			// second Lang.Get argument is the fallback text.
			this.emptyvaluestring = Lang.Get("cli.modules.office.stat.notset", "< не задано >");
			atpTop.Caption = Lang.Get("cli.modules.office.stat.tab.header", "Статистика АТС");
			this.lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
			this.lblFilter7.Text = Lang.Get("cli.filter.extnumber", "Внешний номер:");
			this.lblFilter8.Text = Lang.Get("cli.filter.withcomment", "С комментарием:");
			this.lblFilter5.Text = Lang.Get("cli.filter.intabonent", "Внутренний абонент:");
			this.lblFilter3.Text = Lang.Get("cli.filter.type", "Тип:");
			this.lblFilter2.Text = Lang.Get("cli.filter.time", "Время:");
			this.lblFilter1.Text = Lang.Get("cli.filter.date", "Дата:");
			this.lblFilter4.Text = Lang.Get("cli.filter.talktime", "Время в разговоре:");
			this.chkShowTaskData.Text = Lang.Get("cli.modules.office.stat.labels.showtasks", "Показывать данные  по задачам");
			this.btnFind.Text = Lang.Get("cli.buttons.find", "Найти");
			this.btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отменить");

			// The item order matters: ApplyFilter turns SelectedIndex into ConnType. Index 0
			// ("all") becomes -1, and any other index is passed as is, so the third item becomes
			// ConnType 2.
			this.cbxConnType.EditValue = Lang.Get("cli.modules.office.stat.sets.conntype.all", "Все");
			this.cbxConnType.Properties.Items.Clear();
			this.cbxConnType.Properties.Items.AddRange(new string[] { 
				Lang.Get("cli.modules.office.stat.sets.conntype.all", "Все"),
				Lang.Get("cli.modules.office.stat.sets.conntype.incoming", "Входящие"),
				Lang.Get("cli.modules.office.stat.sets.conntype.outcoming", "Исходящие"),
				Lang.Get("cli.modules.office.stat.sets.conntype.internal", "Внутренние"),
				Lang.Get("cli.modules.office.stat.sets.conntype.conference", "Конференции")
			}
				);
		}
		#endregion

		#region FilterControls

		/// <summary>
		/// Only nodes with a Tag count as a selection. The "Users..." and "Numbers..." header nodes
		/// have a null Tag, so clicking them keeps the previous choice.
		/// </summary>
		void BoxTree_NodeSelected(TreeSimpleItemInfo item)
		{
			if (item.Tag != null)
				this.selItem = item;
		}

		/// <summary>
		/// A double-click closes the popup only on a selectable node, so double-clicking a header
		/// leaves the list open.
		/// </summary>
		void BoxTree_NodeDblClicked(TreeSimpleItemInfo item)
		{
			if (item.Tag != null)
				this.cbxAbonents.ClosePopup();
		}



		/// <summary>
		/// Evaluated as a field initializer, so the localized text is fixed when the control is
		/// constructed.
		/// </summary>
		string captionAll = Lang.Get("cli.modules.office.stat.allusersandnumbers", "Все сотрудники и номера");

		/// <summary>
		/// Last selectable node; the runtime type of its Tag decides how ApplyFilter fills Operator
		/// and Inner.
		/// </summary>
		TreeSimpleItemInfo selItem = null;

		/// <summary>
		/// Until a node is chosen, the combo shows the "all" caption. After that it shows the
		/// chosen node's text.
		/// </summary>
		void cbxAbonents_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			if (this.selItem == null)
			{
				e.DisplayText = this.captionAll;
				return;
			}
			e.DisplayText = this.selItem.Text;
		}

		/// <summary>
		/// Rebuilds the subscriber tree from scratch, then copies the date, time and outer number
		/// from m_Filter into the controls. Cancel calls it again after swapping in a default
		/// filter, which is how the controls return to defaults.
		/// </summary>
		private void LoadFilterData()
		{
			// Both lists are sorted before use, so users and numbers appear in sorted order under
			// their headers.
			GuidStringItemCollection gsicUsers = ClientStatic.CP.Info_GetAllUsersGS();
			gsicUsers.Sort();
			System.Collections.ArrayList numbers = ClientStatic.CP.Info_GetAllPBXNumbersInString();
			numbers.Sort();

			this.cbxAbonents.BoxTree.ItemHeight = 18;

			this.cbxAbonents.BoxTree.DrawCheckBoxes = false;
			this.cbxAbonents.BoxTree.Items.Clear();

			TreeSimpleItemInfo tsi = new TreeSimpleItemInfo();
			tsi.Text = this.captionAll;
			tsi.Parent = null;
			tsi.Visible = true;
			tsi.Opened = true;
			tsi.Color = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
			tsi.Selected = true;
			tsi.ForeColor = Color.Black;
			// An empty-Guid CGuidString makes ApplyFilter take its operator branch with an empty
			// Operator and Inner. This gives the same result as having no selection at all.
			tsi.Tag = new CGuidString(Guid.Empty, "");
			this.cbxAbonents.BoxTree.Items.Add(tsi);
			// The "all" node starts out selected, so selItem is never null right after a load.
			this.selItem = tsi;



			tsi = new TreeSimpleItemInfo();
			tsi.Text = Lang.Get("cli.modules.office.stat.users", "Сотрудники") + "...";
			tsi.Parent = null;
			tsi.Visible = true;
			tsi.Opened = true;
			tsi.Color = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
			tsi.Selected = false;
			tsi.ForeColor = Color.DimGray;
			// A null Tag marks this header as unselectable in the NodeSelected and NodeDblClicked
			// handlers.
			tsi.Tag = null;
			this.cbxAbonents.BoxTree.Items.Add(tsi);

			for (int j = 0; j < gsicUsers.Count; j++)
			{
				TreeSimpleItemInfo tsi2 = new TreeSimpleItemInfo();
				tsi2.Text = gsicUsers[j].Name;
				tsi2.Parent = null;
				tsi2.Visible = true;
				tsi2.Opened = false;
				tsi2.Color = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
				tsi2.Selected = false;
				tsi2.ForeColor = Color.Black;
				// ApplyFilter uses this Tag as the Operator only when it is a CGuidString.
				tsi2.Tag = gsicUsers[j];
				tsi.Children.Add(tsi2);
			}

			tsi = new TreeSimpleItemInfo();
			tsi.Text = Lang.Get("cli.modules.office.stat.numbers", "Номера") + "...";
			tsi.Parent = null;
			tsi.Visible = true;
			tsi.Opened = true;
			tsi.Color = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
			tsi.Selected = false;
			tsi.ForeColor = Color.DimGray;
			tsi.Tag = null;
			this.cbxAbonents.BoxTree.Items.Add(tsi);

			for (int j = 0; j < numbers.Count; j++)
			{
				TreeSimpleItemInfo tsi2 = new TreeSimpleItemInfo();
				tsi2.Text = numbers[j] as string;
				tsi2.Parent = null;
				tsi2.Visible = true;
				tsi2.Opened = false;
				tsi2.Color = ClientColors.c_GridVertLineColor[(int)this.m_ColorGroup];
				tsi2.Selected = false;
				tsi2.ForeColor = Color.Black;
				// A null number text is stored as "" so the Tag is still a string. ApplyFilter's
				// string branch then puts it into Inner, and the node stays selectable.
				tsi2.Tag = (tsi2.Text == null ? "" : tsi2.Text);
				tsi.Children.Add(tsi2);
			}
			this.cbxAbonents.BoxTree.BorderColor = Color.White;

			this.cbxAbonents.AutoHeight = false;
			this.cbxAbonents.PopupWindowHeight = 300;

			this.cbxAbonents.Redraw();
			this.cbxAbonents.RedrawFull();

			this.cbxDate.DateStart = m_Filter.StartDate;
			this.cbxDate.DateStop = m_Filter.StopDate;
			this.cbxDate.SetText();
			this.cbxTime.TimeStart = m_Filter.StartTime;
			this.cbxTime.TimeStop = m_Filter.StopTime;
			this.cbxTime.SetText();

			this.txeOuter.Text = m_Filter.Outer;
			// Only TimeOfDay is read by ApplyFilter, so this default gives a talk length of
			// 00:00:01.
			this.tmeLength.Time = new DateTime(1, 1, 1, 0, 0, 1);
			this.cbxConnType.SelectedIndex = 0;
		}

		#endregion

		private void atpTop_TabChange(object sender, EventArgs e)
		{
			// Each view is created once, on its first activation. Its events are subscribed only
			// at creation, so returning to a tab never adds the handlers a second time.
			UserControl oldControl = this.m_ActiveControl;
			this.m_ActiveControl = null;
			// Re-enables the subscriber picker, which the diagrams view-mode handler may have
			// disabled.
			this.cbxAbonents.Enabled = true;
			switch (this.atpTop.ActiveTabIndex)
			{
				case 0:
					if (this.m_StatJournal == null)
						this.m_StatJournal = new StatJournalControl();
					this.m_ActiveControl = this.m_StatJournal;
					break;
				case 1:
					if (this.m_StatDiagrams == null)
					{
						this.m_StatDiagrams = new StatDiagramsControl();
						this.m_StatDiagrams.ShowDiagram += new EventHandler(m_StatDiagrams_ShowDiagram);
						this.m_StatDiagrams.ChangeViewMode += new EventHandler(m_StatDiagrams_ChangeViewMode);
						// The diagrams double-click shares the time scale handler, so both lead to
						// the journal with a detail filter.
						this.m_StatDiagrams.DiagramDblClick += new FilterDetailEventHandler(m_StatTimeScale_TimeScaleDblClick);
					}
					this.m_ActiveControl = this.m_StatDiagrams;
					break;
				case 2:
					if (this.m_StatTimeScale == null)
					{
						this.m_StatTimeScale = new StatTimeScaleControl();
						this.m_StatTimeScale.TimeScaleDblClick += new FilterDetailEventHandler(m_StatTimeScale_TimeScaleDblClick);
					}
					this.m_ActiveControl = this.m_StatTimeScale;
					break;
				default:
					this.m_ActiveControl = null;
					break;
			}

			this.ifilter = null;
			// Selecting the tab that is already active does nothing beyond resetting ifilter.
			if (this.m_ActiveControl != oldControl)
			{
				if (this.m_ActiveControl != null)
				{
					this.ifilter = (IStatControl)this.m_ActiveControl;
					this.m_ActiveControl.Parent = this.pnlContainer;
					this.m_ActiveControl.Dock = DockStyle.Fill;
					// A journal activated after a double-click gets the stored detail filter. Any
					// other activation gets the shared filter through ApplyFilterIfEmpty, and the
					// stored detail filter is dropped.
					if ((m_ActiveControl == m_StatJournal) && (m_TSFilter != null))
					{
						ifilter.ApplyFilter(m_TSFilter);
					}
					else
					{
						ifilter.ApplyFilterIfEmpty(this.m_Filter);
						m_TSFilter = null;
					}
					this.m_ActiveControl.TabIndex = 170;
					this.m_ActiveControl.Show();
				}
				// The previous view is only hidden and keeps its parent, so switching back reuses
				// it with its data.
				if (oldControl != null)
					oldControl.Hide();
			}
		}


		#region StatApply
		private void btnApply_Click(object sender, System.EventArgs e)
		{
			ApplyFilter();
		}
		private void ApplyFilter()
		{
			this.m_Filter.StartDate = this.cbxDate.DateStart;
			this.m_Filter.StopDate = this.cbxDate.DateStop;
			this.m_Filter.StartTime = this.cbxTime.TimeStart;

			this.m_Filter.StopTime = this.cbxTime.TimeStop;
			// A stop time of 23:59 is pushed to 23:59:59.990. For example, 23:59:12.500 gains 47
			// seconds, giving 23:59:59.500, and then 490 milliseconds, giving 23:59:59.990.
			if (this.m_Filter.StopTime.Hour == 23 && this.m_Filter.StopTime.Minute == 59)
			{
				this.m_Filter.StopTime = this.m_Filter.StopTime.AddSeconds(59 - this.m_Filter.StopTime.Second);
				this.m_Filter.StopTime = this.m_Filter.StopTime.AddMilliseconds(990 - this.m_Filter.StopTime.Millisecond);
			}

			this.m_Filter.Length = this.tmeLength.Time.TimeOfDay;
			this.m_Filter.ConnType = this.cbxConnType.SelectedIndex == 0 ? -1 : this.cbxConnType.SelectedIndex;
			this.m_Filter.FromCC = this.chkShowTaskData.Checked;
			// The task part is reset on every apply; only a filter handed over from a double-click
			// carries one.
			this.m_Filter.Task = new CGuidString();
			// A null selection and a string Tag both clear the Operator; a string Tag also sets
			// Inner to the number. A CGuidString Tag sets the Operator and clears Inner. A Tag of
			// any other type leaves both values from the previous apply.
			if (this.selItem == null)
			{
				this.m_Filter.Operator = new CGuidString(Guid.Empty, "");
				this.m_Filter.Inner = "";
			}
			else
				if (this.selItem.Tag is string)
				{
					this.m_Filter.Operator = new CGuidString(Guid.Empty, "");
					this.m_Filter.Inner = this.selItem.Tag as string;
				}
				else
					if (this.selItem.Tag is CGuidString)
					{
						this.m_Filter.Operator = this.selItem.Tag as CGuidString;
						this.m_Filter.Inner = "";
					}
			this.m_Filter.Outer = this.txeOuter.Text;
			m_Filter.Comment = this.txtComment.Text.Trim();
			// ifilter is null after a tab change that did not switch views, so it is recovered
			// from the active view here.
			if (ifilter == null && this.m_ActiveControl != null)
				this.ifilter = (IStatControl)this.m_ActiveControl;
			if (ifilter != null)
			{
				// The wait cursor is cleared in finally, so it is removed even when the view's
				// ApplyFilter throws.
				Guid cursorid = ClientStatic.CursorSet(Cursors.WaitCursor, this);
				try
				{
					ifilter.ApplyFilter(this.m_Filter);
				}
				finally
				{
					ClientStatic.CursorClear(cursorid);
				}
			}
		}
		#endregion

		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			// Collapsing leaves 40 pixels, which is the title strip's offset 16 plus its height
			// 24. Expanding restores 144, which adds the 104-pixel pnlShowHide.
			if (this.btnShowHide.ButtonType == EUpDownButtonType.Down)
			{
				this.pnlFilter.SuspendLayout();
				try
				{
					this.pnlShowHide.Hide();
					this.pnlFilter.Height = 40;
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
			else
			{
				this.pnlFilter.SuspendLayout();
				try
				{
					this.pnlFilter.Height = 144;
					this.pnlShowHide.Show();
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
		}




		private void pnlFilterData_Resize(object sender, System.EventArgs e)
		{
			this.pnlFilter.SuspendLayout();
			this.SuspendLayout();
			int marGin = 10;
			this.btnFind.Width = this.btnCancel.Width = 96;
			this.btnFind.Left = this.btnCancel.Left = this.pnlShowHide.Width - btnFind.Width - marGin;
			this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - marGin;

			// Both halves are docked left and share the space beside the buttons. With a width of
			// 608, the buttons go to 608 - 96 - 10 = 502, and each half gets (608 - 96 - 20 + 2) /
			// 2 = 247.
			int s2half = (this.pnlShowHide.Size.Width - this.btnFind.Width - marGin * 2 + 2) / 2;
			try
			{
				this.pnlLeft.Width = s2half;
				this.pnlRight.Width = s2half;
			}
			finally
			{
				this.pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		#region IClientControl Members

		/// <summary>
		/// The header height is the tab panel's height.
		/// </summary>
		public int HeaderHeight
		{
			get { return this.atpTop.Height; }
			set { this.atpTop.Height = value; }
		}

		/// <summary>
		/// ClientShow and ClientHide act only on the active view; views that are already hidden
		/// stay hidden.
		/// </summary>
		public void ClientShow()
		{
			if (this.m_ActiveControl != null)
				this.m_ActiveControl.Show();
		}

		public void ClientHide()
		{
			if (this.m_ActiveControl != null)
				this.m_ActiveControl.Hide();
		}

		#endregion

		/// <summary>
		/// Rereads every filter control and applies the result to the active view.
		/// </summary>
		private void m_StatDiagrams_ShowDiagram(object sender, EventArgs e)
		{
			ApplyFilter();
		}

		private void lanvariaStatControl_Load(object sender, EventArgs e)
		{
			// Skipped in the designer because LoadFilterData queries ClientStatic.CP for users and
			// numbers.
			if (DesignMode)
				return;
			LoadFilterData();
			// Moves the tab panel from the designer's -1 to the journal tab, which runs
			// atpTop_TabChange.
			this.atpTop.ActiveTabIndex = 0;
		}

		private void m_StatDiagrams_ChangeViewMode(object sender, EventArgs e)
		{
			if (sender == null)
				return;
			// The sender is a combo whose SelectedItem is a StatViewMode. The Intervals and
			// Numbers modes disable the subscriber picker, and other modes enable it.
			lanvariaComboBox2 cbx = sender as lanvariaComboBox2;
			switch (((StatViewMode)cbx.SelectedItem).ViewMode)
			{
				case EStatisticsViewMode.Intervals:
				case EStatisticsViewMode.Numbers:
					this.cbxAbonents.Enabled = false;
					break;
				default:
					this.cbxAbonents.Enabled = true;
					break;
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// The shared filter is replaced before anything else, so a later Find starts from the
			// current control values.
			m_Filter = new StatFilter();
			if (ifilter == null && this.m_ActiveControl != null)
				this.ifilter = (IStatControl)this.m_ActiveControl;
			if (ifilter != null)
			{
				Guid cursorid = ClientStatic.CursorSet(Cursors.WaitCursor, this);
				try
				{
					// When CancelRefresh returns true, only the filter object is reset. Otherwise
					// the controls are reloaded from the default filter and that filter is
					// applied.
					if (!ifilter.CancelRefresh())
					{
						LoadFilterData();
						ifilter.ApplyFilter(m_Filter);
					}
				}
				finally
				{
					ClientStatic.CursorClear(cursorid);
				}
			}
		}

		/// <summary>
		/// Stores the detail filter and switches to the journal tab, where the tab handler applies
		/// it.
		/// </summary>
		private void m_StatTimeScale_TimeScaleDblClick(StatFilter filter)
		{
			m_TSFilter = filter;
			atpTop.ActiveTabIndex = 0;
		}

	}
}
