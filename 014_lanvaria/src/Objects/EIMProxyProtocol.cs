namespace lanvaria.Objects
{
    public enum EIMProxyProtocol
    {
        /// <summary>
        /// The values are explicit, 0 and 1.
        /// </summary>
        HTTPS = 0,
        SOCKS5 = 1,

        // The names the system settings (013) give them.
        HTTP = HTTPS
    }
}
