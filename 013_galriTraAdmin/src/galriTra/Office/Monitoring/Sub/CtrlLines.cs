/*
 * Shows a live table of telephony lines fetched from the server through
 * ClientStatic.CP.Monitoring_GetLineStatus, filters the rows on the client by the line-type and
 * state checkbox combos, and draws connectors in a narrow panel left of the grid for rows that
 * share a talk, a conference, a ringing, flashing or reservation relation. A one-second WinForms
 * timer starts a worker thread on each tick. The worker fetches the rows and hands them to
 * RefreshLines on the UI thread with BeginInvoke. RefreshLines rebinds the grid and calls
 * RefreshLinks, which redraws the connector bitmap that LeftPanel_Paint copies to screen.
 * m_RefreshLock, m_IsRefreshing and m_RefreshTick keep fetches from overlapping and space them at
 * least 500 ms apart, and the filter choices persist as bitmasks under two registry keys, so item
 * order in both combos fixes the bit positions.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using galriTra.Office;

namespace galriTra.Office.Monitoring.Sub
{
    /// <summary>
    /// Client view hosted through IClientControl; ClientShow starts monitoring and ClientHide stops
    /// it and saves the filter masks.
    /// </summary>
    public class CtrlLines : UserControl, IClientControl
	{
		private System.Windows.Forms.Panel LeftPanel;
		/// <summary>
		/// Ticks every 1000 ms (set in InitializeComponent); the instance also serves as the lock
		/// object around most Start/Stop calls, so the tick handler's stop–fetch–start sequence
		/// does not interleave with menu toggles.
		/// </summary>
		private System.Windows.Forms.Timer MonitorTimer;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel MainPanel;

		/// <summary>
		/// Sent to the server with every fetch: EnabledOnly while menuOnlyActive is checked,
		/// otherwise All; the constructor, menuOnlyActive_Click and cbxStates_OnCloseUp keep it in
		/// step with the first state filter item (Closed).
		/// </summary>
		private EMonitoringType MonitoringType = EMonitoringType.All;

        /// <summary>
        /// Prefix for the Lang.Get keys of this view's column captions, menu texts and filter item
        /// texts.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.monitoring.";

		private Panel GridPanel;

		/// <summary>
		/// True while RefreshLines or RefreshLinks is rebinding or redrawing;
		/// gridItems_TopPixelChanged checks it so that restoring TopPixel during a rebind does not
		/// start a second, nested RefreshLinks.
		/// </summary>
		private bool TRchanging;

		/// <summary>
		/// Line-type filter; item at position i corresponds to bit (1 &lt;&lt; i) of the
		/// MonitoringLineTypes registry value, both when reading in the constructor and when
		/// writing in ClientHide.
		/// </summary>
		private galriTra.Controls.lanvariaComboCheckSet cbxLineType;
		/// <summary>
		/// State filter; item at position i corresponds to bit (1 &lt;&lt; i) of MonitoringLineSet,
		/// and item 0 (Closed) also acts as the inverse of menuOnlyActive.
		/// </summary>
		private galriTra.Controls.lanvariaComboCheckSet cbxStates;
		private galriTra.Controls.lanvariaButton btnShow;
		private System.Windows.Forms.Panel pnlRight;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private System.Windows.Forms.Panel pnlVert1;
		private System.Windows.Forms.Panel pnlLeft;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlVert2;
		/// <summary>
		/// Shared by the grid as its right-click menu; contextMenu_Popup shows or hides the row
		/// commands for the focused row.
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem menuAutoRefresh;
		private System.Windows.Forms.MenuItem menuRefresh;
		private System.Windows.Forms.MenuItem menuOnlyActive;
		private System.Windows.Forms.MenuItem menuInit;
		private System.Windows.Forms.MenuItem menuReregister;
		private System.Windows.Forms.MenuItem menuGhost;
		private System.Windows.Forms.MenuItem menuLine;

		#region Grid

		/// <summary>
		/// Grid bound to AllRows; RefreshLinks derives the connector positions from its TopPixel,
		/// row height, separator height and header height, so a change to any of these moves the
		/// connectors too.
		/// </summary>
		private Controls.lanvariaGridUI gridItems;
		private CDataColumn colLine;
		private CDataColumn colCode;
		private CDataColumn colType;
		private CDataColumn colState;
		private CDataColumn colTime;
		private CDataColumn colRecMode;
		private CDataColumn colDigits;
		private CDataColumn colCalledId;
		private CDataColumn colCallerId;
		private CDataColumn colDescription;
        private CDataColumn colStream;

        /// <summary>
        /// Index into the ClientColors palette arrays; starts as Red, but the constructor sets it
        /// to Blue before colouring the filter panel, the button and the grid.
        /// </summary>
        protected EColorGroup m_ColorGroup = EColorGroup.Red;

		#endregion

		#region " InitializeGridControl() - грид "

		/// <summary>
		/// Builds the eleven grid columns and wires the grid events; it must run after
		/// InitializeComponent, which creates gridItems and contextMenu, and before SetLanguage,
		/// which overwrites the captions set here.
		/// </summary>
		private void InitializeGridControl()
		{
			colLine = new CDataColumn();
			colLine.Caption		= "#Линия";
			colLine.FieldName	= "linenumber";
			colLine.Name		= "colLine";
			colLine.AllowSort	= true;
            colLine.HighLighted = true;
            colLine.Width = 40;

			colCode	= new CDataColumn();
			colCode.Caption		= "#Код";
			colCode.FieldName	= "linecode";
			colCode.Name		= "colCode";
			colCode.AllowSort	= true;
            colCode.HighLighted = true;
            colCode.Width = 25;

			colType = new CDataColumn();			
			colType.Caption		= "#Тип";
			// Bound to LineTypeSorted; gridItems_CustomDrawCell casts this cell value to
			// ELineTypeSorted to pick an icon, so the column sorts by that enum but shows a
			// picture instead of text.
			colType.FieldName	= "LineTypeSorted";
			colType.Name		= "colType";
			colType.AllowSort	= true;
            colType.HighLighted = true;
            colType.Width = 25;

            colStream = new CDataColumn();
            colStream.Caption = "#Поток";
            colStream.FieldName = "StreamName";
            colStream.Name = "colStream";
            colStream.AllowSort = true;
            colStream.HighLighted = true;
            colStream.Width = 55;

            colState = new CDataColumn();
            colState.Caption = "#Состояние";
            // Holds the line's state flags as an int; gridItems_CustomDrawCell draws one icon for
            // each set bit instead of a number.
            colState.FieldName = "stateint";
            colState.Name = "StateGridColumn";
            colState.AllowSort = true;
            colState.Width = 53;

            colTime = new CDataColumn();
			colTime.Caption		= "#Время";
			colTime.FieldName	= "activetime";
			colTime.Alignment	= System.Drawing.StringAlignment.Far;
			colTime.Name		= "colTime";
			colTime.AllowSort	= true;
            colTime.Width = 40;

			colRecMode = new CDataColumn();
			colRecMode.Caption		= "#Режим";
			// The bound value is not used for display: gridItems_CustomDrawCell reads
			// MonitoringOneRow.rec from the row object and draws a play or record icon.
			colRecMode.FieldName	= "recint";
			colRecMode.Name			= "colRecMode";
			colRecMode.AllowSort	= false;
            colRecMode.Width = 35;

            colDigits = new CDataColumn();
            colDigits.Caption		= "#Ввод цифр";
			colDigits.FieldName		= "dtmf";
			colDigits.Name			= "colDigits";
			colDigits.AllowSort		= false;
            colDigits.Width = 70;

			colCalledId = new CDataColumn();
			colCalledId.Caption		= "#Номер";
			colCalledId.FieldName	= "calledid";
			colCalledId.Name		= "colCalledId";
			colCalledId.AllowSort	= true;
            colCalledId.Width = 50;

			colCallerId = new CDataColumn();
			colCallerId.Caption		= "#Абонент";
			colCallerId.FieldName	= "callerid";
			colCallerId.Name		= "colCallerId";
			colCallerId.AllowSort	= true;
            colCallerId.Width = 62;

			colDescription = new CDataColumn();
			colDescription.Caption		= "#Описание";
			colDescription.FieldName	= "Description";
			colDescription.Name			= "colDescription";
			colDescription.AllowSort	= true;
            colDescription.Width = 163;


			//GRID !!!
            gridItems.CustomRowBackColor += new galriTra.Controls.OGrid2.CustomRowBackColorEventHandler(gridItems_CustomRowBackColor);
			// Custom drawing replaces the text of the state, type and mode columns with icons.
			gridItems.CustomDrawCell += new CustomDrawHandler(this.gridItems_CustomDrawCell);
			gridItems.MouseDown += new MouseEventHandler(this.gridItems_MouseDown);
			gridItems.MouseUp += new MouseEventHandler(this.gridItems_MouseUp);
			gridItems.KeyDown += new KeyEventHandler(this.gridItems_KeyDown);
			// Sorting and scrolling both move rows relative to the connector panel, so both
			// handlers end in RefreshLinks.
			this.gridItems.EndSorting += new System.EventHandler(this.gridItems_EndSorting);
			this.gridItems.TopPixelChanged +=new System.EventHandler(this.gridItems_TopPixelChanged);
			// The same menu instance built in InitializeComponent; it is attached here because the
			// grid exists only after InitializeComponent has run.
			this.gridItems.ContextMenu = contextMenu;
            gridItems.AllowSort = true;
            gridItems.DrawLines = true;
            gridItems.SplitterColor = Color.Gainsboro;
            gridItems.Columns = new CDataColumn[]{colLine,
                                                      colCode,
                                                      colType,
                                                      colStream,
                                                      colState,
                                                      colTime,
                                                      colRecMode,
                                                      colDigits,
						colCalledId,
						colCallerId,
						colDescription,
                                                  };

			// Initial sort by line number; every later sort also triggers gridItems_EndSorting and
			// thus a connector redraw.
			gridItems.SortColumn(colLine, true);
		}

        #endregion //" InitializeGridControl() - грид "

		#region " Contectstruktor()\Dispose() - Освобождение ресурсов "		

		/// <summary>
		/// Disposing the designer container also disposes MonitorTimer, because the timer was
		/// created with this.components as its container.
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
		#endregion //

        #region "Component Designer generated code"

		/// <summary>
		/// Creates and lays out the panels, filter combos, button and grid, builds the seven-item
		/// context menu and wires the events; the grid starts with an empty column array, which
		/// InitializeGridControl replaces, and the texts set here are later overwritten by
		/// SetLanguage.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.LeftPanel = new System.Windows.Forms.Panel();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuAutoRefresh = new System.Windows.Forms.MenuItem();
            this.menuRefresh = new System.Windows.Forms.MenuItem();
            this.menuOnlyActive = new System.Windows.Forms.MenuItem();
            this.menuLine = new System.Windows.Forms.MenuItem();
            this.menuInit = new System.Windows.Forms.MenuItem();
            this.menuReregister = new System.Windows.Forms.MenuItem();
            this.menuGhost = new System.Windows.Forms.MenuItem();
            this.MonitorTimer = new System.Windows.Forms.Timer(this.components);
            this.MainPanel = new System.Windows.Forms.Panel();
            this.pnlFilter = new System.Windows.Forms.Panel();
            this.btnShow = new galriTra.Controls.lanvariaButton();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.cbxStates = new galriTra.Controls.lanvariaComboCheckSet();
            this.pnlVert2 = new System.Windows.Forms.Panel();
            this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.cbxLineType = new galriTra.Controls.lanvariaComboCheckSet();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.pnlVert1 = new System.Windows.Forms.Panel();
            this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
            this.GridPanel = new System.Windows.Forms.Panel();
            this.gridItems = new galriTra.Controls.lanvariaGridUI();
            this.MainPanel.SuspendLayout();
            this.pnlFilter.SuspendLayout();
            this.pnlRight.SuspendLayout();
            this.pnlLeft.SuspendLayout();
            this.GridPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LeftPanel
            // 
            this.LeftPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.LeftPanel.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.LeftPanel.Location = new System.Drawing.Point(16, 76);
            this.LeftPanel.Name = "LeftPanel";
            this.LeftPanel.Size = new System.Drawing.Size(56, 396);
            this.LeftPanel.TabIndex = 3;
            this.LeftPanel.SizeChanged += new System.EventHandler(this.LeftPanel_SizeChanged);
            this.LeftPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.LeftPanel_Paint);
            // 
            // contextMenu
            // 
			this.contextMenu.MenuItems.AddRange(
									 new
									 System.Windows.Forms.MenuItem[] {
																		 this.menuAutoRefresh,
																		 this.menuRefresh,
																		 this.menuOnlyActive,
																	     this.menuLine,
																	     this.menuInit,
                                                                         this.menuReregister,
                                                                         this.menuGhost});
            this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);

			this.menuAutoRefresh.Checked		= true;
			this.menuAutoRefresh.Index			= 0;
			this.menuAutoRefresh.Text			= "#Включить постоянное обновление";
			this.menuAutoRefresh.Click			+= new System.EventHandler(menuAutoRefresh_Click);
			
			this.menuRefresh.Index				= 1;
			this.menuRefresh.Text				= "#Обновить";
            this.menuRefresh.Click += new System.EventHandler(menuRefresh_Click);

			this.menuOnlyActive.Checked			= true;
			this.menuOnlyActive.Index			= 2;
			this.menuOnlyActive.Text			= "#Показать только активные линии";
            this.menuOnlyActive.Click			+= new System.EventHandler(menuOnlyActive_Click);

			this.menuLine.Index					= 3;
			this.menuLine.Text					= "-";

			this.menuInit.Index					= 4;
			this.menuInit.Text					= "#Разорвать линию";
            this.menuInit.Click += new System.EventHandler(menuInit_Click);

			this.menuReregister.Index			= 5;
			this.menuReregister.Text			= "#Запустить перерегистрацию потока";
            this.menuReregister.Click			+= new System.EventHandler(this.menuReregister_Click);

			this.menuGhost.Index				= 6;
			this.menuGhost.Text					= "#Подключиться к разговору";
            this.menuGhost.Click				+= new System.EventHandler(this.menuGhost_Click);
            // 
            // MonitorTimer
            // 
            this.MonitorTimer.Interval = 1000;
            this.MonitorTimer.Tick += new System.EventHandler(this.MonitorTimer_Tick);
            // 
            // MainPanel
            // 
            ((System.Windows.Forms.Control)this.MainPanel).BackColor = System.Drawing.Color.White;
            MainPanel.Controls.Add(pnlFilter);
            MainPanel.Controls.Add(GridPanel);
            MainPanel.Controls.Add(LeftPanel);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((Byte)(204)));
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(744, 480);
            this.MainPanel.TabIndex = 8;
            // 
            // pnlFilter
            // 
            this.pnlFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlFilter.Controls.Add(this.btnShow);
            this.pnlFilter.Controls.Add(this.pnlRight);
            this.pnlFilter.Controls.Add(this.pnlLeft);
            this.pnlFilter.Location = new System.Drawing.Point(16, 16);
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Size = new System.Drawing.Size(720, 52);
            this.pnlFilter.TabIndex = 10;
            this.pnlFilter.Resize += new System.EventHandler(this.pnlFilter_Resize);
            // 
            // btnShow
            // 
            this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            ((System.Windows.Forms.Control)this.btnShow).BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnShow.BackColor2 = System.Drawing.Color.White;
            this.btnShow.BackColor3 = System.Drawing.Color.FromArgb(224, 224, 224);
            this.btnShow.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnShow.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnShow.BorderColor = System.Drawing.Color.Gray;
            this.btnShow.ColorGroup = galriTra.Controls.EColorGroup.Red;
            this.btnShow.DialogResult = System.Windows.Forms.DialogResult.None;
            ((System.Windows.Forms.Control)this.btnShow).Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShow.Image = null;
            ((System.Windows.Forms.Control)this.btnShow).Location = new System.Drawing.Point(600, 19);
            ((System.Windows.Forms.Control)this.btnShow).Name = "btnShow";
            this.btnShow.ShowFocusRect = true;
            ((System.Windows.Forms.Control)this.btnShow).Size = new System.Drawing.Size(110, 24);
            this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            ((System.Windows.Forms.Control)this.btnShow).TabIndex = 1;
            ((System.Windows.Forms.Control)this.btnShow).Text = "#Показать";
            this.btnShow.UseColorGroup = false;
            ((System.Windows.Forms.Control)this.btnShow).Click += new System.EventHandler(this.ShowButton_Click);
            // 
            // pnlRight
            // 
            this.pnlRight.BackColor = System.Drawing.Color.Silver;
            this.pnlRight.Controls.Add(this.cbxStates);
            this.pnlRight.Controls.Add(this.pnlVert2);
            this.pnlRight.Controls.Add(this.lblFilter2);
            this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlRight.Location = new System.Drawing.Point(240, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(240, 52);
            this.pnlRight.TabIndex = 6;
            // 
            // cbxStates
            // 
            this.cbxStates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxStates.AutoHeight = true;
            this.cbxStates.AutoHeightMinS2 = false;
            this.cbxStates.AutoSize = false;
            this.cbxStates.AutoWidth = true;
            this.cbxStates.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.cbxStates.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxStates.EditValue = "";
            this.cbxStates.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxStates.ForeColor = System.Drawing.Color.Black;
            this.cbxStates.Location = new System.Drawing.Point(104, 24);
            this.cbxStates.MainColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.cbxStates.Name = "cbxStates";
            this.cbxStates.PopupWindowHeight = 150;
            this.cbxStates.ReadOnly = true;
            this.cbxStates.SelectionLength = 0;
            this.cbxStates.SelectionStart = 0;
            this.cbxStates.ShouldUpdateText = true;
            this.cbxStates.Size = new System.Drawing.Size(128, 19);
            this.cbxStates.TabIndex = 6;
            this.cbxStates.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbxStates.ViewOnly = true;
            this.cbxStates.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxStates_OnCloseUp);
            this.cbxStates.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxStates_QueryDisplayText);
            // 
            // pnlVert2
            // 
            this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            ((System.Windows.Forms.Control)this.pnlVert2).BackColor = System.Drawing.Color.FromArgb(152, 192, 109);
            ((System.Windows.Forms.Control)this.pnlVert2).Location = new System.Drawing.Point(238, 22);
            ((System.Windows.Forms.Control)this.pnlVert2).Name = "pnlVert2";
            ((System.Windows.Forms.Control)this.pnlVert2).Size = new System.Drawing.Size(2, 23);
            ((System.Windows.Forms.Control)this.pnlVert2).TabIndex = 1;
            // 
            // lblFilter2
            // 
            ((System.Windows.Forms.Control)this.lblFilter2).AutoSize = true;
            ((System.Windows.Forms.Control)this.lblFilter2).Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            ((System.Windows.Forms.Control)this.lblFilter2).ForeColor = System.Drawing.Color.Gray;
            ((System.Windows.Forms.Control)this.lblFilter2).Location = new System.Drawing.Point(8, 27);
            ((System.Windows.Forms.Control)this.lblFilter2).Name = "lblFilter2";
            ((System.Windows.Forms.Control)this.lblFilter2).Size = new System.Drawing.Size(70, 16);
            ((System.Windows.Forms.Control)this.lblFilter2).TabIndex = 4;
            ((System.Windows.Forms.Control)this.lblFilter2).Text = "#Состояние:";
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = System.Drawing.Color.Silver;
            this.pnlLeft.Controls.Add(this.cbxLineType);
            this.pnlLeft.Controls.Add(this.lblFilter);
            this.pnlLeft.Controls.Add(this.pnlVert1);
            this.pnlLeft.Controls.Add(this.lblFilter1);
            this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(240, 52);
            this.pnlLeft.TabIndex = 5;
            // 
            // cbxLineType
            // 
            this.cbxLineType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxLineType.AutoHeight = true;
            this.cbxLineType.AutoHeightMinS2 = false;
            this.cbxLineType.AutoSize = false;
            this.cbxLineType.AutoWidth = true;
            this.cbxLineType.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.cbxLineType.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.cbxLineType.EditValue = "";
            this.cbxLineType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxLineType.ForeColor = System.Drawing.Color.Black;
            this.cbxLineType.Location = new System.Drawing.Point(104, 24);
            this.cbxLineType.MainColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.cbxLineType.Name = "cbxLineType";
            this.cbxLineType.PopupWindowHeight = 150;
            this.cbxLineType.ReadOnly = true;
            this.cbxLineType.SelectionLength = 0;
            this.cbxLineType.SelectionStart = 0;
            this.cbxLineType.ShouldUpdateText = true;
            this.cbxLineType.Size = new System.Drawing.Size(128, 19);
            this.cbxLineType.TabIndex = 7;
            this.cbxLineType.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.cbxLineType.ViewOnly = true;
            this.cbxLineType.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.cbxLineType_QueryDisplayText);
            // 
            // lblFilter
            // 
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((Byte)(204)));
            this.lblFilter.ForeColor = System.Drawing.Color.Black;
            ((System.Windows.Forms.Control)this.lblFilter).Location = new System.Drawing.Point(8, 4);
            ((System.Windows.Forms.Control)this.lblFilter).Name = "lblFilter";
            ((System.Windows.Forms.Control)this.lblFilter).Size = new System.Drawing.Size(64, 16);
            ((System.Windows.Forms.Control)this.lblFilter).TabIndex = 6;
            ((System.Windows.Forms.Control)this.lblFilter).Text = "#Фильтр";
            // 
            // pnlVert1
            // 
            this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
            ((System.Windows.Forms.Control)this.pnlVert1).BackColor = System.Drawing.Color.FromArgb(152, 192, 109);
            this.pnlVert1.Location = new System.Drawing.Point(238, 22);
            this.pnlVert1.Name = "pnlVert1";
            this.pnlVert1.Size = new System.Drawing.Size(2, 23);
            this.pnlVert1.TabIndex = 1;
            // 
            // lblFilter1
            // 
            ((System.Windows.Forms.Control)this.lblFilter1).AutoSize = true;
            ((System.Windows.Forms.Control)this.lblFilter1).Font = new System.Drawing.Font("Microsoft Sans Serif", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            ((System.Windows.Forms.Control)this.lblFilter1).ForeColor = System.Drawing.Color.Gray;
            ((System.Windows.Forms.Control)this.lblFilter1).Location = new System.Drawing.Point(8, 27);
            ((System.Windows.Forms.Control)this.lblFilter1).Name = "lblFilter1";
            ((System.Windows.Forms.Control)this.lblFilter1).Size = new System.Drawing.Size(33, 16);
            ((System.Windows.Forms.Control)this.lblFilter1).TabIndex = 5;
            ((System.Windows.Forms.Control)this.lblFilter1).Text = "#Тип:";
            // 
            // GridPanel
            // 
            this.GridPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.GridPanel.Controls.Add(this.gridItems);
            this.GridPanel.Location = new System.Drawing.Point(72, 76);
            this.GridPanel.Name = "GridPanel";
            this.GridPanel.Size = new System.Drawing.Size(656, 396);
            this.GridPanel.TabIndex = 9;
            // 
            // gridItems
            // 
			gridItems.AllowSort					= true;
			gridItems.Anchor					= (AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right);
            gridItems.BackColor                 = Color.White;
			gridItems.BorderColor				= Color.FromArgb(152, 192, 109);
			gridItems.BorderWidth				= 1;
			gridItems.ColorGroup				= EColorGroup.Red;
			gridItems.Columns					= new CDataColumn[0];
			gridItems.DataSource				= null;
			gridItems.HeaderColor				= Color.FromArgb(15, 152, 192, 109);
			gridItems.HeaderHeight				= 22;
			gridItems.HighLightColor			= Color.FromArgb(248, 251, 245);
			gridItems.HoverColor				= Color.FromArgb(40, 152, 192, 109);
			gridItems.LoadColumnWidthFromRegistry	= true;
			gridItems.Location					= new System.Drawing.Point(0, 0);
            this.gridItems.MultiSelect = true;
			gridItems.Name						= "gridItems";
			gridItems.SelectColor				= Color.FromArgb(229, 239, 218);
			gridItems.Size						= new System.Drawing.Size(656, 396);
			gridItems.SplitterColor				= Color.FromArgb(0, 0, 0, 0);
			gridItems.TabIndex					= 23;
			gridItems.Text						= "oGrid1";
			gridItems.TopPixel					= 0;
            // 
            // CtrlLines
            // 
            this.Controls.Add(this.MainPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
            this.Name = "CtrlLines";
            this.Size = new System.Drawing.Size(744, 480);
            this.MainPanel.ResumeLayout(false);
            this.pnlFilter.ResumeLayout(false);
            this.pnlRight.ResumeLayout(false);
            this.pnlLeft.ResumeLayout(false);
            this.GridPanel.ResumeLayout(false);
            this.ResumeLayout(false);
		}

        #endregion

		/// <summary>
		/// Sets every column caption, filter label, button text and command text through Lang.Get,
		/// where the first argument is the lookup key and the second is the default text used by
		/// that call; the separator item keeps its text.
		/// </summary>
		private void SetLanguage()
		{
			// грид
			colLine.Caption						= lanvaria.Objects.Lang.Get(m_LangPref + "table.lid", "Линия");
			colCode.Caption						= lanvaria.Objects.Lang.Get(m_LangPref + "table.lcode", "Код"); ;
			colType.Caption						= lanvaria.Objects.Lang.Get(m_LangPref + "table.ltype", "Тип");
			colStream.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.lstream", "Поток");
			colState.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.lstate", "Состояние");
			colTime.Caption						= lanvaria.Objects.Lang.Get(m_LangPref + "table.ltime", "Время");
			colRecMode.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.lmode", "Режим");
			colDigits.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.ldialed", "Ввод цифр");
			colCalledId.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.lnumber", "Номер");
			colCallerId.Caption					= lanvaria.Objects.Lang.Get(m_LangPref + "table.labonent", "Абонент");
			colDescription.Caption				= lanvaria.Objects.Lang.Get(m_LangPref + "table.ldescription", "Описание");

			// фильтр
			lblFilter.Text						= lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр");
			lblFilter1.Text						= lanvaria.Objects.Lang.Get("cli.filter.type", "Тип:");
			lblFilter2.Text						= lanvaria.Objects.Lang.Get("cli.filter.state", "Состояние:");
			btnShow.Text						= lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");

			menuAutoRefresh.Text				= lanvaria.Objects.Lang.Get(m_LangPref + "commands.autorefresh", "Включить постоянное обновление");
			menuRefresh.Text					= lanvaria.Objects.Lang.Get(m_LangPref + "commands.refresh", "Обновить");
			menuOnlyActive.Text					= lanvaria.Objects.Lang.Get(m_LangPref + "commands.onlyactive", "Показать только активные линии");
			menuInit.Text						= lanvaria.Objects.Lang.Get(m_LangPref + "commands.disconnectline", "Разорвать линию");
			menuReregister.Text					= lanvaria.Objects.Lang.Get(m_LangPref + "commands.streamreregister", "Запустить перерегистрацию потока");
			menuGhost.Text						= lanvaria.Objects.Lang.Get(m_LangPref + "commands.connecttoghost", "Подключиться к разговору");
		}

		#region Estructor

        /// <summary>
        /// Entry j names the icon drawn for bit j of a row's state value, loaded as
        /// 'ICON_monitoring_' + name; several bits share one name, so a row can show the same
        /// picture for different flags.
        /// </summary>
        string[] IconNames = new string[]{	
                                                "disconnected",
                                                "disconnected",
                                                "ready",
                                                "hangup",
                                                "incomingcall",
                                                "commutated",
                                                "wait",
                                                "flash",
                                                "wait",
                                                "hangup",
                                                "underfined",
                                                "reserve",
                                                "reserve",
                                                "ivr",
                                                "task",
                                                "flash2",
                                                "wait",
                                                "conference",
                                                "reserve",
                                                "faxwait",
                                                "faxaction",
                                                };


		/// <summary>
		/// Rows currently bound to the grid after client-side filtering; RefreshLines replaces it
		/// with each freshly fetched list, and RefreshLinks uses positions in this list as the k
		/// passed to GetGridIndex.
		/// </summary>
		ArrayList AllRows;
		ArrayList m_AllRows;
		/// <summary>
		/// Connectors already drawn in the current RefreshLinks pass, each with its row span and
		/// level; RefreshLinks clears it at the start of a pass and DrawLink reads and extends it.
		/// </summary>
		ArrayList Links;

		/// <summary>
		/// Order matters: InitializeComponent creates the controls, InitializeGridControl builds
		/// the columns on them, SetLanguage fixes their texts, and only then are the filter combos
		/// filled from the saved masks and the palette applied.
		/// </summary>
		public CtrlLines()
		{
			SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			InitializeComponent();
			InitializeGridControl();
			SetLanguage();

            Links = new ArrayList();
			AllRows = new ArrayList();
			m_AllRows = new ArrayList();

            //типы линий
            int MonitoringLineTypes = ClientStatic.Registry_GetInt("MonitoringLineTypes", -1);
            cbxLineType.Items.Clear();

            TreeSimpleItemInfo tiE1 = new TreeSimpleItemInfo();
            // Each item's bit equals 1 << its position in cbxLineType.Items, matching how
            // ClientHide rebuilds the mask; inserting or reordering items therefore changes what
            // every later saved bit means.
            tiE1.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 1) > 0);
            tiE1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.e1", "Потоки E1");
            // RefreshLines compares this Tag with MonitoringOneRow.ctype; rows of type Gate are
            // also kept when this E1 item is checked.
            tiE1.Tag = ELineType.E1;
            cbxLineType.Items.Add(tiE1);

            TreeSimpleItemInfo tiFXO = new TreeSimpleItemInfo();
            tiFXO.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 2) > 0);
            tiFXO.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.fxo", "Внешние аналоговые (fxo)");
            tiFXO.Tag = ELineType.FXO;
            cbxLineType.Items.Add(tiFXO);

            TreeSimpleItemInfo tiSIPOut = new TreeSimpleItemInfo();
            tiSIPOut.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 4) > 0);
            tiSIPOut.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.sipout", "Внешние sip-потоки");
            tiSIPOut.Tag = ELineType.SIP;
            cbxLineType.Items.Add(tiSIPOut);

            TreeSimpleItemInfo tiSIPComOut = new TreeSimpleItemInfo();
            tiSIPComOut.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 8) > 0);
            tiSIPComOut.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.sipcom", "Внешние SIP-COM-XML потоки");
            tiSIPComOut.Tag = ELineType.SipCom;
            cbxLineType.Items.Add(tiSIPComOut);

            TreeSimpleItemInfo tiSIPOutDynamic = new TreeSimpleItemInfo();
            tiSIPOutDynamic.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 16) > 0);
            tiSIPOutDynamic.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.sipdyn", "Внешние SIP потоки c динамической регистрацией");
            tiSIPOutDynamic.Tag = ELineType.SIPDynamic;
            cbxLineType.Items.Add(tiSIPOutDynamic);

            TreeSimpleItemInfo tiFXS = new TreeSimpleItemInfo();
            tiFXS.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 32) > 0);
            tiFXS.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.fxs", "Внутренние аналоговые (fxs)");
            tiFXS.Tag = ELineType.FXS;
            cbxLineType.Items.Add(tiFXS);

            TreeSimpleItemInfo tiUSB = new TreeSimpleItemInfo();
            tiUSB.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 64) > 0);
            tiUSB.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.usb", "USB-телефоны");
            tiUSB.Tag = ELineType.USB;
            cbxLineType.Items.Add(tiUSB);

            TreeSimpleItemInfo tiSIPInt = new TreeSimpleItemInfo();
            tiSIPInt.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 128) > 0);
            tiSIPInt.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.sipint", "Внутренние sip-телефоны");
            tiSIPInt.Tag = ELineType.SipInter;
            cbxLineType.Items.Add(tiSIPInt);
            
            TreeSimpleItemInfo tiFXGate = new TreeSimpleItemInfo();
            tiFXGate.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 256) > 0);
            tiFXGate.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.sipgate", "Внутренние sip-потоки");
            tiFXGate.Tag = ELineType.FXGate;
            cbxLineType.Items.Add(tiFXGate);

            TreeSimpleItemInfo tiVirtual = new TreeSimpleItemInfo();
            tiVirtual.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 512) > 0);
            tiVirtual.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.virtual", "Виртуальные телефоны");
            tiVirtual.Tag = ELineType.Virtual;
            cbxLineType.Items.Add(tiVirtual);
            
            TreeSimpleItemInfo tiExchange = new TreeSimpleItemInfo();
            tiExchange.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 1024) > 0);
            tiExchange.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.exchange", "Межсерверные");
            tiExchange.Tag = ELineType.Exchange;
            cbxLineType.Items.Add(tiExchange);

            TreeSimpleItemInfo tiNA = new TreeSimpleItemInfo();
            tiNA.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & 2048) > 0);
            tiNA.Text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.notavailable", "Не загруженные (na)");
            tiNA.Tag = ELineType.NA;
            cbxLineType.Items.Add(tiNA);

            // 21 px per item plus a 10 px margin; with the 12 type items above the popup is 12 *
            // 21 + 10 = 262 px tall.
            cbxLineType.PopupWindowHeight = cbxLineType.Items.Count * 21 + 10;

            //состояния линий
            ELineStateExt[] lStates = new ELineStateExt[]{  ELineStateExt.Closed,
                                                           ELineStateExt.NotClosing,
                                                           ELineStateExt.Ready,
                                                           ELineStateExt.HangUp,
                                                           ELineStateExt.Ringing,
                                                           ELineStateExt.Commutated,
                                                           ELineStateExt.Waiting,
                                                           ELineStateExt.Dialing,
                                                           ELineStateExt.IVR,
                                                           ELineStateExt.Task,
                                                           ELineStateExt.WaitTone,
                                                           ELineStateExt.Conference,
                                                           ELineStateExt.FaxReceiving,
                                                           ELineStateExt.FaxWait1};

            // Reuses the local for the saved state mask; -1 again means nothing saved and checks
            // every state, and bit i belongs to lStates[i], the order ClientHide uses when writing
            // the mask back.
            MonitoringLineTypes = ClientStatic.Registry_GetInt("MonitoringLineSet", -1);
            cbxStates.Items.Clear();
            for (int i = 0; i < lStates.Length; i++)
            {
                ELineStateExt ls = lStates[i];
                TreeSimpleItemInfo ti = new TreeSimpleItemInfo();
                // With a stored mask of 6 (binary 110), items 1 and 2 (NotClosing and Ready) are
                // checked and item 0 (Closed) is not.
                ti.Checked = (MonitoringLineTypes == -1) || ((MonitoringLineTypes & (1 << i)) > 0);
                // The item text comes from CLineStateExt.ToString rather than from Lang.Get with
                // m_LangPref.
                ti.Text = CLineStateExt.ToString(ls);
                ti.Tag = ls;
                cbxStates.Items.Add(ti);

                // Item 0 is Closed: leaving Closed unchecked means only active lines are wanted,
                // so menuOnlyActive starts as its inverse and MonitoringType is derived from the
                // menu at the end of the constructor.
                if (i == 0)
                {
                    menuOnlyActive.Checked = !ti.Checked;
                }
            }
            // 14 state items give 14 * 21 + 10 = 304 px.
            cbxStates.PopupWindowHeight = cbxStates.Items.Count * 21 + 10;

            // Replaces the Red default; every ClientColors lookup below indexes its array by this
            // group's integer value.
            m_ColorGroup = EColorGroup.Blue;

            pnlFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];

            pnlLeft.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
            pnlRight.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];

            this.btnShow.UseColorGroup = false;
            this.btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            this.btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            this.btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            this.btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];

            pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];


            this.lblFilter1.ForeColor = this.lblFilter2.ForeColor = System.Drawing.Color.Gray;

			cbxLineType.ColorGroup	= m_ColorGroup;
			cbxStates.ColorGroup	= m_ColorGroup;
			gridItems.ColorGroup	= m_ColorGroup;

            // Computed last because menuOnlyActive.Checked has its final value only after the
            // state loop; the designer had set it to true.
            this.MonitoringType = this.menuOnlyActive.Checked ? EMonitoringType.EnabledOnly : EMonitoringType.All;
		}

        #endregion Estructor

        #region " ClientShow()\ClientHide()\ClientClearData() - визуализация\деактивация контрола."

		/// <summary>
		/// The first load runs synchronously on the UI thread so the grid is filled before the
		/// timer takes over; if a background fetch is still running, RefreshLinesSync returns
		/// without loading and the next tick fills the grid.
		/// </summary>
		public void ClientShow()
		{
            RefreshLinesSync();
            lock (MonitorTimer)
            {
                MonitorTimer.Start();
            }
		}

		/// <summary>
		/// Stops periodic refresh, then writes both filter masks to the registry so the next
		/// construction restores the same checks.
		/// </summary>
		public void ClientHide()
		{
            lock (MonitorTimer)
            {
                MonitorTimer.Stop();
            }

            int MonitoringLineSet = 0;
            for (int i = 0; i < cbxStates.Items.Count; i++)
            {
                TreeSimpleItemInfo ti = cbxStates.Items[i];
                if (ti.Checked)
                {
                    // Bit i is set for each checked item i; with only items 0 and 3 checked the
                    // stored value is 1 | 8 = 9.
                    MonitoringLineSet |= (1 << i);
                }
            }
            // Writes 0 when nothing is checked, which the constructor reads as no item checked,
            // unlike the -1 default that checks all items.
            ClientStatic.Registry_Set("MonitoringLineSet", MonitoringLineSet);

            int MonitoringLineTypes = 0;
            for (int i = 0; i < cbxLineType.Items.Count; i++)
            {
                TreeSimpleItemInfo ti = cbxLineType.Items[i];
                if (ti.Checked)
                {
                    MonitoringLineTypes |= (1 << i);
                }
            }
            ClientStatic.Registry_Set("MonitoringLineTypes", MonitoringLineTypes);
        }

        #endregion

        #region " DrawLink - прорисовывает линию, соединяющую звонящую и принимающую линии "

        /// <summary>
        /// Draws one connector into the back bitmap: a vertical segment at a chosen level between
        /// the link's end rows, and for each visible member row a horizontal stub with a small
        /// triangle at the panel edge. Level i sits at x = max - 4 * i, so level 1 is nearest the
        /// grid; the first level whose span crosses no link already in Links is used, and the last
        /// level is used even when it is busy. The chosen span and level are then added to Links.
        /// </summary>
        private void DrawLink(Graphics Gr, CPreparedLink ppl)
		{
			try
			{
				// A link needs at least two member rows; a talk with a single participant produces
				// no connector.
				if (ppl.Indexes.Length < 2)
					return;

				Color	c_line			= ppl.ColorL;
				bool	LineDashed		= ppl.Dashed;

				// Ends of the vertical segment, in the same grid-relative row units as Indexes; z
				// + n * hdelta - ry turns them into pixel rows.
				int n1 = ppl.N1;
				int n2 = ppl.N2;

				// X is the panel's right edge next to the grid, where the stubs end; max keeps the
				// levels 2 px inside it.
				int X = LeftPanel.Width - 1;
				int rh = this.gridItems.RowHeight;
				int hdelta = this.gridItems.RowHeight + this.gridItems.RowSeparatorHeight;
				int drh = this.gridItems.ColumnPanelRowHeight;
				// Row n is drawn at z + n * hdelta - ry; with a 22 px header, row height 20 and
				// separator 1, row 3 at zero scroll sits at 34 + 63 = 97 px.
				int z = 12 + drh;
				int step = 4;

				int max = X - 2;
				// Number of levels that fit: the 56 px designer width gives X = 55, max = 53 and
				// maxl = 13, so levels 1 to 12 are tried.
				int maxl = (max) / step;
				// Sub-row scroll remainder: TopPixel 50 with hdelta 21 gives ry = 8, lifting every
				// y by 8 px so connectors follow partly scrolled rows.
				int ry = gridItems.TopPixel % hdelta;

				for(int i = 1; i < maxl; i++)
				{
					bool FreeLevel = true;
					for(int j = 0; j < Links.Count; j++)
					{
						Link ll = (Link)Links[j];
						// Two spans on the same level conflict when an end of either lies strictly
						// between the ends of the other; spans that only share an end row, or are
						// identical, do not conflict, so a link nested inside another is pushed to
						// a different level.
						if (i == ll.Level)
						{							
							//индексы начальной и конечной линии
							if (n1 > ll.N1 &&
								n1 < ll.N2 ||
								n1 < ll.N1 && 
								n1 > ll.N2 ||
								n2 > ll.N1 &&
								n2 < ll.N2 ||
								n2 < ll.N1 &&
								n2 > ll.N2 ||
								ll.N1 > n1 && 
								ll.N1 < n2 ||
								ll.N1 < n1 && 
								ll.N1 > n2 ||
								ll.N2 > n1 && 
								ll.N2 < n2 ||
								ll.N2 < n1 && 
								ll.N2 > n2)
							{
								FreeLevel = false;
								break;
							}
						}
					}
					// On the last level the link is drawn even when it is busy, so every link with
					// two or more indexes is drawn as long as at least one level fits in the
					// panel.
					if (!FreeLevel && i != maxl - 1)
					{
						continue;
					}
					else
					{
						// A new pen and brush for each link because the colour and dash style vary
						// per link; both are disposed after the stubs are drawn.
						Gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						Pen		pen	= new Pen(c_line);
						Brush	b	= new SolidBrush(c_line);
						if (LineDashed)
						{
							pen.DashStyle	= System.Drawing.Drawing2D.DashStyle.Dash;
						}

						// The vertical segment is left out when both ends fall at or above the
						// header line; with hdelta 21, for example, both ends at row -1 or higher
						// give 12 - 21 <= drh.
						if (z + n1 * hdelta > drh || z + n2 * hdelta > drh)
						{
							Gr.DrawLine(pen, max - step * i, z + n1 * hdelta - ry, max - step * i, z + n2 * hdelta - ry);
						}
						
						for(int l = 0; l < ppl.Indexes.Length; l++)
						{
							int s = ppl.Indexes[l];
							// Stubs are drawn only for member rows inside the visible range
							// 0..BottomRow-TopRow; off-screen members only stretch the vertical
							// segment.
							if(s < 0 || s > CPreparedLink.BottomRow - CPreparedLink.TopRow)
								continue;
							Gr.DrawLine(pen, X, z + s * hdelta - ry, max - step * i, z + s * hdelta - ry);
							// Triangle with its base on x = X + 1 spanning 8 px and its tip 3 px
							// left of X, on the member row's line.
							Gr.FillPolygon(b, new Point[]{new Point(X - 3, z + s * hdelta - ry),
														 new Point(X + 1, z + s * hdelta - 4 - ry),
														 new Point(X + 1, z + s * hdelta + 4 - ry)});
						}
						pen.Dispose();
						b.Dispose();

						// Later links in this pass avoid crossing this span; because RefreshLinks
						// sorts the links before drawing, the sort order decides which links get
						// the levels nearest the grid.
						Links.Add(new Link(n1, n2, i));
						return;
					}
				}
			}
			catch(Exception ex)
			{
				// Errors are logged and the rest of the connectors are still drawn by the caller's
				// loop.
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Off-screen image of the connector panel, built by RefreshLinks and copied to screen by
		/// LeftPanel_Paint; null until the first RefreshLinks completes.
		/// </summary>
		private Bitmap m_BackBmp = null;

        #endregion

        #region " GetGridIndex - возвращает индекс грида по индексу линии из тачки "

		/// <summary>
		/// Passes k through GetRowHandle and GetVisibleIndex and subtracts TR, so the result counts
		/// rows from the first visible row and rows above the view come out negative; a row shown
		/// at position 12 with TR = 10 gives 2.
		/// </summary>
		int GetGridIndex(int k, int TR)
		{
            return (this.gridItems.GetVisibleIndex(this.gridItems.GetRowHandle(k))) - TR;
		}

        #endregion

        #region " RefreshLinks - удаляет, а потом рисовать все линии "

		/// <summary>
		/// Rebuilds the whole connector bitmap from AllRows: indexes rows by line id, talk id and
		/// conference id, turns each relation into a CPreparedLink of grid-relative row positions,
		/// drops links lying wholly outside the view, sorts the rest and draws each with DrawLink,
		/// then installs the bitmap and repaints LeftPanel. Runs after each data refresh, sort,
		/// scroll and panel resize.
		/// </summary>
		private void RefreshLinks()
		{
			Graphics g = null;
			try
			{
				TRchanging = true;

				//Получаем размер картинки
				int Width = LeftPanel.ClientRectangle.Width;
				int Height = LeftPanel.ClientRectangle.Height;
				// A panel with no area returns before creating a Bitmap, since GDI+ rejects a zero
				// width or height.
				if (Width <= 0 || Height <= 0)
				{
					return;
				}

				// Reuses the previous bitmap while its size still matches the panel; otherwise it
				// is disposed and a new one of the current size is created.
				Bitmap pre_bmp = (m_BackBmp != null) ? m_BackBmp : new Bitmap(Width, Height);
				if (pre_bmp.Width != Width || pre_bmp.Height != Height)
				{
					// If drawing later throws, m_BackBmp stays null instead of referring to the
					// disposed image, and LeftPanel_Paint then draws nothing.
					m_BackBmp = null;
					pre_bmp.Dispose();
					pre_bmp = new Bitmap(Width, Height);
				}
				
				g = Graphics.FromImage(pre_bmp);
				
				// Clears to the same light grey as the LeftPanel background set in the designer,
				// wiping the previous connectors.
				Brush b = new System.Drawing.SolidBrush(Color.FromArgb(250,250,250));
				g.FillRectangle(b, 0, 0, Width, Height);
				b.Dispose();

				//очищаем массив со всеми ранее нарисованными линиями
				Links.Clear();

				int pixel = this.gridItems.TopPixel;
				int wheight = pixel + this.gridItems.Height - this.gridItems.BorderWidth * 2 - this.gridItems.ColumnPanelRowHeight;
				// tr and tr1 are the first and last row indexes inside the viewport, whose height
				// excludes both borders and the header: TopPixel 105, grid height 400, border 1,
				// header 22 and row pitch 21 give tr = 5 and tr1 = (105 + 400 - 2 - 22) / 21 = 22.
				int tr = (pixel) / (this.gridItems.RowHeight + this.gridItems.RowSeparatorHeight);
				int tr1 = (wheight) / (this.gridItems.RowHeight + this.gridItems.RowSeparatorHeight);
				
				// Stored on the CPreparedLink type, so DrawLink reads the same visible range
				// without it being passed in.
				CPreparedLink.TopRow	= tr;
				CPreparedLink.BottomRow	= tr1;

				Hashtable AllLinesByID = new Hashtable();
				//словарь активных линий по ID разговора
				Hashtable dicByTalkID = new Hashtable();
				//словарь активных линий по ID конференции
				Hashtable dicByConfID = new Hashtable();
				
				#region Строим словари

				//Строим словари активных линий и словарь соединений

				//Проходим по всем строкам и запоминаем всех ответивших и конференции
				for(int i = 0; i < AllRows.Count; i++)
				{
					// First pass: every row goes into AllLinesByID keyed by its id together with
					// its list index; rows with a talk id other than -1 are grouped per talk, and
					// rows with a non-empty conference id and the Conference state bit are grouped
					// per conference.
					MonitoringOneRow mr = (MonitoringOneRow)AllRows[i];

					//Запоминаем строку для индексов ID-линий
					AllLinesByID[mr.id] = new object[]{mr, i};
					
					//если на линии есть ID разговора
					if (mr.talkid != -1)
					{
						//Получаем существующую коллекцию
						ArrayList lst = dicByTalkID[mr.talkid] as ArrayList;
						// The first row seen for a talk creates the group; later rows of the same
						// talk join it in AllRows order.
						if (lst == null)
						{
							//Создаем новую коллекцию
							lst = new System.Collections.ArrayList();							
							dicByTalkID[mr.talkid] = lst;
						}
						//Добавляем линию в коллекцию
						lst.Add(new object[]{mr, i});
					}
					
					//если на линии есть ID конференции
					if (mr.confid != Guid.Empty && (((int)mr.state & (int)ELineStateExt.Conference) > 0))
					{
						//Получаем существующую коллекцию
						ArrayList lst = dicByConfID[mr.confid] as ArrayList;
						if (lst == null)
						{
							//Создаем новую коллекцию
							lst = new ArrayList();
							dicByConfID[mr.confid] = lst;
						}
						lst.Add(new object[]{mr, i});
					}
				}
				
				#endregion //Строим словари

				//Запоминаем линии, которые изображены на экране
				ArrayList InterLines = new ArrayList();
				//Ставим флаг прорисованного линка 
				Hashtable HoTalk = new System.Collections.Hashtable();

				#region Строим связи

				// Second pass turns relations into links; HoTalk marks talk and conference ids
				// already emitted, so a talk shared by three rows yields one link covering all
				// three rather than three copies.
				for(int i = 0; i < AllRows.Count; i++)
				{
					MonitoringOneRow mr = (MonitoringOneRow)AllRows[i];
					
					object[] iob = null;
					
					//если на линии есть ID разговора
					if (mr.talkid != -1 && !HoTalk.Contains(mr.talkid))
					{
						//Получаем существующую коллекцию
						ArrayList lst = dicByTalkID[mr.talkid] as ArrayList;
						
						// Visible-row positions of every participant; members scrolled out of view
						// give negative values or values past tr1 - tr.
						int [] Indexes = new int[lst.Count];
						for(int j = 0; j < lst.Count; j++)
						{
							iob = lst[j] as object[];
							if (iob != null)
							{
								int ind = (int)iob[1];
								Indexes[j] = GetGridIndex(ind, tr);
							}
						}
						CPreparedLink ppl = new CPreparedLink();
						// Talk, conference, ringing, flashing and reservation links each get their
						// own colour, and reservation links are also dashed.
						ppl.ColorL = Color.FromArgb(0, 114, 178);
						ppl.Indexes = Indexes;
						InterLines.Add(ppl);
						HoTalk[mr.talkid] = ppl;
					}

					//если на линии есть ID конференции
					if (mr.confid != Guid.Empty && !HoTalk.Contains(mr.confid) && dicByConfID.Contains(mr.confid))
					{
						// Only conferences collected in the first pass reach this point, so a row
						// whose conference id is set but whose state lacks the Conference bit adds
						// no conference link.
						ArrayList lst = dicByConfID[mr.confid] as ArrayList;
						
						int [] Indexes = new int[lst.Count];
						for(int j = 0; j < lst.Count; j++)
						{
							iob = lst[j] as object[];
							if (iob != null)
							{
								int ind = (int)iob[1];
								Indexes[j] = GetGridIndex(ind, tr);
							}
						}
						CPreparedLink ppl = new CPreparedLink();
						ppl.ColorL = Color.FromArgb(0, 180, 110);
						ppl.Indexes = Indexes;
						InterLines.Add(ppl);
						HoTalk[mr.confid] = ppl;
					}

					//если вызывающая линия
					iob = AllLinesByID[mr.ringbyline] as object[];
					// A row whose ringbyline names another row in AllRows gets a two-row link to
					// it; an id of a row removed by the filters finds nothing, and no link is
					// made.
					if (iob != null)
					{
						int ind = (int)iob[1];
						CPreparedLink ppl = new CPreparedLink();
						ppl.ColorL = Color.FromArgb(211, 158, 169);
						ppl.Indexes = new int[]{GetGridIndex(i, tr), GetGridIndex(ind, tr)};
						InterLines.Add(ppl);
					}

					//если звонящая линия
					iob = AllLinesByID[mr.flashingline] as object[];
					// Same pattern for flashingline: a two-row link from this row to the named
					// row, if that row is listed.
					if (iob != null)
					{
						int ind = (int)iob[1];
						CPreparedLink ppl = new CPreparedLink();
						ppl.ColorL = Color.FromArgb(228, 220, 98);
						ppl.Indexes = new int[]{GetGridIndex(i, tr), GetGridIndex(ind, tr)};
						InterLines.Add(ppl);
					}

					//ID занятой линии
					iob = AllLinesByID[mr.reservedby] as object[];
					// Same pattern for reservedby; these links are drawn dashed.
					if (iob != null)
					{
						int ind = (int)iob[1];
						CPreparedLink ppl = new CPreparedLink();
						ppl.ColorL = Color.FromArgb(170, 170, 170);
						ppl.Indexes = new int[] { GetGridIndex(i, tr), GetGridIndex(ind, tr) };
						ppl.Dashed = true;
						InterLines.Add(ppl);
					}
				}

                #endregion Строим связи

				//Удаляем не нужные
				for(int i = InterLines.Count - 1; i >= 0; i--)
				{
					// Walking backwards keeps RemoveAt from skipping entries. A link is dropped
					// when both ends are above the view (negative) or both below it (greater than
					// tr1 - tr); a link whose ends lie on opposite sides of the view is kept even
					// if no member row is visible.
					CPreparedLink ppl	= InterLines[i] as CPreparedLink;
					if ((ppl.N1 < 0 && ppl.N2 < 0) || (ppl.N1 > tr1 - tr && ppl.N2 > tr1 - tr))
					{
						InterLines.RemoveAt(i);
					}
					else
					{
						// HasInside is true when at least one member row is on screen; Indexes
						// {-3, 4} with a visible range of 0..17 sets it.
						ppl.HasInside = false;
						for (int j = 0; j < ppl.Indexes.Length; j++)
						{
							if (ppl.Indexes[j] >= 0 && ppl.Indexes[j] <= tr1 - tr)
							{
								ppl.HasInside = true;
								break;
							}
						}
					}
				}

				//Сортируем
				InterLines.Sort();

				//Прорисовываем все линии
				for(int i = 0; i < InterLines.Count; i++)
				{
					// Drawing follows the order produced by CPreparedLink's own comparison in
					// Sort, and earlier links claim the levels nearest the grid.
					CPreparedLink ppl = InterLines[i] as CPreparedLink;
					DrawLink(g, ppl);
				}

				// Installed only after all links are drawn, so LeftPanel_Paint copies a finished
				// picture.
				m_BackBmp = pre_bmp;

				// Refresh paints at once instead of waiting for the message loop, so the
				// connectors appear together with the rebound grid.
				LeftPanel.Invalidate();
				LeftPanel.Refresh();

				TRchanging = false;
			}
			catch(Exception exxx)
			{
				ClientStatic.Log(exxx);
			}
			finally
			{
				// The Graphics is released on every path, including the early return and
				// exceptions.
				if (g != null)
				{
					g.Dispose();
				}
			}
		}
        #endregion

        # region " Проверка обновления - таймер "

		/// <summary>
		/// Stops the timer during the tick so ticks do not pile up; a hidden control skips the
		/// fetch but keeps the timer running. RefreshLinesAsync only starts a thread, so the lock
		/// is held briefly.
		/// </summary>
		private void MonitorTimer_Tick(object sender, EventArgs e)
		{
            lock (MonitorTimer)
            {
                MonitorTimer.Stop();
                if (this.Visible)
                {
                    RefreshLinesAsync();
                }
                MonitorTimer.Start();
            }
        }

        /// <summary>
        /// Guards the check-and-set of m_IsRefreshing between the worker thread and the synchronous
        /// path.
        /// </summary>
        object m_RefreshLock = new object();
        bool m_IsRefreshing = false;
        /// <summary>
        /// Environment.TickCount at the end of the last fetch, whether it succeeded or failed.
        /// </summary>
        uint m_RefreshTick = 0;

        /// <summary>
        /// Starts one worker thread per call through ResourceCounter.StartThread; overlap is
        /// prevented inside the worker, so repeated clicks only start threads that return at once.
        /// </summary>
        private void RefreshLinesAsync()
        {
            lanvaria.Service.ResourceCounter.StartThread(new System.Threading.ThreadStart(RefreshLinesAsyncFunc));
        }
        private void RefreshLinesAsyncFunc()
        {
            lock (m_RefreshLock)
            {
                if (m_IsRefreshing)
                {
                    return;
                }
                // The unsigned subtraction stays correct across TickCount wrap-around: a last tick
                // of 4294967000 and a current tick of 200 give 496, which is under 500, so the
                // fetch is skipped.
                uint tick = (uint)Environment.TickCount - m_RefreshTick;
                if (tick < 500)
                {
                    return;
                }
                // Set inside the lock, so one fetch at a time runs across the timer, the menu and
                // ClientShow.
                m_IsRefreshing = true;
            }
            try
            {
                ArrayList rows = new ArrayList();
                // Blocking server call on the worker thread; the list is filled according to
                // MonitoringType.
                ClientStatic.CP.Monitoring_GetLineStatus(MonitoringType, ref rows);
                // The delegate is created once and reused for every later refresh.
                if (h_refresh == null)
                {
                    h_refresh = new RefreshLinesInvoker(RefreshLines);
                }
                // RefreshLines touches controls, so it runs on the UI thread; BeginInvoke does not
                // wait, so the finally block clears m_IsRefreshing before the grid is actually
                // updated.
                this.BeginInvoke(h_refresh, new object[] { rows });
            }
            catch (Exception exx)
            {
                // A remoting or socket failure switches off auto-refresh on the UI thread through
                // StopAutoRefresh; other errors are only logged, and the timer keeps running.
                if (exx is System.Runtime.Remoting.RemotingException ||
                    exx is System.Net.Sockets.SocketException)
                {
                    ClientStatic.Log("Monitoring - remoting access failed, stop refreshing");
                    this.BeginInvoke(new MethodInvoker(StopAutoRefresh));
                }
                else
                {
                    ClientStatic.Log(exx);
                }
            }
            finally 
            {
                // Stamped and cleared even after a failure, so the 500 ms spacing counts from the
                // end of the last attempt.
                m_RefreshTick = (uint)Environment.TickCount;
                m_IsRefreshing = false;
            }
        }
        private RefreshLinesInvoker h_refresh;

        /// <summary>
        /// Unchecks the menu item as well as stopping the timer, so the menu shows that
        /// auto-refresh is off and the user can restart it from there.
        /// </summary>
        private void StopAutoRefresh()
        {
            menuAutoRefresh.Checked = false;
            lock (MonitorTimer)
            {
                MonitorTimer.Stop();
            }
        }

        /// <summary>
        /// Same guard as the worker but without the 500 ms spacing check, and the fetch and binding
        /// run on the calling thread; there is no catch, so a failure in Monitoring_GetLineStatus
        /// reaches the caller.
        /// </summary>
        private void RefreshLinesSync()
        {
            lock (m_RefreshLock)
            {
                if (m_IsRefreshing)
                {
                    return;
                }
                m_IsRefreshing = true;
            }
            try
            {
                ArrayList rows = new ArrayList();
                ClientStatic.CP.Monitoring_GetLineStatus(MonitoringType, ref rows);
                RefreshLines(rows);
            }
            finally
            {
                m_RefreshTick = (uint)Environment.TickCount;
                m_IsRefreshing = false;
            }
        }

        delegate void RefreshLinesInvoker(ArrayList rows);
        /// <summary>
        /// Runs on the UI thread. Takes the fetched list as AllRows, removes in place the rows that
        /// fail the type or state filters, rebinds the grid while keeping scroll position and
        /// focused row, then redraws the connectors.
        /// </summary>
        private void RefreshLines(ArrayList rows)
        {
            #region Выборка

            try
            {
                // Without a server proxy nothing is changed and the grid keeps its previous rows.
                if (ClientStatic.CP != null)
                {
                    TRchanging = true;

                    AllRows = rows;

                    ArrayList allTypes = cbxLineType.GetCheckedItems();
                    // When every type is checked, the type filter is skipped.
                    if (allTypes.Count != cbxLineType.Items.Count)
                    {
                        // Backward iteration lets RemoveAt drop rows without skipping the next
                        // one.
                        for (int i = AllRows.Count - 1; i >= 0; i--)
                        {
                            MonitoringOneRow mr = AllRows[i] as MonitoringOneRow;
                            if (mr != null)
                            {
                                bool Showit = false;
                                for (int k = 0; k < allTypes.Count; k++)
                                {
                                    TreeSimpleItemInfo t = allTypes[k] as TreeSimpleItemInfo;
                                    // A row is kept when its ctype equals a checked item's Tag;
                                    // Gate rows are also kept when the E1 item is checked, as the
                                    // type list has no Gate item.
                                    if (mr.ctype.Equals(t.Tag))
                                    {
                                        Showit = true;
                                        break;
                                    }
                                    else
                                        if (mr.ctype == ELineType.Gate)
                                    {
                                        if (t.Tag.Equals(ELineType.E1))
                                        {
                                            Showit = true;
                                            break;
                                        }
                                    }
                                }
                                if (!Showit)
                                {
                                    AllRows.RemoveAt(i);
                                    continue;
                                }
                            }
                        }
                    }

                    // Reuses the list for the unchecked state items; a row is removed when its
                    // state shares any bit with an unchecked state, so with Closed unchecked a row
                    // carrying the Closed bit is dropped even if its other bits are checked.
                    allTypes.Clear();
                    foreach (TreeSimpleItemInfo t in cbxStates.Items)
                    {
                        if (!t.Checked)
                        {
                            allTypes.Add(t);
                        }
                    }

                    if (allTypes.Count != 0)
                    {
                        for (int i = AllRows.Count - 1; i >= 0; i--)
                        {
                            MonitoringOneRow mr = AllRows[i] as MonitoringOneRow;
                            if (mr != null)
                            {
                                for (int k = 0; k < allTypes.Count; k++)
                                {
                                    TreeSimpleItemInfo t = allTypes[k] as TreeSimpleItemInfo;
                                    if (((int)mr.state & (int)(ELineStateExt)t.Tag) > 0)
                                    {
                                        AllRows.RemoveAt(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    CDataColumn Column = this.gridItems.FocusedColumn;
                    // Focus and scroll position are saved before rebinding and restored in
                    // finally, so the once-a-second refresh keeps the user's place.
                    int CurRow = this.gridItems.FocusedRowHandle;
                    int topPixel = this.gridItems.TopPixel;
                    int oldTopRow = topPixel / (this.gridItems.RowHeight + this.gridItems.RowSeparatorHeight);
                    try
                    {
                        this.gridItems.DataSource = AllRows;
                    }
                    finally
                    {
                        this.gridItems.TopPixel = topPixel;
                        int k = (gridItems.GetRowsHeight() - gridItems.GetEmptyRowsHeight()) / (this.gridItems.RowHeight + this.gridItems.RowSeparatorHeight);
                        this.gridItems.FocusedRowHandle = CurRow;
                    }

                    // Connector positions depend on the new binding and the restored scroll, so
                    // they are rebuilt afterwards.
                    RefreshLinks();

                    TRchanging = false;
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            catch (Exception exx)
            {
                // Socket failures switch off auto-refresh directly here, since this code already
                // runs on the UI thread.
                if (exx is System.Runtime.Remoting.RemotingException ||
                    exx is System.Net.Sockets.SocketException)
                {
                    ClientStatic.Log("Monitoring - remoting access failed, stop refreshing");
                    menuAutoRefresh.Checked = false;
                    lock (MonitorTimer)
                    {
                        MonitorTimer.Stop();
                    }
                }
                else
                {
                    ClientStatic.Log(exx);
                }
            }

            #endregion
        }

        #endregion

        #region " gridItems_CustomRowBackColor - фарбування рядків "

        private void gridItems_CustomRowBackColor(object sender, CustomRowBackColorEventArgs e)
        {
        }

        #endregion //gridItems_CustomRowBackColor

        #region " gridItems_CustomDrawCell - картинки ячеек "

        /// <summary>
        /// Replaces the text of three columns with icons: one per set state bit, one per line type,
        /// and a play or record mark; setting e.Handled marks the cell as drawn here.
        /// </summary>
        private void gridItems_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            try
            {
                if (e.Column == colState)
                {
                    int Count = 0, j = 0, mask = 1;
                    // Counts the set bits among bits 0 to 29; a state value of 36 (binary 100100)
                    // has bits 2 and 5 set, so Count = 2.
                    while (j < 30)
                    {
                        if ((mask & (int)e.CellValue) > 0)
                        {
                            Count++;
                        }
                        j++;
                        mask = mask << 1;
                    }

                    // Icons are 16 px apart, so starting Count * 8 px left of the cell centre
                    // centres them; a 53 px cell at X 0 with two icons starts at 26 - 16 = 10.
                    int Left = e.Bounds.X + e.Bounds.Width / 2 - Count * 8;

                    j = 0;
                    mask = 1;
                    int currc = 0;
                    while (j < 30)
                    {
                        if ((mask & (int)e.CellValue) > 0)
                        {
                            // Bit j selects IconNames[j] as the icon for that flag.
                            Image im = XmlResource.GetImageByName("ICON_monitoring_" + IconNames[j]);
                            // Each icon is drawn 12 x 12 and centred vertically using the image's
                            // own height.
                            Rectangle r = new Rectangle(Left + (currc++) * 16, e.Bounds.Y + (e.Bounds.Height - im.Height) / 2, 12, 12);
                            CGraphic.DrawResourceImage(e.Graphics, im, r);
                        }
                        j++;
                        mask = mask << 1;
                    }
                    e.Handled = true;
                }
                //
                else if (e.Column == colType)
                {
                    string str_type = "";
                    // Values without a case below leave str_type empty, so the resource name is
                    // only the prefix.
                    ELineTypeSorted lt = (ELineTypeSorted)e.CellValue;
                    switch (lt)
                    {
                        case ELineTypeSorted.FXO:				str_type = "fxo";				break;
                        case ELineTypeSorted.GSM:				str_type = "gsm";				break;
                        case ELineTypeSorted.FXS:				str_type = "fxs";				break;
                        case ELineTypeSorted.USB:				str_type = "usb";				break;
                        case ELineTypeSorted.SIPInternal:		str_type = "sipin";				break;
                        // E1 and Gate share one icon, as they share the E1 filter item in
                        // RefreshLines.
                        case ELineTypeSorted.E1:
                        case ELineTypeSorted.Gate:				str_type = "e1";				break;
                        case ELineTypeSorted.SIP:				str_type = "sipout";			break;
                        case ELineTypeSorted.SipCom:			str_type = "com";				break;
                        case ELineTypeSorted.SIPDynamic:		str_type = "dyn";				break;
                        case ELineTypeSorted.SIPInter:			str_type = "sipin";				break;
                        case ELineTypeSorted.Virtual:			str_type = "virtual";			break;
                        case ELineTypeSorted.NA:				str_type = "na";				break;
                    }

                    Image im = XmlResource.GetImageByName("ICON_monitoring2_" + str_type);
                    int ImageWidth = 0;
                    // The image's width is read under a lock on the image object; the drawn
                    // rectangle uses that width and a fixed height of 8.
                    lock (im)
                    {
                        int height = im.Height;
                        ImageWidth = im.Width;
                    }

                    // Centres the icon horizontally in the cell.
                    int Left = e.Bounds.X + e.Bounds.Width / 2 - ImageWidth / 2;

                    Rectangle r = new Rectangle(
                        Left,
                        e.Bounds.Y + (e.Bounds.Height - im.Height) / 2,
                        ImageWidth,
                        8);
                    CGraphic.DrawResourceImage(e.Graphics, im, r);
                    e.Handled = true;
                }
                else if (e.Column == this.colRecMode)
                {
                    // Reads the row object rather than e.CellValue, and draws an 8 x 8 icon only
                    // for Play or Rec; other modes leave the cell empty but still handled.
                    MonitoringOneRow mr = this.gridItems.GetRow(e.RowHandle) as MonitoringOneRow;
                    if (mr != null)
                    {
                        switch (mr.rec)
                        {
                            case ERecType.Play:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_monitoring_play"),
                                    new Rectangle(e.Bounds.X + (e.Bounds.Width - 8) / 2, e.Bounds.Y + (e.Bounds.Height - 8) / 2, 8, 8));
                                break;
                            case ERecType.Rec:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_monitoring_rec"),
                                    new Rectangle(e.Bounds.X + (e.Bounds.Width - 8) / 2, e.Bounds.Y + (e.Bounds.Height - 8) / 2, 8, 8));
                                break;
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        #endregion //gridItems_CustomDrawCell

        #region " Обработчики событий "

		/// <summary>
		/// While auto-refresh is on, the timer is paused for as long as a mouse button is down, and
		/// the matching MouseUp handler restarts it.
		/// </summary>
		private void GView_MouseDown(object sender, MouseEventArgs e)
		{
			if (menuAutoRefresh.Checked)
			{
                lock (MonitorTimer)
                {
                    MonitorTimer.Stop();
                }
			}
		}

		/// <summary>
		/// Restarts only if auto-refresh is still enabled.
		/// </summary>
		private void GView_MouseUp(object sender, MouseEventArgs e)
		{
			if (menuAutoRefresh.Checked)
			{
                MonitorTimer.Start();
			}
		}

		/// <summary>
		/// Pausing the timer while a button is held keeps the grid from being rebound in the middle
		/// of a click or selection drag.
		/// </summary>
		private void gridItems_MouseDown(object sender, MouseEventArgs e)
		{
			if (menuAutoRefresh.Checked)
			{
                lock (MonitorTimer)
                {
                    MonitorTimer.Stop();
                }
			}
		}

		/// <summary>
		/// Restarts the timer only when auto-refresh is still enabled, so toggling it off during a
		/// click keeps it off.
		/// </summary>
		private void gridItems_MouseUp(object sender, MouseEventArgs e)
		{
			if (menuAutoRefresh.Checked)
			{
                MonitorTimer.Start();
			}
		}

		/// <summary>
		/// Delete runs the same rights-checked disconnect as the context menu command.
		/// </summary>
		private void gridItems_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
                DisconnectSelectedLine();
			}
		}

		/// <summary>
		/// Skipped while TRchanging is set, since RefreshLines calls RefreshLinks itself after
		/// restoring the scroll position.
		/// </summary>
		private void GView_TopRowChanged(object sender, EventArgs e)
		{
			if (!TRchanging)
			{
				RefreshLinks();
			}
		}

		/// <summary>
		/// Scrolling changes which rows are visible, so the connectors are redrawn, except during a
		/// rebind, where RefreshLines redraws them after restoring TopPixel.
		/// </summary>
		private void gridItems_TopPixelChanged(object sender, EventArgs e)
		{
			if (!TRchanging)
			{
				RefreshLinks();
			}
		}

		private void GView_EndSorting(object sender, EventArgs e)
		{
			RefreshLinks();
		}

		/// <summary>
		/// Sorting changes the visible order of rows, which every connector position depends on.
		/// </summary>
		private void gridItems_EndSorting(object sender, EventArgs e)
		{
			RefreshLinks();
		}

        /// <summary>
        /// Fetches on demand only while the timer is stopped; with auto-refresh on, the next tick
        /// applies the current filters, since the filtering happens in RefreshLines.
        /// </summary>
        private void ShowButton_Click(object sender, EventArgs e)
        {
            if (!MonitorTimer.Enabled)
            {
                RefreshLinesAsync();
            }
        }

		/// <summary>
		/// Copies only the clip rectangle from the back bitmap; before the first RefreshLinks
		/// nothing is drawn over the panel background.
		/// </summary>
		private void LeftPanel_Paint(object sender, PaintEventArgs e)
		{
            try
            {
                if (m_BackBmp != null)
                {
                    e.Graphics.DrawImage(m_BackBmp, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
		}

        /// <summary>
        /// Shows the 'all' text when every item is checked, a single type name for one, and names
        /// joined by "; " for several; with none checked DisplayText is not set here.
        /// </summary>
        private void cbxLineType_QueryDisplayText(object sender, galriTra.Controls.QueryDisplayTextEventArgs e)
        {
            try
            {
                System.Collections.ArrayList allTypes = cbxLineType.GetCheckedItems();
                if (allTypes.Count == cbxLineType.Items.Count)
                {
                    e.DisplayText = lanvaria.Objects.Lang.Get(m_LangPref + "sets.ltypefilter.all", "Все");
                }
                else if (allTypes.Count == 1)
                {
                    e.DisplayText = CLineType.ToString((ELineType)(allTypes[0] as TreeSimpleItemInfo).Tag);
                }
                else if (allTypes.Count > 1)
                {
                    string txt = CLineType.ToString((ELineType)(allTypes[0] as TreeSimpleItemInfo).Tag);
                    for (int i = 1; i < allTypes.Count; i++)
                    {
                        txt += "; " + CLineType.ToString((ELineType)(allTypes[i] as TreeSimpleItemInfo).Tag);
                    }
                    e.DisplayText = txt;
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

        /// <summary>
        /// Same rules as the type combo, with state names from CLineStateExt.ToString.
        /// </summary>
        private void cbxStates_QueryDisplayText(object sender, galriTra.Controls.QueryDisplayTextEventArgs e)
        {
            try
            {
                ArrayList allTypes = cbxStates.GetCheckedItems();
                if (allTypes.Count == cbxStates.Items.Count)
                {
                    e.DisplayText = lanvaria.Objects.Lang.Get(m_LangPref + "sets.lstatefilter.all", "Все");
                }
                else if (allTypes.Count == 1)
                {
                    e.DisplayText = CLineStateExt.ToString((ELineStateExt)(allTypes[0] as TreeSimpleItemInfo).Tag);
                }
                else if (allTypes.Count > 1)
                {
                    string txt = CLineStateExt.ToString((ELineStateExt)(allTypes[0] as TreeSimpleItemInfo).Tag);
                    for (int i = 1; i < allTypes.Count; i++)
                    {
                        txt += "; " + CLineStateExt.ToString((ELineStateExt)(allTypes[i] as TreeSimpleItemInfo).Tag);
                    }
                    e.DisplayText = txt;
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

        /// <summary>
        /// After the state popup closes, item 0 (Closed) sets the only-active mode: unchecking
        /// Closed makes MonitoringType EnabledOnly for the next fetch; no fetch is started here.
        /// </summary>
        private void cbxStates_OnCloseUp(object sender, EventArgs e)
        {
            try
            {
                TreeSimpleItemInfo ti = cbxStates.Items[0];
                if (ti != null)
                {
                    menuOnlyActive.Checked = !ti.Checked;
                    MonitoringType = menuOnlyActive.Checked ? EMonitoringType.EnabledOnly : EMonitoringType.All;
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

        #region форма

        /// <summary>
        /// Keeps the button 10 px from the right edge and splits the rest equally between the two
        /// filter panes; at width 720 the button sits at 614 and each pane is (720 - 96 - 20 + 2) /
        /// 2 = 303 px.
        /// </summary>
        private void pnlFilter_Resize(object sender, EventArgs e)
        {
            this.pnlFilter.SuspendLayout();
            this.SuspendLayout();

            int space = 10;
            this.btnShow.Width = 96;
            this.btnShow.Left = this.pnlFilter.Width - this.btnShow.Width - space;
            int stepfilter = (pnlFilter.Size.Width - btnShow.Width - space * 2 + 2) / 2;

            try
            {
                pnlLeft.Width = stepfilter;
                pnlRight.Width = stepfilter;
            }
            finally
            {
                this.pnlFilter.ResumeLayout();
                this.ResumeLayout();
            }
        }

        #endregion

        /// <summary>
        /// A new panel size needs a bitmap of that size, which RefreshLinks allocates.
        /// </summary>
        private void LeftPanel_SizeChanged(object sender, EventArgs e)
        {
            RefreshLinks();
        }
        
        #region DisconnectSelectedLine()

        /// <summary>
        /// Needs either the DisconnectLineOnBlock right or a passing BlockAdmin_Check, then asks
        /// the server to Monitoring_InitLine the focused row's id; only the focused row is used,
        /// though the grid allows multi-select.
        /// </summary>
        private void DisconnectSelectedLine()
        {
            try
            {
                if (!ClientStatic.User.RightIsSet("DisconnectLineOnBlock") && !ClientStatic.BlockAdmin_Check())
                {
                    return;
                }
                if (ClientStatic.CP == null)
                {
                    return;
                }

                MonitoringOneRow ml = null;
                int h = gridItems.FocusedRowHandle;
                if (gridItems.IsValidRowHandle(h))
                {
                    ml = this.gridItems.GetRow(h) as MonitoringOneRow;
                }
                if (ml != null)
                {
                    ClientStatic.CP.Monitoring_InitLine(ml.id);
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

        #endregion //DisconnectSelectedLine

        #region contextMenu - меню

        /// <summary>
        /// Hides the row commands when no valid row is focused; the join-conversation item also
        /// needs the VoiceMonitor right, and reregister stays visible only for USB, SIP and FXGate
        /// lines.
        /// </summary>
        private void contextMenu_Popup(object sender, EventArgs e)
        {
            try
            {
                int h = gridItems.FocusedRowHandle;
                bool rok = gridItems.IsValidRowHandle(h);
                this.menuInit.Visible = rok;
                this.menuReregister.Visible = rok;
                bool hrollok = ClientStatic.User.RightIsSet("VoiceMonitor");
                this.menuGhost.Visible = !hrollok ? false : rok;
                if (!rok)
                {
                    return;
                }
                MonitoringOneRow mr = this.gridItems.GetRow(h) as MonitoringOneRow;
                switch (mr.ctype)
                {
                    case ELineType.USB:
                    case ELineType.SIP:
                    case ELineType.FXGate:
                        break;
                    default:
                        this.menuReregister.Visible = false;
                        break;
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

		/// <summary>
		/// Restarts the timer after the menu closes, if auto-refresh is still on.
		/// </summary>
		private void contextMenu_CloseUp(object sender, System.EventArgs e)
		{
			if (menuAutoRefresh.Checked)
			{
                MonitorTimer.Start();
			}
		}

        //Menu
		private void menuAutoRefresh_Click(object sender, System.EventArgs e)
		{
            // WinForms MenuItem does not toggle its check by itself, so the handler flips it and
            // starts or stops the timer to match.
            try
            {
                menuAutoRefresh.Checked = !menuAutoRefresh.Checked;
                lock (MonitorTimer)
                {
                    if (menuAutoRefresh.Checked)
                    {
                        this.MonitorTimer.Start();
                    }
                    else
                    {
                        this.MonitorTimer.Stop();
                    }
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
		}

		/// <summary>
		/// A manual refresh still goes through the worker's in-progress and 500 ms checks, so a
		/// click right after a tick may do nothing.
		/// </summary>
		private void menuRefresh_Click(object sender, System.EventArgs e)
		{
            RefreshLinesAsync();
		}

		/// <summary>
		/// Keeps the menu, MonitoringType and the Closed state item consistent, redraws the combo
		/// so its check and text update, then fetches in the new mode.
		/// </summary>
		private void menuOnlyActive_Click(object sender, System.EventArgs e)
		{
			this.menuOnlyActive.Checked	= !this.menuOnlyActive.Checked;
            MonitoringType = menuOnlyActive.Checked ? EMonitoringType.EnabledOnly : EMonitoringType.All;

            TreeSimpleItemInfo ti = cbxStates.Items[0];
            if (ti != null)
            {
                ti.Checked = !menuOnlyActive.Checked;
                cbxStates.RedrawFull();
                cbxStates.Refresh();
            }
            RefreshLinesAsync();
		}

		private void menuInit_Click(object sender, System.EventArgs e)
		{
            DisconnectSelectedLine();
		}

        /// <summary>
        /// Needs the ReregisterLineOnBlock right or a passing BlockAdmin_Check, then asks the
        /// server to reregister the focused row's line by its id.
        /// </summary>
        private void menuReregister_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (!ClientStatic.User.RightIsSet("ReregisterLineOnBlock") && !ClientStatic.BlockAdmin_Check())
                {
                    return;
                }
                int h = gridItems.FocusedRowHandle;
                if (!gridItems.IsValidRowHandle(h))
                {
                    return;
                }
                MonitoringOneRow mr = this.gridItems.GetRow(h) as MonitoringOneRow;
                Guid Id = mr.id;
                ClientStatic.CP.Monitoring_ReregisterLine(Id);
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
        }

		/// <summary>
		/// Asks the server to attach to the focused line's conversation; on refusal, the error code
		/// filled by Conf_AttachToGhost is turned into a message by ErrorPack and shown as a
		/// warning.
		/// </summary>
		private void menuGhost_Click(object sender, System.EventArgs e)
		{
            try
            {
                int h = gridItems.FocusedRowHandle;
                if (!this.gridItems.IsValidRowHandle(h))
                {
                    return;
                }
                MonitoringOneRow mr = this.gridItems.GetRow(h) as MonitoringOneRow;
                Guid id = mr.id;
                int err = 0;
                bool attached = ClientStatic.CP.Conf_AttachToGhost(id, ref err);
                if (!attached)
                {
                    ClientStatic.Notify.ShowWarning(ErrorPack.GetMessage(err));
                }
            }
            catch (Exception exx)
            {
                ClientStatic.Log(exx);
            }
		}

        //конец меню
        #endregion

        #endregion //Обработчики событий
    }
}
