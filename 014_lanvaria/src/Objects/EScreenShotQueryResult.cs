/*
 * Results split by range: 1 to 3 are accepted states and 10 to 18 are denials, so value >= 10
 * means denied; no member is 0.
 */
namespace lanvaria.Objects
{
    public enum EScreenShotQueryResult
    {
        Ok = 1,
        Processing = 2,
        Synchro = 3,
        Denied_InvalidParams = 10, // 0x0000000A
        Denied_UserNotFound = 11, // 0x0000000B
        Denied_Error = 12, // 0x0000000C
        Denied_State = 13, // 0x0000000D
        Denied_Workplace = 14, // 0x0000000E
        Denied_CantUseService = 15, // 0x0000000F
        Denied_NotControlled = 16, // 0x00000010
        Denied_AntiScreen = 17, // 0x00000011
        Denied_EventNotHandled = 18, // 0x00000012
    }
}
