using System;
using System.ComponentModel;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Office.Monitoring
{
	/// <summary>
	/// Summary description for MonitoringControl.
	/// </summary>
	public class MonitoringControl : UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel
    {
        #region Controls

        /// <summary>
        /// Tab host for the monitoring pages.
        /// </summary>
        private galriTra.Controls.lanvariaTabPanel Tab;

		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Panel MainPanel;

        #endregion
        #region Private Properties

        /// <summary>
        /// Sub-pages are created on first selection, parented to MainPanel and kept for later
        /// switches. Only the current page receives ClientShow, ClientHide and the forwarded key
        /// and wheel input.
        /// </summary>
        private Control m_CurrentControl;
        private galriTra.Office.Monitoring.Sub.CtrlHardware m_Hardware;
        private galriTra.Office.Monitoring.Sub.CtrlLines m_Lines;
        private galriTra.Office.Monitoring.Sub.CtrlSvcScripts m_Scripts;
        private galriTra.Office.Monitoring.Sub.CtrlUsers m_Clients;

        private galriTra.Controls.EColorGroup m_ColorGroup;

        #endregion

        #region Constructor

        public MonitoringControl()
        {
            InitializeComponent();
            SetLanguage();

            // The tab set varies: Lines is left out when IsPridaro, Hardware is added only when
            // IsIxtanixHW, and Scripts and Clients are always present. Tab_TabChange maps the
            // visible index back to page 0..3, so keep both in step.
            string tabCaption = "";
            if (!ClientStatic.IsPridaro)
            {
                //tab1
                tabCaption = Lang.Get("cli.modules.admin.monitoring.tab.lines", "Линии");
                this.Tab.AddTab(tabCaption);
            }

            if (ClientStatic.IsIxtanixHW)
            {
                //tab2
                tabCaption = Lang.Get("cli.modules.admin.monitoring.tab.hardware", "Оборудование");
                this.Tab.AddTab(tabCaption);
            }

            //tab3
            tabCaption = Lang.Get("cli.modules.admin.monitoring.tab.svcscripts", "Служебные сценарии");
            this.Tab.AddTab(tabCaption);

            //tab4
            tabCaption = Lang.Get("cli.modules.admin.monitoring.tab.clients", "Подключения");
            this.Tab.AddTab(tabCaption);

            // The saved value is the visible tab position, not the page number. Under a different
            // tab set it can open a different page. A negative value, or one past the last tab, falls
            // back to 0.
            int iTabIndex = ClientStatic.Registry_GetInt("MonitoringPage", 0);
            if (iTabIndex >= 0 && iTabIndex < this.Tab.TabCount)
            {
                this.Tab.ActiveTabIndex = iTabIndex;
            }
            else
            {
                this.Tab.ActiveTabIndex = 0;
            }

            m_ColorGroup = EColorGroup.Group4;
            // Same colour group as CtrlUsers.
            this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
        }

		#endregion
		#region Dispose
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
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
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.Tab);
            this.Name = "MonitoringControl";
            this.Size = new System.Drawing.Size(624, 408);
            this.ResumeLayout(false);

		}

        private void SetLanguage()
        {
            this.Tab.Caption = Lang.Get("cli.modules.admin.monitoring.tab.header", "Мониторинг");

        }

        #endregion

        #region Implementation

        /// <summary>
        /// Maps the visible index to a page: shift past Lines first, then past Hardware. Example:
        /// with IsPridaro and no Ixtanix hardware, tab 0 goes 0→1→2 (Scripts) and tab 1 goes 1→2→3
        /// (Clients). The order of the two shifts matters.
        /// </summary>
        private void Tab_TabChange(object sender, EventArgs e)
        {
            Control oldC = this.m_CurrentControl;
            int iTab = this.Tab.ActiveTabIndex;
            if (ClientStatic.IsPridaro)
            {
                iTab++;
            }
            if (!ClientStatic.IsIxtanixHW && iTab > 0)
            {
                iTab++;
            }
            // An index outside 0..3 leaves the current page unchanged.
            switch (iTab)
            {
                case 0:
                    if (this.m_Lines == null)
                    {
                        this.m_Lines = new galriTra.Office.Monitoring.Sub.CtrlLines();
                        this.m_Lines.Dock = DockStyle.Fill;
                        // Created hidden. It is shown only after it becomes current, below.
                        this.m_Lines.Visible = false;
                        this.m_Lines.Parent = this.MainPanel;
                    }
                    this.m_CurrentControl = this.m_Lines;
                    break;
                case 1:
                    if (this.m_Hardware == null)
                    {
                        this.m_Hardware = new galriTra.Office.Monitoring.Sub.CtrlHardware();
                        this.m_Hardware.Dock = DockStyle.Fill;
                        this.m_Hardware.Visible = false;
                        this.m_Hardware.Parent = this.MainPanel;
                    }
                    this.m_CurrentControl = this.m_Hardware;
                    break;
                case 2:
                    if (this.m_Scripts == null)
                    {
                        this.m_Scripts = new galriTra.Office.Monitoring.Sub.CtrlSvcScripts();
                        this.m_Scripts.Dock = DockStyle.Fill;
                        this.m_Scripts.Visible = false;
                        this.m_Scripts.Parent = this.MainPanel;
                    }
                    this.m_CurrentControl = this.m_Scripts;
                    break;
                case 3:
                    if (this.m_Clients == null)
                    {
                        this.m_Clients = new galriTra.Office.Monitoring.Sub.CtrlUsers();
                        this.m_Clients.Dock = DockStyle.Fill;
                        this.m_Clients.Visible = false;
                        this.m_Clients.Parent = this.MainPanel;
                    }
                    this.m_CurrentControl = this.m_Clients;
                    break;
            }
            // The new page is shown and started before the old one is stopped and hidden.
            // Reselecting the same page only re-saves the index.
            if (this.m_CurrentControl != oldC)
            {
                m_CurrentControl.Show();
                if (this.m_CurrentControl is IClientControl)
                {
                    (this.m_CurrentControl as IClientControl).ClientShow();
                }
                if (oldC != null)
                {
                    if ((oldC) is IClientControl)
                    {
                        (oldC as IClientControl).ClientHide();
                    }
                    oldC.Hide();
                }
            }
            ClientStatic.Registry_Set("MonitoringPage", this.Tab.ActiveTabIndex);
        }

        #endregion

        #region Interfaces

        public void ClientShow()
        {
            if (m_CurrentControl is IClientControl)
            {
                (m_CurrentControl as IClientControl).ClientShow();
            }
        }
        public void ClientHide()
        {
            if (m_CurrentControl is IClientControl)
            {
                (m_CurrentControl as IClientControl).ClientHide();
            }
        }
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            if ((m_CurrentControl) is IClientKeyDown)
            {
                (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
            }
        }
        public void KeyUpFromMainForm(KeyEventArgs e)
        {
            if (m_CurrentControl is IgalriTraKeyUp)
            {
                (m_CurrentControl as IgalriTraKeyUp).KeyUpFromMainForm(e);
            }
        }
        public void MouseWheelFromMainForm(MouseEventArgs e)
        {
            if (m_CurrentControl is IoktellMouseWheel)
            {
                (m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
            }
        }

        #endregion
    }
}
