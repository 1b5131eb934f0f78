/*
 * Describes one HTTP connection: the target host, page, origin and login, an optional proxy with
 * its mode and login, a timeout, an SSL flag, and the active socket with its endpoints. GetClone
 * copies the settings into a new instance, and GetProxyHashKey builds a string that identifies the
 * proxy setup.
 */
using System.Net;

namespace lanvaria.Tcp {
    public class CHttpConnectionInfo {
    #region types
        /// <summary>
        /// HTTP proxy modes take values in the teens and SOCKS5 modes in the twenties; this numeric
        /// value starts the proxy key.
        /// </summary>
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

        public ISocketLike iSockActive;
        public EndPoint epLocal, epRemote;

        public bool UseSsl;

        /// <summary>
        /// TickStart, the active socket and both endpoints are not copied, so the clone holds their
        /// default values.
        /// </summary>
        public CHttpConnectionInfo GetClone() {
            return new CHttpConnectionInfo {
                Timeout = Timeout,
                HostDomain = HostDomain,
                HostPort = HostPort,
                HostPage = HostPage,
                HostOrigin = HostOrigin,
                TagResponse = TagResponse,
                HostUseBaseAuth = HostUseBaseAuth,
                HostLogin = HostLogin,
                HostPass = HostPass,
                ProxyMode = ProxyMode,
                ProxyDomain = ProxyDomain,
                ProxyPort = ProxyPort,
                ProxyLogin = ProxyLogin,
                ProxyPass = ProxyPass,
                UseSsl = UseSsl
            };
        }


        public string GetProxyHashKey() {
            // For example, UseSocks5 with domain px and port 1080 gives 21###px###1080; with None
            // the key is just 0, whatever the proxy fields hold.
            string s = ((int)ProxyMode).ToString();
            if (ProxyMode != EProxyMode.None) {
                s += "###" + ProxyDomain + "###" + ProxyPort;
                // Only the base auth modes append login and password, so for other modes differing
                // credentials do not change the key.
                if (ProxyMode == EProxyMode.UseHttpBaseAuth ||
                    ProxyMode == EProxyMode.UseHttpConnectBaseAuth ||
                    ProxyMode == EProxyMode.UseHttpTunnelBaseAuth ||
                    ProxyMode == EProxyMode.UseSocks5BaseAuth)
                    s += "%%%" + ProxyLogin + "###" + ProxyPass;
            }
            return (s);
        }
    }
}
