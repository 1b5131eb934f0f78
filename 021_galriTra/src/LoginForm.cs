/*
 * Builds and prepares the login window. The constructor applies language, caption, icon and one
 * colour group to the inputs, then reads connection names from application settings into the
 * connection combo. It restores the chosen connection, the server-selection mode and the
 * authorization mode from settings and the registry. Static fields hold the service, workplace,
 * user, login data, return code and thread references, with one copy for all instances. When the
 * window handle appears, language is applied again, and a live-update event that is already
 * signalled leads to a close call. Dispose logs any exception instead of letting it escape.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using lanvaria.Service;
using System.Security.Principal;
using System.Security.Cryptography;

using lanvaria.Objects;

using galriTra.Controls;

#endregion

namespace galriTra
{
	public partial class LoginForm : galriTra.Controls.lanvariaForm, lanvaria.Objects.ILogObtainer
		{
		private System.ComponentModel.Container components;
		private System.Windows.Forms.PictureBox pbKeys;
		private galriTra.Controls.PictureBoxMovingForm TabPB;
		private galriTra.Controls.lanvariaLabel ServerText;
		private galriTra.Controls.lanvariaLabel StatusText;
		private galriTra.Controls.lanvariaLabel lblUser;
		private galriTra.Controls.lanvariaLabel lblPassword;
		private galriTra.Controls.lanvariaLabel lblHeader;
		private galriTra.Controls.lanvariaLabel lblConnection;
		private galriTra.Controls.lanvariaComboBox2 ConnectionEdit;
		private galriTra.Controls.lanvariaComboBox2 LoginEdit;
		private galriTra.Controls.lanvariaTextEditPass2 PasswordEdit;
		private galriTra.Controls.lanvariaCheckBox boxSavePass;
		private galriTra.Controls.lanvariaTimerProgressBar bar;
		private galriTra.Controls.lanvariaButton btnCancel;
		private galriTra.Controls.lanvariaButton btnOk;

		/// <summary>
		/// Static, so these values outlive any single form instance and are shared by all of them.
		/// </summary>
		private static lanvaria.Service.ICPInternal CP;
		private static lanvaria.Objects.CWorkPlace m_WorkPlace;
		private static lanvaria.Objects.CUser m_User;
		private static LoginData m_LoginData;

		private galriTra.Controls.lanvariaRadioBox rAuthWindows;
		private galriTra.Controls.lanvariaRadioBox rAuthLanvaria;
		private galriTra.Controls.lanvariaLabel lblAuthMode;
        private static int m_ReturnCode;

        private static System.Threading.Thread ApplicationThread;
        private static System.Threading.Thread MainThread;
        private static System.Threading.Thread PingThread;
        private static System.Threading.Thread ProviderThread;
        private static System.Threading.Thread WaitBaseSrvThread;

        private bool m_Loading;
        private bool m_rAuthSelfChanged;
        private lanvaria.Service.ELoginMode m_AuthorizationMode;

        /// <summary>
        /// Обработчики входящих входящих команд
        /// </summary>
        public static lanvaria.Objects.CommonHandler h_Ping;
        public static lanvaria.Objects.CommonHandler h_LogObtainer;
        public static lanvaria.Objects.CommonHandler h_Plugins;

        private bool m_EnabledCancelOnChange;
		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;

        private string m_HiddenPassword = "";
        private string m_HiddenPasswordLow = "";
        private string m_HiddenPasswordPlain = "";

        /// <summary>
        /// Stores the exit code and logs every assignment, so each change of the code shows up in
        /// the log.
        /// </summary>
        private static void SetReturnCode(int code)
        {
            m_ReturnCode = code;
            ClientStatic.Log("ReturnCode was set to " + code);
        }

        public LoginForm()
		{
			// Stays true for the whole constructor and is cleared only at its end.
			m_Loading = true;
			InitializeComponent();

            // Double buffering with all painting done in WM_PAINT avoids flicker when the form
            // redraws.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			SetLanguage();
            this.HandleCreated += LoginForm_HandleCreated;

			String s = galriTra.Controls.CGraphic.GetAppName();
            base.SetCaption(s + " :: " + lanvaria.Objects.Lang.Get(m_LangPref + "traytext", "Авторизация"));
            this.Icon = galriTra.Controls.CGraphic.GetAppIcon();

			pbKeys.Image = XmlResource.GetImageByName("LOGIN_keys2");

			TabPB.BackColor = ClientColors.c_HeaderBack;

			btnOk.UseColorGroup = true;
			btnOk.ColorGroup = m_ColorGroup;
			btnCancel.UseColorGroup = true;
			btnCancel.ColorGroup = m_ColorGroup;
			ConnectionEdit.UseColorGroup = true;
			ConnectionEdit.ColorGroup = m_ColorGroup;
			LoginEdit.UseColorGroup = true;
			LoginEdit.ColorGroup = m_ColorGroup;
			PasswordEdit.UseColorGroup = true;
			PasswordEdit.ColorGroup = m_ColorGroup;
			rAuthLanvaria.UseColorGroup = true;
            rAuthLanvaria.ColorGroup = m_ColorGroup;
            rAuthWindows.UseColorGroup = true;
            rAuthWindows.ColorGroup = m_ColorGroup;
            boxSavePass.ColorGroup = m_ColorGroup;
            bar.ForeColor = ClientColors.c_GridSortPolygonColor[(int)m_ColorGroup];

            // A missing or unparsable ServerSelectMode leaves num at 0, which becomes enum value
            // 0. The cast to int truncates, so "2.7" gives mode 2.
            double num = 0;
            string stm = lanvaria.Classes.AppConfiguration.AppSettings["ServerSelectMode"];
            double.TryParse(stm, NumberStyles.Any, null, out num);
            m_SrvSelectMode = (ESrvSelectMode)(int)num;

            // conIndex is a settings-key index from 0 to 99, not a combo position. selIndex is its
            // combo position, worked out in the loop below.
            int conIndex = ClientStatic.Registry_GetInt("ConnectionIndex", 0);
            int selIndex = 0;

            int lastConnIndex = ClientStatic.Registry_GetInt("LastConnectedIndex", 0);
            ConnectionIdx = 0;

            m_ConnectionIndexes.Clear();

            // Scans NetConnectionName, NetConnectionName_1 … NetConnectionName_99 and skips absent
            // keys. m_ConnectionIndexes maps combo position to key index. With keys 0 and 3
            // present, the items are [name0, name3] and the indexes [0, 3]. A stored conIndex of 3
            // then gives selIndex 1.
            for (int i = 0; i < 100; i++)
            {
                string postfix = "";
                if (i != 0)
                {
                    postfix = "_" + i;
                }

                string connectionName = lanvaria.Classes.AppConfiguration.AppSettings["NetConnectionName" + postfix];
                
                if (connectionName != null)
                {
                    // A blank name gets a localized label plus the current count, which equals the
                    // position the item is about to take, for example "Подключение1".
                    if (connectionName == string.Empty)
                    {
                        connectionName = lanvaria.Objects.Lang.Get(m_LangPref + "srvconnection", "Подключение") + m_ConnectionIndexes.Count;
                    }

                    if (i == conIndex) 
                    {
                        selIndex = ConnectionEdit.Properties.Items.Count;
                    }

                    ConnectionEdit.Properties.Items.Add(connectionName);
                    m_ConnectionIndexes.Add(i);
                }
            }

            UpdateCurrentWindowsUser();

            // Windows mode is used only when the registry asks for it and ClientStatic.ADHasSID is
            // true. Any other case falls back to the Lanvaria mode.
            ELoginMode mode = (ELoginMode)ClientStatic.Registry_GetInt("autologin_authmode", 0);

			if (mode == ELoginMode.Windows && ClientStatic.ADHasSID)
            {
                this.rAuthWindows.Checked = true;
                m_AuthorizationMode = ELoginMode.Windows;
            }
            else
            {
                this.rAuthLanvaria.Checked = true;
                m_AuthorizationMode = ELoginMode.Lanvaria;
			}	
			
            UpdateFormHeight();

            // The stored selection is restored only in Manual or List mode with at least two
            // connections, and only if the position exists in the combo.
            if (m_ConnectionIndexes.Count >= 2 && (m_SrvSelectMode == ESrvSelectMode.Manual || m_SrvSelectMode == ESrvSelectMode.List) && ConnectionEdit.Properties.Items.Count > selIndex)
            {
                ConnectionEdit.SelectedIndex = selIndex;        
            }

            // Sets ConnectionIdx for each mode. Manual has no case here, so it keeps the 0 set
            // before the loop.
            switch(m_SrvSelectMode)
            {
                // Uses the combo selection, or position 0 when nothing is selected, and turns it
                // into a settings-key index through m_ConnectionIndexes.
                case ESrvSelectMode.List:
                    ConnectionIdx = 0;
                    if (m_ConnectionIndexes.Count > 0)
                    {
                        int idx = ConnectionEdit.SelectedIndex;
                        if (idx < 0)
                        {
                            idx = 0;
                        }
                        ConnectionEdit.SelectedIndex = idx;

                        ConnectionIdx = m_ConnectionIndexes[idx];
                    }
                    break;
                case ESrvSelectMode.AutoDirect:
                    ConnectionIdx = 0;
                    break;
                // Takes lastConnIndex only when it is non-negative and below the number of listed
                // connections. Otherwise it uses 0. With three connections, a stored 5 gives 0.
                case ESrvSelectMode.AutoLast:
                    if (lastConnIndex >= 0 && m_ConnectionIndexes.Count > lastConnIndex)
                    {
                        ConnectionIdx = lastConnIndex;
                    }
                    else
                    {
                        ConnectionIdx = 0;
                    }
                    break;
                case ESrvSelectMode.Random:
                    // Random.Next(n) returns 0 to n-1, and 0 when n is 0, so an empty list still
                    // yields index 0.
                    Random rnd = new Random();
                    ConnectionIdx = rnd.Next(m_ConnectionIndexes.Count);
                    break;
                case ESrvSelectMode.RandomFrom2:
                    ConnectionIdx = 0;
                    break;
            }

            // Automatic modes show a server label instead of the choice in the combo.
            switch(m_SrvSelectMode)
            {
                case ESrvSelectMode.AutoDirect:
                case ESrvSelectMode.AutoLast:
                case ESrvSelectMode.Random:
                case ESrvSelectMode.RandomFrom2:
                    string srv = GetConfigSetting("NetConnectionName");
                    // An empty or missing NetConnectionName falls back to LogicServerAddress. If
                    // that is also null, the label is cleared.
                    if (srv == null || srv == "")
                    {
                        srv = GetConfigSetting("LogicServerAddress");
                    }
                    if (srv == null)
                    {
                        srv = "";
                    }
                    ServerText.Text = srv;
                    break;
            }

			m_Loading = false;
            PasswordEdit.ButtonRight = null;
        }

		/// <summary>
		/// The language is applied again here as well as in the constructor, once the window handle
		/// exists.
		/// </summary>
		private void LoginForm_HandleCreated(object sender, EventArgs e)
		{
			SetLanguage();

            // Passes 0 as the wait argument, so it checks the event's current state rather than
            // blocking the handle creation.
            if (ClientStatic.WaitForEvent(LiveUpdateEvent, 0))
            {
                LF.Close();
            }
		}

        /// <summary>
        /// Exceptions from disposing components or the base form are logged and swallowed, so
        /// closing the form never throws from here.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
            try
            {
                if( disposing && components != null )
                    components.Dispose();
                base.Dispose( disposing );
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
		}
    }
}
