/*
 * A dialog that edits a web-form source, which is either a local file kept in the script's
 * "_StaticWeb" folder or a link argument, together with its proxy settings. Assigning Selected
 * stores the object returned by GetAnotherExample, or a new source for null, and calls UpdateView
 * to list the files and load every control. The change handlers then write each choice back into
 * m_Selected as the user makes it. Reading Selected also pulls in the proxy text fields and the
 * link text, which have no handlers of their own. ScriptH must be set before Selected is assigned,
 * and ArgForm must be set before the link button is pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.UI;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors.Common {
  public class WebFormSrcForm : PropertyForm {

		#region Поля

		/// <summary> Требуется переменная конструктора. </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Форма для выбора аргументов и переменных выполения
		/// </summary>
		public ArgumentForm ArgForm;

		/// <summary>
		/// Редактируемый скрипт
		/// </summary>
		public CScriptHandle ScriptH;

		/// <summary>
		/// The source being edited. After the Selected setter has run it is never null, which the
		/// event handlers rely on when they dereference it.
		/// </summary>
		private CWebFormSource m_Selected = null;

    private lanvariaCheckBox chUseProxy;
    private lanvariaLabel lblProxyType;
    private lanvariaComboBox2 cbProxyType;
    private lanvariaComboBox2 cbSourceType;
    private lanvariaLabel lblSrcType;
    private lanvariaComboBox2 cbFileName;
    private lanvariaButton btnBrowse;
    private lanvariaLabel lblFileName;
    private Panel ProxyPanel;
    private lanvariaLabel lblLink;
    private lanvariaButtonEdit2 btLink;
    private lanvariaLabel lblProxyAddress;
    private lanvariaLabel lblProxyLogin;
    private lanvariaLabel lblProxyPassword;
    private lanvariaLabel lblProxyPort;
    private lanvariaTextEdit2 txtProxyAddress;
    private lanvariaTextEdit2 txtProxyLogin;
    private lanvariaTextEdit2 txtProxyPassword;
    private lanvariaSpinEdit2 spnProxyPort;
		/// <summary>
		/// Cast to int and used as an index into the ClientColors arrays, so every control takes
		/// its colours from the same group.
		/// </summary>
		protected EColorGroup m_ColorGroup;

		#endregion

		#region Свойства

		/// <summary>
		/// Выбранный источник ввода
		/// </summary>
		public CWebFormSource Selected {
			// The address, port, login and password controls have no change handlers, so their
			// current values are copied in here on every read.
			get {
				m_Selected.ProxyAddress = txtProxyAddress.Text;
        m_Selected.ProxyPort = ( int )spnProxyPort.Value;
        m_Selected.ProxyLogin = txtProxyLogin.Text;
        m_Selected.ProxyPassword = txtProxyPassword.Text;
        if( m_Selected.Link == null )
          m_Selected.Link = new CArgument();
        // The link is overwritten only when the box text differs from the stored argument's text.
        // It is then saved as a plain user-string value. A variable chosen through ArgForm is kept
        // as long as its text still matches the box.
        if( m_Selected.Link.ToString() != btLink.Text ) {
          m_Selected.Link.Value = btLink.Text;
          m_Selected.Link.ArgType = EArgumentType.value;
          m_Selected.Link.VarType = EVarType.userstring;
        }

				return m_Selected;
			}
			// A null value is replaced with a new CWebFormSource, so UpdateView and the handlers
			// always have an object to work on.
			set {
				m_Selected = value;
				if( m_Selected != null )
          m_Selected = ( CWebFormSource )m_Selected.GetAnotherExample();
				else
          m_Selected = new CWebFormSource();
				UpdateView();
			}
		}

		#endregion

		#region Конструктор

    /// <summary>
    /// This prefix is joined to each key passed to Lang.Get; for example "header" becomes
    /// "cli.modules.admin.scripts.forms.webform.header".
    /// </summary>
    private string m_LangPref = "cli.modules.admin.scripts.forms.webform.";

    /// <summary>
    /// InitializeComponent has to run first because it creates the controls that SetLanguage and
    /// the colouring lines then modify.
    /// </summary>
    public WebFormSrcForm( EColorGroup cg ) : base() {
			//
			// Требуется для поддержки конструктора форм Windows
			//
			InitializeComponent();

      SetLanguage();

      // The designer leaves both limits null. These bounds restrict the spin box to the 0–65535
      // range of TCP port numbers.
      spnProxyPort.MinValue = 0;
      spnProxyPort.MaxValue = 65535;

			Tab.Caption = Lang.Get( m_LangPref + "header", "Выбор источника" );

			m_ColorGroup = cg;
			Tab.BackColor = ClientColors.c_MainColor[( int )m_ColorGroup];

			BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[( int )m_ColorGroup];
			BtnOk.BackColor = ClientColors.c_ButtonBackColor[( int )m_ColorGroup];
			BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[( int )m_ColorGroup];
			BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[( int )m_ColorGroup];

			BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[( int )m_ColorGroup];
			BtnCancel.BackColor = ClientColors.c_ButtonBackColor[( int )m_ColorGroup];
			BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[( int )m_ColorGroup];
			BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[( int )m_ColorGroup];

      chUseProxy.RectColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      chUseProxy.MarkColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      cbFileName.MainColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      cbSourceType.MainColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      cbProxyType.MainColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      spnProxyPort.MainColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      btLink.ColorGroup = m_ColorGroup;
      btLink.UseColorGroup = true;
      txtProxyAddress.Properties.Appearance.BorderColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      txtProxyLogin.Properties.Appearance.BorderColor = ClientColors.c_MainColor[( int )m_ColorGroup];
      txtProxyPassword.Properties.Appearance.BorderColor = ClientColors.c_MainColor[( int )m_ColorGroup];

      btnBrowse.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
      btnBrowse.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      btnBrowse.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      btnBrowse.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];


      UpdateSizes();

      string s = "";

      // The order of these items matters. Index 0 (local file) and index 1 (link) match the
      // SourceType − 1 mapping in UpdateView and cbSourceType_SelectedIndexChanged.
      s = Lang.Get( m_LangPref + "srctype.local", "Локальный файл" );
      cbSourceType.Properties.Items.Add( s );
      s = Lang.Get( m_LangPref + "srctype.link", "Ссылка" );
      cbSourceType.Properties.Items.Add( s );

      // The index of a proxy item is cast straight to EProxyType, so this order has to follow the
      // order of the enum's values.
      s = Lang.Get( m_LangPref + "proxytype.operator", "Операторский" );
      cbProxyType.Properties.Items.Add( s );
      s = Lang.Get( m_LangPref + "proxytype.common", "Общий (из настроек комплекса)" );
      cbProxyType.Properties.Items.Add( s );
      s = Lang.Get( m_LangPref + "proxytype.special", "Отдельный" );
      cbProxyType.Properties.Items.Add( s );
		}

		#endregion

		#region Методы

		/// <summary>
		/// Очищает используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent() {
      this.chUseProxy = new galriTra.Controls.lanvariaCheckBox();
      this.ProxyPanel = new System.Windows.Forms.Panel();
      this.cbProxyType = new galriTra.Controls.lanvariaComboBox2();
      this.txtProxyAddress = new galriTra.Controls.lanvariaTextEdit2();
      this.lblProxyType = new galriTra.Controls.lanvariaLabel();
      this.lblProxyAddress = new galriTra.Controls.lanvariaLabel();
      this.lblProxyLogin = new galriTra.Controls.lanvariaLabel();
      this.lblProxyPassword = new galriTra.Controls.lanvariaLabel();
      this.lblProxyPort = new galriTra.Controls.lanvariaLabel();
      this.txtProxyLogin = new galriTra.Controls.lanvariaTextEdit2();
      this.txtProxyPassword = new galriTra.Controls.lanvariaTextEdit2();
      this.cbSourceType = new galriTra.Controls.lanvariaComboBox2();
      this.lblSrcType = new galriTra.Controls.lanvariaLabel();
      this.cbFileName = new galriTra.Controls.lanvariaComboBox2();
      this.btnBrowse = new galriTra.Controls.lanvariaButton();
      this.lblFileName = new galriTra.Controls.lanvariaLabel();
      this.lblLink = new galriTra.Controls.lanvariaLabel();
      this.btLink = new galriTra.Controls.lanvariaButtonEdit2();
      this.spnProxyPort = new galriTra.Controls.lanvariaSpinEdit2();
      this.MainPanel.SuspendLayout();
      this.FormPanelMain.SuspendLayout();
      this.ProxyPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbSourceType.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbFileName.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.btLink.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // Tab
      // 
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(502, 50);
      // 
      // BtnOk
      // 
      this.BtnOk.Location = new System.Drawing.Point(255, 353);
      this.BtnOk.Name = "BtnOk";
      // 
      // BtnCancel
      // 
      this.BtnCancel.Location = new System.Drawing.Point(367, 353);
      this.BtnCancel.Name = "BtnCancel";
      // 
      // BVL
      // 
      this.BVL.Location = new System.Drawing.Point(20, 329);
      this.BVL.Name = "BVL";
      this.BVL.Size = new System.Drawing.Size(457, 2);
      // 
      // MainPanel
      // 
      this.MainPanel.Controls.Add(this.btnBrowse);
      this.MainPanel.Controls.Add(this.cbFileName);
      this.MainPanel.Controls.Add(this.lblSrcType);
      this.MainPanel.Controls.Add(this.cbSourceType);
      this.MainPanel.Controls.Add(this.ProxyPanel);
      this.MainPanel.Controls.Add(this.chUseProxy);
      this.MainPanel.Controls.Add(this.lblFileName);
      this.MainPanel.Controls.Add(this.lblLink);
      this.MainPanel.Controls.Add(this.btLink);
      this.MainPanel.Name = "MainPanel";
      this.MainPanel.Size = new System.Drawing.Size(498, 281);
      // 
      // FormPanelMain
      // 
      this.FormPanelMain.Name = "FormPanelMain";
      this.FormPanelMain.Size = new System.Drawing.Size(502, 398);
      // 
      // chUseProxy
      // 
      this.chUseProxy.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.chUseProxy.BlockCheckBoxes = false;
      this.chUseProxy.CheckByRow = false;
      this.chUseProxy.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
      this.chUseProxy.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
      this.chUseProxy.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.chUseProxy.ForeColor = System.Drawing.Color.Black;
      this.chUseProxy.Gray = false;
      this.chUseProxy.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
      this.chUseProxy.GrayText = "";
      this.chUseProxy.LeftMargin = 2;
      this.chUseProxy.Location = new System.Drawing.Point(24, 96);
      this.chUseProxy.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.chUseProxy.Name = "chUseProxy";
      this.chUseProxy.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
      this.chUseProxy.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.chUseProxy.RectSize = 15;
      this.chUseProxy.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
      this.chUseProxy.Selected = false;
      this.chUseProxy.ShowUpDown = false;
      this.chUseProxy.Size = new System.Drawing.Size(456, 24);
      this.chUseProxy.TabIndex = 1;
      this.chUseProxy.Text = "#Подключаться через прокси-сервер";
      this.chUseProxy.TopMargin = 2;
      this.chUseProxy.WordWrap = false;
      this.chUseProxy.CheckedChanged += new System.EventHandler(this.chUseProxy_CheckedChanged);
      // 
      // ProxyPanel
      // 
      this.ProxyPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.ProxyPanel.Controls.Add(this.spnProxyPort);
      this.ProxyPanel.Controls.Add(this.cbProxyType);
      this.ProxyPanel.Controls.Add(this.txtProxyAddress);
      this.ProxyPanel.Controls.Add(this.lblProxyType);
      this.ProxyPanel.Controls.Add(this.lblProxyAddress);
      this.ProxyPanel.Controls.Add(this.lblProxyLogin);
      this.ProxyPanel.Controls.Add(this.lblProxyPassword);
      this.ProxyPanel.Controls.Add(this.lblProxyPort);
      this.ProxyPanel.Controls.Add(this.txtProxyLogin);
      this.ProxyPanel.Controls.Add(this.txtProxyPassword);
      this.ProxyPanel.Location = new System.Drawing.Point(16, 120);
      this.ProxyPanel.Name = "ProxyPanel";
      this.ProxyPanel.Size = new System.Drawing.Size(464, 160);
      this.ProxyPanel.TabIndex = 3;
      // 
      // cbProxyType
      // 
      this.cbProxyType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.cbProxyType.EditValue = "";
      this.cbProxyType.HighLightColor = System.Drawing.Color.Empty;
      this.cbProxyType.Location = new System.Drawing.Point(136, 5);
      this.cbProxyType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbProxyType.Name = "cbProxyType";
      this.cbProxyType.Properties.AllowFocused = false;
      this.cbProxyType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbProxyType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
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
      this.cbProxyType.Size = new System.Drawing.Size(240, 19);
      this.cbProxyType.TabIndex = 3;
      this.cbProxyType.UseLeftDots = false;
      this.cbProxyType.SelectedIndexChanged += new System.EventHandler(this.cbProxyType_SelectedIndexChanged);
      // 
      // txtProxyAddress
      // 
      this.txtProxyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtProxyAddress.AutoSize = false;
      this.txtProxyAddress.BorderColor = System.Drawing.Color.Red;
      this.txtProxyAddress.ColorGroup = galriTra.Controls.EColorGroup.Default;
      this.txtProxyAddress.EditValue = "";
      this.txtProxyAddress.ForeColor = System.Drawing.Color.Black;
      this.txtProxyAddress.Location = new System.Drawing.Point(136, 37);
      this.txtProxyAddress.MainColor = System.Drawing.Color.Empty;
      this.txtProxyAddress.Name = "txtProxyAddress";
      this.txtProxyAddress.SelectionLength = 0;
      this.txtProxyAddress.SelectionStart = 0;
      this.txtProxyAddress.Size = new System.Drawing.Size(240, 19);
      this.txtProxyAddress.TabIndex = 5;
      this.txtProxyAddress.UseColorGroup = false;
      // 
      // lblProxyType
      // 
      this.lblProxyType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblProxyType.ForeColor = System.Drawing.Color.Black;
      this.lblProxyType.Location = new System.Drawing.Point(8, 8);
      this.lblProxyType.Name = "lblProxyType";
      this.lblProxyType.Size = new System.Drawing.Size(128, 23);
      this.lblProxyType.TabIndex = 4;
      this.lblProxyType.Text = "#Тип прокси-сервера:";
      // 
      // lblProxyAddress
      // 
      this.lblProxyAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblProxyAddress.ForeColor = System.Drawing.Color.Gray;
      this.lblProxyAddress.Location = new System.Drawing.Point(20, 40);
      this.lblProxyAddress.Name = "lblProxyAddress";
      this.lblProxyAddress.Size = new System.Drawing.Size(116, 15);
      this.lblProxyAddress.TabIndex = 4;
      this.lblProxyAddress.Text = "#Адрес:";
      // 
      // lblProxyLogin
      // 
      this.lblProxyLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblProxyLogin.ForeColor = System.Drawing.Color.Gray;
      this.lblProxyLogin.Location = new System.Drawing.Point(20, 88);
      this.lblProxyLogin.Name = "lblProxyLogin";
      this.lblProxyLogin.Size = new System.Drawing.Size(116, 16);
      this.lblProxyLogin.TabIndex = 4;
      this.lblProxyLogin.Text = "#Логин:";
      // 
      // lblProxyPassword
      // 
      this.lblProxyPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblProxyPassword.ForeColor = System.Drawing.Color.Gray;
      this.lblProxyPassword.Location = new System.Drawing.Point(20, 112);
      this.lblProxyPassword.Name = "lblProxyPassword";
      this.lblProxyPassword.Size = new System.Drawing.Size(116, 13);
      this.lblProxyPassword.TabIndex = 4;
      this.lblProxyPassword.Text = "#Пароль:";
      // 
      // lblProxyPort
      // 
      this.lblProxyPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblProxyPort.ForeColor = System.Drawing.Color.Gray;
      this.lblProxyPort.Location = new System.Drawing.Point(20, 64);
      this.lblProxyPort.Name = "lblProxyPort";
      this.lblProxyPort.Size = new System.Drawing.Size(116, 16);
      this.lblProxyPort.TabIndex = 4;
      this.lblProxyPort.Text = "#Порт:";
      // 
      // txtProxyLogin
      // 
      this.txtProxyLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtProxyLogin.AutoSize = false;
      this.txtProxyLogin.BorderColor = System.Drawing.Color.Red;
      this.txtProxyLogin.ColorGroup = galriTra.Controls.EColorGroup.Default;
      this.txtProxyLogin.EditValue = "";
      this.txtProxyLogin.ForeColor = System.Drawing.Color.Black;
      this.txtProxyLogin.Location = new System.Drawing.Point(136, 85);
      this.txtProxyLogin.MainColor = System.Drawing.Color.Empty;
      this.txtProxyLogin.Name = "txtProxyLogin";
      this.txtProxyLogin.SelectionLength = 0;
      this.txtProxyLogin.SelectionStart = 0;
      this.txtProxyLogin.Size = new System.Drawing.Size(240, 19);
      this.txtProxyLogin.TabIndex = 5;
      this.txtProxyLogin.UseColorGroup = false;
      // 
      // txtProxyPassword
      // 
      this.txtProxyPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtProxyPassword.AutoSize = false;
      this.txtProxyPassword.BorderColor = System.Drawing.Color.Red;
      this.txtProxyPassword.ColorGroup = galriTra.Controls.EColorGroup.Default;
      this.txtProxyPassword.EditValue = "";
      this.txtProxyPassword.ForeColor = System.Drawing.Color.Black;
      this.txtProxyPassword.Location = new System.Drawing.Point(136, 109);
      this.txtProxyPassword.MainColor = System.Drawing.Color.Empty;
      this.txtProxyPassword.Name = "txtProxyPassword";
      this.txtProxyPassword.SelectionLength = 0;
      this.txtProxyPassword.SelectionStart = 0;
      this.txtProxyPassword.Size = new System.Drawing.Size(240, 19);
      this.txtProxyPassword.TabIndex = 5;
      this.txtProxyPassword.UseColorGroup = false;
      // 
      // cbSourceType
      // 
      this.cbSourceType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.cbSourceType.EditValue = "";
      this.cbSourceType.HighLightColor = System.Drawing.Color.Empty;
      this.cbSourceType.Location = new System.Drawing.Point(152, 21);
      this.cbSourceType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbSourceType.Name = "cbSourceType";
      this.cbSourceType.Properties.AllowFocused = false;
      this.cbSourceType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbSourceType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbSourceType.Properties.Appearance.Options.UseBorderColor = true;
      this.cbSourceType.Properties.Appearance.Options.UseFont = true;
      this.cbSourceType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.cbSourceType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbSourceType.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbSourceType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbSourceType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbSourceType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbSourceType.Properties.AutoHeight = false;
      this.cbSourceType.Properties.DropDownRows = 20;
      this.cbSourceType.Properties.ShowPopupShadow = false;
      this.cbSourceType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
      this.cbSourceType.Size = new System.Drawing.Size(240, 19);
      this.cbSourceType.TabIndex = 4;
      this.cbSourceType.UseLeftDots = false;
      this.cbSourceType.SelectedIndexChanged += new System.EventHandler(this.cbSourceType_SelectedIndexChanged);
      // 
      // lblSrcType
      // 
      this.lblSrcType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblSrcType.ForeColor = System.Drawing.Color.Black;
      this.lblSrcType.Location = new System.Drawing.Point(24, 24);
      this.lblSrcType.Name = "lblSrcType";
      this.lblSrcType.Size = new System.Drawing.Size(128, 23);
      this.lblSrcType.TabIndex = 5;
      this.lblSrcType.Text = "#Тип источника:";
      // 
      // cbFileName
      // 
      this.cbFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.cbFileName.EditValue = "";
      this.cbFileName.HighLightColor = System.Drawing.Color.Empty;
      this.cbFileName.Location = new System.Drawing.Point(152, 53);
      this.cbFileName.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbFileName.Name = "cbFileName";
      this.cbFileName.Properties.AllowFocused = false;
      this.cbFileName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbFileName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbFileName.Properties.Appearance.Options.UseBorderColor = true;
      this.cbFileName.Properties.Appearance.Options.UseFont = true;
      this.cbFileName.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.cbFileName.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbFileName.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbFileName.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbFileName.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.cbFileName.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbFileName.Properties.AutoHeight = false;
      this.cbFileName.Properties.DropDownRows = 20;
      this.cbFileName.Properties.ShowPopupShadow = false;
      this.cbFileName.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
      this.cbFileName.Size = new System.Drawing.Size(240, 19);
      this.cbFileName.TabIndex = 6;
      this.cbFileName.UseLeftDots = false;
      this.cbFileName.SelectedValueChanged += new System.EventHandler(this.cbFileName_SelectedValueChanged);
      // 
      // btnBrowse
      // 
      this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnBrowse.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.btnBrowse.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.btnBrowse.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.btnBrowse.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.btnBrowse.BackColorPressedTop = System.Drawing.Color.Empty;
      this.btnBrowse.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
      this.btnBrowse.ColorGroup = galriTra.Controls.EColorGroup.Default;
      this.btnBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btnBrowse.Image = null;
      this.btnBrowse.Location = new System.Drawing.Point(400, 53);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.ShowFocusRect = true;
      this.btnBrowse.Size = new System.Drawing.Size(72, 19);
      this.btnBrowse.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.btnBrowse.TabIndex = 7;
      this.btnBrowse.Text = "#Обзор";
      this.btnBrowse.UseColorGroup = false;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      // 
      // lblFileName
      // 
      this.lblFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblFileName.ForeColor = System.Drawing.Color.Black;
      this.lblFileName.Location = new System.Drawing.Point(24, 56);
      this.lblFileName.Name = "lblFileName";
      this.lblFileName.Size = new System.Drawing.Size(128, 16);
      this.lblFileName.TabIndex = 5;
      this.lblFileName.Text = "#Файл:";
      // 
      // lblLink
      // 
      this.lblLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblLink.Location = new System.Drawing.Point(24, 56);
      this.lblLink.Name = "lblLink";
      this.lblLink.Size = new System.Drawing.Size(88, 23);
      this.lblLink.TabIndex = 5;
      this.lblLink.Text = "#Ссылка:";
      // 
      // btLink
      // 
      this.btLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.btLink.EditValue = "";
      this.btLink.Location = new System.Drawing.Point(152, 53);
      this.btLink.Name = "btLink";
      this.btLink.Properties.AllowFocused = false;
      this.btLink.Properties.Appearance.BackColor = System.Drawing.Color.White;
      this.btLink.Properties.Appearance.BorderColor = System.Drawing.Color.Red;
      this.btLink.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.btLink.Properties.Appearance.Options.UseBackColor = true;
      this.btLink.Properties.Appearance.Options.UseBorderColor = true;
      this.btLink.Properties.Appearance.Options.UseFont = true;
      this.btLink.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
      this.btLink.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
      this.btLink.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.btLink.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.btLink.Properties.AutoHeight = false;
      this.btLink.Size = new System.Drawing.Size(320, 19);
      this.btLink.TabIndex = 8;
      this.btLink.ButtonPressed += new galriTra.Controls.ButtonPressedEventHandler(this.btLink_ButtonPressed);
      // 
      // spnProxyPort
      // 
      this.spnProxyPort.AutoSize = false;
      this.spnProxyPort.ColorGroup = galriTra.Controls.EColorGroup.Default;
      this.spnProxyPort.EditValue = null;
      this.spnProxyPort.Location = new System.Drawing.Point(136, 61);
      this.spnProxyPort.MainColor = System.Drawing.Color.Black;
      this.spnProxyPort.MaxValue = null;
      this.spnProxyPort.MinValue = null;
      this.spnProxyPort.Name = "spnProxyPort";
      this.spnProxyPort.SelectionLength = 0;
      this.spnProxyPort.SelectionStart = 0;
      this.spnProxyPort.Size = new System.Drawing.Size(64, 19);
      this.spnProxyPort.TabIndex = 7;
      this.spnProxyPort.Text = "8080";
      this.spnProxyPort.UseColorGroup = false;
      this.spnProxyPort.Value = 8080;
      // 
      // WebFormSrcForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(510, 398);
      this.Name = "WebFormSrcForm";
      this.MainPanel.ResumeLayout(false);
      this.FormPanelMain.ResumeLayout(false);
      this.ProxyPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.cbProxyType.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbSourceType.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbFileName.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.btLink.Properties)).EndInit();
      this.ResumeLayout(false);

		}

    /// <summary>
    /// Replaces the designer's "#"-prefixed placeholder captions with localized text, passing the
    /// Russian wording to Lang.Get as the second argument.
    /// </summary>
    private void SetLanguage() {
      chUseProxy.Text = Lang.Get( m_LangPref + "useproxy", "Подключаться через прокси-сервер" );
      lblProxyType.Text = Lang.Get( m_LangPref + "proxytype", "Тип прокси-сервера:" );
      lblProxyAddress.Text = Lang.Get( m_LangPref + "proxyaddress", "Адрес:" );
      lblProxyLogin.Text = Lang.Get( m_LangPref + "proxylogin", "Логин:" );
      lblProxyPassword.Text = Lang.Get( m_LangPref + "proxypassword", "Пароль:" );
      lblProxyPort.Text = Lang.Get( m_LangPref + "proxyport", "Порт:" );
      lblSrcType.Text = Lang.Get( m_LangPref + "srctype", "Тип источника:" );
      btnBrowse.Text = Lang.Get( m_LangPref + "browse", "Обзор" );
      lblFileName.Text = Lang.Get( m_LangPref + "file", "Файл:" );
      lblLink.Text = Lang.Get( m_LangPref + "link", "Ссылка:" );
    }

    #endregion

    /// <summary>
    /// Обновляет отображение в соответствии с выбранным источником
    /// </summary>
    private void UpdateView() {
			// Relies on ScriptH being set. The file list is rebuilt from scratch each time from
			// the script's "_StaticWeb" folder.
			string sPath = Path.Combine( ScriptH.LocalDirectory, "_StaticWeb" );
			cbFileName.Properties.Items.Clear();
			if( Directory.Exists( sPath ) ) {
        string[] source_f_list = Directory.GetFiles( sPath, "*.*" );
				for( int i = 0; i < source_f_list.Length; i++ ) {
          // The extension is lowercased first, so ".MHT" and ".mht" go to the same case.
          string ext = Path.GetExtension( source_f_list[i] ).ToLower();
					switch( ext ) {
						case ".mht":
						case ".mhtml":
							// An archive is listed only when no .htm or .html file with the same
							// base name sits beside it. For example, with page.mht and page.htm
							// both present, only page.htm appears in the list, through the default
							// branch.
							if( !File.Exists( Path.ChangeExtension( source_f_list[i], ".htm" ) ) &&
                    !File.Exists( Path.ChangeExtension( source_f_list[i], ".html" ) ) ) {
                  cbFileName.Properties.Items.Add( Path.GetFileName( source_f_list[i] ) );
                }
							break;
						default:
              cbFileName.Properties.Items.Add( Path.GetFileName( source_f_list[i] ) );
							break;
					}
				}
			}

      // SourceType is one-based relative to the combo: value 1 selects index 0 (file) and value 2
      // selects index 1 (link). Setting the index raises the handler that shows or hides the
      // matching controls.
      cbSourceType.SelectedIndex = ( int ) m_Selected.SourceType - 1;
      // If the stored name is not in the rebuilt list, IndexOf returns −1 and no file is selected.
      cbFileName.SelectedIndex = cbFileName.Properties.Items.IndexOf( m_Selected.FileName );
      btLink.Text = m_Selected.Link == null ? "" : m_Selected.Link.ToString();
      chUseProxy.Checked = m_Selected.UseProxy;
      cbProxyType.SelectedIndex = ( int ) m_Selected.ProxyType;
      txtProxyAddress.Text = m_Selected.ProxyAddress;
      txtProxyLogin.Text = m_Selected.ProxyLogin;
      txtProxyPassword.Text = m_Selected.ProxyPassword;
      spnProxyPort.Value = m_Selected.ProxyPort;
      // This runs after the checkbox assignment, so the final visibility of the proxy panel
      // follows the checkbox state.
      ProxyPanel.Visible = chUseProxy.Checked;
    }

    /// <summary>
    /// Rewrites SourceType from the index, so −1 (nothing selected) stores 0 and hides both the
    /// file controls and the link controls. Proxy options are offered only for a link.
    /// </summary>
    private void cbSourceType_SelectedIndexChanged( object sender, EventArgs e ) {
      int index = cbSourceType.SelectedIndex;
      m_Selected.SourceType = ( EWebFormSrcType ) ( index + 1 );

      lblFileName.Visible = index == 0;
      btnBrowse.Visible = index == 0;
      cbFileName.Visible = index == 0;

      lblLink.Visible = index == 1;
      btLink.Visible = index == 1;

      chUseProxy.Visible = index == 1;
      ProxyPanel.Visible = index == 1 && chUseProxy.Checked;
    }

    /// <summary>
    /// A missing link is first created as an empty user-string value, so ArgForm always has an
    /// argument to show and edit.
    /// </summary>
    private void btLink_ButtonPressed( object sender, ButtonPressedEventArgs e ) {
			if( m_Selected.Link == null ) {
        m_Selected.Link = new CArgument();
        m_Selected.Link.ArgType = EArgumentType.value;
        m_Selected.Link.VarType = EVarType.userstring;
        m_Selected.Link.Value = "";
			}

      ArgForm.Caption = Lang.Get( m_LangPref + "valuechoice", "Подстановка значения" );
      ArgForm.allowarg = EArgumentType.symbolvariable;
      ArgForm.allowvar = EVarType.userstring;
      ArgForm.ScriptH = this.ScriptH;
      ArgForm.SelectedArgument = m_Selected.Link;
      ArgForm.PrepareShowing();
      // Shown modally over the form's owner. The link and the box text are replaced only when the
      // user confirms a choice, and any failure in that step is logged rather than thrown.
      ArgForm.ShowDialog(this.Owner);

      if (ArgForm.IsSelected) {
        try {
          m_Selected.Link = ArgForm.SelectedArgument;
          btLink.Text = m_Selected.Link.ToString();
        } catch (Exception exc) {
          ClientStatic.Log("WebFormSource_ButtonEdit_Pressed", exc);
        }
      }
    }

    /// <summary>
    /// Copies the chosen page into the script's "_StaticWeb" folder and selects it. Any exception
    /// from the dialog, the copy or the registry is logged.
    /// </summary>
    private void btnBrowse_Click( object sender, EventArgs e ) {
			string filepath = "";
			try {
				OpenFileDialog sourceFileDialog = new OpenFileDialog();
        sourceFileDialog.Title = Lang.Get( m_LangPref + "selectfile", "Выберите файл-источник" );
				sourceFileDialog.ReadOnlyChecked = true;
				sourceFileDialog.Multiselect = false;
				sourceFileDialog.InitialDirectory = ClientStatic.Registry_GetString( "WebSourceLocalPath", LanvariaApp.Root );
				string webpages = Lang.Get( m_LangPref + "webpages", "Web-страницы" );
        sourceFileDialog.Filter = webpages + " (*.htm,*.html,*.xhtml,*.mht)|*.htm;*.html;*.xhtml;*.mht";
        if (sourceFileDialog.ShowDialog(this) == DialogResult.OK) {
          // Paths longer than 60 characters are rejected with a localized error in which the path
          // fills {0}. Nothing is copied in that case.
          if (sourceFileDialog.FileName.Length > 60)
          {
            string message = "Выбранный файл имеет слишком длинный путь:\n{0}\nДлина пути не должна превышать 60 символов";
            message = Lang.Get( m_LangPref + "notify.toolargepath", message );
            message = String.Format(message, sourceFileDialog.FileName);
            ClientStatic.Notify.ShowError(message);
            return;
          }
          filepath = sourceFileDialog.FileName;

          string sFileName = Path.GetFileName(filepath);
          string sDir = Path.Combine(ScriptH.LocalDirectory, "_StaticWeb");
          if (!Directory.Exists(sDir))
            Directory.CreateDirectory(sDir);
          // Overwrites a file of the same name that is already in "_StaticWeb".
          File.Copy(filepath, Path.Combine(sDir, sFileName), true);
          // For "C:\a\page.htm" this gives "C:\a\page.files". If that companion folder exists, it
          // is copied under the same name beside the page.
          string dir4mhtml = Path.ChangeExtension(filepath, "files");
          if (Directory.Exists(dir4mhtml))
            ClientStatic.DirectoryCopy(dir4mhtml, Path.Combine(ScriptH.LocalDirectory, "_StaticWeb", Path.GetFileName(dir4mhtml)));
          m_Selected.FileName = sFileName;
          // The name is added only if it is missing, so choosing the same file twice does not
          // create a duplicate entry. Selecting it raises cbFileName_SelectedValueChanged.
          if (!cbFileName.Properties.Items.Contains(sFileName))
            cbFileName.Properties.Items.Add(sFileName);
          cbFileName.SelectedIndex = cbFileName.Properties.Items.IndexOf(sFileName);
          // Remembers the folder so the next browse dialog opens there through InitialDirectory.
          ClientStatic.Registry_Set("WebSourceLocalPath", Path.GetDirectoryName(filepath));
        }
			} catch (Exception ex) {
				ClientStatic.Log( "SoundFilePlayForm BrowseBtn_Click,\r\n" +
													"\tfilepath = " + filepath + "\r\n" +
													"\tscriptpath = " + ScriptH.LocalAddress + "\r\n" +
													"\t", ex );
			}
		}

    /// <summary>
    /// The as-cast stores null when the selected item is not a string.
    /// </summary>
    private void cbFileName_SelectedValueChanged(object sender, EventArgs e) {
      m_Selected.FileName = cbFileName.SelectedItem as string;
    }

    /// <summary>
    /// The proxy fields are refreshed for the current proxy type each time the checkbox changes, so
    /// they match whatever cbProxyType last stored.
    /// </summary>
    private void chUseProxy_CheckedChanged(object sender, EventArgs e) {
      m_Selected.UseProxy = chUseProxy.Checked;

      ProxyPanel.Visible = chUseProxy.Checked;
      UpdateVisibleProxyFields(m_Selected.ProxyType);
    }

    private void cbProxyType_SelectedIndexChanged(object sender, EventArgs e) {
      // The index is cast directly to the enum, so −1 produces a value that matches no item.
      int index = cbProxyType.SelectedIndex;
      m_Selected.ProxyType = ( EProxyType ) index;

      UpdateVisibleProxyFields( m_Selected.ProxyType );
    }

    /// <summary>
    /// Address and port are shown only for the special type. Login and password stay hidden for
    /// every type, although the Selected getter still copies their fields.
    /// </summary>
    private void UpdateVisibleProxyFields( EProxyType selptype ) {
      bool isspecial = selptype == EProxyType.special;

      lblProxyAddress.Visible = isspecial;
      lblProxyPort.Visible = isspecial;
      txtProxyAddress.Visible = isspecial;
      spnProxyPort.Visible = isspecial;
      lblProxyLogin.Visible = false;
      lblProxyPassword.Visible = false;
      txtProxyLogin.Visible = false;
      txtProxyPassword.Visible = false;
    }

		#endregion

	}
}
