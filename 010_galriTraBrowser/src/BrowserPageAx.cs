/*
 * Wraps the ActiveX WebBrowser control as a user control that serves the client's browser-page
 * interfaces. The control sits inside PanelMain with a 2-pixel overhang on every side. Every
 * navigation entry point funnels into inner_Navigate, which Browser.Invoke runs on the control's
 * thread with its arguments packed in an object array. m_BasicUrl marks navigations started
 * through these methods, so that Browser_BeforeNavigate2 can send other navigations to the
 * external browser when NavigateToExtDefaultBrowser is on. After each completed document a fresh
 * DHTML event sink is attached through a COM connection point, which icp and cookie track.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AxSHDocVw;
using lanvaria.Objects;
using lanvaria.Service;

namespace galriTra.Browser
{
	/// <summary>
	/// Сводное описание для BrowserPageAx.
	/// </summary>
	public class BrowserPageAx : System.Windows.Forms.UserControl, IBrowserPage, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		private AxSHDocVw.AxWebBrowser Browser;
		private System.Windows.Forms.Panel PanelMain;
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// When true, ClientHide replaces the current page with about:blank.
        /// </summary>
        private bool m_NavigateBlankOnClientHide;
        /// <summary>
        /// When true, navigations not started through this class's Navigate methods are cancelled
        /// and opened through ClientStatic.BrowseWeb, and inner_Navigate calls Navigate2 instead of
        /// Navigate.
        /// </summary>
        private bool m_NavigateToExtDefaultBrowser;
        private bool m_HideContextMenu;

        /// <summary>
        /// Updated only after a Navigate call reaches the control without throwing; it starts as
        /// about:blank.
        /// </summary>
        private string m_LastUrlNavigated = "about:blank";

        /// <summary>
        /// Connection point for the current document's HTMLDocumentEvents2, kept so the sink can be
        /// unadvised on the next DocumentComplete; cookie is the advise token, and -1 means no sink
        /// is attached.
        /// </summary>
        System.Runtime.InteropServices.UCOMIConnectionPoint icp;
        int cookie = -1;

		/// <summary>
		/// InitializeComponent must run first because InitializeCustom reparents and configures the
		/// Browser it creates.
		/// </summary>
		public BrowserPageAx()
		{
            ClientStatic.Log("Creating browser at browserpage");
      
  			//
			// Требуется для поддержки конструктора Windows.Forms
			//
			InitializeComponent();
            InitializeCustom();
            SetLanguage();  
        }

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

		    // Browser is released even when disposing is false, and a failure during release is
		    // only logged, so base.Dispose still runs.
		    try
		    {
			    if (Browser != null)
			    {
			        Browser.Dispose();
			        Browser = null;
			    }
		    }
		    catch (Exception err)
		    {
		        ClientStatic.Log("_ClientBrowser, Dispose", err);
		    }

		    base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором компонентов

		/// <summary>
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowserPage));
			this.Browser = new AxSHDocVw.AxWebBrowser();
			this.PanelMain = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.Browser)).BeginInit();
			this.SuspendLayout();
			// 
			// Browser
			// 
			this.Browser.Enabled = true;
			this.Browser.Location = new System.Drawing.Point(96, 112);
			this.Browser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("Browser.OcxState")));
			this.Browser.Size = new System.Drawing.Size(300, 150);
			this.Browser.TabIndex = 1;
			this.Browser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.Browser_DocumentComplete);
			// 
			// PanelMain
			// 
			this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelMain.Location = new System.Drawing.Point(0, 0);
			this.PanelMain.Name = "PanelMain";
			this.PanelMain.Size = new System.Drawing.Size(656, 432);
			this.PanelMain.TabIndex = 2;
			this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
			// 
			// BrowserPage
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.PanelMain);
			this.Controls.Add(this.Browser);
			this.Name = "BrowserPage";
			this.Size = new System.Drawing.Size(656, 432);
			((System.ComponentModel.ISupportInitialize)(this.Browser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region INIT
		void InitializeCustom()
		{
			// The -2,-2 position, combined with PanelMain_SizeChanged making the control 4 pixels
			// larger than the panel, pushes a 2-pixel strip on every side outside the panel's
			// visible area.
			Browser.Parent = PanelMain;
			Browser.Top = -2;
			Browser.Left = -2;
			
			// These are the same flags that NavigationSilent and NavigationOffline read and write;
			// BeforeNavigate2 is hooked here rather than in the designer code.
			Browser.Silent = true;
			Browser.Offline = true;
			Browser.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(Browser_BeforeNavigate2);
		}

	    void SetLanguage()
	    {

	    }
		#endregion

		#region Свойства

        public bool NavigationSilent
        {
            get { return Browser.Silent; }
            set { Browser.Silent = value; }
        }

        public bool NavigationOffline
        {
            get { return Browser.Offline; }
            set { Browser.Offline = value; }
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

	    /// <summary>
	    /// Read straight from the control, so it can differ from LastUrlNavigated once the page
	    /// navigates on its own.
	    /// </summary>
	    public string LocationURL
	    {
	        get { return Browser.LocationURL; }
	    }

        public bool HideContextMenu
        {
            get { return m_HideContextMenu; }
            set { m_HideContextMenu = value; }
        }
		#endregion

        #region Client visibility event methods

        public void ClientShow()
        {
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

		public void  NavigateHome()
		{
			Navigate("about:blank");
		}


        private string m_BasicUrl = "";
        /// <summary>
        /// Only the URL and the pause are packed and slot 2 stays null, so NavigatePause ends up in
        /// the header-less Navigate.
        /// </summary>
        public void NavigateAsync(string sURL, int pause)
        {
            m_BasicUrl = sURL;
            CommonHandler pTerm = new CommonHandler(inner_NavigatePause);

            object[] param = new object[3];
            param[0] = sURL;
            param[1] = pause;
            // inner_NavigatePause is the entry point handed to ResourceCounter.StartThread, and it
            // unpacks exactly this three-slot layout.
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
            CommonHandler pTerm = new CommonHandler(inner_NavigatePause);
            
            object[] param = new object[3];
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
            // A pause of zero or less skips the wait; non-null headers select the overload that
            // passes them on to the control.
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
			try
			{
				object oTargetFrameName = new object();
				oTargetFrameName = 12;
			    object oPostData = new object();
			    object oHeaders = new object();
                object js = new object();
				js = "Expires: content=0";
                CommonHandler pInvokeDelegate = new CommonHandler(inner_Navigate);
                // inner_Navigate hands slots 1 to 4 to the control in order after the URL, so the
                // Expires string in slot 4 arrives as the control's last (headers) argument and
                // the two empty objects fill the middle positions.
                object[] param = new object[]{sURL, oTargetFrameName, oPostData, oHeaders, js};
                // Control.Invoke runs inner_Navigate on the thread that owns the browser and
                // blocks until it returns, so this works from a non-UI thread and param holds the
                // updated values afterwards.
                Browser.Invoke(pInvokeDelegate, new object[]{param});

			    // inner_Navigate logs its own COM failures without rethrowing, so a URL can be
			    // recorded here even when the control rejected it.
			    m_LastUrlNavigated = sURL;
			}

			catch (Exception exs)
			{
				ClientStatic.Log("Browser", exs);
			}
			catch 
			{
				// The parameterless catch also covers exceptions that do not derive from
				// Exception, and logs only a fixed line for them.
				ClientStatic.Log("Browser, BrowserNavigation, Navigate Com Error ");
			}
		}

		/// <summary>
		/// Перейти на URL адрес.
		/// </summary>
		/// <param name="sURL">URL адрес</param>
		/// <paramref name="oHeaders">Хидеры запроса</paramref>
        public void Navigate(string sURL, ref object oHeaders)
		{
            m_BasicUrl = sURL;
			try
			{
				object oTargetFrameName = new object();
				oTargetFrameName = 12;
				object oPostData = new object();
				object js = new object();

                CommonHandler pInvokeDelegate = new CommonHandler(inner_Navigate);
                object[] param = new object[]{sURL, oTargetFrameName, oPostData, js, oHeaders};
                Browser.Invoke(pInvokeDelegate, new object[]{param});
                // inner_Navigate writes the by-ref arguments back into param, so whatever the
                // control left in the headers argument is returned to the caller.
                oHeaders = param[4];

				m_LastUrlNavigated = sURL;
			}
			catch (Exception exs)
			{
				ClientStatic.Log("Browser", exs);
			}
			catch 
			{
				ClientStatic.Log("Browser, BrowserNavigation, Navigate Com Error ");
			}
		}


        private void inner_Navigate(object[] param)
        {
            try
            {
                string sURL = param[0] as string;
                object oTargetFrameName = param[1];
                object oPostData = param[2];
                object js = param[3];
                object oHeaders = param[4];

                // In external-browser mode the URL goes through Navigate2, which takes it as an
                // object; otherwise the string overload is used. Both receive the same four by-ref
                // arguments.
                if (m_NavigateToExtDefaultBrowser)
                {
                    object NavigateCmd = sURL;

                    Browser.Navigate2(ref NavigateCmd, ref oTargetFrameName, ref oPostData, ref js, ref oHeaders);
                }
                else
                {
                    Browser.Navigate(sURL, ref oTargetFrameName, ref oPostData, ref js, ref oHeaders);
                }

                // These copies are what let Navigate(string, ref object) see changes the control
                // made to its arguments.
                param[1] = oTargetFrameName;
                param[2] = oPostData;
                param[3] = js;
                param[4] = oHeaders;
            }
            catch
            {
                // A failure is only logged, so the calling Navigate returns normally and still
                // records LastUrlNavigated.
                ClientStatic.Log("Browser, BrowserNavigation, Navigate Com Error ");
            }
        }
		#endregion

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            
        }

        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {
            // With the -2,-2 offset, the browser hides 2 pixels on each side; for example, a
            // 656x432 panel gives a 660x436 browser.
            Browser.Width = PanelMain.Width + 4;
            Browser.Height = PanelMain.Height + 4;
        }

        private void Browser_DocumentComplete(object sender, DWebBrowserEvents2_DocumentCompleteEvent e)
        {
            try
            {
                // The previous document's sink is released before a new one is attached, and
                // cookie goes back to -1 so a failure below can't unadvise the same token twice.
                if (cookie != -1)
                {
                    icp.Unadvise(cookie);
                    cookie = -1;
                }
                
                // If the document does not implement the connection-point container, the cast
                // throws and the error is only logged, leaving no sink attached.
                System.Runtime.InteropServices.UCOMIConnectionPointContainer cpc = (System.Runtime.InteropServices.UCOMIConnectionPointContainer)Browser.Document;
                Guid g = typeof(mshtml.HTMLDocumentEvents2).GUID;
                cpc.FindConnectionPoint(ref g, out icp);
                icp.Advise(new HandleWebBrowserDHTMLEvents(), out cookie);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("BrowserControl, Browser_DocumentComplete", ex);
            }
        }

        private void Browser_BeforeNavigate2(object sender, DWebBrowserEvents2_BeforeNavigate2Event e)
        {
            // m_BasicUrl is non-empty only after a Navigate method ran, so an empty value means
            // the page started this navigation; it is cancelled and opened with
            // ClientStatic.BrowseWeb. Clearing the value lets only the first navigation after each
            // Navigate call through.
            if (m_NavigateToExtDefaultBrowser)
            {
                if (m_BasicUrl == "")
                {
                    e.cancel = true;

                    string s = e.uRL.ToString();
                    ClientStatic.BrowseWeb(s);
                }

                m_BasicUrl = "";
            }
        }

        public delegate void NavigateInvoker(string sURL, int pause, object headers);
	}
}
