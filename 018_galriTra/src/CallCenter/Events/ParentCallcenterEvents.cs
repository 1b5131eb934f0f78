/*
 * Hosts the control-events screen: a tab strip on top and a back panel that shows one child
 * control at a time. In view mode the tabs are Journal and, for users holding the
 * CCEvents_TabSettings right, Settings; in properties mode they are Properties and Data. Child
 * controls are created on first use, docked into BackPanel and swapped on each tab change.
 * m_CtrlEvent carries the event being edited from the settings control to both property panels and
 * back, and saving goes through ClientStatic.CP before returning to view mode.
 */
using System;
using System.Drawing;
using lanvaria.UI;
using lanvaria.Objects;
using galriTra.CallCenter.Events.Controls;
using System.Windows.Forms;
using lanvaria.Service.ControlEvents;

namespace galriTra.CallCenter.Events
{
    public class ParentCallcenterEvents : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
        /// <summary>
        /// Shared colour group for this screen; CEParamPanel also reads it to colour its editors.
        /// </summary>
        public static readonly galriTra.Controls.EColorGroup ColorGroup = galriTra.Controls.EColorGroup.Red;
        
        private galriTra.Controls.lanvariaTabPanel Tab;
        private Panel BackPanel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private NotifiesControl m_NotifiesCtrl;
        private SettingsControl m_SettingsCtrl;
        private PropsCommon m_PropsCommon;
        private PropsData m_PropsData;

        /// <summary>
        /// The child control now visible in BackPanel; ClientShow, ClientHide and key presses from
        /// the main form are forwarded to it.
        /// </summary>
        private Control m_CurrentControl = null;
        /// <summary>
        /// The event being viewed or edited, set from the settings control on ModifyClick and from
        /// the property panels on save.
        /// </summary>
        private CCEBase m_CtrlEvent = null;

        private string m_LangPref = "cli.modules.cc.cevents.";

        #region Инициализация контрола

        public ParentCallcenterEvents()
        {
            InitializeComponent();

            SetLanguage();
            // Starts in view mode on its first tab, then colours the tab strip from ColorGroup.
            ChangeTab(true);

            Tab.BackColor = ClientColors.c_MainColor[(int)ColorGroup];
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Инициализация компонентов, созданных дизайнером

        private void InitializeComponent()
        {
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.BackPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.Caption = "#Контрольные события";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(496, 84);
            this.Tab.TabIndex = 0;
            this.Tab.ValidateTabChanging += new System.ComponentModel.CancelEventHandler(this.Tab_ValidateTabChanging);
            this.Tab.TabChange += new System.EventHandler(Tab_TabChange);
            // 
            // BackPanel
            // 
            this.BackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackPanel.Location = new System.Drawing.Point(0, 84);
            this.BackPanel.Name = "BackPanel";
            this.BackPanel.Size = new System.Drawing.Size(496, 244);
            this.BackPanel.TabIndex = 1;
            // 
            // ParentCallcenterEvents
            // 
            this.Controls.Add(this.BackPanel);
            this.Controls.Add(this.Tab);
            this.Name = "ParentCallcenterEvents";
            this.Size = new System.Drawing.Size(496, 328);
            this.ResumeLayout(false);
        }

        #endregion

        #region Многоязыковая поддержка

        private void SetLanguage()
        {
            Tab.Caption = Lang.Get(m_LangPref + "tab.header", "Контрольные события");
        }

        #endregion

        #region IClientControl Members

        public void ClientShow()
        {
            if (m_CurrentControl is IClientControl)
                ((IClientControl)m_CurrentControl).ClientShow();
        }

        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
                ((IClientControl)m_CurrentControl).ClientHide();
        }

        #endregion

        #region IClientKeyDown Members

        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown)
                ((IClientKeyDown)m_CurrentControl).KeyDownFromMainForm(e);
        }

        #endregion

        #region Переключение страниц

        // true - просмотр; false - свойства
        private bool m_ViewMode = true;

        /// <summary>
        /// Rebuilds the tab strip for the given mode. The mode flag is stored before the tabs are
        /// added, and the active index is set last so that it refers to the new set of tabs.
        /// </summary>
        private void ChangeTab(bool viewMode, int tabIndex)
        {
            string sTab = "";

            this.Tab.ClearTabs();
            m_ViewMode = viewMode;
            
            if (m_ViewMode)
            {
                // просмотр
                sTab = Lang.Get(m_LangPref + "tab.journal", "Журнал");
                this.Tab.AddTab(sTab);

                // Without this right, view mode has only the Journal tab.
                if (ClientStatic.User.RightIsSet("CCEvents_TabSettings"))
                {
                    sTab = Lang.Get(m_LangPref + "tab.settings", "Настройка");
                    this.Tab.AddTab(sTab);
                }

            }
            else
            {
                // свойства
                sTab = Lang.Get(m_LangPref + "tab.properties", "Свойства");
                this.Tab.AddTab(sTab);

                sTab = Lang.Get(m_LangPref + "tab.data", "Данные");
                this.Tab.AddTab(sTab);

            }

            this.Tab.ActiveTabIndex = tabIndex;
        }

        private void ChangeTab(bool viewMode)
        {
            ChangeTab(viewMode, 0);
        }

        /// <summary>
        /// Picks the child control for the active tab and mode, creating it on first use, then
        /// swaps which control is visible.
        /// </summary>
        private void Tab_TabChange(object sender, EventArgs e)
        {
            Control preCtrl = m_CurrentControl;

            if (m_ViewMode)
            {
                int tabId = this.Tab.ActiveTabIndex;

                switch (tabId)
                {
                    case 0:
                        // таб журнала
                        if (m_NotifiesCtrl == null)
                        {
                            m_NotifiesCtrl = new NotifiesControl();
                            m_NotifiesCtrl.Dock = DockStyle.Fill;
                            m_NotifiesCtrl.Visible = false;
                            m_NotifiesCtrl.Parent = BackPanel;
                        }

                        m_CurrentControl = m_NotifiesCtrl;
                        break;
                    case 1:
                        // таб настроек

                        if (m_SettingsCtrl == null)
                        {
                            m_SettingsCtrl = new SettingsControl();
                            m_SettingsCtrl.ModifyClick += new EventHandler(m_SettingsCtrl_ModifyClick);
                            m_SettingsCtrl.Dock = DockStyle.Fill;
                            m_SettingsCtrl.Visible = false;
                            m_SettingsCtrl.Parent = BackPanel;
                        }

                        // The rule is reassigned on every visit, so the settings control always
                        // sees the latest m_CtrlEvent.
                        m_SettingsCtrl.Rule = m_CtrlEvent;

                        m_CurrentControl = m_SettingsCtrl;
                        break;
                }

            }
            else
            {
                switch (Tab.ActiveTabIndex)
                {
                    case 0: // Основное свойство

                        if (m_PropsCommon == null)
                        {
                            m_PropsCommon = new PropsCommon();
                            m_PropsCommon.SaveClick += new EventHandler(PropsSaveClick);
                            m_PropsCommon.CancelClick += new EventHandler(PropsCancelClick);
                            m_PropsCommon.Dock = DockStyle.Fill;
                            m_PropsCommon.Visible = false;
                            m_PropsCommon.Parent = BackPanel;
                        }

                        // Coming back from the Data panel keeps the Properties panel's own event
                        // instead of overwriting it with m_CtrlEvent; arriving from anywhere else
                        // reloads it.
                        if (m_CurrentControl != m_PropsData)
                            m_PropsCommon.CtrlEvent = m_CtrlEvent;

                        m_CurrentControl = m_PropsCommon;
                        break;

                    case 1: // Установки контрольного события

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

            // Reselecting the tab of the control already shown does nothing further.
            if (preCtrl == m_CurrentControl)
                return;

            // The new control is shown before the old one is hidden, and each receives ClientShow
            // or ClientHide when it implements IClientControl.
            if (m_CurrentControl != null)
            {
                m_CurrentControl.Show();
                if (m_CurrentControl is IClientControl)
                    ((IClientControl)m_CurrentControl).ClientShow();
            }
            if (preCtrl != null)
            {
                if (preCtrl is IClientControl)
                    ((IClientControl)preCtrl).ClientHide();
                preCtrl.Hide();
            }
        }

        private void Tab_ValidateTabChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the Properties panel is shown in properties mode, the tab change is cancelled
            // whenever IsSQLControlEvent returns false.
            if (!m_ViewMode && m_CurrentControl == m_PropsCommon && m_PropsCommon != null)
                e.Cancel = !(m_PropsCommon.IsSQLControlEvent());
        }

        /// <summary>
        /// Takes the rule chosen in the settings control and opens properties mode on its first
        /// tab.
        /// </summary>
        private void m_SettingsCtrl_ModifyClick(object sender, EventArgs e)
        {
            m_CtrlEvent = m_SettingsCtrl.Rule;
            ChangeTab(false);
        }

        private void PropsSaveClick(object sender, EventArgs e)
        {
            if (ClientStatic.CP != null)
            {
                // A save from the Data panel first passes its event to the Properties panel and
                // runs DoSave there, so in both cases the event that gets saved is the one held by
                // m_PropsCommon.
                if (sender == m_PropsData)
                {
                    m_CtrlEvent = m_PropsData.CtrlEvent;
                    m_PropsCommon.CtrlEvent = m_CtrlEvent;
                    m_PropsCommon.DoSave();
                }

                m_CtrlEvent = m_PropsCommon.CtrlEvent;

                // Nothing is sent when the panel holds no event. Without a CP connection nothing
                // is saved at all, but the view still switches back.
                if (m_CtrlEvent != null)
                    ClientStatic.CP.CallCenter_Events_Save(m_CtrlEvent);
            }

            // Save and cancel both return to view mode with tab index 1 selected.
            ChangeTab(true, 1);
        }

        private void PropsCancelClick(object sender, EventArgs e)
        {
            ChangeTab(true, 1);
        }

        #endregion
    }
}
