using System;

namespace lanvaria.Net.STUN.Client
{
    /// <summary>
    /// Specifies STUN NAT Type.
    /// </summary>
    public enum STUN_NetType
    {
        /// <summary>
        /// UDP is blocked.
        /// </summary>
        UdpBlocked,

        /// <summary>
        /// Open Internet.
        /// </summary>
        OpenInternet,

        /// <summary>
        /// Symmetric UDP FW.
        /// </summary>
        SymmetricUdpFirewall,

        /// <summary>
        /// Full Cone NAT.
        /// </summary>
        FullCone,

        /// <summary>
        /// Restricted cone.
        /// </summary>
        RestrictedCone,

        /// <summary>
        /// Port restricted cone. 
        /// </summary>
        PortRestrictedCone,

        /// <summary>
        /// Symmetric NAT.
        /// </summary>
        Symmetric
    }
}
