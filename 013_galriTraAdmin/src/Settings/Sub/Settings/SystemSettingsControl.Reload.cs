/*
 * Fills the settings control from the server with either the current or the default common
 * settings, behind a wait cursor. Both methods pass the first list element, as a Hashtable, to
 * LoadFromHash, and return false after logging any failure.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace galriTra.Admin.Settings.Sub.Settings
{
    public partial class SystemSettingsControl : System.Windows.Forms.UserControl, IClientControl
    {

        public bool ReloadFromServer()
        {
            // The Guid ties this cursor change to the CursorClear call in finally, which runs on
            // success or failure.
            Guid g = ClientStatic.CursorSet(Cursors.WaitCursor);
            try
            {
                IList common = ClientStatic.CP.Admin_SettingsCommonGet();
                // An empty list or a first element that is not a Hashtable throws, which leads to
                // false.
                Hashtable data = (Hashtable) common[0];
                this.LoadFromHash(data);
                return true;
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
                return false;
            }
            finally
            {
                ClientStatic.CursorClear(g);
            }
        }

        public bool LoadDefaults()
        {
            Guid g = ClientStatic.CursorSet(Cursors.WaitCursor);
            try
            {
                IList common = ClientStatic.CP.Admin_SettingsCommonGetDefaults();
                Hashtable data = (Hashtable) common[0];
                this.LoadFromHash(data);
                return true;
            }
            catch (Exception e)
            {
                ClientStatic.Log(e);
                return false;
            }
            finally
            {
                ClientStatic.CursorClear(g);
            }
        }
    }
}
