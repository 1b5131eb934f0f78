/*
 * Shows a call journal for one client in a grid, filtered by a date period, a time range and an
 * operator picked in a filter panel that can be collapsed. Setting ClientId or pressing the show
 * button runs RefreshData. RefreshData builds a StatFilter from the date and time fields kept by
 * the calendar handlers, plus the selected operator, and loads the result into dsJournal. The
 * first table of dsJournal is bound to the grid. Grid events format the direction and length
 * columns and draw a marker for recorded calls. A double click passes a recorded row's files to
 * ClientPlayer, and the player is hidden when the selection changes or the control becomes
 * invisible.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra
{
	/// <summary>
	/// Панель с журналом вызовов ОП на каждого отдельного клиента
	/// </summary>
	public class ClientJournalControl : System.Windows.Forms.UserControl
	{
		#region Components

		/// <summary>
		/// Переменная конструктора дизайнера.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private lanvariaButton btnShow;
		private Panel pnlFilter;
		private Panel pnlShowHide;
		private lanvariaLabel pnlVert2;
		private lanvariaLabel pnlVert1;
		private Panel pnlTopFilter;
		private lanvariaLabel lblFilter;
		private Panel pnlRight;
		private Panel pnlLeft;
		private lanvariaUpDownButton btnShowHide;
		private lanvariaLabel lblFilter3;
		private lanvariaLabel lblFilter1;
		private lanvariaLabel lblFilter2;
		private lanvariaCalendarComboBox cbxDate;
		private lanvariaGridUI grdJournal;

		#endregion (Controls)

		#region Variables

		private EColorGroup m_ColorGroup;
		/// <summary>
		/// Set only through the ClientId property and passed as the client key to the journal
		/// query.
		/// </summary>
		private Guid m_ClientId;
		private CalendarForm m_Calendar;
		private CalendarTimeForm m_TimeCalendar;

		#endregion (Variables)

		#region Properties

		/// <summary>
		/// Write-only: each assignment reloads the journal at once with the filter values held at
		/// that moment.
		/// </summary>
		public Guid ClientId
		{
			set
			{
				m_ClientId = value;
				RefreshData();
			}
		}

		#endregion (Properties)
		#region Construction/Destruction

        private Panel pnlClient;
        private lanvariaTimeComboBox cbxTime;
        private lanvariaComboBox2 cbxOperator;
		
		/// <summary>
		/// InitializeGridControl must run before SetLanguage, because SetLanguage writes captions
		/// on the column fields it creates; in the other order those fields are still null.
		/// </summary>
		public ClientJournalControl()
		{
			// Элементы формы
			InitializeComponent();
			// Грид
			InitializeGridControl();
			// Перевод формы
			SetLanguage();

			// Календарь
			m_Calendar = new CalendarForm();
			m_Calendar.Language = Thread.CurrentThread.CurrentUICulture;
			// Only the date calendar is created and wired here; the time fields stay at
			// default(DateTime) until a time period is selected.
			m_Calendar.OnPeriodSelected +=new EventHandler(m_Calendar_OnPeriodSelected);
			cbxDate.Properties.MouseDown += new MouseEventHandler(cbxDate_Properties_MouseDown);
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

		#endregion (Construction/Destruction)

		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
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
            this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.pnlTopFilter.Controls.Add(this.btnShowHide);
            this.pnlTopFilter.Controls.Add(this.lblFilter);
            this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlTopFilter.Name = "pnlTopFilter";
            this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
            this.pnlTopFilter.TabIndex = 6;
            // 
            // btnShowHide
            // 
            this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
            this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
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
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter.Location = new System.Drawing.Point(8, 4);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(58, 17);
            this.lblFilter.TabIndex = 0;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // pnlShowHide
            // 
            this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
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
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.pnlVert2.Location = new System.Drawing.Point(238, 6);
            this.pnlVert2.Name = "pnlVert2";
            this.pnlVert2.Size = new System.Drawing.Size(2, 48);
            this.pnlVert2.TabIndex = 5;
            // 
            // cbxOperator
            // 
            this.cbxOperator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxOperator.AutoSize = false;
            this.cbxOperator.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.cbxOperator.EditValue = null;
            this.cbxOperator.ForeColor = System.Drawing.Color.Black;
            this.cbxOperator.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(219)))), ((int)(((byte)(183)))));
            this.cbxOperator.Location = new System.Drawing.Point(80, 8);
            this.cbxOperator.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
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
            this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter3.Location = new System.Drawing.Point(8, 11);
            this.lblFilter3.Name = "lblFilter3";
            this.lblFilter3.Size = new System.Drawing.Size(65, 16);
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
            this.cbxDate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDate.AutoSize = false;
            this.cbxDate.AutoUpdateEditValue = false;
            this.cbxDate.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.Period;
            this.cbxDate.DateStart = new System.DateTime(2010, 10, 1, 0, 0, 0, 0);
            this.cbxDate.DateStop = new System.DateTime(2010, 10, 1, 23, 59, 59, 964);
            this.cbxDate.EditValue = "01.10.2010 - 01.10.2010";
            this.cbxDate.ForeColor = System.Drawing.Color.Black;
            this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(223)))), ((int)(((byte)(183)))));
            this.cbxDate.Location = new System.Drawing.Point(80, 8);
            this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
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
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.pnlVert1.Location = new System.Drawing.Point(238, 6);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 48);
            this.pnlVert1.TabIndex = 6;
            // 
            // cbxTime
            // 
            this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxTime.AutoSize = false;
            this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.cbxTime.EditValue = null;
            this.cbxTime.ForeColor = System.Drawing.Color.Black;
            this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(219)))), ((int)(((byte)(183)))));
            this.cbxTime.Location = new System.Drawing.Point(80, 32);
            this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.cbxTime.Name = "cbxTime";
            this.cbxTime.ReadOnly = false;
            this.cbxTime.SelectedIndex = -1;
            this.cbxTime.SelectedItem = null;
            this.cbxTime.SelectedText = "";
            this.cbxTime.SelectionLength = 0;
            this.cbxTime.SelectionStart = 0;
            this.cbxTime.Size = new System.Drawing.Size(152, 19);
            this.cbxTime.TabIndex = 3;
            this.cbxTime.UseLeftDots = false;
            this.cbxTime.ViewOnly = false;
            // 
            // lblFilter1
            // 
            this.lblFilter1.AutoSize = true;
            this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.lblFilter1.ForeColor = System.Drawing.SystemColors.ControlText;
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
            this.lblFilter2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilter2.Location = new System.Drawing.Point(8, 35);
            this.lblFilter2.Name = "lblFilter2";
            this.lblFilter2.Size = new System.Drawing.Size(48, 16);
            this.lblFilter2.TabIndex = 1;
            this.lblFilter2.Text = "#Время:";
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.White;
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(182)))), ((int)(((byte)(109)))));
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.EGreen;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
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
            this.grdJournal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grdJournal.BackColor = System.Drawing.Color.White;
            this.grdJournal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdJournal.BorderWidth = 1;
            this.grdJournal.ColorGroup = galriTra.Controls.EColorGroup.EGreen;
            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdJournal.DataSource = null;
            this.grdJournal.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdJournal.HeaderHeight = 22;
            this.grdJournal.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.grdJournal.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.grdJournal.LoadColumnWidthFromRegistry = true;
            this.grdJournal.Location = new System.Drawing.Point(16, 8);
            this.grdJournal.Name = "grdJournal";
            this.grdJournal.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.grdJournal.Size = new System.Drawing.Size(608, 360);
            this.grdJournal.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.grdJournal.TabIndex = 15;
            this.grdJournal.Text = "oGrid1";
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
            this.pnlShowHide.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlLeft.ResumeLayout(false);
            this.pnlClient.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dsJournal)).EndInit();
            this.ResumeLayout(false);
            
		}
		#endregion (Controls Designer)

		#region GridControl

		private OGrid2.CDataColumn gridColumnDateTime;
		private OGrid2.CDataColumn gridColumnDirection;
		private OGrid2.CDataColumn gridColumnLength;
		private OGrid2.CDataColumn gridColumnOperator;
		private OGrid2.CDataColumn gridColumnIsRecorded;

		/// <summary>
		/// Registers each column by its data field name with an empty caption and sets its width;
		/// SetLanguage fills in the captions later.
		/// </summary>
		private void InitializeGridControl()
		{
			gridColumnDateTime = new OGrid2.CDataColumn("TimeStart", "");
			gridColumnDateTime.Width = 70;
			gridColumnDirection = new OGrid2.CDataColumn("Direction", "");
			gridColumnDirection.Width = 108;
			gridColumnLength = new OGrid2.CDataColumn("Length", "");
			gridColumnLength.Width = 108;
			gridColumnOperator = new OGrid2.CDataColumn("OperatorStr", "");
			gridColumnOperator.Width = 195;
			// The last column has no field name; its value is read through ColumnHandle, and only
			// the custom draw handler renders it.
			gridColumnIsRecorded = new OGrid2.CDataColumn("", "");
			gridColumnIsRecorded.Width = 31;

			grdJournal.Columns = new OGrid2.CDataColumn[] {gridColumnDateTime, gridColumnDirection, gridColumnLength, gridColumnOperator, gridColumnIsRecorded};
			// Sorts the journal by start time; the false argument is passed to SortColumn as
			// given.
			grdJournal.SortColumn(gridColumnDateTime, false);

			grdJournal.DoubleClick += new EventHandler(grdJournal_DoubleClick);
			grdJournal.SelectedIndexChanged += new OGrid2.FocusedRowChangedEventHandler(grdJournal_SelectedIndexChanged);
			grdJournal.CustomDrawCell += new OGrid2.CustomDrawHandler(grdJournal_CustomDrawCell);
			grdJournal.CustomColumnDisplayText += new OGrid2.CustomColumnDisplayTextEventHandler(grdJournal_CustomColumnDisplayText);
		}
		#endregion (GridControl)

		#region SetLanguage() ------------------------------------------------------------------------
		private void SetLanguage()
		{
			lblFilter.Text = Lang.Get("cli.filter.filter", "Фильтр:");
			lblFilter3.Text = Lang.Get("cli.filter.operator", "Оператор:");
			lblFilter1.Text = Lang.Get("cli.filter.date", "Дата:");
			lblFilter2.Text = Lang.Get("cli.filter.time", "Время:");
			btnShow.Text = Lang.Get("cli.buttons.show", "Показать");

			gridColumnDateTime.Caption = Lang.Get("cli.modules.office.contacts.datetime", "Дата\\Время");
			gridColumnDirection.Caption = Lang.Get("cli.modules.office.contacts.direction", "Направление");
			gridColumnLength.Caption = Lang.Get("cli.modules.office.contacts.intalk", "В разговоре");
			gridColumnOperator.Caption = Lang.Get("cli.modules.office.contacts.operator", "Оператор");
		}
		#endregion SetLanguage() ---------------------------------------------------------------------

		#region RefreshData

		DateTime m_StartDate;
		DateTime m_StopDate;
		DateTime m_StartTime;
		DateTime m_StopTime;

		ArrayList m_Journal;

		private DataSet dsJournal;

		/// <summary>
		/// Exceptions are logged under "ClientJournal" and not rethrown, so a failed query leaves
		/// the grid empty because its source was cleared first.
		/// </summary>
		private void RefreshData()
		{
			try
			{
                grdJournal.BeginDataUpdate();
                try
                {
				dsJournal.Clear();
				// The source is detached before the query so that a failure, or a result with no
				// tables, leaves nothing stale bound.
				grdJournal.DataSource = null;

				IStatFilter statFilter = new StatFilter();
				statFilter.StartDate = m_StartDate;
				statFilter.StopDate = m_StopDate;
				statFilter.StartTime = m_StartTime;
				statFilter.StopTime = m_StopTime;
			    // Null when no item is selected, for example before the operator list has ever
			    // been opened.
			    statFilter.Operator = cbxOperator.SelectedItem as CGuidString;

				// dsJournal is passed by ref, so the call may replace the DataSet instance this
				// field holds.
				ClientStatic.CP.OfficeClients_GetJournal(m_ClientId, statFilter, ref dsJournal);
				
				statFilter = null;

				if (dsJournal.Tables.Count > 0)
					grdJournal.DataSource = dsJournal.Tables[0];
                }
                finally
                {
                    // EndDataUpdate runs in finally so that an exception cannot leave the grid
                    // stuck inside BeginDataUpdate.
                    grdJournal.EndDataUpdate();
                }
			}
			catch(Exception ex)
			{
				ClientStatic.Log("ClientJournal", ex);
			}
		}
		#endregion (RefreshData)

		#region RefreshOperators
		/// <summary>
		/// Runs each time the operator drop-down opens: the list is rebuilt and the selection goes
		/// back to the first item, so any earlier choice is reset.
		/// </summary>
		private void RefreshOperators()
		{
			cbxOperator.Properties.BeginUpdate();
			try
			{
                cbxOperator.Properties.Items.Clear();
                
                string mNotSelected = Lang.Get("cli.modules.office.contacts.noselected", "<не выбран>");
                // A placeholder item with Guid.Empty always comes first, so index 0 exists even
                // when the user list is null.
                cbxOperator.Properties.Items.Add(new CGuidString(Guid.Empty, mNotSelected));
			    GuidStringItemCollection users = ClientStatic.CP.Info_GetAllUsersGS();
                if (users != null)
			        cbxOperator.Properties.Items.AddRange(users.ToArray());
                cbxOperator.SelectedIndex = 0;
			}
			catch(Exception ex)
			{
				ClientStatic.Log("ClientJournal", ex);
			}
			finally
			{
				cbxOperator.Properties.EndUpdate();
			}
		}
		#endregion (RefreshOperators )

		#region Buttons events
        private void cbxOperator_QueryPopUp(object sender, CancelEventArgs e)
        {
            RefreshOperators();
        }

		private void cbxDate_Properties_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				// The hit area is the whole client area shrunk by 1 pixel on each side, so a left
				// click anywhere inside toggles the calendar popup.
				Rectangle rectButton = new Rectangle(0, 0, cbxDate.ClientRectangle.Width, cbxDate.ClientRectangle.Height);
				rectButton.Inflate(-1, -1);
				if(rectButton.Contains(e.X, e.Y))
				{
					// Если календарь уже показывался
					if(m_Calendar.Visible)
					{
						m_Calendar.Hide();
					}
					else
					{
						m_Calendar.ShowAt(cbxDate);
					}
				}
			}
		}
		private void cbxTime_Properties_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				Rectangle rectButton = new Rectangle(0, 0, cbxTime.ClientRectangle.Width, cbxTime.ClientRectangle.Height);
				rectButton.Inflate(-1, -1);
				if(rectButton.Contains(e.X, e.Y))
				{
					if(m_TimeCalendar.Visible)
					{
						m_TimeCalendar.Hide();
					}
					else
					{
						m_TimeCalendar.ShowAt(cbxTime);
					}
				}
			}
		}

		private void m_Calendar_OnPeriodSelected(object sender, EventArgs e)
		{
			m_StartDate = m_Calendar.StartDate;
			// Adding 23.98333 hours, which is 23 h 59 min, makes a stop date of 00:00 cover its
			// day up to 23:59.
			m_StopDate = m_Calendar.StopDate.AddHours(23.983333333333334);

			// The combo text is rewritten by hand because the calendar does not write back to it.
			cbxDate.Text = m_StartDate.ToShortDateString() + " - " + m_StopDate.ToShortDateString();
		}
		private void m_TimeCalendar_OnPeriodSelected(object sender, EventArgs e)
		{
			m_StartTime = m_TimeCalendar.StartTime;
			m_StopTime = m_TimeCalendar.StopTime;
			cbxTime.Text = m_StartTime.ToShortTimeString() + " - " + m_StopTime.ToShortTimeString();
		}

		private void btnShow_Click(object sender, System.EventArgs e)
		{
			RefreshData();
		}
		#endregion (Buttons events)

		#region Grid events
		private void grdJournal_DoubleClick(object sender, System.EventArgs e)
		{
			MouseEventArgs me = (e as MouseEventArgs);
			// Only a left double click can start playback.
			if(me.Button != MouseButtons.Left)
				return;

			Point pt = grdJournal.PointToClient(MousePosition);
			OGrid2.GridHitInfo info = grdJournal.CalcHitInfo(pt);
			// Playback goes on only when the hit is inside a row, or inside a cell of the
			// recorded-marker column.
			if (!info.InRow && !(info.InRowCell && info.Column == gridColumnIsRecorded))
				return;
			
			// A player that is already open is not set up again.
			if (ClientPlayer.Visible)
				return;

			var row = grdJournal.GetDataRow(info.RowHandle);
			int mIsRecorded = (int) row[gridColumnIsRecorded.ColumnHandle];
			// Rows whose recorded flag is not 1 have no files to play.
			if (mIsRecorded != 1)
				return;

			Guid mId = (Guid) row["Id"];
			// The two file names and the record timeout are read by column position 6, 7 and 8 of
			// the returned table, so they depend on the column order the query returns.
			string mFileNameA = (string) row[6];
			string mFileNameB = (string) row[7];
			int mRecordTimeout = (int) row[8];

			DateTime mDateCreated = (DateTime) row[gridColumnDateTime.ColumnHandle];
			
		    var playerSetup = new ClientPlayer.CPlayerSetup(false, true, false, 0, Guid.Empty, "", false, EColorGroup.EGreen);

			ClientPlayer.Setup(playerSetup);
			ClientPlayer.PlayFilesCombined(this, mId, mDateCreated, mRecordTimeout, mFileNameA, mFileNameB, "", "");
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// Hiding the control also closes the player, so audio does not outlive the visible
			// journal.
			if(!Visible)
			{
				ClientPlayer.HidePlayer();
			}
		}
		#endregion (Grid events)

		#region Показать\Скрыть фильтр
		private void pnlFilter_Resize(object sender, System.EventArgs e)
		{
			pnlFilter.SuspendLayout();
			this.SuspendLayout();
			
			// Worked example with the panel 608 wide: the show button's Left is 608 - 96 - 10 =
			// 502, and each side panel is (608 - 96 - 20 + 2) / 2 = 247 wide.
			int border = 10;

			// Кнопка
			btnShow.Width = 96;
			btnShow.Left = pnlShowHide.Width - btnShow.Width - border;
			btnShowHide.Left = pnlShowHide.Width - btnShowHide.Width - border;
			
			// Ширина leftright панелей
			int w = (pnlShowHide.Size.Width - btnShow.Width - border*2 + 2)/2;
			
			try
			{
				pnlLeft.Width = w;
				pnlRight.Width = w;
			}
			finally
			{
				pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			// Down collapses the panel to the 40-pixel title strip by hiding the filter fields;
			// any other state restores the full 99-pixel height before showing them.
			if(btnShowHide.ButtonType == EUpDownButtonType.Down)
			{
				pnlFilter.SuspendLayout();
				try
				{
					pnlShowHide.Hide();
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
					pnlShowHide.Show();
				}
				finally
				{
					pnlFilter.ResumeLayout();
				}
			}
		}
		#endregion 

		private void pnlClient_Paint(object sender, PaintEventArgs e)
		{

		}

		/// <summary>
		/// Only non-null cells of the recorded column are drawn here. The event is marked handled
		/// whether or not a marker was drawn.
		/// </summary>
		private void grdJournal_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			if (e.Column != gridColumnIsRecorded)
				return;
			if (e.CellValue == null)
				return;

			int mIsRecorded = (int) e.CellValue;
			if (mIsRecorded == 1)
			{
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				Rectangle r = e.Bounds;
				r.Width = 12;
				r.Height = 12;
			    // Centers a 12x12 box in the cell; for a 31x20 cell at (x, y) it starts at (x+9,
			    // y+4).
			    r.X = e.Bounds.Left + e.Bounds.Width / 2 - 6;
			    r.Y = e.Bounds.Top + e.Bounds.Height / 2 - 6;

				using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(r,
								  Color.White,
								  Color.Red,
								  System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal))
				{
					// The brush gradient spans the full 12x12 box, but the ellipse is inset by 2
					// pixels to 8x8.
					r.Width -= 4;
					r.Height -= 4;
					r.X += 2;
					r.Y += 2;
					e.Graphics.FillEllipse(brush, r);
				}
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			}
			e.Handled = true;
		}

		private void grdJournal_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			ClientPlayer.HidePlayer();
		}

		private void grdJournal_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column == gridColumnDirection)
			{
				if (e.Value == null)
					return;

				int mDirection = (int) e.Value;
				// A direction value of 0 is shown as outgoing; every other value is shown as
				// incoming.
				if (mDirection == 0)
				{
					e.DisplayText = Lang.Get("cli.modules.office.contacts.outcoming", "Исходящий");
				}
				else
				{
					e.DisplayText = Lang.Get("cli.modules.office.contacts.incoming", "Входящий");
				}
			}
			else if (e.Column == gridColumnLength)
			{
				if (e.Value == null || !(e.Value is int))
				{
					e.DisplayText = "0:00:00";
				}
				else
				{
					int mValue = (int) e.Value;
					// Treats the value as seconds: 3725 gives 3725/3600 = 1, (125)/60 = 2 and
					// 3725%60 = 5, shown as "1:02:05".
					e.DisplayText = String.Format("{0}:{1:00}:{2:00}", mValue/3600, (mValue % 3600)/60, mValue%60);
				}
			}
		}
	}
}
