namespace lanvaria.Objects
{
    public enum EIntNumberType
    {
        /// <summary>
        /// intRuleExtSrv is fixed at 10, which leaves 5 to 9 unused.
        /// </summary>
        intRule,
        intSpecial,
        intFast,
        intIVR,
        intEmergency,
        intRuleExtSrv = 10, // 0x0000000A
    }
}
