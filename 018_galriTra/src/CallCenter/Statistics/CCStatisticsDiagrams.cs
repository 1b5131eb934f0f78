/*
 * Lists the server's configurable reports in a combo box and shows the selected one as a chart,
 * table, indicator or plane view. For SQL and stored-procedure reports it shows a filter panel;
 * the filter's show button or an auto-refresh timer runs the query on a background thread. When
 * ClientShow runs, RefreshData refills the list and keeps the filter values the user had chosen. A
 * selection change alternates between two filter controls and calls ShowControls, which creates or
 * reuses the view that matches the report's ViewType. The worker thread puts its result into the
 * view that was active when the run started and then posts RefreshCurrentView to the UI thread.
 * m_QueryThread acts as the busy flag, saveictrl and savereport carry the run's target from start
 * to display, and bReport and bFromGrid stop views from being cleared or queries from being run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.UI;
using galriTra.Controls;
using galriTra.CallCenter.Statistics.ViewControls;
using System.Timers;
using System.Threading;



namespace galriTra.CallCenter.Statistics
{
	/// <summary>
	/// Контрол для вывода графиков, использующих конфигурируемые серверные запросы.
	/// </summary>
	public class CCStatisticsDiagrams : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		private System.Windows.Forms.Panel pnlTop;
		private Panel panel1;
		private lanvariaLabel lblDiagram;
		private lanvariaLabel lblReportName;
		private lanvariaComboBox2 cbxDiagram;
		private lanvariaUpDownButton btnShowFilter;				
		private System.ComponentModel.Container components = null;
		private lanvariaButtonBar buttonBar;
		private Panel pnlGraph;
		private Panel pnlContainer;

		/// <summary>
		/// View controls are created only on first use in ShowControls, parented to pnlContainer
		/// and reused after that; each stays null until its ViewType is selected.
		/// </summary>
		private CtrlDiagramm           diagram   = null;
		private CtrlHistogramm         histogram = null;
		/// <summary>
		/// graphic and dots have the same class as histogram; ShowControls sets Type to Lines or
		/// Spots instead of Bars.
		/// </summary>
		private CtrlHistogramm         graphic   = null;
		private CtrlHistogramm         dots      = null;
		private CtrlHistogrammV        histogramV = null;
		private CtrlIndicator          indicator = null;
		private CtrlPlane              plane     = null;
		private CtrlTable              table     = null;		
		
        /// <summary>
        /// The view now shown, or null when no SQL or stored-procedure report is selected.
        /// </summary>
        private UserControl m_ActiveControl = null;
		/// <summary>
		/// Always points at filter1 or filter2, whichever belongs to the current report.
		/// </summary>
		private CCFilterControl m_ActiveFilter = null;

		/// <summary>
		/// One delegate instance is subscribed to both filter controls, so either filter's show
		/// button leads to ExecAndShow.
		/// </summary>
		private EventHandler ShowButtonClick;
        private Hashtable filters = new Hashtable();
		private CCFilterControl filter1 = null;
		/// <summary>
		/// Created on the first selection change; alternating with filter1 lets the new report's
		/// filter be shown while the previous one is hidden.
		/// </summary>
		private CCFilterControl filter2 = null;
		
		/// <summary>
		/// When true, ShowControls keeps the view's current data instead of clearing it;
		/// RefreshData sets it when the previous selection is found again.
		/// </summary>
		private bool bReport = false;
		/// <summary>
		/// Non-null while a query runs; ExecAndShowAsync refuses to start a second run and the
		/// thread's finally block clears it.
		/// </summary>
		private Thread m_QueryThread = null;
        private PictureBox pbDescription;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer m_AutoRefreshTimer = new System.Timers.Timer();
		/// <summary>
		/// Holds the view and the report captured when a run starts; RefreshCurrentView uses them
		/// and then resets both to null.
		/// </summary>
		private ILanvariaCallCenterViewCtrl saveictrl = null;
		private CCubeReport savereport = null;
		/// <summary>
		/// Set while SetCubeReport or an outside caller changes the selection; it makes ExecAndShow
		/// do nothing and stops RefreshData from restoring the selection.
		/// </summary>
		private bool bFromGrid = false;
        private string m_LangPref = "cli.modules.cc.stat.";

		public CCStatisticsDiagrams()
		{		
			// Must run before the colour and filter setup below, because those lines use controls
			// created here.
			InitializeComponent();			
			SetLanguage();

            string strRightBtnText = Lang.Get("cli.buttons.export", "Экспорт");
            // Tag 1 is the value buttonBar_OnButtonPressed checks for export, and F10 is the
            // button's shortcut.
            buttonBar.RightButtons.Add(new ButtonProperty(strRightBtnText, "F10", Keys.F10, 1));

			int colorGroup = (int)CallCenterStatistics.ColorGroup;	
			
			cbxDiagram.MainColor = ClientColors.c_MainColor[colorGroup];
			panel1.BackColor     = ClientColors.c_FilterPanel[colorGroup];			
			btnShowFilter.ButtonColor = ClientColors.c_MainColor[colorGroup];

			filter1.ReportFilter = null;

            // Collapses the top panel to show only the selector panel (24 px margin plus panel1),
            // because the filter starts hidden.
            pnlTop.Height = 24 + panel1.Height;
            
            // filter1 is active first; the first selection of a SQL report moves to filter2.
            m_ActiveFilter = filter1;			

            ShowButtonClick = new EventHandler(CCFilter_ShowButtonClick);			
			filter1.ShowButtonClick += ShowButtonClick;

            // The timer gets no interval here; QueryThreadMainFunc sets Interval before each
            // Start.
            m_AutoRefreshTimer = new System.Timers.Timer();
            m_AutoRefreshTimer.Elapsed += new ElapsedEventHandler(m_AutoRefreshTimer_Elapsed);			
		}

		#region Constructor / Destructor / InitializeComponent
		protected override void Dispose( bool disposing )
		{			
			if( disposing && components != null )
			{				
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CCStatisticsDiagrams));
            this.pnlTop = new System.Windows.Forms.Panel();
            this.filter1 = new galriTra.CallCenter.Statistics.CCFilterControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pbDescription = new System.Windows.Forms.PictureBox();
            this.cbxDiagram = new galriTra.Controls.lanvariaComboBox2();
            this.btnShowFilter = new galriTra.Controls.lanvariaUpDownButton();
            this.lblDiagram = new galriTra.Controls.lanvariaLabel();
            this.lblReportName = new galriTra.Controls.lanvariaLabel();
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.pnlGraph = new System.Windows.Forms.Panel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.pnlTop.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbxDiagram.Properties)).BeginInit();
            this.pnlGraph.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.filter1);
            this.pnlTop.Controls.Add(this.panel1);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(632, 160);
            this.pnlTop.TabIndex = 1;
            // 
            // filter1
            // 
            this.filter1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.filter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(235)))), ((int)(((byte)(220)))));
            this.filter1.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.filter1.Location = new System.Drawing.Point(16, 72);
            this.filter1.Name = "filter1";
            this.filter1.ReportFilter = null;
            this.filter1.Size = new System.Drawing.Size(600, 72);
            this.filter1.TabIndex = 1;
            this.filter1.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.panel1.Controls.Add(this.pbDescription);
            this.panel1.Controls.Add(this.cbxDiagram);
            this.panel1.Controls.Add(this.btnShowFilter);
            this.panel1.Controls.Add(this.lblDiagram);
            this.panel1.Controls.Add(this.lblReportName);
            this.panel1.Location = new System.Drawing.Point(16, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 56);
            this.panel1.TabIndex = 0;
            // 
            // pbDescription
            // 
            this.pbDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbDescription.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbDescription.Image = ((System.Drawing.Image)(resources.GetObject("pbDescription.Image")));
            this.pbDescription.Location = new System.Drawing.Point(489, 35);
            this.pbDescription.Name = "pbDescription";
            this.pbDescription.Size = new System.Drawing.Size(12, 12);
            this.pbDescription.TabIndex = 4;
            this.pbDescription.TabStop = false;
            this.pbDescription.Click += new System.EventHandler(this.pbDescription_Click);
            // 
            // cbxDiagram
            // 
            this.cbxDiagram.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxDiagram.EditValue = "";
            this.cbxDiagram.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
            this.cbxDiagram.Location = new System.Drawing.Point(8, 31);
            this.cbxDiagram.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDiagram.Name = "cbxDiagram";
            this.cbxDiagram.Properties.AllowFocused = false;
            this.cbxDiagram.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDiagram.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbxDiagram.Properties.Appearance.Options.UseBorderColor = true;
            this.cbxDiagram.Properties.Appearance.Options.UseFont = true;
            this.cbxDiagram.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbxDiagram.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDiagram.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbxDiagram.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbxDiagram.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.cbxDiagram.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbxDiagram.Properties.AutoHeight = false;
            this.cbxDiagram.Properties.DropDownRows = 20;
            this.cbxDiagram.Properties.ShowPopupShadow = false;
            this.cbxDiagram.Properties.Sorted = true;
            this.cbxDiagram.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbxDiagram.Size = new System.Drawing.Size(472, 19);
            this.cbxDiagram.TabIndex = 3;
            this.cbxDiagram.UseLeftDots = false;
            this.cbxDiagram.SelectedIndexChanged += new System.EventHandler(this.cbxDiagram_SelectedIndexChanged);
            // 
            // btnShowFilter
            // 
            this.btnShowFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowFilter.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
            this.btnShowFilter.ButtonType = galriTra.Controls.EUpDownButtonType.Down;
            this.btnShowFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowFilter.Location = new System.Drawing.Point(578, 6);
            this.btnShowFilter.Name = "btnShowFilter";
            this.btnShowFilter.Size = new System.Drawing.Size(16, 8);
            this.btnShowFilter.TabIndex = 1;
            this.btnShowFilter.TabStop = false;
            this.btnShowFilter.Click += new System.EventHandler(this.btnShowFilter_Click);
            // 
            // lblDiagram
            // 
            this.lblDiagram.AutoSize = true;
            this.lblDiagram.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblDiagram.Location = new System.Drawing.Point(8, 4);
            this.lblDiagram.Name = "lblDiagram";
            this.lblDiagram.Size = new System.Drawing.Size(81, 17);
            this.lblDiagram.TabIndex = 0;
            this.lblDiagram.Text = "#Диаграмма:";
            // 
            // lblReportName
            // 
            this.lblReportName.AutoSize = true;
            this.lblReportName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblReportName.Location = new System.Drawing.Point(8, 34);
            this.lblReportName.Name = "lblReportName";
            this.lblReportName.Size = new System.Drawing.Size(65, 16);
            this.lblReportName.TabIndex = 2;
            this.lblReportName.Text = "#Название:";
            this.lblReportName.Visible = false;
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.Yellow;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Location = new System.Drawing.Point(0, 421);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Size = new System.Drawing.Size(632, 59);
            this.buttonBar.TabIndex = 3;
            this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
            // 
            // pnlGraph
            // 
            this.pnlGraph.Controls.Add(this.pnlContainer);
            this.pnlGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGraph.Location = new System.Drawing.Point(0, 160);
            this.pnlGraph.Name = "pnlGraph";
            this.pnlGraph.Size = new System.Drawing.Size(632, 261);
            this.pnlGraph.TabIndex = 4;
            // 
            // pnlContainer
            // 
            this.pnlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlContainer.Location = new System.Drawing.Point(16, 0);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(600, 253);
            this.pnlContainer.TabIndex = 0;
            // 
            // CCStatisticsDiagrams
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlGraph);
            this.Controls.Add(this.buttonBar);
            this.Controls.Add(this.pnlTop);
            this.Name = "CCStatisticsDiagrams";
            this.Size = new System.Drawing.Size(632, 480);
            this.pnlTop.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbxDiagram.Properties)).EndInit();
            this.pnlGraph.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion

		#region RefreshData
		private void SetLanguage()
		{
			// Lang.Get returns the localized text for the key, or the Russian default given here.
			lblDiagram.Text = Lang.Get(m_LangPref + "label.diagram", "Диаграмма:");
		}	

        /// <summary>
        /// Reloads the report list from the server but carries over the filter values the user
        /// chose for reports that were already listed.
        /// </summary>
        private void RefreshData()
        {
            ArrayList reports = ClientStatic.CP.CallCenter_Report_GetAll();

            // запоминаем что было выделено
            string saveCurerntName = cbxDiagram.Text;

            // мы будем обновлять список отчетов, но не перезагружать фильтры
            // для этого сохраним текущие фильтры в массиве
            ArrayList backupfilters = new ArrayList();
            // Keeps the old report objects, because their filters hold the user's current filter
            // element values.
            foreach (CCubeReport r in cbxDiagram.Properties.Items)
            {
                backupfilters.Add(r);
            }

            cbxDiagram.Properties.Items.BeginUpdate();
            try
            {
                {
                    // The list is rebuilt from scratch, so the selection is reset and restored
                    // from the saved name below.
                    cbxDiagram.Properties.Items.Clear();
                    cbxDiagram.SelectedIndex = -1;
                    CCubeReport report = null;

                    foreach (CCubeReport r in reports)
                    {
                        r.Localize();
                        int index = cbxDiagram.Properties.Items.Add(r); // добавляем отчет в список отчетов
                        
                        // ArrayList.IndexOf uses Equals, so a newly loaded report finds its
                        // predecessor only when CCubeReport's equality matches the two.
                        int backupfilterindex = backupfilters.IndexOf(r);   // найдем старый фильтр для этого отчета
                        if (backupfilterindex >= 0)
                        {
                            // Only these two types carry CCubeReportSQL parameters with a Filter;
                            // other types keep no values.
                            if (r.Type == ECubeReportType.SQL || r.Type == ECubeReportType.StoredProc)
                            {
                                CCubeReportFilter backupfilter = ((backupfilters[backupfilterindex] as CCubeReport).Parameters as CCubeReportSQL).Filter;
                                CCubeReportFilter rFilter = ((r.Parameters as CCubeReportSQL).Filter);
                                // бектапим значения для списков
                                foreach (CCubeReportFilterItem f in rFilter.Items)
                                {
                                        // A filter item takes the value of the first old item with
                                        // the same Code and FilterType; items with no match keep
                                        // the values the server sent.
                                        foreach(CCubeReportFilterItem bf in backupfilter.Items)   
                                        {
                                            if (bf.Code == f.Code && bf.FilterType == f.FilterType)
                                            {
                                                f.FilterElement = bf.FilterElement;
                                                break;
                                            }
                                        }
                                }
                            }
                        }

                        // Finding the previously selected name again sets bReport, so the view
                        // that is already shown keeps its data when the selection is restored.
                        if (r.Name.Equals(saveCurerntName))
                        {
                            report = r;
                            bReport = true;
                        }
                    }
                    // When the caller came from the grid, the selection is left to that caller and
                    // the flag is consumed here.
                    if (!bFromGrid)
                        cbxDiagram.SelectedIndex = cbxDiagram.Properties.Items.IndexOf(report);
                    else
                        bFromGrid = false;
                    
                    cbxDiagram.Properties.Items.Sort();
                }
            }
            finally
            {
                // EndUpdate sits in finally, so the combo resumes updates even if a cast or
                // Localize throws.
                cbxDiagram.Properties.Items.EndUpdate();
            }




        }

		#endregion

		#region Keydown
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwards keys so the F10 shortcut on the button bar works when the main form has
			// focus.
			buttonBar.KeyDownFromMainForm(e);
		}
		#endregion

		#region IClientControl implementation
		public void ClientShow()
		{			
			RefreshData();
		}

		public void ClientHide()
		{			
            // Only the auto-refresh timer stops; a query already running finishes and still posts
            // its result.
            m_AutoRefreshTimer.Stop();
		}
		#endregion
		
		#region filter
		//in: btnFilter
		//out filterX, pnlTop
		private void btnShowFilter_Click(object sender, System.EventArgs e)
		{
            // The branch depends on the button's current state: Down expands the top panel by the
            // filter's height (e.g. 24 + 56 + 72 = 152 px) and shows the filter; otherwise the
            // filter is hidden and the panel collapses.
            if (btnShowFilter.ButtonType == EUpDownButtonType.Down)
            {
                pnlTop.Height = 24 + panel1.Height + m_ActiveFilter.Height;
                m_ActiveFilter.Show(); 
            }
            else
            {
                m_ActiveFilter.Hide();
                pnlTop.Height = 24 + panel1.Height;
            }
		}

		//in filterX
		//out ExecAndShow()
		private void CCFilter_ShowButtonClick(object sender, System.EventArgs e)
		{
            ExecAndShow();
		}
		#endregion

		#region ExecAndShow
		private void ExecAndShow()
		{			
			// Selections made through SetCubeReport must not start a query while they are being
			// applied.
			if (bFromGrid) return;

			ExecAndShowAsync();
		}
		
		private void ExecAndShowAsync()
		{
			// Only one query runs at a time; a second request, including one from the timer, gets
			// a warning and is dropped.
			if (m_QueryThread != null)
			{
                string message = "В данный момент производится расчет. Дождитесь окончания.";
                message = Lang.Get(m_LangPref + "notify.waitfinish", message);
				ClientStatic.Notify.ShowWarning(message);				
				return;
			}

			try 
			{
				// The view is captured before the thread starts, so the result goes to the view
				// that was active when the run was requested even if the user switches later.
				saveictrl = m_ActiveControl as ILanvariaCallCenterViewCtrl;
				m_QueryThread = new Thread(new ThreadStart(QueryThreadMainFunc));
				// A background thread does not keep the process alive on exit; its priority is the
				// lowest so the UI stays responsive.
				m_QueryThread.IsBackground = true;
				m_QueryThread.Priority = ThreadPriority.Lowest;
				m_QueryThread.Name = "CCQueryThread";
				m_QueryThread.Start();
			}
			catch(Exception e)
			{
				ClientStatic.Log(e);
                string message = "При расчете возникло исключение. Информация в лог-журнале";
                message = Lang.Get(m_LangPref + "notify.execerror", message);
				ClientStatic.Notify.ShowWarning(message);
			}
		}

		/// <summary>
		/// Runs on the worker thread. It executes the selected report, hands the DataTable to the
		/// captured view and re-arms auto-refresh.
		/// </summary>
		private void QueryThreadMainFunc()
		{			
			bool bSuccess = false;
			CCubeReport currentReport = null;
			try
			{
				currentReport = cbxDiagram.SelectedItem as CCubeReport;
				
				savereport = currentReport;

				// Start and finish popups appear only when TimerSec is outside 1..180; a report
				// refreshing every 60 s runs silently with a 60000 ms interval.
				if (currentReport.TimerSec <= 0 || currentReport.TimerSec > 180)
				{
                    string message = "Расчет запущен\n{0}";
                    message = Lang.Get(m_LangPref + "notify.execstarted", message);
                    message = string.Format(message, currentReport.Name);

					ClientStatic.Notify.ShowMild(message);
				}

				// The server call returns errors through the ref parameter instead of throwing; a
				// non-null error is rethrown so the shared catch logs it and warns the user.
				if (currentReport.Type == ECubeReportType.SQL)
				{
					DataTable resTable = null;
					Exception ex = null;
					ClientStatic.CP.CallCenter_ReportSQL_Exec(
						currentReport.Parameters as CCubeReportSQL,
						ref resTable,
						ref ex);
					if (ex == null)
					{
						if (saveictrl != null)
						{
							saveictrl.Report = currentReport;
							saveictrl.Table = resTable;
							// BeginInvoke queues the redraw on the UI thread and returns at once,
							// so the finally block may run before the view is refreshed.
							this.BeginInvoke(new MethodInvoker(RefreshCurrentView));
							bSuccess = true;
						}
                        else
                        {
                            string message = "Форма отчета неактивна. Отображение прервано.";
                            message = Lang.Get(m_LangPref + "notify.modulenotactive", message);

                            ClientStatic.Notify.ShowWarning(message);
                        }
					}
					else
						throw ex;
				}
				else if (currentReport.Type == ECubeReportType.StoredProc)
				{
					DataTable resTable = null;
					Exception ex = null;
					ClientStatic.CP.CallCenter_ReportStoredProc_Exec(
						currentReport.Parameters as CCubeReportSQL,
						ref resTable,
						ref ex);
					if (ex == null)
					{
						if (saveictrl != null)
						{
							saveictrl.Report = currentReport;
							saveictrl.Table = resTable;
							this.BeginInvoke(new MethodInvoker(RefreshCurrentView));
							bSuccess = true;
						}
						else
						{
                            string message = "Форма отчета неактивна. Отображение прервано.";
                            message = Lang.Get(m_LangPref + "notify.modulenotactive", message);

                            ClientStatic.Notify.ShowWarning(message);
						}
					}
					else
						throw ex;
				}

				// The timer restarts after each completed run, including when no view was active;
				// a thrown error skips this, so a failed run stops auto-refresh.
				if (currentReport.TimerSec > 0)
				{
                    m_AutoRefreshTimer.Interval = currentReport.TimerSec * 1000;
                    m_AutoRefreshTimer.Start();
				}
			}
			catch(Exception e)
			{
				// A ThreadAbortException is ignored without logging; every other error is logged
				// and shown as a warning.
				if (!(e is System.Threading.ThreadAbortException))
				{
					ClientStatic.Log(e);
                    string message = "При расчете возникло исключение. Информация в лог-журнале";
                    message = Lang.Get(m_LangPref + "notify.execerror", message);
                    ClientStatic.Notify.ShowWarning(message);
				}
			}
			finally
			{				
				// The completion popup uses the same 1..180 silent range as the start popup and
				// appears only after a successful hand-off to a view.
				if (bSuccess && (currentReport.TimerSec <= 0 || currentReport.TimerSec > 180))
				{
                    string message = "Отчет построен\n{0}";
                    message = Lang.Get(m_LangPref + "notify.execsuccess", message);
                    message = string.Format(message, currentReport.Name);
                    
                    ClientStatic.Notify.ShowInfo(message);					
				}
				// Clearing the busy flag here allows the next run, whether it comes from the timer
				// or from the show button.
				m_QueryThread = null;
				currentReport = null;
			}
		}
        #endregion

        #region AutoRefresh

        private void m_AutoRefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first makes each run produce at most one timer tick; QueryThreadMainFunc
            // starts the timer again when the run ends.
            m_AutoRefreshTimer.Stop();

            ExecAndShow();
        }

        #endregion

        #region PushControlsAndDiagramms
        /// <summary>
        /// Runs on the UI thread through BeginInvoke and displays the data the worker placed in the
        /// captured view.
        /// </summary>
        private void RefreshCurrentView()
        {
            try
            {
                // если за время расчета перешли на другую диаграмму,
                // выставляем рассчитанную в комбо
                if (saveictrl != m_ActiveControl && savereport != null)
                {
                    bool savebReport = bReport;
                    bReport = true;
                    cbxDiagram.SelectedItem = savereport;
                    bReport = savebReport;
                }
                if (saveictrl != null)
                    saveictrl.RefreshView();
                // Resetting both fields ends the hand-off; savereport also stops taking part in
                // the export log name.
                saveictrl = null;
                savereport = null;
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
                string message = "Произошла ошибка при отображении";
                message = Lang.Get(m_LangPref + "notify.viewerror", message);
                ClientStatic.Notify.ShowWarning(message);
            }
        }
        #endregion

        #region ShowControlsAndDiagramm_cbxDiagram
        private void ShowControls()
        {
            CCubeReport report = cbxDiagram.SelectedItem as CCubeReport;
            ShowControls(report);

        }

		/// <summary>
		/// Chooses the view by ViewType, creating it on first use. A ViewType with no case leaves
		/// m_ActiveControl null.
		/// </summary>
		private void ShowControls(CCubeReport report)
		{
			UserControl oldControl = m_ActiveControl;				
			m_ActiveControl = null;

            if (report != null)
            {
                switch (report.ViewType)
                {
                    case EReportViewType.Diagram:
                        {
                            if (diagram == null)
                            {
                                diagram = new CtrlDiagramm(CallCenterStatistics.ColorGroup);
                                (diagram.Ctrl as lanvariaCircleDiagramm).ColorBorder = Color.White;
                                diagram.Dock = DockStyle.Fill;
                                diagram.Parent = pnlContainer;
                            }
                            m_ActiveControl = diagram;
                            break;
                        }
                    case EReportViewType.DotsDiagram:

                        if (dots == null)
                        {
                            dots = new CtrlHistogramm(CallCenterStatistics.ColorGroup);
                            (dots.Ctrl as lanvariaHistogramm).ColorBorder = Color.White;
                            dots.Dock = DockStyle.Fill;
                            dots.Parent = pnlContainer;
                        }
                        dots.Type = EHistogrammType.Spots;
                        // ViewTag > 0 turns on JoinedScale; 0 or less turns it off.
                        dots.JoinedScale = (report.ViewTag > 0);
                        m_ActiveControl = dots;
                        break;

                    case EReportViewType.Histogramm:

                        if (histogram == null)
                        {
                            histogram = new CtrlHistogramm(CallCenterStatistics.ColorGroup);
                            (histogram.Ctrl as lanvariaHistogramm).ColorBorder = Color.White;
                            histogram.Dock = DockStyle.Fill;
                            histogram.Parent = pnlContainer;
                        }
                        histogram.Type = EHistogrammType.Bars;
                        histogram.JoinedScale = (report.ViewTag > 0);
                        m_ActiveControl = histogram;
                        break;

                    case EReportViewType.Graphic:

                        if (graphic == null)
                        {
                            graphic = new CtrlHistogramm(CallCenterStatistics.ColorGroup);
                            (graphic.Ctrl as lanvariaHistogramm).ColorBorder = Color.White;
                            graphic.Dock = DockStyle.Fill;
                            graphic.Parent = pnlContainer;
                        }
                        graphic.Type = EHistogrammType.Lines;
                        graphic.JoinedScale = (report.ViewTag > 0);
                        m_ActiveControl = graphic;
                        break;

                    // Both table view types share one CtrlTable instance.
                    case EReportViewType.ReportTable:
                    case EReportViewType.SumReportTable:

                        if (table == null)
                        {
                            table = new CtrlTable(CallCenterStatistics.ColorGroup);
                            table.Dock = DockStyle.Fill;
                            table.Parent = pnlContainer;
                        }
                        m_ActiveControl = table;
                        break;

                    case EReportViewType.Indicators:
                        if (indicator == null)
                        {
                            indicator = new CtrlIndicator(CallCenterStatistics.ColorGroup);
                            indicator.Dock = DockStyle.Fill;
                            indicator.Parent = pnlContainer;
                        }
                        m_ActiveControl = indicator;
                        break;

                    case EReportViewType.Plane:

                        if (plane == null)
                        {
                            plane = new CtrlPlane(CallCenterStatistics.ColorGroup);
                            plane.MaxColor = ClientColors.c_MainColor[(int)CallCenterStatistics.ColorGroup];
                            plane.Dock = DockStyle.Fill;
                            plane.Parent = pnlContainer;
                        }

                        m_ActiveControl = plane;

                        break;

                    case EReportViewType.VertHistogramm:

                        if (histogramV == null)
                        {
                            histogramV = new CtrlHistogrammV(CallCenterStatistics.ColorGroup);
                            histogramV.Dock = DockStyle.Fill;
                            histogramV.Parent = pnlContainer;
                        }
                        histogramV.JoinedScale = (report.ViewTag > 0);
                        m_ActiveControl = histogramV;
                        break;
                }

                // Unless bReport is set, the new view is emptied so it never shows the results of
                // a different report.
                if (!bReport && m_ActiveControl != null)
                {
                    ILanvariaCallCenterViewCtrl ctrl = m_ActiveControl as ILanvariaCallCenterViewCtrl;
                    if (ctrl != null)
                    {
                        ctrl.Report = null;
                        ctrl.Table = null;
                        ctrl.RefreshView();
                    }
                }

                // The new view is shown before the old one is hidden; when the view type is
                // unchanged the same control is just shown again.
                if (oldControl != m_ActiveControl)
                {
                    if (m_ActiveControl != null)
                    {									
                        m_ActiveControl.Show();

                        // если отчет пустой, при выборе выполняем его
                        if (m_ActiveFilter.ReportFilter.Items.Count == 0)
                            ExecAndShow();
                    }
                    if (oldControl != null)
                    {
                        oldControl.Hide();
                    }
                }
                else
                {
                    if (m_ActiveControl != null)
                    {
                        m_ActiveControl.Show();

                        // если отчет пустой, при выборе выполняем его
                        if (m_ActiveFilter.ReportFilter.Items.Count == 0)
                            ExecAndShow();
                    }
                }
            }
		}
		#endregion 
		
		#region cbxDiagram_SelectedIndexChanged
		/// <summary>
		/// Exposes the selected report by Id; it returns Guid.Empty when nothing is selected.
		/// </summary>
		public Guid SelectedDiagram
		{
			get
			{
				CCubeReport report = cbxDiagram.SelectedItem as CCubeReport;
				if (report != null)
					return report.Id;
				else
					return Guid.Empty;
			}
			set
			{
				// The search runs from the end of the list and selects the first report whose Id
				// matches; an unknown Id leaves the selection as it was.
				for(int i = cbxDiagram.Properties.Items.Count - 1; i >= 0; i--)
				{
					CCubeReport r = cbxDiagram.Properties.Items[i] as CCubeReport;
					if (r != null && r.Id == value)
					{
						cbxDiagram.SelectedItem = r;
						return;						
					}
				}
				
			}
		}

		//I: cbxDiagram.SelectedIndex
		//O: filter1 или filter2 (видимый) и его значения, filter* (стыдится), pnlTop
		private void cbxDiagram_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Any selection change cancels auto-refresh for the previous report.
			m_AutoRefreshTimer.Stop();
			if (cbxDiagram.SelectedIndex > -1)
			{
				CCubeReport report = cbxDiagram.SelectedItem as CCubeReport;
				if (report.Type == ECubeReportType.SQL || report.Type == ECubeReportType.StoredProc )
				{
					CCFilterControl saveFilter = m_ActiveFilter;
					
					// The two filters take turns, so the newly selected report gets a filter
					// control other than the one being hidden.
					if (m_ActiveFilter == filter1)
					{
						if (filter2 == null)
						{
							filter2 = new CCFilterControl();
							filter2.ShowButtonClick += ShowButtonClick;
							// filter2 sits under panel1 with 16 px margins on each side and starts
							// 40 px high.
							filter2.SetBounds(16, panel1.Bottom, pnlTop.Width - 32 , 40);							
							filter2.Anchor |= AnchorStyles.Right;
							filter2.Parent = pnlTop;
						}
						m_ActiveFilter = filter2;
					}
					else						
						m_ActiveFilter = filter1;					

					if (m_ActiveFilter != saveFilter)
					{						
						// The filter control is bound to the report's own filter object, so the
						// values the user edits are stored in the report and RefreshData can carry
						// them over.
						m_ActiveFilter.ReportFilter = (report.Parameters as CCubeReportSQL).Filter;
						m_ActiveFilter.Show();
						saveFilter.Hide();
						btnShowFilter.ButtonType = EUpDownButtonType.Down;
                        pnlTop.Height = 24 + panel1.Height + m_ActiveFilter.Height;
						ShowControls();

						// Cleared after ShowControls, so later selections clear their views again.
						bReport = false;
					}
					return;
				}
			}

            // Reached for non-SQL reports or an empty selection: the filter and the view are
            // hidden, unless a grid-driven selection is being applied.
            if (!bFromGrid)
            {
                m_ActiveFilter.Hide();
                pnlTop.Height = 24 + panel1.Height;

                if (m_ActiveControl != null)
                {
                    m_ActiveControl.Hide();
                    m_ActiveControl = null;
                }
            }
		}
		#endregion
		
		#region buttonBar_OnButtonPressed
		private void buttonBar_OnButtonPressed(Object Tag)
		{
			// Tag 1 is the export button added in the constructor.
			if (Tag.Equals(1))	// Экспорт           
			{				
				ILanvariaCallCenterViewCtrl ctrl = m_ActiveControl as ILanvariaCallCenterViewCtrl;
				// Export is offered only when the active view holds a table with at least one row.
				if (ctrl != null && ctrl.Table != null && ctrl.Table.Rows.Count > 0)
				{
					SaveFileDialog dlg = new SaveFileDialog();					
                    dlg.Title = Lang.Get(m_LangPref + "sfdexportheader", "Сохранить как");

					string type;
                    type = Lang.Get("cli.inside.textfiles", "Текстовый файл");
					string ext = ".txt";
					// Chart and indicator views export as .jpg, table and plane views as .csv, and
					// any other view as .txt.
					if (m_ActiveControl is CtrlDiagramm || m_ActiveControl is CtrlHistogramm || m_ActiveControl is CtrlIndicator || m_ActiveControl is CtrlHistogrammV)
					{
						type = "JPEG";
						ext = ".jpg";						
					}
					if (m_ActiveControl is CtrlTable || m_ActiveControl is CtrlPlane)
					{
                        type = Lang.Get("cli.inside.exportfile", "Файлы экспорта данных");
						ext = ".csv";						
					}
					dlg.Filter = type + " (*" + ext + ")|*" + ext;
					dlg.FilterIndex = 1;
					dlg.RestoreDirectory = false;
					dlg.CheckFileExists = false;
					dlg.CheckPathExists = true;
					// DefaultExt takes the three letters after the dot, e.g. "csv".
					dlg.DefaultExt = ext.Substring(1, 3);

					if (dlg.ShowDialog() == DialogResult.OK)
					{
						// Each view writes its own format to the chosen path.
						ctrl.Export(dlg.FileName);

						try
						{                            
                            // The logged name prefers the report of a run not yet displayed, then
                            // the selected report, then "undefined".
                            string reportName = savereport != null ? savereport.Name : (cbxDiagram.SelectedItem is CCubeReport ? (cbxDiagram.SelectedItem as CCubeReport).Name : "undefined");
                            ClientStatic.CP.Log_Write("common", $"Stat exported in CallCenter:report by user: \"{ClientStatic.User.Name}\" (login={ClientStatic.User.Login}, id={ClientStatic.User.ID}), report_name: {reportName}");
						}
						catch(Exception ex)
						{				
							// A failure to write the server log entry is only logged locally; the
							// exported file stays as it is.
							ClientStatic.Log(ex);
						};
					}
				}
			}
		}
		#endregion       

        /// <summary>
        /// Selects a report from outside, such as a grid. Reports other than SQL or
        /// stored-procedure ones, and reports not in the list, are ignored.
        /// </summary>
        public void SetCubeReport(CCubeReport report)
        {
            if (report.Type == ECubeReportType.SQL || report.Type == ECubeReportType.StoredProc)
            {
                int i = cbxDiagram.Properties.Items.IndexOf(report);
                if (i >= 0)
                {
                    bFromGrid = true;
                    // Going through -1 raises the change event even when the report is already
                    // selected; bFromGrid stops that change from starting a query.
                    cbxDiagram.SelectedIndex = -1;
                    cbxDiagram.SelectedIndex = i;
                    bFromGrid = false;

                    // Reached after bFromGrid is false again; for reports with no filter items the
                    // run ShowControls tried during the selection was blocked by that flag.
                    if (m_ActiveFilter.ReportFilter.Items.Count == 0 && m_ActiveFilter != null)
                    {
                        m_ActiveFilter.ApplyFilter();
                    }                    
                }

            }
        }

        /// <summary>
        /// Shows the selected report's description as a notification record made with a new Guid,
        /// the current user and the current time.
        /// </summary>
        private void pbDescription_Click(object sender, EventArgs e)
        {
            CCubeReport report = cbxDiagram.SelectedItem as CCubeReport;
            if (report == null)
                return;
            
            // Показываем окно уведомлений
            {
                string sender_module = Lang.Get(m_LangPref + "notify.sendermodulename", "Отчеты");

                lanvaria.Objects.CNotifyLogRecord record = new CNotifyLogRecord(Guid.NewGuid(), ClientStatic.User.ID, DateTime.Now,
                    lanvaria.Objects.ENotifyLogType.Common, sender_module, report.Description, false, false, false);
                
                ClientStatic.Notify.Show(record);
            }
        }

        /// <summary>
        /// Write-only switch for callers that change the selection from a grid; RefreshData clears
        /// it after skipping the selection restore.
        /// </summary>
        public bool FromGrid
        {
            set
            {
                bFromGrid = value;
            }
        }
	}
}
