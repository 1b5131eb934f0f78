/*
 * Shows a dialog that edits a CProxySettings object through a proxy type selector and a details
 * panel with protocol, address, port and optional login and password. A caller assigns Selected.
 * The setter replaces null with a new CProxySettings and copies its fields into the controls
 * through UpdateView. Reading Selected copies the controls back into that same object and returns
 * it. The details panel is visible only while the type selector holds the
 * SpecialConnectionSettings index. Combo box indexes are cast directly to EProxyType and
 * EIMProxyProtocol values, so the item order added in the colour-group constructor must follow the
 * enum order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Service.ScriptLogicSpace;


using lanvaria.Objects;
using CProperties = galriTra.Controls.CProperties;


namespace galriTra.Management.ScriptRedactors.Common
{
    public class ProxySettingsForm : galriTra.Controls.PropertyForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private galriTra.Controls.lanvariaComboBox2 cbProxyType;
        private Panel ProxyPanel;
        private galriTra.Controls.lanvariaLabel lblProxyType;
        private galriTra.Controls.lanvariaCheckBox chUseAuthorization;
        private galriTra.Controls.lanvariaTextEdit2 txtAddress;
        private galriTra.Controls.lanvariaLabel lblAddress;
        private galriTra.Controls.lanvariaLabel lblLogin;
        private galriTra.Controls.lanvariaLabel lblPassword;
        private galriTra.Controls.lanvariaLabel lblPort;
        private galriTra.Controls.lanvariaTextEdit2 txtLogin;
        private galriTra.Controls.lanvariaTextEdit2 txtPassword;
        private galriTra.Controls.lanvariaLabel lblUseAuthorization;
        private Panel ProxyDetPanel;
        private galriTra.Controls.lanvariaLabel lblProxyProto;
        private galriTra.Controls.lanvariaComboBox2 cbProxyProto;
        /// <summary>
        /// The object the caller assigned; the Selected getter, UpdateView and the checkbox handler
        /// all read or write it in place.
        /// </summary>
        private CProxySettings m_Selected;
        private bool m_bUseSendTypeMailClient;
        public CProxySettings Selected {
            get {
                // Index 0 is the "without proxy" item, 1 is "common" and 2 is "special", in the
                // order the constructor adds them.
                m_Selected.ServerSettingsType = (EProxyType)cbProxyType.SelectedIndex;
                m_Selected.ProxyServer = txtAddress.Text;
                // The port is kept as a string, so a spinner value of 8080 is stored as "8080".
                m_Selected.ProxyPort = System.Convert.ToString(this.spnPort.Value);
                m_Selected.UseAuthorization = chUseAuthorization.Checked;
                m_Selected.ProxyLogin = txtLogin.Text;
                m_Selected.ProxyPassword = txtPassword.Text;
                m_Selected.ProxyProtocol = (EIMProxyProtocol)cbProxyProto.SelectedIndex;
                return m_Selected;
            }
            set {
                m_Selected = value;
                // A null assignment yields a fresh CProxySettings, so UpdateView and later reads
                // have an object to work on.
                if (m_Selected == null)
                    m_Selected = new CProxySettings();
                UpdateView();
            }
        }
        /// <summary>
        /// Prefix for every localisation key in this form; for example, the key proxyport becomes
        /// cli.modules.admin.scripts.forms.proxy.proxyport.
        /// </summary>
        private String m_LangPref = "cli.modules.admin.scripts.forms.proxy.";

        private galriTra.Controls.lanvariaSpinEdit2 spnPort;
        protected galriTra.Controls.EColorGroup m_ColorGroup;

        public bool UseSendTypeMailClient {
            set {
                m_bUseSendTypeMailClient = value;
            }
        }
        public ProxySettingsForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor localises the labels, limits the port, applies the colour group
        /// and fills both combo boxes. The combo items must exist before Selected is set, because
        /// UpdateView selects by index.
        /// </summary>
        public ProxySettingsForm(galriTra.Controls.EColorGroup cg)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            SetLanguage();
            spnPort.MinValue = 0;
            // 0xFFFF is 65535, the largest TCP/UDP port number; the designer leaves both limits
            // null.
            spnPort.MaxValue = 0xFFFF;

            Tab.Caption = Lang.Get(m_LangPref + "headerconnect", "Настройки подключения");

            m_ColorGroup = cg;
            this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            this.BtnOk.UseColorGroup = true;
            this.BtnOk.ColorGroup = m_ColorGroup;
            this.BtnCancel.UseColorGroup = true;
            this.BtnCancel.ColorGroup = m_ColorGroup;
            this.cbProxyType.UseColorGroup = true;
            this.cbProxyType.ColorGroup = m_ColorGroup;
            this.cbProxyProto.UseColorGroup = true;
            this.cbProxyProto.ColorGroup = m_ColorGroup;
            this.txtAddress.UseColorGroup = true;
            this.txtAddress.ColorGroup = m_ColorGroup;
            this.spnPort.UseColorGroup = true;
            this.spnPort.ColorGroup = m_ColorGroup;
            this.chUseAuthorization.ColorGroup = m_ColorGroup;
            this.txtLogin.UseColorGroup = true;
            this.txtLogin.ColorGroup = m_ColorGroup;
            this.txtPassword.UseColorGroup = true;
            this.txtPassword.ColorGroup = m_ColorGroup;
            UpdateSizes();

            String s = "";

            // The order of these three items defines the index-to-EProxyType mapping, and index 2
            // is what the panel-visibility checks compare with SpecialConnectionSettings.
            s = Lang.Get(m_LangPref + "proxytype.without", "Без прокси-сервера");
            this.cbProxyType.Properties.Items.Add(s);
            s = Lang.Get(m_LangPref + "proxytype.common", "Общий (из настроек комплекса)");
            this.cbProxyType.Properties.Items.Add(s);
            s = Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
            this.cbProxyType.Properties.Items.Add(s);

            // HTTPS becomes index 0 and SOCKS5 index 1, and each is matched to EIMProxyProtocol by
            // a plain cast.
            s = Lang.Get(m_LangPref + "proxyproto.https", "HTTPS");
            this.cbProxyProto.Properties.Items.Add(s);
            s = Lang.Get(m_LangPref + "proxyproto.socks5", "SOCKS5");
            this.cbProxyProto.Properties.Items.Add(s);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Owned components are released only when disposing is true, that is, on explicit
            // disposal rather than from a finalizer.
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
            this.ProxyPanel = new System.Windows.Forms.Panel();
            this.ProxyDetPanel = new System.Windows.Forms.Panel();
            this.cbProxyProto = new galriTra.Controls.lanvariaComboBox2();
            this.chUseAuthorization = new galriTra.Controls.lanvariaCheckBox();
            this.txtAddress = new galriTra.Controls.lanvariaTextEdit2();
            this.txtLogin = new galriTra.Controls.lanvariaTextEdit2();
            this.txtPassword = new galriTra.Controls.lanvariaTextEdit2();
            this.lblUseAuthorization = new galriTra.Controls.lanvariaLabel();
            this.lblLogin = new galriTra.Controls.lanvariaLabel();
            this.lblPort = new galriTra.Controls.lanvariaLabel();
            this.lblAddress = new galriTra.Controls.lanvariaLabel();
            this.lblPassword = new galriTra.Controls.lanvariaLabel();
            this.lblProxyProto = new galriTra.Controls.lanvariaLabel();
            this.cbProxyType = new galriTra.Controls.lanvariaComboBox2();
            this.lblProxyType = new galriTra.Controls.lanvariaLabel();
            this.spnPort = new galriTra.Controls.lanvariaSpinEdit2();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            this.ProxyPanel.SuspendLayout();
            this.ProxyDetPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyProto.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).BeginInit();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(502, 48);
            // 
            // BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(191, 272);
            this.BtnOk.Name = "BtnOk";
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(303, 272);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(20, 264);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(393, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.ProxyPanel);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(502, 206);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(502, 318);
            // 
            // ProxyPanel
            // 
            this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProxyPanel.Controls.Add(this.ProxyDetPanel);
            this.ProxyPanel.Controls.Add(this.cbProxyType);
            this.ProxyPanel.Controls.Add(this.lblProxyType);
            this.ProxyPanel.Location = new System.Drawing.Point(16, 0);
            this.ProxyPanel.Name = "ProxyPanel";
            this.ProxyPanel.Size = new System.Drawing.Size(464, 232);
            this.ProxyPanel.TabIndex = 3;
            // 
            // ProxyDetPanel
            // 
            this.ProxyDetPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProxyDetPanel.Controls.Add(this.spnPort);
            this.ProxyDetPanel.Controls.Add(this.cbProxyProto);
            this.ProxyDetPanel.Controls.Add(this.chUseAuthorization);
            this.ProxyDetPanel.Controls.Add(this.txtAddress);
            this.ProxyDetPanel.Controls.Add(this.txtLogin);
            this.ProxyDetPanel.Controls.Add(this.txtPassword);
            this.ProxyDetPanel.Controls.Add(this.lblUseAuthorization);
            this.ProxyDetPanel.Controls.Add(this.lblLogin);
            this.ProxyDetPanel.Controls.Add(this.lblPort);
            this.ProxyDetPanel.Controls.Add(this.lblAddress);
            this.ProxyDetPanel.Controls.Add(this.lblPassword);
            this.ProxyDetPanel.Controls.Add(this.lblProxyProto);
            this.ProxyDetPanel.Location = new System.Drawing.Point(8, 56);
            this.ProxyDetPanel.Name = "ProxyDetPanel";
            this.ProxyDetPanel.Size = new System.Drawing.Size(449, 168);
            this.ProxyDetPanel.TabIndex = 5;
            // 
            // cbProxyProto
            // 
            this.cbProxyProto.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbProxyProto.EditValue = "";
            this.cbProxyProto.HighLightColor = System.Drawing.Color.Empty;
            this.cbProxyProto.Location = new System.Drawing.Point(152, 5);
            this.cbProxyProto.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyProto.Name = "cbProxyProto";
            this.cbProxyProto.Properties.AllowFocused = false;
            this.cbProxyProto.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyProto.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.cbProxyProto.Properties.Appearance.Options.UseBorderColor = true;
            this.cbProxyProto.Properties.Appearance.Options.UseFont = true;
            this.cbProxyProto.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbProxyProto.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyProto.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbProxyProto.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbProxyProto.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyProto.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbProxyProto.Properties.AutoHeight = false;
            this.cbProxyProto.Properties.DropDownRows = 20;
            this.cbProxyProto.Properties.ShowPopupShadow = false;
            this.cbProxyProto.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbProxyProto.lanvariaTextBoxSize = new System.Drawing.Size(294, 19);
            this.cbProxyProto.TabIndex = 18;
            this.cbProxyProto.UseLeftDots = false;
            // 
            // chUseAuthorization
            // 
            this.chUseAuthorization.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chUseAuthorization.BlockCheckBoxes = false;
            this.chUseAuthorization.CheckByRow = false;
            this.chUseAuthorization.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chUseAuthorization.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
            this.chUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.chUseAuthorization.Gray = false;
            this.chUseAuthorization.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
            this.chUseAuthorization.GrayText = "";
            this.chUseAuthorization.LeftMargin = 2;
            this.chUseAuthorization.Location = new System.Drawing.Point(150, 77);
            this.chUseAuthorization.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chUseAuthorization.Name = "chUseAuthorization";
            this.chUseAuthorization.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.chUseAuthorization.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.chUseAuthorization.RectSize = 15;
            this.chUseAuthorization.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
            this.chUseAuthorization.Selected = false;
            this.chUseAuthorization.ShowUpDown = false;
            this.chUseAuthorization.Size = new System.Drawing.Size(24, 24);
            this.chUseAuthorization.TabIndex = 17;
            this.chUseAuthorization.TopMargin = 2;
            this.chUseAuthorization.WordWrap = false;
            // 
            // txtAddress
            // 
            this.txtAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAddress.AutoSize = false;
            this.txtAddress.BorderColor = System.Drawing.Color.Red;
            this.txtAddress.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.txtAddress.EditValue = "";
            this.txtAddress.ForeColor = System.Drawing.Color.Black;
            this.txtAddress.Location = new System.Drawing.Point(152, 29);
            this.txtAddress.MainColor = System.Drawing.Color.Empty;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.SelectionLength = 0;
            this.txtAddress.SelectionStart = 0;
            this.txtAddress.Size = new System.Drawing.Size(294, 19);
            this.txtAddress.TabIndex = 15;
            this.txtAddress.UseColorGroup = false;
            // 
            // txtLogin
            // 
            this.txtLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLogin.AutoSize = false;
            this.txtLogin.BorderColor = System.Drawing.Color.Red;
            this.txtLogin.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.txtLogin.EditValue = "";
            this.txtLogin.ForeColor = System.Drawing.Color.Black;
            this.txtLogin.Location = new System.Drawing.Point(152, 101);
            this.txtLogin.MainColor = System.Drawing.Color.Empty;
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.SelectionLength = 0;
            this.txtLogin.SelectionStart = 0;
            this.txtLogin.Size = new System.Drawing.Size(294, 19);
            this.txtLogin.TabIndex = 13;
            this.txtLogin.UseColorGroup = false;
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.AutoSize = false;
            this.txtPassword.BorderColor = System.Drawing.Color.Red;
            this.txtPassword.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.txtPassword.EditValue = "";
            this.txtPassword.ForeColor = System.Drawing.Color.Black;
            this.txtPassword.Location = new System.Drawing.Point(152, 125);
            this.txtPassword.MainColor = System.Drawing.Color.Empty;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.SelectionLength = 0;
            this.txtPassword.SelectionStart = 0;
            this.txtPassword.Size = new System.Drawing.Size(294, 19);
            this.txtPassword.TabIndex = 14;
            this.txtPassword.UseColorGroup = false;
            // 
            // lblUseAuthorization
            // 
            this.lblUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblUseAuthorization.ForeColor = System.Drawing.Color.Gray;
            this.lblUseAuthorization.Location = new System.Drawing.Point(12, 80);
            this.lblUseAuthorization.Name = "lblUseAuthorization";
            this.lblUseAuthorization.Size = new System.Drawing.Size(156, 16);
            this.lblUseAuthorization.TabIndex = 10;
            this.lblUseAuthorization.Text = "#Требуется авторизация:";
            // 
            // lblLogin
            // 
            this.lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblLogin.ForeColor = System.Drawing.Color.Gray;
            this.lblLogin.Location = new System.Drawing.Point(12, 104);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Size = new System.Drawing.Size(180, 16);
            this.lblLogin.TabIndex = 9;
            this.lblLogin.Text = "#Логин:";
            // 
            // lblPort
            // 
            this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblPort.ForeColor = System.Drawing.Color.Gray;
            this.lblPort.Location = new System.Drawing.Point(12, 56);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(180, 16);
            this.lblPort.TabIndex = 11;
            this.lblPort.Text = "#Порт:";
            // 
            // lblAddress
            // 
            this.lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblAddress.ForeColor = System.Drawing.Color.Gray;
            this.lblAddress.Location = new System.Drawing.Point(12, 32);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(180, 15);
            this.lblAddress.TabIndex = 12;
            this.lblAddress.Text = "#Адрес:";
            // 
            // lblPassword
            // 
            this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblPassword.ForeColor = System.Drawing.Color.Gray;
            this.lblPassword.Location = new System.Drawing.Point(12, 128);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(188, 13);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = "#Пароль:";
            // 
            // lblProxyProto
            // 
            this.lblProxyProto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblProxyProto.ForeColor = System.Drawing.Color.Gray;
            this.lblProxyProto.Location = new System.Drawing.Point(12, 8);
            this.lblProxyProto.Name = "lblProxyProto";
            this.lblProxyProto.Size = new System.Drawing.Size(164, 15);
            this.lblProxyProto.TabIndex = 12;
            this.lblProxyProto.Text = "#Протокол:";
            // 
            // cbProxyType
            // 
            this.cbProxyType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbProxyType.EditValue = "";
            this.cbProxyType.HighLightColor = System.Drawing.Color.Empty;
            this.cbProxyType.Location = new System.Drawing.Point(160, 21);
            this.cbProxyType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyType.Name = "cbProxyType";
            this.cbProxyType.Properties.AllowFocused = false;
            this.cbProxyType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.cbProxyType.Properties.Appearance.Options.UseBorderColor = true;
            this.cbProxyType.Properties.Appearance.Options.UseFont = true;
            this.cbProxyType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.cbProxyType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyType.Properties.AppearanceDisabled.Options.UseBackColor = true;
            this.cbProxyType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
            this.cbProxyType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.cbProxyType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
            this.cbProxyType.Properties.AutoHeight = false;
            this.cbProxyType.Properties.DropDownRows = 20;
            this.cbProxyType.Properties.ShowPopupShadow = false;
            this.cbProxyType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
            this.cbProxyType.lanvariaTextBoxSize = new System.Drawing.Size(294, 19);
            this.cbProxyType.TabIndex = 3;
            this.cbProxyType.UseLeftDots = false;
            this.cbProxyType.SelectedIndexChanged += new System.EventHandler(this.cbProxyType_SelectedIndexChanged);
            // 
            // lblProxyType
            // 
            this.lblProxyType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(204)));
            this.lblProxyType.ForeColor = System.Drawing.Color.Black;
            this.lblProxyType.Location = new System.Drawing.Point(8, 24);
            this.lblProxyType.Name = "lblProxyType";
            this.lblProxyType.Size = new System.Drawing.Size(192, 15);
            this.lblProxyType.TabIndex = 4;
            this.lblProxyType.Text = "#Тип прокси-сервера:";
            // 
            // spnPort
            // 
            this.spnPort.AutoSize = false;
            this.spnPort.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.spnPort.EditValue = null;
            this.spnPort.Location = new System.Drawing.Point(152, 53);
            this.spnPort.MainColor = System.Drawing.Color.Black;
            this.spnPort.MaxValue = null;
            this.spnPort.MinValue = null;
            this.spnPort.Name = "spnPort";
            this.spnPort.SelectionLength = 0;
            this.spnPort.SelectionStart = 0;
            this.spnPort.Size = new System.Drawing.Size(88, 19);
            this.spnPort.TabIndex = 19;
            this.spnPort.Text = "8080";
            this.spnPort.UseColorGroup = false;
            this.spnPort.Value = 8080;
            // 
            // ProxySettingsForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(510, 358);
            this.Name = "ProxySettingsForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
            this.ProxyPanel.ResumeLayout(false);
            this.ProxyDetPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyProto.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Replaces the designer placeholder texts that begin with "#"; each call passes the
        /// prefixed key together with a Russian default text.
        /// </summary>
        private void SetLanguage() {
            lblProxyProto.Text = Lang.Get(m_LangPref + "proxyproto", "Протокол:");
            lblAddress.Text = Lang.Get(m_LangPref + "proxyaddress", "Адрес:");
            lblLogin.Text = Lang.Get(m_LangPref + "proxylogin", "Логин:");
            lblPassword.Text = Lang.Get(m_LangPref + "proxypassword", "Пароль:");
            lblPort.Text = Lang.Get(m_LangPref + "proxyport", "Порт:");
            lblUseAuthorization.Text = Lang.Get(m_LangPref + "proxyuseauth", "Требуется авторизация:");
            lblProxyType.Text = Lang.Get(m_LangPref + "proxytype", "Тип прокси-сервера:");
        }

        /// <summary>
        /// Copies each field of m_Selected into the controls, the reverse of what the Selected
        /// getter does.
        /// </summary>
        private void UpdateView() {
            cbProxyType.SelectedIndex = (int)m_Selected.ServerSettingsType;
            cbProxyProto.SelectedIndex = (int)m_Selected.ProxyProtocol;
            txtAddress.Text = m_Selected.ProxyServer;
            // Convert.ToDecimal parses the string using the current culture: "8080" gives 8080, a
            // null string gives 0, and non-numeric text throws FormatException.
            spnPort.Value = Convert.ToDecimal(m_Selected.ProxyPort);
            chUseAuthorization.Checked = m_Selected.UseAuthorization;
            txtLogin.Text = m_Selected.ProxyLogin;
            txtPassword.Text = m_Selected.ProxyPassword;
            // Applies the same rule as the index handler directly, so visibility matches the
            // loaded type even if setting the index raises no change event.
            ProxyDetPanel.Visible = m_Selected.ServerSettingsType == EProxyType.SpecialConnectionSettings;
        }

        /// <summary>
        /// Writes the checkbox state straight into m_Selected and enables the login and password
        /// boxes only while authorization is checked.
        /// </summary>
        private void chUseProxy_CheckedChanged(object sender, EventArgs e) {
            m_Selected.UseAuthorization = chUseAuthorization.Checked;
            txtLogin.Enabled = chUseAuthorization.Checked;
            txtPassword.Enabled = chUseAuthorization.Checked;
        }

        /// <summary>
        /// Hides the protocol, address, port and credential controls unless the "special" type is
        /// selected.
        /// </summary>
        private void cbProxyType_SelectedIndexChanged(object sender, EventArgs e) {
            ProxyDetPanel.Visible = cbProxyType.SelectedIndex == (int)EProxyType.SpecialConnectionSettings;
        }
    }
}
