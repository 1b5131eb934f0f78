/*
 * A user control that shows scheduled tasks either as a timeline (Schedul) or as a grid
 * (gridSchedule), and filters them by title, priority, director and executor. ClientShow calls
 * Reload, which fetches users and tasks through ClientStatic.CP, rebuilds the three check lists
 * and the DirHash/ExeHash maps, then calls btnFind_Click so the default filter applies at once.
 * btnFind_Click sets Visible on every task in Schedul.TaskList. filter then copies the visible
 * tasks into DataSRC for the grid and records their TaskList positions in AbsCoor, so a grid row
 * can be mapped back to the timeline's index. The second tab replaces the filter and view panels
 * with a task-creation control; a task it returns is saved and added to the same TaskList.
 */
namespace galriTra.Office.Scheduler
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using lanvaria.Objects;
	using lanvaria.Service;
	using galriTra.Controls;

	/// <summary>
	/// IClientControl supplies the show/hide hooks; IClientKeyDown receives key presses forwarded
	/// from the main form, which this control ignores.
	/// </summary>
	public class TaskSchedulerControl : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		private lanvariaTabPanel TabPanel;
		private lanvariaButton btnCancel;
		private lanvariaDateInterval DateInterval;
		private lanvariaTaskEditForm TaskEditForm;
		private lanvariaCreateTaskControl TaskCreateControl;
		private System.Windows.Forms.Panel pnlMain;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlTopFilter;
		private lanvariaUpDownButton btnShowHide;
		private lanvariaLabel lblFilter;
		private System.Windows.Forms.Panel pnlShowHide;
		private lanvariaButton btnFind;
		private System.Windows.Forms.Panel pnlRight;
		private lanvariaComboCheckSet ExecuterBox;
		private lanvariaComboCheckSet DirectorBox;
		private lanvariaLabel pnlVert2;
		private lanvariaLabel lblFilter4;
		private lanvariaLabel lblFilter3;
		private System.Windows.Forms.Panel pnlLeft;
		private lanvariaComboCheckSet PriorityBox;
		private lanvariaTextEdit2 TitleEdit;
		private lanvariaLabel pnlVert1;
		private lanvariaLabel lblFilter2;
		private lanvariaLabel lblFilter1;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.Panel pnlContainer;
		/// <summary>
		/// Its TaskList is the single store of tasks; the grid never holds tasks of its own, only
		/// the subset that filter builds from this list.
		/// </summary>
		private lanvariaScheduler Schedul;
		private lanvariaLabel lblMove;
		private lanvariaLabel lblTable;
		private lanvariaLabel lblGraph;
		private lanvariaGridUI gridSchedule;
		private OGrid2.CDataColumn ColPriority;
		private OGrid2.CDataColumn ColTitle;
		private OGrid2.CDataColumn ColDirector;
		private OGrid2.CDataColumn ColExecuter;
		private OGrid2.CDataColumn ColStart;
		private OGrid2.CDataColumn ColStop;
		private OGrid2.CDataColumn ColRemain;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used as an index into the ClientColors arrays, so every colour lookup below depends on
		/// this value being a valid array position.
		/// </summary>
		private galriTra.Controls.EColorGroup m_ColorGroup = EColorGroup.Green;
		/// <summary>
		/// Parallel to DataSRC: AbsCoor[k] is the TaskList index of the k-th task in DataSRC,
		/// rebuilt by every call to filter.
		/// </summary>
		private ArrayList AbsCoor = new ArrayList();
		/// <summary>
		/// Prefix for localisation keys; for example, m_LangPref + "tab.tasklist" becomes
		/// "cli.modules.office.scheduler.tab.tasklist", and the second argument of Lang.Get is the
		/// text used when the key is absent.
		/// </summary>
		private string m_LangPref = "cli.modules.office.scheduler.";
		

		public TaskSchedulerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Must run before SetLanguage, which assigns captions to ColTitle and the other
			// columns; those fields are null until this call creates them.
			InitializeGridControl();

			SetLanguage();

			string phrase = "";

			pnlFilter.BackColor = Color.White;

			pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			btnShowHide.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			btnShowHide.ButtonColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			pnlVert1.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			pnlVert2.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			lblFilter1.ForeColor =
			lblFilter2.ForeColor =
			lblFilter3.ForeColor =
			lblFilter4.ForeColor = Color.Gray;

			

			TabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			btnFind.UseColorGroup = true;
			btnFind.ColorGroup = this.m_ColorGroup;
			
			TitleEdit.UseColorGroup = true;
			TitleEdit.ColorGroup = this.m_ColorGroup;
			ExecuterBox.ColorGroup = this.m_ColorGroup;
			DirectorBox.ColorGroup = this.m_ColorGroup;
			PriorityBox.ColorGroup = this.m_ColorGroup;


			lblGraph.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			lblGraph.ForeColor = Color.White;
			lblTable.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			lblTable.ForeColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			// DateInterval is built here rather than in InitializeComponent, placed on pnlBottom
			// at (16, 16), and attached to Schedul further down.
			DateInterval = new lanvariaDateInterval();
			DateInterval.Left = 16;
			DateInterval.Top = 16;
			DateInterval.Parent = pnlBottom;
			
			// These three colours are taken from the Green group directly rather than from
			// m_ColorGroup.
			DateInterval.ColorDisabled = ClientColors.c_ButtonBackColor[(int)EColorGroup.Green];
			DateInterval.ForeColor = ClientColors.c_MainColor[(int)EColorGroup.Green];
			Schedul.BorderColor = ClientColors.c_MainColor[(int)EColorGroup.Green];
			Schedul.TaskClick += new lanvariaScheduler.TaskClickHandler(Schedul_TaskClick);
			Schedul.MouseDown +=new MouseEventHandler(Schedul_MouseDown);
			
			
			// Moves TimeStart back to the Monday of the current week: (DayOfWeek + 6) % 7 gives 2
			// for Wednesday (3) and 6 for Sunday (0). HourScale is then set to 168, that is 24 *
			// 7.
			Schedul.TimeStart = DateTime.Now.Date.AddDays(- (((int)DateTime.Now.DayOfWeek + 6) % 7));
			Schedul.HourScale = 24 * 7;
			DateInterval.Width = 200;
			DateInterval.Show();

			Schedul.DateInterval = DateInterval;

			// Tabs are added in this order, so index 0 is the task list and index 1 is the
			// new-task page, matching the cases in TabPanel_TabChange.
			phrase = lanvaria.Objects.Lang.Get(m_LangPref + "tab.tasklist", "Список задач");
			TabPanel.AddTab(phrase);
			phrase = lanvaria.Objects.Lang.Get(m_LangPref + "tab.newtask", "Новая задача");
			TabPanel.AddTab(phrase);

			// Matches the graph-mode styling that lanvariaLabel1_Click applies: the active label
			// is plain and the inactive one underlined.
			lblGraph.Font = CGraphic.GetFont(11);
			lblTable.Font = CGraphic.GetFont(11, FontStyle.Underline);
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
			this.TabPanel = new galriTra.Controls.lanvariaTabPanel();
			this.btnCancel = new galriTra.Controls.lanvariaButton();
			this.pnlMain = new System.Windows.Forms.Panel();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.lblMove = new galriTra.Controls.lanvariaLabel();
			this.lblTable = new galriTra.Controls.lanvariaLabel();
			this.lblGraph = new galriTra.Controls.lanvariaLabel();
			this.pnlContainer = new System.Windows.Forms.Panel();
			this.gridSchedule = new galriTra.Controls.lanvariaGridUI();
            this.Schedul = new galriTra.Controls.lanvariaScheduler();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlTopFilter = new System.Windows.Forms.Panel();
			this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.pnlShowHide = new System.Windows.Forms.Panel();
			this.btnFind = new galriTra.Controls.lanvariaButton();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.ExecuterBox = new galriTra.Controls.lanvariaComboCheckSet();
			this.DirectorBox = new galriTra.Controls.lanvariaComboCheckSet();
			this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter4 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.PriorityBox = new galriTra.Controls.lanvariaComboCheckSet();
			this.TitleEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.pnlMain.SuspendLayout();
			this.pnlBottom.SuspendLayout();
			this.pnlContainer.SuspendLayout();
			this.pnlFilter.SuspendLayout();
			this.pnlTopFilter.SuspendLayout();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			this.SuspendLayout();
			// 
			// TabPanel
			// 
			this.TabPanel.ActiveTabIndex = -1;
			this.TabPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TabPanel.Caption = "#Планировщик задач";
			this.TabPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TabPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.TabPanel.Location = new System.Drawing.Point(0, 0);
			this.TabPanel.Name = "TabPanel";
			this.TabPanel.Size = new System.Drawing.Size(640, 84);
			this.TabPanel.TabIndex = 0;
			this.TabPanel.TabChange += new System.EventHandler(this.TabPanel_TabChange);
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
			this.btnCancel.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnCancel.Image = null;
			this.btnCancel.Location = new System.Drawing.Point(680, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ShowFocusRect = true;
			this.btnCancel.Size = new System.Drawing.Size(110, 24);
			this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnCancel.TabIndex = 24;
			this.btnCancel.Text = "#Отменить";
			this.btnCancel.UseColorGroup = false;
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.pnlBottom,
																				  this.pnlFilter});
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 84);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(640, 388);
			this.pnlMain.TabIndex = 7;
			// 
			// pnlBottom
			// 
			this.pnlBottom.BackColor = System.Drawing.Color.White;
			this.pnlBottom.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lblMove,
																					this.lblTable,
																					this.lblGraph,
																					this.pnlContainer});
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottom.Location = new System.Drawing.Point(0, 99);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(640, 289);
			this.pnlBottom.TabIndex = 9;
			// 
			// lblMove
			// 
			this.lblMove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblMove.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.lblMove.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblMove.ForeColor = System.Drawing.Color.Gray;
			this.lblMove.Location = new System.Drawing.Point(232, 16);
			this.lblMove.Name = "lblMove";
			this.lblMove.Size = new System.Drawing.Size(120, 23);
			this.lblMove.TabIndex = 4;
			this.lblMove.Text = "#Переход";
			this.lblMove.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblMove.Visible = false;
			this.lblMove.Click += new System.EventHandler(this.lanvariaLabel3_Click);
			// 
			// lblTable
			// 
			this.lblTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTable.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.lblTable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblTable.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.lblTable.Location = new System.Drawing.Point(504, 16);
			this.lblTable.Name = "lblTable";
			this.lblTable.Size = new System.Drawing.Size(120, 23);
			this.lblTable.TabIndex = 3;
			this.lblTable.Text = "#Таблицей";
			this.lblTable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblTable.Click += new System.EventHandler(this.lanvariaLabel2_Click);
			// 
			// lblGraph
			// 
			this.lblGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblGraph.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.lblGraph.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.lblGraph.ForeColor = System.Drawing.Color.White;
			this.lblGraph.Location = new System.Drawing.Point(376, 16);
			this.lblGraph.Name = "lblGraph";
			this.lblGraph.Size = new System.Drawing.Size(120, 23);
			this.lblGraph.TabIndex = 2;
			this.lblGraph.Text = "#Графически";
			this.lblGraph.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblGraph.Click += new System.EventHandler(this.lanvariaLabel1_Click);
			// 
			// pnlContainer
			// 
			this.pnlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlContainer.BackColor = System.Drawing.Color.White;
			this.pnlContainer.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.gridSchedule,
																					   this.Schedul});

            this.pnlContainer.Location = new System.Drawing.Point(16, 50);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(608, 219);
            this.pnlContainer.TabIndex = 0;
			// 
			// Schedul
			// 
			this.Schedul.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.Schedul.ColorCurrent = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(230)));
			this.Schedul.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Schedul.Location = new System.Drawing.Point(0, 0);
			this.Schedul.Name = "Schedul";
			this.Schedul.Size = new System.Drawing.Size(608, 219);
			this.Schedul.TabIndex = 1;
			this.Schedul.TimeStart = new System.DateTime(2008, 10, 6, 14, 40, 7, 878);
			this.Schedul.TimeStop = new System.DateTime(2008, 10, 13, 14, 40, 7, 878);
            // 
            // gridSchedule
            // 
            this.gridSchedule.BackColor = System.Drawing.Color.White;
            this.gridSchedule.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridSchedule.BorderWidth = 1;
            this.gridSchedule.ColorGroup = EColorGroup.Green;
            this.gridSchedule.Columns = new OGrid2.CDataColumn[0];
            this.gridSchedule.DataSource = null;
            this.gridSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSchedule.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridSchedule.HeaderHeight = 22;
            this.gridSchedule.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.gridSchedule.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.gridSchedule.LoadColumnWidthFromRegistry = true;
            this.gridSchedule.Location = new System.Drawing.Point(0, 0);
            this.gridSchedule.Name = "gridSchedule";
            this.gridSchedule.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.gridSchedule.Size = new System.Drawing.Size(608, 219);
            this.gridSchedule.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.gridSchedule.TabIndex = 16;
            this.gridSchedule.Text = "oGrid1";
            this.gridSchedule.Visible=false;
			// 
			// pnlFilter
			// 
			this.pnlFilter.BackColor = System.Drawing.Color.White;
			this.pnlFilter.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.pnlTopFilter,
																					this.pnlShowHide});
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(640, 99);
			this.pnlFilter.TabIndex = 8;
			// 
			// pnlTopFilter
			// 
			this.pnlTopFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlTopFilter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.pnlTopFilter.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.btnShowHide,
																					   this.lblFilter});
			this.pnlTopFilter.Location = new System.Drawing.Point(16, 16);
			this.pnlTopFilter.Name = "pnlTopFilter";
			this.pnlTopFilter.Size = new System.Drawing.Size(608, 24);
			this.pnlTopFilter.TabIndex = 26;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Up;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnShowHide.Location = new System.Drawing.Point(586, 6);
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
			this.lblFilter.Size = new System.Drawing.Size(58, 17);
			this.lblFilter.TabIndex = 0;
			this.lblFilter.Text = "#Фильтр:";
			// 
			// pnlShowHide
			// 
			this.pnlShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlShowHide.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.pnlShowHide.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.btnFind,
																					  this.pnlRight,
																					  this.pnlLeft});
			this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
			this.pnlShowHide.Name = "pnlShowHide";
			this.pnlShowHide.Size = new System.Drawing.Size(608, 59);
			this.pnlShowHide.TabIndex = 25;
			this.pnlShowHide.Resize += new System.EventHandler(this.pnlShowHide_Resize);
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
			this.btnFind.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.btnFind.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnFind.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnFind.Image = null;
			this.btnFind.Location = new System.Drawing.Point(488, 27);
			this.btnFind.Name = "btnFind";
			this.btnFind.ShowFocusRect = true;
			this.btnFind.Size = new System.Drawing.Size(110, 24);
			this.btnFind.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnFind.TabIndex = 23;
			this.btnFind.Text = "#Показать";
			this.btnFind.UseColorGroup = false;
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.ExecuterBox,
																				   this.DirectorBox,
																				   this.pnlVert2,
																				   this.lblFilter4,
																				   this.lblFilter3});
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlRight.Location = new System.Drawing.Point(232, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(232, 59);
			this.pnlRight.TabIndex = 22;
			// 
			// ExecuterBox
			// 
			this.ExecuterBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ExecuterBox.AutoHeight = true;
			this.ExecuterBox.AutoHeightMinS2 = false;
			this.ExecuterBox.AutoSize = false;
			this.ExecuterBox.AutoWidth = true;
			this.ExecuterBox.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.ExecuterBox.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.ExecuterBox.EditValue = "#1 элемент";
			this.ExecuterBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ExecuterBox.ForeColor = System.Drawing.Color.Black;
			this.ExecuterBox.Location = new System.Drawing.Point(104, 32);
			this.ExecuterBox.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.ExecuterBox.Name = "ExecuterBox";
			this.ExecuterBox.PopupWindowHeight = 150;
			this.ExecuterBox.ReadOnly = true;
			this.ExecuterBox.SelectionLength = 0;
			this.ExecuterBox.SelectionStart = 0;
			this.ExecuterBox.ShouldUpdateText = true;
			this.ExecuterBox.Size = new System.Drawing.Size(120, 19);
			this.ExecuterBox.TabIndex = 44;
			this.ExecuterBox.Text = "#1 элемент";
			this.ExecuterBox.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.ExecuterBox.ViewOnly = true;
			this.ExecuterBox.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.ExecuterBox_QueryDisplayText);
			this.ExecuterBox.OnNodeChecked += new DoOnNodeCheckedTreeSimple(this.ExecuterBox_OnNodeChecked);
			// 
			// DirectorBox
			// 
			this.DirectorBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.DirectorBox.AutoHeight = true;
			this.DirectorBox.AutoHeightMinS2 = false;
			this.DirectorBox.AutoSize = false;
			this.DirectorBox.AutoWidth = true;
			this.DirectorBox.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.DirectorBox.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.DirectorBox.EditValue = "#Все";
			this.DirectorBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.DirectorBox.ForeColor = System.Drawing.Color.Black;
			this.DirectorBox.Location = new System.Drawing.Point(104, 8);
			this.DirectorBox.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.DirectorBox.Name = "DirectorBox";
			this.DirectorBox.PopupWindowHeight = 150;
			this.DirectorBox.ReadOnly = true;
			this.DirectorBox.SelectionLength = 0;
			this.DirectorBox.SelectionStart = 0;
			this.DirectorBox.ShouldUpdateText = true;
			this.DirectorBox.Size = new System.Drawing.Size(120, 19);
			this.DirectorBox.TabIndex = 43;
			this.DirectorBox.Text = "#Все";
			this.DirectorBox.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.DirectorBox.ViewOnly = true;
			this.DirectorBox.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.DirectorBox_QueryDisplayText);
			this.DirectorBox.OnNodeChecked += new DoOnNodeCheckedTreeSimple(this.DirectorBox_OnNodeChecked);
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert2.Location = new System.Drawing.Point(230, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 47);
			this.pnlVert2.TabIndex = 40;
			// 
			// lblFilter4
			// 
			this.lblFilter4.AutoSize = true;
			this.lblFilter4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter4.Location = new System.Drawing.Point(8, 35);
			this.lblFilter4.Name = "lblFilter4";
			this.lblFilter4.Size = new System.Drawing.Size(83, 16);
			this.lblFilter4.TabIndex = 30;
			this.lblFilter4.Text = "#Исполнитель:";
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter3.Location = new System.Drawing.Point(8, 11);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(85, 16);
			this.lblFilter3.TabIndex = 29;
			this.lblFilter3.Text = "#Постановщик:";
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.PriorityBox,
																				  this.TitleEdit,
																				  this.pnlVert1,
																				  this.lblFilter2,
																				  this.lblFilter1});
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(232, 59);
			this.pnlLeft.TabIndex = 21;
			// 
			// PriorityBox
			// 
			this.PriorityBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PriorityBox.AutoHeight = true;
			this.PriorityBox.AutoHeightMinS2 = false;
			this.PriorityBox.AutoSize = false;
			this.PriorityBox.AutoWidth = true;
			this.PriorityBox.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.PriorityBox.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.PriorityBox.EditValue = "#Любой";
			this.PriorityBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.PriorityBox.ForeColor = System.Drawing.Color.Black;
			this.PriorityBox.Location = new System.Drawing.Point(104, 32);
			this.PriorityBox.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.PriorityBox.Name = "PriorityBox";
			this.PriorityBox.PopupWindowHeight = 150;
			this.PriorityBox.ReadOnly = true;
			this.PriorityBox.SelectionLength = 0;
			this.PriorityBox.SelectionStart = 0;
			this.PriorityBox.ShouldUpdateText = true;
			this.PriorityBox.Size = new System.Drawing.Size(120, 19);
			this.PriorityBox.TabIndex = 44;
			this.PriorityBox.Text = "#Любой";
			this.PriorityBox.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.PriorityBox.ViewOnly = true;
			this.PriorityBox.QueryDisplayText += new galriTra.Controls.QueryDisplayTextEventHandler(this.PriorityBox_QueryDisplayText);
			// 
			// TitleEdit
			// 
			this.TitleEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.TitleEdit.AutoSize = false;
			this.TitleEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.TitleEdit.ColorGroup = galriTra.Controls.EColorGroup.Green;
			this.TitleEdit.EditValue = "";
			this.TitleEdit.ForeColor = System.Drawing.Color.Black;
			this.TitleEdit.Location = new System.Drawing.Point(104, 8);
			this.TitleEdit.MainColor = System.Drawing.Color.Empty;
			this.TitleEdit.Name = "TitleEdit";
			this.TitleEdit.SelectionLength = 0;
			this.TitleEdit.SelectionStart = 0;
			this.TitleEdit.Size = new System.Drawing.Size(120, 19);
			this.TitleEdit.TabIndex = 40;
			this.TitleEdit.UseColorGroup = false;
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert1.Location = new System.Drawing.Point(230, 6);
			this.pnlVert1.Name = "pnlVert1";
			this.pnlVert1.Size = new System.Drawing.Size(2, 47);
			this.pnlVert1.TabIndex = 36;
			// 
			// lblFilter2
			// 
			this.lblFilter2.AutoSize = true;
			this.lblFilter2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter2.Location = new System.Drawing.Point(8, 35);
			this.lblFilter2.Name = "lblFilter2";
			this.lblFilter2.Size = new System.Drawing.Size(70, 16);
			this.lblFilter2.TabIndex = 29;
			this.lblFilter2.Text = "#Приоритет:";
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(65, 16);
			this.lblFilter1.TabIndex = 28;
			this.lblFilter1.Text = "#Название:";
			// 
			// TaskSchedulerControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.pnlMain,
																		  this.TabPanel});
			this.Name = "TaskSchedulerControl";
			this.Size = new System.Drawing.Size(640, 472);
			this.pnlMain.ResumeLayout(false);
			this.pnlBottom.ResumeLayout(false);
			this.pnlContainer.ResumeLayout(false);
			this.pnlFilter.ResumeLayout(false);
			this.pnlTopFilter.ResumeLayout(false);
			this.pnlShowHide.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.pnlLeft.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The visible subset of Schedul.TaskList bound to the grid; gridSchedule_CustomDrawCell
		/// indexes into it by data-source row.
		/// </summary>
		private CScheduleTaskCollection DataSRC;
        
        /// <summary>
        /// Each column is bound by the field name in its second argument and gets its caption later
        /// from SetLanguage. ColRemain has no field, and gridSchedule_CustomDrawCell produces its
        /// text.
        /// </summary>
        private void InitializeGridControl()
        {
            ColPriority = new OGrid2.CDataColumn("", "Priority");
            ColPriority.Width = 30;
            ColTitle = new OGrid2.CDataColumn("", "Title");
            ColTitle.Width = 275;
            ColDirector = new OGrid2.CDataColumn("", "Director");
            ColDirector.Width = 110;
            ColExecuter = new OGrid2.CDataColumn("", "Executor");
            ColExecuter.Width = 110;
            ColStart = new OGrid2.CDataColumn("", "Start");
           
            ColStart.DisplayFormat.FormatString = "dd.MM.yy   HH:mm";
            ColStart.DisplayFormat.FormatType=EFormatType.DateTime;
            ColStart.Width = 110;
            ColStop = new OGrid2.CDataColumn("", "Stop");
            ColStop.DisplayFormat.FormatString="dd.MM.yy   HH:mm";
            ColStop.DisplayFormat.FormatType = EFormatType.DateTime;

            ColStop.Width = 110;
            ColRemain = new OGrid2.CDataColumn("", "");
            ColRemain.Width = 110;
            
            // Column order matters: gridSchedule_Resize sets widths by positions 0 to 6 in this
            // array.
            gridSchedule.Columns = new OGrid2.CDataColumn[] { ColPriority, ColTitle, ColDirector, ColExecuter, ColStart, ColStop, ColRemain };
            // Because the grid can reorder rows, every handler converts a row handle with
            // GetDataSourceRowIndex before indexing DataSRC.
            gridSchedule.SortColumn(ColStart, true);
            gridSchedule.Resize += new EventHandler(gridSchedule_Resize);
            gridSchedule.DoubleClick += new EventHandler(gridSchedule_DoubleClick);
            gridSchedule.MouseDown += new MouseEventHandler(gridSchedule_MouseDown);
            gridSchedule.CustomDrawCell += new OGrid2.CustomDrawHandler(gridSchedule_CustomDrawCell);
        }

		/// <summary>
		/// Replaces the placeholder texts set in InitializeComponent with localised texts, falling
		/// back to the second argument of each Lang.Get call.
		/// </summary>
		private void SetLanguage()
		{
			TabPanel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Планировщик задач");
			btnCancel.Text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отменить");
			lblMove.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.move", "Переход");
			lblTable.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.table", "Таблицей");
			lblGraph.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.graph", "Графически");
			ColTitle.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.task", "Задача (сценарий)");
			ColDirector.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.director", "Постановщик");
			ColExecuter.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.performer", "Исполнитель");
			ColStart.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.target", "Постановка");
			ColStop.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.date", "Срок сдачи");
			ColRemain.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.remain", "Осталось");
			lblFilter.Text = lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр:");
			btnFind.Text = lanvaria.Objects.Lang.Get("cli.buttons.show", "Показать");
			lblFilter4.Text = lanvaria.Objects.Lang.Get("cli.filter.performer", "Исполнитель:");
			lblFilter3.Text = lanvaria.Objects.Lang.Get("cli.filter.director", "Постановщик:");
			lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.priority", "Приоритет:");
			lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.name", "Название:");
			DirectorBox.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "all", "Все");
			PriorityBox.EditValue = lanvaria.Objects.Lang.Get(m_LangPref + "any", "Любой");
		}

		/// <summary>
		/// DirHash and ExeHash map a user Id to its checked state. Reload and the OnNodeChecked
		/// handlers write them, and btnFind_Click reads them.
		/// </summary>
		private GuidStringItemCollection usersgs = new GuidStringItemCollection();
		private Hashtable DirHash = new Hashtable();
		private Hashtable ExeHash = new Hashtable();

		/// <summary>
		/// Rebuilds every filter list to its defaults and refetches the task list, so the user's
		/// earlier filter choices are lost on each call.
		/// </summary>
		private void Reload()
		{
			try
			{
				Guid me_id = ClientStatic.User.ID;

				//Получаем пользователей данной группы
				usersgs = ClientStatic.CP.Admin_UserGroup_GetUsersDBInGS();
				usersgs.Sort();

				// The returned entries are cast to Guid and gathered into a set. The current user
				// is removed from the set because that user is added to the executor list
				// separately below.
				ArrayList users = ClientStatic.CP.Admin_UserGroup_GetUsersControlsDB(ClientStatic.User.ID, true);
				Hashtable hash = new Hashtable();
				for (int i = 0; i < users.Count; i++) hash[(Guid)users[i]] = true;
				hash.Remove(me_id);
					
				//Устанавливаем рабочее-нерабочее время
				ArrayList w_t = ServiceSettings.o_WorkTime.PeriodArray;
				int count = w_t.Count;
				int w_day = 0;
				for (int i = 0; i < count; i++)
				{
					int ds = (int)((TimePeriod)w_t[i]).WeekDay;
					w_day |= (1 << ds);
				}
				// 127 has all seven bits set, so the XOR keeps the days with no work period. For
				// example, periods on values 1 to 5 give w_day = 62, and 127 ^ 62 = 65, which is
				// bits 0 and 6.
				Schedul.WeekendDay = (lanvariaScheduler.DayOfWeekFlag)((1 + 2 + 4 + 8 + 16 + 32 + 64) ^ w_day);

				//Отмечаем исполнителей
				ExeHash.Clear();
				DirHash.Clear();
				
				PriorityBox.Items.Clear();

				TreeSimpleItemInfo item;
				// Item i - 1 holds priority i, which btnFind_Click relies on when it reads
				// Items[Priority - 1]. The bands 1–3, 4–6 and 7–9 match the (p - 1) / 3 grouping
				// in gridSchedule_CustomDrawCell.
				for(int i = 1; i < 10; i++)
				{
					item = new TreeSimpleItemInfo();
					item.Checked = true;
					item.Text = i.ToString();
					if (i < 4)
					{
						item.Text += " ("
						+ lanvaria.Objects.Lang.Get(m_LangPref + "sets.prioritytypes.low", "Низкий") + ")";
					}
					else if (i < 7)
					{
						item.Text += " ("
							+ lanvaria.Objects.Lang.Get(m_LangPref + "sets.prioritytypes.mid", "Средний") + ")";
					}
					else
					{
						item.Text += " ("
							+ lanvaria.Objects.Lang.Get(m_LangPref + "sets.prioritytypes.high", "Высокий") + ")";
					}
					PriorityBox.Items.Add(item);
				}
				// All nine items start checked, so PriorityReturn yields "1–9" and replaces it
				// with the "any" text.
				PriorityBox.Text = PriorityReturn();
				PriorityBox.RedrawFull();
				PriorityBox.Refresh();
				PriorityBox.PopupWindowHeight = 190;

				DirectorBox.Items.Clear();

				// Every user is offered as a director, and all start checked and marked true in
				// DirHash.
				for (int i = 0; i < usersgs.Count; i++)
				{
					item = new TreeSimpleItemInfo();
					item.Tag = usersgs[i];
					DirHash[usersgs[i].Id] = true;
					item.Checked = true;
					item.Text = usersgs[i].Name;
					DirectorBox.Items.Add(item);
				}
				DirectorBox.Text = DirectorReturn();
				DirectorBox.RedrawFull();
				DirectorBox.Refresh();
				DirectorBox.PopupWindowHeight = 250;

				ExecuterBox.Items.Clear();
				
				// Only the current user and the users in hash are offered as executors, and only
				// the current user starts checked. A task whose executor is not in ExeHash is
				// therefore hidden by btnFind_Click.
				for (int i = 0; i < usersgs.Count; i++)
				{
					if (hash.Contains(usersgs[i].Id) || usersgs[i].Id == me_id)
					{
						item = new TreeSimpleItemInfo();
						item.Tag = usersgs[i];
						if(usersgs[i].Id == me_id)
						{
							ExeHash[usersgs[i].Id] = true;
							item.Checked = true;
						}
						else
						{
							ExeHash[usersgs[i].Id] = false;
							item.Checked = false;
						}
						item.Text = usersgs[i].Name;
						ExecuterBox.Items.Add(item);
					}
				}
				ExecuterBox.Text = ExecuterReturn();
				ExecuterBox.RedrawFull();
				ExecuterBox.Refresh();
				ExecuterBox.PopupWindowHeight = 250;

                // The list is cleared before the new one is assigned, and the fresh list is then
                // filtered straight away by the call below.
                Schedul.TaskList.Clear();
				Schedul.TaskList = ClientStatic.CP.OfficeScheduler_GetTasksByUser();

               btnFind_Click(this, new EventArgs());
			}
			catch(Exception _ex)
			{
				// ошибка
				ClientStatic.Log(_ex.ToString());
			    ClientStatic.Notify.ShowError("");
			}
		}

        
		/// <summary>
		/// Fills the timeline with 50000 random tasks and saves each one through
		/// OfficeScheduler_TaskSave. Directors and executors are picked from usersgs, so Reload
		/// must have filled usersgs first.
		/// </summary>
		private void CreateTasks()
		{
			Schedul.BeginUpdate();
			Schedul.TaskList.Clear();
					
			CScheduleTask item;

			string[] n = new string[]
							 {
								"#Пак-шот",
								"#Разработка программного обеспечения",
							    "#Ребрендинг",
							    "#Оптимизация индексов",
							    "#Формирование бюджета",
							    "#Утверждение фирменного стиля",
							    "#Менеджмента",
                                "#Создание сценариев",
                                "#Побочные задачи",
								"#PR-эффект",
							    "#Учет",
							    "#Современные подходы анализа",
							    "#Тенденции развития",
							    "#Анализ текущей работы",
							    "#Встреча с зарубежными партнерами",
							    "#Опытные задачи",
							    "#Однородность",
							    "#Экономия",
							    "#Поставка эксклюзивных товаров",
							    "#Обновление клиентской базы",
							    "#Семинар: 'Спрос и предложение'",
							    "#Обработка клиента",
							    "#Маркетинг",
							    "#Часть II",
							    "#Посещение производства",
							    "#Встреча с сотрудниками газеты 'Правда'",
							    "#Стажировка специалистов",
							    "#Планерка",
							    "#Коммуникации",
							    "#Трансляция в прямом эфире",
							    "#Сублимированный рейтинг",
							    "#Повышение конкурентоспособности",
							    "#Структура пирамиды",
							    "#Точечное воздействие",
							    "#Управление брендом",
							    "#Стабилизация, ролевой направленный маркетинг",
							    "#Оптимизировать бюджет",
							    "#Повышение жизненных стандартов",
							    "#Анализ зарубежного опыта",
							    "#Изменение глобальной стратегии",
							    "#Баннерная реклама",
							    "#Инвестиционный продукт",
							    "#Ретроконверсия национального наследия",
							    "#Принцип восприятия",
							    "#Результаты предыдущих медиа-кампаний",
							    "#Департамент маркетинга и продаж",
							    "#Позиционирование  рекламного блока",
							    "#Предсказывание футурологов",
							    "#Поддерживание продукта"
							};

			Random rnd = new Random();
			DateTime Now;
			DateTime Start, Stop;
			DateTime MyStop;
			bool Reverse;
			for (int i = 0; i < 50000; i++)
			{
				// Picks a moment in 10-minute steps up to about 694 days either side of today's
				// midnight, retrying until its hour is 9 to 17.
				do
				{
					Now = DateTime.Now.Date.AddMinutes(10 * rnd.Next(-100000, 100000));
				} while (Now.Hour < 9 || Now.Hour > 17);
				do
				{
					// rnd.Next(480, 2880) / 10 gives 48 to 287, so Stop falls 480 to 2870 minutes
					// after Now in 10-minute steps, retried until its hour is 9 to 18.
					Stop = Now.AddMinutes(10 * (rnd.Next(480, 2880 * 1) / 10));
				} while (Stop.Hour < 9 || Stop.Hour > 18);
				// The factor k / 200 with k from 1 to 99 places Start in the first half of
				// Now..Stop; MyStop is placed the same way within Start..Stop.
				Start = new DateTime(Now.Ticks + (Stop.Ticks - Now.Ticks) * rnd.Next(1, 100) / 200L);
				MyStop = new DateTime(Start.Ticks + (Stop.Ticks - Start.Ticks) * rnd.Next(1, 100) / 200L);

				// Truncates Start to a whole 10 minutes with zero seconds.
				Start = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour, 10 * (Start.Minute / 10), 0);
				MyStop = new DateTime(MyStop.Year, MyStop.Month, MyStop.Day, MyStop.Hour, 10 * (Start.Minute / 10), 0);

				// Next(1, 100) returns 1 to 99, so a task whose MyStop is before today is marked
				// done in 84 of 99 cases, and any other task in 4 of 99.
				if (MyStop < DateTime.Now.Date) Reverse = rnd.Next(1, 100) > 15;
				else Reverse = rnd.Next(1, 100) > 95;

				item = new CScheduleTask();

				item.Id = Guid.NewGuid();
				item.Director = usersgs[rnd.Next(usersgs.Count)];
				item.Executor = usersgs[rnd.Next(usersgs.Count)];
				item.Start = Now;
				item.Stop = Stop;
				item.MyStart = Start;
				item.MyStop = MyStop;
				// Titles repeat cyclically through the array n.
				item.Title = n[i % n.Length];
				item.Script = "#Название сценария";
				item.Comment = "#Комментарий\n...";
				item.Priority = (byte)rnd.Next(1, 10);
				item.Done = Reverse;
                Schedul.TaskList.Add(item);
				ClientStatic.CP.OfficeScheduler_TaskSave(item);
			}
			// Relocate runs once after the whole batch, between BeginUpdate and EndUpdate.
			Schedul.TaskList.Relocate();
			Schedul.EndUpdate();
		}

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			
		}

		#endregion

		#region IClientControl Members

		/// <summary>
		/// Every show reloads all data and resets the filters.
		/// </summary>
		public void ClientShow()
		{
			Reload();
		}

		public void ClientHide()
		{
		}

		#endregion

		/// <summary>
		/// With pnlShowHide 608 wide, btnFind gets Left = 608 - 96 - 10 = 502, and each side panel
		/// gets (608 - 96 - 20 + 2) / 2 = 247. btnCancel receives the same width and left.
		/// </summary>
		private void pnlShowHide_Resize(object sender, System.EventArgs e)
		{
			pnlFilter.SuspendLayout();
			this.SuspendLayout();
			int a = 10;
			btnFind.Width = btnCancel.Width = 96;
			btnFind.Left = btnCancel.Left = pnlShowHide.Width - btnFind.Width - a;
			btnShowHide.Left = pnlShowHide.Width - btnShowHide.Width - a;
			int w = ((pnlShowHide.Size.Width - btnFind.Width - a * 2 + 2) / 2);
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

		/// <summary>
		/// Chooses the branch from btnShowHide.ButtonType as it is when the handler runs. Height 40
		/// keeps only the header strip (top 16 + height 24), and height 99 also fits pnlShowHide
		/// (top 40 + height 59).
		/// </summary>
		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			if (btnShowHide.ButtonType == galriTra.Controls.EUpDownButtonType.Down)
			{
				this.pnlFilter.SuspendLayout();
				try
				{
					this.pnlShowHide.Hide();
					pnlFilter.Height = 40;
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
					pnlFilter.Height = 99;
					this.pnlShowHide.Show();
				}
				finally
				{
					this.pnlFilter.ResumeLayout();
				}
			}
		}

		/// <summary>
		/// Marks each task Visible or not from the current filter, then rebuilds the grid data from
		/// the tasks that remain visible.
		/// </summary>
		private void btnFind_Click(object sender, System.EventArgs e)
		{
			Schedul.BeginUpdate();
			try
			{
				try
				{
					// Matching is a case-insensitive substring test, so an empty title matches
					// every task because IndexOf("") returns 0.
					string title = TitleEdit.Text.ToLower();

					for (int i = 0; i < Schedul.TaskList.Count; i++)
					{
						bool res = Schedul.TaskList[i].Title.ToLower().IndexOf(title) >= 0;
						// Priority p reads item p - 1. An exception here or anywhere in the loop
						// ends the loop; it is logged, and the tasks not yet reached keep their
						// previous Visible value.
						if (res) res = PriorityBox.Items[Schedul.TaskList[i].Priority - 1].Checked;
						// DirHash and ExeHash are keyed by user Id. A task naming a user that
						// Reload did not put in the hash is treated as unchecked and hidden.
						if (res) res = true.Equals(DirHash[Schedul.TaskList[i].Director.Id]);
						if (res) res = true.Equals(ExeHash[Schedul.TaskList[i].Executor.Id]);
						Schedul.TaskList[i].Visible = res;
					}

					Schedul.TaskList.Relocate();
				}
				catch (Exception _ex)
				{
					ClientStatic.Log(_ex);
				}
			}
			finally
			{
				// EndUpdate sits in finally so the scheduler resumes drawing even when the loop
				// fails.
				Schedul.EndUpdate();
			}
            // The grid data is rebuilt even while the grid is hidden, so switching to table mode
            // shows the same filter result.
            DataSRC = filter(Schedul.TaskList);
          
            gridSchedule.DataSource = DataSRC;
            gridSchedule.Refresh();
		}

        /// <summary>
        /// For example, Visible flags [false, true, true] give filterset = tasks 1 and 2 and
        /// AbsCoor = [1, 2]. Both are rebuilt together on each call, so they stay aligned.
        /// </summary>
        private CScheduleTaskCollection filter(CScheduleTaskCollection List)
        {
            CScheduleTaskCollection filterset = new CScheduleTaskCollection();
            AbsCoor.Clear();
            for (int i = 0; i < List.Count; i++)
            {
                if (List[i].Visible)
                {
                    filterset.Add(List[i]);
                    AbsCoor.Add(i);
                }
            }
            return filterset;
        }

		/// <summary>
		/// Any earlier edit form is disposed before a new one is created. The new form is centred
		/// in Schedul, or put at 2 when it does not fit; for example, Schedul 608 wide and a form
		/// 400 wide give Left = 104.
		/// </summary>
		private void Schedul_TaskClick(int index)
		{
			if(TaskEditForm!=null)
				TaskEditForm.Dispose();
			TaskEditForm = new lanvariaTaskEditForm();

            if (TaskEditForm.Width < Schedul.Width)
                TaskEditForm.Left = (Schedul.Width - TaskEditForm.Width) / 2;
            else
                TaskEditForm.Left = 2;
            if (TaskEditForm.Height < Schedul.Height)
                TaskEditForm.Top = (Schedul.Height - TaskEditForm.Height) / 2;
            else
                TaskEditForm.Top = 2;

            // SetFields receives the scheduler and the index reported by the click, which is a
            // position in Schedul.TaskList.
            TaskEditForm.SetFields(Schedul, index);
            TaskEditForm.Parent = Schedul;
		}

		/// <summary>
		/// A mouse press on the timeline closes an open edit form; gridSchedule_MouseDown does the
		/// same for the grid.
		/// </summary>
		private void Schedul_MouseDown(object sender, MouseEventArgs e)
		{
			if(TaskEditForm!=null)
				if(TaskEditForm.Visible)
				{
					TaskEditForm.Hide();
					TaskEditForm.Dispose();
				}
		}
		private void gridSchedule_MouseDown(object sender, MouseEventArgs e)
		{
			if (TaskEditForm != null)
				if (TaskEditForm.Visible)
				{
					TaskEditForm.Hide();
					TaskEditForm.Dispose();
				}
		}

		/// <summary>
		/// Tab 0 shows the filter and view panels and disposes the creation control. Tab 1 creates
		/// that control on first use, docks it over pnlMain and hides the other panels. Any other
		/// index is ignored.
		/// </summary>
		private void TabPanel_TabChange(object sender, System.EventArgs e)
		{
			switch(TabPanel.ActiveTabIndex)
			{
				case 0:
					pnlFilter.Visible = true;
					pnlBottom.Visible = true;
					if (TaskCreateControl != null)
					{
						TaskCreateControl.Hide();
						TaskCreateControl.Dispose();
						TaskCreateControl = null;
					}
					break;
				case 1:
					if (TaskCreateControl == null)
					{
						TaskCreateControl = new lanvariaCreateTaskControl(Schedul);
						TaskCreateControl.Dock = DockStyle.Fill;
						TaskCreateControl.Parent = pnlMain;
						TaskCreateControl.TaskCreate += new lanvariaCreateTaskControl.TaskCreateHandler(TaskCreateControl_TaskCreate);
					}
					pnlFilter.Visible = false;
					pnlBottom.Visible = false;
					break;
				default:
					return;
			};

		}

		/// <summary>
		/// A non-null task is added, saved and placed, and the list tab is reactivated. Then the
		/// timeline scrolls to the task, or the grid data is rebuilt when the grid is in use. A
		/// null task only returns to the list tab.
		/// </summary>
		private void TaskCreateControl_TaskCreate(CScheduleTask Task)
		{
			if (Task != null)
			{
				Schedul.BeginUpdate();
				Schedul.TaskList.Add(Task);
				ClientStatic.CP.OfficeScheduler_TaskSave(Task);
				Schedul.TaskList.Relocate();
				TabPanel.ActiveTabIndex = 0;
				// Setting ActiveTabIndex is followed by an explicit call to the tab-change
				// handler, so the panels switch back here.
				TabPanel_TabChange(this, new EventArgs());
				Schedul.EndUpdate();
				if (Schedul.Visible)
				{
					// Scrolls to the midpoint of the task; for example, Start 10:00 and Stop 14:00
					// give 12:00.
					Schedul.MoveTo(new DateTime((Task.Start.Ticks + Task.Stop.Ticks) / 2));
				}
				else
				{
                    // Rebuilds the grid data from the existing Visible flags without running
                    // btnFind_Click again.
                    DataSRC = filter(Schedul.TaskList);
                    gridSchedule.DataSource = DataSRC;	
				}

            }
			else
			{
				
				TabPanel.ActiveTabIndex = 0;
				TabPanel_TabChange(this, new EventArgs());
			}
		}
		/// <summary>
		/// Compresses the checked priorities into text. Runs of three or more become "a–b" and
		/// pairs are listed separately; for example, 1, 2, 3, 5, 7 and 8 give "1–3, 5, 7, 8".
		/// </summary>
		private string PriorityReturn()
		{
			string result = "";

			int previndex = 0;
			int last = 0;
			for (int i = 0; i < PriorityBox.Items.Count; i++)
			{
				if (PriorityBox.Items[i].Checked)
				{
					if (result.Equals(""))
					{
						result = (i + 1).ToString();
						previndex = i + 1;
					}
					else
					{
						// last holds the previous checked value, which is its index + 1, so i ==
						// last means item i - 1 was checked and the run continues; otherwise the
						// previous run is closed.
						if (i != last)
						{
							if (last==previndex+1)
								result += ", " + last;
							else
								if(last!=previndex)
									result += "–" + last;

							result += ", " + (i + 1);
							previndex = i+1;
						}
					}
					last = i + 1;
				}
			}
			// previndex stays 0 only when nothing is checked; the box then shows the "not
			// selected" text in red.
			if (previndex == 0)
			{
				PriorityBox.ForeColor = Color.FromArgb(0xdc, 0x46, 0x1e);
				result = lanvaria.Objects.Lang.Get(m_LangPref + "notselected", "Не выбрано");
			}
			else
			{
				PriorityBox.ForeColor = Color.Black;

			}

			// Closes the final run after the loop; in the example above last = 8 and previndex =
			// 7, which appends ", 8".
			if (last==previndex+1)
				result += ", " + last;
			else
				if(last!=previndex)
					result += "–" + last;

			// Every item checked produces "1–9", which is shown as the "any" text instead.
			if (result.Equals("1–9"))
			{
				result = lanvaria.Objects.Lang.Get(m_LangPref + "any", "Любой");
			}

			return result;
		}
		private void PriorityBox_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			e.DisplayText = PriorityReturn();
		}
		/// <summary>
		/// No checked item gives the red "not selected" text, and exactly one gives that user's
		/// name. All checked gives "all", and any other count gives a counted phrase from
		/// TextRuler. A single checked item takes the name branch even when it is the only item.
		/// </summary>
		private string DirectorReturn()
		{
			bool IsAllSelected = true;
			int SelectedCount = 0;
			int LastPos = -1;
			for (int i = 0; i < DirectorBox.Items.Count; i++)
			{
				if (!DirectorBox.Items[i].Checked) IsAllSelected = false;
				else
				{
					SelectedCount++;
					LastPos = i;
				};
			}
			if (SelectedCount == 0)
			{
				DirectorBox.ForeColor = Color.FromArgb(0xdc, 0x46, 0x1e);
				return lanvaria.Objects.Lang.Get(m_LangPref + "notselected", "Не выбрано");
			}
			if (SelectedCount == 1)
			{
				DirectorBox.ForeColor = Color.Black;
				return DirectorBox.Items[LastPos].Text;
			}
			if (IsAllSelected)
			{
				DirectorBox.ForeColor = Color.Black;
				return lanvaria.Objects.Lang.Get(m_LangPref + "all", "Все");
			}
			DirectorBox.ForeColor = Color.Black;
			return lanvaria.Objects.TextRuler.GetLangNumber(SelectedCount, true, ENumberText.Users);
		}
		private void DirectorBox_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			e.DisplayText = DirectorReturn();
		}
		/// <summary>
		/// Applies the same rules as DirectorReturn to ExecuterBox.
		/// </summary>
		private string ExecuterReturn()
		{
			bool IsAllSelected = true;
			int SelectedCount = 0;
			int LastPos = -1;
			for (int i = 0; i < ExecuterBox.Items.Count; i++)
			{
				if (!ExecuterBox.Items[i].Checked) IsAllSelected = false;
				else
				{
					SelectedCount++;
					LastPos = i;
				};
			}
			if (SelectedCount == 0)
			{
				ExecuterBox.ForeColor = Color.FromArgb(0xdc, 0x46, 0x1e);
				return lanvaria.Objects.Lang.Get(m_LangPref + "notselected", "Не выбрано");
			}
			if (SelectedCount == 1)
			{
				ExecuterBox.ForeColor = Color.Black;
				return ExecuterBox.Items[LastPos].Text;
			}
			if (IsAllSelected)
			{
				ExecuterBox.ForeColor = Color.Black;
				return lanvaria.Objects.Lang.Get(m_LangPref + "all", "Все");
			}
			ExecuterBox.ForeColor = Color.Black;
			return lanvaria.Objects.TextRuler.GetLangNumber(SelectedCount, true, ENumberText.Users);
		}
		private void ExecuterBox_QueryDisplayText(object sender, QueryDisplayTextEventArgs e)
		{
			e.DisplayText = ExecuterReturn();
		}

		/// <summary>
		/// Keeps DirHash in step with the check box. The Tag is the user object that Reload stored,
		/// and the change takes effect only at the next btnFind_Click.
		/// </summary>
		private void DirectorBox_OnNodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			DirHash[((CGuidString)item.Tag).Id] = Value;
		}
		private void ExecuterBox_OnNodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			ExeHash[((CGuidString)item.Tag).Id] = Value;
		}

        /// <summary>
        /// Scrolls the timeline to the current moment; lblMove starts hidden.
        /// </summary>
        private void lanvariaLabel3_Click(object sender, System.EventArgs e)
        {
            Schedul.MoveTo(DateTime.Now);
        }

        /// <summary>
        /// Switches to graph mode by swapping the two labels' styles and showing the timeline and
        /// its date interval instead of the grid.
        /// </summary>
        private void lanvariaLabel1_Click(object sender, System.EventArgs e)
        {

            lblGraph.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			lblGraph.ForeColor = Color.White;
			lblGraph.Font = CGraphic.GetFont(11);
			lblTable.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			lblTable.ForeColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			lblTable.Font = CGraphic.GetFont(11, FontStyle.Underline);

            DateInterval.Visible = true;
            Schedul.Visible = true;
           
            gridSchedule.Visible = false;
            Schedul.Refresh();

        }

        /// <summary>
        /// Switches to table mode and rebinds the grid from the current Visible flags, so the
        /// active filter carries over.
        /// </summary>
        private void lanvariaLabel2_Click(object sender, System.EventArgs e)
        {

            lblTable.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			lblTable.ForeColor = Color.White;
			lblTable.Font = CGraphic.GetFont(11);
			lblGraph.BackColor = ClientColors.c_FilterPanel[(int)m_ColorGroup];
			lblGraph.ForeColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			lblGraph.Font = CGraphic.GetFont(11, FontStyle.Underline);

            DateInterval.Visible = false;
            Schedul.Visible = false;
           
            gridSchedule.Visible = true;
            gridSchedule.ColorGroup = galriTra.Controls.EColorGroup.Green;
            DataSRC = filter(Schedul.TaskList);
            gridSchedule.DataSource = DataSRC;	


        }

        private void lanvariaGridControl1_Click(object sender, System.EventArgs e)
        {
          
        }

        /// <summary>
        /// Blends channel by channel, with k weighting color1 after k is clamped to 0..1. For
        /// example, a red channel of 200 against black at k = 0.7 gives 140; results are truncated
        /// to int.
        /// </summary>
        private Color ColorMix(Color color1, Color color2, float k)
        {
            k = Math.Max(0f, Math.Min(1f, k));
            return Color.FromArgb(
                (int)(k * color1.A + (1f - k) * color2.A),
                (int)(k * color1.R + (1f - k) * color2.R),
                (int)(k * color1.G + (1f - k) * color2.G),
                (int)(k * color1.B + (1f - k) * color2.B));
        }

        /// <summary>
        /// The six fixed columns take 30 + 5 * 110 = 580 pixels and the title column gets the rest;
        /// a grid 800 wide gives the title 220. At 630 or less the widths are left unchanged.
        /// </summary>
        private void gridSchedule_Resize(object sender, EventArgs e)
        {
            if (gridSchedule.Width > 630)
            {
                gridSchedule.Columns[0].Width = 30;
                gridSchedule.Columns[2].Width = 110;
                gridSchedule.Columns[3].Width = 110;
                gridSchedule.Columns[4].Width = 110;
                gridSchedule.Columns[5].Width = 110;
                gridSchedule.Columns[6].Width = 110;
                gridSchedule.Columns[1].Width = gridSchedule.Width - 550 - 30 ;
            }
        }
	
        /// <summary>
        /// Opens the edit form for the focused grid row, centred in the grid in the same way as
        /// Schedul_TaskClick.
        /// </summary>
        private void gridSchedule_DoubleClick(object sender, System.EventArgs e)
        {
            if (TaskEditForm != null)
            {
                TaskEditForm.Dispose();
            }
            TaskEditForm = new lanvariaTaskEditForm();

            if (TaskEditForm.Width < gridSchedule.Width)
                TaskEditForm.Left = (gridSchedule.Width - TaskEditForm.Width) / 2;
            else
                TaskEditForm.Left = 2;
            if (TaskEditForm.Height < gridSchedule.Height)
                TaskEditForm.Top = (gridSchedule.Height - TaskEditForm.Height) / 2;
            else
                TaskEditForm.Top = 2;

            // The focused row handle becomes a DataSRC index, and AbsCoor turns that into the
            // TaskList index SetFields expects. For example, with AbsCoor = [1, 2], data row 1
            // opens TaskList[2].
            TaskEditForm.SetFields(Schedul, (int)AbsCoor[gridSchedule.GetDataSourceRowIndex(gridSchedule.FocusedRowHandle )]);
            TaskEditForm.Parent = gridSchedule;
        }

        /// <summary>
        /// Supplies display text and colours per column: user names for Director and Executor,
        /// remaining time, a state colour for the title, and a coloured badge for priority.
        /// </summary>
        private void gridSchedule_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
        {
            if (e.Column == ColDirector)
            {
                int row = gridSchedule.GetDataSourceRowIndex(e.RowHandle);
                e.DisplayText = DataSRC[row].Director.Name;
            }
            if (e.Column == ColExecuter)
            {
                int row = gridSchedule.GetDataSourceRowIndex(e.RowHandle);
                e.DisplayText = DataSRC[row].Executor.Name;
            }
            if (e.Column == ColRemain)
            {
                int row = gridSchedule.GetDataSourceRowIndex(e.RowHandle);
                // Remain text is filled only while Stop is still in the future.
                if (DateTime.Now < DataSRC[row].Stop)
                    e.DisplayText = ClientSchedule.TaskLen(DateTime.Now, DataSRC[row].Stop);
            }
            if (e.Column == ColTitle)
            {
                int row = gridSchedule.GetDataSourceRowIndex(e.RowHandle);
                CScheduleTask task = DataSRC[row];
                Color stateColor;
                // The order sets precedence: a done task keeps the done colour even when its Stop
                // has passed, and cancellation outranks expiry.
                if (task.Done)
                    stateColor = Schedul.ColorTaskDone;
                else if (task.Canceled)
                    stateColor = Schedul.ColorTaskCanceled;
                else if (task.Stop < DateTime.Now)
                    stateColor = Schedul.ColorTaskExpired;
                else if (task.Start > DateTime.Now)
                    stateColor = Schedul.ColorTaskComing;
                else
                    stateColor = Schedul.ColorTaskPresent;
                e.Appearance.ForeColor = ColorMix(stateColor, Color.Black, 0.7f);
            }
            if (e.Column == ColPriority)
            {
                // The text is cleared so that only the badge drawn below appears in the priority
                // cell.
                e.DisplayText = "";
                int size = 12;
                int x = e.Bounds.Left + (e.Bounds.Width - size) / 2;
                int y = e.Bounds.Top + (e.Bounds.Height - size) / 2;
                SolidBrush lowBrush = new SolidBrush(Color.FromArgb(130, 190, 220));
                SolidBrush highBrush = new SolidBrush(Color.FromArgb(230, 120, 110));
                SolidBrush midBrush = new SolidBrush(Color.FromArgb(170, 200, 125));
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                GraphicsPath path = new GraphicsPath();
                float radius = 1.5f;
                path.Reset();
                // Four quarter arcs of diameter 3 form the corners of a 12-pixel rounded square
                // centred in the cell, traced clockwise from the top-left.
                path.AddArc(x, y, 2f * radius, 2f * radius, 180f, 90f);
                path.AddArc(x - 2f * radius + size, y, 2f * radius, 2f * radius, 270f, 90f);
                path.AddArc(x - 2f * radius + size, y - 2f * radius + size, 2f * radius, 2f * radius, 0f, 90f);
                path.AddArc(x, y - 2f * radius + size, 2f * radius, 2f * radius, 90f, 90f);
                path.CloseFigure();

                // (p - 1) / 3 maps 1–3 to 0, 4–6 to 1 and 7–9 to 2; a level above 2 gets no fill,
                // but the number is still drawn.
                int level = (int.Parse(e.CellValue.ToString()) - 1) / 3;
                if (level == 0)
                    e.Graphics.FillPath(lowBrush, path);
                else if (level == 1)
                    e.Graphics.FillPath(midBrush, path);
                else if (level == 2)
                    e.Graphics.FillPath(highBrush, path);
                path.Dispose();

                // The font, format and brushes are created for each cell and disposed at the end
                // of the block.
                Font font = CGraphic.GetFont(7);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(e.CellValue.ToString(), font, Brushes.White, new Rectangle(x + 1, y, size, size), format);
                format.Dispose();
                font.Dispose();
                lowBrush.Dispose();
                highBrush.Dispose();
                midBrush.Dispose();
            }
        }
	}
}
