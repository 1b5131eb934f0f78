/*
 * Edits a CEMailSMTPSettings object in a dialog. The fields are the send method (SMTP server, or
 * optionally the built-in mail client), the SMTP server type, address, port, the two authorization
 * flags, and the login and password values. Assigning Selected loads the object into the controls
 * through UpdateView. The combo, login and password handlers then write changes straight back into
 * that same object, and reading Selected copies the remaining fields from the controls. Callers
 * set UseSendTypeMailClient, ArgForm and ScriptH before assigning Selected or pressing the login
 * and password buttons.
 */
namespace galriTra.Management.ScriptRedactors.Common
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using lanvaria;
	using lanvaria.Service;
	using lanvaria.Service.ScriptLogicSpace;
	using lanvaria.Objects;
	using galriTra;
	using galriTra.Controls;

	public class EmailSmtpSettingsForm : PropertyForm
	{
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// The settings object being edited. Every handler changes it in place, and the Selected
		/// setter makes sure it is not null once assigned.
		/// </summary>
		private CEMailSMTPSettings m_Selected = null;
		public CEMailSMTPSettings Selected
		{
			get
			{
				// Reading requires Selected to have been assigned. Both combos are first re-synced
				// from the model, so the send type and SMTP type returned are the ones the change
				// handlers already stored. For example, EmailSendType value 2 gives index 1, which
				// is written back as 1 + 1 = 2.
				cbSendType.SelectedIndex = (int)m_Selected.EmailSendType - 1;
				cbProxyType.SelectedIndex = (int)m_Selected.SMTPType;
				m_Selected.EmailSendType = (EEmailSendType)(cbSendType.SelectedIndex + 1);
				m_Selected.SMTPType = (EProxyType)cbProxyType.SelectedIndex;
                // Address, port and the two check boxes live only in the controls until this
                // point. Login and password are not read back here, because the text and button
                // handlers keep them in m_Selected.
                m_Selected.SMTPAddress = this.txtAddress.Text;
				m_Selected.SMTPPort = (int)spnPort.Value;
				m_Selected.UseAuthorization = chUseAuthorization.Checked;
				m_Selected.UseSSLAuthorization = chUseSSLAuthorization.Checked;

				return m_Selected;
			}
            set
            {
                // A null value becomes a new default settings object, so later handlers never
                // dereference null. UpdateView then fills the controls from it.
                this.m_Selected = value;
                if (this.m_Selected == null)
                {
                    this.m_Selected = new CEMailSMTPSettings();
                }
                this.UpdateView();
            }
        }
		/// <summary>
		/// The argument picker and script handle used by the login and password buttons. The form
		/// leaves both null, so the caller must assign them.
		/// </summary>
		public ArgumentForm ArgForm = null;
		public CScriptHandle ScriptH = null;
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

		/// <summary>
		/// Only UpdateView reads this flag. It must therefore be set before Selected is assigned
		/// for the mail client entry to appear.
		/// </summary>
		private bool m_bUseSendTypeMailClient = false;
		public bool UseSendTypeMailClient
		{
			set
			{
				m_bUseSendTypeMailClient = value;
			}
		}

		private galriTra.Controls.lanvariaSpinEdit2 spnPort;
		protected EColorGroup m_ColorGroup;

		/// <summary>
		/// Key prefix for every Lang.Get lookup in this form.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.email.";
		public EmailSmtpSettingsForm(EColorGroup cg)
		{
			InitializeComponent();
			SetLanguage();

			Tab.Caption = Lang.Get(m_LangPref + "headersend", "Выбор способа отправки");

			m_ColorGroup = cg;

			// The color group is used as an index into the ClientColors tables for each themed
			// control below.
			Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];


			cbSendType.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			cbProxyType.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			txtAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			spnPort.MainColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			chUseAuthorization.RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chUseAuthorization.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chUseSSLAuthorization.RectColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			chUseSSLAuthorization.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			txtLogin.UseColorGroup = true;
			txtLogin.ColorGroup = m_ColorGroup;
			txtPassword.UseColorGroup = true;
			txtPassword.ColorGroup = m_ColorGroup;

			this.UpdateSizes();

			//cbProxyType
			string val = "";
			// The three SMTP type entries are added in this order because
			// cbProxyType.SelectedIndex is cast directly to and from EProxyType. They must exist
			// before Selected is assigned, since UpdateView selects one of them.
			val = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.operator", "Операторский");
			this.cbProxyType.Properties.Items.Add(val);
			val = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.common", "Общий (из настроек комплекса)");
			this.cbProxyType.Properties.Items.Add(val);
			val = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
			this.cbProxyType.Properties.Items.Add(val);

			// Subscribed only at the end of construction. This way designer setup runs without
			// these handlers writing to m_Selected, which is still null at this point.
			txtLogin.TextChanged +=new EventHandler(txtLogin_TextChanged);
			txtPassword.TextChanged +=new EventHandler(txtPassword_TextChanged);
		}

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
		/// Designer layout. The '#'-prefixed label texts are replaced by SetLanguage, and the port
		/// editor starts at 25.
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
			this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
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
			this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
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
			this.cbProxyType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbProxyType.EditValue = "";
			this.cbProxyType.HighLightColor = System.Drawing.Color.Empty;
			this.cbProxyType.Location = new System.Drawing.Point(176, 5);
			this.cbProxyType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbProxyType.Name = "cbProxyType";
			this.cbProxyType.Properties.AllowFocused = false;
			this.cbProxyType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbProxyType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
			this.txtLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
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
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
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
			this.cbSendType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbSendType.EditValue = "";
			this.cbSendType.HighLightColor = System.Drawing.Color.Empty;
			this.cbSendType.Location = new System.Drawing.Point(192, 21);
			this.cbSendType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbSendType.Name = "cbSendType";
			this.cbSendType.Properties.AllowFocused = false;
			this.cbSendType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbSendType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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

		/// <summary>
		/// Replaces the designer label texts with localized texts, each looked up by a key under
		/// m_LangPref.
		/// </summary>
		private void SetLanguage()
		{
			this.lblType.Text = Lang.Get(m_LangPref + "typesend", "Тип SMTP-сервера:");
			this.lblAddress.Text = Lang.Get(m_LangPref + "proxyaddress", "Адрес:");
			this.lblLogin.Text = Lang.Get(m_LangPref + "proxylogin", "Логин:");
			this.lblPassword.Text = Lang.Get(m_LangPref + "proxypassword", "Пароль:");
			this.lblPort.Text = Lang.Get(m_LangPref + "proxyport", "Порт:");
			this.lblUseAuthorization.Text = Lang.Get(m_LangPref + "proxyuseauth", "Требуется авторизация:");
			this.lblUseSSLAuthorization.Text = Lang.Get(m_LangPref + "usessl", "Требуется SSL авторизация:");
			this.lblSrcType.Text = Lang.Get(m_LangPref + "srctypesend", "Отправить через:");
		}

		private void UpdateView()
		{
			// EmailSendType is stored one above the combo index. Value 1 maps to index 0 (SMTP
			// server), and value 2 maps to index 1, the mail client item that exists only when
			// UseSendTypeMailClient is set.
			int sendtypeindex = (int)m_Selected.EmailSendType;

			// Items are rebuilt on every load, so the mail client entry follows the current flag.
			this.cbSendType.Properties.Items.Clear();

			string smtp = Lang.Get(m_LangPref + "smtp", "SMTP Server");
			this.cbSendType.Properties.Items.Add(smtp);

			if(m_bUseSendTypeMailClient)
			{
				smtp = Lang.Get(m_LangPref + "mailclient", "Встроенный почтовый клиент");
				this.cbSendType.Properties.Items.Add(smtp);
			}


			cbSendType.SelectedIndex = sendtypeindex - 1;
			cbProxyType.SelectedIndex = (int)m_Selected.SMTPType;

            this.txtAddress.Text = m_Selected.SMTPAddress;
			spnPort.Value = m_Selected.SMTPPort;
			chUseAuthorization.Checked = m_Selected.UseAuthorization;
			chUseSSLAuthorization.Checked = m_Selected.UseSSLAuthorization;
			// Login and password are placed as CArgument objects, or an empty string when unset. A
			// CArgument in EditValue makes the TextChanged handlers leave the stored argument
			// untouched.
			txtLogin.EditValue = m_Selected.SMTPLogin == null ? "" : m_Selected.SMTPLogin;
			txtPassword.EditValue = m_Selected.SMTPPassword == null ? "" : m_Selected.SMTPPassword;

			// The panel holding all SMTP fields is shown only for send type value 1, the SMTP
			// server.
			ProxyPanel.Visible = (sendtypeindex == 1);

			// Within that panel, the address, port, authorization and credential fields appear
			// only for the separate server type.
			this.UpdateVisibleProxyFields(m_Selected.SMTPType==EProxyType.Separate);
		}

		private void chUseProxy_CheckedChanged(object sender, System.EventArgs e)
		{
			m_Selected.UseAuthorization = chUseAuthorization.Checked;
			m_Selected.UseSSLAuthorization = chUseSSLAuthorization.Checked;

			txtLogin.Enabled = chUseAuthorization.Checked;
			txtPassword.Enabled = chUseAuthorization.Checked;

			ProxyPanel.Visible = chUseAuthorization.Checked;
		}

		private void cbProxyType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The index is cast straight to EProxyType and stored at once, so the re-sync in the
			// Selected getter reproduces this choice.
			int proxytypeindex = cbProxyType.SelectedIndex;
			m_Selected.SMTPType = (EProxyType)proxytypeindex;

			UpdateVisibleProxyFields(m_Selected.SMTPType==EProxyType.Separate);
		}

		private void UpdateVisibleProxyFields(bool visible)
		{
			// Toggles every per-server field but not lblType or cbProxyType, so the server type
			// selector stays visible.
			lblAddress.Visible = visible;
			lblPort.Visible = visible;
			txtAddress.Visible = visible;
			spnPort.Visible = visible;
			lblUseAuthorization.Visible = visible;
			lblUseSSLAuthorization.Visible = visible;
			chUseAuthorization.Visible = visible;
			chUseSSLAuthorization.Visible = visible;
			lblLogin.Visible = visible;
			lblPassword.Visible = visible;
			txtLogin.Visible = visible;
			txtPassword.Visible = visible;
		}

		private void cbSendType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int sendtypeindex = cbSendType.SelectedIndex;

			// Index 0 stores value 1 (SMTP server) and index 1 stores value 2.
			m_Selected.EmailSendType = (EEmailSendType)(sendtypeindex + 1);

			// Every SMTP control is shown only while the SMTP server entry (index 0) is chosen.
			lblType.Visible = (sendtypeindex == 0);
			lblAddress.Visible = (sendtypeindex == 0);
			lblPort.Visible = (sendtypeindex == 0);
			lblUseAuthorization.Visible = (sendtypeindex == 0);
			lblUseSSLAuthorization.Visible = (sendtypeindex == 0);
			lblLogin.Visible = (sendtypeindex == 0);
			lblPassword.Visible = (sendtypeindex == 0);

			cbProxyType.Visible = (sendtypeindex == 0);
			txtAddress.Visible = (sendtypeindex == 0);
			spnPort.Visible = (sendtypeindex == 0);
			chUseAuthorization.Visible = (sendtypeindex == 0);
			chUseSSLAuthorization.Visible = (sendtypeindex == 0);
			txtLogin.Visible = (sendtypeindex == 0);
			txtPassword.Visible = (sendtypeindex == 0);
			ProxyPanel.Visible = (sendtypeindex == 0);

			// The fields are then narrowed by the server type rule, which here tests the third
			// entry (index 2) directly. While ProxyPanel is hidden, WinForms keeps its child
			// controls hidden whatever this call sets.
			UpdateVisibleProxyFields(cbProxyType.SelectedIndex==2);
		}
		private void txtLogin_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			// A missing login gets an empty literal string argument, so ArgForm always receives an
			// argument to edit.
			if(m_Selected.SMTPLogin == null)
			{
				m_Selected.SMTPLogin = new CArgument();
				m_Selected.SMTPLogin.ArgType = EArgumentType.Указанное;
				m_Selected.SMTPLogin.VarType = EVarType.Строка;
				m_Selected.SMTPLogin.Value = "";
			}

			// ArgForm is reconfigured on every press. It offers only ШаблонДанных or Указанное
			// arguments of string type, within the script ScriptH.
			ArgForm.Caption = Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
			ArgForm.allowarg = EArgumentType.ШаблонДанных | EArgumentType.Указанное;
			ArgForm.allowvar = EVarType.Строка;
			ArgForm.ScriptH = ScriptH;
			ArgForm.SelectedArgument = m_Selected.SMTPLogin;
			ArgForm.PrepareShowing();
			ArgForm.ShowDialog(this.Owner);

			// Only a confirmed choice replaces the login. Putting the CArgument itself into
			// EditValue stops txtLogin_TextChanged from overwriting it with plain text. Exceptions
			// are logged, not rethrown.
			if(ArgForm.IsSelected)
			{
				try
				{
					m_Selected.SMTPLogin = ArgForm.SelectedArgument;
					txtLogin.EditValue = m_Selected.SMTPLogin;
				}
				catch(Exception exc)
				{
					ClientStatic.Log("WebFormSource_ButtonEdit_Pressed",exc);
				}
			}
		}

		private void txtPassword_ButtonPressed(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			// Same flow as txtLogin_ButtonPressed, applied to the password argument.
			if(m_Selected.SMTPPassword == null)
			{
				m_Selected.SMTPPassword = new CArgument();
				m_Selected.SMTPPassword.ArgType = EArgumentType.Указанное;
				m_Selected.SMTPPassword.VarType = EVarType.Строка;
				m_Selected.SMTPPassword.Value = "";
			}

			ArgForm.Caption = Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
			ArgForm.allowarg = EArgumentType.ШаблонДанных | EArgumentType.Указанное;
			ArgForm.allowvar = EVarType.Строка;
			ArgForm.ScriptH = ScriptH;
			ArgForm.SelectedArgument = m_Selected.SMTPPassword;
			ArgForm.PrepareShowing();
			ArgForm.ShowDialog(this.Owner);

			if(ArgForm.IsSelected)
			{
				try
				{
					m_Selected.SMTPPassword = ArgForm.SelectedArgument;
					txtPassword.EditValue = m_Selected.SMTPPassword;
				}
				catch(Exception exc)
				{
					ClientStatic.Log("WebFormSource_ButtonEdit_Pressed",exc);
				}
			}
		}
		private void txtLogin_TextChanged(object sender, EventArgs e)
		{
			// A CArgument in EditValue means the value came from the model or from ArgForm, so it
			// is kept as is.
			if(txtLogin.EditValue is lanvaria.Service.ScriptLogicSpace.CArgument)
				return;

			// Otherwise each edit replaces the login with a new literal string argument holding
			// the typed text. For example, typing "user" stores Value "user" with ArgType
			// Указанное and VarType Строка.
			m_Selected.SMTPLogin = new CArgument();
			m_Selected.SMTPLogin.ArgType = EArgumentType.Указанное;
			m_Selected.SMTPLogin.VarType = EVarType.Строка;
			m_Selected.SMTPLogin.Value = txtLogin.Text;
		}

		private void txtPassword_TextChanged(object sender, EventArgs e)
		{
			// Same rule as txtLogin_TextChanged: a CArgument is kept, and typed text becomes a new
			// literal string argument for the password.
			if(txtPassword.EditValue is lanvaria.Service.ScriptLogicSpace.CArgument)
				return;

			m_Selected.SMTPPassword = new CArgument();
			m_Selected.SMTPPassword.ArgType = EArgumentType.Указанное;
			m_Selected.SMTPPassword.VarType = EVarType.Строка;
			m_Selected.SMTPPassword.Value = txtPassword.Text;
		}

	}
}
