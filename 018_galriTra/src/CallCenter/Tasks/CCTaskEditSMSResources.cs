/*
 * A Windows Forms user control that edits the resource settings of a text task: which operators
 * and supervisors take part, how operators are chosen, and per-subscriber threading with a thread
 * count. Assigning TaskInfo fills the lists from the server in RefreshLists and then marks the
 * task's own values in SetTaskInfo. Reading TaskInfo writes the control state back into that same
 * task object through UpdateTask before returning it. The button bar raises SaveClick or
 * CancelClick, and m_EditMode decides which controls are enabled and whether button 1 saves.
 * Shared state is m_Task, the choice entries in iOper built once in the constructor, and
 * m_EditMode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;

using lanvaria.Service.TaskManagerSpace;
using lanvaria.Service.TaskManagerSpace.Text;

using galriTra;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// Summary description for CCTaskEditSMSResources.
	/// </summary>
	public class CCTaskEditSMSResources : UserControl, IClientControl, IClientKeyDown
	{
		/// <summary>
		/// Color group used by every theming call in the constructor; there it replaces the colors
		/// the designer assigned.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private galriTra.Controls.lanvariaButtonBar buttonBar;
		private galriTra.Controls.lanvariaCheckBoxList listOpers;
		private galriTra.Controls.lanvariaComboBox2 listChoose;
		private galriTra.Controls.lanvariaLabel lblOperatorChoice;
		private galriTra.Controls.lanvariaLabel lblOperators;
		private galriTra.Controls.lanvariaLabel lblSupervisors;
		private galriTra.Controls.lanvariaCheckBoxList listSupers;
		private galriTra.Controls.lanvariaSpinEdit2 spinLines;
		private Container components = null;

        private bool m_EditMode = true;

		private TextTask m_Task;
		private Guid m_projectID = Guid.Empty;
		/// <summary>
		/// Operator-choice entries in the order Directly, Turn, Random, Custom, built once and
		/// re-added to listChoose on each RefreshLists.
		/// </summary>
		private ArrayList iOper = new ArrayList();
		private galriTra.Controls.lanvariaLabel lblUseThreads;
		private galriTra.Controls.lanvariaCheckBox chAbonent;
		private string m_LangPref = "cli.modules.cc.tasks.";
		private galriTra.Controls.lanvariaLabel lblThreadCount;
		/// <summary>
		/// Конструктор
		/// </summary>
		public CCTaskEditSMSResources()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			SetLanguage();
			string s = "";
			s = Lang.Get("cli.buttons.save","Сохранить");
			// Tag 1 is save and tag 2 is cancel; buttonBar_OnButtonPressed switches on these tags
			// and ChangeButtonEnable(1, ...) toggles the save button by the same tag.
			this.buttonBar.RightButtons.Add(new ButtonProperty(s,"F2",Keys.F2, 1));
			s = Lang.Get("cli.buttons.cancel","Отмена");
			this.buttonBar.RightButtons.Add(new ButtonProperty(s,"Esc",Keys.Escape, 2));
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(buttonBar_OnButtonPressed);

			// Must run before any TaskInfo assignment, because RefreshLists and SetTaskInfo both
			// read iOper.
			this.CreateItemArrays();
			this.listOpers.UseColorGroup = true;
			this.listOpers.ColorGroup = m_ColorGroup;
			this.listSupers.UseColorGroup = true;
			this.listSupers.ColorGroup = m_ColorGroup;

            this.spinLines.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            this.spinLines.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
            this.spinLines.DisabledBackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];
            
            this.chAbonent.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.chAbonent.RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			this.listChoose.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			this.listChoose.HighLightColor = ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
            this.listChoose.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[(int)m_ColorGroup];

            this.buttonBar.ColorGroup = m_ColorGroup;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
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
            this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
            this.listOpers = new galriTra.Controls.lanvariaCheckBoxList();
            this.lblOperators = new galriTra.Controls.lanvariaLabel();
            this.listChoose = new galriTra.Controls.lanvariaComboBox2();
            this.lblOperatorChoice = new galriTra.Controls.lanvariaLabel();
            this.lblSupervisors = new galriTra.Controls.lanvariaLabel();
            this.listSupers = new galriTra.Controls.lanvariaCheckBoxList();
            this.spinLines = new galriTra.Controls.lanvariaSpinEdit2();
            this.lblUseThreads = new galriTra.Controls.lanvariaLabel();
            this.chAbonent = new galriTra.Controls.lanvariaCheckBox();
            this.lblThreadCount = new galriTra.Controls.lanvariaLabel();
            this.SuspendLayout();
            // 
            // buttonBar
            // 
            this.buttonBar.BackColor = System.Drawing.Color.White;
            this.buttonBar.ButtonHeight = 24;
            this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.cgCallcenter;
            this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Location = new System.Drawing.Point(0, 445);
            this.buttonBar.MaxWidth = 110;
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.buttonBar.Size = new System.Drawing.Size(640, 59);
            this.buttonBar.TabIndex = 2;
            // 
            // listOpers
            // 
            this.listOpers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listOpers.BlockCheckBoxes = false;
            this.listOpers.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.listOpers.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.listOpers.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.listOpers.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.listOpers.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.listOpers.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
            this.listOpers.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.listOpers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.listOpers.GrayColor = System.Drawing.Color.Black;
            this.listOpers.Location = new System.Drawing.Point(16, 40);
            this.listOpers.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listOpers.Name = "listOpers";
            this.listOpers.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listOpers.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(238)))), ((int)(((byte)(240)))));
            this.listOpers.ShowUpDown = false;
            this.listOpers.Size = new System.Drawing.Size(200, 344);
            this.listOpers.TabIndex = 3;
            this.listOpers.UseColorGroup = false;
            // 
            // lblOperators
            // 
            this.lblOperators.AutoSize = true;
            this.lblOperators.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblOperators.Location = new System.Drawing.Point(16, 16);
            this.lblOperators.Name = "lblOperators";
            this.lblOperators.Size = new System.Drawing.Size(67, 16);
            this.lblOperators.TabIndex = 5;
            this.lblOperators.Text = "#Операторы:";
            // 
            // listChoose
            // 
            this.listChoose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.listChoose.EditValue = "";
            this.listChoose.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(238)))), ((int)(((byte)(240)))));
            this.listChoose.Location = new System.Drawing.Point(16, 414);
            this.listChoose.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listChoose.Name = "listChoose";
            this.listChoose.Properties.AllowFocused = false;
            this.listChoose.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listChoose.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.listChoose.Properties.Appearance.Options.UseBorderColor = true;
            this.listChoose.Properties.Appearance.Options.UseFont = true;
            this.listChoose.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
            this.listChoose.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.listChoose.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listChoose.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.listChoose.Properties.AutoHeight = false;
            this.listChoose.Properties.DropDownRows = 20;
            this.listChoose.Properties.ShowPopupShadow = false;
            this.listChoose.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.listChoose.Size = new System.Drawing.Size(200, 19);
            this.listChoose.TabIndex = 7;
            this.listChoose.SelectedIndexChanged += new System.EventHandler(this.listChoose_SelectedIndexChanged);
            // 
            // lblOperatorChoice
            // 
            this.lblOperatorChoice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblOperatorChoice.AutoSize = true;
            this.lblOperatorChoice.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblOperatorChoice.Location = new System.Drawing.Point(16, 392);
            this.lblOperatorChoice.Name = "lblOperatorChoice";
            this.lblOperatorChoice.Size = new System.Drawing.Size(157, 16);
            this.lblOperatorChoice.TabIndex = 8;
            this.lblOperatorChoice.Text = "#Вариант обхода операторов:";
            // 
            // lblSupervisors
            // 
            this.lblSupervisors.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblSupervisors.AutoSize = true;
            this.lblSupervisors.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSupervisors.Location = new System.Drawing.Point(232, 16);
            this.lblSupervisors.Name = "lblSupervisors";
            this.lblSupervisors.Size = new System.Drawing.Size(79, 16);
            this.lblSupervisors.TabIndex = 10;
            this.lblSupervisors.Text = "#Супервизоры:";
            // 
            // listSupers
            // 
            this.listSupers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.listSupers.BlockCheckBoxes = false;
            this.listSupers.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.listSupers.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
            this.listSupers.ColorScrollArrow = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.listSupers.ColorScrollBar = System.Drawing.Color.FromArgb(((int)(((byte)(195)))), ((int)(((byte)(202)))), ((int)(((byte)(208)))));
            this.listSupers.ColorScrollEmpty = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(235)))), ((int)(((byte)(240)))));
            this.listSupers.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
            this.listSupers.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.listSupers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.listSupers.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.listSupers.Location = new System.Drawing.Point(232, 40);
            this.listSupers.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listSupers.Name = "listSupers";
            this.listSupers.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
            this.listSupers.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(238)))), ((int)(((byte)(240)))));
            this.listSupers.ShowUpDown = false;
            this.listSupers.Size = new System.Drawing.Size(184, 392);
            this.listSupers.TabIndex = 9;
            this.listSupers.UseColorGroup = false;
            // 
            // spinLines
            // 
            this.spinLines.EditValue = 1;
            this.spinLines.Location = new System.Drawing.Point(432, 96);
            this.spinLines.Name = "spinLines";
            this.spinLines.Properties.AllowFocused = false;
            this.spinLines.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.spinLines.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.spinLines.Properties.Appearance.Options.UseBorderColor = true;
            this.spinLines.Properties.Appearance.Options.UseFont = true;
            this.spinLines.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
            this.spinLines.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.spinLines.Properties.Mask.EditMask = "N00";
            this.spinLines.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.spinLines.MaxValue = 1;
            this.spinLines.MinValue = 1;
            this.spinLines.Size = new System.Drawing.Size(192, 19);
            this.spinLines.TabIndex = 11;
            // 
            // lblUseThreads
            // 
            this.lblUseThreads.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblUseThreads.AutoSize = true;
            this.lblUseThreads.BackColor = System.Drawing.Color.White;
            this.lblUseThreads.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUseThreads.Location = new System.Drawing.Point(432, 16);
            this.lblUseThreads.Name = "lblUseThreads";
            this.lblUseThreads.Size = new System.Drawing.Size(134, 16);
            this.lblUseThreads.TabIndex = 6;
            this.lblUseThreads.Text = "#Использование потоков:";
            // 
            // chAbonent
            // 
            this.chAbonent.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chAbonent.BlockCheckBoxes = false;
            this.chAbonent.CheckByRow = false;
            this.chAbonent.Checked = true;
            this.chAbonent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chAbonent.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chAbonent.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chAbonent.Gray = false;
            this.chAbonent.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chAbonent.GrayText = "";
            this.chAbonent.LeftMargin = 3;
            this.chAbonent.Location = new System.Drawing.Point(432, 37);
            this.chAbonent.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chAbonent.Name = "chAbonent";
            this.chAbonent.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chAbonent.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chAbonent.RectSize = 13;
            this.chAbonent.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chAbonent.Selected = false;
            this.chAbonent.ShowUpDown = false;
            this.chAbonent.Size = new System.Drawing.Size(200, 24);
            this.chAbonent.TabIndex = 12;
            this.chAbonent.Text = "#Поабонентное исполнение";
            this.chAbonent.TopMargin = 3;
            this.chAbonent.WordWrap = false;
            this.chAbonent.CheckedChanged += new System.EventHandler(this.chAbonent_CheckedChanged);
            // 
            // lblThreadCount
            // 
            this.lblThreadCount.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblThreadCount.AutoSize = true;
            this.lblThreadCount.BackColor = System.Drawing.Color.White;
            this.lblThreadCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblThreadCount.Location = new System.Drawing.Point(432, 72);
            this.lblThreadCount.Name = "lblThreadCount";
            this.lblThreadCount.Size = new System.Drawing.Size(115, 16);
            this.lblThreadCount.TabIndex = 13;
            this.lblThreadCount.Text = "#Количество потоков:";
            // 
            // CCTaskEditSMSResources
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblThreadCount);
            this.Controls.Add(this.chAbonent);
            this.Controls.Add(this.spinLines);
            this.Controls.Add(this.lblSupervisors);
            this.Controls.Add(this.listSupers);
            this.Controls.Add(this.lblOperatorChoice);
            this.Controls.Add(this.listChoose);
            this.Controls.Add(this.lblUseThreads);
            this.Controls.Add(this.lblOperators);
            this.Controls.Add(this.listOpers);
            this.Controls.Add(this.buttonBar);
            this.Name = "CCTaskEditSMSResources";
            this.Size = new System.Drawing.Size(640, 504);
            this.Resize += new System.EventHandler(this.CCTaskEditResources_Resize);
            this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Replaces the designer's "#" placeholder texts with strings keyed under m_LangPref plus
		/// "taskprops.text.".
		/// </summary>
		private void SetLanguage()
		{
			string NameSpace = this.m_LangPref+"taskprops.text.";
			this.lblOperators.Text = Lang.Get(NameSpace+"operators","Операторы:");
			this.lblOperatorChoice.Text = Lang.Get(NameSpace+"operatorchoice","Вариант обхода операторов:");
			this.lblSupervisors.Text = Lang.Get(NameSpace+"supervisors","Супервизоры:");
			this.lblUseThreads.Text = Lang.Get(NameSpace+"threadsheader","Использование потоков:");
			this.chAbonent.Text = Lang.Get(NameSpace+"usethreads","Поабонентное исполнение");
			this.lblThreadCount.Text = Lang.Get(NameSpace+"threadcount","Количество потоков:");
		}

		/// <summary>
		/// Lays out three equal columns with 16-pixel margins; for Width 640, width = (640 - 48 -
		/// 32) / 3 = 186, so the supervisors column starts at 218 and the threading column at 420.
		/// </summary>
		private void CCTaskEditResources_Resize(object sender, System.EventArgs e)
		{
			if(this.Height <= 0) return;
			int m = 16;
			int width = (this.Width - m*3 - m*2)/3;
			this.listOpers.Width = width;
			this.listSupers.Width = width;
			this.spinLines.Width = width;
			this.chAbonent.Width = width;

			this.listSupers.Left = m + width + m;
			this.spinLines.Left = m + width + m + width + m;
			// Offset by 3 pixels, the same amount as the checkbox's LeftMargin set in the
			// designer.
			this.chAbonent.Left = this.spinLines.Left - 3;
			this.lblSupervisors.Left = this.listSupers.Left;
			this.lblUseThreads.Left = this.spinLines.Left;
			this.lblThreadCount.Left = this.spinLines.Left;

			this.listChoose.Width = width;
			this.lblOperatorChoice.Width = width;
			this.lblUseThreads.Width = width;
			this.lblThreadCount.Width = width;
			// The supervisors list reaches down to the combo's bottom, while the operators list
			// stops 30 pixels above the combo, where the choice label sits.
			this.listSupers.Height = this.listChoose.Bottom - this.listSupers.Top;
			this.listOpers .Height = this.listChoose.Top - 30 - this.listOpers.Top;
		}

		#region IClientControl Members
		public void ClientShow()
		{
		}

		/// <summary>
		/// Функция, вызывается, когда интерфейс прячем
		/// </summary>
		public void ClientHide()
		{			
		}  
		#endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Keys from the main form go only to the button bar, which holds the F2 and Esc
			// buttons added in the constructor.
			this.buttonBar.KeyDownFromMainForm(e);				
		}

		#endregion

		/// <summary>
		/// Project id для которого создается задание
		/// </summary>
		public Guid projectID
		{
			get { return this.m_projectID; }
			set { this.m_projectID = value; }
		}
        
		/// <summary>
		/// Информация о задании
		/// </summary>
		public TextTask TaskInfo
		{
			get 
			{
				// This getter has a side effect: each read overwrites the operators, choice,
				// supervisors and thread settings of the assigned task and returns that same
				// object. A read before any assignment finds m_Task null.
				UpdateTask();
				return m_Task; 
			}
			set 
			{
				// A null value is ignored, so the previously assigned task stays in place.
				if(value == null) return;
				m_Task = value;
			    // Save is enabled only in edit mode and when the task is newly created or the user
			    // holds the task-edit privilege. Setting EditMode afterwards replaces this button
			    // state with its own value.
			    var editMode =  EditMode &&
			                    m_Task != null && (m_Task.IsJustCreated || m_Task.UserPrivileges.Contains(PolicyConstants.PrivilegeId_TaskEdit));

			    buttonBar.ChangeButtonEnable(1, editMode);
				// RefreshLists must come first, because it rebuilds the items that SetTaskInfo
				// then checks and selects.
				RefreshLists();
				SetTaskInfo();
			}
		}
        
		/// <summary>
		/// Нажатие кнопки CancelClick 
		/// </summary>
		public event EventHandler CancelClick;
        
		/// <summary>
		/// Нажатие кнопки SaveClick 
		/// </summary>
		public event EventHandler SaveClick;
        
		/// <summary>
		/// Режим редактирования при false - только просмотр
		/// </summary>
		public bool EditMode
		{
			get
			{
                return m_EditMode; 
			}
			set
			{
                m_EditMode = value;
                // Only button 1 changes immediately; the other controls pick up the new mode on
                // the next TaskInfo assignment.
                buttonBar.ChangeButtonEnable(1, value);
			}
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch((int)Tag)
			{
				// In edit mode button 1 raises SaveClick; otherwise it acts as cancel. Both
				// branches then clear m_EditMode without disabling the button, so a later press
				// raises CancelClick. Events are raised with null sender and args.
				case 1:
                    if (m_EditMode)
                    {
                        if (SaveClick != null)
                            SaveClick(null, null);
                    }
					else if (CancelClick != null)
						CancelClick(null,null);

                    m_EditMode = false;
					break;
				case 2:
					if(CancelClick != null)
						CancelClick(null,null);

                    m_EditMode = false;
					break;
			}
		}

		/// <summary>
		/// Pairs an EChoiceOperator with its display text; ToString supplies the combo's text. It
		/// hides galriTra.Controls.ItemInfo, which is why that one is always written in full.
		/// </summary>
		private class ItemInfo
		{
			private object m_Value = null;
			public object Value
			{
				get
				{
					return this.m_Value;
				}
				set
				{
					this.m_Value = value;
				}
			}
            
			public string Name
			{
				get
				{
					return this.m_Name;
				}
				set
				{
					this.m_Name = value;
				}
			}
			public override string ToString()
			{
				return m_Name;
			}
			private string m_Name = "";
			public ItemInfo()
			{
			}
			public ItemInfo(object Value , string Name)
			{
				this.m_Value = Value;
				this.m_Name = Name;
			}
            
		}

		private void listChoose_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.ChangeOperView();
		}

		private void ChangeOperView()
		{
			bool tag = false;
			// Only the Directly mode turns on the up/down arrows. It also sorts by Tag first, so
			// operators keep the order given by the indexes SetTaskInfo stored.
			if(this.listChoose.SelectedItem != null && this.listChoose.SelectedItem.ToString() != "" && (EChoiceOperator)((ItemInfo)this.listChoose.SelectedItem).Value == EChoiceOperator.Directly)
			{
				tag = true;
			}
			if(this.listOpers.ShowUpDown != tag)
                this.listOpers.ShowUpDown = tag;
            
			if(this.listOpers.ShowUpDown)
			{
				this.listOpers.Items.SortByTagAndName();
			}
			else
			{
				this.listOpers.Items.SortByName();
			}
			this.listOpers.Redraw();
		}

		private void CreateItemArrays()
		{
			string tmp = "";
			string namespace1 = this.m_LangPref + "sets.text.";

			tmp = Lang.Get(namespace1+"operatorchoice.directlist","По списку");
			this.iOper.Add(new ItemInfo(EChoiceOperator.Directly , tmp));

			tmp = Lang.Get(namespace1+"operatorchoice.turn","Поочередно");
			this.iOper.Add(new ItemInfo(EChoiceOperator.Turn , tmp));

			tmp = Lang.Get(namespace1+"operatorchoice.random","Случайный выбор");
			this.iOper.Add(new ItemInfo(EChoiceOperator.Random , tmp));

			tmp = Lang.Get(namespace1+"operatorchoice.custom","Пользовательская процедура");
			this.iOper.Add(new ItemInfo(EChoiceOperator.Custom , tmp));

		}
        
		/// <summary>
		/// For a Directly task, the task's own operators are added first in stored order; the
		/// remaining server operators follow, and the list is then sorted by name. The checkbox and
		/// spin defaults set here are overwritten by SetTaskInfo.
		/// </summary>
		private void RefreshLists()
		{
			CallCenterGroupItemCollection grs;
			CallCenterOperatorItemCollection ops;
			ClientStatic.CP.CC_GetOperatorsAndGroups(out grs,out ops);
            
			this.listOpers.Items.Clear();
			if(this.m_Task.Parameters.ChoiceOperator == EChoiceOperator.Directly)
			{
				CCallCenterOperator op;
				foreach(Guid id in this.m_Task.Parameters.Operators)
				{
					op = ops.GetById(id);
					if(op != null)
					{
						this.listOpers.Items.Add(new galriTra.Controls.ItemInfo(op.Id , op.Name));
						// Removing the operator from ops keeps the second loop from adding it a
						// second time.
						ops.Remove(op);
					}
				}
			}
			foreach(CCallCenterOperator op in ops)
			{
				this.listOpers.Items.Add(new galriTra.Controls.ItemInfo(op.Id , op.Name));
			}            
			this.listOpers.Items.SortByName();
			this.listOpers.Enabled = this.EditMode ;
			this.listOpers.Redraw();

			this.listChoose.Properties.Items.Clear();
			foreach(ItemInfo inf in this.iOper)
			{
				this.listChoose.Properties.Items.Add(inf);
			}
			this.listChoose.Enabled = this.EditMode;

			// Supervisor candidates are all users returned by the server, not only call-center
			// operators.
			GuidStringItemCollection gs = ClientStatic.CP.Info_GetAllUsersGS();
			this.listSupers.Items.Clear();
            
			foreach(CGuidString cgs in gs)
			{
				this.listSupers.Items.Add(new galriTra.Controls.ItemInfo(cgs.Id , cgs.Name));
			}
			this.listSupers.Items.SortByName();
			this.listSupers.Enabled = this.EditMode;
            
			this.listSupers.Redraw();

			ClientStatic.CP.GetAllExtLinesEnabledForTask();
			this.chAbonent.Checked = true;
			this.chAbonent.Enabled = this.EditMode;
			this.spinLines.Value = 10;
			this.spinLines.MaxValue = 100;
			this.spinLines.MinValue = 1;
			this.spinLines.Enabled = this.EditMode;            
		}


		/// <summary>
		/// Operators are rebuilt from checked items in list order. With no choice selected, as for
		/// output tasks where SetTaskInfo sets index -1, the mode falls back to Random. Thread
		/// settings are copied even when their controls are disabled.
		/// </summary>
		private void UpdateTask()
		{
			m_Task.Parameters.Operators.Clear();
			foreach(galriTra.Controls.ItemInfo inf in this.listOpers.Items)
			{
				if(inf.Checked)
				{
					m_Task.Parameters.Operators.Add(inf.ID);
				}
			}
			if(this.listChoose.SelectedIndex >= 0)
				m_Task.Parameters.ChoiceOperator = (EChoiceOperator)((ItemInfo)this.listChoose.SelectedItem).Value;
			else
				m_Task.Parameters.ChoiceOperator = EChoiceOperator.Random;
            
			m_Task.Parameters.Supervisors.Clear();
			foreach(galriTra.Controls.ItemInfo inf in this.listSupers.Items)
			{
				if(inf.Checked)
				{
					m_Task.Parameters.Supervisors.Add(inf.ID);
				}
			}
			this.m_Task.Parameters.IsMultiThread = this.chAbonent.Checked;
			this.m_Task.Parameters.ThreadMaxCount = Convert.ToInt32(this.spinLines.Value);
		}

		private void SetTaskInfo()
		{
			// For output tasks, operators and the choice mode are disabled and cleared, so a later
			// UpdateTask stores no operators and Random. Threading is editable only for output
			// tasks.
			if(this.m_Task.Parameters.IsOutputTask)
			{
				this.listOpers.Enabled = false;
				this.listChoose.Enabled = false;
				this.listOpers.DecheckAll();
				this.listChoose.SelectedIndex = -1;
									
			}
			else
			{
				this.listOpers.Enabled = this.EditMode;
				this.listChoose.Enabled = this.EditMode;
				this.listOpers.DecheckAll();
				for(int i = 0; i < this.m_Task.Parameters.Operators.Count;i++)
				{
					Guid op = this.m_Task.Parameters.Operators[i];
					galriTra.Controls.ItemInfo inf = this.listOpers.Items.GetById(op);
					if(inf != null)
					{
						inf.Checked = true;
						// The Tag records the position in the task's list; for stored operators
						// [B, A], B gets 0 and A gets 1, and sorting by tag shows B first.
						inf.Tag = i;
					}
				}
				this.listOpers.Redraw();
				bool tag = false;
				foreach(ItemInfo inf in this.iOper)
				{
					if(((EChoiceOperator)inf.Value) == this.m_Task.Parameters.ChoiceOperator)
					{
						this.listChoose.SelectedItem = inf;
						tag = true;
						break;
					}
				}
				// If the stored mode matches none of the four entries, the first entry, Directly,
				// is selected.
				if(!tag && this.listChoose.Properties.Items.Count > 0)
					this.listChoose.SelectedItem = this.listChoose.Properties.Items[0];
			}
			// Called directly so that arrows and sorting match the current mode even when the
			// selection did not change and raised no event.
			this.ChangeOperView();
            
			this.listSupers.DecheckAll();
			foreach(Guid sp in this.m_Task.Parameters.Supervisors)
			{
				galriTra.Controls.ItemInfo inf = this.listSupers.Items.GetById(sp);
				if(inf != null)
				{
					inf.Checked = true;
				}
			}
			this.listSupers.Redraw();
			if(this.m_Task.Parameters.IsOutputTask)
			{
				this.chAbonent.Enabled = EditMode;
				this.spinLines.Enabled = EditMode;
				this.chAbonent.Checked  = this.m_Task.Parameters.IsMultiThread;
				this.spinLines.Value   =  this.m_Task.Parameters.ThreadMaxCount;
			}
			else
			{
				this.chAbonent.Enabled = false;
				this.spinLines.Enabled = false;
				this.chAbonent.Checked  =  false;
				// Non-output tasks are shown with threading off and a count of 0.
				this.spinLines.Value = 0;
			}
		}

		/// <summary>
		/// Only in edit mode does the checkbox enable the spin edit; in view mode the spin edit
		/// stays disabled.
		/// </summary>
		private void chAbonent_CheckedChanged(object sender, System.EventArgs e)
		{
			if(EditMode)
			{
				this.spinLines.Enabled = this.chAbonent.Checked;
			}
		}

	}
}
