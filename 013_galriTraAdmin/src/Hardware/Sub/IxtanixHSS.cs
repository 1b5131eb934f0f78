/*
 * Shows the server's /hss/ web page inside an embedded browser control, with a single refresh
 * button below it. The constructor builds the browser control inside bPanel and adds an F6 button
 * with tag 4 to the button bar. RefreshConnection runs on the first ClientShow and again on each
 * press of that button. It asks ClientStatic.CP for a code and sends it as the HTTP Basic password
 * under a fixed user name. Depending on the browser type, the credentials go either into the URL
 * or into a request header passed to Navigate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using myDAP = lanvaria.Objects;
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Browser;
using System.Text;

namespace galriTra.Admin.Hardware.Sub
{
    /// <summary>
    /// Ixtanix NAS telephony settings
    /// </summary>
    public class IxtanixHSS : System.Windows.Forms.UserControl, IClientControl
    {
        /// <summary>
        /// Creates component
        /// </summary>
        public IxtanixHSS()
        {
            InitializeComponent();
            SetLanguage();

            // The browser is created after InitializeComponent so that bPanel already exists to
            // act as its parent. The same object is then used through two references: the Control
            // view for layout and the IBrowserPage view for navigation.
            m_Browser = BrowserPage.CreateControl();

            m_BrowserControl = m_Browser as System.Windows.Forms.Control;

            m_BrowserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_BrowserControl.Parent = this.bPanel;
            m_BrowserControl.Visible = true;

            this.m_Browser.HideContextMenu = true;
            this.m_Browser.NavigateBlankOnClientHide = true;

            ButtonBar.ColorGroup = m_ColorGroup;
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

            string lang = Lang.Get("cli.buttons.refresh", "Обновить");
            // Tag 4 is the value ButtonBar_OnButtonPressed switches on to refresh the page, and F6
            // is its keyboard shortcut.
            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(lang, "F6", System.Windows.Forms.Keys.F6, 4));
        }

        /// <summary>
        /// Destroyes component
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.bPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Blue;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 357);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(576, 59);
            this.ButtonBar.TabIndex = 5;
            // 
            // bPanel
            // 
            this.bPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bPanel.Location = new System.Drawing.Point(0, 0);
            this.bPanel.Name = "bPanel";
            this.bPanel.Size = new System.Drawing.Size(576, 357);
            this.bPanel.TabIndex = 6;
            // 
            // IxtanixHSS
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "CtrlHardware";
            this.Size = new System.Drawing.Size(576, 416);
            this.ResumeLayout(false);

        }
        #endregion

        private lanvariaButtonBar ButtonBar;
        private Panel bPanel;
        private Browser.IBrowserPage m_Browser;
        private Control m_BrowserControl;
        EColorGroup m_ColorGroup = EColorGroup.Blue;
        private string m_LangPref = "cli.modules.admin.monitoring.";
        private bool m_FirstShow = true;

        private void SetLanguage()
        {
        }

        #region Обработка нажатий кнопок

        /// <summary>
        /// Обработка нажатия кнопок
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            try
            {
                // The pressed button is disabled while the handler runs and is re-enabled in the
                // finally block. It therefore comes back even if RefreshConnection throws, or if a
                // tag that is not an int fails the cast below.
                ButtonBar.ChangeButtonEnable(Tag, false);
                switch ((int)Tag)
                {
                    case 4:
                        RefreshConnection();
                        break;
                }
            }
            finally
            {
                ButtonBar.ChangeButtonEnable(Tag, true);
            }
        }
        #endregion

        private void RefreshConnection()
        {
            // A new code is requested on every refresh and serves as the password for this
            // navigation.
            string code = ClientStatic.CP.Monitoring_Ixtanix_GetHardwareWebQuota();

            ClientStatic.MergeSettings();
            int type = ClientStatic.GetBrowserType();
            switch (type)
            {
                case 3:
                case 4:
                    {
                        string srv = ClientStatic.ServerAddress;
                        int port = ServiceSettings.i_TcpListenerPort;
                        // For browser types 3 and 4 the credentials are written into the URL
                        // itself as user:code@server:port, and no extra header is sent.
                        string url = string.Format("http://{0}:{1}@{2}:{3}/hss/", "Lanvaria", code, srv, port);
                        m_Browser.Navigate(url);
                        break;
                    }
                default:
                    {
                        // Every other browser type gets a standard Basic header: "user:code" is
                        // encoded to UTF-8 and then to base64. For example, the string "u:p"
                        // becomes "dTpw".
                        string credentials = string.Format("{0}:{1}", "Lanvaria", code);
                        string base64credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
                        StringBuilder header = new StringBuilder();
                        // Each header line ends in CRLF as the HTTP header format requires. The
                        // whole string is passed to Navigate by ref as an object.
                        header.Append(string.Format("Authorization: Basic {0}\r\n", base64credentials));
                        header.Append("Expires: content=0\r\n");
                        Object objPost = header.ToString();
                        string srv = ClientStatic.ServerAddress;
                        int port = ServiceSettings.i_TcpListenerPort;

                        string url = string.Format("http://{0}:{1}/hss/", srv, port);

                        m_Browser.Navigate(url, ref objPost);
                        break;
                    }
            }
        }

        #region IClientControl Members

        public void ClientShow()
        {
            // Only the first show loads the page automatically; later shows keep whatever page is
            // loaded until F6 is pressed.
            if (m_FirstShow)
            {
                RefreshConnection();
            }
            m_FirstShow = false;
        }

        public void ClientHide()
        {
        }

        #endregion
    }
}
