/*
 * Shows answer statistics for one element of a call task's talk-script dialog form, as a pie chart
 * or a histogram. Choosing a task in cbxTasks loads its talk script into the script editor and
 * rebuilds the operator filter. Selecting the same form object twice in the editor loads that
 * form's statistic controls into cbxElement and hides the editor again. Pressing Show sends the
 * task, form, element, date, time and operator filters to the server and draws the returned rows
 * in the diagram that suits the element type. The editor and both diagrams share one panel, and
 * ShowFrame keeps at most one of them visible; the button bar toggles the editor and exports the
 * visible diagram as JPEG.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.TaskManagerSpace;
using galriTra.Controls;
using galriTra.CallCenter;
using galriTra.Management.ScriptRedactors;

namespace galriTra.CallCenter.Reports
{
	/// <summary>
	/// Сводка по скриптам
	/// </summary>
	public class CCTalkStat : UserControl, IClientControl, IClientKeyDown
	{
		#region property
		/// <summary>
		/// Task selector; its CGuidString items are reloaded from the server each time its list
		/// opens.
		/// </summary>
		private lanvariaComboBox2  cbxTasks;
		private lanvariaLabel      lblTask;
        private lanvariaButton btnShow;
		private Panel pnlRight;
		private lanvariaTimeComboBox cbxTime;
		private lanvariaCalendarComboBox cbxDate;
		private Panel pnlLeft;
		/// <summary>
		/// Operator filter; item 0 is a blank entry and the rest are the chosen task's operators.
		/// </summary>
		private lanvariaComboBox2 cbxOperator;
		private System.ComponentModel.Container components = null;
		#endregion 

		#region field
		/// <summary>
		/// Color group that the constructor uses to index the ClientColors tables for panels,
		/// buttons and combo boxes.
		/// </summary>
		private EColorGroup     m_ColorGroup   = EColorGroup.Blue;
		/// <summary>
		/// Prefix of the localization keys for this report's own strings.
		/// </summary>
		private string          m_LangPref     = "cli.modules.cc.reports.";
        private Panel pnl;
        /// <summary>
        /// Object from the previous selection event in the script editor; a second consecutive
        /// event with the same dialog-form object picks that form.
        /// </summary>
        private lanvaria.Objects.CObject lastSelectedObject = null;
        /// <summary>
        /// Script editor, built in the constructor rather than the designer and docked into pnl
        /// beside the two diagrams.
        /// </summary>
        private ScriptRedactor talkScript = null;
        /// <summary>
        /// Form picked in the script editor; btnShow_Click reads its subscription lists to turn
        /// answer ids into labels.
        /// </summary>
        private lanvaria.Service.ScriptLogicSpace.Talk.Form.DataForm m_Form = null;
        private lanvariaHistogramm diagHisto = null;
        private lanvariaCircleDiagramm diagCircle = null;
        private lanvariaButtonBar buttonBar;
        /// <summary>
        /// cbxTasks index captured when its list opens, so SelectedIndexChanged can ignore a choice
        /// of the same position.
        /// </summary>
        private int oldSelectedIndex = -1;
        /// <summary>
        /// Element selector, filled with the picked form's statistic controls and drawn by
        /// cbxElement_DrawItem and cbxElement_Paint.
        /// </summary>
        private lanvariaComboBox2 cbxElement;

        /// <summary>
        /// Id of the picked form, passed to the server statistic query.
        /// </summary>
        private Guid m_FormId = Guid.Empty;
        /// <summary>
        /// Highlight color for element list rows; Color.Empty means it has not been computed yet,
        /// see cbxElement_DrawItem.
        /// </summary>
        private Color m_HighLightColor = Color.Empty;
        private Panel pnlFilter;
        private Panel pnlShowHide;
        private lanvariaLabel pnlVert1;
        private Panel pnlTopFilter;
        private lanvariaLabel lblFilter;
        private Panel BackPanel;
        /// <summary>
        /// Collapses or expands the filter rows, see btnShowHide_Click.
        /// </summary>
        private lanvariaUpDownButton btnShowHide;
        private lanvariaLabel lblFilter4;
        private lanvariaLabel lblFilter3;
        private lanvariaLabel lblFilter2;
        private lanvariaLabel lblFilter1;
        private lanvariaLabel pnlVert2;
        #endregion


        #region construct & distruct
		/// <summary>
		/// Конструктор
		/// </summary>
        public CCTalkStat()
        {
            // Необходимый метод для поддержки конструктора
            InitializeComponent();
            
            // Replaces the designer placeholder captions with localized texts.
            SetLanguage();
            // Default period is today, from midnight to 23.9999 hours later (about 23:59:59.6).
            // This overrides the fixed dates set in the designer.
            cbxDate.DateStart = DateTime.Today;
            cbxDate.DateStop = DateTime.Today.AddHours(23.9999f);
            cbxDate.SetText();

            // Both diagrams fill pnl; ShowFrame decides which one is visible.
            diagCircle.Dock = DockStyle.Fill;
            diagHisto.Dock = DockStyle.Fill;

            #region ScriptEditor
            // The editor is configured in code with fixed colors, fonts and sizes, and is used
            // only to pick a form.
            talkScript = new ScriptRedactor(BaseReportControl.ColorGroup);


            // Свойства
            talkScript.ActiveUserName = Lang.Get(m_LangPref + "defaultusername","Администратор");
            talkScript.BackColor = Color.White;
            talkScript.ColorBack = Color.White;
            talkScript.ColorBackObjGrad1 = Color.White;
            talkScript.ColorBackObjGrad2 = Color.LightSteelBlue;
            talkScript.ColorLineDefault = Color.Gray;
            talkScript.ColorLineFalse = Color.DarkRed;
            talkScript.ColorLineMenu = Color.Gray;
            talkScript.ColorLineNormal = Color.Gray;
            talkScript.ColorLineSign = Color.Black;
            talkScript.ColorLineSignBack = Color.LightYellow;
            talkScript.ColorLineSignFont = Color.Black;
            talkScript.ColorLineTrue = Color.DarkGreen;
            talkScript.ColorMovingObjectBorder = Color.FromArgb(0, 255, 255, 127);
            talkScript.ColorMovingTransferNo = Color.FromArgb(0, 0, 255, 255);
            talkScript.ColorMovingTransferYes = Color.FromArgb(0, 255, 127, 255);
            talkScript.ColorObjectBorder = Color.Black;
            talkScript.ColorSelectedObjectBorder = Color.Black;
            talkScript.ColorSelectionDashedRect = Color.Black;
            talkScript.ColorTitleFont = Color.Black;
            talkScript.DefaultLineType = ETransferLineType.Over;
            talkScript.LineSignFont = new Font("Arial", 7);
            talkScript.Location = new Point(312, 8);
            talkScript.MaxTitleWidth = 150;
            talkScript.ModifiedFlag = false;
            talkScript.Name = "talkScript";
            talkScript.ObjectSizeX = 32;
            talkScript.ObjectSizeY = 32;
            talkScript.ScriptType = EScriptType.talkShema;
            talkScript.SchemaMaxHeight = 350;
            talkScript.SchemaMaxWidth = 350;
            talkScript.ScriptH = null;
            talkScript.ScrollAdd = 100;
            talkScript.ScrollPixel = 1;
            talkScript.ScrollSmall = 20;
            talkScript.Size = new Size(112, 104);
            talkScript.TabIndex = 2;
            talkScript.TitleFont = new Font("Arial", 8);
            // Stays hidden until the choice button calls ShowFrame(1).
            talkScript.Visible = false;

            // Событие
            talkScript.OnChangeSelection += new ChangeSelection_handler(talkScript_OnChangeSelection);

            // Расположение
            talkScript.Dock = DockStyle.Fill;
            // Adding the editor to pnl lets it share one area with the two diagrams.
            this.pnl.Controls.Add(this.talkScript);
            #endregion

            #region buttonBar
            string buttonText = Lang.Get("cli.buttons.choice", "Выбор");
            // Tag 1 is the choice/hide toggle and has no shortcut; the tags must match the cases
            // in buttonBar_OnButtonPressed.
            buttonBar.LeftButtons.Add( new galriTra.Controls.ButtonProperty(buttonText, "", Keys.None, 1 ));
            buttonText = Lang.Get("cli.buttons.export", "Экспорт");
            // Tag 101 is export, bound to F10.
            buttonBar.RightButtons.Add(new ButtonProperty(buttonText, "F10", Keys.F10, 101));
            #endregion

            #region установка цвета
            // Each ClientColors table is indexed by the numeric value of the color group.
            pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            btnShow.UseColorGroup = true;
            btnShow.ColorGroup = m_ColorGroup;

            pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor = this.lblFilter4.ForeColor = Color.Gray;

            cbxTasks.UseColorGroup = true;
            cbxTasks.ColorGroup = m_ColorGroup;
            cbxDate.UseColorGroup = true;
            cbxDate.ColorGroup = m_ColorGroup;
            cbxTime.UseColorGroup = true;
            cbxTime.ColorGroup = m_ColorGroup;

            cbxElement.UseColorGroup = true;
            cbxElement.ColorGroup = m_ColorGroup;
            cbxOperator.UseColorGroup = true;
            cbxOperator.ColorGroup = m_ColorGroup;

            #endregion 

        }
		/// <summary>
		/// Освобождает все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion 


		#region Component Designer generated code
		/// <summary> 
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.cbxTasks = new galriTra.Controls.lanvariaComboBox2();
            this.lblTask = new galriTra.Controls.lanvariaLabel();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
            this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
            this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxOperator = new galriTra.Controls.lanvariaComboBox2();
            this.cbxElement = new galriTra.Controls.lanvariaComboBox2();
            this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnl = new System.Windows.Forms.Panel();
            this.diagCircle = new galriTra.Controls.lanvariaCircleDiagramm();
            this.diagHisto = new galriTra.Controls.lanvariaHistogramm();
            this.BackPanel = new System.Windows.Forms.Panel();
            this.pnlFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxTasks.Properties)).BeginInit();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxTime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxDate.Properties)).BeginInit();
            this.pnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxOperator.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxElement.Properties)).BeginInit();
            this.pnlTopFilter.SuspendLayout();
            this.pnl.SuspendLayout();
            this.BackPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.cbxTasks);
            this.pnlFilter.Controls.Add(this.lblTask);
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(640, 123);
            this.pnlFilter.TabIndex = 3;
            // 
            // cbxTasks
            // 
            this.cbxTasks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTasks.EditValue = "";
            this.cbxTasks.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxTasks.Location = new System.Drawing.Point(88, 13);
            this.cbxTasks.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTasks.Name = "cbxTasks";
            this.cbxTasks.Properties.AllowFocused = false;
            this.cbxTasks.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTasks.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxTasks.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxTasks.Properties.Appearance.Options.UseFont = true;
            this.cbxTasks.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxTasks.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTasks.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxTasks.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxTasks.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTasks.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxTasks.Properties.AutoHeight = false;
            this.cbxTasks.Properties.DropDownRows = 20;
            this.cbxTasks.Properties.ShowPopupShadow = false;
            this.cbxTasks.Properties.Sorted = true;
            this.cbxTasks.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxTasks.Size = new System.Drawing.Size(408, 19);
            this.cbxTasks.TabIndex = 3;
            this.cbxTasks.UseLeftDots = false;
            this.cbxTasks.SelectedIndexChanged += new System.EventHandler(this.cbxTasks_SelectedIndexChanged);
            this.cbxTasks.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxTasks_QueryPopUp);
            // 
            // lblTask
            // 
            this.lblTask.AutoSize = true;
            this.lblTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTask.Location = new System.Drawing.Point(16, 16);
            this.lblTask.Name = "lblTask";
            this.lblTask.Size = new System.Drawing.Size(52, 16);
            this.lblTask.TabIndex = 2;
            this.lblTask.Text = "#Задача:";
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(228)))));
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 64);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(608, 59);
            this.pnlShowHide.TabIndex = 1;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(220)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.White;
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnShow.ColorGroup = default(galriTra.Controls.EColorGroup);
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(489, 27);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.cbxTime);
            this.pnlRight.Controls.Add(this.cbxDate);
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.lblFilter3);
            this.pnlRight.Controls.Add(this.lblFilter4);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 59);
            this.pnlRight.TabIndex = 1;
            // 
            // cbxTime
            // 
            this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTime.AutoUpdateEditValue = false;
            this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxTime.EditValue = "8:00 - 20:00";
            this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxTime.Location = new System.Drawing.Point(72, 32);
            this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.Properties.AllowFocused = false;
            this.cbxTime.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTime.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxTime.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxTime.Properties.Appearance.Options.UseFont = true;
            this.cbxTime.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxTime.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTime.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxTime.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxTime.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxTime.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxTime.Properties.AutoHeight = false;
            this.cbxTime.Properties.DropDownRows = 20;
            this.cbxTime.Properties.ShowPopupShadow = false;
            this.cbxTime.Size = new System.Drawing.Size(160, 19);
            this.cbxTime.TabIndex = 5;
            this.cbxTime.TimeStart = new System.DateTime(2007, 4, 10, 8, 0, 0, 0);
            this.cbxTime.TimeStop = new System.DateTime(2007, 4, 10, 20, 0, 0, 0);
            this.cbxTime.UseLeftDots = false;
            // 
            // cbxDate
            // 
            this.cbxDate.AllowEdit = true;
            this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxDate.DateStart = new System.DateTime(2007, 4, 10, 0, 0, 0, 0);
            this.cbxDate.DateStop = new System.DateTime(2007, 4, 10, 23, 59, 59, 964);
            this.cbxDate.EditValue = "10.04.2007 - 10.04.2007";
            this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxDate.Location = new System.Drawing.Point(72, 8);
            this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDate.Name = "cbxDate";
            this.cbxDate.Properties.AllowFocused = false;
            this.cbxDate.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDate.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxDate.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxDate.Properties.Appearance.Options.UseFont = true;
            this.cbxDate.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxDate.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDate.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxDate.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxDate.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDate.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxDate.Properties.AutoHeight = false;
            this.cbxDate.Properties.DropDownRows = 20;
            this.cbxDate.Properties.Mask.EditMask = "99.99.0000 - 99.99.0000";
            this.cbxDate.Properties.Mask.MaskType = galriTra.Controls.EMaskType.Simple;
            this.cbxDate.Properties.Mask.PlaceHolder = ' ';
            this.cbxDate.Properties.ShowPopupShadow = false;
            this.cbxDate.Size = new System.Drawing.Size(160, 19);
            this.cbxDate.TabIndex = 4;
            this.cbxDate.UseLeftDots = false;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(3, 48);
            this.pnlVert2.TabIndex = 2;
            // 
            // lblFilter4
            // 
            this.lblFilter4.AutoSize = true;
            this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter4.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter4.Location = new System.Drawing.Point(8, 35);
            this.lblFilter4.Name = "lblFilter4";
            this.lblFilter4.Size = new System.Drawing.Size(48, 16);
            this.lblFilter4.TabIndex = 1;
            this.lblFilter4.Text = "#Время:";
            // 
            // lblFilter3
            // 
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter3.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter3.Location = new System.Drawing.Point(8, 11);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(40, 16);
            this.lblFilter3.TabIndex = 0;
            this.lblFilter3.Text = "#Дата:";
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.cbxOperator);
            this.pnlLeft.Controls.Add(this.cbxElement);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.lblFilter2);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 59);
            this.pnlLeft.TabIndex = 0;
            // 
            // cbxOperator
            // 
            this.cbxOperator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxOperator.EditValue = "";
            this.cbxOperator.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxOperator.Location = new System.Drawing.Point(72, 32);
            this.cbxOperator.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxOperator.Name = "cbxOperator";
            this.cbxOperator.Properties.AllowFocused = false;
            this.cbxOperator.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxOperator.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxOperator.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxOperator.Properties.Appearance.Options.UseFont = true;
            this.cbxOperator.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxOperator.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxOperator.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxOperator.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxOperator.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxOperator.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxOperator.Properties.AutoHeight = false;
            this.cbxOperator.Properties.DropDownRows = 20;
            this.cbxOperator.Properties.ShowPopupShadow = false;
            this.cbxOperator.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxOperator.Size = new System.Drawing.Size(160, 19);
            this.cbxOperator.TabIndex = 4;
            this.cbxOperator.UseLeftDots = false;
            // 
            // cbxElement
            // 
            this.cbxElement.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxElement.EditValue = "";
            this.cbxElement.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxElement.Location = new System.Drawing.Point(72, 8);
            this.cbxElement.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxElement.Name = "cbxElement";
            this.cbxElement.Properties.AllowFocused = false;
            this.cbxElement.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxElement.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxElement.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxElement.Properties.Appearance.Options.UseFont = true;
            this.cbxElement.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxElement.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxElement.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxElement.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxElement.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxElement.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxElement.Properties.AutoHeight = false;
            this.cbxElement.Properties.DropDownRows = 20;
            this.cbxElement.Properties.ShowPopupShadow = false;
            this.cbxElement.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxElement.Properties.DrawItem += new galriTra.Controls.ListBoxDrawItemEventHandler(this.cbxElement_DrawItem);
            this.cbxElement.Size = new System.Drawing.Size(160, 19);
            this.cbxElement.TabIndex = 3;
            this.cbxElement.UseLeftDots = false;
            this.cbxElement.Paint += new System.Windows.Forms.PaintEventHandler(this.cbxElement_Paint);
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 48);
            this.pnlVert1.TabIndex = 2;
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter2.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter2.Location = new System.Drawing.Point(8, 35);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(65, 16);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Оператор:";
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblFilter1.ForeColor = System.Drawing.Color.DimGray;
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(60, 16);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Элемент:";
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(228)))));
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 40);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 0;
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(58, 17);
            this.lblFilter.TabIndex = 3;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // btnShowHide
            // 
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Down;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowHide.Location = new System.Drawing.Point(588, 6);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(12, 12);
            this.btnShowHide.TabIndex = 2;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 5;
            this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
            // 
            // pnl
            // 
            this.pnl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnl.Controls.Add(this.diagCircle);
            this.pnl.Controls.Add(this.diagHisto);
            this.pnl.Location = new System.Drawing.Point(16, 8);
            this.pnl.Name = "pnl";
            this.pnl.Size = new System.Drawing.Size(608, 282);
            this.pnl.TabIndex = 6;
            // 
            // diagCircle
            // 
            this.diagCircle.BackColor = System.Drawing.Color.White;
            this.diagCircle.CaptionText = "";
            this.diagCircle.ColorBorder = System.Drawing.Color.White;
            this.diagCircle.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.diagCircle.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.diagCircle.ColorText = System.Drawing.Color.Gray;
            this.diagCircle.DiscWidthCoef = 0.06F;
            this.diagCircle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.diagCircle.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.diagCircle.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.diagCircle.Location = new System.Drawing.Point(312, 56);
            this.diagCircle.Name = "diagCircle";
            this.diagCircle.RadiusCoef = 0.6F;
            this.diagCircle.ShowCaption = true;
            this.diagCircle.ShowLegend = true;
            this.diagCircle.ShowSignatures = true;
            this.diagCircle.Size = new System.Drawing.Size(96, 64);
            this.diagCircle.StartAngle = 20F;
            this.diagCircle.TabIndex = 1;
            this.diagCircle.Visible = false;
            this.diagCircle.Z_Angle = 55F;
            // 
            // diagHisto
            // 
            this.diagHisto.BackColor = System.Drawing.Color.White;
            this.diagHisto.BottomOffset = 60F;
            this.diagHisto.CaptionText = "";
            this.diagHisto.ColorBorder = System.Drawing.Color.White;
            this.diagHisto.ColorBoxBorder = System.Drawing.Color.DarkGray;
            this.diagHisto.ColorCoordinatesLine = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.diagHisto.ColorGrid = System.Drawing.Color.LightGray;
            this.diagHisto.ColorMain = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.diagHisto.ColorMain2 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.diagHisto.ColorMain3 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.diagHisto.ColorMain4 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.diagHisto.ColorMain5 = System.Drawing.Color.FromArgb(((int)(((byte)(175)))), ((int)(((byte)(206)))), ((int)(((byte)(143)))));
            this.diagHisto.ColorText = System.Drawing.Color.Gray;
            this.diagHisto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.diagHisto.FontCoord = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.diagHisto.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.diagHisto.FontTextTitle = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.diagHisto.JoinedScale = true;
            this.diagHisto.LeftRightFieldCoef = 2F;
            this.diagHisto.LighterPercent = 20;
            this.diagHisto.Location = new System.Drawing.Point(184, 56);
            this.diagHisto.Name = "diagHisto";
            this.diagHisto.ShowCaption = true;
            this.diagHisto.Size = new System.Drawing.Size(104, 64);
            this.diagHisto.TabIndex = 0;
            this.diagHisto.Type = galriTra.Controls.EHistogrammType.Vertical;
            this.diagHisto.Visible = false;
            this.diagHisto.WidthEmptyToBoxCoef = 1.3F;
            // 
            // BackPanel
            // 
            this.BackPanel.Controls.Add(this.pnl);
            this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackPanel.Location = new System.Drawing.Point(0, 123);
            this.BackPanel.Name = "BackPanel";
            this.BackPanel.Size = new System.Drawing.Size(640, 298);
            this.BackPanel.TabIndex = 7;
            // 
            // CCTalkStat
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.BackPanel);
            this.Controls.Add(this.buttonBar);
            this.Controls.Add(this.pnlFilter);
            this.Name = "CCTalkStat";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlFilter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxTasks.Properties)).EndInit();
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxTime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxDate.Properties)).EndInit();
            this.pnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxOperator.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbxElement.Properties)).EndInit();
            this.pnlTopFilter.ResumeLayout(false);
            this.pnl.ResumeLayout(false);
            this.BackPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        #endregion

		/// <summary>
		/// Each Lang.Get call takes a key and the default text for that caption.
		/// </summary>
		private void SetLanguage()
		{
            lblTask.Text            = Lang.Get(m_LangPref + "label.task", "Задача:");
            lblFilter.Text          = Lang.Get("cli.filter.filter", "Фильтр:");
            lblFilter1.Text         = Lang.Get("cli.filter.element", "Элемент:");
            lblFilter2.Text         = Lang.Get("cli.filter.operator", "Оператор:");
            lblFilter3.Text         = Lang.Get("cli.filter.date", "Дата:");
            lblFilter4.Text         = Lang.Get("cli.filter.time", "Время:");
            this.btnShow.Text = Lang.Get("cli.buttons.show", "Показать");
        }

        #region IClientControl Members

        /// <summary>
        /// Showing the control only disables the choice button through RefreshData; the selected
        /// task, filters and diagrams are kept.
        /// </summary>
        public void ClientShow()
        {
            RefreshData();
        }

        public void ClientHide()
        {
        }

        #endregion


		/// <summary>
		/// Forwards key presses from the main form to the button bar, which holds the F10 export
		/// shortcut added in the constructor.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}

        /// <summary>
        /// Recomputes the filter layout whenever pnlShowHide resizes, so it follows the control's
        /// width. Example: a width of 608 puts Show at left 502 and the collapse button at 586,
        /// makes each half 247 wide and makes cbxTasks 406 wide.
        /// </summary>
        private void pnlFilter_Resize(object sender, EventArgs e)
        {
            pnlFilter.SuspendLayout();
            this.SuspendLayout();
            int SpaceBorder = 10;
            btnShow.Width = 96;
            btnShow.Left = pnlShowHide.Width - btnShow.Width - SpaceBorder;
			btnShowHide.Left = pnlShowHide.Width - btnShowHide.Width - SpaceBorder;
            // Half of the width left after the Show button and two margins, plus 2: (608 - 96 - 20
            // + 2) / 2 = 247.
            int pnlLeftWidth = (pnlShowHide.Size.Width - btnShow.Width - SpaceBorder * 2 + 2) / 2;
            try
            {
                pnlLeft.Width  = pnlLeftWidth;
                pnlRight.Width = pnlLeftWidth;
                // cbxTasks ends where the two halves end, measured from its own left edge (88 in
                // the designer layout).
                cbxTasks.Width = pnlLeftWidth*2 - cbxTasks.Left;
			}
            finally
            {
                pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// The branch depends on the button's current arrow type. Up collapses the filter to the
        /// 64-pixel header, where pnlTopFilter ends at 40 + 24. Any other type restores 123, which
        /// is 64 plus the 59-pixel filter rows.
        /// </summary>
        private void btnShowHide_Click(object sender, EventArgs e)
        {
			if(btnShowHide.ButtonType == EUpDownButtonType.Up)
			{
				pnlFilter.SuspendLayout();
                try
                {
                    pnlShowHide.Hide();
                    // pnlFilter is docked to the top and BackPanel fills the rest, so changing
                    // this height resizes the chart area below.
                    pnlFilter.Height = 64;
				}
                finally
                {
                    pnlFilter.ResumeLayout();
                }
			}
			else
			{
				pnlFilter.SuspendLayout();
                try
                {
                    pnlFilter.Height = 123;
                    pnlShowHide.Show();
                }
                finally
                {
                    pnlFilter.ResumeLayout();
                }
			}
        }

        /// <summary>
        /// Reloads the task list from the server each time the drop-down opens and keeps the
        /// current task selected by Id, not by position. Example: if the selected task moves from
        /// index 2 to 5, the selection becomes 5; if the task is no longer returned, the selection
        /// becomes -1.
        /// </summary>
        private void cbxTasks_QueryPopUp(object sender, CancelEventArgs e)
        {
            int newSelectedIndex = -1;
            Guid selectedId = Guid.Empty;

            // Saved for cbxTasks_SelectedIndexChanged, which compares the new index against it.
            oldSelectedIndex = cbxTasks.SelectedIndex;
            if (oldSelectedIndex >= 0)
            {
                selectedId = ((CGuidString)cbxTasks.SelectedItem).Id;
            }

            int i = -1;
            // BeginUpdate and EndUpdate batch the clear and refill into one list update.
            cbxTasks.Properties.Items.BeginUpdate();
            List<CGuidString> Tasks = ClientStatic.CP.CallTask_GetViewedGS(true);
            cbxTasks.Properties.Items.Clear();
            foreach (CGuidString guidS in Tasks)
            {
                i++;
                if (guidS.Id == selectedId)
                {
                    newSelectedIndex = i;
                }
                cbxTasks.Properties.Items.Add(guidS);
            }
            cbxTasks.SelectedIndex = newSelectedIndex;
            cbxTasks.Properties.Items.EndUpdate();
        }

        /// <summary>
        /// Only disables the choice button; cbxTasks_SelectedIndexChanged enables it again for a
        /// task that has a talk script.
        /// </summary>
        private void RefreshData()
        {
            buttonBar.ChangeButtonEnable(1, false);
        }

        /// <summary>
        /// Loads the project's named talk script into the editor in selection-only mode and
        /// discards earlier results. Both diagrams are cleared and hidden, and the toggle button is
        /// reset to the choice caption because the editor is hidden too.
        /// </summary>
        private void LoadScript(string talkScriptName, Guid projectId)
        {
            // Загружаем схему
            talkScript.Hide();
            talkScript.InitSelfForSelectingOnly(EScriptType.talkShema, talkScriptName, projectId);
            diagHisto.Items.Clear();
            diagCircle.Items.Clear();
            diagHisto.Hide();
            diagCircle.Hide();

            string buttonText = Lang.Get("cli.buttons.choice", "Выбор");
            buttonBar.ChangeButtonName(1, buttonText);
        }

        /// <summary>
        /// The first selection event only remembers the object. The second consecutive event with
        /// the same dialog-form object loads that form's statistic controls and hides the editor.
        /// Null selections are ignored and do not reset the remembered object.
        /// </summary>
        private void talkScript_OnChangeSelection(lanvaria.Objects.CObject obj)
        {
            if (obj == null) return;

            if (lastSelectedObject == obj && lastSelectedObject is CObjectHDlgForm)
            {
                // Reset so that a third selection of the same object starts a new pair instead of
                // reloading the form.
                lastSelectedObject = null;
                this.m_Form = (obj as CObjectHDlgForm).Properties;
                // obj.Id is formatted as 32 zero-padded decimal digits, which the Guid constructor
                // reads as 32 hex digits; Id 12 gives 00000000-0000-0000-0000-000000000012.
                this.m_FormId = new Guid(obj.Id.ToString("00000000000000000000000000000000"));

                cbxElement.Properties.Items.BeginUpdate();
                cbxElement.Properties.Items.Clear();
                ArrayList formList = m_Form.GetStatDataFormObjects();
                foreach (AbstractDataObject_Control ctrl in formList)
                {
                    cbxElement.Properties.Items.Add(ctrl);
                }

                // No element is preselected, so Show does nothing until the user chooses one.
                cbxElement.SelectedIndex = -1;
                cbxElement.Properties.Items.EndUpdate();

                // Скрываем схему
                buttonBar_OnButtonPressed(1);
            }
            else
            {
                lastSelectedObject = obj;
            }
        }

        /// <summary>
        /// Acts only on a real change of task, compared with the index saved when the list opened.
        /// It reloads the script and enables the choice button only when the task names a talk
        /// script. It then clears the element list and rebuilds the operator list.
        /// </summary>
        private void cbxTasks_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbxTasks.SelectedIndex >= 0 && oldSelectedIndex != cbxTasks.SelectedIndex)
            {

                CGuidString curGS = (CGuidString)cbxTasks.SelectedItem;
                Task taskToShow = ClientStatic.CP.CallTask_Get(curGS.Id);
                if (taskToShow == null) return;
                LoadScript(taskToShow.Parameters.TalkScript, taskToShow.IdProject);
                buttonBar.ChangeButtonEnable(1, (taskToShow.Parameters.TalkScript.Equals(string.Empty) ? false : true));

                string buttonText = Lang.Get("cli.buttons.choice", "Выбор");
                buttonBar.ChangeButtonName(1, buttonText);

                // The elements belonged to the previous task's form, so they are cleared; a form
                // must be picked again in the new script.
                cbxElement.Properties.Items.Clear();
                cbxElement.SelectedIndex = -1;

                cbxOperator.Properties.Items.BeginUpdate();
                cbxOperator.Properties.Items.Clear();
                ArrayList list = ClientStatic.CP.CallCenter_Category_GetCollection(ECallCenterCategory.Operator);
                // Blank first entry with Guid.Empty, which is selected by default below.
                CDateTimeGuidStringIntFloat xItem = new CDateTimeGuidStringIntFloat();
                xItem.StringParam = "";
                xItem.GuidParam = Guid.Empty;
                cbxOperator.Properties.Items.Add(xItem);
                foreach (CDateTimeGuidStringIntFloat item in list)
                {
                    // Only operators assigned to this task are listed, in the order of the
                    // server's operator collection.
                    if (taskToShow.Parameters.Operators.Contains(item.GuidParam))
                    {
                        cbxOperator.Properties.Items.Add(item);
                    }
                }
                cbxOperator.SelectedIndex = 0;
                cbxOperator.Properties.Items.EndUpdate();
            }
        }

        /// <summary>
        /// Frame numbers are 1 for the editor, 2 for the histogram and 3 for the pie chart; any
        /// other value, such as the 0 used by the hide button, hides all three. Every view not
        /// requested is hidden first, so at most one stays visible.
        /// </summary>
        private void ShowFrame(int Frame_Num)
        {
            if (Frame_Num != 3)
                diagCircle.Hide();
            if (Frame_Num != 2)
                diagHisto.Hide();
            if (Frame_Num != 1)
                talkScript.Hide();

            if (Frame_Num == 1)
                talkScript.Show();
            else if (Frame_Num == 2)
                diagHisto.Show();
            else if (Frame_Num == 3)
                diagCircle.Show();
        }

        /// <summary>
        /// Handles the tags registered in the constructor: 1 toggles the script editor and swaps
        /// the button caption between hide and choice, and 101 exports.
        /// talkScript_OnChangeSelection also calls it to close the editor after a form is picked.
        /// </summary>
        private void buttonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case 1:
                    if (!talkScript.Visible)
                    {
                        ShowFrame(1);
                        string buttonText = Lang.Get("cli.buttons.hide", "Скрыть");
                        buttonBar.ChangeButtonName(1, buttonText);
                    }
                    else
                    {
                        // Hiding the editor shows no diagram; earlier results stay hidden until
                        // Show is pressed again.
                        ShowFrame(0);
                        string buttonText = Lang.Get("cli.buttons.choice", "Выбор");
                        buttonBar.ChangeButtonName(1, buttonText);
                    }
                    break;

                case 101:
                    DoExport();
                    break;
            }
        }

        /// <summary>
        /// Действие при нажатии "Показать"
        /// </summary>
        private void btnShow_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing without a selected element. The task is re-read from the server by
                // the selected Id, and if it is missing the click ends silently.
                if (cbxElement.SelectedIndex >= 0)
                {
                    CGuidString curGS = (CGuidString)cbxTasks.SelectedItem;
                    Task taskToShow = ClientStatic.CP.CallTask_Get(curGS.Id);
                    if (taskToShow == null) return;

                    // The date period and the time-of-day period are sent as separate fields.
                    CTaskStatData FilterData = new CTaskStatData();
                    FilterData.StartDate = cbxDate.DateStart;
                    FilterData.StopDate = cbxDate.DateStop;
                    FilterData.StartTime = cbxTime.TimeStart;
                    FilterData.StopTime = cbxTime.TimeStop;
                    // Index 0 is the blank operator entry, so its Guid.Empty is sent as the user
                    // filter as well.
                    if (cbxOperator.SelectedIndex >= 0)
                    {
                        FilterData.UserId = (cbxOperator.SelectedItem as CDateTimeGuidStringIntFloat).ToGuidString();
                    }

                    AbstractDataObject_Control ctrl = cbxElement.SelectedItem as AbstractDataObject_Control;
                    EFormObject formObjectType = ctrl.m_Type;
                    // Each returned row is an object array: the answer key at index 0 and its
                    // count at index 1.
                    ArrayList resultList = ClientStatic.CP.CallCenter_GetTalkFormStat(taskToShow.Id, m_FormId, (cbxElement.SelectedItem as AbstractDataObject_Control).Id, (int)formObjectType, FilterData);
                    // Subscription list of the element; the answer ids in row[0] index into it to
                    // find display text.
                    ArrayList SecondList = m_Form.GetStatObjectSubscription(ctrl);

                    // Single-choice controls go to the pie chart. The caption is the control's
                    // text or caption when that argument is a string, and stays empty otherwise.
                    if (formObjectType == EFormObject.pklfCheckBox || formObjectType == EFormObject.pklfComboBox || formObjectType == EFormObject.pklfRadioGroup)
                    {
                        diagCircle.CaptionText = "";
                        CArgument src = null;
                        if (formObjectType == EFormObject.pklfCheckBox) src = ((ctrl as DataCheck).Text);
                        else if (formObjectType == EFormObject.pklfComboBox) src = ((ctrl as DataComboBox).Caption);
                        else src = ((ctrl as DataRadioGroup).Caption);
                        if (src != null)
                        {
                            if (src.ArgType == EArgumentType.String)
                            {
                                diagCircle.CaptionText = src.ToString();
                            }
                        }

                        diagCircle.Items.Clear();
                        foreach (object[] row in resultList)
                        {
                            string xitem = "";
                            if (formObjectType == EFormObject.pklfCheckBox)
                            {
                                // Check-box rows are keyed 0 for not set and 1 for set; any other
                                // key leaves the label empty.
                                if (row[0].Equals((long)0))
                                {
                                    xitem = Lang.Get(m_LangPref + "rCheckNotSet", "Нет");
                                }
                                else if (row[0].Equals((long)1))
                                {
                                    xitem = Lang.Get(m_LangPref + "rCheckSet", "Да");
                                }
                            }
                            else
                            {
                                // For combo boxes and radio groups the key indexes SecondList.
                                // Example: key 2 uses the text of SecondList[2] when that is a
                                // string argument, while a key outside the list keeps the numbered
                                // "Element: 2" label.
                                long ElementId = (long)row[0];
                                xitem = Lang.Get(m_LangPref + "rElement", "Элемент: {0}");
                                xitem = string.Format(xitem, ElementId);
                                if (ElementId >= 0 && ElementId < SecondList.Count)
                                {
                                    CArgument curr = SecondList[(int)ElementId] as CArgument;
                                    if (curr != null && curr.ArgType == EArgumentType.String)
                                    {
                                        xitem = curr.ToString();
                                    }
                                }
                            }
                            // The count in row[1] is unboxed as int and widened to float for the
                            // chart item.
                            float xvalue = (int)row[1];
                            lanvariaCircleDiagrammItem newItem = new lanvariaCircleDiagrammItem(xitem, xvalue);
                            diagCircle.Items.Add(newItem);
                        }
                        diagCircle.RefreshControl();
                        // The chart is shown only after RefreshControl, so it appears with the new
                        // items already loaded.
                        ShowFrame(3);
                    }
                    else if (formObjectType == EFormObject.pklfSpinBox || formObjectType == EFormObject.pklfCheckGroup || formObjectType == EFormObject.pklfDateBox)
                    {
                        // Numeric, multi-choice and date controls go to the histogram, captioned
                        // the same way as the pie chart.
                        diagHisto.CaptionText = "";
                        CArgument src = null;
                        if (formObjectType == EFormObject.pklfSpinBox) src = ((ctrl as DataSpin).Caption);
                        else if (formObjectType == EFormObject.pklfCheckGroup) src = ((ctrl as DataCheckGroup).Caption);
                        else src = ((ctrl as DataDateTimeBox).Caption);
                        if (src != null)
                        {
                            if (src.ArgType == EArgumentType.String)
                            {
                                diagHisto.CaptionText = src.ToString();
                            }
                        }

                        diagHisto.Items.Clear();
                        foreach (object[] row in resultList)
                        {
                            string xitem = "";
                            if (formObjectType == EFormObject.pklfDateBox)
                            {
                                // Date keys are Windows file times, shown as local short dates.
                                long ElementIndex = (long)row[0];
                                DateTime newDate = DateTime.FromFileTime(ElementIndex);
                                xitem = newDate.ToShortDateString();
                            }
                            else if (formObjectType == EFormObject.pklfSpinBox)
                            {
                                // A spin box key is shown as its own value.
                                xitem = row[0].ToString();
                            }
                            else
                            {
                                long ElementId = (long)row[0];
                                xitem = Lang.Get(m_LangPref + "rElement", "Элемент: {0}");
                                xitem = string.Format(xitem, ElementId);
                                if (ElementId < SecondList.Count)
                                {
                                    CArgument curr = SecondList[(int)ElementId] as CArgument;
                                    if (curr != null && curr.ArgType == EArgumentType.String)
                                    {
                                        xitem = curr.ToString();
                                    }
                                }
                            }
                            float xvalue = (int)row[1];
                            lanvariaHistogrammItem newItem = new lanvariaHistogrammItem(xitem, xvalue);
                            diagHisto.Items.Add(newItem);
                        }
                        diagHisto.RefreshControl();
                        ShowFrame(2);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while querying or drawing is logged, leaving whichever view was
                // already visible.
                ClientStatic.Log(ex);
            }
        }

        #region cbxElement
        /// <summary>
        /// Owner-draws each element list row as background, type icon and then label. The highlight
        /// color is computed on the first draw and kept. It is gray by default, or the focused-row
        /// color of the color group whose main color equals cbxElement.MainColor.
        /// </summary>
        private void cbxElement_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            try
            {
                if (m_HighLightColor == Color.Empty)
                {
                    m_HighLightColor = ClientColors.c_GrayHightLightColor;
                    for (int i = 0; i < ClientColors.c_MainColor.Length; i++)
                    {
                        if (ClientColors.c_MainColor[i] == cbxElement.MainColor)
                        {
                            m_HighLightColor = ClientColors.c_GridFocusedRowBackColor[i];
                            break;
                        }
                    }
                }

                // DrawItemState.None is a plain row; every other state gets the highlight color.
                if (e.State == DrawItemState.None)
                {
                    e.Graphics.FillRectangle(Brushes.White, e.Bounds);
                }
                else
                {
                    e.Graphics.FillRectangle(e.Cache.GetSolidBrush(m_HighLightColor), e.Bounds);
                }

                AbstractDataObject_Control ctrl = e.Item as AbstractDataObject_Control;
                // The icon is the row height capped at 24 and centered vertically. For a 19-pixel
                // row it is 19 pixels, and the text starts 23 pixels from the row's left edge.
                int ImageSize = Math.Min(e.Bounds.Height, 24);
                e.Graphics.DrawImage(GetControlImage(ctrl),
                    e.Bounds.X + 2,
                    e.Bounds.Y + (e.Bounds.Height - ImageSize) / 2,
                    ImageSize,
                    ImageSize);

                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.FormatFlags |= StringFormatFlags.NoWrap;
                Rectangle rctg = e.Bounds;
                rctg.X += ImageSize + 4;
                rctg.Width -= ImageSize + 4;

                e.Graphics.DrawString(GetControlText(ctrl), cbxElement.Font, Brushes.Black, rctg, format);
                format.Dispose();
                // Marks the row as fully drawn here, so the list does not draw it again.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Builds the label from the caption (the text for a check box), adding the control id in
        /// parentheses when that id's text is non-empty. If the result is empty, including for
        /// types not listed here, the type name is used instead.
        /// </summary>
        private string GetControlText(AbstractDataObject_Control ctrl)
        {
            string ctrlText = "";

            if (ctrl is DataCheck)
            {
                DataCheck ctrlD = ctrl as DataCheck;
                ctrlText = ctrlD.Text.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }
            else if (ctrl is DataCheckGroup)
            {
                DataCheckGroup ctrlD = ctrl as DataCheckGroup;
                ctrlText = ctrlD.Caption.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }
            else if (ctrl is DataComboBox)
            {
                DataComboBox ctrlD = ctrl as DataComboBox;
                ctrlText = ctrlD.Caption.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }
            else if (ctrl is DataDateTimeBox)
            {
                DataDateTimeBox ctrlD = ctrl as DataDateTimeBox;
                ctrlText = ctrlD.Caption.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }
            else if (ctrl is DataRadioGroup)
            {
                DataRadioGroup ctrlD = ctrl as DataRadioGroup;
                ctrlText = ctrlD.Caption.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }
            else if (ctrl is DataSpin)
            {
                DataSpin ctrlD = ctrl as DataSpin;
                ctrlText = ctrlD.Caption.ToString();
                if (!ctrlD.ControlId.ToString().Equals(string.Empty))
                {
                    ctrlText += " (" + ctrlD.ControlId.ToString() + ")";
                }
            }

            if (ctrlText.Equals(string.Empty))
            {
                ctrlText = ctrl.m_Type.ToString();
            }

            return ctrlText;
        }

        /// <summary>
        /// The resource name is "FORM_" plus a type suffix; types outside the switch get the bare
        /// prefix.
        /// </summary>
        private Image GetControlImage(AbstractDataObject_Control ctrl)
        {
            string resName = "FORM_";
            switch (ctrl.m_Type)
            {
                case EFormObject.pklfCheckBox:
                    resName += "checkbox";
                    break;

                case EFormObject.pklfCheckGroup:
                    resName += "checkgroup";
                    break;

                case EFormObject.pklfRadioGroup:
                    resName += "radiogroup";
                    break;

                case EFormObject.pklfSpinBox:
                    resName += "spin";
                    break;

                case EFormObject.pklfDateBox:
                    resName += "datetime";
                    break;

                case EFormObject.pklfComboBox:
                    resName += "combobox";
                    break;
            }

            return XmlResource.GetImageByName(resName);
        }

        /// <summary>
        /// Overdraws the closed combo box with the selected element's icon and label, matching the
        /// drop-down rows. Nothing is drawn when no element is selected.
        /// </summary>
        private void cbxElement_Paint(object sender, PaintEventArgs e)
        {
            if (cbxElement.SelectedIndex >= 0)
            {
                Rectangle bounds = cbxElement.ClientRectangle;
                bounds.Width -= 21; // индекс 21  - размер кнопки со списком.
                // Shrinks the area by one pixel on each side so the border stays visible.
                bounds.Inflate(-1, -1);
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.FormatFlags |= StringFormatFlags.NoWrap;
                Color c = Color.Empty;
                if (cbxElement.Enabled)
                    c = cbxElement.Properties.Appearance.BackColor;
                else
                    c = cbxElement.Properties.AppearanceDisabled.BackColor;
                // Falls back to white when the appearance has no back color set.
                if (c.IsEmpty)
                {
                    c = Color.White;
                }
                SolidBrush brushw = new SolidBrush(c);
                e.Graphics.FillRectangle(brushw, bounds);
                brushw.Dispose();
                

                int ImageSize;
                Rectangle bounds1 = cbxElement.ClientRectangle;
                // For a 19-pixel client height the icon is 17 pixels, drawn at (3, 1), and the
                // text starts at x = 1 + 17 + 4 = 22.
                ImageSize = Math.Min(bounds1.Height - 2, 24);
                CGraphic.DrawResourceImage(e.Graphics, GetControlImage(cbxElement.SelectedItem as AbstractDataObject_Control), new Rectangle(3, (cbxElement.ClientRectangle.Height - ImageSize) / 2, ImageSize, ImageSize));

                bounds.X += ImageSize + 4;
                bounds.Width -= ImageSize + 4;
                e.Graphics.DrawString(this.GetControlText(cbxElement.SelectedItem as AbstractDataObject_Control), cbxElement.Font, Brushes.Black, bounds, format);
                
                format.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// Exports only while a diagram is visible, saving that diagram's image as JPEG. With the
        /// editor shown or nothing on screen, it does nothing.
        /// </summary>
        private void DoExport()
        {
            string ExportText = "";
            string ExportExt = "";
            if (diagCircle.Visible || diagHisto.Visible)
            {
                ExportText = "JPEG";
                ExportExt = ".jpg";
            }

            if (ExportExt != "")
            {
                SaveFileDialog sfdExp = new SaveFileDialog();
                sfdExp.Title = Lang.Get(m_LangPref + "sfdheader", "Сохранить как");
                sfdExp.Filter = ExportText + " (*" + ExportExt + ")|*" + ExportExt;
                sfdExp.FilterIndex = 1;
                sfdExp.RestoreDirectory = false;
                sfdExp.CheckFileExists = false;
                sfdExp.CheckPathExists = true;
                // Takes "jpg" from ".jpg" by dropping the dot.
                sfdExp.DefaultExt = ExportExt.Substring(1, 3);

                if (sfdExp.ShowDialog() == DialogResult.OK)
                {
                    if(ExportExt == ".jpg")
                    {
                        Image img;
                        // ShowFrame leaves at most one diagram visible, so this picks the one on
                        // screen.
                        if(diagCircle.Visible)
                            img = diagCircle.Image;
                        else
                            img = diagHisto.Image;
                        img.Save(sfdExp.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
                // The dialog is disposed after use, whether or not the user confirmed.
                sfdExp.Dispose();
            }
        }
    }
}
