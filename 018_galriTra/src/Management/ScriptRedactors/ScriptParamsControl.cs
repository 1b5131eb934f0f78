/*
 * A Windows Forms user control that shows a script's type, name, version times and debug flags,
 * checks the script's element graph, and drives saving through events raised to its host. The host
 * assigns Script and ScriptType, then calls UpdateInfo to fill the labels. The Check button runs
 * StartCheck: a first pass records every object that some other object transfers to, then
 * CheckCounts and Check report problems as coloured rows in a three-column grid. The save buttons
 * copy the checkbox flags into the script, validate the name, and raise OnSaveLocal, OnSaveAs or
 * OnSaveServer. Double-clicking a result row raises OnLocate with that row's object.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using lanvaria;
using galriTra.Controls;
using lanvaria.Service.ScriptLogicSpace;
using System.Drawing.Drawing2D;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using EIdentificatorType = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.EIdentificatorType;
using EWebIdentificatorType = lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines.EIdentificatorType;

namespace galriTra.Management.ScriptRedactors
{
	public partial class ScriptParamsControl : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
	{
		/// <summary>
		/// Raised by the save buttons when the typed name matches the script's current name; its
		/// string return value is kept as the saved script path for a later server upload.
		/// </summary>
		public event handler_SaveLocal OnSaveLocal;
		/// <summary>
		/// Raised after a local save with the returned path, but only when that path is non-empty.
		/// </summary>
		public event handler_SaveServer OnSaveServer;
		/// <summary>
		/// Raised with the typed name when it differs from the script's current name; it also
		/// returns the path used for the server upload.
		/// </summary>
		public event handler_SaveAs OnSaveAs;
		/// <summary>
		/// Raised by the close button (tag 4, Esc).
		/// </summary>
		public event handler_Exit OnExit;
		/// <summary>
		/// Raised from Grid_DoubleClick with the CObjectH attached to the focused result row.
		/// </summary>
		public event handler_Locate OnLocate;

		#region private fields

		private lanvariaButtonBar ButtonBar;
		private lanvariaTextEdit2 NameEdit;
		private lanvariaLabel InfoLabel;
		private lanvariaBevel lanvariaBevel1;
		private lanvariaLabel SrvVersLabel;
		private lanvariaLabel LocalVersLabel;
		private lanvariaLabel ResultLabel;
		private lanvariaLabel CreatorLabel;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private lanvariaLabel SrvVersion;
		private lanvariaLabel LocVersion;
		private lanvariaLabel SrvCreator;
		private lanvariaLabel NameLabel;
		private lanvariaLabel TypeLabel;
		private lanvariaLabel TypeL;
		private lanvariaLabel DebugLabel;
		private lanvariaCheckBox cbDebug;
		private lanvariaCheckBox cbLog;
        /// <summary>
        /// Picks which branch StartCheck and CheckCounts take; a value outside IVR, Dlg and SVC
        /// leaves the grid empty after a check.
        /// </summary>
        EScriptType m_ScriptType;
		/// <summary>
		/// Script being edited; read by every check and save path, so most members throw if it is
		/// still null.
		/// </summary>
		CScriptHandle m_Script=null;
		private lanvariaGridUI Grid;
		/// <summary>
		/// Palette group passed on to the grid, checkboxes, button bar and name editor border in
		/// the constructor.
		/// </summary>
		protected EColorGroup m_ColorGroup;
        private galriTra.Controls.OGrid2.CDataColumn ElementGridColumn;
        private galriTra.Controls.OGrid2.CDataColumn StatusGridColumn;
        private galriTra.Controls.OGrid2.CDataColumn DescriptionGridColumn;

		#endregion

		#region constants
		/// <summary>
		/// Row colours for check results; the colour passed to AddRowToGrid becomes the row's text
		/// colour in Grid_CustomDrawCell.
		/// </summary>
		System.Drawing.Color c_Error = Color.Red;
		System.Drawing.Color c_Error2 = Color.DarkOrange;
		System.Drawing.Color c_Warning1 = System.Drawing.Color.Gold;
		System.Drawing.Color c_Warning2 = System.Drawing.Color.SteelBlue;
		System.Drawing.Color c_Notify = System.Drawing.Color.Gray;
		#endregion

		#region private vars

		/// <summary>
		/// Common prefix of the localization keys in this control, so for example "total" is looked
		/// up as "cli.modules.admin.scripts.check.total".
		/// </summary>
		private string m_LangPref="cli.modules.admin.scripts.check.";
		/// <summary>
		/// Running totals for the current check; StartCheck resets them and prints the errors alone
		/// and the warnings and notes summed in its final row.
		/// </summary>
		private int errcnt=0;
		private int warncnt=0;
		private int notifycnt=0;
		/// <summary>
		/// Backing list of OneGridRow items bound to the grid; each AddRowToGrid appends to it and
		/// rebinds.
		/// </summary>
		private ArrayList m_List=new ArrayList();
		/// <summary>
		/// Set of objects that are the target of at least one transfer, used as keys with a dummy
		/// value; filled by FillTransfers and read by Check to find unreferenced elements.
		/// </summary>
		Hashtable transferedobjects=new Hashtable();
		/// <summary>
		/// Server-side info for the script as last passed to UpdateInfo(si); may be null, in which
		/// case the server version label stays blank.
		/// </summary>
		private lanvaria.Objects.CScriptInfo m_CurrentSI=null;
		/// <summary>
		/// Set once UpdateBeforeSaveServer has built web archives; ClientShow clears it, so
		/// archives are rebuilt at most once per showing of the control.
		/// </summary>
		private bool m_Updated=false;
		/// <summary>
		/// Localized captions filled by SetLanguage, used for the type label and as the first and
		/// second column of script-level result rows.
		/// </summary>
		private string s_Ivr="";
		private string s_Dlg="";
		private string s_Svc="";
		private string s_Objects="";
		private string s_EltGrp="";

		#endregion

		#region public vars

		/// <summary>
		/// Assigning a script also copies its IsDebug and IsLog flags into the two checkboxes; the
		/// value must not be null because the setter reads both flags.
		/// </summary>
		public CScriptHandle Script
		{
			set
			{
				// The checkboxes are the editable copy of the flags; UpdateBeforeSave writes them
				// back into the script before any save.
				m_Script=value;
				cbDebug.Checked=m_Script.IsDebug;
				cbLog.Checked=m_Script.IsLog;
			}
			get
			{
				return m_Script;
			}
		}
		/// <summary>
		/// Plain stored value read by StartCheck (through the field) and CheckCounts (through this
		/// property).
		/// </summary>
		public EScriptType ScriptType
		{
			set
			{
				m_ScriptType=value;
			}
			get
			{
				return m_ScriptType;
			}
		}

		#endregion

		/// <summary>
		/// Builds the control for one palette group and fills the button bar; the tag given to each
		/// button is the number ButtonBar_OnButtonPressed switches on.
		/// </summary>
		public ScriptParamsControl(EColorGroup cg)
		{
			InitializeComponent();
			// Must run before SetLanguage, which sets captions on the three column objects created
			// here.
			InitializeGridControl();
			SetLanguage();

			string sc = "";
            m_ColorGroup = cg;
            Grid.ColorGroup = m_ColorGroup;
            this.NameEdit.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.NameEdit.Properties.AppearanceFocused.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            cbDebug.ColorGroup = m_ColorGroup;
			cbLog.ColorGroup = m_ColorGroup;
			ButtonBar.ColorGroup = m_ColorGroup;

			sc=lanvaria.Objects.Lang.Get("cli.buttons.check","Проверить");
			// Tag 2 runs the check.
			ButtonBar.LeftButtons.Add(new ButtonProperty(sc,"Ctrl+D",Keys.D|Keys.Control,2));

			// With the setting on, Save (tag 0) saves locally and a separate button (tag 3) also
			// uploads; with it off, the only Save button carries tag 3, so every save goes through
			// the upload path.
			if(lanvaria.Objects.Utils.IsNullBool(lanvaria.Classes.AppConfiguration.AppSettings["ShowScriptsSaveOnServerButton"],false))
			{
				sc=lanvaria.Objects.Lang.Get("cli.buttons.save","Сохранить");
				ButtonBar.RightButtons.Add(new ButtonProperty(sc,"Ctrl+S",Keys.S|Keys.Control,0));
				sc=lanvaria.Objects.Lang.Get("cli.buttons.onserver","На сервер");
				ButtonBar.RightButtons.Add(new ButtonProperty(sc,"Ctrl+Shift+S",Keys.S|Keys.Shift|Keys.Control,3));
			}
			else
			{
				sc=lanvaria.Objects.Lang.Get("cli.buttons.save","Сохранить");
				ButtonBar.RightButtons.Add(new ButtonProperty(sc,"Ctrl+S",Keys.S|Keys.Control,3));
			}

			sc=lanvaria.Objects.Lang.Get("cli.buttons.close","Закрыть");
			// Tag 4 closes; Esc is its shortcut.
			ButtonBar.RightButtons.Add(new ButtonProperty(sc,"Esc",Keys.Escape,4));

			// Button clicks and forwarded shortcuts both arrive here with the button's tag.
			ButtonBar.OnButtonPressed+=new ButtonPressed_handler(ButtonBar_OnButtonPressed);
		}
			
		/// <summary>
		/// Устанавливает настройки контрола Grid
		/// </summary>
		private void InitializeGridControl()
		{
			// Columns get empty captions here; SetLanguage fills them in afterwards.
			ElementGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "Element");
			ElementGridColumn.Width = 100;
			StatusGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "Status");
			StatusGridColumn.Width = 100;
			DescriptionGridColumn = new galriTra.Controls.OGrid2.CDataColumn("", "Description");
			DescriptionGridColumn.Width = 300;
			// Sorting is turned off so rows stay in insertion order, keeping the element-count row
			// first and the totals row last.
			this.Grid.AllowSort = false;
			this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { ElementGridColumn, StatusGridColumn, DescriptionGridColumn };
			this.Grid.ResetSort();

			// The custom draw handler gives each cell the text colour stored in its row.
			this.Grid.CustomDrawCell += new galriTra.Controls.OGrid2.CustomDrawHandler(this.Grid_CustomDrawCell);
			this.Grid.DoubleClick += new EventHandler(Grid_DoubleClick);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; child controls are released by the
			// base class.
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.InfoLabel = new galriTra.Controls.lanvariaLabel();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.NameLabel = new galriTra.Controls.lanvariaLabel();
			this.SrvVersLabel = new galriTra.Controls.lanvariaLabel();
			this.LocalVersLabel = new galriTra.Controls.lanvariaLabel();
			this.SrvVersion = new galriTra.Controls.lanvariaLabel();
			this.LocVersion = new galriTra.Controls.lanvariaLabel();
			this.ResultLabel = new galriTra.Controls.lanvariaLabel();
			this.SrvCreator = new galriTra.Controls.lanvariaLabel();
			this.CreatorLabel = new galriTra.Controls.lanvariaLabel();
			this.TypeLabel = new galriTra.Controls.lanvariaLabel();
			this.TypeL = new galriTra.Controls.lanvariaLabel();
			this.DebugLabel = new galriTra.Controls.lanvariaLabel();
			this.cbDebug = new galriTra.Controls.lanvariaCheckBox();
			this.cbLog = new galriTra.Controls.lanvariaCheckBox();
			this.Grid = new galriTra.Controls.lanvariaGridUI();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Cancel;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 485);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(816, 59);
			this.ButtonBar.TabIndex = 0;
			// 
			// NameEdit
			// 
			this.NameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.NameEdit.DisabledBackColor = System.Drawing.Color.Empty;
			this.NameEdit.DisabledBorderColor = System.Drawing.Color.Empty;
			this.NameEdit.DisabledForeColor = System.Drawing.Color.Empty;
			this.NameEdit.EditValue = "asdf";
			this.NameEdit.Location = new System.Drawing.Point(216, 64);
			this.NameEdit.MainColor = System.Drawing.Color.Empty;
			this.NameEdit.Name = "NameEdit";
			this.NameEdit.SelectionLength = 0;
			this.NameEdit.SelectionStart = 0;
			this.NameEdit.Size = new System.Drawing.Size(584, 19);
			this.NameEdit.TabIndex = 25;
			this.NameEdit.Text = "asdf";
			this.NameEdit.UseColorGroup = false;
			// 
			// InfoLabel
			// 
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.InfoLabel.Location = new System.Drawing.Point(16, 16);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(140, 13);
			this.InfoLabel.TabIndex = 22;
			this.InfoLabel.Text = "#Информация о сценарии";
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 196);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(784, 8);
			this.lanvariaBevel1.TabIndex = 19;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// NameLabel
			// 
			this.NameLabel.AutoSize = true;
			this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.NameLabel.ForeColor = System.Drawing.Color.Gray;
			this.NameLabel.Location = new System.Drawing.Point(28, 67);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(67, 13);
			this.NameLabel.TabIndex = 23;
			this.NameLabel.Text = "#Название:";
			// 
			// SrvVersLabel
			// 
			this.SrvVersLabel.AutoSize = true;
			this.SrvVersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.SrvVersLabel.ForeColor = System.Drawing.Color.Gray;
			this.SrvVersLabel.Location = new System.Drawing.Point(28, 123);
			this.SrvVersLabel.Name = "SrvVersLabel";
			this.SrvVersLabel.Size = new System.Drawing.Size(114, 13);
			this.SrvVersLabel.TabIndex = 24;
			this.SrvVersLabel.Text = "#Версия на сервере:";
			// 
			// LocalVersLabel
			// 
			this.LocalVersLabel.AutoSize = true;
			this.LocalVersLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LocalVersLabel.ForeColor = System.Drawing.Color.Gray;
			this.LocalVersLabel.Location = new System.Drawing.Point(28, 179);
			this.LocalVersLabel.Name = "LocalVersLabel";
			this.LocalVersLabel.Size = new System.Drawing.Size(112, 13);
			this.LocalVersLabel.TabIndex = 20;
			this.LocalVersLabel.Text = "#Локальная версия:";
			// 
			// SrvVersion
			// 
			this.SrvVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SrvVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.SrvVersion.ForeColor = System.Drawing.Color.Gray;
			this.SrvVersion.Location = new System.Drawing.Point(216, 123);
			this.SrvVersion.Name = "SrvVersion";
			this.SrvVersion.Size = new System.Drawing.Size(576, 23);
			this.SrvVersion.TabIndex = 27;
			// 
			// LocVersion
			// 
			this.LocVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.LocVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.LocVersion.ForeColor = System.Drawing.Color.Gray;
			this.LocVersion.Location = new System.Drawing.Point(216, 179);
			this.LocVersion.Name = "LocVersion";
			this.LocVersion.Size = new System.Drawing.Size(576, 23);
			this.LocVersion.TabIndex = 27;
			// 
			// ResultLabel
			// 
			this.ResultLabel.AutoSize = true;
			this.ResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ResultLabel.Location = new System.Drawing.Point(16, 216);
			this.ResultLabel.Name = "ResultLabel";
			this.ResultLabel.Size = new System.Drawing.Size(179, 13);
			this.ResultLabel.TabIndex = 29;
			this.ResultLabel.Text = "#Результаты проверки сценария:";
			// 
			// SrvCreator
			// 
			this.SrvCreator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SrvCreator.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.SrvCreator.ForeColor = System.Drawing.Color.Gray;
			this.SrvCreator.Location = new System.Drawing.Point(216, 151);
			this.SrvCreator.Name = "SrvCreator";
			this.SrvCreator.Size = new System.Drawing.Size(576, 23);
			this.SrvCreator.TabIndex = 27;
			// 
			// CreatorLabel
			// 
			this.CreatorLabel.AutoSize = true;
			this.CreatorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.CreatorLabel.ForeColor = System.Drawing.Color.Gray;
			this.CreatorLabel.Location = new System.Drawing.Point(28, 151);
			this.CreatorLabel.Name = "CreatorLabel";
			this.CreatorLabel.Size = new System.Drawing.Size(71, 13);
			this.CreatorLabel.TabIndex = 20;
			this.CreatorLabel.Text = "#Создатель:";
			// 
			// TypeLabel
			// 
			this.TypeLabel.AutoSize = true;
			this.TypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.TypeLabel.ForeColor = System.Drawing.Color.Gray;
			this.TypeLabel.Location = new System.Drawing.Point(28, 39);
			this.TypeLabel.Name = "TypeLabel";
			this.TypeLabel.Size = new System.Drawing.Size(36, 13);
			this.TypeLabel.TabIndex = 24;
			this.TypeLabel.Text = "#Тип:";
			// 
			// TypeL
			// 
			this.TypeL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TypeL.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.TypeL.ForeColor = System.Drawing.Color.Gray;
			this.TypeL.Location = new System.Drawing.Point(216, 39);
			this.TypeL.Name = "TypeL";
			this.TypeL.Size = new System.Drawing.Size(576, 23);
			this.TypeL.TabIndex = 27;
			// 
			// DebugLabel
			// 
			this.DebugLabel.AutoSize = true;
			this.DebugLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.DebugLabel.ForeColor = System.Drawing.Color.Gray;
			this.DebugLabel.Location = new System.Drawing.Point(28, 95);
			this.DebugLabel.Name = "DebugLabel";
			this.DebugLabel.Size = new System.Drawing.Size(96, 13);
			this.DebugLabel.TabIndex = 24;
			this.DebugLabel.Text = "#Режим отладки:";
			// 
			// cbDebug
			// 
			this.cbDebug.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbDebug.BlockCheckBoxes = false;
			this.cbDebug.CheckByRow = false;
			this.cbDebug.ColorGroup = galriTra.Controls.EColorGroup.GridCheck;
			this.cbDebug.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.cbDebug.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.cbDebug.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbDebug.ForeColor = System.Drawing.Color.Gray;
			this.cbDebug.Gray = false;
			this.cbDebug.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.cbDebug.GrayText = "";
			this.cbDebug.LeftMargin = 3;
			this.cbDebug.Location = new System.Drawing.Point(213, 91);
			this.cbDebug.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbDebug.Name = "cbDebug";
			this.cbDebug.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
			this.cbDebug.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbDebug.RectSize = 15;
			this.cbDebug.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.cbDebug.Selected = false;
			this.cbDebug.ShowUpDown = false;
			this.cbDebug.Size = new System.Drawing.Size(131, 24);
			this.cbDebug.TabIndex = 31;
			this.cbDebug.Text = "#компоненты";
			this.cbDebug.TopMargin = 3;
			this.cbDebug.WordWrap = false;
			// 
			// cbLog
			// 
			this.cbLog.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbLog.BlockCheckBoxes = false;
			this.cbLog.CheckByRow = false;
			this.cbLog.ColorGroup = galriTra.Controls.EColorGroup.GridCheck;
			this.cbLog.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.cbLog.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.cbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbLog.ForeColor = System.Drawing.Color.Gray;
			this.cbLog.Gray = false;
			this.cbLog.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.cbLog.GrayText = "";
			this.cbLog.LeftMargin = 3;
			this.cbLog.Location = new System.Drawing.Point(352, 91);
			this.cbLog.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbLog.Name = "cbLog";
			this.cbLog.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(170)))), ((int)(((byte)(170)))), ((int)(((byte)(170)))));
			this.cbLog.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.cbLog.RectSize = 15;
			this.cbLog.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.cbLog.Selected = false;
			this.cbLog.ShowUpDown = false;
			this.cbLog.Size = new System.Drawing.Size(123, 24);
			this.cbLog.TabIndex = 31;
			this.cbLog.Text = "#логирование";
			this.cbLog.TopMargin = 3;
			this.cbLog.WordWrap = false;
			// 
			// Grid
			// 
			this.Grid.AllowColumnResize = true;
			this.Grid.AllowSort = true;
			this.Grid.AllowToolTip = false;
			this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.Grid.BackColor = System.Drawing.Color.White;
			this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.Standart;
			this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
			this.Grid.DataSource = null;
			this.Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.Grid.DisabledForeColor = System.Drawing.Color.Gray;
			this.Grid.DrawLines = false;
			this.Grid.FocusedColumn = null;
			this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.Grid.HeaderHeight = 22;
			this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
			this.Grid.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.Grid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.Grid.LoadColumnWidthFromRegistry = true;
			this.Grid.Location = new System.Drawing.Point(16, 232);
			this.Grid.MultiSelect = false;
			this.Grid.Name = "Grid";
			this.Grid.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
			this.Grid.Size = new System.Drawing.Size(784, 245);
			this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.Grid.TabIndex = 32;
			this.Grid.Text = "oGrid1";
			this.Grid.TopPixel = 0;
			this.Grid.TopRowIndex = 0;
			// 
			// ScriptParamsControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbDebug);
			this.Controls.Add(this.NameEdit);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.lanvariaBevel1);
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.SrvVersLabel);
			this.Controls.Add(this.LocalVersLabel);
			this.Controls.Add(this.ButtonBar);
			this.Controls.Add(this.SrvVersion);
			this.Controls.Add(this.LocVersion);
			this.Controls.Add(this.SrvCreator);
			this.Controls.Add(this.CreatorLabel);
			this.Controls.Add(this.TypeLabel);
			this.Controls.Add(this.TypeL);
			this.Controls.Add(this.DebugLabel);
			this.Controls.Add(this.cbLog);
			this.Controls.Add(this.Grid);
			this.Controls.Add(this.ResultLabel);
			this.Name = "ScriptParamsControl";
			this.Size = new System.Drawing.Size(816, 544);
			this.VisibleChanged += new System.EventHandler(this.ScriptParamsControl_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Устанавдивает нужный язык для полей контрола
		/// </summary>
		private void SetLanguage()
		{
			// Each text comes from the localization table under the m_LangPref key, with the
			// Russian text given as the second argument.
			InfoLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptinfo","Информация о сценарии");
			NameLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptname","Название:");
			SrvVersLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptsrvversion","Версия на сервере:");
			LocalVersLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptlocalversion","Локальная версия:");
			ResultLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptcheckresults","Результаты проверки сценария:");
			CreatorLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptcreator","Создатель:");
			TypeLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scripttype","Тип:");
			DebugLabel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.scriptdebugmode","Режим отладки:");
			cbDebug.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.debugcomponents","компоненты");
			cbLog.Text=lanvaria.Objects.Lang.Get(m_LangPref+"label.debuglog","логирование");

			this.ElementGridColumn.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.element", "Элемент");
			this.StatusGridColumn.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.state", "Статус");
			this.DescriptionGridColumn.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "table.description", "Описание");

			// These captions are stored rather than shown directly, because UpdateInfo, StartCheck
			// and CheckCounts place them into labels and grid rows later.
			s_Ivr=lanvaria.Objects.Lang.Get(m_LangPref+"ivr","Сценарий IVR");
			s_Dlg=lanvaria.Objects.Lang.Get(m_LangPref+"dlg","Сценарий диалога");
			s_Svc=lanvaria.Objects.Lang.Get(m_LangPref+"svc","Служебный сценарий");
			s_Objects=lanvaria.Objects.Lang.Get(m_LangPref+"objects","объекты");
			s_EltGrp=lanvaria.Objects.Lang.Get(m_LangPref+"eltgroup","группа элементов");
		}
		
		/// <summary>
		/// Очищает содержимое таблицы грида
		/// </summary>
		public void ClearGridView()
		{
			// Clearing the list and unbinding together keeps the grid from showing stale rows.
			m_List.Clear();
			this.Grid.DataSource = null;
		}

		/// <summary>
		/// Добавляет строку в содержимое таблицы грида
		/// </summary>
		/// <param name="c">Цвет</param>
		/// <param name="s1">1Я колонка</param>
		/// <param name="s2">2Я колонка</param>
		/// <param name="s3">3Я колонка</param>
		/// <param name="o">Основной объект строки</param>
		public void AddRowToGrid(Color c, string s1, string s2, string s3, object o)
		{
            // The grid is unbound before the list changes and rebound afterwards, so it reloads
            // from the updated list.
            Grid.DataSource = null;

            OneGridRow one = new OneGridRow(c, s1, s2, s3);
            // Object is kept so a double-click can locate it; script-level rows pass null and
            // therefore do nothing on double-click.
            one.Object = o;
			this.m_List.Add(one);
			// Index of the row just appended, e.g. 3 when the list held three rows before; the
			// grid focuses and scrolls to it so the newest result stays in view.
			int iRow = this.m_List.Count - 1;
            Grid.DataSource = m_List;
            Grid.SetFocusedRowHandleAndScroll(Grid.GetRowHandle(iRow));
            Grid.Refresh();
		}

		/// <summary>
		/// Обрабатывает охбытие нажатия на клавишу мышки
		/// </summary>
		/// <param name="sender">Объект, в котором произошло событие</param>
		/// <param name="e">Параметры события</param>
		private void Grid_DoubleClick(object sender, EventArgs e)
		{
            // Non-OneGridRow rows and rows without a CObjectH object are ignored, so only element
            // rows raise OnLocate.
            OneGridRow w = this.Grid.GetRow(this.Grid.FocusedRowHandle) as OneGridRow;
			if(w!=null)
			{
                if (w.Object != null)
				{
					CObjectH obj=w.Object as CObjectH;

					if(obj!=null)
					{
						if(OnLocate!=null)
						{
							OnLocate(obj);
						}
					}
				}
			}
		}

		/// <summary>
		/// Добавляет ошибку
		/// </summary>
		/// <param name="obj">Объект, в котором найдена ошибка</param>
		/// <param name="errproperty">Свойство объекта, в котором найдена ошибка</param>
		/// <param name="text">Текст ошибки</param>
		private void AddError(CObjectH obj,string errproperty,string text)
		{
			// The element label is formatted from the localized "object" template with the
			// element's name, so obj must not be null.
			string s="объект \"{0}\"";
			s=lanvaria.Objects.Lang.Get(m_LangPref+"object",s);
			s=string.Format(s,obj.Name);
			// Error rows use red and add one to the error total.
			AddRowToGrid(c_Error,s,errproperty,text,obj);
			errcnt++;
		}

		/// <summary>
		/// Добавляет предупреждение
		/// </summary>
		/// <param name="obj">Объект, в котором обнаружено предупреждение</param>
		/// <param name="errproperty">Свойство объекта, с которым связано предупреждение</param>
		/// <param name="text">Текс предупреждения</param>
		private void AddWarning(CObjectH obj,string errproperty,string text)
		{
			string s="объект \"{0}\"";
			s=lanvaria.Objects.Lang.Get(m_LangPref+"object",s);
			s=string.Format(s,obj.Name);
			// Warnings use SteelBlue and are counted in warncnt, which the summary row adds to
			// notifycnt.
			AddRowToGrid(c_Warning2,s,errproperty,text,obj);
			warncnt++;
		}

		/// <summary>
		/// Добавляет замечание
		/// </summary>
		/// <param name="obj">Объект, с которым связано замечание</param>
		/// <param name="errproperty">Свойство объекта, с которым связано замечание</param>
		/// <param name="text">Текст замечания</param>
		private void AddNotify(CObjectH obj,string errproperty,string text)
		{
			string s="объект \"{0}\"";
			s=lanvaria.Objects.Lang.Get(m_LangPref+"object",s);
			s=string.Format(s,obj.Name);
			// Notes use gray; they are summed with warnings in the totals row.
			AddRowToGrid(c_Notify,s,errproperty,text,obj);
			notifycnt++;
		}

		/// <summary>
		/// Инициализирует процесс выполнения проверки
		/// </summary>
		private void StartCheck()
		{
			try
			{
				// Every check starts from an empty grid, zero counters and an empty transfer set,
				// so repeated checks do not accumulate.
				this.ClearGridView();
				errcnt=0;
				warncnt=0;
				notifycnt=0;
				transferedobjects.Clear();
				// Per-type tally indexed by each object's Type2; a Type2 outside 0 to 499 throws,
				// and the catch below logs it and ends the check with the rows added so far.
				int[] cnt=new int [500];				
				string sscript=""; //Тип сценария (Диалоговый или IVR)
				string sstat=lanvaria.Objects.Lang.Get(m_LangPref+"stat","статистика");
				string lbl;

				// The three branches run the same steps and differ only in the caption in the
				// first column.
				switch (m_ScriptType)
				{
					case EScriptType.IVR:
						sscript=s_Ivr;
						lbl=lanvaria.Objects.Lang.Get(m_LangPref + "quantity", "Количество элементов : {0}");
						lbl = string.Format(lbl, m_Script.ObjectList.Count.ToString());
						// The first row gives the number of objects in the script.
						AddRowToGrid(Color.Black, sscript, sstat, lbl, null);
						//Заполняем набор объектов переходов и производим подсчет типов
						for (int i = 0; i < m_Script.ObjectList.Count; i++)
						{
							CObjectH obj = m_Script.ObjectList[i] as CObjectH;
							FillTransfers(obj);
							cnt[obj.Type2]++;
						}
                        // Script-wide presence checks run once, between the counting pass and the
                        // per-object pass.
                        CheckCounts(cnt);
						for (int i = 0; i < m_Script.ObjectList.Count; i++)
						{
							CObjectH obj = m_Script.ObjectList[i] as CObjectH;
							Check(obj);							
						}
						string sr="Итого ошибок: {0} ,  замечаний : {1}";
						string ssr=lanvaria.Objects.Lang.Get(m_LangPref+"total",sr);
						// The second placeholder receives warnings and notes together, e.g. 2
						// errors, 1 warning and 3 notes give "2" and "4".
						ssr=string.Format(ssr,errcnt,(warncnt+notifycnt));
						AddRowToGrid(Color.Black,sscript,sstat,ssr,null);	
						break;
					case EScriptType.Dlg:
						sscript=s_Dlg;
						lbl=lanvaria.Objects.Lang.Get(m_LangPref+"quantity","Количество элементов : {0}");
						lbl=string.Format(lbl,m_Script.ObjectList.Count.ToString());
						AddRowToGrid(Color.Black,sscript,sstat,lbl,null);
						//Заполняем набор объектов переходов и производим подсчет типов
						for(int i=0;i<m_Script.ObjectList.Count;i++)
						{
							CObjectH obj=m_Script.ObjectList[i] as CObjectH;
							FillTransfers(obj);
							cnt[obj.Type2]++;	
						}		
						CheckCounts(cnt);
						for(int i=0;i<m_Script.ObjectList.Count;i++)
						{
							CObjectH obj=m_Script.ObjectList[i] as CObjectH;
							Check(obj);
						}
						sr="Итого ошибок: {0} ,  замечаний : {1}";
						ssr=lanvaria.Objects.Lang.Get(m_LangPref+"total",sr);
						ssr=string.Format(ssr,errcnt,(warncnt+notifycnt));
						AddRowToGrid(Color.Black,sscript,sstat,ssr,null);
						break;
					case EScriptType.SVC:
						sscript=s_Svc;
						lbl=lanvaria.Objects.Lang.Get(m_LangPref+"quantity","Количество элементов : {0}");
						lbl=string.Format(lbl,m_Script.ObjectList.Count.ToString());
						AddRowToGrid(Color.Black,sscript,sstat,lbl,null);
						//Заполняем набор объектов переходов и производим подсчет типов
						for(int i=0;i<m_Script.ObjectList.Count;i++)
						{
							CObjectH obj=m_Script.ObjectList[i] as CObjectH;
							FillTransfers(obj);
							cnt[obj.Type2]++;
						}
						CheckCounts(cnt);
						for(int i=0;i<m_Script.ObjectList.Count;i++)
						{
							CObjectH obj=m_Script.ObjectList[i] as CObjectH;
							Check(obj);							
						}
						sr="Итого ошибок: {0} ,  замечаний : {1}";
						ssr=lanvaria.Objects.Lang.Get(m_LangPref+"total",sr);
						ssr=string.Format(ssr,errcnt,(warncnt+notifycnt));
						AddRowToGrid(Color.Black,sscript,sstat,ssr,null);					
						break;

				}
			}
			catch(Exception ex)
			{
				// Any exception ends the check; it is logged and not shown to the user.
				ClientStatic.Log("ScriptParams.StartCheck",ex);
			}
		}

		/// <summary>
		/// Заполняет таблицу переходов
		/// </summary>
		/// <param name="osrc">Объект со ссылками</param>
		private void FillTransfers(CObjectH osrc)
		{			
			// Reflection over the public properties of the object's runtime type finds transfer
			// targets without knowing each element class.
			Type memberType=osrc.GetType();
			PropertyInfo[] allProperties=memberType.GetProperties();

			foreach(PropertyInfo pi in allProperties)
			{	
				// Properties that CanViewPropertyOnApp rejects for the designer are skipped, so
				// their targets do not count as references.
				if (!ScriptClientApp.CanViewPropertyOnApp(pi, EClientApp.Designer))
					continue;

				object [] carr=pi.GetCustomAttributes(typeof(InspectorParams),true);
				// A property counts as a transfer only when it carries InspectorParams and its
				// name starts with "Transfer".
				if(carr.Length>0 && pi.Name.StartsWith("Transfer"))
				{
					object oval=pi.GetValue(osrc,null);
					if(oval!=null)
					{
						//Запоминаем
						transferedobjects[oval]="1";
					}
				}
			}

			//Переходы на меню	
			if(osrc is CObjectHMenu)
			{
				CObjectHMenu om=osrc as CObjectHMenu;
				CMenuPairArray exts=om.Pairs;
				if(exts!=null && exts.Arr!=null)
				{
					for(int i=0;i<exts.Arr.Count;i++)
					{
						CMenuPair mp=exts.Arr[i] as CMenuPair;
						if(mp.Object!=null)
						{
							transferedobjects[mp.Object]="1";
						}
					}
				}
			}

			//Переходы на диалоге
			if(osrc is CObjectHDlgRadio)
			{
				CObjectHDlgRadio od=osrc as CObjectHDlgRadio;
				if(od.RadioPairs!=null && od.RadioPairs.Arr!=null)
				{
					for(int i=0;i<od.RadioPairs.Arr.Count;i++)
					{
						lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair rp=od.RadioPairs.Arr[i] as lanvaria.Service.ScriptLogicSpace.Talk.CRadioPair;
						if(rp.RadioObject!=null)
						{
							transferedobjects[rp.RadioObject]="1";
						}
					}
				}
			}

		}

		/// <summary>
		/// Проверяет общее колличество элементов, ищет дубликаты статических элементов
		/// </summary>
		/// <param name="cnt">Массив с типами объектов</param>
		private void CheckCounts(int[] cnt)
		{
			// Works on the per-type tally from StartCheck; script-level rows pass null as their
			// object, so they cannot be located by double-click.
			switch (ScriptType)
			{
				case EScriptType.IVR:
					//Проверим, есть ли элемент СТАРТ
					if(cnt[101]==0)
					{
						string sap=lanvaria.Objects.Lang.Get(m_LangPref+"startnotfound","Не найдено элемента \"СТАРТ\"");					
						AddRowToGrid(this.c_Error,s_Ivr,s_Objects,sap,null);	
						errcnt++;					
					}
					//Несколько элементов СТАРТ
					if(cnt[101]>1)
					{
						string sman=lanvaria.Objects.Lang.Get(m_LangPref+"startnotunique","Найдено несколько элементов \"СТАРТ\". Будет использован первый");					
						AddRowToGrid(this.c_Warning2,s_Ivr,s_Objects,sman,null);
						warncnt++;					
					}					
					//Переключения и отсутствует СТОП
					if((cnt[203]+cnt[210])>0 && cnt[102]==0)
					{
						string star=lanvaria.Objects.Lang.Get(m_LangPref+"stopnotfound","Найдено несколько переключений, и ни одного элемента \"СТОП\"");					
						AddRowToGrid(this.c_Error2,s_Ivr,s_Objects,star,null);	
						errcnt++;					
					}					
					//Нет ПОДНЯТЬ ТРУБКУ
					if(cnt[202]==0)
					{
						string stub=lanvaria.Objects.Lang.Get(m_LangPref+"hookupnotfound","Не найдено стартового элемента \"ПОДНЯТЬ ТРУБКУ\"");					
						AddRowToGrid(this.c_Warning2,s_Ivr,s_Objects,stub,null);	
						warncnt++;					
					}					
					//Нет Положкить трубку и нет запуска ивр					
					if(cnt[201]==0 && cnt[107]==0)
					{
						string star=lanvaria.Objects.Lang.Get(m_LangPref+"noivrfinish","Не найдено завершающих элементов \"ПОЛОЖИТЬ ТРУБКУ\" или \"ЗАПУСТИТЬ СЦЕНАРИЙ\"");					
						AddRowToGrid(this.c_Warning2,s_Ivr,s_Objects,star,null);	
						warncnt++;					
					}					
					return ;
				case EScriptType.Dlg:
					//Проверим, есть ли элемент СТАРТ
					if(cnt[101]==0)
					{
						string sap=lanvaria.Objects.Lang.Get(m_LangPref+"startnotfound","Не найдено элемента \"СТАРТ\"");					
						AddRowToGrid(this.c_Error,s_Dlg,s_Objects,sap,null);	
						errcnt++;												
					}
					//Несколько элементов СТАРТ
					if(cnt[101]>1)
					{
						string sman=lanvaria.Objects.Lang.Get(m_LangPref+"startnotunique","Найдено несколько элементов \"СТАРТ\". Будет использован первый");					
						AddRowToGrid(this.c_Warning2,s_Dlg,s_Objects,sman,null);
						warncnt++;					
						// This return and the one below end the Dlg branch the same way.
						return;
					}																								
					return ;
				case EScriptType.SVC:
					//Проверим, есть ли элемент СТАРТ
					if(cnt[101]==0)
					{
						string sap=lanvaria.Objects.Lang.Get(m_LangPref+"startnotfound","Не найдено элемента \"СТАРТ\"");					
						AddRowToGrid(this.c_Error,s_Svc,s_Objects,sap,null);	
						errcnt++;
					}
					//Несколько элементов СТАРТ
					if(cnt[101]>1)
					{
						string sman=lanvaria.Objects.Lang.Get(m_LangPref+"startnotunique","Найдено несколько элементов \"СТАРТ\". Будет использован первый");					
						AddRowToGrid(this.c_Warning2,s_Svc,s_Objects,sman,null);
						warncnt++;	
					}					
					return ;
			}

		}

		/// <summary>
		/// Проверяет видимость свойства
		/// </summary>
		/// <param name="pic">Массив свойств объекта, содержащих текущее</param>
		/// <param name="pi">Проверяемое свойство</param>
		/// <param name="obj">Проверяемый объект</param>
		/// <returns></returns>
		private bool GetVisibleProperty(PropertyInfo[] pic,PropertyInfo pi, CObjectH obj)
		{
			// Properties without a Depend attribute are always reported as visible.
			bool visible=true;
			//Смотрим, а не зависит ли это свойство от других
			object[] darr=pi.GetCustomAttributes(typeof(Depend), true);
			if (darr.Length>0)
			{
				// Only the first Depend attribute is used.
				Depend d=(Depend)darr[0];
				FieldContext fc=new FieldContext();

				// Builds the evaluation context from every designer-visible property with
				// InspectorParams, keyed by its JsonKey, so the condition can refer to the
				// object's other values.
				for(int i=0;i<pic.Length;i++)
				{
					if (!ScriptClientApp.CanViewPropertyOnApp(pic[i], EClientApp.Designer))
						continue;

					object[] carr=pic[i].GetCustomAttributes(typeof(InspectorParams),true);
					if(carr.Length!=0)
					{													
						InspectorParams ip=(InspectorParams)carr[0];
						pic[i].GetValue(obj,null);
						fc.hash[ip.JsonKey]=pic[i].GetValue(obj,null);
					}
				}


				// The default visibility stands when the condition yields a non-bool value or
				// throws; exceptions are logged, not rethrown.
				visible=d.DefaultVisible;
				try 
				{
					object o = lanvaria.Objects.Eval.Calculate(d.DependCondition, fc);
					if (o is bool)
					{
                        visible = (bool)o;
					}	
				}
				catch(Exception ex)
				{
					ClientStatic.Log(ex.ToString());
				}
			}
			return visible;
		}

		/// <summary>
		/// Проверяет корректность связок групповых запросов на подстановку и сохранение
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="Identificators">Идентификаторы элементов диалоговой формы</param>
		/// <param name="sSql">Текст проверяемого запроса</param>
		/// <param name="eMode">Режим групповых запроссов</param>		
		private void CheckGroupQuery(CObjectH obj, Hashtable Identificators, string sSql, EGroupQueryMode eMode)
		{
			// Captures each name between square brackets that contains no inner bracket, e.g. "[a]
			// and [b]" yields "a" and "b", while "[x[y]]" yields only "y".
			Regex re = new Regex(@"\[([^\[\]]+)\]");
			MatchCollection match  = re.Matches(sSql);
			
			bool IsIdentificator = false;
			bool IsVariable = false;
			string value = null;
			foreach (Match ma in match)
			{
				value = ma.Groups[1].ToString();
				IsIdentificator = CheckIdentificator(Identificators, value);
				IsVariable = CheckVariable(value);
				// A name is accepted if it matches a form identifier or a script variable;
				// otherwise one note is added per occurrence, so a name repeated twice gives two
				// notes.
				if (!(IsIdentificator || IsVariable)) 
				{
					// The mode only selects the message; any other mode adds nothing.
					if(eMode == EGroupQueryMode.qmOpen)
					{
						string note = "В групповом запросе на подстановку указан несуществующий идентификатор \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "loadsqlid", note);
						note = string.Format(note, value);
						AddNotify(obj,s_EltGrp, note);
					}
					else if (eMode == EGroupQueryMode.qmSave)
					{
						string note = "В групповом запросе на сохранение указан несуществующий идентификатор \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "savesqlid", note);
						note = string.Format(note, value); 
						AddNotify(obj, s_EltGrp,note);
					}
				}
			}
		}

		/// <summary>
		/// Проверяет корректность связок групповых запросов на подстановку и сохранение html формы
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="Identificators">Идентификаторы элементов диалоговой формы</param>
		/// <param name="sSql">Текст проверяемого запроса</param>
		/// <param name="eMode">Режим групповых запроссов</param>		
		private void CheckWebFormQuery(CObjectH obj, Hashtable Identificators, string sSql, EGroupQueryMode eMode)
		{
			// Same bracket scan as CheckGroupQuery, but identifiers are matched against web form
			// identifiers.
			Regex re = new Regex(@"\[([^\[\]]+)\]");
			MatchCollection match  = re.Matches(sSql);
			
			bool IsIdentificator = false;
			bool IsVariable = false;
			string value = null;
			foreach (Match ma in match)
			{
				value = ma.Groups[1].ToString();
				IsIdentificator = CheckWebIdentificator(Identificators, value);
				IsVariable = CheckVariable(value);
				if (!(IsIdentificator || IsVariable)) 
				{
					if(eMode == EGroupQueryMode.qmOpen)
					{
						string note = "В групповом запросе на подстановку указан несуществующий идентификатор \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "loadsqlid", note);
						note = string.Format(note, value);
						AddNotify(obj,s_EltGrp, note);
					}
					else if (eMode == EGroupQueryMode.qmSave)
					{
						string note = "В групповом запросе на сохранение указан несуществующий идентификатор \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "savesqlid", note);
						note = string.Format(note, value); 
						AddNotify(obj, s_EltGrp,note);
					}
				}
			}
		}

		/// <summary>
		/// Проверяет наличие идентификатора в таблице идентификаторов
		/// </summary>
		/// <param name="Identificators">Таблица идентификаторов</param>
		/// <param name="sValue">Проверяемый идентификатор</param>
		/// <returns>Возвращает резултат выполнения проверки наличия идентификатора</returns>
		private bool CheckIdentificator(Hashtable Identificators, string sValue)
		{
			// The keys of the table are the identifiers; each value is the identifier's group or
			// null, which changes how labels are matched.
			bool result = false;
			CIdentificator id;
			foreach (DictionaryEntry de in Identificators)
			{
				id = de.Key as CIdentificator; 
				// Every key is cast and used without a null check, so the table must hold only
				// CIdentificator keys.
				switch (id.Type)
				{
					case EIdentificatorType.label:
						// An ungrouped label matches on Name, a grouped one on NameValue.
						if (de.Value == null)
						{
							result = (id.Name == sValue);
						}
						else 
						{
							result = (id.NameValue == sValue);
						}						
						break;
					case EIdentificatorType.check:
						result = (id.NameCheck == sValue);
						break;
					case EIdentificatorType.radio:
						result = (id.NameCheck == sValue || id.NameIndex == sValue) ;
						break;
					case EIdentificatorType.select:
						result = (id.NameCheck == sValue || id.NameValue == sValue) ;
						break;
					case EIdentificatorType.selectableradio:
						result = (id.NameValue1 == sValue || id.NameValue2 == sValue || id.NameCheck == sValue) ;
						break;
					case EIdentificatorType.textedit:
						result = (id.NameValueMin == sValue || id.NameValueMax == sValue || id.NameCheck == sValue || id.NameValue == sValue) ;
						break;
					case EIdentificatorType.textfield:
						result = (id.NameValue == sValue) ;
						break;
				}
				// Result is recalculated for each entry, so stopping at the first match is what
				// makes the method return true if any entry matches; an empty table returns false.
				if (result)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Проверяет наличие имени идентификатора Html элемента в таблице идентификаторов формы
		/// </summary>
		/// <param name="Identificators">Таблица идентификаторов</param>
		/// <param name="sValue">Проверяемый идентификатор</param>
		/// <returns>Возвращает резултат выполнения проверки наличия идентификатора</returns>
		private bool CheckWebIdentificator(Hashtable Identificators, string sValue)
		{
			bool result = false;
			CWebIdentificator id;
			foreach (DictionaryEntry de in Identificators)
			{
				// Keys must all be CWebIdentificator; types other than the three listed never
				// match.
				id = de.Key as CWebIdentificator; 
				switch (id.Type)
				{
					case EWebIdentificatorType.label:
						result = (id.Name == sValue);
						break;
					case EWebIdentificatorType.selectableradio:
						result = (id.Name == sValue || id.NameHref == sValue) ;
						break;
					case EWebIdentificatorType.check:
						result = (id.Name == sValue || id.NameChecked == sValue);
						break;
				}
				if (result)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Проветяет наличие переменной с заданным именем в таблице переменных
		/// </summary>
		/// <param name="sValue">Проверяемое имя переменной</param>
		/// <returns>Возвращает результат проверки наличия имени переменной в таблице переменных</returns>
		private bool CheckVariable(string sValue)
		{
			bool result = false;
			// Exact, case-sensitive comparison against each script variable name; stops at the
			// first match.
			foreach (CVariable var in m_Script.Variables)
			{
				if (var.Name == sValue) 
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Проверяет корректность использования идентификаторов групп
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="Identificators">Таблица идентификаторов</param>		
		private void CheckIdentificatorsUnique(CObjectH obj, Hashtable Identificators)
		{
			// Compares every pair of entries, skipping an entry paired with itself by reference,
			// so n identifiers cost n squared comparisons.
			foreach (DictionaryEntry de in Identificators)
			{
				CIdentificator id = de.Key as CIdentificator;
				DataGroup currentgroup = de.Value as DataGroup;
				foreach (DictionaryEntry det in Identificators)
				{
					CIdentificator idc = det.Key as CIdentificator;
					DataGroup cg = det.Value as DataGroup;
					// An ungrouped identifier is reported when any other entry shares its Name,
					// whatever that entry's group is.
					if (!(id == idc) && id.Name == idc.Name && currentgroup == null)
					{
						string note = "Найден дубликат идентификатора группы \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "groupiddublicate", note);
						note = string.Format(note, id.Name);
						AddWarning(obj, s_EltGrp,note);
						// The inner loop stops after the first duplicate, so each identifier
						// yields at most one warning, but both members of a duplicated pair are
						// reported: two "A" in one group give two warnings.
						break;
					}
					else if (!(id == idc) && id.Name == idc.Name && currentgroup == cg)
					{
						string note = "Найден дубликат идентификатора \"{0}\" в группе \"{1}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "iddublicateingroup", note);
						note = string.Format(note, id.Name, currentgroup.Caption);
						AddWarning(obj, s_EltGrp, note);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Проверяет корректность использования идентификаторов Html элементов формы
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <param name="Identificators">Таблица идентификаторов</param>		
		private void CheckWebIdentificatorsUnique(CObjectH obj, Hashtable Identificators)
		{
			foreach (DictionaryEntry de in Identificators)
			{
				CWebIdentificator id = de.Key as CWebIdentificator;
				foreach (DictionaryEntry det in Identificators)
				{
					CWebIdentificator idc = det.Key as CWebIdentificator;
					// Web identifiers have no groups; any two distinct entries with the same Name
					// warn, under the localized "id" category.
					if (!(id == idc) && id.Name == idc.Name)
					{
						string catcallerror = lanvaria.Objects.Lang.Get(m_LangPref + "id", "идентификатор");
						string note = "Найден дубликат идентификатора Html элемента \"{0}\"";
						note = lanvaria.Objects.Lang.Get(m_LangPref + "htmliddublicate", note);
						note = string.Format(note, id.Name);
						AddWarning(obj, catcallerror, note);
						break;
					}					
				}
			}
		}

		/// <summary>
		/// Проверяет используется ли идентификатор
		/// </summary>
		/// <param name="Df">Объект объект</param>
		/// <param name="GroupData">данные групп объекта</param>
		/// <param name="Id">Идентификатор</param>
		/// <param name="CurrentGroup">Текущая группа идентификаторов</param>
		/// <returns>Возвращает рузультат выполнения проверки используется ли идентификатор</returns>
		private bool CheckIdentificatorUsing(CObjectH obj, DataForm Df, DataSave GroupData, DataGroup CurrentGroup, CIdentificator Id)
		{	
			bool IsUsing = false;
			// Looks through each data group of the form and stops at the first group where any of
			// the identifier's names is found; a form without groups gives false.
			foreach (DataGroup Dg in Df.ItemCollection)
			{
				switch (Id.Type)
				{
					case EIdentificatorType.label:
					{
						// Labels are looked up by NameValue here, unlike CheckIdentificator, where
						// ungrouped labels match on Name.
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValue)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.check:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameCheck)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.radio:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameCheck)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameIndex)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.select:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameCheck)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValue)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.selectableradio:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValue1)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValue2)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameCheck)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.textedit:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValueMin)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValueMax)) 
						{
							IsUsing = true;
						}
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameCheck)) 
						{
							IsUsing = true;
						}
						break;
					}
					case EIdentificatorType.textfield:
					{
						if (GroupData.CheckIndicator(CurrentGroup, Dg, Id.NameValue)) 
						{
							IsUsing = true;
						}
						break;
					}
				}
				if (IsUsing)
				{
					break;
				}
			}
			return IsUsing;
		}

		/// <summary>
		/// Проверяет используется ли идентификатор
		/// </summary>
		/// <param name="Df">Объект объект</param>
		/// <param name="GroupData">данные групп объекта</param>
		/// <param name="Id">Идентификатор</param>		
		/// <returns>Возвращает рузультат выполнения проверки используется ли идентификатор</returns>
		private bool CheckWebIdentificatorUsing(CObjectH obj, DataWebForm Df, DataSave GroupData, CWebIdentificator Id)
		{	
			bool IsUsing = false;
			// Unlike CheckIdentificatorUsing, there is no loop over form groups; each name is
			// looked up directly in the saved data, and types not listed return false.
			switch (Id.Type)
			{
				case EWebIdentificatorType.label:
				{
					if (GroupData.CheckIndicator(Id.Name)) 
					{
						IsUsing = true;
					}
					break;
				}
				case EWebIdentificatorType.selectableradio:
				{
					if (GroupData.CheckIndicator(Id.Name)) 
					{
						IsUsing = true;
					}
					if (GroupData.CheckIndicator(Id.NameHref)) 
					{
						IsUsing = true;
					}
					break;
				}
				case EWebIdentificatorType.check:
				{
					if (GroupData.CheckIndicator(Id.Name)) 
					{
						IsUsing = true;
					}
					if (GroupData.CheckIndicator(Id.NameChecked)) 
					{
						IsUsing = true;
					}
					break;
				}
			}				
			return IsUsing;
		}

		/// <summary>
		/// Производит проверки объекта
		/// </summary>
		/// <param name="obj">Проверяемый объект</param>
		private void Check(CObjectH obj)
		{
            //Проверим, если это комментарий, то не ругаемся: на комментарии никто не может ссылаться
            if (obj is CObjectH_Comment)
            {
                // Comment elements are skipped entirely, so they never produce an
                // unreferenced-element note.
                return;
            }

			bool blink=true;
			// Start elements count as referenced without being targeted; every other element must
			// appear in the transfer set built by FillTransfers.
			if(!(obj is CObjectHStart))
			{
				// Hashtable lookup uses the objects' Equals and GetHashCode, so an element counts
				// as referenced when some transfer property holds that object.
				if(!transferedobjects.Contains(obj))
				{
					blink=false;
				}
			}
			
			if(!blink)
			{
				string sl=lanvaria.Objects.Lang.Get(m_LangPref+"link","ссылка");
				string s="На элемент не ссылается ни один объект";
				s=lanvaria.Objects.Lang.Get(m_LangPref+"nolinkfound",s);
				this.AddNotify(obj,sl,s);
				// An unreferenced element gets one note and no further checks.
				return; //Дальше проверять бессмысленно
			}
			

			// Only elements that are referenced, or are start elements, reach the value checks.
			CheckValues(obj);
        }

		/// <summary>
		/// Выполняет проверку корректности символов в названии файла
		/// </summary>
		/// <param name="name">Название файла</param>
		/// <returns>Возвращает результат проверки корректности названия файла</returns>
		private bool CheckName(string name)
		{
			// Rejects any of the characters : ? * \ / > < " | anywhere in the name, e.g. "a/b"
			// fails; an empty name passes here and is handled by the save code.
			Regex re = new Regex(@"[:\?\*\\\/><""|]");
			return !re.IsMatch(name);
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tag is the int given to ButtonProperty in the constructor: 0 local save, 2 check, 3
			// save with upload, 4 close.
			int n=(int)Tag;
			switch(n)
			{
				case 0: //сохранить
				{					
					// Nothing happens at all, not even name validation, unless a local-save
					// handler is attached.
					if(OnSaveLocal!=null)
					{
						// The checkbox flags are written into the script before saving so the
						// saved file carries them.
						this.UpdateBeforeSave();
						if (this.CheckName(this.NameEdit.Text))
						{
							string sname=this.m_Script.Name;
							// Names are compared case-insensitively, e.g. "Main" and "main" count
							// as the same script and lead to a plain local save.
							if(!string.IsNullOrEmpty(sname) && sname.ToLower().Equals(this.NameEdit.Text.ToLower()))
							{
                                this.OnSaveLocal();
							}
							else
							{
								if(this.NameEdit.Text!="")
								{
									if(OnSaveAs!=null)
									{
										this.OnSaveAs(NameEdit.Text);
									}
								}
								else
								{
									string s="Задайте имя для сценария";
									s=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.notify.setscriptname",s);
									lanvariaMB.ShowInfo(s);
								}
							}
							// Runs after either save outcome, which also resets the name box to
							// m_Script.Name.
							UpdateInfo();
						}
						else
						{
							string s="В названии сценария не должно присутствовать специальных символов «\":?*<>/\\|».";
							s=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.notify.specialsymbols",s);
							ClientStatic.Notify.ShowError(s);
						}
					}
					break;
				}
				case 2: //Проверить
				{
					this.StartCheck();
					break;
				}
				case 3: //На сервер
				{
					//Сохраняем локально					
                    if (OnSaveServer != null)
                    {
                        // Stays empty unless a save handler returns a path; an empty path means
                        // the upload below is skipped.
                        string retscriptpath = "";
                        this.UpdateBeforeSave();
                        if (CheckName(NameEdit.Text))
                        {
                            // Without a local-save handler the first save step is skipped, and
                            // only the rename branch below can supply a path.
                            if (OnSaveLocal != null)
                            {
                                string sname=this.m_Script.Name;
                                if(!string.IsNullOrEmpty(sname) && sname.ToLower().Equals(this.NameEdit.Text.ToLower()))
                                {
                                    retscriptpath = this.OnSaveLocal();
                                }
                                else
                                {
                                    if(this.NameEdit.Text!="")
                                    {
                                        if(OnSaveAs!=null)
                                        {
                                            retscriptpath = this.OnSaveAs(NameEdit.Text);
                                        }
                                    }
                                    else
                                    {
                                        string s="Задайте имя для сценария";
                                        s=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.notify.setscriptname",s);
                                        lanvariaMB.ShowInfo(s);
                                    }
                                }
                                UpdateInfo();
                            }
                            // Local web forms are archived before upload; after the first
                            // successful pass the m_Updated flag makes later calls return at once
                            // until ClientShow.
                            UpdateBeforeSaveServer();
                            //if локальное имя и имя изменились, то делаем как SaveAs

                            string sname2=this.m_Script.Name;
                            // If the script name is still non-empty and differs from the typed
                            // name, a further save-as runs and its path replaces the earlier one.
                            if(!string.IsNullOrEmpty(sname2) && !sname2.ToLower().Equals(this.NameEdit.Text.ToLower()))
                            {
                                if(this.NameEdit.Text!="")
                                {
                                    if(OnSaveAs!=null)
                                    {
                                        retscriptpath = this.OnSaveAs(NameEdit.Text);
                                    }
                                }
                                else
                                {
                                    string s="Задайте имя для сценария";
                                    s=lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.notify.setscriptname",s);
                                    lanvariaMB.ShowInfo(s);
                                    // Returning here skips the upload when the name box is empty.
                                    return ;
                                }
                            }

                            if(retscriptpath != "")
                            {
                                OnSaveServer(retscriptpath);
                                if(this.m_CurrentSI != null)
                                {
                                    // After the upload the server timestamp is set to the local
                                    // one, so the server version label matches the local file.
                                    this.m_CurrentSI.ServerModified=this.m_CurrentSI.LocalModified;
                                }
                                UpdateInfo();
                            }
                        }
                        else
                        {
                            string s = "В названии сценария не должно присутствовать специальных символов «\":?*<>/\\|».";
                            s = lanvaria.Objects.Lang.Get("cli.modules.admin.scripts.notify.specialsymbols", s);
                            ClientStatic.Notify.ShowError(s);
                        }
                    }
					break;
				}
				case 4: //выход
				{
					if(OnExit!=null)
					{
						this.OnExit();
					}
					break;
				}
			}
		}

		private void ScriptParamsControl_VisibleChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Обновляет информацию о последних версиях и изменениях в сценарии
		/// </summary>
		private void UpdateInfo()
		{
			// Without a script every field and the result grid are cleared.
			if(this.m_Script!=null)
			{
				// The type caption follows the script's runtime class; only IVR scripts marked
				// main in the current info get the "(main)" suffix.
				if(this.m_Script is lanvaria.Service.ScriptLogicSpace.IVR.CIVRScript)
				{
					this.TypeL.Text=s_Ivr;
					if(this.m_CurrentSI!=null && this.m_CurrentSI.IsMain)
					{
						this.TypeL.Text+=" "+lanvaria.Objects.Lang.Get(m_LangPref+"main","(главный)");
					}
				}
				else if(this.m_Script is lanvaria.Service.ScriptLogicSpace.Talk.CTalkScript)
				{
					this.TypeL.Text=s_Dlg;
				}
				else if(this.m_Script is lanvaria.Service.ScriptLogicSpace.SVC.CSVCScript)
				{
					this.TypeL.Text=s_Svc;
				}

				// Overwrites whatever the user typed with the script's stored name.
				this.NameEdit.Text=this.m_Script.Name;
				DateTime dt=DateTime.MinValue;
				// The local version is the file's last write time, or the current time when no
				// file exists at LocalAddress yet.
				if(File.Exists(this.m_Script.LocalAddress))
				{
					dt=System.IO.File.GetLastWriteTime(this.m_Script.LocalAddress);
				}
				else
				{
					dt=DateTime.Now;
				}
				this.LocVersion.Text=dt.ToString("dd.MM.yyyy HH:mm:ss");

				this.SrvVersion.Text="";
				if(this.m_CurrentSI!=null)
				{
					// Server time comes only from the info passed to UpdateInfo(si); without it
					// the label is blank.
					this.SrvVersion.Text=this.m_CurrentSI.ServerModified.ToString("dd.MM.yyyy HH:mm:ss");
				}

				this.SrvCreator.Text=m_Script.LastWriteUser;
			}
			else
			{
				this.TypeL.Text="";
				this.NameEdit.Text="";
				this.LocVersion.Text="";
				this.SrvVersion.Text="";
				this.SrvCreator.Text="";
				this.TypeL.Text="";		
				this.ClearGridView();
			}
		}

		/// <summary>
		/// Обновляет информацию о последних версиях сценария
		/// </summary>
		/// <param name="si">Объект, содержащий информацию о версиях сценариев</param>
		public void UpdateInfo(lanvaria.Objects.CScriptInfo si)
		{
			// Stores the info for later saves, which update its ServerModified, then refreshes the
			// labels; a null si leaves the server version blank.
			this.m_CurrentSI=si;
			this.UpdateInfo();
		}

		/// <summary>
		/// Генерирует информацию о последней версии перед сохранением
		/// </summary>
		private void UpdateBeforeSave()
		{
			// Copies the two checkbox states into the script; it must run before each save so the
			// saved script reflects them.
			m_Script.IsDebug=this.cbDebug.Checked;
			m_Script.IsLog=this.cbLog.Checked;
		}

		/// <summary>
		/// Создаёт веб-архивы локальных веб-форм сценария перед отправкой на сервер
		/// </summary>
		private void UpdateBeforeSaveServer()
		{
			// Guard so the archives are built once per showing of the control, however many
			// uploads follow.
			if(this.m_Updated)
			{
				return ;
			}						

			for(int i=0;i<m_Script.ObjectList.Count;i++)
			{
				object o=m_Script.ObjectList[i];
				// Only web form elements whose source is a local file are archived next to the
				// script's local address.
				if (o is CObjectHDlgWebForm)
				{
					CObjectHDlgWebForm owf = o as CObjectHDlgWebForm;
					if (owf.Source != null && owf.Source.SourceType == EWebFormSrcType.Local)
					{
						try
						{
							GenerateArchive(owf.Source.FileName, m_Script.LocalAddress);
						}
						catch
						{
							string repstr = "Ошибка при создании веб-архива ({0})";
							repstr = lanvaria.Objects.Lang.Get(this.m_LangPref + "webcreateerror", repstr);
							repstr = string.Format(repstr, owf.Name);
							ClientStatic.Notify.ShowError(repstr);
						}
					}
				}
			}

			// The flag is set even if some archives failed, so those forms are not retried until
			// the control is shown again.
			this.m_Updated=true;
		}

		/// <summary> 
		/// Вызывается при отображении контрола.
		/// </summary>
		public void ClientShow()
		{
			// Clearing the flag makes the next upload rebuild the web archives.
			this.m_Updated=false;
		}

		/// <summary> 
		/// Вызывается при скрытии контрола
		/// </summary>
		public void ClientHide()
		{
		}

		#region IClientKeyDown Members

		/// <summary>
		/// Выполняет обработку нажатия клавиш
		/// </summary>
		/// <param name="e">Аргументы для нажатия клавиш</param>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// Forwarding keys lets the shortcuts registered in the constructor, such as Ctrl+D or
			// Esc, work while the main form holds focus.
			this.ButtonBar.KeyDownFromMainForm(e);
		}

		#endregion

		#region обработчик события CustomDrawCell

		/// <summary>
		/// Обрабатывает событие рисования ячейки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Аргументы события изменения отображения ячейки</param>
		private void Grid_CustomDrawCell(object sender, galriTra.Controls.OGrid2.CustomDrawEventArgs e)
		{
			try
			{
				// Every cell of a row takes the ForeColor of its OneGridRow; an exception is
				// logged and the cell keeps its default look.
				OneGridRow ograd = this.Grid.GetRow(e.RowHandle) as OneGridRow;
				e.Appearance.ForeColor = ograd.ForeColor;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
            }
        }
        #endregion

        #region Обработчик веб-формы

        /// <summary>
        /// Генерация веб-архива
        /// </summary>
        /// <param name="htmlname">Путь к файлу</param>
        /// <param name="scriptpath">Путь к сценарию</param>
        private static void GenerateArchive(string htmlname, string scriptpath)
        {
            // Browser type 1 or 2 selects the WebFormDesigner archiver; every other value uses the
            // WebFormDesignerCef one.
            int browsertype = ClientStatic.GetBrowserType();
            switch (browsertype)
            {
                case 1:
                case 2:
                    galriTra.WebFormDesigner.WebDesigner.GenerateArchive(htmlname, scriptpath);
                    break;
                default:
                    galriTra.WebFormDesignerCef.WebDesigner.GenerateArchive(htmlname, scriptpath);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Selects the message CheckGroupQuery and CheckWebFormQuery add for an unknown name:
        /// qmOpen for the fill query, qmSave for the save query.
        /// </summary>
        private enum EGroupQueryMode
		{
			qmOpen = 0,
			qmSave = 1
		}
    }
}
