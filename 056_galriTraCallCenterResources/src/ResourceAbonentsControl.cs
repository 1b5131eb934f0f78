/*
 * A WinForms control where the user picks a project, then one of its tasks, then a set of abonent
 * states, and sees a grid of how abonents in those states are spread over the task's operators.
 * The constructor builds and colors the layout, loads the state catalog once and subscribes to the
 * grid's move event, while ClientShow reloads projects and tasks. Picking a project fills the task
 * combo from m_Tasks, and picking a task fills the state combo with outgoing or incoming state
 * items. The refresh button encodes the checked states, stores the query in m_SavedParams and
 * calls UpdateView, which passes those values to RefreshData. MoveAbonents reuses the same saved
 * values to move abonents on the server and then redraws.
 */
using System;
using System.Collections;

using lanvaria.Objects;
using lanvaria.Service.TaskManagerSpace;
using galriTra.Controls;
using System.Windows.Forms;

namespace galriTra.CallCenter.Resources
{
	/// <summary>
	/// Summary description for ResourceAbonentsControl.
	/// </summary>
	public class ResourceAbonentsControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		private OperAbonentGrid Grid;
		private galriTra.Controls.lanvariaLabel lanvariaLabel2;
		/// <summary>
		/// Combo items for catalog states flagged as output, built in LoadDataAtStartup and copied
		/// into cbxState whenever an output task is selected.
		/// </summary>
		private ArrayList m_ItemsStatesOut;
		/// <summary>
		/// Combo items for the remaining (input) catalog states, used the same way for input tasks.
		/// </summary>
		private ArrayList m_ItemsStatesIn;
		/// <summary>
		/// Synthetic combo entry whose Tag is the int 3 rather than a catalog row, so btnShow_Click
		/// encodes it in the 3000000 range; it stays null if the catalog came back null.
		/// </summary>
		private TreeSimpleItemInfo m_ItemUndone = null;
		/// <summary>
		/// Synthetic combo entry with int Tag 2, treated like m_ItemUndone.
		/// </summary>
		private TreeSimpleItemInfo m_ItemOther = null;
		/// <summary>
		/// Raw catalog rows for output states, kept parallel to m_ItemsStatesOut.
		/// </summary>
		private ArrayList m_StatesOut;
		private ArrayList m_StatesIn;
		private System.Windows.Forms.Panel pnlFilter;
		private System.Windows.Forms.Panel pnlTopFilter;
		private galriTra.Controls.lanvariaUpDownButton btnShowHide;
		private galriTra.Controls.lanvariaLabel lblFilter;
		private galriTra.Controls.lanvariaComboCheckSet cbxState;
		private System.Windows.Forms.Panel pnlShowHide;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.Panel pnlLeft;
		private System.Windows.Forms.Panel panel1;
		private galriTra.Controls.lanvariaComboBox2 cbxProject;
		private galriTra.Controls.lanvariaComboBox2 cbxTask;
		private galriTra.Controls.lanvariaLabel lblFilter1;
		private galriTra.Controls.lanvariaLabel lblFilter3;
		private galriTra.Controls.lanvariaButton btnShow;		

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private EColorGroup ColorGroup = EColorGroup.Green;		
		/// <summary>
		/// Projects and tasks are loaded by RefreshTaskData on ClientShow; the combo handlers,
		/// RefreshData and btnShow_Click look tasks up in m_Tasks.
		/// </summary>
		private ArrayList m_Projects = null;
		private lanvaria.Service.TaskManagerSpace.TaskItemCollection m_Tasks = null;
		private galriTra.Controls.lanvariaLabel lblFilter2;
		private galriTra.Controls.lanvariaLabel pnlVert2;
		private galriTra.Controls.lanvariaLabel pnlVert1;
		/// <summary>
		/// Prefix for this module's localization keys, joined with a suffix in every Lang.Get call
		/// below.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.resources.";


		public ResourceAbonentsControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent because it writes to labels and the button that only
			// exist from then on.
			SetLanguage();
			// ColorGroup is cast to int to index the shared ClientColors palette arrays, so every
			// themed part uses the same group.
			pnlTopFilter.BackColor = ClientColors.c_FilterPanel[(int)ColorGroup];
			pnlShowHide.BackColor = ClientColors.c_FilterPanel[(int)ColorGroup];			
			btnShowHide.ButtonColor =  ClientColors.c_MainColor[(int)ColorGroup];
			btnShow.UseColorGroup = false;
			btnShow.BorderColor = ClientColors.c_ButtonBorderColor[(int)ColorGroup];
			btnShow.BackColor = ClientColors.c_ButtonBackColor[(int)ColorGroup];
			btnShow.BackColor2 = ClientColors.c_ButtonBackTopDownColor[(int)ColorGroup];
			btnShow.BackColor3 = ClientColors.c_ButtonBackTopColor[(int)ColorGroup];

			pnlVert1.BackColor = ClientColors.c_MainColor[(int)ColorGroup];
			pnlVert2.BackColor = ClientColors.c_MainColor[(int)ColorGroup];
			
			lblFilter1.ForeColor = lblFilter2.ForeColor = lblFilter3.ForeColor = System.Drawing.Color.Gray;


			cbxProject.UseColorGroup = true;
			cbxProject.ColorGroup = ColorGroup;
			cbxTask.UseColorGroup = true;
			cbxTask.ColorGroup = ColorGroup;
			cbxState.ColorGroup = ColorGroup;
			Grid.BaseColor = CResourceDrawing.c_Blue;
			Grid.OnMoveAbonents += new lanvaria.Objects.CommonHandler(MoveAbonents);
			// Runs last, once the state combo has been created and colored.
			LoadDataAtStartup();			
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
			this.Grid = new OperAbonentGrid();
			this.lblFilter1 = new galriTra.Controls.lanvariaLabel();
			this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter3 = new galriTra.Controls.lanvariaLabel();
			this.cbxState = new galriTra.Controls.lanvariaComboCheckSet();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.pnlTopFilter = new System.Windows.Forms.Panel();
			this.btnShowHide = new galriTra.Controls.lanvariaUpDownButton();
			this.lblFilter = new galriTra.Controls.lanvariaLabel();
			this.pnlShowHide = new System.Windows.Forms.Panel();
			this.btnShow = new galriTra.Controls.lanvariaButton();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.pnlVert2 = new galriTra.Controls.lanvariaLabel();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.cbxProject = new galriTra.Controls.lanvariaComboBox2();
			this.pnlVert1 = new galriTra.Controls.lanvariaLabel();
			this.lblFilter2 = new galriTra.Controls.lanvariaLabel();
			this.cbxTask = new galriTra.Controls.lanvariaComboBox2();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.cbxState.Properties)).BeginInit();
			this.pnlFilter.SuspendLayout();
			this.pnlTopFilter.SuspendLayout();
			this.pnlShowHide.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.pnlLeft.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxProject.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxTask.Properties)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Grid
			// 
			this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Grid.BackColor = System.Drawing.Color.White;
			this.Grid.BaseColor = System.Drawing.Color.Green;
			this.Grid.CanDragDrop = false;
			this.Grid.Caption = "";
			this.Grid.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Grid.Location = new System.Drawing.Point(16, 24);
			this.Grid.Name = "Grid";
			this.Grid.Size = new System.Drawing.Size(720, 293);
			this.Grid.TabIndex = 7;
			this.Grid.TotalCount = 0;
			// 
			// lblFilter1
			// 
			this.lblFilter1.AutoSize = true;
			this.lblFilter1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter1.Location = new System.Drawing.Point(8, 11);
			this.lblFilter1.Name = "lblFilter1";
			this.lblFilter1.Size = new System.Drawing.Size(52, 16);
			this.lblFilter1.TabIndex = 0;
			this.lblFilter1.Text = "#Проект:";
			// 
			// lanvariaLabel2
			// 
			this.lanvariaLabel2.AutoSize = true;
			this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lanvariaLabel2.Location = new System.Drawing.Point(16, 8);
			this.lanvariaLabel2.Name = "lanvariaLabel2";
			this.lanvariaLabel2.Size = new System.Drawing.Size(286, 16);
			this.lanvariaLabel2.TabIndex = 5;
			this.lanvariaLabel2.Text = "#Распределение статусов абонентов по операторам:";
			// 
			// lblFilter3
			// 
			this.lblFilter3.AutoSize = true;
			this.lblFilter3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFilter3.Location = new System.Drawing.Point(8, 11);
			this.lblFilter3.Name = "lblFilter3";
			this.lblFilter3.Size = new System.Drawing.Size(58, 16);
			this.lblFilter3.TabIndex = 0;
			this.lblFilter3.Text = "#Статусы:";
			// 
			// cbxState
			// 
			this.cbxState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxState.AutoHeight = true;
			this.cbxState.AutoHeightMinS2 = false;
			this.cbxState.AutoWidth = true;
			this.cbxState.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.cbxState.EditValue = "";
			this.cbxState.Location = new System.Drawing.Point(72, 8);
			this.cbxState.Name = "cbxState";
			this.cbxState.PopupWindowHeight = 200;
			this.cbxState.Properties.AllowFocused = false;
			this.cbxState.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxState.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxState.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxState.Properties.Appearance.Options.UseFont = true;
			this.cbxState.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxState.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxState.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxState.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxState.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxState.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxState.Properties.AutoHeight = false;
			this.cbxState.Properties.PopupFormWidth = 200;
			this.cbxState.Properties.PopupSizeable = false;
			this.cbxState.Properties.ShowPopupCloseButton = false;
			this.cbxState.Properties.ShowPopupShadow = false;
			this.cbxState.ShouldUpdateText = true;
			this.cbxState.Size = new System.Drawing.Size(216, 19);
			this.cbxState.TabIndex = 3;
			this.cbxState.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			// 
			// pnlFilter
			// 
			this.pnlFilter.BackColor = System.Drawing.Color.White;
			this.pnlFilter.Controls.Add(this.pnlTopFilter);
			this.pnlFilter.Controls.Add(this.pnlShowHide);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(752, 99);
			this.pnlFilter.TabIndex = 41;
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
			this.pnlTopFilter.Size = new System.Drawing.Size(720, 24);
			this.pnlTopFilter.TabIndex = 26;
			// 
			// btnShowHide
			// 
			this.btnShowHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnShowHide.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnShowHide.ButtonType = galriTra.Controls.EUpDownButtonType.Down;
			this.btnShowHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnShowHide.Location = new System.Drawing.Point(698, 6);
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
			this.pnlShowHide.Controls.Add(this.btnShow);
			this.pnlShowHide.Controls.Add(this.pnlRight);
			this.pnlShowHide.Controls.Add(this.pnlLeft);
			this.pnlShowHide.Location = new System.Drawing.Point(16, 40);
			this.pnlShowHide.Name = "pnlShowHide";
			this.pnlShowHide.Size = new System.Drawing.Size(720, 59);
			this.pnlShowHide.TabIndex = 25;
			this.pnlShowHide.Resize += new System.EventHandler(this.pnlFilter_Resize);
			// 
			// btnShow
			// 
			this.btnShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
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
			this.btnShow.Location = new System.Drawing.Point(602, 27);
			this.btnShow.Name = "btnShow";
			this.btnShow.ShowFocusRect = true;
			this.btnShow.Size = new System.Drawing.Size(110, 24);
			this.btnShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnShow.TabIndex = 23;
			this.btnShow.Text = "#Обновить";
			this.btnShow.UseColorGroup = false;
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			// 
			// pnlRight
			// 
			this.pnlRight.Controls.Add(this.pnlVert2);
			this.pnlRight.Controls.Add(this.cbxState);
			this.pnlRight.Controls.Add(this.lblFilter3);
			this.pnlRight.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlRight.Location = new System.Drawing.Point(296, 0);
			this.pnlRight.Name = "pnlRight";
			this.pnlRight.Size = new System.Drawing.Size(296, 59);
			this.pnlRight.TabIndex = 22;
			// 
			// pnlVert2
			// 
			this.pnlVert2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert2.Location = new System.Drawing.Point(294, 6);
			this.pnlVert2.Name = "pnlVert2";
			this.pnlVert2.Size = new System.Drawing.Size(2, 47);
			this.pnlVert2.TabIndex = 40;
			// 
			// pnlLeft
			// 
			this.pnlLeft.Controls.Add(this.cbxProject);
			this.pnlLeft.Controls.Add(this.pnlVert1);
			this.pnlLeft.Controls.Add(this.lblFilter1);
			this.pnlLeft.Controls.Add(this.lblFilter2);
			this.pnlLeft.Controls.Add(this.cbxTask);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(296, 59);
			this.pnlLeft.TabIndex = 21;
			// 
			// cbxProject
			// 
			this.cbxProject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxProject.EditValue = "";
			this.cbxProject.HighLightColor = System.Drawing.Color.Empty;
			this.cbxProject.Location = new System.Drawing.Point(72, 8);
			this.cbxProject.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxProject.Name = "cbxProject";
			this.cbxProject.Properties.AllowFocused = false;
			this.cbxProject.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxProject.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxProject.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxProject.Properties.Appearance.Options.UseFont = true;
			this.cbxProject.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxProject.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxProject.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxProject.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxProject.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxProject.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxProject.Properties.AutoHeight = false;
			this.cbxProject.Properties.DropDownRows = 20;
			this.cbxProject.Properties.ShowPopupShadow = false;
			this.cbxProject.Properties.Sorted = true;
			this.cbxProject.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			this.cbxProject.Size = new System.Drawing.Size(216, 19);
			this.cbxProject.TabIndex = 37;
			this.cbxProject.UseLeftDots = false;
			this.cbxProject.SelectedValueChanged += new System.EventHandler(this.cbxProject_SelectedValueChanged);
			// 
			// pnlVert1
			// 
			this.pnlVert1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(182)), ((System.Byte)(109)));
			this.pnlVert1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert1.Location = new System.Drawing.Point(294, 6);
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
			this.lblFilter2.Size = new System.Drawing.Size(52, 16);
			this.lblFilter2.TabIndex = 0;
			this.lblFilter2.Text = "#Задача:";
			// 
			// cbxTask
			// 
			this.cbxTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxTask.EditValue = "";
			this.cbxTask.HighLightColor = System.Drawing.Color.Empty;
			this.cbxTask.Location = new System.Drawing.Point(72, 32);
			this.cbxTask.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTask.Name = "cbxTask";
			this.cbxTask.Properties.AllowFocused = false;
			this.cbxTask.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTask.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxTask.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxTask.Properties.Appearance.Options.UseFont = true;
			this.cbxTask.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxTask.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTask.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxTask.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxTask.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxTask.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxTask.Properties.AutoHeight = false;
			this.cbxTask.Properties.DropDownRows = 20;
			this.cbxTask.Properties.ShowPopupShadow = false;
			this.cbxTask.Properties.Sorted = true;
			this.cbxTask.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.Standard;
			this.cbxTask.Size = new System.Drawing.Size(216, 19);
			this.cbxTask.TabIndex = 37;
			this.cbxTask.UseLeftDots = false;
			this.cbxTask.SelectedValueChanged += new System.EventHandler(this.cbxTask_SelectedValueChanged);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.lanvariaLabel2);
			this.panel1.Controls.Add(this.Grid);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 99);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(752, 333);
			this.panel1.TabIndex = 42;
			// 
			// ResourceAbonentsControl
			// 
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlFilter);
			this.Name = "ResourceAbonentsControl";
			this.Size = new System.Drawing.Size(752, 432);
			((System.ComponentModel.ISupportInitialize)(this.cbxState.Properties)).EndInit();
			this.pnlFilter.ResumeLayout(false);
			this.pnlTopFilter.ResumeLayout(false);
			this.pnlShowHide.ResumeLayout(false);
			this.pnlRight.ResumeLayout(false);
			this.pnlLeft.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxProject.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxTask.Properties)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each Lang.Get call takes a key and built-in Russian text, replacing the designer's
		/// placeholder captions.
		/// </summary>
		private void SetLanguage()
		{
			lanvariaLabel2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "label.abonstatesbyopers", "Распределение статусов абонентов по операторам:");			
			lblFilter.Text = lanvaria.Objects.Lang.Get("cli.filter.filter", "Фильтр:");
			lblFilter1.Text = lanvaria.Objects.Lang.Get("cli.filter.project", "Проект:");
			lblFilter2.Text = lanvaria.Objects.Lang.Get("cli.filter.task", "Задача:");
			lblFilter3.Text = lanvaria.Objects.Lang.Get("cli.filter.states2", "Статусы:");
			btnShow.Text = lanvaria.Objects.Lang.Get("cli.buttons.refresh", "Обновить");
		}		
		//load initial data
		private void LoadDataAtStartup()
		{
			// Each row is an object[] read by position: state id, name, output flag, finished flag
			// and connected flag.
			ArrayList stateitems = ClientStatic.CP.Card_Client_GetTaskUserStates();
			m_StatesOut = new ArrayList();
			m_StatesIn = new ArrayList();
			m_ItemsStatesOut = new ArrayList();
			m_ItemsStatesIn = new ArrayList();
			if (stateitems != null)
			{
				cbxState.Items.Clear();
				for (int i = 0; i < stateitems.Count; i++)
				{
					object[] item = stateitems[i] as object[];
					int statevalue = (int)item[0];
					string name = (string)item[1];
					bool isoutput = (bool)item[2];
					bool isfinished = (bool)item[3];
					bool isconnected = (bool)item[4];
					TreeSimpleItemInfo x = new TreeSimpleItemInfo();
					x.Checked = false;					
					x.Visible = true;
					x.Tag = item;
					x.Text = name;
					string finished = lanvaria.Objects.Lang.Get(m_LangPref + "finished", "завершен");
					string inwork = lanvaria.Objects.Lang.Get(m_LangPref + "inwork", "не завершен");
					// The sub-caption shows whether the state counts as finished.
					x.SubText = isfinished ? finished : inwork;
					x.Opened = true;
					// States are split by direction so that cbxTask_SelectedValueChanged can offer
					// only the set that matches the task type.
					if (isoutput)
					{
                        m_StatesOut.Add(item);
                        m_ItemsStatesOut.Add(x);
					}
					else
					{
                        m_StatesIn.Add(item);
                        m_ItemsStatesIn.Add(x);
					}
				}
				
				// The two synthetic entries are created only when the catalog loaded; they are
				// added to the combo later, per task.
				m_ItemOther = new TreeSimpleItemInfo();
				m_ItemOther.Checked = false;				
				m_ItemOther.Visible = true;
				m_ItemOther.Tag = 2;
				m_ItemOther.Text = lanvaria.Objects.Lang.Get(m_LangPref + "other", "Прочие");
				m_ItemOther.Opened = true;
				
				m_ItemUndone = new TreeSimpleItemInfo();
				m_ItemUndone.Checked = false;				
				m_ItemUndone.Visible = true;
				m_ItemUndone.Tag = 3;
				m_ItemUndone.Text = lanvaria.Objects.Lang.Get(m_LangPref + "fresh", "Нетронутые");
				m_ItemUndone.Opened = true;
			}
			// Redraws even when the catalog is null, which leaves the combo empty.
			cbxState.RedrawFull();
		}
		public void ClientShow()
		{
			RefreshTaskData();
		}

		public void ClientHide()
		{			
		}

		
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{			
		}

		public void MouseWheelFromMainForm(System.Windows.Forms.MouseEventArgs e)
		{
			
		}

		private void RefreshTaskData()
		{
			// The previous selections are kept so they can be found again by Id, because the
			// combos are refilled with new CGuidString objects that would not match by reference.
			CGuidString prevprojectitem = cbxProject.SelectedItem as CGuidString;
			CGuidString prevtaskitem = cbxTask.SelectedItem as CGuidString;

			m_Projects = ClientStatic.CP.CallCenter_Project_GetAll();
			m_Tasks = ClientStatic.CP.CallTask_GetAll();
			
			cbxProject.Properties.Items.Clear();
			CGuidString procuserItem =  null;
			//project
			foreach (TaskProject item in m_Projects) 
			{
				CGuidString pitem = new CGuidString(item.Id, item.Name);
				cbxProject.Properties.Items.Add(pitem);
				if (prevprojectitem != null && item.Id == prevprojectitem.Id)
				{
					procuserItem = pitem;					
				}
			}
			// If the old project is gone, procuserItem stays null and no project is selected.
			cbxProject.SelectedItem = procuserItem;
			cbxTask.SelectedItem = null;
			if (prevtaskitem != null)
			{
				// The search runs over whatever cbxTask holds after the project selection has been
				// set.
				for (int i = 0; i < cbxTask.Properties.Items.Count; i++)
				{
					// procuserItem is reused here as the loop variable for tasks, and the first Id
					// match ends the method.
					procuserItem = cbxTask.Properties.Items[i] as CGuidString;
					if (procuserItem.Id == prevtaskitem.Id)
					{
						cbxTask.SelectedItem = procuserItem;
						return;
					}
				}
			}
		}

		private void cbxProject_SelectedValueChanged(object sender, System.EventArgs e)
		{			
			CGuidString procuserItem = cbxProject.SelectedItem as CGuidString;
			// The task combo is cleared before the null check, so deselecting a project also
			// leaves no tasks.
			cbxTask.Properties.Items.Clear();
			cbxTask.SelectedItem = null;
			cbxTask.Text = "";
			if (procuserItem == null)
				return;			
			string strouttask = lanvaria.Objects.Lang.Get(m_LangPref + "outputtaskshort", "(исх)");
			string strintask = lanvaria.Objects.Lang.Get(m_LangPref + "inputtaskshort", "(вх)");
			// Only tasks whose IdProject matches are listed, each with a short direction suffix
			// taken from its output flag.
			foreach (Task item in m_Tasks)
			{
				if (procuserItem.Id == item.IdProject)
					cbxTask.Properties.Items.Add(new CGuidString(item.Id, item.Name + " " + (item.Parameters.IsOutputTask ? strouttask : strintask)));
			}
		}


		private void cbxTask_SelectedValueChanged(object sender, System.EventArgs e)
		{
			CGuidString gstr = cbxTask.SelectedItem as CGuidString;
			// A null selection returns before any clearing, so the state combo keeps its previous
			// items.
			if (gstr == null)
				return;
			cbxState.Items.Clear();
			cbxState.Text = "";
			try
			{
				lanvaria.Service.TaskManagerSpace.Task task = m_Tasks.GetById(gstr.Id);
				if (task == null)
					return;

				if (task.Parameters.IsOutputTask)
				{
					for (int i = 0; i < m_ItemsStatesOut.Count; i++)
					{
                        cbxState.Items.Add(m_ItemsStatesOut[i] as TreeSimpleItemInfo);
					}
				}
				else
				{
					for (int i = 0; i < m_ItemsStatesIn.Count; i++)
					{
                        cbxState.Items.Add(m_ItemsStatesIn[i] as TreeSimpleItemInfo);
					}
				}

				// The synthetic Other and Untouched entries are offered only for output tasks in
				// MaintainSpecifiedFunction mode.
				if (task.Parameters.IsOutputTask && task.ExtraParameters.OperatorQueryType == EOperatorQueryType.MaintainSpecifiedFunction)
				{
					cbxState.Items.Add(m_ItemOther);
					cbxState.Items.Add(m_ItemUndone);
				}
			}
			finally
			{
				// In finally, so the combo is redrawn even when the task lookup returns early.
				cbxState.RedrawFull();
				cbxState.UpdateText();
			}
		}

        public void RefreshData(Guid idtask, ArrayList states, ArrayList stateinfo, bool isdistributed)
		{
			ArrayList alitems = new ArrayList();
			
			//counters
			int total = 0;
			// The result maps operator Guid to a Hashtable from int state to count, and total is
			// filled through ref.
			Hashtable abonstatesbyopers = ClientStatic.CP.CallCenter_Resource_GetTaskOperAbonCrossPercent(idtask, states, isdistributed, ref total);

			//fill item
			lanvaria.Objects.CallCenterOperatorItemCollection allopers = null;
			lanvaria.Objects.CallCenterGroupItemCollection allgroups = null;
            ClientStatic.CP.CC_GetOperatorsAndGroups(out allgroups, out allopers);

			// htatask marks which operator ids belong to the task; rows follow the order of the
			// task's operator list.
			Hashtable htatask = new Hashtable();
            Task task = m_Tasks.GetById(idtask);
            for (int i = 0; i < task.Parameters.Operators.Count; i++)
			{
				Guid guidoper = (Guid)task.Parameters.Operators[i];
				CCallCenterOperator oper = allopers.GetById(guidoper);
				alitems.Add(new CGuidString(oper.Id, oper.Name));
				htatask[oper.Id] = true;
			}
			string unassigned = lanvaria.Objects.Lang.Get(m_LangPref + "otherandundistributed", "Прочие и неназначенные");
			// Guid.Empty is the key of the extra "other and unassigned" row, and it is added to
			// the table so that CrossValues has an entry for it.
			CGuidString gstrany = new CGuidString(Guid.Empty, unassigned);
			alitems.Add(gstrany);
			Hashtable htany = abonstatesbyopers[Guid.Empty] as Hashtable;
			if (htany == null)
			{
				htany = new Hashtable();
				abonstatesbyopers[Guid.Empty] = htany;
			}
			// Counts for operators outside the task are folded into the Guid.Empty bucket; for
			// example, an outside operator with {5:2} and a bucket holding {5:3} give {5:5}. The
			// folded entries also remain in the table.
			foreach (DictionaryEntry item in abonstatesbyopers)
			{
				Guid g = (Guid)item.Key;
				if (!htatask.Contains(g) && g!= Guid.Empty)
				{
					Hashtable ht = (Hashtable)item.Value;
					foreach (DictionaryEntry dew in ht)
					{
						int k = (int)dew.Key;
						int c = (int)dew.Value;
						if (htany.Contains(k))
						{
							int cp = (int)htany[k];
							htany[k] = cp + c;
						}
						else
							htany[k] = c;
					}
				}
			}
			// The empty catch-all row is dropped only when the task is not distributed, so
			// distributed mode always shows it.
			if (htany.Count == 0 && !isdistributed)
			{
				abonstatesbyopers.Remove(Guid.Empty);
				alitems.Remove(gstrany);
			}

			Grid.TotalCount = total;
			// Drag and drop in the grid is enabled only in distributed mode, and it raises
			// OnMoveAbonents, which is handled by MoveAbonents.
			Grid.CanDragDrop = isdistributed;
			Grid.Items = alitems;
			Grid.CrossValues = abonstatesbyopers;
			Grid.States = stateinfo;
		}

				
		#region Filter logics
		/// <summary>
		/// Example: with pnlShowHide 720 wide and side 10, btnShow moves to left 614, and each half
		/// gets (720 - 96 - 20 + 2) / 2 = 303.
		/// </summary>
		private void pnlFilter_Resize(object sender, System.EventArgs e)
		{
			pnlFilter.SuspendLayout();
			this.SuspendLayout();
			int side = 10;			
			btnShow.Width = 96;
			btnShow.Left = pnlShowHide.Width - btnShow.Width - side;			
			btnShowHide.Left = pnlShowHide.Width - btnShowHide.Width - side ;

			int newWidth = (pnlShowHide.Size.Width - btnShow.Width - side*2 + 2)/2;
			try
			{
				pnlLeft.Width = newWidth;
				pnlRight.Width = newWidth;
			}
			finally
			{
				pnlFilter.ResumeLayout();
				this.ResumeLayout();
			}
		}

		private void btnShowHide_Click(object sender, System.EventArgs e)
		{
			// Up collapses the filter to 40, which is the top strip at y 16 plus its height of 24;
			// otherwise it grows to 99 to reveal pnlShowHide (y 40, height 59).
			if (btnShowHide.ButtonType == EUpDownButtonType.Up)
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

        /// <summary>
        /// Positional list: task id, encoded states, captions and the distributed flag. Only
        /// btnShow_Click fills it, and UpdateView and MoveAbonents cast its items by index.
        /// </summary>
        ArrayList m_SavedParams = new ArrayList();

        void UpdateView()
        {
            Guid idtask = (Guid)m_SavedParams[0];
            ArrayList states = (ArrayList)m_SavedParams[1];
            ArrayList stateinfo = (ArrayList)m_SavedParams[2];
            bool isdistributed = (bool)m_SavedParams[3];
            this.RefreshData(idtask, states, stateinfo, isdistributed);
        }

        private void btnShow_Click(object sender, System.EventArgs e)
		{
			ArrayList states = new ArrayList();
            ArrayList stateinfo = new ArrayList();
			for(int i = 0; i < cbxState.Items.Count; i++)
			{
                galriTra.Controls.TreeSimpleItemInfo x = (galriTra.Controls.TreeSimpleItemInfo)cbxState.Items[i];
				if (x.Checked)
				{
					// Catalog states encode as {id, 1}. Synthetic entries encode as {3000000 +
					// tag, tag}; for example, Other (tag 2) becomes {3000002, 2} with caption id
					// 3000002.
					if (x.Tag is object[])
					{
						object[] o = x.Tag as object[];
                        int state = (int)o[0];
                        string text = (string)o[1];
                        states.Add(new object[] {state, 1});
                        stateinfo.Add(new CIntString((int)state, text));
					}
					else if (x.Tag is int)
					{
						int state = (int)x.Tag;
						string text = x.Text;
						states.Add(new object[] {3000000 + state, state});
						stateinfo.Add(new CIntString(3000000 + state, text));
					}
				}
			}
			CGuidString gstr = cbxTask.SelectedItem as CGuidString;
            // States are gathered before this check, but nothing is stored when no task is
            // selected.
            if (gstr == null)
                return;
            Guid idtask = gstr.Id;
            Task task = m_Tasks.GetById(idtask);
			// Distributed mode is decided by the operator query type alone, and it controls drag
			// and drop and the catch-all row in RefreshData.
			bool isdistributed = task.ExtraParameters.OperatorQueryType == EOperatorQueryType.MaintainSpecifiedFunction;            

            m_SavedParams.Clear();
            m_SavedParams.Add(idtask);
            m_SavedParams.Add(states);
            m_SavedParams.Add(stateinfo);
            m_SavedParams.Add(isdistributed);
            this.UpdateView();
            return;
		}

        public void MoveAbonents(object[] param)
        {
            // The grid passes the source operator, the target operator, the target state, and the
            // largest number of abonents that can be moved.
            CGuidString sourceOper = param[0] as CGuidString;
            CGuidString destOper = param[1] as CGuidString;
            CIntString destState = param[2] as CIntString;
            int maxcount = (int)param[3];
            int count = 0;
            // Above one, the dialog asks how many to move and Cancel aborts; otherwise exactly one
            // is moved without asking.
            if (maxcount > 1)
            {
                MoveAbonentsQueryForm dlg = new MoveAbonentsQueryForm();
                dlg.PrepareShow(sourceOper, destOper, destState, maxcount);
                if (dlg.ShowDialog() == DialogResult.OK)
                    count = dlg.SelectedCount;
                else
                    return;
            }
            else
            {
                count = 1;
            }
            if (count > 0)
            {
                object[] fromstate = new object[] { destState.Id, 1 };
                // This reverses btnShow_Click's encoding: 3000003 becomes {3000003, 3}, while a
                // catalog id such as 7 stays {7, 1}.
                if (destState.Id > 3000000)
                {
                    fromstate = new object[] { destState.Id, destState.Id - 3000000 };
                }
                Guid idtask = (Guid)m_SavedParams[0];
                ArrayList states = (ArrayList)m_SavedParams[1];
                // The task and the state filter come from the last refresh, so the move and the
                // following UpdateView match what the grid shows.
                ClientStatic.CP.CallCenter_Resource_MoveTaskOperAbon(idtask, sourceOper.Id, destOper.Id, fromstate, states, count);
                this.UpdateView();
            }
        }
    
    }

}
