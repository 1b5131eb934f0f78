/*
 * Shows one client's call journal in a grid, filtered by a date range, a daily time window and an
 * operator. Setting ClientId or clicking the show button runs RefreshData. RefreshData builds a
 * StatFilter from the m_ date and time fields and the operator combo, asks ClientStatic.CP to fill
 * the data set, and binds its first table to the grid. The two calendar popups opened from the
 * date and time boxes only write back into those fields and box texts, so new values take effect
 * at the next refresh. Double-clicking a recorded row plays it through ClientPlayer, which is
 * hidden again when the focused row changes or the control becomes invisible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using lanvaria.Objects;
using lanvaria.UI;
using galriTra.Controls;

namespace galriTra
{
	public class ClientJournalControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		private galriTra.Controls.lanvariaButton btnShow;
		private System.Windows.Forms.Panel pnlClient;
		private galriTra.Controls.lanvariaTimeComboBox cbxTime;
		private galriTra.Controls.lanvariaComboBox2 cbxOperator;
		
		private Guid m_ClientId = System.Guid.Empty;
		private DateTime m_StartDate = DateTime.Today;
		/// <summary>
		/// End of the default date range: today plus 23 + 59/60 hours, so 23:59:00 of the current
		/// day.
		/// </summary>
		private DateTime m_StopDate = DateTime.Today.AddHours(23 + 59.0 / 60);
		/// <summary>
		/// Daily time window bounds (08:00 and 20:00) on day 1/1/0001; they are copied into the
		/// filter's StartTime and StopTime and shown in cbxTime.
		/// </summary>
		private DateTime m_StartTime = new DateTime(1, 1, 1, 8, 0, 0);
		private DateTime m_StopTime = new DateTime(1, 1, 1, 20, 0, 0);
		private System.Data.DataSet dsJournal;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlShowHide;
		private galriTra.Controls.lanvariaLabel pnlVert2;
		private galriTra.Controls.lanvariaLabel pnlVert1;
		private System.Windows.Forms.Panel pnlTopFilter;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.Panel pnlLeft;
		private galriTra.Controls.lanvariaUpDownButton btnShowHide;
		private galriTra.Controls.lanvariaLabel lblFilter3;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private galriTra.Controls.lanvariaCalendarComboBox cbxDate;
		private ArrayList m_Journal = new ArrayList();
		private CalendarForm m_Calendar;
        private CalendarTimeForm m_TimeCalendar;
		private lanvariaGridUI grdJournal;
		/// <summary>
		/// Its integer value indexes the ClientColors palette arrays used throughout the
		/// constructor.
		/// </summary>
		private EColorGroup m_ColorGroup;
		private galriTra.Controls.OGrid2.CDataColumn gridColumnDateTime;
        private galriTra.Controls.OGrid2.CDataColumn gridColumnDirection;
        private galriTra.Controls.OGrid2.CDataColumn gridColumnLength;
        private galriTra.Controls.OGrid2.CDataColumn gridColumnOperator;
        private galriTra.Controls.OGrid2.CDataColumn gridColumnIsRecorded;


		public ClientJournalControl()
		{
			// InitializeComponent must come first because it creates grdJournal, which
			// InitializeGridControl fills with columns; SetLanguage then sets captions on those
			// columns and would fail on null columns if run earlier.
			InitializeComponent();

			InitializeGridControl();

			SetLanguage();
            // initializing calendar
            m_Calendar = new CalendarForm();
            m_Calendar.OnPeriodSelected += new EventHandler(m_Calendar_OnPeriodSelected);

            // initializing time calendar
            m_TimeCalendar = new CalendarTimeForm();
            m_TimeCalendar.OnPeriodSelected += new EventHandler(m_TimeCalendar_OnPeriodSelected);

            // opening calendars from the filter boxes
            this.cbxDate.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbxDate_Properties_MouseDown);
            this.cbxTime.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbxTime_Properties_MouseDown);


            // setting up filter fields
			cbxDate.Text = this.m_StartDate.ToShortDateString() + " - " + 
				this.m_StopDate.ToShortDateString();
			this.cbxTime.Text = this.m_StartTime.ToShortTimeString() + " - " + 
				this.m_StopTime.ToShortTimeString();


            // The grid's ColorGroup is overwritten with Green further down, so that is the value
            // the grid ends up with.
            grdJournal.ColorGroup = m_ColorGroup;

            //init colors
            pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)this.m_ColorGroup];
            pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)this.m_ColorGroup];
            btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            btnShow.UseColorGroup = true;
            btnShow.ColorGroup = this.m_ColorGroup;
            pnlVert1.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            pnlVert2.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor = System.Drawing.Color.Gray;
            
            // set filter colors
            
            this.cbxOperator.UseColorGroup = true;
            this.cbxOperator.ColorGroup = m_ColorGroup;

            this.cbxDate.UseColorGroup = true;
            this.cbxDate.ColorGroup = m_ColorGroup;

            this.cbxTime.UseColorGroup = true;
            this.cbxTime.ColorGroup = m_ColorGroup;

            this.m_Calendar.lanvariaCalendar.ColorDefault = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.m_TimeCalendar.lanvariaCalendarTime.ColorDefault = ClientColors.c_MainColor[(int)this.m_ColorGroup];


            //grid color
            this.grdJournal.ColorGroup = EColorGroup.Green;

			// Fills the operator list and selects its first entry; no journal is loaded here
			// because no client id has been set yet.
			RefreshOperators();
		}

		private void InitializeGridControl()
		{
			// Each column binds by field name to the table returned by OfficeClients_GetJournal;
			// captions stay empty until SetLanguage runs.
			this.gridColumnDateTime = new galriTra.Controls.OGrid2.CDataColumn("", "TimeStart");
			this.gridColumnDateTime.Width = 70;
			
			this.gridColumnDirection = new galriTra.Controls.OGrid2.CDataColumn("", "Direction");
			this.gridColumnDirection.Width = 108;
			
			this.gridColumnLength = new galriTra.Controls.OGrid2.CDataColumn("", "Length");
			this.gridColumnLength.Width = 108;
			
			this.gridColumnOperator = new galriTra.Controls.OGrid2.CDataColumn("", "OperatorStr");
			this.gridColumnOperator.Width = 195;
			
			this.gridColumnIsRecorded = new galriTra.Controls.OGrid2.CDataColumn("", "IsRecorded");
			this.gridColumnIsRecorded.Width = 31;

			this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {this.gridColumnDateTime, this.gridColumnDirection,
				this.gridColumnLength, this.gridColumnOperator, this.gridColumnIsRecorded};

			this.grdJournal.SortColumn(this.gridColumnDateTime, false);
			
			// DoubleClick plays recordings, focus changes hide the player, and the two custom
			// handlers draw the IsRecorded marker and format Direction and Length text.
			this.grdJournal.DoubleClick += this.grdJournal_DoubleClick;
			this.grdJournal.FocusedRowChanged += this.grdJournal_SelectedIndexChanged;
			this.grdJournal.CustomDrawCell += this.grdJournal_CustomDrawCell;
			this.grdJournal.CustomColumnDisplayText += this.grdJournal_CustomColumnDisplayText;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ClientJournalControl));
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.pnlTopFilter = new System.Windows.Forms.Panel();
            this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.pnlShowHide = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
            this.cbxOperator = new galriTra.Controls.lanvariaComboBox2();
            this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
            this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
            this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.grdJournal = new galriTra.Controls.lanvariaGridUI();
            this.dsJournal = new System.Data.DataSet();
            this.pnlFilter.SuspendLayout();
            this.pnlTopFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
            this.pnlShowHide.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.pnlClient.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dsJournal)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlFilter
            // 
            this.pnlFilter.Controls.Add(this.pnlTopFilter);
            this.pnlFilter.Controls.Add(this.pnlShowHide);
            this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(640, 99);
            this.pnlFilter.TabIndex = 0;
            // 
            // pnlTopFilter
            // 
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (235)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 6;
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowHide.Location = new System.Drawing.Point(588, 6);
            this.btnShowHide.Name = "btnShowHide";
            this.btnShowHide.Size = new System.Drawing.Size(12, 12);
            this.btnShowHide.TabIndex = 1;
            this.btnShowHide.TabStop = false;
            this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(63, 15);
            this.lblFilter.TabIndex = 0;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (235)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.pnlShowHide.Controls.Add(this.pnlRight);
            this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Controls.Add(this.btnShow);
            this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
            this.pnlShowHide.Name = "pnlShowHide";
            this.pnlShowHide.Size = new System.Drawing.Size(608, 59);
            this.pnlShowHide.TabIndex = 3;
            this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.cbxOperator);
            this.pnlRight.Controls.Add(this.lblFilter3);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 59);
            this.pnlRight.TabIndex = 7;
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 48);
            this.pnlVert2.TabIndex = 5;
            // 
            // cbxOperator
            // 
            this.cbxOperator.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxOperator.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap) (resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap) (resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap) (resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxOperator.ButtonRight = controlButton1;
            this.cbxOperator.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxOperator.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxOperator.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxOperator.EditValue = null;
            this.cbxOperator.ForeColor = System.Drawing.Color.Black;
            this.cbxOperator.HighLightColor = System.Drawing.Color.FromArgb(((int) (((byte) (204)))), ((int) (((byte) (219)))), ((int) (((byte) (183)))));
            this.cbxOperator.Location = new System.Drawing.Point(80, 8);
            this.cbxOperator.MainColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            this.cbxOperator.Name = "cbxOperator";
            this.cbxOperator.ReadOnly = true;
            this.cbxOperator.SelectedIndex = -1;
            this.cbxOperator.SelectedItem = null;
            this.cbxOperator.SelectedText = "";
            this.cbxOperator.SelectionLength = 0;
            this.cbxOperator.SelectionStart = 0;
            this.cbxOperator.Size = new System.Drawing.Size(152, 19);
            this.cbxOperator.TabIndex = 3;
            this.cbxOperator.UseLeftDots = false;
            this.cbxOperator.ViewOnly = true;
            this.cbxOperator.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxOperator_QueryPopUp);
            // 
            // lblFilter3
            // 
            this.lblFilter3.AutoSize = true;
            this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter3.Location = new System.Drawing.Point(8, 11);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(66, 13);
            this.lblFilter3.TabIndex = 6;
            this.lblFilter3.Text = "#Оператор:";
            // 
            // pnlLeft
            // 
            this.pnlLeft.Controls.Add(this.cbxDate);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.cbxTime);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Controls.Add(this.lblFilter2);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 59);
            this.pnlLeft.TabIndex = 6;
            // 
            // cbxDate
            // 
            this.cbxDate.AllowEdit = true;
            this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            controlButton2.ButtonDown = ((System.Drawing.Bitmap) (resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap) (resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap) (resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            this.cbxDate.ButtonRight = controlButton2;
            this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxDate.DateStart = new System.DateTime(2010, 10, 1, 0, 0, 0, 0);
            this.cbxDate.DateStop = new System.DateTime(2010, 10, 1, 23, 59, 59, 964);
            this.cbxDate.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxDate.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxDate.EditValue = "01.10.2010 - 01.10.2010";
            this.cbxDate.ForeColor = System.Drawing.Color.Black;
            this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((int) (((byte) (204)))), ((int) (((byte) (223)))), ((int) (((byte) (183)))));
            this.cbxDate.Location = new System.Drawing.Point(80, 8);
            this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.cbxDate.Mask = "00.00.0000 - 00.00.0000";
            this.cbxDate.Name = "cbxDate";
            this.cbxDate.SelectedIndex = -1;
            this.cbxDate.SelectedItem = "01.10.2010 - 01.10.2010";
            this.cbxDate.SelectedText = "";
            this.cbxDate.SelectionLength = 0;
            this.cbxDate.SelectionStart = 0;
            this.cbxDate.Size = new System.Drawing.Size(152, 20);
            this.cbxDate.TabIndex = 7;
            this.cbxDate.Text = "01.10.2010 - 01.10.2010";
            this.cbxDate.UseLeftDots = false;
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 48);
            this.pnlVert1.TabIndex = 6;
            // 
            // cbxTime
            // 
            this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTime.AutoUpdateEditValue = false;
            this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            controlButton3.ButtonDown = ((System.Drawing.Bitmap) (resources.GetObject("controlButton3.ButtonDown")));
            controlButton3.ButtonHover = ((System.Drawing.Bitmap) (resources.GetObject("controlButton3.ButtonHover")));
            controlButton3.ButtonUp = ((System.Drawing.Bitmap) (resources.GetObject("controlButton3.ButtonUp")));
            controlButton3.Width = 16;
            this.cbxTime.ButtonRight = controlButton3;
            this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
            this.cbxTime.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxTime.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxTime.EditValue = null;
            this.cbxTime.ForeColor = System.Drawing.Color.Black;
            this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((int) (((byte) (204)))), ((int) (((byte) (219)))), ((int) (((byte) (183)))));
            this.cbxTime.Location = new System.Drawing.Point(80, 32);
            this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.SelectedIndex = -1;
            this.cbxTime.SelectedItem = null;
            this.cbxTime.SelectedText = "";
            this.cbxTime.SelectionLength = 0;
            this.cbxTime.SelectionStart = 0;
            this.cbxTime.Size = new System.Drawing.Size(152, 19);
            this.cbxTime.TabIndex = 3;
            this.cbxTime.TimeStart = new System.DateTime(2012, 12, 2, 8, 0, 0, 0);
            this.cbxTime.TimeStop = new System.DateTime(2012, 12, 2, 20, 0, 0, 0);
            this.cbxTime.UseLeftDots = false;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter1.Location = new System.Drawing.Point(8, 11);
            this.lblFilter1.Name = "lblFilter1";
            this.lblFilter1.Size = new System.Drawing.Size(43, 13);
            this.lblFilter1.TabIndex = 0;
            this.lblFilter1.Text = "#Дата:";
            // 
            // lblFilter2
            // 
            this.lblFilter2.AutoSize = true;
            this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter2.Location = new System.Drawing.Point(8, 35);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(50, 13);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Время:";
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (241)))), ((int) (((byte) (241)))), ((int) (((byte) (230)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.White;
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (182)))), ((int) (((byte) (109)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            this.btnShow.Location = new System.Drawing.Point(488, 27);
            this.btnShow.Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            this.btnShow.Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnShow.TabIndex = 2;
            this.btnShow.Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
            // 
            // pnlClient
            // 
            this.pnlClient.Controls.Add(this.grdJournal);
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(0, 99);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(640, 381);
            this.pnlClient.TabIndex = 3;
            this.pnlClient.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlClient_Paint);
            // 
            // grdJournal
            // 
            this.grdJournal.AllowColumnResize = true;
            this.grdJournal.AllowSort = true;
            this.grdJournal.AllowToolTip = false;
            this.grdJournal.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdJournal.BackColor = System.Drawing.Color.White;
            this.grdJournal.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.grdJournal.BorderWidth = 1;
            this.grdJournal.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdJournal.DataSource = null;
            this.grdJournal.DisabledBackColor = System.Drawing.Color.FromArgb(((int) (((byte) (235)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.grdJournal.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdJournal.DrawLines = false;
            this.grdJournal.FocusedColumn = null;
            this.grdJournal.HeaderColor = System.Drawing.Color.FromArgb(((int) (((byte) (15)))), ((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.grdJournal.HeaderHeight = 22;
            this.grdJournal.HighLightColor = System.Drawing.Color.FromArgb(((int) (((byte) (248)))), ((int) (((byte) (251)))), ((int) (((byte) (245)))));
            this.grdJournal.HoverColor = System.Drawing.Color.FromArgb(((int) (((byte) (40)))), ((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.grdJournal.LineColor = System.Drawing.Color.FromArgb(((int) (((byte) (235)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.grdJournal.LoadColumnWidthFromRegistry = true;
            this.grdJournal.Location = new System.Drawing.Point(16, 8);
            this.grdJournal.MultiSelect = false;
            this.grdJournal.Name = "grdJournal";
            this.grdJournal.SelectColor = System.Drawing.Color.FromArgb(((int) (((byte) (229)))), ((int) (((byte) (239)))), ((int) (((byte) (218)))));
            this.grdJournal.Size = new System.Drawing.Size(608, 364);
            this.grdJournal.SplitterColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (0)))));
            this.grdJournal.SplitterDownColor = System.Drawing.Color.FromArgb(((int) (((byte) (51)))), ((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (0)))));
            this.grdJournal.TabIndex = 15;
            this.grdJournal.Text = "oGrid1";
            this.grdJournal.TopPixel = 0;
            this.grdJournal.TopRowIndex = 0;
            // 
            // dsJournal
            // 
            this.dsJournal.DataSetName = "dsJournal";
            this.dsJournal.Locale = new System.Globalization.CultureInfo("ru-RU");
            // 
            // ClientJournalControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlClient);
            this.Controls.Add(this.pnlFilter);
            this.Name = "ClientJournalControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.pnlFilter.ResumeLayout(false);
            this.pnlTopFilter.ResumeLayout(false);
            this.pnlTopFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).EndInit();
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlRight.PerformLayout();
            this.pnlLeft.ResumeLayout(false);
            this.pnlLeft.PerformLayout();
            this.pnlClient.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dsJournal)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each Lang.Get call takes a key and the text to use as fallback; the IsRecorded column
		/// gets no caption and shows only its drawn marker.
		/// </summary>
		private void SetLanguage()
		{
			this.lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
			this.lblFilter3.Text = Lang.Get("cli.filter.operator", "Оператор:");
			this.lblFilter1.Text = Lang.Get("cli.filter.date", "Дата:");
			this.lblFilter2.Text = Lang.Get("cli.filter.time", "Время:");

			this.btnShow.Text = Lang.Get("cli.buttons.show", "Показать");

			this.gridColumnDateTime.Caption = Lang.Get("cli.modules.office.contacts.datetime", "Дата\\Время");
			this.gridColumnDirection.Caption = Lang.Get("cli.modules.office.contacts.direction", "Направление");
			this.gridColumnLength.Caption = Lang.Get("cli.modules.office.contacts.intalk", "В разговоре");
			this.gridColumnOperator.Caption = Lang.Get("cli.modules.office.contacts.operator", "Оператор");
		}

		/// <summary>
		/// Write-only; every assignment reloads the journal at once, even if the same id is set
		/// again.
		/// </summary>
		public Guid ClientId
		{
			set
			{
				this.m_ClientId = value;
				this.RefreshData();
			}
		}

		private void RefreshData()
		{
			// EndDataUpdate sits in finally so the grid's update bracket is closed even when
			// loading throws.
			this.grdJournal.BeginDataUpdate();
			try
			{
				// Clearing the data set and detaching the grid first means a failed load leaves an
				// empty grid rather than the previous client's rows.
				this.dsJournal.Clear();
				this.grdJournal.DataSource = null;

				IStatFilter filter = new StatFilter();
				filter.StartDate = this.m_StartDate;
				filter.StopDate = this.m_StopDate;
				filter.StartTime = this.m_StartTime;
				filter.StopTime = this.m_StopTime;
				// The "not selected" entry is a CGuidString carrying Guid.Empty; the as-cast
				// yields null if SelectedItem is anything else.
				filter.Operator = this.cbxOperator.SelectedItem as CGuidString;
				// Passed by ref, so the callee may replace dsJournal as well as fill it.
				ClientStatic.CP.OfficeClients_GetJournal(this.m_ClientId, filter, ref this.dsJournal);
				filter = null;
	
				// Only the first table is shown; with no tables the grid stays detached and empty.
				if(this.dsJournal.Tables.Count > 0)
					this.grdJournal.DataSource = this.dsJournal.Tables[0];
			}
			catch(Exception e)
			{
				// Errors are logged and not rethrown, so callers such as the ClientId setter never
				// see them.
				ClientStatic.Log("ClientJournal", e);
			}
			finally
			{
				this.grdJournal.EndDataUpdate();
			}
		}

		/// <summary>
		/// Rebuilds the whole list on each call, with a Guid.Empty "not selected" entry first and
		/// all users after it; a null user list leaves just that entry. Selecting index 0 resets
		/// any earlier choice.
		/// </summary>
		private void RefreshOperators()
		{
			this.cbxOperator.Properties.BeginUpdate();
			try
			{
				this.cbxOperator.Properties.Items.Clear();

				String no_selected = Lang.Get("cli.modules.office.contacts.noselected", "<не выбран>");
				this.cbxOperator.Properties.Items.Add(new CGuidString(System.Guid.Empty, no_selected));
				GuidStringItemCollection gs_items = ClientStatic.CP.Info_GetAllUsersGS();
				if(gs_items != null)
					this.cbxOperator.Properties.Items.AddRange(gs_items.ToArray());
				this.cbxOperator.SelectedIndex = 0;
			}
			catch(Exception e)
			{
				ClientStatic.Log("ClientJournal", e);
			}
			finally
			{
				this.cbxOperator.Properties.EndUpdate();
			}

		}

		#region --- DropDown Events ---
		/// <summary>
		/// Runs before every dropdown opening, so the list is refetched and the selection returns
		/// to "not selected" each time the list opens.
		/// </summary>
		private void cbxOperator_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RefreshOperators();
		}

		private void cbxDate_Properties_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            if (e.Button == MouseButtons.Left)
			{
				Rectangle rect = this.cbxDate.ClientRectangle;
				// Shrinking by one pixel on each side ignores clicks on the border; a click inside
				// toggles the calendar between shown and hidden.
				rect.Inflate(-1, -1);
				if(rect.Contains(e.X, e.Y) == true)
				{
                    if (this.m_Calendar.Visible == true)
					{
                        this.m_Calendar.Hide();
					}
					else
					{
                        this.m_Calendar.ShowAt(this.cbxDate);
					}
				}
			}
		}

		private void cbxTime_Properties_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Rectangle rect = this.cbxTime.ClientRectangle;
				rect.Inflate(-1, -1);
				if(rect.Contains(e.X, e.Y) == true)
				{
					if (this.m_TimeCalendar.Visible == true)
					{
                        this.m_TimeCalendar.Hide();
					}
					else
					{
                        this.m_TimeCalendar.ShowAt(this.cbxTime);
					}
				}
			}
		}

		private void m_Calendar_OnPeriodSelected(object sender, System.EventArgs e)
		{
            this.m_StartDate = this.m_Calendar.StartDate;
            // The chosen stop day is extended to 23:59:00, so picking the 5th to the 7th gives a
            // filter that ends at 23:59 on the 7th.
            this.m_StopDate = this.m_Calendar.StopDate.AddHours(23 + 59.0 / 60);

			// Only the text changes here; the grid reloads when Show is clicked.
			this.cbxDate.Text = this.m_StartDate.ToShortDateString() + " - " + 
				this.m_StopDate.ToShortDateString();
		}
		
		private void m_TimeCalendar_OnPeriodSelected(object sender, System.EventArgs e)
		{
            this.m_StartTime = this.m_TimeCalendar.StartTime;
            this.m_StopTime = this.m_TimeCalendar.StopTime;
			
			this.cbxTime.Text = this.m_StartTime.ToShortTimeString() + " - " + 
				this.m_StopTime.ToShortTimeString();
		}

		#endregion

		private void btnShow_Click(object sender, System.EventArgs e)
		{
			this.RefreshData();
		}

		private void grdJournal_DoubleClick(object sender, System.EventArgs e)
		{
			// The cast assumes the grid raises DoubleClick with MouseEventArgs; any other
			// EventArgs type throws InvalidCastException.
			if (((System.Windows.Forms.MouseEventArgs)e).Button == MouseButtons.Left)
			{
                // The hit is recomputed from the current cursor position rather than taken from
                // the event arguments.
                Point p = this.grdJournal.PointToClient(Control.MousePosition);
				galriTra.Controls.OGrid2.GridHitInfo hit_info;
                hit_info = this.grdJournal.CalcHitInfo(p);
				if(hit_info.InRow == true ||
					(hit_info.InRowCell == true && hit_info.Column == this.gridColumnIsRecorded))
				{
					// A double-click is ignored while the player is already visible and attached
					// to this control.
					if(ClientPlayer.Visible == true &&
						ClientPlayer.CheckPlayerParent(this) == true)
						return;

					DataRow dr = this.grdJournal.GetDataRow(hit_info.RowHandle);
					int is_recorded = Utils.IsNullInt(dr["IsRecorded"], 0);
					// Only rows whose IsRecorded value is 1 start playback.
					if(is_recorded == 1)
					{
						// These are direct casts, so each of these columns must hold a non-null
						// value of exactly this type or the handler throws.
						Guid bg = (Guid)dr["Id"];
						string a_line_num = (string)dr["ALineNum"];
						string b_line_num = (string)dr["BLineNum"];
						int id_rec_dir = (int)dr["IdRecDir"];
						DateTime time_start = (DateTime)dr["TimeStart"];
						ClientPlayer.CPlayerSetup setup =
							new ClientPlayer.CPlayerSetup(false, 
							true,
							false,
							0,
							System.Guid.Empty, "", false, EColorGroup.Green);
						// Playback requires this order: configure the player, load the files for
						// the call, then start.
						ClientPlayer.Setup(setup);
						ClientPlayer.PlayFilesCombined(this, bg, time_start, id_rec_dir,
							a_line_num, b_line_num, "", "");
						ClientPlayer.StartPlay();
					}
				}
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);

			// Hiding the control also hides the player, so playback does not outlive the visible
			// journal.
			if(this.Visible == false)
				ClientPlayer.HidePlayer();
		}

        private void pnlFilter_Resize(object sender, System.EventArgs e)
        {
            pnlFilter.SuspendLayout();
            this.SuspendLayout();

            // With pnlShowHide 608 px wide, the button is placed at 608 - 96 - 10 = 502. Each side
            // panel gets (608 - 96 - 20 + 2) / 2 = 247 px, so the two left-docked panels end at
            // 494, 8 px before the button.
            int min_diff = 10;
            this.btnShow.Width = 96;
            this.btnShow.Left = this.pnlShowHide.Width - this.btnShow.Width - min_diff;
            this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - min_diff;

            int w = (this.pnlShowHide.Size.Width - this.btnShow.Width - min_diff * 2 + 2) / 2;

            try
            {
                this.pnlLeft.Width = w;
                this.pnlRight.Width = w;
            }
            finally
            {
                pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }

		#region --- Show/Hide filter ---
        private void btnShowHide_Click(object sender, System.EventArgs e)
        {
            // Down collapses the filter to its 40 px header strip (16 px margin plus 24 px title
            // bar); otherwise the height goes back to 99, the header plus the 59 px pnlShowHide.
            if (this.btnShowHide.ButtonType == EUpDownButtonType.Down)
            {
                pnlFilter.SuspendLayout();
                try
                {
                    this.pnlShowHide.Hide();
                    pnlFilter.Height = 40;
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
                    pnlFilter.Height = 99;
                    this.pnlShowHide.Show();
                }
                finally
                {
                    pnlFilter.ResumeLayout();
                }
            }
        }

		#endregion

		private void grdJournal_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
			// Any non-null IsRecorded cell is marked Handled, so a 0 shows an empty cell and a 1
			// shows the marker; the value must be a boxed int for the cast to succeed.
			if(e.Column == this.gridColumnIsRecorded && e.CellValue != null)
			{
				if((int)e.CellValue == 1)
				{
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					Rectangle rect = e.Bounds;
					rect.Width = 12;
					rect.Height = 12;
					// Centers a 12x12 square in the cell; the brush spans that square, but the
					// ellipse is inset by 2 px, giving an 8x8 red-to-white dot.
					rect.X = e.Bounds.Left + e.Bounds.Width / 2 - 6;
					rect.Y = e.Bounds.Top + e.Bounds.Height / 2 - 6;
					using (LinearGradientBrush brush = new 
							   LinearGradientBrush(rect, Color.White, Color.Red,
												   LinearGradientMode.ForwardDiagonal))
					{
						rect.Width -= 4;
						rect.Height -= 4;
						rect.X += 2;
						rect.Y += 2;
						e.Graphics.FillEllipse(brush, rect);
					}
					// Smoothing is set back to Default because the Graphics object is shared with
					// the rest of the grid's painting.
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
				}
				e.Handled = true;
			}
		}

		private void grdJournal_SelectedIndexChanged(object sender, galriTra.Controls.OGrid2.FocusedRowChangedEventArgs e)
		{
            // Changing the focused row stops showing the player for the previously chosen call.
            ClientPlayer.HidePlayer();
        }

		private void grdJournal_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			if(e.Column == this.gridColumnDirection && e.Value != null)
			{
				// 0 means outgoing; every other value is shown as incoming.
				if((int)e.Value == 0)
					e.DisplayText = Lang.Get("cli.modules.office.contacts.outcoming", "Исходящий");
				else
					e.DisplayText = Lang.Get("cli.modules.office.contacts.incoming", "Входящий");
			}
			else if(e.Column == this.gridColumnLength && e.Value != null && e.Value is int)
			{
				int len = (int)e.Value;
				// Length is in seconds and shown as h:mm:ss; for example, 3725 gives 1:02:05. The
				// hour part is not wrapped at 24.
				e.DisplayText = String.Format("{0}:{1:00}:{2:00}", len/3600, (len % 3600)/60, len % 60);
			}
			else if(e.Column == this.gridColumnLength)
			{
				// A Length that is null or not an int is shown as zero duration.
				e.DisplayText = "0:00:00";
			}
		}

		private void pnlClient_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}
	}
}
