/*
 * Card interface message kinds numbered 1 to 7, with no zero member.
 */
namespace lanvaria.Objects
{
    public enum EMessageCardInterface
    {
        StopShowReturnFillInfo = 1,
        QueryDialog = 2,
        ChoiceAbonentDialog = 3,
        ReserveDialog = 4,
        CloseReserve = 5,
        ExecProcess = 6,
        SaveFileRelative = 7,
    }
}
