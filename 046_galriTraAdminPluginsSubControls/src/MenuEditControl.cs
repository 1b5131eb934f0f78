/*
 * A Windows Forms editor for one CPluginMenuModuleInfo menu item, which is either a plugin form or
 * a web page. Assigning PluginMenu copies the record into the editors and selects its type, plugin
 * and form, while m_SelfInitializing stops the combo handlers from writing back into the record.
 * Later picks in cbxPlugin and cbxForm store the plugin id, form id, AddressString and HelpLink
 * straight into the record. Reading PluginMenu copies the text fields back and returns the same
 * object. SetPlugins must come before the assignment so the plugin list can be filled, and Save
 * and Cancel only raise SaveChanges and CancelChanges.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Classes;
using galriTra.Controls;
using lanvaria.ClientUI.Controls;
using lanvaria.Plugins;
using lanvaria.Objects;

namespace galriTra.Admin.Plugins.SubControls
{
	public partial class MenuEditControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised by the Save button or F2; the control stores nothing itself, so a subscriber
		/// reads PluginMenu to get the edited values.
		/// </summary>
		public event MethodInvoker SaveChanges;	// обработчик соохранения изменений
		public event MethodInvoker CancelChanges;	// обработчик отмены изменений

		private System.Windows.Forms.Panel PanelInfo;
		private galriTra.Controls.lanvariaButtonBar ButtonBar;
		private System.Windows.Forms.Panel PanelFill;

		private galriTra.Controls.lanvariaBevel Bevel2;
		private galriTra.Controls.lanvariaComboBox2 cbxType;
		private galriTra.Controls.lanvariaLabel lblInfo;
		private galriTra.Controls.lanvariaLabel lblMenu;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private System.Windows.Forms.Panel PanelBrowser;
		private galriTra.Controls.lanvariaLabel lblParamsBrowser;
		private galriTra.Controls.lanvariaLabel lblVars;
		private System.Windows.Forms.Panel PanelVarsBrowser;
		private galriTra.Controls.lanvariaRichEdit txtDescription;
		private galriTra.Controls.lanvariaLabel lblDescription;
		private galriTra.Controls.lanvariaTextEdit2 txtMenu;
		private galriTra.Controls.lanvariaTextEdit2 txtHeader;
		private galriTra.Controls.lanvariaTextEdit2 txtLink;
		private galriTra.Controls.lanvariaLabel lblLink;
		private System.Windows.Forms.Panel PanelPlugin;
		private galriTra.Controls.lanvariaLabel lblPlugin;
		private galriTra.Controls.lanvariaLabel lblPluginInfo;
		private galriTra.Controls.lanvariaComboBox2 cbxPlugin;
		private galriTra.Controls.lanvariaComboBox2 cbxForm;
		private galriTra.Controls.lanvariaLabel lblHelp;
		private galriTra.Controls.lanvariaTextEdit2 txtHelp;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Joined to each language key of this control, for example m_LangPref + "labels.mtype"
		/// gives "cli.modules.admin.plugins.labels.mtype".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.plugins."; // префикс секции в языковом файле
		/// <summary>
		/// The constructor applies this group to every editor and to ButtonBar, which replaces the
		/// Gray that the designer sets on ButtonBar.
		/// </summary>
		private EColorGroup m_ColorGroup = EColorGroup.Green; // цветовая группа элементов управления

		/// <summary>
		/// Set by the PluginMenu setter: true when the assigned record's Id is Guid.Empty, false
		/// for any other id.
		/// </summary>
		private bool m_IsCreating = false;
		/// <summary>
		/// True only while the PluginMenu setter runs. During that time the cbxPlugin and cbxForm
		/// handlers fill their lists but leave IdPlugin, IdForm, AddressString and HelpLink
		/// untouched, so loading a record does not overwrite its stored values.
		/// </summary>
		private bool m_SelfInitializing = false;			// флаг инициализации контрола при изменении 
															// свойства ZoneMenu напрямую

		private CPluginMenuModuleInfo m_PluginMenu = null;

		/// <summary>
		/// Rebuilt on each paint of PanelVarsBrowser, with one row rectangle as the key and the
		/// variable token, such as "[user_login]", as the value.
		/// </summary>
		private System.Collections.Hashtable m_ZoneVars = new System.Collections.Hashtable(); // таблица обработки события щелчков по переменным
		private System.Drawing.Rectangle m_PnlVarDownRect = new System.Drawing.Rectangle(0, 0, 0, 0); // прямоугольник последнего нажатия на
																					   // разделе переменных

		private ArrayList m_CurrentPlugins = null;
		/// <summary>
		/// Конструктор контрола
		/// </summary>
		public MenuEditControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Установка языка
			SetLanguage();

			// Добавление кнопок
			string text = "";
			text = lanvaria.Objects.Lang.Get("cli.buttons.save", "Сохранить");
			// The Tag EditControlButtons.Save is what ButtonBar_OnButtonPressed casts back to
			// choose which event to raise.
			ButtonBar.RightButtons.Add(new ButtonProperty(text, "F2", System.Windows.Forms.Keys.F2, (object)EditControlButtons.Save));

			text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
			ButtonBar.RightButtons.Add(new ButtonProperty(text, "Esc", System.Windows.Forms.Keys.Escape, (object)EditControlButtons.Cancel));

			// Установка цветовых групп	
			txtHeader.UseColorGroup = true;
			txtHeader.ColorGroup = m_ColorGroup;

			txtMenu.UseColorGroup = true;
			txtMenu.ColorGroup = m_ColorGroup;

			txtDescription.UseColorGroup = true;
			txtDescription.ColorGroup = m_ColorGroup;

			txtLink.UseColorGroup = true;
			txtLink.ColorGroup = m_ColorGroup;

			txtHelp.UseColorGroup = true;
			txtHelp.ColorGroup = m_ColorGroup;

			cbxType.UseColorGroup = true;
			cbxType.ColorGroup = m_ColorGroup;

			cbxPlugin.UseColorGroup = true;
			cbxPlugin.ColorGroup = m_ColorGroup;

			cbxForm.UseColorGroup = true;
			cbxForm.ColorGroup = m_ColorGroup;

			ButtonBar.ColorGroup = m_ColorGroup;

			// Установка исходных значений

			cbxType.Properties.Items.Clear();
			// The items are added in the order Plugin, then Web, and each CIntString carries the
			// enum value as its Id, which cbxType_SelectedIndexChanged casts back to
			// EMenuPluginType.
			text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.menutype.plugin", "Plugin-модуль");
			cbxType.Properties.Items.Add(new CIntString((int)CPluginMenuModuleInfo.EMenuPluginType.Plugin, text));
			text = lanvaria.Objects.Lang.Get(m_LangPref + "sets.menutype.web", "Веб-страница");
			cbxType.Properties.Items.Add(new CIntString((int)CPluginMenuModuleInfo.EMenuPluginType.Web, text));
			// Index 0 selects the Plugin type. m_PluginMenu is still null here, so
			// cbxType_SelectedIndexChanged only switches panels and sets no record type.
			cbxType.SelectedIndex = 0;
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
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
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
			this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Gray;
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
			this.txtDescription.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.Bevel2.BevelType = galriTra.Controls.EBevelType.Left;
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
			this.txtMenu.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.txtHeader.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.txtLink.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
			this.txtHelp.ColorGroup = galriTra.Controls.EColorGroup.Green;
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
		/// Установка текста на контрол в соответствии с выбранным языком
		/// </summary>
		private void SetLanguage()
		{
			// Replaces the designer's placeholder texts that start with '#'. In the shown code
			// only the constructor calls it, so the labels take the language that is current at
			// construction.
			lblDescription.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mdescription", "Описание:");
			lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mtype", "Тип:");
			lblInfo.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mcommon", "Общее:");
			lblMenu.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mmenuname", "Название пункта в меню:");
			lblHeader.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mheader", "Заголовок:");
			lblParamsBrowser.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.maddressing", "Адресация:");
			lblLink.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.maddress", "Адрес страницы веб-сервиса:");
			lblVars.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mvars", "Доступные переменные:");

			lblPlugin.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mpluginmodule", "Внешний модуль (plugin):");
			lblPluginInfo.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mpluginform", "Выбор формы:");
			lblHelp.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.mhelplink", "Адрес справки:");
		}

		/// <summary>
		/// Получение флага - происходит ли создание нового объекта
		/// </summary>
		public bool IsCreating
		{
			get
			{
				return this.m_IsCreating;
			}
		}

		/// <summary>
		/// Значения, установленные в контрол
		/// </summary>
		public CPluginMenuModuleInfo PluginMenu
		{
			// Writes the editors back into the object given to the setter and returns that same
			// instance, so the setter must have run first. For the Plugin type, the ids and
			// AddressString were already written by the combo handlers, so only the Web type
			// copies the link and help text here.
			get
			{
				// Данные, задаваемые вручную
				this.m_PluginMenu.MenuItemText = this.txtMenu.Text;
				this.m_PluginMenu.Description = this.txtDescription.Editor.Text;
				this.m_PluginMenu.StartHeaderText = this.txtHeader.Text;

				switch (this.m_PluginMenu.Type)
				{
					case CPluginMenuModuleInfo.EMenuPluginType.Web:
						this.m_PluginMenu.AddressString = this.txtLink.Text;
						this.m_PluginMenu.HelpLink = this.txtHelp.Text;
						break;
					case CPluginMenuModuleInfo.EMenuPluginType.Plugin:
						break;
				}

				// Every returned record is marked visible for all by default, whatever value it
				// held before.
				this.m_PluginMenu.VisibleAllDefault = true;

				return this.m_PluginMenu;
			}
			// Loads a record into the editors. The plugin list is filled from m_CurrentPlugins, so
			// SetPlugins has to be called before this.
			set
			{
				this.m_SelfInitializing = true;

				this.m_PluginMenu = value;
				// An empty Guid id is what IsCreating reports as creating a new item.
				if (this.m_PluginMenu.Id == Guid.Empty)
				{
					this.m_IsCreating = true;
				}
				else
				{
					this.m_IsCreating = false;
				}

				// Простые элементы управления

				this.txtMenu.Text = this.m_PluginMenu.MenuItemText;
				this.txtHeader.Text = this.m_PluginMenu.StartHeaderText;
				this.txtDescription.Editor.Text = this.m_PluginMenu.Description;

				// Cleared first so a Plugin-type record does not keep the web link and help text
				// of the record shown before it.
				this.txtLink.Text = "";
				this.txtHelp.Text = "";

				// plugin'ы
				this.cbxPlugin.SelectedIndex = -1;
				this.cbxPlugin.Properties.Items.Clear();
				if (this.m_CurrentPlugins != null)
				{
					for (int t_CurrentCount = 0; t_CurrentCount < this.m_CurrentPlugins.Count; t_CurrentCount++)
					{
						CPluginInfo t_cInfo = this.m_CurrentPlugins[t_CurrentCount] as CPluginInfo;
						this.cbxPlugin.Properties.Items.Add(t_cInfo);
					}
				}

				// Selecting the type switches the panels through cbxType_SelectedIndexChanged, and
				// for Plugin it refills cbxPlugin from m_CurrentPlugins again. If no item equals
				// the probe, IndexOf gives -1 and no type is selected.
				this.cbxType.SelectedIndex = this.cbxType.Properties.Items.IndexOf(new CIntString((int)m_PluginMenu.Type, ""));
				switch (this.m_PluginMenu.Type)
				{
					case CPluginMenuModuleInfo.EMenuPluginType.Plugin:

						// Ищем текущий 

						for (int t_Count = 0; t_Count < this.cbxPlugin.Properties.Items.Count; t_Count++)
						{
							CPluginInfo t_cInfo = this.cbxPlugin.Properties.Items[t_Count] as CPluginInfo;
							// Selecting the matching plugin runs cbxPlugin_SelectedIndexChanged,
							// which fills cbxForm with that plugin's forms. The form search below
							// depends on this; if no plugin matches IdPlugin, cbxForm stays empty
							// and no form is selected.
							if (t_cInfo.Id == this.m_PluginMenu.IdPlugin)
							{
								this.cbxPlugin.SelectedItem = t_cInfo;
								break;
							}
						}

						for (int t_Count = 0; t_Count < this.cbxForm.Properties.Items.Count; t_Count++)
						{
							CPluginFormInfo t_cInfo = this.cbxForm.Properties.Items[t_Count] as CPluginFormInfo;
							if (t_cInfo.Id == this.m_PluginMenu.IdForm)
							{
								this.cbxForm.SelectedItem = t_cInfo;
								break;
							}
						}
						
						break;

					case CPluginMenuModuleInfo.EMenuPluginType.Web:

						this.txtLink.Text = this.m_PluginMenu.AddressString;
						this.txtHelp.Text = this.m_PluginMenu.HelpLink;

						break;
				}

				// Установка фокуса
				this.txtMenu.Focus();
				// ActiveControl is set as well, so txtMenu becomes the control's active child even
				// when Focus does not take effect at this point.
				this.ActiveControl = this.txtMenu;

				// From here on, combo changes made by the user are written into m_PluginMenu
				// again.
				this.m_SelfInitializing = false;
			}
		}

		/// <summary>
		/// Обработка нажатия кнопок
		/// </summary>
		/// <param name="Tag"></param>
		private void ButtonBar_OnButtonPressed(object Tag)
		{
			// Tag is the object given to ButtonProperty in the constructor. An event with no
			// subscribers is skipped.
			switch((EditControlButtons)Tag)
			{
				case EditControlButtons.Save:
					if (this.SaveChanges != null) this.SaveChanges();
					break;
				case EditControlButtons.Cancel:
					if (this.CancelChanges != null) this.CancelChanges();
					break;
			}
		}

		/// <summary>
		/// Отрисовка панели просмотра разрешенных параметров
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PanelVarsBrowser_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				// Cleared on every paint so the hit zones follow the current panel width and
				// language texts, and no rectangles from an earlier size remain.
				this.m_ZoneVars.Clear();

				string t_Var = "";		// Название параметра
				string t_Description = "";

				SizeF t_Sz = new SizeF();
				Font t_Font = this.PanelVarsBrowser.Font;
				Rectangle t_VarRect = new Rectangle();
				Rectangle t_DescrRect = new Rectangle();
				int t_Top = 0;

				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				// Переменная [user_guid]
				t_Var = "[user_guid]";
				t_Description = " - ";
				t_Description += lanvaria.Objects.Lang.Get(m_LangPref + "sets.vardescr.user_guid", "идентификатор пользователя");

				t_Sz = e.Graphics.MeasureString(t_Var, this.PanelVarsBrowser.Font);

				// The token rectangle is the measured width plus 2 px, and the description begins
				// where it ends. For example, a 70.6 px measurement gives a 72 px token box, and
				// on the 408 px panel the description box is 408 − 70 − 10 = 328 px wide.
				t_VarRect = new Rectangle(0, t_Top, (int)t_Sz.Width + 2, 17);
				t_DescrRect = new Rectangle((int)t_Sz.Width + 2, t_Top, this.PanelVarsBrowser.Width - (int)t_Sz.Width - 10, 17);

				e.Graphics.DrawString(t_Var, t_Font, Brushes.Black, t_VarRect, ClientStatic.SF_NearFar_dots);
				e.Graphics.DrawString(t_Description, t_Font, Brushes.Gray, t_DescrRect, ClientStatic.SF_NearFar_dots);
				// The key spans from the token's left edge to the description's right edge, so a
				// click on either part can be mapped to this variable.
				this.m_ZoneVars[new Rectangle(t_VarRect.Left, t_VarRect.Top, t_DescrRect.Right - t_VarRect.Left, t_VarRect.Bottom)] = t_Var;
				// Rows are 17 px high but step down 16 px, so the four rows start at 0, 16, 32 and
				// 48.
				t_Top += 16;

				// Переменная [user_login]
				t_Var = "[user_login]";
				t_Description = " - ";
				t_Description += lanvaria.Objects.Lang.Get(m_LangPref + "sets.vardescr.user_login", "имя учетной записи пользователя");

				t_Sz = e.Graphics.MeasureString(t_Var, this.PanelVarsBrowser.Font);

				t_VarRect = new Rectangle(0, t_Top, (int)t_Sz.Width + 2, 17);
				t_DescrRect = new Rectangle((int)t_Sz.Width + 2, t_Top, this.PanelVarsBrowser.Width - (int)t_Sz.Width - 10, 17);

				e.Graphics.DrawString(t_Var, t_Font, Brushes.Black, t_VarRect, ClientStatic.SF_NearFar_dots);
				e.Graphics.DrawString(t_Description, t_Font, Brushes.Gray, t_DescrRect, ClientStatic.SF_NearFar_dots);
				this.m_ZoneVars[new Rectangle(t_VarRect.Left, t_VarRect.Top, t_DescrRect.Right - t_VarRect.Left, t_VarRect.Bottom)] = t_Var;
				t_Top += 16;

				// Переменная [user_pass]
				t_Var = "[user_pass]";
				t_Description = " - ";
				t_Description += lanvaria.Objects.Lang.Get(m_LangPref + "sets.vardescr.user_pass", "пароль пользователя");

				t_Sz = e.Graphics.MeasureString(t_Var, this.PanelVarsBrowser.Font);

				t_VarRect = new Rectangle(0, t_Top, (int)t_Sz.Width + 2, 17);
				t_DescrRect = new Rectangle((int)t_Sz.Width + 2, t_Top, this.PanelVarsBrowser.Width - (int)t_Sz.Width - 10, 17);

				e.Graphics.DrawString(t_Var, t_Font, Brushes.Black, t_VarRect, ClientStatic.SF_NearFar_dots);
				e.Graphics.DrawString(t_Description, t_Font, Brushes.Gray, t_DescrRect, ClientStatic.SF_NearFar_dots);
				this.m_ZoneVars[new Rectangle(t_VarRect.Left, t_VarRect.Top, t_DescrRect.Right - t_VarRect.Left, t_VarRect.Bottom)] = t_Var;
				t_Top += 16;

				// Переменная [user_name]
				t_Var = "[user_name]";
				t_Description = " - ";
				t_Description += lanvaria.Objects.Lang.Get(m_LangPref + "sets.vardescr.user_name", "имя пользователя");

				t_Sz = e.Graphics.MeasureString(t_Var, this.PanelVarsBrowser.Font);

				t_VarRect = new Rectangle(0, t_Top, (int)t_Sz.Width + 2, 17);
				t_DescrRect = new Rectangle((int)t_Sz.Width + 2, t_Top, this.PanelVarsBrowser.Width - (int)t_Sz.Width - 10, 17);

				e.Graphics.DrawString(t_Var, t_Font, Brushes.Black, t_VarRect, ClientStatic.SF_NearFar_dots);
				e.Graphics.DrawString(t_Description, t_Font, Brushes.Gray, t_DescrRect, ClientStatic.SF_NearFar_dots);
				this.m_ZoneVars[new Rectangle(t_VarRect.Left, t_VarRect.Top, t_DescrRect.Right - t_VarRect.Left, t_VarRect.Bottom)] = t_Var;
			}
			catch (System.Exception ex)
			{
				// A failure stops the drawing at the row that failed, and the hit table keeps only
				// the rows built before it.
				ClientStatic.Log(ex);
			}
		}

		private void PanelVarsBrowser_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Обработка выбора типа записи
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbxType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Null when nothing is selected, for example at SelectedIndex -1, and then neither the
			// record nor the panels change.
			CIntString t_cType = this.cbxType.SelectedItem as CIntString;
			if (t_cType == null) return;

			CPluginMenuModuleInfo.EMenuPluginType t_ePluginType = (CPluginMenuModuleInfo.EMenuPluginType)t_cType.Id;

			if (this.m_PluginMenu != null)
			{
				// Keeps the record's Type in step with the combo, because the PluginMenu getter
				// decides from Type whether to copy the web link and help text.
				this.m_PluginMenu.Type = t_ePluginType;
			}

			switch (t_ePluginType)
			{
				case CPluginMenuModuleInfo.EMenuPluginType.Plugin:

					// The index is reset before the items are cleared so the combo holds no
					// selection into removed items. The plugin list is rebuilt each time Plugin is
					// chosen.
					this.cbxPlugin.SelectedIndex = -1;
					this.cbxPlugin.Properties.Items.Clear();

					if (this.m_CurrentPlugins != null)
					{
						for (int t_CurrentCount = 0; t_CurrentCount < this.m_CurrentPlugins.Count; t_CurrentCount++)
						{
							CPluginInfo t_cInfo = this.m_CurrentPlugins[t_CurrentCount] as CPluginInfo;
							this.cbxPlugin.Properties.Items.Add(t_cInfo);
						}
					}

					// Both panels sit in PanelFill. Docking the chosen one to Fill and hiding the
					// other leaves exactly one panel on screen.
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

		/// <summary>
		/// Обработка выбора plugin'а
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbxPlugin_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Выбранный модуль
			CPluginInfo t_cPluginInfo = this.cbxPlugin.SelectedItem as CPluginInfo;

			// The form list is emptied first so the forms of the previous plugin never stay in it.
			this.cbxForm.SelectedIndex = -1;
			this.cbxForm.Properties.Items.Clear();

			if (!this.m_SelfInitializing)
			{
				// Outside the setter this writes into m_PluginMenu, so PluginMenu must be assigned
				// before the user can change cbxPlugin.
				this.m_PluginMenu.IdPlugin = Guid.Empty;
			}

			// Если не выбрано значение
			if (t_cPluginInfo == null) return;

			// Repaints the control before the plugin is looked up or loaded.
			this.Refresh();

			if (!this.m_SelfInitializing)
			{
				this.m_PluginMenu.IdPlugin = t_cPluginInfo.Id;
			}

			// First looks for a loader that is already loaded for this plugin id.
			PluginLoader t_PluginLoader = PluginWrapper.GetPluginLoader(t_cPluginInfo.Id);
			bool t_UnselectAfter = false; // выгрузить после работы
			if (t_PluginLoader == null)
			{
				// Если модуль НЕ загружен 
				int RegLoadType = PluginWrapper.DefaultRegLoadType;
				// When nothing is loaded, the module is opened from BasePath joined with the
				// plugin's relative Path, using the default registration type and the plugin's
				// LogMode.
				string ModulePath = System.IO.Path.Combine(PluginWrapper.BasePath, t_cPluginInfo.Path);

				t_PluginLoader = PluginWrapper.GetPluginLoader(ModulePath, RegLoadType, (int)t_cPluginInfo.LogMode);
				// Marks the loader as loaded only for this lookup so it is unloaded once the forms
				// are read.
				t_UnselectAfter = true;
			}

			if (t_PluginLoader == null)
			{
				// A null loader at this point means the module could not be loaded from its path.
				// The user is warned, and cbxForm stays empty.
				string t_Text = "Выбранный внешний модуль отсутствует на клиентском компьютере.\nНеобходимо произвести обновление.";
				t_Text = lanvaria.Objects.Lang.Get(m_LangPref + "notify.notfound", t_Text);
				ClientStatic.Notify.ShowWarning(t_Text);
				return;
			}

			// Запрос форм
			System.Collections.ArrayList t_FotmInfos = this.GetFormsFromModule(t_cPluginInfo.Id);

			// Формы

			for (int t_Count = 0; t_Count < t_FotmInfos.Count; t_Count++)
			{
				// GetFormsFromModule finds the loader again by plugin id and returns only forms
				// whose ModuleType is 1.
				CPluginFormInfo t_cForm = t_FotmInfos[t_Count] as CPluginFormInfo;

				cbxForm.Properties.Items.Add(t_cForm);
			}

			if (t_UnselectAfter)
			{
				// Only a loader that this method loaded itself is unloaded; one that was already
				// loaded stays loaded.
				PluginWrapper.Unload(t_PluginLoader);
			}
		}

		private void cbxForm_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			CPluginInfo t_cPluginInfo = this.cbxPlugin.SelectedItem as CPluginInfo;
			CPluginFormInfo t_cPluginFormInfo = this.cbxForm.SelectedItem as CPluginFormInfo;

			// On a user change, the form id and address are cleared first so that an empty
			// selection leaves no old form in the record.
			if (!this.m_SelfInitializing)
			{
				this.m_PluginMenu.IdForm = Guid.Empty;
				this.m_PluginMenu.AddressString = "";
			}

			if (t_cPluginInfo == null || t_cPluginFormInfo == null) return;

			if (!this.m_SelfInitializing)
			{
				this.m_PluginMenu.IdForm = t_cPluginFormInfo.Id;
				// The display address is built as "plugin name / form name", so plugin "Reports"
				// with form "Daily" gives "Reports / Daily".
				this.m_PluginMenu.AddressString = t_cPluginInfo.Name + " / " + t_cPluginFormInfo.Name;
				this.m_PluginMenu.HelpLink = t_cPluginFormInfo.HelpLink;
			}
		}
		
		/// <summary>
		/// Загрузка форм, зарегистрированных в модуле
		/// </summary>
		/// <param name="idmodule">идентификатор модуля</param>
		private ArrayList GetFormsFromModule(Guid idmodule)
		{
			// Загрузка модуля
			PluginLoader t_PluginLoader = PluginWrapper.GetPluginLoader(idmodule);
			// Returns null when no loader is registered under this id.
			if (t_PluginLoader == null) return null;

			ArrayList t_AccForms = new ArrayList();

			string t_Forms = t_PluginLoader.GetForms();
			// Each item set in the XML that GetForms returns describes one form.
			CMapperXmlItemSetCollection t_FormsSets = CMapperXmlItemSetCollection.FromXml(t_Forms);

			if (t_FormsSets != null)
			{
				for (int t_FormsCount = 0; t_FormsCount < t_FormsSets.Count; t_FormsCount++)
				{
					CMapperXmlItemSet t_FormSet = t_FormsSets[t_FormsCount];

					CPluginFormInfo t_PluginFormInfo = new CPluginFormInfo();

					try
					{
						for (int t_FormCount = 0; t_FormCount < t_FormSet.Count; t_FormCount++)
						{
							CMapperXmlItem t_FormItem = t_FormSet[t_FormCount];

							string t_StrVal = "";
							string t_StrName = "";
							double t_Value;

							// Keys are lower-cased, so "Caption" and "caption" are matched the
							// same way.
							string t_Key = t_FormItem.Key.ToLower();
							switch (t_Key)
							{
								case "id":
									t_StrVal = CMapperXmlItem.GetValueName(t_FormItem);
									// A value that is not a Guid throws. The catch below logs it
									// and drops this form, and the other forms are still read.
									t_PluginFormInfo.Id = new Guid(t_StrVal);
									break;

								case "name":
								case "caption":
									t_StrVal = CMapperXmlItem.GetNameValue(t_FormItem);
									t_PluginFormInfo.Name = t_StrVal;
									break;

								case "descr":
								case "description":
								case "desc":
									t_StrVal = CMapperXmlItem.GetNameValue(t_FormItem);
									t_PluginFormInfo.Description = t_StrVal;
									break;

								case "helplink":
								case "help":
									t_StrVal = CMapperXmlItem.GetNameValue(t_FormItem);
									t_PluginFormInfo.HelpLink = t_StrVal;
									break;

								case "control":
								case "controltype":
									t_StrVal = CMapperXmlItem.GetValueName(t_FormItem).ToLower();
									t_StrName = CMapperXmlItem.GetNameValue(t_FormItem).ToLower();

									t_Value = 0;
									// A number is truncated to an int, so "2.9" gives 2. The text
									// is parsed with the current culture because the provider is
									// null.
									if (Double.TryParse(t_StrVal, System.Globalization.NumberStyles.Any, null, out t_Value))
									{
										t_PluginFormInfo.ControlType = (int)t_Value;
									}
									else
									{
										// The words "control" and "form" map to 1 and 0. Any other
										// text leaves ControlType at its previous value.
										if (t_StrVal == "control")
										{
											t_PluginFormInfo.ControlType = 1;
										}
										else if (t_StrVal == "form")
										{
											t_PluginFormInfo.ControlType = 0;
										}
									}

									break;

								case "module":
								case "moduletype":
									t_StrVal = CMapperXmlItem.GetValueName(t_FormItem).ToLower();
									t_StrName = CMapperXmlItem.GetNameValue(t_FormItem).ToLower();

									// "0" or "dialog" in either the value or the name gives
									// ModuleType 0, and any other text gives 1.
									if (t_StrVal == "0" || t_StrVal == "dialog" || t_StrName == "0" || t_StrName == "dialog")
									{
										t_PluginFormInfo.ModuleType = 0;
									}
									else
									{
										t_PluginFormInfo.ModuleType = 1;
									}

									break;
							}
						}

						// Only forms with ModuleType 1 are offered, so dialog entries are left
						// out. A form with no module key keeps whatever ModuleType CPluginFormInfo
						// starts with.
						if (t_PluginFormInfo.ModuleType == 1)
						{
							t_AccForms.Add(t_PluginFormInfo);
						}
					}
					catch (System.Exception e)
					{
						// The whole forms XML is logged together with the exception so the entry
						// that failed can be found.
						ClientStatic.Log(e.ToString() + "\nПолучение информации о формах:\n" + t_Forms);
					}
				}
			}

			// When the XML yields no set collection, the result is an empty list rather than null.
			return t_AccForms;
		}

		public void SetPlugins(System.Collections.ArrayList list)
		{
			// Stores the list reference and does not fill cbxPlugin. The list is read the next
			// time PluginMenu is assigned or the Plugin type is selected, and entries that are not
			// CPluginInfo become null items.
			this.m_CurrentPlugins = list;
		}
	}
}
