using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.CProperties;
using lanvaria.UI;

namespace galriTra.Office.Stat
{
	/// <summary>
	/// Summary description for lanvariaStatControl.
	/// </summary>
	public class lanvariaStatControl: UserControl, IClientControl
	{
		private lanvariaTabPanel atpTop;
		private System.ComponentModel.IContainer components;

		#region Окно "Диаграмма"

		private galriTra.Office.Stat.StatFrames.StatDiagramsControl m_StatDiagrams;

		#endregion

		#region Окно "Шкала"

		private galriTra.Office.Stat.StatFrames.StatJournalControl m_StatJournal;

		private galriTra.Office.Stat.StatFrames.StatTimeScaleControl m_StatTimeScale;

		// текущая закладка
		private UserControl m_ActiveControl;

		// фильтр
		private StatFilter m_Filter;

		#endregion

		// текущая закладка как получатель фильтра
		private IStatControl ifilter;

		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlTopFilter;
		private galriTra.Controls.lanvariaUpDownButton btnShowHide;
		private System.Windows.Forms.Panel pnlShowHide;
		private galriTra.Controls.lanvariaButton btnCancel;
		private galriTra.Controls.lanvariaButton btnFind;
		private System.Windows.Forms.Panel pnlRight;
		private galriTra.Controls.lanvariaTextEdit2 txeOuter;
		private System.Windows.Forms.Panel pnlLeft;
		private galriTra.Controls.lanvariaComboBox2 cbxConnType;
		private galriTra.Controls.lanvariaTimeEdit tmeLength;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Panel pnlContainer;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private galriTra.Controls.lanvariaLabel lblFilter7;
		private galriTra.Controls.lanvariaLabel lblFilter5;
		private galriTra.Controls.lanvariaLabel lblFilter3;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private galriTra.Controls.lanvariaLabel lblFilter4;
		private galriTra.Controls.lanvariaLabel pnlVert2;
		private galriTra.Controls.lanvariaLabel pnlVert1;
		private galriTra.Controls.lanvariaCalendarComboBox cbxDate;
		private galriTra.Controls.lanvariaTimeComboBox cbxTime;
		private galriTra.Controls.lanvariaCheckBox chkShowTaskData;
		private galriTra.Controls.lanvariaComboCheckSet cbxAbonents;
		private galriTra.Controls.lanvariaTextEdit2 txtComment;
		private galriTra.Controls.lanvariaLabel lblFilter8;

		// цветовая группа
		private EColorGroup m_ColorGroup;

		// выбранный элемент дерева абонентов
		private TreeSimpleItemInfo selItem;

		private string emptyvaluestring = "#< не задано >";
		private string captionAll = lanvaria.Objects.Lang.Get("cli.modules.office.stat.allusersandnumbers", "Все сотрудники и номера");

		public lanvariaStatControl()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SetLanguage();

			// подписка при выборе абонента из дерева
			this.cbxAbonents.QueryDisplayText += new QueryDisplayTextEventHandler(cbxAbonents_QueryDisplayText);
			this.cbxAbonents.BoxTree.NodeSelected += new DoOnNodeSelectedTreeSimple(BoxTree_NodeSelected);
			this.cbxAbonents.BoxTree.NodeDblClicked += new DoOnNodeDblClickedTreeSimple(BoxTree_NodeDblClicked);

			// фильтр
			m_Filter = new StatFilter();

			// закладки
			string s = "";
			// Журнал
			s = lanvaria.Objects.Lang.Get("cli.modules.office.stat.tab.journal", "Журнал");
			atpTop.AddTab( s );
			// Диаграммы
			s = lanvaria.Objects.Lang.Get("cli.modules.office.stat.tab.diagrams", "Диаграммы");
			atpTop.AddTab( s );
			// Шкала времени
			s = lanvaria.Objects.Lang.Get("cli.modules.office.stat.tab.timescale", "Шкала времени");
			atpTop.AddTab( s );
			// Производительность
			s = lanvaria.Objects.Lang.Get("cli.modules.office.stat.tab.performance", "Производительность");

			cbxDate.DateStart = DateTime.Today;
			cbxDate.DateStop = DateTime.Today;
			cbxDate.SetText();
			cbxTime.TimeStart = DateTime.Today.AddHours(8);
			cbxTime.TimeStop = DateTime.Today.AddHours(20);
			cbxTime.SetText();

			// цвета
			this.atpTop.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			this.btnShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			this.btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			
			btnFind.UseColorGroup = true;
			btnFind.ColorGroup = m_ColorGroup;
			btnCancel.UseColorGroup = true; 
			btnCancel.ColorGroup = m_ColorGroup;
			
			pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			lblFilter1.ForeColor = lblFilter2.ForeColor = lblFilter3.ForeColor = lblFilter4.ForeColor = 
				lblFilter5.ForeColor = lblFilter8.ForeColor = lblFilter7.ForeColor = Color.Gray;

			chkShowTaskData.ColorGroup = m_ColorGroup;
			chkShowTaskData.ForeColor = Color.Gray;
			cbxConnType.UseColorGroup = true;
			cbxConnType.ColorGroup = m_ColorGroup;
			cbxDate.UseColorGroup = true;
			cbxDate.ColorGroup = m_ColorGroup;
			cbxTime.UseColorGroup = true;
			cbxTime.ColorGroup = m_ColorGroup;
			tmeLength.UseColorGroup = true;
			tmeLength.ColorGroup = m_ColorGroup;
			txeOuter.UseColorGroup = true;
			txeOuter.ColorGroup = m_ColorGroup;
			cbxAbonents.ColorGroup = m_ColorGroup;
			txtComment.UseColorGroup = true;
			txtComment.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (lanvariaStatControl));
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton5 = new lanvaria.UI.ControlButton();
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
			((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// atpTop
			// 
			this.atpTop.ActiveTabIndex = -1;
			this.atpTop.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.atpTop.Caption = "#Статистика АТС";
			this.atpTop.Cursor = System.Windows.Forms.Cursors.Default;
			this.atpTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.atpTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.pnlTopFilter.Controls.Add(this.btnShowHide);
			this.pnlTopFilter.Controls.Add(this.lblFilter);
			this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
			this.pnlTopFilter.Name = "pnlTopFilter";
			this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
			this.pnlTopFilter.TabIndex = 3;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.lblFilter.Location = new System.Drawing.Point(8, 4);
			this.lblFilter.Name = "lblFilter";
			this.lblFilter.Size = new System.Drawing.Size(63, 15);
			this.lblFilter.TabIndex = 4;
			this.lblFilter.Text = "#Фильтр:";
			// 
			// pnlShowHide
			// 
			this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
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
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
			this.btnCancel.BackColor2 = System.Drawing.Color.White;
			this.btnCancel.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnCancel.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnCancel.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.btnFind.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
			this.btnFind.BackColor2 = System.Drawing.Color.White;
			this.btnFind.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnFind.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnFind.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnFind.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnFind.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnFind.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.btnFind.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnFind.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.cbxAbonents.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			controlButton1.Width = 18;
			this.cbxAbonents.ButtonRight = controlButton1;
			this.cbxAbonents.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.cbxAbonents.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxAbonents.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxAbonents.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxAbonents.EditValue = "";
			this.cbxAbonents.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxAbonents.ForeColor = System.Drawing.Color.Black;
			this.cbxAbonents.Location = new System.Drawing.Point(128, 8);
			this.cbxAbonents.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxAbonents.Name = "cbxAbonents";
			this.cbxAbonents.PopupWindowHeight = 150;
			this.cbxAbonents.ReadOnly = true;
			this.cbxAbonents.SelectionLength = 0;
			this.cbxAbonents.SelectionStart = 0;
			this.cbxAbonents.ShouldUpdateText = false;
			this.cbxAbonents.Size = new System.Drawing.Size(96, 19);
			this.cbxAbonents.TabIndex = 21;
			this.cbxAbonents.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			this.cbxAbonents.ViewOnly = true;
			// 
			// lblFilter8
			// 
			this.lblFilter8.AutoSize = true;
			this.lblFilter8.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter8.Location = new System.Drawing.Point(8, 59);
			this.lblFilter8.Name = "lblFilter8";
			this.lblFilter8.Size = new System.Drawing.Size(104, 13);
			this.lblFilter8.TabIndex = 23;
			this.lblFilter8.Text = "#C комментарием:";
			// 
			// txtComment
			// 
			this.txtComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtComment.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.txtComment.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.txtComment.DisabledBackColor = System.Drawing.Color.Empty;
			this.txtComment.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txtComment.DisabledForeColor = System.Drawing.Color.Empty;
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
			this.txeOuter.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.txeOuter.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.txeOuter.DisabledBackColor = System.Drawing.Color.Empty;
			this.txeOuter.DisabledBorderColor = System.Drawing.Color.Empty;
			this.txeOuter.DisabledForeColor = System.Drawing.Color.Empty;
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
			this.chkShowTaskData.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkShowTaskData.BlockCheckBoxes = false;
			this.chkShowTaskData.CheckByRow = true;
			this.chkShowTaskData.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.chkShowTaskData.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkShowTaskData.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkShowTaskData.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.chkShowTaskData.Gray = false;
			this.chkShowTaskData.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.chkShowTaskData.GrayText = "";
			this.chkShowTaskData.LeftMargin = 3;
			this.chkShowTaskData.Location = new System.Drawing.Point(8, 80);
			this.chkShowTaskData.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.chkShowTaskData.Name = "chkShowTaskData";
			this.chkShowTaskData.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.chkShowTaskData.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.chkShowTaskData.RectSize = 13;
			this.chkShowTaskData.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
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
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert2.Location = new System.Drawing.Point(230, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 92);
			this.pnlVert2.TabIndex = 30;
			// 
			// lblFilter7
			// 
			this.lblFilter7.AutoSize = true;
			this.lblFilter7.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter7.Location = new System.Drawing.Point(8, 35);
			this.lblFilter7.Name = "lblFilter7";
			this.lblFilter7.Size = new System.Drawing.Size(97, 13);
			this.lblFilter7.TabIndex = 22;
			this.lblFilter7.Text = "#Внешний номер:";
			// 
			// lblFilter5
			// 
			this.lblFilter5.AutoSize = true;
			this.lblFilter5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter5.Location = new System.Drawing.Point(8, 11);
			this.lblFilter5.Name = "lblFilter5";
			this.lblFilter5.Size = new System.Drawing.Size(120, 13);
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
			this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			controlButton2.Width = 16;
			this.cbxTime.ButtonRight = controlButton2;
			this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.Date;
			this.cbxTime.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxTime.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxTime.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxTime.EditValue = "8:00 - 20:00";
			this.cbxTime.ForeColor = System.Drawing.Color.Black;
			this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxTime.Location = new System.Drawing.Point(124, 32);
			this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTime.Name = "cbxTime";
			this.cbxTime.SelectedIndex = -1;
			this.cbxTime.SelectedItem = null;
			this.cbxTime.SelectedText = "";
			this.cbxTime.SelectionLength = 0;
			this.cbxTime.SelectionStart = 0;
			this.cbxTime.Size = new System.Drawing.Size(116, 19);
			this.cbxTime.TabIndex = 12;
			this.cbxTime.Text = "8:00 - 20:00";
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
			this.cbxDate.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
			controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
			controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
			controlButton3.Width = 16;
			this.cbxDate.ButtonRight = controlButton3;
			this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.Date;
			this.cbxDate.DateStart = new System.DateTime(2008, 12, 23, 0, 0, 0, 0);
			this.cbxDate.DateStop = new System.DateTime(2008, 12, 23, 23, 59, 59, 964);
			this.cbxDate.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxDate.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxDate.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxDate.EditValue = "23.12.2008 - 23.12.2008";
			this.cbxDate.ForeColor = System.Drawing.Color.Black;
			this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxDate.Location = new System.Drawing.Point(124, 8);
			this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxDate.Mask = "00.00.0000 - 00.00.0000";
			this.cbxDate.Name = "cbxDate";
			this.cbxDate.SelectedIndex = -1;
			this.cbxDate.SelectedItem = null;
			this.cbxDate.SelectedText = "";
			this.cbxDate.SelectionLength = 0;
			this.cbxDate.SelectionStart = 0;
			this.cbxDate.Size = new System.Drawing.Size(116, 19);
			this.cbxDate.TabIndex = 11;
			this.cbxDate.Text = "23.12.2008 - 23.12.2008";
			this.cbxDate.UseLeftDots = false;
			// 
			// tmeLength
			// 
			this.tmeLength.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tmeLength.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton4.ButtonDown = null;
			controlButton4.ButtonHover = null;
			controlButton4.ButtonUp = null;
			controlButton4.Width = 20;
			this.tmeLength.ButtonRight = controlButton4;
			this.tmeLength.ColorGroup = galriTra.Controls.EColorGroup.Standard;
			this.tmeLength.DisabledBackColor = System.Drawing.Color.Empty;
			this.tmeLength.DisabledBorderColor = System.Drawing.Color.Empty;
			this.tmeLength.DisabledForeColor = System.Drawing.Color.Empty;
			this.tmeLength.EditValue = new System.DateTime(2006, 3, 28, 0, 0, 0, 0);
			this.tmeLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.tmeLength.Location = new System.Drawing.Point(124, 80);
			this.tmeLength.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.tmeLength.Name = "tmeLength";
			this.tmeLength.SelectionLength = 0;
			this.tmeLength.SelectionStart = 0;
			this.tmeLength.Size = new System.Drawing.Size(116, 20);
			this.tmeLength.TabIndex = 14;
			this.tmeLength.Text = "00:00:00";
			this.tmeLength.Time = new System.DateTime(2012, 12, 2, 0, 0, 0, 0);
			this.tmeLength.UseColorGroup = false;
			// 
			// cbxConnType
			// 
			this.cbxConnType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxConnType.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton5.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonDown")));
			controlButton5.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonHover")));
			controlButton5.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonUp")));
			controlButton5.Width = 16;
			this.cbxConnType.ButtonRight = controlButton5;
			this.cbxConnType.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxConnType.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxConnType.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxConnType.EditValue = "#Все";
			this.cbxConnType.ForeColor = System.Drawing.Color.Black;
			this.cbxConnType.HighLightColor = System.Drawing.Color.Empty;
			this.cbxConnType.Location = new System.Drawing.Point(124, 56);
			this.cbxConnType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxConnType.Name = "cbxConnType";
			this.cbxConnType.ReadOnly = true;
			this.cbxConnType.SelectedIndex = 0;
			this.cbxConnType.SelectedItem = "#Все";
			this.cbxConnType.SelectedText = "";
			this.cbxConnType.SelectionLength = 0;
			this.cbxConnType.SelectionStart = 0;
			this.cbxConnType.Size = new System.Drawing.Size(116, 19);
			this.cbxConnType.TabIndex = 13;
			this.cbxConnType.Text = "#Все";
			this.cbxConnType.UseLeftDots = false;
			this.cbxConnType.ViewOnly = true;
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert1.Location = new System.Drawing.Point(246, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(2, 92);
			this.pnlVert1.TabIndex = 30;
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter3.Location = new System.Drawing.Point(8, 59);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(36, 13);
			this.lblFilter3.TabIndex = 13;
			this.lblFilter3.Text = "#Тип:";
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter2.Location = new System.Drawing.Point(8, 35);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(50, 13);
			this.lblFilter2.TabIndex = 12;
			this.lblFilter2.Text = "#Время:";
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(43, 13);
			this.lblFilter1.TabIndex = 11;
			this.lblFilter1.Text = "#Дата:";
			// 
			// lblFilter4
			// 
			this.lblFilter4.AutoSize = true;
			this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter4.Location = new System.Drawing.Point(8, 83);
			this.lblFilter4.Name = "lblFilter4";
			this.lblFilter4.Size = new System.Drawing.Size(115, 13);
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
			this.pnlContainer.Size = new System.Drawing.Size(608, 236);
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
			this.pnlTopFilter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).EndInit();
			this.pnlShowHide.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.pnlRight.PerformLayout();
			this.pnlLeft.ResumeLayout(false);
			this.pnlLeft.PerformLayout();
			this.pnlBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Установка языка

		/// <summary>
		/// Установка языка контрола
		/// </summary>
		private void SetLanguage()
		{
			emptyvaluestring = lanvaria.Objects.Lang.Get("cli.modules.office.stat.notset", "< не задано >");

			// Статистика АТС
			atpTop.Caption = lanvaria.Objects.Lang.Get("cli.modules.office.stat.tab.header", "Статистика АТС");

			#region Фильтр

			// Заголовок словаря фильтров
			lblFilter.Text = lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр:");

			// Внешний номер
			lblFilter7.Text = lanvaria.Objects.Lang.Get("cli.filter.extnumber", "Внешний номер:");

			// С комментарием
			lblFilter8.Text = lanvaria.Objects.Lang.Get("cli.filter.withcomment", "С комментарием:");

			// Внутренний абонент
			lblFilter5.Text = lanvaria.Objects.Lang.Get("cli.filter.intabonent", "Внутренний абонент:");

			// Тип:
			lblFilter3.Text = lanvaria.Objects.Lang.Get("cli.filter.type", "Тип:");
			
			// Время:
			lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.time", "Время:");

			// Дата:
			lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.date", "Дата:");

			// Время в разговоре:
			lblFilter4.Text = lanvaria.Objects.Lang.Get("cli.filter.talktime", "Время в разговоре:");

			// Показывать данные  по задачам
			chkShowTaskData.Text = lanvaria.Objects.Lang.Get("cli.modules.office.stat.labels.showtasks", "Показывать данные  по задачам");

			// Найти
			btnFind.Text = lanvaria.Objects.Lang.Get("cli.buttons.find", "Найти");

			// Отменить
			btnCancel.Text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отменить");

			// Все
			cbxConnType.EditValue = lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.all", "Все");
			cbxConnType.Properties.Items.Clear();
			cbxConnType.Properties.Items.AddRange(
				new object[] {
								 lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.all", "Все"),
								 lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.incoming", "Входящие"),
								 lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.outcoming", "Исходящие"),
								 lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.internal", "Внутренние"),
								 lanvaria.Objects.Lang.Get("cli.modules.office.stat.sets.conntype.conference", "Конференции")
							 });
			#endregion
		}
		#endregion

		/// <summary>
		/// Выбор элемента в дереве фильтров
		/// В этом событии записываем нажатый узел, чтоб потом обработать в клике (если нужно),
		/// т.к. этот обработчик будет вызываться и при самой загрузке
		/// </summary>
		/// <param name="item"></param>
		private void BoxTree_NodeSelected(TreeSimpleItemInfo item)
		{
			if (item.Tag != null)
				selItem = item;
		}

		/// <summary>
		/// Выделенный элемент не выбран при даблклике, поэтому перегружаем его
		/// </summary>
		/// <param name="item"></param>
		private void BoxTree_NodeDblClicked(TreeSimpleItemInfo item)
		{
			if (item.Tag != null)
				cbxAbonents.ClosePopup();
		}

		/// <summary>
		/// Показыаем нужный тест
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbxAbonents_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			if (this.selItem == null)
				e.DisplayText = this.captionAll;
			else 
				e.DisplayText = this.selItem.Text;
		}

		/// <summary>
		/// Заполнение данных фильтра
		/// </summary>
		private void LoadFilterData()
		{
			// ФИО операторов
			GuidStringItemCollection I = ClientStatic.CP.Info_GetAllUsersGS();
			I.Sort();

			// Номера АТС
			System.Collections.ArrayList A = ClientStatic.CP.Info_GetAllPBXNumbersInString();
			A.Sort();

			// загрузка дерева абонентов
			this.cbxAbonents.BoxTree.ItemHeight = 18;
			this.cbxAbonents.BoxTree.DrawCheckBoxes = false;

			this.cbxAbonents.BoxTree.Items.Clear();

			// Все сотуднкики и номера
			TreeSimpleItemInfo itm = new TreeSimpleItemInfo();
			itm.Text = this.captionAll;
			itm.Parent = null;
			itm.Visible = true;
			itm.Opened = true;
			itm.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			itm.Selected = true;
			itm.ForeColor = Color.Black;
			itm.Tag = new lanvaria.Objects.CGuidString(System.Guid.Empty, "");
			this.cbxAbonents.BoxTree.Items.Add(itm);
			this.selItem = itm;
		
			// сотрудники
			itm = new TreeSimpleItemInfo();
			itm.Text = lanvaria.Objects.Lang.Get("cli.modules.office.stat.users", "Сотрудники") + "...";
			itm.Parent = null;
			itm.Visible = true;
			itm.Opened = true;
			itm.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			itm.Selected = false;
			itm.ForeColor = Color.DimGray;
			itm.Tag = null;
			this.cbxAbonents.BoxTree.Items.Add(itm);

			for(int i = 0; i < I.Count; i++)
			{
				TreeSimpleItemInfo n = new TreeSimpleItemInfo();
				n.Text = I[i].Name;
				n.Parent = null;
				n.Visible = true;
				n.Opened = false;
				n.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				n.Selected = false;
				n.ForeColor = Color.Black;
				n.Tag = I[i];
				itm.Children.Add(n);
			}

			// номера АТС
			itm = new TreeSimpleItemInfo();
			itm.Text = lanvaria.Objects.Lang.Get("cli.modules.office.stat.numbers", "Номера") + "...";
			itm.Parent = null;
			itm.Visible = true;
			itm.Opened = true;
			itm.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
			itm.Selected = false;
			itm.ForeColor = Color.DimGray;
			itm.Tag = null;
			this.cbxAbonents.BoxTree.Items.Add(itm);

			for(int i = 0; i < A.Count; i++)
			{
				TreeSimpleItemInfo n = new TreeSimpleItemInfo();
				n.Text = A[i] as string;
				n.Parent = null;
				n.Visible = true;
				n.Opened = false;
				n.Color = ClientColors.c_GridVertLineColor[(int)m_ColorGroup];
				n.Selected = false;
				n.ForeColor = Color.Black;
				n.Tag = n.Text == null ? "" : n.Text;
				itm.Children.Add(n);
			}

			this.cbxAbonents.AutoHeight = false;
			this.cbxAbonents.PopupWindowHeight = 300;
			this.cbxAbonents.Redraw();
			this.cbxAbonents.RedrawFull();


			// Дата и время
			cbxDate.DateStart = m_Filter.StartDate;
			cbxDate.DateStop = m_Filter.StopDate;
			cbxDate.SetText();
			cbxTime.TimeStart = m_Filter.StartTime;
			cbxTime.TimeStop = m_Filter.StopTime;
			cbxTime.SetText();

			// Внешний номер
			txeOuter.Text = m_Filter.Outer;	

			// Время в разговоре
			tmeLength.Time = new DateTime(1,1,1,0,0,1);

			// Тип
			cbxConnType.SelectedIndex = 0;

		}

		/// <summary>
		/// выбор закладки
		/// </summary>
		private void atpTop_TabChange(object sender, System.EventArgs e)
		{
			UserControl oldVal = m_ActiveControl;
			m_ActiveControl = null;

			// Включаем комбобокс операторов по умолчанию, т.к. в Диаграмах (кроме диаграммы2 аналогичные таймдиаграммам) вообще отключается его.
			this.cbxAbonents.Enabled = true;

			switch (atpTop.ActiveTabIndex)
			{
				case 0:
					if (m_StatJournal == null)
						m_StatJournal = new StatFrames.StatJournalControl();
					m_ActiveControl = m_StatJournal;
					break;
				case 1:
					if (m_StatDiagrams == null)
					{
						m_StatDiagrams = new StatFrames.StatDiagramsControl();
						m_StatDiagrams.ShowDiagram += new EventHandler(this.m_StatDiagrams_ShowDiagram);
						m_StatDiagrams.ChangeViewMode += new EventHandler(this.m_StatDiagrams_ChangeViewMode);
						m_StatDiagrams.DiagramDblClick += new galriTra.Office.Stat.StatFrames.FilterDetailEventHandler(this.m_StatTimeScale_TimeScaleDblClick);
					}
					m_ActiveControl = m_StatDiagrams;
					break;
				case 2:
					if (m_StatTimeScale == null)
					{
						m_StatTimeScale = new StatFrames.StatTimeScaleControl();
						m_StatTimeScale.TimeScaleDblClick += new galriTra.Office.Stat.StatFrames.FilterDetailEventHandler(this.m_StatTimeScale_TimeScaleDblClick);
					}
					m_ActiveControl = m_StatTimeScale;
					break;
				default:
					m_ActiveControl = null;
					break;
			}

			ifilter = null;
			if (m_ActiveControl != oldVal)
			{
				if (m_ActiveControl != null)
				{
					ifilter = m_ActiveControl as IStatControl;

					m_ActiveControl.Parent = pnlContainer;
					m_ActiveControl.Dock = DockStyle.Fill;
					if (m_ActiveControl == m_StatJournal && m_TSFilter != null)
					{
						ifilter.ApplyFilter(m_TSFilter);
						// из фильтра m_TSFilter
					}
					else
					{
						ifilter.ApplyFilterIfEmpty(m_Filter);
						// из основного фильтра m_Filter
						m_TSFilter = null;
					}

					m_ActiveControl.TabIndex = 170;
					m_ActiveControl.Show();
				}
				if (oldVal != null)
				{
					oldVal.Hide();
				}
			}
		}

		/// <summary>
		/// обновить данные в текущей закладке
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)
		{
			ApplyFilter();
		}
		
		/// <summary>
		/// Применяем фильтр
		/// </summary>
		private void ApplyFilter()
		{
			m_Filter.StartDate = cbxDate.DateStart;
			m_Filter.StopDate = cbxDate.DateStop;
			m_Filter.StartTime = cbxTime.TimeStart;
			m_Filter.StopTime = cbxTime.TimeStop;

			if (m_Filter.StopTime.Hour == 23 && m_Filter.StopTime.Minute == 59)
			{
				m_Filter.StopTime = m_Filter.StopTime.AddSeconds(59 - m_Filter.StopTime.Second);
				m_Filter.StopTime = m_Filter.StopTime.AddMilliseconds(990 - m_Filter.StopTime.Millisecond);
			}

			m_Filter.Length = this.tmeLength.Time.TimeOfDay;
			m_Filter.ConnType = 
				cbxConnType.SelectedIndex == 0 ? -1 
				: cbxConnType.SelectedIndex;
			m_Filter.ShowConference = -1;
			switch (m_Filter.ConnType)
			{
				case -1:
				case 0:
				case 2:
					m_Filter.ShowFailed = 1;
					break;
				case 1:
				default :
					m_Filter.ShowFailed = 0;
					break;
			}
			m_Filter.FromCC = chkShowTaskData.Checked;
			m_Filter.Task = new lanvaria.Objects.CGuidString();

			// Оператор
			if (this.selItem == null)
			{
				m_Filter.Operator = new lanvaria.Objects.CGuidString(System.Guid.Empty, "");
				m_Filter.Inner = "";
			}
			else 
				if (this.selItem.Tag is string)
				{
					m_Filter.Operator = new lanvaria.Objects.CGuidString(System.Guid.Empty, "");
					m_Filter.Inner = this.selItem.Tag as string;
				}
			else 
				if (this.selItem.Tag is lanvaria.Objects.CGuidString)
			{
				m_Filter.Operator = this.selItem.Tag as lanvaria.Objects.CGuidString;
				m_Filter.Inner = "";
			}

			// Внешний номер
			m_Filter.Outer = txeOuter.Text;

			// Комментарий
			m_Filter.Comment = txtComment.Text.Trim();

			if (this.ifilter == null && m_ActiveControl != null)
				ifilter = m_ActiveControl as IStatControl;
			if (this.ifilter != null)
			{
				Guid csID = ClientStatic.CursorSet(Cursors.WaitCursor, this);
				try
				{
					ifilter.ApplyFilter(m_Filter);
				}
				finally
				{
					ClientStatic.CursorClear(csID);
				}
			}
		}

		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			if (btnShowHide.ButtonType == EUpDownButtonType.Down)
			{
				this.pnlFilter.SuspendLayout();
				try
				{
					pnlShowHide.Hide();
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
					pnlShowHide.Show();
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
			int BtnL = 10;
			this.btnFind.Width = this.btnCancel.Width = 96;
			this.btnFind.Left = this.btnCancel.Left = this.pnlShowHide.Width - this.btnFind.Width - BtnL;
			this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - BtnL;

			int PL = (this.pnlShowHide.Size.Width - this.btnFind.Width- BtnL * 2 + 2 ) / 2;
			try
			{
				this.pnlLeft.Width = PL;
				this.pnlRight.Width = PL;
			}
			finally
			{
				this.pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		// доступ к верхней части
		public int HeaderHeight
		{
			get { return atpTop.Height; }
			set { atpTop.Height = value; }
		}


		#region IClientControl Members

		/// <summary>
		/// вызывается при показе таблицы
		/// </summary>
		public void ClientShow()
		{
			if (m_ActiveControl != null)
				m_ActiveControl.Show();
		}
		public void ClientHide()
		{
			if (m_ActiveControl != null)
				m_ActiveControl.Hide();
		}

		#endregion

		private void m_StatDiagrams_ShowDiagram(object sender, System.EventArgs e)
		{
			ApplyFilter();
		}

		private void lanvariaStatControl_Load(object sender, System.EventArgs e)
		{
			// экан дизайнера
			if (this.DesignMode)
				return;

			// загрузка фильтров данных
			LoadFilterData();

			// вывод окна Журнала при первом запуске
			atpTop.ActiveTabIndex = 0;
		}

		private void m_StatDiagrams_ChangeViewMode(object sender, System.EventArgs e)
		{
			if (sender == null)
				return;

			lanvariaComboBox2 cb = sender as lanvariaComboBox2;
			switch (((StatViewMode)cb.SelectedItem).ViewMode)
			{
					// Диаграммы сотрудников дня
				case EStatisticsViewMode.operators_day:
					// Диаграммы номеров АТС
				case EStatisticsViewMode.pbxnumbers_day:
					// Отключаем фильтр по операторам
					this.cbxAbonents.Enabled = false;
					break;
					// Все остальные диаграммы
				default:
					this.cbxAbonents.Enabled = true;
					break;

			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// пересоздадим фильтр с пустыми значениями
			m_Filter = new StatFilter();

			if (this.ifilter == null && m_ActiveControl != null)
				ifilter = m_ActiveControl as IStatControl;
			if (this.ifilter != null)
			{
				Guid csID = ClientStatic.CursorSet(Cursors.WaitCursor, this);
				try
				{
					// если остановилась генерация журнала, ничего более не делаем
					if (!ifilter.CancelRefresh())
					{
						// обнуляем данные фильтра
						LoadFilterData();
						ifilter.ApplyFilter(m_Filter);
					}
				}
				finally
				{
					ClientStatic.CursorClear(csID);
				}
			}
		}

		StatFilter m_TSFilter = null;
		// данный метод выполняется с вкладки ТаймСкале (где вызывается данное событие)
		// необходимо отобразить вкладку Журнал
		// создать группу и значения фильтра для группы TableGroupTS и
		//	применить его
		private void m_StatTimeScale_TimeScaleDblClick(StatFilter filter)
		{
			m_TSFilter = filter;
			atpTop.ActiveTabIndex = 0;
		}
	}
}
