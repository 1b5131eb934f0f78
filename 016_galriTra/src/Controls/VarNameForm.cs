/*
 * A modal dialog for editing a script variable's name, value type and placement. The caller fills
 * VarText, VarType and VarLocation, then shows the form. On its first activation the form copies
 * those values into the controls, and OK or Return copies them back. Load fills the type combo
 * with four items, and both index switches rely on that order (0 number, 1 string, 2 date/time, 3
 * table field). Choosing the table-field type hides the placement radio boxes, shrinks the form
 * and forces Local placement. PrepareShowing rearms the one-time load for a reused instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace galriTra.Controls
{
	public class VarNameForm : lanvariaForm
	{
		private lanvariaTextEdit2 VarNameEdit;
		private lanvariaButton CancelBtn;
		private lanvariaButton OkBtn;
		private lanvariaComboBox2 VarTypeEdit;
		private lanvariaBevel bevel;
		private lanvariaSmallTabPanel Tab;
        private Panel pnlMain;
        private lanvariaLabel lblName;
        private lanvariaLabel lblType;
        private lanvariaLabel lblLocation;
        private lanvariaRadioBox rLocal;
        private lanvariaRadioBox rSession;
        private lanvariaRadioBox rGlobal;
        private System.ComponentModel.Container components;
    
        /// <summary>
        /// Re-entrancy guard for rLocation_CheckedChanged. While true, the CheckedChanged events
        /// raised by that handler's own resets are ignored.
        /// </summary>
        private bool m_SelfRChanged = false;


		protected EColorGroup m_ColorGroup;

		/// <summary>
		/// Prefix for the Lang keys used by SetLanguage and VarNameForm_Load.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.argument.";

		/// <summary>
		/// Input and output of the dialog. It is also overwritten on every edit, not only when OK
		/// is clicked.
		/// </summary>
		public string VarText = "";

		/// <summary>
		/// Input and output. VarTypeEdit_SelectedIndexChanged updates it as soon as the selection
		/// changes, so a cancelled dialog can still leave a new value here.
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.EVarType VarType;
		public lanvaria.Service.ScriptLogicSpace.EVarLoc VarLocation;
        public string VarPath = string.Empty;


		public VarNameForm(EColorGroup cg):base()
		{
			// SetLanguage must run after InitializeComponent because it writes to the controls
			// created there. It also replaces the designer's placeholder texts.
			InitializeComponent();
			this.SetLanguage();
			this.Tab.OnCrossClicked += new EventHandler(this.Tab_OnCrossClicked);
			this.m_ColorGroup = cg;
			this.Tab.BackColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];			
			this.VarNameEdit.UseColorGroup = true;
			this.VarNameEdit.ColorGroup = m_ColorGroup;
			this.VarTypeEdit.UseColorGroup = true;
			this.VarTypeEdit.ColorGroup = m_ColorGroup;
			this.OkBtn.UseColorGroup = true;
			this.OkBtn.ColorGroup = m_ColorGroup;
			this.CancelBtn.UseColorGroup = true;
			this.CancelBtn.ColorGroup = m_ColorGroup;
            this.rLocal.UseColorGroup = true;
            this.rLocal.ColorGroup = m_ColorGroup;
            this.rSession.UseColorGroup = true;
            this.rSession.ColorGroup = m_ColorGroup;
            this.rGlobal.UseColorGroup = true;
            this.rGlobal.ColorGroup = m_ColorGroup;
            // This matches the height UpdateCheckVisible uses when the placement controls are
            // shown.
            this.Height = 301;
            // Checking this box runs rLocation_CheckedChanged, which clears the other two boxes.
            this.rLocal.Checked = true;
            // Keeps the panel behind the Tab header docked at the top.
            this.pnlMain.SendToBack();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VarNameForm));
            this.VarNameEdit = new galriTra.Controls.lanvariaTextEdit2();
            this.lblName = new galriTra.Controls.lanvariaLabel();
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.OkBtn = new galriTra.Controls.lanvariaButton();
            this.CancelBtn = new galriTra.Controls.lanvariaButton();
            this.bevel = new galriTra.Controls.lanvariaBevel();
            this.VarTypeEdit = new galriTra.Controls.lanvariaComboBox2();
            this.Tab = new galriTra.Controls.lanvariaSmallTabPanel();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.rLocal = new galriTra.Controls.lanvariaRadioBox();
            this.lblLocation = new galriTra.Controls.lanvariaLabel();
            this.rSession = new galriTra.Controls.lanvariaRadioBox();
            this.rGlobal = new galriTra.Controls.lanvariaRadioBox();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // VarNameEdit
            // 
            this.VarNameEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.VarNameEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.VarNameEdit.ColorGroup = EColorGroup.cgOffice;
            this.VarNameEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.VarNameEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.VarNameEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.VarNameEdit.EditValue = "";
            this.VarNameEdit.ForeColor = System.Drawing.Color.Black;
            this.VarNameEdit.Location = new System.Drawing.Point(24, 34);
            this.VarNameEdit.MainColor = System.Drawing.Color.Empty;
            this.VarNameEdit.Name = "VarNameEdit";
            this.VarNameEdit.SelectionLength = 0;
            this.VarNameEdit.SelectionStart = 0;
            this.VarNameEdit.Size = new System.Drawing.Size(248, 19);
            this.VarNameEdit.TabIndex = 0;
            this.VarNameEdit.UseColorGroup = false;
            this.VarNameEdit.EditValueChanged += new System.EventHandler(this.VarNameEdit_EditValueChanged);
            this.VarNameEdit.EditValueChanging += new lanvaria.UI.EditValueChangingEventHandler(this.VarNameEdit_EditValueChanging);
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(24, 18);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(168, 15);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "#Название переменной:";
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(24, 66);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(160, 15);
            this.lblType.TabIndex = 2;
            this.lblType.Text = "#Тип переменной:";
            // 
            // OkBtn
            // 
            this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.OkBtn.BackColor2 = System.Drawing.Color.White;
            this.OkBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
            this.OkBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.OkBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.OkBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.OkBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
            this.OkBtn.ColorGroup = EColorGroup.cgOffice;
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Image = null;
            this.OkBtn.Location = new System.Drawing.Point(88, 217);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.ShowFocusRect = true;
            this.OkBtn.Size = new System.Drawing.Size(88, 22);
            this.OkBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.OkBtn.TabIndex = 67;
            this.OkBtn.Text = "#ОК";
            this.OkBtn.UseColorGroup = false;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.BackColor = System.Drawing.Color.FromArgb(222, 226, 233);
            this.CancelBtn.BackColor2 = System.Drawing.Color.White;
            this.CancelBtn.BackColor3 = System.Drawing.Color.FromArgb(250, 251, 255);
            this.CancelBtn.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.CancelBtn.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.CancelBtn.BackColorPressedTop = System.Drawing.Color.Empty;
            this.CancelBtn.BorderColor = System.Drawing.Color.FromArgb(72, 93, 110);
            this.CancelBtn.ColorGroup = EColorGroup.cgOffice;
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Image = null;
            this.CancelBtn.Location = new System.Drawing.Point(184, 217);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.ShowFocusRect = true;
            this.CancelBtn.Size = new System.Drawing.Size(88, 22);
            this.CancelBtn.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.CancelBtn.TabIndex = 66;
            this.CancelBtn.Text = "#Отмена";
            this.CancelBtn.UseColorGroup = false;
            // 
            // bevel
            // 
            this.bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevel.BevelType = EBevelType.LineBottom;
            this.bevel.LineColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.bevel.LineMargin = 0;
            this.bevel.Location = new System.Drawing.Point(0, 201);
            this.bevel.Name = "bevel";
            this.bevel.Size = new System.Drawing.Size(296, 7);
            this.bevel.TabIndex = 65;
            this.bevel.Text = "lanvariaBevel1";
            // 
            // VarTypeEdit
            // 
            this.VarTypeEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.VarTypeEdit.BorderColor = System.Drawing.Color.FromArgb(120, 133, 144);
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.VarTypeEdit.ButtonRight = controlButton1;
            this.VarTypeEdit.DisabledBackColor = System.Drawing.Color.Empty;
            this.VarTypeEdit.DisabledBorderColor = System.Drawing.Color.Empty;
            this.VarTypeEdit.DisabledForeColor = System.Drawing.Color.Empty;
            this.VarTypeEdit.EditValue = "";
            this.VarTypeEdit.ForeColor = System.Drawing.Color.Black;
            this.VarTypeEdit.HighLightColor = System.Drawing.Color.FromArgb(187, 194, 200);
            this.VarTypeEdit.Location = new System.Drawing.Point(24, 82);
            this.VarTypeEdit.MainColor = System.Drawing.Color.FromArgb(120, 133, 144);
            this.VarTypeEdit.Name = "VarTypeEdit";
            this.VarTypeEdit.ReadOnly = true;
            this.VarTypeEdit.SelectedIndex = -1;
            this.VarTypeEdit.SelectedItem = null;
            this.VarTypeEdit.SelectedText = "";
            this.VarTypeEdit.SelectionLength = 0;
            this.VarTypeEdit.SelectionStart = 0;
            this.VarTypeEdit.Size = new System.Drawing.Size(248, 19);
            this.VarTypeEdit.TabIndex = 64;
            this.VarTypeEdit.UseLeftDots = false;
            this.VarTypeEdit.ViewOnly = true;
            this.VarTypeEdit.SelectedIndexChanged += new System.EventHandler(this.VarTypeEdit_SelectedIndexChanged);
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.AutoMakeTopDock = true;
            this.Tab.BackColor = System.Drawing.Color.Gainsboro;
            this.Tab.Caption = "#Свойства переменной";
            this.Tab.CenterText = false;
            this.Tab.Cursor = System.Windows.Forms.Cursors.Default;
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.DrawLogo = false;
            this.Tab.FontCaption = new System.Drawing.Font("Tahoma", 12F);
            this.Tab.FontTabActive = new System.Drawing.Font("Tahoma", 8.25F);
            this.Tab.FontTabInactive = new System.Drawing.Font("Tahoma", 8.25F);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.MaxButton = false;
            this.Tab.MinButton = false;
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(294, 46);
            this.Tab.TabIndex = 68;
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.rLocal);
            this.pnlMain.Controls.Add(this.OkBtn);
            this.pnlMain.Controls.Add(this.lblType);
            this.pnlMain.Controls.Add(this.VarTypeEdit);
            this.pnlMain.Controls.Add(this.CancelBtn);
            this.pnlMain.Controls.Add(this.bevel);
            this.pnlMain.Controls.Add(this.VarNameEdit);
            this.pnlMain.Controls.Add(this.lblName);
            this.pnlMain.Controls.Add(this.lblLocation);
            this.pnlMain.Controls.Add(this.rSession);
            this.pnlMain.Controls.Add(this.rGlobal);
            this.pnlMain.Location = new System.Drawing.Point(0, 46);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(296, 255);
            this.pnlMain.TabIndex = 71;
            // 
            // rLocal
            // 
            this.rLocal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.rLocal.ColorGroup = EColorGroup.cgOffice;
            this.rLocal.CyrcleColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rLocal.Diameter = 14;
            this.rLocal.DisabledColor = System.Drawing.Color.LightGray;
            this.rLocal.GrayText = "";
            this.rLocal.Location = new System.Drawing.Point(40, 131);
            this.rLocal.MarkColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rLocal.Name = "rLocal";
            this.rLocal.Size = new System.Drawing.Size(112, 24);
            this.rLocal.TabIndex = 68;
            this.rLocal.Text = "#Локальная";
            this.rLocal.UseColorGroup = false;
            this.rLocal.CheckedChanged += new System.EventHandler(this.rLocation_CheckedChanged);
            // 
            // lblLocation
            // 
            this.lblLocation.Location = new System.Drawing.Point(24, 114);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(160, 15);
            this.lblLocation.TabIndex = 2;
            this.lblLocation.Text = "#Тип размещения:";
            // 
            // rSession
            // 
            this.rSession.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.rSession.ColorGroup = EColorGroup.cgOffice;
            this.rSession.CyrcleColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rSession.Diameter = 14;
            this.rSession.DisabledColor = System.Drawing.Color.LightGray;
            this.rSession.GrayText = "";
            this.rSession.Location = new System.Drawing.Point(40, 152);
            this.rSession.MarkColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rSession.Name = "rSession";
            this.rSession.Size = new System.Drawing.Size(112, 24);
            this.rSession.TabIndex = 69;
            this.rSession.Text = "#Сессионная";
            this.rSession.UseColorGroup = false;
            this.rSession.CheckedChanged += new System.EventHandler(this.rLocation_CheckedChanged);
            // 
            // rGlobal
            // 
            this.rGlobal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.rGlobal.ColorGroup = EColorGroup.cgOffice;
            this.rGlobal.CyrcleColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rGlobal.Diameter = 14;
            this.rGlobal.DisabledColor = System.Drawing.Color.LightGray;
            this.rGlobal.GrayText = "";
            this.rGlobal.Location = new System.Drawing.Point(40, 173);
            this.rGlobal.MarkColor = System.Drawing.Color.FromArgb(186, 74, 67);
            this.rGlobal.Name = "rGlobal";
            this.rGlobal.Size = new System.Drawing.Size(112, 24);
            this.rGlobal.TabIndex = 70;
            this.rGlobal.Text = "#Глобальная";
            this.rGlobal.UseColorGroup = false;
            this.rGlobal.CheckedChanged += new System.EventHandler(this.rLocation_CheckedChanged);
            // 
            // VarNameForm
            // 
            this.AcceptButton = this.OkBtn;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(294, 299);
            this.ControlBox = false;
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.Tab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "VarNameForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Activated += new System.EventHandler(this.VarNameForm_Activated);
            this.Load += new System.EventHandler(this.VarNameForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VarNameForm_KeyDown);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region other

		private void SetLanguage()
		{
			// Each key is "...createvarform." plus a suffix. The second argument is the text used
			// when the key has no translation.
			string liblangpref = m_LangPref+"createvarform.";
			this.Tab.Caption =          lanvaria.Objects.Lang.Get(liblangpref+"header", "Свойства переменной");
			this.lblName.Text =		    lanvaria.Objects.Lang.Get(liblangpref+"lblname", "Название переменной:");
			this.lblType.Text =			lanvaria.Objects.Lang.Get(liblangpref+"lblvaluetype", "Тип переменной:");
			this.lblLocation.Text =		lanvaria.Objects.Lang.Get(liblangpref+"lblplace", "Тип размещения:");
            this.rLocal.Text =          lanvaria.Objects.Lang.Get(liblangpref+"rlocal", "Локальная");
            this.rSession.Text =        lanvaria.Objects.Lang.Get(liblangpref + "rsession", "Сессионная");
            this.rGlobal.Text =         lanvaria.Objects.Lang.Get(liblangpref + "rglobal", "Глобальная");
            // The button texts use shared keys outside m_LangPref.
            this.OkBtn.Text =           lanvaria.Objects.Lang.Get("cli.buttons.ok", "ОК");
			this.CancelBtn.Text =       lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
		}

		private void OkBtn_Click(object sender, System.EventArgs e)
		{
			// The switch below maps the combo position to the type. Index -1, meaning nothing is
			// selected, matches no case and leaves VarType unchanged.
			this.VarText = this.VarNameEdit.Text;

			switch(this.VarTypeEdit.SelectedIndex)
			{
				case 0:
					this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.NUMBER;
					break;
				case 1:
					this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.STRING;
					break;
				case 2:
					this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.DATETIME;
					break;
                case 3:
                    this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.TABLEFIELD;
					break;
			}

            // Defaults to Local, and a table field always stays Local whatever the radio boxes
            // show. Otherwise Global wins over Session. Example: with rSession checked and type
            // STRING, the result is Session.
            this.VarLocation = lanvaria.Service.ScriptLogicSpace.EVarLoc.Local;

            if (this.VarType != lanvaria.Service.ScriptLogicSpace.EVarType.TABLEFIELD)
            {
                if (this.rGlobal.Checked)
                    this.VarLocation = lanvaria.Service.ScriptLogicSpace.EVarLoc.Global;
                else
                    if (this.rSession.Checked)
                    this.VarLocation = lanvaria.Service.ScriptLogicSpace.EVarLoc.Session;
            }
        }
        #endregion

        private void VarNameForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is true, so the form receives these keys before the focused control does.
			switch (e.KeyData)
			{
				// Return does not rely on the button's DialogResult. It copies the values, sets
				// DialogResult to OK and then closes, so callers see a confirmation.
				case Keys.Return:
				{
					this.OkBtn_Click(this.OkBtn, EventArgs.Empty);
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
					break;
				case Keys.Escape:
				{
					// Closes without an explicit DialogResult, and VarText and VarType keep
					// whatever the edits already wrote into them.
					this.Close();
				}
					break;
			}
		}

		/// <summary>
		/// Makes VarNameForm_Activated load the fields only on the first activation. Without it,
		/// every refocus of the dialog would overwrite the user's edits with the field values.
		/// </summary>
		bool isactivated = false;
		private void VarNameForm_Activated(object sender, System.EventArgs e)
		{
			if(this.isactivated)
				return;

			this.isactivated = true;
			//select variable
			this.VarNameEdit.Text = this.VarText;

			// Runs after Load has filled the four combo items, so indexes 0 to 3 are valid here.
			// Any other type clears the selection.
			switch(this.VarType)
			{
				case lanvaria.Service.ScriptLogicSpace.EVarType.NUMBER:
					this.VarTypeEdit.SelectedIndex = 0;
					break;
				case lanvaria.Service.ScriptLogicSpace.EVarType.STRING:
					this.VarTypeEdit.SelectedIndex = 1;
					break;
				case lanvaria.Service.ScriptLogicSpace.EVarType.DATETIME:
					this.VarTypeEdit.SelectedIndex = 2;
					break;
				case lanvaria.Service.ScriptLogicSpace.EVarType.TABLEFIELD:
					this.VarTypeEdit.SelectedIndex = 3;
					break;                    
				default:
					this.VarTypeEdit.SelectedIndex = -1;
					break;
				}

            // An unlisted location leaves the radio boxes as they are, which is Local from the
            // constructor.
            switch (this.VarLocation)
            {
                case lanvaria.Service.ScriptLogicSpace.EVarLoc.Global:
                    this.rGlobal.Checked = true;
                    break;
                case lanvaria.Service.ScriptLogicSpace.EVarLoc.Session:
                    this.rSession.Checked = true;
                    break;
                case lanvaria.Service.ScriptLogicSpace.EVarLoc.Local:
                    this.rLocal.Checked = true;
                    break;
                default:
                        break;
            }
		}

		/// <summary>
		/// Clears the items first so that repeated loads do not duplicate them. The insertion order
		/// must match the index switches in OkBtn_Click, VarNameForm_Activated and
		/// VarTypeEdit_SelectedIndexChanged.
		/// </summary>
		private void VarNameForm_Load(object sender, System.EventArgs e)
		{			
			//add variable type items
			this.VarTypeEdit.Properties.Items.Clear();
			string text = "";
			text = lanvaria.Objects.Lang.Get(m_LangPref+"varvaluetypes.number","Числовая");
			this.VarTypeEdit.Properties.Items.Add(text);
			text = lanvaria.Objects.Lang.Get(m_LangPref+"varvaluetypes.string","Строковая");
			this.VarTypeEdit.Properties.Items.Add(text);
			text = lanvaria.Objects.Lang.Get(m_LangPref+"varvaluetypes.datetime","Дата / Время");
			this.VarTypeEdit.Properties.Items.Add(text);
			text = lanvaria.Objects.Lang.Get(m_LangPref + "varvaluetypes.field", "Поле таблицы");
			this.VarTypeEdit.Properties.Items.Add(text);
		}

		/// <summary>
		/// Enables or disables the type combo only. The stored VarType is still written back when
		/// OK is clicked.
		/// </summary>
		public bool AllowChangeType
		{
			get
			{
                return this.VarTypeEdit.Enabled;
			}
			set
			{
                this.VarTypeEdit.Enabled = value;
			}
		}

		/// <summary>
		/// Set this after construction, because the constructor's SetLanguage call replaces the
		/// header caption.
		/// </summary>
		public string Caption
		{
			get
			{
				return this.Tab.Caption;
			}
			set
			{
				this.Tab.Caption=value;
			}
		}

		#region Events
		private void Tab_OnCrossClicked(object sender, EventArgs e)
		{
			// The close cross in the header counts as a cancel.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

        private void VarTypeEdit_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            switch (this.VarTypeEdit.SelectedIndex)
            {
                case 0:
                    this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.NUMBER;
                    break;
                case 1:
                    this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.STRING;
                    break;
                case 2:
                    this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.DATETIME;
                    break;
                case 3:
                    this.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.TABLEFIELD;
                    break;
            }
            // Only the table-field type hides the placement controls. Every other type, or an
            // unchanged type, shows them.
            this.UpdateCheckVisible(this.VarType != lanvaria.Service.ScriptLogicSpace.EVarType.TABLEFIELD);
        }
        #endregion

        // Отображает и скрывает контролы для выбора типа размещения переменной
        private void UpdateCheckVisible(bool visible)
        {
            // Hiding the controls also shrinks the form from 301 to 245 pixels high, so the
            // buttons anchored to the bottom move up with it.
            this.lblLocation.Visible = visible;
            this.rLocal.Visible = visible;
            this.rSession.Visible = visible;
            this.rGlobal.Visible = visible;
            if (visible)
                this.Height = 301;
            else
                this.Height = 245;
        }

        private void rLocation_CheckedChanged(object sender, System.EventArgs e)
        {
            // Enforces a single checked box. Example: when rSession raises the event, all three
            // boxes are cleared, rSession is checked again, and the guard suppresses the nested
            // events. Because the box that raised the event always ends checked, a box being
            // unchecked is also re-checked.
            if (this.m_SelfRChanged)
                return;
            lanvariaRadioBox rbox = sender as lanvariaRadioBox;
            if (rbox == null)
                return;
            this.m_SelfRChanged = true;
            this.rLocal.Checked = false;
            this.rSession.Checked = false;
            this.rGlobal.Checked = false;
            rbox.Checked = true;
            this.m_SelfRChanged = false;
        }

        // Подготовка к Show
        public void PrepareShowing()
        {
            // Call this before showing a reused instance, so that the next activation reloads
            // VarText, VarType and VarLocation into the controls.
            this.isactivated = false;
        }

        /// <summary>
        /// Characters that may not appear in a variable name.
        /// </summary>
        private char[] m_Restricted = new char[] { '[', ']', '\\' };
        private void VarNameEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            this.VarText = this.VarNameEdit.Text;
        }

        private void VarNameEdit_EditValueChanging(object sender, lanvaria.UI.EditValueChangingEventArgs e)
        {
            string newname = e.NewValue;
            // Cancels the whole edit if the new value contains any restricted character. Example:
            // typing "a[b" is rejected and the text stays "a".
            if (newname.IndexOfAny(m_Restricted) >= 0)
            {
                e.Cancel = true;
                return;
            }
        }
    }
}
