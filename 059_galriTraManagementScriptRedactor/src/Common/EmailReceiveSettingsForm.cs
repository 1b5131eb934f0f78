/*
 * Edits a CEMailReceiveSettings object in a dialog: how mail is received (two server kinds, plus a
 * third built-in client choice when enabled), whether server settings are shared or separate, and
 * the address, port, authorization flags and credentials. Assigning Selected stores the object and
 * calls UpdateView to fill the controls; reading Selected copies control values back into the same
 * object. The two combo handlers write the chosen type into that object at once and show or hide
 * fields. Enum values map to list positions as value minus one. UseMailClient must be set before
 * Selected so the third receive item exists when UpdateView selects by index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors.Common
{
	public class EmailReceiveSettingsForm : galriTra.Controls.PropertyForm
	{
		/// <summary>
		/// Object being edited; after the Selected setter it is never null, and the combo handlers
		/// write into it directly.
		/// </summary>
		CEMailReceiveSettings m_Selected;
		private galriTra.Controls.lanvariaComboBox2 cbProxyType;
		private galriTra.Controls.lanvariaLabel lblSrcType;
		private System.Windows.Forms.Panel ProxyPanel;
		private galriTra.Controls.lanvariaTextEdit2 txtAddress;
		private galriTra.Controls.lanvariaTextEdit2 txtLogin;
		private galriTra.Controls.lanvariaTextEdit2 txtPassword;
		private galriTra.Controls.lanvariaCheckBox chUseAuthorization;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblAddress;
		private galriTra.Controls.lanvariaLabel lblLogin;
		private galriTra.Controls.lanvariaLabel lblPassword;
		private galriTra.Controls.lanvariaLabel lblPort;
		private galriTra.Controls.lanvariaLabel lblUseAuthorization;
		private galriTra.Controls.lanvariaCheckBox chUseSSLAuthorization;
		private galriTra.Controls.lanvariaLabel lblUseSSLAuthorization;
		private galriTra.Controls.lanvariaComboBox2 cbReceiveType;
		private galriTra.Controls.lanvariaSpinEdit2 spnPort;
		protected EColorGroup m_ColorGroup;
		bool m_bUseMailClient = false;
		
		public CEMailReceiveSettings Selected
		{
			get
			{
				// The selection handlers have already stored both types, so these four lines
				// round-trip the same values, e.g. EmailReceiveType 2 gives index 1, which is read
				// back as 2.
				cbReceiveType.SelectedIndex = (int)m_Selected.EmailReceiveType - 1;
				cbProxyType.SelectedIndex = (int)m_Selected.ServerSettingsType - 1;
				
				m_Selected.EmailReceiveType = (EEmailReceiveType) (cbReceiveType.SelectedIndex + 1);
				m_Selected.ServerSettingsType = (EProxyType) (cbProxyType.SelectedIndex + 1);

				m_Selected.Address = txtAddress.Text;
				m_Selected.Port = (int)spnPort.Value;
				m_Selected.UseAuthorization = chUseAuthorization.Checked;
				m_Selected.UseSSLAuthorization = chUseSSLAuthorization.Checked;
				m_Selected.Login = txtLogin.Text;
				m_Selected.Password = txtPassword.Text;

				return m_Selected;
			}
			set
			{
				// A null assignment is replaced by a fresh object, so the handlers and the getter
				// always have a target.
				m_Selected = value;

				if(m_Selected == null)
				{
					m_Selected = new CEMailReceiveSettings();
				}

				UpdateView();
			}
		}

		/// <summary>
		/// Write-only and read only by UpdateView, so a change takes effect the next time Selected
		/// is assigned.
		/// </summary>
		public bool UseMailClient
		{			
			set
			{
				m_bUseMailClient = value;
			}
		}
		
		private void UpdateView()
		{
			int nReceiveType = (int)m_Selected.EmailReceiveType;

			// The list is rebuilt on each call, so positions 0, 1 and optionally 2 match receive
			// types 1, 2 and 3.
			cbReceiveType.Properties.Items.Clear();
			
			string s = "";

			s = lanvaria.Objects.Lang.Get(this.m_LangPref + "pop3","POP3 Server");
			cbReceiveType.Properties.Items.Add( s );

			s = lanvaria.Objects.Lang.Get(this.m_LangPref + "imap4","IMAP4 Server");
			cbReceiveType.Properties.Items.Add( s );
			
			if( this.m_bUseMailClient )
			{
				s = lanvaria.Objects.Lang.Get(this.m_LangPref + "mailclient","Встроенный почтовый клиент");
				cbReceiveType.Properties.Items.Add( s );
			}
			
			// For receive type 3 this selects index 2, which exists only when the mail-client item
			// was added above.
			cbReceiveType.SelectedIndex = nReceiveType - 1;
			
			cbProxyType.SelectedIndex = (int)m_Selected.ServerSettingsType - 1;

			txtAddress.Text = m_Selected.Address;
			spnPort.Value = m_Selected.Port;
			chUseAuthorization.Checked = m_Selected.UseAuthorization;
			chUseSSLAuthorization.Checked = m_Selected.UseSSLAuthorization;
			txtLogin.Text = m_Selected.Login;
			txtPassword.Text = m_Selected.Password;

			// Receive type 3 hides the whole settings panel, whatever the proxy type is.
			ProxyPanel.Visible = ( nReceiveType != 3 );
			
			// Only server settings type 2, the second proxy list item, shows the address, port and
			// credential fields.
			UpdateVisibleProxyFields( (int)m_Selected.ServerSettingsType == 2 );
		}

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent runs first because every later step uses the controls it creates.
		/// The proxy type list is filled once here, unlike the receive type list.
		/// </summary>
		public EmailReceiveSettingsForm( EColorGroup cg )
		{
			InitializeComponent();

			// Limits the port to the 0–65535 range of a TCP port number.
			spnPort.MinValue = 0;
			spnPort.MaxValue = 65535;

			SetLanguage();
			
			Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "headerreceive","Выбор способа получения");

			m_ColorGroup = cg;
			// The color group, cast to int, indexes each ClientColors palette array.
			Tab.BackColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[ (int)m_ColorGroup ];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[ (int)m_ColorGroup ];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[ (int)m_ColorGroup ];

			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[ (int)m_ColorGroup ];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[ (int)m_ColorGroup ];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[ (int)m_ColorGroup ];

			cbReceiveType.MainColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			cbProxyType.MainColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			txtAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];
			
			spnPort.MainColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			chUseAuthorization.RectColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];
			chUseAuthorization.MarkColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			chUseSSLAuthorization.RectColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];
			chUseSSLAuthorization.MarkColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			txtLogin.Properties.Appearance.BorderColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];
			txtPassword.Properties.Appearance.BorderColor = ClientColors.c_MainColor[ (int)m_ColorGroup ];

			UpdateSizes();
			
			string s = "";

			// Item 0 maps to server settings type 1 and item 1 to type 2.
			s = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.common","Общий (из настроек комплекса)");
			cbProxyType.Properties.Items.Add( s );

			s = lanvaria.Objects.Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
			cbProxyType.Properties.Items.Add( s );
		}

		#region Dispose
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
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ProxyPanel = new System.Windows.Forms.Panel();
			this.chUseAuthorization = new galriTra.Controls.lanvariaCheckBox();
			this.txtAddress = new galriTra.Controls.lanvariaTextEdit2();
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.cbProxyType = new galriTra.Controls.lanvariaComboBox2();
			this.lblAddress = new galriTra.Controls.lanvariaLabel();
			this.lblLogin = new galriTra.Controls.lanvariaLabel();
			this.lblPassword = new galriTra.Controls.lanvariaLabel();
			this.lblPort = new galriTra.Controls.lanvariaLabel();
			this.txtLogin = new galriTra.Controls.lanvariaTextEdit2();
			this.txtPassword = new galriTra.Controls.lanvariaTextEdit2();
			this.chUseSSLAuthorization = new galriTra.Controls.lanvariaCheckBox();
			this.lblUseAuthorization = new galriTra.Controls.lanvariaLabel();
			this.lblUseSSLAuthorization = new galriTra.Controls.lanvariaLabel();
			this.cbReceiveType = new galriTra.Controls.lanvariaComboBox2();
			this.lblSrcType = new galriTra.Controls.lanvariaLabel();
			this.spnPort = new galriTra.Controls.lanvariaSpinEdit2();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			this.ProxyPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbReceiveType.Properties)).BeginInit();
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
			this.MainPanel.Controls.Add(this.cbReceiveType);
			this.MainPanel.Controls.Add(this.ProxyPanel);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(522, 224);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(518, 350);
			// 
			// ProxyPanel
			// 
			this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
			this.ProxyPanel.Controls.Add(this.chUseSSLAuthorization);
			this.ProxyPanel.Controls.Add(this.lblUseAuthorization);
			this.ProxyPanel.Controls.Add(this.lblUseSSLAuthorization);
			this.ProxyPanel.Location = new System.Drawing.Point(16, 56);
			this.ProxyPanel.Name = "ProxyPanel";
			this.ProxyPanel.Size = new System.Drawing.Size(490, 192);
			this.ProxyPanel.TabIndex = 3;
			// 
			// chUseAuthorization
			// 
			this.chUseAuthorization.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chUseAuthorization.BlockCheckBoxes = false;
			this.chUseAuthorization.CheckByRow = false;
			this.chUseAuthorization.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chUseAuthorization.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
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
			this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtAddress.AutoSize = false;
			this.txtAddress.BorderColor = System.Drawing.Color.Red;
			this.txtAddress.ColorGroup = galriTra.Controls.EColorGroup.Blue;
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
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblType.ForeColor = System.Drawing.Color.Black;
			this.lblType.Location = new System.Drawing.Point(8, 8);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(136, 15);
			this.lblType.TabIndex = 4;
			this.lblType.Text = "#Тип почтового сервера:";
			// 
			// cbProxyType
			// 
			this.cbProxyType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbProxyType.EditValue = "";
			this.cbProxyType.HighLightColor = System.Drawing.Color.Empty;
			this.cbProxyType.Location = new System.Drawing.Point(176, 5);
			this.cbProxyType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbProxyType.Name = "cbProxyType";
			this.cbProxyType.Properties.AllowFocused = false;
			this.cbProxyType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbProxyType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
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
			this.lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblAddress.ForeColor = System.Drawing.Color.Gray;
			this.lblAddress.Location = new System.Drawing.Point(20, 32);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(156, 15);
			this.lblAddress.TabIndex = 4;
			this.lblAddress.Text = "#Адрес:";
			// 
			// lblLogin
			// 
			this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblLogin.Location = new System.Drawing.Point(20, 128);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(156, 16);
			this.lblLogin.TabIndex = 4;
			this.lblLogin.Text = "#Логин:";
			// 
			// lblPassword
			// 
			this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblPassword.ForeColor = System.Drawing.Color.Gray;
			this.lblPassword.Location = new System.Drawing.Point(20, 152);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(156, 13);
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "#Пароль:";
			// 
			// lblPort
			// 
			this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblPort.ForeColor = System.Drawing.Color.Gray;
			this.lblPort.Location = new System.Drawing.Point(20, 56);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(156, 16);
			this.lblPort.TabIndex = 4;
			this.lblPort.Text = "#Порт:";
			// 
			// txtLogin
			// 
			this.txtLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtLogin.AutoSize = false;
			this.txtLogin.BorderColor = System.Drawing.Color.Red;
			this.txtLogin.ColorGroup = galriTra.Controls.EColorGroup.Blue;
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
			// 
			// txtPassword
			// 
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.AutoSize = false;
			this.txtPassword.BorderColor = System.Drawing.Color.Red;
			this.txtPassword.ColorGroup = galriTra.Controls.EColorGroup.Blue;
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
			// 
			// chUseSSLAuthorization
			// 
			this.chUseSSLAuthorization.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chUseSSLAuthorization.BlockCheckBoxes = false;
			this.chUseSSLAuthorization.CheckByRow = false;
			this.chUseSSLAuthorization.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chUseSSLAuthorization.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chUseSSLAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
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
			// lblUseAuthorization
			// 
			this.lblUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblUseAuthorization.ForeColor = System.Drawing.Color.Gray;
			this.lblUseAuthorization.Location = new System.Drawing.Point(20, 80);
			this.lblUseAuthorization.Name = "lblUseAuthorization";
			this.lblUseAuthorization.Size = new System.Drawing.Size(164, 16);
			this.lblUseAuthorization.TabIndex = 4;
			this.lblUseAuthorization.Text = "#Требуется авторизация:";
			// 
			// lblUseSSLAuthorization
			// 
			this.lblUseSSLAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblUseSSLAuthorization.ForeColor = System.Drawing.Color.Gray;
			this.lblUseSSLAuthorization.Location = new System.Drawing.Point(20, 104);
			this.lblUseSSLAuthorization.Name = "lblUseSSLAuthorization";
			this.lblUseSSLAuthorization.Size = new System.Drawing.Size(172, 16);
			this.lblUseSSLAuthorization.TabIndex = 4;
			this.lblUseSSLAuthorization.Text = "#Требуется SSL авторизация:";
			// 
			// cbReceiveType
			// 
			this.cbReceiveType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cbReceiveType.EditValue = "";
			this.cbReceiveType.HighLightColor = System.Drawing.Color.Empty;
			this.cbReceiveType.Location = new System.Drawing.Point(192, 21);
			this.cbReceiveType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbReceiveType.Name = "cbReceiveType";
			this.cbReceiveType.Properties.AllowFocused = false;
			this.cbReceiveType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbReceiveType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.cbReceiveType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbReceiveType.Properties.Appearance.Options.UseFont = true;
			this.cbReceiveType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbReceiveType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbReceiveType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbReceiveType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbReceiveType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbReceiveType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbReceiveType.Properties.AutoHeight = false;
			this.cbReceiveType.Properties.DropDownRows = 20;
			this.cbReceiveType.Properties.ShowPopupShadow = false;
			this.cbReceiveType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbReceiveType.Size = new System.Drawing.Size(304, 19);
			this.cbReceiveType.TabIndex = 4;
			this.cbReceiveType.UseLeftDots = false;
			this.cbReceiveType.SelectedIndexChanged += new System.EventHandler(this.cbReceiveType_SelectedIndexChanged);
			// 
			// lblSrcType
			// 
			this.lblSrcType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.lblSrcType.ForeColor = System.Drawing.Color.Black;
			this.lblSrcType.Location = new System.Drawing.Point(24, 24);
			this.lblSrcType.Name = "lblSrcType";
			this.lblSrcType.Size = new System.Drawing.Size(168, 16);
			this.lblSrcType.TabIndex = 5;
			this.lblSrcType.Text = "#Получить через:";
			// 
			// spnPort
			// 
			this.spnPort.AutoSize = false;
			this.spnPort.ColorGroup = galriTra.Controls.EColorGroup.Blue;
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
			this.spnPort.Text = "110";
			this.spnPort.UseColorGroup = false;
			this.spnPort.Value = "110";
			// 
			// EmailReceiveSettingsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(518, 382);
			this.Name = "EmailReceiveSettingsForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			this.ProxyPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbReceiveType.Properties)).EndInit();
		}
		#endregion

		/// <summary>
		/// Prefix for Lang.Get keys; each call passes a key and the text to use when no translation
		/// exists.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.email.";
		/// <summary>
		/// Replaces the designer's placeholder label texts with looked-up ones.
		/// </summary>
		private void SetLanguage()
		{
			lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "typereceive", "Тип почтового сервера:");
			lblAddress.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyaddress","Адрес:");
			lblLogin.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxylogin","Логин:");
			lblPassword.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxypassword","Пароль:");
			lblPort.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyport","Порт:");
			lblUseAuthorization.Text = lanvaria.Objects.Lang.Get(m_LangPref + "proxyuseauth","Требуется авторизация:");
			lblUseSSLAuthorization.Text = lanvaria.Objects.Lang.Get(m_LangPref + "usessl","Требуется SSL авторизация:");
			lblSrcType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "srctypereceive","Получить через:");
		}

		/// <summary>
		/// Copies both checkboxes into the object, enables login and password only when
		/// authorization is checked, and ties the panel's visibility to that same box.
		/// </summary>
		private void chUseProxy_CheckedChanged(object sender, System.EventArgs e)
		{
			m_Selected.UseAuthorization = chUseAuthorization.Checked;
			m_Selected.UseSSLAuthorization = chUseSSLAuthorization.Checked;
			txtLogin.Enabled = chUseAuthorization.Checked;
			txtPassword.Enabled = chUseAuthorization.Checked;
			ProxyPanel.Visible = chUseAuthorization.Checked;
		}

		/// <summary>
		/// List index plus one gives the stored type, e.g. index 1 becomes type 2, which shows the
		/// fields.
		/// </summary>
		private void cbProxyType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int nSel = cbProxyType.SelectedIndex + 1;

			m_Selected.ServerSettingsType = (EProxyType)nSel;
			UpdateVisibleProxyFields( (int)m_Selected.ServerSettingsType == 2 );
		}
		
		/// <summary>
		/// Toggles every field in the panel except the proxy type combo and its label, which stay
		/// visible so the user can switch back.
		/// </summary>
		private void UpdateVisibleProxyFields( bool visible )
		{
			lblAddress.Visible =  visible;
			lblPort.Visible =  visible;
			txtAddress.Visible =  visible;
			spnPort.Visible =  visible;
			lblUseAuthorization.Visible =  visible;
			lblUseSSLAuthorization.Visible =  visible;
			chUseAuthorization.Visible =  visible;
			chUseSSLAuthorization.Visible =  visible;
			lblLogin.Visible =  visible;
			lblPassword.Visible =  visible;
			txtLogin.Visible =  visible;
			txtPassword.Visible =  visible;
		}
		
		/// <summary>
		/// Index 2 is the mail-client item, present only when UseMailClient was set; choosing it
		/// hides all server fields.
		/// </summary>
		private void cbReceiveType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int nSel = cbReceiveType.SelectedIndex;
			m_Selected.EmailReceiveType = (EEmailReceiveType)(nSel + 1);
			lblType.Visible =  nSel!=2;
			lblAddress.Visible =  nSel!=2;
			lblPort.Visible =  nSel!=2;
			lblUseAuthorization.Visible =  nSel!=2;
			lblUseSSLAuthorization.Visible =  nSel!=2;
			lblLogin.Visible =  nSel!=2;
			lblPassword.Visible =  nSel!=2;
			cbProxyType.Visible =  nSel!=2;
			txtAddress.Visible =  nSel!=2;
			spnPort.Visible =  nSel!=2;
			chUseAuthorization.Visible =  nSel!=2;
			chUseSSLAuthorization.Visible =  nSel!=2;
			txtLogin.Visible =  nSel!=2;
			txtPassword.Visible =  nSel!=2;
			// Hiding the panel hides its children as well, whatever the per-field flags say.
			ProxyPanel.Visible = ( nSel != 2 );
			// Re-applies the proxy type rule. For indexes 0 and 1 this hides the fields again
			// unless the proxy type is the second item; for index 2 any fields it turns on stay
			// unseen inside the hidden panel.
			UpdateVisibleProxyFields( cbProxyType.SelectedIndex + 1 == 2 );

		}
	}
}
