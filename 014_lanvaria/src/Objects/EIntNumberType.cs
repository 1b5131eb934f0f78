/*
 * Internal number kinds 0 to 4, plus intRuleExtSrv at 10; the aliases below map onto the first
 * five, and intRuleExtSrv has none.
 */
namespace lanvaria.Objects
{
    public enum EIntNumberType
    {
        intRule,
        intSpecial,
        intFast,
        intIVR,
        intEmergency,
        intRuleExtSrv = 10, // 0x0000000A

        /// <summary>The names the admin screens (013) give the same kinds.</summary>
        Standard = intRule,
        /// <summary>
        /// Aliases share values with the kinds, so calling ToString on a shared value may return
        /// any one of its names.
        /// </summary>
        itUsual = intRule,
        LineInt = intRule,
        Special = intSpecial,
        itService = intSpecial,
        Fast = intFast,
        itFast = intFast,
        Ivr = intIVR,
        itIvr = intIVR,
        Emergency = intEmergency,
        itEmergency = intEmergency,
    }
}
