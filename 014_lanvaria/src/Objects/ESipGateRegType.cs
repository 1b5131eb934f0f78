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
        // The names and providers the office network map (013 Workplaces, 049) gives gates.
        Unreg = NoReg,
        Custom = 10,
        PortSIP_Simplex = 11,
        SpecIpTel = 12,
        ASTRAtelecom = 13,
        mts = 14,
        beeline = 15,
        megafon = 16,
    }
}
