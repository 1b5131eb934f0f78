/*
 * Edits one plugin-module registration in a WinForms user control. The PluginInfo setter loads a
 * CPluginInfo and switches between two views: a creating view for choosing the type and browsing
 * for an assembly or archive, and an editing view with read-only details from a PluginLoader. The
 * PluginInfo getter writes the form fields back into that same object and derives its Destination
 * from the plugin's form XML. The ExtraFiles setter takes a baseline list of related files, which
 * the add, delete and grid-edit handlers change in a working copy shown in grdList; the ExtraFiles
 * getter diffs the two lists into Add, Delete, Move and Update entries with file contents.
 * btnBrowse_Click loads the chosen assembly, unpacking archives into a temp folder first, and
 * raises DeletePlugin when an already registered module with the same id is unbound. Save and
 * Cancel only raise SaveChanges and CancelChanges, so the host must set PluginInfo and ExtraFiles
 * first and read their getters afterwards.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins;
using lanvaria.UI;
using galriTra;
using galriTra.Controls;
using static galriTra.Controls.CProperties;

namespace galriTra.Admin.Plugins.SubControls
{
    /// <summary>
    /// Обработчик удаления plugin-модуля
    /// </summary>
    /// <param name="idplugin"></param>
    public delegate void DeletePluginHandler(System.Guid idplugin);

    /// <summary>
    /// Описывает класс управления конфигурированием plugin
    /// </summary>
    public class PluginEditControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
        #region Приватные данные класса
        /// <summary>
        /// Prefix of every localization key passed to Lang.Get in this class, for labels, combo
        /// items and notifications alike, so changing it re-points all of those lookups at once.
        /// </summary>
        private static string m_LangPref = "cli.modules.admin.plugins.";
        /// <summary>
        /// The record being edited, always assigned by the PluginInfo setter. The PluginInfo
        /// getter, ChangeViewAndFill, cbxType_SelectedIndexChanged and btnBrowse_Click all read or
        /// change this same object, so the setter has to run before any of them touches it.
        /// </summary>
        private lanvaria.Objects.CPluginInfo m_PluginInfo;
        /// <summary>
        /// Form-description XML returned by PluginLoader.GetForms. The setter resets it to "", and
        /// it is refilled only when a loader is found in edit mode or an assembly is loaded by
        /// browsing. While it is "", the PluginInfo getter leaves Destination as it is.
        /// </summary>
        private string m_XmlForms = "";
        /// <summary>
        /// Baseline of related files as handed to the ExtraFiles setter; the ExtraFiles getter
        /// compares the working list against it. It holds the caller's ArrayList itself rather than
        /// a new list, so the Clear in btnBrowse_Click empties the caller's list as well. It stays
        /// null until the ExtraFiles setter runs.
        /// </summary>
        private System.Collections.ArrayList m_ExtraFilesStart;
        /// <summary>
        /// Working list of CPluginFile entries that RefreshGridData binds as grdList's DataSource.
        /// The add, delete and location-edit handlers change this list, and the original baseline
        /// stays as it was.
        /// </summary>
        private System.Collections.ArrayList m_ExtraFiles = new System.Collections.ArrayList();
        /// <summary>
        /// Set only by ChangeViewAndFill. It is true for a new plugin and after btnChange switches
        /// to choosing a new assembly. While true, cbxType_SelectedIndexChanged writes the plugin
        /// Type, and the ExtraFiles getter emits ActiveNorm files.
        /// </summary>
        private bool m_IsCreating;
        #endregion

        #region  Публичные события
        /// <summary>
        /// Сохранение изменений
        /// </summary>
        public event System.Windows.Forms.MethodInvoker SaveChanges;

        /// <summary>
        /// Отмена
        /// </summary>
        public event System.Windows.Forms.MethodInvoker CancelChanges;

        /// <summary>
        /// Удаление с сервера
        /// </summary>
        public event DeletePluginHandler DeletePlugin;
        #endregion

        #region Конструкторы и деструкторы
        /// <summary>
        /// Основной конструктор
        /// </summary>
        public PluginEditControl()
        {
            // The order of these calls matters. The controls exist only after InitializeComponent,
            // and InitializeGridControl creates colName and colLocation. SetLanguage writes the
            // captions of those two columns, so it has to come after the grid is set up.
            this.InitializeComponent();

            this.InitializeGridControl();

            this.SetLanguage();
            string strval = "";

            // The button tags 1 and 2 are the values ButtonBar_OnButtonPressed switches on. Tag 1
            // is also the id that ChangeButtonEnable uses to turn Save on and off, so these
            // numbers must stay in step.
            strval = Lang.Get("cli.buttons.save", "Сохранить");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(strval, "F2", System.Windows.Forms.Keys.F2, 1));
            strval = Lang.Get("cli.buttons.cancel", "Отмена");
            this.ButtonBar.RightButtons.Add(new ButtonProperty(strval, "Esc", System.Windows.Forms.Keys.Escape, 2));

            // These color-group settings come after InitializeComponent and override its values.
            // For example, the bar and the four buttons are set there to GroupA with UseColorGroup
            // false, and here they move to GroupD with UseColorGroup true.
            this.ButtonBar.ColorGroup = EColorGroup.GroupD;
            this.cbxType.UseColorGroup = true;
            this.cbxType.ColorGroup = EColorGroup.GroupD;
            this.txtName.UseColorGroup = true;
            this.txtName.ColorGroup = EColorGroup.GroupD;
            this.txtDescription.UseColorGroup = true;
            this.txtDescription.ColorGroup = EColorGroup.GroupD;

            this.btnBrowse.UseColorGroup = true;
            this.btnBrowse.ColorGroup = EColorGroup.GroupD;
            this.btnAddFiles.UseColorGroup = true;
            this.btnAddFiles.ColorGroup = EColorGroup.GroupD;
            this.btnDeleteFile.UseColorGroup = true;
            this.btnDeleteFile.ColorGroup = EColorGroup.GroupD;
            this.btnChange.UseColorGroup = true;
            this.btnChange.ColorGroup = EColorGroup.GroupD;

            this.grdList.ColorGroup = EColorGroup.GroupD;
            this.cbLoadType.UseColorGroup = true;
            this.cbLoadType.ColorGroup = EColorGroup.GroupD;
            this.cbLoadMoment.UseColorGroup = true;
            this.cbLoadMoment.ColorGroup = EColorGroup.GroupD;
            this.cbLogMode.UseColorGroup = true;
            this.cbLogMode.ColorGroup = EColorGroup.GroupD;

            // Only the .NET type, with Id 0, is offered, and cbxType_SelectedIndexChanged handles
            // only Id 0. Selecting index 0 here shows PanelNET, but m_IsCreating is still false,
            // so the not-yet-assigned m_PluginInfo is not touched.
            this.cbxType.Properties.Items.Clear();
            strval = Lang.Get(m_LangPref + "sets.plugintype.net", ".NET");
            this.cbxType.Properties.Items.Add(new lanvaria.Objects.CIntString(0, strval));
            this.cbxType.SelectedIndex = 0;

            // Each item carries an enum value as its Id, in the order Far, Local, Proc, so index 1
            // is Local. That matches the default written by the PluginInfo setter for a new
            // plugin. Later code finds items by IndexOf with a fresh CIntString holding only the
            // Id, so those lookups rely on how CIntString compares.
            this.cbLoadType.Properties.Items.Clear();
            strval = Lang.Get(m_LangPref + "sets.domaintype.other", "В отдельный домен (поддерживает обновление без перезапуска)");
            this.cbLoadType.Properties.Items.Add(new lanvaria.Objects.CIntString((int)CPluginInfo.ELoadType.Far, strval));
            strval = Lang.Get(m_LangPref + "sets.domaintype.self", "В домен приложения (ускоренный режим работы, поддержка «TAB»)");
            this.cbLoadType.Properties.Items.Add(new CIntString((int)CPluginInfo.ELoadType.Local, strval));
            strval = Lang.Get(m_LangPref + "sets.domaintype.process", "В отдельный процесс");
            this.cbLoadType.Properties.Items.Add(new CIntString((int)CPluginInfo.ELoadType.Proc, strval));
            this.cbLoadType.SelectedIndex = 1;

            // Items follow the order OnFirstCall, OnStartMain, OnStartClient. Index 0 is the same
            // OnFirstCall default that the setter and ChangeViewAndFill use for a new plugin.
            this.cbLoadMoment.Properties.Items.Clear();
            strval = Lang.Get(m_LangPref + "sets.loadmoment.onfirstcall", "При первом обращении к модулю");
            this.cbLoadMoment.Properties.Items.Add(new CIntString((int)CPluginInfo.ELoadMoment.OnFirstCall, strval));
            strval = Lang.Get(m_LangPref + "sets.loadmoment.onstartmain", "При запуске расширенного рабочего места");
            this.cbLoadMoment.Properties.Items.Add(new CIntString((int)CPluginInfo.ELoadMoment.OnStartMain, strval));
            strval = Lang.Get(m_LangPref + "sets.loadmoment.onstartclient", "При запуске клиентского приложения/серверной службы");
            this.cbLoadMoment.Properties.Items.Add(new CIntString((int)CPluginInfo.ELoadMoment.OnStartClient, strval));
            this.cbLoadMoment.SelectedIndex = 0;

            // Logging levels in the order None, Interfaces, Full. The PluginInfo setter selects
            // the plugin's stored LogMode over this default, and ChangeViewAndFill never resets
            // this combo.
            this.cbLogMode.Properties.Items.Clear();
            strval = Lang.Get(m_LangPref + "sets.logmode.none", "Отключено");
            this.cbLogMode.Properties.Items.Add(new CIntString((int)CPluginInfo.ELogMode.None, strval));
            strval = Lang.Get(m_LangPref + "sets.logmode.methods", "Логировать названия методов и событий");
            this.cbLogMode.Properties.Items.Add(new CIntString((int)CPluginInfo.ELogMode.Interfaces, strval));
            strval = Lang.Get(m_LangPref + "sets.logmode.full", "Логировать названия и параметры методов и событий");
            this.cbLogMode.Properties.Items.Add(new CIntString((int)CPluginInfo.ELogMode.Full, strval));
            this.cbLogMode.SelectedIndex = 0;
        }
        /// <summary>
        /// Инициализация таблицы вывода
        /// </summary>
        private void InitializeGridControl()
        {
            // 
            // colType
            // 
            this.colType = new galriTra.Controls.OGrid2.CDataColumn("", "Type");
            // colType is created and hidden but left out of the Columns array below, so the grid
            // shows only the file name and location.
            this.colType.Visible = false;
            // 
            // colName
            // 
            this.colName = new galriTra.Controls.OGrid2.CDataColumn("", "FileName");
            this.colName.Width = 100;

            // 
            // colLocation
            // 
            this.colLocation = new galriTra.Controls.OGrid2.CDataColumn("", "Location");
            // Only the location column gets an editor. Edited values are normalized and re-typed
            // in grdList_CellValueChanged, which ignores every other column.
            galriTra.Controls.ORepositoryItemTextBox ritxt = new galriTra.Controls.ORepositoryItemTextBox();
            this.colLocation.ColumnEdit = ritxt;
            this.colLocation.Width = 100;

            // Rows are CPluginFile objects from m_ExtraFiles; the second CDataColumn argument
            // names the member each column reads from a row.
            this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
                                                                                         this.colName,
                                                                                         this.colLocation};
            // The grid is sorted by file name, so row positions need not match the order of
            // m_ExtraFiles. btnDeleteFile_Click therefore removes the row object it gets from
            // GetRow instead of removing by index.
            this.grdList.SortColumn(this.colName, true);
            this.grdList.CustomDrawCell += new OGrid2.CustomDrawHandler(this.grdList_CustomDrawCell);
            this.grdList.CellValueChanged += new OGrid2.CellValueChangedEventHandler(this.grdList_CellValueChanged);
        }
        #endregion

        #region Переопределенные методы
        /// <summary>
        /// Закрытие класса
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and this branch only
            // matters if a container is ever added. The base call still disposes the child
            // controls.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Внутренний код, автоматически генерируемый VS
        /// <summary>
        /// Controls built in InitializeComponent. TopPanel docks at the top and holds two
        /// overlapping panels: PanelInfo with read-only details for an existing plugin, and
        /// PanelChoice with the type choice for a new one. ChangeViewAndFill shows one or the
        /// other. PanelFill holds PanelNET with the assembly, file grid and load combos, and
        /// ButtonBar docks at the bottom.
        /// </summary>
        private System.Windows.Forms.Panel TopPanel;
        private galriTra.Controls.lanvariaLabel lblHeader;
        private galriTra.Controls.lanvariaLabel lblName;
        private galriTra.Controls.lanvariaLabel lblDescription;
        private galriTra.Controls.lanvariaTextEdit2 txtName;
        private galriTra.Controls.lanvariaRichEdit txtDescription;
        private galriTra.Controls.lanvariaLabel lblHeader2;
        private galriTra.Controls.lanvariaLabel lblType;
        private galriTra.Controls.lanvariaComboBox2 cbxType;
        private System.Windows.Forms.Panel PanelNET;
        private galriTra.Controls.lanvariaLabel lblAssembly;
        private galriTra.Controls.lanvariaTextEdit2 txtAssembly;
        private galriTra.Controls.lanvariaButton btnBrowse;
        private System.Windows.Forms.Panel PanelFill;
        private System.Windows.Forms.Panel PanelChoice;
        private galriTra.Controls.lanvariaLabel lblTypeInfo;
        private galriTra.Controls.lanvariaLabel lblAssemblyInfo;
        private galriTra.Controls.lanvariaLabel lblVersionInfo;
        private galriTra.Controls.lanvariaBevel Bevel;
        private galriTra.Controls.lanvariaLabel lblSelfNameInfo;
        private galriTra.Controls.lanvariaLabel lblGuidInfo;
        private System.Windows.Forms.Panel PanelInfo;
        private galriTra.Controls.lanvariaLabel lblTypeVal;
        private galriTra.Controls.lanvariaLabel lblAssemblyVal;
        private galriTra.Controls.lanvariaLabel lblVersionVal;
        private galriTra.Controls.lanvariaLabel lblSelfNameVal;
        private galriTra.Controls.lanvariaLabel lblGuidVal;
        private galriTra.Controls.lanvariaBevel Bevel2;
        private galriTra.Controls.lanvariaLabel lblInterfaceInfo;
        private galriTra.Controls.lanvariaLabel lblInterfaceVal;
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private galriTra.Controls.lanvariaButton btnAddFiles;
        private galriTra.Controls.lanvariaButton btnDeleteFile;
        private galriTra.Controls.lanvariaLabel lblExtraFiles;
        private galriTra.Controls.OGrid2.CDataColumn colType;
        private galriTra.Controls.OGrid2.CDataColumn colName;
        private galriTra.Controls.OGrid2.CDataColumn colLocation;
        private galriTra.Controls.lanvariaGridUI grdList;
        private galriTra.Controls.lanvariaComboBox2 cbLoadType;
        private galriTra.Controls.lanvariaLabel lblLoadType;
        private galriTra.Controls.lanvariaButton btnChange;
        private galriTra.Controls.lanvariaLabel lblLoadMoment;
        private galriTra.Controls.lanvariaComboBox2 cbLoadMoment;
        private galriTra.Controls.lanvariaLabel lblLogMode;
        private galriTra.Controls.lanvariaComboBox2 cbLogMode;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Требуемый метод для поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            lanvaria.UI.ControlButton controlButton1 = new lanvaria.UI.ControlButton();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginEditControl));
            lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton3 = new lanvaria.UI.ControlButton();
            lanvaria.UI.ControlButton controlButton4 = new lanvaria.UI.ControlButton();
            this.ButtonBar = new Controls.lanvariaButtonBar();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.PanelInfo = new System.Windows.Forms.Panel();
            this.lblAssemblyInfo = new Controls.lanvariaLabel();
            this.lblGuidInfo = new Controls.lanvariaLabel();
            this.lblTypeInfo = new Controls.lanvariaLabel();
            this.lblSelfNameInfo = new Controls.lanvariaLabel();
            this.lblInterfaceInfo = new Controls.lanvariaLabel();
            this.lblVersionInfo = new Controls.lanvariaLabel();
            this.Bevel2 = new Controls.lanvariaBevel();
            this.lblTypeVal = new Controls.lanvariaLabel();
            this.lblAssemblyVal = new Controls.lanvariaLabel();
            this.lblVersionVal = new Controls.lanvariaLabel();
            this.lblSelfNameVal = new Controls.lanvariaLabel();
            this.lblInterfaceVal = new Controls.lanvariaLabel();
            this.lblGuidVal = new Controls.lanvariaLabel();
            this.txtDescription = new Controls.lanvariaRichEdit();
            this.txtName = new Controls.lanvariaTextEdit2();
            this.lblHeader = new Controls.lanvariaLabel();
            this.lblName = new Controls.lanvariaLabel();
            this.lblDescription = new Controls.lanvariaLabel();
            this.PanelChoice = new System.Windows.Forms.Panel();
            this.Bevel = new Controls.lanvariaBevel();
            this.cbxType = new Controls.lanvariaComboBox2();
            this.lblType = new Controls.lanvariaLabel();
            this.lblHeader2 = new Controls.lanvariaLabel();
            this.PanelFill = new System.Windows.Forms.Panel();
            this.PanelNET = new System.Windows.Forms.Panel();
            this.btnChange = new Controls.lanvariaButton();
            this.cbLoadType = new Controls.lanvariaComboBox2();
            this.btnBrowse = new Controls.lanvariaButton();
            this.lblAssembly = new Controls.lanvariaLabel();
            this.txtAssembly = new Controls.lanvariaTextEdit2();
            this.lblExtraFiles = new Controls.lanvariaLabel();
            this.btnAddFiles = new Controls.lanvariaButton();
            this.btnDeleteFile = new Controls.lanvariaButton();
            this.lblLoadType = new Controls.lanvariaLabel();
            this.lblLoadMoment = new Controls.lanvariaLabel();
            this.cbLoadMoment = new Controls.lanvariaComboBox2();
            this.lblLogMode = new Controls.lanvariaLabel();
            this.cbLogMode = new Controls.lanvariaComboBox2();
            this.grdList = new Controls.lanvariaGridUI();
            this.TopPanel.SuspendLayout();
            this.PanelInfo.SuspendLayout();
            this.PanelChoice.SuspendLayout();
            this.PanelFill.SuspendLayout();
            this.PanelNET.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 573);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(792, 59);
            this.ButtonBar.TabIndex = 0;
            this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.PanelInfo);
            this.TopPanel.Controls.Add(this.txtDescription);
            this.TopPanel.Controls.Add(this.txtName);
            this.TopPanel.Controls.Add(this.lblHeader);
            this.TopPanel.Controls.Add(this.lblName);
            this.TopPanel.Controls.Add(this.lblDescription);
            this.TopPanel.Controls.Add(this.PanelChoice);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(792, 288);
            this.TopPanel.TabIndex = 1;
            // 
            // PanelInfo
            // 
            this.PanelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PanelInfo.Controls.Add(this.lblAssemblyInfo);
            this.PanelInfo.Controls.Add(this.lblGuidInfo);
            this.PanelInfo.Controls.Add(this.lblTypeInfo);
            this.PanelInfo.Controls.Add(this.lblSelfNameInfo);
            this.PanelInfo.Controls.Add(this.lblInterfaceInfo);
            this.PanelInfo.Controls.Add(this.lblVersionInfo);
            this.PanelInfo.Controls.Add(this.Bevel2);
            this.PanelInfo.Controls.Add(this.lblTypeVal);
            this.PanelInfo.Controls.Add(this.lblAssemblyVal);
            this.PanelInfo.Controls.Add(this.lblVersionVal);
            this.PanelInfo.Controls.Add(this.lblSelfNameVal);
            this.PanelInfo.Controls.Add(this.lblInterfaceVal);
            this.PanelInfo.Controls.Add(this.lblGuidVal);
            this.PanelInfo.Location = new System.Drawing.Point(0, 128);
            this.PanelInfo.Name = "PanelInfo";
            this.PanelInfo.Size = new System.Drawing.Size(792, 160);
            this.PanelInfo.TabIndex = 8;
            this.PanelInfo.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelInfo_Paint);
            // 
            // lblAssemblyInfo
            // 
            this.lblAssemblyInfo.AutoSize = true;
            this.lblAssemblyInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAssemblyInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblAssemblyInfo.Location = new System.Drawing.Point(24, 32);
            this.lblAssemblyInfo.Name = "lblAssemblyInfo";
            this.lblAssemblyInfo.Size = new System.Drawing.Size(54, 13);
            this.lblAssemblyInfo.TabIndex = 6;
            this.lblAssemblyInfo.Text = "#Сборка:";
            this.lblAssemblyInfo.Click += new System.EventHandler(this.lblAssemblyInfo_Click);
            // 
            // lblGuidInfo
            // 
            this.lblGuidInfo.AutoSize = true;
            this.lblGuidInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblGuidInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblGuidInfo.Location = new System.Drawing.Point(24, 128);
            this.lblGuidInfo.Name = "lblGuidInfo";
            this.lblGuidInfo.Size = new System.Drawing.Size(79, 13);
            this.lblGuidInfo.TabIndex = 6;
            this.lblGuidInfo.Text = "#Guid модуля:";
            this.lblGuidInfo.Click += new System.EventHandler(this.lblGuidInfo_Click);
            // 
            // lblTypeInfo
            // 
            this.lblTypeInfo.AutoSize = true;
            this.lblTypeInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTypeInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblTypeInfo.Location = new System.Drawing.Point(24, 8);
            this.lblTypeInfo.Name = "lblTypeInfo";
            this.lblTypeInfo.Size = new System.Drawing.Size(36, 13);
            this.lblTypeInfo.TabIndex = 7;
            this.lblTypeInfo.Text = "#Тип:";
            this.lblTypeInfo.Click += new System.EventHandler(this.lblTypeInfo_Click);
            // 
            // lblSelfNameInfo
            // 
            this.lblSelfNameInfo.AutoSize = true;
            this.lblSelfNameInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSelfNameInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblSelfNameInfo.Location = new System.Drawing.Point(24, 80);
            this.lblSelfNameInfo.Name = "lblSelfNameInfo";
            this.lblSelfNameInfo.Size = new System.Drawing.Size(106, 13);
            this.lblSelfNameInfo.TabIndex = 7;
            this.lblSelfNameInfo.Text = "#Собственное имя:";
            this.lblSelfNameInfo.Click += new System.EventHandler(this.lblSelfNameInfo_Click);
            // 
            // lblInterfaceInfo
            // 
            this.lblInterfaceInfo.AutoSize = true;
            this.lblInterfaceInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInterfaceInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblInterfaceInfo.Location = new System.Drawing.Point(24, 104);
            this.lblInterfaceInfo.Name = "lblInterfaceInfo";
            this.lblInterfaceInfo.Size = new System.Drawing.Size(118, 13);
            this.lblInterfaceInfo.TabIndex = 6;
            this.lblInterfaceInfo.Text = "#Версия интерфейса:";
            this.lblInterfaceInfo.Click += new System.EventHandler(this.lblInterfaceInfo_Click);
            // 
            // lblVersionInfo
            // 
            this.lblVersionInfo.AutoSize = true;
            this.lblVersionInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblVersionInfo.ForeColor = System.Drawing.Color.Gray;
            this.lblVersionInfo.Location = new System.Drawing.Point(24, 56);
            this.lblVersionInfo.Name = "lblVersionInfo";
            this.lblVersionInfo.Size = new System.Drawing.Size(94, 13);
            this.lblVersionInfo.TabIndex = 6;
            this.lblVersionInfo.Text = "#Версия модуля:";
            this.lblVersionInfo.Click += new System.EventHandler(this.lblVersionInfo_Click);
            // 
            // Bevel2
            // 
            this.Bevel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Bevel2.BevelType = galriTra.Controls.EBevelType.Horizonal;
            this.Bevel2.LineColor = System.Drawing.Color.Black;
            this.Bevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.Bevel2.LineMargin = 0;
            this.Bevel2.Location = new System.Drawing.Point(16, 152);
            this.Bevel2.Name = "Bevel2";
            this.Bevel2.Size = new System.Drawing.Size(760, 4);
            this.Bevel2.TabIndex = 5;
            this.Bevel2.Text = "lanvariaBevel1";
            // 
            // lblTypeVal
            // 
            this.lblTypeVal.AutoSize = true;
            this.lblTypeVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblTypeVal.ForeColor = System.Drawing.Color.Black;
            this.lblTypeVal.Location = new System.Drawing.Point(168, 8);
            this.lblTypeVal.Name = "lblTypeVal";
            this.lblTypeVal.Size = new System.Drawing.Size(32, 13);
            this.lblTypeVal.TabIndex = 0;
            this.lblTypeVal.Text = ".NET";
            // 
            // lblAssemblyVal
            // 
            this.lblAssemblyVal.AutoSize = true;
            this.lblAssemblyVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAssemblyVal.ForeColor = System.Drawing.Color.Black;
            this.lblAssemblyVal.Location = new System.Drawing.Point(168, 32);
            this.lblAssemblyVal.Name = "lblAssemblyVal";
            this.lblAssemblyVal.Size = new System.Drawing.Size(0, 13);
            this.lblAssemblyVal.TabIndex = 0;
            // 
            // lblVersionVal
            // 
            this.lblVersionVal.AutoSize = true;
            this.lblVersionVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblVersionVal.ForeColor = System.Drawing.Color.Black;
            this.lblVersionVal.Location = new System.Drawing.Point(168, 56);
            this.lblVersionVal.Name = "lblVersionVal";
            this.lblVersionVal.Size = new System.Drawing.Size(0, 13);
            this.lblVersionVal.TabIndex = 0;
            // 
            // lblSelfNameVal
            // 
            this.lblSelfNameVal.AutoSize = true;
            this.lblSelfNameVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblSelfNameVal.ForeColor = System.Drawing.Color.Black;
            this.lblSelfNameVal.Location = new System.Drawing.Point(168, 80);
            this.lblSelfNameVal.Name = "lblSelfNameVal";
            this.lblSelfNameVal.Size = new System.Drawing.Size(0, 13);
            this.lblSelfNameVal.TabIndex = 0;
            // 
            // lblInterfaceVal
            // 
            this.lblInterfaceVal.AutoSize = true;
            this.lblInterfaceVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblInterfaceVal.ForeColor = System.Drawing.Color.Black;
            this.lblInterfaceVal.Location = new System.Drawing.Point(168, 104);
            this.lblInterfaceVal.Name = "lblInterfaceVal";
            this.lblInterfaceVal.Size = new System.Drawing.Size(0, 13);
            this.lblInterfaceVal.TabIndex = 0;
            // 
            // lblGuidVal
            // 
            this.lblGuidVal.AutoSize = true;
            this.lblGuidVal.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblGuidVal.ForeColor = System.Drawing.Color.Black;
            this.lblGuidVal.Location = new System.Drawing.Point(168, 128);
            this.lblGuidVal.Name = "lblGuidVal";
            this.lblGuidVal.Size = new System.Drawing.Size(0, 13);
            this.lblGuidVal.TabIndex = 0;
            // 
            // txtDescription
            // 
            this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDescription.BackColor = System.Drawing.Color.FromArgb(((int)(120)), ((int)(133)), ((int)(144)));
            this.txtDescription.ColorGroup = galriTra.Controls.EColorGroup.GroupD;
            this.txtDescription.Location = new System.Drawing.Point(168, 67);
            this.txtDescription.MainColor = System.Drawing.Color.FromArgb(((int)(120)), ((int)(133)), ((int)(144)));
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(608, 56);
            this.txtDescription.TabIndex = 2;
            this.txtDescription.UseColorGroup = true;
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.BorderColor = System.Drawing.Color.FromArgb(((int)(120)), ((int)(133)), ((int)(144)));
            this.txtName.ColorGroup = galriTra.Controls.EColorGroup.GroupD;
            this.txtName.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtName.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtName.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtName.EditValue = "";
            this.txtName.Location = new System.Drawing.Point(168, 39);
            this.txtName.MainColor = System.Drawing.Color.Empty;
            this.txtName.Name = "txtName";
            this.txtName.SelectionLength = 0;
            this.txtName.SelectionStart = 0;
            this.txtName.Size = new System.Drawing.Size(608, 19);
            this.txtName.TabIndex = 1;
            this.txtName.UseColorGroup = true;
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.ForeColor = System.Drawing.Color.Black;
            this.lblHeader.Location = new System.Drawing.Point(16, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(181, 13);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "#Информация о внешнем модуле:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblName.ForeColor = System.Drawing.Color.Gray;
            this.lblName.Location = new System.Drawing.Point(24, 42);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(67, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "#Название:";
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescription.ForeColor = System.Drawing.Color.Gray;
            this.lblDescription.Location = new System.Drawing.Point(24, 68);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(67, 13);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "#Описание:";
            // 
            // PanelChoice
            // 
            this.PanelChoice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PanelChoice.Controls.Add(this.Bevel);
            this.PanelChoice.Controls.Add(this.cbxType);
            this.PanelChoice.Controls.Add(this.lblType);
            this.PanelChoice.Controls.Add(this.lblHeader2);
            this.PanelChoice.Location = new System.Drawing.Point(0, 136);
            this.PanelChoice.Name = "PanelChoice";
            this.PanelChoice.Size = new System.Drawing.Size(792, 60);
            this.PanelChoice.TabIndex = 3;
            // 
            // Bevel
            // 
            this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Bevel.BevelType = galriTra.Controls.EBevelType.Horizonal;
            this.Bevel.LineColor = System.Drawing.Color.Black;
            this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.Bevel.LineMargin = 0;
            this.Bevel.Location = new System.Drawing.Point(16, 0);
            this.Bevel.Name = "Bevel";
            this.Bevel.Size = new System.Drawing.Size(760, 4);
            this.Bevel.TabIndex = 6;
            this.Bevel.Text = "lanvariaBevel1";
            // 
            // cbxType
            // 
            this.cbxType.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            controlButton1.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonDown")));
            controlButton1.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonHover")));
            controlButton1.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton1.ButtonUp")));
            controlButton1.Width = 16;
            this.cbxType.ButtonRight = controlButton1;
            this.cbxType.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbxType.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbxType.EditValue = null;
            this.cbxType.ForeColor = System.Drawing.Color.Black;
            this.cbxType.HighLightColor = System.Drawing.Color.FromArgb(((int)(204)), ((int)(223)), ((int)(183)));
            this.cbxType.Location = new System.Drawing.Point(168, 37);
            this.cbxType.MainColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.cbxType.Name = "cbxType";
            this.cbxType.ReadOnly = true;
            this.cbxType.SelectedIndex = -1;
            this.cbxType.SelectedItem = null;
            this.cbxType.SelectedText = "";
            this.cbxType.SelectionLength = 0;
            this.cbxType.SelectionStart = 0;
            this.cbxType.Size = new System.Drawing.Size(200, 19);
            this.cbxType.TabIndex = 4;
            this.cbxType.UseLeftDots = false;
            this.cbxType.ViewOnly = true;
            this.cbxType.SelectedIndexChanged += new System.EventHandler(this.cbxType_SelectedIndexChanged);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblType.ForeColor = System.Drawing.Color.Gray;
            this.lblType.Location = new System.Drawing.Point(24, 40);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(36, 13);
            this.lblType.TabIndex = 0;
            this.lblType.Text = "#Тип:";
            // 
            // lblHeader2
            // 
            this.lblHeader2.AutoSize = true;
            this.lblHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader2.ForeColor = System.Drawing.Color.Black;
            this.lblHeader2.Location = new System.Drawing.Point(16, 16);
            this.lblHeader2.Name = "lblHeader2";
            this.lblHeader2.Size = new System.Drawing.Size(142, 13);
            this.lblHeader2.TabIndex = 0;
            this.lblHeader2.Text = "#Выбор внешнего модуля:";
            // 
            // PanelFill
            // 
            this.PanelFill.Controls.Add(this.PanelNET);
            this.PanelFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelFill.Location = new System.Drawing.Point(0, 288);
            this.PanelFill.Name = "PanelFill";
            this.PanelFill.Size = new System.Drawing.Size(792, 285);
            this.PanelFill.TabIndex = 2;
            // 
            // PanelNET
            // 
            this.PanelNET.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PanelNET.Controls.Add(this.btnChange);
            this.PanelNET.Controls.Add(this.cbLoadType);
            this.PanelNET.Controls.Add(this.btnBrowse);
            this.PanelNET.Controls.Add(this.lblAssembly);
            this.PanelNET.Controls.Add(this.txtAssembly);
            this.PanelNET.Controls.Add(this.lblExtraFiles);
            this.PanelNET.Controls.Add(this.btnAddFiles);
            this.PanelNET.Controls.Add(this.btnDeleteFile);
            this.PanelNET.Controls.Add(this.lblLoadType);
            this.PanelNET.Controls.Add(this.lblLoadMoment);
            this.PanelNET.Controls.Add(this.cbLoadMoment);
            this.PanelNET.Controls.Add(this.lblLogMode);
            this.PanelNET.Controls.Add(this.cbLogMode);
            this.PanelNET.Controls.Add(this.grdList);
            this.PanelNET.Location = new System.Drawing.Point(0, 0);
            this.PanelNET.Name = "PanelNET";
            this.PanelNET.Size = new System.Drawing.Size(792, 280);
            this.PanelNET.TabIndex = 0;
            // 
            // btnChange
            // 
            this.btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnChange.BackColor2 = System.Drawing.Color.FromArgb(((int)(250)), ((int)(240)), ((int)(220)));
            this.btnChange.BackColor3 = System.Drawing.Color.FromArgb(((int)(230)), ((int)(220)), ((int)(200)));
            this.btnChange.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnChange.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnChange.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnChange.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.btnChange.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.btnChange.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnChange.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnChange.Image = null;
            this.btnChange.Location = new System.Drawing.Point(656, 123);
            this.btnChange.Name = "btnChange";
            this.btnChange.ShowFocusRect = true;
            this.btnChange.Size = new System.Drawing.Size(120, 24);
            this.btnChange.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnChange.TabIndex = 5;
            this.btnChange.Text = "#Обновить сборку";
            this.btnChange.UseColorGroup = false;
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // cbLoadType
            // 
            this.cbLoadType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLoadType.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
            controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
            controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
            controlButton2.Width = 16;
            this.cbLoadType.ButtonRight = controlButton2;
            this.cbLoadType.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbLoadType.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbLoadType.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbLoadType.EditValue = null;
            this.cbLoadType.ForeColor = System.Drawing.Color.Black;
            this.cbLoadType.HighLightColor = System.Drawing.Color.FromArgb(((int)(204)), ((int)(223)), ((int)(183)));
            this.cbLoadType.Location = new System.Drawing.Point(168, 196);
            this.cbLoadType.MainColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.cbLoadType.Name = "cbLoadType";
            this.cbLoadType.ReadOnly = true;
            this.cbLoadType.SelectedIndex = -1;
            this.cbLoadType.SelectedItem = null;
            this.cbLoadType.SelectedText = "";
            this.cbLoadType.SelectionLength = 0;
            this.cbLoadType.SelectionStart = 0;
            this.cbLoadType.Size = new System.Drawing.Size(480, 19);
            this.cbLoadType.TabIndex = 4;
            this.cbLoadType.UseLeftDots = false;
            this.cbLoadType.ViewOnly = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.BackColor2 = System.Drawing.Color.FromArgb(((int)(250)), ((int)(240)), ((int)(220)));
            this.btnBrowse.BackColor3 = System.Drawing.Color.FromArgb(((int)(230)), ((int)(220)), ((int)(200)));
            this.btnBrowse.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnBrowse.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnBrowse.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnBrowse.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.btnBrowse.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.btnBrowse.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnBrowse.Image = null;
            this.btnBrowse.Location = new System.Drawing.Point(656, 5);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.ShowFocusRect = true;
            this.btnBrowse.Size = new System.Drawing.Size(120, 24);
            this.btnBrowse.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "#Обзор";
            this.btnBrowse.UseColorGroup = false;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblAssembly
            // 
            this.lblAssembly.AutoSize = true;
            this.lblAssembly.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAssembly.ForeColor = System.Drawing.Color.Gray;
            this.lblAssembly.Location = new System.Drawing.Point(24, 10);
            this.lblAssembly.Name = "lblAssembly";
            this.lblAssembly.Size = new System.Drawing.Size(88, 13);
            this.lblAssembly.TabIndex = 0;
            this.lblAssembly.Text = "#Сборка (.NET):";
            // 
            // txtAssembly
            // 
            this.txtAssembly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAssembly.BorderColor = System.Drawing.Color.FromArgb(((int)(120)), ((int)(133)), ((int)(144)));
            this.txtAssembly.ColorGroup = galriTra.Controls.EColorGroup.GroupD;
            this.txtAssembly.DisabledBackColor = System.Drawing.Color.Empty;
            this.txtAssembly.DisabledBorderColor = System.Drawing.Color.Empty;
            this.txtAssembly.DisabledForeColor = System.Drawing.Color.Empty;
            this.txtAssembly.EditValue = "";
            this.txtAssembly.Location = new System.Drawing.Point(168, 7);
            this.txtAssembly.MainColor = System.Drawing.Color.Empty;
            this.txtAssembly.Name = "txtAssembly";
            this.txtAssembly.ReadOnly = true;
            this.txtAssembly.SelectionLength = 0;
            this.txtAssembly.SelectionStart = 0;
            this.txtAssembly.Size = new System.Drawing.Size(480, 19);
            this.txtAssembly.TabIndex = 1;
            this.txtAssembly.UseColorGroup = true;
            // 
            // lblExtraFiles
            // 
            this.lblExtraFiles.AutoSize = true;
            this.lblExtraFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblExtraFiles.ForeColor = System.Drawing.Color.Gray;
            this.lblExtraFiles.Location = new System.Drawing.Point(24, 51);
            this.lblExtraFiles.Name = "lblExtraFiles";
            this.lblExtraFiles.Size = new System.Drawing.Size(111, 13);
            this.lblExtraFiles.TabIndex = 0;
            this.lblExtraFiles.Text = "#Связанные файлы:";
            // 
            // btnAddFiles
            // 
            this.btnAddFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddFiles.BackColor2 = System.Drawing.Color.FromArgb(((int)(250)), ((int)(240)), ((int)(220)));
            this.btnAddFiles.BackColor3 = System.Drawing.Color.FromArgb(((int)(230)), ((int)(220)), ((int)(200)));
            this.btnAddFiles.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnAddFiles.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnAddFiles.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnAddFiles.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.btnAddFiles.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.btnAddFiles.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAddFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnAddFiles.Image = null;
            this.btnAddFiles.Location = new System.Drawing.Point(656, 48);
            this.btnAddFiles.Name = "btnAddFiles";
            this.btnAddFiles.ShowFocusRect = true;
            this.btnAddFiles.Size = new System.Drawing.Size(120, 24);
            this.btnAddFiles.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnAddFiles.TabIndex = 2;
            this.btnAddFiles.Text = "#Добавить файлы";
            this.btnAddFiles.UseColorGroup = false;
            this.btnAddFiles.Click += new System.EventHandler(this.btnAddFiles_Click);
            // 
            // btnDeleteFile
            // 
            this.btnDeleteFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDeleteFile.BackColor2 = System.Drawing.Color.FromArgb(((int)(250)), ((int)(240)), ((int)(220)));
            this.btnDeleteFile.BackColor3 = System.Drawing.Color.FromArgb(((int)(230)), ((int)(220)), ((int)(200)));
            this.btnDeleteFile.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.btnDeleteFile.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.btnDeleteFile.BackColorPressedTop = System.Drawing.Color.Empty;
            this.btnDeleteFile.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.btnDeleteFile.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.btnDeleteFile.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnDeleteFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnDeleteFile.Image = null;
            this.btnDeleteFile.Location = new System.Drawing.Point(656, 80);
            this.btnDeleteFile.Name = "btnDeleteFile";
            this.btnDeleteFile.ShowFocusRect = true;
            this.btnDeleteFile.Size = new System.Drawing.Size(120, 24);
            this.btnDeleteFile.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnDeleteFile.TabIndex = 2;
            this.btnDeleteFile.Text = "#Удалить файлы";
            this.btnDeleteFile.UseColorGroup = false;
            this.btnDeleteFile.Click += new System.EventHandler(this.btnDeleteFile_Click);
            // 
            // lblLoadType
            // 
            this.lblLoadType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLoadType.AutoSize = true;
            this.lblLoadType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLoadType.ForeColor = System.Drawing.Color.Gray;
            this.lblLoadType.Location = new System.Drawing.Point(24, 199);
            this.lblLoadType.Name = "lblLoadType";
            this.lblLoadType.Size = new System.Drawing.Size(85, 13);
            this.lblLoadType.TabIndex = 0;
            this.lblLoadType.Text = "#Тип загрузки:";
            // 
            // lblLoadMoment
            // 
            this.lblLoadMoment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLoadMoment.AutoSize = true;
            this.lblLoadMoment.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLoadMoment.ForeColor = System.Drawing.Color.Gray;
            this.lblLoadMoment.Location = new System.Drawing.Point(24, 227);
            this.lblLoadMoment.Name = "lblLoadMoment";
            this.lblLoadMoment.Size = new System.Drawing.Size(106, 13);
            this.lblLoadMoment.TabIndex = 0;
            this.lblLoadMoment.Text = "#Момент загрузки:";
            // 
            // cbLoadMoment
            // 
            this.cbLoadMoment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLoadMoment.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            controlButton3.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonDown")));
            controlButton3.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonHover")));
            controlButton3.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton3.ButtonUp")));
            controlButton3.Width = 16;
            this.cbLoadMoment.ButtonRight = controlButton3;
            this.cbLoadMoment.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbLoadMoment.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbLoadMoment.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbLoadMoment.EditValue = null;
            this.cbLoadMoment.ForeColor = System.Drawing.Color.Black;
            this.cbLoadMoment.HighLightColor = System.Drawing.Color.FromArgb(((int)(204)), ((int)(223)), ((int)(183)));
            this.cbLoadMoment.Location = new System.Drawing.Point(168, 224);
            this.cbLoadMoment.MainColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.cbLoadMoment.Name = "cbLoadMoment";
            this.cbLoadMoment.ReadOnly = true;
            this.cbLoadMoment.SelectedIndex = -1;
            this.cbLoadMoment.SelectedItem = null;
            this.cbLoadMoment.SelectedText = "";
            this.cbLoadMoment.SelectionLength = 0;
            this.cbLoadMoment.SelectionStart = 0;
            this.cbLoadMoment.Size = new System.Drawing.Size(480, 19);
            this.cbLoadMoment.TabIndex = 4;
            this.cbLoadMoment.UseLeftDots = false;
            this.cbLoadMoment.ViewOnly = true;
            // 
            // lblLogMode
            // 
            this.lblLogMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLogMode.AutoSize = true;
            this.lblLogMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblLogMode.ForeColor = System.Drawing.Color.Gray;
            this.lblLogMode.Location = new System.Drawing.Point(24, 255);
            this.lblLogMode.Name = "lblLogMode";
            this.lblLogMode.Size = new System.Drawing.Size(96, 13);
            this.lblLogMode.TabIndex = 0;
            this.lblLogMode.Text = "#Режим отладки:";
            // 
            // cbLogMode
            // 
            this.cbLogMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLogMode.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            controlButton4.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonDown")));
            controlButton4.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonHover")));
            controlButton4.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton4.ButtonUp")));
            controlButton4.Width = 16;
            this.cbLogMode.ButtonRight = controlButton4;
            this.cbLogMode.DisabledBackColor = System.Drawing.Color.Empty;
            this.cbLogMode.DisabledBorderColor = System.Drawing.Color.Empty;
            this.cbLogMode.DisabledForeColor = System.Drawing.Color.Empty;
            this.cbLogMode.EditValue = null;
            this.cbLogMode.ForeColor = System.Drawing.Color.Black;
            this.cbLogMode.HighLightColor = System.Drawing.Color.FromArgb(((int)(204)), ((int)(223)), ((int)(183)));
            this.cbLogMode.Location = new System.Drawing.Point(168, 252);
            this.cbLogMode.MainColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.cbLogMode.Name = "cbLogMode";
            this.cbLogMode.ReadOnly = true;
            this.cbLogMode.SelectedIndex = -1;
            this.cbLogMode.SelectedItem = null;
            this.cbLogMode.SelectedText = "";
            this.cbLogMode.SelectionLength = 0;
            this.cbLogMode.SelectionStart = 0;
            this.cbLogMode.Size = new System.Drawing.Size(480, 19);
            this.cbLogMode.TabIndex = 4;
            this.cbLogMode.UseLeftDots = false;
            this.cbLogMode.ViewOnly = true;
            // 
            // grdList
            // 
            this.grdList.AllowColumnResize = true;
            this.grdList.AllowSort = true;
            this.grdList.AllowToolTip = false;
            this.grdList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grdList.BackColor = System.Drawing.Color.White;
            this.grdList.BorderColor = System.Drawing.Color.FromArgb(((int)(152)), ((int)(192)), ((int)(109)));
            this.grdList.BorderWidth = 1;
            this.grdList.ColorGroup = galriTra.Controls.EColorGroup.GroupA;
            this.grdList.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.grdList.DataSource = null;
            this.grdList.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(235)), ((int)(240)), ((int)(220)));
            this.grdList.DisabledForeColor = System.Drawing.Color.Gray;
            this.grdList.DrawLines = false;
            this.grdList.FocusedColumn = null;
            this.grdList.Font = new System.Drawing.Font("Tahoma", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.grdList.HeaderColor = System.Drawing.Color.FromArgb(((int)(15)), ((int)(152)), ((int)(192)), ((int)(109)));
            this.grdList.HeaderHeight = 22;
            this.grdList.HighLightColor = System.Drawing.Color.FromArgb(((int)(248)), ((int)(251)), ((int)(245)));
            this.grdList.HoverColor = System.Drawing.Color.FromArgb(((int)(40)), ((int)(152)), ((int)(192)), ((int)(109)));
            this.grdList.LineColor = System.Drawing.Color.FromArgb(((int)(235)), ((int)(240)), ((int)(220)));
            this.grdList.LoadColumnWidthFromRegistry = true;
            this.grdList.Location = new System.Drawing.Point(168, 48);
            this.grdList.MultiSelect = false;
            this.grdList.Name = "grdList";
            this.grdList.SelectColor = System.Drawing.Color.FromArgb(((int)(229)), ((int)(239)), ((int)(218)));
            this.grdList.Size = new System.Drawing.Size(480, 136);
            this.grdList.SplitterColor = System.Drawing.Color.FromArgb(((int)(0)), ((int)(0)), ((int)(0)), ((int)(0)));
            this.grdList.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(51)), ((int)(0)), ((int)(0)), ((int)(0)));
            this.grdList.TabIndex = 7;
            this.grdList.Text = "oGrid1";
            this.grdList.TopPixel = 0;
            this.grdList.TopRowIndex = 0;
            // 
            // PluginEditControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelFill);
            this.Controls.Add(this.TopPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "PluginEditControl";
            this.Size = new System.Drawing.Size(792, 632);
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.PanelInfo.ResumeLayout(false);
            this.PanelInfo.PerformLayout();
            this.PanelChoice.ResumeLayout(false);
            this.PanelChoice.PerformLayout();
            this.PanelFill.ResumeLayout(false);
            this.PanelNET.ResumeLayout(false);
            this.PanelNET.PerformLayout();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Replaces the "#"-prefixed placeholder texts from InitializeComponent with localized
        /// strings; the second argument is the fallback when a key is missing. lblType and
        /// lblTypeInfo share the same key.
        /// </summary>
        private void SetLanguage()
        {
            this.lblAssemblyInfo.Text = Lang.Get(m_LangPref + "labels.plibrary", "Сборка:");
            this.lblTypeInfo.Text = Lang.Get(m_LangPref + "labels.ptype", "Тип:");
            this.lblGuidInfo.Text = Lang.Get(m_LangPref + "labels.pguid", "Guid модуля:");
            this.lblSelfNameInfo.Text = Lang.Get(m_LangPref + "labels.pinnername", "Собственное имя:");
            this.lblInterfaceInfo.Text = Lang.Get(m_LangPref + "labels.pinterface", "Версия интерфейса:");
            this.lblVersionInfo.Text = Lang.Get(m_LangPref + "labels.pversion", "Версия модуля:");
            this.lblHeader.Text = Lang.Get(m_LangPref + "labels.pinfo", "Информация о внешнем модуле:");
            this.lblName.Text = Lang.Get(m_LangPref + "labels.pexternalname", "Название:");
            this.lblDescription.Text = Lang.Get(m_LangPref + "labels.pdescription", "Описание:");
            this.lblType.Text = Lang.Get(m_LangPref + "labels.ptype", "Тип:");
            this.lblHeader2.Text = Lang.Get(m_LangPref + "labels.pchoice", "Выбор внешнего модуля:");
            this.lblAssembly.Text = Lang.Get(m_LangPref + "labels.pnet", "Сборка (.NET):");
            this.lblExtraFiles.Text = Lang.Get(m_LangPref + "labels.pfiles", "Связанные файлы:");
            this.lblLoadType.Text = Lang.Get(m_LangPref + "labels.ploadtype", "Тип загрузки:");
            this.lblLoadMoment.Text = Lang.Get(m_LangPref + "labels.ploadmoment", "Момент загрузки:");
            this.lblLogMode.Text = Lang.Get(m_LangPref + "labels.plogmode", "Режим отладки:");
            // The column captions need colName and colLocation to exist, which
            // InitializeGridControl arranges; these two lines would fail if the calls in the
            // constructor were reordered.
            this.colName.Caption = Lang.Get(m_LangPref + "table.filename", "Имя файла");
            this.colLocation.Caption = Lang.Get(m_LangPref + "table.path", "Относительное размещение");
            this.btnBrowse.Text = Lang.Get(m_LangPref + "browse", "Обзор");
            this.btnAddFiles.Text = Lang.Get(m_LangPref + "addfiles", "Добавить файлы");
            this.btnDeleteFile.Text = Lang.Get(m_LangPref + "deletefiles", "Удалить файлы");
            this.btnChange.Text = Lang.Get(m_LangPref + "changeassembly", "Обновить сборку");
        }
        #endregion

        #region Служебные методы

        /// <summary>
        /// Возвращает значение о том, переходит ли юзер к созданию нового plugin-модуля
        /// </summary>
        public bool IsCreating
        {
            // Reflects the most recent ChangeViewAndFill call: true after setting a plugin whose
            // Id is Guid.Empty or after btnChange_Click, false after setting an existing plugin.
            get { return this.m_IsCreating; }
        }

        /// <summary>
        /// Объект для изменения данных на "форме".
        /// </summary>
        public lanvaria.Objects.CPluginInfo PluginInfo
        {
            // Reading this property changes m_PluginInfo. It copies the name, description and
            // combo selections into the object, rebuilds Destination from m_XmlForms when there is
            // any, and returns the same instance the setter received. Each read re-parses the XML,
            // and the setter must have run first.
            get
            {
                this.m_PluginInfo.Name = this.txtName.Text;
                this.m_PluginInfo.Description = this.txtDescription.Editor.Text;

                // A combo value is written only when an item is selected. If the setter's IndexOf
                // found no match, the index is -1, so the object keeps the value it already had.
                CIntString loadtype = cbLoadType.SelectedItem as CIntString;
                if (loadtype != null)
                    m_PluginInfo.LoadType = (CPluginInfo.ELoadType)loadtype.Id;

                CIntString loadmoment = cbLoadMoment.SelectedItem as CIntString;
                if (loadmoment != null)
                    this.m_PluginInfo.LoadMoment = (CPluginInfo.ELoadMoment)loadmoment.Id;

                CIntString logmode = this.cbLogMode.SelectedItem as CIntString;
                if (logmode != null)
                    this.m_PluginInfo.LogMode = (CPluginInfo.ELogMode)logmode.Id;

                // With no form XML, whether from a new plugin not yet loaded or an existing one
                // whose loader could not be created, Destination is left untouched.
                if (this.m_XmlForms != "")
                {
                    ArrayList formarray = null;
                    // Each item set in the collection describes one form. A null result means
                    // nothing could be parsed, so formarray stays null and Destination is kept.
                    CMapperXmlItemSetCollection mainCol = lanvaria.Classes.CMapperXmlItemSetCollection.FromXml(this.m_XmlForms);
                    if (mainCol != null)
                    {
                        // Обрабатываем формы
                        for (int i = 0; i < mainCol.Count; ++i)
                        {
                            CMapperXmlItemSet xmlItemSet = mainCol[i];
                            // The try covers a whole set, so one bad form is logged with the full
                            // XML and skipped while the remaining forms are still processed. For
                            // example, an id that is not a valid Guid makes the Guid constructor
                            // throw.
                            CPluginFormInfo formInfo = new CPluginFormInfo();
                            try
                            {

                                // Обрабатываем все параметры формы.
                                for (int j = 0; j < xmlItemSet.Count; j++)
                                {
                                    CMapperXmlItem xmlItem = xmlItemSet[j];
                                    string value = "";
                                    string control = "";
                                    // Keys are matched case-insensitively and several aliases map
                                    // to the same field, such as name/caption and
                                    // description/descr/desc. Unknown keys are ignored.
                                    switch (xmlItem.Key.ToLower())
                                    {
                                        // The id is read through GetValueName, while names and
                                        // descriptions use GetNameValue; the two accessors are not
                                        // interchangeable here.
                                        case "id":
                                            value = CMapperXmlItem.GetValueName(xmlItem);
                                            formInfo.Id = new Guid(value);
                                            break;
                                        case "name":
                                        case "caption":
                                            value = CMapperXmlItem.GetNameValue(xmlItem);
                                            formInfo.Name = value;
                                            break;
                                        case "description":
                                        case "descr":
                                        case "desc":
                                            value = CMapperXmlItem.GetNameValue(xmlItem);
                                            formInfo.Description = value;
                                            break;
                                        // A numeric value is parsed with the current culture,
                                        // because the provider is null, and then truncated, so
                                        // "1.9" gives ControlType 1. Otherwise "form" gives 0 and
                                        // "control" gives 1, and any other text leaves ControlType
                                        // at its default.
                                        case "control":
                                        case "controltype":
                                            value = CMapperXmlItem.GetValueName(xmlItem).ToLower();
                                            control = CMapperXmlItem.GetNameValue(xmlItem).ToLower();
                                            double doubleval = 0;
                                            if (double.TryParse(value, System.Globalization.NumberStyles.Any, null, out doubleval))
                                            {
                                                formInfo.ControlType = (int)doubleval;
                                            }
                                            else
                                            {
                                                switch (value)
                                                {
                                                    case "form":
                                                        formInfo.ControlType = 0;
                                                        break;
                                                    case "control":
                                                        formInfo.ControlType = 1;
                                                        break;
                                                }
                                            }
                                            break;
                                        // The module type accepts a digit from 0 to 3 or one of
                                        // the names listed. For example, "crm" and "module" both
                                        // give 1, and "method" gives 3.
                                        case "module":
                                        case "moduletype":
                                            value = CMapperXmlItem.GetValueName(xmlItem).ToLower();
                                            control = CMapperXmlItem.GetNameValue(xmlItem).ToLower();
                                            int moduleType = -1;
                                            if (moduleType < 0)
                                            {
                                                switch (value)
                                                {
                                                    case "0":
                                                    case "dialog":
                                                        moduleType = 0;
                                                        break;
                                                    case "1":
                                                    case "crm":
                                                    case "module":
                                                        moduleType = 1;
                                                        break;
                                                    case "2":
                                                    case "scriptcomponent":
                                                    case "component":
                                                        moduleType = 2;
                                                        break;
                                                    case "3":
                                                    case "dynamicmethod":
                                                    case "method":
                                                        moduleType = 3;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                formInfo.ModuleType = moduleType;
                                            }
                                            // If the first accessor's string matched nothing, the
                                            // same alias table is tried on the string from
                                            // GetNameValue. For example, a value of "" with a name
                                            // of "component" still gives 2.
                                            if (moduleType < 0)
                                            {
                                                switch (control)
                                                {
                                                    case "0":
                                                    case "dialog":
                                                        moduleType = 0;
                                                        break;
                                                    case "1":
                                                    case "crm":
                                                    case "module":
                                                        moduleType = 1;
                                                        break;
                                                    case "2":
                                                    case "scriptcomponent":
                                                    case "component":
                                                        moduleType = 2;
                                                        break;
                                                    case "3":
                                                    case "dynamicmethod":
                                                    case "method":
                                                        moduleType = 3;
                                                        break;
                                                }
                                            }
                                            // ModuleType is assigned only on a match, so
                                            // unrecognized text keeps CPluginFormInfo's default.
                                            if (moduleType >= 0)
                                            {
                                                formInfo.ModuleType = moduleType;
                                            }
                                            break;
                                    }
                                }
                                // formarray is created only when a set parses without an
                                // exception. If every set fails, it stays null and the Destination
                                // rebuild below is skipped.
                                if (formarray == null)
                                    formarray = new ArrayList();

                                formarray.Add(formInfo);
                            }
                            catch (Exception ex)
                            {
                                ClientStatic.Log(ex.ToString() + "\n" + "Получение информации о формах:" + "\n" + this.m_XmlForms);
                            }
                        }
                    }
                    // Destination is rebuilt from zero rather than added to. ModuleType 0 or 1
                    // adds MainField, 2 adds Server, and 3 or anything else adds nothing. For
                    // example, forms of types 0 and 2 give MainField | Server, while a single
                    // type-3 form gives 0.
                    if (formarray != null)
                    {
                        // Раздаем права на уровень использования
                        CPluginInfo.EDestination destination = 0;
                        for (int i = 0; i < formarray.Count; i++)
                        {
                            // Debug.Assert only checks in debug builds; in release builds the `as`
                            // cast below is what guards the type.
                            System.Diagnostics.Debug.Assert(
                                formarray[i] is CPluginFormInfo,
                                "Неверный формат данных получения/записи plugins-форм");
                            CPluginFormInfo formInfo = formarray[i] as CPluginFormInfo;
                            switch (formInfo.ModuleType)
                            {
                                case 1:
                                case 0:
                                    destination |= CPluginInfo.EDestination.MainField;
                                    break;
                                case 2:
                                    destination |= CPluginInfo.EDestination.Server;
                                    break;
                            }
                        }
                        this.m_PluginInfo.Destination = destination;
                    }
                }

                return this.m_PluginInfo;
            }
            // The value must not be null, since the log line reads value.Name and value.Id. The
            // detail labels, the assembly text and m_XmlForms are cleared first, so
            // ChangeViewAndFill refills them only from the new plugin.
            set
            {
                ClientStatic.Log("AdminPlugins. Setting value of PluginInfo on Edit: " + value.Name + ", id = " + value.Id.ToString());
                this.m_PluginInfo = value;
                this.lblGuidVal.Text = "";
                this.lblAssemblyVal.Text = "";
                this.lblSelfNameVal.Text = "";
                this.lblVersionVal.Text = "";
                this.lblInterfaceVal.Text = "";
                this.txtAssembly.Text = "";
                this.m_XmlForms = "";

                // An empty Id marks a plugin not yet registered. The defaults are written into the
                // object here so that the IndexOf lookups below select Local and OnFirstCall.
                if (this.m_PluginInfo.Id == System.Guid.Empty)
                {
                    ChangeViewAndFill(true);
                    this.m_PluginInfo.LoadType = CPluginInfo.ELoadType.Local;
                    this.m_PluginInfo.LoadMoment = CPluginInfo.ELoadMoment.OnFirstCall;
                }
                else
                {
                    ChangeViewAndFill(false);
                }
                // Name and description are filled after ChangeViewAndFill, because that call does
                // not touch these two controls.
                this.txtName.Text = m_PluginInfo.Name;
                this.txtDescription.Editor.Text = m_PluginInfo.Description;

                // Each combo is selected by looking up the stored enum value as an item Id. A
                // value with no matching item yields index -1, and the getter then keeps the
                // object's value.
                this.cbLoadType.SelectedIndex = this.cbLoadType.Properties.Items.IndexOf(
                    new CIntString((int)this.m_PluginInfo.LoadType, ""));
                this.cbLoadMoment.SelectedIndex = this.cbLoadMoment.Properties.Items.IndexOf(
                    new CIntString((int)this.m_PluginInfo.LoadMoment, ""));
                this.cbLogMode.SelectedIndex = this.cbLogMode.Properties.Items.IndexOf(
                    new CIntString((int)this.m_PluginInfo.LogMode, ""));
                this.txtName.Focus();
                this.ActiveControl = this.txtName;
            }
        }

        /// <summary>
        /// Switches the layout between the creating view and the editing view. For an existing
        /// plugin it also fills the read-only labels and m_XmlForms from a PluginLoader.
        /// </summary>
        private void ChangeViewAndFill(bool iscreating)
        {
            if (iscreating)
            {
                // m_IsCreating is set before the type combo is re-selected below, so that the
                // cbxType handler writes Type into m_PluginInfo.
                this.m_IsCreating = true;
                this.PanelChoice.Visible = true;
                this.PanelInfo.Visible = false;
                // 196 is the bottom of PanelChoice (top 136 + height 60), so the panel below
                // starts right under the type selector.
                this.TopPanel.Height = 196;

                this.btnBrowse.Enabled = true;
                this.txtAssembly.Enabled = true;
                // Going to -1 first makes setting index 0 fire SelectedIndexChanged even when 0
                // was already selected. The handler then docks PanelNET to Fill and sets Type to
                // Net.
                this.cbxType.SelectedIndex = -1;
                this.cbxType.SelectedIndex = 0;
                // These reset the combos to the Local and OnFirstCall defaults; the PluginInfo
                // setter and btnChange_Click then re-select the stored values.
                this.cbLoadType.SelectedIndex = 1;
                this.cbLoadMoment.SelectedIndex = 0;
                // Save stays disabled until btnBrowse_Click loads an assembly and re-enables
                // button 1.
                this.ButtonBar.ChangeButtonEnable(1, false);

                this.btnChange.Visible = false;
            }
            else
            {
                this.m_IsCreating = false; 
                this.PanelInfo.Visible = true;
                this.PanelChoice.Visible = false;
                // 288 is the bottom of PanelInfo (top 128 + height 160), so all six detail rows
                // and the separator stay visible.
                this.TopPanel.Height = 288;

                // Only the Net type shows PanelNET; for any other type the assembly and file area
                // is hidden.
                switch (m_PluginInfo.Type)
                {
                    case CPluginInfo.EPluginType.Net: // NET
                        {
                            // PanelNET is moved 35 px up and made 35 px taller. Its assembly row
                            // (txtAssembly at y 7, btnBrowse at y 5) then lies above PanelFill's
                            // top edge and is clipped, while the file list and combos shift up and
                            // fill the space.
                            this.PanelNET.Dock = System.Windows.Forms.DockStyle.None;
                            this.PanelNET.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right | AnchorStyles.Left;
                            this.PanelNET.Left = 0;
                            this.PanelNET.Top = -35;
                            this.PanelNET.Width = this.PanelFill.Width;
                            this.PanelNET.Height = this.PanelFill.Height + 35;
                            this.btnBrowse.Enabled = false;
                            this.txtAssembly.Enabled = false;
                            this.PanelNET.Visible = true;
                            break;
                        }
                    default:
                        {
                            this.PanelNET.Visible = false;
                            break;
                        }
                }
                // For an existing plugin Save is enabled at once, and btnChange becomes the way to
                // pick a replacement assembly.
                this.ButtonBar.ChangeButtonEnable(1, true);
                this.btnChange.Visible = true;


                // A loader already running for this Id is reused. Otherwise one is created from
                // the plugin directory using the default registration load type and the plugin's
                // log mode.
                PluginLoader loader = PluginWrapper.GetPluginLoader(this.m_PluginInfo.Id);
                if (loader == null)
                {
                    string loadpath = lanvaria.Objects.LanvariaApp.PluginDirectory;
                    // Path.Combine returns m_PluginInfo.Path unchanged when it is absolute; only a
                    // relative stored path is resolved against PluginDirectory.
                    loadpath = System.IO.Path.Combine(loadpath, m_PluginInfo.Path);
                    int domaintype = PluginWrapper.DefaultRegLoadType;
                    loader = PluginWrapper.GetPluginLoader(loadpath, domaintype, (int)this.m_PluginInfo.LogMode);
                    if (loader == null)
                    {
                        string errstr = "";
                        PluginWrapper.CheckAssemblyState(loadpath, domaintype, ref errstr);
                    }
                }
                // The Guid is always shown. The assembly label falls back to the file name from
                // the stored path and is replaced by the loader's AssemblyName when a loader
                // exists.
                this.lblGuidVal.Text = this.m_PluginInfo.Id.ToString();

                this.lblAssemblyVal.Text = System.IO.Path.GetFileName(this.m_PluginInfo.Path);
                if (loader != null)
                {
                    this.lblAssemblyVal.Text = loader.AssemblyName;
                    this.lblSelfNameVal.Text = loader.GetModuleName();
                    this.lblVersionVal.Text = loader.GetModuleVersion();
                    this.lblInterfaceVal.Text = loader.GetInterfaceVersion(0).ToString();
                    // m_XmlForms is filled only from a loader. Without one it stays "", and the
                    // PluginInfo getter then leaves Destination unchanged.
                    this.m_XmlForms = loader.GetForms();
                }
            }
        }

        /// <summary>
        /// Функция возвращает список файлов, относящихся к plugin-модулю.
        /// </summary>
        public ArrayList ExtraFiles
        {
            // Builds a change list from the baseline and the working list, matching entries by
            // file name case-insensitively. For example, in edit mode with a baseline of {a, b}
            // and a working list of {b (ActiveNorm), c (LibrUpdated)}, the result is a Delete for
            // a and an Add for c, while b produces nothing. Every entry is a new CPluginFile, so
            // the two lists themselves are left unmarked.
            get
            {
                // Any open cell editor in grdList is closed before the lists are read.
                this.grdList.CloseEditor();
                ArrayList list = new ArrayList();
                // firsthash indexes the baseline and secondhash the working list, both by
                // lowercase file name. Duplicate names collapse to the last entry seen.
                Hashtable firsthash = new Hashtable();
                Hashtable secondhash = new Hashtable();
                int i; string name;
                CPluginFile pluginfile;
                for (i = 0; i < this.m_ExtraFilesStart.Count; i++)
                {
                    pluginfile = this.m_ExtraFilesStart[i] as CPluginFile;
                    if (pluginfile != null)
                    {
                        name = pluginfile.FileName.ToLower();
                        firsthash[name] = pluginfile;
                    }
                }
                for (i = 0; i < this.m_ExtraFiles.Count; i++)
                {
                    pluginfile = this.m_ExtraFiles[i] as CPluginFile;
                    name = pluginfile.FileName.ToLower();
                    secondhash[name] = pluginfile;
                }
                // A baseline entry whose name is gone from the working list becomes a Delete
                // entry.
                for (i = 0; i < this.m_ExtraFilesStart.Count; i++)
                {
                    pluginfile = m_ExtraFilesStart[i] as CPluginFile;
                    if (pluginfile != null && !secondhash.Contains(pluginfile.FileName.ToLower()))
                    {
                        CPluginFile newfile = new CPluginFile(pluginfile);
                        newfile.ModifyType = CPluginFile.EModifyType.Delete;
                        list.Add(newfile);
                    }
                }
                // A working entry unknown to the baseline becomes an Add entry. Its bytes are read
                // from FilePath only if that file exists; otherwise it is added without data.
                for (i = 0; i < this.m_ExtraFiles.Count; i++)
                {
                    pluginfile = m_ExtraFiles[i] as CPluginFile;
                    if (pluginfile != null)
                    {
                        CPluginFile newfile = new CPluginFile(pluginfile);
                        if (!firsthash.Contains(pluginfile.FileName.ToLower()))
                        {
                            newfile.ModifyType = CPluginFile.EModifyType.Add;

                            // Обязательный файл для передачи данных на сервер.
                            string abspath = newfile.FilePath;
                            if (System.IO.File.Exists(abspath))
                            {
                                newfile.FileData = lanvaria.Objects.FileOperator.GetFileFromPath(abspath);
                            }

                            list.Add(newfile);
                            continue;
                        }
                        // For a file already in the start list, its Type decides further entries. Updated becomes a Move.
                        // LibrUpdated and ActiveLibrUpdated become an Update carrying fresh file
                        // contents.
                        switch (newfile.Type)
                        {
                            case CPluginFile.EType.Updated:
                                {
                                    newfile.ModifyType = CPluginFile.EModifyType.Move;
                                    list.Add(newfile);
                                    break;
                                }
                            case CPluginFile.EType.LibrUpdated:
                            case CPluginFile.EType.ActiveLibrUpdated:
                                {
                                    newfile.ModifyType = CPluginFile.EModifyType.Update;
                                    string abspath = newfile.FilePath;
                                    if (System.IO.File.Exists(abspath))
                                    {
                                        newfile.FileData = lanvaria.Objects.FileOperator.GetFileFromPath(abspath);
                                    }
                                    list.Add(newfile);
                                    break;
                                }
                            // An unchanged file is sent again only while creating, for example
                            // after btnChange_Click. Its contents are read from
                            // <PluginDirectory>\[<plugin Id>]\Files combined with FilePath; if
                            // FilePath is absolute, Path.Combine uses it as is. In edit mode an
                            // unchanged file produces no entry.
                            case CPluginFile.EType.ActiveNorm:
                                {
                                    if (this.m_IsCreating)
                                    {
                                        string file = newfile.FilePath;
                                        string pluginsDir = lanvaria.Objects.LanvariaApp.PluginDirectory;
                                        string filesDir = System.IO.Path.Combine(pluginsDir, string.Format("[{0}]\\Files", this.m_PluginInfo.Id.ToString()));
                                        file = System.IO.Path.Combine(filesDir, file);
                                        if (System.IO.File.Exists(file))
                                        {
                                            newfile.FileData = lanvaria.Objects.FileOperator.GetFileFromPath(file);
                                        }
                                        list.Add(newfile);
                                    }
                                    break;
                                }
                        }
                    }
                }
                return list;
            }
            // A null value becomes an empty baseline. The working list is rebuilt from new
            // CPluginFile objects marked ActiveNorm, so grid edits change those objects and not
            // the baseline entries. Entries that are not CPluginFile are skipped in both lists'
            // later use.
            set
            {
                this.m_ExtraFilesStart = value;
                if (this.m_ExtraFilesStart == null)
                    this.m_ExtraFilesStart = new ArrayList();
                this.m_ExtraFiles.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        CPluginFile file = m_ExtraFilesStart[i] as CPluginFile;
                        if (file != null)
                        {
                            CPluginFile newfile = new CPluginFile(file);
                            newfile.Type = CPluginFile.EType.ActiveNorm;
                            m_ExtraFiles.Add(newfile);
                        }
                    }
                }
                // The grid is rebound so it shows the rebuilt working list.
                RefreshGridData();
            }
        }
        #endregion

        #region Обработчики событий

        /// <summary>
        /// The tag is the number given to each ButtonProperty in the constructor, and a non-int tag
        /// makes the cast throw. Each event fires only if someone subscribed. The control neither
        /// saves nor closes by itself; other tags are ignored.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case 1: if (this.SaveChanges != null) { this.SaveChanges(); } break; //сохранить (F2)
                case 2: if (this.CancelChanges != null) { this.CancelChanges(); } break; // отмена (esc)
            }
        }
        #region IClientControl
        /// <summary>
        /// These interface members do nothing, so showing or hiding the control and keys forwarded
        /// from the main form have no effect here.
        /// </summary>
        public void ClientShow()
        {
        }
        public void ClientHide()
        {
        }
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Only Id 0 (.NET) is handled. PanelNET is docked to Fill, which undoes the offset layout
        /// from the edit view, and Type is written only while creating, because the constructor
        /// fires this handler before m_PluginInfo exists.
        /// </summary>
        private void cbxType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CIntString value = this.cbxType.SelectedItem as CIntString;
            if (value == null)
                return;
            switch (value.Id)
            {
                case 0:
                    {
                        this.PanelNET.Visible = true;
                        this.PanelNET.Dock = System.Windows.Forms.DockStyle.Fill;
                        if (this.m_IsCreating)
                        {
                            m_PluginInfo.Type = CPluginInfo.EPluginType.Net;
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Hides the progress notification and then pauses through ClientStatic.Timeout before the
        /// caller shows its warning.
        /// </summary>
        private void HideLoadNotify(System.Guid idnotify)
        {
            ClientStatic.Notify.Hide(idnotify);
            ClientStatic.Timeout(100);
        }

        /// <summary>
        /// Registers a new assembly or archive. The flow is: pick a file and remember its folder;
        /// show a progress notification; for an archive, extract it to a temp folder, read
        /// arch.config or arch.info, check the required server version and locate the main library
        /// under files; load it through PluginWrapper and resolve any id conflict; then fill
        /// m_PluginInfo and the form, and for archives also the extra files, name, description and
        /// load settings. Every early return still hides the notification through the finally
        /// block.
        /// </summary>
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            string msgstr = "";
            try
            {
                ClientStatic.Log("plugin browse");
                OpenFileDialog dlg = new OpenFileDialog();
                msgstr = "Выберите файл сборки регистрируемого plugin-модуля";
                msgstr = Lang.Get(m_LangPref + "notify.selectpluginlib", msgstr);
                dlg.Title = msgstr;
                dlg.DefaultExt = "dll";
                string libname = Lang.Get(m_LangPref + "arcfiles", "Файлы библиотек и архивов");
                string allname = Lang.Get(m_LangPref + "allfiles", "Все файлы");
                dlg.Filter = libname + " (*.dll,*.arcplg,*.arcplgz,*.arcplgf,*.zip)|*.dll;*.arcplg;*.arcplgz;*.arcplgf;*.zip|" +
                    allname + " (*.*)|*.*";
                dlg.Multiselect = false;
                // The last used folder is stored in the registry under PluginRegisterInitialDir
                // and shared with btnAddFiles_Click; the user's documents folder is the fallback.
                dlg.InitialDirectory = ClientStatic.Registry_GetString("PluginRegisterInitialDir", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.Refresh();
                    string assemblypath = dlg.FileName;
                    ClientStatic.Registry_Set("PluginRegisterInitialDir", System.IO.Path.GetDirectoryName(assemblypath));
                    // A name that does not exist on disk is ignored silently, with no
                    // notification.
                    if (System.IO.File.Exists(assemblypath))
                    {
                        msgstr = "Производится подключение plugin-программы...";
                        msgstr = Lang.Get(m_LangPref + "notify.waitpluginloading", msgstr);
                        // The notification id is hidden in the finally block below, so the inner
                        // returns need not hide it themselves.
                        System.Guid idnotify = ClientStatic.Notify.ShowInfo(msgstr, false);

                        try
                        {
                            // Archive detection
                            string arcFolder = "";
                            string arcFilesFolder = "";
                            string pluginMainLib = "";
                            string arcName = "";
                            string arcDescr = "";
                            int arcLoadQuality = -1;
                            int arcLoadTime = -1;
                            int arctype = 0;
                            // The archive type comes from the lowercased extension without its
                            // dot. For example, "Plug.ARCPLGZ" gives "arcplgz" and type 3, which
                            // is extracted with ZipLib. cab/arcplg use CabCompressor and
                            // fc/arcplgf use FolderCompressor; any other extension, such as dll,
                            // keeps type 0 and is loaded directly as the assembly.
                            switch (System.IO.Path.GetExtension(assemblypath).ToLower().TrimStart('.'))
                            {
                                case "cab": case "arcplg": arctype = 1; break;
                                case "fc": case "arcplgf": arctype = 2; break;
                                case "zip": case "arcplgz": arctype = 3; break;
                            }
                            if (arctype > 0)
                            {
                                // Это архив.
                                // Создаем папку под него и открываем туда.
                                string arcDir = System.IO.Path.Combine(LanvariaApp.TempDirectory, "archplug" + "\\" + System.DateTime.Now.ToString("HHmmyyffff"));
                                System.IO.Directory.CreateDirectory(arcDir);
                                // Any exception during extraction is reported as a damaged or
                                // wrong-format archive and the operation stops.
                                try
                                {
                                    switch (arctype)
                                    {
                                        case 1: CabCompressor.Extract(assemblypath, arcDir); break;
                                        case 2: FolderCompressor.Decode(assemblypath, arcDir, 0); break;
                                        case 3: ZipLib.UnZip(assemblypath, arcDir); break;
                                    }
                                }
                                catch
                                {
                                    HideLoadNotify(idnotify);
                                    msgstr = "Архив поврежден или неверного формата";
                                    msgstr = Lang.Get(m_LangPref + "notify.arcerror", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                    return;
                                }
                                // An archive must hold a files subfolder with the payload; the
                                // description files are read from the archive root, next to it.
                                string arcDir_Files = System.IO.Path.Combine(arcDir, "files");
                                if (!System.IO.Directory.Exists(arcDir_Files))
                                {
                                    HideLoadNotify(idnotify);
                                    msgstr = "Архив неверного формата";
                                    msgstr = Lang.Get(m_LangPref + "notify.arcformaterror", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                    return;
                                }

                                //Проверяем файлы описания
                                string arc_liblocation = "";
                                string arc_name = "";
                                string arc_description = "";
                                int arc_loadtype = -1;
                                int arc_loadmoment = -1;
                                string arc_requiredver = "";
                                string config_file = System.IO.Path.Combine(arcDir, "arch.info");
                                string config_json = System.IO.Path.Combine(arcDir, "arch.config");
                                // arch.config (JSON) takes precedence; arch.info (XML) is read
                                // only when the JSON file is absent. If neither exists, the
                                // operation stops with a warning.
                                if (System.IO.File.Exists(config_json))
                                {
                                    bool descrloaded = false;
                                    Hashtable table = null;
                                    // Any read or parse error is swallowed. descrloaded becomes
                                    // true only for a Hashtable with a non-empty mainlib, so every
                                    // other outcome produces the format warning below.
                                    try 
                                    {
                                        string encodedstring = FileOperator.ReadTextFileUTF8(config_json);
                                        object parsedobj = ParserJSON.Parse(encodedstring);
                                        table = parsedobj as System.Collections.Hashtable;

                                        if (table != null)
                                        {
                                            arc_liblocation = Utils.IsNullString(table["mainlib"], "");
                                            if (!string.IsNullOrEmpty(arc_liblocation))
                                            {
                                                descrloaded = true;

                                                // name may be a plain string or an object keyed by
                                                // language code. IsNullStringStrict is tried first,
                                                // and the per-language lookup runs only when that
                                                // gives an empty string.
                                                arc_name = Utils.IsNullStringStrict(table["name"], "");
                                                if (string.IsNullOrEmpty(arc_name))
                                                {
                                                    Hashtable namehashtable = table["name"] as Hashtable;
                                                    if (namehashtable != null)
                                                    {
                                                        string valuestr = "";
                                                        // Language keys are lowercased so that "RU" and "ru"
                                                        // match the same entry.
                                                        Hashtable langhashtable = new Hashtable();
                                                        foreach (DictionaryEntry entry in namehashtable)
                                                        {
                                                            string lang = entry.Key as string;
                                                            if (!string.IsNullOrEmpty(lang))
                                                            {
                                                                langhashtable[lang.ToLower()] = entry.Value;
                                                            }
                                                        }
                                                        // At most three lookups are made. Russian (ru, rus
                                                        // or an empty code) falls back to en and then ru
                                                        // again; English falls back to ru and then en. Any
                                                        // other code, such as "de", tries de, then en, then
                                                        // ru, because the en case moves on to ru.
                                                        string currlang = Lang.CurrentLanguageCode.ToLower();
                                                        int readcount = 0;
                                                        while (readcount < 3 && string.IsNullOrWhiteSpace(valuestr))
                                                        {
                                                            readcount++;
                                                            switch (currlang)
                                                            {
                                                                case "ru": case "rus": case "":
                                                                    valuestr = Utils.IsNullString(langhashtable["ru"], "");
                                                                    if (!string.IsNullOrWhiteSpace(valuestr)) continue;
                                                                    currlang = "en";
                                                                    break;
                                                                case "en": case "eng":
                                                                    valuestr = Utils.IsNullString(langhashtable["en"], "");
                                                                    if (!string.IsNullOrWhiteSpace(valuestr)) continue;
                                                                    currlang = "ru";
                                                                    break;
                                                                default:
                                                                    valuestr = Utils.IsNullString(langhashtable[currlang], "");
                                                                    if (string.IsNullOrWhiteSpace(valuestr)) currlang = "en";
                                                                    break;
                                                            }
                                                        }
                                                        // If every lookup is empty, the first entry the
                                                        // Hashtable enumerator returns is used; its order is
                                                        // unspecified, and a non-string value gives "".
                                                        if (string.IsNullOrWhiteSpace(valuestr))
                                                        {
                                                            var enumerator = namehashtable.GetEnumerator();
                                                            if (enumerator.MoveNext())
                                                            {
                                                                valuestr = Utils.IsNullString(enumerator.Value as string, "");
                                                            }
                                                        }
                                                        arc_name = valuestr;
                                                    }
                                                }
                                                // The description resolves in the same two ways as
                                                // the name, with identical language fallback.
                                                arc_description = Utils.IsNullStringStrict(table["description"], "");
                                                if (string.IsNullOrEmpty(arc_description))
                                                {
                                                    Hashtable descrhashtable = table["description"] as Hashtable;
                                                    if (descrhashtable != null)
                                                    {
                                                        string valuestr = "";
                                                        Hashtable langhashtable = new Hashtable();
                                                        foreach(DictionaryEntry entry in descrhashtable)
                                                        {
                                                            string lang = entry.Key as string;
                                                            if (!string.IsNullOrEmpty(lang))
                                                            {
                                                                langhashtable[lang.ToLower()] = entry.Value;
                                                            }
                                                        }
                                                        string currlang = Lang.CurrentLanguageCode.ToLower();
                                                        int readcount = 0;
                                                        while (readcount < 3 && string.IsNullOrWhiteSpace(valuestr))
                                                        {
                                                            readcount++;
                                                            switch (currlang)
                                                            {
                                                                case "ru": case "rus": case "":
                                                                    valuestr = Utils.IsNullString(langhashtable["ru"], "");
                                                                    if (!string.IsNullOrWhiteSpace(valuestr)) continue;
                                                                    currlang = "en";
                                                                    break;
                                                                case "en": case "eng":
                                                                    valuestr = Utils.IsNullString(langhashtable["en"], "");
                                                                    if (!string.IsNullOrWhiteSpace(valuestr)) continue;
                                                                    currlang = "ru";
                                                                    break;
                                                                default:
                                                                    valuestr = Utils.IsNullString(langhashtable[currlang], "");
                                                                    if (string.IsNullOrWhiteSpace(valuestr)) currlang = "en";
                                                                    break;
                                                            }
                                                        }
                                                        if (string.IsNullOrWhiteSpace(valuestr))
                                                        {
                                                            var enumerator = descrhashtable.GetEnumerator();
                                                            if (enumerator.MoveNext())
                                                            {
                                                                valuestr = Utils.IsNullString(enumerator.Value as string, "");
                                                            }
                                                        }
                                                        arc_description = valuestr;
                                                    }
                                                }
                                                // The load mode and load moment are integer enum
                                                // values matched later against combo Ids; -1 or an
                                                // unknown number leaves the combo as it is. The last
                                                // key read is the minimum required server version.
                                                arc_loadtype = Utils.IsNullInt(table["loadmode"], -1);
                                                arc_loadmoment = Utils.IsNullInt(table["loadmoment"], -1);
                                                arc_requiredver = Utils.IsNullString(table["oktellver"], "");
                                            }
                                        }
                                    }
                                    catch { }
                                    if (!descrloaded)
                                    {
                                        msgstr = "Описание архива имеет неверный формат";
                                        msgstr = Lang.Get(m_LangPref + "notify.arcdescrformaterror", msgstr);
                                        ClientStatic.Notify.ShowWarning(msgstr);
                                        return;
                                    }
                                }
                                else if (System.IO.File.Exists(config_file))
                                {
                                    // Only the item set named "common" (case-insensitive) is read;
                                    // other sets and unknown keys are ignored. A missing mainlib
                                    // is caught by the empty-string check further down.
                                    var xmlStruct = lanvaria.Classes.CMapperXmlItemSetCollection.FromXmlFile(config_file);
                                    if (xmlStruct == null)
                                    {
                                        HideLoadNotify(idnotify);
                                        msgstr = "Описание архива имеет неверный формат";
                                        msgstr = Lang.Get(m_LangPref + "notify.arcdescrformaterror", msgstr);
                                        ClientStatic.Notify.ShowWarning(msgstr);
                                        return;
                                    }
                                    for (int iset = 0; iset < xmlStruct.Count; iset++)
                                    {
                                        var itemset = xmlStruct[iset];
                                        switch (itemset.Name.ToLower())
                                        {
                                            case "common":
                                                for (int itm = 0; itm < itemset.Count; itm++)
                                                {
                                                    var item = itemset[itm];
                                                    switch (item.Key.ToLower())
                                                    {
                                                        case "mainlib": arc_liblocation = lanvaria.Classes.CMapperXmlItem.GetNameValue(item); break;
                                                        case "name": arc_name = lanvaria.Classes.CMapperXmlItem.GetNameValue(item); break;
                                                        case "description": arc_description = lanvaria.Classes.CMapperXmlItem.GetNameValue(item); break;
                                                        case "loadmode": arc_loadtype = Utils.IsNullInt(lanvaria.Classes.CMapperXmlItem.GetNameValue(item), -1); break;
                                                        case "loadmoment": arc_loadmoment = Utils.IsNullInt(lanvaria.Classes.CMapperXmlItem.GetNameValue(item), -1); break;
                                                        case "oktellver": arc_requiredver = Utils.IsNullString(lanvaria.Classes.CMapperXmlItem.GetNameValue(item), ""); break;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    HideLoadNotify(idnotify);
                                    msgstr = "Архив не содержит описания";
                                    msgstr = Lang.Get(m_LangPref + "notify.arcdescrabsent", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                    return;
                                }
                                // The version check runs only when the description names a
                                // required version.
                                if (!string.IsNullOrEmpty(arc_requiredver))
                                {
                                    //Check versions
                                    string curver = ClientStatic.CP.System_GetVersionBuild();
                                    // If the fourth dot-separated part is a number from 1 to
                                    // 65535, it is replaced by the text of
                                    // FileOperator.GetBuildDate for that value. The same is done
                                    // to the required version below, so both strings are compared
                                    // in the same form. curver is rebuilt with dots for the
                                    // warning message.
                                    string[] curversplit = curver.Split('.');
                                    if (curversplit.Length >= 4)
                                    {
                                        uint flowercommitvalue = 0;
                                        if (uint.TryParse(curversplit[3], out flowercommitvalue))
                                        {
                                            if (flowercommitvalue > 0 && flowercommitvalue <= 65535)
                                            {
                                                curversplit[3] = FileOperator.GetBuildDate((ushort)flowercommitvalue).ToString();
                                                curver = "";
                                                for (int i = 0; i < curversplit.Length; i++)
                                                {
                                                    curver += curversplit[i] + ".";
                                                }
                                                curver = curver.TrimEnd('.');
                                            }
                                        }
                                    }
                                    //Parse required version value;
                                    string[] versplit = arc_requiredver.Split('.');
                                    if (versplit.Length >= 4)
                                    {
                                        uint flowercommitvalue = 0;
                                        if (uint.TryParse(versplit[3], out flowercommitvalue))
                                        {
                                            if (flowercommitvalue > 0 && flowercommitvalue <= 65535)
                                            {
                                                versplit[3] = FileOperator.GetBuildDate((ushort)flowercommitvalue).ToString();
                                            }
                                        }
                                    }
                                    // The parts are compared as integers up to the shorter length.
                                    // res is -1 when the current version is lower, 1 when higher
                                    // and 0 when equal. For example, current 2.6 against required
                                    // 2.5.9 gives 1. A non-numeric part makes int.Parse throw,
                                    // which ends in the outer catch.
                                    int res = -1;
                                    for (int i = 0; i < Math.Min(curversplit.Length, versplit.Length); i++)
                                    {
                                        int cur = int.Parse(curversplit[i]);
                                        int req = int.Parse(versplit[i]);
                                        if (cur < req)
                                        {
                                            res = -1; break;
                                        }
                                        else if (cur > req)
                                        {
                                            res = 1; break;
                                        }
                                        else
                                        {
                                            res = 0;
                                        }
                                    }
                                    if (res == 0)
                                    {
                                        if (curversplit.Length < versplit.Length)
                                        {
                                            res = -1;
                                        }
                                        else if (curversplit.Length > versplit.Length)
                                        {
                                            res = 1;
                                        }
                                    }
                                    switch (res)
                                    {
                                        case 1:
                                        case 0:
                                            break;
                                        case -1:
                                            //Abort loading
                                            HideLoadNotify(idnotify);
                                            // {0} is filled with the required version and {1} with
                                            // the current one, so localized texts must keep both
                                            // placeholders.
                                            msgstr = "Устанавливаемая версия плагина требует наличия службы сервера не ниже {0}. Текущая версия службы {1}";
                                            msgstr = Lang.Get(m_LangPref + "notify.arcversion", msgstr);
                                            msgstr = string.Format(msgstr, arc_requiredver, curver);
                                            ClientStatic.Notify.ShowWarning(msgstr);
                                            return;
                                    }
                                }
                                // The main library named in the description is resolved inside the
                                // files folder and must exist there; assemblypath then points at
                                // the extracted copy.
                                if (arc_liblocation == string.Empty)
                                {
                                    HideLoadNotify(idnotify);
                                    msgstr = "В описании не указан файл главной сборки";
                                    msgstr = Lang.Get(m_LangPref + "notify.arcdescrmainliberror", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                    return;
                                }
                                assemblypath = System.IO.Path.Combine(arcDir_Files, arc_liblocation);
                                if (!System.IO.File.Exists(assemblypath))
                                {
                                    HideLoadNotify(idnotify);
                                    msgstr = "Не обнаружен файл главной сборки";
                                    msgstr = Lang.Get(m_LangPref + "notify.arcmainlibabsent", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                    return;
                                }
                                // The archive results are copied to variables declared outside
                                // this block because they are applied only after the assembly has
                                // loaded.
                                arcFolder = arcDir;
                                arcFilesFolder = arcDir_Files;
                                pluginMainLib = arc_liblocation;
                                arcDescr = arc_description;
                                arcName = arc_name;
                                arcLoadQuality = arc_loadtype;
                                arcLoadTime = arc_loadmoment;
                            }
                            // The tick count taken before loading lets CreateTick < curtick
                            // identify a loader that already existed. The cast to uint keeps the
                            // comparison ordered when Environment.TickCount wraps to negative
                            // values.
                            uint curtick = (uint)System.Environment.TickCount;
                            int domaintype = PluginWrapper.DefaultRegLoadType;
                            PluginLoader loader = PluginWrapper.GetPluginLoaderReg(assemblypath, domaintype, 1);
                            if (loader == null)
                            {
                                string errstr = "";
                                // CheckAssemblyState explains the failure. Codes 1, 2/5, 3 and 4
                                // add a specific line, and code 4 also appends errstr; any other
                                // code shows only the general warning.
                                int errcode = PluginWrapper.CheckAssemblyState(assemblypath, domaintype, ref errstr);
                                string checkstr = "";
                                switch (errcode)
                                {
                                    case 1:
                                        checkstr = "\n" + Lang.Get(m_LangPref + "notify.asmnotfound", "Файл сборки не обнаружен."); break;
                                    case 2:
                                    case 5:
                                        checkstr = "\n" + Lang.Get(m_LangPref + "notify.asmcantload", "Указанная сборка не может быть загружена.\nПодробно в plugin лог-журнале."); break;
                                    case 3:
                                        checkstr = "\n" + Lang.Get(m_LangPref + "notify.asmnoobjects", "В сборке не обнаружены объекты."); break;
                                    case 4:
                                        checkstr = "\n" + Lang.Get(m_LangPref + "notify.asmnoiface", "Не обнаружено объектов с требуемым интерфейсом.");
                                        checkstr += "\n\n" + errstr; checkstr.Remove(checkstr.Length - 1, 1); break;
                                    default:
                                        break;
                                }
                                msgstr = "Невозможно подключить выбранную сборку как Plugin.";
                                msgstr = Lang.Get(m_LangPref + "notify.liberror", msgstr);
                                ClientStatic.Notify.ShowWarning(msgstr + checkstr);
                                return;
                            }
                            else
                            {
                                // An older loader means a module with the same id is already
                                // loaded. Inside the application domain it cannot be replaced
                                // until the client restarts, so the user is told and nothing
                                // changes. Otherwise the user may unbind it, which requires
                                // answering yes and passing BlockAdmin_Check.
                                bool abort = false;
                                if (loader.CreateTick < curtick)
                                {
                                    //В пулл загрузки строки попала ранее запущенная сборка
                                    if (loader.IsApplicationDomain)
                                    {
                                        //сборка запущена в домене приложения
                                        //прекращение работы над регистрацией
                                        msgstr = "Среди активных найден модуль с таким-же идентификатором.\n";
                                        msgstr += "Для регистрации выбранной plugin-программы необходимо перезагрузить клиентское приложение для выгрузки активной сборки и продолжить операцию.\n";
                                        msgstr = Lang.Get(m_LangPref + "notify.foundactiveguid", msgstr);
                                        lanvariaMB.ShowInfo(msgstr);
                                        abort = true;
                                    }
                                    else
                                    {
                                        //Сборка была загружена, убираем ее
                                        msgstr = "В системе уже зарегистрирован модуль с таким идентификатором.";
                                        msgstr += "\n\nCборка: {0}";
                                        msgstr += "\nИмя модуля: {1}";
                                        msgstr += "\nВерсия модуля: {2}";
                                        msgstr += "\n\nУдалить привязку?";
                                        msgstr += "\n\nВНИМАНИЕ!\nВ случае, если создаваемый модуль не будет сохранен, привязка не восстановится!";
                                        msgstr = Lang.Get(m_LangPref + "notify.foundregisteredguid", msgstr);
                                        msgstr = string.Format(msgstr, loader.AssemblyName, loader.GetModuleName(), loader.GetModuleVersion());
                                        DialogResult dret = lanvariaMB.ShowQuestion(msgstr);
                                        if (dret == DialogResult.No)
                                        {
                                            abort = true;
                                        }
                                        else if (!ClientStatic.BlockAdmin_Check())
                                        {
                                            abort = true;
                                        }
                                        else
                                        {
                                            Guid pluginid = loader.GetId();
                                            if (!loader.IsApplicationDomain)
                                            {
                                                // The old loader is unloaded and subscribers receive
                                                // its id through DeletePlugin. Loading is then
                                                // retried up to 10 more times with
                                                // ClientStatic.Timeout(100) between attempts,
                                                // because the first new attempt may still return
                                                // null.
                                                PluginWrapper.Unload(loader);
                                                if (this.DeletePlugin != null)
                                                {
                                                    this.DeletePlugin(pluginid);
                                                }
                                                loader = PluginWrapper.GetPluginLoaderReg(assemblypath, domaintype, 1);
                                                int checkcount = 0;
                                                while (loader == null && checkcount < 10)
                                                {
                                                    checkcount++;
                                                    ClientStatic.Timeout(100);
                                                    loader = PluginWrapper.GetPluginLoaderReg(assemblypath, domaintype, 1);
                                                }
                                            }
                                        }
                                    }
                                }
                                // On abort nothing in m_PluginInfo or the form changes, and the
                                // notification is hidden by the finally block.
                                if (!abort)
                                {

                                    if (loader == null)
                                    {
                                        msgstr = "При выполнении операции возникла ошибка. Информация в лог-журнале.";
                                        msgstr = Lang.Get(m_LangPref + "notify.operationerror", msgstr);
                                        ClientStatic.Notify.ShowError(msgstr);
                                        return;
                                    }
                                    // m_PluginInfo takes the loader's id and version and the full
                                    // path of the loaded file. For an archive that path is the
                                    // extracted main library in the temp folder. State is set to
                                    // NoLink.
                                    this.m_PluginInfo.Id = loader.GetId();
                                    this.m_PluginInfo.Version = loader.GetModuleVersion();
                                    this.m_PluginInfo.State = CPluginInfo.EState.NoLink;
                                    this.m_PluginInfo.Path = assemblypath;
                                    string modulename = loader.GetModuleName();
                                    this.m_XmlForms = loader.GetForms();
                                    // A shadow-copied loader is unloaded once its module name and
                                    // form XML have been read.
                                    if (loader.IsShadowCopy) loader.Unload();
                                    string assemblyname = System.IO.Path.GetFileName(assemblypath);
                                    this.txtAssembly.Text = assemblyname;
                                    this.txtName.Text = modulename;
                                    // Loading succeeded, so Save (button 1) is enabled.
                                    this.ButtonBar.ChangeButtonEnable(1, true);

                                    // Any working-list entry named like the main assembly is
                                    // removed so that it is not also listed as a related file. The
                                    // i-- re-checks the index that the next element has moved
                                    // into.
                                    for (int i = 0; i < m_ExtraFiles.Count; i++)
                                    {
                                        CPluginFile pluginfile = m_ExtraFiles[i] as CPluginFile;
                                        if (pluginfile != null)
                                        {
                                            if (pluginfile.FileName.ToLower() == System.IO.Path.GetFileName(assemblypath).ToLower())
                                            {
                                                m_ExtraFiles.RemoveAt(i);
                                                i--;
                                            }
                                        }
                                    }

                                    this.RefreshGridData();
                                    HideLoadNotify(idnotify);
                                    msgstr = "Модуль подключен успешно.\nСборка {0}";
                                    msgstr = Lang.Get(m_LangPref + "notify.successregister", msgstr);
                                    msgstr = string.Format(msgstr, assemblyname);
                                    ClientStatic.Notify.ShowInfo(msgstr);

                                    // For an archive, both the baseline and the working list are
                                    // cleared and refilled from the files folder, so the
                                    // ExtraFiles getter reports every extracted file as an Add
                                    // with its bytes.
                                    if (arcFolder != string.Empty)
                                    {
                                        //Auto-load all files of the archive
                                        this.m_ExtraFilesStart.Clear();
                                        m_ExtraFiles.Clear();
                                        this.GetFilesFromDir(arcFilesFolder, m_ExtraFiles, arcFilesFolder);
                                        for (int i = 0; i < m_ExtraFiles.Count; i++)
                                        {
                                            CPluginFile pluginfile = m_ExtraFiles[i] as CPluginFile;
                                            // The file whose name equals the description's mainlib
                                            // value is dropped, because it is already registered
                                            // as the main assembly.
                                            if (pluginfile.FileName.ToLower() == pluginMainLib.ToLower())
                                            {
                                                m_ExtraFiles.RemoveAt(i);
                                                i--;
                                            }
                                        }
                                        this.RefreshGridData();
                                        if (!string.IsNullOrEmpty(arcName))
                                        {
                                            //Set name
                                            this.txtName.Text = arcName;
                                        }
                                        if (!string.IsNullOrEmpty(arcDescr))
                                        {
                                            //Set description
                                            this.txtDescription.Editor.Text = arcDescr;
                                        }
                                        // The archive's load mode and load moment are applied only
                                        // when they match a combo Id; the -1 default matches none,
                                        // so the current selection stays.
                                        int loadtype = this.cbLoadType.Properties.Items.IndexOf(new lanvaria.Objects.CIntString(arcLoadQuality, ""));
                                        if (loadtype >= 0)
                                        {
                                            //Set loade quality
                                            this.cbLoadType.SelectedIndex = loadtype;
                                        }
                                        int loadmoment = this.cbLoadMoment.Properties.Items.IndexOf(new lanvaria.Objects.CIntString(arcLoadTime, ""));
                                        if (loadmoment >= 0)
                                        {
                                            //Set loading time
                                            this.cbLoadMoment.SelectedIndex = loadmoment;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs on every path out of the inner try, including the early
                            // returns, so the progress notification never stays on screen.
                            ClientStatic.Notify.Hide(idnotify);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any unexpected exception, for example int.Parse on a non-numeric version part,
                // is logged and reported with the general error message.
                ClientStatic.Log(ex);
                msgstr = "При выполнении операции возникла ошибка. Информация в лог-журнале.";
                msgstr = Lang.Get(m_LangPref + "notify.operationerror", msgstr);
                ClientStatic.Notify.ShowError(msgstr);
            }
        }
        /// <summary>
        /// Recursively collects every file under startpath as LibrUpdated entries whose Location is
        /// the folder relative to basedir, ending with a separator. For example, with basedir
        /// C:\t\files and the file C:\t\files\sub\a.dll, the file name is cut off to give
        /// C:\t\files\sub\, and removing the first 11 characters leaves "sub\". A file directly in
        /// basedir gets "", and a missing startpath adds nothing.
        /// </summary>
        private void GetFilesFromDir(string startpath, ArrayList fileinfo, string basedir)
        {
            if (System.IO.Directory.Exists(startpath))
            {
                string[] files = System.IO.Directory.GetFiles(startpath);
                for (int i = 0; i < files.Length; i++)
                {
                    CPluginFile pluginfile = new CPluginFile();
                    pluginfile.FilePath = files[i];
                    pluginfile.FileName = System.IO.Path.GetFileName(pluginfile.FilePath);
                    pluginfile.Location = pluginfile.FilePath.Remove(pluginfile.FilePath.Length - pluginfile.FileName.Length, pluginfile.FileName.Length).Remove(0, basedir.Length + 1);
                    pluginfile.Type = CPluginFile.EType.LibrUpdated;
                    fileinfo.Add(pluginfile);
                }
                //рекурсивно вызываем для папок
                string[] dirs = System.IO.Directory.GetDirectories(startpath);
                foreach (string dir in dirs)
                {
                    this.GetFilesFromDir(dir, fileinfo, basedir);
                }
            }
        }

        /// <summary>
        /// Adds the chosen files to the working list as LibrUpdated with an empty Location. A name
        /// already in the working list is skipped. A file named like the main assembly is never
        /// added, and the user is warned only when it was the single file selected. A name present
        /// in the baseline, meaning it was deleted earlier, becomes ActiveLibrUpdated, which the
        /// ExtraFiles getter reports as an Update with fresh bytes.
        /// </summary>
        private void btnAddFiles_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            string msgstr = "Выберите файлы для включения в состав plugin-модуля";
            msgstr = Lang.Get(m_LangPref + "notify.selectpluginfiles", msgstr);
            dlg.Title = msgstr;
            dlg.DefaultExt = "dll";
            string libname = Lang.Get(m_LangPref + "libfiles", "Файлы библиотек");
            string allname = Lang.Get(m_LangPref + "allfiles", "Все файлы");
            dlg.Filter = libname + " (*.dll)|*.dll;*.arcplg|" +
                allname + " (*.*)|*.*";
            dlg.Multiselect = true;
            dlg.InitialDirectory = ClientStatic.Registry_GetString("PluginRegisterInitialDir", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (dlg.FileNames.Length > 0)
                {
                    // Only the folder of the first selected file is remembered for the next
                    // dialog.
                    string assemblypath = dlg.FileNames[0];
                    ClientStatic.Registry_Set("PluginRegisterInitialDir", System.IO.Path.GetDirectoryName(assemblypath));
                }

                Hashtable firsthash = new Hashtable();
                Hashtable secondhash = new Hashtable();

                for (int i = 0; i < this.m_ExtraFilesStart.Count; i++)
                {
                    CPluginFile pluginfile = m_ExtraFilesStart[i] as CPluginFile;
                    if (pluginfile != null)
                    {
                        firsthash[pluginfile.FileName.ToLower()] = pluginfile;
                    }
                }
                for (int i = 0; i < this.m_ExtraFiles.Count; i++)
                {
                    CPluginFile pluginfile = m_ExtraFiles[i] as CPluginFile;
                    secondhash[pluginfile.FileName.ToLower()] = pluginfile;
                }
                for (int i = 0; i < dlg.FileNames.Length; i++)
                {
                    string file = dlg.FileNames[i];
                    if (System.IO.File.Exists(file))
                    {
                        CPluginFile pluginfile = new CPluginFile();
                        pluginfile.FilePath = file;
                        pluginfile.FileName = System.IO.Path.GetFileName(file);
                        pluginfile.Location = "";
                        pluginfile.Type = CPluginFile.EType.LibrUpdated;
                        if (!secondhash.Contains(pluginfile.FileName.ToLower()))
                        {
                            if (System.IO.Path.GetFileName(this.m_PluginInfo.Path).ToLower() == pluginfile.FileName.ToLower())
                            {
                                if (dlg.FileNames.Length == 1)
                                {
                                    //это главная сборка, о ней нужно предупредить юзера
                                    msgstr = "Файл главной сборки уже присутствует";
                                    msgstr = Lang.Get(m_LangPref + "notify.mainlibexists", msgstr);
                                    ClientStatic.Notify.ShowWarning(msgstr);
                                }
                            }
                            else
                            {
                                if (firsthash.Contains(pluginfile.FileName.ToLower()))
                                {
                                    //файл уже существует в метаинформации, но отмечен для удаления => обновить его
                                    pluginfile.Type = CPluginFile.EType.ActiveLibrUpdated;
                                }
                                m_ExtraFiles.Add(pluginfile);
                            }
                        }
                    }
                }

                RefreshGridData();
            }
        }

        /// <summary>
        /// Removes the focused row's object from the working list. If the focus was on the last
        /// position (index &gt;= Count-1), it moves one row up; for example, with 3 rows and row 2
        /// focused, focus becomes row 1, and a single row gives -1. A removed file that was in the
        /// baseline later appears as a Delete in ExtraFiles.
        /// </summary>
        private void btnDeleteFile_Click(object sender, System.EventArgs e)
        {
            int rowindex = this.grdList.FocusedRowHandle;
            if (rowindex < 0) return;
            CPluginFile pluginfile = this.grdList.GetRow(rowindex) as CPluginFile;
            if (pluginfile == null) return;
            if (rowindex >= this.m_ExtraFiles.Count - 1) rowindex = this.m_ExtraFiles.Count - 2;
            this.grdList.FocusedRowHandle = rowindex;
            // The removal is by object reference, not by row index, because the grid is sorted by
            // name and its row order can differ from m_ExtraFiles.
            this.m_ExtraFiles.Remove(pluginfile);

            this.RefreshGridData();
        }

        /// <summary>
        /// Switches an existing plugin into the creating view so that a replacement assembly can be
        /// browsed. ChangeViewAndFill resets the load combos to their defaults, so the stored load
        /// type and moment are re-selected here; the log-mode combo is left as it was.
        /// </summary>
        private void btnChange_Click(object sender, System.EventArgs e)
        {
            ChangeViewAndFill(true);
            this.cbLoadType.SelectedIndex = this.cbLoadType.Properties.Items.IndexOf(
                new CIntString((int)this.m_PluginInfo.LoadType, ""));
            this.cbLoadMoment.SelectedIndex = this.cbLoadMoment.Properties.Items.IndexOf(
                new CIntString((int)this.m_PluginInfo.LoadMoment, ""));
        }

        /// <summary>
        /// Rebinds the grid to m_ExtraFiles inside BeginDataUpdate/EndDataUpdate and restores the
        /// previous focused row. Errors are logged only, and the finally block restores focus even
        /// when binding fails.
        /// </summary>
        private void RefreshGridData()
        {
            this.grdList.BeginDataUpdate();
            int rowindex = -1;
            try
            {
                rowindex = this.grdList.FocusedRowHandle;
                this.grdList.DataSource = this.m_ExtraFiles;
            }
            catch (System.Exception ex)
            {
                ClientStatic.Log(ex);
            }
            finally
            {
                this.grdList.EndDataUpdate();
                this.grdList.FocusedRowHandle = rowindex;
            }
        }

        #region Доп. обработчики событий

        /// <summary>
        /// Изменение цвета строки таблицы в зависимости от типа 
        /// </summary>
        private void grdList_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
        {
            // Colors each row by file state: gray for ActiveNorm (unchanged), dark orange for
            // Updated (moved), red for ActiveLibrUpdated (replacement) and brown for LibrUpdated
            // (new). Any other type keeps the default color.
            if (e.RowHandle < 0)
                return;
            if (e.Column == null)
                return;

            CPluginFile pluginfile = grdList.GetRow(e.RowHandle) as CPluginFile;
            if (pluginfile == null) return;
            switch (pluginfile.Type)
            {
                case CPluginFile.EType.ActiveNorm:  // обычная
                    {
                        e.Appearance.ForeColor = Color.Gray;
                        break;
                    }
                case CPluginFile.EType.Updated:
                    {
                        e.Appearance.ForeColor = Color.DarkOrange;
                        break;
                    }
                case CPluginFile.EType.ActiveLibrUpdated:
                    {
                        e.Appearance.ForeColor = Color.Red;
                        break;
                    }
                case CPluginFile.EType.LibrUpdated:
                    {
                        e.Appearance.ForeColor = Color.Brown;
                        break;
                    }
            }
        }

        /// <summary>
        /// Normalizes an edited location by trimming backslashes and dots at both ends and adding a
        /// trailing backslash when more than one character remains. For example, "..\lib\" becomes
        /// "lib\", a single character "x" stays "x", and an empty string stays empty.
        /// </summary>
        private void grdList_CellValueChanged(object sender, OGrid2.CellValueChangedEventArgs e)
        {
            if (e.Column != this.colLocation)
                return;
            if (e.RowHandle < 0)
                return;
            CPluginFile fileinfo = grdList.GetRow(e.RowHandle) as CPluginFile;
            if (fileinfo == null) return;
            fileinfo.Location = fileinfo.Location.TrimStart(new char[] { '\\', '.' });
            fileinfo.Location = fileinfo.Location.TrimEnd(new char[] { '\\', '.' });
            if (fileinfo.Location.Length > 1)
            {
                fileinfo.Location += "\\";
            }
            // Only files from the baseline change type: a location matching PreviousLocation
            // (case-insensitive) makes the file ActiveNorm again, and any other makes it Updated,
            // which ExtraFiles reports as a Move. New files keep their type.
            switch (fileinfo.Type)
            {
                case CPluginFile.EType.Updated:
                case CPluginFile.EType.ActiveNorm:
                    if (fileinfo.Location.ToLower() == fileinfo.PreviousLocation.ToLower())
                    {
                        fileinfo.Type = CPluginFile.EType.ActiveNorm;
                    }
                    else
                    {
                        fileinfo.Type = CPluginFile.EType.Updated;
                    }
                    break;
            }

            this.RefreshGridData();
        }
        #endregion
        #endregion

        /// <summary>
        /// These empty handlers are subscribed in InitializeComponent; removing one means removing
        /// its subscription there as well.
        /// </summary>
        private void lblTypeInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void lblGuidInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void lblInterfaceInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void lblSelfNameInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void lblVersionInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void lblAssemblyInfo_Click(object sender, System.EventArgs e)
        {

        }

        private void PanelInfo_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }
    }
}
