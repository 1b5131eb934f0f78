/*
 * Hosts a Chromium browser (CefSharp) in a WinForms control, under a tab header that shows a
 * localized caption. The first control constructed in the process initializes Cef, using locale,
 * cache, log file, log level and command-line switches read from the app settings. Each control
 * then creates its own browser, attaches handlers and events, and increments the shared
 * ClientStatic.BrowserCount; Dispose undoes all of this. Navigation runs NavigateAsync →
 * inner_NavigatePause → NavigatePause → Navigate, and the load itself is posted to the UI thread
 * once the browser is initialized. Message runs JavaScript after initialization and after any
 * current load. SampleLifeSpanHandler sends popups to ClientStatic.BrowseWeb.
 */
#region using

using CefSharp;
using CefSharp.WinForms;
using galriTra.WebFormDesignerCef;
using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

#endregion using

namespace galriTra.Browser
{
    /// <summary>
    /// Exposes the same public members as the IE-based control, but NavigationSilent and
    /// NavigationOffline return constants and ignore assigned values, and PanelMain_SizeChanged
    /// does nothing because the docked browser sizes itself.
    /// </summary>
    public class BackBrowserControlCef : UserControl, IBackBrowserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        #region Объявления и конструктор

        /// <summary>Заголовок страницы с кнопкой обновления или закрытия</summary>
        private lanvariaTabPanel Tab;        

        /// <summary>Панель страницы - сами данные</summary>
        private Panel PanelMain;

        /// <summary>ChromiumWebBrowser</summary>
        private ChromiumWebBrowser cefBrowser;

        /// <summary>Обязательная переменная конструктора.</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>Последний, переданный через Navigate, URL</summary>
        private string m_LastUrlNavigated = "about:blank";

        /// <summary>Переходить ли на blank страницу когда браузер скрыли</summary>
        private bool m_NavigateBlankOnClientHide = false;

        /// <summary>Конструктор</summary>
        public BackBrowserControlCef()
        {
            ClientStatic.Log("Creating browser at backbrowsercontrol");

            //Загружаем визуальные компоненты с дизайнера
            InitializeComponent();

            // Must run after InitializeComponent, because it puts cefBrowser into PanelMain and
            // adds PanelMain and Tab to this control, and both are only created there.
            InitializeCustom();

            //Задаем язык во время первого добавления в контрол
            SetLanguage();

            // Replaces the LightSteelBlue set by the designer code.
            Tab.BackColor = ClientColors.c_DefaultMainColor;
        }//End Constructor()

        #region События


        /// <summary>Освобождаем занятые им ресурсы.</summary> 
        protected override void Dispose(bool disposing)
        {
            // The browser is released only on the disposing path; when disposing is false, the
            // browser, the handlers and BrowserCount are left untouched.
            if (disposing)
            {
                // dispose managed state (managed objects).
                    if (cefBrowser != null 
                        && !cefBrowser.IsDisposed 
                       )
                    {
                        // Stop is called only once the underlying browser exists, so a control
                        // disposed before initialization skips it.
                        if (cefBrowser.IsBrowserInitialized)
                        {
                            cefBrowser.Stop();
                        }
                       // Handlers are cleared and the five events unhooked before Dispose, so the
                       // browser no longer refers to this control's methods; this list must match
                       // the one hooked in InitializeCustom.
                       cefBrowser.MenuHandler = null;
                        cefBrowser.LifeSpanHandler = null;
                        cefBrowser.RequestHandler = null;
                        //unhook events
                        cefBrowser.AddressChanged -= cefBrowser_AddressChanged; 
                        cefBrowser.FrameLoadStart -= cefBrowser_LoadingFrame;
                        cefBrowser.FrameLoadEnd -= cefBrowser_LoadingFrameComplete;
                        cefBrowser.LoadError -= cefBrowser_LoadingFrameFailed;
                        cefBrowser.LoadingStateChanged -= cefBrowser_TargetURLChanged;

                        cefBrowser.Dispose();                        
                        cefBrowser = null;

                        // Mirrors the increment in InitializeCustom, and because cefBrowser is set
                        // to null, each control decrements at most once; for example, two open
                        // controls give 2, and disposing one leaves 1.
                        var cBrowserCount = ClientStatic.BrowserCount;
                        cBrowserCount -= 1;
                        ClientStatic.BrowserCount = cBrowserCount;
                    }
                    if (components != null)
                    {
                        components.Dispose();
                    }          
            }

            //Call the other (base) dispose method
            base.Dispose(disposing);
        }//End Dispose()

        /// <summary>Загрузка визуальных компонентов с дизайнера</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackBrowserControlCef));
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.PanelMain = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Tab.Caption = "#Справка";
            this.Tab.Cursor = System.Windows.Forms.Cursors.Default;
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(656, 84);
            this.Tab.TabIndex = 0;
            // 
            // PanelMain
            // 
            this.PanelMain.Location = new System.Drawing.Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(200, 100);
            this.PanelMain.TabIndex = 0;
            // 
            // BackBrowserControlCef
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Name = "BackBrowserControlCef";
            this.Size = new System.Drawing.Size(656, 432);            
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Initializes Cef once for the process, then builds this control's browser, handlers and
        /// event subscriptions, and lays out PanelMain and Tab.
        /// </summary>
        private void InitializeCustom()
        {
            {
                // Cef.Initialize can run only once per process, so only the first control's
                // settings take effect and later controls reuse them.
                if (!Cef.IsInitialized)
                {
                    CefSettings settings = new CefSettings();
                    #region CefSettings

                    settings.Locale                                        = "ru-RU";
                    settings.LocalesDirPath                                = LanvariaApp.StartupDirectory;
                    // The cache lives under the roaming AppData folder in a CEF subfolder, and
                    // PersistSessionCookies keeps session cookies there across restarts.
                    settings.CachePath                                     = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CEF"; 
                    // LogFilePath also creates the log directory, so this line can touch the file
                    // system.
                    settings.LogFile                                       = LogFilePath(); 
                    settings.LogSeverity                                   = LogSeverity();      
                    settings.PersistSessionCookies                         = true;           

                    //command line arg
                    var commandLineArgs = CommandLineArgs();
                    // Each switch parsed by CommandLineArgs is passed to Chromium with the value
                    // "1".
                    foreach (var arg in commandLineArgs)
                    {
                        settings.CefCommandLineArgs.Add(arg.Key, arg.Value);
                    }

                    #endregion CefSettings

                    Cef.Initialize(settings);
                }                

                // The browser starts on about:blank; real pages arrive only through Navigate.
                cefBrowser                                             = new ChromiumWebBrowser("about:blank");
                cefBrowser.Dock                                        = DockStyle.Fill;
                cefBrowser.Location                                    = new Point(0, 0);
                cefBrowser.Size                                        = new Size(656, 348);
                cefBrowser.TabIndex                                    = 0;
                cefBrowser.MenuHandler                                 = new ContextMenuHandler();
                cefBrowser.LifeSpanHandler                             = new SampleLifeSpanHandler();                
                cefBrowser.RequestHandler                              = new RequestHandler();                

                //Hook events
                cefBrowser.AddressChanged                             += cefBrowser_AddressChanged; 
                // Every event hooked here is unhooked in Dispose; adding an event here needs a
                // matching removal there.
                cefBrowser.FrameLoadStart                             += cefBrowser_LoadingFrame;
                cefBrowser.FrameLoadEnd                               += cefBrowser_LoadingFrameComplete; 
                cefBrowser.LoadError                                  += cefBrowser_LoadingFrameFailed;
                cefBrowser.LoadingStateChanged                        += cefBrowser_TargetURLChanged;

                //ClientStatic
                var cBrowserCount = ClientStatic.BrowserCount;
                // A negative counter is reset to 0 before the increment, so a stored -1 becomes 1,
                // not 0.
                if (cBrowserCount < 0) { cBrowserCount = 0; }
                cBrowserCount++;
                ClientStatic.BrowserCount = cBrowserCount;
            }

            // PanelMain is configured here rather than in InitializeComponent, so that it fills
            // the area below the tab and contains the browser.
            this.PanelMain.Controls.Add(this.cefBrowser);
            this.PanelMain.Dock                                        = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location                                    = new System.Drawing.Point(0, 84);
            this.PanelMain.Name                                        = "PanelMain";
            this.PanelMain.Size                                        = new System.Drawing.Size(656, 348);
            this.PanelMain.TabIndex                                    = 2;
            this.PanelMain.SizeChanged                                += new System.EventHandler(this.PanelMain_SizeChanged);
            this.BackColor                                             = System.Drawing.Color.White;
            // PanelMain is added before Tab, so Tab docks to the top first and PanelMain fills
            // what remains; with the order reversed, the panel would lie under the tab.
            this.Controls.Add(this.PanelMain);
            this.Controls.Add(this.Tab);
            this.Name                                                  = "BackBrowserControlCef";
            this.Size                                                  = new System.Drawing.Size(656, 432);
            this.PanelMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }//End InitializeCustom()

        /// <summary>
        /// Чтение значений для параметров командной строки браузера из AppConfig/AppSettings.
        /// </summary>
        /// <returns>набор дополнительных настроек к другим параметрам CefSharp.</returns>
        private Dictionary<string, string> CommandLineArgs()
        {
            // Turns a setting such as "--disable-gpu --no-proxy-server" into separate keys: "--"
            // becomes "|", giving "|disable-gpu |no-proxy-server", and splitting and trimming
            // leave "disable-gpu" and "no-proxy-server", while the empty first piece is skipped.
            Dictionary<string, string> kv = new Dictionary<string, string>();
            var commandLineArgs = AppConfiguration.AppSettings["CefCommandLineArguments"];
            // A missing or empty setting, or one without "--", returns an empty dictionary. A
            // switch written as --name=value keeps the whole "name=value" text as its key. A
            // switch listed twice makes Dictionary.Add throw ArgumentException.
            if (
                !string.IsNullOrEmpty(commandLineArgs)
                && commandLineArgs.Contains("--")
                )
            {
                var likeJSON = commandLineArgs.Replace("--", "|");
                string[] kvText = likeJSON.Split('|');
                string key;
                foreach (var keyText in kvText)                    
                {
                    key = keyText.Trim();
                    if (!string.IsNullOrEmpty(key))
                    {
                        kv.Add(key, "1");
                    }
                }
            }
            return kv;
        }

        /// <summary>
        /// Уровень диагностирования событий в работе CefSharp.
        /// </summary>
        /// <returns>чтение LogSeverity из конфигурации</returns>
        private LogSeverity LogSeverity()
        {            
            // The default values are written as CefSharp.LogSeverity.Default because, in an
            // expression, the bare name LogSeverity would refer to this method.
            var cS_LogSeverity = AppConfiguration.AppSettings["Cef_LogSeverity"];
            if (
                string.IsNullOrEmpty(cS_LogSeverity)
                || cS_LogSeverity.Length == 0
                )
            {
                return CefSharp.LogSeverity.Default;
            }
            LogSeverity key;
            // TryParse accepts member names (case-sensitive) as well as numeric strings. IsDefined
            // then rejects numbers that match no member, so "999" falls back to Default.
            if (Enum.TryParse<LogSeverity>(cS_LogSeverity, out key))
            {
                if (Enum.IsDefined(typeof(LogSeverity), key))
                {
                    return key;
                }
                return CefSharp.LogSeverity.Default;
            }
            return CefSharp.LogSeverity.Default;
        }

        /// <summary>
        /// Если конфигурация указывает непустое значение, использовать его в качестве пути к логу.
        /// Директория лога создается при необходимости. Если конфигурация пустая, лог пишется в подкаталог LOG\Cef рабочего каталога.
        /// </summary>
        private string LogFilePath()
        {
            // Without LOG_root, the log goes to WorkDirectory\LOG\Cef. With LOG_root "Logs", it
            // goes to WorkDirectory\Logs\Cef. An absolute LOG_root replaces WorkDirectory
            // entirely, because Path.Combine starts over at a rooted segment.
            var workDirectory = Path.Combine(LanvariaApp.WorkDirectory, "LOG", "Cef");
            string cS_LOG_root = AppConfiguration.AppSettings["LOG_root"];
            if (
                cS_LOG_root != null
                && cS_LOG_root != ""
               )
            {
                workDirectory = Path.Combine(LanvariaApp.WorkDirectory, cS_LOG_root, "Cef");
            }            
            if (!Directory.Exists(workDirectory))
            {
                Directory.CreateDirectory(workDirectory);
            }
            // The file name carries the current date, as cef_yyyy-MM-dd.log, fixed when Cef is
            // initialized.
            string FullPath = Path.Combine(workDirectory, $"cef_{DateTime.Now.ToString("yyyy-MM-dd")}.log");
            // Every backslash becomes a slash and then every slash becomes the platform separator,
            // so mixed separators from the setting end up uniform.
            return FullPath.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>Загрузка языка</summary>
        private void SetLanguage()
        {
            Tab.Caption = Lang.Get("cli.mainform.header.help", "Справка");
        }//SetLanguage()

        #endregion События

        #endregion Объявления и конструктор

        #region Свойства

        /// <summary>Цвет вкладки</summary>
        public Color TabColor
        {
            get
            {
                return Tab.BackColor;
            }
            set
            {
                Tab.BackColor = value;
            }
        }//End TabColor

        /// <summary>Заголовок вкладки</summary>
        public string TabCaption
        {
            get
            {
                return Tab.Caption;
            }
            set
            {
                Tab.Caption = value;
            }
        }//End TabCaption

        /// <summary>Управляемый по переходу silent атрибут IE</summary>
        public bool NavigationSilent
        {
            get
            {
                // Always true, and the setter discards the value.
                return true;
            }
            set
            {
            }
        }

        /// <summary>Управляемый по переходу offline атрибут IE</summary>
        public bool NavigationOffline
        {
            get
            {
                // Always false, and the setter discards the value.
                return false;
            }
            set
            {
            }
        }

        /// <summary>Переходить ли на blank страницу когда браузер скрыли</summary>
        public bool NavigateBlankOnClientHide { get { return m_NavigateBlankOnClientHide; } set { m_NavigateBlankOnClientHide = value; } }

        /// <summary>Последний, переданный через Navigate, URL</summary>
        public string LastUrlNavigated { get { return m_LastUrlNavigated; } }

        /// <summary>URL текущей страницы</summary>
        public string LocationURL
        {
            get
            {
                if (cefBrowser != null)
                {
                    // After Dispose, cefBrowser is null and this returns an empty string instead
                    // of throwing.
                    return cefBrowser.Address;
                }

                return string.Empty;

            }
        }//End LocationURL

        #endregion

        #region Функции

        public delegate void NavigateInvoker(string sURL, int pause);
        /// <summary>Фокус элементу управления</summary>
        public void Focus()
        {
            if (cefBrowser == null)
            {
                return;
            }
            // BeginInvoke posts the focus call to the UI thread, so Focus can be called from any
            // thread; the focus happens later.
            cefBrowser.BeginInvoke(new System.Action(() => cefBrowser.Focus()));           
        }//End Focus()

        /// <summary>Представляет клиенту возможность карточку браузера отрисовать</summary>
        public void ClientShow()
        {            
            // Reads the zoom as a percentage, defaulting to 100. Then, for example, 120 gives
            // level 1.0 and 80 gives ln(0.8)/ln(1.2) ≈ -1.22.
            int currentControlZoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
            //Уровень масштаба CEF: масштаб равен 1.2 в степени уровня
            double nCefZooming = System.Math.Log(currentControlZoom / 100.0) / System.Math.Log(1.2);
            // The zoom is applied only to an initialized browser that is not loading; otherwise
            // this call skips it and the next ClientShow tries again.
            if (cefBrowser != null 
                && cefBrowser.IsBrowserInitialized 
                && !cefBrowser.IsLoading
                )
            {
                // Example: 100 percent gives 0, and 144 percent gives 2.0.
                cefBrowser.SetZoomLevel(nCefZooming);
            }
        }//End ClientShow()

        /// <summary>Представляет клиенту возможность карточку браузера убрать (скрыть/спрятать)</summary>
        public void ClientHide()
        {
            if (m_NavigateBlankOnClientHide == true)
            {
                // With NavigateBlankOnClientHide set, hiding the control unloads the page by
                // loading about:blank.
                NavigateHome();
            }
        }//End ClientHide()

        /// <summary>Переход на blank-страницу</summary>
        public void NavigateHome()
        {
            Navigate("about:blank");
        }//End NavigateHome()

        /// <summary>Асинхронный переход по URL (задержка при загрузке)</summary>
        /// <param name="sURL">URL</param>
        /// <param name="pause">задержка перед переходом</param> 
        public void NavigateAsync(string sURL, int pause)
        {
            // Passes the URL and the boxed pause to ResourceCounter.StartThread together with
            // inner_NavigatePause, so the pause does not block the caller.
            CommonHandler Del = new CommonHandler(inner_NavigatePause);
            object[] prms = new object[] { sURL, pause };

            ResourceCounter.StartThread(Del, prms);
        }//End NavigateAsync()

        /// <summary>Обёртка для NavigatePause при вызове через ResourceCounter.StartThread</summary>
        private void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            // The unboxing cast requires the element to be a boxed int, as built in NavigateAsync.
            int pause = (int)param[1];
            NavigatePause(sURL, pause);
        }//End inner_NavigatePause

        /// <summary>Переход по URL после задержки</summary>
        /// <param name="sURL">URL</param>
        /// <param name="pause">задержка перед переходом</param> 
        public void NavigatePause(string sURL, int pause)
        {
            // A pause of zero or less navigates immediately.
            if (pause > 0)
            {
                ClientStatic.Timeout(pause);
            }

            Navigate(sURL);
        }//End NavigatePause()

        /// <summary>Переход по URL</summary>
        /// <param name="sURL">URL</param>
        public void Navigate(string sURL)            
        {
            string urlStr = sURL;
            int posProtocol = urlStr.IndexOf(":");
            int posQuestion = urlStr.IndexOf("?");
            if (posQuestion < 0) { posQuestion = urlStr.Length; }
            if (posProtocol < 0 || posProtocol > posQuestion)
            {
                urlStr = "http://" + urlStr;
            }

            // After Dispose, the call returns without recording the URL in m_LastUrlNavigated.
            if (cefBrowser == null)
            {
                return;
            }
            // Any load already in progress is stopped before the new one is queued.
            if (cefBrowser.IsLoading) { cefBrowser.Stop(); }
            if (!cefBrowser.IsBrowserInitialized)
            {
                // Until initialization, the load waits for IsBrowserInitializedChanged. Each call
                // made before then adds its own handler, which is never removed, so all these
                // loads run in call order once the browser is ready.
                cefBrowser.IsBrowserInitializedChanged += new EventHandler((object sender, EventArgs e) =>
                cefBrowser.BeginInvoke(new System.Action(() =>
                {
                    cefBrowser.Load(urlStr);
                    cefBrowser.Focus();
                })));
            }
            else
            {
                // Load and Focus run later on the UI thread, after Navigate has returned.
                cefBrowser.BeginInvoke(new System.Action(() =>
                {
                    cefBrowser.Load(urlStr);
                    cefBrowser.Focus();
                }));
            }
            //Запоминаем последний URL без проверки на переход
            m_LastUrlNavigated                                 = urlStr;
        }//End Navigate()

        /// <summary>Передача произвольного сообщения элементу управления браузера</summary>
        /// <param name="msg">сообщение - javascript</param>
        public void Message(string msg)
        {
            // Null or empty scripts are ignored.
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
            Browser_ExecuteJavaScript(msg);
        }//End Message()

        private void Browser_ExecuteJavaScript(string script)
        {
            //Ожидаем внутренней инициализации браузера
            if (cefBrowser == null)
            {
                return;
            }
            if (!cefBrowser.IsBrowserInitialized)
            {
                // As in Navigate, this initialization handler is never removed, and each early
                // call queues its own script.
                cefBrowser.IsBrowserInitializedChanged += new EventHandler((object sender, EventArgs e) =>
                cefBrowser.BeginInvoke(new System.Action(() =>
                {
                    IFrame browserMainFrame = cefBrowser.GetMainFrame();
                    browserMainFrame.ExecuteJavaScriptAsync(script, "about:blank", 1);
                 })));
            }
            else
            {
                // Ожидаем окончания загрузки страницы
                if (cefBrowser.IsLoading)
                {
                    // Runs after the current load; the handler removes itself once it has fired,
                    // so the script runs only once.
                    EventHandler<LoadingStateChangedEventArgs> onLoaded = null;
                    // onLoaded is first assigned null so that the lambda can refer to its own
                    // variable when it unsubscribes.
                    onLoaded = (object sender, LoadingStateChangedEventArgs e) =>
                    {
                        if (!e.IsLoading)
                        {
                            ((ChromiumWebBrowser)sender).LoadingStateChanged -= onLoaded;
                            cefBrowser.BeginInvoke(new System.Action(() =>
                            {
                                IFrame browserMainFrame = cefBrowser.GetMainFrame();
                                browserMainFrame.ExecuteJavaScriptAsync(script, "about:blank", 1);
                            }));
                        }
                    };
                    cefBrowser.LoadingStateChanged += onLoaded;
                }
                else
                {
                    // When the browser is initialized and idle, the script is posted to the UI
                    // thread at once.
                    cefBrowser.BeginInvoke(new System.Action(() =>
                    {
                        IFrame browserMainFrame = cefBrowser.GetMainFrame();
                        browserMainFrame.ExecuteJavaScriptAsync(script, "about:blank", 1);                        
                    }));
                }
            }
        }

        /// <summary>Перехват нажатия клавиши</summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
        }

        #endregion

        #region Функции взаимодействия с ChromiumWebBrowser

        // Изменяем размер браузера при изменении размера панели
        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {
            //Cef.WinForms - окно само отрегулирует размеры браузера, поэтому пусто.
        }//End PanelMain_SizeChanged()

        /// <summary>
        /// Empty handlers, subscribed in InitializeCustom and removed in Dispose.
        /// </summary>
        private void cefBrowser_AddressChanged(object sender, AddressChangedEventArgs e)
        {

        }

        private void cefBrowser_TargetURLChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }

        private void cefBrowser_LoadingFrameFailed(object sender, LoadErrorEventArgs e)
        {
            // Acts only when raised off the UI thread on a live control; a call already on the UI
            // thread does nothing. FailedUrl is copied out first, so the posted lambda does not
            // hold the event arguments.
            if (!this.IsDisposed && this.InvokeRequired)
            {
                var FailedUrl = e == null ? string.Empty : e.FailedUrl;
                BeginInvoke(new Action(() =>
                {
                    cefBrowser_LoadingFrameFailed_mainThread(FailedUrl);
                }));
            }
        }

        private void cefBrowser_LoadingFrameFailed_mainThread(string FailedUrl)
        {
            // Only failed URLs starting with the exact, case-sensitive "mailto:" are handled: they
            // are opened through ShellExecute with the verb "open", without waiting for the
            // process. All other load errors are ignored.
            if (
              !string.IsNullOrEmpty(FailedUrl)
              && FailedUrl.StartsWith("mailto:")
              )
            {
                CStartProcessInfo s = new CStartProcessInfo();
                s.Asynchronously =  true;
                s.CheckExec =       false;
                s.FilePath =        FailedUrl;
                s.IsRelativePath =  false;
                s.Mode =            CStartProcessInfo.EMode.ShellExecute;
                s.Verb =            "open"; 
                s.WaitExec =        false;
                CProcessWaitInfo w = new CProcessWaitInfo();
                ConsoleProcess.ExecProcess(s, w);
            }
        }

        private void cefBrowser_LoadingFrameComplete(object sender, FrameLoadEndEventArgs e)
        {

        }

        private void cefBrowser_LoadingFrame(object sender, FrameLoadStartEventArgs e)
        {

        }
        #endregion
    }//End class BackBrowserControlCef

    /// <summary>
    /// Used to configure how new popups are handled.
    /// Blocks all popups.
    /// </summary>
    public class SampleLifeSpanHandler : ILifeSpanHandler
    {
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return true; //true - must close
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            // Every newly created browser gets a new DownloadHandler, which OnBeforeClose removes
            // again.
            browserControl.DownloadHandler = new DownloadHandler();
        }

        /// <summary>
        /// Every popup target URL is handed to ClientStatic.BrowseWeb. Returning true with
        /// newBrowser set to null means Chromium creates no popup window of its own.
        /// </summary>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl,
             string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures,
             IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            //DEFAULT: Block all popups
            newBrowser = null;

            //NEW: Open all popups in an external web browser
            ClientStatic.BrowseWeb(targetUrl);

            //Don't allow the popup to be created natively
            return true;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
          // Removes the download handler set in OnAfterCreated and loads about:blank into the
          // closing browser.
          browserControl.DownloadHandler                                = null;
          browserControl.Load("about:blank");                
        }
    }//End class SampleLifeSpanHandler
}
