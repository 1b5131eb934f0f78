using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Linq;

using lanvaria;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.IVR;
using lanvaria.Service.ScriptLogicSpace.Talk;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
    /// <summary>
    /// Управляющий элемент, который работает со всеми элементами.
    /// </summary>
    public class BaseControl : UserControl, IClientControl, IScriptEditorMain, IRedactorMDIParent, IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel
    {
        /// <summary>
        /// Name of the script open in the editor; an empty string means none, and CheckOpened skips
        /// its save prompt in that case. It is cleared by ShowList(true) and by deleting the script
        /// that is currently open.
        /// </summary>
        protected string CurrentOpenedScriptName = "";

        /// <summary>
        /// Prefix for the Lang.Get keys used throughout; the second argument of each Lang.Get call
        /// is the fallback text.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.";
        /// <summary>
        /// Cleared by ShowEditor around its own assignment of ActiveTabIndex, so TabPanel_TabChange
        /// ignores that change instead of switching views again.
        /// </summary>
        private bool m_HandleTab = true;

        /// <summary>
        /// Tab strip docked at the top; its tab count (1, 3 or 4) determines what each tab index
        /// means in TabPanel_TabChange.
        /// </summary>
        protected lanvariaTabPanel TabPanel;
        /// <summary>
        /// Container that parents every child view; each child is docked to fill it and shown or
        /// hidden in turn.
        /// </summary>
        protected Panel Panel;

        /// <summary>
        /// Child views are null until the matching Show method first runs, and from then on they
        /// are reused rather than recreated.
        /// </summary>
        protected ScriptListControl c_List;
        protected ScriptListProjectControl c_ListProj;
        protected ScriptEditorHolderControl c_Editor;
        protected ScriptParamsControl c_Params;
        protected ScriptObjectPropertiesControl c_Properties;

        /// <summary>
        /// Child currently shown in Panel; each Show method compares it with the new target and
        /// returns early when nothing would change.
        /// </summary>
        protected Control m_CurrentControl;
        /// <summary>
        /// Type of the script being created or edited; ShowEditor picks the colour scheme from it,
        /// and save paths and the params page depend on it.
        /// </summary>
        public EScriptType m_CurrentEditedScriptType;

        /// <summary>
        /// Info of the last opened script, passed to the params page. Only c_List_OnOpenScript
        /// assigns it, so creating a new script leaves the previous value in place.
        /// </summary>
        protected CScriptInfo m_CurrentSI;
        /// <summary>
        /// Object whose properties the properties tab shows, stored by ShowPropertyTab and read
        /// when that tab is clicked.
        /// </summary>
        private CObject m_CurrentPropPageObject;

        /// <summary>
        /// Relative folder that is combined with the work directory and the per-type folder to form
        /// script paths, both local and on the server.
        /// </summary>
        private string m_ScriptBaseFolder;
        public EScriptType CurrentEditedScriptType => m_CurrentEditedScriptType;

        /// <summary>
        /// The setter stores the value only in project mode; in the other mode the folder is fixed
        /// to StaticFunctions.ScriptDir by the constructor. c_List_OnChangeBaseDir writes the field
        /// directly and bypasses this check.
        /// </summary>
        public string ScriptBaseFolder
        {
            get
            {
                return m_ScriptBaseFolder;
            }
            set
            {
                if (m_UseProject)
                {
                    m_ScriptBaseFolder = value;
                }
            }
        }
        public bool UseProject { get { return m_UseProject; } }
        /// <summary>
        /// Which child is active; ClientShow, ClientHide and the key handlers switch on it, and
        /// every Show method updates it at the end of a switch.
        /// </summary>
        protected EScriptEditorViewMode m_ViewMode = EScriptEditorViewMode.sevmList;

        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        protected System.ComponentModel.Container components = null;

        /// <summary>
        /// Fixed by the constructor argument; it decides which list control is used, whether
        /// project ids and user rights are applied, and which colour group is used.
        /// </summary>
        protected bool m_UseProject;
        /// <summary>
        /// Colour group passed to every child view, Green in project mode and Yellow otherwise.
        /// </summary>
        protected EColorGroup m_ColorGroup;

        //---------------------------------------------------- Создание интерфейса ---------------------------------

        #region Создание интерфейса

        public BaseControl(bool useproject)
        {
            // Creates TabPanel and Panel, which must exist before the rest of the constructor
            // touches them.
            InitializeComponent();
            SetLanguage();

            m_UseProject = useproject;
            // Only the non-project mode gets a base folder here; in project mode it stays unset
            // until the list reports one or the property setter assigns it.
            if (!useproject) m_ScriptBaseFolder = StaticFunctions.ScriptDir;
            m_ColorGroup = m_UseProject ? EColorGroup.Green : EColorGroup.Yellow;
            // The enum value is cast to an int and used as an index into the colour table.
            TabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            //Создаем буфер для копирования объектов
            m_Buffer = new ArrayList();
            // The object, line and offset buffers start empty and are reached through the public
            // properties below.
            m_Buffer2 = new ArrayList();
            m_BufferLine = new ArrayList();
            m_BufferOffset = new CBufferOffset();

            string ss = "";

            // инициализация TabPanel
            TabPanel.Caption = Lang.Get(m_LangPref + "header", "Сценарии");

            // Starts with the one-tab layout that shows only the script list.
            ss = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
            TabPanel.AddTab(ss);

            // The handler is attached before ActiveTabIndex is set to 0, so any TabChange raised
            // by that assignment is already handled.
            TabPanel.TabChange += new EventHandler(TabPanel_TabChange);
            TabPanel.ActiveTabIndex = 0;

            this.m_ViewMode = EScriptEditorViewMode.sevmList;
        }

        /// <summary>
        /// Освободите все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the child views are parented to Panel
            // and are disposed together with the control tree by the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Требуется для поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        protected void InitializeComponent()
        {
            this.TabPanel = new galriTra.Controls.lanvariaTabPanel();
            this.Panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // TabPanel
            // 
            this.TabPanel.ActiveTabIndex = -1;
            this.TabPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.TabPanel.Caption = "#Сценарии";
            this.TabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TabPanel.Location = new System.Drawing.Point(0, 0);
            this.TabPanel.Name = "TabPanel";
            this.TabPanel.Size = new System.Drawing.Size(824, 84);
            this.TabPanel.TabIndex = 0;
            // 
            // Panel
            // 
            this.Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel.Location = new System.Drawing.Point(0, 84);
            this.Panel.Name = "Panel";
            this.Panel.Size = new System.Drawing.Size(824, 444);
            this.Panel.TabIndex = 0;
            // 
            // BaseControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Panel);
            this.Controls.Add(this.TabPanel);
            this.Name = "BaseControl";
            this.Size = new System.Drawing.Size(824, 528);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Has an empty body; labels are set through Lang.Get in the constructor and the Show
        /// methods instead.
        /// </summary>
        private void SetLanguage()
        {

        }
        #endregion


        //------------------------ Операции с интерфейсом ------------------------------

        public void ClientShow()
        {
            // Forwards the show notification to whichever child matches m_ViewMode. In list mode,
            // m_UseProject decides between the project list and the plain list.
            switch (m_ViewMode)
            {
                case EScriptEditorViewMode.sevmEditor:
                    c_Editor.ClientShow();
                    break;
                case EScriptEditorViewMode.sevmProperties:
                    c_Properties.ClientShow();
                    break;
                case EScriptEditorViewMode.sevmList:
                    if (m_UseProject)
                        c_ListProj.ClientShow();
                    else
                        c_List.ClientShow();
                    break;
                case EScriptEditorViewMode.sevmParams:
                    c_Params.ClientShow();
                    break;
            }
        }

        /// <summary>
        /// Mirrors ClientShow for the active child, then hides the editor's object and inspector
        /// forms in every view mode, because they can stay open while another view is active.
        /// </summary>
        public void ClientHide()
        {
            switch (m_ViewMode)
            {
                case EScriptEditorViewMode.sevmEditor:
                    c_Editor.ClientHide();
                    break;
                case EScriptEditorViewMode.sevmProperties:
                    c_Properties.ClientHide();
                    break;
                case EScriptEditorViewMode.sevmList:
                    if (m_UseProject)
                        c_ListProj.ClientHide();
                    else
                        c_List.ClientHide();
                    break;
                case EScriptEditorViewMode.sevmParams:
                    c_Params.ClientHide();
                    break;
            }

            // The editor may not have been created yet, so its floating forms are hidden only when
            // it exists.
            if (c_Editor != null)
            {
                c_Editor.HideObjectForm();
                c_Editor.HideInspectorForm();
            }
        }

        //------------------------ Обработчики событий ------------------------------

        protected void TabPanel_TabChange(object sender, EventArgs e)
        {
            // Skipped while m_HandleTab is false, that is, while ShowEditor is setting the index
            // itself.
            if (m_HandleTab)
            {
                // The previous mode is kept so the prompt below can tell whether the user just
                // left the properties page.
                EScriptEditorViewMode oldviewmode = m_ViewMode;
                switch (TabPanel.ActiveTabIndex)
                {
                    // Leaving the editor through the list tab resets the strip to one tab and
                    // clears the open script name. Coming from the properties or save page,
                    // ShowList(false) keeps the editor tabs available.
                    case 0:
                        if (this.m_ViewMode == EScriptEditorViewMode.sevmEditor)
                            ShowList(true);
                        else
                        { ShowList(false); }
                        break;
                    case 1:
                        this.ShowEditor();
                        break;
                    // Index 2 is the save tab in the three-tab layout and the properties tab in
                    // the four-tab layout. For example, with tabs list, editor, properties and
                    // save, clicking index 2 shows properties for m_CurrentPropPageObject.
                    case 2:
                        if (this.TabPanel.TabCount == 3)
                            this.ShowParams();
                        else
                            this.ShowProperties(m_CurrentPropPageObject);
                        break;
                    // Index 3 only exists in the four-tab layout, where it is the save tab.
                    case 3:
                        this.ShowParams();
                        break;
                }

                // The prompt runs after the switch, so the new view is already shown. It appears
                // only when the setting is on, the user really left the properties page and that
                // page reports unsaved changes.
                if (ServiceSettings.b_AskSavePropsWhenTabChange &&
                    oldviewmode == EScriptEditorViewMode.sevmProperties &&
                    m_ViewMode != EScriptEditorViewMode.sevmProperties &&
                    c_Properties.IsPropertiesModified)
                {
                    string msg = "Сохранить изменения свойств объекта?";
                    msg = Lang.Get(m_LangPref + "notify.saveobject", msg);
                    if (lanvariaMB.ShowQuestion(msg) == DialogResult.Yes)
                    {
                        c_Properties.Save();
                    }
                }
            };
        }

        //------------------------ Показать редактор ---------------------------------------

        /// <summary>
        /// Показать редактор сценариев
        /// </summary>
        protected void ShowEditor()
        {
            // The previous child is remembered so it can be hidden after the editor has been
            // shown.
            Control OldControl = m_CurrentControl;

            // The editor is created once and hidden before being parented, so it does not appear
            // until Show is called below.
            if (c_Editor == null)
            {
                c_Editor = new ScriptEditorHolderControl(m_ColorGroup);
                c_Editor.UseProject = m_UseProject;
                c_Editor.Dock = DockStyle.Fill;
                c_Editor.Visible = false;
                c_Editor.Parent = Panel;
                c_Editor.KillObjectForm();

                // Every selection, click and property-page event from the editor ends in
                // UpdatePropertyTabs or ShowPropertyTab, which add or remove the properties tab.
                c_Editor.OnChangeSelection += new ChangeSelection_handler(c_Editor_OnChangeSelection);
                c_Editor.OnChangeSelectionArray += new ChangeSelectionArray_handler(c_Editor_OnChangeSelectionArray);
                c_Editor.OnChangeSelectionArrayForce += new ChangeSelectionArray_handler(c_Editor_OnChangeSelectionArrayForce);
                c_Editor.OnClickedObject += new ClickedObject_handler(c_Editor_OnClickedObject);
                c_Editor.OnDblClickedObject += new DblClickedObject_handler(c_Editor_OnDblClickedObject);
                c_Editor.OnPropPage += new PropPage_handler(c_Editor_OnPropPage);
            }

            m_CurrentControl = c_Editor;
            // When the editor is already current, the method stops here, so the tab rebuild and
            // the colour setup below run only when switching to the editor from another view.
            if (OldControl == m_CurrentControl) return;

            // The editor is shown before the old child is hidden, so the panel is never left empty
            // during the swap.
            c_Editor.Show();
            c_Editor.ClientShow();

            if (OldControl != null)
            {
                if (OldControl is IClientControl) (OldControl as IClientControl).ClientHide();
                OldControl.Hide();
            }

            // Grows the one-tab layout to the three-tab layout (list, editor, save). A four-tab
            // layout with properties is left unchanged.
            if (TabPanel.TabCount == 1)
            {
                string msg = "";
                TabPanel.ClearTabs();
                msg = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
                TabPanel.AddTab(msg);

                msg = Lang.Get(m_LangPref + "tabredactor", "Редактор");
                TabPanel.AddTab(msg);

                msg = Lang.Get(m_LangPref + "tabsave", "Сохранение");
                TabPanel.AddTab(msg);
            }

            // Selecting the editor tab by code would otherwise run TabPanel_TabChange case 1,
            // which calls ShowEditor again.
            m_HandleTab = false;
            TabPanel.ActiveTabIndex = 1;
            m_HandleTab = true;

            m_ViewMode = EScriptEditorViewMode.sevmEditor;

            // Sets the drawing scheme by script type. The three schemes differ only in the second
            // object gradient colour and in the extra line colours that are set for talk scripts.
            switch (m_CurrentEditedScriptType)
            {
                case EScriptType.ivr:
                    {
                        c_Editor.ObjectSizeX = 32;
                        c_Editor.ObjectSizeY = 32;

                        c_Editor.ColorBack = Color.White;
                        c_Editor.ColorBackObjGrad1 = Color.White;
                        c_Editor.ColorBackObjGrad2 = Color.FromArgb(212, 226, 175);

                        c_Editor.ColorSelectedObjectBorder = Color.FromArgb(72, 93, 110);
                        c_Editor.ColorMovingObjectBorder = Color.DodgerBlue;
                        c_Editor.ColorMovingTransferYes = Color.ForestGreen;
                        c_Editor.ColorMovingTransferNo = Color.IndianRed;
                        c_Editor.ColorMovingTransferDef = Color.DodgerBlue;
                        c_Editor.ColorObjectBorder = Color.FromArgb(140, 138, 94);
                    }
                    break;

                case EScriptType.talk:
                    {
                        c_Editor.ObjectSizeX = 32;
                        c_Editor.ObjectSizeY = 32;

                        c_Editor.ColorBack = Color.White;
                        c_Editor.ColorBackObjGrad1 = Color.White;
                        c_Editor.ColorBackObjGrad2 = Color.FromArgb(241, 235, 179);

                        c_Editor.ColorLineMenu = Color.Gray;
                        c_Editor.ColorLineDefault = Color.Gray;
                        c_Editor.ColorLineNormal = Color.Gray;

                        c_Editor.ColorSelectedObjectBorder = Color.FromArgb(72, 93, 110);
                        c_Editor.ColorMovingObjectBorder = Color.DodgerBlue;
                        c_Editor.ColorMovingTransferYes = Color.ForestGreen;
                        c_Editor.ColorMovingTransferNo = Color.IndianRed;
                        c_Editor.ColorMovingTransferDef = Color.DodgerBlue;
                        c_Editor.ColorObjectBorder = Color.FromArgb(140, 138, 94);

                    }
                    break;

                case EScriptType.system:
                    {
                        c_Editor.ObjectSizeX = 32;
                        c_Editor.ObjectSizeY = 32;

                        c_Editor.ColorBack = Color.White;
                        c_Editor.ColorBackObjGrad1 = Color.White;
                        c_Editor.ColorBackObjGrad2 = Color.FromArgb(183, 204, 219);

                        c_Editor.ColorSelectedObjectBorder = Color.FromArgb(72, 93, 110);
                        c_Editor.ColorMovingObjectBorder = Color.DodgerBlue;
                        c_Editor.ColorMovingTransferYes = Color.ForestGreen;
                        c_Editor.ColorMovingTransferNo = Color.IndianRed;
                        c_Editor.ColorMovingTransferDef = Color.DodgerBlue;
                        c_Editor.ColorObjectBorder = Color.FromArgb(140, 138, 94);
                    }
                    break;
            }
        }

        //------------------------ Показать список ---------------------------------------

        /// <summary>
        /// Показать список сценариев
        /// </summary>
        protected void ShowList(bool HideEditorTabs)
        {
            // Same swap pattern as ShowEditor; m_UseProject decides which list control is created
            // and shown.
            Control OldControl = m_CurrentControl;

            if (m_UseProject)
            {
                // Only the project list reports base-folder changes, which c_List_OnChangeBaseDir
                // stores.
                if (c_ListProj == null)
                {
                    c_ListProj = new ScriptListProjectControl(m_ColorGroup);

                    //Добавляем обработчики событий
                    c_ListProj.OnCreateScript += new handler_CreateScript(c_List_OnCreateScript);
                    c_ListProj.OnOpenScript += new handler_OpenScript(c_List_OnOpenScript);
                    c_ListProj.OnDeleteScript += new handler_DeleteScript(c_List_OnDeleteScript);
                    c_ListProj.OnChangeBaseDir += new handler_ChangeBaseDir(c_List_OnChangeBaseDir);

                    //Создаем и настраиваем элемент
                    c_ListProj.Dock = DockStyle.Fill;
                    c_ListProj.Parent = Panel;
                    c_ListProj.Visible = false;
                }

                m_CurrentControl = c_ListProj;
            }
            else
            {
                if (c_List == null)
                {
                    c_List = new ScriptListControl(m_ColorGroup);

                    //Добавляем обработчики
                    c_List.OnCreateScript += new handler_CreateScript(c_List_OnCreateScript);
                    c_List.OnOpenScript += new handler_OpenScript(c_List_OnOpenScript);
                    c_List.OnDeleteScript += new handler_DeleteScript(c_List_OnDeleteScript);

                    //Создаем и настраиваем элемент
                    c_List.Dock = DockStyle.Fill;
                    c_List.Parent = Panel;
                    c_List.Visible = false;
                }

                m_CurrentControl = c_List;
            }

            // When the list is already current this returns before the HideEditorTabs block, so
            // ShowList(true) then neither resets the tabs nor clears the open script name.
            if (OldControl == m_CurrentControl) return;

            m_CurrentControl.Show();
            // The list may implement IClientControl, and it is told it is shown before the old
            // view is hidden.
            if (m_CurrentControl is IClientControl) (m_CurrentControl as IClientControl).ClientShow();

            if (OldControl != null)
            {
                if (OldControl is IClientControl) (OldControl as IClientControl).ClientHide();
                OldControl.Hide();
            }

            // Drops back to the one-tab layout and forgets the open script name. The editor
            // control and its contents stay alive for the next ShowEditor.
            if (HideEditorTabs)
            {
                TabPanel.ClearTabs();
                string msg = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
                TabPanel.AddTab(msg);
                CurrentOpenedScriptName = "";
            }
            // The mode is set last, after the previous view has been hidden.
            m_ViewMode = EScriptEditorViewMode.sevmList;
        }

        //------------------------ Show properties ---------------------------------------

        protected void ShowProperties(CObject obj)
        {
            // Same swap pattern as ShowEditor, but the properties page is bound to the editor's
            // script and the chosen object.
            Control OldControl = m_CurrentControl;

            if (c_Properties == null)
            {
                c_Properties = new ScriptObjectPropertiesControl(m_ColorGroup);
                c_Properties.Dock = DockStyle.Fill;
                c_Properties.Visible = false;
                c_Properties.Parent = Panel;

                c_Properties.OnExit += new handler_Exit(c_Properties_OnExit);
            }

            m_CurrentControl = c_Properties;
            if (OldControl == m_CurrentControl) return;

            // Also returns when the mode is already properties, leaving m_CurrentControl pointing
            // at the properties page.
            if (m_ViewMode == EScriptEditorViewMode.sevmProperties) return;

            // Needs the editor to exist; the properties tab is only added through editor events,
            // so the editor has been created by then.
            c_Properties.Script = c_Editor.ScriptH;
            c_Properties.SelectedObject = obj;

            // If building the page throws, the error is logged and reported, but the old view is
            // still hidden and the mode still changes to properties.
            try
            {
                c_Properties.UpdateInfo();
                c_Properties.Show();
                c_Properties.ClientShow();
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
                string msg = "Отображение свойств невозможно";
                msg = Lang.Get(m_LangPref + "notify.cannotviewproperties", msg);
                ClientStatic.Notify.ShowError(msg);
            }

            if (OldControl != null)
            {
                if (OldControl is IClientControl) (OldControl as IClientControl).ClientHide();
                OldControl.Hide();
            }
            m_ViewMode = EScriptEditorViewMode.sevmProperties;
        }

        //------------------------ Show params ---------------------------------------

        /// <summary>
        /// Показать параметры сценариев
        /// </summary>
        protected void ShowParams()
        {
            // Same swap pattern; the params page is created on first use with save, save-as, exit
            // and locate handlers attached.
            Control OldControl = m_CurrentControl;

            if (c_Params == null)
            {
                //Создаем и настраиваем элемент
                c_Params = new ScriptParamsControl(m_ColorGroup);
                c_Params.Dock = DockStyle.Fill;

                c_Params.OnSaveLocal += new handler_SaveLocal(c_Params_OnSaveLocal);
                c_Params.OnSaveServer += new handler_SaveServer(c_Params_OnSaveServer);
                c_Params.OnSaveAs += new handler_SaveAs(c_Params_OnSaveAs);
                c_Params.OnExit += new handler_Exit(c_Params_OnExit);
                c_Params.OnLocate += new handler_Locate(c_Params_OnLocate);

                c_Params.Visible = false;
                c_Params.Parent = Panel;
            }

            m_CurrentControl = c_Params;
            if (OldControl == m_CurrentControl) return;


            // Refreshed each time the page becomes current: script type and script handle from the
            // editor, plus m_CurrentSI, which is null until a script has been opened from the
            // list.
            c_Params.ScriptType = m_CurrentEditedScriptType;
            c_Params.Script = c_Editor.ScriptH;
            c_Params.UpdateInfo(m_CurrentSI);
            c_Params.Show();
            c_Params.ClientShow();

            if (OldControl != null)
            {
                if (OldControl is IClientControl) (OldControl as IClientControl).ClientHide();
                OldControl.Hide();
            }

            m_ViewMode = EScriptEditorViewMode.sevmParams;
        }

        //------------------------ Элементы ---------------------------------------

        /// <summary>
        /// Скрыть объекты управления сценариями.
        /// </summary>
        private void HideControls(bool list, bool editor, bool props, bool save)
        {
            // Each flag hides its child only when that child exists and is visible, calling
            // ClientHide before Hide. The list flag covers both list controls.
            if (c_List != null)
                if (list && c_List.Visible)
                {
                    c_List.ClientHide(); c_List.Hide();
                }
            if (c_ListProj != null)
                if (list && c_ListProj.Visible)
                {
                    c_ListProj.ClientHide(); c_ListProj.Hide();
                }
            if (c_Editor != null)
                if (editor && c_Editor.Visible)
                {
                    c_Editor.ClientHide(); c_Editor.Hide();
                }
            if (c_Properties != null)
                if (props && c_Properties.Visible)
                {
                    c_Properties.ClientHide(); c_Properties.Hide();
                }
            if (c_Params != null)
                if (save && c_Params.Visible)
                {
                    c_Params.ClientHide(); c_Params.Hide();
                }
        }

        /// <summary>
        /// Disposes the selected children and sets their fields to null, so the next Show method
        /// creates them again from scratch.
        /// </summary>
        private void DisposeControls(bool editor, bool props, bool save)
        {
            if (c_Editor != null)
                if (editor)
                {
                    c_Editor.Dispose();
                    c_Editor = null;
                }
            if (c_Properties != null)
                if (props)
                {
                    c_Properties.Dispose();
                    c_Properties = null;
                }
            if (c_Params != null)
                if (save)
                {
                    c_Params.Dispose();
                    c_Params = null;
                }
        }

        //-------------------------------------------------------Редактор сценариев-----------------------------------------
        #region Редактор сценариев

        protected ArrayList m_Buffer;
        /// <summary>
        /// Object copy buffer created empty in the constructor; the setter replaces the whole list.
        /// </summary>
        public ArrayList Buffer
        {
            get { return m_Buffer; }
            set { m_Buffer = value; }
        }

        /// <summary>
        /// Line copy buffer, also created empty in the constructor.
        /// </summary>
        protected ArrayList m_BufferLine;
        public ArrayList BufferLine
        {
            get { return m_BufferLine; }
            set { m_BufferLine = value; }
        }

        /// <summary>
        /// Second object buffer, created empty in the constructor alongside m_Buffer.
        /// </summary>
        protected ArrayList m_Buffer2;
        public ArrayList Buffer2
        {
            get { return m_Buffer2; }
            set { m_Buffer2 = value; }
        }

        /// <summary>
        /// Offset record for the copy buffers, created in the constructor.
        /// </summary>
        protected CBufferOffset m_BufferOffset;
        public CBufferOffset BufferOffset
        {
            get { return m_BufferOffset; }
            set { m_BufferOffset = value; }
        }



        /// <summary>
        /// Has an empty body and changes nothing.
        /// </summary>
        public void EnableButtons()
        {

        }


        /// <summary>
        /// Stored and returned as is, with no validation of its value.
        /// </summary>
        protected int m_LineType;
        public int LineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }


        /// <summary>
        /// Has an empty body and changes nothing.
        /// </summary>
        public void SetSelectionObjectActive()
        {

        }

        /// <summary>
        /// Returns 0 regardless of the editor's selection.
        /// </summary>
        public int SelectedObjectIndex
        {
            get { return 0; }
        }

        #endregion

        #region  Редактор сценариев


        /// <summary>
        /// Returns true when the caller may replace the open script. If a script is open and
        /// modified, Yes saves it and returns true, No discards the changes and returns true, and
        /// Cancel or any other result returns false.
        /// </summary>
        protected bool CheckOpened()
        {
            // The name is only set after the editor has been created, so c_Editor is not null when
            // the name is non-empty.
            if (CurrentOpenedScriptName != "" && c_Editor.Modified)
            {
                // The {0} placeholder is filled with the open script name after the text is
                // localised.
                string msg = "Сохранить изменения в сценарии '{0}'?";
                msg = Lang.Get(m_LangPref + "notify.savescript", msg);
                msg = string.Format(msg, CurrentOpenedScriptName);

                DialogResult res = lanvariaMB.Show(msg, StyleType.YesNoCancel, IconStyleType.Question);
                if (res == DialogResult.Yes)
                {
                    c_Editor.SaveScript();
                    return true;
                }
                else if (res == DialogResult.No) return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Обработчик события на создание нового сценария
        /// </summary>
        protected void c_List_OnCreateScript(EScriptType type, string name)
        {
            // Stops when the user cancels the save prompt for the current script.
            if (!CheckOpened()) return;
            // Set before ShowEditor because ShowEditor picks the colour scheme from this field.
            m_CurrentEditedScriptType = type;
            ShowEditor();


            // In project mode the project id comes from the "FocusedProject" registry value. A
            // string that is not a valid GUID throws, and the empty catch then leaves the editor's
            // previous project id in place.
            if (m_UseProject)
            {
                try
                {
                    c_Editor.IdCurrentProject = new Guid(ClientStatic.Registry_GetString("FocusedProject", Guid.Empty.ToString()));
                }
                catch { }
            }

            //Начинаем создание сценария, удаляем свойства из табов
            Guid curs = ClientStatic.CursorSet(Cursors.WaitCursor, this);
            try
            {
                string s = Lang.Get(m_LangPref + "tabproperties", "Свойства");
                // Removes a properties tab left from an earlier selection.
                TabPanel.DeleteTab(s);
                c_Editor.InitScript(m_CurrentEditedScriptType);

                // Builds the new script's path. For example, name "Sales" gives
                // workdir\ScriptBaseFolder\<type folder>\Sales\root.json.
                string rootJsonPath = Path.Combine(name, "root.json");
                string directoryPath = Path.Combine(LanvariaApp.WorkDirectory, ScriptBaseFolder, StaticFunctions.GetDir(type));
                ((CScript)c_Editor.ScriptH).LocalAddress = Path.Combine(directoryPath, rootJsonPath);

                // SetNewScript runs after the local address is set, and the name is recorded only
                // once the script has been set up.
                c_Editor.SetNewScript();
                this.CurrentOpenedScriptName = name;
                this.LoadStaticArrays(Path.Combine(this.ScriptBaseFolder, StaticFunctions.GetDir(type)));
            }
            finally
            {
                ClientStatic.CursorClear(curs);
            }

            // Clears the save page's grid so it does not show data from the previous script.
            if (c_Params != null) c_Params.ClearGridView();
        }


        /// <summary>
        /// Обработчик события на открытие сценария
        /// </summary>
        protected void c_List_OnOpenScript(CScriptInfo si)
        {
            // Stops when the user cancels the save prompt for the current script.
            if (!CheckOpened()) return;

            // Chooses the copy to open. An empty local path means the server copy, and an empty
            // server path means the local copy. When both exist, identical MD5 hashes open the
            // local copy; otherwise the user chooses local (Yes) or server (No), and any other
            // answer aborts.
            bool useserverpath = false;
            if (si.LocalPath == "")
            {
                useserverpath = true;
            }
            else if (si.ServerPath == "")
            {
                useserverpath = false;
            }
            else
            {
                string localMd5 = FileOperator.GetFileMD5(si.LocalPath);
                string serverMd5 = ClientStatic.CP.Files_GetMD5(si.ServerPath, true);

                if (localMd5 == serverMd5)
                {
                    useserverpath = false;
                }
                else
                {
                    // Placeholders: {0} is the script name, {1} the server modification time and
                    // {2} the local modification time, both formatted as dd.MM.yy HH:mm:ss.
                    string msg = "{0}\n\n" + "Версия на сервере: {1}\n" + "Локальная версия:  {2}\n\n" +
                                 "Какой файл открыть?";

                    msg = Lang.Get(m_LangPref + "notify.checksrvlocal", msg);
                    msg = string.Format(msg, si.Name,
                        si.ServerModified.ToString("dd.MM.yy HH:mm:ss"),
                        si.LocalModified.ToString("dd.MM.yy HH:mm:ss"));

                    DialogResult res = lanvariaMB.Show(msg,
                        StyleType.LocalServerCancel, IconStyleType.Question);

                    if (res == DialogResult.Yes) useserverpath = false;
                    else if (res == DialogResult.No) useserverpath = true;
                    else return;
                }
            }

            Guid curs = ClientStatic.CursorSet(Cursors.WaitCursor, this);
            try
            {
                string path = si.LocalPath;
                if (useserverpath)
                {
                    path = si.ServerPath;


                    // The server copy is placed at the same relative path under the work
                    // directory, so the later opens read a local file.
                    string pathLoc = Path.Combine(LanvariaApp.WorkDirectory, path);
                    try
                    {
                        // The old local file is made writable and deleted before the download.
                        // Failures here are ignored and do not stop the open.
                        if (File.Exists(si.LocalPath))
                        {
                            File.SetAttributes(si.LocalPath, FileAttributes.Normal);
                            File.Delete(si.LocalPath);
                        }
                    }
                    catch { }

                    // Covers the panel with the owned form while the download runs; the finally
                    // block hides it even if the copy throws.
                    Rectangle rx = Panel.RectangleToScreen(Panel.ClientRectangle);
                    ClientStatic.LF.Bounds = rx;
                    ClientStatic.LF.Owner = ParentForm;
                    ClientStatic.LF.Show();
                    ClientStatic.LF.Refresh();

                    try
                    {
                        // Downloads the whole script folder, so media files arrive with the
                        // script; the returned count is not used.
                        BaseControl.CopyFullScriptFromNetIVR(path, pathLoc);

                        // From here on, the editor opens the downloaded local copy.
                        path = pathLoc;
                    }
                    finally
                    {
                        ClientStatic.LF.Hide();
                    }
                }


                // Type and info are set before ShowEditor because the colours and the params page
                // depend on them, and the project id is assigned after ShowEditor because the
                // editor may be created there.
                m_CurrentEditedScriptType = si.Type;
                m_CurrentSI = si;
                ShowEditor();
                c_Editor.IdCurrentProject = si.ProjectId;

                string s = Lang.Get(m_LangPref + "tabproperties", "Свойства");
                TabPanel.DeleteTab(s);
                c_Editor.InitScript(m_CurrentEditedScriptType);
                // Loaded after InitScript so that the editor's script handle exists.
                this.LoadStaticArrays(Path.Combine(this.ScriptBaseFolder, StaticFunctions.GetDir(si.Type)));
                c_Editor.OpenFile(path);
                CurrentOpenedScriptName = si.Name;
            }
            finally
            {
                ClientStatic.CursorClear(curs);
            }

            if (c_Params != null) c_Params.ClearGridView();
        }

        /// <summary>
        /// Обработчик события на удаление сценария
        /// </summary>
        protected void c_List_OnDeleteScript(CScriptInfo si)
        {
            // The {0} placeholder is filled with the script name, and anything other than Yes
            // cancels the deletion.
            string msg = "Удалить сценарий «{0}» ?";
            msg = Lang.Get(m_LangPref + "notify.deletescript", msg);
            msg = string.Format(msg, si.Name);
            if (lanvariaMB.ShowQuestion(msg) != DialogResult.Yes) return;

            // Outside project mode the deletion also has to pass BlockAdmin_Check.
            if (!m_UseProject && !galriTra.ClientStatic.BlockAdmin_Check())
                return;

            Guid curs = ClientStatic.CursorSet(Cursors.WaitCursor, this);
            try
            {

                // The whole folder containing the local file is removed, not just the file itself.
                if (si.LocalPath.Length > 0)
                {
                    //Локальные сценарии хранятся в такой структуре - Disk:/.../RedactorIVRType/ScriptDir, 
                    //поэтому необходимо удалить папку
                    string dir = Path.GetDirectoryName(si.LocalPath);
                    FileOperator.DirectoryDelete(dir);
                }

                if (si.ServerPath.Length > 0)
                {
                    bool deniedbyrole = false;
                    // The CCScripts_Delete right is checked only in project mode. By this point
                    // the local folder has already been removed, so a refusal here affects only
                    // the server copy.
                    if (m_UseProject && !ClientStatic.User.RightIsSet("CCScripts_Delete"))
                    {
                        msg = "Недостаточно прав для выполнения действия.";
                        msg = Lang.Get("cli.notify.deniedbyrole", msg);
                        ClientStatic.Notify.ShowWarning(msg);
                        deniedbyrole = true;
                    }

                    if (!deniedbyrole)
                    {
                        string serverDir = Path.GetDirectoryName(si.ServerPath);
                        //Нужно получить директорию со сценарием, т.к. на сервер надо передать именно её, а 
                        //не файл внутри. Есть дополнительная проверка, чтобы запретить удалить всю папку скриптов
                        if (serverDir.ToLower().EndsWith(si.Name.ToLower()))
                            try
                            {
                                // The project id is sent only in project mode. Server errors are
                                // logged and do not stop the rest of the method.
                                ClientStatic.CP.Script_Delete(si.Type, m_UseProject ? si.ProjectId : Guid.Empty, si.Name);
                            }
                            catch (Exception ex) { ClientStatic.Log(ex.ToString()); }
                    }
                }

                // If the deleted script is the open one, the strip drops to the one-tab layout and
                // the open name is cleared; the names are compared ignoring case.
                if (si.Name.ToLower() == CurrentOpenedScriptName.ToLower())
                {
                    this.CurrentOpenedScriptName = "";
                    TabPanel.ClearTabs();
                    string s = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
                    TabPanel.AddTab(s);

                }
            }
            finally
            {
                ClientStatic.CursorClear(curs);
            }
        }

        /// <summary>
        /// Writes the field directly, so the ScriptBaseFolder setter's project-mode check does not
        /// apply.
        /// </summary>
        private void c_List_OnChangeBaseDir(string newdir)
        {
            this.m_ScriptBaseFolder = newdir;
        }

        /// <summary>
        /// Always records the object. Only a three-tab layout is rebuilt into the four-tab one, and
        /// then the editor tab (index 1) is selected; if the strip already has four tabs, only the
        /// stored object changes.
        /// </summary>
        private void ShowPropertyTab(CObject selobj)
        {
            m_CurrentPropPageObject = selobj;
            if (TabPanel.TabCount == 3)
            {
                TabPanel.ClearTabs();
                string s2 = "";
                s2 = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
                TabPanel.AddTab(s2);

                s2 = Lang.Get(m_LangPref + "tabredactor", "Редактор");
                TabPanel.AddTab(s2);

                s2 = Lang.Get(m_LangPref + "tabproperties", "Свойства");
                TabPanel.AddTab(s2);

                s2 = Lang.Get(m_LangPref + "tabsave", "Сохранение");
                TabPanel.AddTab(s2);

                TabPanel.ActiveTabIndex = 1;
            }
        }

        /// <summary>
        /// Rebuilds a four-tab layout back to three tabs and selects the editor tab; any other
        /// count is left unchanged.
        /// </summary>
        private void HidePropertyTab()
        {
            if (TabPanel.TabCount == 4)
            {
                TabPanel.ClearTabs();
                string s2 = "";
                s2 = Lang.Get(m_LangPref + "tabscripts", "Сценарии");
                TabPanel.AddTab(s2);

                s2 = Lang.Get(m_LangPref + "tabredactor", "Редактор");
                TabPanel.AddTab(s2);

                s2 = Lang.Get(m_LangPref + "tabsave", "Сохранение");
                TabPanel.AddTab(s2);

                TabPanel.ActiveTabIndex = 1;
            }
        }

        /// <summary>
        /// Only these dialog, plugin and visual form object types get a properties tab. Any other
        /// object, including null (for which 'is' is false), removes it.
        /// </summary>
        private void UpdatePropertyTabs(CObject obj)
        {
            if (obj is CObjectHDlgForm || obj is CObjectHDlgWebForm ||
                            obj is CObjectHDlgPluginForm || obj is CObjectHPlugin ||
                            obj is CObjectHVisualForm)
            {
                ShowPropertyTab(obj);
            }
            else
            {
                HidePropertyTab();
            }
        }

        /// <summary>
        /// A single selected object decides whether the properties tab is shown.
        /// </summary>
        private void c_Editor_OnChangeSelection(CObject obj)
        {
            UpdatePropertyTabs(obj);
        }

        /// <summary>
        /// An empty selection or more than one selected object removes the properties tab.
        /// </summary>
        private void c_Editor_OnChangeSelectionArray(ArrayList selectedobjects)
        {
            if (selectedobjects.Count != 1)
            {
                HidePropertyTab(); return;
            }
            // An element that is not a CObject becomes null, which UpdatePropertyTabs treats as a
            // reason to hide the tab.
            CObject obj = selectedobjects[0] as CObject;
            UpdatePropertyTabs(obj);
        }

        /// <summary>
        /// Handled the same way as OnChangeSelectionArray.
        /// </summary>
        private void c_Editor_OnChangeSelectionArrayForce(ArrayList selectedobjects)
        {
            if (selectedobjects.Count != 1)
            {
                HidePropertyTab(); return;
            }
            CObject obj = selectedobjects[0] as CObject;
            UpdatePropertyTabs(obj);
        }

        /// <summary>
        /// A click re-evaluates the properties tab for the clicked object.
        /// </summary>
        private void c_Editor_OnClickedObject(CObject obj)
        {
            UpdatePropertyTabs(obj);
        }

        /// <summary>
        /// A double click is handled like a single click.
        /// </summary>
        private void c_Editor_OnDblClickedObject(CObject obj)
        {
            UpdatePropertyTabs(obj);
        }

        /// <summary>
        /// Adds the properties tab for the object and selects it. With four tabs, index 2 is the
        /// properties tab, which TabPanel_TabChange maps to ShowProperties.
        /// </summary>
        private void c_Editor_OnPropPage(CObject obj, object propval, InspectorParams attr)
        {
            ShowPropertyTab(obj);
            if (TabPanel.TabCount == 4)
                TabPanel.ActiveTabIndex = 2;
        }

        #endregion

        #region Алгоритмы сценариев

        /// <summary>
        /// Returns without doing anything when there is no server connection or no script handle;
        /// the finally block restores the cursor on the early return as well. Otherwise it
        /// dispatches on the current script type.
        /// </summary>
        protected void LoadStaticArrays(string relpath)
        {
            if (ClientStatic.CP == null) return;

            Guid curs = ClientStatic.CursorSet(Cursors.WaitCursor, this);
            try
            {
                CScriptHandle sh = c_Editor.ScriptH;
                if (sh == null) return;

                switch (m_CurrentEditedScriptType)
                {
                    case EScriptType.ivr:
                        LoadIVRStaticArrays();
                        break;
                    case EScriptType.talk:
                        LoadTALKStaticArrays();
                        break;
                    case EScriptType.system:
                        LoadSystemStaticArrays();
                        break;
                }
            }
            finally
            {
                ClientStatic.CursorClear(curs);
            }
        }

        protected void LoadTALKStaticArrays()
        {
            CTalkScript ss = c_Editor.ScriptH as CTalkScript;
        }

        protected void LoadIVRStaticArrays()
        {
            CIVRScript ss = c_Editor.ScriptH as CIVRScript;
        }

        protected void LoadSystemStaticArrays()
        {
            CScriptHandle ss = c_Editor.ScriptH;
        }

        /// <summary>
        /// Converts the download result into a number: 1 on success, 0 on failure.
        /// </summary>
        public static int StaticCopyFullScriptFromNet(string FromRelativeNetFilePath, string ToLocalFile)
        {
            if (ClientStatic.Files_DownloadFromServer(FromRelativeNetFilePath, true, ToLocalFile))
                return 1;
            else return 0;
        }

        /// <summary>
        /// Полное копирование сценария, включая медиафайлы (копируется папка сценария).
        /// </summary>
        public static void CopyFullScriptIVR(string FromFile, string ToFile)
        {

            // Copies the entire source folder into the target folder, so media stored next to the
            // script file travels with it.
            string fdir = Path.GetDirectoryName(FromFile);
            string tdir = Path.GetDirectoryName(ToFile);
            ClientStatic.DirectoryCopy(fdir, tdir);
        }

        /// <summary>
        /// Uploads the script's folder. The relative server path is the local folder with the
        /// work-directory prefix removed; for example, workdir\scripts\ivr\Sales\root.json gives
        /// scripts\ivr\Sales. The server copy of Sales.xml in that folder is then deleted.
        /// </summary>
        public static void CopyFullScriptIntoNetIVR(string FromLocalFile)
        {
            string fdir = Path.GetDirectoryName(FromLocalFile);
            string RelFDir = fdir.Replace(lanvaria.Objects.LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString(), "");
            MoveDirectoryIntoNet(fdir, RelFDir);

            string aax = Path.GetFileName(fdir);
            string aaxml = Path.Combine(RelFDir, aax + ".xml");

            ClientStatic.CP.Files_Delete(aaxml, true);
        }

        /// <summary>
        /// The local target folder determines both ends of the copy: relative to the work directory
        /// it names the server folder to read, and as is it is the folder to write.
        /// </summary>
        public static int CopyFullScriptFromNetIVR(string FromRelativeNetFilePath, string ToLocalFile)
        {
            string cdir = Path.GetDirectoryName(ToLocalFile);
            string RelCDir = cdir.Replace(lanvaria.Objects.LanvariaApp.WorkDirectory + Path.DirectorySeparatorChar.ToString(), "");

            return MoveDirectoryFromNet(RelCDir, cdir, true);
        }

        /// <summary>
        /// Recursively uploads every file whose local MD5 differs from the server's hash for the
        /// same relative path, skipping "_localcategory" folders at any depth, ignoring case. The
        /// returned count is 0 at every level, because it is only ever the maximum of recursive
        /// results that start at 0.
        /// </summary>
        private static int MoveDirectoryIntoNet(string FromLocal, string ToNetRel)
        {
            int subdircount = 0;
            if (Directory.Exists(FromLocal))
            {
                string[] files = Directory.GetFiles(FromLocal);
                for (int i = 0; i < files.Length; i++)
                {
                    // Each server path is the parent's relative path plus the file name, so the
                    // local tree layout is reproduced on the server.
                    string ttt = ToNetRel + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(files[i]);
                    string lmd5 = FileOperator.GetFileMD5(files[i]);

                    string rmd5 = ClientStatic.CP.Files_GetMD5(ttt, true);

                    if (lmd5 != rmd5)
                    {
                        ClientStatic.Files_UploadToServer(files[i], ttt, true);
                    }
                }

                string[] dirs = Directory.GetDirectories(FromLocal);
                for (int i = 0; i < dirs.Length; i++)
                {
                    if (Path.GetFileName(dirs[i]).ToLower() != "_localcategory")
                    {
                        string ttt = ToNetRel + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(dirs[i]);
                        subdircount = Math.Max(subdircount, MoveDirectoryIntoNet(dirs[i], ttt));
                    }
                }
            }
            return subdircount;
        }

        /// <summary>
        /// Mirrors the upload direction. The first call lists a relative server folder, and
        /// recursive calls use the absolute path reported in dir.AbsolutePath, hence the false
        /// flag. Files are downloaded only when the hashes differ, and the local folder is created
        /// as needed.
        /// </summary>
        private static int MoveDirectoryFromNet(string NetPath, string LocalPath, bool isrelative)
        {
            int subdircount = 0;
            CDirInfo dir = ClientStatic.CP.Files_ShowDirectory(NetPath, isrelative, true, true, "");
            // A missing listing or a folder that does not exist on the server leaves the local
            // side untouched and returns 0.
            if (dir != null) if (dir.DirectoryExists)
                {
                    if (!Directory.Exists(LocalPath)) Directory.CreateDirectory(LocalPath);
                    if (dir.Files != null)
                    {
                        for (int i = 0; i < dir.Files.Length; i++)
                        {
                            string NetPath1 = Path.Combine(dir.AbsolutePath, dir.Files[i]);
                            string LocalPath1 = Path.Combine(LocalPath, Path.GetFileName(NetPath1));
                            // The server hash is requested with an absolute path, matching the
                            // path built from dir.AbsolutePath.
                            string NetMD5 = ClientStatic.CP.Files_GetMD5(NetPath1, false);

                            string LocalMD5 = FileOperator.GetFileMD5(LocalPath1);

                            if (NetMD5 != LocalMD5)
                            {
                                ClientStatic.Files_DownloadFromServer(NetPath1, false, LocalPath1);
                            }
                        }
                    }

                    if (dir.Directories != null)
                    {
                        for (int i = 0; i < dir.Directories.Length; i++)
                        {
                            string NetPath1 = Path.Combine(dir.AbsolutePath, dir.Directories[i]);
                            string LocalPath1 = Path.Combine(LocalPath, dir.Directories[i]);

                            // "_localcategory" folders are skipped in this direction as well,
                            // ignoring case.
                            if (dir.Directories[i].ToLower() != "_localcategory")
                            {
                                int r
                                    = MoveDirectoryFromNet(NetPath1, LocalPath1, false);
                                subdircount = Math.Max(subdircount, r);
                            }
                        }
                    }
                }
            return subdircount;
        }

        #endregion

        /// <summary>
        /// Moves the editor to the object first, then switches the view to the editor.
        /// </summary>
        private void c_Params_OnLocate(CObject obj)
        {
            this.c_Editor.Locate(obj);
            this.ShowEditor();
        }

        /// <summary>
        /// Tells the list that matches the current mode which item to locate; nothing happens if
        /// that list has not been created yet.
        /// </summary>
        private void FocusModified(string name, EScriptType type)
        {
            if (m_UseProject)
            {
                if (c_ListProj != null)
                {
                    c_ListProj.LocateItemName = name;
                    c_ListProj.LocateItemType = type;
                }
            }
            else
            {
                if (c_List != null)
                {
                    c_List.LocateItemName = name;
                    c_List.LocateItemType = type;
                }
            }
        }

        /// <summary>
        /// Saves to root.json in the current script's folder and returns the saved path. The folder
        /// name is then used to focus the list; for example, "...\ivr\Sales\root.json" gives
        /// "Sales". A sibling Sales.xml is deleted, ignoring errors.
        /// </summary>
        private string c_Params_OnSaveLocal()
        {
            string strRet = "";
            // The editor is stamped with the current user's name, or with an empty string when
            // there is no user.
            c_Editor.ActiveUserName = "";
            if (ClientStatic.User != null)
                c_Editor.ActiveUserName = ClientStatic.User.Name;

            string caddress = c_Editor.ScriptAddress;




            string rtp = Path.Combine(Path.GetDirectoryName(caddress), "root.json");
            c_Editor.ScriptAddress = rtp;

            // Clears a read-only flag so the save can overwrite the file.
            if (File.Exists(rtp))
                File.SetAttributes(rtp, FileAttributes.Normal);


            strRet = c_Editor.SaveScript();
            string focusname = Path.GetFileName(Path.GetDirectoryName(strRet));
            FocusModified(focusname, c_Editor.ScriptType);

            string STCRMDpath = Path.Combine(Path.GetDirectoryName(caddress), focusname + ".xml");
            if (File.Exists(STCRMDpath))
                try
                {
                    File.SetAttributes(STCRMDpath, FileAttributes.Normal);
                    File.Delete(STCRMDpath);
                }
                catch
                { }


            return strRet;
        }

        private string c_Params_OnSaveAs(string name)
        {
            string s = "";
            // Builds the folder name: dots become underscores and characters that are invalid in
            // file names are removed. For example, "Sales.v2?" becomes "Sales_v2".
            string folderName = name.Replace(".", "_");
            folderName = folderName.Replace("?", "").Replace("*", "").Replace(@"\", "").Replace("/", "").Replace(":", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "");
            c_Editor.ActiveUserName = "";
            if (ClientStatic.User != null) c_Editor.ActiveUserName = ClientStatic.User.Name;
            bool cancelsave = false;
            string localdir = Path.Combine(LanvariaApp.WorkDirectory, ScriptBaseFolder, StaticFunctions.GetDir(m_CurrentEditedScriptType));
            string localpath = Path.Combine(localdir, folderName);
            string rootjsonpath = Path.Combine(localpath, "root.json");
            // An existing local folder triggers an overwrite question. The server is checked only
            // when there is no local folder and a connection exists, and it is checked with a
            // relative path.
            if (Directory.Exists(localpath))
            {
                string question = "В списке сценариев уже существует сценарий с таким именем.\n\nВы уверены, что хотите его перезаписать?";
                question = Lang.Get(m_LangPref + "notify.overwritelocal", question);
                if (lanvariaMB.ShowQuestion(question) == DialogResult.Yes)
                    cancelsave = false; else cancelsave = true;
            }
            else if (ClientStatic.CP != null)
            {
                string serverdir = Path.Combine(this.ScriptBaseFolder, StaticFunctions.GetDir(m_CurrentEditedScriptType));
                string serverpath = Path.Combine(serverdir, folderName);
                if (ClientStatic.CP.Files_DirectoryExists(serverpath, true))
                {
                    string question = "На сервере уже существует сценарий с таким именем.\n\n Вы уверены, что хотите сохранить сценарий с таким же именем?";
                    question = Lang.Get(m_LangPref + "notify.overwriteserver", question);
                    if (lanvariaMB.ShowQuestion(question) == DialogResult.Yes)
                        cancelsave = false; else cancelsave = true;
                }
            }

            // An empty return value tells the params page that the save was cancelled.
            if (cancelsave)
                return "";

            // The open name changes before saving, even if the save then throws.
            this.CurrentOpenedScriptName = folderName;
            // If the script already has a file, its whole folder is copied to the new location
            // when the two folders differ (ignoring case), and the script is saved there; the old
            // folder stays where it is.
            if (File.Exists(c_Editor.ScriptAddress))
            {
                //Сценарий уже ранее хранился в виде отдельного файла
                string nativepath = Path.GetDirectoryName(c_Editor.ScriptAddress);
                string newpath = Path.GetDirectoryName(rootjsonpath);
                if (!nativepath.ToLower().Equals(newpath.ToLower()))
                {
                    BaseControl.CopyFullScriptIVR(c_Editor.ScriptAddress, rootjsonpath);
                }
                c_Editor.ScriptAddress = rootjsonpath;
                s = c_Editor.SaveScript();
            }
            else
            {
                //Сценарий новый. Если папка существует, переименовываем ее в нужный адрес, иначе создаем
                string nativepath = Path.GetDirectoryName(c_Editor.ScriptAddress);
                string newpath = Path.GetDirectoryName(rootjsonpath);
                if (!nativepath.ToLower().Equals(newpath.ToLower()))
                {
                    if (Directory.Exists(nativepath)) Directory.Move(nativepath, newpath);
                    else
                        Directory.CreateDirectory(newpath);
                }

                c_Editor.ScriptAddress = rootjsonpath;
                s = c_Editor.SaveScript();
            }

            FocusModified(folderName, c_Editor.ScriptType);

            // Deletes a Sales.xml-style file next to the new root.json, ignoring any errors.
            string STCRMDpath = Path.Combine(Path.GetDirectoryName(rootjsonpath), folderName + ".xml");
            if (File.Exists(STCRMDpath))
            {
                try
                {
                    File.SetAttributes(STCRMDpath, FileAttributes.Normal);
                    File.Delete(STCRMDpath);
                }
                catch
                { }
            }

            return s;
        }

        /// <summary>
        /// Outside project mode the save must pass BlockAdmin_Check; in project mode the user needs
        /// the CCScripts_Save right, and a refusal shows a warning and returns.
        /// </summary>
        private void c_Params_OnSaveServer(string localpath)
        {
            if (!m_UseProject)
            {
                if (!ClientStatic.BlockAdmin_Check()) return;
            }
            else if (m_UseProject && !ClientStatic.User.RightIsSet("CCScripts_Save"))
            {
                string msg = "Недостаточно прав для выполнения действия.";
                msg = Lang.Get("cli.notify.deniedbyrole", msg);
                ClientStatic.Notify.ShowWarning(msg);
                return;
            }

            string fullpath = localpath;
            if (ClientStatic.CP != null)
            {
                try
                {
                    // The script name is the name of the folder that holds the local file.
                    string name = Path.GetFileName(Path.GetDirectoryName(fullpath));
                    localpath = fullpath;

                    string dir = Path.Combine(this.ScriptBaseFolder, StaticFunctions.GetDir(m_CurrentEditedScriptType));
                    string aax = Path.Combine(name, "root.json");
                    string path = Path.Combine(dir, aax);
                    // Checked before the upload, because the upload itself creates root.json on
                    // the server. Script_Save then receives true when the file was not on the
                    // server beforehand.
                    bool isnew = ClientStatic.CP.Files_Exists(path, true);

                    BaseControl.CopyFullScriptIntoNetIVR(localpath);

                    // In project mode the project id comes from the project list's current
                    // project; otherwise Guid.Empty is sent.
                    ClientStatic.CP.Script_Save(m_CurrentEditedScriptType,
                        m_UseProject ? c_ListProj.CurrentProject.Id : Guid.Empty, name, !isnew);
                    string msg = "Произведено сохранение на сервер";
                    msg = Lang.Get(m_LangPref + "notify.saveserversuccess", msg);
                    ClientStatic.Notify.ShowInfo(msg);
                    FocusModified(name, c_Editor.ScriptType);
                }
                catch (Exception ex)
                {
                    // Any failure during the upload or the save is logged and shown to the user
                    // with the exception message.
                    ClientStatic.Log(ex.ToString());
                    string msg = "Сохранение на сервер не удалось\n\nПричина неудачи:\n{0}";
                    msg = Lang.Get(m_LangPref + "notify.saveservererror", msg);
                    msg = string.Format(msg, ex.Message);
                    lanvariaMB.ShowError(msg);
                }
            }
            else
            {
                // With no server connection nothing is uploaded, and the user is told that only
                // the local copy was saved.
                string msg = "Сервер недоступен в данный момент. \n\nСценарий был сохранен локально.";
                msg = Lang.Get(m_LangPref + "notify.saveserverlocally", msg);
                ClientStatic.Notify.ShowWarning(msg);
            }
        }

        /// <summary>
        /// Leaving the save page returns to the list and resets the strip to one tab.
        /// </summary>
        private void c_Params_OnExit()
        {
            ShowList(true);
        }

        /// <summary>
        /// Leaving the properties page returns to the editor.
        /// </summary>
        private void c_Properties_OnExit()
        {
            ShowEditor();
        }

        #region IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel

        /// <summary>
        /// Forwards key-down events to the active child. In list mode, whichever list exists gets
        /// the event, the plain list first.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            switch (m_ViewMode)
            {
                case EScriptEditorViewMode.sevmList:
                    if (c_List != null)
                        c_List.KeyDownFromMainForm(e);
                    else if (c_ListProj != null)
                        c_ListProj.KeyDownFromMainForm(e);
                    break;

                case EScriptEditorViewMode.sevmEditor:
                    c_Editor.KeyDownFromMainForm(e);
                    break;
                case EScriptEditorViewMode.sevmProperties:
                    c_Properties.KeyDownFromMainForm(e);
                    break;
                case EScriptEditorViewMode.sevmParams:
                    c_Params.KeyDownFromMainForm(e);
                    break;
            }
        }
        /// <summary>
        /// Only the editor receives key-up events; in every other view the event is marked as not
        /// handled.
        /// </summary>
        public void KeyUpFromMainForm(KeyEventArgs e)
        {
            switch (m_ViewMode)
            {
                case EScriptEditorViewMode.sevmEditor:
                    c_Editor.KeyUpFromMainForm(e);
                    break;
                default:
                    e.Handled = false; break;
            }
        }
        /// <summary>
        /// The wheel goes to the current child only when it implements the wheel interface.
        /// </summary>
        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            if (m_CurrentControl is IoktellMouseWheel)
                (m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
        }
        #endregion

    }
}
