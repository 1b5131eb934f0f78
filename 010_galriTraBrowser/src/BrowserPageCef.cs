/*
 * Hosts a CefSharp ChromiumWebBrowser inside PanelMain as a client page, with the same navigation
 * surface as the ActiveX page. The first instance in the process initializes CEF with settings
 * from the application configuration. Each instance is counted in ClientStatic.BrowserCount when
 * created and uncounted when disposed. The Navigate methods normalize the URL, record it in
 * m_BasicUrl and post the load to the browser's thread, deferring it until the browser is
 * initialized if needed. Frame events arriving off the UI thread are re-posted with BeginInvoke:
 * main-frame starts use m_BasicUrl to send page-initiated loads to the external browser, and
 * failed mailto: loads are handed to the shell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using galriTra.WebFormDesignerCef;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra.Browser
{
    /// <summary>
    /// Сводное описание для BrowserPageCef.
    /// </summary>
    public class BrowserPageCef : UserControl, IBrowserPage, IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        private System.Windows.Forms.Panel PanelMain;

        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;
        
        private bool m_NavigateBlankOnClientHide;
        /// <summary>
        /// When true, main-frame loads not started through Navigate are sent to
        /// ClientStatic.BrowseWeb and stopped; cefBrowser_LoadingFrame_mainThread applies this.
        /// </summary>
        private bool m_NavigateToExtDefaultBrowser;
        private bool m_HideContextMenu;

        /// <summary>
        /// Matches the about:blank the browser is created with, and every Navigate call sets it,
        /// even when cefBrowser is null.
        /// </summary>
        private string m_LastUrlNavigated = "about:blank";
        /// <summary>
        /// Created in InitializeCustom and set to null in Dispose; LocationURL, Focus, ClientShow
        /// and Navigate check it for null before use.
        /// </summary>
        private ChromiumWebBrowser cefBrowser;

        /// <summary>
        /// InitializeComponent must run before InitializeCustom, which places the browser into the
        /// PanelMain that InitializeComponent creates.
        /// </summary>
        public BrowserPageCef()
        {
            ClientStatic.Log("Creating browser at browserpage");

            //
            // Требуется для поддержки конструктора Windows.Forms
            //
            InitializeComponent();
            InitializeCustom();
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs once per browser, because the field is nulled afterwards. Handlers and
                // event subscriptions are detached before the browser itself is disposed.
                if (cefBrowser != null && !cefBrowser.IsDisposed)
                {
                    if (cefBrowser.IsBrowserInitialized)
                    {
                        cefBrowser.Stop();
                    }
                    cefBrowser.MenuHandler = null;
                    cefBrowser.LifeSpanHandler = null;
                    cefBrowser.RequestHandler = null;

                    cefBrowser.AddressChanged -= cefBrowser_AddressChanged;
                    cefBrowser.FrameLoadStart -= cefBrowser_LoadingFrame;
                    cefBrowser.FrameLoadEnd -= cefBrowser_LoadingFrameComplete;
                    cefBrowser.LoadError -= cefBrowser_LoadingFrameFailed;
                    cefBrowser.LoadingStateChanged -= cefBrowser_TargetURLChanged;
                    cefBrowser.Dispose();
                    cefBrowser = null;

                    // Mirrors the increment in InitializeCustom.
                    var count = ClientStatic.BrowserCount;
                    count--;
                    ClientStatic.BrowserCount = count;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserPageCef));
            this.PanelMain = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // PanelMain
            // 
            this.PanelMain.Location = new System.Drawing.Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(200, 100);
            this.PanelMain.TabIndex = 0;
            // 
            // BrowserPageCef
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Name = "BrowserPageCef";
            this.Size = new System.Drawing.Size(656, 432);
            this.ResumeLayout(false);

        }
        #endregion

        #region INIT
        private void InitializeCustom()
        {
            // CEF can be initialized only once per process, so only the first instance applies
            // these settings and later instances share them.
            if (!Cef.IsInitialized)
            {
                CefSettings settings = new CefSettings();
                
                settings.Locale = "ru-RU";
                settings.LocalesDirPath = LanvariaApp.StartupDirectory;
                // The cache and persisted session cookies live in a CEF folder under the user's
                // roaming AppData, shared by all instances.
                settings.CachePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\CEF";
                settings.LogFile = LogFilePath();
                settings.LogSeverity = LogSeverity();
                settings.PersistSessionCookies = true;

                // Each switch from the CefCommandLineArguments setting is added as a key with the
                // value 1.
                foreach (var item in CommandLineArgs())
                {
                    settings.CefCommandLineArgs.Add(item.Key, item.Value);
                }

                Cef.Initialize(settings);
            }

            // Starts on about:blank, matching the initial LastUrlNavigated.
            cefBrowser = new ChromiumWebBrowser("about:blank");

            this.cefBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cefBrowser.Location = new System.Drawing.Point(0, 0);
            this.cefBrowser.Size = new System.Drawing.Size(656, 348);
            this.cefBrowser.TabIndex = 0;
            this.cefBrowser.MenuHandler = new ContextMenuHandler();
            this.cefBrowser.LifeSpanHandler = new SampleLifeSpanHandler();
            this.cefBrowser.RequestHandler = new RequestHandler();

            this.cefBrowser.AddressChanged += cefBrowser_AddressChanged;
            this.cefBrowser.FrameLoadStart += cefBrowser_LoadingFrame;
            this.cefBrowser.FrameLoadEnd += cefBrowser_LoadingFrameComplete;
            this.cefBrowser.LoadError += cefBrowser_LoadingFrameFailed;
            this.cefBrowser.LoadingStateChanged += cefBrowser_TargetURLChanged;

            // A negative stored count is treated as zero before this instance is added, so -1
            // becomes 1 rather than 0.
            var count = ClientStatic.BrowserCount;
            if (count < 0)
            {
                count = 0;
            }
            count++;
            ClientStatic.BrowserCount = count;

            // PanelMain is laid out here rather than in InitializeComponent, and the browser is
            // docked to fill it.
            this.PanelMain.Controls.Add(cefBrowser);
            this.PanelMain.Dock = DockStyle.Fill;
            this.PanelMain.Location = new Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new Size(656, 432);
            this.PanelMain.TabIndex = 2;
            this.PanelMain.SizeChanged += new EventHandler(this.PanelMain_SizeChanged);
            // 
            // BrowserPage
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.PanelMain);
            this.Name = "BrowserPageCef";
            this.Size = new Size(656, 432);
            this.PanelMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Splits the setting on each -- and keeps every trimmed, non-empty piece as a switch name.
        /// For example, '--disable-gpu --mute-audio' becomes '|disable-gpu |mute-audio', which
        /// splits into '', 'disable-gpu ' and 'mute-audio', giving the keys disable-gpu and
        /// mute-audio. A value without -- yields no switches, text before the first -- also becomes
        /// a key, and a repeated switch makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string,string> CommandLineArgs()
        {
            var dic = new Dictionary<string, string>();

            var args = lanvaria.Classes.AppConfiguration.AppSettings["CefCommandLineArguments"];

            if (!String.IsNullOrEmpty(args) && args.Contains("--"))
            {
                var t = args.Replace("--", "|");
                var items = t.Split(new[] { '|' });
                foreach (var item in items)
                {
                    var s = item.Trim();
                    if (!String.IsNullOrEmpty(s))
                    {
                      dic.Add(s, "1");
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Enum.TryParse accepts a member name (case-sensitive) or a number. IsDefined then rejects
        /// numbers that are not members, so '99' falls back to Default while 'Error' is returned as
        /// is. Empty, null or unparsable values also give Default.
        /// </summary>
        private CefSharp.LogSeverity LogSeverity()
        {
            var log = lanvaria.Classes.AppConfiguration.AppSettings["Cef_LogSeverity"];
            if (String.IsNullOrEmpty(log) || log.Length == 0)
            {
                return CefSharp.LogSeverity.Default;
            }

            CefSharp.LogSeverity result;
            if (Enum.TryParse(log, out result))
            {
                return Enum.IsDefined(typeof(CefSharp.LogSeverity), result) ? result : CefSharp.LogSeverity.Default;
            }
            else
            {
                return CefSharp.LogSeverity.Default;
            }
        }

        /// <summary>
        /// Builds WorkDirectory/LOG/Cef, or WorkDirectory/&lt;LOG_root&gt;/Cef when LOG_root is
        /// set, and creates the folder if it is missing. The file name is cef_ plus the current
        /// date in yyyy-MM-dd form, taken when CEF is initialized, so a long-running process keeps
        /// writing to that one file.
        /// </summary>
        private string LogFilePath()
        {
            var logDir = Path.Combine(LanvariaApp.WorkDirectory, "LOG", "Cef");

            var sLogRoot = AppConfiguration.AppSettings["LOG_root"];
            if (null != sLogRoot && "" != sLogRoot)
            {
                logDir = Path.Combine(LanvariaApp.WorkDirectory, sLogRoot, "Cef");
            }

            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            var fileName = String.Format("cef_{0}.log", DateTime.Now.ToString("yyyy-MM-dd"));
            string result = Path.Combine(logDir, fileName);
            // Turning every backslash into / and then every / into the platform separator leaves a
            // path with one consistent separator.
            return result.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }
        #endregion

        #region Свойства

        /// <summary>
        /// This property and NavigationOffline return fixed values (true and false), and their
        /// setters discard the value given.
        /// </summary>
        public bool NavigationSilent
        {
            get { return true; }
            set { }
        }

        public bool NavigationOffline
        {
            get { return false; }
            set { }
        }

        public bool NavigateBlankOnClientHide
        {
            get { return m_NavigateBlankOnClientHide; }
            set { m_NavigateBlankOnClientHide = value; }
        }

        public string LastUrlNavigated
        {
            get { return m_LastUrlNavigated; }
        }

        public bool NavigateToExtDefaultBrowser
        {
            get { return m_NavigateToExtDefaultBrowser; }
            set { m_NavigateToExtDefaultBrowser = value; }
        }

        public string LocationURL
        {
            get
            {
                // Returns an empty string once Dispose has cleared cefBrowser.
                return cefBrowser == null ? String.Empty : cefBrowser.Address;
            }
        }

        public bool HideContextMenu
        {
            get { return m_HideContextMenu; }
            set { m_HideContextMenu = value; }
        }

        #endregion

        #region Focus

        /// <summary>
        /// Hides Control.Focus with new, so it applies only when called through a BrowserPageCef
        /// reference; the focus change is queued to the browser's thread instead of running
        /// immediately.
        /// </summary>
        public new void Focus()
        {
            if (cefBrowser == null)
            {
                return;
            }
            cefBrowser.BeginInvoke(() =>
                                                 {
                                                     cefBrowser.Focus();
                                                 });
        }


        #endregion

        #region Client visibility event methods

        public void ClientShow()
        {
            // The zoom level is the power of 1.2 that gives the percentage. For example, 100
            // gives 0.
            var zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
            
            // Converts a percentage to a power of 1.2; for example, 120 gives 1 and 144 gives 2.
            // Dividing by 100.0 keeps the fraction of the integer setting, and a zoom of 0 or less
            // gives negative infinity or NaN.
            double d = System.Math.Log(zoom / 100.0) / System.Math.Log(1.2);
            // The zoom is skipped, not deferred, while the browser is uninitialized or loading, so
            // only a later ClientShow will apply it.
            if (cefBrowser != null && cefBrowser.IsBrowserInitialized && !cefBrowser.IsLoading)
            {
                cefBrowser.SetZoomLevel(d);
            }
        }

        public void ClientHide()
        {
            // Stop showing a page when the user switch to another module

            if (m_NavigateBlankOnClientHide)
            {
                NavigateHome();
            }
        }

        #endregion

        #region Navigate  methods

        public void NavigateHome()
        {
            Navigate("about:blank");
        }

        /// <summary>
        /// Marks a navigation started through these methods. cefBrowser_LoadingFrame_mainThread
        /// treats an empty value as a page-initiated load, and clears it after the first main-frame
        /// start that isn't about:blank.
        /// </summary>
        private string m_BasicUrl = "";

        public void NavigateAsync(string sURL, int pause)
        {
            m_BasicUrl = sURL;
            var pTerm = new CommonHandler(inner_NavigatePause);

            var param = new object[3];
            param[0] = sURL;
            param[1] = pause;
            // param[2] stays null, so NavigatePause calls the single-argument Navigate;
            // inner_NavigatePause unpacks exactly this layout.
            ResourceCounter.StartThread(pTerm, param);
        }

        /// <summary>
        /// Перейти на URL асинхронно, после переход на данный адрес будет косвенно означать что страница была загружена
        /// </summary>
        /// <param name="sURL">URL страницы</param>
        /// <param name="pause">Количество милисекунд после которых, выполняется переход на страницу</param>
        /// <param name="headers">Заголовки HTTP запроса</param>
        public void NavigateAsync(string sURL, int pause, object headers)
        {
            m_BasicUrl = sURL;
            var pTerm = new CommonHandler(inner_NavigatePause);

            var param = new object[3];
            param[0] = sURL;
            param[1] = pause;
            param[2] = headers;
            ResourceCounter.StartThread(pTerm, param);
        }

        private void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            // The pause is unboxed with a direct int cast, so it must have been stored as an int.
            int pause = (int)param[1];
            object headers = param[2];

            NavigatePause(sURL, pause, headers);
        }

        /// <summary>
        /// Перейти на URL, с задержкой, после переход на данный адрес будет косвенно означать что страница была загружена
        /// </summary>
        /// <param name="sURL">URL страницы</param>
        /// <param name="pause">Количество милисекунд после которых, выполняется переход на страницу</param>
        /// <param name="headers">Заголовки HTTP запроса</param>
        public void NavigatePause(string sURL, int pause, object headers)
        {
            m_BasicUrl = sURL;
            // A pause of zero or less skips the wait; non-null headers take the header overload,
            // which only normalizes them.
            if (pause > 0)
            {
                ClientStatic.Timeout(pause);
            }

            if (headers != null)
            {
                Navigate(sURL, ref headers);

                return;
            }

            Navigate(sURL);
        }

        /// <summary>
        /// Перейти на URL адрес.
        /// </summary>
        /// <param name="sURL">URL адрес</param>
        public void Navigate(string sURL)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;
            var urlx = sURL;
            int index = urlx.IndexOf(":");
            int index2 = urlx.IndexOf("?");
            if (index2 < 0)
            {
                index2 = urlx.Length;
            }

            if (index < 0 || index > index2)
            {
                urlx = "http://" + urlx;
            }

            // The URL fields have already been updated when a disposed page returns here.
            if (cefBrowser == null)
            {
                return;
            }

            // m_BasicUrl takes the prefixed form only if nothing has changed it since the start of
            // this method.
            if (m_BasicUrl == sURL)
            {
                m_BasicUrl = urlx;
            }

            // Any load in progress is stopped before the new one is queued.
            if (cefBrowser.IsLoading)
            {
                cefBrowser.Stop();
            }

            if (!cefBrowser.IsBrowserInitialized)
            {
                // Before initialization, the load is attached to IsBrowserInitializedChanged with
                // urlx captured; each call made during that time adds another handler.
                cefBrowser.IsBrowserInitializedChanged += (sender, e) =>
                                                              {
                                                                  cefBrowser.BeginInvoke(() =>
                                                                  {
                                                                      cefBrowser.Load(urlx);
                                                                      cefBrowser.Focus();
                                                                  });
                                                              };
                return;
            }

            // Load and Focus are posted with BeginInvoke, so Navigate returns before the load
            // starts and can be called from a non-UI thread.
            cefBrowser.BeginInvoke(() =>
                                                {
                                                    cefBrowser.Load(urlx);
                                                    cefBrowser.Focus();
                                                });
        }

        /// <summary>
        /// Перейти на URL адрес.
        /// </summary>
        /// <param name="sURL">URL адрес</param>
        /// <paramref name="oHeaders">Хидеры запроса</paramref>
        public void Navigate(string sURL, ref object oHeaders)
        {
            // The headers are reduced to a string and written back to the caller, but only sURL is
            // passed on, so no headers reach the load.
            string s = Utils.IsNullString(oHeaders, "");
            oHeaders = s;

            Navigate(sURL);
        }
        #endregion

        public void KeyDownFromMainForm(KeyEventArgs e)
        {

        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            
        }

        #region global events

        /// <summary>
        /// Nothing to do here, since the browser is docked to fill PanelMain and resizes with it.
        /// </summary>
        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Chrome Events

        /// <summary>
        /// AddressChanged, LoadingStateChanged and FrameLoadEnd are subscribed but handled as
        /// no-ops; Dispose unsubscribes them.
        /// </summary>
        void cefBrowser_AddressChanged(object sender, AddressChangedEventArgs e)
        {
        }

        void cefBrowser_TargetURLChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }

        void cefBrowser_LoadingFrameFailed(object sender, LoadErrorEventArgs e)
        {
            // Acts only when raised off the UI thread on a live control, and copies FailedUrl
            // before posting so the event args are not read later on the UI thread.
            if (!IsDisposed && InvokeRequired)
            {
                var FailedUrl = e == null ? String.Empty : e.FailedUrl;
                BeginInvoke(new Action((() =>
                {
                    cefBrowser_LoadingFrameFailed_mainThread(FailedUrl);
                })));
            }
        }

        void cefBrowser_LoadingFrameFailed_mainThread(string FailedUrl)
        {
            // A failed load whose URL starts with mailto: is passed to the shell with the open
            // verb, asynchronously and without waiting, so the system mail handler receives it.
            if (!String.IsNullOrEmpty(FailedUrl) && FailedUrl.StartsWith("mailto:"))
            {
                CStartProcessInfo ESIn = new CStartProcessInfo();
                ESIn.Asynchronously = true;
                ESIn.CheckExec = false;
                ESIn.FilePath = FailedUrl;
                ESIn.IsRelativePath = false;
                ESIn.Mode = CStartProcessInfo.EMode.ShellExecute;
                ESIn.Verb = "open";
                ESIn.WaitExec = false;

                CProcessWaitInfo WIOut = new CProcessWaitInfo();
                ConsoleProcess.ExecProcess(ESIn, WIOut);
            }
        }

        void cefBrowser_LoadingFrameComplete(object sender, FrameLoadEndEventArgs e)
        {
        }

        void cefBrowser_LoadingFrame(object sender, FrameLoadStartEventArgs e)
        {
            // Only main-frame starts are forwarded (a null event or frame also counts), and only
            // when raised off the UI thread on a live control; the URL is copied before posting.
            if (!IsDisposed && InvokeRequired && (e == null || e.Frame == null || e.Frame.IsMain))
            {
                var Url = e == null ? String.Empty : e.Url;
                BeginInvoke(new Action((() =>
                {
                    cefBrowser_LoadingFrame_mainThread(Url);
                })));
            }
        }

        void cefBrowser_LoadingFrame_mainThread(string Url)
        {
            if (m_NavigateToExtDefaultBrowser)
            {
                if (m_BasicUrl == "")
                {
                    var sURL = Url;
                    ClientStatic.BrowseWeb(sURL);

                    if (cefBrowser.IsLoading)
                    {
                        cefBrowser.Stop();
                    }
                }
                else
                {
                    // about:blank starts leave m_BasicUrl set, so the next main-frame start is
                    // still let through.
                    if (Url != "about:blank")
                    {
                        m_BasicUrl = "";
                    }
                }
            }
        }

        #endregion

        public delegate void NavigateInvoker(string sURL, int pause, object headers);
    }
}
