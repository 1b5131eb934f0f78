using System.Collections;

namespace Lanvaria.WebServerLibrary.Tcp {
    public class CHttpAuth {
    public enum EMode {
      None,
      Basic,
      Digest
    }

    public EMode authMode = EMode.None;
    public string  username = "", password = "";
    public Hashtable cache         = new Hashtable();

    public Hashtable settingscache = new Hashtable();
    
    public CHttpAuth GetCopy()
    {
        CHttpAuth a = new CHttpAuth();
        a.authMode = authMode;
        a.username = username;
        a.password = password;
        // The copy shares this same table with the original, while cache is not copied and starts
        // empty.
        a.settingscache = settingscache;
        return a;
    }
  }
}
