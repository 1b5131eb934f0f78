/*
 * Shows a monitoring page with a tab strip on top and a panel below it. The constructor adds the
 * tabs (lines, an optional hardware tab, service scripts and connections) and restores the last
 * tab from the registry key "MonitoringPage". Each tab change maps the tab position to a fixed
 * page number, creates that page's child control in MainPanel on first use, shows it and hides the
 * previous one. Show, hide, key and mouse-wheel calls from the main form reach the current child
 * only if it implements the matching interface.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Objects;
using lanvaria.Messages;
using galriTra.Controls;
using galriTra.Controls.OGrid2;
using galriTra.Office.Monitoring.Sub;

namespace galriTra.Office.Monitoring
{
    public class MonitoringControl : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel
    {
        private galriTra.Controls.lanvariaTabPanel Tab;

        private System.Windows.Forms.Panel MainPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The child currently shown in MainPanel. It stays null until the first tab change picks
        /// one, and while it is null every forwarding method below does nothing, because an is-test
        /// on null is false.
        /// </summary>
        private System.Windows.Forms.Control m_CurrentControl = null;

        /// <summary>
        /// Each child is created the first time its tab is selected and is kept afterwards, so
        /// switching back to a tab reuses the same instance and its state.
        /// </summary>
        private CtrlHardware m_Hardware = null;
        private CtrlLines m_Lines = null;
        private CtrlSvcScripts m_Scripts = null;
        private CtrlUsers m_Clients = null;
        private EColorGroup m_ColorGroup;

        public MonitoringControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            SetLanguage();

            string s = "";

            s = Lang.Get("cli.modules.admin.monitoring.tab.lines", "Линии");
            Tab.AddTab(s);

            // The hardware tab exists only when IsIxtanixHW is set. The tab count is therefore 3 or
            // 4, and Tab_TabChange has to remap indices.
            if (ClientStatic.IsIxtanixHW)
            {
                s = Lang.Get("cli.modules.admin.monitoring.tab.hardware", "Оборудование");
                Tab.AddTab(s);
            }

            s = Lang.Get("cli.modules.admin.monitoring.tab.svcscripts", "Служебные сценарии");
            Tab.AddTab(s);

            s = Lang.Get("cli.modules.admin.monitoring.tab.clients", "Подключения");
            Tab.AddTab(s);


            // The saved value is the raw tab position that Tab_TabChange writes, not the remapped
            // page number. It is checked against the tabs just added, so a saved 3 falls back to 0
            // when only three tabs exist.
            int idx = ClientStatic.Registry_GetInt("MonitoringPage", 0);
            if (idx >= 0 && idx < Tab.TabCount)
            {
                Tab.ActiveTabIndex = idx;
            }
            else
            {
                Tab.ActiveTabIndex = 0;
            }

            m_ColorGroup = EColorGroup.YoungLeaf;
            // The colour table is indexed by the enum's integer value.
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
        }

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

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.Gainsboro;
            this.Tab.Caption = "#Мониторинг";
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(624, 84);
            this.Tab.TabIndex = 0;
            this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 84);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(624, 324);
            this.MainPanel.TabIndex = 1;
            // 
            // MonitoringControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.MainPanel,
                                                                          this.Tab});
            this.Name = "MonitoringControl";
            this.Size = new System.Drawing.Size(624, 408);
            this.ResumeLayout(false);

        }
        #endregion

        void SetLanguage()
        {
            Tab.Caption = Lang.Get("cli.modules.admin.monitoring.tab.header","Мониторинг");
        }

        private void Tab_TabChange(object sender, System.EventArgs e)
        {
            Control current = m_CurrentControl;
            int idx = Tab.ActiveTabIndex;
            if (!ClientStatic.IsIxtanixHW)
            {
                if (idx > 0)
                {
                    idx += 1;
                }
            }

            // An index outside 0..3 matches no case. m_CurrentControl then still equals current,
            // so nothing is swapped.
            switch (idx)
            {
                case 0:
                    if (m_Lines == null)
                    {
                        m_Lines = new CtrlLines();
                        m_Lines.Dock = DockStyle.Fill;
                        // The child is created hidden and parented to MainPanel, so it appears
                        // only through the Show call below.
                        m_Lines.Visible = false;
                        m_Lines.Parent = this.MainPanel;
                    }
                    m_CurrentControl = m_Lines;
                    break;

                case 1:
                    if (m_Hardware == null)
                    {
                        m_Hardware = new CtrlHardware();
                        m_Hardware.Dock = DockStyle.Fill;
                        m_Hardware.Visible = false;
                        m_Hardware.Parent = this.MainPanel;
                    }
                    m_CurrentControl = m_Hardware;
                    break;

                case 2:
                    if (m_Scripts == null)
                    {
                        m_Scripts = new CtrlSvcScripts();
                        m_Scripts.Dock = DockStyle.Fill;
                        m_Scripts.Visible = false;
                        m_Scripts.Parent = this.MainPanel;
                    }
                    m_CurrentControl = m_Scripts;
                    break;

                case 3:
                    if (m_Clients == null)
                    {
                        m_Clients = new CtrlUsers();
                        m_Clients.Dock = DockStyle.Fill;
                        m_Clients.Visible = false;
                        m_Clients.Parent = this.MainPanel;
                    }
                    m_CurrentControl = m_Clients;
                    break;
            }

            // The new child is shown and notified before the old one is notified and hidden, so
            // the panel always has a visible child during the switch.
            if (m_CurrentControl != current)
            {
                m_CurrentControl.Show();
                if (m_CurrentControl is IClientControl)
                {
                    ((IClientControl)m_CurrentControl).ClientShow();
                }

                if (current != null)
                {
                    if (current is IClientControl)
                    {
                        ((IClientControl)current).ClientHide();
                    }
                    current.Hide();
                }
            }

            // Stores the unmapped tab position, which is the form the constructor reads back.
            ClientStatic.Registry_Set("MonitoringPage", Tab.ActiveTabIndex);
        }

        /// <summary>
        /// Forwarded only to the current child, and only if that child implements IClientControl.
        /// </summary>
        public void ClientShow()
        {
            if (m_CurrentControl is IClientControl)
            {
                ((IClientControl)m_CurrentControl).ClientShow();
            }
        }

        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
            {
                ((IClientControl)m_CurrentControl).ClientHide();
            }
        }

        /// <summary>
        /// Key and wheel input from the main form goes only to the current child, each through its
        /// own interface test. A child without that interface ignores the input.
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            if (m_CurrentControl is IClientKeyDown)
            {
                ((IClientKeyDown)m_CurrentControl).KeyDownFromMainForm(e);
            }
        }

        public void KeyUpFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            if (m_CurrentControl is IgalriTraKeyUp)
            {
                ((IgalriTraKeyUp)m_CurrentControl).KeyUpFromMainForm(e);
            }
        }

        public void MouseWheelFromMainForm(System.Windows.Forms.MouseEventArgs e)
        {
            if (m_CurrentControl is IoktellMouseWheel)
            {
                ((IoktellMouseWheel)m_CurrentControl).MouseWheelFromMainForm(e);
            }
        }
    }
}
