/*
 * A user control that wraps an Awesomium web view, loads URLs on request, and keeps a context menu
 * and a persisted zoom level in step with it. Navigation requests may come from any thread:
 * NavigateAsync hands the work to a worker, NavigatePause optionally waits, and both Navigate
 * overloads marshal the load onto the view's thread with Invoke. There, inner_NavigateAwe adds a
 * scheme when needed and sets Source. Zoom lives under the registry key "browsercontrolzoom":
 * ClientShow and the step handlers read it, and SetZoom writes it and updates the preset check
 * marks. The constructor must run InitializeComponent before InitializeCustom and SetLanguage,
 * because both act on the controls it creates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using AxSHDocVw;
using mshtml;
using System.Windows;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra.Browser
{
    public partial class BackBrowserControlAwe : UserControl, IBackBrowserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        public BackBrowserControlAwe()
        {
            // Order matters: the designer controls must exist before events are wired and before
            // captions are localized.
            ClientStatic.Log("Creating browser at backbrowsercontrol");
            InitializeComponent();
            InitializeCustom();
            SetLanguage();
            // Replaces the LightSteelBlue set by the designer with the client's main colour.
            this.Tab.BackColor = ClientColors.c_DefaultMainColor;
        }
        public Color TabColor
        {
            get
            {
                return this.Tab.BackColor;
            }
            set
            {
                this.Tab.BackColor = value;
            }
        }
        public string TabCaption
        {
            get
            {
                return this.Tab.Caption;
            }
            set
            {
                this.Tab.Caption = value;
            }
        }

        /// <summary>
        /// Fixed value; the setter discards whatever is assigned.
        /// </summary>
        public bool NavigationSilent
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Fixed value; the setter discards whatever is assigned.
        /// </summary>
        public bool NavigationOffline
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        private bool m_NavigateBlankOnClientHide = false;
        /// <summary>
        /// When true, ClientHide loads about:blank so the hidden view stops showing its page.
        /// </summary>
        public bool NavigateBlankOnClientHide
        {
            set { m_NavigateBlankOnClientHide = value; }
            get { return m_NavigateBlankOnClientHide; }
        }

        private string m_LastUrlNavigated = "about:blank";
        public string LastUrlNavigated
        {
            get { return m_LastUrlNavigated; }
        }
        public string LocationURL
        {
            get { return aweBrowser.Source.ToString(); }
        }




        #region ClientMethods

        /// <summary>
        /// Reapplies the persisted zoom each time the control is shown, so the view and the check
        /// marks match the registry, with 100 when no value is stored.
        /// </summary>
        public void ClientShow()
        {
            int zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
            SetZoom(zoom);
        }
        private string m_BasicUrl = "";
        public void ClientHide()
        {
            if (m_NavigateBlankOnClientHide)
                this.NavigateHome();
        }


        public void NavigateHome()
        {
            Navigate("about:blank");
        }

        /// <summary>Фокус элементу управления</summary>
        public new void Focus()
        {
            if (aweBrowser == null) return;
            aweBrowser.Focus();
        }

        /// <summary>Передача произвольного сообщения элементу управления браузера</summary>
        public void Message(string msg)
        {
        }

        public delegate void NavigateInvoker(string sURL, int pause);


        /// <summary>
        /// Packs the URL and pause into an object array for ResourceCounter.StartThread, so the
        /// caller returns at once and the wait happens off the calling thread.
        /// </summary>
        public void NavigateAsync(string sURL, int pause)
        {
            ResourceCounter.StartThread(new lanvaria.Objects.CommonHandler(inner_NavigatePause), new object[] { sURL, pause });
        }
        private void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            int pause = (int)param[1];
            NavigatePause(sURL, pause);
        }
        /// <summary>
        /// Waits through ClientStatic.Timeout only for a positive pause; zero or a negative value
        /// navigates immediately.
        /// </summary>
        public void NavigatePause(string sURL, int pause)
        {
            if (pause > 0) ClientStatic.Timeout(pause);
            this.Navigate(sURL);

        }

        /// <summary>
        /// Both fields are updated even when the load itself is later skipped or fails.
        /// </summary>
        public void Navigate(string sURL)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;
            bool DoNotIgnoreNavigation = true;
            if (DoNotIgnoreNavigation == true)
            {
                try
                {
                    // Headers are packed with the URL into one array, because CommonHandler takes
                    // a single object[] argument.
                    string oHeaders = "Expires: content=0";
                    object[] callParams = { sURL, oHeaders };
                    lanvaria.Objects.CommonHandler nHandl = new lanvaria.Objects.CommonHandler(inner_NavigateAwe);
                    // Invoke runs inner_NavigateAwe synchronously on the view's thread, which
                    // makes calls from worker threads workable; if the handle does not exist yet,
                    // the request is dropped without a log entry.
                    if (aweBrowser.IsHandleCreated)
                        aweBrowser.Invoke(nHandl, new object[] { callParams });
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
        /// Same flow as the overload above, but caller-supplied headers are converted to a string,
        /// with null becoming "", and that string is written back through the ref parameter once
        /// the invoke returns without throwing.
        /// </summary>
        public void Navigate(string sURL, ref object oHeaders)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;
            bool DoNotIgnoreNavigation = true;
            if (DoNotIgnoreNavigation == true)
            {
                try
                {
                    string headers = lanvaria.Objects.Utils.IsNullString(oHeaders, "");
                    object[] callParams = { sURL, headers };
                    lanvaria.Objects.CommonHandler nHandl = new lanvaria.Objects.CommonHandler(inner_NavigateAwe);
                    if (aweBrowser.IsHandleCreated)
                        aweBrowser.Invoke(nHandl, new object[] { callParams });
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
        /// Runs on the view's thread; any failure, such as a malformed URI, is logged with the
        /// requested URL rather than thrown.
        /// </summary>
        private void inner_NavigateAwe(object[] param)
        {
            string url = "";
            try
            {
                url = param[0] as string;
                object oHeaders = param[1];

                string sSource;
                sSource = url;


                int ix1;
                int ix2;
                ix1 = sSource.IndexOf(":");
                ix2 = sSource.IndexOf("?");
                if (ix2 < 0) ix2 = sSource.Length;
                if (ix1 < 0 || ix1 > ix2)
                {
                    sSource = "http://" + sSource;
                }
                this.aweBrowser.Source = new Uri(sSource);
            }
            catch (Exception exc)
            {
                ClientStatic.Log(string.Format("Browser. Navigation Error '{0}'. {1}", url, exc.Message));
            }
        }




        #endregion

        #region IClientControl Members


        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        #endregion

        #region IoktellMouseWheel Members

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
        }

        #endregion

        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {

        }

        private void aweBrowser_AddressChanged(object sender, Awesomium.Core.UrlEventArgs e)
        {
        }

        private void aweBrowser_TargetURLChanged(object sender, Awesomium.Core.UrlEventArgs e)
        {
        }

        private void aweBrowser_LoadingFrameFailed(object sender, Awesomium.Core.LoadingFrameFailedEventArgs e)
        {
        }

        private void aweBrowser_LoadingFrameComplete(object sender, Awesomium.Core.FrameEventArgs e)
        {
        }

        private void aweBrowser_LoadingFrame(object sender, Awesomium.Core.LoadingFrameEventArgs e)
        {
        }

        private void aweBrowser_DocumentReady(object sender, Awesomium.Core.UrlEventArgs e)
        {
        }

        /// <summary>
        /// Modal handling means the credentials are supplied before the handler returns; the dialog
        /// is titled with "host:port" and the realm, and any result other than OK cancels the
        /// request.
        /// </summary>
        private void aweBrowser_LoginRequest(object sender, Awesomium.Core.LoginRequestEventArgs e)
        {
            e.Handled = Awesomium.Core.EventHandling.Modal;
            string username = "";
            string password = "";
            DialogResult res = lanvariaMB.ShowLogin(string.Format("{0}:{1}", e.Info.Host, e.Info.Port), e.Info.Realm, ref username, ref password);
            if (res == DialogResult.OK)
            {
                e.Username = username;
                e.Password = password;
                return ;
            }
            else
                e.Cancel = true;

        }


        private void aweBrowser_Crashed(object sender, Awesomium.Core.CrashedEventArgs e)
        {
        }

        private void aweBrowser_CertificateError(object sender, Awesomium.Core.CertificateErrorEventArgs e)
        {
        }

        /// <summary>
        /// Instead of closing anything, a page's request to close its window just clears the view
        /// to about:blank.
        /// </summary>
        private void aweBrowser_WindowClose(object sender, Awesomium.Core.WindowCloseEventArgs e)
        {
            this.Navigate("about:blank");
        }

        /// <summary>
        /// Pop-ups are never given their own view: creation is cancelled and the target URL is
        /// loaded in this view through Navigate.
        /// </summary>
        private void aweBrowser_ShowCreatedWebView(object sender, Awesomium.Core.ShowCreatedWebViewEventArgs e)
        {
            e.Cancel = true;
            string src = e.OpenerURL.ToString();
            string dst = e.TargetURL.ToString();
            this.Navigate(dst);
        }
        /// <summary>
        /// Marking the event handled suppresses the default menu. Stop appears only while a load is
        /// in progress, and the link items appear only when a link is under the cursor. The first
        /// separator shows if Stop or the link items are visible. MousePosition is in screen
        /// coordinates, which is what ContextMenuStrip.Show expects.
        /// </summary>
        private void aweBrowser_ShowContextMenu(object sender, Awesomium.Core.ContextMenuEventArgs e)
        {
            e.Handled = true;
            this.miStop.Visible = aweBrowser.IsNavigating || aweBrowser.IsLoading;
            this.miOpen.Visible = aweBrowser.HasTargetURL;
            this.miOpenNewWindow.Visible = aweBrowser.HasTargetURL;
            this.miCopyLink.Visible = aweBrowser.HasTargetURL;
            this.miLine1.Visible = miStop.Visible | miOpenNewWindow.Visible;
            this.miBack.Enabled = aweBrowser.CanGoBack();
            this.miForward.Enabled = aweBrowser.CanGoForward();
            this.miLine2.Visible = true;
            this.miScale.Visible = true;
            menu.Show(new System.Drawing.Point(MousePosition.X, MousePosition.Y));
        }
        private void miOpen_Click(object sender, EventArgs e)
        {
            // TargetURL is the link that was under the cursor when the menu opened; it is loaded
            // here in the same view.
            string dst = aweBrowser.TargetURL.ToString();
            this.Navigate(dst);
        }

        private void miOpenNewWindow_Click(object sender, EventArgs e)
        {
            // Hands the link to ClientStatic.BrowseWeb instead of loading it in this control.
            ClientStatic.BrowseWeb(aweBrowser.TargetURL.ToString());
        }

        private void miStop_Click(object sender, EventArgs e)
        {
            aweBrowser.Stop();
        }

        private void miCopyLink_Click(object sender, EventArgs e)
        {
            aweBrowser.CopyLinkAddress();
        }

        private void miBack_Click(object sender, EventArgs e)
        {
            aweBrowser.GoBack();
        }

        private void miForward_Click(object sender, EventArgs e)
        {
            aweBrowser.GoForward();
        }

        private void miReload_Click(object sender, EventArgs e)
        {
            aweBrowser.Reload(false);
        }

        /// <summary>
        /// The Tag string, such as "140", is converted with 100 as the fallback value.
        /// </summary>
        private void miScaleX_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi=sender as ToolStripMenuItem;
            if (tsmi == null)
                return;
            int zoom = Utils.IsNullInt(tsmi.Tag, 100);
            SetZoom(zoom);
        }
        /// <summary>
        /// Steps from the persisted value, not from aweBrowser.Zoom, in 20-point steps that stop at
        /// 40, for example 100→80→60→40 and then no change.
        /// </summary>
        private void miScaleLow_Click(object sender, EventArgs e)
        {
            int zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
            if (zoom <= 40)
                return;
            zoom -= 20;
            SetZoom(zoom);
        }

        /// <summary>
        /// Mirror of the step down: 180→200, and at 200 or above nothing happens.
        /// </summary>
        private void miScaleHigh_Click(object sender, EventArgs e)
        {
            int zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
            if (zoom >= 200)
                return;
            zoom += 20;
            SetZoom(zoom);

        }
        /// <summary>
        /// Applies the zoom to the view, persists it, clears all nine checks and then checks the
        /// nearest preset. Values below 50 map to 40%, each 20-point band maps to its preset (for
        /// example 91–110 maps to 100%), and anything above 190 maps to 200%, so 250 checks 200%.
        /// </summary>
        private void SetZoom(int zoom)
        {
            aweBrowser.Zoom = zoom;
            ClientStatic.Registry_Set("browsercontrolzoom", zoom);
            miScale40.Checked = miScale60.Checked = miScale80.Checked = miScale100.Checked = miScale120.Checked = miScale140.Checked = miScale160.Checked = miScale180.Checked = miScale200.Checked = false;
            if (zoom < 50)
                miScale40.Checked = true;
            else if (zoom <= 70)
                miScale60.Checked = true;
            else if (zoom <= 90)
                miScale80.Checked = true;
            else if (zoom <= 110)
                miScale100.Checked = true;
            else if (zoom <= 130)
                miScale120.Checked = true;
            else if (zoom <= 150)
                miScale140.Checked = true;
            else if (zoom <= 170)
                miScale160.Checked = true;
            else if (zoom <= 190)
                miScale180.Checked = true;
            else
                miScale200.Checked = true;
        }
        /// <summary>
        /// Events are wired here rather than in the designer file. The menu is also assigned as
        /// ContextMenuStrip, while the ShowContextMenu handler sets visibility and shows it itself.
        /// </summary>
        private void InitializeCustom()
        {
            aweBrowser.BorderStyle = BorderStyle.None;
            this.aweBrowser.AddressChanged += new Awesomium.Core.UrlEventHandler(this.aweBrowser_AddressChanged);
            this.aweBrowser.CertificateError += new Awesomium.Core.CertificateErrorEventHandler(this.aweBrowser_CertificateError);
            this.aweBrowser.Crashed += new Awesomium.Core.CrashedEventHandler(this.aweBrowser_Crashed);
            this.aweBrowser.DocumentReady += new Awesomium.Core.UrlEventHandler(this.aweBrowser_DocumentReady);
            this.aweBrowser.LoadingFrame += new Awesomium.Core.LoadingFrameEventHandler(this.aweBrowser_LoadingFrame);
            this.aweBrowser.LoadingFrameComplete += new Awesomium.Core.FrameEventHandler(this.aweBrowser_LoadingFrameComplete);
            this.aweBrowser.LoadingFrameFailed += new Awesomium.Core.LoadingFrameFailedEventHandler(this.aweBrowser_LoadingFrameFailed);
            this.aweBrowser.TargetURLChanged += new Awesomium.Core.UrlEventHandler(this.aweBrowser_TargetURLChanged);
            this.aweBrowser.WindowClose += new Awesomium.Core.WindowCloseEventHandler(this.aweBrowser_WindowClose);
            this.aweBrowser.LoginRequest += new Awesomium.Core.LoginRequestEventHandler(this.aweBrowser_LoginRequest);
            this.aweBrowser.ContextMenuStrip = this.menu;
            this.aweBrowser.ShowContextMenu += new Awesomium.Core.ShowContextMenuEventHandler(this.aweBrowser_ShowContextMenu);
            this.aweBrowser.ShowCreatedWebView += new Awesomium.Core.ShowCreatedWebViewEventHandler(this.aweBrowser_ShowCreatedWebView);
        }

        /// <summary>
        /// Overwrites the '#'-prefixed designer texts with localized strings, with the Russian text
        /// as the fallback for each key; the percentage items keep their designer text.
        /// </summary>
        private void SetLanguage()
        {
            this.Tab.Caption = Lang.Get("cli.mainform.header.help", "Справка");
            this.miStop.Text = Lang.Get("cli.buttons.stopload", "Остановить загрузку");
            this.miOpen.Text = Lang.Get("cli.buttons.open", "Открыть");
            this.miOpenNewWindow.Text = Lang.Get("cli.buttons.opennewwindow", "Открыть в новом окне");
            this.miCopyLink.Text = Lang.Get("cli.buttons.copylink", "Копировать адрес ссылки");
            this.miBack.Text = Lang.Get("cli.buttons.goback", "Назад");
            this.miForward.Text = Lang.Get("cli.buttons.goforward", "Вперед");
            this.miReload.Text = Lang.Get("cli.buttons.reload", "Перезагрузить");
            this.miScale.Text = Lang.Get("cli.buttons.zoom", "Масштаб");
            this.miScaleLow.Text = Lang.Get("cli.buttons.zoomdown", "Уменьшить");
            this.miScaleHigh.Text = Lang.Get("cli.buttons.zoomup", "Увеличить");
        }
    }

}
