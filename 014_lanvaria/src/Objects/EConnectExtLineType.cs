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
    }
}
