/*
 * Fills the settings control from the server, using either the current common settings or their
 * defaults. Both paths show a wait cursor, pass the first element of the returned list as a
 * Hashtable to LoadFromHash, and return true, or log the exception and return false.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using lanvaria.ClientComponents;
using lanvaria.SrvLib;

namespace galriTra.Admin.Settings.Sub.Settings
{
    public partial class SystemSettingsControl : UserControl, IClientControl
    {
        public bool ReloadFromServer()
        {
            // The Guid lets the finally block clear exactly this cursor request.
            Guid curGuid = ClientStatic.CursorSet(Cursors.WaitCursor);

            try
            {
              ArrayList Par = ClientStatic.CP.Admin_SettingsCommonGet();
              // An empty list or a first element that is not a Hashtable throws and ends in the
              // catch.
              Hashtable ht = (Hashtable)Par[0];
              LoadFromHash(ht);  
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
                return false;
            }
            finally
            {
              ClientStatic.CursorClear(curGuid);
            }


            return true;
          
          
        }

        #region IClientControl Members

        public bool LoadDefaults()
        {
            Guid curGuid = ClientStatic.CursorSet(Cursors.WaitCursor);

            try
            {
              // Same flow as ReloadFromServer; only the server call differs.
              ArrayList Par = ClientStatic.CP.Admin_SettingsCommonGetDefaults();
              Hashtable ht = (Hashtable)Par[0];
              LoadFromHash(ht);  
            }
            catch (Exception ex)
            {
                ClientStatic.Log(ex);
                return false;
            }
            finally
            {
              ClientStatic.CursorClear(curGuid);
            }


            return true;
          

        }

        #endregion

        
    }
}
