/*
 * Handles user input for the system settings control: showing it refreshes the list layout,
 * picking an SMS provider switches the matching sub-view, and picking HTTPS web server mode shows
 * a certificate warning.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Xml.Linq;
using lanvaria.Objects;
using lanvaria.Tcp;
using galriTra.Admin.Settings.Sub.Settings.Controls;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings
{
    public partial class SystemSettingsControl : System.Windows.Forms.UserControl, IClientControl
    {
        private static string m_LangPref = "cli.modules.admin.settings.";

        public void ClientShow()
        {
            List.UpdatePositions();
        }
        public void ClientHide()
        {
        }

        void SMSProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A null sender, a null item or an ObjIndex that is not an int throws here; the
                // exception is only logged, and the current view stays as it was.
                var type = (sender as lanvariaComboBox2).SelectedItem as CObjectString;
                int index = (int)type.ObjIndex;
                zanzaraControl.SetView(index);
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
            }
        }

        private void cbxwebsrv_SelectedValueChanged(object sender, EventArgs e)
        {
            var cbx = sender as lanvariaComboBox2;

            if (cbx == null) return;
            var selected = cbx.SelectedItem as CObjectString;
            if (selected == null) return;

            if (!(selected.ObjIndex is EWebServerMode)) return;

            // Skips the warning while values are being loaded into the controls, so only user
            // choices trigger it.
            if (this.m_IsSettingValues)
                return;
            
            var ewsm = (EWebServerMode)selected.ObjIndex;
            if (ewsm == EWebServerMode.https)
            {
                string msg = "ВНИМАНИЕ!\r\nВыбранный режим работы требует наличие сертификата X.509 TLS/SSL c private-ключом.";
                // The inline text is used when the localisation key is missing.
                msg = Lang.Get("cli.modules.admin.settings.sys.webs.notifycertsrv", msg);
                // Hides the previous warning first, so repeated selections don't stack
                // notifications.
                ClientStatic.Notify.Hide(this.m_LastNotifyId);
                this.m_LastNotifyId = ClientStatic.Notify.ShowWarning(msg);
            }
        }
    }
}
