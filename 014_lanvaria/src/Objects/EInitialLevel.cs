/*
 * Initialisation stages numbered explicitly from 1 to 15, with no zero member, running from users
 * and groups through lines, numbers, rules and permissions to common settings.
 */
namespace lanvaria.Objects
{
    public enum EInitialLevel
    {
        ilUsers = 1,
        ilGroups = 2,
        ilHardware = 3,
        ilInfoBase = 4,
        ilExtLines = 5,
        ilIntLines = 6,
        ilExtNumbers = 7,
        ilIntNumbers = 8,
        ilRules = 9,
        ilRuleDistribution = 10, // 0x0000000A
        ilLocalRules = 11, // 0x0000000B
        ilLocalRuleDistribution = 12, // 0x0000000C
        ilPermissions = 13, // 0x0000000D
        ilHardParams = 14, // 0x0000000E
        ilCommonSettings = 15, // 0x0000000F
    }
}
