using System;

namespace Lanvaria.SipStack.SDP
{
    /// <summary>
    /// SDP field names (RFC 4566): the letter before '=' on each line.
    /// </summary>
    public static class SdpFields
    {
        public const char ProtocolVersion    = 'v';
        public const char Originator         = 'o';
        public const char SessionName        = 's';
        public const char SessionInfo        = 'i';
        public const char UriOfDescription   = 'u';
        public const char EmailAddress       = 'e';
        public const char PhoneNumber        = 'p';
        public const char ConnectionInfo     = 'c';
        public const char BandwidthInfo      = 'b';
        public const char TimeDescription    = 't';
        public const char RepeatTime         = 'r';
        public const char TimeZoneAdjustment = 'z';
        public const char EncryptionKey      = 'k';
        public const char Attribute          = 'a';
        public const char MediaName          = 'm';
    }
}
