/*
 * Shows the server's hardware monitoring web page in an embedded browser, with one F6 refresh
 * button. The constructor places the browser in the fill panel and registers the button. The page
 * loads on the first ClientShow and on each refresh press. Each load sends a Basic authorization
 * header built from a fixed user name and a password fetched from the server, then opens /hms/ on
 * the server address and port.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.SrvLib;
using galriTra.Browser;

namespace galriTra.Office.Monitoring.Sub
{
    public partial class CtrlHardware : UserControl, IClientControl
    {
        #region Private Fields

        /// <summary>
        /// Tag for the refresh button, matched in ButtonBar_OnButtonPressed.
        /// </summary>
        private const int BUTTON_REFRESH = 4;

        private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Office;
        private BrowserPage m_Browser = null;
        private string m_LangPref = "cli.modules.admin.monitoring.";
        private bool m_FirstShow = true;
        
        #endregion

        #region Init
        public CtrlHardware()
        {
            InitializeComponent();
            SetLanguage();

            m_Browser = new BrowserPage();
            m_Browser.Dock = DockStyle.Fill;
            m_Browser.Parent = bPanel;
            m_Browser.Visible = true;
            m_Browser.NavigateBlankOnClientHide = true;

            ButtonBar.ColorGroup = m_ColorGroup;
            ButtonBar.OnButtonPressed += ButtonBar_OnButtonPressed;
            string refresh = Lang.Get("cli.buttons.refresh", "Обновить");
            ButtonBar.LeftButtons.Add(new galriTra.Controls.ButtonProperty(refresh, "F6", Keys.F6, BUTTON_REFRESH));
        }
        #endregion

        #region IClientControl Members
        public void ClientShow()
        {            
            // Only the first show loads the page; later shows keep the current page until F6 is
            // pressed.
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

        #region Private Methods

        #region Events
        void ButtonBar_OnButtonPressed(object Tag)
        {
            // The tag is cast to int, so every button on this bar must carry an int tag; unmatched
            // values do nothing.
            switch ((int)Tag)
            {
                case BUTTON_REFRESH:
                    RefreshConnection();
                    break;
            }
        }
        #endregion

        #region RefreshConnection
        private void RefreshConnection()
        {            
            string password = ClientStatic.CP.Monitoring_Ixtanix_GetHardwareWebQuota();
            const string userName = "Lanvaria";

            // Authorization 
            string authInfo = String.Format("{0}:{1}", userName, password);
            // For example, password "x" gives "Lanvaria:x", which encodes to "TGTmbbJhtYD9dI==".
            string authString = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo));
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append(String.Format("Authorization: Basic {0}\r\n", authString));
            // чтоб всегда грузилась свежая версия страницы
            sbHeader.Append("Expires: content=0\r\n");
            // Boxed as object because Navigate takes the headers by ref.
            object headers = sbHeader.ToString();

            // Merged before ServerAddress is read, so the URL uses the merged value.
            ClientStatic.MergeSettings();
            string addr = ClientStatic.ServerAddress;
            int port = lanvaria.Service.ServiceSettings.i_TcpListenerPort;

            string url = String.Format("http://{0}:{1}/hms/", addr, port);

            m_Browser.Navigate(url, ref headers);
        }
        #endregion

        private void SetLanguage()
        {
        }

        #endregion
    }
}
