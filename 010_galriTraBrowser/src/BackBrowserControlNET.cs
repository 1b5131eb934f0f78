/*
 * A WinForms user control that shows pages in the WinForms WebBrowser below a captioned tab panel,
 * and gives the rest of the client its navigation calls. Every navigation call ends in Navigate.
 * Navigate records the address and uses Invoke to move the call onto the browser's thread, where
 * inner_NavigateWB calls WebBrowser.Navigate with extra headers. NavigateAsync puts a worker
 * thread and an optional pause in front of that path. InitializeCustom attaches the browser event
 * handlers after the designer has built the controls; requests to open new windows are cancelled,
 * and the status text keeps its current and previous value. When NavigateBlankOnClientHide is set,
 * hiding the client sends the browser to about:blank.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Threading;

using lanvaria.Objects;
using System.Security;

namespace galriTra.Browser
{
    /// <summary>
    /// Summary description for BackBrowserControl_NET.
    /// </summary>
    public class BackBrowserControlNET : System.Windows.Forms.UserControl, IBackBrowserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        /// <summary>
        /// Tab panel docked at the top; its caption comes from SetLanguage and its colour is
        /// exposed through TabColor.
        /// </summary>
        private galriTra.Controls.lanvariaTabPanel Tab;
        private System.Windows.Forms.Panel PanelMain;
        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The order matters. InitializeComponent must create webBrowser and Tab before
        /// InitializeCustom attaches handlers. SetLanguage and the colour line then replace the
        /// designer's caption and its LightSteelBlue background.
        /// </summary>
        public BackBrowserControlNET()
        {
            //
            // Required for Windows Form Designer support
            //
            ClientStatic.Log("Creating browser at backbrowsercontrol");
            InitializeComponent();
            InitializeCustom();
            SetLanguage();
            Tab.BackColor = ClientColors.c_DefaultMainColor;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; child controls such as webBrowser sit
            // in Controls and are disposed by the base UserControl.Dispose.
            if (disposing)
            {
                if (components != null) components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackBrowserControlNET));
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.PanelMain = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.PanelMain.SuspendLayout();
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
            this.PanelMain.Controls.Add(this.webBrowser);
            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location = new System.Drawing.Point(0, 84);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(656, 348);
            this.PanelMain.TabIndex = 2;
            this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(656, 348);
            this.webBrowser.TabIndex = 0;
            // 
            // BackBrowserControlNET
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelMain);
            this.Controls.Add(this.Tab);
            this.Name = "BackBrowserControlNET";
            this.Size = new System.Drawing.Size(656, 432);
            this.PanelMain.ResumeLayout(false);
            this.ResumeLayout(false);


        }
        #endregion
            
        /// <summary>
        /// Script errors are not suppressed, so the browser can show its own script error dialogs.
        /// Dropping files onto the control does not replace the page. Shortcuts and the browser's
        /// context menu stay on.
        /// </summary>
        private void InitializeCustom()
        {
            webBrowser.ScrollBarsEnabled = true;
            webBrowser.ScriptErrorsSuppressed = false;
            webBrowser.WebBrowserShortcutsEnabled = true;
            webBrowser.IsWebBrowserContextMenuEnabled = true;
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.AllowNavigation = true;
            webBrowser.FileDownload += new EventHandler(webBrowser_FileDownload);
            webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
            webBrowser.NewWindow += new CancelEventHandler(webBrowser_NewWindow);
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            webBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(webBrowser_ProgressChanged);
            webBrowser.StatusTextChanged += new EventHandler(webBrowser_StatusTextChanged);
            Version ver= webBrowser.Version;
            ver.ToString();            
        }

        private void SetLanguage()
        {
            // The caption comes from Lang.Get with a key and a default text, and replaces the
            // designer's "#Справка".
            Tab.Caption = Lang.Get("cli.mainform.header.help", "Справка");
        }

        public Color TabColor
        {
            get { return Tab.BackColor; }
            set { Tab.BackColor = value; }
        }
        public string TabCaption
        {
            get { return Tab.Caption; }
            set { Tab.Caption = value; }
        }
        /// <summary>
        /// Always reports true; assigned values are discarded.
        /// </summary>
        public bool NavigationSilent
        {
            get { return true; }
            set { }
        }
        /// <summary>
        /// Reads the browser's IsOffline state; setting the property has no effect.
        /// </summary>
        public bool NavigationOffline
        {
            get { return webBrowser.IsOffline; }
            set { }
        }
        public bool NavigateBlankOnClientHide
        {
            get { return m_NavigateBlankOnClientHide; }
            set { m_NavigateBlankOnClientHide = value; }
        }
        /// <summary>
        /// Holds the address last passed to Navigate, even if that navigation failed or was
        /// redirected; LocationURL reports where the browser actually is.
        /// </summary>
        public string LastUrlNavigated
        {
            get { return m_LastUrlNavigated; }
        }
        public string LocationURL
        {
            get
            {
                // Gives an empty string, not null, before any page has loaded.
                return webBrowser.Url == null ? "" : webBrowser.Url.ToString();
            }
        }

        /// <summary>
        /// Starts at the blank page; Navigate stores each address asked for.
        /// </summary>
        private string m_LastUrlNavigated = "about:blank";
        private bool m_NavigateBlankOnClientHide;
        /// <summary>
        /// Set to the browser's Document by webBrowser_DocumentCompleted; null until then.
        /// </summary>
        private System.Windows.Forms.HtmlDocument m_Page;
        #region Overrides
        /// <summary>
        /// Hides Control.Focus and moves input focus to the embedded browser instead of the user
        /// control; does nothing if webBrowser is null.
        /// </summary>
        public void Focus()
        {
            if (webBrowser == null) return;
            webBrowser.Focus();
        }
        public void ClientShow()
        {
        }
        public void ClientHide()
        {
            // Unloading through NavigateHome also sets LastUrlNavigated to about:blank. ClientShow
            // does nothing, so the blank page stays until the next Navigate.
            if (m_NavigateBlankOnClientHide) NavigateHome();
        }        
        #endregion Overrides

        public void NavigateHome()
        {
            Navigate("about:blank");
        }

        public delegate void NavigateInvoker(string sURL, int pause);
        /// <summary>
        /// Returns at once. The URL and pause are boxed into an object array and passed, with the
        /// inner_NavigatePause delegate, to ResourceCounter.StartThread.
        /// </summary>
        public void NavigateAsync(string sURL, int pause)
        {
            CommonHandler async = new CommonHandler(inner_NavigatePause);
            object[] param = new object[2] { sURL, pause };
            lanvaria.Service.ResourceCounter.StartThread(async, param);
        }
        /// <summary>
        /// Unpacks the array built by NavigateAsync: slot 0 is the URL and slot 1 a boxed int. The
        /// unboxing cast throws if slot 1 is not an int.
        /// </summary>
        private void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            int pause = (int)param[1];
            NavigatePause(sURL, pause);
        }
        public void NavigatePause(string sURL, int pause)
        {
            // A pause of 0 or less skips the wait and navigates at once.
            if (pause > 0) ClientStatic.Timeout(pause);
            Navigate(sURL);
        }

        private string m_BasicUrl = "";
        /// <summary>
        /// The URL is recorded before navigating, so LastUrlNavigated changes even when the
        /// navigation then fails.
        /// </summary>
        public void Navigate(string sURL)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;
            bool Navigate = true;
            if (Navigate)
            {
                try
                {
                    // This fixed string is sent as extra request headers with this navigation.
                    string headers = "Expires: content=0";
                    CommonHandler ch = new CommonHandler(inner_NavigateWB);
                    object[] param = new object[4] { sURL, "", null, headers };
                    // Invoke runs inner_NavigateWB on the thread that owns the browser and waits
                    // for it, which lets NavigateAsync's worker thread call Navigate. param is
                    // wrapped in another array because Invoke spreads its argument array over the
                    // delegate's parameters. Passing param alone would give four arguments to a
                    // one-parameter delegate.
                    webBrowser.Invoke(ch, new object[] { param });
                }
                catch (Exception ex)
                {
                    // Failures are only logged, including Invoke before the control has a window
                    // handle; the caller gets no exception and no result.
                    ClientStatic.Log("webBrowser", ex);
                }
                catch
                {
                    ClientStatic.Log("webBrowser, BrowserNavigation, Navigate Com Error ");
                }
            }
        }
        /// <summary>
        /// Works like Navigate(string), but the headers come from oHeaders, converted by
        /// Utils.IsNullString with "" as its second argument. On success oHeaders is replaced by
        /// that string; after an exception it keeps its old value.
        /// </summary>
        public void Navigate(string sURL, ref object oHeaders)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;
            bool Navigate = true;
            if (Navigate)
            {
                try
                {                    
                    string headers = Utils.IsNullString(oHeaders, "");
                    CommonHandler ch = new CommonHandler(inner_NavigateWB);
                    object[] param = new object[4] { sURL, "", null, headers };
                    webBrowser.Invoke(ch, new object[] { param });
                    oHeaders = headers;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("webBrowser", ex);
                }
                catch
                {
                    ClientStatic.Log("webBrowser, BrowserNavigation, Navigate Com Error ");
                }
            }            
        }
        /// <summary>
        /// Runs on the browser's thread. The array slots are: 0 URL, 1 target frame name (empty
        /// from both callers), 2 post data (null, so no body is posted), 3 extra headers. Its own
        /// catch logs errors, so nothing comes back through Invoke.
        /// </summary>
        private void inner_NavigateWB(object[] param)
        {
            try
            {
                string url = param[0] as string;
                string targetFrameName = param[1] as string;
                byte[] postData = param[2] as byte[];
                string headers = param[3] as string;

                webBrowser.Navigate(url, targetFrameName, postData, headers);
            }
            catch
            {
                ClientStatic.Log("Browser, BrowserNavigation, Navigate Error ");
            }
        }
        public void Message(string msg)
        {
        }

        #region IClientKeyDown
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
        }
        #endregion 
        #region IoktellMouseWheel
        public void MouseWheelFromMainForm(System.Windows.Forms.MouseEventArgs e)
        {
            //doNothing
        }
        #endregion IoktellMouseWheel
        private void PanelMain_SizeChanged(object sender, System.EventArgs e)
        {
        }

        private void webBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            
        }

        /// <summary>
        /// Cancelling stops the browser from opening its own window; this handler does not open the
        /// link anywhere else.
        /// </summary>
        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //запрет открытия ссылок в новом окне
            e.Cancel = true;
        }

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {

        }

        private void webBrowser_FileDownload(object sender, EventArgs e)
        {
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            m_Page = webBrowser.Document;
        }

        private string m_StatusText = "";
        private string m_LastStatusText = "";
        private void webBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            // Keeps one step of history: the old text moves to m_LastStatusText before the new
            // StatusText is read.
            m_LastStatusText = m_StatusText;
            m_StatusText = webBrowser.StatusText;
        }

        private void webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            
        }
    }
}
