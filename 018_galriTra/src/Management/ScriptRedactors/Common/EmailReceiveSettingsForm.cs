using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors.Common
{
    public class EmailReceiveSettingsForm : galriTra.Controls.PropertyForm
    {
        private System.ComponentModel.Container components = null;

        #region Fields

        /// <summary>
        /// Model being edited. The Selected setter assigns it and replaces null with a new
        /// instance. The change handlers write into it as the user edits. Reading Selected before
        /// it has been assigned dereferences null.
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

        /// <summary>
        /// Read only by UpdateView, when it builds the receive-type list. It must be set before
        /// Selected is assigned, because setting it later does not rebuild the list.
        /// </summary>
        private bool m_bUseMailClient;
        private galriTra.Controls.lanvariaComboBox2 cbReceiveType;
        private galriTra.Controls.lanvariaSpinEdit2 spnPort;
        /// <summary>
        /// Index into the ClientColors arrays, used by the constructor to colour the tab, buttons
        /// and editors.
        /// </summary>
        protected galriTra.Controls.EColorGroup m_ColorGroup;
        #endregion

        /// <summary>
        /// Round-trips the model through the controls. The getter first pushes the model's two type
        /// values into the combos (value minus one gives the index), then reads every control back
        /// into the same object and returns it. So a type of 2 selects index 1 and is stored back
        /// as 2.
        /// </summary>
        public CEMailReceiveSettings Selected
        {
            get
            {
                cbReceiveType.SelectedIndex = (int)m_Selected.EmailReceiveType - 1;
                cbProxyType.SelectedIndex = (int)m_Selected.ServerSettingsType - 1;

                m_Selected.EmailReceiveType = (EEmailReceiveType)(cbReceiveType.SelectedIndex + 1);
                m_Selected.ServerSettingsType = (EProxyType)(cbProxyType.SelectedIndex + 1);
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
                // Each assignment re-fills the controls through UpdateView. The previous object is
                // simply dropped.
                m_Selected = value;
                if (m_Selected == null)
                {
                    m_Selected = new CEMailReceiveSettings();
                }
                UpdateView();
            }
        }

        /// <summary>
        /// Разрешает выбор встроенного почтового клиента в качестве способа получения
        /// </summary>
        public bool UseMailClient
        {
            set { m_bUseMailClient = value; }
        }


        /// <summary>
        /// Prefix for every localisation key. For example, "pop3" becomes the full key ending in
        /// ".email.pop3". The second Lang.Get argument is the fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.email.";

        public EmailReceiveSettingsForm(galriTra.Controls.EColorGroup cg) : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The designer leaves both bounds null, so the port range is fixed here. The
            // designer's default value is 110.
            spnPort.MinValue = 0;
            spnPort.MaxValue = 65535;

            // Replaces the '#'-marked designer texts with localised strings before the form's
            // sizes are updated.
            SetLanguage();
            Tab.Caption = Lang.Get(m_LangPref + "headerreceive", "Выбор способа получения");

            this.m_ColorGroup = cg;
            // Each colour table is indexed by the colour group's integer value, so the group must
            // be a valid index in every ClientColors array used here.
            Tab.BackColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            this.BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
            this.BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];

            this.BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)this.m_ColorGroup];
            this.BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)this.m_ColorGroup];

            cbReceiveType.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            cbProxyType.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            txtAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            spnPort.MainColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            chUseAuthorization.RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            chUseAuthorization.MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            chUseSSLAuthorization.RectColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            chUseSSLAuthorization.MarkColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            txtLogin.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];
            txtPassword.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)this.m_ColorGroup];

            // Layout is recalculated after the texts and colours are applied.
            base.UpdateSizes();

            // The proxy-type items are added once and in a fixed order: common first, then
            // separate. Index 0 maps to EProxyType value 1 and index 1 to value 2. The list must
            // exist before Selected is assigned, because UpdateView sets its SelectedIndex.
            string sProxyBuffer = "";
            sProxyBuffer = Lang.Get(m_LangPref + "proxytype.common", "Общий (из настроек комплекса)");
            cbProxyType.Properties.Items.Add(sProxyBuffer);
            sProxyBuffer = Lang.Get(m_LangPref + "proxytype.special", "Отдельный");
            cbProxyType.Properties.Items.Add(sProxyBuffer);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the container is disposed here. The controls are disposed by the base form.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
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
            this.txtAddress.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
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
            this.lblType.Size = new System.Drawing.Size(136, 15);
            this.lblType.TabIndex = 4;
            this.lblType.Text = "#Тип почтового сервера:";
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
            this.txtLogin.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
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
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.AutoSize = false;
            this.txtPassword.BorderColor = System.Drawing.Color.Red;
            this.txtPassword.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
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
            // lblUseAuthorization
            // 
            this.lblUseAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUseAuthorization.ForeColor = System.Drawing.Color.Gray;
            this.lblUseAuthorization.Location = new System.Drawing.Point(20, 80);
            this.lblUseAuthorization.Name = "lblUseAuthorization";
            this.lblUseAuthorization.Size = new System.Drawing.Size(164, 16);
            this.lblUseAuthorization.TabIndex = 4;
            this.lblUseAuthorization.Text = "#Требуется авторизация:";
            // 
            // lblUseSSLAuthorization
            // 
            this.lblUseSSLAuthorization.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblUseSSLAuthorization.ForeColor = System.Drawing.Color.Gray;
            this.lblUseSSLAuthorization.Location = new System.Drawing.Point(20, 104);
            this.lblUseSSLAuthorization.Name = "lblUseSSLAuthorization";
            this.lblUseSSLAuthorization.Size = new System.Drawing.Size(172, 16);
            this.lblUseSSLAuthorization.TabIndex = 4;
            this.lblUseSSLAuthorization.Text = "#Требуется SSL авторизация:";
            // 
            // cbReceiveType
            // 
            this.cbReceiveType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbReceiveType.EditValue = "";
            this.cbReceiveType.HighLightColor = System.Drawing.Color.Empty;
            this.cbReceiveType.Location = new System.Drawing.Point(192, 21);
            this.cbReceiveType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbReceiveType.Name = "cbReceiveType";
            this.cbReceiveType.Properties.AllowFocused = false;
            this.cbReceiveType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.cbReceiveType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
            this.lblSrcType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
            this.spnPort.ColorGroup = ((galriTra.Controls.EColorGroup)(0));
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

        private void SetLanguage()
        {
            // Each label gets its text from Lang.Get, keyed by m_LangPref plus a suffix. The
            // Russian string is the fallback when no translation is found.
            lblType.Text = Lang.Get(m_LangPref + "typereceive", "Тип почтового сервера:");
            lblAddress.Text = Lang.Get(m_LangPref + "proxyaddress", "Адрес:");
            lblLogin.Text = Lang.Get(m_LangPref + "proxylogin", "Логин:");
            lblPassword.Text = Lang.Get(m_LangPref + "proxypassword", "Пароль:");
            lblPort.Text = Lang.Get(m_LangPref + "proxyport", "Порт:");
            lblUseAuthorization.Text = Lang.Get(m_LangPref + "proxyuseauth", "Требуется авторизация:");
            lblUseSSLAuthorization.Text = Lang.Get(m_LangPref + "usessl", "Требуется SSL авторизация:");
            lblSrcType.Text = Lang.Get(m_LangPref + "srctypereceive", "Получить через:");
        }

        /// <summary>
        /// Copies the model into every control, then sets panel and field visibility. It relies on
        /// the rule that both combos list items in the order of their enums, starting at value 1.
        /// </summary>
        private void UpdateView()
        {
            // The type is captured before the list is rebuilt. Filling the combo could otherwise
            // run cbReceiveType_SelectedIndexChanged and change the model first.
            int sel = (int)m_Selected.EmailReceiveType;
            // The list is cleared because Selected can be assigned more than once. Without this,
            // the items would be duplicated.
            cbReceiveType.Properties.Items.Clear();
            string sbuf = "";
            sbuf = Lang.Get(m_LangPref + "pop3", "POP3 Server");
            cbReceiveType.Properties.Items.Add(sbuf);
            sbuf = Lang.Get(m_LangPref + "imap4", "IMAP4 Server");
            cbReceiveType.Properties.Items.Add(sbuf);
            // The third item is offered only when UseMailClient was set. Otherwise a model whose
            // type is the mail client maps to index 2 in a two-item list.
            if (m_bUseMailClient)
            {
                sbuf = Lang.Get(m_LangPref + "mailclient", "Встроенный почтовый клиент");
                cbReceiveType.Properties.Items.Add(sbuf);
            }
            // The enum value minus one gives the zero-based index. For example, a type of 1
            // selects the first item, POP3.
            cbReceiveType.SelectedIndex = sel - 1;

            cbProxyType.SelectedIndex = (int)m_Selected.ServerSettingsType - 1;

            txtAddress.Text = m_Selected.Address;
            spnPort.Value = m_Selected.Port;
            chUseAuthorization.Checked = m_Selected.UseAuthorization;
            chUseSSLAuthorization.Checked = m_Selected.UseSSLAuthorization;
            txtLogin.Text = m_Selected.Login;
            txtPassword.Text = m_Selected.Password;

            // The whole server block is hidden for the mail-client type. The fields inside are
            // then toggled by whether the proxy type is Separate.
            this.ProxyPanel.Visible = sel != (int)EEmailReceiveType.MailClient;
            UpdateVisibleProxyFields(m_Selected.ServerSettingsType == EProxyType.Separate);
        }

        /// <summary>
        /// Copies both check boxes into the model. The login and password editors are enabled only
        /// while authorization is checked, and the panel is shown only while it is checked.
        /// </summary>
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
            // The index plus one gives the enum value. Selecting the second item ("special") gives
            // 2, and the fields are shown only when that value equals EProxyType.Separate.
            int sel = cbProxyType.SelectedIndex + 1;
            m_Selected.ServerSettingsType = (EProxyType)sel;
            UpdateVisibleProxyFields(m_Selected.ServerSettingsType == EProxyType.Separate);
        }

        /// <summary>
        /// Задает видимость элементов настроек прокси в зависимости от выбранного типа прокси
        /// </summary>
        private void UpdateVisibleProxyFields(bool visible)
        {
            // lblType and cbProxyType are left alone, so the proxy-type choice stays visible while
            // its dependent fields are hidden.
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

        private void cbReceiveType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // MailClient minus one is the zero-based position of the mail-client item. Every
            // control below is visible exactly when another receive type is selected.
            int sel = cbReceiveType.SelectedIndex;
            m_Selected.EmailReceiveType = (EEmailReceiveType)(sel + 1);

            lblType.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblAddress.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblPort.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblUseAuthorization.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblUseSSLAuthorization.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblLogin.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            lblPassword.Visible = sel != (int)EEmailReceiveType.MailClient - 1;

            cbProxyType.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            txtAddress.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            spnPort.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            chUseAuthorization.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            chUseSSLAuthorization.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            txtLogin.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            txtPassword.Visible = sel != (int)EEmailReceiveType.MailClient - 1;

            // Hiding the panel covers all its children. The per-control flags above decide what
            // shows once the panel is visible again.
            ProxyPanel.Visible = sel != (int)EEmailReceiveType.MailClient - 1;
            // Re-applies the proxy-type rule after the blanket show above. For POP3 or IMAP4 with
            // the common proxy type, the address, port and credential fields are hidden again.
            UpdateVisibleProxyFields((cbProxyType.SelectedIndex + 1) == (int)EProxyType.Separate);
        }
    }
}
