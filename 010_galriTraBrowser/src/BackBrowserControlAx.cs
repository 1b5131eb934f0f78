using mshtml;
using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Controls;
using SHDocVw;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace galriTra.Browser
{
    /// <summary>Элемент управления, который отображает в себе браузер.</summary>
    public class BackBrowserControlAx : UserControl, IBackBrowserControl, IClientControl, IClientKeyDown, IoktellMouseWheel
    {
        /// <summary>Заголовок страницы с кнопкой обновления или закрытия</summary>
        private galriTra.Controls.lanvariaTabPanel Tab;

        /// <summary>Внедренный браузер</summary>
        private AxSHDocVw.AxWebBrowser Browser;

        /// <summary>Панель страницы - сами данные</summary>
        private Panel PanelMain;

        /// <summary>Обязательная переменная конструктора.</summary>
        private System.ComponentModel.Container components = null;

        /// <summary>Последний, переданный через Navigate, URL</summary>
        private string m_LastUrlNavigated = "about:blank";

        /// <summary>Переходить ли на blank страницу когда браузер скрыли</summary>
        private bool m_NavigateBlankOnClientHide = false;

        /// <summary>Конструктор</summary>
        public BackBrowserControlAx()
        {
            // Both engines log the same creation message, so the log alone does not tell which
            // implementation was built.
            ClientStatic.Log("Creating browser at backbrowsercontrol");

            //Загружаем визуальные компоненты с дизайнера
            InitializeComponent();

            // Must run after InitializeComponent, because it reparents Browser into PanelMain,
            // which the designer code creates.
            InitializeCustom();

            //Задаем язык во время первого добавления в контрол
            SetLanguage();

            // Overrides the designer's LightSteelBlue with the client's main colour; SetLanguage
            // has already replaced the designer caption.
            Tab.BackColor = ClientColors.c_DefaultMainColor;
        }//End Constructor()

        #region События

        /// <summary>Освобождаем занятые им ресурсы.</summary> 
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose; the IE instance below
            // is released on both paths.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            //Не забудем уничтожить экземпляр IE - важно
            try
            {
                if (Browser != null)
                {
                    // Disposing the ActiveX host releases the IE instance; nulling it lets Focus
                    // see the control as gone during shutdown.
                    Browser.Dispose();
                    Browser = null;
                }
            }
            catch (Exception Exception)
            {
                ClientStatic.Log("_ClientBrowser, Dispose", Exception);
            }
            base.Dispose(disposing);
        }//End Dispose()

        /// <summary>Загрузка визуальных компонентов с дизайнера</summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BackBrowserControlAx));
            //Визуальные компоненты
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.Browser = new AxSHDocVw.AxWebBrowser();
            this.PanelMain = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.Browser)).BeginInit();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Tab.Caption = "#Справка";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(656, 84);
            this.Tab.TabIndex = 0;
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
            this.PanelMain.Location = new System.Drawing.Point(0, 84);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(656, 348);
            this.PanelMain.TabIndex = 2;
            this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
            // 
            // BackBrowserControlAx
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelMain);
            this.Controls.Add(this.Browser);
            this.Controls.Add(this.Tab);
            this.Name = "BackBrowserControlAx";
            this.Size = new System.Drawing.Size(656, 432);
            ((System.ComponentModel.ISupportInitialize)(this.Browser)).EndInit();
            this.ResumeLayout(false);
        }//End InitializeComponent()

        /// <summary>Пользовательская часть события создания компонентов</summary> 
        private void InitializeCustom()
        {
            //Переносим браузер в контейнерную панель
            Browser.Parent = PanelMain;

            //Ручное выравнивание
            Browser.Top = -2;
            // The control is offset by -2 and sized 4 pixels larger than the panel, hiding a
            // 2-pixel border on every side.
            Browser.Left = -2;

            // Silent suppresses IE script error dialogs; Offline starts the engine in offline mode
            // until NavigationOffline changes it.
            Browser.Silent = true;
            Browser.Offline = true;
        }//End InitializeCustom()

        /// <summary>Загрузка языка</summary>
        private void SetLanguage()
        {
            Tab.Caption = Lang.Get("cli.mainform.header.help", "Справка");
        }//SetLanguage()

        #endregion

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
                return Browser.Silent;
            }
            set
            {
                Browser.Silent = value;
            }
        }

        /// <summary>Управляемый по переходу offline атрибут IE</summary>
        public bool NavigationOffline
        {
            get
            {
                return Browser.Offline;
            }
            set
            {
                Browser.Offline = value;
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
                return Browser.LocationURL;
            }
        }//End LocationURL

        #endregion
        
        #region Функции

        /// <summary>
        /// Declared with the same shape as NavigatePause.
        /// </summary>
        public delegate void NavigateInvoker(string sURL, int pause);
        /// <summary>Фокус элементу управления</summary>
        public void Focus()
        {
            //Страховка при закрытии приложения
            if (Browser == null)
            {
                return;
            }
            Browser.Focus();
        }//End Focus()

        /// <summary>Представляет клиенту возможность карточку браузера отрисовать</summary>
        public void ClientShow()
        {
        }//End ClientShow()

        /// <summary>Представляет клиенту возможность карточку браузера убрать (скрыть/спрятать)</summary>
        public void ClientHide()
        {
            // Loading the blank page on hide unloads the previous page while the tab is not
            // visible.
            if (m_NavigateBlankOnClientHide == true)
            {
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
            // NavigatePause blocks for the pause, so it is run on a thread from ResourceCounter to
            // keep the calling thread free.
            CommonHandler Del = new CommonHandler(inner_NavigatePause);
            object[] prms = new object[] { sURL, pause };

            ResourceCounter.StartThread(Del, prms);
        }//End NavigateAsync()

        /// <summary>Обёртка для NavigatePause при вызове через ResourceCounter.StartThread</summary>
        private void inner_NavigatePause(object[] param)
        {
            string sURL = param[0] as string;
            // The array is built in NavigateAsync as { url, int pause }; the unboxing cast throws
            // if another type is passed.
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
            try
            {
                //Для метода навигации IE нужны параметры по-ссылке
                object nFlags = new object();
                // Both cache flags force a fresh download of the page every time.
                nFlags = (int)(BrowserNavConstants.navNoReadFromCache | BrowserNavConstants.navNoWriteToCache);
                object oTargetFrameName = new object();
                object oPostData = new object();
                object oHeaders = new object();
                //Не устанавливать заголовок в null - будет ошибка "Чтение IE страницы Timeout" 27.07.2011
                oHeaders = "Expires: content=0";

                CommonHandler Del = new CommonHandler(inner_Navigate);
                object[] prms = new object[] { sURL, nFlags, oTargetFrameName, oPostData, oHeaders };
                //Межпоточное обращение к элементу управления
                Browser.Invoke(Del, new object[] { prms });

                // The values read back here are not used after this point.
                nFlags = prms[1];
                oTargetFrameName = prms[2];
                oPostData = prms[3];
                oHeaders = prms[4];
                //Запоминаем последний URL
                m_LastUrlNavigated = sURL;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and m_LastUrlNavigated is then left
                // unchanged.
                ClientStatic.Log("Browser", e);
            }
            catch
            {
                ClientStatic.Log("Browser, BrowserNavigation, Navigate Com Error ");
            }
        }//End Navigate()

        /// <summary>
        /// Runs on the UI thread through Browser.Invoke; param is { url, flags, frame, postData,
        /// headers } and is written back.
        /// </summary>
        private void inner_Navigate(object[] param)
        {
            try
            {
                string sURL = param[0] as string;
                //Для метода навигации IE нужны параметры по-ссылке
                object nFlags = param[1];
                object oTargetFrameName = param[2];
                object oPostData = param[3];
                object oHeaders = param[4];

                // AxWebBrowser.Navigate takes its optional arguments by reference, so they are
                // held in object locals.
                Browser.Navigate(sURL, ref nFlags, ref oTargetFrameName, ref oPostData, ref oHeaders);

                param[1] = nFlags;
                param[2] = oTargetFrameName;
                param[3] = oPostData;
                param[4] = oHeaders;
            }
            catch
            {
                ClientStatic.Log("Browser, BrowserNavigation, Navigate Com Error ");
            }
        }

        /// <summary>Передача произвольного сообщения элементу управления браузера</summary>
        /// <param name="msg">сообщение - javascript</param>
        public void Message(string msg)
        {
        }//End Message()
  

        /// <summary>Перехват нажатия клавиши</summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
        }

        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            
        }

        #endregion

        #region Функции взаимодействия с IE

        // Изменяем размер браузера при изменении размера панели
        private void PanelMain_SizeChanged(object sender, EventArgs e)
        {
            // Together with Top/Left = -2 this keeps a 2-pixel overlap beyond the panel on all
            // four sides, e.g. a 656x348 panel gives a 660x352 browser.
            Browser.Width = PanelMain.Width + 4;
            Browser.Height = PanelMain.Height + 4;
        }//End PanelMain_SizeChanged()

        /// <summary>IConnectionPoint cookie для перехвата событий DHTMLHTMLDocumentEvents2 с IE - регистрирует обработчик</summary>
        private int cookie = -1;

        /// <summary>Точка соединения с контролом</summary>
        private UCOMIConnectionPoint icp;
    
        /// <summary>Страница в браузере полностью доступна</summary>
        private void Browser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
        {
            try
            {
                // Each document complete re-subscribes to the new document; the previous
                // subscription is removed first so that handlers do not pile up.
                if (cookie != -1)
                {
                    // icp is reassigned below, so only the last subscription's cookie is kept for
                    // Unadvise.
                    icp.Unadvise(cookie);
                    cookie = -1;
                }

                // Browser.Document is the MSHTML document; the cast fails for a non-HTML document,
                // and that failure is logged below.
                UCOMIConnectionPointContainer icpc = (UCOMIConnectionPointContainer)Browser.Document;
                Guid EventsGuid = typeof(mshtml.HTMLDocumentEvents2).GUID;
                icpc.FindConnectionPoint(ref EventsGuid, out icp);
                // The cookie stays -1 until the first successful Advise, so Unadvise is skipped on
                // the first page.
                icp.Advise(new HandleWebBrowserDHTMLEvents(), out cookie);
            }
            catch (Exception Exception)
            {
                ClientStatic.Log("BrowserControl, Browser_DocumentComplete", Exception);
            }
        }//End Browser_DocumentComplete()

        #endregion
    }//End BackBrowserControlAx
}
