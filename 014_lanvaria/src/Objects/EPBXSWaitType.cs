/*
 * Wait kinds 0 to 11 in declared order; wtNone is 9, not 0, so default(EPBXSWaitType) is wtLong.
 */
namespace lanvaria.Objects
{
    public enum EPBXSWaitType
    {
        wtLong,
        wtFlash,
        wtQueueRule,
        wtIVRCity,
        wtSimple,
        wtOperatorInTask,
        wtPleaseWaitForOperator,
        wtCity,
        wtFax,
        wtNone,
        wtPBX,
        wtAlternativeFile,
    }
}
