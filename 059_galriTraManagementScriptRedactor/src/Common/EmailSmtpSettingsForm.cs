/*
 * Edits one CEMailSMTPSettings object in a property dialog: whether to send through an SMTP server
 * or, optionally, a built-in mail client; which SMTP server type to use; and the address, port,
 * authorization flags, login and password. The caller sets UseSendTypeMailClient, ArgForm and
 * ScriptH, then assigns Selected, whose setter fills the controls through UpdateView. Event
 * handlers write each combo, login and password change straight back into the same settings
 * object, and the Selected getter copies the remaining control values before returning it. Login
 * and password are kept as CArgument objects, either literal typed text or an argument picked in
 * the ArgForm dialog. Control visibility follows the chosen send type and server type.
 */
using System;
using lanvaria.Objects;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Service;
using lanvaria.UI;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors.Common
{
	public class EmailSmtpSettingsForm : galriTra.Controls.PropertyForm
	{
        /// <summary>
        /// The settings object being edited. It is never null after Selected is assigned, and
        /// handlers change it in place, so the caller's object is updated as the user edits.
        /// </summary>
        private lanvaria.Service.ScriptLogicSpace.CEMailSMTPSettings m_Selected;
		private galriTra.Controls.lanvariaComboBox2 cbProxyType;
		private galriTra.Controls.lanvariaLabel lblSrcType;
		private System.Windows.Forms.Panel ProxyPanel;
		private galriTra.Controls.lanvariaTextEdit2 txtAddress;
		private galriTra.Controls.lanvariaButtonEdit2 txtLogin;
		private galriTra.Controls.lanvariaButtonEdit2 txtPassword;
        private galriTra.Controls.lanvariaComboBox2 cbSendType;
		private galriTra.Controls.lanvariaCheckBox chUseAuthorization;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblAddress;
		private galriTra.Controls.lanvariaLabel lblLogin;
		private galriTra.Controls.lanvariaLabel lblPassword;
		private galriTra.Controls.lanvariaLabel lblPort;
		private galriTra.Controls.lanvariaLabel lblUseAuthorization;
		private galriTra.Controls.lanvariaCheckBox chUseSSLAuthorization;
		private galriTra.Controls.lanvariaLabel lblUseSSLAuthorization;
		private galriTra.Controls.lanvariaSpinEdit2 spnPort;

		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Argument picker dialog shared by the login and password buttons. It must be assigned
        /// before either button is pressed, because the handlers use it without a null check.
        /// </summary>
        public galriTra.Controls.ArgumentForm ArgForm = null;
        /// <summary>
        /// Controls whether UpdateView offers the second send-type item. It must be set before
        /// Selected, since the item list is rebuilt only in UpdateView.
        /// </summary>
        private bool m_bUseSendTypeMailClient = false;
        /// <summary>
        /// Prefix for every Lang.Get key in this form; for example, "typesend" becomes
        /// "cli.modules.admin.scripts.forms.email.typesend".
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.email.";
        /// <summary>
        /// Indexes the ClientColors arrays in the constructor to theme the tab, buttons, combos,
        /// edits and checkboxes.
        /// </summary>
        protected galriTra.Controls.EColorGroup m_ColorGroup;
        /// <summary>
        /// Passed to ArgForm before each dialog so the picker works against this script.
        /// </summary>
        public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH = null;

        public lanvaria.Service.ScriptLogicSpace.CEMailSMTPSettings Selected
        {
            get
            {
                // Both combos are first reset from the stored enums, so the returned EmailSendType
                // and SMTPType match the stored values rather than any uncommitted index. For
                // example, a stored send type of 1 selects index 0, which reads back as 1.
                cbSendType.SelectedIndex = (int)m_Selected.EmailSendType - 1;
                cbProxyType.SelectedIndex = (int)m_Selected.SMTPType;

                m_Selected.EmailSendType = (lanvaria.Service.ScriptLogicSpace.EEmailSendType)(this.cbSendType.SelectedIndex + 1);
                m_Selected.SMTPType = (lanvaria.Service.ScriptLogicSpace.EProxyType)this.cbProxyType.SelectedIndex;
                // Address, port and both checkboxes are read only here, while login and password
                // are already kept current by the TextChanged and ButtonPressed handlers.
                m_Selected.SMTPAddress = this.txtAddress.Text;
                m_Selected.SMTPPort = (int)this.spnPort.Value;
                m_Selected.UseAuthorization = this.chUseAuthorization.Checked;
                m_Selected.UseSSLAuthorization = this.chUseSSLAuthorization.Checked;
                return m_Selected;
            }
            set
            {
                m_Selected = value;
                if (m_Selected == null)
                {
                    // A null assignment is replaced with fresh settings, so the handlers and the
                    // getter can dereference m_Selected without checks.
                    m_Selected = new CEMailSMTPSettings();
                }
                UpdateView();
            }
        }

        /// <summary>
        /// Write-only; it has an effect only on the next Selected assignment.
        /// </summary>
        public bool UseSendTypeMailClient
        {
            set
            {
                m_bUseSendTypeMailClient = value;
            }
        }

		public EmailSmtpSettingsForm(galriTra.Controls.EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Replaces the designer label texts with localized ones before the colors and items
            // are set up.
            SetLanguage();

            this.Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "headersend", "Выбор способа отправки");

            this.m_ColorGroup = cg;
            this.Tab.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            this.BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];


            this.BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];

            this.cbSendType.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.cbProxyType.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.txtAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.spnPort.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            this.chUseAuthorization.RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.chUseAuthorization.MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.chUseSSLAuthorization.RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            this.chUseSSLAuthorization.MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            this.txtLogin.UseColorGroup = true;
            this.txtLogin.ColorGroup = this.m_ColorGroup;
            this.txtPassword.UseColorGroup = true;
            this.txtPassword.ColorGroup = this.m_ColorGroup;

            // Layout is recalculated after the theme is applied and before the server-type items
            // are added.
            this.UpdateSizes();

            string strSw = "";
            // The item order defines the index mapping: 0 operator, 1 common, 2 separate.
            // cbProxyType_SelectedIndexChanged casts the index straight to EProxyType, and
            // cbSendType_SelectedIndexChanged treats index 2 as the separate server, so reordering
            // these items changes the meaning of stored values.
            strSw = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.operator", "Операторский");
            this.cbProxyType.Properties.Items.Add(strSw);
            strSw = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.common", "Общий (из настроек комплекса)");
            this.cbProxyType.Properties.Items.Add(strSw);
            strSw = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
            this.cbProxyType.Properties.Items.Add(strSw);

            // TextChanged is subscribed after InitializeComponent, so designer-time EditValue
            // assignments do not create login or password arguments.
            this.txtLogin.TextChanged +=new EventHandler(this.txtLogin_TextChanged);
            this.txtPassword.TextChanged += new EventHandler(this.txtPassword_TextChanged);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases designer components only on explicit disposal; the base class handles the
			// rest.
			if( disposing )
			{
				if (components != null) 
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
            this.ProxyPanel = new System.Windows.Forms.Panel();
            this.spnPort = new galriTra.Controls.lanvariaSpinEdit2();
            this.chUseAuthorization = new galriTra.Controls.lanvariaCheckBox();
            this.txtAddress = new galriTra.Controls.lanvariaTextEdit2();
            this.lblType = new galriTra.Controls.lanvariaLabel();
            this.cbProxyType = new galriTra.Controls.lanvariaComboBox2();
            this.lblAddress = new galriTra.Controls.lanvariaLabel();
            this.lblLogin = new galriTra.Controls.lanvariaLabel();
            this.lblPassword = new galriTra.Controls.lanvariaLabel();
            this.lblPort = new galriTra.Controls.lanvariaLabel();
            this.txtLogin = new galriTra.Controls.lanvariaButtonEdit2();
            this.txtPassword = new galriTra.Controls.lanvariaButtonEdit2();
            this.lblUseAuthorization = new galriTra.Controls.lanvariaLabel();
            this.chUseSSLAuthorization = new galriTra.Controls.lanvariaCheckBox();
            this.lblUseSSLAuthorization = new galriTra.Controls.lanvariaLabel();
            this.cbSendType = new galriTra.Controls.lanvariaComboBox2();
            this.lblSrcType = new galriTra.Controls.lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.ProxyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSendType.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(518, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(279, 289);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(391, 289);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(20, 265);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(481, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.lblSrcType);
            this.MainPanel.Controls.Add(this.cbSendType);
            this.MainPanel.Controls.Add(this.ProxyPanel);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(522, 217);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(518, 350);
            // 
            // ProxyPanel
            // 
            this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProxyPanel.Controls.Add(this.spnPort);
            this.ProxyPanel.Controls.Add(this.chUseAuthorization);
            this.ProxyPanel.Controls.Add(this.txtAddress);
            this.ProxyPanel.Controls.Add(this.lblType);
            this.ProxyPanel.Controls.Add(this.cbProxyType);
            this.ProxyPanel.Controls.Add(this.lblAddress);
            this.ProxyPanel.Controls.Add(this.lblLogin);
            this.ProxyPanel.Controls.Add(this.lblPassword);
            this.ProxyPanel.Controls.Add(this.lblPort);
            this.ProxyPanel.Controls.Add(this.txtLogin);
            this.ProxyPanel.Controls.Add(this.txtPassword);
            this.ProxyPanel.Controls.Add(this.lblUseAuthorization);
            this.ProxyPanel.Controls.Add(this.chUseSSLAuthorization);
            this.ProxyPanel.Controls.Add(this.lblUseSSLAuthorization);
            this.ProxyPanel.Location = new System.Drawing.Point(16, 56);
            this.ProxyPanel.Name = "ProxyPanel";
            this.ProxyPanel.Size = new System.Drawing.Size(490, 176);
            this.ProxyPanel.TabIndex = 3;
            // 
            // spnPort
            // 
            this.spnPort.AutoSize = false;
            this.spnPort.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.spnPort.EditValue = null;
            this.spnPort.Location = new System.Drawing.Point(176, 53);
            this.spnPort.MainColor = System.Drawing.Color.Black;
            this.spnPort.MaxValue = null;
            this.spnPort.MinValue = null;
            this.spnPort.Name = "spnPort";
            this.spnPort.SelectionLength = 0;
            this.spnPort.SelectionStart = 0;
            this.spnPort.Size = new System.Drawing.Size(88, 19);
            this.spnPort.TabIndex = 6;
            this.spnPort.Text = "25";
            this.spnPort.UseColorGroup = false;
            this.spnPort.Value = 25;
            // 
            // chUseAuthorization
            // 
            this.chUseAuthorization.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseAuthorization.BlockCheckBoxes = false;
            this.chUseAuthorization.CheckByRow = false;
            this.chUseAuthorization.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.chUseAuthorization.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.chUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chUseAuthorization.Gray = false;
            this.chUseAuthorization.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
            this.chUseAuthorization.GrayText = "";
            this.chUseAuthorization.LeftMargin = 2;
            this.chUseAuthorization.Location = new System.Drawing.Point(174, 77);
            this.chUseAuthorization.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseAuthorization.Name = "chUseAuthorization";
            this.chUseAuthorization.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
            this.chUseAuthorization.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseAuthorization.RectSize = 15;
            this.chUseAuthorization.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
            this.chUseAuthorization.Selected = false;
            this.chUseAuthorization.ShowUpDown = false;
            this.chUseAuthorization.Size = new System.Drawing.Size(24, 24);
            this.chUseAuthorization.TabIndex = 7;
            this.chUseAuthorization.TopMargin = 2;
            this.chUseAuthorization.WordWrap = false;
            // 
            // txtAddress
            // 
            this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAddress.AutoSize = false;
            this.txtAddress.BorderColor = System.Drawing.Color.Red;
            this.txtAddress.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.txtAddress.EditValue = "";
            this.txtAddress.ForeColor = System.Drawing.Color.Black;
            this.txtAddress.Location = new System.Drawing.Point(176, 29);
            this.txtAddress.MainColor = System.Drawing.Color.Empty;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.SelectionLength = 0;
            this.txtAddress.SelectionStart = 0;
            this.txtAddress.Size = new System.Drawing.Size(304, 19);
            this.txtAddress.TabIndex = 5;
            this.txtAddress.UseColorGroup = false;
            // 
            // lblType
            // 
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.ForeColor = System.Drawing.Color.Black;
            this.lblType.Location = new System.Drawing.Point(8, 8);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(168, 15);
            this.lblType.TabIndex = 4;
            this.lblType.Text = "#Тип SMTP-сервера:";
            // 
            // cbProxyType
            // 
            this.cbProxyType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbProxyType.EditValue = "";
            this.cbProxyType.HighLightColor = System.Drawing.Color.Empty;
            this.cbProxyType.Location = new System.Drawing.Point(176, 5);
            this.cbProxyType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbProxyType.Name = "cbProxyType";
            this.cbProxyType.Properties.AllowFocused = false;
            this.cbProxyType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbProxyType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.cbProxyType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbProxyType.Properties.Appearance.Options.UseFont = true;
            this.cbProxyType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.cbProxyType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbProxyType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbProxyType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbProxyType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbProxyType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbProxyType.Properties.AutoHeight = false;
            this.cbProxyType.Properties.DropDownRows = 20;
            this.cbProxyType.Properties.ShowPopupShadow = false;
            this.cbProxyType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbProxyType.Size = new System.Drawing.Size(304, 19);
            this.cbProxyType.TabIndex = 3;
            this.cbProxyType.UseLeftDots = false;
            this.cbProxyType.SelectedIndexChanged += new System.EventHandler(this.cbProxyType_SelectedIndexChanged);
            // 
            // lblAddress
            // 
            this.lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAddress.ForeColor = System.Drawing.Color.Gray;
            this.lblAddress.Location = new System.Drawing.Point(20, 32);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(156, 15);
            this.lblAddress.TabIndex = 4;
            this.lblAddress.Text = "#Адрес:";
            // 
            // lblLogin
            // 
            this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLogin.ForeColor = System.Drawing.Color.Gray;
            this.lblLogin.Location = new System.Drawing.Point(20, 128);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Size = new System.Drawing.Size(156, 16);
            this.lblLogin.TabIndex = 4;
            this.lblLogin.Text = "#Логин:";
            // 
            // lblPassword
            // 
            this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblPassword.ForeColor = System.Drawing.Color.Gray;
            this.lblPassword.Location = new System.Drawing.Point(20, 152);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(156, 13);
            this.lblPassword.TabIndex = 4;
            this.lblPassword.Text = "#Пароль:";
            this.lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblPort
            // 
            this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblPort.ForeColor = System.Drawing.Color.Gray;
            this.lblPort.Location = new System.Drawing.Point(20, 56);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(156, 16);
            this.lblPort.TabIndex = 4;
            this.lblPort.Text = "#Порт:";
            // 
            // txtLogin
            // 
            this.txtLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLogin.AutoSize = false;
            this.txtLogin.BorderColor = System.Drawing.Color.Red;
            this.txtLogin.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.txtLogin.EditValue = "";
            this.txtLogin.ForeColor = System.Drawing.Color.Black;
            this.txtLogin.Location = new System.Drawing.Point(176, 125);
            this.txtLogin.MainColor = System.Drawing.Color.Empty;
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.SelectionLength = 0;
            this.txtLogin.SelectionStart = 0;
            this.txtLogin.Size = new System.Drawing.Size(304, 19);
            this.txtLogin.TabIndex = 9;
            this.txtLogin.UseColorGroup = false;
            this.txtLogin.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.txtLogin_ButtonPressed);
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.AutoSize = false;
            this.txtPassword.BorderColor = System.Drawing.Color.Red;
            this.txtPassword.ColorGroup = galriTra.Controls.EColorGroup.Green;
            this.txtPassword.EditValue = "";
            this.txtPassword.ForeColor = System.Drawing.Color.Black;
            this.txtPassword.Location = new System.Drawing.Point(176, 149);
            this.txtPassword.MainColor = System.Drawing.Color.Empty;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.SelectionLength = 0;
            this.txtPassword.SelectionStart = 0;
            this.txtPassword.Size = new System.Drawing.Size(304, 19);
            this.txtPassword.TabIndex = 10;
            this.txtPassword.UseColorGroup = false;
            this.txtPassword.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.txtPassword_ButtonPressed);
            // 
            // lblUseAuthorization
            // 
            this.lblUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUseAuthorization.ForeColor = System.Drawing.Color.Gray;
            this.lblUseAuthorization.Location = new System.Drawing.Point(20, 80);
            this.lblUseAuthorization.Name = "lblUseAuthorization";
            this.lblUseAuthorization.Size = new System.Drawing.Size(156, 16);
            this.lblUseAuthorization.TabIndex = 4;
            this.lblUseAuthorization.Text = "#Требуется авторизация:";
            // 
            // chUseSSLAuthorization
            // 
            this.chUseSSLAuthorization.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseSSLAuthorization.BlockCheckBoxes = false;
            this.chUseSSLAuthorization.CheckByRow = false;
            this.chUseSSLAuthorization.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.chUseSSLAuthorization.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
            this.chUseSSLAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.chUseSSLAuthorization.Gray = false;
            this.chUseSSLAuthorization.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
            this.chUseSSLAuthorization.GrayText = "";
            this.chUseSSLAuthorization.LeftMargin = 2;
            this.chUseSSLAuthorization.Location = new System.Drawing.Point(174, 101);
            this.chUseSSLAuthorization.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseSSLAuthorization.Name = "chUseSSLAuthorization";
            this.chUseSSLAuthorization.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
            this.chUseSSLAuthorization.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
            this.chUseSSLAuthorization.RectSize = 15;
            this.chUseSSLAuthorization.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
            this.chUseSSLAuthorization.Selected = false;
            this.chUseSSLAuthorization.ShowUpDown = false;
            this.chUseSSLAuthorization.Size = new System.Drawing.Size(24, 24);
            this.chUseSSLAuthorization.TabIndex = 8;
            this.chUseSSLAuthorization.TopMargin = 2;
            this.chUseSSLAuthorization.WordWrap = false;
            // 
            // lblUseSSLAuthorization
            // 
            this.lblUseSSLAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUseSSLAuthorization.ForeColor = System.Drawing.Color.Gray;
            this.lblUseSSLAuthorization.Location = new System.Drawing.Point(20, 104);
            this.lblUseSSLAuthorization.Name = "lblUseSSLAuthorization";
            this.lblUseSSLAuthorization.Size = new System.Drawing.Size(156, 16);
            this.lblUseSSLAuthorization.TabIndex = 4;
            this.lblUseSSLAuthorization.Text = "#Требуется SSL авторизация:";
            // 
            // cbSendType
            // 
            this.cbSendType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSendType.EditValue = "";
            this.cbSendType.HighLightColor = System.Drawing.Color.Empty;
            this.cbSendType.Location = new System.Drawing.Point(192, 21);
            this.cbSendType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbSendType.Name = "cbSendType";
            this.cbSendType.Properties.AllowFocused = false;
            this.cbSendType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbSendType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
            this.cbSendType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbSendType.Properties.Appearance.Options.UseFont = true;
            this.cbSendType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.cbSendType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbSendType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbSendType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbSendType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbSendType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbSendType.Properties.AutoHeight = false;
            this.cbSendType.Properties.DropDownRows = 20;
            this.cbSendType.Properties.ShowPopupShadow = false;
            this.cbSendType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbSendType.Size = new System.Drawing.Size(304, 19);
            this.cbSendType.TabIndex = 4;
            this.cbSendType.UseLeftDots = false;
            this.cbSendType.SelectedIndexChanged += new System.EventHandler(this.cbSendType_SelectedIndexChanged);
            // 
            // lblSrcType
            // 
            this.lblSrcType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSrcType.ForeColor = System.Drawing.Color.Black;
            this.lblSrcType.Location = new System.Drawing.Point(24, 24);
            this.lblSrcType.Name = "lblSrcType";
            this.lblSrcType.Size = new System.Drawing.Size(168, 23);
            this.lblSrcType.TabIndex = 5;
            this.lblSrcType.Text = "#Отправить через:";
            // 
            // EmailSmtpSettingsForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(518, 382);
            this.Name = "EmailSmtpSettingsForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.ProxyPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSendType.Properties)).EndInit();
            this.ResumeLayout(false);

        }

		#endregion

        private void SetLanguage()
        {
            this.lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "typesend", "Тип SMTP-сервера:");
            this.lblAddress.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyaddress", "Адрес:");
            this.lblLogin.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxylogin", "Логин:");
            this.lblPassword.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxypassword", "Пароль:");
            this.lblPort.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyport", "Порт:");
            this.lblUseAuthorization.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyuseauth", "Требуется авторизация:");
            this.lblUseSSLAuthorization.Text = lanvaria.Objects.Lang.Get(m_LangPref + "usessl", "Требуется SSL авторизация:");
            this.lblSrcType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "srctypesend", "Отправить через:");
        }

        /// <summary>
        /// Pushes m_Selected into the controls. The send-type items are rebuilt on every call, so
        /// the list always reflects the current UseSendTypeMailClient value.
        /// </summary>
        private void UpdateView()
        {
            int iUseProxy = (int)m_Selected.EmailSendType;
            this.cbSendType.Properties.Items.Clear();

            string strSw = lanvaria.Objects.Lang.Get(m_LangPref + "smtp", "SMTP Server");
            this.cbSendType.Properties.Items.Add(strSw);

            if (m_bUseSendTypeMailClient)
            {
                strSw = lanvaria.Objects.Lang.Get(m_LangPref + "mailclient", "Встроенный почтовый клиент");
                this.cbSendType.Properties.Items.Add(strSw);
            }

            // The send-type enum is one-based against the item list; for example, value 2 selects
            // index 1, which exists only when the mail-client item was added.
            this.cbSendType.SelectedIndex = iUseProxy - 1;
            this.cbProxyType.SelectedIndex = (int)m_Selected.SMTPType;

            this.txtAddress.Text = m_Selected.SMTPAddress;
            this.spnPort.Value = m_Selected.SMTPPort;
            this.chUseAuthorization.Checked = m_Selected.UseAuthorization;
            this.chUseSSLAuthorization.Checked = m_Selected.UseSSLAuthorization;
            // Assigning the CArgument itself lets the TextChanged handlers see a CArgument and
            // keep it instead of turning it into literal text. A missing value shows as an empty
            // string.
            this.txtLogin.EditValue = m_Selected.SMTPLogin ?? (object)"";
            this.txtPassword.EditValue = m_Selected.SMTPPassword ?? (object)"";
            
            // The panel shows only for send type 1, the SMTP server item. Inside it, the detail
            // fields depend on whether the server type is the separate one.
            this.ProxyPanel.Visible = (iUseProxy == 1);
            UpdateVisibleProxyFields(m_Selected.SMTPType == EProxyType.SpecialProxy);
        }

        /// <summary>
        /// Stores both checkbox states and ties the login and password edits, along with the whole
        /// panel, to the authorization checkbox.
        /// </summary>
        private void chUseProxy_CheckedChanged(object sender, System.EventArgs e)
        {
            m_Selected.UseAuthorization = this.chUseAuthorization.Checked;
            m_Selected.UseSSLAuthorization = this.chUseSSLAuthorization.Checked; 

            this.txtLogin.Enabled = this.chUseAuthorization.Checked;
            this.txtPassword.Enabled = this.chUseAuthorization.Checked;
            this.ProxyPanel.Visible = this.chUseAuthorization.Checked;
        }

        private void cbProxyType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int iIndex = this.cbProxyType.SelectedIndex;
            // The index is cast without a range check, so the enum value depends on the item order
            // fixed in the constructor.
            m_Selected.SMTPType = (lanvaria.Service.ScriptLogicSpace.EProxyType)iIndex;

            this.UpdateVisibleProxyFields(m_Selected.SMTPType == lanvaria.Service.ScriptLogicSpace.EProxyType.SpecialProxy);
        }

        //Видимость полей глобальных настроек прокси
        private void UpdateVisibleProxyFields(bool visible)
        {
            // Only the address, port, authorization and credential controls are toggled; lblType
            // and cbProxyType stay as they are, so the server-type choice remains visible.
            this.lblAddress.Visible = visible;
            this.lblPort.Visible = visible;
            this.txtAddress.Visible = visible;
            this.spnPort.Visible = visible;

            this.lblUseAuthorization.Visible = visible;
            this.lblUseSSLAuthorization.Visible = visible;
            this.chUseAuthorization.Visible = visible;
            this.chUseSSLAuthorization.Visible = visible;
            this.lblLogin.Visible = visible;
            this.lblPassword.Visible = visible;
            this.txtLogin.Visible = visible;
            this.txtPassword.Visible = visible;
        }

        private void cbSendType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iIndex = this.cbSendType.SelectedIndex;

            // Stored as index plus one, the inverse of the mapping in UpdateView and the getter.
            m_Selected.EmailSendType = (lanvaria.Service.ScriptLogicSpace.EEmailSendType)(iIndex + 1);

            // Index 0, the SMTP server item, shows every SMTP control. Any other index hides them
            // all, including the panel, so child controls re-shown below stay off screen with
            // their hidden parent.
            this.lblType.Visible = (iIndex == 0);
            this.lblAddress.Visible = (iIndex == 0);
            this.lblPort.Visible = (iIndex == 0);
            this.lblUseAuthorization.Visible = (iIndex == 0);
            this.lblUseSSLAuthorization.Visible = (iIndex == 0);
            this.lblLogin.Visible = (iIndex == 0);
            this.lblPassword.Visible = (iIndex == 0);
            //Команды
            this.cbProxyType.Visible = (iIndex == 0);
            this.txtAddress.Visible = (iIndex == 0);
            this.spnPort.Visible = (iIndex == 0);
            this.chUseAuthorization.Visible = (iIndex == 0);
            this.chUseSSLAuthorization.Visible = (iIndex == 0);
            this.txtLogin.Visible = (iIndex == 0);
            this.txtPassword.Visible = (iIndex == 0);
            this.ProxyPanel.Visible = (iIndex == 0);

            // Narrows the detail fields to the separate-server case. For example, index 0 with
            // server type index 1 leaves only the type selector visible.
            this.UpdateVisibleProxyFields((this.cbProxyType.SelectedIndex == 2));
        }

        //Логин
        private void txtLogin_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
            // Ensures the dialog always receives an argument, starting as an empty literal string.
            if (m_Selected.SMTPLogin == null)
            {
                m_Selected.SMTPLogin = new lanvaria.Service.ScriptLogicSpace.CArgument();
                m_Selected.SMTPLogin.ArgType = lanvaria.Service.ScriptLogicSpace.EArgumentType.value;
                m_Selected.SMTPLogin.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
                m_Selected.SMTPLogin.Value = "";
            }

            ArgForm.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
            ArgForm.allowarg = lanvaria.Service.ScriptLogicSpace.EArgumentType.AllLocators;
            ArgForm.allowvar = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
            ArgForm.ScriptH = ScriptH;
            ArgForm.SelectedArgument = m_Selected.SMTPLogin;
            ArgForm.PrepareShowing();
            ((Form)ArgForm).ShowDialog(this.Owner);

            if (ArgForm.IsSelected)
            {
                try
                {
                    m_Selected.SMTPLogin = ArgForm.SelectedArgument;
                    // Putting the CArgument into the edit makes txtLogin_TextChanged return early,
                    // so the chosen argument is not replaced by its displayed text.
                    txtLogin.EditValue = m_Selected.SMTPLogin;
                }
                catch (Exception exc)
                {
                    // Any failure while applying the selection is logged under this label, and the
                    // previous value stays in place.
                    ClientStatic.Log("WebFormSource_ButtonEdit_Pressed", exc);
                }
            }
        }

        //Пароль
        private void txtPassword_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
        {
            // Same flow as the login button, applied to SMTPPassword.
            if (m_Selected.SMTPPassword == null)
            {
                m_Selected.SMTPPassword = new lanvaria.Service.ScriptLogicSpace.CArgument();
                m_Selected.SMTPPassword.ArgType = lanvaria.Service.ScriptLogicSpace.EArgumentType.value;
                m_Selected.SMTPPassword.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
                m_Selected.SMTPPassword.Value = "";
            }

            ArgForm.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
            ArgForm.allowarg = lanvaria.Service.ScriptLogicSpace.EArgumentType.AllLocators;
            ArgForm.allowvar = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
            ArgForm.ScriptH = ScriptH;
            ArgForm.SelectedArgument = m_Selected.SMTPPassword;
            ArgForm.PrepareShowing();
            ((Form)ArgForm).ShowDialog(this.Owner);

            if (ArgForm.IsSelected)
            {
                try
                {
                    m_Selected.SMTPPassword = ArgForm.SelectedArgument;
                    txtPassword.EditValue = m_Selected.SMTPPassword;
                }
                catch (Exception exc)
                {
                    // Uses the same log label as the login handler.
                    ClientStatic.Log("WebFormSource_ButtonEdit_Pressed", exc);
                }
            }
        }

        private void txtLogin_TextChanged(object sender, EventArgs e)
        {
            // While the edit holds a CArgument, set by UpdateView or the dialog, the stored
            // argument is kept unchanged.
            if (this.txtLogin.EditValue is lanvaria.Service.ScriptLogicSpace.CArgument)
            {
                return;
            }
            // Otherwise each text change replaces SMTPLogin with a new literal string argument
            // holding the current text.
            m_Selected.SMTPLogin = new lanvaria.Service.ScriptLogicSpace.CArgument();
            m_Selected.SMTPLogin.ArgType = lanvaria.Service.ScriptLogicSpace.EArgumentType.value;
            m_Selected.SMTPLogin.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
            m_Selected.SMTPLogin.Value = this.txtLogin.Text;
        }

        private void txtPassword_TextChanged(object sender, EventArgs e)
        {
            // The password follows the same rule as the login: CArgument values are kept as they
            // are.
            if (this.txtPassword.EditValue is lanvaria.Service.ScriptLogicSpace.CArgument)
            {
                return;
            }
            // Each change builds a new literal string argument from the current text, replacing
            // any earlier one.
            m_Selected.SMTPPassword = new lanvaria.Service.ScriptLogicSpace.CArgument();
            m_Selected.SMTPPassword.ArgType = lanvaria.Service.ScriptLogicSpace.EArgumentType.value;
            m_Selected.SMTPPassword.VarType = lanvaria.Service.ScriptLogicSpace.EVarType.Str;
            m_Selected.SMTPPassword.Value = this.txtPassword.Text;
        }
	}
}
