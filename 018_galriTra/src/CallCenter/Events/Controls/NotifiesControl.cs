/*
 * A WinForms user control shows a journal of call center control events in a grid, filtered by a
 * date range, a time range and checked events, tasks and operators. The constructor builds the
 * designer layout, adds the grid columns, localizes the texts, applies the parent's color group
 * and resets the date filter to today. Each of the three check combos reloads its items from
 * ClientStatic.CP when its popup is requested, and keeps the user's checks by Guid. The show
 * button runs RefreshData, which turns the current selections into a CCEJournalFilter, fetches a
 * DataTable and binds it to the grid.
 */
namespace galriTra.CallCenter.Events.Controls
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	using lanvaria.UI;

	using galriTra.Controls;

	/// <summary>
	/// Control event journal of the call center.
	/// </summary>
	public class NotifiesControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// Time of the last load for each check combo. These start at midnight today, so the first
		/// popup loads its list unless it comes within a minute after midnight.
		/// </summary>
		private System.DateTime m_EventLastPopup = System.DateTime.Today;
		private System.DateTime m_TaskLastPopup = System.DateTime.Today;
		private System.DateTime m_OperatorLastPopup = System.DateTime.Today;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlTopFilter;
		private galriTra.Controls.lanvariaUpDownButton btnShowHide;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private System.Windows.Forms.Panel pnlShowHide;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.Panel pnlVert2;
		private System.Windows.Forms.Panel pnlLeft;
		private galriTra.Controls.lanvariaCalendarComboBox cbxDate;
		private galriTra.Controls.lanvariaTimeComboBox cbxTime;
		private System.Windows.Forms.Panel pnlVert1;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private galriTra.Controls.lanvariaButton btnShow;
		private galriTra.Controls.lanvariaComboCheckSet cbxState;
		private System.Windows.Forms.Panel BackPanel;
		private galriTra.Controls.lanvariaGridUI grdJournal;
		private galriTra.Controls.OGrid2.CDataColumn colDate;
		private galriTra.Controls.OGrid2.CDataColumn colEvent;
		private galriTra.Controls.OGrid2.CDataColumn colValue;
		private galriTra.Controls.OGrid2.CDataColumn colTask;
		private galriTra.Controls.OGrid2.CDataColumn colOperator;
		private galriTra.Controls.lanvariaLabel lblFilter6;
		private galriTra.Controls.lanvariaLabel lblFilter5;
		private galriTra.Controls.lanvariaLabel lblFilter4;
		private galriTra.Controls.lanvariaLabel lblFilter3;
		private galriTra.Controls.lanvariaComboCheckSet cbxEvent;
		private galriTra.Controls.lanvariaComboCheckSet cbxTask;
		private galriTra.Controls.lanvariaComboCheckSet cbxOperator;
		private galriTra.Controls.lanvariaLabel lblCaption;
		/// <summary>
		/// Prefix for this module's language keys. It is used for the grid captions, the journal
		/// label, the placeholder items and the "all" text, so "table.event" is looked up as
		/// "cli.modules.cc.cevents.table.event".
		/// </summary>
		private string m_LangPref = "cli.modules.cc.cevents.";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeGridControl must run before SetLanguage, because SetLanguage writes captions
		/// into the column objects that InitializeGridControl creates.
		/// </summary>
		public NotifiesControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

            // The color group is read once and used as an index into the ClientColors arrays, so
            // these colors replace the fixed colors set by the designer.
            EColorGroup sColorGroup = ParentCallcenterEvents.ColorGroup;

            this.pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)sColorGroup];
            this.pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)sColorGroup];
            this.btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)sColorGroup];
            this.btnShow.UseColorGroup = false;
            this.btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)sColorGroup];
            this.btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)sColorGroup];
            this.btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)sColorGroup];
            this.btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)sColorGroup];
            this.pnlVert1.BackColor = ClientColors.c_MainColor[(int)sColorGroup];
            this.pnlVert2.BackColor = ClientColors.c_MainColor[(int)sColorGroup];

            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor =
                this.lblFilter4.ForeColor = this.lblFilter5.ForeColor = this.lblFilter6.ForeColor = Color.Gray;

			cbxDate.UseColorGroup = true;
			cbxDate.ColorGroup = sColorGroup;
			cbxTime.UseColorGroup = true;
			cbxTime.ColorGroup = sColorGroup;

			this.cbxState.ColorGroup = sColorGroup;
			this.cbxEvent.ColorGroup = sColorGroup;
            this.cbxTask.ColorGroup = sColorGroup;
            this.cbxOperator.ColorGroup = sColorGroup;

			this.grdJournal.ColorGroup = sColorGroup;
			
			
			// Replaces the fixed design-time range with today for both ends. SetText is called so
			// the combo's text shows the new range.
			this.cbxDate.DateStart = System.DateTime.Today;
            this.cbxDate.DateStop = System.DateTime.Today;
            this.cbxDate.SetText();

		}

		/// <summary>
		/// The designer leaves the grid with an empty column array, and the columns are built here
		/// instead. The second constructor argument of each column is a data field name, and it has
		/// to match a column of the DataTable that RefreshData binds, or that column stays empty.
		/// The grid starts out sorted on the date column.
		/// </summary>
		private void InitializeGridControl()
		{
			// Доступные столбцы:
			this.colDate = new galriTra.Controls.OGrid2.CDataColumn("", "EventDateTime");
			this.colDate.Width = 57;

			this.colEvent = new galriTra.Controls.OGrid2.CDataColumn("", "EventName");
			this.colEvent.Width = 156;
			
			this.colValue = new galriTra.Controls.OGrid2.CDataColumn("", "ValStr");
            this.colValue.Width = 67;

			this.colTask = new galriTra.Controls.OGrid2.CDataColumn("", "TaskName");
            this.colTask.Width = 110;

			this.colOperator = new galriTra.Controls.OGrid2.CDataColumn("", "OperatorName");
            this.colOperator.Width = 110;

            this.grdJournal.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
														this.colDate, 
														this.colEvent, 
														this.colValue, 
														this.colTask, 
														this.colOperator
													};

			this.grdJournal.SortColumn(this.colDate, false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifiesControl));
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton5 = new lanvaria.UI.ControlButton();
			lanvaria.UI.ControlButton controlButton6 = new lanvaria.UI.ControlButton();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlTopFilter = new System.Windows.Forms.Panel();
			this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.pnlShowHide = new System.Windows.Forms.Panel();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.pnlVert2 = new System.Windows.Forms.Panel();
			this.cbxEvent = new galriTra.Controls.lanvariaComboCheckSet();
			this.cbxTask = new galriTra.Controls.lanvariaComboCheckSet();
			this.cbxOperator = new galriTra.Controls.lanvariaComboCheckSet();
			this.lblFilter6 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter5 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.cbxTime = new galriTra.Controls.lanvariaTimeComboBox();
			this.cbxDate = new galriTra.Controls.lanvariaCalendarComboBox();
			this.pnlVert1 = new System.Windows.Forms.Panel();
			this.cbxState = new galriTra.Controls.lanvariaComboCheckSet();
			this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.btnShow = new galriTra.Controls.lanvariaButton();
			this.BackPanel = new System.Windows.Forms.Panel();
			this.lblCaption = new galriTra.Controls.lanvariaLabel();
			this.grdJournal = new galriTra.Controls.lanvariaGridUI();
			this.pnlFilter.SuspendLayout();
			this.pnlTopFilter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			this.BackPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlFilter
			// 
			this.pnlFilter.Controls.Add(this.pnlTopFilter);
			this.pnlFilter.Controls.Add(this.pnlShowHide);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(632, 122);
			this.pnlFilter.TabIndex = 8;
			this.pnlFilter.Resize += new System.EventHandler(this.pnlFilter_Resize);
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
			this.pnlTopFilter.Size = new System.Drawing.Size(600, 24);
			this.pnlTopFilter.TabIndex = 27;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShowHide.Location = new System.Drawing.Point(576, 6);
			this.btnShowHide.Name = "btnShowHide";
			this.btnShowHide.Size = new System.Drawing.Size(12, 12);
			this.btnShowHide.TabIndex = 1;
			this.btnShowHide.TabStop = false;
			this.btnShowHide.Click += new System.EventHandler(this.btnShowHide_Click);
			// 
			// lblFilter
			// 
			this.lblFilter.AutoSize = true;
			this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.lblFilter.Location = new System.Drawing.Point(8, 4);
			this.lblFilter.Name = "lblFilter";
			this.lblFilter.Size = new System.Drawing.Size(63, 15);
			this.lblFilter.TabIndex = 0;
			this.lblFilter.Text = "#Фильтр:";
			// 
			// pnlShowHide
			// 
			this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.pnlShowHide.Controls.Add(this.pnlRight);
			this.pnlShowHide.Controls.Add(this.pnlLeft);
            this.pnlShowHide.Controls.Add(this.btnShow);
			this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
			this.pnlShowHide.Name = "pnlShowHide";
			this.pnlShowHide.Size = new System.Drawing.Size(600, 82);
			this.pnlShowHide.TabIndex = 2;
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.pnlVert2);
			this.pnlRight.Controls.Add(this.cbxEvent);
			this.pnlRight.Controls.Add(this.cbxTask);
			this.pnlRight.Controls.Add(this.cbxOperator);
			this.pnlRight.Controls.Add(this.lblFilter6);
			this.pnlRight.Controls.Add(this.lblFilter5);
			this.pnlRight.Controls.Add(this.lblFilter4);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlRight.Location = new System.Drawing.Point(240, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(240, 82);
			this.pnlRight.TabIndex = 1;
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.pnlVert2.Location = new System.Drawing.Point(238, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(8, 71);
			this.pnlVert2.TabIndex = 2;
			// 
			// cbxEvent
			// 
			this.cbxEvent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxEvent.AutoHeight = true;
			this.cbxEvent.AutoHeightMinS2 = false;
			this.cbxEvent.AutoWidth = true;
			this.cbxEvent.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			controlButton1.Width = 18;
			this.cbxEvent.ButtonRight = controlButton1;
			this.cbxEvent.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxEvent.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxEvent.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxEvent.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxEvent.EditValue = null;
			this.cbxEvent.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxEvent.ForeColor = System.Drawing.Color.Black;
			this.cbxEvent.Location = new System.Drawing.Point(80, 8);
			this.cbxEvent.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxEvent.Name = "cbxEvent";
			this.cbxEvent.PopupWindowHeight = 150;
			this.cbxEvent.ReadOnly = true;
			this.cbxEvent.SelectionLength = 0;
			this.cbxEvent.SelectionStart = 0;
			this.cbxEvent.ShouldUpdateText = true;
			this.cbxEvent.Size = new System.Drawing.Size(152, 19);
			this.cbxEvent.TabIndex = 0;
			this.cbxEvent.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxEvent.ViewOnly = true;
			this.cbxEvent.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxEvent_QueryPopUp);
			this.cbxEvent.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxEvent_QueryDisplayText);
			// 
			// cbxTask
			// 
			this.cbxTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxTask.AutoHeight = true;
			this.cbxTask.AutoHeightMinS2 = false;
			this.cbxTask.AutoWidth = true;
			this.cbxTask.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			controlButton2.Width = 18;
			this.cbxTask.ButtonRight = controlButton2;
			this.cbxTask.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxTask.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxTask.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxTask.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxTask.EditValue = null;
			this.cbxTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxTask.ForeColor = System.Drawing.Color.Black;
			this.cbxTask.Location = new System.Drawing.Point(80, 32);
			this.cbxTask.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTask.Name = "cbxTask";
			this.cbxTask.PopupWindowHeight = 150;
			this.cbxTask.ReadOnly = true;
			this.cbxTask.SelectionLength = 0;
			this.cbxTask.SelectionStart = 0;
			this.cbxTask.ShouldUpdateText = true;
			this.cbxTask.Size = new System.Drawing.Size(152, 19);
			this.cbxTask.TabIndex = 0;
			this.cbxTask.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxTask.ViewOnly = true;
			this.cbxTask.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxTask_QueryPopUp);
			this.cbxTask.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxEvent_QueryDisplayText);
			// 
			// cbxOperator
			// 
			this.cbxOperator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxOperator.AutoHeight = true;
			this.cbxOperator.AutoHeightMinS2 = false;
			this.cbxOperator.AutoWidth = true;
			this.cbxOperator.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
			controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
			controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
			controlButton3.Width = 18;
			this.cbxOperator.ButtonRight = controlButton3;
			this.cbxOperator.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxOperator.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxOperator.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxOperator.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxOperator.EditValue = null;
			this.cbxOperator.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxOperator.ForeColor = System.Drawing.Color.Black;
			this.cbxOperator.Location = new System.Drawing.Point(80, 56);
			this.cbxOperator.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxOperator.Name = "cbxOperator";
			this.cbxOperator.PopupWindowHeight = 150;
			this.cbxOperator.ReadOnly = true;
			this.cbxOperator.SelectionLength = 0;
			this.cbxOperator.SelectionStart = 0;
			this.cbxOperator.ShouldUpdateText = true;
			this.cbxOperator.Size = new System.Drawing.Size(152, 19);
			this.cbxOperator.TabIndex = 0;
			this.cbxOperator.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxOperator.ViewOnly = true;
			this.cbxOperator.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxOperator_QueryPopUp);
			this.cbxOperator.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxEvent_QueryDisplayText);
			// 
			// lblFilter6
			// 
			this.lblFilter6.AutoSize = true;
			this.lblFilter6.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter6.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter6.Location = new System.Drawing.Point(8, 59);
			this.lblFilter6.Name = "lblFilter6";
			this.lblFilter6.Size = new System.Drawing.Size(66, 13);
			this.lblFilter6.TabIndex = 0;
			this.lblFilter6.Text = "#Оператор:";
			// 
			// lblFilter5
			// 
			this.lblFilter5.AutoSize = true;
			this.lblFilter5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter5.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter5.Location = new System.Drawing.Point(8, 35);
			this.lblFilter5.Name = "lblFilter5";
			this.lblFilter5.Size = new System.Drawing.Size(53, 13);
			this.lblFilter5.TabIndex = 0;
			this.lblFilter5.Text = "#Задача:";
			// 
			// lblFilter4
			// 
			this.lblFilter4.AutoSize = true;
			this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter4.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter4.Location = new System.Drawing.Point(8, 11);
			this.lblFilter4.Name = "lblFilter4";
			this.lblFilter4.Size = new System.Drawing.Size(61, 13);
			this.lblFilter4.TabIndex = 0;
			this.lblFilter4.Text = "#Событие:";
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.cbxTime);
			this.pnlLeft.Controls.Add(this.cbxDate);
			this.pnlLeft.Controls.Add(this.pnlVert1);
			this.pnlLeft.Controls.Add(this.cbxState);
			this.pnlLeft.Controls.Add(this.lblFilter3);
			this.pnlLeft.Controls.Add(this.lblFilter2);
			this.pnlLeft.Controls.Add(this.lblFilter1);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(240, 82);
			this.pnlLeft.TabIndex = 0;
			// 
			// cbxTime
			// 
			this.cbxTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxTime.AutoUpdateEditValue = false;
			this.cbxTime.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton4.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
			controlButton4.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
			controlButton4.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
			controlButton4.Width = 16;
			this.cbxTime.ButtonRight = controlButton4;
			this.cbxTime.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
			this.cbxTime.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxTime.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxTime.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxTime.EditValue = "8:00 - 20:00";
			this.cbxTime.ForeColor = System.Drawing.Color.Black;
			this.cbxTime.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxTime.Location = new System.Drawing.Point(80, 32);
			this.cbxTime.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTime.Name = "cbxTime";
			this.cbxTime.SelectedIndex = -1;
			this.cbxTime.SelectedItem = "8:00 - 20:00";
			this.cbxTime.SelectedText = "";
			this.cbxTime.SelectionLength = 0;
			this.cbxTime.SelectionStart = 0;
			this.cbxTime.Size = new System.Drawing.Size(152, 19);
			this.cbxTime.TabIndex = 5;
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
			controlButton5.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonDown")));
			controlButton5.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonHover")));
			controlButton5.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton5.ButtonUp")));
			controlButton5.Width = 16;
			this.cbxDate.ButtonRight = controlButton5;
			this.cbxDate.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
			this.cbxDate.DateStart = new System.DateTime(2008, 12, 23, 0, 0, 0, 0);
			this.cbxDate.DateStop = new System.DateTime(2008, 12, 23, 23, 59, 59, 964);
			this.cbxDate.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxDate.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxDate.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxDate.EditValue = "23.12.2008 - 23.12.2008";
			this.cbxDate.ForeColor = System.Drawing.Color.Black;
			this.cbxDate.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxDate.Location = new System.Drawing.Point(80, 8);
			this.cbxDate.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxDate.Mask = "00.00.0000 - 00.00.0000";
			this.cbxDate.Name = "cbxDate";
			this.cbxDate.SelectedIndex = -1;
			this.cbxDate.SelectedItem = "23.12.2008 - 23.12.2008";
			this.cbxDate.SelectedText = "";
			this.cbxDate.SelectionLength = 0;
			this.cbxDate.SelectionStart = 0;
			this.cbxDate.Size = new System.Drawing.Size(152, 19);
			this.cbxDate.TabIndex = 4;
			this.cbxDate.Text = "23.12.2008 - 23.12.2008";
			this.cbxDate.UseLeftDots = false;
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.pnlVert1.Location = new System.Drawing.Point(238, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(8, 71);
			this.pnlVert1.TabIndex = 3;
			// 
			// cbxState
			// 
			this.cbxState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxState.AutoHeight = true;
			this.cbxState.AutoHeightMinS2 = false;
			this.cbxState.AutoWidth = true;
			this.cbxState.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			controlButton6.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonDown")));
			controlButton6.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonHover")));
			controlButton6.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton6.ButtonUp")));
			controlButton6.Width = 18;
			this.cbxState.ButtonRight = controlButton6;
			this.cbxState.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxState.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxState.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxState.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxState.EditValue = null;
			this.cbxState.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxState.ForeColor = System.Drawing.Color.Black;
			this.cbxState.Location = new System.Drawing.Point(80, 56);
			this.cbxState.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxState.Name = "cbxState";
			this.cbxState.PopupWindowHeight = 150;
			this.cbxState.ReadOnly = true;
			this.cbxState.SelectionLength = 0;
			this.cbxState.SelectionStart = 0;
			this.cbxState.ShouldUpdateText = true;
			this.cbxState.Size = new System.Drawing.Size(152, 19);
			this.cbxState.TabIndex = 0;
			this.cbxState.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxState.ViewOnly = true;
			this.cbxState.Visible = false;
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter3.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter3.Location = new System.Drawing.Point(8, 59);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(51, 13);
			this.lblFilter3.TabIndex = 0;
			this.lblFilter3.Text = "#Статус:";
			this.lblFilter3.Visible = false;
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter2.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter2.Location = new System.Drawing.Point(8, 35);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(50, 13);
			this.lblFilter2.TabIndex = 0;
			this.lblFilter2.Text = "#Время:";
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.ForeColor = System.Drawing.Color.Gray;
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(43, 13);
			this.lblFilter1.TabIndex = 0;
			this.lblFilter1.Text = "#Дата:";
			// 
			// btnShow
			// 
            this.btnShow.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnShow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(244)), ((System.Byte)(233)));
			this.btnShow.BackColor2 = System.Drawing.Color.White;
			this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShow.Image = null;
			this.btnShow.Location = new System.Drawing.Point(488, 51);
			this.btnShow.Name = "btnShow";
			this.btnShow.ShowFocusRect = true;
			this.btnShow.Size = new System.Drawing.Size(96, 24);
			this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnShow.TabIndex = 0;
			this.btnShow.Text = "#Показать";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// BackPanel
			// 
			this.BackPanel.Controls.Add(this.grdJournal);
			this.BackPanel.Controls.Add(this.lblCaption);
			this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BackPanel.Location = new System.Drawing.Point(0, 122);
			this.BackPanel.Name = "BackPanel";
			this.BackPanel.Size = new System.Drawing.Size(632, 294);
			this.BackPanel.TabIndex = 9;
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCaption.Location = new System.Drawing.Point(16, 8);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(172, 13);
			this.lblCaption.TabIndex = 0;
			this.lblCaption.Text = "#Журнал контрольных событий:";
			// 
			// grdJournal
			// 
			this.grdJournal.AllowColumnResize = true;
			this.grdJournal.AllowSort = true;
			this.grdJournal.AllowToolTip = false;
			this.grdJournal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grdJournal.BackColor = System.Drawing.Color.White;
			this.grdJournal.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.grdJournal.BorderWidth = 1;
			this.grdJournal.ColorGroup = galriTra.Controls.EColorGroup.Blue;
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
			this.grdJournal.Size = new System.Drawing.Size(600, 262);
			this.grdJournal.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdJournal.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.grdJournal.TabIndex = 7;
			this.grdJournal.Text = "oGrid1";
			this.grdJournal.TopPixel = 0;
			this.grdJournal.TopRowIndex = 0;
			// 
			// NotifiesControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.BackPanel);
			this.Controls.Add(this.pnlFilter);
			this.Name = "NotifiesControl";
			this.Size = new System.Drawing.Size(632, 416);
			this.pnlFilter.ResumeLayout(false);
			this.pnlTopFilter.ResumeLayout(false);
			this.pnlTopFilter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).EndInit();
			this.pnlShowHide.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.pnlRight.PerformLayout();
			this.pnlLeft.ResumeLayout(false);
			this.pnlLeft.PerformLayout();
			this.BackPanel.ResumeLayout(false);
			this.BackPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Lang.Get takes a key and a fallback text. It replaces the "#"-prefixed placeholder texts
		/// that the designer sets.
		/// </summary>
		private void SetLanguage()
		{
			this.lblFilter.Text = lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр:");
			this.lblFilter5.Text = lanvaria.Objects.Lang.Get("cli.filter.task", "Задача:");
			this.lblFilter4.Text = lanvaria.Objects.Lang.Get("cli.filter.event", "Событие:");
			this.lblFilter6.Text = lanvaria.Objects.Lang.Get("cli.filter.operator", "Оператор:");
			this.lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.time", "Время:");
			this.lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.date", "Дата:");
			this.lblFilter3.Text = lanvaria.Objects.Lang.Get("cli.filter.state2", "Статус:");
			this.btnShow.Text = lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");

			this.colDate.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.datetime", "Дата\\Время");
			this.colEvent.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.event", "Событие");
			this.colValue.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.value", "Значение");
            this.colTask.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.task", "Задача");
            this.colOperator.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.operator", "Оператор");
			this.lblCaption.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.journal", "Журнал контрольных событий:");
		}

		#region IClientControl Members

		/// <summary>
		/// No work is done when the host shows or hides this control. The lists load on popup and
		/// the journal on demand.
		/// </summary>
		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}

		#endregion

		#region IClientKeyDown
		/// <summary>
		/// Keys forwarded from the main form are ignored.
		/// </summary>
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// Puts the show button and the collapse button a 10-pixel margin from the right edge of
		/// the options panel. The rest of the width is split evenly between the left and right
		/// filter columns. For a panel 600 wide, btnShow.Left is 600 − 96 − 10 = 494, and each half
		/// is (600 − 96 − 20 + 2) / 2 = 243, with integer division dropping any odd pixel.
		/// </summary>
		private void pnlFilter_Resize(object sender, EventArgs e)
		{
			this.pnlFilter.SuspendLayout();
			this.SuspendLayout();
			int margin = 10;

			this.btnShow.Width = 96;
			this.btnShow.Left = this.pnlShowHide.Width - this.btnShow.Width - margin;
			this.btnShowHide.Left = this.pnlShowHide.Width - this.btnShowHide.Width - margin;
			int width  = (this.pnlShowHide.Size.Width - this.btnShow.Width - margin*2 + 2) / 2;			

			try
			{
				this.pnlLeft.Width = width;
				this.pnlRight.Width = width;
			}
			finally
			{
				this.pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// A Down button type collapses the filter to 40 pixels. That is the top strip at y 16 plus
		/// its height of 24, so only the title row stays visible. Any other type restores the
		/// designer height of 122, which is 40 plus the 82-pixel options panel. When collapsing,
		/// the panel is hidden before the height shrinks. When expanding, the height is restored
		/// before the panel is shown.
		/// </summary>
		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			if(this.btnShowHide.ButtonType == galriTra.Controls.EUpDownButtonType.Down)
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
					this.pnlFilter.Height = 122;
					this.pnlShowHide.Show();
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
		}						

		#region Обработка элементов контроля

		private void btnShow_Click(object sender, EventArgs e)
		{
			RefreshData();
		}

		#endregion Обработка элементов контроля

		#region Внутренние методы контрола
		
		/// <summary>
		/// Does nothing in the designer or while ClientStatic.CP is null. BeginUpdate is paired
		/// with EndUpdate in the finally block, so the grid resumes drawing even when the query
		/// throws.
		/// </summary>
		private void RefreshData()
		{
			if( this.DesignMode || ClientStatic.CP == null )
				return;
			grdJournal.BeginUpdate();
			try
			{
				// The previous data source is cleared only when it is an IList.
				IList oldData = grdJournal.DataSource as IList;
				oldData?.Clear();

                lanvaria.Objects.CCEJournalFilter f = new lanvaria.Objects.CCEJournalFilter();
                f.DateStart = cbxDate.DateStart;
                f.DateStop = cbxDate.DateStop;
                f.TimeStart = cbxTime.TimeStart;
                f.TimeStop = cbxTime.TimeStop;

                // The Tag of each item is cast to Guid. Every item is built by LoadEvents,
                // LoadTasks or LoadOperators with an Id in its Tag, and the "no task" and "no
                // operator" placeholders carry Guid.Empty. Only checked items are added, so an
                // unopened combo adds no ids to the filter.
                foreach (TreeSimpleItemInfo i in cbxEvent.Items)
                {
                    if (i.Checked) f.Events.Add(new lanvaria.Objects.CGuidString((Guid)i.Tag, ""));
                }

                foreach (TreeSimpleItemInfo i in cbxTask.Items)
                {
                    if (i.Checked) f.Tasks.Add(new lanvaria.Objects.CGuidString((Guid)i.Tag, ""));
                }

                foreach (TreeSimpleItemInfo i in cbxOperator.Items)
                {
                    if (i.Checked) f.Operators.Add(new lanvaria.Objects.CGuidString((Guid)i.Tag, ""));
                }

                // If this call fails, the exception is logged under "CCEvents" and the new data is
                // not bound.
                DataTable data = ClientStatic.CP.CallCenter_Events_GetJournal(f);
                grdJournal.DataSource = data;
            }
			catch(Exception ex)
			{
				ClientStatic.Log("CCEvents", ex);
			}
			finally
			{
				grdJournal.EndUpdate();
			}
		}		

		#endregion

		#region Загрузка данных в ComboBox'ы

		/// <summary>
		/// The event list reloads only when more than one minute has passed since the last load and
		/// a connection exists. Otherwise the popup opens with the items already loaded. The popup
		/// height is recomputed after a reload because the item count may have changed.
		/// </summary>
		private void cbxEvent_QueryPopUp(object sender, CancelEventArgs e)
		{
            TimeSpan ts = System.DateTime.Now.Subtract(m_EventLastPopup);
            if (ts.TotalMinutes > 1 && ClientStatic.CP != null)
            {
                m_EventLastPopup = System.DateTime.Now;
                LoadEvents();
                cbxEvent.UpdatePopupHeight();
            }
		}

        private void cbxTask_QueryPopUp(object sender, CancelEventArgs e)
        {
            TimeSpan ts = System.DateTime.Now.Subtract(m_TaskLastPopup);
            if (ts.TotalMinutes > 1 && ClientStatic.CP != null)
            {
                m_TaskLastPopup = System.DateTime.Now;
                LoadTasks();
                cbxTask.UpdatePopupHeight();
            }
        }

        private void cbxOperator_QueryPopUp(object sender, CancelEventArgs e)
        {
            TimeSpan ts = System.DateTime.Now.Subtract(m_OperatorLastPopup);
            if (ts.TotalMinutes > 1 && ClientStatic.CP != null)
            {
                m_OperatorLastPopup = System.DateTime.Now;
                LoadOperators();
                cbxOperator.UpdatePopupHeight();
            }
        }

        /// <summary>
        /// Before the list is cleared, the currently checked items are saved. Each reloaded event
        /// whose Id equals a saved item's Tag comes back checked. A matched saved item is removed,
        /// so it can match only once and later searches get shorter. Checked events that the server
        /// no longer returns simply disappear. Sorting by name happens after filling, so the
        /// server's order does not matter.
        /// </summary>
        private void LoadEvents()
        {
            ArrayList olds = cbxEvent.GetCheckedItems();
            cbxEvent.Items.Clear();
            cbxEvent.Redraw();

            var events = ClientStatic.CP.CallCenter_Events_GetAll();

            foreach (lanvaria.Service.ControlEvents.CCEBase ccEvent in events)
            {
                bool isChecked = false;
                for (int k = 0; k < olds.Count; k++)
                {
                    TreeSimpleItemInfo ch = olds[k] as TreeSimpleItemInfo;
                    if (ccEvent.Id.Equals(ch.Tag))
                    {
                        isChecked = true;
                        olds.RemoveAt(k);
                        break;
                    }
                }

                TreeSimpleItemInfo tmp = new TreeSimpleItemInfo();                
                tmp.Text = ccEvent.Name;
                tmp.Tag = ccEvent.Id;
                tmp.Checked = isChecked;
                cbxEvent.Items.Add(tmp);
            }

            cbxEvent.SortByName();
            cbxEvent.Redraw();
        }

        private void LoadTasks()
        {
            ArrayList olds = cbxTask.GetCheckedItems();
            cbxTask.Items.Clear();
            cbxTask.Redraw();

            // A "no task" entry with Guid.Empty is inserted at position 0 so records without a
            // task can be selected in the filter. After SortByName, its place in the list depends
            // on its text.
            var tasks = ClientStatic.CP.CallTask_GetViewedGS(true);
            string noTask = lanvaria.Objects.Lang.Get(m_LangPref + "notask", "< Без задачи >");
            lanvaria.Objects.CGuidString nt = new lanvaria.Objects.CGuidString(Guid.Empty, noTask);
            tasks.Insert(0, nt);

            foreach (var cEvent in tasks)
            {
                string eventName = cEvent.Name;

                bool isChecked = false;
                for (int k = 0; k < olds.Count; k++)
                {
                    TreeSimpleItemInfo ch = olds[k] as TreeSimpleItemInfo;
                    if (cEvent.Id.Equals(ch.Tag))
                    {
                        isChecked = true;
                        olds.RemoveAt(k);
                        break;
                    }
                }

                TreeSimpleItemInfo tmp = new TreeSimpleItemInfo();                
                tmp.Text = eventName;
                tmp.Tag = cEvent.Id;
                tmp.Checked = isChecked;
                cbxTask.Items.Add(tmp);
            }

            cbxTask.SortByName();
            cbxTask.Redraw();
        }

        private void LoadOperators()
        {
            ArrayList olds = cbxOperator.GetCheckedItems();
            cbxOperator.Items.Clear();
            cbxOperator.Redraw();

            lanvaria.Objects.CallCenterGroupItemCollection groups;
            lanvaria.Objects.CallCenterOperatorItemCollection operators;
            // Operators and groups come back through out parameters. Only the operator collection
            // is used here, and a "no operator" entry with Guid.Empty is added to it, the same way
            // as for tasks.
            ClientStatic.CP.CC_GetOperatorsAndGroups(out groups, out operators);

            lanvaria.Objects.CCallCenterOperator noOperator = new lanvaria.Objects.CCallCenterOperator();
            noOperator.Name = lanvaria.Objects.Lang.Get(m_LangPref + "nooperator", "< Без оператора >");
            noOperator.Id = Guid.Empty;
            operators.Insert(0, noOperator);

            foreach (lanvaria.Objects.CCallCenterOperator _operator in operators)
            {            
                bool isChecked = false;
                for (int k = 0; k < olds.Count; k++)
                {
                    TreeSimpleItemInfo ch = olds[k] as TreeSimpleItemInfo;
                    if (_operator.Id.Equals(ch.Tag))
                    {
                        isChecked = true;
                        olds.RemoveAt(k);
                        break;
                    }
                }

                TreeSimpleItemInfo tmp = new TreeSimpleItemInfo();                
                tmp.Text = _operator.Name;
                tmp.Tag = _operator.Id;
                tmp.Checked = isChecked;
                cbxOperator.Items.Add(tmp);
            }

            cbxOperator.SortByName();
            cbxOperator.Redraw();
        }

		/// <summary>
		/// One handler serves all three check combos. When every item or no item is checked, the
		/// text is the localized "all", because both cases mean there is nothing to narrow down.
		/// One checked item shows its own text. With several checked items, their texts are joined
		/// with "; ", so checking A, B and C out of five gives "A; B; C".
		/// </summary>
		private void cbxEvent_QueryDisplayText(object sender, galriTra.Controls.QueryDisplayTextEventArgs e)
		{
			ArrayList cl = ((galriTra.Controls.lanvariaComboCheckSet)sender).GetCheckedItems();
			if (cl.Count == ((galriTra.Controls.lanvariaComboCheckSet)sender).Items.Count || cl.Count == 0)
			{
				e.DisplayText = lanvaria.Objects.Lang.Get(m_LangPref + "all", "Все");
				return;
			}
			if (cl.Count == 1)
			{
				e.DisplayText = ((TreeSimpleItemInfo)cl[0]).Text;
				return;
			}
			if (cl.Count > 1)
			{
				string sName = ((TreeSimpleItemInfo)cl[0]).Text;
				for (int k = 1; k < cl.Count; k++)
				{
					sName += "; " + ((TreeSimpleItemInfo)cl[k]).Text;
				}
				e.DisplayText = sName;
			}
		}

		#endregion Загрузка данных в ComboBox'ы
	}
}
