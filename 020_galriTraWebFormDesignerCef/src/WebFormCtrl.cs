/*
 * Hosts a CefSharp Chromium browser inside a WinForms user control and lets an executer drive web
 * forms through it. The executer is either a WebDesigner or a Runner. The constructor stores the
 * executer, builds a hidden loading window and creates the browser. CEF raises its events on its
 * own threads, so each handler copies the values it needs and re-posts the work to the UI thread
 * with BeginInvoke before touching any state. A page load goes from Navigate or internal_Navigate
 * to the document-ready and frame-end handlers, which record the loaded URL, clear the element
 * cache and call PrepareArea; the executer then sets up the design area or inserts run-time
 * values, and the loading window is hidden. The m_CanHandlePageExit flag makes OnPageExit run once
 * per prepared page, so user values are collected before the next navigation.
 */
namespace galriTra.WebFormDesignerCef
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using lanvaria.Classes;
	using lanvaria.Service.ScriptLogicSpace;
	using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
	using CefSharp;
	using CefSharp.WinForms;
	using lanvaria.Objects;
	using galriTra.Controls;
	using galriTra.WebFormDesignerCef.Common;
	using EBrowserModes = galriTra.WebFormDesigner.EBrowserModes;
	/// <summary>
	/// Implements the client interfaces so hosting code can show, hide, send keys to and query the
	/// DOM of the form. The executer passed to the constructor decides whether the control behaves
	/// as a designer or a runner.
	/// </summary>
	public class WebFormCtrl : UserControl, IForm, IClientControl, IClientKeyDown, IMyBrowser, IWebFormCtrl
	{
		public const int m_set_nTopField = 10;
		public const int m_set_nBottomField = 10;
		public const int m_set_nScrollWidth = 15;
		public const int m_set_nScrollHorizontalDelimeter = 2;
		/// <summary>
		/// Loading window. ClientShow shows it over the control, and HideLoadbar hides it once a
		/// page has been prepared or a blank page has loaded.
		/// </summary>
		public LoadingForm LF;
		/// <summary>
		/// Form data exposed both as SelectedObject and as Data. A fresh DataWebForm is created at
		/// the end of construction.
		/// </summary>
		private lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm m_Data;
		/// <summary>
		/// Set once in the constructor. Its runtime type (WebDesigner or Runner) selects every
		/// mode-dependent branch through IsDesigner and IsRunner.
		/// </summary>
		private AbstractExecuter m_Executer;
		private lanvaria.Service.ScriptLogicSpace.CWebFormSource m_WebFormSource;
		private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_Script;
		private EColorGroup m_eColorGroup;
		private EBrowserModes m_eBrowserMode;
		private AbstractExecuter Executer 
		{
			get { return m_Executer; }
		}
		public lanvaria.Service.ScriptLogicSpace.CWebFormSource WebFormSource 
		{
			get 
			{
				return m_WebFormSource;
			}

			set 
			{
				m_WebFormSource = value;
			}

		}

		public bool SetDefaultsOnLink 
		{
			get 
			{
				return m_SetDefaultsOnLink;
			}

			set 
			{
				m_SetDefaultsOnLink = value;
			}

		}

		/// <summary>
		/// The setter stores a Clone of the given data rather than the caller's instance, and null
		/// clears it. PrepareArea and ClientShow test it for null to decide whether the designer
		/// restores or prepares a selection.
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm SelectedObject 
		{
			get 
			{
				return m_Data;
			}

			set 
			{
				lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm Data = value;
				if (Data != null)
				{
					m_Data = Data.Clone() as lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm;
				}
				else
				{
					m_Data = null;
				}

			}

		}

		public lanvaria.Service.ScriptLogicSpace.CScriptHandle Script 
		{
			get 
			{
				return m_Script;
			}

			set 
			{
				m_Script = value;
			}

		}

		public EColorGroup ColorGroup 
		{
			get 
			{
				return m_eColorGroup;
			}

			set 
			{
				m_eColorGroup = value;
			}

		}

		public EBrowserModes BrowserMode 
		{
			get 
			{
				return m_eBrowserMode;
			}

			set 
			{
				m_eBrowserMode = value;
			}

		}

		/// <summary>
		/// Cached page source shared by GetCurrentDom and PrepareArea; PrepareArea passes it by
		/// reference to Runner.PrepareBrowserByDom.
		/// </summary>
		public string sDom;
		public void SaveCurrentDomDocumentToTemp()
		{
			if (IsDesigner)
			{
				WebDesigner.SaveCurrentDomDocumentToTemp();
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
		/// Blocks until the focused frame returns its source. If the cached sDom has the same
		/// length as the fresh source, the cached string is returned unchanged. Otherwise, in
		/// designer mode, ClearCheckedElements(false) and RestoreCheckedElements bracket the cache
		/// update. Exceptions are only logged and leave the ref argument as passed.
		/// </summary>
		public void GetCurrentDom(ref string sDom)
		{
			try
			{
				if (cefBrowser == null)
				{
					return;
				}

				string bufSdom = cefBrowser.GetFocusedFrame().GetSourceAsync().Result;
				if (this.sDom != null && this.sDom.Length == bufSdom.Length)
				{
					sDom = this.sDom;
					return;
				}

				if (IsDesigner)
				{
					WebDesigner.ClearCheckedElements(false);
				}

				this.sDom = sDom = bufSdom;
				if (IsDesigner)
				{
					WebDesigner.RestoreCheckedElements();
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, GetCurrentDom", ex);
			}

		}

		/// <summary>
		/// Reset to false each time ClientShow runs.
		/// </summary>
		public bool IsModified 
		{
			get 
			{
				return m_bIsModified;
			}

			set 
			{
				m_bIsModified = value;
			}

		}

		private bool m_bIsModified;
		/// <summary>
		/// Returns null unless the executer is a WebDesigner. OnKeyDown uses that null as its mode
		/// check.
		/// </summary>
		public WebDesigner WebDesigner 
		{
			get 
			{
				if (m_Executer is WebDesigner)
					return m_Executer as WebDesigner;
				else
					return null;
			}

		}

		/// <summary>
		/// Returns null unless the executer is a Runner.
		/// </summary>
		public Runner Runner 
		{
			get 
			{
				if (m_Executer is Runner)
					return m_Executer as Runner;
				else
					return null;
			}

		}

		public Panel PanelMainPub 
		{
			get 
			{
				return PanelMain;
			}

		}

		public Color ColorBack 
		{
			get 
			{
				return m_ColorBack;
			}

			set 
			{
				m_ColorBack = value;
			}

		}

		private Color m_ColorBack;
		/// <summary>
		/// Passes a null executer, which leaves the control with neither designer nor runner
		/// behaviour.
		/// </summary>
		public WebFormCtrl() : this(null)
		{
		}
		//Конструктор
		public WebFormCtrl(AbstractExecuter Executer)
		{
			try
			{
				m_Executer = Executer;
				if (Executer != null)
				{
					Executer.Init(this);
				}

				LF = new LoadingForm();
				// The wait cursor on the loading window is turned on only through the
				// UseWaitCursorProperty setting.
				if (Utils.IsNullBool(AppConfiguration.AppSettings["UseWaitCursorProperty"], false))
				{
					LF.UseWaitCursor = true;
				}

				LF.Visible = false;
				int nLFWidth = 80;
				int nLFHeight = 20;
				// Centres an 80x20 window on the screen that holds the control. For a 1920x1080
				// screen at the origin this gives Left 920 and Top 530. ClientShow later resizes
				// the window to cover the control.
				Rectangle rcBounds = Screen.GetBounds(RectangleToScreen(ClientRectangle));
				LF.Bounds = new Rectangle(rcBounds.Left + (rcBounds.Width - nLFWidth) / 2, rcBounds.Top + (rcBounds.Height - nLFHeight) / 2, nLFWidth, nLFHeight);
				LF.Hide();
				// Double-buffered user painting reduces flicker while the hosted browser resizes.
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
				ClientStatic.Log("Creating browser at webfromctrl");
				InitializeComponent();
				InitializeCustom();
				m_Data = new lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm();
			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, Constructor", ex);
			}
		}

		#region "Codemay"
		/// <summary>
		/// Creates only the container and the panel, and suspends layout. InitializeCustom finishes
		/// the layout and calls ResumeLayout, so the two must run in this order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.PanelMain = new System.Windows.Forms.Panel();
			this.PanelMain.SuspendLayout();
			this.SuspendLayout();
		}

		private System.Windows.Forms.Panel PanelMain;
		private System.ComponentModel.IContainer components;

		#endregion

		//Освобождение ресурсов
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (cefBrowser != null && !cefBrowser.IsDisposed)
				{
					// Stop is only issued once CEF has actually created the underlying browser.
					if (cefBrowser.IsBrowserInitialized)
						cefBrowser.Stop();
					cefBrowser.MenuHandler = null;
					cefBrowser.LifeSpanHandler = null;
					cefBrowser.RequestHandler = null;
					cefBrowser.TitleChanged -= cefBrowser_TitleChanged;
					cefBrowser.LoadingStateChanged -= cefBrowser_DocumentReady;
					cefBrowser.FrameLoadStart -= cefBrowser_FrameLoadStart;
					cefBrowser.FocusHandler = null;
					cefBrowser.AddressChanged -= cefBrowser_AddressChanged;
					cefBrowser.FrameLoadEnd -= cefBrowser_LoadingFrameComplete;
					cefBrowser.LoadError -= cefBrowser_LoadingFrameFailed;
					cefBrowser.KeyDown -= cefBrowser_KeyDown;
					cefBrowser.PreviewKeyDown -= cefBrowser_PreviewKeyDown;
					cefBrowser.Dispose();
					cefBrowser = null;
					ClientStatic.BrowserCount -= 1;
				}

				if (components != null)
				{
					components.Dispose();
				}

			}

			base.Dispose(disposing);
		}

		ChromiumWebBrowser cefBrowser;
		ContextMenuHandler m_contextMenu;
		bool m_IsOffline;
		/// <summary>
		/// Returns the control itself, which implements IMyBrowser. Element wrappers receive the
		/// same object as BrowserControl.
		/// </summary>
		public IMyBrowser cefBrowserControl 
		{
			get 
			{
				return this;
			}

		}

		/// <summary>
		/// Cef.Initialize may run only once per process, so it is guarded by Cef.IsInitialized, and
		/// later controls reuse the first control's settings. The browser starts at m_BasicUrl,
		/// which is still empty here; real pages arrive through Navigate or LoadHTML.
		/// </summary>
		private void InitializeCustom()
		{
			try
			{
				if (!Cef.IsInitialized)
				{
					// The cache and persisted session cookies live in a CEF folder under the
					// user's roaming application data folder. The log file path and severity come
					// from configuration.
					CefSettings settings = new CefSettings
					{
						Locale = "ru-RU",
						LocalesDirPath = LanvariaApp.StartupDirectory,
						CachePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CEF",
						LogFile = LogFilePath(),
						LogSeverity = LogSeverity(),
						PersistSessionCookies = true
					};
					//настройка аргументов командной строки из конфига
					foreach (KeyValuePair<string, string> item in CommandLineArgs())
					{
						settings.CefCommandLineArgs.Add(item);
					}

					Cef.Initialize(settings);
				}

				cefBrowser = new ChromiumWebBrowser(m_BasicUrl);
				// RegisterJsObject uses the legacy binding mode, so that mode is enabled before
				// the object is registered. The bound object forwards page clicks to
				// cefBrowser_Click.
				CefSharpSettings.LegacyJavascriptBindingEnabled = true;
				ClickerListenerBound clickerBound = new ClickerListenerBound();
				clickerBound.clickBrowserEvent += cefBrowser_Click;
				cefBrowser.RegisterJsObject(ClickerListenerBound.boundClass, clickerBound);
				cefBrowser.Dock = DockStyle.Fill;
				cefBrowser.Location = new System.Drawing.Point(0, 0);
				cefBrowser.Size = new System.Drawing.Size(656, 348);
				cefBrowser.TabIndex = 0;
				//Region: ContextMenu Support
				m_contextMenu = new ContextMenuHandler(IsRunner, IsDesigner, WebDesigner, m_BasicUrl);
				m_contextMenu.goToLinkEvent += miGotoLink_Click;
				m_contextMenu.openLinkEvent += miOpen_Click;
				m_contextMenu.openBrowserLinkEvent += miOpenBrowser_Click;
				m_contextMenu.homeClickEvent += miHome_Click;
				m_contextMenu.delete_Click += miDelete_Click;
				m_contextMenu.moveToParent_Click += miMoveToParent_Click;
				m_contextMenu.moveToTop_Click += miMoveToTop_Click;
				m_contextMenu.deleteMoveToParent_Click += miDeleteMoveToParent_Click;
				m_contextMenu.deleteMoveToTop_Click += miDeleteMoveToTop_Click;
				cefBrowser.MenuHandler = m_contextMenu;
				SampleLifeSpanHandler lifeSpanHandler = new SampleLifeSpanHandler();
				lifeSpanHandler.closeWindowEvent += cefBrowser_WindowClose;
				lifeSpanHandler.openWindowEvent += cefBrowser_ShowCreatedWebView;
				cefBrowser.LifeSpanHandler = lifeSpanHandler;
				cefBrowser.RequestHandler = new RequestHandler();
				cefBrowser.TitleChanged += cefBrowser_TitleChanged;
				cefBrowser.LoadingStateChanged += cefBrowser_DocumentReady;
				cefBrowser.FrameLoadStart += cefBrowser_FrameLoadStart;
				cefBrowser.AddressChanged += cefBrowser_AddressChanged;
				cefBrowser.FrameLoadEnd += cefBrowser_LoadingFrameComplete;
				cefBrowser.LoadError += cefBrowser_LoadingFrameFailed;
				cefBrowser.KeyDown += cefBrowser_KeyDown;
				cefBrowser.PreviewKeyDown += cefBrowser_PreviewKeyDown;
				// A negative stored count is treated as zero, so after this browser is added the
				// count is at least 1. Dispose decrements it again.
				int browserCount = ClientStatic.BrowserCount;
				if (browserCount < 0)
				{
					browserCount = 0;
				}

				++browserCount;
				ClientStatic.BrowserCount = browserCount;
				PanelMain.Controls.Add(cefBrowser);
				PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
				PanelMain.Location = new System.Drawing.Point(0, 0);
				PanelMain.Name = "PanelMain";
				PanelMain.Size = new System.Drawing.Size(416, 360);
				PanelMain.TabIndex = 1;
				PanelMain.SizeChanged += PanelMain_SizeChanged;
				//
				cefBrowser.Dock = DockStyle.Fill;
				cefBrowser.Location = new System.Drawing.Point(0, 0);
				cefBrowser.Size = new System.Drawing.Size(416, 360);
				cefBrowser.TabIndex = 0;
				//
				this.BackColor = System.Drawing.SystemColors.Window;
				this.Controls.Add(this.PanelMain);
				this.Name = "WebFormCtrl";
				this.Size = new System.Drawing.Size(416, 360);
				//resume layout
				PanelMain.ResumeLayout(false);
				this.ResumeLayout(false);
			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, InitializeCustom", ex);
				// On failure the browser is discarded. Most members check for a null browser and
				// then do nothing.
				if (cefBrowser != null)
				{
					cefBrowser.Dispose();
					cefBrowser = null;
				}
			}
		}
		/// <summary>
		/// Parses the CefCommandLineArguments setting by turning every "--" into a separator. For
		/// "--disable-gpu --proxy-server=host:8080" the pieces are "disable-gpu" and
		/// "proxy-server=host:8080", giving disable-gpu=1 and proxy-server=host:8080. A switch
		/// without '=' gets the value "1", and a repeated switch keeps its last value. A setting
		/// that contains no "--" yields an empty dictionary.
		/// </summary>
		private Dictionary<string, string> CommandLineArgs()
		{
			Dictionary<string, string> ret = new Dictionary<string, string>();
			string args = AppConfiguration.AppSettings["CefCommandLineArguments"];
			if (!string.IsNullOrEmpty(args) && args.Contains("--"))
			{
				string s = args.Replace("--", "|");
				string[] ss = s.Split('|');
				foreach (string sss in ss)
				{
					string v = sss.Trim();
					if (!string.IsNullOrEmpty(v))
					{
						int eq = v.IndexOf('=');
						if (eq > 0)
						{
							ret[v.Substring(0, eq).Trim()] = v.Substring(eq + 1).Trim();
						}
						else
						{
							ret[v] = "1";
						}
					}

				}

			}

			return ret;
		}
		/// <summary>
		/// Enum.TryParse also accepts numbers, so a value such as "42" parses even though it is not
		/// a defined member. IsDefined sends such a value to Default, the same as an empty or
		/// unknown name.
		/// </summary>
		private LogSeverity LogSeverity()
		{
			string s = AppConfiguration.AppSettings["Cef_LogSeverity"];
			if (string.IsNullOrEmpty(s) || s.Length == 0)
			{
				return CefSharp.LogSeverity.Default;
			}

			if (Enum.TryParse<LogSeverity>(s, out LogSeverity state))
			{
				if (Enum.IsDefined(typeof(LogSeverity), state))
				{
					return state;
				}
				else
				{
					return CefSharp.LogSeverity.Default;
				}

			}
			else
			{
				return CefSharp.LogSeverity.Default;
			}

		}
		/// <summary>
		/// Builds WorkDirectory/LOG/Cef, or WorkDirectory/&lt;LOG_root&gt;/Cef when that setting is
		/// non-empty, and creates the folder if needed. The file name carries the current date in
		/// yyyy-MM-dd form, and all slashes are normalised to the platform separator. The path is
		/// read only when Cef.Initialize runs, so one process keeps writing to the file chosen at
		/// start.
		/// </summary>
		private string LogFilePath()
		{
			string logDirName = Path.Combine(LanvariaApp.WorkDirectory, "LOG", "Cef");
			System.String log_root = AppConfiguration.AppSettings["LOG_root"];
			if (log_root != null && log_root != "")
			{
				logDirName = Path.Combine(LanvariaApp.WorkDirectory, log_root, "Cef");
			}

			if (!Directory.Exists(logDirName))
			{
				Directory.CreateDirectory(logDirName);
			}

			string fullName = Path.Combine(logDirName, string.Format("cef_{0}.log", DateTime.Now.ToString("yyyy-MM-dd")));
			return fullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
		}
		public bool IsOffline 
		{
			get 
			{
				return m_IsOffline;
			}

			set 
			{
				m_IsOffline = true;
			}

		}

		bool m_IsSilent;
		public bool IsSilent 
		{
			get 
			{
				return m_IsSilent;
			}

			set 
			{
				m_IsSilent = true;
			}

		}

		bool m_IsDocumentReady;
		/// <summary>
		/// Asks CEF directly whether the browser holds a document. Returns false before the
		/// underlying browser exists or when the control has no browser.
		/// </summary>
		public bool IsDocumentReady 
		{
			get 
			{
				if (cefBrowser == null)
				{
					return false;
				}

				IBrowser browser = cefBrowser.GetBrowser();
				if (browser == null)
				{
					return false;
				}

				return browser.HasDocument;
			}

		}

		/// <summary>
		/// True while CEF is still creating the browser, and also while a page loads.
		/// </summary>
		public bool IsNavigating 
		{
			get 
			{
				if (cefBrowser == null)
				{
					return false;
				}

				return !cefBrowser.IsBrowserInitialized || cefBrowser.IsLoading;
			}

		}

		/// <summary>
		/// Base URL used as the Home menu target and shared with the context menu handler.
		/// </summary>
		string m_BasicUrl = "";
		public event EventHandler DocumentReady;
		/// <summary>
		/// URL passed to the last internal_Navigate; it is cleared at document-ready. The
		/// frame-complete handler checks it for about:blank.
		/// </summary>
		string m_LoadingUrl = "";
		/// <summary>
		/// Main frame URL at the last document-ready. The frame handlers compare against it to pick
		/// out the main page.
		/// </summary>
		string m_LoadedUrl = "";
		/// <summary>
		/// Set by Navigate and LoadHTML so that the next document-ready adopts the final address as
		/// the base URL.
		/// </summary>
		bool m_FirstLoad;
		public void Navigate(string url)
		{
			// в связи с переходом на CEFSharp нужен формат URL с методом протокола
			try
			{
				string ss = url;
				int iIndexOfColon = ss.IndexOf(":");
				int iIndexOfQuestion = ss.IndexOf("?");
				if (iIndexOfQuestion < 0)
				{
					iIndexOfQuestion = ss.Length;
				}

				if (iIndexOfColon < 0 || iIndexOfColon > iIndexOfQuestion)
				{
					ss = "http://" + ss;
				}

				m_IsDocumentReady = false;
				m_BasicUrl = ss;
				if (m_contextMenu != null)
				{
					m_contextMenu.BasicUrl = m_BasicUrl;
				}

				m_FirstLoad = true;
				internal_Navigate(ss);
			}
			catch (Exception ex)
			{
				string msg = lanvaria.Objects.Lang.Get("invalidurl", "Некорректный адрес страницы: {0}");
				msg = string.Format(msg, url);
				ClientStatic.Notify.ShowError(msg);
				ClientStatic.Log(string.Format("Invalid url: {0}. {1}", url, ex.Message));
			}

		}

		/// <summary>
		/// Arms OnPageExit. It is set after a page is prepared and cleared when the page is left or
		/// by NavigateBlank.
		/// </summary>
		private bool m_CanHandlePageExit;
		/// <summary>
		/// Disarms page-exit handling first, so leaving the current page for a blank one does not
		/// collect run-time values.
		/// </summary>
		public void NavigateBlank()
		{
			m_CanHandlePageExit = false;
			Navigate("about:blank");
		}

		public void StopNavigate()
		{
			if (cefBrowser == null)
			{
				return;
			}

			if (cefBrowser.IsLoading)
			{
				cefBrowser.Stop();
			}

		}

		/// <summary>
		/// Loads markup as a base64 UTF-8 data URI, so the HTML needs no URL escaping and non-ASCII
		/// text survives. The base URL is cleared, and the ready state is reset even when the
		/// browser is null.
		/// </summary>
		public void LoadHTML(string html)
		{
			m_IsDocumentReady = false;
			m_BasicUrl = "";
			if (cefBrowser == null)
			{
				return;
			}

			if (m_contextMenu != null)
			{
				m_contextMenu.BasicUrl = m_BasicUrl;
			}

			m_FirstLoad = true;
			cefBrowser.Load("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(html)));
		}

		/// <summary>
		/// Blocks the calling thread until CEF returns the main frame's source. Returns an empty
		/// string when there is no browser.
		/// </summary>
		public string GetHTML()
		{
			if (cefBrowser == null)
			{
				return string.Empty;
			}

			string res = cefBrowser.GetMainFrame().GetSourceAsync().Result;
			return res;
		}

		public void ReloadPage(bool ignoreCache)
		{
			if (cefBrowser == null)
			{
				return;
			}

			cefBrowser.Reload(ignoreCache);
		}

		public void FocusControl()
		{
			Focus();
			if (cefBrowser == null)
			{
				return;
			}

			cefBrowser.Focus();
		}

		public string CurrentUrl {
			get {
				if (cefBrowser == null)
				{
					return string.Empty;
				}

				return cefBrowser.Address;
			}
		}

		/// <summary>
		/// Renames the element in the page asynchronously and rekeys the cached wrapper at once, so
		/// a following GetElementById(newid) is served from the cache. If previousid was not
		/// cached, only the page is changed.
		/// </summary>
		public void ChangeElementId(string previousid, string newid)
		{
			string script = JSQuery.ElementById_SetId(previousid, newid);
			ExecuteJavascript_Async(script);
			IMyHtmlElement elem = m_ElementByIdHash[previousid] as IMyHtmlElement;
			if (elem != null)
			{
				elem.Id = newid;
				m_ElementByIdHash.Remove(previousid);
				m_ElementByIdHash[newid] = elem;
			}
		}

		/// <summary>
		/// Returns the cached wrapper when there is one; Hashtable yields null for an unknown key.
		/// On a miss, a blocking script reads the tag name, and an empty or null-like answer means
		/// no such element, so null is returned. The tag chooses the wrapper type: "INPUT" becomes
		/// "input" and a MyHtmlInput, and any tag not listed gets MyHtmlElement. The cache lasts
		/// until the next document-ready clears it.
		/// </summary>
		public IMyHtmlElement GetElementById(string id)
		{
			IMyHtmlElement element = m_ElementByIdHash[id] as IMyHtmlElement;
			if (element != null)
			{
				return element;
			}

			string script = JSQuery.ElementById_GetTagname(id);
			string tagname = ExecuteJavascript(script).ToLower();
			if (JSQuery.CheckValueIsNullUndefinedOrEmpty(tagname))
			{
				return null;
			}

			switch (tagname.ToLower())
			{
				case "a":
					element = new MyHtmlAnchor();
					break;
				case "input":
					element = new MyHtmlInput();
					break;
				case "textarea":
					element = new MyHtmlTextArea();
					break;
				case "select":
					element = new MyHtmlSelect();
					break;
				case "img":
					element = new MyHtmlImage();
					break;
				case "table":
					element = new MyHtmlTable();
					break;
				default:
					element = new MyHtmlElement();
					break;
			}

			element.BrowserControl = this;
			element.HasCustomId = false;
			element.Id = id;
			// HasCustomId is true only for ids that start with JSQuery.LocalIdPrefix.
			element.HasCustomId = id.StartsWith(JSQuery.LocalIdPrefix);
			element.TagName = tagname;
			element.Style = new MyHtmlStyle(element);
			m_ElementByIdHash[id] = element;
			return element;
		}

		/// <summary>
		/// Gets the element's id by script, then goes through GetElementById so the result is typed
		/// and cached.
		/// </summary>
		public IMyHtmlElement GetElementByUniqueClassName(string className)
		{
			string script = JSQuery.Document_GetElementIdByClassName(className);
			string id = ExecuteJavascript(script);
			if (JSQuery.CheckValueIsNullUndefinedOrEmpty(id))
			{
				return null;
			}

			return GetElementById(id);
		}

		/// <summary>
		/// Same lookup as the class-name version, but matching by attribute name.
		/// </summary>
		public IMyHtmlElement GetElementByUniqueAttrName(string attrname)
		{
			string script = JSQuery.Document_GetElementIdByAttrName(attrname);
			string id = ExecuteJavascript(script);
			if (JSQuery.CheckValueIsNullUndefinedOrEmpty(id))
			{
				return null;
			}

			return GetElementById(id);
		}

		/// <summary>
		/// Fire-and-forget: nothing waits for the forms to submit.
		/// </summary>
		public void SumbitForms()
		{
			string script = JSQuery.Document_SubmitForms();
			ExecuteJavascript_Async(script);
		}
		//return the response from js
		public string ExecuteJavascript(string script)
		{
			string res = string.Empty;
			if (cefBrowser == null || !cefBrowser.IsBrowserInitialized)
			{
				return res;
			}

			Task<JavascriptResponse> task = cefBrowser.EvaluateScriptAsync(script);
			JavascriptResponse response = task.Result;
			if (response.Success)
			{
				if (response.Result != null)
				{
					res = response.Result.ToString();
				}

			}

			return res;
		}

		//Execute JS Script Async
		public void ExecuteJavascript_Async(string script)
		{
			if (cefBrowser == null || !cefBrowser.IsBrowserInitialized)
			{
				return;
			}

			cefBrowser.ExecuteScriptAsync(script);
		}

		/// <summary>
		/// Like the other CEF event handlers here, it copies the needed values from the event
		/// arguments on the CEF thread, posts the work to the UI thread with BeginInvoke, and drops
		/// the event once the control is disposed.
		/// </summary>
		private void cefBrowser_TitleChanged(object sender, TitleChangedEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string Title = e == null ? string.Empty : e.Title;
				BeginInvoke(new Action(delegate () {
					cefBrowser_TitleChanged_mainThread(Title);
				}));
			}
		}

		/// <summary>
		/// Outside the designer, a page sends a command by setting its title to the fixed prefix
		/// plus a name. A title of prefix + "save" raises LanvariaCommand with "save". Designer
		/// mode ignores titles.
		/// </summary>
		private void cefBrowser_TitleChanged_mainThread(string title)
		{
			try
			{
				if (!IsDesigner)
				{
					const string iPrefix = "oktellcommand_";
					if (title.StartsWith(iPrefix))
					{
						string commandName = title.Remove(0, iPrefix.Length);
						if (LanvariaCommand != null)
						{
							LanvariaCommand(commandName);
						}

					}

				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		private void cefBrowser_Click(object sender, ClickerListenerEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{

				string LinkId = e == null ? string.Empty : e.LinkId;
				BeginInvoke(new Action(delegate () {
					cefBrowser_Click_mainThread(LinkId);
				}));
			}
		}

		/// <summary>
		/// In the designer, a click clears the old selection and selects the clicked element by id.
		/// Otherwise, an id that carries the same command prefix raises LanvariaCommand, as titles
		/// do.
		/// </summary>
		private void cefBrowser_Click_mainThread(string id)
		{
			try
			{
				if (IsDesigner)
				{
					UnselectPreviousElement();
					SelectElementById(id);
				}
				else
				{
					const string iPrefix = "oktellcommand_";
					if (id.StartsWith(iPrefix))
					{
						string commandName = id.Remove(0, iPrefix.Length);
						if (LanvariaCommand != null)
						{
							LanvariaCommand(commandName);
						}

					}

				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		private void cefBrowser_WindowClose(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					cefBrowser_WindowClose_mainThread();
				}));
			}
		}

		/// <summary>
		/// Subscribers can set Cancel, and a cancelled close stops a page that is still loading.
		/// With no subscribers nothing happens.
		/// </summary>
		private void cefBrowser_WindowClose_mainThread()
		{
			try
			{
				if (WindowClosing != null)
				{
					CancelEventArgs args = new CancelEventArgs();
					WindowClosing(this, args);
					if (args.Cancel && cefBrowser != null && cefBrowser.IsLoading)
					{
						cefBrowser.Stop();
					}

				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		public event CancelEventHandler WindowClosing;
		public event lanvaria.Objects.MethodInvokerString LanvariaCommand;
		private void cefBrowser_TargetURLChanged(object sender, AddressChangedEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					cefBrowser_TargetURLChanged_mainThread(e.Address);
				}));
			}
		}
		private void cefBrowser_TargetURLChanged_mainThread(string address)
		{
		}

		private void cefBrowser_LoadingFrameFailed(object sender, LoadErrorEventArgs e)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
			{
				string ErrorCode = string.Empty;
				string ErrorText = string.Empty;
				string FailedUrl = string.Empty;
				bool IsMain = false;
				// When the arguments are missing, the error details stay empty and the frame
				// counts as not main.
				if (e != null)
				{
					ErrorText = e.ErrorText;
					FailedUrl = e.FailedUrl;
					CefErrorCode code = e.ErrorCode;
					ErrorCode = code.ToString();
					if (e.Frame != null)
					{
						IsMain = e.Frame.IsMain;
					}

				}

				BeginInvoke(new Action(delegate () {
					cefBrowser_LoadingFrameFailed_mainThread(
					  ErrorCode,
					ErrorText, IsMain, FailedUrl);
				}));
			}
		}
		/// <summary>
		/// Logs the failure, then hands mailto: links to the shell with the open verb and does not
		/// wait for them. A failure for the URL recorded as loaded is still treated as a finished
		/// page: the area is prepared and page-exit handling is re-armed, and PrepareArea also
		/// hides the loading window.
		/// </summary>
		private void cefBrowser_LoadingFrameFailed_mainThread(string error, string errorText, bool main, string failedUrl)
		{
			ClientStatic.Log(string.Format("{0} ('{1}')", "LoadingFrameFailed", failedUrl));
			ClientStatic.Log(string.Format("ErrorCode={0}\\r\\n\\tErrorDescription={1}\\r\\n\\tIsMainFrame={2}.", error, errorText, main));
			try
			{
				if (failedUrl.StartsWith("mailto:"))
				{
					lanvaria.Objects.CStartProcessInfo iInfo = new lanvaria.Objects.CStartProcessInfo();
					iInfo.Asynchronously = true;
					iInfo.CheckExec = false;
					iInfo.FilePath = failedUrl;
					iInfo.IsRelativePath = false;
					iInfo.Mode = lanvaria.Objects.CStartProcessInfo.EMode.ShellExecute;
					iInfo.Verb = "open";
					iInfo.WaitExec = false;
					lanvaria.Objects.CProcessWaitInfo pInfo = new lanvaria.Objects.CProcessWaitInfo();
					lanvaria.Objects.ConsoleProcess.ExecProcess(iInfo, pInfo);
					return;
				}

				//We only want the loading to complete to inspect if it's the right one
				if (failedUrl.Equals(m_LoadedUrl))
				{
					PrepareArea(failedUrl);
					m_CanHandlePageExit = true;
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		private void cefBrowser_LoadingFrameComplete(object sender, FrameLoadEndEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string Url = e == null ? string.Empty : e.Url;
				BeginInvoke(new Action(delegate () {
					cefBrowser_LoadingFrameComplete_mainThread(Url);
				}));
			}
		}
		/// <summary>
		/// Runs for every frame that finishes and raises DocumentReady each time. Only a frame
		/// whose URL equals m_LoadedUrl, which the document-ready handler sets, prepares the area
		/// and re-arms OnPageExit. While a blank page is loading, only the loading window is
		/// hidden.
		/// </summary>
		private void cefBrowser_LoadingFrameComplete_mainThread(string url)
		{
			try
			{
				if (DocumentReady != null)
				{
					DocumentReady(this, new EventArgs());
				}

				//We only want the loading to complete to inspect if it's the right one
				if (url.Equals(m_LoadedUrl))
				{
					PrepareArea(url);
					m_CanHandlePageExit = true;
				}
				else if (m_LoadingUrl == "about:blank")
				{
					HideLoadbar();
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}
		private void cefBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
			{
				string Url = e == null ? string.Empty : e.Url;
				BeginInvoke(new Action(delegate () {
					cefBrowser_FrameLoadStart_mainThread(Url);
				}));
			}
		}
		/// <summary>
		/// In the designer with a loaded source, holding Ctrl stops the new load. For a temporary
		/// source the method returns right after that check, so such loads never record the first
		/// link or call OnPageExit. Other source types get the same Ctrl check after the switch and
		/// then continue. A blank page resets the first link and first location.
		/// </summary>
		private void cefBrowser_FrameLoadStart_mainThread(string url)
		{
			try
			{
				string newUrl = url;
				if (IsDesigner && WebFormSource != null && Executer.IsSourceLoaded)
				{
					bool bCtrlPressed = (ModifierKeys & Keys.Control) == Keys.Control;
					switch (WebFormSource.SourceType)
					{
						case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.wfsTemp:
							if (bCtrlPressed)
							{
								if (cefBrowser != null && cefBrowser.IsLoading)
								{
									cefBrowser.Stop();
								}

							}

							return;
						case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.wfsHttp:
							break;
					}

					if (bCtrlPressed)
					{
						if (cefBrowser != null && cefBrowser.IsLoading)
						{
							cefBrowser.Stop();
						}

					}

				}

				// Only the first URL after a reset is kept.
				if (m_FirstLink == "")
				{
					m_FirstLink = newUrl;
				}

				if (newUrl == "about:blank")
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

		private void cefBrowser_ShowCreatedWebView(object sender, ClickEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string LinkUrl = e == null ? string.Empty : e.LinkUrl;
				BeginInvoke(new Action(delegate () {
					cefBrowser_ShowCreatedWebView_mainThread(LinkUrl);
				}));
			}
		}
		/// <summary>
		/// Popup requests open in this same browser. Only in the designer with Ctrl held is the
		/// popup dropped.
		/// </summary>
		private void cefBrowser_ShowCreatedWebView_mainThread(string linkUrl)
		{
			try
			{
				bool navigateOnMaster = true;
				bool bCtrlPressed = (ModifierKeys & Keys.Control) == Keys.Control;
				if (IsDesigner)
				{
					if (bCtrlPressed)
					{
						navigateOnMaster = false;
					}

				}

				if (navigateOnMaster)
				{
					internal_Navigate(linkUrl);
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		/// <summary>
		/// Reacts only when loading has stopped, and reads the main frame URL on the CEF side
		/// before posting.
		/// </summary>
		private void cefBrowser_DocumentReady(object sender, LoadingStateChangedEventArgs e)
		{
			if (e.IsLoading)
			{
				return;
			}

			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string url = string.Empty;
				if (e != null && e.Browser != null && e.Browser.MainFrame != null)
				{
					url = e.Browser.MainFrame.Url;
				}

				BeginInvoke(new Action(delegate () {
					cefBrowser_DocumentReady_mainThread(url);
				}));
			}
		}
		private void cefBrowser_DocumentReady_mainThread(string mainUrl)
		{
			try
			{
				m_IsDocumentReady = true;
				m_LoadedUrl = mainUrl;
				if (m_FirstLoad || m_LoadedUrl.Replace("/", "").Equals(m_BasicUrl.Replace("/", "")))
				{
					m_BasicUrl = m_LoadedUrl;
					if (m_contextMenu != null) {
						m_contextMenu.BasicUrl = m_BasicUrl;
					}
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

				// A blank page has nothing to prepare, so only the loading window is hidden.
				if (m_LoadedUrl != "about:blank")
				{
					PrepareArea(mainUrl);
				}
				else
				{
					HideLoadbar();
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		private void cefBrowser_AddressChanged(object sender, AddressChangedEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					cefBrowser_AddressChanged_mainThread();
				}));
			}
		}
		/// <summary>
		/// A change of address is treated as leaving the page. OnPageExit itself ignores repeats.
		/// </summary>
		private void cefBrowser_AddressChanged_mainThread()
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
		private void cefBrowser_FocusChanged(object sender, CefFocusChangedEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					cefBrowser_FocusChanged_mainThread();
				}));
			}
		}
		IMyHtmlElement m_LastFocusedElement;

		/// <summary>
		/// In the designer, this first saves edits of the previously focused element through
		/// UpdateDataElement, then looks up the element that now has focus. If focus stays on the
		/// same element (same UniqueId) it stops here, so the selection is redone only when a
		/// different element gains focus.
		/// </summary>
		private void cefBrowser_FocusChanged_mainThread()
		{
			try
			{
				if (IsDesigner)
				{
					if (m_LastFocusedElement != null)
					{
						WebDesigner.UpdateDataElement(m_LastFocusedElement);
					}

					string script = JSQuery.ActiveElement_GetId();
					string id = ExecuteJavascript(script);
					IMyHtmlElement element = GetElementById(id);
					if (element == null) {
						return;
					}
					
					if (m_LastFocusedElement == null || element.UniqueId != m_LastFocusedElement.UniqueId) {
						m_LastFocusedElement = element;
					} else {
						return;
					}

					UnselectPreviousElement();
					SelectElementById(id);
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}

		}

		private void cefBrowser_KeyDown(object sender, KeyEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				Keys KeyCode = e == null ? Keys.None : e.KeyCode;
				BeginInvoke(new Action(delegate () {
					cefBrowser_KeyDown_mainThread(KeyCode);
				}));
			}
		}

		/// <summary>
		/// The key goes to the shared OnKeyDown handler.
		/// </summary>
		private void cefBrowser_KeyDown_mainThread(Keys keycode)
		{
			OnKeyDown(keycode);
		}

		private void cefBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				Keys kc = e == null ? Keys.None : e.KeyCode;
				BeginInvoke(new Action(delegate () {
					cefBrowser_PreviewKeyDown_mainThread(kc);
				}));
			}
		}
		/// <summary>
		/// Same route as the KeyDown path: the key goes to OnKeyDown.
		/// </summary>
		private void cefBrowser_PreviewKeyDown_mainThread(Keys k)
		{
			OnKeyDown(k);
		}

		/// <summary>
		/// A type test on the executer, so it is false when the executer is null; IsRunner works
		/// the same way.
		/// </summary>
		private bool IsDesigner 
		{
			get 
			{
				return m_Executer is WebDesigner;
			}

		}

		private bool IsRunner 
		{
			get 
			{
				return m_Executer is Runner;
			}

		}

		/// <summary>
		/// Stops any load in progress, clears the designer's per-page state and records the URL as
		/// loading. If CEF has not created the browser yet, the load waits for
		/// IsBrowserInitializedChanged; otherwise it is posted to the browser's UI thread. Either
		/// way the method returns before loading starts. Unlike Navigate, it adds no scheme and
		/// leaves the base URL unchanged.
		/// </summary>
		private void internal_Navigate(string url)
		{
			string frmt;
			try
			{
				if (cefBrowser == null)
				{
					return;
				}

				if (IsNavigating && cefBrowser.IsLoading)
				{
					cefBrowser.Stop();
				}

				if (IsDesigner)
				{
					WebDesigner.ClearOnPageExit();
				}

				m_LoadingUrl = url;
				if (!cefBrowser.IsBrowserInitialized)
				{
					cefBrowser.IsBrowserInitializedChanged += delegate (object sender, EventArgs e)
					{
						cefBrowser.BeginInvoke(new Action(() =>
						{
							cefBrowser.Load(url);
							cefBrowser.Focus();
						}));
					};
				}
				else
				{
					cefBrowser.BeginInvoke(new Action(() =>
					{
						cefBrowser.Load(url);
						cefBrowser.Focus();
					}));
				}
			}
			catch (Exception ex)
			{
				frmt = lanvaria.Objects.Lang.Get("invalidurl", "Некорректный адрес страницы: {0}");
				frmt = string.Format(frmt, url);
				ClientStatic.Notify.ShowError(frmt);
				ClientStatic.Log(string.Format("Invalid url: {0}. {1}", url, ex.Message));
			}

		}

		/// <summary>
		/// Injects a script that forwards page clicks to the JS object bound under
		/// ClickerListenerBound.boundClass in InitializeCustom. That object then raises
		/// cefBrowser_Click.
		/// </summary>
		private void Designer_HandleClick()
		{
			string script = JSQuery.Document_HandleClick(ClickerListenerBound.boundClass, ClickerListenerBound.boundFun);
			cefBrowser.ExecuteScriptAsync(script);
		}

		private void UnselectPreviousElement()
		{
			WebDesigner.ClearSelection();
		}

		/// <summary>
		/// Unknown ids and the body element are never selected.
		/// </summary>
		private void SelectElementById(string id)
		{
			IMyHtmlElement htmlElem = GetElementById(id);
			if (htmlElem == null)
			{
				return;
			}

			if (htmlElem.TagName == "body")
			{
				return;
			}

			WebDesigner.SetSelection(htmlElem);
		}

		/// <summary>
		/// One-shot: the flag is cleared before any work, so when FrameLoadStart and AddressChanged
		/// both fire for one navigation, this runs only once. It is armed again only after a page
		/// is prepared in the frame-complete or load-failed handlers. In run-time mode with a
		/// loaded source, the runner collects the user's values from the page being left.
		/// </summary>
		private void OnPageExit()
		{
			if (!m_CanHandlePageExit)
			{
				return;
			}

			m_CanHandlePageExit = false;
			if (IsDesigner)
			{
				WebDesigner.ClearOnPageExit();
			}

			if (IsRunner && Runner.IsSourceLoaded)
			{
				if (Runner.Mode == ERunnerMode.rmRunTime)
				{
					Runner.GetUserValues();
				}

			}

		}

		public void Find()
		{
		}

		public void UpdateLayout()
		{
		}

		/// <summary>
		/// Same field as SelectedObject, but without cloning. The setter's cast throws for any
		/// other IDataObject type, while null passes.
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
		/// Resets the modified flag, stretches the loading window over the control with the parent
		/// form as owner, and shows it before the executer prepares the browser; HideLoadbar
		/// removes it once the page is prepared. In the designer, an existing selected object
		/// restores the selection and otherwise start conditions are set. The data is then linked
		/// to the designer before the inspector opens.
		/// </summary>
		public void ClientShow()
		{
			try
			{
				IsModified = false;
				if (m_Executer != null)
				{
					Rectangle rect = RectangleToScreen(ClientRectangle);
					LF.Bounds = new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height);
					LF.Owner = this.ParentForm;
					LF.Show();
					LF.Refresh();
					if (IsDesigner)
					{
						WebDesigner.PrepareBrowserBySource();
						if (SelectedObject != null)
						{
							WebDesigner.SetSelection();
						}
						else
						{
							WebDesigner.InitStartCondition();
						}

						if (m_Data != null)
						{
							m_Data.ClientExecuter = WebDesigner;
						}
						WebDesigner.ShowInspector();
					}
					else if (IsRunner)
					{
						Runner.PrepareBrowserBySource();
					}
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, ClientShow", ex);
			}

		}

		/// <summary>
		/// The designer hides its inspector, removes temporary content, clears the selection and
		/// hides the loading window. Both modes then run the executer's PrepareBrowserToHide.
		/// </summary>
		public void ClientHide()
		{
			try
			{
				if (m_Executer != null)
				{
					if (IsDesigner)
					{
						if (WebDesigner.Inspector != null)
						{
							WebDesigner.Inspector.Hide();
						}

						WebDesigner.RemoveTemp();
						WebDesigner.ClearSelection();
						if (LF != null)
						{
							LF.Hide();
						}

					}

					m_Executer.PrepareBrowserToHide();
				}

			}
			catch (Exception ex)
			{
				ClientStatic.Log("_WebDesigner, Form, ClientHide", ex);
			}

		}

		/// <summary>
		/// Sends keys from the main form through the same handler and marks them handled, even when
		/// no designer reacts.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			OnKeyDown(e.KeyCode);
			e.Handled = true;
		}

		/// <summary>
		/// Does nothing without a WebDesigner, so runner mode ignores these keys. F11 opens the
		/// inspector, Ctrl or Ctrl+Shift is passed to SetSelection, and Delete removes the selected
		/// objects.
		/// </summary>
		private void OnKeyDown(Keys keycode)
		{
			if (WebDesigner == null)
			{
				return;
			}

			switch (keycode)
			{
				case Keys.F11:
					WebDesigner.ShowInspector();
					break;
				case Keys.ControlKey:
				case Keys.ControlKey | Keys.Shift:
					WebDesigner.SetSelection(keycode);
					break;
				case Keys.Delete:
					if (IsDesigner)
					{
						WebDesigner.DeleteSelectedObjects();
					}

					break;
			}

		}

		/// <summary>
		/// Ctrl plus the wheel steps the stored zoom by 25 percent: up through 125, 150, 175 and
		/// 200 from 100, and down through 75, 50 and 25. Each step checks its bound before moving,
		/// so the zoom stays between 25 and 200. The value is kept in the registry entry
		/// webformzoom and defaults to 100.
		/// </summary>
		private void OnMouseWheel(object sender, MouseEventArgs e)
		{
			bool bCtrlPressed = (ModifierKeys & Keys.Control) == Keys.Control;
			if (!bCtrlPressed)
			{
				return;
			}

			int delta = e.Delta;
			int zoom = ClientStatic.Registry_GetInt("webformzoom", 100);
			if (zoom > 25 && delta < 0)
			{
				SetZoom(zoom - 25);
				return;
			}

			if (zoom < 200 && delta > 0)
			{
				SetZoom(zoom + 25);
			}

		}

		private void PanelMain_SizeChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Chromium zoom levels are powers of 1.2, so the percentage is converted with a base-1.2
		/// logarithm: 100 gives 0, 125 about 1.22, 200 about 3.80 and 25 about -7.60. Nothing is
		/// applied or stored while the browser is missing, not yet initialized or loading.
		/// </summary>
		private void SetZoom(int zoom)
		{
			if (cefBrowser == null || !cefBrowser.IsBrowserInitialized || cefBrowser.IsLoading)
			{
				return;
			}

			double deltaPercent = System.Math.Log(zoom / 100.0) / System.Math.Log(1.2);
			cefBrowser.SetZoomLevel(deltaPercent);
			ClientStatic.Registry_Set("webformzoom", zoom);
		}

		private void miGotoLink_Click(object sender, ClickEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string LinkUrl = e == null ? string.Empty : e.LinkUrl;
				BeginInvoke(new Action(delegate () {
					miGotoLink_Click_mainThread(LinkUrl);
				}));
			}
		}
		/// <summary>
		/// Context-menu links navigate inside this browser through internal_Navigate and leave the
		/// base URL unchanged.
		/// </summary>
		private void miGotoLink_Click_mainThread(string url)
		{
			internal_Navigate(url);
		}

		/// <summary>
		/// Each designer menu action below follows the same pattern: marshal to the UI thread, then
		/// act only when the executer is a designer.
		/// </summary>
		private void miDelete_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miDelete_Click_mainThread();
				}));
			}
		}

		private void miDelete_Click_mainThread()
		{
			if (IsDesigner)
			{
				WebDesigner.DeleteSelectedObjects();
			}

		}

		private void miMoveToParent_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miMoveToParent_Click_mainThread();
				}));
			}
		}

		private void miMoveToParent_Click_mainThread()
		{
			if (IsDesigner)
			{
				WebDesigner.MoveToParent();
			}

		}

		private void miMoveToTop_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miMoveToTop_Click_mainThread();
				}));
			}
		}

		private void miMoveToTop_Click_mainThread()
		{
			if (IsDesigner)
			{
				WebDesigner.MoveToTop();
			}

		}

		private void miDeleteMoveToParent_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miDeleteMoveToParent_Click_mainThread();
				}));
			}
		}

		private void miDeleteMoveToParent_Click_mainThread()
		{
			if (IsDesigner)
			{
				WebDesigner.DeleteMoveToParent();
			}

		}

		private void miDeleteMoveToTop_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miDeleteMoveToTop_Click_mainThread();
				}));
			}
		}

		private void miDeleteMoveToTop_Click_mainThread()
		{
			if (IsDesigner)
			{
				WebDesigner.DeleteMoveToTop();
			}

		}

		private void miOpen_Click(object sender, ClickEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string LinkUrl = e == null ? string.Empty : e.LinkUrl;
				BeginInvoke(new Action(delegate () {
					miOpen_Click_mainThread(LinkUrl);
				}));
			}
		}
		/// <summary>
		/// Opens the link in this browser, as Go to link does.
		/// </summary>
		private void miOpen_Click_mainThread(string url)
		{
			internal_Navigate(url);
		}

		private void miOpenBrowser_Click(object sender, ClickEventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				string LinkUrl = e == null ? string.Empty : e.LinkUrl;
				BeginInvoke(new Action(delegate () {
					miOpenBrowser_Click_mainThread(LinkUrl);
				}));
			}
		}
		/// <summary>
		/// Opens the link outside this control through ClientStatic.BrowseWeb.
		/// </summary>
		private void miOpenBrowser_Click_mainThread(string url)
		{
			ClientStatic.BrowseWeb(url);
		}

		private void miHome_Click(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			if (InvokeRequired)
			{
				BeginInvoke(new Action(delegate () {
					miHome_Click_mainThread();
				}));
			}
		}

		/// <summary>
		/// Returns to the base URL unless it is already the loaded page.
		/// </summary>
		private void miHome_Click_mainThread()
		{
			if (!m_BasicUrl.Equals(m_LoadedUrl))
			{
				internal_Navigate(m_BasicUrl);
			}

		}

		/// <summary>
		/// Address of the last prepared run-time page, with file prefixes and the fragment removed.
		/// An empty value or about:blank makes the next page count as changed.
		/// </summary>
		string m_PreviousLocation = "";
		string m_FirstLocation = "";
		string m_FirstLink = "";
		bool m_SetDefaultsOnLink = true;
		/// <summary>
		/// Id-to-wrapper cache, filled by GetElementById and emptied at every document-ready.
		/// </summary>
		Hashtable m_ElementByIdHash = new Hashtable();
		/// <summary>
		/// Called when a page is complete. A designer with a source and a selected object prepares
		/// the design area for a temporary source, or the link variant for an HTTP source. A
		/// design-time runner builds from the cached DOM until the source is marked loaded, and a
		/// run-time runner inserts values. On success the source is marked loaded, and the finally
		/// block always hides the loading window, even after a logged error.
		/// </summary>
		private void PrepareArea(string url)
		{
			try
			{
				try
				{
					if (IsDesigner && WebFormSource != null && SelectedObject != null)
					{
						switch (WebFormSource.SourceType)
						{
							case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.wfsTemp:
								WebDesigner.PrepareDesignArea();
								break;
							case lanvaria.Service.ScriptLogicSpace.EWebFormSrcType.wfsHttp:
								WebDesigner.PrepareDesignAreaLink();
								break;
						}

					}

					if (IsRunner)
					{
						switch (Runner.Mode)
						{
							case ERunnerMode.rmDesignTime:
								if (Executer.IsSourceLoaded == false)
								{
									Runner.PrepareBrowserByDom(ref sDom);
								}

								break;
							case ERunnerMode.rmRunTime:
								string __address = url;
								__address = __address.Replace("file:///", "").Replace("file://", "").Replace("mhtml:", "");
								int iInd = __address.IndexOf("#");
								if (iInd >= 0)
								{
									__address = __address.Substring(0, iInd);
								}

								bool bPageChanged = false;
								if ((m_PreviousLocation == "about:blank" || m_PreviousLocation == ""))
								{
									bPageChanged = true;
								}

								// Values are inserted on every page while SetDefaultsOnLink is
								// true, which is the default. Otherwise they are inserted only on
								// the first page after an empty or blank one.
								if ((m_SetDefaultsOnLink || bPageChanged))
								{
									Runner.InsertValues();
								}

								if (bPageChanged && url != "about:blank")
								{
									m_FirstLocation = url;
								}

								m_PreviousLocation = __address;
								break;
						}

					}

					Executer.IsSourceLoaded = true;
				}
				catch(Exception Ex)
				{
					ClientStatic.Log("_WebDesigner", Ex);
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
		/// <summary>
		/// Posts the hide through BeginInvoke, so it runs after the current UI work. It is skipped
		/// when the control is already disposed.
		/// </summary>
		private void HideLoadbar()
		{
			if (this.IsDisposed)
			{
				return;
			}

			this.BeginInvoke(new System.Action(() =>
			{
				if (LF != null)
				{
					LF.Hide();
				}

			}));
		}

		/// <summary>
		/// Reloads without bypassing the cache.
		/// </summary>
		private void UpdateBrowserBySourceChange()
		{
			ReloadPage(false);
		}
	}
}
