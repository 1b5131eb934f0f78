/*
 * A WinForms control that shows operators and lines as square lists above a grid of active tasks.
 * Users drag operators and lines into and out of tasks, and a project/task check tree filters
 * which tasks the grid shows. The host pushes resource data through RefreshData and viewable
 * projects through RefreshRights. RefreshRights must run before any edit is allowed, because
 * CheckAllowChange refuses a task whose project is missing from m_ProjectHash. Drag-start handlers
 * set which lists accept a drop, based on user rights. The filter choices live in m_ViewedHash and
 * m_OpenedHash and are saved per user in two registry strings when the filter popup closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Objects;

using TaskProject = lanvaria.Service.TaskManagerSpace.TaskProject;

namespace galriTra.CallCenter.Resources
{
	public class ResourceTasksControl : UserControl, IClientControl, IClientKeyDown, IResourceModulePage, IoktellMouseWheel
	{
		#region Внутренние переменные

		private System.Windows.Forms.Panel HeaderPanel;
		private System.Windows.Forms.Panel MainPanel;
		private galriTra.Controls.lanvariaLabel lblInterval;
		private galriTra.Controls.lanvariaComboBox2 comboInterval;
		private galriTra.Controls.lanvariaBevel bevel1;
		private ResourceSquareList OperatorSquareList;
		private galriTra.Controls.lanvariaComboCheckSet cbsProjects;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Splitter splOper;
		private System.Windows.Forms.Panel MainPanel2;
		private System.Windows.Forms.Panel taskPanel;
		private System.Windows.Forms.Panel bevel2panel;
		private galriTra.Controls.lanvariaBevel bevel2;
		private TaskGrid TaskList;
		private galriTra.Controls.lanvariaLabel lblTasks;
		private System.Windows.Forms.Splitter splLine;
		private ResourceSquareList LineSquareList;

		/// <summary>
		/// Colour group shared by the interval combo, both bevel lines and the project filter box,
		/// so the header renders in one palette.
		/// </summary>
		EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		/// <summary>
		/// Prefix for every Lang.Get key in this control; each key also carries a Russian fallback
		/// text that is used when no translation exists.
		/// </summary>
		string m_LangPref = "cli.modules.cc.resources.";
		/// <summary>
		/// Unfiltered task list from the last RefreshData call; RefreshTasks filters it into
		/// TaskList.Items and never modifies it.
		/// </summary>
		ArrayList m_TaskInfos = null;
		/// <summary>
		/// Time of the last RefreshRights call.
		/// </summary>
		DateTime m_LastRightsRefreshDT = DateTime.MinValue;
		/// <summary>
		/// Maps project id to TaskProject, rebuilt by RefreshRights under its SyncRoot lock; an id
		/// found here is treated as a project and any other tree id as a task.
		/// </summary>
		Hashtable m_ProjectHash = new Hashtable();
		List<TaskProject> m_ProjectList = new List<TaskProject>();
		/// <summary>
		/// Raised with null sender and arguments whenever the interval combo selection changes;
		/// read SelectedInterval to get the minutes.
		/// </summary>
		public event EventHandler OnIntervalChanged;
		/// <summary>
		/// Id of the item selected by the previous search; F3 continues after it, and Guid.Empty
		/// means no search hit yet.
		/// </summary>
		Guid m_LastFound = Guid.Empty;
		string m_LastSearchText = "";
		/// <summary>
		/// Visibility per project or task id, with Guid.Empty for the "all projects" root. An empty
		/// hash means everything is shown, and an id missing from a non-empty hash also counts as
		/// shown.
		/// </summary>
		Hashtable m_ViewedHash = new Hashtable();
		/// <summary>
		/// Expanded state per tree node id, kept so a rebuilt filter tree reopens the same nodes.
		/// </summary>
		Hashtable m_OpenedHash = new Hashtable();
		/// <summary>
		/// Tree node per project and task id currently in the filter box (the root is not stored);
		/// its key set is compared against the project list to decide whether the tree must be
		/// rebuilt.
		/// </summary>
		Hashtable m_ItemsInFilterBoxHash = new Hashtable();
		/// <summary>
		/// Created on demand by InitTimer; fires once per Start because the tick handler stops it.
		/// </summary>
		Timer m_ExtendTimer = null;
		/// <summary>
		/// Which square list CheckExtendTimer inspects: 1 for operators, 2 for lines, any other
		/// value for none.
		/// </summary>
		int m_SqListIndex = 0;

		#endregion

		#region Начало

		public ResourceTasksControl()
		{
			// Designer controls must exist before SetLanguage writes captions into them.
			InitializeComponent();
			SetLanguage();

			// Fonts are given in pixels so the square lists do not scale with system DPI font
			// settings.
			LineSquareList.Font = CGraphic.GetFontInPixel(11);
			OperatorSquareList.Font = CGraphic.GetFontInPixel(11);

			comboInterval.UseColorGroup = true;
			comboInterval.ColorGroup = m_ColorGroup;
			bevel1.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			bevel2.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			cbsProjects.ColorGroup = m_ColorGroup;

			OperatorSquareList.MainColor = ClientColors.c_ResourcesOpersInner;
			LineSquareList.MainColor = ClientColors.c_ResourcesLinesInner;

			// The Update_ calls refresh the lists after the colour changes above.
			OperatorSquareList.Update_ShowDisabled();
			OperatorSquareList.Update_ShowControlled();
			LineSquareList.Update_ShowDisabled();
			LineSquareList.Update_ShowControlled();

			// Overrides the designer value of 150 so the project/task tree has more room.
			cbsProjects.PopupWindowHeight = 300;
			// Tree events are wired here rather than in InitializeComponent; only close-up comes
			// from the designer.
			cbsProjects.OnNodeExpanded += new DoOnNodeExpandedTreeSimple(cbsProjects_OnNodeExpanded);
			cbsProjects.OnNodeChecked += new DoOnNodeCheckedTreeSimple(cbsProjects_OnNodeChecked);
			cbsProjects.OnNodeSelected += new DoOnNodeSelectedTreeSimple(cbsProjects_OnNodeSelected);
		}

		#endregion

		#region Очистка

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call releases the designer container; a finalizer call goes
			// straight to the base class.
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceTasksControl));
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.cbsProjects = new galriTra.Controls.lanvariaComboCheckSet();
            this.bevel1 = new galriTra.Controls.lanvariaBevel();
            this.comboInterval = new galriTra.Controls.lanvariaComboBox2();
            this.lblInterval = new galriTra.Controls.lanvariaLabel();
            this.lblFilter = new galriTra.Controls.lanvariaLabel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.MainPanel2 = new System.Windows.Forms.Panel();
            this.taskPanel = new System.Windows.Forms.Panel();
            this.bevel2panel = new System.Windows.Forms.Panel();
            this.bevel2 = new galriTra.Controls.lanvariaBevel();
            this.TaskList = new galriTra.CallCenter.Resources.TaskGrid();
            this.lblTasks = new galriTra.Controls.lanvariaLabel();
            this.splLine = new System.Windows.Forms.Splitter();
            this.LineSquareList = new galriTra.CallCenter.Resources.ResourceSquareList();
            this.splOper = new System.Windows.Forms.Splitter();
            this.OperatorSquareList = new galriTra.CallCenter.Resources.ResourceSquareList();
            this.HeaderPanel.SuspendLayout();
            this.MainPanel.SuspendLayout();
            this.MainPanel2.SuspendLayout();
            this.taskPanel.SuspendLayout();
            this.bevel2panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Controls.Add(this.cbsProjects);
            this.HeaderPanel.Controls.Add(this.bevel1);
            this.HeaderPanel.Controls.Add(this.comboInterval);
            this.HeaderPanel.Controls.Add(this.lblInterval);
            this.HeaderPanel.Controls.Add(this.lblFilter);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(600, 40);
            this.HeaderPanel.TabIndex = 2;
            // 
            // cbsProjects
            // 
            this.cbsProjects.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right) ) );
            this.cbsProjects.AutoHeight = true;
            this.cbsProjects.AutoHeightMinS2 = false;
            this.cbsProjects.AutoWidth = true;
            this.cbsProjects.BorderColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 191 ) ) ) ), ( (int)( ( (byte)( 186 ) ) ) ), ( (int)( ( (byte)( 111 ) ) ) ) );
            controlButton1.ButtonDown = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton1.ButtonDown") ) );
            controlButton1.ButtonHover = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton1.ButtonHover") ) );
            controlButton1.ButtonUp = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton1.ButtonUp") ) );
            controlButton1.Width = 18;
            this.cbsProjects.ButtonRight = controlButton1;
            this.cbsProjects.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbsProjects.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbsProjects.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbsProjects.EditValue = "";
            this.cbsProjects.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cbsProjects.ForeColor = System.Drawing.Color.Black;
            this.cbsProjects.Location = new System.Drawing.Point(312, 13);
            this.cbsProjects.MainColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 191 ) ) ) ), ( (int)( ( (byte)( 186 ) ) ) ), ( (int)( ( (byte)( 111 ) ) ) ) );
            this.cbsProjects.Name = "cbsProjects";
            this.cbsProjects.PopupWindowHeight = 150;
            this.cbsProjects.ReadOnly = true;
            this.cbsProjects.SelectionLength = 0;
            this.cbsProjects.SelectionStart = 0;
            this.cbsProjects.ShouldUpdateText = true;
            this.cbsProjects.Size = new System.Drawing.Size(272, 19);
            this.cbsProjects.TabIndex = 3;
            this.cbsProjects.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbsProjects.ViewOnly = true;
            this.cbsProjects.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbsProjects_OnCloseUp);
            // 
            // bevel1
            // 
            this.bevel1.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right) ) );
            this.bevel1.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.bevel1.LineColor = System.Drawing.Color.Black;
            this.bevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel1.LineMargin = 0;
            this.bevel1.Location = new System.Drawing.Point(16, 32);
            this.bevel1.Name = "bevel1";
            this.bevel1.Size = new System.Drawing.Size(568, 8);
            this.bevel1.TabIndex = 2;
            this.bevel1.Text = "lanvariaBevel1";
            // 
            // comboInterval
            // 
            this.comboInterval.BorderColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 152 ) ) ) ), ( (int)( ( (byte)( 192 ) ) ) ), ( (int)( ( (byte)( 109 ) ) ) ) );
            controlButton2.ButtonDown = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton2.ButtonDown") ) );
            controlButton2.ButtonHover = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton2.ButtonHover") ) );
            controlButton2.ButtonUp = ( (System.Drawing.Bitmap) ( resources.GetObject("controlButton2.ButtonUp") ) );
            controlButton2.Width = 16;
            this.comboInterval.ButtonRight = controlButton2;
            this.comboInterval.DisabledBackColor = System.Drawing.Color.Empty;
            this.comboInterval.DisabledBorderColor = System.Drawing.Color.Empty;
            this.comboInterval.DisabledForeColor = System.Drawing.Color.Empty;
            this.comboInterval.EditValue = null;
            this.comboInterval.ForeColor = System.Drawing.Color.Black;
            this.comboInterval.HighLightColor = System.Drawing.Color.Empty;
            this.comboInterval.Location = new System.Drawing.Point(80, 13);
            this.comboInterval.MainColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 152 ) ) ) ), ( (int)( ( (byte)( 192 ) ) ) ), ( (int)( ( (byte)( 109 ) ) ) ) );
            this.comboInterval.Name = "comboInterval";
            this.comboInterval.ReadOnly = true;
            this.comboInterval.SelectedIndex = -1;
            this.comboInterval.SelectedItem = null;
            this.comboInterval.SelectedText = "";
            this.comboInterval.SelectionLength = 0;
            this.comboInterval.SelectionStart = 0;
            this.comboInterval.Size = new System.Drawing.Size(100, 19);
            this.comboInterval.TabIndex = 1;
            this.comboInterval.UseLeftDots = false;
            this.comboInterval.ViewOnly = true;
            this.comboInterval.SelectedIndexChanged += new System.EventHandler(this.comboInterval_SelectedIndexChanged);
            // 
            // lblInterval
            // 
            this.lblInterval.AutoSize = true;
            this.lblInterval.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInterval.Location = new System.Drawing.Point(16, 16);
            this.lblInterval.Name = "lblInterval";
            this.lblInterval.Size = new System.Drawing.Size(66, 13);
            this.lblInterval.TabIndex = 0;
            this.lblInterval.Text = "#Интервал:";
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblFilter.Location = new System.Drawing.Point(260, 16);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(57, 13);
            this.lblFilter.TabIndex = 0;
            this.lblFilter.Text = "#Фильтр:";
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.MainPanel2);
            this.MainPanel.Controls.Add(this.splOper);
            this.MainPanel.Controls.Add(this.OperatorSquareList);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 40);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(600, 384);
            this.MainPanel.TabIndex = 3;
            // 
            // MainPanel2
            // 
            this.MainPanel2.Controls.Add(this.taskPanel);
            this.MainPanel2.Controls.Add(this.splLine);
            this.MainPanel2.Controls.Add(this.LineSquareList);
            this.MainPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel2.Location = new System.Drawing.Point(0, 59);
            this.MainPanel2.Name = "MainPanel2";
            this.MainPanel2.Size = new System.Drawing.Size(600, 325);
            this.MainPanel2.TabIndex = 6;
            // 
            // taskPanel
            // 
            this.taskPanel.Controls.Add(this.bevel2panel);
            this.taskPanel.Controls.Add(this.TaskList);
            this.taskPanel.Controls.Add(this.lblTasks);
            this.taskPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskPanel.Location = new System.Drawing.Point(0, 59);
            this.taskPanel.Name = "taskPanel";
            this.taskPanel.Size = new System.Drawing.Size(600, 266);
            this.taskPanel.TabIndex = 7;
            // 
            // bevel2panel
            // 
            this.bevel2panel.Controls.Add(this.bevel2);
            this.bevel2panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.bevel2panel.Location = new System.Drawing.Point(0, 0);
            this.bevel2panel.Name = "bevel2panel";
            this.bevel2panel.Size = new System.Drawing.Size(600, 9);
            this.bevel2panel.TabIndex = 3;
            // 
            // bevel2
            // 
            this.bevel2.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right) ) );
            this.bevel2.BevelType = galriTra.Controls.EBevelType.LineBottom;
            this.bevel2.LineColor = System.Drawing.Color.Black;
            this.bevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.bevel2.LineMargin = 0;
            this.bevel2.Location = new System.Drawing.Point(16, 8);
            this.bevel2.Name = "bevel2";
            this.bevel2.Size = new System.Drawing.Size(568, 1);
            this.bevel2.TabIndex = 3;
            // 
            // TaskList
            // 
            this.TaskList.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right) ) );
            this.TaskList.BackColor = System.Drawing.Color.White;
            this.TaskList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.TaskList.Location = new System.Drawing.Point(16, 32);
            this.TaskList.Name = "TaskList";
            this.TaskList.Size = new System.Drawing.Size(568, 226);
            this.TaskList.TabIndex = 1;
            this.TaskList.OnItemClicked += new galriTra.CallCenter.Resources.handler_ClickedResourceItem(this.TaskList_OnItemClicked);
            this.TaskList.OnStartedDrag += new galriTra.CallCenter.Resources.handler_DragStart(this.TaskList_OnStartedDrag);
            this.TaskList.OnDragOutFromTask += new galriTra.CallCenter.Resources.handler_DragOutFromTaskExt(this.TaskList_OnDragOutFromTask);
            this.TaskList.OnDragIntoTask += new galriTra.CallCenter.Resources.handler_DragOutFromTaskExt(this.TaskList_OnDragIntoTask);
            this.TaskList.OnDragTaskVirtual += new galriTra.CallCenter.Resources.handler_DragOutFromTaskVirtual(this.TaskList_OnDragTaskVirtual);
            // 
            // lblTasks
            // 
            this.lblTasks.AutoSize = true;
            this.lblTasks.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTasks.Location = new System.Drawing.Point(16, 16);
            this.lblTasks.Name = "lblTasks";
            this.lblTasks.Size = new System.Drawing.Size(105, 13);
            this.lblTasks.TabIndex = 0;
            this.lblTasks.Text = "#Активные задачи:";
            // 
            // splLine
            // 
            this.splLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.splLine.Location = new System.Drawing.Point(0, 56);
            this.splLine.MinExtra = 100;
            this.splLine.MinSize = 50;
            this.splLine.Name = "splLine";
            this.splLine.Size = new System.Drawing.Size(600, 3);
            this.splLine.TabIndex = 8;
            this.splLine.TabStop = false;
            this.splLine.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splLine_SplitterMoved);
            // 
            // LineSquareList
            // 
            this.LineSquareList.Caption = "#Доступные линии:";
            this.LineSquareList.Dock = System.Windows.Forms.DockStyle.Top;
            this.LineSquareList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.LineSquareList.ItemMode = 2;
            this.LineSquareList.Items = ( (System.Collections.ArrayList) ( resources.GetObject("LineSquareList.Items") ) );
            this.LineSquareList.Location = new System.Drawing.Point(0, 0);
            this.LineSquareList.MainColor = System.Drawing.Color.LightSkyBlue;
            this.LineSquareList.Name = "LineSquareList";
            this.LineSquareList.SelectionWidth = 4;
            this.LineSquareList.Size = new System.Drawing.Size(600, 56);
            this.LineSquareList.SquareDistance = 8;
            this.LineSquareList.SquareSize = 18;
            this.LineSquareList.TabIndex = 6;
            this.LineSquareList.TypeCaption = true;
            this.LineSquareList.UseExtend = true;
            this.LineSquareList.OnItemSelected += new galriTra.CallCenter.Resources.handler_ClickedResourceItem(this.LineSquareList_OnItemSelected);
            this.LineSquareList.OnStartedDrag += new galriTra.CallCenter.Resources.handler_DragStart(this.LineSquareList_OnStartedDrag);
            this.LineSquareList.OnDragOutFromTask += new galriTra.CallCenter.Resources.handler_DragOutFromTask(this.LineSquareList_OnDragOutFromTask);
            this.LineSquareList.OnDragOutFromTaskVirtual += new galriTra.CallCenter.Resources.handler_DragOutFromTaskVirtual(this.LineSquareList_OnDragOutFromTaskVirtual);
            // 
            // splOper
            // 
            this.splOper.Dock = System.Windows.Forms.DockStyle.Top;
            this.splOper.Location = new System.Drawing.Point(0, 56);
            this.splOper.MinExtra = 100;
            this.splOper.MinSize = 50;
            this.splOper.Name = "splOper";
            this.splOper.Size = new System.Drawing.Size(600, 3);
            this.splOper.TabIndex = 4;
            this.splOper.TabStop = false;
            this.splOper.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splOper_SplitterMoved);
            // 
            // OperatorSquareList
            // 
            this.OperatorSquareList.Caption = "#Доступные операторы:";
            this.OperatorSquareList.Dock = System.Windows.Forms.DockStyle.Top;
            this.OperatorSquareList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.OperatorSquareList.ItemMode = 1;
            this.OperatorSquareList.Items = ( (System.Collections.ArrayList) ( resources.GetObject("OperatorSquareList.Items") ) );
            this.OperatorSquareList.Location = new System.Drawing.Point(0, 0);
            this.OperatorSquareList.MainColor = System.Drawing.Color.YellowGreen;
            this.OperatorSquareList.Name = "OperatorSquareList";
            this.OperatorSquareList.SelectionWidth = 4;
            this.OperatorSquareList.Size = new System.Drawing.Size(600, 56);
            this.OperatorSquareList.SquareDistance = 8;
            this.OperatorSquareList.SquareSize = 18;
            this.OperatorSquareList.TabIndex = 0;
            this.OperatorSquareList.TypeCaption = true;
            this.OperatorSquareList.UseExtend = true;
            this.OperatorSquareList.OnItemSelected += new galriTra.CallCenter.Resources.handler_ClickedResourceItem(this.OperatorSquareList_OnItemSelected);
            this.OperatorSquareList.OnStartedDrag += new galriTra.CallCenter.Resources.handler_DragStart(this.OperatorSquareList_OnStartedDrag);
            this.OperatorSquareList.OnDragOutFromTask += new galriTra.CallCenter.Resources.handler_DragOutFromTask(this.OperatorSquareList_OnDragOutFromTask);
            // 
            // ResourceTasksControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.HeaderPanel);
            this.Name = "ResourceTasksControl";
            this.Size = new System.Drawing.Size(600, 424);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.MainPanel.ResumeLayout(false);
            this.MainPanel2.ResumeLayout(false);
            this.taskPanel.ResumeLayout(false);
            this.taskPanel.PerformLayout();
            this.bevel2panel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region Общие методы

		/// <summary>
		/// Fills all captions and interval names from the language table. The order of the interval
		/// entries is relied on by SelectedInterval: index 0 is 5 minutes and index 7 is 5 hours.
		/// </summary>
		private void SetLanguage()
		{
			lblInterval.Text = Lang.Get(m_LangPref + "label.interval", "Интервал:");
			lblTasks.Text = Lang.Get(m_LangPref + "label.activetasks", "Активные задачи:");
			LineSquareList.Caption = Lang.Get(m_LangPref + "label.lines", "Доступные линии:");
			OperatorSquareList.Caption = Lang.Get(m_LangPref + "label.operators", "Доступные операторы:");
			lblFilter.Text = Lang.Get(m_LangPref + "label.filtertasks", "Фильтр:");

			// Cleared first so that a repeated call does not duplicate the entries.
			comboInterval.Properties.Items.Clear();
			comboInterval.Properties.Items.AddRange(new object[] {
																	 Lang.Get(m_LangPref + "intervals.5min", "5 минут"),
																	 Lang.Get(m_LangPref + "intervals.10min", "10 минут"),
																	 Lang.Get(m_LangPref + "intervals.20min", "20 минут"),
																	 Lang.Get(m_LangPref + "intervals.30min", "30 минут"),
																	 Lang.Get(m_LangPref + "intervals.1h", "1 час"),
																	 Lang.Get(m_LangPref + "intervals.2h", "2 часа"),
																	 Lang.Get(m_LangPref + "intervals.3h", "3 часа"),
                                                                     Lang.Get(m_LangPref + "intervals.5h", "5 часов") });
		}

		#endregion

		#region IClientControl Members

		/// <summary>
		/// The lines list and its splitter are shown or hidden together from a service setting, so
		/// the layout never keeps a splitter without its list.
		/// </summary>
		public void ClientShow()
		{
			LineSquareList.Visible = ServiceSettings.b_ResourceModuleShowLines;
			splLine.Visible = ServiceSettings.b_ResourceModuleShowLines;
		}

		public void ClientHide()
		{
			OperatorSquareList.ClientHide();
			LineSquareList.ClientHide();
		}

		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// Ctrl+F prompts for a new search. F3 repeats the previous text, continuing after the last
		/// hit, or prompts when nothing has been found yet.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case Keys.Control | Keys.F:
					StartSearch();
					break;
				case Keys.F3:
					if (m_LastFound != Guid.Empty)
					{
						SearchItem(m_LastSearchText, false);
					}
					else
					{
						StartSearch();
					}
					break;
				default:
					break;
			}
		}

		#endregion

		#region IResourceModulePage Members

		/// <summary>
		/// Entry point for fresh data. The operator and line lists go both to their square lists
		/// and to the task grid, and then the current filter is reapplied to the new tasks.
		/// </summary>
		public void RefreshData(System.Collections.ArrayList opers, System.Collections.ArrayList lines, System.Collections.ArrayList tasks)
		{
			LineSquareList.Visible = ServiceSettings.b_ResourceModuleShowLines;
			splLine.Visible = ServiceSettings.b_ResourceModuleShowLines;

			OperatorSquareList.Items = opers;
			LineSquareList.Items = lines;

			TaskList.Operators = opers;
			TaskList.Lines = lines;
			m_TaskInfos = tasks;

			RefreshTasks();
		}

		/// <summary>
		/// Builds the grid contents from m_TaskInfos. When the visibility hash is empty every task
		/// is shown; otherwise a task is kept unless its id is stored as false. Errors, such as a
		/// null task list before the first RefreshData, are logged rather than thrown.
		/// </summary>
		private void RefreshTasks()
		{
			try
			{
				if (m_ViewedHash == null || m_ViewedHash.Count == 0)
				{
					TaskList.Items = m_TaskInfos;
				}
				else
				{
					ArrayList InItems = new ArrayList();
					for (int i = 0; i < m_TaskInfos.Count; i++)
					{
						CTaskResourceInfo info = m_TaskInfos[i] as CTaskResourceInfo;

						if (m_ViewedHash.Contains(info.Id))
						{
							bool chk = (bool)m_ViewedHash[info.Id];
							if (chk)
							{
								InItems.Add(info);
							}
						}
						else
						{
							InItems.Add(info);
						}
					}
					TaskList.Items = InItems;
				}
			}
			catch (Exception exception)
			{
				ClientStatic.Log("Resources. RefreshTasks", exception);
			}
		}

		/// <summary>
		/// Reloads the projects the user may view, sorted. It then rebuilds the id lookup and lets
		/// UpdateFilter rebuild the tree only if the set of projects or tasks changed.
		/// </summary>
		public void RefreshRights()
		{
			List<TaskProject> plist = ClientStatic.CP.CallCenter_Project_GetAllViewed();
			plist.Sort();
			lock (m_ProjectList)
			{
				m_ProjectList = plist;
			}
			lock (m_ProjectHash.SyncRoot)
			{
				m_ProjectHash.Clear();
				for (int i = 0; i < plist.Count; i++)
				{
					TaskProject info = plist[i];
					m_ProjectHash[info.Id] = info;
				}
			}
			m_LastRightsRefreshDT = DateTime.Now;

			UpdateFilter();
		}

		/// <summary>
		/// Refresh interval in minutes, backed by the combo index. The getter maps SelectedIndex
		/// -1..7 to 1, 5, 10, 20, 30, 60, 120, 180, 300, and any other index to 10.
		/// </summary>
		public int SelectedInterval
		{
			get
			{
				// Shifted by one so that "no selection" (-1) lands on case 0.
				int si = comboInterval.SelectedIndex + 1;

				switch (si)
				{
					case 0:
						return 1;
					case 1:
						return 5;
					case 2:
						return 10;
					case 3:
						return 20;
					case 4:
						return 30;
					case 5:
						return 60;
					case 6:
						return 120;
					case 7:
						return 180;
					case 8:
						return 300;
					default:
						return 10;
				}

			}
			// Reverse of the getter. A value of 60 gives index 5, so SelectedIndex becomes 4 ("1
			// hour"); 1 gives SelectedIndex -1, clearing the selection; unknown values fall back
			// to 10 minutes.
			set
			{
				int index = 2;

				switch (value)
				{
					case 1:
						index = 0;
						break;
					case 5:
						index = 1;
						break;
					case 10:
						index = 2;
						break;
					case 20:
						index = 3;
						break;
					case 30:
						index = 4;
						break;
					case 60:
						index = 5;
						break;
					case 120:
						index = 6;
						break;
					case 180:
						index = 7;
						break;
					case 300:
						index = 8;
						break;
					default:
						index = 2;
						break;
				}

				comboInterval.SelectedIndex = index - 1;
			}
		}

		#endregion

		#region Исполняющие методы

		/// <summary>
		/// Selecting in one square list clears the other and highlights the same task and item in
		/// the grid.
		/// </summary>
		private void OperatorSquareList_OnItemSelected(Guid taskid, Guid itemid)
		{
			LineSquareList.UnselectItems();
			TaskList.SelectItem(taskid, itemid);
		}

		private void LineSquareList_OnItemSelected(Guid taskid, Guid itemid)
		{
			OperatorSquareList.UnselectItems();
			TaskList.SelectItem(taskid, itemid);
		}

		/// <summary>
		/// Guid.Empty means the click hit no resource, so both square lists lose their selection.
		/// </summary>
		private void TaskList_OnItemClicked(Guid taskid, Guid itemid)
		{
			if (itemid == Guid.Empty)
			{
				OperatorSquareList.UnselectItems();
				LineSquareList.UnselectItems();
				return;
			}
			OperatorSquareList.SelectItem(taskid, itemid);
			LineSquareList.SelectItem(taskid, itemid);
		}

		/// <summary>
		/// A drag from a square list may only drop onto the task grid, and only if the user may
		/// change operators.
		/// </summary>
		private void OperatorSquareList_OnStartedDrag(Guid itemid)
		{
			OperatorSquareList.SetCanDrop(false);
			LineSquareList.SetCanDrop(false);
			bool can = (galriTra.ClientStatic.User.RightIsSet("CCResources_ChangeOperators"));
			TaskList.SetCanDrop(can);
		}

		private void LineSquareList_OnStartedDrag(Guid itemid)
		{
			OperatorSquareList.SetCanDrop(false);
			LineSquareList.SetCanDrop(false);
			bool can = (galriTra.ClientStatic.User.RightIsSet("CCResources_ChangeLines"));
			TaskList.SetCanDrop(can);
			return;

		}

		/// <summary>
		/// Decides drop targets for a drag that starts in the grid. The virtual line id, then the
		/// operator list, then the line list are checked by id, and each enables its own list and
		/// the grid according to the matching right. An id found in neither list disables every
		/// target.
		/// </summary>
		private void TaskList_OnStartedDrag(Guid itemid)
		{
			if (itemid == TaskGrid.idVirtualLine)
			{
				OperatorSquareList.SetCanDrop(false);
				bool can = (galriTra.ClientStatic.User.RightIsSet("CCResources_ChangeLines"));
				LineSquareList.SetCanDrop(can);
				TaskList.SetCanDrop(can);
				return;
			}
			else
			{
				for (int i = 0; i < OperatorSquareList.Items.Count; i++)
				{
					CTaskResourceInfo info = OperatorSquareList.Items[i] as CTaskResourceInfo;

					if (info.Id == itemid)
					{
						bool can = (galriTra.ClientStatic.User.RightIsSet("CCResources_ChangeOperators"));
						OperatorSquareList.SetCanDrop(can);
						LineSquareList.SetCanDrop(false);
						TaskList.SetCanDrop(can);
						return;
					}
				}

				for (int i = 0; i < LineSquareList.Items.Count; i++)
				{
					CTaskResourceInfo info = LineSquareList.Items[i] as CTaskResourceInfo;

					if (info.Id == itemid)
					{
						bool can = (galriTra.ClientStatic.User.RightIsSet("CCResources_ChangeLines"));
						OperatorSquareList.SetCanDrop(false);
						LineSquareList.SetCanDrop(can);
						TaskList.SetCanDrop(can);
						return;
					}
				}

				OperatorSquareList.SetCanDrop(false);
				LineSquareList.SetCanDrop(false);
				TaskList.SetCanDrop(false);
				return;
			}
		}

		/// <summary>
		/// метод проверяет, можно ли изменить переданную задачу
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		private bool CheckAllowChange(CTaskResourceInfo info)
		{
			TaskProject pjct = m_ProjectHash[info.ExtId] as TaskProject;
			if (pjct == null)
			{
				return false;
			}
			if (!info.CanEdit)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Handles an operator dropped from a task back onto the operator list. It returns the
		/// permission result, so true is returned even when the operator was not in that task and
		/// nothing was removed.
		/// </summary>
		private bool OperatorSquareList_OnDragOutFromTask(Guid taskid, Guid itemid)
		{
			bool chg = false;
			for (int i = 0; i < TaskList.Items.Count; i++)
			{
				CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

				if (info.Id == taskid)
				{
					chg = CheckAllowChange(info);
					if (!chg)
					{
						break;
					}

					// Slot 2 of the task's value array holds the task's operator ids.
					object[] vals = info.Val as object[];
					IList ops = vals[2] as IList;

					if (!ops.Contains(itemid))
					{
						break;
					}

					// The server call comes before the local removal, and the local list is
					// patched so the grid reflects the change before the next RefreshData.
					ClientStatic.CP.CallCenter_Resource_RemoveOperatorFromTask(taskid, itemid);
					ops.Remove(itemid);
					TaskList.Redraw();
					break;
				}
			}
			return chg;
		}

		private bool LineSquareList_OnDragOutFromTask(Guid taskid, Guid itemid)
		{
			bool chg = false;
			for (int i = 0; i < TaskList.Items.Count; i++)
			{
				CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

				if (info.Id == taskid)
				{
					chg = CheckAllowChange(info);
					if (!chg)
					{
						break;
					}

					// Slot 3 is read as the list of line ids; a task whose slot 3 is not an
					// ArrayList is left unchanged.
					object[] vals = info.Val as object[];
					ArrayList ops = vals[3] as ArrayList;

					if (ops == null || !ops.Contains(itemid))
					{
						break;
					}

					ClientStatic.CP.CallCenter_Resource_RemoveLineFromTask(taskid, itemid);
					ops.Remove(itemid);
					TaskList.Redraw();
					break;
				}
			}
			return chg;
		}

		/// <summary>
		/// Removes an operator or line from a task after a drag out of the grid. Only the server is
		/// told here; the local task data is not patched, and other item types are ignored while
		/// still returning the permission result.
		/// </summary>
		private bool TaskList_OnDragOutFromTask(Guid taskid, Guid itemid, int itemtype)
		{
			bool chg = false;
			for (int i = 0; i < TaskList.Items.Count; i++)
			{
				CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

				if (info.Id == taskid)
				{
					chg = CheckAllowChange(info);
					break;
				}
			}
			if (chg)
			{
				switch (itemtype)
				{
					case (int)ETaskResourceType.Operator:
						{
							ClientStatic.CP.CallCenter_Resource_RemoveOperatorFromTask(taskid, itemid);
						}
						break;
					case (int)ETaskResourceType.Line:
						{
							ClientStatic.CP.CallCenter_Resource_RemoveLineFromTask(taskid, itemid);
						}
						break;
				}
			}
			return chg;
		}

		private bool TaskList_OnDragIntoTask(Guid taskid, Guid itemid, int itemtype)
		{
			bool chg = false;
			for (int i = 0; i < TaskList.Items.Count; i++)
			{
				CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

				if (info.Id == taskid)
				{
					// A real line may not be added to a Virtual task; that case returns false
					// before any permission check.
					if (itemtype == (int)ETaskResourceType.Line && info.Type == ETaskResourceType.Virtual)				// линию нельзя переносить на VIRTUAL
					{
						chg = false;
						break;
					}
					chg = CheckAllowChange(info);
					break;
				}
			}
			if (chg)
			{
				switch (itemtype)
				{
					case (int)ETaskResourceType.Operator:
						{
							ClientStatic.CP.CallCenter_Resource_AddOperatorToTask(taskid, itemid);
						}
						break;
					case (int)ETaskResourceType.Line:
						{
							ClientStatic.CP.CallCenter_Resource_AddLineToTask(taskid, itemid);
						}
						break;
				}
			}
			return chg;
		}

		/// <summary>
		/// Sets how many incoming calls a task may run in parallel. Virtual-type tasks and tasks
		/// failing CheckAllowChange are refused. A non-negative count is sent as is, and a negative
		/// count means one less than the current value.
		/// </summary>
		private bool ChangeCountIncomingMax(Guid taskid, int newcount)
		{
			bool change = false;
			for (int i = 0; i < TaskList.Items.Count; i++)
			{
				CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

				if (info.Id == taskid)
				{
					if (info.Type == ETaskResourceType.Virtual)
					{
						change = false;
						break;
					}
					change = CheckAllowChange(info);
					break;
				}
			}
			if (change)
			{
				if (newcount >= 0)
				{
					ClientStatic.CP.CallCenter_Resource_SetIncomingCallCountToTask(taskid, newcount);
				}
				else
				{
					for (int i = 0; i < TaskList.Items.Count; i++)
					{
						CTaskResourceInfo info = TaskList.Items[i] as CTaskResourceInfo;

						if (info.Id == taskid)
						{
							object[] infos = info.Val as object[];

							// Only tasks whose slot 3 holds an int (the parallel count) can be
							// decremented.
							if (infos != null && infos[3].GetType() == typeof(int))
							{
								int phcount = (int)infos[3];			// количество распараллеливаний
								// Clamped to 0..(number of lines - 1). With count 3 and 5 lines
								// this gives min(2,4)=2; with count 7 and 3 lines it gives 2; with
								// count 0 it gives max(0,-1)=0, which equals the count, so nothing
								// is sent.
								int linescount = Math.Max(0,Math.Min(phcount - 1,LineSquareList.Items.Count - 1));

								if (phcount == linescount)
								{
									break;
								}

								// Local value updated together with the server call so the grid
								// redraws the new count at once.
								infos[3] = linescount;

								ClientStatic.CP.CallCenter_Resource_SetIncomingCallCountToTask(taskid, linescount);
								TaskList.Redraw();
							}
							break;
						}
					}
				}
			}
			return change;
		}

		/// <summary>
		/// Drag of the virtual-line count inside the grid; blocked entirely unless the service
		/// setting allows dragging virtual lines.
		/// </summary>
		private bool TaskList_OnDragTaskVirtual(Guid taskid, int newcount)
		{
			if (!ServiceSettings.b_ClientResourcesCanDragVirtualLines)
			{
				return false;
			}

			return ChangeCountIncomingMax(taskid, newcount);
		}

		/// <summary>
		/// Same gate as TaskList_OnDragTaskVirtual, for a virtual line dragged back onto the lines
		/// list.
		/// </summary>
		private bool LineSquareList_OnDragOutFromTaskVirtual(Guid taskid, int newcount)
		{
			if (!ServiceSettings.b_ClientResourcesCanDragVirtualLines)
			{
				return false;
			}

			return ChangeCountIncomingMax(taskid, newcount);
		}

		private void comboInterval_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (OnIntervalChanged != null)
			{
				OnIntervalChanged(null, null);
			}
		}

		#endregion

		#region IoktellMouseWheel Members

		/// <summary>
		/// Wheel events from the main form are forwarded so the task grid scrolls.
		/// </summary>
		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			TaskList.MouseWheelFromMainForm(e);
		}

		#endregion

		#region Метод поиска

		/// <summary>
		/// Case-insensitive substring search over operator names, then line names, so operator hits
		/// come first in the cycle. With fromstart false, the hit after m_LastFound is chosen,
		/// wrapping to the first. For example, with three hits and the last at index 2, index 0 is
		/// chosen next; a last hit no longer found gives index -1, so index 0 too.
		/// </summary>
		private void SearchItem(string txt, bool fromstart)
		{
			m_LastSearchText = txt;

			ArrayList opers = OperatorSquareList.Items;
			ArrayList lines = LineSquareList.Items;

			ArrayList founded = new ArrayList();

			// ----			Ищем операторов

			for (int i = 0; i < opers.Count; i++)
			{
				CTaskResourceInfo info = opers[i] as CTaskResourceInfo;

				if (info.Name.ToLower().IndexOf(txt.ToLower()) >= 0)
				{
					founded.Add(new CGuidString(info.IdName));
				}
			}

			// ----			Ищем линии

			for (int i = 0; i < lines.Count; i++)
			{
				CTaskResourceInfo info = lines[i] as CTaskResourceInfo;

				if (info.Name.ToLower().IndexOf(txt.ToLower()) >= 0)
				{
					founded.Add(new CGuidString(info.IdName));
				}
			}

			// With no match, the user is told and m_LastFound keeps its old value.
			if (founded.Count == 0)
			{
				string txtmsg = "Не найдено ни одного объекта";
				txtmsg = Lang.Get(m_LangPref + "notify.objectsnotfound", txtmsg);
				ClientStatic.Notify.ShowInfo(txtmsg);
				return;
			}

			// ----			Подбираем объект для выделения

			Guid itemid = Guid.Empty;
            
			if (fromstart)
			{
				itemid = (founded[0] as CGuidString).Id;
			}
			else
			{
				int lastindex = -1;

				for (int i = 0; i < founded.Count; i++)
				{
					if ((founded[i] as CGuidString).Id == m_LastFound)
					{
						lastindex = i;
						break;
					}
				}
				if (lastindex < (founded.Count - 1))
				{
					itemid = (founded[lastindex + 1] as CGuidString).Id;
				}
				else
				{
					itemid = (founded[0] as CGuidString).Id;
				}
			}
			m_LastFound = itemid;

			// ----			Если что-то подобрали, то находим объект у каждого списка, и помечаем, у кого-то наверняка найдется

			if (itemid != Guid.Empty)
			{
				OperatorSquareList.SelectItem(Guid.Empty, itemid);
				LineSquareList.SelectItem(Guid.Empty, itemid);
				TaskList.SelectItem(Guid.Empty, itemid);
			}
		}

		/// <summary>
		/// Prompts for search text; empty input only warns, and any failure during the search is
		/// logged and reported as a generic error.
		/// </summary>
		private void StartSearch()
		{
			string txt = "Введите текстовую информацию для поиска объекта:";
			txt = Lang.Get(m_LangPref + "notify.entersearchtext", txt);

			if (lanvariaMB.ShowInput(txt) == DialogResult.OK)
			{
				try
				{
					string text = lanvariaMB.TextValue;
					if (text.Length == 0)
					{
						txt = "Необходимо ввести непустое значение для поиска";
						txt = Lang.Get(m_LangPref + "notify.emptysearchtext", txt);
						ClientStatic.Notify.ShowWarning(txt);
						return;
					}

					SearchItem(text, true);
				}
				catch (Exception ex)
				{
					ClientStatic.Log(ex);
					txt = "Ошибка при выполнении операции";
					txt = Lang.Get(m_LangPref + "notify.error", txt);
					ClientStatic.Notify.ShowError(txt);
				}
			}
		}

		#endregion

		#region Методы обновления данных проектов и задач

		/// <summary>
		/// Visibility rule shared with RefreshTasks: everything is visible while the hash is empty,
		/// and an unknown id is visible.
		/// </summary>
		private bool WasItemSelected(Guid id)
		{
			if (m_ViewedHash.Count == 0)
			{
				return true;
			}
			else
			{
				return (!(m_ViewedHash.Contains(id)) || (bool)m_ViewedHash[id]);
			}
		}

		/// <summary>
		/// Stored expansion wins; with none stored, only the root (Guid.Empty) starts expanded.
		/// </summary>
		private bool WasItemOpened(Guid id)
		{
			bool opened = false;

			if (m_OpenedHash.Contains(id))
			{
				opened = (bool)m_OpenedHash[id];
			}
			else if (id == Guid.Empty)
			{
				opened = true;
			}
			else
			{
				opened = false;
			}

			return opened;
		}

		/// <summary>
		/// Rebuilds the filter tree only when needed. Projects plus their tasks are counted, and
		/// the tree is rebuilt if any id lacks a node or the count differs from the node hash. For
		/// example, 2 projects with 3 tasks each give 8, so a hash of 7 forces a rebuild.
		/// </summary>
		private void UpdateFilter()
		{
			try
			{
				bool isnew = false;
				int cnt = 0;
				// An empty node hash means the tree has never been filled (or held nothing), so
				// saved selections are loaded from the registry first.
				if (m_ItemsInFilterBoxHash.Count == 0)
				{
					RefreshAtStart();
				}
				lock (m_ProjectList)
				{
					for (int i = 0; i < m_ProjectList.Count; i++)
					{
						TaskProject info = m_ProjectList[i];
						cnt++;

						if (!m_ItemsInFilterBoxHash.Contains(info.Id))
						{
							isnew = true;
							break;
						}

						for (int k = 0; k < info.Tasks.Count; k++)
						{
							CGuidString task = info.Tasks[k];
							cnt++;

							if (!m_ItemsInFilterBoxHash.Contains(task.Id))
							{
								isnew = true;
								break;
							}
						}
						if (isnew)
						{
							break;
						}
					}

					// Catches removed items, which the lookup loop above cannot detect.
					if (cnt != m_ItemsInFilterBoxHash.Count)
					{
						isnew = true;
					}

					if (isnew)
					{
						cbsProjects.Items.Clear();
						m_ItemsInFilterBoxHash.Clear();

						// The root node is always checked and not stored in the node hash, so it
						// is not part of the count comparison.
						TreeSimpleItemInfo allinfo = new TreeSimpleItemInfo();
						Guid allitemid = Guid.Empty;
						allinfo.Tag = allitemid;
						allinfo.Text = Lang.Get(m_LangPref + "allprojects", "Все проекты");
						allinfo.Visible = true;
						allinfo.ParentTree = cbsProjects.BoxTree;
						allinfo.Checked = true;
						allinfo.Opened = WasItemOpened(allitemid);

						allinfo.Parent = null;
						cbsProjects.Items.Add(allinfo);

						for (int i = 0; i < m_ProjectList.Count; i++)
						{
							TaskProject info = m_ProjectList[i];

							TreeSimpleItemInfo pinfo = new TreeSimpleItemInfo();
							pinfo.Tag = info.Id;
							pinfo.Text = info.Name;
							pinfo.Visible = true;
							pinfo.ParentTree = cbsProjects.BoxTree;
							pinfo.Checked = WasItemSelected(info.Id);
							pinfo.Opened = WasItemOpened(info.Id);

							pinfo.Parent = allinfo;
							allinfo.Children.Add(pinfo);

							m_ItemsInFilterBoxHash[info.Id] = pinfo;



							// обновление задач

							info.Tasks.Sort();

							for (int k = 0; k < info.Tasks.Count; k++)
							{
								CGuidString task = info.Tasks[k];

								TreeSimpleItemInfo tinfo = new TreeSimpleItemInfo();
								tinfo.Tag = task.Id;
								tinfo.Text = task.Name;
								tinfo.Visible = true;
								tinfo.ParentTree = cbsProjects.BoxTree;
								tinfo.Checked = WasItemSelected(task.Id);
								tinfo.Opened = WasItemOpened(task.Id);

								tinfo.Parent = pinfo;
								pinfo.Children.Add(tinfo);

								m_ItemsInFilterBoxHash[task.Id] = tinfo;
							}
						}
					}
				}

				if (isnew)
				{
					// Redraw happens outside the lock and only when the tree was rebuilt.
					cbsProjects.RedrawFull();
				}
			}
			catch (Exception exception)
			{
				ClientStatic.Log("Resources. UpdateFilter", exception);
			}
		}

		/// <summary>
		/// метод выполняется при первом заполнении фильтра
		/// </summary>
		private void RefreshAtStart()
		{
			try
			{

				string regkey = "";
				string llist = "";
				int semind = -1;
				string sep = "; ";

				regkey = "rs_t_s_[" + ClientStatic.User.ID.ToString() + "]";
				llist = ClientStatic.Registry_GetString(regkey, "");

				semind = -1;
				while ((semind = llist.IndexOf(sep)) >= 0)
				{
					string itemid = llist.Substring(0, semind);
					llist = llist.Remove(0, semind + 2);
					try
					{
						Guid iid = new Guid(itemid);
						m_ViewedHash[iid] = true;
					}
					catch
					{
					}
				}

				regkey = "rs_t_u_[" + ClientStatic.User.ID.ToString() + "]";
				llist = ClientStatic.Registry_GetString(regkey, "");

				semind = -1;
				while ((semind = llist.IndexOf(sep)) >= 0)
				{
					string itemid = llist.Substring(0, semind);
					llist = llist.Remove(0, semind + 2);
					try
					{
						Guid iid = new Guid(itemid);
						m_ViewedHash[iid] = false;
					}
					catch
					{
					}
				}

				int ProjectSelectedCount = 0;				// кол-во выбранных проектов
				int TaskSelectedCount = 0;					// кол-во выбранных задач

				// Tasks with no saved state default to visible. A project becomes visible if at
				// least one of its tasks is, so a project with no tasks starts unchecked. The
				// totals feed the filter box text.
				for (int i = 0; i < m_ProjectList.Count; i++)
				{
					TaskProject info = m_ProjectList[i];
					bool act = false;
					for (int k = 0; k < info.Tasks.Count; k++)
					{
						CGuidString task = info.Tasks[k];

						if (m_ViewedHash.Contains(task.Id))
						{
							bool tactive = WasItemSelected(task.Id);
							act |= tactive;
							TaskSelectedCount += (tactive ? 1 : 0);
						}
						else
						{
							m_ViewedHash[task.Id] = true;
							act = true;
							TaskSelectedCount++;
						}
					}
					m_ViewedHash[info.Id] = act;
					ProjectSelectedCount += (act ? 1 : 0);
				}

				UpdateFilterText(ProjectSelectedCount, TaskSelectedCount);
			}
			catch (Exception exception)
			{
				ClientStatic.Log("Resources. UpdateAtStart", exception);
			}
		}

		/// <summary>
		/// Shows "no task selected" when no task is visible; otherwise shows localised counts such
		/// as projects then tasks, joined by "; ".
		/// </summary>
		private void UpdateFilterText(int selpr, int selt)
		{
			string txt = Lang.Get(m_LangPref + "notaskselected", "Не выбрано ни одной задачи");

			if (selt > 0)
			{
				txt = TextRuler.GetLangNumber(selpr, false, ENumberText.Projects) + "; " + TextRuler.GetLangNumber(selt, false, ENumberText.Tasks);
			}

			cbsProjects.Text = txt;
		}

		/// <summary>
		/// On popup close, the tree state becomes the live filter. Both hashes are rebuilt from the
		/// nodes, the task ids are saved to the per-user registry keys, the summary text is
		/// updated, and the grid is refiltered.
		/// </summary>
		private void cbsProjects_OnCloseUp(object sender, EventArgs e)
		{
			try
			{
				Hashtable viewed_hash = new Hashtable();
				Hashtable opened_hash = new Hashtable();
				ArrayList ViewSelected = new ArrayList();
				ArrayList ViewUnselected = new ArrayList();

				int VisProjectsCount = 0;			// кол-во выбранных проектов
				int VisTasksCount = 0;			// кол-во выбранных задач
				for (int i = 0; i < cbsProjects.Items.Count; i++)
				{
					TreeSimpleItemInfo info = cbsProjects.Items[i];
					Guid id = (Guid)info.Tag;

					viewed_hash[id] = info.Checked;
					opened_hash[id] = info.Opened;

					if (id != Guid.Empty)
					{
						// Ids known as projects are only counted. Every other non-root id is
						// treated as a task and saved as selected or unselected.
						if (m_ProjectHash.Contains(id))
						{
							if (info.Checked)
							{
								VisProjectsCount++;
							}
						}
						else
						{
							if (info.Checked)
							{
								VisTasksCount++;
								ViewSelected.Add(id);
							}
							else
							{
								ViewUnselected.Add(id);
							}
						}
					}
				}

				// ----		Сохранение настроек видимости задач в регистрах

				string regkey = "";
				string regval = "";
				regkey = "rs_t_s_[" + ClientStatic.User.ID.ToString() + "]";
				regval = "";
				for (int i = 0; i < ViewSelected.Count; i++)
				{
					Guid id = (Guid)ViewSelected[i];
					// The trailing "; " after each id is required, because RefreshAtStart only
					// reads entries followed by that separator.
					regval += id.ToString() + "; ";
				}
				ClientStatic.Registry_Set(regkey, regval);

				regkey = "rs_t_u_[" + ClientStatic.User.ID.ToString() + "]";
				regval = "";
				for (int i = 0; i < ViewUnselected.Count; i++)
				{
					Guid id = (Guid)ViewUnselected[i];
					regval += id.ToString() + "; ";
				}
				ClientStatic.Registry_Set(regkey, regval);

				m_ViewedHash = viewed_hash;
				m_OpenedHash = opened_hash;

				UpdateFilterText(VisProjectsCount, VisTasksCount);

				RefreshTasks();
			}
			catch (Exception exception)
			{
				ClientStatic.Log("Resources. FilterSelect", exception);
			}
		}

		/// <summary>
		/// Records expansion so WasItemOpened restores it after a rebuild.
		/// </summary>
		private void cbsProjects_OnNodeExpanded(TreeSimpleItemInfo item, bool Value)
		{
			Guid itemid = (Guid)item.Tag;

			m_OpenedHash[itemid] = Value;
		}

		/// <summary>
		/// Keeps checks consistent while the popup is open. The root toggles every entry; a project
		/// toggles its tasks that have nodes; a task sets its parent project checked if it or any
		/// sibling is checked. The grid itself changes only on close-up.
		/// </summary>
		private void cbsProjects_OnNodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			try
			{
				Guid itemid = (Guid)item.Tag;
				// ----			Выставили

				m_ViewedHash[itemid] = Value;

				// ----			Отметили "Все" - отметить или снять отметку со всех

				if (itemid == Guid.Empty)
				{
					for (int i = 0; i < cbsProjects.Items.Count; i++)
					{
						TreeSimpleItemInfo info = cbsProjects.Items[i];
						Guid id = (Guid)info.Tag;
						info.Checked = Value;
						m_ViewedHash[id] = Value;
					}
				}
				else

					// ----			Отметили проект - отметить все его задачи

					if (m_ProjectHash.Contains(itemid))
					{
						TaskProject project = m_ProjectHash[itemid] as TaskProject;
						for (int k = 0; k < project.Tasks.Count; k++)
						{
							Guid taskid = project.Tasks[k].Id;
							TreeSimpleItemInfo tinfo = m_ItemsInFilterBoxHash[taskid] as TreeSimpleItemInfo;
							if (tinfo != null)
							{
								tinfo.Checked = Value;
								m_ViewedHash[taskid] = Value;
							}
						}
					}
					else

						// ----			Отметили задачу вложенной в проект - проект отмечен,
						// 				если отмечена хотя бы одна из его задач

					if (item.Parent != null)
					{
						TreeSimpleItemInfo parentproject = item.Parent;
						Guid projectid = (Guid)parentproject.Tag;

						bool check = item.Checked;
						if (!check)
						{
							TaskProject info = m_ProjectHash[projectid] as TaskProject;
							for (int k = 0; k < info.Tasks.Count; k++)
							{
								Guid taskid = info.Tasks[k].Id;
								TreeSimpleItemInfo tinfo = m_ItemsInFilterBoxHash[taskid] as TreeSimpleItemInfo;
								if (tinfo != null)
								{
									if (tinfo.Checked)
									{
										check = true;
										break;
									}
								}
							}
						}
						parentproject.Checked = check;
						m_ViewedHash[projectid] = check;
					}

				cbsProjects.Redraw();
			}
			catch (Exception exception)
			{
				ClientStatic.Log("Resources. FilterCheck", exception);
			}
		}

		private void cbsProjects_OnNodeSelected(TreeSimpleItemInfo item)
		{
		}

		#endregion

		#region Методы по обработке растягивания ресурсных списков

		/// <summary>
		/// The splitter position is passed to the list as its new height, so the square list
		/// relayouts to the dragged size.
		/// </summary>
		private void splOper_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			OperatorSquareList.SetHeight(splOper.SplitPosition);
		}

		private void splLine_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			LineSquareList.SetHeight(splLine.SplitPosition);
		}

		#endregion

		#region Методы по обработке списков (автораскрытие при перетаскивании)

		/// <summary>
		/// Creates the 500 ms timer once; later calls keep the existing instance.
		/// </summary>
		private void InitTimer()
		{
			if (m_ExtendTimer != null)
			{
				return;
			}

			m_ExtendTimer = new Timer();
			m_ExtendTimer.Interval = 500;
			m_ExtendTimer.Tick += new EventHandler(ExtendTimer_Tick);
		}

		private void ExtendTimer_Tick(object sender, System.EventArgs e)
		{
			Timer tmr = sender as Timer;
			tmr.Stop();
			CheckExtendTimer();
		}

		/// <summary>
		/// Acts only when m_SqListIndex names a list, that list is visible, and the mouse is
		/// currently over its client area.
		/// </summary>
		private void CheckExtendTimer()
		{
			Control SqList = null;
			switch (m_SqListIndex)
			{
				case 1:
					{
						SqList = OperatorSquareList;
					}
					break;
				case 2:
					{
						SqList = LineSquareList;
					}
					break;
			}
			if (SqList == null)
			{
				return;
			}

			if (!SqList.Visible)
			{
				return;
			}
			if (SqList.ClientRectangle.Contains(SqList.PointToClient(Control.MousePosition)))
			{
				MessageBox.Show("asdf");
			}
		}

		#endregion
	}
}
