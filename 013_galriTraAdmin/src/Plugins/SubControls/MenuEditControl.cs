/*
 * Edits one user-menu entry held in a CPluginMenuModuleInfo, which is either a plugin-module form
 * or a web page address. The host first passes the available plugins to SetPlugins and then
 * assigns PluginMenu. The setter fills the editors, and the type, plugin and form combo handlers
 * show the matching panel, load the chosen plugin's forms and write identifiers back into the
 * shared m_PluginMenu object. While the setter runs, m_SelfInitializing stops those handlers from
 * overwriting stored identifiers. Reading PluginMenu copies the edited text back into the same
 * object, and the F2 and Esc buttons raise SaveChanges or CancelChanges for the host.
 */
#region using

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Plugins;
using lanvaria.Classes;

#endregion

namespace galriTra.Admin.Plugins.SubControls
{
	/// <summary>
	/// Реализует элемент управления для редактирования
	/// элемента пользовательского меню.
	/// </summary>
	public class MenuEditControl : UserControl
	{
#region components

		private Panel PanelInfo;
		private Panel PanelFill;
		private galriTra.Controls.lanvariaBevel Bevel2;
		private galriTra.Controls.lanvariaComboBox2 cbxType;
		private galriTra.Controls.lanvariaLabel lblInfo;
		private galriTra.Controls.lanvariaLabel lblMenu;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private Panel PanelBrowser;
		private galriTra.Controls.lanvariaLabel lblParamsBrowser;
		private galriTra.Controls.lanvariaLabel lblVars;
		private Panel PanelVarsBrowser;
		private galriTra.Controls.lanvariaRichEdit txtDescription;
		private galriTra.Controls.lanvariaLabel lblDescription;
		private System.ComponentModel.Container components = null;

		#endregion

		/// <summary>
		/// Создаётся ли новый пункт меню (как альтернатива - редактирование).
		/// </summary>
		private bool m_IsCreating = false;
		/// <summary>
		/// Флаг, указывающий, происходит ли на данный момент
		/// заполнение свойств данного элемента управления.
		/// </summary>
		private bool m_SelfInitializing = false;
		/// <summary>
		/// Текущий объект, содержащий свойства пункта меню
		/// плагина.
		/// </summary>
		private CPluginMenuModuleInfo m_PluginMenu;
		/// <summary>
		/// Область нажатия мыши в панели
		/// списка доступных переменных.
		/// </summary>
		private Rectangle m_PnlVarDownRect;
		/// <summary>
		/// Текущий список доступных плагинов.
		/// </summary>
		private ArrayList m_CurrentPlugins = null;

		/// <summary>
		/// Событие подтверждения изменений в данном элементе управления.
		/// </summary>
		public event MethodInvoker SaveChanges;
		/// <summary>
		/// Событие отмены изменений в данном элементе управления.
		/// </summary>
		public event MethodInvoker CancelChanges;
		/// <summary>
		/// Текущая цветовая схема данного элемента управления.
		/// </summary>
		private Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Light;

		/// <summary>
		/// Регион и значение переменной, соответствующей региону
		/// панели переменных.
		/// </summary>
		private Hashtable m_ZoneVars = new Hashtable();
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private galriTra.Controls.lanvariaTextEdit2 txtMenu;
		private galriTra.Controls.lanvariaTextEdit2 txtHeader;
		private galriTra.Controls.lanvariaTextEdit2 txtLink;
		private galriTra.Controls.lanvariaLabel lblLink;
		private Panel PanelPlugin;
		private galriTra.Controls.lanvariaLabel lblPlugin;
		private galriTra.Controls.lanvariaLabel lblPluginInfo;
		private galriTra.Controls.lanvariaComboBox2 cbxPlugin;
		private galriTra.Controls.lanvariaComboBox2 cbxForm;
		private galriTra.Controls.lanvariaLabel lblHelp;
		private galriTra.Controls.lanvariaTextEdit2 txtHelp;
		/// <summary>
		/// Префикс ключей локализации.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.plugins.";

		/// <summary>
		/// Создаёт интерфейс для редактирования элемента пользовательского меню.
		/// </summary>
		public MenuEditControl()
		{
			// Labels hold '#'-prefixed placeholder text until SetLanguage replaces it with
			// localized strings, so this call must follow control creation.
			InitializeComponent();
			SetLanguage();

			string str = "";
			str = Lang.Get( "cli.buttons.save", "Сохранить" );
			// The last argument is the tag that ButtonBar_OnButtonPressed switches on: 1 saves, 2
			// cancels.
			this.ButtonBar.RightButtons.Add( new Controls.ButtonProperty( str, "F2", Keys.F2, 1 ) );
			str = Lang.Get( "cli.buttons.cancel", "Отмена" );
			this.ButtonBar.RightButtons.Add( new Controls.ButtonProperty( str, "Esc", Keys.Escape, 2 ) );

			// Every editor is switched to m_ColorGroup, replacing the color groups set during
			// layout.
			this.txtHeader.UseColorGroup = true;
			this.txtHeader.ColorGroup = this.m_ColorGroup;
			this.txtMenu.UseColorGroup = true;
			this.txtMenu.ColorGroup = this.m_ColorGroup;
			this.txtDescription.UseColorGroup = true;
			this.txtDescription.ColorGroup = this.m_ColorGroup;
			this.txtLink.UseColorGroup = true;
			this.txtLink.ColorGroup = this.m_ColorGroup;
			this.txtHelp.UseColorGroup = true;
			this.txtHelp.ColorGroup = this.m_ColorGroup;
			this.cbxType.UseColorGroup = true;
			this.cbxType.ColorGroup = this.m_ColorGroup;
			this.cbxPlugin.UseColorGroup = true;
			this.cbxPlugin.ColorGroup = this.m_ColorGroup;
			this.cbxForm.UseColorGroup = true;
			this.cbxForm.ColorGroup = this.m_ColorGroup;
			this.ButtonBar.ColorGroup = this.m_ColorGroup;

			this.cbxType.Properties.Items.Clear();
			str = Lang.Get( m_LangPref + "sets.menutype.plugin", "Plugin-модуль" );
			// Items are CIntString pairs of enum value and caption; Module is added first and Web
			// second, so index 0 means Module.
			this.cbxType.Properties.Items.Add(
				new CIntString(
				(int) CPluginMenuModuleInfo.EMenuPluginType.Module, str ) );
			str = Lang.Get( m_LangPref + "sets.menutype.web", "Веб-страница" );
			this.cbxType.Properties.Items.Add(
				new CIntString(
				(int) CPluginMenuModuleInfo.EMenuPluginType.Web, str ) );
			// This can run cbxType_SelectedIndexChanged before any entry is assigned; the handler
			// tolerates a null m_PluginMenu, and the plugin list stays empty until SetPlugins and
			// the PluginMenu setter run.
			this.cbxType.SelectedIndex = 0;
		}

		/// <summary>
		/// Освобождает все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

#region Designer generated code
		private void InitializeComponent()
		{
			this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
			this.PanelInfo = new System.Windows.Forms.Panel();
			this.txtDescription = new galriTra.Controls.lanvariaRichEdit();
			this.lblDescription = new galriTra.Controls.lanvariaLabel();
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.cbxType = new galriTra.Controls.lanvariaComboBox2();
			this.Bevel2 = new galriTra.Controls.lanvariaBevel();
			this.txtMenu = new galriTra.Controls.lanvariaTextEdit2();
			this.lblInfo = new galriTra.Controls.lanvariaLabel();
			this.lblMenu = new galriTra.Controls.lanvariaLabel();
			this.txtHeader = new galriTra.Controls.lanvariaTextEdit2();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.PanelFill = new System.Windows.Forms.Panel();
			this.PanelBrowser = new System.Windows.Forms.Panel();
			this.PanelVarsBrowser = new System.Windows.Forms.Panel();
			this.txtLink = new galriTra.Controls.lanvariaTextEdit2();
			this.lblParamsBrowser = new galriTra.Controls.lanvariaLabel();
			this.lblLink = new galriTra.Controls.lanvariaLabel();
			this.lblVars = new galriTra.Controls.lanvariaLabel();
			this.lblHelp = new galriTra.Controls.lanvariaLabel();
			this.txtHelp = new galriTra.Controls.lanvariaTextEdit2();
			this.PanelPlugin = new System.Windows.Forms.Panel();
			this.lblPlugin = new galriTra.Controls.lanvariaLabel();
			this.lblPluginInfo = new galriTra.Controls.lanvariaLabel();
			this.cbxPlugin = new galriTra.Controls.lanvariaComboBox2();
			this.cbxForm = new galriTra.Controls.lanvariaComboBox2();
			this.PanelInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxType.Properties)).BeginInit();
			this.PanelFill.SuspendLayout();
			this.PanelBrowser.SuspendLayout();
			this.PanelPlugin.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxPlugin.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxForm.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// ButtonBar
			// 
			this.ButtonBar.BackColor = System.Drawing.Color.White;
			this.ButtonBar.ButtonHeight = 24;
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Location = new System.Drawing.Point(0, 381);
			this.ButtonBar.MaxWidth = 110;
			this.ButtonBar.Name = "ButtonBar";
			this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.ButtonBar.Size = new System.Drawing.Size(616, 59);
			this.ButtonBar.TabIndex = 0;
			this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
			// 
			// PanelInfo
			// 
			this.PanelInfo.Controls.Add(this.txtDescription);
			this.PanelInfo.Controls.Add(this.lblDescription);
			this.PanelInfo.Controls.Add(this.lblType);
			this.PanelInfo.Controls.Add(this.cbxType);
			this.PanelInfo.Controls.Add(this.Bevel2);
			this.PanelInfo.Controls.Add(this.txtMenu);
			this.PanelInfo.Controls.Add(this.lblInfo);
			this.PanelInfo.Controls.Add(this.lblMenu);
			this.PanelInfo.Controls.Add(this.txtHeader);
			this.PanelInfo.Controls.Add(this.lblHeader);
			this.PanelInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.PanelInfo.Location = new System.Drawing.Point(0, 0);
			this.PanelInfo.Name = "PanelInfo";
			this.PanelInfo.Size = new System.Drawing.Size(616, 192);
			this.PanelInfo.TabIndex = 1;
			// 
			// txtDescription
			// 
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDescription.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtDescription.ColorGroup = galriTra.Controls.EColorGroup.Light;
			this.txtDescription.Location = new System.Drawing.Point(192, 96);
			this.txtDescription.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(408, 56);
			this.txtDescription.TabIndex = 3;
			this.txtDescription.UseColorGroup = true;
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDescription.ForeColor = System.Drawing.Color.Gray;
			this.lblDescription.Location = new System.Drawing.Point(24, 99);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(66, 16);
			this.lblDescription.TabIndex = 9;
			this.lblDescription.Text = "#Описание:";
			// 
			// lblType
			// 
			this.lblType.AutoSize = true;
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblType.ForeColor = System.Drawing.Color.Gray;
			this.lblType.Location = new System.Drawing.Point(24, 163);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(33, 16);
			this.lblType.TabIndex = 8;
			this.lblType.Text = "#Тип:";
			// 
			// cbxType
			// 
			this.cbxType.EditValue = "";
			this.cbxType.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxType.Location = new System.Drawing.Point(192, 160);
			this.cbxType.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxType.Name = "cbxType";
			this.cbxType.Properties.AllowFocused = false;
			this.cbxType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxType.Properties.Appearance.Options.UseFont = true;
			this.cbxType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxType.Properties.AutoHeight = false;
			this.cbxType.Properties.DropDownRows = 20;
			this.cbxType.Properties.ShowPopupShadow = false;
			this.cbxType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxType.Size = new System.Drawing.Size(200, 19);
			this.cbxType.TabIndex = 4;
			this.cbxType.UseLeftDots = false;
			this.cbxType.SelectedIndexChanged += new System.EventHandler(this.cbxType_SelectedIndexChanged);
			// 
			// Bevel2
			// 
			this.Bevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel2.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.Bevel2.LineColor = System.Drawing.Color.Black;
			this.Bevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel2.LineMargin = 0;
			this.Bevel2.Location = new System.Drawing.Point(16, 189);
			this.Bevel2.Name = "Bevel2";
			this.Bevel2.Size = new System.Drawing.Size(584, 2);
			this.Bevel2.TabIndex = 6;
			this.Bevel2.Text = "lanvariaBevel1";
			// 
			// txtMenu
			// 
			this.txtMenu.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtMenu.AutoSize = false;
			this.txtMenu.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtMenu.ColorGroup = galriTra.Controls.EColorGroup.Light;
			this.txtMenu.EditValue = "";
			this.txtMenu.Location = new System.Drawing.Point(192, 39);
			this.txtMenu.MainColor = System.Drawing.Color.Empty;
			this.txtMenu.Name = "txtMenu";
			this.txtMenu.SelectionLength = 0;
			this.txtMenu.SelectionStart = 0;
			this.txtMenu.Size = new System.Drawing.Size(408, 19);
			this.txtMenu.TabIndex = 1;
			this.txtMenu.UseColorGroup = true;
			// 
			// lblInfo
			// 
			this.lblInfo.AutoSize = true;
			this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.ForeColor = System.Drawing.Color.Black;
			this.lblInfo.Location = new System.Drawing.Point(16, 16);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(51, 16);
			this.lblInfo.TabIndex = 3;
			this.lblInfo.Text = "#Общее:";
			// 
			// lblMenu
			// 
			this.lblMenu.AutoSize = true;
			this.lblMenu.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMenu.ForeColor = System.Drawing.Color.Gray;
			this.lblMenu.Location = new System.Drawing.Point(24, 43);
			this.lblMenu.Name = "lblMenu";
			this.lblMenu.Size = new System.Drawing.Size(145, 16);
			this.lblMenu.TabIndex = 2;
			this.lblMenu.Text = "#Название пункта в меню:";
			// 
			// txtHeader
			// 
			this.txtHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHeader.AutoSize = false;
			this.txtHeader.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtHeader.ColorGroup = galriTra.Controls.EColorGroup.Light;
			this.txtHeader.EditValue = "";
			this.txtHeader.Location = new System.Drawing.Point(192, 68);
			this.txtHeader.MainColor = System.Drawing.Color.Empty;
			this.txtHeader.Name = "txtHeader";
			this.txtHeader.SelectionLength = 0;
			this.txtHeader.SelectionStart = 0;
			this.txtHeader.Size = new System.Drawing.Size(408, 19);
			this.txtHeader.TabIndex = 2;
			this.txtHeader.UseColorGroup = true;
			// 
			// lblHeader
			// 
			this.lblHeader.AutoSize = true;
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.ForeColor = System.Drawing.Color.Gray;
			this.lblHeader.Location = new System.Drawing.Point(24, 71);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(68, 16);
			this.lblHeader.TabIndex = 2;
			this.lblHeader.Text = "#Заголовок:";
			// 
			// PanelFill
			// 
			this.PanelFill.Controls.Add(this.PanelBrowser);
			this.PanelFill.Controls.Add(this.PanelPlugin);
			this.PanelFill.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelFill.Location = new System.Drawing.Point(0, 192);
			this.PanelFill.Name = "PanelFill";
			this.PanelFill.Size = new System.Drawing.Size(616, 189);
			this.PanelFill.TabIndex = 2;
			// 
			// PanelBrowser
			// 
			this.PanelBrowser.Controls.Add(this.PanelVarsBrowser);
			this.PanelBrowser.Controls.Add(this.txtLink);
			this.PanelBrowser.Controls.Add(this.lblParamsBrowser);
			this.PanelBrowser.Controls.Add(this.lblLink);
			this.PanelBrowser.Controls.Add(this.lblVars);
			this.PanelBrowser.Controls.Add(this.lblHelp);
			this.PanelBrowser.Controls.Add(this.txtHelp);
			this.PanelBrowser.Location = new System.Drawing.Point(0, 0);
			this.PanelBrowser.Name = "PanelBrowser";
			this.PanelBrowser.Size = new System.Drawing.Size(616, 176);
			this.PanelBrowser.TabIndex = 0;
			this.PanelBrowser.Visible = false;
			// 
			// PanelVarsBrowser
			// 
			this.PanelVarsBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.PanelVarsBrowser.Location = new System.Drawing.Point(192, 68);
			this.PanelVarsBrowser.Name = "PanelVarsBrowser";
			this.PanelVarsBrowser.Size = new System.Drawing.Size(408, 72);
			this.PanelVarsBrowser.TabIndex = 5;
			this.PanelVarsBrowser.Click += new System.EventHandler(this.PanelVarsBrowser_Click);
			this.PanelVarsBrowser.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PanelVarsBrowser_MouseUp);
			this.PanelVarsBrowser.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelVarsBrowser_Paint);
			this.PanelVarsBrowser.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanelVarsBrowser_MouseDown);
			// 
			// txtLink
			// 
			this.txtLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtLink.AutoSize = false;
			this.txtLink.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtLink.ColorGroup = galriTra.Controls.EColorGroup.Light;
			this.txtLink.EditValue = "";
			this.txtLink.Location = new System.Drawing.Point(192, 39);
			this.txtLink.MainColor = System.Drawing.Color.Empty;
			this.txtLink.Name = "txtLink";
			this.txtLink.SelectionLength = 0;
			this.txtLink.SelectionStart = 0;
			this.txtLink.Size = new System.Drawing.Size(408, 19);
			this.txtLink.TabIndex = 10;
			this.txtLink.UseColorGroup = true;
			// 
			// lblParamsBrowser
			// 
			this.lblParamsBrowser.AutoSize = true;
			this.lblParamsBrowser.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblParamsBrowser.ForeColor = System.Drawing.Color.Black;
			this.lblParamsBrowser.Location = new System.Drawing.Point(16, 16);
			this.lblParamsBrowser.Name = "lblParamsBrowser";
			this.lblParamsBrowser.Size = new System.Drawing.Size(71, 16);
			this.lblParamsBrowser.TabIndex = 3;
			this.lblParamsBrowser.Text = "#Адресация:";
			// 
			// lblLink
			// 
			this.lblLink.AutoSize = true;
			this.lblLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLink.ForeColor = System.Drawing.Color.Gray;
			this.lblLink.Location = new System.Drawing.Point(24, 43);
			this.lblLink.Name = "lblLink";
			this.lblLink.Size = new System.Drawing.Size(168, 16);
			this.lblLink.TabIndex = 2;
			this.lblLink.Text = "#Адрес страницы веб-сервиса:";
			// 
			// lblVars
			// 
			this.lblVars.AutoSize = true;
			this.lblVars.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblVars.ForeColor = System.Drawing.Color.Gray;
			this.lblVars.Location = new System.Drawing.Point(24, 71);
			this.lblVars.Name = "lblVars";
			this.lblVars.Size = new System.Drawing.Size(142, 16);
			this.lblVars.TabIndex = 2;
			this.lblVars.Text = "#Доступные переменные:";
			// 
			// lblHelp
			// 
			this.lblHelp.AutoSize = true;
			this.lblHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHelp.ForeColor = System.Drawing.Color.Gray;
			this.lblHelp.Location = new System.Drawing.Point(24, 152);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(92, 16);
			this.lblHelp.TabIndex = 2;
			this.lblHelp.Text = "#Адрес справки:";
			// 
			// txtHelp
			// 
			this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHelp.AutoSize = false;
			this.txtHelp.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.txtHelp.ColorGroup = galriTra.Controls.EColorGroup.Light;
			this.txtHelp.EditValue = "";
			this.txtHelp.Location = new System.Drawing.Point(192, 149);
			this.txtHelp.MainColor = System.Drawing.Color.Empty;
			this.txtHelp.Name = "txtHelp";
			this.txtHelp.SelectionLength = 0;
			this.txtHelp.SelectionStart = 0;
			this.txtHelp.Size = new System.Drawing.Size(408, 19);
			this.txtHelp.TabIndex = 11;
			this.txtHelp.UseColorGroup = true;
			// 
			// PanelPlugin
			// 
			this.PanelPlugin.Controls.Add(this.lblPlugin);
			this.PanelPlugin.Controls.Add(this.lblPluginInfo);
			this.PanelPlugin.Controls.Add(this.cbxPlugin);
			this.PanelPlugin.Controls.Add(this.cbxForm);
			this.PanelPlugin.Location = new System.Drawing.Point(0, 32);
			this.PanelPlugin.Name = "PanelPlugin";
			this.PanelPlugin.Size = new System.Drawing.Size(616, 152);
			this.PanelPlugin.TabIndex = 1;
			this.PanelPlugin.Visible = false;
			// 
			// lblPlugin
			// 
			this.lblPlugin.AutoSize = true;
			this.lblPlugin.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPlugin.ForeColor = System.Drawing.Color.Gray;
			this.lblPlugin.Location = new System.Drawing.Point(24, 43);
			this.lblPlugin.Name = "lblPlugin";
			this.lblPlugin.Size = new System.Drawing.Size(145, 16);
			this.lblPlugin.TabIndex = 2;
			this.lblPlugin.Text = "#Внешний модуль (plugin):";
			// 
			// lblPluginInfo
			// 
			this.lblPluginInfo.AutoSize = true;
			this.lblPluginInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPluginInfo.ForeColor = System.Drawing.Color.Black;
			this.lblPluginInfo.Location = new System.Drawing.Point(16, 16);
			this.lblPluginInfo.Name = "lblPluginInfo";
			this.lblPluginInfo.Size = new System.Drawing.Size(90, 16);
			this.lblPluginInfo.TabIndex = 3;
			this.lblPluginInfo.Text = "#Выбор формы:";
			// 
			// cbxPlugin
			// 
			this.cbxPlugin.EditValue = "";
			this.cbxPlugin.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxPlugin.Location = new System.Drawing.Point(192, 40);
			this.cbxPlugin.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxPlugin.Name = "cbxPlugin";
			this.cbxPlugin.Properties.AllowFocused = false;
			this.cbxPlugin.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxPlugin.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxPlugin.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxPlugin.Properties.Appearance.Options.UseFont = true;
			this.cbxPlugin.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxPlugin.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxPlugin.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxPlugin.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxPlugin.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxPlugin.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxPlugin.Properties.AutoHeight = false;
			this.cbxPlugin.Properties.DropDownRows = 20;
			this.cbxPlugin.Properties.ShowPopupShadow = false;
			this.cbxPlugin.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxPlugin.Size = new System.Drawing.Size(200, 19);
			this.cbxPlugin.TabIndex = 20;
			this.cbxPlugin.UseLeftDots = false;
			this.cbxPlugin.SelectedIndexChanged += new System.EventHandler(this.cbxPlugin_SelectedIndexChanged);
			// 
			// cbxForm
			// 
			this.cbxForm.EditValue = "";
			this.cbxForm.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
			this.cbxForm.Location = new System.Drawing.Point(192, 68);
			this.cbxForm.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxForm.Name = "cbxForm";
			this.cbxForm.Properties.AllowFocused = false;
			this.cbxForm.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxForm.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxForm.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxForm.Properties.Appearance.Options.UseFont = true;
			this.cbxForm.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxForm.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxForm.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxForm.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxForm.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.cbxForm.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxForm.Properties.AutoHeight = false;
			this.cbxForm.Properties.DropDownRows = 20;
			this.cbxForm.Properties.ShowPopupShadow = false;
			this.cbxForm.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxForm.Size = new System.Drawing.Size(200, 19);
			this.cbxForm.TabIndex = 21;
			this.cbxForm.UseLeftDots = false;
			this.cbxForm.SelectedIndexChanged += new System.EventHandler(this.cbxForm_SelectedIndexChanged);
			// 
			// MenuEditControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.PanelFill);
			this.Controls.Add(this.PanelInfo);
			this.Controls.Add(this.ButtonBar);
			this.Name = "MenuEditControl";
			this.Size = new System.Drawing.Size(616, 440);
			this.PanelInfo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxType.Properties)).EndInit();
			this.PanelFill.ResumeLayout(false);
			this.PanelBrowser.ResumeLayout(false);
			this.PanelPlugin.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxPlugin.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxForm.Properties)).EndInit();
			this.ResumeLayout(false);
		}
#endregion

		/// <summary>
		/// Устанавливает локализованные подписи.
		/// </summary>
		private void SetLanguage()
		{
			this.lblDescription.Text = Lang.Get( m_LangPref + "labels.mdescription", "Описание:" );
			this.lblType.Text = Lang.Get( m_LangPref + "labels.mtype", "Тип:" );
			this.lblInfo.Text = Lang.Get( m_LangPref + "labels.mcommon", "Общее:" );
			this.lblMenu.Text = Lang.Get( m_LangPref + "labels.mmenuname", "Название пункта в меню:" );
			this.lblHeader.Text = Lang.Get( m_LangPref + "labels.mheader", "Заголовок:" );
			this.lblParamsBrowser.Text = Lang.Get( m_LangPref + "labels.maddressing", "Адресация:" );
			this.lblLink.Text = Lang.Get( m_LangPref + "labels.maddress", "Адрес страницы веб-сервиса:" );
			this.lblVars.Text = Lang.Get( m_LangPref + "labels.mvars", "Доступные переменные:" );
			this.lblPlugin.Text = Lang.Get( m_LangPref + "labels.mpluginmodule", "Внешний модуль (plugin):" );
			this.lblPluginInfo.Text = Lang.Get( m_LangPref + "labels.mpluginform", "Выбор формы:" );
			this.lblHelp.Text = Lang.Get( m_LangPref + "labels.mhelplink", "Адрес справки:" );
		}

		/// <summary>
		/// Создаётся ли новый пункт меню.
		/// </summary>
		public bool IsCreating
		{
			get { return m_IsCreating; }
		}

		/// <summary>
		/// Редактируемый пункт меню.
		/// </summary>
		public CPluginMenuModuleInfo PluginMenu
		{
			get
			{
				// The getter writes into the object given to the setter, so the setter must have
				// run first; text fields are copied back on every read.
				m_PluginMenu.MenuItemText = this.txtMenu.Text;
				m_PluginMenu.Description = this.txtDescription.Editor.Text;
				m_PluginMenu.StartHeaderText = this.txtHeader.Text;
				switch( m_PluginMenu.Type )
				{
					// Only web entries take the address and help link from the text boxes; module
					// entries keep the AddressString and HelpLink written by
					// cbxForm_SelectedIndexChanged.
					case CPluginMenuModuleInfo.EMenuPluginType.Web:
						m_PluginMenu.AddressString = this.txtLink.Text;
						m_PluginMenu.HelpLink = this.txtHelp.Text;
						break;
					case CPluginMenuModuleInfo.EMenuPluginType.Module:
						break;
				}
				// Every entry read here is marked visible to all by default, whatever value it
				// arrived with.
				m_PluginMenu.VisibleAllDefault = true;
				return m_PluginMenu;
			}
			set
			{
				// Set before any control changes so the combo handlers triggered below do not
				// reset IdPlugin, IdForm or AddressString.
				m_SelfInitializing = true;
				m_PluginMenu = value;
				// An entry whose Id is Guid.Empty counts as new; IsCreating reports this to the
				// host.
				m_IsCreating = ( m_PluginMenu.Id == Guid.Empty );

				this.txtMenu.Text = m_PluginMenu.MenuItemText;
				this.txtHeader.Text = m_PluginMenu.StartHeaderText;
				this.txtDescription.Editor.Text = m_PluginMenu.Description;
				// Cleared first so a web address from a previously edited entry does not remain
				// when a module entry is loaded.
				this.txtLink.Text = "";
				this.txtHelp.Text = "";

				// The selection is dropped before clearing, so the plugin handler runs with no
				// item and empties the form list.
				this.cbxPlugin.SelectedIndex = -1;
				this.cbxPlugin.Properties.Items.Clear();
				if( m_CurrentPlugins != null )
				{
					for( int i = 0; i < m_CurrentPlugins.Count; i++ )
					{
						CPluginInfo plugin = m_CurrentPlugins[ i ] as CPluginInfo;
						this.cbxPlugin.Properties.Items.Add( plugin );
					}
				}

				// The lookup item has empty text, so finding the entry depends on how CIntString
				// compares items; if none matches, IndexOf gives -1 and no type is selected.
				this.cbxType.SelectedIndex = this.cbxType.Properties.Items.IndexOf(
					new CIntString( (int) m_PluginMenu.Type, "" ) );

				switch( m_PluginMenu.Type )
				{
					case CPluginMenuModuleInfo.EMenuPluginType.Module:
						// Selecting the stored plugin makes cbxPlugin_SelectedIndexChanged fill
						// cbxForm with that plugin's forms, which the next loop searches; if no
						// plugin matches, cbxForm stays empty and no form is selected.
						for( int i = 0; i < this.cbxPlugin.Properties.Items.Count; i++ )
						{
							CPluginInfo plugin = this.cbxPlugin.Properties.Items[ i ] as CPluginInfo;
							if( plugin.Id == m_PluginMenu.IdPlugin )
							{
								this.cbxPlugin.SelectedItem = plugin;
								break;
							}
						}
						for( int i = 0; i < this.cbxForm.Properties.Items.Count; i++ )
						{
							CPluginFormInfo form = this.cbxForm.Properties.Items[ i ] as CPluginFormInfo;
							if( form.Id == m_PluginMenu.IdForm )
							{
								this.cbxForm.SelectedItem = form;
								break;
							}
						}
						break;
					case CPluginMenuModuleInfo.EMenuPluginType.Web:
						this.txtLink.Text = m_PluginMenu.AddressString;
						this.txtHelp.Text = m_PluginMenu.HelpLink;
						break;
				}

				// Both Focus and ActiveControl are set so the menu name box receives input once
				// the control is shown.
				this.txtMenu.Focus();
				this.ActiveControl = this.txtMenu;
				// From here on, user changes in the combos update m_PluginMenu again.
				m_SelfInitializing = false;
			}
		}

		private void ButtonBar_OnButtonPressed( object Tag )
		{
			// Tag is the value passed to ButtonProperty in the constructor; other tags are
			// ignored, and each event is raised only when a handler is attached.
			switch( (int) Tag )
			{
				case 1:
					if( SaveChanges != null )
						SaveChanges();
					break;
				case 2:
					if( CancelChanges != null )
						CancelChanges();
					break;
			}
		}

		/// <summary>
		/// Рисует одну строку списка переменных и запоминает её область.
		/// </summary>
		private void DrawVariable( Graphics graphics, Font font, int top, string variable, string description )
		{
			// Each row is 17 pixels high and rows are 16 apart, so neighbouring zones share one
			// pixel row. Example: a name measuring 70.4 pixels gives a name box 72 wide; on the
			// 408-pixel panel the description box starts at 72 and is 408 - 70 - 10 = 328 wide, so
			// the stored zone runs from x 0 to 400.
			SizeF size = graphics.MeasureString( variable, this.PanelVarsBrowser.Font );
			Rectangle varRect = new Rectangle( 0, top, (int) size.Width + 2, 17 );
			Rectangle descrRect = new Rectangle( (int) size.Width + 2, top,
				this.PanelVarsBrowser.Width - (int) size.Width - 10, 17 );
			graphics.DrawString( variable, font, Brushes.Black, varRect, ClientStatic.SF_NearFar_dots );
			graphics.DrawString( " - " + description, font, Brushes.Gray, descrRect, ClientStatic.SF_NearFar_dots );
			// The key covers both name and description, so a click anywhere on the row picks the
			// variable; an equal rectangle on a later paint replaces the old entry.
			m_ZoneVars[ new Rectangle( varRect.Left, varRect.Top, descrRect.Right - varRect.Left, varRect.Height ) ] = variable;
		}

		private void PanelVarsBrowser_Paint( object sender, PaintEventArgs e )
		{
			try
			{
				// Zones are rebuilt on each paint so hit testing matches what is currently drawn.
				m_ZoneVars.Clear();
				Font font = this.PanelVarsBrowser.Font;
				int top = 0;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				DrawVariable( e.Graphics, font, top, "[user_guid]",
					Lang.Get( m_LangPref + "sets.vardescr.user_guid", "идентификатор пользователя" ) );
				// Rows land at 0, 16, 32 and 48 pixels, within the panel's 72-pixel height.
				top += 16;
				DrawVariable( e.Graphics, font, top, "[user_login]",
					Lang.Get( m_LangPref + "sets.vardescr.user_login", "имя учетной записи пользователя" ) );
				top += 16;
				DrawVariable( e.Graphics, font, top, "[user_pass]",
					Lang.Get( m_LangPref + "sets.vardescr.user_pass", "пароль пользователя" ) );
				top += 16;
				DrawVariable( e.Graphics, font, top, "[user_name]",
					Lang.Get( m_LangPref + "sets.vardescr.user_name", "имя пользователя" ) );
			}
			catch( Exception ex )
			{
				// Exceptions are logged rather than rethrown, so a failed paint does not propagate
				// out of the Paint handler.
				ClientStatic.Log( ex );
			}
		}

		private void PanelVarsBrowser_Click( object sender, EventArgs e )
		{
		}

		private void PanelVarsBrowser_MouseDown( object sender, MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left )
			{
				// A 1x1 box at the pointer inflated by 3 on each side becomes a 7x7 box starting
				// at (X-3, Y-3).
				m_PnlVarDownRect = new Rectangle( e.X, e.Y, 1, 1 );
				m_PnlVarDownRect.Inflate( 3, 3 );
			}
		}

		private void PanelVarsBrowser_MouseUp( object sender, MouseEventArgs e )
		{
			try
			{
				if( m_ZoneVars != null )
				{
					// Only the release position is tested. On the pixel row shared by two zones,
					// which variable wins depends on Hashtable enumeration order.
					foreach( DictionaryEntry entry in m_ZoneVars )
					{
						Rectangle zone = (Rectangle) entry.Key;
						if( zone.Contains( e.X, e.Y ) )
						{
							string variable = entry.Value as string;
							int start = this.txtLink.SelectionStart;
							int length = this.txtLink.SelectionLength;
							string text = this.txtLink.Text;
							this.txtLink.Text = text.Substring( 0, start ) + variable
								+ text.Substring( start + length, text.Length - start - length );
							this.txtLink.SelectionStart = start + variable.Length;
							this.txtLink.SelectionLength = 0;
							break;
						}
					}
				}
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
			// Reset to a 1x1 box outside the panel after each release, whether or not a variable
			// was inserted.
			m_PnlVarDownRect = new Rectangle( -1, -1, 1, 1 );
		}

		private void cbxType_SelectedIndexChanged( object sender, EventArgs e )
		{
			// An empty or non-CIntString selection leaves everything unchanged.
			CIntString item = this.cbxType.SelectedItem as CIntString;
			if( item == null )
				return;

			CPluginMenuModuleInfo.EMenuPluginType type = (CPluginMenuModuleInfo.EMenuPluginType) item.Id;
			// m_PluginMenu is null before the first assignment, for example while the constructor
			// runs.
			if( m_PluginMenu != null )
				m_PluginMenu.Type = type;

			switch( type )
			{
				case CPluginMenuModuleInfo.EMenuPluginType.Module:
					// The plugin list is rebuilt from m_CurrentPlugins each time Module is chosen,
					// dropping any earlier plugin selection.
					this.cbxPlugin.SelectedIndex = -1;
					this.cbxPlugin.Properties.Items.Clear();
					if( m_CurrentPlugins != null )
					{
						for( int i = 0; i < m_CurrentPlugins.Count; i++ )
						{
							CPluginInfo plugin = m_CurrentPlugins[ i ] as CPluginInfo;
							this.cbxPlugin.Properties.Items.Add( plugin );
						}
					}
					// Only one of the two panels is shown at a time, and the shown one is docked
					// to fill the area below the common fields.
					this.PanelPlugin.Dock = DockStyle.Fill;
					this.PanelPlugin.Visible = true;
					this.PanelBrowser.Visible = false;
					break;
				case CPluginMenuModuleInfo.EMenuPluginType.Web:
					this.PanelBrowser.Dock = DockStyle.Fill;
					this.PanelBrowser.Visible = true;
					this.PanelPlugin.Visible = false;
					break;
			}
		}

		private void cbxPlugin_SelectedIndexChanged( object sender, EventArgs e )
		{
			CPluginInfo plugin = this.cbxPlugin.SelectedItem as CPluginInfo;
			// The form list always follows the chosen plugin, so it is emptied first; with no
			// plugin selected it stays empty.
			this.cbxForm.SelectedIndex = -1;
			this.cbxForm.Properties.Items.Clear();
			if( !m_SelfInitializing )
				m_PluginMenu.IdPlugin = Guid.Empty;
			if( plugin == null )
				return;

			// Repaints now, before the plugin load below.
			this.Refresh();
			if( !m_SelfInitializing )
				m_PluginMenu.IdPlugin = plugin.Id;

			bool loaderExisted = false;
			// An already loaded plugin is reused; otherwise it is loaded from BasePath combined
			// with the plugin's relative path, using the default load type and the plugin's log
			// mode.
			PluginLoader loader = PluginWrapper.GetPluginLoader( plugin.Id );
			if( loader == null )
			{
				int loadType = PluginWrapper.DefaultRegLoadType;
				string path = Path.Combine( PluginWrapper.BasePath, plugin.Path );
				loader = PluginWrapper.GetPluginLoader( path, loadType, (int) plugin.LogMode );
			}
			else
			{
				loaderExisted = true;
			}

			// If the plugin cannot be loaded on this machine, a localized warning is shown and no
			// forms are listed.
			if( loader == null )
			{
				string message = "Выбранный внешний модуль отсутствует на клиентском компьютере.\nНеобходимо произвести обновление.";
				message = Lang.Get( m_LangPref + "notify.notfound", message );
				ClientStatic.Notify.ShowWarning( message );
				return;
			}

			ArrayList forms = GetFormsFromModule( plugin.Id );
			for( int i = 0; i < forms.Count; i++ )
			{
				CPluginFormInfo form = forms[ i ] as CPluginFormInfo;
				this.cbxForm.Properties.Items.Add( form );
			}

			// A loader created only to read the form list is unloaded again; a loader that existed
			// before is left loaded.
			if( !loaderExisted )
				PluginWrapper.Unload( loader );
		}

		private void cbxForm_SelectedIndexChanged( object sender, EventArgs e )
		{
			CPluginInfo plugin = this.cbxPlugin.SelectedItem as CPluginInfo;
			CPluginFormInfo form = this.cbxForm.SelectedItem as CPluginFormInfo;
			// Changing the form first clears the stored form and address, so a new choice starts
			// from empty values.
			if( !m_SelfInitializing )
			{
				m_PluginMenu.IdForm = Guid.Empty;
				m_PluginMenu.AddressString = "";
			}
			if( plugin == null || form == null )
				return;

			if( !m_SelfInitializing )
			{
				m_PluginMenu.IdForm = form.Id;
				// For module entries the address holds a readable label: plugin "Sales" with form
				// "Orders" gives "Sales / Orders".
				m_PluginMenu.AddressString = plugin.Name + " / " + form.Name;
				m_PluginMenu.HelpLink = form.HelpLink;
			}
		}

		/// <summary>
		/// Возвращает список форм CRM-модуля, описанных внешним модулем.
		/// </summary>
		private ArrayList GetFormsFromModule( Guid idmodule )
		{
			// Returns null when no loader is registered for the id, and an empty list when the XML
			// yields no sets.
			PluginLoader loader = PluginWrapper.GetPluginLoader( idmodule );
			if( loader == null )
				return null;

			ArrayList result = new ArrayList();
			string formsXml = loader.GetForms();
			CMapperXmlItemSetCollection sets = CMapperXmlItemSetCollection.FromXml( formsXml );
			if( sets == null )
				return result;

			// Each set describes one form; keys are matched case-insensitively, with several
			// aliases accepted.
			for( int i = 0; i < sets.Count; i++ )
			{
				CMapperXmlItemSet set = sets[ i ];
				CPluginFormInfo form = new CPluginFormInfo();
				try
				{
					for( int j = 0; j < set.Count; j++ )
					{
						CMapperXmlItem item = set[ j ];
						string value = "";
						string name = "";
						switch( item.Key.ToLower() )
						{
							case "id":
								value = CMapperXmlItem.GetValueName( item );
								// A malformed identifier throws here; the catch below logs it with
								// the whole XML and skips only this form.
								form.Id = new Guid( value );
								break;
							case "name":
							case "caption":
								value = CMapperXmlItem.GetNameValue( item );
								form.Name = value;
								break;
							case "description":
							case "descr":
							case "desc":
								value = CMapperXmlItem.GetNameValue( item );
								form.Description = value;
								break;
							case "helplink":
							case "help":
								value = CMapperXmlItem.GetNameValue( item );
								form.HelpLink = value;
								break;
							case "control":
							case "controltype":
								value = CMapperXmlItem.GetValueName( item ).ToLower();
								name = CMapperXmlItem.GetNameValue( item ).ToLower();
								double number = 0d;
								// A numeric value is truncated, so "2.7" gives 2; otherwise
								// "control" maps to 1 and "form" to 0, and any other value leaves
								// ControlType unchanged.
								if( double.TryParse( value, NumberStyles.Any, null, out number ) )
									form.ControlType = (int) number;
								else if( value == "control" )
									form.ControlType = 1;
								else if( value == "form" )
									form.ControlType = 0;
								break;
							case "module":
							case "moduletype":
								value = CMapperXmlItem.GetValueName( item ).ToLower();
								name = CMapperXmlItem.GetNameValue( item ).ToLower();
								// The value is checked first, and the name only when the value is
								// empty; any other combination gives -1, and only forms with
								// ModuleType 1 reach the result.
								if( value == "1" || value == "crm" || value == "module" )
									form.ModuleType = 1;
								else if( string.IsNullOrEmpty( value )
									&& ( name == "1" || name == "crm" || name == "module" ) )
									form.ModuleType = 1;
								else
									form.ModuleType = -1;
								break;
						}
					}
					if( form.ModuleType == 1 )
						result.Add( form );
				}
				catch( Exception ex )
				{
					ClientStatic.Log( ex.ToString() + "\nПолучение информации о формах:\n" + formsXml );
				}
			}
			return result;
		}

		/// <summary>
		/// Устанавливает список доступных плагинов.
		/// </summary>
		public void SetPlugins( ArrayList list )
		{
			// The list is kept by reference and read only when the type or the edited entry is
			// set, so it must be supplied before PluginMenu is assigned.
			m_CurrentPlugins = list;
		}
	}
}
