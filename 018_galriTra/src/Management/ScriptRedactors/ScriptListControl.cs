/*
 * Shows a sortable grid of scripts that merges the entries returned by
 * ClientStatic.CP.GetServerScriptInfoObjectsAll with script folders found under the local work
 * directory, and marks each row as local, server-side or both. Toolbar buttons, their shortcut
 * keys and a context menu lead to create, delete, open, make-main and execute actions. Create,
 * delete and open are passed on to subscribers of three events, while make-main and execute call
 * ClientStatic.CP themselves. Importing and exporting script archives runs on background threads
 * that receive the dialogs and the chosen script through shared fields, and a finished import
 * posts LoadScripts back to the UI thread. LoadScripts runs each time the control becomes visible
 * or the host shows it, and it tries to keep the previously focused or requested script focused.
 */
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using static galriTra.Controls.OGrid2;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Implements IClientKeyDown and IClientControl so the host can forward key presses to the
    /// toolbar and tell the control when it is shown or hidden.
    /// </summary>
    public class ScriptListControl : UserControl
    # region Объявление переменных, свойств, конструкторов, обработчиков, инициализация
                        , IClientKeyDown, IClientControl
    {
        /// <summary>
        /// Backing delegates for the three custom events below. They are written only by the
        /// Interlocked loops in the add and remove accessors and are invoked directly by
        /// OpenScript, DeleteScript and CreateScript. When m_DeleteScriptHandler is null,
        /// DeleteScript shows a missing-rights warning instead of deleting.
        /// </summary>
        private handler_OpenScript m_OpenScriptHandler;
        private handler_DeleteScript m_DeleteScriptHandler;
        private handler_CreateScript m_CreateScriptHandler;
        protected lanvariaButtonBar ButtonBar;
        protected Panel ObjectPanel;
        protected lanvariaLabel lblHeader;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        protected Container components = null;
        protected Panel DescriptionPanel;
        private ContextMenu Popup;
        private MenuItem menuImport;
        private MenuItem menuExport;
        private MenuItem menuExportXML;
        /// <summary>
        /// The script under the focused row. It is updated by focus changes, MakeMain and
        /// ExecuteSvcScript, and it is read by the context menu and by double-click instead of
        /// querying the grid again.
        /// </summary>
        protected CScriptInfo m_SelectedSI = null;
        /// <summary>
        /// Toolbar buttons. BPCreate, BPDel and BPOpen always stay on the right bar. BPMain and
        /// BPExec are placed on the left bar only while an IVR or Service script is focused (see
        /// Grid_SelectedIndexChanged).
        /// </summary>
        protected ButtonProperty BPMain;
        protected ButtonProperty BPExec;
        protected ButtonProperty BPCreate;
        protected ButtonProperty BPDel;
        protected ButtonProperty BPOpen;
        private MenuItem menuPropsLine;
        private MenuItem menuMain;
        private MenuItem menuExecute;
        private lanvariaGridUI Grid;
        protected EColorGroup m_ColorGroup;
        /// <summary>
        /// PlaceGridColumn has an empty field name, so nothing is bound to it; Grid_CustomDrawCell
        /// paints its whole content. DescriptionGridColumn is created but kept hidden.
        /// </summary>
        private CDataColumn PlaceGridColumn;
        private CDataColumn NameGridColumn;
        private CDataColumn TypeGridColumn;
        private CDataColumn DescriptionGridColumn;
     
        /// <summary>
        /// The custom accessors subscribe without a lock. Delegate.Combine builds a new invocation
        /// list, and CompareExchange stores it only if the field still holds the list read at the
        /// start. Otherwise the loop retries, so concurrent add and remove calls cannot drop each
        /// other's handlers.
        /// </summary>
        public event handler_OpenScript OnOpenScript
        {
            add
            {
                handler_OpenScript oldEventHandler;
                handler_OpenScript currEventHandler = m_OpenScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_OpenScript newEventHandler = (handler_OpenScript)System.Delegate.Combine(oldEventHandler, value);
                    // CompareExchange returns the value the field held before the call. If that
                    // differs from oldEventHandler, another thread changed the field in between,
                    // and the loop retries with the newer value.
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_OpenScript>(ref m_OpenScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
            // Uses the same compare-and-swap loop as add, but with Delegate.Remove. Removing a
            // handler that was never added returns the list unchanged, so the loop ends after one
            // pass.
            remove
            {
                handler_OpenScript oldEventHandler;
                handler_OpenScript currEventHandler = m_OpenScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_OpenScript newEventHandler = (handler_OpenScript)System.Delegate.Remove(oldEventHandler, value);
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_OpenScript>(ref m_OpenScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
        }

        /// <summary>
        /// Uses the same lock-free pattern as OnOpenScript. DeleteScript raises it and reloads the
        /// list only after every subscriber has returned.
        /// </summary>
        public event handler_DeleteScript OnDeleteScript
        {
            add
            {
                handler_DeleteScript oldEventHandler;
                handler_DeleteScript currEventHandler = m_DeleteScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_DeleteScript newEventHandler = (handler_DeleteScript)System.Delegate.Combine(oldEventHandler, value);
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_DeleteScript>(ref m_DeleteScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
            remove
            {
                handler_DeleteScript oldEventHandler;
                handler_DeleteScript currEventHandler = m_DeleteScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_DeleteScript newEventHandler = (handler_DeleteScript)System.Delegate.Remove(oldEventHandler, value);
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_DeleteScript>(ref m_DeleteScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
        }

        /// <summary>
        /// Uses the same lock-free pattern. CreateScript raises it with the chosen type and name,
        /// but only after checking that no local folder with that name exists for that type.
        /// </summary>
        public event handler_CreateScript OnCreateScript
        {
            add
            {
                handler_CreateScript oldEventHandler;
                handler_CreateScript currEventHandler = m_CreateScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_CreateScript newEventHandler = (handler_CreateScript)System.Delegate.Combine(oldEventHandler, value);
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_CreateScript>(ref m_CreateScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
            remove
            {
                handler_CreateScript oldEventHandler;
                handler_CreateScript currEventHandler = m_CreateScriptHandler;
                do
                {
                    oldEventHandler = currEventHandler;
                    handler_CreateScript newEventHandler = (handler_CreateScript)System.Delegate.Remove(oldEventHandler, value);
                    currEventHandler = System.Threading.Interlocked.CompareExchange<handler_CreateScript>(ref m_CreateScriptHandler, newEventHandler, oldEventHandler);
                } while(currEventHandler != oldEventHandler);
            }
        }

        /// <summary>
        /// Walks up the Parent chain to the first ancestor that implements IScriptEditorMain and
        /// returns null if there is none, for example before the control is placed inside such a
        /// host. LoadScripts uses a null result to skip the ClientStatic.CP query.
        /// </summary>
        protected IScriptEditorMain ParentControl
        {
            get
            {
                Control c = this.Parent;
                while(!(c is IScriptEditorMain) && c != null) c = c.Parent;
                return c as IScriptEditorMain;
            }
        }

        /// <summary>
        /// Prefix for every localization key this control builds. Each Lang.Get call receives the
        /// prefix plus a suffix, together with a default text.
        /// </summary>
        string m_LangPref = "cli.modules.admin.scripts.";
        string m_LocateItemName = string.Empty;
        /// <summary>
        /// Starts as (EScriptType)98. When LoadScripts sees this value as the target type, a script
        /// with the target name matches whatever its type is.
        /// </summary>
        EScriptType m_LocateItemType = (EScriptType)98;
        /// <summary>
        /// The last folder used for import or export. While it is empty, the dialogs fall back to
        /// the application root. The worker threads overwrite it with the folder of the processed
        /// file, so the next dialog opens there.
        /// </summary>
        string exchangedir = "";
        /// <summary>
        /// Set while OnOpenScript subscribers run. A nested OpenScript call made during that time
        /// returns immediately.
        /// </summary>
        protected bool m_IsOpening;
        /// <summary>
        /// Non-null while an export or import runs. The menu handlers refuse to start a second one,
        /// and each thread function clears its own field in its finally block.
        /// </summary>
        private Thread m_ExportThread;
        private Thread m_ImportThread;
        /// <summary>
        /// The UI-thread menu handlers pass the dialogs, the script being exported and the export
        /// mode to the worker threads through these fields. The workers set the dialog and script
        /// fields to null when they finish.
        /// </summary>
        private OpenFileDialog ofd;
        private SaveFileDialog sfd;
        private CScriptInfo exportsi;
        private bool exportonlyxml;
        /// <summary>
        /// Folder name of the last script moved in by ImportThreadFunc. LoadScripts gives it
        /// priority over every other focus target and clears it after one use.
        /// </summary>
        string m_JustImported = "";

        /// <summary>
        /// Designer controls are built first, then the grid columns, then the localized captions.
        /// SetLanguage must come after InitializeGridControl because it writes the column captions.
        /// The colour group is applied to the grid and the button bar after that.
        /// </summary>
        public ScriptListControl(EColorGroup cg)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            InitializeGridControl();
            SetLanguage();
            m_ColorGroup = cg;
            Grid.ColorGroup = m_ColorGroup;
            NameGridColumn.HighLighted = true;
            ButtonBar.ColorGroup = m_ColorGroup;

            string text = "";

            //Создаем кнопки
            text = Lang.Get(m_LangPref + "main", "Главный");
            // The last integer argument is the tag that ButtonBar_OnButtonPressed switches on: 0
            // main, 20 execute, 1 create, 2 delete, 3 open. These values must stay in step with
            // that switch.
            BPMain = new ButtonProperty(text, "Ctrl+M", Keys.Control | Keys.M, 0);
            text = Lang.Get(m_LangPref + "exec", "Запустить");
            BPExec = new ButtonProperty(text, "F5", Keys.F5, 20);

            text = Lang.Get("cli.buttons.create", "Создать");
            BPCreate = new ButtonProperty(text, "Ctrl+N", Keys.Control | Keys.N, 1);
            text = Lang.Get("cli.buttons.delete", "Удалить");
            BPDel = new ButtonProperty(text, "Ctrl+Del", Keys.Control | Keys.Delete, 2);
            text = Lang.Get("cli.buttons.open", "Открыть");
            BPOpen = new ButtonProperty(text, "Ctrl+O", Keys.Control | Keys.O, 3);

            //Добавляем кнопки
            ButtonBar.RightButtons.Add(BPCreate);
            ButtonBar.RightButtons.Add(BPDel);
            ButtonBar.RightButtons.Add(BPOpen);

            // Each press hands the pressed button's tag to ButtonBar_OnButtonPressed.
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
        }

        /// <summary>
        /// Creates the four columns in display order and hooks the grid events. The widths 10, 224
        /// and 57 are only starting values, because the designer turns on
        /// LoadColumnWidthFromRegistry for the grid.
        /// </summary>
        private void InitializeGridControl()
        {
            PlaceGridColumn = new CDataColumn("", "");
            PlaceGridColumn.Width = 10;

            NameGridColumn = new CDataColumn("", "Name");
            NameGridColumn.Width = 224;
            NameGridColumn.HighLighted = true;

            TypeGridColumn = new CDataColumn("", "Type");
            TypeGridColumn.Width = 57;

            DescriptionGridColumn = new CDataColumn("", "Description");
            DescriptionGridColumn.Visible = false;

            // Columns must be assigned before SortColumn, which takes one of these column objects.
            // The grid starts out sorted by the Name column, so row order differs from the data
            // source order.
            Grid.Columns = new CDataColumn[] { PlaceGridColumn, NameGridColumn, TypeGridColumn, DescriptionGridColumn };
            Grid.SortColumn(NameGridColumn, true);

            Grid.CustomDrawCell += new CustomDrawHandler(Grid_CustomDrawCell);
            Grid.DoubleClick += new EventHandler(Grid_DoubleClick);
            Grid.SizeChanged += new EventHandler(Grid_SizeChanged);
            // Focus changes keep m_SelectedSI and the left toolbar buttons up to date.
            Grid.FocusedRowChanged += new FocusedRowChangedEventHandler(Grid_SelectedIndexChanged);
            Grid.MouseUp += new MouseEventHandler(Grid_MouseUp);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only components is disposed here. The child controls added in InitializeComponent
            // are disposed by base.Dispose as part of the normal control tree.
            if(disposing)
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.ObjectPanel = new System.Windows.Forms.Panel();
            this.DescriptionPanel = new System.Windows.Forms.Panel();
            this.lblHeader = new galriTra.Controls.lanvariaLabel();
            this.Grid = new galriTra.Controls.lanvariaGridUI();
            this.Popup = new System.Windows.Forms.ContextMenu();
            this.menuMain = new System.Windows.Forms.MenuItem();
            this.menuExecute = new System.Windows.Forms.MenuItem();
            this.menuPropsLine = new System.Windows.Forms.MenuItem();
            this.menuImport = new System.Windows.Forms.MenuItem();
            this.menuExport = new System.Windows.Forms.MenuItem();
            this.menuExportXML = new System.Windows.Forms.MenuItem();
            this.ObjectPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Standart;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 437);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(736, 59);
            this.ButtonBar.TabIndex = 0;
            // 
            // ObjectPanel
            // 
            this.ObjectPanel.Controls.Add(this.DescriptionPanel);
            this.ObjectPanel.Controls.Add(this.Grid);
            this.ObjectPanel.Controls.Add(this.lblHeader);
            this.ObjectPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ObjectPanel.Location = new System.Drawing.Point(0, 0);
            this.ObjectPanel.Name = "ObjectPanel";
            this.ObjectPanel.Size = new System.Drawing.Size(736, 437);
            this.ObjectPanel.TabIndex = 0;
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DescriptionPanel.Location = new System.Drawing.Point(16, 408);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new System.Drawing.Size(704, 24);
            this.DescriptionPanel.TabIndex = 16;
            this.DescriptionPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.DescriptionPanel_Paint);
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblHeader.Location = new System.Drawing.Point(16, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(111, 13);
            this.lblHeader.TabIndex = 15;
            this.lblHeader.Text = "#Список сценариев:";
            // 
            // Grid
            // 
            this.Grid.AllowColumnResize = true;
            this.Grid.AllowSort = true;
            this.Grid.AllowToolTip = false;
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.BorderWidth = 1;
            this.Grid.ColorGroup = galriTra.Controls.EColorGroup.First;
            this.Grid.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
            this.Grid.DataSource = null;
            this.Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.DisabledForeColor = System.Drawing.Color.Gray;
            this.Grid.DrawLines = false;
            this.Grid.FocusedColumn = null;
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((int)(((byte)(15)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(251)))), ((int)(((byte)(245)))));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
            this.Grid.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
            this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(16, 32);
            this.Grid.MultiSelect = false;
            this.Grid.Name = "Grid";
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(239)))), ((int)(((byte)(218)))));
            this.Grid.Size = new System.Drawing.Size(704, 376);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Grid.TabIndex = 17;
            this.Grid.Text = "oGrid1";
            this.Grid.TopPixel = 0;
            this.Grid.TopRowIndex = 0;
            // 
            // Popup
            // 
            this.Popup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuMain,
            this.menuExecute,
            this.menuPropsLine,
            this.menuImport,
            this.menuExport,
            this.menuExportXML});
            this.Popup.Popup += new System.EventHandler(this.Popup_Popup);
            // 
            // menuMain
            // 
            this.menuMain.Index = 0;
            this.menuMain.Text = "#Назначить главным";
            this.menuMain.Click += new System.EventHandler(this.menuMain_Click);
            // 
            // menuExecute
            // 
            this.menuExecute.Index = 1;
            this.menuExecute.Text = "#Запустить сценарий";
            this.menuExecute.Click += new System.EventHandler(this.menuExecute_Click);
            // 
            // menuPropsLine
            // 
            this.menuPropsLine.Index = 2;
            this.menuPropsLine.Text = "-";
            // 
            // menuImport
            // 
            this.menuImport.Index = 3;
            this.menuImport.Text = "#Импортировать сценарий";
            this.menuImport.Click += new System.EventHandler(this.menuImport_Click);
            // 
            // menuExport
            // 
            this.menuExport.Index = 4;
            this.menuExport.Text = "#Экспортировать сценарий (с вложениями)";
            this.menuExport.Click += new System.EventHandler(this.menuExport_Click);
            // 
            // menuExportXML
            // 
            this.menuExportXML.Index = 5;
            this.menuExportXML.Text = "#Экспортировать сценарий (только XML)";
            this.menuExportXML.Click += new System.EventHandler(this.menuExportXML_Click);
            // 
            // ScriptListControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ObjectPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "ScriptListControl";
            this.Size = new System.Drawing.Size(736, 496);
            this.Load += new System.EventHandler(this.ScriptListControl_Load);
            this.VisibleChanged += new System.EventHandler(this.ScriptListControl_VisibleChanged);
            this.ObjectPanel.ResumeLayout(false);
            this.ObjectPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Replaces the designer placeholder texts, which start with '#', with localized strings.
        /// PlaceGridColumn keeps its empty caption.
        /// </summary>
        private void SetLanguage()
        {
            lblHeader.Text = Lang.Get(m_LangPref + "label.scriptlist", "Список сценариев:");
            NameGridColumn.Caption = Lang.Get(m_LangPref + "table.name", "Название");
            TypeGridColumn.Caption = Lang.Get(m_LangPref + "table.type", "Тип");
            DescriptionGridColumn.Caption = Lang.Get(m_LangPref + "table.description", "Описание");
            menuExecute.Text = Lang.Get(m_LangPref + "commands.executesvc", "Запустить на выполнение");
            menuMain.Text = Lang.Get(m_LangPref + "commands.makemain", "Назначить главным");
            menuImport.Text = Lang.Get(m_LangPref + "commands.import", "Импортировать сценарий");
            menuExport.Text = Lang.Get(m_LangPref + "commands.exportfull", "Экспортировать сценарий (с вложениями)");
            menuExportXML.Text = Lang.Get(m_LangPref + "commands.exportxml", "Экспортировать сценарий (только XML)");
        }

        /// <summary>
        /// Lets the host choose which script to focus on the next LoadScripts. That call uses the
        /// name once and resets it to empty.
        /// </summary>
        public string LocateItemName
        {
            get
            {
                return m_LocateItemName;
            }
            set
            {
                m_LocateItemName = value;
            }
        }

        /// <summary>
        /// Works together with LocateItemName. If it is left at the initial value 98, a script with
        /// the requested name matches whatever its type is.
        /// </summary>
        public EScriptType LocateItemType
        {
            get
            {
                return m_LocateItemType;
            }
            set
            {
                m_LocateItemType = value;
            }
        }

        /// <summary>
        /// Rebuilds the grid from the ClientStatic.CP entries and the local folders while keeping a
        /// script focused. The focus target is chosen in priority order: a just-imported name of
        /// any type, then a name and type requested through LocateItemName and LocateItemType, then
        /// the row that was focused before the reload. For example, after importing folder 'A',
        /// LocateName is 'A' and LocateType stays 98, so the first row named 'A' is focused.
        /// </summary>
        public void LoadScripts()
        {
            string LocateName = "";
            EScriptType LocateType = (EScriptType)98;
            CScriptInfo si;

            if(m_JustImported != string.Empty)
            {
                LocateName = m_JustImported;
                m_JustImported = "";
            }
            else if(m_LocateItemName != string.Empty)
            {
                LocateName = m_LocateItemName;
                LocateType = m_LocateItemType;
                m_LocateItemName = string.Empty;
                m_LocateItemType = (EScriptType)98;
            }
            else if(Grid.FocusedRowHandle >= 0)
            {
                // The current focus is read here, before DataSource is replaced below, because
                // afterwards the focused row refers to the new list.
                si = Grid.GetRow(Grid.FocusedRowHandle) as CScriptInfo;
                if(si != null)
                {
                    LocateName = si.Name;
                    LocateType = si.Type;
                }
            }

            // Starts empty, so that without ClientStatic.CP or an IScriptEditorMain ancestor only
            // local folders are listed.
            ArrayList ScriptsList = new ArrayList();
            if(ClientStatic.CP != null && ParentControl != null)
            {
                // Replaces the empty list with the returned objects. ScriptsAddLocal then changes
                // those same objects in place.
                ScriptsList = ClientStatic.CP.GetServerScriptInfoObjectsAll();
            }

            // Merges local folders into the list: matching entries get LocalPath and
            // LocalModified, and the rest are appended as new entries.
            ScriptsAddLocal(ref ScriptsList);

            //для операторов исключим отдельные скрипты из домашнего каталога
            //иначе операторы кому не надо будут "видеть" эти сценарии
            if(ClientStatic.User.UserType != EUserType.Administrator && !ClientStatic.User.RightIsSet("ShowSpecialScripts"))
            {
                // The prefix is a localized string, so which scripts are hidden depends on the
                // current language's text. Both sides are lower-cased, which makes the comparison
                // case-insensitive.
                string systemScriptPrefix = Lang.Get(m_LangPref + "systemscriptprefix", "(Служебный)");
                systemScriptPrefix = systemScriptPrefix.ToLower();
                // Walks from the end so that RemoveAt does not shift the items that are still to
                // be visited.
                for(int i = ScriptsList.Count - 1;i >= 0;i--)
                {
                    CScriptInfo sinfo = ScriptsList[i] as CScriptInfo;
                    if(sinfo != null && sinfo.Name.ToLower().StartsWith(systemScriptPrefix))
                    {
                        ScriptsList.RemoveAt(i);
                    }
                }
            }

            try
            {
                // BeginUpdate and EndUpdate wrap the rebind. The finally block ensures EndUpdate
                // runs even if assigning DataSource throws.
                Grid.BeginUpdate();
                Grid.DataSource = ScriptsList;
            }
            finally
            {
                Grid.EndUpdate();
            }
            if(LocateName != "")
            {
                // Linear search in list order for the first case-sensitive name match whose type
                // equals LocateType, or any type when LocateType is 98. NewIndex stays -1 if
                // nothing matches.
                int NewIndex = -1;
                for(int i = 0;i < ScriptsList.Count;i++)
                {
                    CScriptInfo si2 = ScriptsList[i] as CScriptInfo;
                    if(si2 != null && si2.Name == LocateName)
                    {
                        if(si2.Type == LocateType || LocateType == (EScriptType)98)
                        {
                            NewIndex = i;
                            break;
                        }
                    }
                }
                // Converts the list index into a grid row handle, which is needed because the grid
                // is sorted. Focus and scrolling happen only when the resulting handle is greater
                // than zero.
                int NewHandle = Grid.GetRowHandle(NewIndex);
                if(NewHandle > 0)
                {
                    Grid.SetFocusedRowHandleAndScroll(NewHandle);
                }
            }

            m_JustImported = "";
        }

        /// <summary>
        /// Scans the IVR, Talk and Service subfolders under the work directory's script folder, in
        /// that order. The method is virtual, so a derived control can scan other folders or types.
        /// </summary>
        protected virtual void ScriptsAddLocal(ref ArrayList ScriptList)
        {
            string ServerScriptDir = LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir;
            ScriptsAddLocal(ref ScriptList, ServerScriptDir, StaticFunctions.IvrDir, EScriptType.IVR);
            ScriptsAddLocal(ref ScriptList, ServerScriptDir, StaticFunctions.TalkDir, EScriptType.Talk);
            ScriptsAddLocal(ref ScriptList, ServerScriptDir, StaticFunctions.SvcDir, EScriptType.Service);
        }

        /// <summary>
        /// Treats every direct subfolder of dir/subdir as one script named after that folder,
        /// provided it contains a definition file. Files are tried in this order: root.json, then
        /// root.xml, then &lt;folder&gt;.xml. For example, a folder 'Menu' without root.json or
        /// root.xml is checked for 'Menu/Menu.xml'. If dir/subdir does not exist, nothing is added.
        /// </summary>
        protected void ScriptsAddLocal(ref ArrayList ScriptList, string dir, string subdir, EScriptType type)
        {
            dir = dir + Path.DirectorySeparatorChar.ToString() + subdir;
            if(Directory.Exists(dir))
            {
                string[] ld = Directory.GetDirectories(dir);
                for(int j = 0;j < ld.Length;j++)
                {
                    string sscriptdir = Path.GetFileName(ld[j]);
                    string scriptfilepath = "";
                    scriptfilepath = Path.Combine(ld[j], "root.json");
                    if(!File.Exists(scriptfilepath))
                    {
                        scriptfilepath = Path.Combine(ld[j], "root.xml");
                        if(!File.Exists(scriptfilepath))
                        {
                            scriptfilepath = Path.Combine(ld[j], sscriptdir + ".xml");
                        }
                    }
                    if(File.Exists(scriptfilepath))
                    {
                        DateTime lm = File.GetLastWriteTime(scriptfilepath);
                        bool added = false;
                        // Names are compared case-insensitively and types exactly. So 'Menu' from
                        // ClientStatic.CP and a local 'menu' of the same type merge into one row,
                        // while the same name under another type becomes a separate row. The cast
                        // assumes every list item is a CScriptInfo.
                        for(int k = 0;k < ScriptList.Count;k++)
                        {
                            CScriptInfo ssi = (CScriptInfo)ScriptList[k];
                            if(ssi.Name.ToLower().Equals(sscriptdir.ToLower()) && ssi.Type == type)
                            {
                                // Updates the existing entry in place instead of adding a
                                // duplicate row, so it now carries the local path as well as its
                                // returned data.
                                ssi.LocalModified = File.GetLastWriteTime(scriptfilepath);
                                ssi.LocalPath = scriptfilepath;
                                added = true;
                                break;
                            }
                        }
                        if(!added)
                        {
                            // A script found only locally: just the type, name, path and
                            // modification time are set.
                            CScriptInfo nsi = new CScriptInfo();
                            nsi.Type = type;
                            nsi.LocalModified = File.GetLastWriteTime(scriptfilepath);
                            nsi.Name = sscriptdir;
                            nsi.LocalPath = scriptfilepath;
                            ScriptList.Add(nsi);
                        }
                    }
                }
            }
        }

        protected void ScriptListControl_Load(object sender, EventArgs e)
        {

        }

        protected void ScriptListControl_VisibleChanged(object sender, EventArgs e)
        {
            // Reloads each time the control becomes visible. Hiding it does nothing.
            if(Visible) LoadScripts();
        }

        /// <summary>
        /// Draws a one-line legend for the dots in the first grid column: red for local only, gray
        /// for server only, green for both. Items are laid out left to right by advancing x, first
        /// 13 past each 8x8 icon, then by the measured text width plus 10. Icons sit 17 above the
        /// panel's bottom edge and text 21 above it, so a 24-high panel puts them at y 7 and 3.
        /// Drawing errors are logged instead of thrown.
        /// </summary>
        protected void DescriptionPanel_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                string text = "";
                SizeF sizef = new SizeF(0, 0);
                float x = 0;
                Graphics g = e.Graphics;
                g.TextRenderingHint = CGraphic.TextRenderingHint;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Brush GrayTextBrush = new SolidBrush(ClientColors.c_GrayTextColor);
                Font font = CGraphic.GetFont(7.5f);

                CGraphic.DrawResourceImage(g, XmlResource.GetImageByName("ICON_statuspanel_red"), new Rectangle((int)x, DescriptionPanel.Height - 17, 8, 8));
                x += 13;
                text = "- " + Lang.Get(m_LangPref + "locationtypes.local", "Только локально") + ",";
                // MeasureString, with a width limit of 500, gives the width used to place the next
                // icon. For example, text 100 wide drawn at x=13 moves x to 123.
                sizef = g.MeasureString(text, font, 500);
                g.DrawString(text, font, GrayTextBrush, x, DescriptionPanel.Height - 21);
                x += sizef.Width + 10;

                CGraphic.DrawResourceImage(g, XmlResource.GetImageByName("ICON_statuspanel_gray"), new Rectangle((int)x, DescriptionPanel.Height - 17, 8, 8));
                x += 13;
                text = "- " + Lang.Get(m_LangPref + "locationtypes.server", "Только на сервере") + ",";
                sizef = g.MeasureString(text, font, 500);
                g.DrawString(text, font, GrayTextBrush, x, DescriptionPanel.Height - 21);
                x += sizef.Width + 10;

                CGraphic.DrawResourceImage(g, XmlResource.GetImageByName("ICON_statuspanel_green"), new Rectangle((int)x, DescriptionPanel.Height - 17, 8, 8));
                x += 13;
                text = "- " + Lang.Get(m_LangPref + "locationtypes.both", "Локально и на сервере");
                sizef = g.MeasureString(text, font, 500);
                g.DrawString(text, font, GrayTextBrush, x, DescriptionPanel.Height - 21);
                x += sizef.Width + 10;

                // The font and brush are created on every paint, so they are disposed at the end
                // of the paint.
                font.Dispose();
                GrayTextBrush.Dispose();
            }
            catch(Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }
        #endregion

        #region Кнопки, создание, удаление, открытие сценариев
        /// <summary>
        /// Dispatches on the integer tag that the constructor gave each ButtonProperty, so Tag must
        /// be a boxed int. Delete and Open pass null when no row is focused, and those methods then
        /// show a 'not selected' warning. Make-main and execute read the focus themselves.
        /// </summary>
        protected void ButtonBar_OnButtonPressed(object Tag)
        {
            CScriptInfo si = null;

            switch((int)Tag)
            {
                case 0:
                    //назначить главным
                    MakeMain();
                    break;

                case 20:
                    //запустить на выполнение
                    ExecuteSvcScript();
                    break;

                case 1:
                    //      'Создать'
                    CreateScript();
                    break;
                case 2:
                    //      'Удалить'
                    if(Grid.FocusedRowHandle >= 0)
                    {
                        si = Grid.GetRow(Grid.FocusedRowHandle) as CScriptInfo;
                    }
                    DeleteScript(si);
                    break;
                case 3:
                    //      'Открыть'
                    if(Grid.FocusedRowHandle >= 0)
                    {
                        si = Grid.GetRow(Grid.FocusedRowHandle) as CScriptInfo;
                    }
                    OpenScript(si);
                    break;
            }
        }

        /// <summary>
        /// Finds the smallest i starting at 1 for which the localized format gives a name that is
        /// not in the grid's current list and has no folder under any of the three type
        /// directories. For example, with format "S {0}", if "S 1" is listed and "S 2" exists only
        /// as an IVR folder, the loop tries 1 (listed), then 2 (folder), and returns "S 3". The
        /// list comparison is case-sensitive.
        /// </summary>
        protected string GetEmptyName()
        {
            string format = Lang.Get(m_LangPref + "scriptdefaultname", "Сценарий {0}");
            string newName = format;
            int i = 1;
            bool itemfound = false;

            while(true)
            {
                itemfound = false;
                // Reads the list the grid is bound to, which is the one LoadScripts built and
                // which includes local-only scripts.
                ArrayList items = Grid.DataSource as ArrayList;
                for(int j = 0;j < items.Count;j++)
                {
                    CScriptInfo si = items[j] as CScriptInfo;
                    if(si.Name == string.Format(newName, i.ToString()))
                    {
                        itemfound = true;
                        break;
                    }
                }

                if(itemfound)
                {
                    i++;
                    continue;
                }
                else
                {
                    // Three nested checks: the loop breaks only when the candidate folder is
                    // missing for IVR, Talk and Service alike. Otherwise the i++ below moves on to
                    // the next number.
                    if(!Directory.Exists(LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir + Path.DirectorySeparatorChar.ToString() + StaticFunctions.GetDir(EScriptType.IVR) + Path.DirectorySeparatorChar.ToString() + string.Format(newName, i.ToString())))
                        if(!Directory.Exists(LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir + Path.DirectorySeparatorChar.ToString() + StaticFunctions.GetDir(EScriptType.Talk) + Path.DirectorySeparatorChar.ToString() + string.Format(newName, i.ToString())))
                            if(!Directory.Exists(LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir + Path.DirectorySeparatorChar.ToString() + StaticFunctions.GetDir(EScriptType.Service) + Path.DirectorySeparatorChar.ToString() + string.Format(newName, i.ToString())))
                                break;
                    i++;
                }
            }

            // newName still holds the format string here, so the name is formatted with the number
            // that was found.
            newName = string.Format(newName, i.ToString());
            return newName;
        }

        /// <summary>
        /// Marks the focused script as the only main script. It clears IsMain on every row, sets it
        /// on the chosen one, passes that name to ClientStatic.CP.IVRSetMainScriptName and
        /// repaints. BlockAdmin_Check must pass and ClientStatic.CP must be set. A script that
        /// exists only locally is refused with a warning asking to save it to the server first.
        /// </summary>
        protected void MakeMain()
        {
            if(!ClientStatic.BlockAdmin_Check()) return;

            if(ClientStatic.CP == null) { return; }

            CScriptInfo script = null;
            // The row handle is mapped to a data source index because the grid is sorted. Any
            // index outside the list ends the call without a message.
            int index = Grid.GetDataSourceRowIndex(Grid.FocusedRowHandle);
            if(index < 0 || index >= (Grid.DataSource as ArrayList).Count) return;
            script = (Grid.DataSource as ArrayList)[index] as CScriptInfo;

            m_SelectedSI = script;

            if(script.PlaceType == EScriptPlaceType.Local)
            {
                string message = "Сценарий размещен локально. Чтобы назначить главным, сохраните его на сервер.";
                message = Lang.Get(m_LangPref + "notify.mainscriptlocalerror", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            for(int i = 0;i < (Grid.DataSource as ArrayList).Count;i++)
            {
                CScriptInfo curscript = (CScriptInfo)(Grid.DataSource as ArrayList)[i];
                curscript.IsMain = false;
            }

            script.IsMain = true;
            // script.IsMain is true at this point, so the chosen name is what gets sent. The local
            // flags are already changed before this call.
            ClientStatic.CP.IVRSetMainScriptName(script.IsMain ? script.Name : "");
            Grid.Refresh();
        }

        /// <summary>
        /// Starts the focused script through ClientStatic.CP.SvcScript_StartAsync with the current
        /// user's ID, then reports the result as a notification. ClientStatic.CP must be set and
        /// BlockAdmin_Check must pass. Local-only scripts are refused with a warning.
        /// </summary>
        protected void ExecuteSvcScript()
        {
            CScriptInfo script = null;
            string message = "";

            if(ClientStatic.CP == null) { return; }
            if(!ClientStatic.BlockAdmin_Check()) return;

            int index = Grid.GetDataSourceRowIndex(Grid.FocusedRowHandle);
            ArrayList scriptList = Grid.DataSource as ArrayList;
            // The range check also catches a focus handle that has no data row behind it.
            if(index >= 0 && index < scriptList.Count)
            {
                script = scriptList[index] as CScriptInfo;
            }
            else
            {
                return;
            }

            m_SelectedSI = script;

            if(script.PlaceType == EScriptPlaceType.Local)
            {
                message = "Сценарий размещен локально. Чтобы запустить, сохраните его на сервер.";
                message = Lang.Get(m_LangPref + "notify.execscriptlocalerror", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            if(!ClientStatic.BlockAdmin_Check()) return;

            string scriptName = script.Name;
            int ErrNum = 0;
            // Guid.Empty is passed as the second argument. The returned bool only decides which
            // notification is shown.
            bool Started = ClientStatic.CP.SvcScript_StartAsync(scriptName, Guid.Empty, ClientStatic.User.ID.ToString(), ref ErrNum);
            if(Started)
            {
                message = "Сценарий {0} запущен";
                message = Lang.Get(m_LangPref + "notify.svcscriptstarted", message);
                message = string.Format(message, scriptName);
                ClientStatic.Notify.ShowInfo(message);
            }
            else
            {
                message = "Сценарий {0} не был запущен";
                message = Lang.Get(m_LangPref + "notify.svcscriptnotstarted", message);
                message = string.Format(message, scriptName);
                ClientStatic.Notify.ShowWarning(message);
            }
        }

        /// <summary>
        /// Raises OnOpenScript for the given script, or shows a 'not selected' warning for null.
        /// The finally block resets m_IsOpening on every exit inside try, including the null case
        /// and exceptions from subscribers; those exceptions still reach the caller.
        /// </summary>
        protected void OpenScript(CScriptInfo si)
        {
            if(m_IsOpening) return;

            try
            {
                if(si == null)
                {
                    string message = "Сценарий не выбран";
                    message = Lang.Get(m_LangPref + "notify.scriptnotselected", message);
                    ClientStatic.Notify.ShowWarning(message);
                    return;
                }

                m_IsOpening = true;
                if(m_OpenScriptHandler != null) m_OpenScriptHandler(si);
            }
            finally
            {
                m_IsOpening = false;
            }
        }

        /// <summary>
        /// Proposes a free name through GetEmptyName, lets the user edit the name and type in
        /// CreationForm, then raises OnCreateScript. The existence check covers only the chosen
        /// type's folder, so the same name can be created under another type. An empty name, an
        /// existing folder or an exception each ends in a notification. This method does not reload
        /// the grid.
        /// </summary>
        protected void CreateScript()
        {
            string scriptname = GetEmptyName();

            CreationForm scriptcf = new CreationForm(m_ColorGroup);
            scriptcf.SelectedName = scriptname;
            if(scriptcf.ShowDialog(this) == DialogResult.OK)
            {
                string NewName = scriptcf.SelectedName;
                EScriptType NewType = scriptcf.SelectedType;

                if(NewName != "")
                {
                    try
                    {
                        bool folderExists = Directory.Exists(LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir + Path.DirectorySeparatorChar.ToString() + StaticFunctions.GetDir(NewType) + Path.DirectorySeparatorChar.ToString() + NewName);
                        if(folderExists)
                        {
                            string message = "Сценарий с таким именем уже существует";
                            message = Lang.Get(m_LangPref + "notify.scriptnameexists", message);
                            ClientStatic.Notify.ShowWarning(message);
                        }
                        else
                        {
                            if(m_CreateScriptHandler != null) m_CreateScriptHandler(NewType, NewName);
                        }
                    }
                    catch(Exception ex)
                    {
                        ClientStatic.Log(ex);
                        string message = "Невозможно создать сценарий. Информация в лог-журнале";
                        message = Lang.Get(m_LangPref + "notify.unablecreatescript", message);
                        ClientStatic.Notify.ShowError(message);
                    }
                }
                else
                {
                    string message = "Необходимо ввести имя для сценария";
                    message = Lang.Get(m_LangPref + "notify.enterscriptname", message);
                    ClientStatic.Notify.ShowWarning(message);
                }
            }
        }

        /// <summary>
        /// Hands deletion to OnDeleteScript subscribers and then reloads the list; this class never
        /// deletes anything itself. With no subscriber, it shows a missing-edit-rights warning
        /// naming the script.
        /// </summary>
        protected void DeleteScript(CScriptInfo si)
        {
            if(si == null)
            {
                string message = "Сценарий не выбран";
                message = Lang.Get(m_LangPref + "notify.scriptnotselected", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            if(m_DeleteScriptHandler != null)
            {
                m_DeleteScriptHandler(si);
                LoadScripts();
            }
            else
            {
                string message = "У вас недостаточно прав для удаления сценария «{0}»";
                message = Lang.Get(m_LangPref + "notify.noeditaccess", message);
                message = string.Format(message, si.Name);
                ClientStatic.Notify.ShowWarning(message);
            }
        }
        #endregion

        #region Дополнительные методы
        /// <summary>
        /// Passes key presses received from the main form on to the toolbar, which holds the
        /// shortcut keys set on each ButtonProperty.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            ButtonBar.KeyDownFromMainForm(e);
        }

        //Вызывается интерфейсом IClientControl при ClientShown
        public void ClientShow()
        {
            // Refreshes the list each time the host shows this control.
            LoadScripts();
        }

        //Вызывается интерфейсом IClientControl при ClientHide
        public void ClientHide()
        {
        }

        #endregion

        #region Контекст, импорт, экспорт
        /// <summary>
        /// Lets the user pick one or more .oscr or .scr archives and unpacks them on a low-priority
        /// background thread. Only one import runs at a time, because m_ImportThread stays set
        /// until ImportThreadFunc's finally block clears it. The chosen files reach the thread
        /// through the ofd field, and that running-import check keeps the field from being replaced
        /// while the thread reads it.
        /// </summary>
        private void menuImport_Click(object sender, EventArgs e)
        {
            string message = "";

            if(m_ImportThread != null)
            {
                message = "Дождитесь окончания импорта";
                message = Lang.Get(m_LangPref + "notify.waitimport", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            ofd = new OpenFileDialog();
            if(exchangedir == string.Empty)
                exchangedir = LanvariaApp.Root;
            ofd.InitialDirectory = exchangedir;
            ofd.DefaultExt = "oscr";
            ofd.AddExtension = true;

            string arxivefiles = Lang.Get(m_LangPref + "archivefiles", "Архивы сценариев Lanvaria");
            string allfiles = Lang.Get(m_LangPref + "allfiles", "Все файлы");

            // Filter entries come in description|pattern pairs: one archive entry that covers both
            // extensions, then all files.
            ofd.Filter = arxivefiles + " (*.oscr,*.scr)|*.oscr;*.scr|" + allfiles + " (*.*)|*.*";

            message = "Укажите файлы для импорта архивов сценариев";
            message = Lang.Get(m_LangPref + "selectimportfiles", message);
            ofd.Title = message;
            ofd.Multiselect = true;
            if(ofd.ShowDialog() == DialogResult.OK)
            {
                // IsBackground lets the application exit without waiting for an unfinished import.
                m_ImportThread = new System.Threading.Thread(ImportThreadFunc);
                m_ImportThread.IsBackground = true;
                m_ImportThread.Name = "Import script thread admin";
                m_ImportThread.Priority = ThreadPriority.Lowest;
                m_ImportThread.Start();
            }
        }

        private void menuExport_Click(object sender, EventArgs e)
        {
            Export(false);
        }

        private void menuExportXML_Click(object sender, EventArgs e)
        {
            Export(true);
        }

        /// <summary>
        /// Prepares an export of the focused script and starts ExportThreadFunc. A server-only
        /// script is refused, because the export reads the script's LocalPath. The script and the
        /// mode reach the thread through exportsi and exportonlyxml, and a second export is refused
        /// while one is running.
        /// </summary>
        private void Export(bool onlyxml)
        {
            string message = "";

            if(m_ExportThread != null)
            {
                message = "Дождитесь окончания экспорта";
                message = Lang.Get(m_LangPref + "notify.waitexport", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            // GetRow takes the grid row handle directly here, unlike MakeMain, which maps the
            // handle to a data source index.
            int index = Grid.FocusedRowHandle;
            if(index < 0) return;
            exportsi = Grid.GetRow(index) as CScriptInfo;
            exportonlyxml = onlyxml;

            if(exportsi.PlaceType == EScriptPlaceType.Server)
            {
                message = "Сценарий размещен на сервере. Чтобы экспортировать, откройте его, тем самым сохранив локальную копию.";
                message = Lang.Get(m_LangPref + "notify.exportlocalerror", message);
                ClientStatic.Notify.ShowWarning(message);
                return;
            }

            sfd = new SaveFileDialog();
            if(exchangedir == string.Empty)
                exchangedir = LanvariaApp.Root;
            sfd.InitialDirectory = exchangedir;
            sfd.DefaultExt = "scr";
            sfd.AddExtension = true;
            sfd.OverwritePrompt = true;

            string arxivefiles = Lang.Get(m_LangPref + "archivefiles", "Архивы сценариев Lanvaria");
            string allfiles = Lang.Get(m_LangPref + "allfiles", "Все файлы");

            sfd.Filter = arxivefiles + " (*.oscr,*.scr)|*.oscr;*.scr|" + allfiles + " (*.*)|*.*";

            message = "Укажите файл для экспорта архива сценария";
            message = Lang.Get(m_LangPref + "selectexportfile", message);
            sfd.Title = message;
            if(sfd.ShowDialog() == DialogResult.OK)
            {
                m_ExportThread = new Thread(ExportThreadFunc);
                m_ExportThread.IsBackground = true;
                m_ExportThread.Name = "Export script thread admin";
                m_ExportThread.Priority = ThreadPriority.Lowest;
                m_ExportThread.Start();
            }
        }

        /// <summary>
        /// For each selected archive, unpacks it into a new GUID-named temp folder, takes the
        /// script type returned by FolderCompressor.Decode, and moves the first unpacked folder
        /// into that type's directory. If the target folder already exists, the user is warned,
        /// that temp folder is deleted and the method returns. In that case later files are not
        /// processed and LoadScripts is not posted. After the loop, the last folder name goes into
        /// m_JustImported and LoadScripts is posted to the UI thread.
        /// </summary>
        private void ImportThreadFunc()
        {
            string message = "";

            try
            {
                //Список сценариев
                string newscriptname = "";

                for(int i = 0;i < ofd.FileNames.Length;i++)
                {
                    string fileName = ofd.FileNames[i];

                    exchangedir = Path.GetDirectoryName(fileName);

                    string tempdir = LanvariaApp.TempDirectory + Path.DirectorySeparatorChar.ToString() + Guid.NewGuid().ToString();
                    Directory.CreateDirectory(tempdir);

                    // The returned integer is cast to EScriptType below. ExportThreadFunc passes
                    // the same constant to FolderCompressor.Encode.
                    int type = FolderCompressor.Decode(fileName, tempdir, 52356);
                    string[] dirs = Directory.GetDirectories(tempdir);

                    if(dirs.Length > 0)
                    {
                        // Only the first top-level folder of the archive is used. Its full temp
                        // path is kept, and Path.GetFileName later extracts the script name from
                        // it.
                        string dirname = dirs[0];
                        newscriptname = dirname;

                        string scriptpath = LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString() + StaticFunctions.ScriptDir + Path.DirectorySeparatorChar.ToString();
                        // A type other than these three leaves scriptpath at the script root, so
                        // the folder is placed directly there.
                        switch((EScriptType)type)
                        {
                            case EScriptType.IVR:
                                scriptpath = scriptpath + StaticFunctions.IvrDir;
                                break;
                            case EScriptType.Service:
                                scriptpath = scriptpath + StaticFunctions.SvcDir;
                                break;
                            case EScriptType.Talk:
                                scriptpath = scriptpath + StaticFunctions.TalkDir;
                                break;

                        }
                        scriptpath = scriptpath + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(dirname);

                        if(Directory.Exists(scriptpath))
                        {
                            message = "Сценарий «{0}» уже существует. Переименуйте или удалите его и повторите операцию";
                            message = Lang.Get(m_LangPref + "notify.importscriptexists", message);
                            message = string.Format(message, Path.GetFileName(dirname));
                            ClientStatic.Notify.ShowWarning(message);
                            Directory.Delete(tempdir, true);
                            return;
                        }
                        if(Directory.Exists(scriptpath))
                        {
                            Directory.Delete(scriptpath, true);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(scriptpath));
                        // Directory.Move relocates the unpacked folder. If it throws, for example
                        // an IOException when the temp and work folders are on different volumes,
                        // the catch below reports the error.
                        Directory.Move(dirname, scriptpath);
                        Directory.Delete(tempdir, true);
                    }
                }

                // Set before BeginInvoke so that the posted LoadScripts sees it. BeginInvoke needs
                // the control's window handle to exist.
                m_JustImported = Path.GetFileName(newscriptname);
                BeginInvoke(new MethodInvoker(LoadScripts));

                message = "Импорт успешно завершен";
                message = Lang.Get(m_LangPref + "notify.importsucceed", message);
                ClientStatic.Notify.ShowInfo(message);
            }
            catch(Exception ex)
            {
                // Any exception, whether from unpacking or from moving folders, stops the
                // remaining files. The full exception is logged, and the user sees only its
                // message.
                ClientStatic.Log(ex.ToString());

                message = "Ошибка импорта\n{0}";
                message = Lang.Get(m_LangPref + "notify.importerror", message);
                message = string.Format(message, ex.Message);
                ClientStatic.Notify.ShowError(message);
            }
            finally { m_ImportThread = null; ofd = null; }
        }

        /// <summary>
        /// Packs the script being exported into the file chosen in sfd. A full export compresses
        /// the folder that contains LocalPath. An XML-only export first copies just the definition
        /// file into TempDirectory\ScriptExport\&lt;timestamp&gt;\&lt;script name&gt; and
        /// compresses that folder instead. Encode receives the target file, the folder, the
        /// folder's parent and the script type as an int.
        /// </summary>
        private void ExportThreadFunc()
        {
            string message = "";

            try
            {
                string dirname = "";
                string tmpexportdir = LanvariaApp.TempDirectory + "\\ScriptExport\\";
                // The folder name is the current time down to hundredths of a second, so exports
                // started at different moments use different temp folders.
                string tmpdirname = tmpexportdir + DateTime.Now.ToString("yyMMddHHmmssff");

                // If the definition file is missing, the export ends with an info notice, and the
                // finally block still clears the shared fields.
                if(!File.Exists(exportsi.LocalPath))
                {
                    message = "Каталог со сценарием не обнаружен";
                    message = Lang.Get(m_LangPref + "notify.exportpathnotfound", message);
                    ClientStatic.Notify.ShowInfo(message);
                    return;
                }

                dirname = Path.GetDirectoryName(exportsi.LocalPath);
                if(exportonlyxml)
                {
                    dirname = Path.Combine(tmpdirname, exportsi.Name);
                    string rootxmlpath = Path.Combine(dirname, Path.GetFileName(exportsi.LocalPath));
                    Directory.CreateDirectory(dirname);
                    File.Copy(exportsi.LocalPath, rootxmlpath, true);
                }

                string filename = sfd.FileName;

                // Remembers the target folder for the next dialog and creates it if it does not
                // exist.
                exchangedir = Path.GetDirectoryName(filename);
                if(!Directory.Exists(exchangedir))
                {
                    Directory.CreateDirectory(exchangedir);
                }
                FolderCompressor.Encode(sfd.FileName, dirname, Path.GetDirectoryName(dirname), (int)exportsi.Type, 52356);

                message = "Экспорт завершен";
                message = Lang.Get(m_LangPref + "notify.exportsucceed", message);
                ClientStatic.Notify.ShowInfo(message);
            }
            catch(Exception ex)
            {
                ClientStatic.Log(ex.ToString());

                message = "Ошибка экспорта\n{0}";
                message = Lang.Get(m_LangPref + "notify.exporterror", message);
                message = string.Format(message, ex.Message);
                ClientStatic.Notify.ShowError(message);
            }
            finally { m_ExportThread = null; sfd = null; exportsi = null; }
        }

        /// <summary>
        /// Sets which menu items are visible as the context menu opens, based on m_SelectedSI. IVR
        /// scripts offer make-main, Service scripts offer execute, and Talk scripts offer neither
        /// and also hide the separator. Both export items are shown whenever a script is selected,
        /// and Export itself refuses server-only scripts. With no selected script, every item
        /// except import is hidden.
        /// </summary>
        private void Popup_Popup(object sender, EventArgs e)
        {
            if(m_SelectedSI != null)
            {
                menuExport.Visible = true;
                menuExportXML.Visible = true;
                switch(m_SelectedSI.Type)
                {
                    case EScriptType.IVR:
                        menuMain.Visible = true;
                        menuExecute.Visible = false;
                        menuPropsLine.Visible = true;
                        break;
                    case EScriptType.Talk:
                        menuMain.Visible = false;
                        menuExecute.Visible = false;
                        menuPropsLine.Visible = false;
                        break;
                    case EScriptType.Service:
                        menuMain.Visible = false;
                        menuExecute.Visible = true;
                        menuPropsLine.Visible = true;
                        break;
                }
            }
            else
            {
                menuMain.Visible = false;
                menuExecute.Visible = false;
                menuPropsLine.Visible = false;
                menuExport.Visible = false;
                menuExportXML.Visible = false;
            }
        }

        private void menuMain_Click(object sender, EventArgs e)
        {
            MakeMain();
        }

        private void menuExecute_Click(object sender, EventArgs e)
        {
            ExecuteSvcScript();
        }
        #endregion

        #region Компоненты
        /// <summary>
        /// For non-empty cells, picks the text colour by priority: main red, then PBX blue, flash
        /// orange, exchange green, system-used gray, otherwise black; only the first true flag
        /// applies. The place and type columns are drawn entirely here, and setting Handled
        /// suppresses the default drawing for those two columns only.
        /// </summary>
        private void Grid_CustomDrawCell(object sender, CustomDrawEventArgs e)
        {
            try
            {
                CScriptInfo si;
                si = Grid.GetRow(e.RowHandle) as CScriptInfo;

                if(e.CellValue != null)
                {
                    e.Appearance.ForeColor = Color.Black;
                    if(si != null)
                    {
                        if(si.IsMain) e.Appearance.ForeColor = Color.Red;
                        else if(si.IsPBX) e.Appearance.ForeColor = Color.Blue;
                        else if(si.IsFlash) e.Appearance.ForeColor = Color.Orange;
                        else if(si.IsExchange) e.Appearance.ForeColor = Color.Green;
                        else if(si.IsSystemUsed) e.Appearance.ForeColor = Color.Gray;
                    }
                }

                if(si != null)
                {
                    if(e.Column == PlaceGridColumn)
                    {
                        switch(si.PlaceType)
                        {
                            case EScriptPlaceType.Server:
                                // Centres the 8x8 dot in the cell. For example, a cell at X=0, Y=0
                                // with Width 10 and Height 20 gives a dot rectangle starting at
                                // (1, 6).
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_gray"), new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
                                break;
                            case EScriptPlaceType.Local:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_red"), new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
                                break;
                            case EScriptPlaceType.Both:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_statuspanel_green"), new Rectangle(e.Bounds.X + e.Bounds.Width / 2 - 4, e.Bounds.Y + e.Bounds.Height / 2 - 4, 8, 8));
                                break;
                        }
                        e.Handled = true;
                    }
                    else if(e.Column == TypeGridColumn)
                    {
                        // The text starts 22 to the right of the cell, which leaves room for the
                        // 10-wide icon drawn at an offset of 6.
                        Rectangle bounds = new Rectangle(e.Bounds.X + 22, e.Bounds.Y + 1, e.Bounds.Width - 22, e.Bounds.Height - 1);
                        string text = CScriptHandle.GetScriptTypeName(si.Type);

                        switch(si.Type)
                        {
                            case EScriptType.IVR:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_script_ivr"), new Rectangle(e.Bounds.X + 6, e.Bounds.Y + e.Bounds.Height / 2 - 4, 10, 10));
                                break;
                            case EScriptType.Talk:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_script_dialog"), new Rectangle(e.Bounds.X + 6, e.Bounds.Y + e.Bounds.Height / 2 - 4, 10, 10));
                                break;
                            case EScriptType.Service:
                                CGraphic.DrawResourceImage(e.Graphics, XmlResource.GetImageByName("ICON_script_service"), new Rectangle(e.Bounds.X + 6, e.Bounds.Y + e.Bounds.Height / 2 - 4, 10, 10));
                                break;
                        }
                        e.Graphics.DrawString(text, e.Appearance.Font, Brushes.Black, bounds, ClientStatic.SF_NearCenter_dots);
                        e.Handled = true;
                    }
                }
            }
            catch(Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        /// <summary>
        /// Opens the script only when the double-click lands inside a row, not on the header or on
        /// empty space. The script opened is the one tracked in m_SelectedSI.
        /// </summary>
        private void Grid_DoubleClick(object sender, EventArgs e)
        {
            Point loc = Grid.PointToClient(Control.MousePosition);
            OGrid2.GridHitInfo hi = Grid.CalcHitInfo(loc);
            if(hi.InRow && m_SelectedSI != null)
            {
                OpenScript(m_SelectedSI);
            }
        }

        private void Grid_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Keeps m_SelectedSI and the left toolbar in step with the focus. IVR shows only BPMain,
        /// Service shows only BPExec, and the bar is refreshed and resized only when its contents
        /// actually changed. Talk and other types leave the left buttons as they are. A non-script
        /// row clears all left buttons. An invalid handle also clears them but leaves m_SelectedSI
        /// unchanged.
        /// </summary>
        private void Grid_SelectedIndexChanged(object sender, FocusedRowChangedEventArgs e)
        {
            if(Grid.IsValidRowHandle(e.FocusedRowHandle))
            {
                CScriptInfo si = Grid.GetRow(e.FocusedRowHandle) as CScriptInfo;
                m_SelectedSI = si;
                if(si != null)
                {
                    bool changed = false;
                    switch(si.Type)
                    {
                        case EScriptType.IVR:
                            if(ButtonBar.LeftButtons.Contains(BPExec)){ButtonBar.LeftButtons.Remove(BPExec); changed = true;}
                            if(!ButtonBar.LeftButtons.Contains(BPMain)){ButtonBar.LeftButtons.Add(BPMain);changed = true;}
                            if(changed)
                            {
                                ButtonBar.RefreshButtonsLeft();
                                ButtonBar.ResizeButtons();
                            }
                            break;
                        case EScriptType.Service:
                            if(ButtonBar.LeftButtons.Contains(BPMain)) { ButtonBar.LeftButtons.Remove(BPMain); changed = true; }
                            if(!ButtonBar.LeftButtons.Contains(BPExec)) { ButtonBar.LeftButtons.Add(BPExec); changed = true; }
                            if(changed)
                            {
                                ButtonBar.RefreshButtonsLeft();
                                ButtonBar.ResizeButtons();
                            }
                            break;
                        default:
                            break;
                    }
                    return;
                }
            }
            if(ButtonBar.LeftButtons.Count > 0)
            {
                ButtonBar.LeftButtons.Clear();
                ButtonBar.RefreshButtonsLeft();
                ButtonBar.ResizeButtons();
            }
        }

        /// <summary>
        /// On right-click, shows the context menu at the cursor, converted to this control's
        /// coordinates. It goes by the focused row, not the row under the cursor, and hides
        /// menuExport before showing the menu when no row is focused or the focused script is
        /// server-only.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseEventArgs e)
        {
            if(!Grid.Visible) return;
            if(e.Button == MouseButtons.Right)
            {
                int RnClickedRowHandle = Grid.FocusedRowHandle;
                menuExport.Visible = RnClickedRowHandle >= 0;
                if(RnClickedRowHandle >= 0)
                {
                    CScriptInfo nsi = Grid.GetRow(RnClickedRowHandle) as CScriptInfo;
                    if(nsi.PlaceType == EScriptPlaceType.Server)
                    {
                        menuExport.Visible = false;
                    }
                }
                Popup.Show(this, this.PointToClient(Cursor.Position));
            }
        }
        #endregion
    }
}
