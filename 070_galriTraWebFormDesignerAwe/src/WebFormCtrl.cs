/*
 * Hosts a browser control that either edits a web form in a designer or runs it for a user,
 * depending on whether the executer passed in is a WebDesigner or a Runner. Page events from the
 * browser (load start, address change, document ready, frame complete or failed, title and focus
 * changes) are routed into that executer. Element lookups run JavaScript built by JSQuery and
 * cache the resulting wrappers by id until the next document is ready. A loading form is shown by
 * ClientShow and hidden once PrepareArea finishes or a blank page completes. Zoom is kept in the
 * registry under "webformzoom" and mirrored in the context menu check marks.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using System.IO;
using System.Xml;
using Awesomium.Windows.Forms;
using Awesomium.Core;

using lanvaria.Objects;
using lanvaria.Classes;
using lanvaria.Service;
using lanvaria.Service.Support;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using galriTra;
using galriTra.Controls;
using galriTra.WebFormDesignerAwe.Common;

namespace galriTra.WebFormDesignerAwe
{
   /// <summary>
   /// Контрол для работы со скриптами WebForm
   /// </summary>
   public class WebFormCtrl : UserControl, IForm, IClientControl, IClientKeyDown, IMyBrowser, IWebFormCtrl
   {
      public const int m_set_nTopField = 10;
      public const int m_set_nBottomField = 10;
      public const int m_set_nScrollWidth = 15;
      public const int m_set_nScrollHorizontalDelimeter = 2;

      /// <summary>
      /// Small overlay form shown while a page loads; ClientShow stretches it over this control,
      /// and HideLoadbar or ClientHide hide it again.
      /// </summary>
      public galriTra.Controls.LoadingForm LF;

      #region Переменные
      /// <summary>
      /// Data object being edited or run; it is assigned a new DataWebForm at the end of the
      /// constructor, so it stays null if an earlier constructor step throws.
      /// </summary>
      DataWebForm m_Data;

      /// <summary>
      /// The only mode switch: IsDesigner, IsRunner, WebDesigner and Runner are all derived from
      /// the runtime type of this executer.
      /// </summary>
      AbstractExecuter m_Executer;
      AbstractExecuter Executer { get { return m_Executer; } }

      CWebFormSource m_WebFormSource;

      /// <summary>
      /// Исходный код WebForm
      /// </summary>
      public lanvaria.Service.ScriptLogicSpace.CWebFormSource WebFormSource { get { return m_WebFormSource; } set { m_WebFormSource = value; } }

      /// <summary>
      /// Устанавливать умолчания при переходе по ссылкам
      /// </summary>
      public bool SetDefaultsOnLink { get { return m_SetDefaultsOnLink; } set { m_SetDefaultsOnLink = value; } }
      private bool m_SetDefaultsOnLink = true;


      /// <summary>
      /// Reads return the held object itself, but writes store the result of Clone rather than the
      /// passed instance; null clears the data.
      /// </summary>
      public DataWebForm SelectedObject
      {
         get
         {
            return m_Data;
         }
         set
         {
            if (value != null)
            {
               m_Data = (value.Clone() as DataWebForm);
            }
            else
            {
               m_Data = null;
            }
         }
      }

      CScriptHandle m_Script;
      /// <summary>
      /// Скрипт, к которому привязан объект
      /// </summary>
      public lanvaria.Service.ScriptLogicSpace.CScriptHandle Script { get { return m_Script; } set { m_Script = value; } }


      EColorGroup m_eColorGroup;
      /// <summary>
      /// Группа цвета для ipm форм поиска
      /// </summary>
      public EColorGroup ColorGroup { get { return m_eColorGroup; } set { m_eColorGroup = value; } }
      EBrowserModes m_eBrowserMode;
      /// <summary>
      /// Режим работы браузера
      /// </summary>
      public EBrowserModes BrowserMode { get { return m_eBrowserMode; } set { m_eBrowserMode = value; } }


      /// <summary>
      /// Last HTML text copied by GetCurrentDom; PrepareArea passes it by reference to the runner
      /// when preparing from the DOM.
      /// </summary>
      public string sDom;


      /// <summary>
      /// Only the designer has temp storage to write to; in run mode this does nothing.
      /// </summary>
      public void SaveCurrentDomDocumentToTemp()
      {
         if (this.IsDesigner)
         {
            this.WebDesigner.SaveCurrentDomDocumentToTemp();
         }
      }

      public bool CanPreview()
      {
         return false;
      }

      public bool CanShowSource()
      {
         return false;
      }

      /// <summary>
      /// Gets the page HTML through the clipboard by copying from the browser and reading text
      /// back. If the cached sDom has the same length as the fresh copy, the cached string is
      /// returned and the designer marks are left untouched. Otherwise the designer's
      /// checked-element marks are cleared, the new text is cached and returned, and the marks are
      /// restored. Errors are logged and leave the ref argument unchanged.
      /// </summary>
      public void GetCurrentDom(ref string sDom)
      {
         try
         {
            this.aweBrowser.CopyHTML();
            string s = Clipboard.GetText();

            if ((this.sDom != null) && (this.sDom.Length == s.Length))
            {
               sDom = this.sDom;
               return;
            }

            if (this.IsDesigner)
            {
               this.WebDesigner.ClearCheckedElements(false);
            }

            this.sDom = sDom = s;

            if (this.IsDesigner)
            {
               this.WebDesigner.RestoreCheckedElements();
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, GetCurrentDom", ex);
         }
      }

      /// <summary>
      /// Изменился ли объект
      /// </summary>
      public bool IsModified { get { return m_bIsModified; } set { m_bIsModified = value; } }
      bool m_bIsModified;
      /// <summary>
      /// Контрол для отрисовки дизайнера в режиме конструирования
      /// </summary>
      public WebDesigner WebDesigner { get { return (m_Executer is WebDesigner ? (m_Executer as WebDesigner) : null); } }

      /// <summary>
      /// Контрол для отрисовки дизайнера в режиме запуска
      /// </summary>
      public Runner Runner { get { return (m_Executer is Runner ? (m_Executer as Runner) : null); } }
      /// <summary>
      /// Основная область с графиков
      /// </summary>
      public Panel PanelMainPub { get { return PanelMain; } }

      /// <summary>
      /// Цвет фона блоба
      /// </summary>
      public System.Drawing.Color ColorBack { get { return m_ColorBack; } set { m_ColorBack = value; } }
      System.Drawing.Color m_ColorBack;

      #endregion


      /// <summary>
      /// m_BasicUrl is the home page used by the Home item and the Back check, m_LoadingUrl the
      /// address last requested, and m_LoadedUrl the address of the last ready document.
      /// </summary>
      string m_BasicUrl = "";
      string m_LoadingUrl = "";
      string m_LoadedUrl = "";
      /// <summary>
      /// Link address under the mouse when the context menu opened; the go-to, open and
      /// open-in-browser items use it later.
      /// </summary>
      string m_ContextTargetUrl = "";
      /// <summary>
      /// Runner-only: the fragment-free location of the previous run-time page, which decides
      /// whether a load counts as the first one.
      /// </summary>
      string m_PreviousLocation = "";
      string m_FirstLocation = "";
      string m_FirstLink = "";

      /// <summary>
      /// Cache from element id to its IMyHtmlElement wrapper; it is cleared on every DocumentReady
      /// so wrappers never outlive their page.
      /// </summary>
      private Hashtable m_ElementByIdHash = new Hashtable();

      /// <summary>
      /// True from Navigate or LoadHTML until the next DocumentReady, which then adopts the loaded
      /// address as the home page.
      /// </summary>
      bool m_FirstLoad;
      bool m_IsDocumentReady;

      #region Элементы управления
      private System.Windows.Forms.Panel PanelMain;
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.ContextMenuStrip menuBrowser;
      private System.Windows.Forms.ToolStripMenuItem miGotoLink;
      private System.Windows.Forms.ToolStripMenuItem miDelete;
      private System.Windows.Forms.ToolStripMenuItem miMoveToParent;
      private System.Windows.Forms.ToolStripMenuItem miMoveToTop;
      private System.Windows.Forms.ToolStripMenuItem miDeleteMoveToParent;
      private System.Windows.Forms.ToolStripMenuItem miDeleteMoveToTop;
      private System.Windows.Forms.ToolStripSeparator miLine1;
      private System.Windows.Forms.ToolStripMenuItem miOpen;
      private System.Windows.Forms.ToolStripMenuItem miBack;
      private System.Windows.Forms.ToolStripMenuItem miForward;
      private System.Windows.Forms.ToolStripMenuItem miHome;
      private System.Windows.Forms.ToolStripMenuItem miStop;
      private System.Windows.Forms.ToolStripMenuItem miOpenBrowser;
      private System.Windows.Forms.ToolStripMenuItem miReload;
      private System.Windows.Forms.ToolStripSeparator miLine2;
      private System.Windows.Forms.ToolStripMenuItem miSourceCode;
      private System.Windows.Forms.ToolStripMenuItem miScale;
      private System.Windows.Forms.ToolStripMenuItem miScale80;
      private System.Windows.Forms.ToolStripMenuItem miScale100;
      private System.Windows.Forms.ToolStripMenuItem miScale120;
      private System.Windows.Forms.ToolStripMenuItem miScale140;
      private System.Windows.Forms.ToolStripMenuItem miScale160;
      private System.Windows.Forms.ToolStripMenuItem miScaleLow;
      private System.Windows.Forms.ToolStripMenuItem miScaleHigh;
      private System.Windows.Forms.ToolStripSeparator miLineZoom;
      private System.Windows.Forms.ToolStripMenuItem miScale40;
      private System.Windows.Forms.ToolStripMenuItem miScale60;
      private System.Windows.Forms.ToolStripMenuItem miScale180;
      private System.Windows.Forms.ToolStripMenuItem miScale200;
      private Awesomium.Windows.Forms.WebControl aweBrowser;
      #endregion

      #region Конструктор и Инициализация
      public WebFormCtrl()
         : this(null)
      {
      }

      /// <summary>
      /// The executer is initialised before InitializeComponent runs, so its Init sees this control
      /// before any child control exists. The whole constructor sits in one try block; a failure is
      /// logged and the control is left partly built.
      /// </summary>
      public WebFormCtrl(AbstractExecuter Executer)
      {
         try
         {
            m_Executer = Executer;
            if (Executer != null)
            {
               Executer.Init(this);
            }

            LF = new galriTra.Controls.LoadingForm();
            // The wait cursor on the loading form is switched on by an application setting,
            // defaulting to off.
            if (Utils.IsNullBool(AppConfiguration.AppSettings["UseWaitCursorProperty"], false))
            {
               LF.UseWaitCursor = true;
            }
            LF.Visible = false;
            Int32 lfWidth = 80;
            Int32 lfHeight = 20;

            // Centres an 80 by 20 loading form on the screen that holds this control; on a 1920 by
            // 1080 screen at the origin it lands at left 920, top 530.
            Rectangle bound = Screen.GetBounds(this.RectangleToScreen(this.ClientRectangle));
            LF.Bounds = new System.Drawing.Rectangle(bound.Left + (bound.Width - lfWidth) / 2, bound.Top + (bound.Height - lfHeight) / 2, lfWidth, lfHeight);
            LF.Hide();

            // Double buffering with all painting in WM_PAINT cuts flicker while the browser
            // redraws.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            ClientStatic.Log("Creating browser at webfromctrl");
            InitializeComponent();
            // Custom wiring depends on the controls that InitializeComponent creates, and
            // SetLanguage overwrites the placeholder texts set there, so this order must stay.
            InitializeCustom();
            SetLanguage();

            m_Data = new DataWebForm();
         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, Constructor", ex);
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.PanelMain = new System.Windows.Forms.Panel();
         this.aweBrowser = new Awesomium.Windows.Forms.WebControl(this.components);
         this.menuBrowser = new System.Windows.Forms.ContextMenuStrip(this.components);
         this.miStop = new System.Windows.Forms.ToolStripMenuItem();
         this.miGotoLink = new System.Windows.Forms.ToolStripMenuItem();
         this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
         this.miOpenBrowser = new System.Windows.Forms.ToolStripMenuItem();
         this.miReload = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale = new System.Windows.Forms.ToolStripMenuItem();
         this.miScaleLow = new System.Windows.Forms.ToolStripMenuItem();
         this.miScaleHigh = new System.Windows.Forms.ToolStripMenuItem();
         this.miLineZoom = new System.Windows.Forms.ToolStripSeparator();
         this.miScale40 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale60 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale80 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale100 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale120 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale140 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale160 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale180 = new System.Windows.Forms.ToolStripMenuItem();
         this.miScale200 = new System.Windows.Forms.ToolStripMenuItem();
         this.miLine1 = new System.Windows.Forms.ToolStripSeparator();
         this.miBack = new System.Windows.Forms.ToolStripMenuItem();
         this.miForward = new System.Windows.Forms.ToolStripMenuItem();
         this.miHome = new System.Windows.Forms.ToolStripMenuItem();
         this.miSourceCode = new System.Windows.Forms.ToolStripMenuItem();
         this.miLine2 = new System.Windows.Forms.ToolStripSeparator();
         this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
         this.miMoveToParent = new System.Windows.Forms.ToolStripMenuItem();
         this.miMoveToTop = new System.Windows.Forms.ToolStripMenuItem();
         this.miDeleteMoveToParent = new System.Windows.Forms.ToolStripMenuItem();
         this.miDeleteMoveToTop = new System.Windows.Forms.ToolStripMenuItem();
         this.PanelMain.SuspendLayout();
         this.menuBrowser.SuspendLayout();
         this.SuspendLayout();
         //
         // PanelMain
         //
         this.PanelMain.Controls.Add(this.aweBrowser);
         this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
         this.PanelMain.Location = new System.Drawing.Point(0, 0);
         this.PanelMain.Name = "PanelMain";
         this.PanelMain.Size = new System.Drawing.Size(416, 360);
         this.PanelMain.TabIndex = 1;
         this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
         //
         // aweBrowser
         //
         this.aweBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
         this.aweBrowser.Location = new System.Drawing.Point(0, 0);
         this.aweBrowser.Size = new System.Drawing.Size(416, 360);
         this.aweBrowser.TabIndex = 0;
         //
         // menuBrowser
         //
         this.menuBrowser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStop,
            this.miGotoLink,
            this.miOpen,
            this.miOpenBrowser,
            this.miReload,
            this.miLine1,
            this.miBack,
            this.miForward,
            this.miHome,
            this.miSourceCode,
            this.miScale,
            this.miLine2,
            this.miDelete,
            this.miMoveToParent,
            this.miMoveToTop,
            this.miDeleteMoveToParent,
            this.miDeleteMoveToTop});
         this.menuBrowser.Name = "menuDesigner";
         this.menuBrowser.Size = new System.Drawing.Size(389, 368);
         //
         // miStop
         //
         this.miStop.Name = "miStop";
         this.miStop.Size = new System.Drawing.Size(388, 22);
         this.miStop.Text = "#Остановить";
         this.miStop.Click += new System.EventHandler(this.miStop_Click);
         //
         // miGotoLink
         //
         this.miGotoLink.Name = "miGotoLink";
         this.miGotoLink.Size = new System.Drawing.Size(388, 22);
         this.miGotoLink.Text = "#Перейти по ссылке";
         this.miGotoLink.Click += new System.EventHandler(this.miGotoLink_Click);
         //
         // miOpen
         //
         this.miOpen.Name = "miOpen";
         this.miOpen.Size = new System.Drawing.Size(388, 22);
         this.miOpen.Text = "#Открыть";
         this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
         //
         // miOpenBrowser
         //
         this.miOpenBrowser.Name = "miOpenBrowser";
         this.miOpenBrowser.Size = new System.Drawing.Size(388, 22);
         this.miOpenBrowser.Text = "#Открыть в браузере";
         this.miOpenBrowser.Click += new System.EventHandler(this.miOpenBrowser_Click);
         //
         // miReload
         //
         this.miReload.Name = "miReload";
         this.miReload.Size = new System.Drawing.Size(388, 22);
         this.miReload.Text = "#Перезагрузить";
         this.miReload.Click += new System.EventHandler(this.miReload_Click);
         //
         // miScale
         //
         this.miScale.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miScaleLow,
            this.miScaleHigh,
            this.miLineZoom,
            this.miScale40,
            this.miScale60,
            this.miScale80,
            this.miScale100,
            this.miScale120,
            this.miScale140,
            this.miScale160,
            this.miScale180,
            this.miScale200});
         this.miScale.Name = "miScale";
         this.miScale.Size = new System.Drawing.Size(388, 22);
         this.miScale.Text = "#Масштаб";
         //
         // miScaleLow
         //
         this.miScaleLow.Name = "miScaleLow";
         this.miScaleLow.Size = new System.Drawing.Size(152, 22);
         this.miScaleLow.Text = "Уменьшить";
         this.miScaleLow.Click += new System.EventHandler(this.miScaleLow_Click);
         //
         // miScaleHigh
         //
         this.miScaleHigh.Name = "miScaleHigh";
         this.miScaleHigh.Size = new System.Drawing.Size(152, 22);
         this.miScaleHigh.Text = "Увеличить";
         this.miScaleHigh.Click += new System.EventHandler(this.miScaleHigh_Click);
         //
         // miLineZoom
         //
         this.miLineZoom.Name = "miLineZoom";
         this.miLineZoom.Size = new System.Drawing.Size(149, 6);
         //
         // miScale40
         //
         this.miScale40.Name = "miScale40";
         this.miScale40.Size = new System.Drawing.Size(152, 22);
         this.miScale40.Tag = "40";
         this.miScale40.Text = "40%";
         this.miScale40.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale60
         //
         this.miScale60.Name = "miScale60";
         this.miScale60.Size = new System.Drawing.Size(152, 22);
         this.miScale60.Tag = "60";
         this.miScale60.Text = "60%";
         this.miScale60.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale80
         //
         this.miScale80.Name = "miScale80";
         this.miScale80.Size = new System.Drawing.Size(152, 22);
         this.miScale80.Tag = "80";
         this.miScale80.Text = "80%";
         this.miScale80.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale100
         //
         this.miScale100.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
         this.miScale100.Name = "miScale100";
         this.miScale100.Size = new System.Drawing.Size(152, 22);
         this.miScale100.Tag = "100";
         this.miScale100.Text = "100%";
         this.miScale100.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale120
         //
         this.miScale120.Name = "miScale120";
         this.miScale120.Size = new System.Drawing.Size(152, 22);
         this.miScale120.Tag = "120";
         this.miScale120.Text = "120%";
         this.miScale120.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale140
         //
         this.miScale140.Name = "miScale140";
         this.miScale140.Size = new System.Drawing.Size(152, 22);
         this.miScale140.Tag = "140";
         this.miScale140.Text = "140%";
         this.miScale140.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale160
         //
         this.miScale160.Name = "miScale160";
         this.miScale160.Size = new System.Drawing.Size(152, 22);
         this.miScale160.Tag = "160";
         this.miScale160.Text = "160%";
         this.miScale160.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale180
         //
         this.miScale180.Name = "miScale180";
         this.miScale180.Size = new System.Drawing.Size(152, 22);
         this.miScale180.Tag = "180";
         this.miScale180.Text = "180%";
         this.miScale180.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miScale200
         //
         this.miScale200.Name = "miScale200";
         this.miScale200.Size = new System.Drawing.Size(152, 22);
         this.miScale200.Tag = "200";
         this.miScale200.Text = "200%";
         this.miScale200.Click += new System.EventHandler(this.miScaleX_Click);
         //
         // miLine1
         //
         this.miLine1.Name = "miLine1";
         this.miLine1.Size = new System.Drawing.Size(385, 6);
         //
         // miBack
         //
         this.miBack.Name = "miBack";
         this.miBack.Size = new System.Drawing.Size(388, 22);
         this.miBack.Text = "#Назад";
         this.miBack.Click += new System.EventHandler(this.miBack_Click);
         //
         // miForward
         //
         this.miForward.Name = "miForward";
         this.miForward.Size = new System.Drawing.Size(388, 22);
         this.miForward.Text = "#Вперед";
         this.miForward.Click += new System.EventHandler(this.miForward_Click);
         //
         // miHome
         //
         this.miHome.Name = "miHome";
         this.miHome.Size = new System.Drawing.Size(388, 22);
         this.miHome.Text = "#К начальной странице";
         this.miHome.Click += new System.EventHandler(this.miHome_Click);
         //
         // miSourceCode
         //
         this.miSourceCode.Name = "miSourceCode";
         this.miSourceCode.Size = new System.Drawing.Size(388, 22);
         this.miSourceCode.Text = "#Просмотр кода страницы";
         this.miSourceCode.Click += new System.EventHandler(this.miSourceCode_Click);
         //
         // miLine2
         //
         this.miLine2.Name = "miLine2";
         this.miLine2.Size = new System.Drawing.Size(385, 6);
         //
         // miDelete
         //
         this.miDelete.Name = "miDelete";
         this.miDelete.Size = new System.Drawing.Size(388, 22);
         this.miDelete.Text = "#Удалить привязку";
         this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
         //
         // miMoveToParent
         //
         this.miMoveToParent.Name = "miMoveToParent";
         this.miMoveToParent.Size = new System.Drawing.Size(388, 22);
         this.miMoveToParent.Text = "#Перейти к родительскому элементу";
         this.miMoveToParent.Click += new System.EventHandler(this.miMoveToParent_Click);
         //
         // miMoveToTop
         //
         this.miMoveToTop.Name = "miMoveToTop";
         this.miMoveToTop.Size = new System.Drawing.Size(388, 22);
         this.miMoveToTop.Text = "#Перейти к Web-форме";
         this.miMoveToTop.Click += new System.EventHandler(this.miMoveToTop_Click);
         //
         // miDeleteMoveToParent
         //
         this.miDeleteMoveToParent.Name = "miDeleteMoveToParent";
         this.miDeleteMoveToParent.Size = new System.Drawing.Size(388, 22);
         this.miDeleteMoveToParent.Text = "#Удалить привязку и перейти к родительскому элементу";
         this.miDeleteMoveToParent.Click += new System.EventHandler(this.miDeleteMoveToParent_Click);
         //
         // miDeleteMoveToTop
         //
         this.miDeleteMoveToTop.Name = "miDeleteMoveToTop";
         this.miDeleteMoveToTop.Size = new System.Drawing.Size(388, 22);
         this.miDeleteMoveToTop.Text = "#Удалить привязку и перейти к Web-форме";
         this.miDeleteMoveToTop.Click += new System.EventHandler(this.miDeleteMoveToTop_Click);
         //
         // WebFormCtrl
         //
         this.BackColor = System.Drawing.SystemColors.Window;
         this.Controls.Add(this.PanelMain);
         this.Name = "WebFormCtrl";
         this.Size = new System.Drawing.Size(416, 360);
         this.PanelMain.ResumeLayout(false);
         this.menuBrowser.ResumeLayout(false);
         this.ResumeLayout(false);

      }

      /// <summary>
      /// Replaces the placeholder menu texts with localized strings, falling back to the Russian
      /// defaults when a key is missing; designer-specific items use keys under the form designer
      /// prefix. The percentage items keep their fixed labels.
      /// </summary>
      private void SetLanguage()
      {
         String sMenuPreload = "cli.modules.admin.scripts.formdesigner.";

         miStop.Text = Lang.Get("cli.buttons.stopload", "Остановить загрузку");
         miOpen.Text = Lang.Get("cli.buttons.openlink", "Открыть ссылку");
         miOpenBrowser.Text = Lang.Get("cli.buttons.openbrowser", "Открыть в браузере");
         miReload.Text = Lang.Get("cli.buttons.reload", "Перезагрузить");
         miBack.Text = Lang.Get("cli.buttons.goback", "Назад");
         miForward.Text = Lang.Get("cli.buttons.goforward", "Вперед");
         miHome.Text = Lang.Get("cli.buttons.gohome", "К начальной странице");
         miSourceCode.Text = Lang.Get("cli.buttons.sourcecode", "Просмотр кода страницы");
         miGotoLink.Text = Lang.Get("cli.buttons.golink", "Перейти по ссылке");
         miDelete.Text = Lang.Get("cli.buttons.removelink", "Удалить привязку");

         miMoveToParent.Text = Lang.Get(sMenuPreload + "menumoveparent", "Перейти к родительскому элементу");
         miMoveToTop.Text = Lang.Get(sMenuPreload + "menumovewebform", "Перейти к Web-форме");
         miDeleteMoveToParent.Text = Lang.Get(sMenuPreload + "menudelmoveparent", "Удалить и перейти к родительскому элементу");
         miDeleteMoveToTop.Text = Lang.Get(sMenuPreload + "menudelmovewebform", "Удалить и перейти к Web-форме");

         miScale.Text = Lang.Get("cli.buttons.zoom", "Масштаб");
         miScaleLow.Text = Lang.Get("cli.buttons.zoomdown", "Уменьшить");
         miScaleHigh.Text = Lang.Get("cli.buttons.zoomup", "Увеличить");
      }
      /// <summary>
      /// Попытка инициализации браузера
      /// </summary>
      private void InitializeCustom()
      {
         try
         {
            // Every browser event this control reacts to is subscribed here; a handler missing
            // from this list never runs.
            aweBrowser.TitleChanged += new TitleChangedEventHandler(aweBrowser_TitleChanged);
            aweBrowser.ShowContextMenu += new ShowContextMenuEventHandler(aweBrowser_ShowContextMenu);

            aweBrowser.DocumentReady += new UrlEventHandler(aweBrowser_DocumentReady);
            aweBrowser.LoadingFrame += new LoadingFrameEventHandler(aweBrowser_LoadingFrame);
            aweBrowser.FocusChanged += new FocusChangedEventHandler(aweBrowser_FocusChanged);

            aweBrowser.ShowJavascriptDialog += new JavascriptDialogEventHandler(aweBrowser_ShowJavascriptDialog);

            aweBrowser.ShowCreatedWebView += new ShowCreatedWebViewEventHandler(aweBrowser_ShowCreatedWebView);
            aweBrowser.LoginRequest += new LoginRequestEventHandler(aweBrowser_LoginRequest);
            aweBrowser.TargetURLChanged += new UrlEventHandler(aweBrowser_TargetURLChanged);

            aweBrowser.WindowClose += new WindowCloseEventHandler(aweBrowser_WindowClose);
            aweBrowser.AddressChanged += new UrlEventHandler(aweBrowser_AddressChanged);

            aweBrowser.PrintRequest += new PrintRequestEventHandler(aweBrowser_PrintRequest);


            aweBrowser.LoadingFrameComplete += new FrameEventHandler(aweBrowser_LoadingFrameComplete);
            aweBrowser.LoadingFrameFailed += new LoadingFrameFailedEventHandler(aweBrowser_LoadingFrameFailed);


            // The browser's own context menu is suppressed in aweBrowser_ShowContextMenu, and this
            // strip is shown in its place.
            aweBrowser.ContextMenuStrip = menuBrowser;
            aweBrowser.KeyDown += new KeyEventHandler(aweBrowser_KeyDown);
            aweBrowser.PreviewKeyDown += new PreviewKeyDownEventHandler(aweBrowser_PreviewKeyDown);

            // Restores the last saved zoom, defaulting to 100 percent, which also sets the
            // matching check mark.
            int zoom = galriTra.ClientStatic.Registry_GetInt("webformzoom", 100);
            SetZoom(zoom);


         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, InitializeCustom", ex);
         }
      }



      #endregion

      #region IMyBrowser Members

      /// <summary>
      /// The control itself implements IMyBrowser, so callers receive this instance.
      /// </summary>
      public IMyBrowser aweBrowserControl
      {
         get { return this; }
      }

      public bool IsOffline
      {
         get { return m_IsOffline; }
         set { m_IsOffline = true; }
      }
      bool m_IsOffline;

      public bool IsSilent
      {
         get { return m_IsSilent; }
         set { m_IsSilent = true; }
      }
      bool m_IsSilent;

      /// <summary>
      /// Reports the browser's own flag, not the m_IsDocumentReady field that the load handlers
      /// maintain.
      /// </summary>
      public bool IsDocumentReady
      {
         get { return aweBrowser.IsDocumentReady; }
      }

      public bool IsNavigating
      {
         get { return (aweBrowser.IsNavigating || aweBrowser.IsLoading); }
      }

      /// <summary>
      /// Adds an http prefix when the address has no scheme, then marks the load as a first load so
      /// DocumentReady takes the result as the home page.
      /// </summary>
      public void Navigate(string url)
      {
         try
         {
            string navurl = url;

            int sp = navurl.IndexOf(":");
            int qp = navurl.IndexOf("?");
            if (qp < 0)
            {
               qp = navurl.Length;
            }

            if ((sp < 0) || (sp > qp))
            {
               navurl = "http://" + navurl;
            }

            m_IsDocumentReady = false;
            m_BasicUrl = navurl;
            m_FirstLoad = true;
            internal_Navigate(navurl);
         }
         catch (Exception ex)
         {
            string msg = Lang.Get("invalidurl", "Некорректный адрес страницы: {0}");
            msg = string.Format(msg, url);
            ClientStatic.Notify.ShowError(msg);
            ClientStatic.Log(string.Format("Invalid url: {0}. {1}", url, ex.Message));
         }
      }

      /// <summary>
      /// Disarming page-exit handling first keeps a move to the blank page from clearing the
      /// designer or collecting runner values through OnPageExit.
      /// </summary>
      public void NavigateBlank()
      {
         m_CanHandlePageExit = false;
         Navigate("about:blank");
      }

      public void StopNavigate()
      {
         aweBrowser.Stop();
      }

      /// <summary>
      /// Loads markup directly, so there is no home address; an empty m_BasicUrl is later replaced
      /// by whatever DocumentReady reports.
      /// </summary>
      public void LoadHTML(string html)
      {
         m_IsDocumentReady = false;
         m_BasicUrl = "";
         m_FirstLoad = true;
         aweBrowser.LoadHTML(html);
      }

      /// <summary>
      /// Uses the system clipboard as the transfer channel, so any text the user had copied is
      /// cleared and replaced by the page HTML.
      /// </summary>
      public string GetHTML()
      {
         Clipboard.Clear();
         aweBrowser.SelectAll();
         aweBrowser.CopyHTML();
         return Clipboard.GetText();
      }

      public void ReloadPage(bool ignoreCache)
      {
         aweBrowser.Reload(ignoreCache);
      }

      public void FocusControl()
      {
         this.Focus();
         aweBrowser.Focus();
      }

      public string CurrentUrl
      {
         get { return aweBrowser.Source.ToString(); }
      }

      #region По идентификатору

      /// <summary>
      /// Renames the element in the page through JavaScript, then moves a cached wrapper, if any,
      /// to the new key and updates its Id; an id that was never cached only changes in the page.
      /// </summary>
      public void ChangeElementId(string previousid, string newid)
      {
         string js = JSQuery.ElementById_SetId(previousid, newid);
         ExecuteJavascript(js);

         IMyHtmlElement element = m_ElementByIdHash[previousid] as IMyHtmlElement;
         if (element != null)
         {
            element.Id = newid;
            m_ElementByIdHash.Remove(previousid);
            m_ElementByIdHash[newid] = element;
         }
      }


      /// <summary>
      /// Returns the cached wrapper when there is one; otherwise asks the page for the tag name of
      /// the element with this id and builds a typed wrapper for it. A null, undefined or empty tag
      /// name means no such element and yields null, which is not cached. Tags other than the six
      /// listed get the generic MyHtmlElement.
      /// </summary>
      public IMyHtmlElement GetElementById(string id)
      {
         IMyHtmlElement CachedById = m_ElementByIdHash[id] as IMyHtmlElement;
         if (CachedById != null) return CachedById;


         string js = JSQuery.ElementById_GetTagname(id);
         string sTagname = this.ExecuteJavascript(js).ToLower();

         if (JSQuery.CheckValueIsNullUndefinedOrEmpty(sTagname)) return null;
         IMyHtmlElement myElement = null;

         switch (sTagname.ToLower())
         {
            case "a" :
               {
                  myElement = new MyHtmlAnchor();
                  break;
               }
            case "input" :
               {
                  myElement = new MyHtmlInput();
                  break;
               }
            case "textarea" :
               {
                  myElement = new MyHtmlTextArea();
                  break;
               }
            case "select" :
               {
                  myElement = new MyHtmlSelect();
                  break;
               }
            case "img" :
               {
                  myElement = new MyHtmlImage();
                  break;
               }
            case "table" :
               {
                  myElement = new MyHtmlTable();
                  break;
               }
            default :
               {
                  myElement = new MyHtmlElement();
                  break;
               }
         }

         //ВАЖНО! Иначе будут бесконечные циклы
         myElement.BrowserControl = this;

         // HasCustomId is cleared before Id is assigned and only then set from whether the id
         // starts with the local prefix, so the Id assignment always happens with the flag off.
         myElement.HasCustomId = false;
         myElement.Id = id;
         myElement.HasCustomId = id.StartsWith(JSQuery.LocalIdPrefix);

         myElement.TagName = sTagname;
         myElement.Style = new MyHtmlStyle(myElement);

         // Caching here means repeated lookups on the same page skip the JavaScript round trip
         // until DocumentReady clears the cache.
         m_ElementByIdHash[id] = myElement;

         return myElement;
      }

      /// <summary>
      /// Resolves the class name to an element id in the page, then goes through GetElementById so
      /// the wrapper is cached; an empty or undefined result gives null.
      /// </summary>
      public IMyHtmlElement GetElementByUniqueClassName(string className)
      {
         string js = JSQuery.Document_GetElementIdByClassName(className);
         string sID = this.ExecuteJavascript(js);

         if (JSQuery.CheckValueIsNullUndefinedOrEmpty(sID))
         {
            return null;
         }

         return GetElementById(sID);
      }

      /// <summary>
      /// Same path as the class lookup, but keyed by an attribute name.
      /// </summary>
      public IMyHtmlElement GetElementByUniqueAttrName(string attrname)
      {
         string js = JSQuery.Document_GetElementIdByAttrName(attrname);
         string sID = this.ExecuteJavascript(js);

         if (JSQuery.CheckValueIsNullUndefinedOrEmpty(sID))
         {
            return null;
         }

         return GetElementById(sID);
      }

      public void SumbitForms()
      {
         string js = JSQuery.Document_SubmitForms();
         this.ExecuteJavascript(js);
      }

      #endregion

      /// <summary>
      /// Returns the script result converted to a string; callers such as GetElementById call
      /// string methods on it directly.
      /// </summary>
      public string ExecuteJavascript(string script)
      {
         return this.aweBrowser.ExecuteJavascriptWithResult(script).ToString();
      }

      #endregion

      #region События
      /// <summary>
      /// Raised from both DocumentReady and LoadingFrameComplete, so subscribers can be called more
      /// than once for a single page load.
      /// </summary>
      public event EventHandler DocumentReady;
      public event System.ComponentModel.CancelEventHandler WindowClosing;
      public event MethodInvokerString LanvariaCommand;
      #endregion

      #region Обработчики событий

      /// <summary>
      /// Printing is cancelled in the designer; in run mode the request goes ahead.
      /// </summary>
      private void aweBrowser_PrintRequest(object sender, PrintRequestEventArgs e)
      {
         if (this.IsDesigner)
         {
            e.Cancel = true;
         }
      }

      /// <summary>
      /// Marks the event handled so the browser shows no menu of its own, then sets each item's
      /// visibility for the current mode and state before showing menuBrowser at the mouse
      /// position.
      /// </summary>
      private void aweBrowser_ShowContextMenu(object sender, ContextMenuEventArgs e)
      {
         try
         {
            e.Handled = true;
            bool IsNavigating = aweBrowser.IsNavigating || aweBrowser.IsLoading;
            bool HasTargetURL = aweBrowser.HasTargetURL;
            m_ContextTargetUrl = aweBrowser.TargetURL.ToString();

            miStop.Visible = IsNavigating;
            miOpen.Visible = HasTargetURL && IsRunner;
            miOpenBrowser.Visible = HasTargetURL;
            miReload.Visible = true;
            // Back is enabled only when history exists and the current page is not already the
            // home page.
            miBack.Enabled = aweBrowser.CanGoBack() && !m_BasicUrl.Equals(m_LoadedUrl);
            miForward.Enabled = aweBrowser.CanGoForward();
            miHome.Enabled = !m_BasicUrl.Equals(m_LoadedUrl);
            miSourceCode.Visible = false;
            miScale.Visible = true;


            miGotoLink.Visible = HasTargetURL && this.IsDesigner;


            // Delete and the separator above it appear only in the designer with a selected
            // element; the move and delete-and-move items are always hidden here.
            bool bIsSelected = this.IsDesigner && (this.WebDesigner.SelectedElement != null);

            miDelete.Visible = bIsSelected;
            miDeleteMoveToParent.Visible = false;
            miDeleteMoveToTop.Visible = false;
            miMoveToParent.Visible = false;
            miMoveToTop.Visible = false;
            miLine2.Visible = bIsSelected;

            bool Canshow = true;
            if (Canshow)
            {
               menuBrowser.Show(new System.Drawing.Point(Control.MousePosition.X, Control.MousePosition.Y));
            }

         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// Takes over authentication manually: the user sees a login dialog with host:port and realm;
      /// OK passes the entered credentials, any other result cancels the request.
      /// </summary>
      private void aweBrowser_LoginRequest(object sender, LoginRequestEventArgs e)
      {
         e.Handled = EventHandling.Manual;

         string userName = "";
         string password = "";

         DialogResult dr = lanvariaMB.ShowLogin(String.Format("{0}:{1}", e.Info.Host, e.Info.Port), e.Info.Realm, ref userName, ref password);
         if (dr == DialogResult.OK)
         {
            e.Username = userName;
            e.Password = password;
            return;
         }
         e.Cancel = true;
      }

      /// <summary>
      /// Lets WindowClosing subscribers veto a page's close request through a CancelEventArgs; a
      /// veto only stops the current load.
      /// </summary>
      private void aweBrowser_WindowClose(object sender, WindowCloseEventArgs e)
      {
         try
         {
            if (WindowClosing != null)
            {
               System.ComponentModel.CancelEventArgs cancelArgs = new System.ComponentModel.CancelEventArgs();
               WindowClosing(this, cancelArgs);
               if (cancelArgs.Cancel)
               {
                  aweBrowser.Stop();
               }
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      private void aweBrowser_TargetURLChanged(object sender, UrlEventArgs e)
      {
      }

      /// <summary>
      /// A failed main frame still goes through PrepareArea, whose finally block hides the loading
      /// form, and then re-arms page-exit handling; failed subframes are only logged.
      /// </summary>
      private void aweBrowser_LoadingFrameFailed(object sender, LoadingFrameFailedEventArgs e)
      {
         ClientStatic.Log(string.Format("{0} ('{1}')", "LoadingFrameFailed", e.Url));
         try
         {
            if (e.IsMainFrame)
            {
               PrepareArea(e.Url.ToString());
               m_CanHandlePageExit = true;
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      public void Find()
      {
      }

      /// <summary>
      /// Runs PrepareArea again only when the completed frame has the address of the last ready
      /// document; a completed blank page only hides the loading form.
      /// </summary>
      private void aweBrowser_LoadingFrameComplete(object sender, FrameEventArgs e)
      {
         try
         {
            if (DocumentReady != null)
            {
               DocumentReady(this, new EventArgs());
            }

            if (e.Url.ToString().Equals(m_LoadedUrl))
            {
               PrepareArea(e.Url.ToString());
               m_CanHandlePageExit = true;
            }
            else if(m_LoadingUrl == "about:blank")
            {
               HideLoadbar();
            }

         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// Fired as a new load starts. In the designer with its source loaded, holding Ctrl stops the
      /// load. For inline-source forms the handler returns early, so link tracking and page-exit
      /// handling are skipped; link forms fall through to them.
      /// </summary>
      private void aweBrowser_LoadingFrame(object sender, LoadingFrameEventArgs e)
      {
         try
         {
            string url = e.Url.ToString();

            if (this.IsDesigner && (this.WebFormSource != null) && m_Executer.IsSourceLoaded)
            {
               bool IsNavigating = (ModifierKeys & Keys.Control) == Keys.Control;

               switch (this.WebFormSource.SourceType)
               {
                  case EWebFormSrcType.SrcTypeSource:
                     {
                        if (IsNavigating)
                        {
                           aweBrowser.Stop();
                        }
                        return;
                     }
               }

               if (IsNavigating)
               {
                  aweBrowser.Stop();
               }
            }

            // The first address seen is kept as the first link; a blank page resets both the first
            // link and the first location.
            if (m_FirstLink == "")
            {
               m_FirstLink = url;
            }

            if (url == "about:blank")
            {
               m_FirstLink = "";
               m_FirstLocation = "";
            }

            OnPageExit();
         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, Browser_LoadingFrame", ex);
         }
      }

      /// <summary>
      /// New windows are never opened: the request is cancelled and its address loaded in this
      /// control instead, except in the designer with Ctrl held, where the request is simply
      /// dropped.
      /// </summary>
      private void aweBrowser_ShowCreatedWebView(object sender, ShowCreatedWebViewEventArgs e)
      {
         try
         {
            e.Cancel = true;
            bool IsNavigating = true;

            bool bIsControl = (ModifierKeys & Keys.Control) == Keys.Control;

            if (IsDesigner)
            {
               if (bIsControl)
               {
                  IsNavigating = false;
               }
            }
            if (IsNavigating)
            {
               internal_Navigate(e.TargetURL.ToString());
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// Records the loaded address and settles the home page, drops cached element wrappers,
      /// inserts the designer click script, raises DocumentReady and prepares the area. A blank
      /// page only hides the loading form.
      /// </summary>
      private void aweBrowser_DocumentReady(object sender, UrlEventArgs e)
      {
         try
         {
            m_IsDocumentReady = true;

            m_LoadedUrl = e.Url.ToString();

            // Slashes are removed before comparing, so a home page without a trailing slash and
            // the same page reported with one count as equal, and the home page is updated to the
            // reported form, keeping the Home and Back checks in step.
            if (m_FirstLoad || m_LoadedUrl.Replace("/", "").Equals(m_BasicUrl.Replace("/", "")))
            {
               m_BasicUrl = m_LoadedUrl;
            }
            m_LoadingUrl = "";
            m_FirstLoad = false;

            m_ElementByIdHash.Clear();

            if (IsDesigner)
            {
               Designer_HandleClick();
            }

            if (DocumentReady != null)
            {
               DocumentReady(this, new EventArgs());
            }

            if( m_LoadedUrl != "about:blank")
               PrepareArea(e.Url.ToString());
            else
               HideLoadbar();
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// An address change also counts as leaving the page; OnPageExit ignores it unless it has
      /// been armed since the last preparation.
      /// </summary>
      private void aweBrowser_AddressChanged(object sender, UrlEventArgs e)
      {
         try
         {
            OnPageExit();
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// The page signals actions by changing its title. In the designer, a title with the click
      /// prefix carries an element id to select.
      /// </summary>
      private void aweBrowser_TitleChanged(object sender, TitleChangedEventArgs e)
      {
         try
         {
            if (this.IsDesigner)
            {
               string tokenclick = "oktellclick_";
               if (e.Title.StartsWith(tokenclick))
               {
                  string id = e.Title.Remove(0, tokenclick.Length);

                  string js = JSQuery.ActiveElement_GetId();
                  string activeid = this.ExecuteJavascript(js);

                  // When the clicked element is already the active element, selection is left to
                  // the focus handler, which selects the active element itself.
                  if (!id.Equals(activeid))
                  {
                     UnselectPreviousElement();
                     SelectElementById(id);
                  }
                  return;
               }
            }
            else
            {
               // Outside the designer, a title with this prefix carries a command string that is
               // passed unchanged to LanvariaCommand. Other titles are ignored in both modes.
               string tokencommand = "oktellcommand_";
               if (e.Title.StartsWith(tokencommand))
               {
                  string commandstr = e.Title.Remove(0, tokencommand.Length);
                  if (LanvariaCommand != null)
                  {
                     LanvariaCommand(commandstr);
                  }
               }
               return;
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      /// <summary>
      /// Element that last had focus in the designer; its data is pushed to the designer before
      /// focus moves on.
      /// </summary>
      IMyHtmlElement m_LastFocusedElement;

      /// <summary>
      /// Saves the data of the previously focused element, then selects the newly active element.
      /// Nothing is reselected when the active element has no id match in the page or has the same
      /// UniqueId as the last one, which stops repeated focus events from resetting the selection.
      /// </summary>
      private void aweBrowser_FocusChanged(object sender, FocusChangedEventArgs e)
      {
         try
         {
            if (this.IsDesigner)
            {
               if (m_LastFocusedElement != null)
               {
                  this.WebDesigner.UpdateDataElement(m_LastFocusedElement);
               }

               string js = JSQuery.ActiveElement_GetId();
               string id = this.ExecuteJavascript(js);
               IMyHtmlElement newFocusedElement = GetElementById(id);

               if (newFocusedElement == null)
               {
                  return;
               }

               if (m_LastFocusedElement == null || newFocusedElement.UniqueId != m_LastFocusedElement.UniqueId)
               {
                  m_LastFocusedElement = newFocusedElement;
               }
               else return;

               UnselectPreviousElement();
               SelectElementById(id);
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log(ex);
         }
      }

      private void aweBrowser_ShowJavascriptDialog(object sender, JavascriptDialogEventArgs e)
      {
      }

      /// <summary>
      /// Both the preview and the regular key events feed OnKeyDown.
      /// </summary>
      private void aweBrowser_KeyDown(object sender, KeyEventArgs e)
      {
         this.OnKeyDown(e.KeyCode);
      }

      private void aweBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
      {
         this.OnKeyDown(e.KeyCode);
      }
      #endregion

      #region Вспомогательные методы

      private bool IsDesigner { get { return m_Executer is WebDesigner; } }

      private bool IsRunner { get { return m_Executer is Runner; } }


      /// <summary>
      /// Stops any load in progress and clears designer state before setting the new source. An
      /// address that cannot form a Uri throws in the Uri constructor, and the catch shows the
      /// localized invalid-address message.
      /// </summary>
      private void internal_Navigate(string url)
      {
         try
         {
            if (this.IsNavigating)
            {
               aweBrowser.Stop();
            }

            if (this.IsDesigner)
            {
               this.WebDesigner.ClearOnPageExit();
            }

            m_LoadingUrl = url;
            aweBrowser.Source = new Uri(url);
         }
         catch (Exception ex)
         {
            string msg = Lang.Get("invalidurl", "Некорректный адрес страницы: {0}");
            msg = string.Format(msg, url);
            ClientStatic.Notify.ShowError(msg);
            ClientStatic.Log(string.Format("Invalid url: {0}. {1}", url, ex.Message));
         }
      }


      /// <summary>
      /// Вставляет необходимый java script код, обрабатывающий клики
      /// </summary>
      private void Designer_HandleClick()
      {
         string js = JSQuery.Document_HandleClick();
         aweBrowser.ExecuteJavascript(js);
      }

      private void UnselectPreviousElement()
      {
         this.WebDesigner.ClearSelection();
      }


      /// <summary>
      /// Missing elements and the body element are never selected.
      /// </summary>
      private void SelectElementById(string id)
      {
         IMyHtmlElement selectedElement = GetElementById(id);

         if (selectedElement == null) return;

         if (selectedElement.TagName == "body") return;

         this.WebDesigner.SetSelection(selectedElement);
      }

      /// <summary>
      /// Действия, выполняемые при уходе со страницы
      /// </summary>
      private void OnPageExit()
      {
         if (!m_CanHandlePageExit) return;
         m_CanHandlePageExit = false;


         if (this.IsDesigner)
         {
            this.WebDesigner.ClearOnPageExit();
         }


         if (this.IsRunner)
         {
            if (this.Runner.IsSourceLoaded && this.Runner.Mode == ERunnerMode.rmRunTime)
            {
               this.Runner.GetUserValues();
            }
         }
      }

      /// <summary>
      /// Armed after PrepareArea in the frame-complete and frame-failed handlers; disarmed by
      /// OnPageExit and NavigateBlank.
      /// </summary>
      bool m_CanHandlePageExit;


      /// <summary>
      /// Выставляет масштаб браузера и обновляет состояние меню
      /// </summary>
      /// <param name="zoom"></param>
      private void SetZoom(int zoom)
      {
         aweBrowser.Zoom = zoom;
         ClientStatic.Registry_Set("webformzoom", zoom);

         miScale40.Checked = miScale60.Checked = miScale80.Checked = miScale100.Checked = miScale120.Checked = miScale140.Checked = miScale160.Checked = miScale180.Checked = miScale200.Checked = false;

         if (zoom < 50) { miScale40.Checked = true; return; }
         if (zoom <= 70) { miScale60.Checked = true; return; }
         if (zoom <= 90) { miScale80.Checked = true; return; }
         if (zoom <= 110) { miScale100.Checked = true; return; }
         if (zoom <= 130) { miScale120.Checked = true; return; }
         if (zoom <= 150) { miScale140.Checked = true; return; }
         if (zoom <= 170) { miScale160.Checked = true; return; }
         if (zoom <= 190) { miScale180.Checked = true; return; }

         miScale200.Checked = true;
      }
      #endregion

      #region Обработчики событий
      private void miGotoLink_Click(object sender, EventArgs e)
      {
         internal_Navigate(m_ContextTargetUrl);
      }

      private void miDelete_Click(object sender, EventArgs e)
      {
         if (this.IsDesigner)
         {
            this.WebDesigner.DeleteSelectedObjects();
         }
      }

      private void miMoveToParent_Click(object sender, EventArgs e)
      {
         if (this.IsDesigner)
         {
            this.WebDesigner.MoveToParent();
         }
      }

      private void miMoveToTop_Click(object sender, EventArgs e)
      {
         if (this.IsDesigner)
         {
            this.WebDesigner.MoveToTop();
         }
      }

      private void miDeleteMoveToParent_Click(object sender, EventArgs e)
      {
         if (this.IsDesigner)
         {
            this.WebDesigner.DeleteMoveToParent();
         }
      }

      private void miDeleteMoveToTop_Click(object sender, EventArgs e)
      {
         if (IsDesigner)
         {
            this.WebDesigner.DeleteMoveToTop();
         }
      }


      /// <summary>
      /// Stop is sent only when something is actually loading or navigating.
      /// </summary>
      private void miStop_Click(object sender, EventArgs e)
      {
         if (aweBrowser.IsLoading || aweBrowser.IsNavigating)
         {
            aweBrowser.Stop();
         }
      }

      private void miOpen_Click(object sender, EventArgs e)
      {
         internal_Navigate(m_ContextTargetUrl);
      }

      private void miOpenBrowser_Click(object sender, EventArgs e)
      {
         ClientStatic.BrowseWeb(m_ContextTargetUrl);
      }

      private void miReload_Click(object sender, EventArgs e)
      {
         ReloadPage(false);
      }

      /// <summary>
      /// The item's Tag holds the percentage as text, such as "60"; a missing or unreadable Tag
      /// falls back to 100.
      /// </summary>
      private void miScaleX_Click(object sender, EventArgs e)
      {
         ToolStripMenuItem scaleItem = sender as ToolStripMenuItem;
         if (scaleItem == null) return;

         int zoom = Utils.IsNullInt(scaleItem.Tag, 100);
         SetZoom(zoom);
      }

      /// <summary>
      /// Steps from the saved zoom rather than the browser's value, 20 points at a time, so 100
      /// becomes 80; at 40 or below nothing changes.
      /// </summary>
      private void miScaleLow_Click(object sender, EventArgs e)
      {
         int zoom = galriTra.ClientStatic.Registry_GetInt("webformzoom", 100);
         if (zoom <= 40) return;
         zoom -= 20;
         SetZoom(zoom);
      }

      /// <summary>
      /// Mirrors zoom-out: 100 becomes 120, and at 200 or above nothing changes.
      /// </summary>
      private void miScaleHigh_Click(object sender, EventArgs e)
      {
         int zoom = galriTra.ClientStatic.Registry_GetInt("webformzoom", 100);
         if (zoom >= 200) return;
         zoom += 20;
         SetZoom(zoom);
      }

      private void miBack_Click(object sender, EventArgs e)
      {
         if (aweBrowser.CanGoBack())
         {
            aweBrowser.GoBack();
         }
      }

      private void miForward_Click(object sender, EventArgs e)
      {
         if (aweBrowser.CanGoForward())
         {
            aweBrowser.GoForward();
         }
      }

      /// <summary>
      /// Home reloads the starting page only when another page is showing.
      /// </summary>
      private void miHome_Click(object sender, EventArgs e)
      {
         if (!m_BasicUrl.Equals(m_LoadedUrl))
         {
            internal_Navigate(m_BasicUrl);
         }
      }


      /// <summary>
      /// Writes the page HTML to a uniquely named file under a WebSources folder in the application
      /// temp directory, using eight characters of a new GUID as the name. The file is opened in
      /// the system browser and registered for automatic deletion. Any failure is silently ignored.
      /// </summary>
      private void miSourceCode_Click(object sender, EventArgs e)
      {
         string sourcehtml = GetHTML();
         string tmpdir = System.IO.Path.Combine(LanvariaApp.TempDirectory, "WebSources");
         tmpdir = System.IO.Path.Combine(tmpdir, Guid.NewGuid().ToString().Substring(0, 8));
         try
         {
            lanvaria.Objects.FileOperator.WriteTextFileUTF8(tmpdir, sourcehtml);
            ClientStatic.BrowseWeb("file:///" + tmpdir.Replace(@"\", "/"));
            lanvaria.Objects.FileOperator.RegisterFileForAutoDeletion(tmpdir, 30000); 
         }
         catch
         {
         }
      }

      #endregion

      #region Работа с идентификаторами

      /// <summary>
      /// Prepares the loaded page for the current executer, then marks its source as loaded; the
      /// loading form is hidden in the finally block on every path, errors included.
      /// </summary>
      private void PrepareArea(string url)
      {
         try
         {

            try
            {
               // The designer prepares differently for inline-source and link forms, and only when
               // both a source and a data object are present.
               if (IsDesigner && (this.WebFormSource != null) && (this.SelectedObject != null))
               {
                  switch (this.WebFormSource.SourceType)
                  {
                     case EWebFormSrcType.SrcTypeSource:
                        {
                           this.WebDesigner.PrepareDesignArea();
                           break;
                        }
                     case EWebFormSrcType.SrcTypeLink:
                        {
                           this.WebDesigner.PrepareDesignAreaLink();
                           break;
                        }
                  }
               }

               if (IsRunner)
               {
                  switch (this.Runner.Mode)
                  {
                     case ERunnerMode.rmDesignTime:
                        {
                           // In design-time run mode the page is prepared from the cached DOM text
                           // once; after that IsSourceLoaded is true and this step is skipped.
                           if (this.Executer.IsSourceLoaded == false)
                           {
                              this.Runner.PrepareBrowserByDom(ref sDom);
                           }
                           break;
                        }
                     case ERunnerMode.rmRunTime:
                        {
                           string urlcut = url;
                           urlcut = urlcut.Replace("file:///", "").Replace("file://", "").Replace("mhtml:", "");
                           int hashOffset = urlcut.IndexOf("#");
                           if (hashOffset >= 0)
                           {
                              urlcut = urlcut.Substring(0, hashOffset);
                           }

                           // A load counts as first when no location was recorded yet or the
                           // previous one was blank; default values are inserted then, and on
                           // every later page too when SetDefaultsOnLink is set.
                           bool IsFirstLoad = false;
                           if (m_PreviousLocation == "about:blank" || m_PreviousLocation == "")
                           {
                              IsFirstLoad = true;
                           }

                           if (this.SetDefaultsOnLink || IsFirstLoad)
                           {
                              this.Runner.InsertValues();
                           }

                           if (IsFirstLoad && url != "about:blank")
                           {
                              m_FirstLocation = url;
                           }

                           m_PreviousLocation = urlcut;
                           break;
                        }
                  }
               }




               Executer.IsSourceLoaded = true;
            }
            catch (Exception ex)
            {
               ClientStatic.Log("_WebDesigner", ex);
            }
            catch
            {
               ClientStatic.Log("_WebDesigner: Web Browser Control Com Exception");
            }
         }
         finally
         {
            HideLoadbar();
         }
      }

      private void HideLoadbar()
      {
         if (LF != null)
            LF.Hide();
      }
      #endregion

      private void PanelMain_SizeChanged(object sender, EventArgs e)
      {
      }

      private void UpdateBrowserBySourceChange()
      {
         ReloadPage(false);
      }

      #region IForm Members


      public void UpdateLayout()
      {

      }

      /// <summary>
      /// Unlike SelectedObject, the setter stores the given instance without cloning; a non-null
      /// value of another type throws InvalidCastException at the cast.
      /// </summary>
      public lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject Data
      {
         get
         {
            return m_Data;
         }
         set
         {
            m_Data = (lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm)value;
         }
      }

      /// <summary>
      /// Resets the modified flag and covers the control with the loading form, which stays until
      /// page preparation hides it. The designer loads its source, selects the data object or sets
      /// start conditions, links the data to itself and shows the inspector; the runner only loads
      /// its source.
      /// </summary>
      public void ClientShow()
      {
         try
         {
            this.IsModified = false;
            if (m_Executer != null)
            {
               Rectangle bound = this.RectangleToScreen(this.ClientRectangle);
               LF.Bounds = new System.Drawing.Rectangle(bound.Left, bound.Top, bound.Width, bound.Height);
               LF.Owner = this.ParentForm;
               LF.Show();
               LF.Refresh();

               if (IsDesigner)
               {
                  this.WebDesigner.PrepareBrowserBySource();

                  if (this.SelectedObject != null)
                  {
                     this.WebDesigner.SetSelection();
                  }
                  else
                  {
                     this.WebDesigner.InitStartCondition();
                  }

                  // It links the data object, when there is one, to the designer before the
                  // inspector is shown.
                  if (m_Data != null)
                  {
                     m_Data.ClientExecuter = this.WebDesigner;
                  }
                  this.WebDesigner.ShowInspector();
               }
               else if (IsRunner)
               {
                  this.Runner.PrepareBrowserBySource();
               }
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, ClientShow", ex);
         }
      }

      /// <summary>
      /// The designer hides its inspector, drops temp data and selection and hides the loading
      /// form; both modes then let the executer prepare the browser for hiding.
      /// </summary>
      public void ClientHide()
      {
         try
         {
            if (m_Executer != null)
            {
               if (IsDesigner)
               {
                  if (this.WebDesigner.Inspector != null)
                  {
                     this.WebDesigner.Inspector.Hide();
                  }

                  this.WebDesigner.RemoveTemp();
                  this.WebDesigner.ClearSelection();
                  if (LF != null)
                     LF.Hide();
               }

               m_Executer.PrepareBrowserToHide();
            }
         }
         catch (Exception ex)
         {
            ClientStatic.Log("_WebDesigner, Form, ClientHide", ex);
         }
      }
      #endregion


      /// <summary>
      /// The key is always marked handled, even when no designer is present and OnKeyDown ignores
      /// it.
      /// </summary>
      public void KeyDownFromMainForm(KeyEventArgs e)
      {
         OnKeyDown(e.KeyCode);
         e.Handled = true;
      }

      /// <summary>
      /// Keys act only in the designer. Ctrl goes to selection handling, Delete removes the
      /// selected objects, the listed copy, paste, cut, close and F10 shortcuts are swallowed, and
      /// F11 opens the inspector.
      /// </summary>
      private void OnKeyDown(Keys keycode)
      {
         if (this.WebDesigner == null) return;


         switch (keycode)
         {
            case Keys.ControlKey:
            case Keys.ControlKey | Keys.Shift:
               {
                  this.WebDesigner.SetSelection(keycode);
                  break;
               }
            case Keys.Delete:
               {
                  if (IsDesigner)
                  {
                     this.WebDesigner.DeleteSelectedObjects();
                  }
                  break;
               }
            case Keys.C | Keys.Control:
            case Keys.V | Keys.Control:
            case Keys.F10:
            case Keys.X | Keys.Control:
            case Keys.W | Keys.Control:
               {
                  //Перехватываем горячие ключи
                  break;
               }
            case Keys.F11:
               {
                  this.WebDesigner.ShowInspector();
                  return;
               }
         }
      }

      private void OnMouseWheel(object sender, MouseEventArgs e)
      {
         bool IsNavigating = (ModifierKeys & Keys.Control) == Keys.Control;
         if (!IsNavigating) return;

         int delta = e.Delta;

         int zoom = galriTra.ClientStatic.Registry_GetInt("webformzoom", 100);

         if (zoom > 40 && delta < 0)
         {
            SetZoom(zoom - 20);
            return;
         }
         if (zoom < 200 && delta > 0)
         {
            SetZoom(zoom + 20);
            return;
         }
      }

   }
}

#pragma warning restore 1591
