using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using mshtml;

namespace galriTra.Browser
{
    /// <summary>
    ///  обработчик событий документа браузера
    /// </summary>        
    internal class HandleWebBrowserDHTMLEvents : HTMLDocumentEvents2
	{
		/// <summary>
		/// Event sink for HTMLDocumentEvents2. For the handlers that return bool, true lets the
		/// default action go ahead and false cancels it. Only oncontextmenu returns false, so the
		/// page's context menu never opens while this sink is attached.
		/// </summary>
		public HandleWebBrowserDHTMLEvents()
		{
                         
                        }
		
		/// <summary>
		/// Occurs when the element is being activated.
		/// </summary>
		/// <param name="e"></param>
		public void onactivate(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs immediately after a data-bound control acknowledges having changed data in the data source.
		/// </summary>
		/// <param name="e"></param>
		public void onafterupdate(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the document or an element associated with a selection is about to become an activeElement.
		/// </summary>
		/// <param name="e"></param>			
		public bool onbeforeactivate(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when the object ceases to be activeElement.
		/// </summary>
		/// <param name="e"></param>
		public bool onbeforedeactivate(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs before editing on an element is initiated.
		/// </summary>
		/// 
		public void onbeforeeditfocus(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs before data is saved to the data source when a data-bound object is used.
		/// </summary>
		/// <param name="e"></param>			
		public bool onbeforeupdate(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when data changes in the data source bound to the object.
		/// </summary>
		/// <param name="e"></param>
		public  void oncellchange(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// is executed when a mouse single-click event is fired.
		/// </summary>
		/// <param name="e"></param>
		public bool onclick(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// The oncontextmenu event handler receives notifications whenever the user opens the context menu
		/// (usually by right-clicking the mouse in the document area). This event fires before the context menu
		/// is actually displayed, which gives Web authors a chance to cancel the event altogether.
		/// </summary>
		/// <param name="e"></param>			
		public bool oncontextmenu(IHTMLEventObj e)
		{
                            // эта функция вызывается при открытии контекстного меню
                            // если функция возвращает значение false, то меню просто не показываем
                            return false;
                        }
		
		/// <summary>
		/// Occurs when the user is about to make a control selection.
		/// </summary>
		/// <param name="e"></param>
		public bool oncontrolselect(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs periodically as data arrives from data source objects
		/// </summary>
		/// <param name="e"></param>
		public  void ondataavailable(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the data in the data source object has changed
		/// </summary>
		/// <param name="e"></param>
		public void ondatasetchanged(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs to indicate that all data is available from the data source object
		/// </summary>
		/// <param name="e"></param>
		public  void ondatasetcomplete(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user double-clicks the object.
		/// </summary>
		/// <param name="e"></param>			
		public  bool ondblclick(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when activeElement is changed from the current object to another object in the parent document.
		/// </summary>
		/// <param name="e"></param>
		public  void ondeactivate(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs on the source object when the user starts to drag a text selection or selected object.
		/// </summary>
		/// <param name="e"></param>			
		public  bool ondragstart(IHTMLEventObj e)
		{
                            return true;
                        }
		
		
		/// <summary>
		/// Occurs just before data is retrieved from the source object and passed to the data consumer.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onerrorupdate(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs for the participating object before the onfocus event of the object that receives the focus
		/// </summary>
		/// <param name="e"></param>
		public void onfocusin(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs for the participating object before the onblur event of the object that loses the focus
		/// </summary>
		/// <param name="e"></param>
		public  void onfocusout(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user presses the F1 key while the browser is the active window.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onhelp(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// is executed when an HTML element has focus and a keyboard key is becoming depressed.
		/// </summary>
		/// <param name="e"></param>
		public  void onkeydown(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user presses an alphanumeric key.
		/// This event also occurs when the alphanumeric key is held down until keyboard input stops.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onkeypress(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when a key on the keyboard is released.
		/// </summary>
		/// <param name="e"></param>
		public  void onkeyup(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user presses a mouse button. 
		/// </summary>
		/// <param name="e"></param>
		public  void onmousedown(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user moves the mouse.
		/// </summary>
		/// <param name="e"></param>
		public  void onmousemove(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the pointer is moved out of the boundaries of the object.
		/// </summary>
		/// <param name="e"></param>
		public void onmouseout(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user moves the mouse pointer into the object.
		/// </summary>
		/// <param name="e"></param>
		public void onmouseover(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user releases a mouse button.
		/// </summary>
		/// <param name="e"></param>
		public  void onmouseup(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the user rotates the mouse wheel.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onmousewheel(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when a property of the object has changed.
		/// </summary>			
		public  void onpropertychange(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the ready state for the object has changed.
		/// </summary>
		public  void onreadystatechange(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs just before the data source control changes the current row of the object.
		/// </summary>
		public  void onrowenter(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs just before the data source control changes the current row of the object.
		/// </summary>
		/// <param name="e"></param>
		public  bool onrowexit(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs just before the specified row or rows are deleted from the object.
		/// </summary>
		/// <param name="e"></param>
		public void onrowsdelete(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs just after new rows of data become available in the object.
		/// </summary>
		/// <param name="e"></param>
		public  void onrowsinserted(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the selection state of a document changes.
		/// </summary>
		/// <param name="e"></param>
		public void onselectionchange(IHTMLEventObj e)
		{
		}
		
		/// <summary>
		/// Occurs when the selection is initiated.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onselectstart(IHTMLEventObj e)
		{
                            return true;
                        }
		
		/// <summary>
		/// Occurs when the user clicks the Stop button or leaves the Web page.
		/// </summary>
		/// <param name="e"></param>			
		public  bool onstop(IHTMLEventObj e)
		{
                            return true;
                        }
	}

	/// <summary>
	/// User control that wraps a WinForms WebBrowser. Every navigate method records its URL in
	/// m_BasicUrl, which lets webBrowser_Navigating tell navigations made by this code from ones
	/// the page starts itself.
	/// </summary>
	public class BrowserPageNET :  UserControl, IBrowserPage, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
        public delegate void NavigateInvoker(string sURL, int pause, object headers);

		#region Controls
		private System.Windows.Forms.Panel PanelMain;		
		private WebBrowser webBrowser;		
		private System.ComponentModel.Container components;        
        private bool m_NavigateBlankOnClientHide=false;
        private bool m_NavigateToExtDefaultBrowser = false;
        private bool m_HideContextMenu = false;
        /// <summary>
        /// Set by webBrowser_NewWindow and cleared by the next Navigating event.
        /// </summary>
        private bool m_IsNewWindow;
        private string m_LastUrlNavigated = "about:blank";               
        /// <summary>
        /// Empty means no navigation from this code is pending. Every navigate method sets it, and
        /// webBrowser_Navigating clears it when NavigateToExtDefaultBrowser is on.
        /// </summary>
        private string m_BasicUrl = "";

        #endregion

        #region public properties
        // отключение всех сообщений для пользователя и для скрипта
        public bool NavigationSilent
        {
            get{ return true; }
            set {}
        }
        public bool NavigationOffline
        {
            get { return webBrowser.IsOffline; }
            set {  }
        }
        public bool NavigateBlankOnClientHide
        {
            get { return m_NavigateBlankOnClientHide; }
            set { m_NavigateBlankOnClientHide = value; }
        }
        /// <summary>
        /// сохраняет ссылку открытой страницы
        /// </summary>
        public string LastUrlNavigated
        {
            get { return m_LastUrlNavigated; }
        }
        /// <summary>
        /// открывать ссылки, не заданные программно, во внешнем браузере по умолчанию
        /// </summary>
        public bool NavigateToExtDefaultBrowser
        {
            get { return m_NavigateToExtDefaultBrowser; }
            set {  m_NavigateToExtDefaultBrowser=value; }
        }        
        /// <summary>
        /// полный URL ссылка открытой страницы
        /// </summary>
        public string LocationURL 
        {
            // Url is null before the first navigation, and this getter then returns "".
            get { return webBrowser.Url == null ? "" : webBrowser.Url.ToString(); }
        }
        /// <summary>
        /// показывает или скрывает контекстное меню по правой кнопке
        /// </summary>
        public bool HideContextMenu
        {
            get { return m_HideContextMenu; }
            set { m_HideContextMenu = value; }
        }
        #endregion             
        #region public functions
        public BrowserPageNET()
		{
                ClientStatic.Log("Creating browser at browserpage");                

				// Must run before InitializeCustom, which sets options and handlers on the
				// webBrowser created here.
				this.InitializeComponent();
                this.InitializeCustom();
                SetLanguage();
        }
		#region override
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
            // base.Dispose also disposes child controls, including webBrowser through PanelMain.
            base.Dispose( disposing );            
		}        
        #endregion
        public void ClientShow()
        {
        }
        public void ClientHide()
		{
            // Goes through Navigate, so the blank page counts as this code's own navigation and is
            // not sent to the default browser.
            if (m_NavigateBlankOnClientHide) NavigateHome();
        }
		#endregion
		#region  public method
		/// <summary>
		/// переход на пустую страницу
		/// </summary>
		public void NavigateHome()
		{
                Navigate("about:blank");                	                       
        }                
        public void NavigateAsync(string sURL, int pause)
        {
            m_BasicUrl = sURL;
            lanvaria.Objects.CommonHandler thrSync = new CommonHandler(inner_NavigatePause);
            Object[] param = new object[] { sURL, pause,null};

            // Navigate marshals to the UI thread itself, so inner_NavigatePause can run on any
            // thread.
            lanvaria.Service.ResourceCounter.StartThread(thrSync, param);
        }

        public void NavigateAsync(string sURL, int pause, object headers)
        {
            m_BasicUrl = sURL;
            lanvaria.Objects.CommonHandler thrSync = new CommonHandler(inner_NavigatePause);
            Object[] param = new object[] { sURL, pause, headers};

            lanvaria.Service.ResourceCounter.StartThread(thrSync, param);
        }
        
        /// <summary>
        /// Expects { string URL, boxed int pause, headers or null }. A pause that is not a boxed
        /// int throws InvalidCastException here.
        /// </summary>
        void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            int pause = (int)param[1];
            object headers = param[2];
            NavigatePause(sURL, pause, headers);
        }
        /// <summary>
        /// переход на страницу после паузы
        /// </summary>
        /// <param name="sURL">страница</param>
        /// <param name="pause">пауза в мс</param>
        public void NavigatePause(string sURL,int pause,object headers)
        {
            m_BasicUrl = sURL;

            // A pause of zero or less skips the wait.
            if (pause>0) ClientStatic.Timeout(pause);

           // Non-null headers use the overload that sends them; null falls back to the fixed
           // Expires header in Navigate(string).
           if (headers!=null) Navigate(sURL, ref headers);
            else Navigate(sURL);
        }
        /// <summary>
        /// переход без дополнительных заголовков, с учетом опций
        /// </summary>
        /// <param name="sURL">страница</param>        
        public void Navigate(string sURL)
        {
            m_BasicUrl = sURL;
            m_LastUrlNavigated = sURL;

            bool pass = true;

            if (pass)
            {
                try
                {
                    // Passed as the additional request headers for this navigation.
                    string sOptions = "Expires: content=0";

                    lanvaria.Objects.CommonHandler h = new CommonHandler(inner_NavigateWB);
                    // Layout that inner_NavigateWB reads: URL, target frame name (empty means this
                    // control's own frame), post data (null sends no body), and the header string.
                    Object[] param = new object[] { sURL, "", null, sOptions };

                    // Invoke runs the call on the control's UI thread and waits for it to return,
                    // so Navigate can be called from worker threads. It throws while the control
                    // has no window handle; the catch below logs that and the navigation is
                    // dropped.
                    webBrowser.Invoke(h, new Object[] { param });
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
        /// переход с дополнительными заголовками, с учетом опций
        /// </summary>
        /// <param name="sURL">страница</param>
        /// <param name="oHeaders">заголовки</param>
        public void Navigate(string sURL, ref object oHeaders)
        {
            m_BasicUrl = sURL;            
            m_LastUrlNavigated = sURL;
            bool pass = true;
            
            if (pass)
            {
                try
                {
                    // The headers travel as a single string in the header slot of the parameter
                    // array.
                    string sOptions = Utils.IsNullString(oHeaders, "");
                    lanvaria.Objects.CommonHandler h = new CommonHandler(inner_NavigateWB);
                    Object[] param = new object[] { sURL, "", null, sOptions};
                    webBrowser.Invoke(h, new Object[] { param });
                    
                    // The caller's object is replaced with the string that was sent. If Invoke
                    // throws, this line is skipped and oHeaders keeps its original value.
                    oHeaders = sOptions;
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
        /// Runs on the UI thread through Navigate and expects the four-element array built there.
        /// An element of the wrong type becomes null through "as", and any exception is only
        /// logged.
        /// </summary>
        void inner_NavigateWB(object[] param)
        {
            try
            {
                string sURL = param[0] as string;
                string targetFrame = param[1] as string;
                byte[] postData = param[2] as byte[];
                string sOptions = param[3] as string; ;
                if(m_NavigateToExtDefaultBrowser)
                    webBrowser.Navigate(sURL, targetFrame, postData, sOptions);
                else
                    webBrowser.Navigate(sURL, targetFrame, postData, sOptions);
            }
            catch
            {
                ClientStatic.Log("Browser, BrowserNavigation, Navigate Error ");
            }
        }

        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            
        }

        public void MouseWheelFromMainForm(System.Windows.Forms.MouseEventArgs e)
        {
            
        }
        #endregion

        #region private functions
        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserPage));
            this.PanelMain = new System.Windows.Forms.Panel();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.PanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // PanelMain
            // 
            this.PanelMain.Controls.Add(this.webBrowser);
            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location = new System.Drawing.Point(0, 0);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(656, 432);
            this.PanelMain.TabIndex = 2;
            this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(656, 432);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser.TabIndex = 0;
            // 
            // BrowserPage
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelMain);
            this.Name = "BrowserPage";
            this.Size = new System.Drawing.Size(656, 432);
            this.PanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        void InitializeCustom()
        {         
            webBrowser.ScrollBarsEnabled = true;
            webBrowser.ScriptErrorsSuppressed = false;            
            webBrowser.WebBrowserShortcutsEnabled = true;
            
            webBrowser.IsWebBrowserContextMenuEnabled = true;
            // Dropping a file or link onto the control does not navigate it.
            webBrowser.AllowWebBrowserDrop = false;
            
            webBrowser.AllowNavigation = true;
            webBrowser.FileDownload+=new EventHandler(webBrowser_FileDownload);
            webBrowser.Navigated+=new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
            // Together with the Navigating handler below, this drives the new-window and
            // external-browser routing in webBrowser_Navigating.
            webBrowser.NewWindow+=new System.ComponentModel.CancelEventHandler(webBrowser_NewWindow);
            webBrowser.Navigating+=new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            webBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(webBrowser_ProgressChanged);
        }
        private void SetLanguage()
        {        
        }        
        #endregion
        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {

        }    
        /// <summary>
        /// Decides, for each Navigating event, whether the page loads in this control. A pending
        /// new-window request takes priority. Otherwise, with NavigateToExtDefaultBrowser on, a
        /// page loads here only right after a navigate method has set m_BasicUrl.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // The new-window target is cancelled and sent again through Navigate. Navigate sets
            // m_BasicUrl, so the external-browser check below lets the repeat load here.
            if (m_IsNewWindow)
            {
                // Cleared before sending again, or the repeated navigation would come back into
                // this branch and loop.
                m_IsNewWindow = false;
                e.Cancel = true;
                this.Navigate(e.Url.ToString());
                return;
            }
            if (m_NavigateToExtDefaultBrowser)
            {                
                // Empty means the target came from the page, not from a navigate method, so it
                // opens in the default browser.
                if (m_BasicUrl == "")
                {                    
                    e.Cancel = true;
                    String url = e.Url.ToString();
                    ClientStatic.BrowseWeb(url);                                        
                }
                // Cleared after every check, so only the first Navigating event after a navigate
                // call loads here; any later one, such as a link click, goes out. With the option
                // off, m_BasicUrl keeps the last requested URL.
                m_BasicUrl = "";                
            }
        }
        /// <summary>
        /// Cancels the new-window request and, when the active link has a target, marks the next
        /// Navigating event and starts that navigation in this control.
        /// </summary>
        private void webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {            
            e.Cancel = true;
            HtmlElement link = webBrowser.Document == null ? null : webBrowser.Document.ActiveElement;
            string url = link == null ? "" : Utils.IsNullString(link.GetAttribute("href"), "");
            m_IsNewWindow = url != "";
            if (m_IsNewWindow) webBrowser.Navigate(url);
        }
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }
        private void webBrowser_FileDownload(object sender, EventArgs e)
        {
        }
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void webBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {            

        }        
    }
}
