/*
 * A Windows Forms user control that lists notification log records in a grid, filtered by date
 * range, time range, text and message type, and lets the user delete selected records. The
 * constructor builds the grid columns, localizes captions, fills the type checklist from
 * ENotifyLogType and sets default filters and colours. RefreshGrid queries ClientStatic.CP, drops
 * records whose type flags overlap any unchecked type, and binds what is left to the grid. The
 * Show button, ShowNotify and the delete handler all go through RefreshGrid. The field nlrcoll
 * keeps the bound collection so that selected grid rows can be mapped back to record Ids.
 */
#define DBCON
#define PERSONALCOM

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;

namespace galriTra
{
	public class CabinetMessageLogControl : System.Windows.Forms.UserControl , IClientKeyDown
	{
		private System.Collections.ArrayList CheckAL;

		/// <summary>
		/// In the message column, only rows whose Id differs from this value have their text
		/// flattened to one line; it starts as Guid.Empty.
		/// </summary>
		Guid lastGuid = Guid.Empty;

		#region Desing

		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlTopFilter;
		private galriTra.Controls.lanvariaUpDownButton btnShowHide;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private System.Windows.Forms.Panel pnlShowHide;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.Panel pnlVert2;
		private System.Windows.Forms.Panel pnlLeft;
		private System.Windows.Forms.Panel pnlVert1;
		private galriTra.Controls.lanvariaButton btnShow;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaComboCheckSet cbxMessageType;
		private galriTra.Controls.lanvariaTimeComboBox TimeCB;
		private galriTra.Controls.lanvariaTextEdit2 SearchTextEdit;
		/// <summary>
		/// The collection currently bound to the grid; the delete handler indexes it through
		/// GetDataSourceRowIndex, so it must be replaced together with DataSource.
		/// </summary>
		private lanvaria.Objects.CNotifyLogRecordItemCollection nlrcoll;
		private System.Windows.Forms.Panel panel1;
		private galriTra.Controls.lanvariaLabel lblFilter3;
		private galriTra.Controls.lanvariaLabel lblFilter4;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private galriTra.Controls.lanvariaCalendarComboBox DateCB;
		private galriTra.Controls.lanvariaGridUI MessageLogGridControl;
		private galriTra.Controls.EColorGroup m_ColorGroup;
		private galriTra.Controls.ORepositoryItemMemoEdit txtMemo;
		private CDataColumn colId;
		private CDataColumn DateTimeGridColumn;
		private CDataColumn TypeGridColumn;
		private CDataColumn MessageGridColumn;
		private CDataColumn SenderGridColumn;

		#endregion

		 #region Конструкторы
		public CabinetMessageLogControl()
		{

			// InitializeGridControl must run before SetLanguage, because SetLanguage sets captions
			// on the column objects it creates.
			InitializeComponent();
			
			InitializeGridControl();


			// Локализовать строки
			SetLanguage();

			string buttontext0 = "";
			buttontext0 = Lang.Get("cli.buttons.delete", "Удалить");
			// RButton|MButton|Back|Space adds up to 46, the value of Keys.Delete, so together with
			// Control this is the Ctrl+Del shortcut named in the label; tag 1 is the case handled
			// in ButtonBar_OnButtonPressed.
			ButtonBar.RightButtons.Add(new ButtonProperty(buttontext0, "Ctrl+Del" , (Keys.RButton|Keys.MButton|Keys.Back|Keys.Space|Keys.Control) , 1));										

			// Заполнить панель "Тип"
			CheckAL = new System.Collections.ArrayList();
			for(int i=0; i<8; i++)
			{
				CheckAL.Add(true);
			}

			ENotifyLogType[] dt = (ENotifyLogType[])Enum.GetValues(typeof(ENotifyLogType));
			if(dt != null)
			{
				// Добавить класс в checkedlist 
				foreach(ENotifyLogType lbs in dt)
				{
					string eus = CNotifyLogRecord.GetTypeName(lbs);
					// Types with an empty name are left out of the checklist, so they can never be
					// unchecked and RefreshGrid never filters them.
					if(!eus.Equals(string.Empty))
					{
						TreeSimpleItemInfo inf = new TreeSimpleItemInfo();
						inf.Checked = true;
						inf.Text = eus;
						inf.Tag = lbs;
						cbxMessageType.Items.Add(inf);
					}
				}
				// 22 pixels per item; for example, six types give a popup 132 pixels high.
				cbxMessageType.PopupWindowHeight = cbxMessageType.Items.Count*22;
			}

			// По умолчанию устанавливаем период - сегодняшний день
			// с 8 до 20

			DateCB.DateStart = DateTime.Today;
			// 0.0001 hour is 0.36 s, so the stop falls at 23:59:59.64 of the same day, just short
			// of midnight.
			DateCB.DateStop = DateTime.Today.AddHours(23.9999);
			DateCB.SetText();

			// Only the time of day is meant here, so the date part is set to year 1.
			TimeCB.TimeStart = new DateTime(1,1,1, 8, 0,0);
			TimeCB.TimeStop = new DateTime(1,1,1, 20, 0,0);
			TimeCB.SetText();

			MessageLogGridControl.ColorGroup = m_ColorGroup;
			// The colour tables are indexed by the integer value of m_ColorGroup, so that value
			// must lie within their bounds.
			pnlTopFilter.BackColor = galriTra.ClientColors.c_FilterPanel[(int)m_ColorGroup];
			pnlShowHide.BackColor = galriTra.ClientColors.c_FilterPanel[(int)m_ColorGroup];
			btnShowHide.ButtonColor= ClientColors.c_MainColor[(int)m_ColorGroup];
			btnShow.UseColorGroup = true;
			btnShow.ColorGroup = m_ColorGroup;
			
			pnlVert1.BackColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			pnlVert2.BackColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = this.lblFilter3.ForeColor = this.lblFilter4.ForeColor = System.Drawing.Color.Gray;
			DateCB.UseColorGroup = true;
			DateCB.ColorGroup = m_ColorGroup;
			TimeCB.UseColorGroup= true;
			TimeCB.ColorGroup= m_ColorGroup;
			SearchTextEdit.UseColorGroup= true;
			SearchTextEdit.ColorGroup= m_ColorGroup;
			cbxMessageType.ColorGroup= m_ColorGroup;
		}
		
		private void InitializeGridControl()
		{
			txtMemo = new galriTra.Controls.ORepositoryItemMemoEdit();
			txtMemo.ReadOnly = true;
			// Hidden, but the display-text handler reads each row's Id from it with
			// GetRowCellValue.
			colId = new CDataColumn("", "Id");
			colId.Visible = false;

			DateTimeGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "NotifyDateTime");			
			DateTimeGridColumn.Width = 60;
            TypeGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "LogType");
			TypeGridColumn.Width = 120;
            MessageGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "TextInfo");
			MessageGridColumn.Width = 180;
			// A read-only memo editor lets a message be viewed across several lines without being
			// editable.
			MessageGridColumn.ColumnEdit = txtMemo;
			SenderGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "TextSender");
			SenderGridColumn.Width = 80;

            MessageLogGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[] 
												{
														colId, 
														DateTimeGridColumn, 
														TypeGridColumn,
														MessageGridColumn,
														SenderGridColumn
												};
												
			MessageLogGridControl.SortColumn(DateTimeGridColumn, false);
			MessageLogGridControl.CustomColumnDisplayText += new galriTra.Controls.OGrid2.CustomColumnDisplayTextEventHandler(MessageLogGridControl_CustomColumnDisplayText);
			this.MessageLogGridControl.DoubleClick += new System.EventHandler(MessageLogGridControl_DoubleClick);
		}


		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CabinetMessageLogControl));
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlTopFilter = new System.Windows.Forms.Panel();
			this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.pnlShowHide = new System.Windows.Forms.Panel();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.SearchTextEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.cbxMessageType = new galriTra.Controls.lanvariaComboCheckSet();
			this.pnlVert2 = new System.Windows.Forms.Panel();
			this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.DateCB = new galriTra.Controls.lanvariaCalendarComboBox();
			this.TimeCB = new galriTra.Controls.lanvariaTimeComboBox();
			this.pnlVert1 = new System.Windows.Forms.Panel();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.btnShow = new galriTra.Controls.lanvariaButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.MessageLogGridControl = new galriTra.Controls.lanvariaGridUI();
			this.pnlFilter.SuspendLayout();
			this.pnlTopFilter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnShowHide)).BeginInit();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 421);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(640, 59);
			this.ButtonBar.TabIndex = 5;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// pnlFilter
			// 
			this.pnlFilter.Controls.Add(this.pnlTopFilter);
			this.pnlFilter.Controls.Add(this.pnlShowHide);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(640, 99);
			this.pnlFilter.TabIndex = 7;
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
			this.pnlTopFilter.TabIndex = 28;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShowHide.Location = new System.Drawing.Point(584, 6);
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
			this.pnlShowHide.Size = new System.Drawing.Size(608, 59);
			this.pnlShowHide.TabIndex = 4;
			this.pnlShowHide.Resize += new System.EventHandler(this.pnlShowHide_Resize);
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.SearchTextEdit);
			this.pnlRight.Controls.Add(this.cbxMessageType);
			this.pnlRight.Controls.Add(this.pnlVert2);
			this.pnlRight.Controls.Add(this.lblFilter3);
			this.pnlRight.Controls.Add(this.lblFilter4);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlRight.Location = new System.Drawing.Point(240, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(240, 59);
			this.pnlRight.TabIndex = 54;
			// 
			// SearchTextEdit
			// 
			this.SearchTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SearchTextEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.SearchTextEdit.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.SearchTextEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.SearchTextEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.SearchTextEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.SearchTextEdit.EditValue = "";
			this.SearchTextEdit.Location = new System.Drawing.Point(112, 8);
			this.SearchTextEdit.MainColor = System.Drawing.Color.Empty;
			this.SearchTextEdit.Name = "SearchTextEdit";
			this.SearchTextEdit.SelectionLength = 0;
			this.SearchTextEdit.SelectionStart = 0;
			this.SearchTextEdit.Size = new System.Drawing.Size(120, 19);
			this.SearchTextEdit.TabIndex = 44;
			this.SearchTextEdit.UseColorGroup = false;
			// 
			// cbxMessageType
			// 
			this.cbxMessageType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxMessageType.AutoHeight = true;
			this.cbxMessageType.AutoHeightMinS2 = false;
			this.cbxMessageType.AutoWidth = true;
			this.cbxMessageType.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
			controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
			controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
			controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
			controlButton1.Width = 18;
			this.cbxMessageType.ButtonRight = controlButton1;
			this.cbxMessageType.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxMessageType.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxMessageType.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxMessageType.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxMessageType.EditValue = "";
			this.cbxMessageType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxMessageType.ForeColor = System.Drawing.Color.Black;
			this.cbxMessageType.Location = new System.Drawing.Point(112, 32);
			this.cbxMessageType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.cbxMessageType.Name = "cbxMessageType";
			this.cbxMessageType.PopupWindowHeight = 180;
			this.cbxMessageType.ReadOnly = true;
			this.cbxMessageType.SelectionLength = 0;
			this.cbxMessageType.SelectionStart = 0;
			this.cbxMessageType.ShouldUpdateText = true;
			this.cbxMessageType.Size = new System.Drawing.Size(120, 19);
			this.cbxMessageType.TabIndex = 50;
			this.cbxMessageType.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxMessageType.ViewOnly = true;
			this.cbxMessageType.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxMessageType_QueryDisplayText);
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert2.BackColor = System.Drawing.Color.Green;
			this.pnlVert2.Location = new System.Drawing.Point(238, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 48);
			this.pnlVert2.TabIndex = 46;
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter3.Location = new System.Drawing.Point(8, 11);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(47, 13);
			this.lblFilter3.TabIndex = 42;
			this.lblFilter3.Text = "#Текст:";
			// 
			// lblFilter4
			// 
			this.lblFilter4.AutoSize = true;
			this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter4.Location = new System.Drawing.Point(8, 35);
			this.lblFilter4.Name = "lblFilter4";
			this.lblFilter4.Size = new System.Drawing.Size(104, 13);
			this.lblFilter4.TabIndex = 48;
			this.lblFilter4.Text = "#Типы сообщений:";
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.DateCB);
			this.pnlLeft.Controls.Add(this.TimeCB);
			this.pnlLeft.Controls.Add(this.pnlVert1);
			this.pnlLeft.Controls.Add(this.lblFilter1);
			this.pnlLeft.Controls.Add(this.lblFilter2);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(240, 59);
			this.pnlLeft.TabIndex = 53;
			// 
			// DateCB
			// 
			this.DateCB.AllowEdit = true;
			this.DateCB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.DateCB.AutoUpdateEditValue = false;
			this.DateCB.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			controlButton2.Width = 16;
			this.DateCB.ButtonRight = controlButton2;
			this.DateCB.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
			this.DateCB.DateStart = new System.DateTime(2008, 12, 22, 0, 0, 0, 0);
			this.DateCB.DateStop = new System.DateTime(2008, 12, 22, 23, 59, 59, 964);
			this.DateCB.DisabledBackColor = System.Drawing.Color.Empty;
			this.DateCB.DisabledBorderColor = System.Drawing.Color.Empty;
			this.DateCB.DisabledForeColor = System.Drawing.Color.Empty;
			this.DateCB.EditValue = "22.12.2008 - 22.12.2008";
			this.DateCB.ForeColor = System.Drawing.Color.Black;
			this.DateCB.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.DateCB.Location = new System.Drawing.Point(72, 8);
			this.DateCB.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.DateCB.Mask = "00.00.0000 - 00.00.0000";
			this.DateCB.Name = "DateCB";
			this.DateCB.SelectedIndex = -1;
			this.DateCB.SelectedItem = "22.12.2008 - 22.12.2008";
			this.DateCB.SelectedText = "";
			this.DateCB.SelectionLength = 0;
			this.DateCB.SelectionStart = 0;
			this.DateCB.Size = new System.Drawing.Size(160, 19);
			this.DateCB.TabIndex = 53;
			this.DateCB.Text = "22.12.2008 - 22.12.2008";
			this.DateCB.UseLeftDots = false;
			// 
			// TimeCB
			// 
			this.TimeCB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TimeCB.AutoUpdateEditValue = false;
			this.TimeCB.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
			controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
			controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
			controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
			controlButton3.Width = 16;
			this.TimeCB.ButtonRight = controlButton3;
			this.TimeCB.CalendarType = galriTra.Controls.ECalendarType.ctPeriod;
			this.TimeCB.DisabledBackColor = System.Drawing.Color.Empty;
			this.TimeCB.DisabledBorderColor = System.Drawing.Color.Empty;
			this.TimeCB.DisabledForeColor = System.Drawing.Color.Empty;
			this.TimeCB.EditValue = "8:00 - 20:00";
			this.TimeCB.ForeColor = System.Drawing.Color.Black;
			this.TimeCB.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.TimeCB.Location = new System.Drawing.Point(72, 32);
			this.TimeCB.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TimeCB.Name = "TimeCB";
			this.TimeCB.SelectedIndex = -1;
			this.TimeCB.SelectedItem = "8:00 - 20:00";
			this.TimeCB.SelectedText = "";
			this.TimeCB.SelectionLength = 0;
			this.TimeCB.SelectionStart = 0;
			this.TimeCB.Size = new System.Drawing.Size(160, 19);
			this.TimeCB.TabIndex = 52;
			this.TimeCB.Text = "8:00 - 20:00";
			this.TimeCB.TimeStart = new System.DateTime(2007, 5, 18, 8, 0, 0, 0);
			this.TimeCB.TimeStop = new System.DateTime(2007, 5, 18, 20, 0, 0, 0);
			this.TimeCB.UseLeftDots = false;
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.Green;
			this.pnlVert1.Location = new System.Drawing.Point(238, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(2, 48);
			this.pnlVert1.TabIndex = 45;
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(43, 13);
			this.lblFilter1.TabIndex = 40;
			this.lblFilter1.Text = "#Дата:";
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter2.Location = new System.Drawing.Point(8, 35);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(50, 13);
			this.lblFilter2.TabIndex = 41;
			this.lblFilter2.Text = "#Время:";
			// 
			// btnShow
			// 
			this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnShow.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShow.Image = null;
			this.btnShow.Location = new System.Drawing.Point(488, 27);
			this.btnShow.Name = "btnShow";
			this.btnShow.ShowFocusRect = true;
			this.btnShow.Size = new System.Drawing.Size(110, 24);
			this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnShow.TabIndex = 0;
			this.btnShow.Text = "#Показать";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.MessageLogGridControl);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 99);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(640, 322);
			this.panel1.TabIndex = 8;
			// 
			// MessageLogGridControl
			// 
			this.MessageLogGridControl.AllowColumnResize = true;
			this.MessageLogGridControl.AllowSort = true;
			this.MessageLogGridControl.AllowToolTip = false;
			this.MessageLogGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.MessageLogGridControl.BackColor = System.Drawing.Color.White;
			this.MessageLogGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.MessageLogGridControl.BorderWidth = 1;
			this.MessageLogGridControl.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.MessageLogGridControl.Columns = new CDataColumn[0];
			this.MessageLogGridControl.DataSource = null;
			this.MessageLogGridControl.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.MessageLogGridControl.DisabledForeColor = System.Drawing.Color.Gray;
			this.MessageLogGridControl.DrawLines = false;
			this.MessageLogGridControl.FocusedColumn = null;
			this.MessageLogGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.MessageLogGridControl.HeaderHeight = 22;
			this.MessageLogGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
			this.MessageLogGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.MessageLogGridControl.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.MessageLogGridControl.LoadColumnWidthFromRegistry = true;
			this.MessageLogGridControl.Location = new System.Drawing.Point(16, 8);
			this.MessageLogGridControl.MultiSelect = false;
			this.MessageLogGridControl.Name = "MessageLogGridControl";
			this.MessageLogGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
			this.MessageLogGridControl.Size = new System.Drawing.Size(608, 306);
			this.MessageLogGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.MessageLogGridControl.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.MessageLogGridControl.TabIndex = 15;
			this.MessageLogGridControl.Text = "oGrid1";
			this.MessageLogGridControl.TopPixel = 0;
			this.MessageLogGridControl.TopRowIndex = 0;
			// 
			// CabinetMessageLogControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlFilter);
			this.Controls.Add(this.ButtonBar);
			this.Name = "CabinetMessageLogControl";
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
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region  "Локализовать строки"
		/// <summary>
		/// Lang.Get returns the text for the key, with the second argument as the Russian fallback.
		/// </summary>
		private void SetLanguage()
		{

			DateTimeGridColumn.Caption=Lang.Get("cli.modules.office.cab.table.datetime","Дата\\Время");			
			TypeGridColumn.Caption=Lang.Get("cli.modules.office.cab.table.type","Тип");											
			MessageGridColumn.Caption=Lang.Get("cli.modules.office.cab.table.message","Сообщение");						
			SenderGridColumn.Caption=Lang.Get("cli.modules.office.cab.table.receivedfrom","Получено от");	

			lblFilter.Text = Lang.Get("cli.filter.filter","Фильтр:");
			lblFilter3.Text = Lang.Get("cli.filter.text","Текст:");
			lblFilter4.Text = Lang.Get("cli.filter.messagetypes","Типы сообщений:");
			lblFilter2.Text = Lang.Get("cli.filter.time","Время:");
			lblFilter1.Text = Lang.Get("cli.filter.date","Дата:");
		
			btnShow.Text = Lang.Get("cli.buttons.show","Показать");
		}
		#endregion

		#region "Обновить табличку"
		private void RefreshGrid()
		{

			// With no CP connection the grid keeps whatever it showed before.
			if(ClientStatic.CP == null)
			{
				return;
			}
			try
			{
				CNotifyLogRecordItemCollection nlrcoll2  = 
					ClientStatic.CP.NotifyLog_GetDataByParams(
						DateCB.DateStart,
						DateCB.DateStop,
						TimeCB.TimeStart,
						TimeCB.TimeStop,
						0,
						"",
						SearchTextEdit.Text);

				// Gathers the Tag of every unchecked checklist item; these are the types to remove
				// from the result.
				ArrayList notusetypes = new ArrayList(8);
				
				// обработка комбобокса: формируем список
				// ненужных нам типов сообщения:
				foreach( TreeSimpleItemInfo fil4 in this.cbxMessageType.Items)
				{
					if(!fil4.Checked)
					{
						notusetypes.Add(fil4.Tag);
					}
				}

				// из объекта-ответа, удаляем записи не нужного уровня
				for(int i=nlrcoll2.Count-1; i>=0; i--)
				{
					// The backward loop means RemoveAt shifts only records already checked, and
					// break stops testing a record once it is gone. The test is a bitwise overlap:
					// a record of type 6 is removed when type 2 is unchecked (6 & 2 = 2), even if
					// its other flag is still checked.
					foreach(ENotifyLogType nlt in notusetypes)
					{
						if(((int)nlrcoll2[i].LogType & (int)nlt) > 0)
						{
							nlrcoll2.RemoveAt(i);
							break;					
						}
					}
				}			

				try
				{
					// The finally block makes sure EndDataUpdate is called even if binding throws.
					MessageLogGridControl.BeginDataUpdate();
					this.nlrcoll = nlrcoll2;
					MessageLogGridControl.DataSource = nlrcoll; 
				}
				finally
				{
					MessageLogGridControl.EndDataUpdate();
				}
			}
			catch(Exception ex)
			{
				// Errors are logged and swallowed, so a failed query leaves the grid as it was.
				ClientStatic.Log(ex);
			}
		
		}
		#endregion

		#region "кнопки действия удалить, перетащить"
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			try
			{		
				switch((int)Tag)
				{
				case 1:
					if((MessageLogGridControl.SelectedRowsCount > 0) && (nlrcoll != null))
					{
						int[] selrows = MessageLogGridControl.GetSelectedRows();
						// The first selected row is remembered so that focus can return near the
						// same place after the reload.
						int firstfocused = selrows[0];
						ArrayList temprarayse = new ArrayList();
						for(int i=0; i<MessageLogGridControl.SelectedRowsCount; i++)
						{
							// Grid row handles can differ from collection order, for example after
							// sorting, so each handle is mapped to an index into nlrcoll before
							// its Id is read.
							temprarayse.Add( nlrcoll[ MessageLogGridControl.GetDataSourceRowIndex(selrows[i])].Id);							
						}					

						ClientStatic.CP.NotifyLog_DeleteItems(temprarayse);

						// обновляем грид
						RefreshGrid();

						// After RefreshGrid, nlrcoll is the new list. If the old position is past
						// its end, it is clamped to the last row: with five rows, deleting row 4
						// leaves four rows and moves focus to 3. An empty list leaves the index
						// unchanged.
						if(firstfocused >= nlrcoll.Count && nlrcoll.Count > 0)
						{
							firstfocused = nlrcoll.Count-1;
						}
						MessageLogGridControl.ClearSelection();
						MessageLogGridControl.FocusedRowHandle= firstfocused;
						MessageLogGridControl.SelectRow(firstfocused);

					}	

				break;

				}

			}
			catch(Exception ex)
			{
				   ClientStatic.Log(ex);
			}
		}

		
		#endregion		

		#region "Обновить информацию"
		public void ShowNotify() 
		{
			RefreshGrid();
		}
		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Passing keys on to the button bar lets Ctrl+Del work while the main form holds
			// focus.
			ButtonBar.KeyDownFromMainForm(e);
		}
		#endregion

		#region cbxMessageType_QueryDisplayText
		/// <summary>
		/// With every type checked the text is the localized "all" string. Otherwise it is the
		/// checked names joined by "; ". Checking A and B gives "A; B; ", and the final two
		/// characters are trimmed to "A; B". With nothing checked the text is empty.
		/// </summary>
		private void cbxMessageType_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			bool selectall = true;
			string gettext = "";
			foreach(TreeSimpleItemInfo fil4 in this.cbxMessageType.Items)
			{
				if(!fil4.Checked)
				{
					selectall=false;
				}else
				{
					gettext += CNotifyLogRecord.GetTypeName((ENotifyLogType)fil4.Tag)+"; ";
				}
			}
			if(selectall)
			{
				gettext = Lang.Get("cli.modules.office.cab.allnotifies", "Все уведомления");
			}else 
				if(!gettext.Equals(string.Empty) && gettext.Length > 1)
			{
				gettext = gettext.Substring(0, gettext.Length-2);
			}

			e.DisplayText = gettext;
		}
		#endregion

		#region "Кнопка Показать"
		private void btnShow_Click(object sender, System.EventArgs e)
		{
			RefreshGrid();
		}
		#endregion

		#region btnShowHide_Click
		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			// Height 40 keeps only the 24-pixel title strip at y=16 (16+24). Height 99 brings back
			// the 59-pixel filter panel at y=40 (40+59).
			if(btnShowHide.ButtonType == EUpDownButtonType.Down)
			{
                pnlFilter.SuspendLayout();
				try
				{
					this.pnlShowHide.Hide();
					this.pnlFilter.Height = 40; // 99-59
				}finally{
                    pnlFilter.ResumeLayout();
				}
			}else
			{
                pnlFilter.SuspendLayout();
                try
                {
                    this.pnlFilter.Height = 99;
                    this.pnlShowHide.Show();
                }
                finally
                {
                    pnlFilter.ResumeLayout();
                }
            }	
		}
		#endregion

		#region "Изменение размера нижней панели - реконфигурация КП"
		/// <summary>
		/// Places btnShow and btnShowHide 10 pixels from the right edge and splits the remaining
		/// width evenly. For a width of 608, btnShow.Left is 608-96-10 = 502, and each half is
		/// (608-96-20+2)/2 = 247, using integer division.
		/// </summary>
		private void pnlShowHide_Resize(object sender, System.EventArgs e)
		{
            pnlFilter.SuspendLayout();
            this.SuspendLayout();
			int RightMargin= 10;

			btnShow.Width     = 96;
			btnShow.Left      = pnlShowHide.Width - btnShow.Width   - RightMargin;
			btnShowHide.Left  = pnlShowHide.Width - btnShowHide.Width   - RightMargin;

			int product = (pnlShowHide.Size.Width - btnShow.Width   - RightMargin*2 + 2)/2;

			try
			{
				pnlLeft.Width = product	;
				pnlRight.Width = product	;
			}finally
			{
                pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
		}
		#endregion

		private void MessageLogGridControl_DoubleClick(object sender, System.EventArgs e)
		{
		}

		private void MessageLogGridControl_CustomColumnDisplayText(object sender, galriTra.Controls.OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			try
			{
			// Message text is shown on one line unless the row's Id equals lastGuid; type values
			// are turned into readable names.
			if(e.Column == MessageGridColumn)
			{
                if (e.DisplayText != null && e.DisplayText != string.Empty)
				{
					// If the Id cell is not a Guid, the cast throws, and the exception is logged
					// by the catch below.
					Guid id = (Guid)MessageLogGridControl.GetRowCellValue(e.RowHandle, colId);
					if(id != lastGuid)
					{
						e.DisplayText = e.DisplayText.Replace("\n"," ");
					}
				}
			}
			else if(e.Column == TypeGridColumn)
			{
				// Converts the stored type value to the same name that is used in the checklist.
				e.DisplayText = CNotifyLogRecord.GetTypeName((ENotifyLogType)e.Value);
			}
			}catch(Exception ex)
			{ClientStatic.Log("ClientMessLog", ex);}
		}
	}
}
