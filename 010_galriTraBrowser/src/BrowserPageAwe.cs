using System;
using System.Collections.Generic;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;

using Awesomium.Core;

namespace galriTra.Browser
{
	public class BrowserPageAwe : UserControl, IBrowserPage, IClientControl, IClientKeyDown, IoktellMouseWheel
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The order matters: InitializeComponent creates the controls that InitializeCustom
		/// subscribes to and SetLanguage relabels, so calling either of those first would hit null
		/// fields.
		/// </summary>
		public BrowserPageAwe()
		{
			ClientStatic.Log("Creating browser at browserpage");
			InitializeComponent();
			InitializeCustom();
			SetLanguage();
		}

		/// <summary>
		/// The WebControl and the context menu were constructed with the components container, so
		/// disposing it also releases them.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PanelMain = new System.Windows.Forms.Panel();
			this.aweBrowser = new Awesomium.Windows.Forms.WebControl(this.components);
			this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miStop = new System.Windows.Forms.ToolStripMenuItem();
			this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.miOpenNewWindow = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopyLink = new System.Windows.Forms.ToolStripMenuItem();
			this.miLine1 = new System.Windows.Forms.ToolStripSeparator();
			this.miBack = new System.Windows.Forms.ToolStripMenuItem();
			this.miForward = new System.Windows.Forms.ToolStripMenuItem();
			this.miReload = new System.Windows.Forms.ToolStripMenuItem();
			this.miLine2 = new System.Windows.Forms.ToolStripSeparator();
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
			this.PanelMain.SuspendLayout();
			this.menu.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelMain
			// 
			this.PanelMain.Controls.Add( this.aweBrowser );
			this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelMain.Location = new System.Drawing.Point( 0, 0 );
			this.PanelMain.Name = "PanelMain";
			this.PanelMain.Size = new System.Drawing.Size( 656, 432 );
			this.PanelMain.TabIndex = 2;
			this.PanelMain.SizeChanged += new System.EventHandler( this.PanelMain_SizeChanged );
			// 
			// aweBrowser
			// 
			this.aweBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.aweBrowser.Location = new System.Drawing.Point( 0, 0 );
			this.aweBrowser.Size = new System.Drawing.Size( 656, 432 );
			this.aweBrowser.TabIndex = 0;
			// 
			// menu
			// 
			this.menu.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.miStop,
            this.miOpen,
            this.miOpenNewWindow,
            this.miCopyLink,
            this.miLine1,
            this.miBack,
            this.miForward,
            this.miReload,
            this.miLine2,
            this.miScale} );
			this.menu.Name = "menu";
			this.menu.Size = new System.Drawing.Size(225, 192);
			// 
			// miStop
			// 
			this.miStop.Name = "miStop";
			this.miStop.Size = new System.Drawing.Size(224, 22);
			this.miStop.Text = "#Остановить загрузку";
			this.miStop.Click += new System.EventHandler( this.miStop_Click );
			// 
			// miOpen
			// 
			this.miOpen.Name = "miOpen";
			this.miOpen.Size = new System.Drawing.Size(224, 22);
			this.miOpen.Text = "#Открыть";
			this.miOpen.Click += new System.EventHandler( this.miOpen_Click );
			// 
			// miOpenNewWindow
			// 
			this.miOpenNewWindow.Name = "miOpenNewWindow";
			this.miOpenNewWindow.Size = new System.Drawing.Size(224, 22);
			this.miOpenNewWindow.Text = "#Открыть в новом окне";
			this.miOpenNewWindow.Click += new System.EventHandler( this.miOpenNewWindow_Click );
			// 
			// miCopyLink
			// 
			this.miCopyLink.Name = "miCopyLink";
			this.miCopyLink.Size = new System.Drawing.Size(224, 22);
			this.miCopyLink.Text = "#Копировать адрес ссылки";
			this.miCopyLink.Click += new System.EventHandler( this.miCopyLink_Click );
			// 
			// miLine1
			// 
			this.miLine1.Name = "miLine1";
			this.miLine1.Size = new System.Drawing.Size(221, 6);
			// 
			// miBack
			// 
			this.miBack.Name = "miBack";
			this.miBack.Size = new System.Drawing.Size(224, 22);
			this.miBack.Text = "#Назад";
			this.miBack.Click += new System.EventHandler( this.miBack_Click );
			// 
			// miForward
			// 
			this.miForward.Name = "miForward";
			this.miForward.Size = new System.Drawing.Size(224, 22);
			this.miForward.Text = "#Вперед";
			this.miForward.Click += new System.EventHandler( this.miForward_Click );
			// 
			// miReload
			// 
			this.miReload.Name = "miReload";
			this.miReload.Size = new System.Drawing.Size(224, 22);
			this.miReload.Text = "#Перезагрузить";
			this.miReload.Click += new System.EventHandler( this.miReload_Click );
			// 
			// miLine2
			// 
			this.miLine2.Name = "miLine2";
			this.miLine2.Size = new System.Drawing.Size(221, 6);
			// 
			// miScale
			// 
			this.miScale.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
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
            this.miScale200} );
			this.miScale.Name = "miScale";
			this.miScale.Size = new System.Drawing.Size(224, 22);
			this.miScale.Text = "#Масштаб";
			// 
			// miScaleLow
			// 
			this.miScaleLow.Name = "miScaleLow";
			this.miScaleLow.Size = new System.Drawing.Size(152, 22);
			this.miScaleLow.Text = "Уменьшить";
			this.miScaleLow.Click += new System.EventHandler( this.miScaleLow_Click );
			// 
			// miScaleHigh
			// 
			this.miScaleHigh.Name = "miScaleHigh";
			this.miScaleHigh.Size = new System.Drawing.Size(152, 22);
			this.miScaleHigh.Text = "Увеличить";
			this.miScaleHigh.Click += new System.EventHandler( this.miScaleHigh_Click );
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
			this.miScale40.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale60
			// 
			this.miScale60.Name = "miScale60";
			this.miScale60.Size = new System.Drawing.Size(152, 22);
			this.miScale60.Tag = "60";
			this.miScale60.Text = "60%";
			this.miScale60.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale80
			// 
			this.miScale80.Name = "miScale80";
			this.miScale80.Size = new System.Drawing.Size(152, 22);
			this.miScale80.Tag = "80";
			this.miScale80.Text = "80%";
			this.miScale80.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale100
			// 
			this.miScale100.Font = new System.Drawing.Font( "Segoe UI", 9F, System.Drawing.FontStyle.Bold );
			this.miScale100.Name = "miScale100";
			this.miScale100.Size = new System.Drawing.Size(152, 22);
			this.miScale100.Tag = "100";
			this.miScale100.Text = "100%";
			this.miScale100.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale120
			// 
			this.miScale120.Name = "miScale120";
			this.miScale120.Size = new System.Drawing.Size(152, 22);
			this.miScale120.Tag = "120";
			this.miScale120.Text = "120%";
			this.miScale120.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale140
			// 
			this.miScale140.Name = "miScale140";
			this.miScale140.Size = new System.Drawing.Size(152, 22);
			this.miScale140.Tag = "140";
			this.miScale140.Text = "140%";
			this.miScale140.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale160
			// 
			this.miScale160.Name = "miScale160";
			this.miScale160.Size = new System.Drawing.Size(152, 22);
			this.miScale160.Tag = "160";
			this.miScale160.Text = "160%";
			this.miScale160.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale180
			// 
			this.miScale180.Name = "miScale180";
			this.miScale180.Size = new System.Drawing.Size(152, 22);
			this.miScale180.Tag = "180";
			this.miScale180.Text = "180%";
			this.miScale180.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// miScale200
			// 
			this.miScale200.Name = "miScale200";
			this.miScale200.Size = new System.Drawing.Size(152, 22);
			this.miScale200.Tag = "200";
			this.miScale200.Text = "200%";
			this.miScale200.Click += new System.EventHandler( this.miScaleX_Click );
			// 
			// BrowserPageAwe
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.PanelMain );
			this.Name = "BrowserPageAwe";
			this.Size = new System.Drawing.Size( 656, 432 );
			this.PanelMain.ResumeLayout( false );
			this.menu.ResumeLayout( false );
			this.ResumeLayout( false );
		}


		#endregion

		/// <summary>
		/// Attaches handlers to the WebControl events, and several of those handlers are empty. The
		/// menu is assigned to the control and is also shown by hand in aweBrowser_ShowContextMenu.
		/// </summary>
		private void InitializeCustom()
		{
			aweBrowser.BorderStyle = BorderStyle.None;
			aweBrowser.AddressChanged += new UrlEventHandler( aweBrowser_AddressChanged );
			aweBrowser.CertificateError += new CertificateErrorEventHandler( aweBrowser_CertificateError );
			aweBrowser.Crashed += new CrashedEventHandler( aweBrowser_Crashed );
			aweBrowser.DocumentReady += new UrlEventHandler( aweBrowser_DocumentReady );
			aweBrowser.LoadingFrame += new LoadingFrameEventHandler( aweBrowser_LoadingFrame );
			aweBrowser.LoadingFrameComplete += new FrameEventHandler( aweBrowser_LoadingFrameComplete );
			aweBrowser.LoadingFrameFailed += new LoadingFrameFailedEventHandler( aweBrowser_LoadingFrameFailed );
			aweBrowser.TargetURLChanged += new UrlEventHandler( aweBrowser_TargetURLChanged );
			aweBrowser.WindowClose += new WindowCloseEventHandler( aweBrowser_WindowClose );
			aweBrowser.LoginRequest += new LoginRequestEventHandler( aweBrowser_LoginRequest );
			aweBrowser.ContextMenuStrip = menu;
			aweBrowser.ShowContextMenu += new ShowContextMenuEventHandler( aweBrowser_ShowContextMenu );
			aweBrowser.ShowCreatedWebView += new ShowCreatedWebViewEventHandler( aweBrowser_ShowCreatedWebView );
		}

		/// <summary>
		/// Replaces the designer texts, which start with #, with strings from Lang.Get. Each call
		/// passes a key and a default text. The percent presets keep their fixed labels.
		/// </summary>
		private void SetLanguage()
		{
			miStop.Text = Lang.Get( "cli.buttons.stopload", "Остановить загрузку" );
			miOpen.Text = Lang.Get( "cli.buttons.open", "Открыть" );
			miOpenNewWindow.Text = Lang.Get( "cli.buttons.opennewwindow", "Открыть в новом окне" );
			miCopyLink.Text = Lang.Get( "cli.buttons.copylink", "Копировать адрес ссылки" );
			miBack.Text = Lang.Get( "cli.buttons.goback", "Назад" );
			miForward.Text = Lang.Get( "cli.buttons.goforward", "Вперед" );
			miReload.Text = Lang.Get( "cli.buttons.reload", "Перезагрузить" );
			miScale.Text = Lang.Get( "cli.buttons.zoom", "Масштаб" );
			miScaleLow.Text = Lang.Get( "cli.buttons.zoomdown", "Уменьшить" );
			miScaleHigh.Text = Lang.Get( "cli.buttons.zoomup", "Увеличить" );
		}

		#region Поля

		/// <summary>
		/// Both Navigate overloads set this before the handle check, so it holds the requested URL
		/// even when the control has no handle and nothing loads.
		/// </summary>
		private string m_LastUrlNavigated = "about:blank";

		#endregion


		#region IBrowserPage Members

		/// <summary>
		/// Both flags return constant values, and their setters discard whatever is assigned.
		/// </summary>
		public bool NavigationSilent
		{
			get { return true; }
			set{}
		}

		public bool NavigationOffline
		{
			get{ return false; }
			set{}
		}

		private bool m_NavigateBlankOnClientHide;
		/// <summary>
		/// Переходить ли вместо текущей страницы на about:blank при закрытии клиента
		/// </summary>
		public bool NavigateBlankOnClientHide
		{
			get { return m_NavigateBlankOnClientHide; }
			set { m_NavigateBlankOnClientHide = value; }
		}

		public string LastUrlNavigated
		{
			get { return m_LastUrlNavigated; }
		}

		/// <summary>
		/// When true, the LoadingFrame handler sends main-frame loads after the first one to
		/// ClientStatic.BrowseWeb, and the context menu hides Open.
		/// </summary>
		bool m_NavigateToExtDefaultBrowser;
		public bool NavigateToExtDefaultBrowser
		{
			get { return m_NavigateToExtDefaultBrowser; }
			set { m_NavigateToExtDefaultBrowser = value; }
		}

		/// <summary>
		/// Reads the control's current Source, so it follows link clicks and history moves.
		/// LastUrlNavigated changes only through Navigate.
		/// </summary>
		public string LocationURL
		{
			get { return aweBrowser.Source.ToString(); }
		}

		private bool m_HideContextMenu;
		public bool HideContextMenu
		{
			get { return m_HideContextMenu; }
			set { m_HideContextMenu = value; }
		}

		/// <summary>
		/// Отобразить компонент
		/// </summary>
		public void ClientShow()
		{
			// Restores the saved zoom and uses 100 when nothing is stored. SetZoom writes the
			// value back and updates the preset check marks.
			int zoom = ClientStatic.Registry_GetInt( "browsercontrolzoom", 100 );
			SetZoom( zoom );
		}
		public void ClientHide()
		{
			if( m_NavigateBlankOnClientHide )
				NavigateHome();
		}

		/// <summary>
		/// Перейти на пустую страницу
		/// </summary>
		public void NavigateHome()
		{
			Navigate( "about:blank" );
		}

		/// <summary>
		/// m_BasicUrl is set at once, so the pass exists before the worker thread starts. The array
		/// layout {url, pause, headers} must match the casts in inner_NavigatePause. The pause must
		/// stay a boxed int, because the (int) unbox throws for any other type.
		/// </summary>
		public void NavigateAsync( string sURL, int pause )
		{
			m_BasicUrl = sURL;
			ResourceCounter.StartThread( new CommonHandler( inner_NavigatePause ), new object[] { sURL, pause, null } );
		}

		public void NavigateAsync( string sURL, int pause, object headers )
		{
			m_BasicUrl = sURL;
			ResourceCounter.StartThread( new CommonHandler( inner_NavigatePause ), new object[] { sURL, pause, null } );
		}

		private void inner_NavigatePause( object[] param )
		{
			string sURL = param[0] as string;
			int pause = (int)param[1];
			object headers = param[2];
			NavigatePause( sURL, pause, headers );
		}

		/// <summary>
		/// This blocks the calling thread for the pause and then calls Navigate, which waits for
		/// the control's thread through Invoke.
		/// </summary>
		public void NavigatePause( string sURL, int pause, object headers )
		{
			m_BasicUrl = sURL;
			if( pause > 0 )
				ClientStatic.Timeout( pause );
			if( headers != null )
				Navigate( sURL, ref headers );
			else
				Navigate( sURL );
		}

		/// <summary>
		/// An empty string means no pass is pending. Every Navigate path sets it, inner_NavigateAwe
		/// rewrites it to the prefixed URL, and the LoadingFrame handler clears it.
		/// </summary>
		string m_BasicUrl = "";

		/// <summary>
		/// Invoke is synchronous, so the caller returns only after inner_NavigateAwe has run.
		/// Exceptions are logged and are not rethrown to the caller.
		/// </summary>
		public void Navigate( string sURL )
		{
			m_BasicUrl = sURL;
			m_LastUrlNavigated = sURL;
			bool success = true;
			if( success )
			{
				try
				{
					string headers = "Expires: content=0";
					CommonHandler driver = new CommonHandler( inner_NavigateAwe );
					object[] parameters = new object[] { sURL, headers };
					// Invoke needs a window handle. Without one the request is dropped, and only
					// the URL fields above are updated.
					if( aweBrowser.IsHandleCreated )
						aweBrowser.Invoke( driver, new object[] { parameters } );
				}
				catch( Exception ex )
				{
					ClientStatic.Log( "webBrowser", ex );
				}
				catch
				{
					ClientStatic.Log( "webBrowser, BrowserNavigation, Navigate Com Error " );
				}
			}
		}

		public void Navigate( string sURL, ref object oHeaders )
		{
			m_BasicUrl = sURL;
			m_LastUrlNavigated = sURL;
			bool success = true;
			if( success )
			{
				try
				{
					// oHeaders is written back below as the string that Utils.IsNullString
					// returned, with "" as its default.
					string headers = Utils.IsNullString( oHeaders, "" );
					CommonHandler driver = new CommonHandler( inner_NavigateAwe );
					object[] parameters = new object[] { sURL, headers };
					if( aweBrowser.IsHandleCreated )
						aweBrowser.Invoke( driver, new object[] { parameters } );
					oHeaders = headers;
				}
				catch( Exception ex )
				{
					ClientStatic.Log( "webBrowser", ex );
				}
				catch
				{
					ClientStatic.Log( "webBrowser, BrowserNavigation, Navigate Com Error " );
				}
			}
		}

		public delegate void NavigateInvoker( string sURL, int pause, object headers );

		/// <summary>
		/// param must be {url, headers}, as built by both Navigate overloads.
		/// </summary>
		private void inner_NavigateAwe( object[] param )
		{
			string old_url = "";
			try
			{
				//navigate
				old_url = param[0] as string;
				object headers = param[1];
				string newurl = old_url;

				{
					int iprefixend = newurl.IndexOf( ":" );
					int iparams = newurl.IndexOf( "?" );
					if( iparams < 0 )
						iparams = newurl.Length;
					if( iprefixend < 0 || iprefixend > iparams )
					{
						newurl = "http://" + newurl; // prefix by default
					}
				}
				// The pass follows the prefixed form only if no other Navigate has replaced it in
				// the meantime.
				if( m_BasicUrl == old_url )
					m_BasicUrl = newurl;
				// The Uri constructor throws on malformed input. The catch logs the URL as it was
				// passed in.
				aweBrowser.Source = new Uri( newurl );
			}
			catch( Exception ex )
			{
				ClientStatic.Log( string.Format( "Browser. Navigation Error '{0}'. {1}", old_url, ex.Message ) );
			}
		}


		#endregion

		#region IClientKeyDown Members

		/// <summary>
		/// These two members are required by the interfaces. Key and wheel input forwarded from the
		/// main form has no effect here.
		/// </summary>
		public void KeyDownFromMainForm( KeyEventArgs e )
		{
		}

		#endregion

		#region IoktellMouseWheel Members

		public void MouseWheelFromMainForm( MouseEventArgs e )
		{
		}


		#endregion

		private void PanelMain_SizeChanged( object sender, EventArgs e )
		{
		}

		private void aweBrowser_AddressChanged( object sender, UrlEventArgs e )
		{
		}

		private void aweBrowser_TargetURLChanged( object sender, UrlEventArgs e )
		{
		}

		private void aweBrowser_LoadingFrameFailed( object sender, LoadingFrameFailedEventArgs e )
		{
		}

		private void aweBrowser_LoadingFrameComplete( object sender, FrameEventArgs e )
		{
		}

		private void aweBrowser_LoadingFrame( object sender, LoadingFrameEventArgs e )
		{
			// блокировка навигации если включено для веба
			if( m_NavigateToExtDefaultBrowser && e.IsMainFrame )
			{
				// In external mode m_BasicUrl is a one-shot pass. A load started through Navigate
				// goes ahead and its first non-blank main frame clears the pass. Any later main frame
				// load, such as a clicked link, is sent to the system browser and stopped here.
				if( m_BasicUrl == "" )
				{
					string url = e.Url.ToString();
					ClientStatic.BrowseWeb( url );
					aweBrowser.Stop();
					return;
				}
				else
				{
					// Loading about:blank does not use up the pass. After Navigate("about:blank"),
					// the next main-frame load, whatever starts it, still loads inside the
					// control.
					if( e.Url.ToString() != "about:blank" )
						m_BasicUrl = "";
				}
			}
		}

		private void aweBrowser_DocumentReady( object sender, UrlEventArgs e )
		{
		}

		/// <summary>
		/// Manual handling makes the engine wait for this handler's answer. The dialog shows
		/// host:port and the realm and starts with empty credentials. Anything other than OK
		/// cancels the request.
		/// </summary>
		private void aweBrowser_LoginRequest( object sender, LoginRequestEventArgs e )
		{
			e.Handled = EventHandling.Manual;

			string username = "";
			string password = "";

			DialogResult result = lanvariaMB.ShowLogin( string.Format( "{0}:{1}", e.Info.Host, e.Info.Port ), e.Info.Realm, ref username, ref password );
			if( result == DialogResult.OK )
			{
				e.Username = username;
				e.Password = password;
			}
			else
				e.Cancel = true;
		}

		private void aweBrowser_Crashed( object sender, CrashedEventArgs e )
		{
		}

		private void aweBrowser_CertificateError( object sender, CertificateErrorEventArgs e )
		{
		}

		/// <summary>
		/// When a page script closes the window, the control shows a blank page instead of closing.
		/// </summary>
		private void aweBrowser_WindowClose( object sender, WindowCloseEventArgs e )
		{
			Navigate( "about:blank" );
		}

		/// <summary>
		/// New windows are cancelled, and their target loads in this control. Navigate also issues
		/// a pass, so in external mode the target still loads here.
		/// </summary>
		private void aweBrowser_ShowCreatedWebView( object sender, ShowCreatedWebViewEventArgs e )
		{
			e.Cancel = true;
			string url = e.OpenerURL.ToString();
			url = e.TargetURL.ToString();
			Navigate( url );
		}

		/// <summary>
		/// Setting Handled to true replaces the engine's default menu. When HideContextMenu is set,
		/// no menu appears at all.
		/// </summary>
		private void aweBrowser_ShowContextMenu( object sender, ContextMenuEventArgs e )
		{
			e.Handled = true;
			if( m_HideContextMenu )
				return;
			// Stop is shown only while loading. The link items are shown only while the pointer is
			// over a link.
			miStop.Visible = aweBrowser.IsNavigating || aweBrowser.IsLoading;
			miOpen.Visible = aweBrowser.HasTargetURL && !m_NavigateToExtDefaultBrowser;
			miOpenNewWindow.Visible = aweBrowser.HasTargetURL;
			miCopyLink.Visible = aweBrowser.HasTargetURL;
			// miOpenNewWindow stands for the link items, because Open may be hidden in external
			// mode.
			miLine1.Visible = miStop.Visible | miOpenNewWindow.Visible;

			miBack.Enabled = aweBrowser.CanGoBack();
			miForward.Enabled = aweBrowser.CanGoForward();

			miLine2.Visible = true;
			miScale.Visible = true;

			// The menu appears at the cursor's screen position.
			menu.Show( new System.Drawing.Point( Control.MousePosition.X, Control.MousePosition.Y ) );
		}

		/// <summary>
		/// Going through Navigate updates the URL fields and issues a pass for the link.
		/// </summary>
		private void miOpen_Click( object sender, EventArgs e )
		{
			string url = aweBrowser.TargetURL.ToString();
			Navigate( url );
		}

		/// <summary>
		/// Hands the link to ClientStatic.BrowseWeb instead of loading it here.
		/// </summary>
		private void miOpenNewWindow_Click( object sender, EventArgs e )
		{
			ClientStatic.BrowseWeb( aweBrowser.TargetURL.ToString() );
		}

		private void miStop_Click( object sender, EventArgs e )
		{
			this.aweBrowser.Stop();
		}

		private void miCopyLink_Click( object sender, EventArgs e )
		{
			this.aweBrowser.CopyLinkAddress();
		}

		private void miBack_Click( object sender, EventArgs e )
		{
			this.aweBrowser.GoBack();
		}

		private void miForward_Click( object sender, EventArgs e )
		{
			this.aweBrowser.GoForward();
		}

		private void miReload_Click( object sender, EventArgs e )
		{
			this.aweBrowser.Reload( false );
		}

		private void miScaleX_Click( object sender, EventArgs e )
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if( menuItem == null )
				return;
			// Each preset's Tag holds its percent as a string, converted with 100 as the default.
			int zoom = lanvaria.Objects.Utils.IsNullInt( menuItem.Tag, 100 );
			SetZoom( zoom );
		}

		private void miScaleLow_Click( object sender, EventArgs e )
		{
			// The step reads the stored value, not the control. It moves by 20 and stops at 40 or
			// below. Stored 60 goes to 40. Stored 50 goes to 30, which ticks the 40 preset.
			int zoom = ClientStatic.Registry_GetInt( "browsercontrolzoom", 100 );

			if( zoom <= 40 )
				return;

			zoom -= 20;
			SetZoom( zoom );
		}

		private void miScaleHigh_Click( object sender, EventArgs e )
		{
			// The step stops at 200 or above. Stored 190 goes to 210, which ticks the 200 preset.
			int zoom = ClientStatic.Registry_GetInt( "browsercontrolzoom", 100 );

			if( zoom >= 200 )
				return;

			zoom += 20;
			SetZoom( zoom );
		}

		/// <summary>
		/// Applies the zoom, saves it and ticks exactly one preset.
		/// </summary>
		private void SetZoom( int zoom )
		{
			this.aweBrowser.Zoom = zoom;
			ClientStatic.Registry_Set( "browsercontrolzoom", zoom );

			{
				miScale40.Checked = miScale60.Checked = miScale80.Checked = miScale100.Checked =
				miScale120.Checked = miScale140.Checked = miScale160.Checked = miScale180.Checked =
				miScale200.Checked = false;
				// Each band spans 20 and is centred on a preset: 130 ticks 120, 75 ticks 80, and
				// anything above 190 ticks 200.
				if( zoom < 50 )
					miScale40.Checked = true;
				else if( zoom <= 70 )
					miScale60.Checked = true;
				else if( zoom <= 90 )
					miScale80.Checked = true;
				else if( zoom <= 110 )
					miScale100.Checked = true;
				else if( zoom <= 130 )
					miScale120.Checked = true;
				else if( zoom <= 150 )
					miScale140.Checked = true;
				else if( zoom <= 170 )
					miScale160.Checked = true;
				else if( zoom <= 190 )
					miScale180.Checked = true;
				else
					miScale200.Checked = true;
			}
		}

		private System.Windows.Forms.Panel PanelMain;
		private Awesomium.Windows.Forms.WebControl aweBrowser;
		private System.Windows.Forms.ContextMenuStrip menu;
		private System.Windows.Forms.ToolStripMenuItem miOpen;
		private System.Windows.Forms.ToolStripSeparator miLine1;
		private System.Windows.Forms.ToolStripMenuItem miBack;
		private System.Windows.Forms.ToolStripMenuItem miForward;
		private System.Windows.Forms.ToolStripMenuItem miReload;
		private System.Windows.Forms.ToolStripMenuItem miOpenNewWindow;
		private ToolStripMenuItem miStop;
		private ToolStripMenuItem miCopyLink;
		private ToolStripSeparator miLine2;
		private ToolStripMenuItem miScale;
		private ToolStripMenuItem miScaleLow;
		private ToolStripMenuItem miScaleHigh;
		private ToolStripSeparator miLineZoom;
		private ToolStripMenuItem miScale40;
		private ToolStripMenuItem miScale60;
		private ToolStripMenuItem miScale80;
		private ToolStripMenuItem miScale100;
		private ToolStripMenuItem miScale120;
		private ToolStripMenuItem miScale140;
		private ToolStripMenuItem miScale160;
		private ToolStripMenuItem miScale180;
		private ToolStripMenuItem miScale200;
		
	}
}
