using System.Net;

namespace Lanvaria.WebServerLibrary.Tcp {
    public class CHttpConnectionInfo {
    #region types
        public enum EProxyMode {
            None = 0,
            UseHttp = 11,
            UseHttpBaseAuth = 12,
            UseHttpConnect = 13,
            UseHttpConnectBaseAuth = 14,
            UseHttpTunnel = 15,
            UseHttpTunnelBaseAuth = 16,

            UseSocks5 = 21,
            UseSocks5BaseAuth = 22
        }
    #endregion

        public string HostDomain = "";
        public ushort HostPort = 80;
        public string HostPage = "";
        public string HostOrigin = "";
        public string TagResponse = "";
        public string HostLogin = "", HostPass = "";
        public bool HostUseBaseAuth = false;

        public EProxyMode ProxyMode = EProxyMode.None;
        public string ProxyDomain = "";
        public ushort ProxyPort = 80;
        public string ProxyLogin = "", ProxyPass = "";

        public int Timeout = 10000;
        public uint TickStart;

        public ISocketLike sockActive;
        public EndPoint epLocal, epRemote;

        public bool UseSsl;
    }
}
