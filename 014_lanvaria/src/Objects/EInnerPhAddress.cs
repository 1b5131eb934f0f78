namespace lanvaria.Objects
{
    public enum EInnerPhAddress
    {
        /// <summary>
        /// The kind of inner phone address.
        /// </summary>
        ipaUser,
        ipaLine,
        ipaNumber,
        ipaStream,
        ipaExternal,

        /// <summary>
        /// The names the admin screens (013) give the same kinds: a user, an internal line, an
        /// internal number, a line stream, an outside number; and the kinds of the rule table's
        /// rows that have no address of those kinds.
        /// </summary>
        ipUser = ipaUser,
        User = ipaUser,
        Employee = ipaUser,
        ipLine = ipaLine,
        Line = ipaLine,
        IntLine = ipaLine,
        Phone = ipaLine,
        ipNumber = ipaNumber,
        NumberPlan = ipaNumber,
        IntPhone = ipaNumber,
        VPN = ipaNumber,
        ipQueue = ipaStream,
        LineStream = ipaStream,
        Stream = ipaStream,
        SipGate = ipaStream,
        ipOutside = ipaExternal,
        External = ipaExternal,
        ExtPhone = ipaExternal,
        Undefined = -1,
        RemoteUser = 5,
        GroupEmployee = 6,
        GroupReRes = 7,
    }
}
