/*
 * Lets the user edit account settings stored in an XML config file from the working directory.
 * Main loads the file into a shared XmlDocument, fills a SettingsDialog from it, and, only when
 * the dialog returns OK, writes the edited values back into the same document and saves it over
 * the file. Each getter and setter locates its value by a setting's name attribute.
 */
using lanvaria.Miniphone.UI;
using System;
using System.Xml;
using System.Windows.Forms;

namespace TraySoftPhoneSettingsEditor
{
  static class Program
  {
    private static readonly string configFile = "Miniphone.exe.config";
    /// <summary>
    /// Shared in-memory copy of the config; every accessor reads or writes it, so it must be loaded
    /// before any of them runs.
    /// </summary>
    private static readonly XmlDocument doc = new XmlDocument();

    private static SettingsDialog dialog;

    #region Config get/set
    private static string GetUserName()
    {
      return GetValueByName("UserName");
    }
    private static void SetUserName(string userName)
    {
      SetValueByName("UserName", userName);
    }
    private static string GetPassword()
    {
      return GetValueByName("Password");
    }
    private static void SetPassword(string password)
    {
      SetValueByName("Password", password);
    }
    private static string GetDomain()
    {
      return GetValueByName("Domain");
    }
    private static void SetDomain(string domain)
    {
      SetValueByName("Domain", domain);
    }
    private static string GetSipProxy()
    {
      return GetValueByName("SipProxy");
    }
    private static void SetSipProxy(string sipProxy)
    {
      SetValueByName("SipProxy", sipProxy);
    }
    private static int GetRegisterTimeout()
    {
      string val = GetValueByName("RegisterTimeout");
      // Throws if the stored text is not an integer.
      return int.Parse(val);
    }
    private static void SetRegisterTimeout(int timeout)
    {
      SetValueByName("RegisterTimeout", timeout.ToString());
    }
    private static bool GetAutoanswer()
    {
      string val = GetValueByName("Autoanswer");
      return bool.Parse(val);
    }
    private static void SetAutoanswer(bool autoanswer)
    {
      SetValueByName("Autoanswer", autoanswer.ToString());
    }

    private static string GetValueByName(string name)
    {
      // Returns the first setting element with this name attribute; with no match node is null and
      // the next line throws.
      XmlNode node = doc.SelectSingleNode($"//setting[@name='{name}']/value");
      return (node.InnerText);
    }
    private static void SetValueByName(string name, string value)
    {
      XmlNode node = doc.SelectSingleNode($"//setting[@name='{name}']/value");
      node.InnerText = value;
    }
    #endregion

    private static void UpdateDoc()
    {
      // Server and port are joined into one proxy string, e.g. Server "pbx", Port 5070 gives
      // "pbx:5070", while Domain receives the server alone.
      string proxy = dialog.Server + ":" + dialog.Port.ToString();
      SetUserName(dialog.Login);
      SetPassword(dialog.Password);
      SetSipProxy(proxy);
      SetDomain(dialog.Server);
    }

    private static SettingsDialog InitDialog()
    {

      SettingsDialog d = new SettingsDialog();
      string proxy = GetSipProxy();

      // "pbx:5070" splits into ["pbx", "5070"]; a value without a colon yields one element, so the
      // port defaults to 5060.
      string[] arr = proxy.Split(':');

      d.Login = GetUserName();
      d.Password = GetPassword();
      d.Server = arr[0];
      if (arr.Length > 1)
      {
        d.Port = uint.Parse(arr[1]);
      }
      else
      {
        d.Port = 5060;
      }

      return d;
    }

    /// <summary>
    /// Point d'entrée principal de l'application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Must run before InitDialog, whose getters query the loaded document.
      doc.Load(configFile);

      dialog = InitDialog();
      // Any result other than OK leaves the file unchanged.
      if (dialog.ShowDialog() == DialogResult.OK)
      {
        UpdateDoc();
        doc.Save(configFile);

      }

      Application.Exit();
    }
  }
}
