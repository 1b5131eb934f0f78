/*
 * Edits the connection settings of an XML query in a PropertyForm dialog: the target address, a
 * proxy choice with optional custom address, port and login, and basic HTTP authorization
 * credentials. The XMLConnection setter loads a CXMLConnection into the controls while
 * m_SelfChanging is raised. The getter writes the proxy settings and base-authorization flag from
 * the controls back into that same held object and returns it. The address and the
 * base-authorization login and password are CArgument values, kept current on m_XMLConn by edit
 * and key handlers or picked through the shared ArgumentForm. ArgForm, ScriptH and XMLConnection
 * must be assigned before any argument button is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service;
using galriTra.Controls;
using static galriTra.Controls.CProperties;

namespace galriTra.Management.ScriptRedactors.Common
{
	public class XMLQueryConnectionForm : PropertyForm
	{
		private lanvariaLabel lblAddress;
		private lanvariaButtonEdit2 bteAddress;
		private lanvariaBevel lanvariaBevel1;
		private lanvariaLabel lblUseProxy;
		private lanvariaLabel lblPAddress;
		private lanvariaLabel lblPort;
		private lanvariaLabel lblLogin;
		private lanvariaLabel lblPassword;
		private lanvariaLabel lblUseAuth;
		private lanvariaCheckBox chkAutorize;
		private lanvariaComboBox2 cbxUseProxy;
		private lanvariaTextEdit2 txeProxyAddress;
		private lanvariaTextEdit2 txeProxyPort;
		private lanvariaTextEdit2 txeProxyLogin;
		private lanvariaTextEdit2 txeProxyPassword;
		private System.ComponentModel.Container components = null;

		private EColorGroup m_ColorGroup;
		/// <summary>
		/// The connection being edited; the getter returns this same instance, and the edit, key
		/// and button handlers write into it directly.
		/// </summary>
		private lanvaria.Service.ScriptLogicSpace.CXMLConnection m_XMLConn;
		/// <summary>
		/// Dialog supplied by the caller and reused by all three argument buttons; each button
		/// reconfigures its caption, allowed kinds and current value before showing it.
		/// </summary>
		private galriTra.Controls.ArgumentForm m_ArgForm;
		private galriTra.Controls.lanvariaBevel lanvariaBevel2;
		private galriTra.Controls.lanvariaCheckBox chkBaseAuth;
		private galriTra.Controls.lanvariaButtonEdit2 btBaseAuthLogin;
		private galriTra.Controls.lanvariaButtonEdit2 btBaseAuthPass;
		private galriTra.Controls.lanvariaLabel lblBaseAuthLogin;
		private galriTra.Controls.lanvariaLabel lblBaseAuthPass;
		private galriTra.Controls.lanvariaLabel lblUseBaseAuth;
		private galriTra.Controls.lanvariaLabel lblBaseAuthInfo;
		private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_Script;

		/// <summary>
		/// Raised while the form itself writes into the editors, so the EditValueChanged handlers
		/// return early instead of rewriting the arguments on m_XMLConn.
		/// </summary>
		private bool m_SelfChanging;

		public ArgumentForm ArgForm
		{
			get{return m_ArgForm;}
			set{m_ArgForm = value;}
		}

		/// <summary>
		/// Write-only; the script handle is only passed on to ArgForm so that it can offer
		/// variables when an argument is chosen.
		/// </summary>
		public CScriptHandle ScriptH { set { m_Script = value; } }

		/// <summary>
		/// Prefix joined with a suffix to build every localization key on this form, for example
		/// the prefix plus "address" for the address label.
		/// </summary>
		private readonly string m_LangPref = "cli.modules.admin.scripts.forms.xml.";

		/// <summary>
		/// The colour group's integer value indexes each ClientColors array, so all controls take
		/// matching colours from one row.
		/// </summary>
		public XMLQueryConnectionForm(EColorGroup colorGroup)
		{
			m_ColorGroup = colorGroup;
			int nColorGroup = (int)m_ColorGroup;

			// Must run first, because SetLanguage and the colour assignments below touch controls
			// that only exist after this call.
			InitializeComponent();

			SetLanguage();
			UpdateSizes();

            Tab.BackColor = ClientColors.c_MainColor[nColorGroup];
            BtnOk.BorderColor = ClientColors.c_MainColor[nColorGroup];
			BtnCancel.BorderColor = ClientColors.c_MainColor[nColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[nColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[nColorGroup];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[nColorGroup];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[nColorGroup];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nColorGroup];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[nColorGroup];
			bteAddress.ColorGroup = m_ColorGroup;
			bteAddress.UseColorGroup = true;
			cbxUseProxy.MainColor = ClientColors.c_MainColor[nColorGroup];
			txeProxyAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[nColorGroup];
			txeProxyAddress.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[nColorGroup];
			txeProxyPort.Properties.Appearance.BorderColor = ClientColors.c_MainColor[nColorGroup];
			txeProxyPort.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[nColorGroup];
			chkAutorize.MarkColor = ClientColors.c_MainColor[nColorGroup];
			chkAutorize.RectColor = ClientColors.c_MainColor[nColorGroup];
			chkAutorize.DisabledColor = ClientColors.c_DisabledColor[nColorGroup];
			txeProxyLogin.Properties.Appearance.BorderColor = ClientColors.c_MainColor[nColorGroup];
			txeProxyLogin.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[nColorGroup];
			txeProxyPassword.Properties.Appearance.BorderColor = ClientColors.c_MainColor[nColorGroup];
			txeProxyPassword.Properties.AppearanceDisabled.BackColor = ClientColors.c_DisabledColor[nColorGroup];
			lanvariaBevel1.LineColor = ClientColors.c_MainColor[nColorGroup];
			lanvariaBevel2.LineColor = ClientColors.c_MainColor[nColorGroup];
			chkBaseAuth.MarkColor = ClientColors.c_MainColor[nColorGroup];
			chkBaseAuth.RectColor = ClientColors.c_MainColor[nColorGroup];
			chkBaseAuth.DisabledColor = ClientColors.c_DisabledColor[nColorGroup];
			btBaseAuthLogin.UseColorGroup = true;
			btBaseAuthLogin.ColorGroup = m_ColorGroup;
			btBaseAuthPass.UseColorGroup = true;
			btBaseAuthPass.ColorGroup = m_ColorGroup;

            string langKey = Lang.Get(m_LangPref + "tabconnection", "Подключение");
			Tab.AddTab(langKey);
			// The order in which these items are added fixes the index mapping used by
			// XMLConnection: 0 is no proxy, 1 is the common proxy, 2 is the separate one.
			langKey = Lang.Get(m_LangPref + "proxytype.without", "Без прокси-сервера");
			cbxUseProxy.Properties.Items.Add(langKey);
			langKey = Lang.Get(m_LangPref + "proxytype.common", "Общий (из настроек комплекса)");
			cbxUseProxy.Properties.Items.Add(langKey);
			langKey = Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
			cbxUseProxy.Properties.Items.Add(langKey);
		}

		/// <summary>
		/// Releases the components container, when there is one, only on an explicit dispose, then
		/// lets the base form release the rest.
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

		#region Designer generated code
		//Required method for Designer support - do not modify
		//the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.lblAddress = new galriTra.Controls.lanvariaLabel();
			this.bteAddress = new galriTra.Controls.lanvariaButtonEdit2();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.lblUseProxy = new galriTra.Controls.lanvariaLabel();
			this.cbxUseProxy = new galriTra.Controls.lanvariaComboBox2();
			this.lblPAddress = new galriTra.Controls.lanvariaLabel();
			this.lblPort = new galriTra.Controls.lanvariaLabel();
			this.lblLogin = new galriTra.Controls.lanvariaLabel();
			this.lblPassword = new galriTra.Controls.lanvariaLabel();
			this.lblUseAuth = new galriTra.Controls.lanvariaLabel();
			this.chkAutorize = new galriTra.Controls.lanvariaCheckBox();
			this.txeProxyAddress = new galriTra.Controls.lanvariaTextEdit2();
			this.txeProxyPort = new galriTra.Controls.lanvariaTextEdit2();
			this.txeProxyLogin = new galriTra.Controls.lanvariaTextEdit2();
			this.txeProxyPassword = new galriTra.Controls.lanvariaTextEdit2();
			this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
			this.lblBaseAuthLogin = new galriTra.Controls.lanvariaLabel();
			this.lblBaseAuthPass = new galriTra.Controls.lanvariaLabel();
			this.lblUseBaseAuth = new galriTra.Controls.lanvariaLabel();
			this.chkBaseAuth = new galriTra.Controls.lanvariaCheckBox();
			this.lblBaseAuthInfo = new galriTra.Controls.lanvariaLabel();
			this.btBaseAuthLogin = new galriTra.Controls.lanvariaButtonEdit2();
			this.btBaseAuthPass = new galriTra.Controls.lanvariaButtonEdit2();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bteAddress.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxUseProxy.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyAddress.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyPort.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyLogin.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyPassword.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.btBaseAuthLogin.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.btBaseAuthPass.Properties)).BeginInit();
			this.Tab.Caption = "XML";
			this.Tab.Name = "Tab";
			this.BtnOk.Location = new System.Drawing.Point(280, 353);
			this.BtnOk.Name = "BtnOk";
			this.BtnCancel.Location = new System.Drawing.Point(391, 353);
			this.BtnCancel.Name = "BtnCancel";
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(481, 3);
			this.MainPanel.Controls.Add(this.btBaseAuthLogin);
			this.MainPanel.Controls.Add(this.txeProxyPassword);
			this.MainPanel.Controls.Add(this.txeProxyLogin);
			this.MainPanel.Controls.Add(this.txeProxyPort);
			this.MainPanel.Controls.Add(this.txeProxyAddress);
			this.MainPanel.Controls.Add(this.chkAutorize);
			this.MainPanel.Controls.Add(this.lblUseAuth);
			this.MainPanel.Controls.Add(this.lblPassword);
			this.MainPanel.Controls.Add(this.lblLogin);
			this.MainPanel.Controls.Add(this.lblPort);
			this.MainPanel.Controls.Add(this.lblPAddress);
			this.MainPanel.Controls.Add(this.lblUseProxy);
			this.MainPanel.Controls.Add(this.lblAddress);
			this.MainPanel.Controls.Add(this.lblBaseAuthLogin);
			this.MainPanel.Controls.Add(this.lblBaseAuthInfo);
			this.MainPanel.Controls.Add(this.cbxUseProxy);
			this.MainPanel.Controls.Add(this.lanvariaBevel1);
			this.MainPanel.Controls.Add(this.bteAddress);
			this.MainPanel.Controls.Add(this.lanvariaBevel2);
			this.MainPanel.Controls.Add(this.chkBaseAuth);
			this.MainPanel.Controls.Add(this.btBaseAuthPass);
			this.MainPanel.Controls.Add(this.lblBaseAuthPass);
			this.MainPanel.Controls.Add(this.lblUseBaseAuth);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(522, 288);
			this.FormPanelMain.Name = "FormPanelMain";
			// 
			// lblAddress
			// 
			this.lblAddress.AutoSize = true;
			this.lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblAddress.Location = new System.Drawing.Point(24, 24);
			this.lblAddress.Name = "lblAddress";
			this.lblAddress.Size = new System.Drawing.Size(46, 16);
			this.lblAddress.TabIndex = 0;
			this.lblAddress.Text = "#Адрес:";
			// 
			// bteAddress
			// 
			this.bteAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bteAddress.EditValue = "";
			this.bteAddress.Location = new System.Drawing.Point(176, 21);
			this.bteAddress.Name = "bteAddress";
			this.bteAddress.Properties.AllowFocused = false;
			this.bteAddress.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.bteAddress.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.bteAddress.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.bteAddress.Properties.Appearance.Options.UseBackColor = true;
			this.bteAddress.Properties.Appearance.Options.UseBorderColor = true;
			this.bteAddress.Properties.Appearance.Options.UseFont = true;
			this.bteAddress.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
			this.bteAddress.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.bteAddress.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.bteAddress.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.bteAddress.Properties.AutoHeight = false;
			this.bteAddress.Properties.ButtonClick += new galriTra.Controls.ButtonPressedEventHandler(this.bteAddress_Properties_ButtonClick);
			this.bteAddress.Properties.EditValueChanged += new System.EventHandler(this.bteAddress_Properties_EditValueChanged);
			this.bteAddress.Properties.KeyUp += new System.Windows.Forms.KeyEventHandler(this.bteAddress_Properties_KeyUp);
			this.bteAddress.Size = new System.Drawing.Size(320, 19);
			this.bteAddress.TabIndex = 2;
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.HorizontalLine;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(16, 55);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(488, 3);
			this.lanvariaBevel1.TabIndex = 4;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// lblUseProxy
			// 
			this.lblUseProxy.AutoSize = true;
			this.lblUseProxy.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblUseProxy.Location = new System.Drawing.Point(24, 76);
			this.lblUseProxy.Name = "lblUseProxy";
			this.lblUseProxy.Size = new System.Drawing.Size(127, 16);
			this.lblUseProxy.TabIndex = 5;
			this.lblUseProxy.Text = "#Использовать прокси:";
			// 
			// cbxUseProxy
			// 
			this.cbxUseProxy.EditValue = "";
			this.cbxUseProxy.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(220)))), ((int)(((byte)(183)))));
			this.cbxUseProxy.Location = new System.Drawing.Point(176, 74);
			this.cbxUseProxy.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxUseProxy.Name = "cbxUseProxy";
			this.cbxUseProxy.Properties.AllowFocused = false;
			this.cbxUseProxy.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxUseProxy.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.cbxUseProxy.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxUseProxy.Properties.Appearance.Options.UseFont = true;
			this.cbxUseProxy.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxUseProxy.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxUseProxy.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxUseProxy.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxUseProxy.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxUseProxy.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxUseProxy.Properties.AutoHeight = false;
			this.cbxUseProxy.Properties.DropDownRows = 20;
			this.cbxUseProxy.Properties.ShowPopupShadow = false;
			this.cbxUseProxy.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxUseProxy.Size = new System.Drawing.Size(200, 19);
			this.cbxUseProxy.TabIndex = 6;
			this.cbxUseProxy.UseLeftDots = false;
			this.cbxUseProxy.SelectedIndexChanged += new System.EventHandler(this.cbxUseProxy_SelectedIndexChanged);
			// 
			// lblPAddress
			// 
			this.lblPAddress.AutoSize = true;
			this.lblPAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblPAddress.ForeColor = System.Drawing.Color.Gray;
			this.lblPAddress.Location = new System.Drawing.Point(36, 111);
			this.lblPAddress.Name = "lblPAddress";
			this.lblPAddress.Size = new System.Drawing.Size(133, 16);
			this.lblPAddress.TabIndex = 7;
			this.lblPAddress.Text = "#Адрес прокси-сервера:";
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblPort.ForeColor = System.Drawing.Color.Gray;
			this.lblPort.Location = new System.Drawing.Point(392, 110);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(40, 16);
			this.lblPort.TabIndex = 8;
			this.lblPort.Text = "#Порт:";
			// 
			// lblLogin
			// 
			this.lblLogin.AutoSize = true;
			this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblLogin.Location = new System.Drawing.Point(208, 140);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(45, 16);
			this.lblLogin.TabIndex = 9;
			this.lblLogin.Text = "#Логин:";
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblPassword.ForeColor = System.Drawing.Color.Gray;
			this.lblPassword.Location = new System.Drawing.Point(352, 140);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 16);
			this.lblPassword.TabIndex = 10;
			this.lblPassword.Text = "#Пароль:";
			// 
			// lblUseAuth
			// 
			this.lblUseAuth.AutoSize = true;
			this.lblUseAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblUseAuth.ForeColor = System.Drawing.Color.Gray;
			this.lblUseAuth.Location = new System.Drawing.Point(36, 140);
			this.lblUseAuth.Name = "lblUseAuth";
			this.lblUseAuth.Size = new System.Drawing.Size(139, 16);
			this.lblUseAuth.TabIndex = 11;
			this.lblUseAuth.Text = "#Требуется авторизация:";
			// 
			// chkAutorize
			// 
			this.chkAutorize.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkAutorize.BlockCheckBoxes = false;
			this.chkAutorize.CheckByRow = false;
			this.chkAutorize.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkAutorize.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.chkAutorize.Gray = false;
			this.chkAutorize.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.chkAutorize.GrayText = "";
			this.chkAutorize.LeftMargin = 3;
			this.chkAutorize.Location = new System.Drawing.Point(173, 135);
			this.chkAutorize.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkAutorize.Name = "chkAutorize";
			this.chkAutorize.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.chkAutorize.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkAutorize.RectSize = 16;
			this.chkAutorize.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.chkAutorize.Selected = false;
			this.chkAutorize.ShowUpDown = false;
			this.chkAutorize.Size = new System.Drawing.Size(24, 24);
			this.chkAutorize.TabIndex = 12;
			this.chkAutorize.TopMargin = 3;
			this.chkAutorize.WordWrap = false;
			this.chkAutorize.XSize = 14;
			this.chkAutorize.CheckedChanged += new System.EventHandler(this.chkAutorize_CheckedChanged);
			// 
			// txeProxyAddress
			// 
			this.txeProxyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeProxyAddress.ColorGroup = galriTra.Controls.EColorGroup.BlueGroup;
			this.txeProxyAddress.EditValue = "";
			this.txeProxyAddress.Location = new System.Drawing.Point(176, 108);
			this.txeProxyAddress.MainColor = System.Drawing.Color.Empty;
			this.txeProxyAddress.Name = "txeProxyAddress";
			this.txeProxyAddress.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeProxyAddress.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeProxyAddress.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txeProxyAddress.Properties.Appearance.Options.UseBackColor = true;
			this.txeProxyAddress.Properties.Appearance.Options.UseBorderColor = true;
			this.txeProxyAddress.Properties.Appearance.Options.UseFont = true;
			this.txeProxyAddress.Properties.AutoHeight = false;
			this.txeProxyAddress.Size = new System.Drawing.Size(200, 19);
			this.txeProxyAddress.TabIndex = 13;
			this.txeProxyAddress.UseColorGroup = false;
			// 
			// txeProxyPort
			// 
			this.txeProxyPort.ColorGroup = galriTra.Controls.EColorGroup.BlueGroup;
			this.txeProxyPort.EditValue = "8080";
			this.txeProxyPort.Location = new System.Drawing.Point(432, 108);
			this.txeProxyPort.MainColor = System.Drawing.Color.Empty;
			this.txeProxyPort.Name = "txeProxyPort";
			this.txeProxyPort.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeProxyPort.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeProxyPort.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txeProxyPort.Properties.Appearance.Options.UseBackColor = true;
			this.txeProxyPort.Properties.Appearance.Options.UseBorderColor = true;
			this.txeProxyPort.Properties.Appearance.Options.UseFont = true;
			this.txeProxyPort.Properties.AutoHeight = false;
			this.txeProxyPort.Size = new System.Drawing.Size(64, 19);
			this.txeProxyPort.TabIndex = 14;
			this.txeProxyPort.UseColorGroup = false;
			// 
			// txeProxyLogin
			// 
			this.txeProxyLogin.ColorGroup = galriTra.Controls.EColorGroup.BlueGroup;
			this.txeProxyLogin.EditValue = "";
			this.txeProxyLogin.Location = new System.Drawing.Point(248, 137);
			this.txeProxyLogin.MainColor = System.Drawing.Color.Empty;
			this.txeProxyLogin.Name = "txeProxyLogin";
			this.txeProxyLogin.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeProxyLogin.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeProxyLogin.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txeProxyLogin.Properties.Appearance.Options.UseBackColor = true;
			this.txeProxyLogin.Properties.Appearance.Options.UseBorderColor = true;
			this.txeProxyLogin.Properties.Appearance.Options.UseFont = true;
			this.txeProxyLogin.Properties.AutoHeight = false;
			this.txeProxyLogin.Size = new System.Drawing.Size(96, 19);
			this.txeProxyLogin.TabIndex = 15;
			this.txeProxyLogin.UseColorGroup = false;
			// 
			// txeProxyPassword
			// 
			this.txeProxyPassword.ColorGroup = galriTra.Controls.EColorGroup.BlueGroup;
			this.txeProxyPassword.EditValue = "";
			this.txeProxyPassword.Location = new System.Drawing.Point(400, 137);
			this.txeProxyPassword.MainColor = System.Drawing.Color.Empty;
			this.txeProxyPassword.Name = "txeProxyPassword";
			this.txeProxyPassword.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeProxyPassword.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeProxyPassword.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.txeProxyPassword.Properties.Appearance.Options.UseBackColor = true;
			this.txeProxyPassword.Properties.Appearance.Options.UseBorderColor = true;
			this.txeProxyPassword.Properties.Appearance.Options.UseFont = true;
			this.txeProxyPassword.Properties.AutoHeight = false;
			this.txeProxyPassword.Size = new System.Drawing.Size(96, 19);
			this.txeProxyPassword.TabIndex = 16;
			this.txeProxyPassword.UseColorGroup = false;
			// 
			// lanvariaBevel2
			// 
			this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.HorizontalLine;
			this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
			this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel2.LineMargin = 0;
			this.lanvariaBevel2.Location = new System.Drawing.Point(16, 176);
			this.lanvariaBevel2.Name = "lanvariaBevel2";
			this.lanvariaBevel2.Size = new System.Drawing.Size(488, 3);
			this.lanvariaBevel2.TabIndex = 4;
			this.lanvariaBevel2.Text = "lanvariaBevel1";
			// 
			// lblBaseAuthLogin
			// 
			this.lblBaseAuthLogin.AutoSize = true;
			this.lblBaseAuthLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblBaseAuthLogin.ForeColor = System.Drawing.Color.Gray;
			this.lblBaseAuthLogin.Location = new System.Drawing.Point(208, 224);
			this.lblBaseAuthLogin.Name = "lblBaseAuthLogin";
			this.lblBaseAuthLogin.Size = new System.Drawing.Size(45, 16);
			this.lblBaseAuthLogin.TabIndex = 9;
			this.lblBaseAuthLogin.Text = "#Логин:";
			// 
			// lblBaseAuthPass
			// 
			this.lblBaseAuthPass.AutoSize = true;
			this.lblBaseAuthPass.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblBaseAuthPass.ForeColor = System.Drawing.Color.Gray;
			this.lblBaseAuthPass.Location = new System.Drawing.Point(352, 224);
			this.lblBaseAuthPass.Name = "lblBaseAuthPass";
			this.lblBaseAuthPass.Size = new System.Drawing.Size(53, 16);
			this.lblBaseAuthPass.TabIndex = 10;
			this.lblBaseAuthPass.Text = "#Пароль:";
			// 
			// lblUseBaseAuth
			// 
			this.lblUseBaseAuth.AutoSize = true;
			this.lblUseBaseAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblUseBaseAuth.ForeColor = System.Drawing.Color.Gray;
			this.lblUseBaseAuth.Location = new System.Drawing.Point(36, 224);
			this.lblUseBaseAuth.Name = "lblUseBaseAuth";
			this.lblUseBaseAuth.Size = new System.Drawing.Size(139, 16);
			this.lblUseBaseAuth.TabIndex = 11;
			this.lblUseBaseAuth.Text = "#Требуется авторизация:";
			// 
			// chkBaseAuth
			// 
			this.chkBaseAuth.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkBaseAuth.BlockCheckBoxes = false;
			this.chkBaseAuth.CheckByRow = false;
			this.chkBaseAuth.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.chkBaseAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.chkBaseAuth.Gray = false;
			this.chkBaseAuth.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
			this.chkBaseAuth.GrayText = "";
			this.chkBaseAuth.LeftMargin = 3;
			this.chkBaseAuth.Location = new System.Drawing.Point(173, 219);
			this.chkBaseAuth.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkBaseAuth.Name = "chkBaseAuth";
			this.chkBaseAuth.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
			this.chkBaseAuth.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.chkBaseAuth.RectSize = 16;
			this.chkBaseAuth.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
			this.chkBaseAuth.Selected = false;
			this.chkBaseAuth.ShowUpDown = false;
			this.chkBaseAuth.Size = new System.Drawing.Size(24, 24);
			this.chkBaseAuth.TabIndex = 12;
			this.chkBaseAuth.TopMargin = 3;
			this.chkBaseAuth.WordWrap = false;
			this.chkBaseAuth.XSize = 14;
			this.chkBaseAuth.CheckedChanged += new System.EventHandler(this.chkBaseAuth_CheckedChanged);
			// 
			// lblBaseAuthInfo
			// 
			this.lblBaseAuthInfo.AutoSize = true;
			this.lblBaseAuthInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.lblBaseAuthInfo.Location = new System.Drawing.Point(24, 192);
			this.lblBaseAuthInfo.Name = "lblBaseAuthInfo";
			this.lblBaseAuthInfo.Size = new System.Drawing.Size(161, 16);
			this.lblBaseAuthInfo.TabIndex = 5;
			this.lblBaseAuthInfo.Text = "#Базовая HTTP авторизация:";
			// 
			// btBaseAuthLogin
			// 
			this.btBaseAuthLogin.EditValue = "";
			this.btBaseAuthLogin.Location = new System.Drawing.Point(248, 221);
			this.btBaseAuthLogin.Name = "btBaseAuthLogin";
			this.btBaseAuthLogin.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.btBaseAuthLogin.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.btBaseAuthLogin.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.btBaseAuthLogin.Properties.Appearance.Options.UseBackColor = true;
			this.btBaseAuthLogin.Properties.Appearance.Options.UseBorderColor = true;
			this.btBaseAuthLogin.Properties.Appearance.Options.UseFont = true;
			this.btBaseAuthLogin.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
			this.btBaseAuthLogin.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.btBaseAuthLogin.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.btBaseAuthLogin.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.btBaseAuthLogin.Properties.ButtonClick += new galriTra.Controls.ButtonPressedEventHandler(this.btBaseAuthLogin_Properties_ButtonClick);
			this.btBaseAuthLogin.Properties.EditValueChanged += new System.EventHandler(this.btBaseAuthLogin_Properties_EditValueChanged);
			this.btBaseAuthLogin.Properties.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btBaseAuthLogin_Properties_KeyUp);
			this.btBaseAuthLogin.Size = new System.Drawing.Size(96, 19);
			this.btBaseAuthLogin.TabIndex = 17;
			// 
			// btBaseAuthPass
			// 
			this.btBaseAuthPass.EditValue = "";
			this.btBaseAuthPass.Location = new System.Drawing.Point(400, 221);
			this.btBaseAuthPass.Name = "btBaseAuthPass";
			this.btBaseAuthPass.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.btBaseAuthPass.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.btBaseAuthPass.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
			this.btBaseAuthPass.Properties.Appearance.Options.UseBackColor = true;
			this.btBaseAuthPass.Properties.Appearance.Options.UseBorderColor = true;
			this.btBaseAuthPass.Properties.Appearance.Options.UseFont = true;
			this.btBaseAuthPass.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
			this.btBaseAuthPass.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.btBaseAuthPass.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.btBaseAuthPass.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.btBaseAuthPass.Properties.ButtonClick += new galriTra.Controls.ButtonPressedEventHandler(this.btBaseAuthPass_Properties_ButtonClick);
			this.btBaseAuthPass.Properties.EditValueChanged += new System.EventHandler(this.btBaseAuthPass_Properties_EditValueChanged);
			this.btBaseAuthPass.Properties.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btBaseAuthPass_Properties_KeyUp);
			this.btBaseAuthPass.Size = new System.Drawing.Size(96, 19);
			this.btBaseAuthPass.TabIndex = 17;
			// 
			// XMLQueryConnectionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(518, 398);
			this.Name = "XMLQueryConnectionForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bteAddress.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxUseProxy.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyAddress.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyPort.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyLogin.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeProxyPassword.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btBaseAuthLogin.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.btBaseAuthPass.Properties)).EndInit();

		}
		#endregion

		/// <summary>
		/// Overwrites the placeholder texts set at design time with localized strings looked up
		/// under m_LangPref.
		/// </summary>
		private void SetLanguage()
		{
			Tab.Caption = Lang.Get(m_LangPref + "headerconnection", "XML");
			lblAddress.Text = Lang.Get(m_LangPref + "address", "Адрес:");
			lblUseProxy.Text = Lang.Get(m_LangPref + "useproxy", "Использовать прокси:");
			lblPAddress.Text = Lang.Get(m_LangPref + "proxyaddress", "Адрес прокси-сервера:");
			lblPort.Text = Lang.Get(m_LangPref + "proxyport", "Порт:");
			lblLogin.Text = Lang.Get(m_LangPref + "proxylogin", "Логин:");
			lblPassword.Text = Lang.Get(m_LangPref + "proxypassword", "Пароль:");
			lblUseAuth.Text = Lang.Get(m_LangPref + "proxyauth", "Требуется авторизация:");
			lblBaseAuthLogin.Text = Lang.Get(m_LangPref + "baseauthlogin", "Логин:");
			lblBaseAuthPass.Text = Lang.Get(m_LangPref + "baseauthpass", "Пароль:");
			lblUseBaseAuth.Text = Lang.Get(m_LangPref + "usebaseauth", "Требуется авторизация:");
			lblBaseAuthInfo.Text = Lang.Get(m_LangPref + "baseauth", "Базовая HTTP авторизация:");
		}

		/// <summary>
		/// Returns the held connection after refreshing its proxy fields and base-authorization
		/// flag from the controls; the address and credential arguments are not read here, because
		/// the handlers keep them current.
		/// </summary>
		public CXMLConnection XMLConnection
		{
			get
			{
				if(m_XMLConn == null)
				{
					m_XMLConn = new CXMLConnection();
				}
				// An index outside 0 to 2, such as -1 with nothing selected, leaves ProxyType as
				// it already was on the object.
				if(cbxUseProxy.SelectedIndex == 0)
				{
					m_XMLConn.ProxyType = EProxyType.None;
				}
				else if(cbxUseProxy.SelectedIndex == 1)
				{
					m_XMLConn.ProxyType = EProxyType.Common;
				}
				else if(cbxUseProxy.SelectedIndex == 2)
				{
					m_XMLConn.ProxyType = EProxyType.Custom;
				}
				// Proxy details are reset first, so that only the Custom type carries an address,
				// port or login; a connection switched from Custom to None keeps none of its old
				// values.
				m_XMLConn.ProxyAddress = "";
				m_XMLConn.ProxyPort = 0;
				m_XMLConn.Authorization = false;
				m_XMLConn.ProxyLogin = "";
				m_XMLConn.ProxyPassword = "";
				if(m_XMLConn.ProxyType == EProxyType.Custom)
				{
					m_XMLConn.ProxyAddress = txeProxyAddress.Text;
					m_XMLConn.ProxyPort = 0;
					// A blank port stays 0, and text that int.Parse rejects, such as "abc", is
					// swallowed and also leaves 0; "8080" gives 8080.
					if(!txeProxyPort.Text.ToLower().Equals(string.Empty))
					{
						try
						{
							m_XMLConn.ProxyPort = int.Parse(txeProxyPort.Text);
						}
						catch{}
					}
					m_XMLConn.Authorization = chkAutorize.Checked;
					// Without authorization, the login and password keep the empty values assigned
					// above, even if the text boxes still hold text.
					if(m_XMLConn.Authorization)
					{
						m_XMLConn.ProxyLogin = txeProxyLogin.Text;
						m_XMLConn.ProxyPassword = txeProxyPassword.Text;
					}

				}
				m_XMLConn.UseBaseAuthority = chkBaseAuth.Checked;
				return m_XMLConn;
			}
			// Null becomes a fresh CXMLConnection; otherwise the form holds the object returned by
			// GetAnotherExample rather than the passed reference.
			set
			{
				if(value == null)
				{
					m_XMLConn = new CXMLConnection();
				}
				else
				{
					m_XMLConn = value.GetAnotherExample() as CXMLConnection;
				}
				m_SelfChanging = true;
				// Clearing the selection first guarantees that the assignment below is a change,
				// so SelectedIndexChanged runs and sets which proxy fields are enabled, even when
				// the index is the same as before.
				cbxUseProxy.SelectedIndex = -1;
				if(m_XMLConn.Address != null)
				{
					bteAddress.Text = m_XMLConn.Address.ToString();
				}
				else
				{
					bteAddress.Text = "";
				}
				if(m_XMLConn.ProxyType == EProxyType.None)
				{
					cbxUseProxy.SelectedIndex = 0;
				}
				else if(m_XMLConn.ProxyType == EProxyType.Common)
				{
					cbxUseProxy.SelectedIndex = 1;
				}
				else if(m_XMLConn.ProxyType == EProxyType.Custom)
				{
					cbxUseProxy.SelectedIndex = 2;
				}
				// The proxy fields are reset, then filled only for Custom. The combo index is set
				// before chkAutorize, so the checkbox handler sees it enabled and can enable the
				// login and password fields.
				txeProxyAddress.Text = "";
				txeProxyPort.EditValue = 0;
				chkAutorize.Checked = false;
				txeProxyLogin.Text = "";
				txeProxyPassword.Text = "";
				if(m_XMLConn.ProxyType == EProxyType.Custom)
				{
					txeProxyAddress.Text = m_XMLConn.ProxyAddress;
					txeProxyPort.EditValue = m_XMLConn.ProxyPort;
					chkAutorize.Checked = m_XMLConn.Authorization;
					if(m_XMLConn.Authorization)
					{
						txeProxyLogin.Text = m_XMLConn.ProxyLogin;
						txeProxyPassword.Text = m_XMLConn.ProxyPassword;
					}
				}

				chkBaseAuth.Checked = m_XMLConn.UseBaseAuthority;
				btBaseAuthLogin.Text = m_XMLConn.BaseAuthLogin == null ? "" : m_XMLConn.BaseAuthLogin.ToString();
				btBaseAuthPass.Text = m_XMLConn.BaseAuthPass == null ? "" : m_XMLConn.BaseAuthPass.ToString();
				// Runs while m_SelfChanging is still true, so refilling the credential editors
				// does not write back into the arguments.
				this.UpdateBaseAuthEnable(m_XMLConn.UseBaseAuthority);

				m_SelfChanging = false;
			}
		}

		/// <summary>
		/// Disables every proxy input, then re-enables the address, port and authorization checkbox
		/// only for index 2. The login and password fields are left to chkAutorize_CheckedChanged.
		/// </summary>
		private void cbxUseProxy_SelectedIndexChanged(object sender, EventArgs e)
		{
			txeProxyAddress.Enabled = false;
			txeProxyPort.Enabled = false;
			chkAutorize.Enabled = false;
			txeProxyLogin.Enabled = false;
			txeProxyPassword.Enabled = false;
			ClientStatic.MergeSettings();
			int selItem = cbxUseProxy.SelectedIndex;
			switch(selItem)
			{
				case 0:
					break;
				case 1:
					break;
				case 2:
					txeProxyAddress.Enabled = true;
					txeProxyPort.Enabled = true;
					chkAutorize.Enabled = true;
					break;
			}
		}

		private void chkAutorize_CheckedChanged(object sender, EventArgs e)
		{
			// The fields follow the checkbox only while it is enabled, that is, only while the
			// Custom proxy type is selected.
			if(chkAutorize.Enabled)
			{
				txeProxyLogin.Enabled = chkAutorize.Checked;
				txeProxyPassword.Enabled = chkAutorize.Checked;
			}
		}

		/// <summary>
		/// Opens ArgForm limited to constant or variable string arguments, seeded with the current
		/// address. The result is stored only when the user confirms a selection. The editor text
		/// is written under m_SelfChanging, so the new argument is not overwritten as a constant.
		/// </summary>
		private void bteAddress_Properties_ButtonClick(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			m_ArgForm.Caption = Lang.Get(this.m_LangPref + "addressargument", "Адрес web-сервиса");
			m_ArgForm.allowarg = EArgumentType.Const | EArgumentType.Var;
			m_ArgForm.allowvar = EVarType.String;
			m_ArgForm.ScriptH = m_Script;
			m_ArgForm.SelectedArgument = m_XMLConn.Address;
			m_ArgForm.PrepareShowing();
			m_ArgForm.ShowDialog(this);
			if(m_ArgForm.IsSelected)
			{
				try
				{
					m_XMLConn.Address = m_ArgForm.SelectedArgument;
					m_SelfChanging = true;
					bteAddress.Text = m_XMLConn.Address.ToString();
					m_SelfChanging = false;
				}
				catch (Exception exc)
				{
					ClientStatic.Log("XMLConnection_ButtonEdit_Pressed", exc);
				}
			}
		}
		/// <summary>
		/// Creates the connection and argument on demand, then stores the typed text as a constant
		/// string, replacing any variable chosen earlier.
		/// </summary>
		private void bteAddress_Properties_KeyUp(object sender, KeyEventArgs e)
		{
			if(m_XMLConn == null)
			{
				m_XMLConn = new CXMLConnection();
			}
			if(m_XMLConn.Address == null)
			{
				m_XMLConn.Address = new CArgument();
			}
			CArgument arg = m_XMLConn.Address;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = bteAddress.EditValue;
		}
		private void bteAddress_Properties_EditValueChanged(object sender, EventArgs e)
		{
			// Does the same as the KeyUp handler, but only for changes made by the user, not for
			// text written by the form itself.
			if(this.m_SelfChanging) return;
			if(m_XMLConn == null)
			{
				m_XMLConn = new CXMLConnection();
			}
			if(m_XMLConn.Address == null)
			{
				m_XMLConn.Address = new CArgument();
			}
			CArgument arg = m_XMLConn.Address;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = bteAddress.EditValue;
		}
		private void chkBaseAuth_CheckedChanged(object sender, EventArgs e)
		{
			bool ch = this.chkBaseAuth.Checked;
			this.UpdateBaseAuthEnable(ch);
		}
		/// <summary>
		/// Enables or disables both credential editors. On enable, it reloads their text from the
		/// held arguments, showing an empty string for a null argument.
		/// </summary>
		private void UpdateBaseAuthEnable(bool newvalue)
		{
			this.btBaseAuthLogin.Enabled = newvalue;
			this.btBaseAuthPass.Enabled = newvalue;
			if(newvalue)
			{
				btBaseAuthLogin.Text = this.m_XMLConn.BaseAuthLogin != null ? this.m_XMLConn.BaseAuthLogin.ToString() : "";
				btBaseAuthPass.Text = this.m_XMLConn.BaseAuthPass != null ? this.m_XMLConn.BaseAuthPass.ToString() : "";
			}
		}
		/// <summary>
		/// Same flow as the address button, applied to the base-authorization login argument.
		/// </summary>
		private void btBaseAuthLogin_Properties_ButtonClick(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			m_ArgForm.Caption = Lang.Get(this.m_LangPref + "loginargument", "Логин базовой авторизации");
			m_ArgForm.allowarg = EArgumentType.Const | EArgumentType.Var;
			m_ArgForm.allowvar = EVarType.String;
			m_ArgForm.ScriptH = m_Script;
			m_ArgForm.SelectedArgument = this.m_XMLConn.BaseAuthLogin;
			m_ArgForm.PrepareShowing();
			m_ArgForm.ShowDialog(this);
			if(m_ArgForm.IsSelected)
			{
				try
				{
					this.m_XMLConn.BaseAuthLogin = m_ArgForm.SelectedArgument;
					this.m_SelfChanging = true;
					this.btBaseAuthLogin.Text = this.m_XMLConn.BaseAuthLogin.ToString();
					this.m_SelfChanging = false;
				}
				catch (Exception exc)
				{
					ClientStatic.Log("XMLConnection_ButtonEdit_Pressed", exc);
				}
			}
		}
		/// <summary>
		/// Same flow as the address button, applied to the base-authorization password argument.
		/// </summary>
		private void btBaseAuthPass_Properties_ButtonClick(object sender, galriTra.Controls.ButtonPressedEventArgs e)
		{
			this.m_ArgForm.Caption = Lang.Get(this.m_LangPref + "passwordargument", "Пароль базовой авторизации");
			this.m_ArgForm.allowarg = EArgumentType.Const | EArgumentType.Var;
			this.m_ArgForm.allowvar = EVarType.String;
			this.m_ArgForm.ScriptH = m_Script;
			this.m_ArgForm.SelectedArgument = this.m_XMLConn.BaseAuthPass;
			this.m_ArgForm.PrepareShowing();
			this.m_ArgForm.ShowDialog(this);
			if(this.m_ArgForm.IsSelected)
			{
				try
				{
					this.m_XMLConn.BaseAuthPass = this.m_ArgForm.SelectedArgument;
					this.m_SelfChanging = true;
					this.btBaseAuthPass.Text = this.m_XMLConn.BaseAuthPass.ToString();
					this.m_SelfChanging = false;
				}
				catch (Exception exc)
				{
					ClientStatic.Log("XMLConnection_ButtonEdit_Pressed", exc);
				}
			}
		}
		/// <summary>
		/// Makes the typed login a constant string argument, creating the connection or argument
		/// first if either is null.
		/// </summary>
		private void btBaseAuthLogin_Properties_KeyUp(object sender, KeyEventArgs e)
		{
			if(this.m_XMLConn == null)
			{
				this.m_XMLConn = new CXMLConnection();
			}
			if(this.m_XMLConn.BaseAuthLogin == null)
			{
				this.m_XMLConn.BaseAuthLogin = new CArgument();
			}
			CArgument arg = this.m_XMLConn.BaseAuthLogin;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = this.btBaseAuthLogin.EditValue;
		}
		/// <summary>
		/// Makes the typed password a constant string argument, creating the connection or argument
		/// first if either is null.
		/// </summary>
		private void btBaseAuthPass_Properties_KeyUp(object sender, KeyEventArgs e)
		{
			if(this.m_XMLConn == null)
			{
				this.m_XMLConn = new CXMLConnection();
			}
			if(this.m_XMLConn.BaseAuthPass == null)
			{
				this.m_XMLConn.BaseAuthPass = new CArgument();
			}
			CArgument arg = this.m_XMLConn.BaseAuthPass;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = this.btBaseAuthPass.EditValue;
		}
		/// <summary>
		/// Skipped while the form fills the editor itself; otherwise it stores the edit as a
		/// constant string login.
		/// </summary>
		private void btBaseAuthLogin_Properties_EditValueChanged(object sender, EventArgs e)
		{
			if(this.m_SelfChanging) return;
			if(this.m_XMLConn == null)
			{
				this.m_XMLConn = new CXMLConnection();
			}
			if(this.m_XMLConn.BaseAuthLogin == null)
			{
				this.m_XMLConn.BaseAuthLogin = new CArgument();
			}
			CArgument arg = this.m_XMLConn.BaseAuthLogin;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = this.btBaseAuthLogin.EditValue;
		}
		/// <summary>
		/// Skipped while the form fills the editor itself; otherwise it stores the edit as a
		/// constant string password.
		/// </summary>
		private void btBaseAuthPass_Properties_EditValueChanged(object sender, EventArgs e)
		{
			if(this.m_SelfChanging) return;
			if(this.m_XMLConn == null)
			{
				this.m_XMLConn = new CXMLConnection();
			}
			if(this.m_XMLConn.BaseAuthPass == null)
			{
				this.m_XMLConn.BaseAuthPass = new CArgument();
			}
			CArgument arg = this.m_XMLConn.BaseAuthPass;
			arg.ArgType = EArgumentType.Const; arg.VarType = EVarType.String;
			arg.Value = this.btBaseAuthPass.EditValue;
		}
		/// <summary>
		/// These three overrides only forward to the base, so mouse and click handling stays that
		/// of PropertyForm.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
		}
		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
		}
	}
}
