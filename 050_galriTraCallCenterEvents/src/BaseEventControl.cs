using System;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service.ControlEvents;
using galriTra.CallCenter.Events.Controls;
using galriTra.Controls;

namespace galriTra.CallCenter.Events
{
    public class BaseEventControl : UserControl, IClientControl, IClientKeyDown
    {
        #region Поля и свойства
        #region Окно
        /// <summary>
        /// таб панель
        /// </summary>
        private lanvariaTabPanel Tab;
        /// <summary>
        /// панель на которой будут top и bottom контролы
        /// </summary>
        private Panel BackPanel;
        /// <summary>
        /// компоненты формы
        /// </summary>
        private System.ComponentModel.Container components = null;
        #endregion //Окно

        /// <summary>
        /// используется для предства графического выравнивания всех элементов в клиенте
        /// кроме табов или контекстного меню (тема оформления - основной)
        /// </summary>
        public static readonly EColorGroup ColorGroup = EColorGroup.Main;
        /// <summary>
        /// События на примечания
        /// </summary>
        private NotifiesControl m_NotifiesCtrl = null;
        /// <summary>
        /// контрол настройки событий
        /// </summary>
        private SettingsControl m_SettingsCtrl = null;
        /// <summary>
        /// Общие свойства
        /// </summary>
        private PropsCommon m_PropsCommon = null;
        /// <summary>
        /// Данные
        /// </summary>
        private PropsData m_PropsData = null;
        /// <summary>
        /// текущий контрол, другие сверху будут перекрывать
        /// и дальним образом не работают. 
        /// </summary>
        private Control m_CurrentControl = null;
        /// <summary>
        /// режим просмотра журнала или режим редактирования event-а
        /// </summary>
        private bool m_ViewMode = true;
        /// <summary>
        /// Событие
        /// </summary>
        private CCEBase m_CtrlEvent = null;
        /// <summary>
        /// языковые настройки
        /// </summary>
        private string m_LangPref = @"cli.modules.cc.cevents.";
        #endregion //Поля и свойства

        #region Инициализация

        public BaseEventControl()
        {
            InitializeComponent();
            SetLanguage();

            // Builds the view-mode tabs and selects the journal, which creates and shows the
            // journal control.
            ChangeTab(true);
            Tab.BackColor = ClientColors.c_MainColor[(int)ColorGroup];
        }

        /// <summary>
        /// создание элементов окна
        /// </summary>
        private void InitializeComponent()
        {
            this.Tab = new lanvariaTabPanel();
            this.BackPanel = new Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.Caption = "#Контрольные события";
            this.Tab.Dock = DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(496, 84);
            this.Tab.TabIndex = 0;
            this.Tab.ValidateTabChanging += new System.ComponentModel.CancelEventHandler(this.Tab_ValidateTabChanging);
            this.Tab.TabChange += new EventHandler(this.Tab_TabChange);
            // 
            // BackPanel
            // 
            this.BackPanel.Dock = DockStyle.Fill;
            this.BackPanel.Location = new System.Drawing.Point(0, 84);
            this.BackPanel.Name = "BackPanel";
            this.BackPanel.Size = new System.Drawing.Size(496, 244);
            this.BackPanel.TabIndex = 1;
            // 
            // BaseEventControl
            // 
            this.Controls.Add(this.BackPanel);
            this.Controls.Add(this.Tab);
            this.Name = "BaseEventControl";
            this.Size = new System.Drawing.Size(496, 328);
            this.ResumeLayout(false);
        }
        #endregion

        #region методы
        /// <summary>
        /// перевод
        /// </summary>
        private void SetLanguage()
        {
            // The prefix plus key selects the translated text; the second argument is used when no
            // translation is found.
            Tab.Caption = Lang.Get(m_LangPref + "tab.header", "Контрольные события");
        }
        /// <summary>
        /// вызывается когда окно показывается
        /// </summary>
        public void ClientShow()
        {
            // Show, hide and key events are forwarded only to the control on top; hidden controls
            // get nothing.
            if (m_CurrentControl is IClientControl)
                (m_CurrentControl as IClientControl).ClientShow();
        }
        /// <summary>
        /// вызывается когда окно прячется
        /// </summary>
        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
                (m_CurrentControl as IClientControl).ClientHide();
        }
        /// <summary>
        /// Получает событие о нажатие клавиш
        /// </summary>
        /// <param name="e">Клавиша</param>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown)
                (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
        }
        /// <summary>
        /// Rebuilds the tab set for the mode. The mode flag is set before the active index so the
        /// tab change handler, raised by the index, picks controls for the new mode.
        /// </summary>
        private void ChangeTab(bool viewMode, int tabIndex)
        {
            string value = "";
            // Old tabs are cleared first; without this, tabs from both modes would pile up.
            Tab.ClearTabs();

            m_ViewMode = viewMode;
            if (m_ViewMode)
            {
                value = Lang.Get(m_LangPref + "tab.journal", "Журнал");
                Tab.AddTab(value);
                if (ClientStatic.User.RightIsSet("CCEvents_TabSettings"))
                {
                    value = Lang.Get(m_LangPref + "tab.settings", "Настройка");
                    Tab.AddTab(value);
                }
            }
            else
            {
                //вкладки при редактировании записи
                value = Lang.Get(m_LangPref + "tab.properties", "Свойства");
                Tab.AddTab(value);
                value = Lang.Get(m_LangPref + "tab.data", "Данные");
                Tab.AddTab(value);
            }
            Tab.ActiveTabIndex = tabIndex;
        }
        /// <summary>
        /// Изменяет табы контрола
        /// </summary>
        /// <param name="viewMode">Режим просмотра или редактирования</param>
        private void ChangeTab(bool viewMode)
        {
            ChangeTab(viewMode, 0);
        }
        /// <summary>
        /// закрытие формы
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion //методы

        #region События
        /// <summary>
        /// если нажат какой-то таб смотря режим или какая вкладка будет отображаться, формировать соответствующие табы
        /// или настройки.
        /// создание событий на примечания создавать только когда они выбраны
        /// </summary>
        private void Tab_TabChange(object sender, EventArgs e)
        {
            Control TempControl = m_CurrentControl;

            if (m_ViewMode)
            {
                switch (Tab.ActiveTabIndex)
                {
                    case 0: // журнал событий
                        // Child controls are created lazily on first selection and then reused;
                        // each starts hidden and is shown only when it becomes current.
                        if (m_NotifiesCtrl == null)
                        {
                            m_NotifiesCtrl = new NotifiesControl();
                            m_NotifiesCtrl.Dock = DockStyle.Fill;
                            m_NotifiesCtrl.Visible = false;
                            m_NotifiesCtrl.Parent = BackPanel;
                        }
                        m_CurrentControl = m_NotifiesCtrl;
                        break;
                    case 1: // настройка
                        if (m_SettingsCtrl == null)
                        {
                            m_SettingsCtrl = new SettingsControl();
                            m_SettingsCtrl.ModifyClick += new EventHandler(m_SettingsCtrl_ModifyClick);
                            m_SettingsCtrl.Dock = DockStyle.Fill;
                            m_SettingsCtrl.Visible = false;
                            m_SettingsCtrl.Parent = BackPanel;
                        }
                        // The settings control is given the current event each time it is
                        // selected, so after saving or cancelling it shows the event that was
                        // being edited.
                        m_SettingsCtrl.Rule = m_CtrlEvent;
                        m_CurrentControl = m_SettingsCtrl;
                        break;
                }
            }
            else
            {
                switch (Tab.ActiveTabIndex)
                {
                    case 0: // общие свойства
                        if (m_PropsCommon == null)
                        {
                            m_PropsCommon = new PropsCommon();
                            // Both property controls share the same save and cancel handlers; the
                            // handler tells them apart by sender.
                            m_PropsCommon.SaveClick += new EventHandler(PropsSaveClick);
                            m_PropsCommon.CancelClick += new EventHandler(PropsCancelClick);
                            m_PropsCommon.Dock = DockStyle.Fill;
                            //при новом событии не опустошать лист с задачами - баг 512
                            m_PropsCommon.Visible = false;
                            m_PropsCommon.Parent = BackPanel;
                        }
                        // The properties tab gets the event from the field only when not arriving
                        // from the data tab; coming from data, it keeps its own edited state so
                        // the data tab does not overwrite it.
                        if (m_CurrentControl != m_PropsData) // баг 512
                            m_PropsCommon.CtrlEvent = m_CtrlEvent;
                        m_CurrentControl = m_PropsCommon;
                        break;
                    case 1: // данные
                        if (m_PropsData == null)
                        {
                            m_PropsData = new PropsData();
                            m_PropsData.SaveClick += new EventHandler(PropsSaveClick);
                            m_PropsData.CancelClick += new EventHandler(PropsCancelClick);
                            m_PropsData.Dock = DockStyle.Fill;
                            m_PropsData.Visible = false;
                            m_PropsData.Parent = BackPanel;
                        }
                        m_PropsData.CtrlEvent = m_CtrlEvent;
                        m_CurrentControl = m_PropsData;
                        break;
                }
            }

            // Reselecting the tab already shown does nothing; otherwise the new control is shown
            // and notified before the old one is hidden, so the panel never goes blank between
            // them.
            if (TempControl == m_CurrentControl)
                return;

            if (m_CurrentControl != null)
            {
                m_CurrentControl.Show();
                if (m_CurrentControl is IClientControl)
                    (m_CurrentControl as IClientControl).ClientShow();
            }
            if (TempControl != null)
            {
                if (TempControl is IClientControl)
                    (TempControl as IClientControl).ClientHide();
                TempControl.Hide();
            }
        }
        /// <summary>
        /// событие проверкти перед переходом на другие средства - бывают моменты когда нужно
        /// остановить переход
        /// </summary>
        private void Tab_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Leaving the properties tab in edit mode is blocked while the properties control
            // reports its event as not valid; in view mode, or from the data tab, switching is
            // never cancelled.
            if (!m_ViewMode && m_CurrentControl == m_PropsCommon && m_PropsCommon != null)
                e.Cancel = !m_PropsCommon.IsSQLControlEvent();
        }
        /// <summary>
        /// переход к редактированию выбранного в настройках события
        /// </summary>
        private void m_SettingsCtrl_ModifyClick(object sender, EventArgs e)
        {
            // The chosen rule becomes the edited event before the tabs are rebuilt, because
            // rebuilding selects tab 0 and passes this field to the properties control.
            m_CtrlEvent = m_SettingsCtrl.Rule;
            ChangeTab(false);
        }
        /// <summary>
        /// событие на сохранение во вкладках общих свойст и данных
        /// </summary>
        private void PropsSaveClick(object sender, EventArgs e)
        {
            // Without a connection nothing is sent, but the panel still returns to settings.
            if (ClientStatic.CP != null)
            {
                // передача свойст с data в common(но не наоборот)
                if (sender == m_PropsData)
                {
                    //common получает значения из data
                    m_CtrlEvent = m_PropsData.CtrlEvent;
                    m_PropsCommon.CtrlEvent = m_CtrlEvent;
                    //сохраняет
                    m_PropsCommon.DoSave();
                }

                // The event is always read back from the properties control, so a save from either
                // tab sends the same object; a null event is not sent.
                m_CtrlEvent = m_PropsCommon.CtrlEvent;
                if (m_CtrlEvent != null)
                {
                    ClientStatic.CP.CallCenter_Events_Save(m_CtrlEvent);
                }
            }
            // Index 1 is the settings tab, which exists only for users with the settings right;
            // without it the active index points past the single journal tab.
            ChangeTab(true, 1);
        }
        /// <summary>
        /// событие прерывания к вкладке настройки
        /// </summary>
        private void PropsCancelClick(object sender, EventArgs e)
        {
            ChangeTab(true, 1);
        }

        #endregion //События
    }
}
