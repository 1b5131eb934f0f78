/*
 * Hosts an embedded browser that opens the server's hardware monitoring web page using a password
 * fetched from the server. The constructor creates the browser, docks it in bPanel and adds a
 * Refresh button on F6. The page loads on the first ClientShow and again on each Refresh press.
 * RefreshConnection fetches the password, merges the server settings, then chooses how to pass
 * credentials based on the configured browser type.
 */
using System;
using System.Text;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using galriTra.Browser;
using galriTra.Controls;

namespace galriTra.Office.Monitoring.Sub
{
    public class CtrlHardware : UserControl, IClientControl
    {
        private System.ComponentModel.Container components = null;
        private lanvariaButtonBar ButtonBar;
        private Panel bPanel;
        private EColorGroup m_ColorGroup = EColorGroup.Admin;
        private IBrowserPage m_Browser;
        private string m_LangPref = "cli.modules.admin.monitoring.";
        private System.Windows.Forms.Control m_BrowserControl;
        /// <summary>
        /// Makes only the first ClientShow navigate; later shows leave the page to the Refresh
        /// button.
        /// </summary>
        private bool m_FirstShow = true;

        public CtrlHardware()
        {
            InitializeComponent();
            SetLanguage();

            // The browser comes from a factory and is cast to Control so it can be docked inside
            // bPanel.
            m_Browser = BrowserPage.CreateControl();
            m_BrowserControl = m_Browser as System.Windows.Forms.Control;
            m_BrowserControl.Dock = DockStyle.Fill;
            m_BrowserControl.Parent = bPanel;
            m_BrowserControl.Visible = true;
            m_Browser.HideContextMenu = true;
            m_Browser.NavigateBlankOnClientHide = true;

            ButtonBar.ColorGroup = m_ColorGroup;
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
            string sRefresh = Lang.Get("cli.buttons.refresh", "Обновить");
            // The button's tag is enumButtons.Refresh, which ButtonBar_OnButtonPressed casts back
            // to choose the action.
            ButtonBar.LeftButtons.Add(new ButtonProperty(sRefresh, "F6", Keys.F6, enumButtons.Refresh));
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ButtonBar = new lanvariaButtonBar();
            this.bPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Admin;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 357);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(576, 59);
            this.ButtonBar.TabIndex = 5;
            this.bPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bPanel.Location = new System.Drawing.Point(0, 0);
            this.bPanel.Name = "bPanel";
            this.bPanel.Size = new System.Drawing.Size(576, 357);
            this.bPanel.TabIndex = 6;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "CtrlHardware";
            this.Size = new System.Drawing.Size(576, 416);
            this.ResumeLayout(false);

        }
        private void SetLanguage()
        {

        }
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // Any tag other than Refresh is ignored.
            enumButtons btn = (enumButtons)Tag;
            switch (btn)
            {
                case enumButtons.Refresh:
                    RefreshConnection();
                    break;
            }
        }
        private void RefreshConnection()
        {
            // The password is fetched on every refresh, and settings are merged before
            // GetBrowserType so that the browser type follows the server's settings.
            string GuestPassword = ClientStatic.CP.Monitoring_Ixtanix_GetHardwareWebQuota();
            ServiceSettings settings = ClientStatic.CP.GetSettings();
            ClientStatic.MergeSettings(settings);
            int browserType = ClientStatic.GetBrowserType();
            // Types 1 and 2 send the credentials as an HTTP Basic Authorization header, base64 of
            // "user:password". Type 3 and every other value embed the credentials in the URL
            // instead.
            switch (browserType)
            {
                case 1: //IE
                case 2: //FF
                    {
                        //имя фактически отображается открытым текстом в статусной строке в firefox
                        const string user = "Lanvaria";

                        string secret = string.Format("{0}:{1}", user, GuestPassword);

                        var binaryData = System.Text.Encoding.UTF8.GetBytes(secret);
                        string encrypted = System.Convert.ToBase64String(binaryData);

                        System.Text.StringBuilder headers = new System.Text.StringBuilder();
                        headers.Append(String.Format("Authorization: Basic {0}\r\n", encrypted));
                        headers.Append("Expires: content=0\r\n");

                        object addHeaders = headers.ToString();

                        string route = ClientStatic.ServerAddress;
                        // The address is built from the client's server address, the listener port
                        // in ServiceSettings and the fixed /hms/ path.
                        int port = ServiceSettings.i_TcpListenerPort;
                        string adr = String.Format("http://{0}:{1}/hms/", route, port);
                        m_Browser.Navigate(adr, ref addHeaders);
                        break;
                    }
                case 3: //Chrome
                    {
                        //для Chrome используем строку подключения с ником и паролем для подключения

                        string route = ClientStatic.ServerAddress;
                        int port = ServiceSettings.i_TcpListenerPort;
                        // The user name here comes from ServerConnectionHelper, not from the
                        // constant used in the header branch.
                        string url = string.Format("http://{0}:{1}@{2}:{3}/hms/", lanvaria.SrvLib.ServerConnectionHelper.WebInterfaceUserName, GuestPassword, route, port);
                        m_Browser.Navigate(url);
                        break;
                    }
                default: //Остальные браузеры - как Chrome
                    {
                        string route = ClientStatic.ServerAddress;
                        int port = ServiceSettings.i_TcpListenerPort;
                        string url = string.Format("http://{0}:{1}@{2}:{3}/hms/", lanvaria.SrvLib.ServerConnectionHelper.WebInterfaceUserName, GuestPassword, route, port);
                        m_Browser.Navigate(url);
                        break;
                    }
            }
        }

        public void ClientShow()
        {
            if (m_FirstShow)
                RefreshConnection();
            // This is reached only if RefreshConnection did not throw, so a failed first load is
            // retried on the next show.
            m_FirstShow = false;
        }

        public void ClientHide()
        {

        }
    }
}
