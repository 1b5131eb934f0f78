namespace lanvaria.Objects
{
    public enum ESipGateRegType
    {
        /// <summary>
        /// NoReg is 0.
        /// </summary>
        NoReg,
        OnServer,
        OnGate,
        PublicXML,
        Dynamic,
        Exchange,
    }
}
