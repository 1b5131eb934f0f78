using System;
using galriTra.Controls;

namespace galriTra.CallCenter.Statistics
{
    /// <summary>
    /// Контрол, управляющий страницей статистики
    /// </summary>
    public class CallCenterStatistics : System.Windows.Forms.UserControl, IClientKeyDown, IClientControl
    {
        /// <summary>
        /// Таб панель
        /// </summary>
        private galriTra.Controls.lanvariaTabPanel tabPanel;
        /// <summary>
        /// Панель, в которой размещаются контролы
        /// </summary>
        private System.Windows.Forms.Panel pnlContainer;
        /// <summary>
        /// Отчет
        /// </summary>
        private lanvaria.Objects.CCubeReport m_CubeReport = null;
        /// <summary>
        /// Определяет, какая цветовая группа используется (чем определяется цвет панели и прочее)
        /// </summary>
        public static  EColorGroup ColorGroup
        {
            get
            {
                return m_ColorGroup;
            }
            set
            {
                m_ColorGroup = value;
            }
        }


        /// <summary>
        /// Требуется для работы конструктора
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Журнал
        /// </summary>
        private CCStatisticsJournal journal = null;
        /// <summary>
        /// Диаграммы
        /// </summary>
        private CCStatisticsDiagrams diagrams = null;
        /// <summary>
        /// Настройка диаграмм
        /// </summary>
        private CCStatisticsSettings settings = null;
        /// <summary>
        /// Активный элемент
        /// </summary>
        private System.Windows.Forms.UserControl m_ActiveControl = null;
        /// <summary>
        /// Свойства создания новой диаграммы
        /// </summary>
        private CCStatisticsDiagramProperties properties = null;
        /// <summary>
        /// Данные для новой диаграммы TABLE
        /// </summary>
        private CCStatisticsDiagramData data = null;
        /// <summary>
        /// Данные для новой диаграммы STORED PROCEDURE
        /// </summary>
        private CCStatisticsDiagramData_StoredProc data_sp = null;
        /// <summary>
        /// Отслеживает режим, в котором сейчас работает контрол (просмотр диаграмм или создание новой)
        /// </summary>
        private bool m_ViewMode = true;
        /// <summary>
        /// Папки
        /// </summary>
        private System.Collections.ArrayList m_Folders = null;
        /// <summary>
        /// Префикс для перевода
        /// </summary>
        private string m_LangPref = "cli.modules.cc.stat.";


        /// <summary>
        /// Конструктор
        /// </summary>
        public CallCenterStatistics()
        {
            this.InitializeComponent();
            this.SetLanguage();
            // m_ColorGroup is static, so every instance shares one colour group and the panel
            // colour reflects its value when the control is built.
            tabPanel.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            // The saved tab index is only accepted within 0..2, the three view-mode tabs; anything
            // else falls back to the first tab.
            int iActiveTabIndex = ClientStatic.Registry_GetInt("CCStatisticsPage", 0);
            if( iActiveTabIndex >= 0 && iActiveTabIndex <= 2 )
                HeadersChange( true, iActiveTabIndex );
            else
                HeadersChange( true, 0 );

        }
        /// <summary>
        /// Освобождение контролов
        /// </summary>
       /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Функция инициализации компонентов
        /// </summary>
        private void InitializeComponent()
        {
            this.tabPanel = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            this.tabPanel.ActiveTabIndex = -1;
            this.tabPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(192)), ((System.Byte)(0)));
            this.tabPanel.Caption = "#Статистика";
            this.tabPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabPanel.Location = new System.Drawing.Point(0, 0);
            this.tabPanel.Name = "tabPanel";
            this.tabPanel.Size = new System.Drawing.Size(640, 84);
            this.tabPanel.TabIndex = 0;
            this.tabPanel.ValidateTabChanging += new System.ComponentModel.CancelEventHandler(tabPanel_ValidateTabChanging);
            this.tabPanel.TabChange += new System.EventHandler(this.tabPanel_TabChange);
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 396);
            this.pnlContainer.TabIndex = 1;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.tabPanel);
            this.Name = "CallCenterStatistics";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Применение языка
        /// </summary>
        private void SetLanguage()
        {
            tabPanel.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Статистика");
            
        }
        /// <summary>
        /// Изменение заголовков при смене режима
        /// </summary>
       /// <param name="viewMode">режим просмотра</param>
       /// <param name="tabIndex">На какую закладку нужно перейти</param>
        private void HeadersChange( bool viewMode, int tabIndex )
        {
            string sHeader = "";

            m_ViewMode = viewMode;
            tabPanel.ClearTabs();

            if( viewMode )
            {
                if( ClientStatic.User.RightIsSet( "CCStat_Journal" ) )
                {
                    sHeader = lanvaria.Objects.Lang.Get( m_LangPref + "tab.journal", "Журнал звонков" );
                    tabPanel.AddTab( sHeader );
                }

                if( ClientStatic.User.RightIsSet( "CCStat_Rep" ) )
                {
                    sHeader = lanvaria.Objects.Lang.Get( m_LangPref + "tab.diagrams", "Диаграммы" );
                    tabPanel.AddTab( sHeader );

                    sHeader = lanvaria.Objects.Lang.Get( m_LangPref + "tab.settings", "Настройка" );
                    tabPanel.AddTab( sHeader );
                }

            }
            else
            {
                sHeader = lanvaria.Objects.Lang.Get( m_LangPref + "tab.properties", "Свойства" );
                tabPanel.AddTab( sHeader );

                sHeader = lanvaria.Objects.Lang.Get( m_LangPref + "tab.data", "Данные" );
                tabPanel.AddTab( sHeader );

            }

            if( tabIndex >= tabPanel.TabCount )
                tabIndex = 0;
            tabPanel.ActiveTabIndex = tabIndex;
        }
        /// <summary>
        /// Изменение заголовков при смене режима
        /// </summary>
       /// <param name="viewMode"></param>
        private void HeadersChange( bool viewMode )
        {
            this.HeadersChange( viewMode, 0 );
        }
        /// <summary>
        /// Признак перехода к диаграммам по двойному щелчку в настройке
        /// </summary>
        private bool m_FromGrid = false;
        /// <summary>
        /// Осуществляет смену активной вкладки
        /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        private void tabPanel_TabChange( object sender, System.EventArgs e )
        {
            System.Windows.Forms.UserControl prevActiveControl = m_ActiveControl;
            m_ActiveControl = null;

            if( m_ViewMode )
            {

                // Visible tab positions shift when the journal right is missing, so the index is
                // moved up by one to keep 0 = journal, 1 = diagrams, 2 = settings.
                int tabIndex = tabPanel.ActiveTabIndex;
                if( !ClientStatic.User.RightIsSet( "CCStat_Journal" ) ) tabIndex += 1;
                if( !ClientStatic.User.RightIsSet( "CCStat_Journal" ) && !ClientStatic.User.RightIsSet( "CCStat_Rep" ) )
                    tabIndex = 999; //Этого случиться не может

                switch( tabIndex )
                {
                    case 0:
                        if( journal == null )
                        {
                            journal = new CCStatisticsJournal();
                            journal.Dock = System.Windows.Forms.DockStyle.Fill;
                            journal.Parent = pnlContainer;
                        }

                        m_ActiveControl = journal;
                        break;
                    case 1:
                        if( diagrams == null )
                        {
                            diagrams = new CCStatisticsDiagrams();
                            diagrams.Dock = System.Windows.Forms.DockStyle.Fill;
                            diagrams.Parent = pnlContainer;
                        }

                        m_ActiveControl = diagrams;
                        // Set on every switch so diagrams can tell a double-click jump from
                        // ordinary tab navigation; m_FromGrid is true only while
                        // settings_GridDoubleClick runs.
                        diagrams.FromGrid = m_FromGrid;
                        break;
                    case 2:
                        if( settings == null )
                        {
                            settings = new CCStatisticsSettings();
                            settings.ModifyClick += new EventHandler( settings_ModifyClick );
                            settings.GridDoubleClick += new EventHandler(settings_GridDoubleClick);
                            settings.Dock = System.Windows.Forms.DockStyle.Fill;
                            settings.Parent = pnlContainer;
                        }

                        // Carries the diagram chosen on the diagrams tab into settings, if the
                        // diagrams tab has been opened.
                        if (diagrams != null)
                        {
                            settings.SelectedDiagram = diagrams.SelectedDiagram;
                        }

                        m_ActiveControl = settings;
                        break;
                    case 999: 
                        //Случая, когда m_ViewMode == true (просмотр) и
                        //нет прав на Журнал звонков и на Диаграммы, не должно
                        //быть вообще (см. определение страниц Статы)
                        //На всякий случай...                        
                            break;
                }

                // Stores the visible tab position, not the remapped one; the constructor feeds it
                // back through HeadersChange, which checks it against the tabs available at that
                // time.
                ClientStatic.Registry_Set( "CCStatisticsPage", tabPanel.ActiveTabIndex );
            }
            else
            {
                switch( tabPanel.ActiveTabIndex )
                {
                    case 0:
                        if( properties == null )
                        {
                            properties = new CCStatisticsDiagramProperties();
                            properties.NextClick += new EventHandler( properties_NextClick );
                            properties.CancelClick += new EventHandler( properties_CancelClick );
                            properties.Dock = System.Windows.Forms.DockStyle.Fill;
                            properties.Parent = pnlContainer;
                        }

                        properties.CubeReport = m_CubeReport;
                        properties.Folders = m_Folders;
                        m_ActiveControl = properties;
                        break;
                    case 1:
                        // With no report, or a type other than cart_Dynamic or cart_Log, no
                        // control is activated, so the previous one is hidden and the container
                        // stays empty.
                        if( m_CubeReport != null )
                        {
                            //данные для новой диаграммы на основе таблицы
                            if( m_CubeReport.Type == lanvaria.Objects.ECubeReportType.cart_Dynamic )
                            {
                                if( data == null )
                                {
                                    data = new CCStatisticsDiagramData();
                                    data.CancelClick += new EventHandler( properties_CancelClick );
                                    data.SaveClick += new EventHandler( data_SaveClick );
                                    data.Dock = System.Windows.Forms.DockStyle.Fill;
                                    data.Parent = pnlContainer;
                                }

                                data.CubeReport = m_CubeReport;
                                m_ActiveControl = data;
                            }
                            //данные для новой диаграммы на основе хп
                            else if( m_CubeReport.Type == lanvaria.Objects.ECubeReportType.cart_Log )
                            {
                                if( data_sp == null )
                                {
                                    data_sp = new CCStatisticsDiagramData_StoredProc();
                                    data_sp.CancelClick += new EventHandler( properties_CancelClick );
                                    data_sp.SaveClick += new EventHandler( data_sp_SaveClick );
                                    data_sp.Dock = System.Windows.Forms.DockStyle.Fill;
                                    data_sp.Parent = pnlContainer;
                                }

                                data_sp.CubeReport = m_CubeReport;
                                m_ActiveControl = data_sp;
                            }
                        }
                        break;
                }

                //в режиме обработки диаграммы плашку ставим на данные
                ClientStatic.Registry_Set( "CCStatisticsPage", 2 );
            }

            //если было изменение формы, активировать новый элемент и передать ему параметры
            if( prevActiveControl != m_ActiveControl )
            {
                if( m_ActiveControl != null )
                {
                    m_ActiveControl.Show();
                    // ClientShow is skipped on the first activation, when no previous control
                    // exists.
                    if( prevActiveControl != null )
                        ClientShow();
                }

                if( prevActiveControl != null )
                {
                    ClientHide( prevActiveControl );
                    prevActiveControl.Hide();
                }
            }
        }
        /// <summary>
        /// Обработка нажатия клавишы на форме
        /// </summary>
       /// <param name="e"></param>
        public void KeyDownFromMainForm( System.Windows.Forms.KeyEventArgs e )
        {
            IClientKeyDown ctrl = m_ActiveControl as IClientKeyDown;
            if( ctrl != null )
                ctrl.KeyDownFromMainForm( e );
            ctrl = null;
        }
        /// <summary>
        /// Срабатывает при переходе на страницу
        /// </summary>
        public void ClientShow()
        {
            IClientControl ctrl = m_ActiveControl as IClientControl;
            if( ctrl != null )
                ctrl.ClientShow();
            ctrl = null;
        }
        /// <summary>
        /// Обработка конца отображения (при переключении на другую страницу)
        /// </summary>
        public void ClientHide()
        {
            ClientHide( m_ActiveControl );
        }
        /// <summary>
        /// Обработка конца отображения (при переключении на другую страницу)
        /// </summary>
       /// <param name="ctrl">оотображаемый элемент</param>
        private void ClientHide( System.Windows.Forms.UserControl ctrl )
        {
            IClientControl ctcr = ctrl as IClientControl;
            if( ctcr != null )
                ctcr.ClientHide();
            ctcr = null;
        }
        /// <summary>
        /// Срабатывает при переходе в режим редактирования. Передает необходимые для этого параметры отчета и системы папок
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void settings_ModifyClick( object sender, EventArgs e )
        {
            // The report and folders are captured before switching modes, because switching to
            // edit mode immediately activates the Properties tab, which reads them.
            m_CubeReport = settings.CubeReport;
            m_Folders = settings.Folders;
            this.HeadersChange( false );
        }
        /// <summary>
        /// Переход на следующую страницу
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void properties_NextClick( object sender, EventArgs e )
        {
            // Moves to the Data tab. ValidateTabChanging applies the properties before the switch.
            tabPanel.ActiveTabIndex = 1;
        }
        /// <summary>
        /// Отмена предыдущего действия
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void properties_CancelClick( object sender, EventArgs e )
        {
            this.HeadersChange( true, 2 ); //переходим в настройку ССД
        }
        /// <summary>
        /// Сохранение данных до и отчета (для TABLE)
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void data_SaveClick( object sender, EventArgs e )
        {
            // Save errors are logged and shown; the page stays in edit mode so the edits are kept.
            try
            {
                if( m_CubeReport != null )
                {
                    data.ApplyChanges();
                    ClientStatic.CP.CallCenter_Report_Save( m_CubeReport );
                }
            }
            catch( Exception ex )
            {
                ClientStatic.Log( ex );
                ClientStatic.Notify.ShowError( ex.Message );
                return;
            }

            this.HeadersChange( true, 2 );//переходим в настройку ССД
        }
        /// <summary>
        /// Сохранение данных до и отчета (для STORED PROCEDURE)
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void data_sp_SaveClick( object sender, EventArgs e )
        {
            try
            {
                if( m_CubeReport != null )
                {
                    data_sp.ApplyChanges();
                    ClientStatic.CP.CallCenter_Report_Save( m_CubeReport );
                }
            }
            catch( Exception ex )
            {
                ClientStatic.Log( ex );
                ClientStatic.Notify.ShowError( ex.Message );
                return;
            }

            this.HeadersChange( true, 2 );//переходим в настройку ССД
        }
        /// <summary>
        /// Даблклик в настройке
        /// </summary>
       /// <param name="sender">Объект, вызвавший функцию</param>
       /// <param name="e">Параметры вызова</param>
        private void settings_GridDoubleClick(object sender, EventArgs e)
        {
            // m_FromGrid must be true while the tab switch runs, because TabChange copies it to
            // diagrams. Without the journal right the diagrams tab is shown at index 0.
            m_FromGrid = true;
            tabPanel.ActiveTabIndex = ClientStatic.User.RightIsSet( "CCStat_Journal" ) ? 1 : 0;
            diagrams.SetCubeReport(settings.CubeReport);
            m_FromGrid = false;
        }
        /// <summary>
        /// Отлов смены страницы (на страницах настройки)
        /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        private void tabPanel_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // In edit mode, the edits on the control being left are applied before every tab
            // change. The data_sp control is not handled here, so its edits are applied only by
            // its own save.
            if (!m_ViewMode)
            {
                if (m_ActiveControl is CCStatisticsDiagramData)
                {
                    data.ApplyChanges();
                }
                else if (m_ActiveControl is CCStatisticsDiagramProperties)
                {
                    properties.ApplyChanges();
                }
            }
        }

        private static EColorGroup m_ColorGroup = EColorGroup.cgrAdmin;



    }
}
