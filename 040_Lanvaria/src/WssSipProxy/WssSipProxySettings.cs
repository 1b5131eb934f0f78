/*
 * Holds the proxy's settings with defaults of local port 443, empty strings for the remote URL,
 * certificate and log directory, and unhandled exceptions not caught.
 */
namespace Lanvaria.WssSipProxy
{
  public class WssSipProxySettings
  {
    public WssSipProxySettings()
    {
      LocalPort = 443;
      RemoteUrl = "";
      CertificatePath = "";
      CertificatePassword = "";
      LogDirectory = "";
      CatchUnhandledExceptions = false;
    }


    public int LocalPort { get; set; }
    public string RemoteUrl { get; set; }
    public string CertificatePath { get; set; }
    public string CertificatePassword { get; set; }
    public string LogDirectory { get; set; }
    public bool CatchUnhandledExceptions { get; set; }
  }
}
