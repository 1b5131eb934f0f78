/*
 * Shows a web form page in an embedded browser, with a client-info panel, a caption tab and Stop,
 * Next and Back buttons, and turns the operator's choice into m_Answer plus a DialogResult.
 * PrepareShow loads each page, taking form metadata and MHT data through a static cache shared by
 * all windows. Buttons, the tab cross, Ctrl+Enter, the Public* methods and browser commands all
 * lead to NextAction, PrevAction or StopAction. These fill m_Answer, store a one-shot callback in
 * mi_AfterLoad and navigate to a blank page; Browser_DocumentReady then runs the callback to close
 * or hide the window and optionally send the answer.
 */
namespace galriTra.WebFormDesignerCef
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Timers;

	using lanvaria.Classes;
	using lanvaria.Objects;
	using lanvaria.Service;
	using lanvaria.Service.ScriptLogicSpace;
	using lanvaria.Service.ScriptLogicSpace.Talk;
	using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;

	using galriTra.Controls;
	using galriTra.WebFormDesignerCef.Common;


	/// <summary>
	/// Окно отображения формы веб-страницы
	/// </summary>
	public class WebFormPreview : lanvariaResizableFormByFrame, IFormPreview, IWebFormPreview
	{
		/// <summary>
		/// Colour group index; the constructor indexes the ClientColors button arrays with the same
		/// value, 3.
		/// </summary>
		private const int m_set_nColorGroupNum = 3;

		/// <summary>
		/// Design-time inputs kept by the preview constructor and handed to browserControl;
		/// PrepareShow does not touch them.
		/// </summary>
		private DataWebForm m_Data;
		private CWebFormSource m_WebFormSource;
		private CScriptHandle m_Script;

		/// <summary>
		/// Fill-docked host for browserControl; it stays in place while PrepareShow may dispose and
		/// recreate the browser control inside it.
		/// </summary>
		private System.Windows.Forms.Panel browserPanel;
		/// <summary>
		/// Wraps the Runner that executes the page; it is replaced when the RecreateDlgWebBrowser
		/// setting is "1", so do not hold a reference to it across shows.
		/// </summary>
		private WebFormCtrl browserControl;
		private galriTra.Controls.FormInfo formInfo;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel PanelButtons;
		private galriTra.Controls.lanvariaButton btStop;
		private galriTra.Controls.lanvariaButton btNext;
		private galriTra.Controls.lanvariaButton btPrev;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaSmallTabPanel Tab;
		private galriTra.Controls.lanvariaButton btShow;
		private galriTra.Controls.lanvariaBevel lanvariaBevel1;
		private System.Windows.Forms.Panel panelBevel;
		private galriTra.Controls.SwitchControl Switch;

		private bool m_bShowVisible;
		/// <summary>
		/// Answer being built for the current show; PrepareShow replaces it, and the action methods
		/// fill it before closing or hiding.
		/// </summary>
		private CShowCardAnswerParams m_Answer;
		/// <summary>
		/// None until Next, Back or Stop picks a result; Closing and the tab cross use None to tell
		/// that no choice has been made yet.
		/// </summary>
		private DialogResult m_RetDialogResult;
		/// <summary>
		/// When true the window is hidden instead of closed after an answer, and a user close is
		/// cancelled.
		/// </summary>
		private bool m_HideInsteadClose;
		/// <summary>
		/// When true the window sends m_Answer to the server itself after closing or hiding, on a
		/// background thread.
		/// </summary>
		private bool m_SendAnswerToServerSelf;
		/// <summary>
		/// Set by the owner to make the Closing handler return without doing anything.
		/// </summary>
		private bool m_Disposing;
		/// <summary>
		/// Back behaviour from the command: 0 or 1 answers at once, 2 submits the page first, other
		/// values do nothing; a value above 0 shows btPrev.
		/// </summary>
		private int m_BackMode;
		/// <summary>
		/// Mirror the enabled state of Next, Stop and Back for the Public* methods, the tab cross
		/// and Ctrl+Enter; volatile, so reads see the latest write from any thread.
		/// </summary>
		private volatile bool b_Next;
		private volatile bool b_Stop;
		private volatile bool b_Prev;
		/// <summary>
		/// When true, Back also stores the page's input values in the answer.
		/// </summary>
		private volatile bool b_SaveIfBack;
		/// <summary>
		/// One-shot action run by Browser_DocumentReady after the next page load; while non-null a
		/// submit or close is in progress, which the tab cross and Closing check.
		/// </summary>
		private MethodInvoker mi_AfterLoad;

		/// <summary>
		/// Prefix of the localisation keys used by SetLanguage.
		/// </summary>
		private string m_LangPref = "cli.dialog.forms.";

		/// <summary>
		/// Получение данных формы (инкапсуляция внутреннего объекта)
		/// </summary>
		public CShowCardAnswerParams Answer
		{
			// Creates the answer lazily and stamps the current show id on every read, so callers
			// get the id of the latest PrepareShow.
			get
			{
				if (m_Answer == null) m_Answer = new CShowCardAnswerParams();
				m_Answer.IdShow = m_IdShow;
				return m_Answer;
			}
		}

		public DialogResult RetDialogResult
		{
			get { return m_RetDialogResult; }
			set { m_RetDialogResult = value; }
		}

		public bool HideInsteadClose
		{
			get { return m_HideInsteadClose; }
			set { m_HideInsteadClose = value; }
		}

		public bool SendAnswerToServerSelf
		{
			get { return m_SendAnswerToServerSelf; }
			set { m_SendAnswerToServerSelf = value; }
		}

		public bool Disposing
		{
			get { return m_Disposing; }
			set { m_Disposing = value; }
		}

		public string Comment
		{
			get { return this.formInfo.Comment; }
		}

		public bool ShowSwitch
		{
			get { return this.Switch.Visible; }
			set { this.Switch.Visible = value; }
		}

		public bool SwitchEnabled
		{
			get { return this.Switch.Enabled; }
			set { this.Switch.Enabled = value; }
		}

		public Guid TaskId
		{
			get { return this.Switch.TaskId; }
			set { this.Switch.TaskId = value; }
		}

		public object GetUserValues()
		{
			// The Runner reads the current inputs from the page into Runner.Values before they are
			// returned.
			this.browserControl.Runner.GetUserValues();
			return this.browserControl.Runner.Values;
		}

		public void SetPhoneControl(Control ctrl)
		{
			this.formInfo.SetPhoneControl(ctrl);
		}

		/// <summary>
		/// Id of the current show, copied into the answer; empty until PrepareShow runs.
		/// </summary>
		private Guid m_IdShow = Guid.Empty;
		/// <summary>
		/// Next behaviour from the command: 0 or 1 answers at once, 2 only submits the page and
		/// stays open, 3 submits and answers after the page reloads or after 3 seconds; other
		/// values do nothing. A value above 0 enables btNext.
		/// </summary>
		private int m_NextMode = 1;
		/// <summary>
		/// Whether the info and button panels are shown; when false, PublicNext, PublicStop,
		/// PublicPrev and Ctrl+Enter skip their enabled checks, because PrepareShow then leaves the
		/// flags as an earlier show set them.
		/// </summary>
		private volatile bool b_ShowControls = true;

		/// <summary>
		/// Запуск операции показа страницы
		/// </summary>
		public void PrepareShow(CShowCardCommandParams CommandParams)
		{
			// Readies the window for one show: resets the answer state, applies the command's
			// modes and buttons, resolves metadata and the MHT page, then loads a blank page and
			// runs the Runner. Any exception, including a malformed ExtParam or a missing MHT, is
			// logged here and does not reach the caller.
			try
			{
				// With this setting each show gets a new browser control and Runner; the old
				// control is removed from the panel before disposal so browserPanel does not hold
				// two.
				if (AppConfiguration.AppSettings["RecreateDlgWebBrowser"] == "1")
				{
					if (this.browserControl != null)
					{
						this.browserPanel.Controls.Remove(this.browserControl);
						this.browserControl.Dispose();
						this.browserControl = null;
					}
					this.InitializeComponentCustom();
				}

				// A fresh answer per show, so no reaction, comment or values from an earlier show
				// carry over.
				m_Answer = new CShowCardAnswerParams();

				m_IdShow = CommandParams.IdShow;
				this.m_Answer.IdShow = m_IdShow;
				m_NextMode = CommandParams.NextMode;
				m_BackMode = CommandParams.BackMode;
				b_SaveIfBack = CommandParams.SaveIfBack;
				ArrayList values = CommandParams.TextClientArray;
				string header = CommandParams.TextDirection;
				string comment = CommandParams.Comment;
				object ExtParam = CommandParams.ExtParam;
				bool btnStopVisible = CommandParams.AllowStop;
				bool btnShowVisible = CommandParams.ShowSwitch;
				var setDefaultsOnLink = CommandParams.SetDefaultsOnLink;

				// На старте считаем что результат отсутствует
				this.m_RetDialogResult = DialogResult.None;
				// Re-arms close-means-Next, which SetCloseNoNext may have turned off for the
				// previous show.
				m_NextOnClose = true;

				ClientStatic.Log("WebForm is preparing to show");

				// One flag drives the info panel, splitter, button panel and bevel together; the
				// button setup below runs only when they are shown.
				this.formInfo.Visible = this.splitter1.Visible = this.PanelButtons.Visible = this.panelBevel.Visible = this.b_ShowControls = CommandParams.ShowControls;
				if (this.b_ShowControls)
				{
					SetInfoField(values, comment);

					this.Tab.Caption = header;
					this.Switch.Visible = btnShowVisible;
					this.btPrev.Enabled = true;
					// Each chained assignment keeps the volatile flag equal to the button state,
					// e.g. NextMode 0 disables Next and clears b_Next.
					this.btNext.Enabled = this.b_Next = m_NextMode > 0;
					this.btStop.Enabled = this.b_Stop = btnStopVisible;
					// btPrev is enabled here and offered only through visibility, e.g. BackMode 0
					// hides it and clears b_Prev.
					this.btPrev.Visible = this.b_Prev = m_BackMode > 0;
				}

				mi_AfterLoad = null;
				// ExtParam must be an object array of at least nine items in this order: object
				// id, form id, script load id, metadata, source, values, MHT id, MHT cache id, MHT
				// data; a null or shorter array throws and the show is only logged.
				var paramArray = ExtParam as object[];
				var formObjId = (int)paramArray[0];
				var formId = (Guid)paramArray[1];
				var scrLoadId = (uint)paramArray[2];
				var pageMetadata = paramArray[3] as lanvaria.Service.ScriptLogicSpace.Talk.WebForm.DataWebForm;
				var pageSource = paramArray[4] as lanvaria.Service.ScriptLogicSpace.CWebFormSource;
				var pageValues = paramArray[5] as System.Collections.ArrayList;
				var mhtId = (Guid)paramArray[6];
				var mhtCacheId = (uint)paramArray[7];
				var mhtData = paramArray[8];

				// Metadata not sent inline is taken from the static cache keyed by form id,
				// falling back to the server.
				if (pageMetadata == null && formId != Guid.Empty)
				{
					// Достаем метаданные формы из кэша. Если кэша нет или кэш протух - скачиваем с сервера
					FormCache cachedForm = null;
					// The lock covers lookup, insertion and the last-used stamps that
					// SeedOldMetadata reads; the entry is filled outside it.
					lock (m_CachedMetadata.SyncRoot)
					{
						cachedForm = m_CachedMetadata[formId] as FormCache;
						if (cachedForm == null)
						{
							cachedForm = new FormCache();
							m_CachedMetadata[formId] = cachedForm;
						}
						cachedForm.LastUsedTick = (uint)Environment.TickCount;
						cachedForm.LastUsedDateTime = DateTime.Now;
					}
					// Refetches when the script load id changed, e.g. cached 5 and command 6, or
					// when an earlier fetch left no metadata.
					if (cachedForm.CacheIdScriptLoad != scrLoadId || cachedForm.Metadata == null)
					{
						cachedForm.CacheIdScriptLoad = scrLoadId;
						cachedForm.ObjectId = formObjId;
						cachedForm.FormId = formId;
						cachedForm.Metadata = ClientStatic.CP.Card_Client_GetFormMetadata(formId) as DataWebForm;
						cachedForm.MetadataSerialized = SerializeHelper.SerializeBytes(cachedForm.Metadata);
					}
					// Each show gets an object rebuilt from the stored bytes instead of sharing
					// the cached Metadata instance.
					pageMetadata = SerializeHelper.DeserializeBytes(cachedForm.MetadataSerialized) as DataWebForm;
				}

				galriTra.WebFormDesignerCef.WebFormPreview.HtmlPageData mhtFound = null;

				// Inline MHT data takes precedence over the cache; it must be an array of
				// last-write time, size and bytes, otherwise mhtFound stays null.
				if (mhtData != null)
				{
					var mhtDataArray = mhtData as object[];
					if (mhtDataArray != null)
					{
						mhtFound = new HtmlPageData();
						mhtFound.mhtLWT = (DateTime)mhtDataArray[0];
						mhtFound.mhtSize = (long)mhtDataArray[1];
						mhtFound.mhtBytes = mhtDataArray[2] as byte[];
					}
				}
				else if (mhtId != Guid.Empty)
				{
					// Достаем страницу браузера из кэша. Если кэша нет или кэш протух - скачиваем с сервера
					FormCache cachedForm = null;
					// MHT entries share m_CachedMetadata with metadata entries, keyed by the MHT
					// id instead of the form id.
					lock (m_CachedMetadata.SyncRoot)
					{
						cachedForm = m_CachedMetadata[mhtId] as FormCache;
						if (cachedForm == null)
						{
							cachedForm = new FormCache();
							m_CachedMetadata[mhtId] = cachedForm;
						}
						cachedForm.LastUsedTick = (uint)Environment.TickCount;
						cachedForm.LastUsedDateTime = DateTime.Now;
					}
					if (cachedForm.mhtId != mhtId || cachedForm.mhtData == null)
					{
						cachedForm.mhtId = mhtId;
						cachedForm.mhtCacheId = mhtCacheId;
						// The page is fetched by MHT id through the same metadata call; a result
						// that is not an array leaves the entry's htmlData as it was.
						var mhtResult = ClientStatic.CP.Card_Client_GetFormMetadata(mhtId);
						var mhtResultArray = mhtResult as object[];
						if (mhtResultArray != null)
						{
							mhtFound = new HtmlPageData();
							mhtFound.mhtLWT = (DateTime)mhtResultArray[0];
							mhtFound.mhtSize = (long)mhtResultArray[1];
							mhtFound.mhtBytes = mhtResultArray[2] as byte[];
							cachedForm.htmlData = mhtFound;
						}
					}
					// Whatever the entry holds is used, so a failed fetch can still yield an
					// earlier page or null.
					mhtFound = cachedForm.htmlData;
				}

				// A missing form gets empty metadata so the browser control never receives null.
				if (pageMetadata == null)
				{
					pageMetadata = new DataWebForm();
				}

				browserControl.Data = pageMetadata;
				browserControl.WebFormSource = pageSource;
				browserControl.SetDefaultsOnLink = setDefaultsOnLink;
				browserControl.Runner.Values = pageValues;
				// Cleared for every show; only an MHT source sets it again below.
				browserControl.Runner.HtmlFileInfo = null;

				// pageSource must be non-null here, or the show ends in the outer catch.
				if (pageSource.SourceType == EWebFormSrcType.fsFileMHT)
				{
					if (mhtFound == null)
					{
						// Aborts the show, since an MHT source without page data cannot be
						// displayed; the outer catch logs it.
						throw new NullReferenceException("WebFormAwe, PrepareShow, с сервера не пришел MHT");
					}

					// Each show extracts into its own folder under the temp directory, named by
					// the first 8 characters of a new Guid, e.g. ExtractMHT\1a2b3c4d.
					var folderWeb = Path.Combine(LanvariaApp.TempDirectory, string.Format("ExtractMHT\\{0}", Guid.NewGuid().ToString().Substring(0, 8)));
					// Default entry file, kept if extraction fails.
					var mhtFileName = "page.mht";
					if (mhtFound.Files == null)
					{
						try
						{
							// The extractor gets the bytes decoded with the system default code
							// page, while the raw bytes are written unchanged as page.mht.
							var mhtText = System.Text.Encoding.Default.GetString(mhtFound.mhtBytes);

							var mhtFileNameFull = Path.Combine(folderWeb, "page.mht");
							FileOperator.WriteBinaryFile(mhtFileNameFull, mhtFound.mhtBytes);

							var result = Utils.ExtractFilesFromMHT(mhtText, folderWeb);
							// The extractor returns the path of the page to open; only its file
							// name is kept, because the folder is folderWeb.
							mhtFileName = Path.GetFileName(result);
						}
						catch (Exception ex)
						{
							// Extraction errors are logged and the show goes on with page.mht as
							// the entry file.
							ClientStatic.Log(ex);
						}
					}

					browserControl.Runner.HtmlFileInfo = new SHtmlFileInfo(folderWeb, mhtFileName);
				}

				// Blank first so the new page replaces the previous show's; mi_AfterLoad was
				// cleared above, so this load triggers no callback.
				this.NavigateToBlank();
				browserControl.Runner.Execute();
				browserControl.Runner.BrowserControl.FocusControl();
				browserControl.Select();
				// Unsigned tick arithmetic survives the TickCount wrap: last seed 4294967000 and
				// now 100 give 396 ms, not a negative. While m_LastSeedTick is 0, no cleanup
				// starts during the first hour of system uptime.
				var tickNow = (uint)Environment.TickCount;
				if (tickNow - m_LastSeedTick > 3600 * 1000)
				{
					// Cleanup runs on a background thread; SeedOldMetadata repeats the interval
					// check and moves m_LastSeedTick itself.
					lanvaria.Service.ResourceCounter.StartThread((MethodInvoker)SeedOldMetadata, null);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Конструктор окна
		/// </summary>
		public WebFormPreview()
		{
			// Errors during construction are only logged, which can leave a partly built window.
			try
			{
				// Order matters: browserPanel must exist before InitializeComponentCustom puts the
				// browser control into it, and both come before the designer layout.
				this.InitializeBrowserPanel();
				this.InitializeComponentCustom();

				//
				// Required for Windows Form Designer support
				//
				this.InitializeComponent();

				AutoMaximizable = true;
				this.BorderWidth = 3;
				// Replaces the placeholder texts starting with # from InitializeComponent with
				// localised ones.
				SetLanguage();

				#region Оформление согласно собственным параметрам

				// Back stays hidden until PrepareShow sees a BackMode above 0.
				this.btPrev.Visible = false;

				// параметры кнопки Стоп
				this.btStop.BorderColor = ClientColors.c_ButtonBorderColor[3];
				this.btStop.BackColor = ClientColors.c_ButtonBackColor[3];
				this.btStop.BackColor2 = ClientColors.c_ButtonBackTopColor[3];
				this.btStop.BackColor3 = ClientColors.c_ButtonBackTopDownColor[3];

				// параметры кнопки Далее
				this.btNext.BorderColor = ClientColors.c_ButtonBorderColor[3];
				this.btNext.BackColor = ClientColors.c_ButtonBackColor[3];
				this.btNext.BackColor2 = ClientColors.c_ButtonBackTopColor[3];
				this.btNext.BackColor3 = ClientColors.c_ButtonBackTopDownColor[3];

				// параметры кнопки Назад
				this.btPrev.BorderColor = ClientColors.c_ButtonBorderColor[3];
				this.btPrev.BackColor = ClientColors.c_ButtonBackColor[3];
				this.btPrev.BackColor2 = ClientColors.c_ButtonBackTopColor[3];
				this.btPrev.BackColor3 = ClientColors.c_ButtonBackTopDownColor[3];

				// параметры кнопки Показать информацию
				this.btShow.BorderColor = ClientColors.c_ButtonBorderColor[3];
				this.btShow.BackColor = ClientColors.c_ButtonBackColor[3];
				this.btShow.BackColor2 = ClientColors.c_ButtonBackTopColor[3];
				this.btShow.BackColor3 = ClientColors.c_ButtonBackTopDownColor[3];
				#endregion

				// Gives Answer, GetInputValues and the action methods an object before the first
				// PrepareShow.
				m_Answer = new CShowCardAnswerParams();

				base.Left = 0;
				base.Top = 0;
				ShouldMaximize();
				#region Иконка
				this.Icon = CGraphic.GetAppIcon();
				#endregion
			}
			catch (Exception exc)
			{
				ClientStatic.Log("Constructor FormPreview. " + exc.StackTrace);
			}
		}

		/// <summary>
		/// Конструктор окна предпросмотра
		/// </summary>
		public WebFormPreview(DataWebForm Data, CWebFormSource WebFormSource, CScriptHandle Script, ref string sDom)
			: this()
		{
			// Design-time preview: the info panel gets four localised sample rows and the page
			// runs in ERunnerMode.rmDesignTime instead of through PrepareShow.
			try
			{
				#region Установка контактной информации в виде таблицы поле-значение
				string fieldName = "";
				string fieldValue = "";
				ArrayList values = new ArrayList();
				fieldName = Lang.Get("cli.modules.admin.scripts.formdesigner.contacth1", "Организация");
				fieldValue = Lang.Get("cli.modules.admin.scripts.formdesigner.contactv1", "ООО Образец");
				// Each row is a two-item array of field name and value, the shape SetInfoField
				// passes to formInfo.AbonentInfo.
				values.Add(new object[] { fieldName, fieldValue });
				fieldName = Lang.Get("cli.modules.admin.scripts.formdesigner.contacth2", "Контактное лицо");
				fieldValue = Lang.Get("cli.modules.admin.scripts.formdesigner.contactv2", "Петров Пётр Петрович");
				values.Add(new object[] { fieldName, fieldValue });
				fieldName = Lang.Get("cli.modules.admin.scripts.formdesigner.contacth3", "Последнее обращение");
				fieldValue = Lang.Get("cli.modules.admin.scripts.formdesigner.contactv3", "25.12.2006");
				values.Add(new object[] { fieldName, fieldValue });
				fieldName = Lang.Get("cli.modules.admin.scripts.formdesigner.contacth4", "Сумма транзакций");
				fieldValue = Lang.Get("cli.modules.admin.scripts.formdesigner.contactv4", "2504");
				values.Add(new object[] { fieldName, fieldValue });
				this.SetInfoField(values, "");
				#endregion

				m_Data = Data;
				m_WebFormSource = WebFormSource;
				m_Script = Script;

				browserControl.Data = this.m_Data;
				browserControl.WebFormSource = this.m_WebFormSource;
				browserControl.Script = this.m_Script;
				// sDom is only read here; this constructor does not write back to the ref
				// argument.
				browserControl.sDom = sDom;
				if (browserControl.Runner != null)
				{
					browserControl.Runner.Mode = ERunnerMode.rmDesignTime;
					browserControl.Runner.Preview();
				}
			}
			catch (Exception exc)
			{
				ClientStatic.Log("Constructor FormPreview. " + exc.StackTrace);
			}
		}

		/// <summary>
		/// Освобождение занятых ресурсов.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Releases the designer container and the browser control before the base form;
			// browserControl is set to null so a second call skips it.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (browserControl != null)
			{
				browserControl.Dispose();
				browserControl = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Leaves the page on a blank document once the window has closed.
			this.NavigateToBlank();
			base.OnClosed(e);
		}

		private void InitializeBrowserPanel()
		{
			browserPanel = new System.Windows.Forms.Panel();
			// Added to FormPanelMain before InitializeComponent adds the other panels, so Windows
			// Forms docks it last and it fills the area left by the info panel, tab and bottom
			// panels.
			this.FormPanelMain.Controls.Add(browserPanel);
			browserPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			browserPanel.Name = "browserPanel";
			browserPanel.TabIndex = 0;
		}

		private void InitializeComponentCustom()
		{
			// Each call builds a new Runner and control pair and subscribes to its browser events.
			Runner runner = new Runner();

			this.browserControl = new WebFormCtrl(runner);

			// Keep this order: the control joins browserPanel, Runner.Init receives it, and only
			// then are events wired on Runner.BrowserControl.
			this.browserPanel.Controls.Add(this.browserControl);

		  // инициализируем Runner
			this.browserControl.Runner.Init(this.browserControl);

			this.browserControl.ColorBack = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.browserControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.browserControl.Name = "browserControl";
			this.browserControl.Script = null;
			this.browserControl.TabIndex = 0;

			// WindowClosing stops the page from closing the window, DocumentReady drives
			// mi_AfterLoad, and LanvariaCommand carries commands raised by the page.
			this.browserControl.Runner.BrowserControl.WindowClosing += new System.ComponentModel.CancelEventHandler(this.Browser_WindowClosing);
			this.browserControl.Runner.BrowserControl.DocumentReady += new System.EventHandler(this.Browser_DocumentReady);
			this.browserControl.Runner.BrowserControl.LanvariaCommand += new MethodInvokerString(this.BrowserControl_LanvariaCommand);
		}

		/// <summary> 
		/// Обязательный метод для поддержки конструктора - не изменяйте 
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.formInfo = new galriTra.Controls.FormInfo();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.Tab = new galriTra.Controls.lanvariaSmallTabPanel();
			this.PanelButtons = new System.Windows.Forms.Panel();
			this.Switch = new galriTra.Controls.SwitchControl();
			this.btShow = new galriTra.Controls.lanvariaButton();
			this.btStop = new galriTra.Controls.lanvariaButton();
			this.btNext = new galriTra.Controls.lanvariaButton();
			this.btPrev = new galriTra.Controls.lanvariaButton();
			this.panelBevel = new System.Windows.Forms.Panel();
			this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
			this.FormPanelMain.SuspendLayout();
			this.PanelButtons.SuspendLayout();
			this.panelBevel.SuspendLayout();
			this.SuspendLayout();
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Controls.Add(this.panelBevel);
			this.FormPanelMain.Controls.Add(this.PanelButtons);
			this.FormPanelMain.Controls.Add(this.Tab);
			this.FormPanelMain.Controls.Add(this.splitter1);
			this.FormPanelMain.Controls.Add(this.formInfo);
			this.FormPanelMain.Size = new System.Drawing.Size(906, 618);
			// 
			// formInfo
			// 
			this.formInfo.AutoScroll = true;
			this.formInfo.BackColor = System.Drawing.Color.White;
			this.formInfo.CanDragForm = true;
			this.formInfo.Comment = "";
			this.formInfo.Dock = System.Windows.Forms.DockStyle.Left;
			this.formInfo.Location = new System.Drawing.Point(0, 0);
			this.formInfo.Name = "formInfo";
			this.formInfo.Size = new System.Drawing.Size(216, 618);
			this.formInfo.TabIndex = 316;
			this.formInfo.SizeChanged += new System.EventHandler(this.formInfo_SizeChanged);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(184)))), ((int)(((byte)(208)))));
			this.splitter1.Location = new System.Drawing.Point(216, 0);
			this.splitter1.MinExtra = 500;
			this.splitter1.MinSize = 200;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(2, 618);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			this.splitter1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitter1_Paint);
			// 
			// Tab
			// 
			this.Tab.ActiveTabIndex = -1;
			this.Tab.AutoMakeTopDock = true;
			this.Tab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(162)))), ((int)(((byte)(190)))), ((int)(((byte)(217)))));
			this.Tab.Caption = "#Заголовок";
			this.Tab.CenterText = true;
			this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
			this.Tab.DrawLogo = false;
			this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 15F);
			this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Tab.Location = new System.Drawing.Point(218, 0);
			this.Tab.MaxButton = true;
			this.Tab.MinButton = true;
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(688, 50);
			this.Tab.TabIndex = 2;
			this.Tab.OnCrossClicked += new System.EventHandler(this.Tab_OnCrossClicked);
			this.Tab.DoubleClick += new System.EventHandler(this.Tab_DoubleClick);
			// 
			// PanelButtons
			// 
			this.PanelButtons.Controls.Add(this.Switch);
			this.PanelButtons.Controls.Add(this.btShow);
			this.PanelButtons.Controls.Add(this.btStop);
			this.PanelButtons.Controls.Add(this.btNext);
			this.PanelButtons.Controls.Add(this.btPrev);
			this.PanelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PanelButtons.Location = new System.Drawing.Point(218, 562);
			this.PanelButtons.Name = "PanelButtons";
			this.PanelButtons.Size = new System.Drawing.Size(688, 56);
			this.PanelButtons.TabIndex = 300;
			this.PanelButtons.SizeChanged += new System.EventHandler(this.PanelButtons_SizeChanged);
			this.PanelButtons.Paint += new System.Windows.Forms.PaintEventHandler(this.PanelButtons_Paint);
			// 
			// Switch
			// 
			this.Switch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.Switch.ColorGroup = galriTra.Controls.EColorGroup.Admin;
			this.Switch.Location = new System.Drawing.Point(291, 16);
			this.Switch.Name = "Switch";
			this.Switch.Size = new System.Drawing.Size(100, 24);
			this.Switch.TabIndex = 310;
			this.Switch.TaskId = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.Switch.UseColorGroup = true;
			// 
			// btShow
			// 
			this.btShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btShow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btShow.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btShow.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btShow.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btShow.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btShow.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btShow.ColorGroup = galriTra.Controls.EColorGroup.Operator;
			this.btShow.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btShow.Image = null;
			this.btShow.Location = new System.Drawing.Point(24, 15);
			this.btShow.Name = "btShow";
			this.btShow.ShowFocusRect = true;
			this.btShow.Size = new System.Drawing.Size(144, 24);
			this.btShow.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btShow.TabIndex = 315;
			this.btShow.TabStop = false;
			this.btShow.Text = "#Показать информацию";
			this.btShow.UseColorGroup = false;
			this.btShow.Visible = false;
			this.btShow.Click += new System.EventHandler(this.btShow_Click);
			// 
			// btStop
			// 
			this.btStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btStop.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btStop.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btStop.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btStop.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btStop.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btStop.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btStop.ColorGroup = galriTra.Controls.EColorGroup.Operator;
			this.btStop.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btStop.Image = null;
			this.btStop.Location = new System.Drawing.Point(591, 16);
			this.btStop.Name = "btStop";
			this.btStop.ShowFocusRect = true;
			this.btStop.Size = new System.Drawing.Size(80, 24);
			this.btStop.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btStop.TabIndex = 314;
			this.btStop.Text = "#Стоп";
			this.btStop.UseColorGroup = false;
			this.btStop.Click += new System.EventHandler(this.btStop_Click);
			// 
			// btNext
			// 
			this.btNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btNext.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btNext.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btNext.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btNext.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btNext.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btNext.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btNext.ColorGroup = galriTra.Controls.EColorGroup.Operator;
			this.btNext.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btNext.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btNext.Image = null;
			this.btNext.Location = new System.Drawing.Point(503, 16);
			this.btNext.Name = "btNext";
			this.btNext.ShowFocusRect = true;
			this.btNext.Size = new System.Drawing.Size(80, 24);
			this.btNext.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btNext.TabIndex = 313;
			this.btNext.Text = "#Далее";
			this.btNext.UseColorGroup = false;
			this.btNext.Click += new System.EventHandler(this.btNext_Click);
			// 
			// btPrev
			// 
			this.btPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btPrev.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btPrev.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.btPrev.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btPrev.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btPrev.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btPrev.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.btPrev.ColorGroup = galriTra.Controls.EColorGroup.Operator;
			this.btPrev.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btPrev.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btPrev.Image = null;
			this.btPrev.Location = new System.Drawing.Point(415, 16);
			this.btPrev.Name = "btPrev";
			this.btPrev.ShowFocusRect = true;
			this.btPrev.Size = new System.Drawing.Size(80, 24);
			this.btPrev.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btPrev.TabIndex = 312;
			this.btPrev.Text = "#Назад";
			this.btPrev.UseColorGroup = false;
			this.btPrev.Click += new System.EventHandler(this.btPrev_Click);
			// 
			// panelBevel
			// 
			this.panelBevel.BackColor = System.Drawing.Color.White;
			this.panelBevel.Controls.Add(this.lanvariaBevel1);
			this.panelBevel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBevel.Location = new System.Drawing.Point(218, 560);
			this.panelBevel.Name = "panelBevel";
			this.panelBevel.Size = new System.Drawing.Size(688, 2);
			this.panelBevel.TabIndex = 4;
			// 
			// lanvariaBevel1
			// 
			this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Down;
			this.lanvariaBevel1.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
			this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.lanvariaBevel1.LineMargin = 0;
			this.lanvariaBevel1.Location = new System.Drawing.Point(0, 0);
			this.lanvariaBevel1.Name = "lanvariaBevel1";
			this.lanvariaBevel1.Size = new System.Drawing.Size(690, 1);
			this.lanvariaBevel1.TabIndex = 0;
			this.lanvariaBevel1.Text = "lanvariaBevel1";
			// 
			// WebFormPreview
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(912, 624);
			this.ControlBox = false;
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(640, 480);
			this.Name = "WebFormPreview";

			this.Text = "#Диалоговая форма";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPreview_Closing);
			this.LocationChanged += new System.EventHandler(this.WebFormPreview_LocationChanged);
			this.SizeChanged += new System.EventHandler(this.WebFormPreview_SizeChanged);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WebFormPreview_KeyDown);
			this.FormPanelMain.ResumeLayout(false);
			this.PanelButtons.ResumeLayout(false);
			this.panelBevel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void SetLanguage()
		{
			this.Tab.Caption = Lang.Get(m_LangPref + "header", "Заголовок");
			this.Text = Lang.Get(m_LangPref + "formname", "Диалоговая форма");
			this.btShow.Text = Lang.Get(m_LangPref + "btnshowinfo", "Показать информацию");
			this.btStop.Text = Lang.Get(m_LangPref + "btnstop", "Стоп");
			this.btNext.Text = Lang.Get(m_LangPref + "btnnext", "Далее");
			this.btPrev.Text = Lang.Get(m_LangPref + "btnback", "Назад");
		}

		/// <summary>
		/// Dragging the window by the info panel is off while maximised and turned back on in
		/// SizeNormalized.
		/// </summary>
		protected override void SizeMaximized()
		{
			base.SizeMaximized();
			this.formInfo.CanDragForm = false;
		}

		protected override void SizeMinimized()
		{
			base.SizeMinimized();
		}

		protected override void SizeNormalized()
		{
			base.SizeNormalized();
			this.formInfo.CanDragForm = true;
		}

		private void btShow_Click(object sender, System.EventArgs e)
		{
			formInfo.Show();
			this.btShow.Visible = false;
			this.splitter1.Show();
			m_bShowVisible = false;
			PanelButtons.Invalidate();
		}

		private void PanelButtons_Paint(object sender, PaintEventArgs e)
		{
			string s = CGraphic.GetStatusCopyrightText();
			System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(this.PanelButtons.Handle);
			g.TextRenderingHint = CGraphic.TextRenderingHint;
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Far;
			Font font = CGraphic.GetFont(6.5f);
			SizeF size = g.MeasureString(s, font, 300, stringFormat);

			// Example with text width 100 and btPrev.Left 415: without btShow it needs
			// 100+6+10=116 < 415 and goes at x 6; with btShow it needs 100+6+168+40+10=324 < 415
			// and goes at x 214, right of btShow. btPrev.Left is used even when Back is hidden.
			if (!m_bShowVisible && (size.Width + 6 + 10 < this.btPrev.Left) ||
			  m_bShowVisible && (size.Width + 6 + 168 + 40 + 10 < this.btPrev.Left))
			{
				RectangleF rect;
				if (!m_bShowVisible)
				{
					rect = new RectangleF(6, this.btPrev.Bottom - (size.Height + 1), size.Width, size.Height + 1);
				}
				else
				{
					rect = new RectangleF(214, this.btPrev.Bottom - (size.Height + 1), size.Width, size.Height + 1);
				}
				// The background is filled first so earlier text does not show through.
				Brush fillBrush = new SolidBrush(PanelButtons.BackColor);
				g.FillRectangle(fillBrush, rect);
				g.DrawString(s, font, Brushes.DimGray, rect, stringFormat);
				fillBrush.Dispose();
			}
			stringFormat.Dispose();
			font.Dispose();
			g.Dispose();
		}

		private void splitter1_Paint(object sender, PaintEventArgs e)
		{
			// The top part, as tall as the caption tab, gets the header colour so the splitter
			// continues the header band; the rest uses the splitter's own colour.
			Brush brush = new SolidBrush(ClientColors.c_HeaderBack);
			RectangleF rect = new RectangleF(0, 0, e.ClipRectangle.Width, Tab.Height);
			e.Graphics.FillRectangle(brush, rect);
			brush.Dispose();
			rect = new Rectangle(0, Tab.Height, e.ClipRectangle.Width, e.ClipRectangle.Height - Tab.Height);
			brush = new SolidBrush(splitter1.BackColor);
			e.Graphics.FillRectangle(brush, rect);
			brush.Dispose();
		}

		private void lanvariaBevel1_Paint(object sender, PaintEventArgs e)
		{
			Rectangle rect = new Rectangle(0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
			e.Graphics.FillRectangle(System.Drawing.Brushes.White, rect);
		}

		private void PanelButtons_SizeChanged(object sender, EventArgs e)
		{
		}

		// Признак того, что при закрытии необходимо выполнение дальнейших действий
		private bool m_NextOnClose = true;

		/// <summary>
		/// Запретить к продолжению диалога при закрытии формы.
		/// </summary>
		public void SetCloseNoNext()
		{
			// Makes a user close with no chosen result skip the automatic Next; PrepareShow turns
			// it back on.
			m_NextOnClose = false;
		}

		/// <summary>
		/// Session end and m_Disposing bypass everything; HideInsteadClose cancels the close; then
		/// a close with no result and m_NextOnClose acts as Next, while in hide mode a visible
		/// window with no pending callback acts as Stop.
		/// </summary>
		private void FormPreview_Closing(object sender, CancelEventArgs e)
		{
			if (ClientStatic.SessionEnding)
			{
				return;
			}
			ClientStatic.Log("WebForm is closing");

			if (m_Disposing)
			{
				return;
			}
			if (m_HideInsteadClose)
			{
				e.Cancel = true;
			}
			// The phone control is detached from the info panel when the window sends its own
			// answer.
			if (this.SendAnswerToServerSelf)
			{
				this.SetPhoneControl(null);
			}
			// E.g. the user closes before answering: m_RetDialogResult is None, so Next runs. When
			// CloseAfterNavigateBlank calls Close, the result is already OK, Retry or Abort, so
			// nothing runs again.
			if (this.m_RetDialogResult == DialogResult.None && m_NextOnClose)
			{
				this.btNext_Click(sender, null);
			}
			else if (m_HideInsteadClose && this.Visible && mi_AfterLoad == null)
			{
				this.btStop_Click(sender, null);
			}
		}

		private void Tab_DoubleClick(object sender, System.EventArgs e)
		{
			this.Maximize();
		}

		/// <summary>
		/// Reads inputs only when the document is ready; otherwise, or on error, the answer gets
		/// whatever Runner.Values already held, such as the values PrepareShow passed in.
		/// </summary>
		private void GetInputValues()
		{
			try
			{
				if (this.browserControl.IsDocumentReady)
				{
					this.browserControl.Runner.GetUserValues();
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex.ToString());
			}
			this.m_Answer.ExtInfo = this.browserControl.Runner.Values;
		}

		/// <summary>
		/// Dispatches on m_NextMode; modes 0 and 1 answer at once, mode 2 only submits so the
		/// window stays open, mode 3 submits and answers later.
		/// </summary>
		private void NextAction()
		{
			try
			{
				// Определяем - какой режим работы прибора
				switch (m_NextMode)
				{
					// Обычный ответ
					case 0:
					case 1:
						try
						{
							ClientStatic.CursorSetToControl(Cursors.WaitCursor, this);
							// Buttons and flags are switched off first so the Public* methods
							// decline further commands while this one closes the window.
							this.b_Stop = this.btStop.Enabled = false;
							this.b_Next = this.btNext.Enabled = false;
							this.b_Prev = this.btPrev.Enabled = false;
							internal_ContinueOnNext();
						}
						finally
						{
							ClientStatic.CursorClearToControl(this);
						}
						break;

					// Запуск формы для редактирования данных до Next
					case 2:
						try
						{
							ClientStatic.CursorSetToControl(Cursors.WaitCursor, this);
							browserControl.SumbitForms();
						}
						finally
						{
							ClientStatic.CursorClearToControl(this);
						}
						break;

					case 3:
						{
							// Посылаем submit()
							ClientStatic.CursorSetToControl(Cursors.WaitCursor, this);
							this.b_Stop = this.btStop.Enabled = false;
							this.b_Next = this.btNext.Enabled = false;
							this.b_Prev = this.btPrev.Enabled = false;
							// Set before submitting so the page load caused by the submit cannot
							// be missed.
							mi_AfterLoad = internal_NextAfterNavigateBlank;
							// Fallback after 3000 ms if no page load comes;
							// internal_NextAfterNavigateBlank stops the timer and
							// internal_TimerSubmitNext clears mi_AfterLoad, so whichever comes
							// first continues.
							GlobalTimer.StartTimer(this, 3000, (MethodInvoker)internal_TimerSubmitNext);
							this.browserControl.SumbitForms();
							break;
						}
				}
			}
			catch (Exception exc) { ClientStatic.Log(exc); }
		}

		/// <summary>
		/// Fills the answer as a dial reaction with the info panel comment and page values, sets
		/// OK, then closes or hides through a blank navigation; the temp MHT folder is cleared
		/// right after that navigation starts, not after it completes.
		/// </summary>
		private void internal_ContinueOnNext()
		{
			// Сохраняем ответ на карточку в объекте настроек
			m_Answer.Reaction = lanvaria.Objects.EOperatorReaction.Dial;
			m_Answer.CardType = ECardAnswerType.catWEBFORMAWE;
			m_Answer.Comment = this.formInfo.Comment;
			m_Answer.ExtraType = 0;

			this.GetInputValues();
			// Both results are set together; the field is what Closing and the tab cross check.
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
			m_RetDialogResult = System.Windows.Forms.DialogResult.OK;
			if (m_HideInsteadClose)
			{
				this.HideSelf();
			}
			else
			{
				this.CloseSelf();
			}

			browserControl.Runner.ClearTempMhtFileDir();

			ClientStatic.CursorClearToControl(this);
		}

		/// <summary>
		/// Page-load path of mode 3: stops the fallback timer before answering.
		/// </summary>
		private void internal_NextAfterNavigateBlank()
		{
			this.mi_AfterLoad = null;
			lanvaria.Service.GlobalTimer.StopTimer(this);
			this.internal_ContinueOnNext();
		}

		/// <summary>
		/// Timer path of mode 3: clears the pending page-load callback before answering.
		/// </summary>
		private void internal_TimerSubmitNext()
		{
			this.mi_AfterLoad = null;
			this.internal_ContinueOnNext();
		}

		private void btNext_Click(object sender, EventArgs e)
		{
			// Logs whether the click came from the button or from Closing and Ctrl+Enter, which
			// pass the form as sender.
			ClientStatic.Log("WebForm. NEXT BTN CLICK. Sender is button = " + (sender == btNext).ToString());
			this.browserControl.Select();
			this.NextAction();
		}

		/// <summary>
		/// Кнопкаю Возврат
		/// </summary>
		private void PrevAction()
		{
			// Mirror of NextAction for Back: modes 0 and 1 answer at once, mode 2 submits and
			// answers on the next page load or after 3000 ms; any other m_BackMode does nothing.
			try
			{
				// Определяем - какой режим работы прибора
				switch (m_BackMode)
				{
					// Обычный ответ
					case 0:
					case 1:
						try
						{
							ClientStatic.CursorSetToControl(Cursors.WaitCursor, this);
							this.b_Stop = this.btStop.Enabled = false;
							this.b_Next = this.btNext.Enabled = false;
							this.b_Prev = this.btPrev.Enabled = false;
							internal_ContinueOnPrev();
						}
						finally
						{
							ClientStatic.CursorClearToControl(this);
						}
						break;

					// Запуск формы для редактирования данных в обратную сторону
					// при возврате к предыдущему прибору
					case 2:
						{
							// Посылаем submit()
							ClientStatic.CursorSetToControl(Cursors.WaitCursor, this);
							this.b_Stop = this.btStop.Enabled = false;
							this.b_Next = this.btNext.Enabled = false;
							this.b_Prev = this.btPrev.Enabled = false;
							mi_AfterLoad = internal_PrevAfterNavigateBlank;
							GlobalTimer.StartTimer(this, 3000, (MethodInvoker)internal_TimerSubmitPrev);
							browserControl.SumbitForms();
							break;
						}
				}
			}
			catch (Exception exc) { ClientStatic.Log(exc); }
		}

		/// <summary>
		/// Back answer: reaction ApplyAnswerButton and result Retry; page values are read only when
		/// SaveIfBack was set, otherwise ExtInfo stays as the answer created in PrepareShow had it.
		/// </summary>
		private void internal_ContinueOnPrev()
		{
			// Сохраняем ответ на карточку в объекте настроек
			m_Answer.Reaction = lanvaria.Objects.EOperatorReaction.ApplyAnswerButton;
			m_Answer.CardType = ECardAnswerType.catWEBFORMAWE;
			m_Answer.Comment = this.formInfo.Comment;
			m_Answer.ExtraType = 0;

			if (b_SaveIfBack)
			{
				GetInputValues();
			}

			base.DialogResult = System.Windows.Forms.DialogResult.Retry;
			m_RetDialogResult = System.Windows.Forms.DialogResult.Retry;
			if (m_HideInsteadClose)
			{
				this.HideSelf();
			}
			else
			{
				this.CloseSelf();
			}

			browserControl.Runner.ClearTempMhtFileDir();

			ClientStatic.CursorClearToControl(this);
		}

		private void internal_PrevAfterNavigateBlank()
		{
			this.mi_AfterLoad = null;
			lanvaria.Service.GlobalTimer.StopTimer(this);
			this.internal_ContinueOnPrev();
		}

		private void internal_TimerSubmitPrev()
		{
			this.mi_AfterLoad = null;
			this.internal_ContinueOnPrev();
		}

		private void btPrev_Click(object sender, EventArgs e)
		{
			ClientStatic.Log("WebForm. PREV BTN CLICK");
			this.browserControl.Select();
			this.PrevAction();
		}

		/// <summary>
		/// Кнопкаю Стоп
		/// </summary>
		private void StopAction()
		{
			// Stop answer: reaction StopButton, result Abort, comment and values cleared; unlike
			// Next and Back it does not switch off the buttons or flags first.
			try
			{
				m_Answer.Reaction = lanvaria.Objects.EOperatorReaction.StopButton;
				m_Answer.CardType = ECardAnswerType.catWEBFORMAWE;
				m_Answer.Comment = string.Empty;
				m_Answer.ExtraType = 0;
				m_Answer.ExtInfo = null;

				base.DialogResult = System.Windows.Forms.DialogResult.Abort;
				m_RetDialogResult = System.Windows.Forms.DialogResult.Abort;
				if (m_HideInsteadClose)
				{
					this.HideSelf();
				}
				else
				{
					this.CloseSelf();
				}

				browserControl.Runner.ClearTempMhtFileDir();
			}
			catch (Exception exc) { ClientStatic.Log(exc); }
		}

		private void btStop_Click(object sender, EventArgs e)
		{
			ClientStatic.Log("WebForm. STOP BTN CLICK");
			this.browserControl.Select();
			this.StopAction();
		}

		private void Tab_OnCrossClicked(object sender, EventArgs e)
		{
			ClientStatic.Log("WebForm. CROSS CLICK");
			// Ignored once a result is chosen or a submit or close is pending, so repeated clicks
			// cannot answer twice; otherwise the cross means Next when Next is enabled and Stop
			// when not.
			if (m_RetDialogResult != DialogResult.None || mi_AfterLoad != null)
			{
				return;
			}
			if (b_Next)
			{
				this.NextAction();
			}
			else
			{
				this.StopAction();
			}
		}

		private void CloseSelf()
		{
			// The callback is stored before navigating, so the blank page's DocumentReady runs it
			// and closes the window.
			mi_AfterLoad = CloseAfterNavigateBlank;
			NavigateToBlank();
		}

		private void HideSelf()
		{
			mi_AfterLoad = HideAfterNavigateBlank;
			NavigateToBlank();
		}

		private void SetOperatorAnswer_Async(object[] param)
		{
			// Runs on a background thread started through ResourceCounter; param[0] holds
			// m_Answer.
			CShowCardAnswerParams ans = param[0] as CShowCardAnswerParams;
			ClientStatic.CP.Card_Client_SetOperatorAnswer(ans);
		}

		private void CloseAfterNavigateBlank()
		{
			// Closes first, then, if the window answers for itself, sends m_Answer on a background
			// thread so the UI thread does not wait for the server call.
			this.Close();
			if (this.m_SendAnswerToServerSelf)
			{
				ClientStatic.Log("Operator set answer (WebFormAwe result 1)");
				CommonHandler acsPacket = new CommonHandler(SetOperatorAnswer_Async);
				object[] param = { this.m_Answer };
				ResourceCounter.StartThread(acsPacket, param);
				ClientStatic.LogCommon("odf", "Closing WebFormAwe h=" + base.Handle.ToString() + ", id=" + m_IdShow.ToString());
			}
		}

		private void HideAfterNavigateBlank()
		{
			this.Hide();
			if (this.m_SendAnswerToServerSelf)
			{
				ClientStatic.Log("Operator set answer (WebFormAwe result 2)");
				CommonHandler acsPacket = new CommonHandler(SetOperatorAnswer_Async);
				object[] param = { this.m_Answer };
				ResourceCounter.StartThread(acsPacket, param);
				ClientStatic.LogCommon("odf", "Hiding WebFormAwe h=" + base.Handle.ToString() + ", id=" + m_IdShow.ToString());
			}
		}

		/// <summary>
		/// Переход на вспомогательную "пустую" страницу about:blank
		/// </summary>
		private void NavigateToBlank()
		{
			// Errors are logged here so the close and show paths that call this carry on.
			try
			{
				if (browserControl.Runner.BrowserControl != null)
				{
					browserControl.Runner.BrowserControl.NavigateBlank();
				}
			}
			catch (Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		/// <summary>
		/// Переход на следующую карточку оператором
		/// </summary>
		public bool PublicNext()
		{
			// Returns true when Next was started; declined while Next is disabled, unless the
			// controls are hidden and the flag is not maintained.
			if (b_Next || !b_ShowControls)
			{
				ClientStatic.Log("WebFormCef. FORWARD BTN COMMAND");
				this.NextAction();
				return true;
			}
			ClientStatic.Log("WebFormCef. FORWARD BTN COMMAND SKIPPED");
			return false;
		}

		/// <summary>
		/// Кнопка Cтоп
		/// </summary>
		public bool PublicStop()
		{
			// Same gate as PublicNext, using the Stop flag.
			if (b_Stop || !b_ShowControls)
			{
				ClientStatic.Log("WebFormAwe. STOP BTN COMMAND");
				this.StopAction();
				return true;
			}
			ClientStatic.Log("WebFormAwe. STOP BTN COMMAND SKIPPED");
			return false;
		}

		/// <summary>
		/// Переход на предыдущую карточку оператором
		/// </summary>
		public bool PublicPrev()
		{
			// Same gate as PublicNext, using the Back flag.
			if (b_Prev || !b_ShowControls)
			{
				ClientStatic.Log("WebFormAwe. PREV BTN COMMAND");
				this.PrevAction();
				return true;
			}
			ClientStatic.Log("WebFormAwe. PREV BTN COMMAND SKIPPED");
			return false;
		}

		/// <summary>
		/// Разворачивает окно на весь экран
		/// </summary>
		public void Maximize()
		{
			ShouldMaximize();
		}

		/// <summary>
		/// Видимость кнопки показа полей
		/// </summary>
		public bool ButtonShowVisible
		{
			set
			{
				m_bShowVisible = value;
				this.btShow.Visible = value;
				this.splitter1.Hide();
				PanelButtons.Invalidate();
			}
		}

		/// <summary>
		/// Установка значений в информационную панель
		/// </summary>
		/// <param name="values">Двухмерный массив со значениями полей</param>
		/// <param name="comment"></param>
		private void SetInfoField(ArrayList values, string comment)
		{
			// values is a list of name and value pairs, each a two-item object array.
			this.formInfo.AbonentInfo = values;
			this.formInfo.Comment = comment;
		}

		/// <summary>
		/// When true, size, position and info width changes are stored through
		/// ClientStatic.Registry_Set under DialogForm_* keys.
		/// </summary>
		private bool m_SaveBounds;

		/// <summary>
		/// Сохранять последние координаты в базе
		/// </summary>
		public bool SaveBounds
		{
			get { return m_SaveBounds; }
			set { m_SaveBounds = value; }
		}

		/// <summary>
		/// Ширина окна информации об абоненте
		/// </summary>
		public int InfoWidth
		{
			set { this.formInfo.Width = value; }
		}


		private void WebFormPreview_SizeChanged(object sender, EventArgs e)
		{
			if (!m_SaveBounds)
			{
				return;
			}
			if (!this.Visible)
			{
				return;
			}
			// Stored only for a visible window that overlaps the virtual screen and exceeds 400 by
			// 300; e.g. 640 by 480 is stored, 390 wide is not.
			if (SystemInformation.VirtualScreen.IntersectsWith(this.Bounds) && base.Width > 400 && base.Height > 300)
			{
				galriTra.ClientStatic.Registry_Set("DialogForm_width", base.Width);
				galriTra.ClientStatic.Registry_Set("DialogForm_height", base.Height);
			}
		}

		private void WebFormPreview_LocationChanged(object sender, EventArgs e)
		{
			if (!m_SaveBounds)
			{
				return;
			}
			// Minimised windows are skipped so their position is not stored.
			if (!this.Visible || base.WindowState == FormWindowState.Minimized)
			{
				return;
			}
			if (SystemInformation.VirtualScreen.IntersectsWith(this.Bounds))
			{
				galriTra.ClientStatic.Registry_Set("DialogForm_left", base.Left);
				galriTra.ClientStatic.Registry_Set("DialogForm_top", base.Top);
			}
		}

		private void formInfo_SizeChanged(object sender, EventArgs e)
		{
			if (!m_SaveBounds)
			{
				return;
			}
			// A zero width is not stored.
			if (this.formInfo.Width > 0)
			{
				galriTra.ClientStatic.Registry_Set("DialogForm_infowidth", this.formInfo.Width);
			}
		}

		/// <summary>
		/// KeyPreview, set in InitializeComponent, lets the form see key presses from its child
		/// controls first.
		/// </summary>
		private void WebFormPreview_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Enter works like the Next button, and like PublicNext it is ignored while Next
			// is disabled, unless the controls panel is hidden.
			if (e.KeyCode == Keys.Return && e.Control && (this.b_Next || !this.b_ShowControls))
			{
				this.btNext_Click(sender, e);
				e.Handled = true;
			}
		}

		private void Browser_WindowClosing(object sender, CancelEventArgs e)
		{
			if (ClientStatic.SessionEnding)
			{
				return;
			}
			// Close requests from the page are cancelled except while the session is ending.
			e.Cancel = true;
		}

		private void Browser_DocumentReady(object sender, EventArgs e)
		{
			// BeginInvoke posts the callback to the UI thread to run after this event; the field
			// is cleared at once so one load runs it once, and a callback the posted one stores,
			// such as the close after Next, is not wiped out.
			if (mi_AfterLoad != null)
			{
				this.BeginInvoke(mi_AfterLoad);
				mi_AfterLoad = null;
			}
		}

		private void BrowserControl_LanvariaCommand(string cmd)
		{
			// Commands raised by the page: next, stop and prev go through the Public* checks,
			// while the force variants call the actions directly even when the buttons are
			// disabled; unknown commands are ignored.
			switch (cmd)
			{
				case "next":

					ClientStatic.Log("WebForm. NEXT BTN TITLE COMMAND");
					this.PublicNext();
					break;

				case "stop":
					ClientStatic.Log("WebForm. STOP BTN TITLE COMMAND");
					this.PublicStop();
					break;

				case "prev":
					ClientStatic.Log("WebForm. PREV BTN TITLE COMMAND");
					this.PublicPrev();
					break;

				case "nextforce":
					ClientStatic.Log("WebForm. NEXTFORCE BTN TITLE COMMAND");
					this.NextAction();
					break;

				case "stopforce":
					ClientStatic.Log("WebForm. STOPFORCE BTN TITLE COMMAND");
					this.StopAction();
					break;

				case "prevforce":
					ClientStatic.Log("WebForm. PREVFORCE BTN TITLE COMMAND");
					this.PrevAction();
					break;

				default:
					break;
			}
		}

		public void ActivateCloseBtn(bool active)
		{
			Tab.ActiveClose = active;
		}

		#region IWebFormPreview

		bool IWebFormPreview.Visible
		{
			get
			{
				return this.Visible;
			}
			set
			{
				this.Visible = value;
			}
		}

		#endregion

		#region Кэширование данных форм

		/// <summary>
		/// One cache entry, either for form metadata keyed by form id or for an MHT page keyed by
		/// MHT id; LastUsedTick drives removal in SeedOldMetadata.
		/// </summary>
		private class FormCache
		{
			/// <summary>
			/// Кэш загруженной формы с сервера.
			/// </summary>
			public Guid FormId;
			/// <summary>
			/// Script load id the metadata was fetched for; a different id forces a refetch.
			/// </summary>
			public uint CacheIdScriptLoad;
			public int ObjectId;

			public DataWebForm Metadata;
			/// <summary>
			/// Serialized copy from which each show rebuilds its metadata.
			/// </summary>
			public byte[] MetadataSerialized;

			public Guid mhtId;
			public uint mhtCacheId;
			public object mhtData;


			/// <summary>
			/// MHT page handed to PrepareShow for this entry.
			/// </summary>
			public HtmlPageData htmlData;
			public uint LastUsedTick;
			public DateTime LastUsedDateTime = DateTime.MinValue;
		}

		/// <summary>
		/// Пользовательский файл для загрузки в браузер
		/// </summary>
		private class HtmlPageData
		{
			/// <summary>
			/// Последнее изменение и размер последнего файла.
			/// Используютс для проверки свежести файла при последующих переходах на тот же файл.
			/// </summary>
			public byte[] mhtBytes;
			public List<lanvaria.Objects.CFileData> Files; // Файлы, вложенные в mht-файл
			/// <summary>
			/// -1 and MinValue mark size and last write time as unknown.
			/// </summary>
			public long mhtSize = -1;
			public DateTime mhtLWT = DateTime.MinValue;
		}

		/// <summary>
		/// Static, so all windows share one cache; every access in this class takes SyncRoot.
		/// </summary>
		private static Hashtable m_CachedMetadata = new Hashtable();
		/// <summary>
		/// Tick of the last cleanup; 0 until the first one.
		/// </summary>
		private static volatile uint m_LastSeedTick = 0;

		private static void SeedOldMetadata()
		{
			// Removes entries unused for 5 hours, at most once an hour. Entries are copied under
			// the lock and scanned without it; each removal takes the lock again.
			var tickNow = (uint)Environment.TickCount;
			var tickDelta = tickNow - m_LastSeedTick;

			if (tickDelta > 3600 * 1000)
			{
				// Moved before the scan so a cleanup started meanwhile sees the interval as not
				// yet passed.
				m_LastSeedTick = tickNow;

				System.Collections.DictionaryEntry[] arrCopy = null;
				lock (m_CachedMetadata.SyncRoot)
				{
					arrCopy = new DictionaryEntry[m_CachedMetadata.Count];
					m_CachedMetadata.CopyTo(arrCopy, 0);
				}
				for (int i = 0; i < arrCopy.Length; i++)
				{
					var itemData = arrCopy[i].Value as FormCache;
					tickDelta = tickNow - itemData.LastUsedTick;
					// 5 * 3600 * 1000 = 18,000,000 ms; e.g. an entry last used at tick 1,000,000
					// is removed at tick 19,000,000 or later.
					if (tickDelta >= 5 * 3600 * 1000)
					{
						lock (m_CachedMetadata.SyncRoot)
						{
							m_CachedMetadata.Remove(arrCopy[i].Key);
						}
					}
				}
			}
		}

		#endregion

	}

}
