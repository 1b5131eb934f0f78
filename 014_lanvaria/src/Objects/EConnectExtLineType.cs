namespace lanvaria.Objects
{
    public enum EConnectExtLineType
    {
        /// <summary>
        /// Ways of connecting to an external line.
        /// </summary>
        celtE1Connect,
        celtMinE1ConnectBackRing,
        celtMinSound,

        // The names the system settings (013) give them.
        WaitForConnect = celtE1Connect,
        BackRing = celtMinE1ConnectBackRing
    }
}
