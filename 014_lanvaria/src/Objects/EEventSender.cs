/*
 * Event origins with explicit, contiguous values 0 to 12, so each int in that range maps to
 * exactly one sender.
 */
namespace lanvaria.Objects
{
    public enum EEventSender
    {
        esHardware = 0,
        esLineThread = 1,
        esServer = 2,
        esTimer = 3,
        esSelfLine = 4,
        esSystem = 5,
        esIVR = 6,
        esTaskLogic = 7,
        esACM = 8,
        esQueue = 9,
        esSelfQueue = 10, // 0x0000000A
        esContent = 11, // 0x0000000B
        esClient = 12, // 0x0000000C
    }
}
